using VelsaTix.Core;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Activity
{
    /// <summary>
    /// Same Execute-then-read Result pattern as IActivityStats, returning listed events.
    /// </summary>
    public interface IActivityRawData : IExceptionnable
    {
        IActivityRawDataResult      Result { get; }
        IActivityRawDataDefinition  Definition { get; set; }

        bool                        Execute();
    }
}
