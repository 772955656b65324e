/*
 * Declares a read-only pairing of one question with one response collection; IResponse and
 * IResponseCollection both expose it, and IResponseCollection can load from it.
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

namespace VelsaTix.Survey
{
    public interface IResponseContext
    {
        IQuestion Question { get; }
        IResponseCollection Responses { get; }
    }
}
