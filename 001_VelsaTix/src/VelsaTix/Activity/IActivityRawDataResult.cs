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
    /// <summary>
    /// Paging data for the raw activity page; FirstId and LastId feed the next request's BeforeId
    /// and AfterId.
    /// </summary>
    public interface IActivityRawDataResult : IActivityResultBase
    {
        int                         LowerBound { get; }
        int                         UpperBound { get; }
        int                         LastId { get; }
        int                         FirstId { get; }
        int                         PageCount { get; }
        int                         ItemCount { get; }
    }
}
