using System.Collections.Generic;
using VelsaTix.Core;
using VelsaTix.Layout;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Activity
{
    public interface IActivityRawDataDefinition : IActivityDefinitionBase, IExceptionnable
    {
        /// <summary>
        /// AfterId and BeforeId bound the page by record id, matching LastId and FirstId on the
        /// result.
        /// </summary>
        int                         AfterId { get; set; }
        int                         BeforeId { get; set; }
        int                         PageSize { get; set; }
        bool                        LazyLoading { get; set; }

        /// <summary>
        /// Fields chosen by name; GetFields returns them as strings.
        /// </summary>
        void                        AddField(string fieldName);
        IList<string>               GetFields();
    }
}
