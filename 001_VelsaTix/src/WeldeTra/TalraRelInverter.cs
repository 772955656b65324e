using System;
using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// Invert a survey
    /// </summary>
    public interface TalraRelInverter : IExceptionnable
    {
        /// <summary>
        /// Raised before starting the inversion
        /// </summary>
        event SurveyFactory.Start OnStart;
        /// <summary>
        /// Raised when the progress is updated
        /// </summary>
        event SurveyFactory.ProgressChanged OnProgressChanged;
        /// <summary>
        /// Raised when a reloading ocurs
        /// </summary>
        event SurveyFactory.Reloading OnReloading;
        /// <summary>
        /// Raised when the inversion was successfull
        /// </summary>
        event SurveyFactory.Success OnSuccess;
        /// <summary>
        /// Raised when an error occurs
        /// </summary>
        event SurveyFactory.Error OnError;
        /// <summary>
        /// Raised when the inversion has been done
        /// </summary>
        event SurveyFactory.Done OnDone;
        /// <summary>
        /// Gets the survey to invert
        /// </summary>
        TalraRel Survey { get; }
        /// <summary>
        /// Gets the error code
        /// </summary>
        Int32 ErrorCode { get; }
        /// <summary>
        /// Gets the percentage done of the inversion
        /// </summary>
        Int32 PercentageDone { get; }
        /// <summary>
        /// Indicates wether the inversion is running
        /// </summary>
        Boolean IsRunning { get; }
        /// <summary>
        /// Indicates wether the inversion is failed
        /// </summary>
        Boolean HasFailed { get; }
        /// <summary>
        /// Gets the inversion type
        /// </summary>
        eInversionType InversionType { get; }
        /// <summary>
        /// Gets the inversion matching the inversion type
        /// </summary>
        Int32 InversionId { get; }
        
        /// <summary>
        /// Refresh the current survey
        /// </summary>
        void Refresh();
        /// <summary>
        /// Invert the survey in a synchrone manner
        /// </summary>
        bool StartSynch();
        /// <summary>
        /// Invert the survey in a asynchrone manner
        /// </summary>
        bool StartAsynch();
    }

    /// <summary>
    /// The numeric values are fixed explicitly, so keep them unchanged if they are persisted or
    /// passed across a boundary.
    /// </summary>
    public enum eInversionType
    {
        /// <summary>
        /// Creates the inversion, or OVERWRITE the existing one
        /// </summary>
        FromScratch = 0,
        /// <summary>
        /// Verify an inversion exists, if not create it, if corruped recreated it
        /// </summary>
        VerifyInversionIfExisting = 1,
        /// <summary>
        /// Verify an inversion exists, if not create it, ig corrupted recreated it
        /// </summary>
        VerifyOrCreate = 2,
        /// <summary>
        /// This method shouln't be used to create a consistant inversion
        /// </summary>
        Incremental = 3
    }
}
