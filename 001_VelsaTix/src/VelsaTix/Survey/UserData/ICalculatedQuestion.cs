/*
 * Declares a calculated question that is a shared database object. It has a type, survey and level
 * ids, a script, a long caption and its own response collection. It converts to an IQuestion, a
 * script or JSON, and copies into a report through a script adaptor. The file also defines the
 * ApplyToUsage integer codes.
 */
using System;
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

namespace VelsaTix.Survey.UserData
{
    public interface ICalculatedQuestion :IDbObjectSharing, IExceptionnable, IMd5
    {
        /// <summary>
        /// Read-only here, whereas IQuestion.Shortcut is settable.
        /// </summary>
        string Shortcut { get; }
        eCalculatedQuestionType Type { get; set; }
        int SurveyId { get; set; }
        int LevelId { get; set; }
        string Script { get; set; }
        string LongCaption { get; set; }
        IResponseOfCalculatedQuestionCollection Responses { get; set; }
        IQuestion ToQuestion();
        /// <summary>
        /// Takes an ISyvonixScriptAdapator and an IPortfolioReport and returns an
        /// ICalculatedQuestion.
        /// </summary>
        ICalculatedQuestion CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report);
        string ToScript();
        string ToJSON(JSONQuestionSettings jsonSettings);
    }

    /// <summary>
    /// ApplyTo values of a calculated question: the one package code (-1 to -4) it is not removed from.
    /// </summary>
    public static class ApplyToUsage
    {
        public const int WebAndWebExcelButNotWebCati = 2;
        public const int WebExcel = 3;
        public const int WebCATIWeb = 4;
    }
}
