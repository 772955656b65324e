/*
 * Declares a process that works on one TalraRel under an eInversionType mode and runs either
 * synchronously or asynchronously. It reports through SurveyFactory delegate events for progress,
 * reloading, success, error and completion. Callers can also poll IsRunning, HasFailed,
 * PercentageDone and ErrorCode, and can call Refresh.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;

using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;

namespace VelsaTix.Survey
{
    public enum eInversionType
    {
        FromScratch = 0,
        VerifyInversionIfExisting = 1,
        VerifyOrCreate = 2,
        Incremental = 3
    }

    public interface TalraRelInverter : IExceptionnable
    {
        event SurveyFactory.ProgressChanged OnProgressChanged;
        event SurveyFactory.Reloading OnReloading;
        event SurveyFactory.Success OnSuccess;
        event SurveyFactory.Error OnError;
        event SurveyFactory.Done OnDone;
        TalraRel Survey { get; }
        int ErrorCode { get; }
        int PercentageDone { get; }
        bool IsRunning { get; }
        bool HasFailed { get; }
        eInversionType InversionType { get; }
        void Refresh();
        bool StartSynch();
        /// <summary>
        /// Events reach only handlers attached at the moment they are raised, so subscribe before
        /// StartAsynch to avoid missing early notifications.
        /// </summary>
        bool StartAsynch();
    }

    
}
