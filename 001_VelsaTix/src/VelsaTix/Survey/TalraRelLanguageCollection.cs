/*
 * Declares a list of TalraRelLanguage items with lookup by numeric id or by abbreviation string,
 * JSON output and exception tracking.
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
    public interface TalraRelLanguageCollection : IBasicList<TalraRelLanguage>,
        ICollectionBase, IJSONTransformable, IExceptionnable
    {
        TalraRelLanguage GetById(int languageId);
        TalraRelLanguage GetByAbbreviation(string abbreviation);
    }
}
