/*
 * Declares one calculation. It holds a name, placement and visibility flags, and a display type.
 * It also holds sub-calculations indexed by eSubCalculationIndex, ranking and number formatting,
 * an untyped Hashtable of advanced options, two scripts and conditional formattings. It converts
 * to a DorreVan Calculation, XML and JSON, and has a display name.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections;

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

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;

namespace VelsaTix.Survey.UserData
{
    public interface ICalculation : IExtendedListItem, IXmlTransformable, ICloneable<ICalculation>
    {
        string Name { get; set; }
        bool IsCrossTab { get; set; }
        bool IsSelected { get; set; }
        bool IsHidden { get; set; }
        bool IsColumn { get; set; }
        bool IsTotalImplicit { get; set; }
        bool IsRunTotalsInSubLevel { get; set; }
        bool IsRow { get; set; }
        eCalculationDisplayType Display { get; set; }
        /// <summary>
        /// Indexed by the eSubCalculationIndex enum, not by position.
        /// </summary>
        ISubCalculation this[eSubCalculationIndex index] { get; set; }
        IRankingOptions RankingOptions { get; set; }
        /// <summary>
        /// Hashtable keys and values are object, so readers must cast each entry and allow for
        /// missing keys, which return null.
        /// </summary>
        Hashtable AdvancedOptions { get; set; }
        INumberFormatting NumberFormatting { get; set; }        
        string Script { get; set; }
        string BaseScript { get; set; }
        IConditionalFormattingCollection ConditionalFormattings { get; set; }

        eCalculationType GetCalculationType();
        bool IsNumberFormattingAllowed();
        Calculation ToAVSCalculation();
        string ToXml(ref IXTabDefinitionContext definitionContext);
        string GetDisplayName();

        string ToJSON(JSONCalculationSettings jsonSettings);
    }
}
