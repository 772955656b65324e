/*
 * Declares the shape that every survey item shares: a settable properties object and a settable
 * formatting object, which IQuestion and IResponse both inherit.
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
using System.ComponentModel;
using DorreVan;
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    public interface IItem
    {
        IItemProperties Properties { get; set; }
        IItemFormatting Formatting { get; set; }
    }
}
