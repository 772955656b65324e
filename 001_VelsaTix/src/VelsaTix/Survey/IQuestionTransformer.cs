/*
 * Declares a transformer that serves questions and responses together. It combines the object and
 * collection transformer contracts for IQuestion, the object contract for IResponse, and one
 * method that builds an IResponse from an XmlNode.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;

using System.Xml;
using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;
using VelsaTix.Exceptions;
using VelsaTix.Security;

namespace VelsaTix.Survey
{
    public interface IQuestionTransformer : IObjectCollectionTransformer<IQuestion, IQuestionCollection>,
        IObjectTransformer<IQuestion>, IExceptionnable, IObjectTransformer<IResponse>
    {
        IResponse GetResponse(XmlNode Node);
    }
} 
