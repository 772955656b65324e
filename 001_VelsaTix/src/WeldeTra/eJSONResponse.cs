/*
 * Holds the string keys for response entries as constants that callers share.
 */
namespace WeldeTra
{
    public sealed class eJSONResponse
    {
        public const string ENTRY_CODE = "entryCode";
        public const string INDEX = "index";
        public const string COUNT = "count";
        public const string RESPONSES = "responses";
        /// <summary>
        /// The constant's name and its value differ: GROUP_AND_LEAVE holds the text isLeave.
        /// </summary>
        public const string GROUP_AND_LEAVE = "isLeave";
        public const string IS_DK = "isDK";
        public const string IS_NA = "isNA";
        public const string FACTOR = "factor";
    }
}
