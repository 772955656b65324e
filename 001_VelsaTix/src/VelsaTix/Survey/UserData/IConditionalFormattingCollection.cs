/*
 * Declares a cloneable list of conditional formatting rules with XML and JSON output and one
 * conversion to DorreVan ConditionalFormattings.
 */
using System;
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
using DorreVan;
using VelsaTix.Exceptions;
using VelsaTix.Security;


namespace VelsaTix.Survey.UserData
{
    public interface IConditionalFormattingCollection : IBasicList<IConditionalFormatting>, ICollectionBase,
        IXmlTransformable, ICloneable<IConditionalFormattingCollection>, IJSONTransformable
    {
        ConditionalFormattings ToAVSConditionalFormattings();
    }
}
