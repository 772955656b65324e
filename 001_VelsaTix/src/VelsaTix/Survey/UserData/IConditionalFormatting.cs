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

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// Declares one conditional formatting rule. It holds a condition type with two thresholds, an
    /// extent, the IItemFormatting to apply, and flags for total rows, total columns and cross-tab
    /// use. It converts to a DorreVan ConditionalFormatting.
    /// </summary>
    public interface IConditionalFormatting : IXmlTransformable, ICloneable<IConditionalFormatting>, IJSONTransformable  
    {
        eConditionalFormattingType ConditionType { get; set; }
        eConditionalFormattingExtentTo ExtentTo { get; set; }
        double ValueA { get; set; }
        double ValueB { get; set; }
        IItemFormatting Formatting { get; set; }

        bool IsTotalRow { get; set; }
        bool IsTotalColumn { get; set; }
        bool IsCrossTab { get; set; }

        ConditionalFormatting ToAVSConditionalFormatting();
    }
}
