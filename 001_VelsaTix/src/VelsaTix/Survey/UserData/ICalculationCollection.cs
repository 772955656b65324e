/*
 * Declares an ordered list of calculations. It has significance tests for columns and rows and
 * against the total column or edge, and conversions to DorreVan Calculations for tables or charts
 * by calculation type. It also writes XML and JSON. A separate empty interface names the
 * collection transformer contract for calculations.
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

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;

namespace VelsaTix.Survey.UserData
{
    public interface ICalculationCollection : IExtendedList<ICalculation, ICalculationCollection>, IBasicList<ICalculation>,
        ICollectionBase, IXmlTransformable, ICloneable<ICalculationCollection>
    {
        bool HasColSig();
        bool HasRowSig();
        bool TestSigAgainstTotalColumn();
        bool TestSigAgainstTotalEdge();
        Calculations ToAVSCalculations(eCalculationType type);
        Calculations ToAVSChartCalculation(eCalculationType type);
        string ToXml(ref IXTabDefinitionContext context);
        string ToJSON(JSONCalculationSettings jsonSettings);
    }

    public interface ICalculationTransformer : IObjectCollectionTransformer<ICalculation, ICalculationCollection>
    {
    }
}
