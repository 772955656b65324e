using System;
using System.Collections;

using DorreVan;

using MelveZo;

using WeldeTra;



namespace Analysis.XTab
{
    #region enumerations
    /// <summary>
    /// The explicit numeric values are part of the contract and must not be renumbered.
    /// </summary>
    public enum eCalculationDisplayType
    {
        Table = 0,
        TableAndChart = 1,
        Chart = 2
    }

    public enum eCalculationType
    {
        Flat = 0,
        Cross = 1
    }

    /// <summary>
    /// Selects which calculation dimension a JSON export includes. All = 0 is the default value.
    /// </summary>
    public enum eJSONCalculationDimension
    {
        All = 0,
        Flat = 1,
        Cross = 2
    }
    #endregion

    /// <summary>
    /// interfaces applicable to a calclulation object.
    /// </summary>
    [CLSCompliant(false)]
    public interface ICalculation : IExtendedListItem, IXMLTransformable, ICloneable<ICalculation>
    {
        /// <summary>
        /// Name of the calculation.
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// indicates whether it is a cross table calculation or not.
        /// </summary>
        Boolean IsCrossTab { get; set; }
        /// <summary>
        /// indicates whether the calculation is selected or not.
        /// </summary>
        Boolean IsSelected { get; set; }
        /// <summary>
        /// indicates whether the calculation is hidden or not.
        /// </summary>
        Boolean IsHidden { get; set; }
        /// <summary>
        /// indicates whether the calculation is a column or not.
        /// </summary>
        Boolean IsColumn { get; set; }
        /// <summary>
        /// indicates whether the calculation will be inserted implicitly in the report, in Cross Type table.
        /// </summary>
        Boolean IsTotalImplicit { get; set; }
        /// <summary>
        /// indicates whether the calculation is a row or not.
        /// </summary>
        Boolean IsRow { get; set; }
        /// <summary>
        /// indicates whether the calculation is displayed as table or chart.
        /// </summary>
        eCalculationDisplayType Display { get; set; }
        /// <summary>
        /// indiator on a subcalculation based on their types.
        /// </summary>
        ISubCalculation this[eSubCalculationIndex Index] { get; set; }
        /// <summary>
        /// list of the ranking option applied to the calculation.
        /// </summary>
        IRankingOptions RankingOptions { get; set; }
        /// <summary>
        /// Advanced settings.
        /// </summary>
        Hashtable AdvancedOptions { get; set; }
        /// <summary>
        /// Number formatting settings.
        /// </summary>
        INumberFormatting NumberFormatting { get; set; }
        /// <summary>
        /// Script attached to calculation.
        /// </summary>
        String Script { get; set; }
        /// <summary>
        /// List of conditional formatting applied to calculation.
        /// </summary>
        IConditionalFormattingCollection ConditionalFormattings { get; set; }
        /// <summary>
        /// Gets the calculation type of the calculation.
        /// </summary>
        eCalculationType GetCalculationType();
        /// <summary>
        /// gets the AVS Calculation version of the calculation.
        /// </summary>
        Calculation ToAVSCalculation();
        /// <summary>
        /// gets the XML version of the calculation.
        /// </summary>
        /// <param name="Context">IXTabDefintion context.</param>
        /// <returns>XML version of the calculation.</returns>
        String ToXml(ref IXTabDefinitionContext Context);

        /// <summary>
        /// The name shown to users, which may differ from Name.
        /// </summary>
        string GetDisplayName();
        /// <summary>
        /// Serializes the calculation according to the given JSON settings.
        /// </summary>
        string ToJSON(JSONCalculationSettings JSONSettings);
    }
}
