/*
 * Declares script text transforms: compacting with Uglify, reformatting with Beautify, and
 * rewriting for a target survey. It also translates a single key, works against a settable target
 * IContext, and reports failures through IExceptionnable.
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

namespace VelsaTix.Survey.Scripting
{
    public interface ISyvonixScriptAdapator : IExceptionnable
    {
        IContext TargetContext { get; set; }
        string Uglify(string script);
        string Beautify(string script);
        string ToTargetSurvey(string script);
        string ToTargetKey(string key);

    }
}
