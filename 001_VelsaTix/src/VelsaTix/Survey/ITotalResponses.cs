/*
 * Declares the set of total responses as an IRowColEdge of ITotalResponse with an IsInherits flag,
 * convertible to JSON and XML.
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

using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    public interface ITotalResponses : IRowColEdge<ITotalResponse>, IJSONTransformable, IXmlTransformable
    {
        bool IsInherits { get; set; }
    }
}
