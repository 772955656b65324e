/*
 * Holds the property-name strings used as keys in JSON responses, such as entry code, index,
 * count, responses and the isLeave, isDK and isNA flags.
 */
using System;

namespace VelsaTix.WeldeTra
{
    public sealed class eJSONResponse
    {
        public eJSONResponse()
        {
        }
        
        public const string EntryCode = "entryCode";
		public const string Index = "index";
        public const string Count = "count";
        public const string Responses = "responses";

        /// <summary>
        /// The constant's name differs from its key string, "isLeave".
        /// </summary>
        public const string GroupANDLeave = "isLeave";
        public const string IsDK = "isDK";
        public const string IsNA = "isNA";
        public const string Factor = "factor";

        public const string Script = "script";
    }
}
