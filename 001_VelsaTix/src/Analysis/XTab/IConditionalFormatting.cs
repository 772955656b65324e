using System;
using System.Xml;

using DorreVan;

using MelveZo;

using WeldeTra;


namespace Analysis.XTab
{
    /// <summary>
    /// The explicit values are part of the contract. Only Between and OutOf use ValueB; the other
    /// types compare against ValueA alone.
    /// </summary>
    public enum eConditionalFormattingType
    {
        Between = 0,
        OutOf = 1,
        Equal = 2,
        Different = 3,
        Inferior = 4,
        Superior = 5,
        InferiorAndEqual = 6,
        SuperiorAndEqual = 7
    }

    /// <summary>
    /// Sets how far a matching format spreads, from this calculation alone out to whole rows and
    /// columns. The numeric values must stay stable.
    /// </summary>
    public enum eConditionalFormattingExtentTo
    {
        ThisCalculation = 0,
        AllCalculations = 1,
        CaptionInRow = 2,
        CaptionInCol = 3,
        CaptionInRowAndCol = 4,
        Row = 5,
        Column = 6,
        RowAndColumn = 7
    }

    /// <summary>
    /// interface applicable to the conditional formatting object.
    /// </summary>
	[CLSCompliant(false)]
	public interface IConditionalFormatting : IXMLTransformable, ICloneable<IConditionalFormatting>, IJSONTransformable
    {
        /// <summary>
        /// condition type for the conditional formatting.
        /// </summary>
        eConditionalFormattingType ConditionType { get; set; }
        /// <summary>
        /// conditional formatting extent type.
        /// </summary>
        eConditionalFormattingExtentTo ExtentTo { get; set; }
        /// <summary>
        /// value of the condition, specific to condition type.
        /// </summary>
        double ValueA { get; set; }
        /// <summary>
        /// value of the second condition for between and out of condition type.
        /// </summary>
        double ValueB { get; set; }
        /// <summary>
        /// list of formattings defined in the conditional formatting.
        /// </summary>
        IItemFormatting Formatting { get; set; }
        /// <summary>
        /// indicates whether the row is a total row or not.
        /// </summary>
        Boolean IsTotalRow { get; set; }
        /// <summary>
        /// indicates whether the column is a total column or not.
        /// </summary>
        Boolean IsTotalColumn { get; set; }
        /// <summary>
        /// indicates whether the calculation is a crosstab or not.
        /// </summary>
        Boolean IsCrossTab { get; set; }

        /// <summary>
        /// gets the AVS version of the conditional formatting.
        /// </summary>
        ConditionalFormatting ToAVSConditionalFormatting();
	}
}
