using VelsaTix.Core;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Analysis.RawData
{
    /// <summary>
    /// Values 0 and 1 may be stored or sent as numbers, so keep them fixed.
    /// </summary>
    public enum eInterviewsFormat
    {
        JSON                    = 0,
        HTML                    = 1,
    }

    public interface IRawDataSettings 
    {
        int                     PageIndex { get; set; }
        int                     PageSize { get; set; }
        bool                    LazyLoading { get; set; }
        /// <summary>
        /// The name is spelled OutputFornat; renaming it breaks every implementer and caller.
        /// </summary>
        eInterviewsFormat       OutputFornat { get; set; }
    }
}
