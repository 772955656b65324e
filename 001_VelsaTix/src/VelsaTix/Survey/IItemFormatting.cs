/*
 * Declares item formatting as a font description that can clone itself, report whether it holds
 * default values, and convert to a DorreVan Formatting object or to an XML string.
 */
using System;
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
using DorreVan;
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Process;

using System.Windows.Forms;
using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    public interface IItemFormatting : VelsaTix.Core.IFont, VelsaTix.Core.ICloneable<IItemFormatting>
    {
        bool IsDefault();
        /// <summary>
        /// Returns the DorreVan type named Formatting, which is a different type from this
        /// interface and from the IItem.Formatting property.
        /// </summary>
        DorreVan.Formatting ToAVSFormatting();
        string ToXml();
    }
}
