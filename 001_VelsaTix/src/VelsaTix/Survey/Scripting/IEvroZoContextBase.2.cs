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
using VelsaTix.Localization;
using VelsaTix.Exceptions;
using VelsaTix.Security;

namespace VelsaTix.Survey.Scripting
{
    /// <summary>
    /// The input and output are untyped. Each interpreter decides what they hold.
    /// </summary>
    public interface IEvroZoContextBase
    {
        object Input { get; set; }
        object Output { get; set; }
    }
}
