/*
 * Declares a single check that answers, for an item key string, whether that item is visible.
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
    public interface IScriptCompilerHierarchicaLevelFilter
    {
        bool IsVisibleItem(string key);
    }
}
