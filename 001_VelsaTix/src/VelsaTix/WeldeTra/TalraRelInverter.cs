/*
 * An inversion job on a survey that can be started synchronously or asynchronously. Its progress,
 * error code and state are read-only, and its lifecycle is reported through five events.
 */
using System;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface TalraRelInverter : IExceptionnable
    {
        event SurveyFactory.ProgressChanged OnProgressChanged;
        event SurveyFactory.Reloading OnReloading;
        event SurveyFactory.Success OnSuccess;
        event SurveyFactory.Error OnError;
        event SurveyFactory.Done OnDone;

        [System.CLSCompliant(false)]
        TalraRel Survey { get; }

        int ErrorCode { get; }
        int PercentageDone { get; }
        bool IsRunning { get; }
        bool HasFailed { get; }
        eInversionType InversionType { get; }

        void Refresh();
        bool StartSynch();

        bool StartAsynch ();
    }
}
