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
    /// Definition says what to list and Settings how to page and format it; Execute fills Result.
    /// </summary>
    public interface IRawData : IExceptionnable
    {
        IRawDataResult      Result { get; }

        IRawDataDefinition  Definition { get; set; }
        IRawDataSettings    Settings { get; set; }

        bool                Execute();
    }
}
