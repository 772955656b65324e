/*
 * Declares a basic list of calculated questions that converts to an IQuestionCollection, giving
 * them the ordinary question list shape, and to JSON shaped by JSONQuestionSettings.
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


namespace VelsaTix.Survey.UserData
{
    public interface ICalculatedQuestionCollection : IBasicList<ICalculatedQuestion>, ICollectionBase
    {
        IQuestionCollection ToQuestionCollection();
        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
