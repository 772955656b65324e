using System;

using DorreVan;

using MelveZo;

using WeldeTra;


namespace Analysis.XTab
{
    #region enumerations
    /// <summary>
    /// The numeric values are part of the contract and must not be renumbered.
    /// </summary>
    [Serializable]
// ReSharper disable once InconsistentNaming
    public enum eMergeOptionsExportImage
    {
        Dynamic = 0,
        Static = 1
    }
    #endregion

    /// <summary>
    /// Interface applicable to the export option object of merge options.
    /// </summary>
    public interface IMergeOptionsExport : IXMLTransformable, ICloneable<IMergeOptionsExport>
    {
        /// <summary>
        /// export image type.
        /// </summary>
        eMergeOptionsExportImage ImageType { get; set; }
        /// <summary>
        /// indicates whether the report export is a summary page or not.
        /// </summary>
        Boolean IsSummaryPage { get; set; }
        /// <summary>
        /// indicates whether the report will be exported in a single document or not.
        /// </summary>
        Boolean IsSingleDocument { get; set; }
        /// <summary>
        /// indicates whether the table will exported in one seprate sheet or not.
        /// </summary>
        Boolean IsOneTabPerSheet { get; set; }
        /// <summary>
        /// the summary header.
        /// </summary>
        IMergeOptionsHeader SummaryHeader { get; set; }
		/// <summary>
		/// the summary footer.
		/// </summary>
		IMergeOptionsHeader SummaryFooter { get; set; }
        /// <summary>
        /// the numeral definition for the result.
        /// </summary>
        string SummaryNumeralResult { get; set; }
        /// <summary>
        /// the numearl definitionf ro the page.
        /// </summary>
        string SummaryNumeralPage { get; set; }

        /// <summary>
        /// indicates whether the export setting has its default values or not.
        /// </summary>
        /// <returns>true if default.</returns>
        Boolean IsDefault();
    }

    /// <summary>
    /// interface applicable to the page header object of merge options.
    /// </summary>
    public interface IMergeOptionsHeader : IXMLTransformable, ICloneable<IMergeOptionsHeader>
    {
        /// <summary>
        /// left header.
        /// </summary>
        String Left { get; set; }
        /// <summary>
        /// center header.
        /// </summary>
        String Center { get; set; }
        /// <summary>
        /// right header.
        /// </summary>
        String Right { get; set; }
        /// <summary>
        /// height of the header.
        /// </summary>
        Int32 Height { get; set; }
        /// <summary>
        /// Returns true when the header still holds its default values.
        /// </summary>
        Boolean IsDefault();
    }

    /// <summary>
    /// interface applicable to the page headers object of merge options.
    /// </summary>
    public interface IMergeOptionsHeaders : IXMLTransformable, ICloneable<IMergeOptionsHeaders>
    {
        /// <summary>
        /// top left header.
        /// </summary>
        String TopLeft { get; set; }
        /// <summary>
        /// header.
        /// </summary>
        IMergeOptionsHeader Headers { get; set; }
        /// <summary>
        /// footer.
        /// </summary>
        IMergeOptionsHeader Footers { get; set; }
    }

    /// <summary>
    /// interface applicable to the number formatting object of merge options.
    /// </summary>
    public interface IMergeOptionsNumberFormatting : IXMLTransformable, ICloneable<IMergeOptionsNumberFormatting>
    {
        /// <summary>
        /// digit of the formatting.
        /// </summary>
        int Digits { get; set; }
        /// <summary>
        /// indicates whether the percentage sign should be displayed or not.
        /// </summary>
        Boolean ShowPercentageSign { get; set; }
        /// <summary>
        /// indicates whether the values should be wrapped by parenthesis or not.
        /// </summary>
        Boolean WrapTextWithParenthesis { get; set; }
        /// <summary>
        /// indicates whether zero value should be replaced or not.
        /// </summary>
        Boolean EnableZeroReplacement { get; set; }
        /// <summary>
        /// value of the replacement for zero value.
        /// </summary>
        String ReplaceZeroBy { get; set; }
        /// <summary>
        /// indicates whether the small values should be replaced or not.
        /// </summary>
        Boolean EnableSmallReplacement { get; set; }
        /// <summary>
        /// value of the threshold.
        /// </summary>
        Int32 ReplaceSmallThreshold { get; set; }
        /// <summary>
        /// value of the replacement for small values.
        /// </summary>
        String ReplaceSmallBy { get; set; }
        /// <summary>
        /// returns a formatted string value of the input value.
        /// </summary>
        /// <param name="Value">value of the conversion.</param>
        /// <returns>string or formatted value of the input value.</returns>
        String Format(object Value);
    }

    /// <summary>
    /// interface applicable to the number formattings object of merge options.
    /// </summary>
    public interface IMergeOptionsNumberFormattings : IXMLTransformable, ICloneable<IMergeOptionsNumberFormattings>
    {
        /// <summary>
        /// formatting of count.
        /// </summary>
        IMergeOptionsNumberFormatting Count { get; set; }
        /// <summary>
        /// formatting of percentage.
        /// </summary>
        IMergeOptionsNumberFormatting Percentage { get; set; }
        /// <summary>
        /// formatting of other values.
        /// </summary>
        IMergeOptionsNumberFormatting Other { get; set; }
        /// <summary>
        /// type of alignment for numeric value.
        /// </summary>
        Int32 Alignment { get; set; }
    }

    /// <summary>
    /// interface applicable to the cells object of merge options Size object.
    /// </summary>
    public interface IMergeOptionsSizeCell : IXMLTransformable, ICloneable<IMergeOptionsSizeCell>
    {
        /// <summary>
        /// minimum value of the cell's width.
        /// </summary>
        Int32 WidthMin { get; set; }
        /// <summary>
        /// maximum value of the cell's width.
        /// </summary>
        Int32 WidthMax { get; set; }
        /// <summary>
        /// minimum value of the cell's height.
        /// </summary>
        Int32 HeightMin { get; set; }
        /// <summary>
        /// maximum value of the cell's height.
        /// </summary>
        Int32 HeightMax { get; set; }
    }

    /// <summary>
    /// interface applicable to the margins object of merge options Size object.
    /// </summary>
    public interface IMergeOptionsSizeMargins : IXMLTransformable, ICloneable<IMergeOptionsSizeMargins>
    {
        /// <summary>
        /// right margin.
        /// </summary>
        Int32 Right { get; set; }
        /// <summary>
        /// left margin.
        /// </summary>
        Int32 Left { get; set; }
        /// <summary>
        /// top margin.
        /// </summary>
        Int32 Top { get; set; }
        /// <summary>
        /// bottom margin.
        /// </summary>
        Int32 Bottom { get; set; }
    }

    /// <summary>
    /// interface applicable to the title object of merge options Size object.
    /// </summary>
    public interface IMergeOptionsSizeTitle : IXMLTransformable, ICloneable<IMergeOptionsSizeTitle>
    {
        /// <summary>
        /// indicates whether the title is visible or not.
        /// </summary>
        Boolean Visible { get; set; }
        /// <summary>
        /// location of the title from the top.
        /// </summary>
        Int32 LocationTop { get; set; }
        /// <summary>
        /// alignment of the title form the top.
        /// </summary>
        Int32 Alignment { get; set; }
    }

    /// <summary>
    /// interface applicable to the Sizes object of merge options.
    /// </summary>
    public interface IMergeOptionsSizes : IXMLTransformable, ICloneable<IMergeOptionsSizes>
    {
        /// <summary>
        /// margin size specification.
        /// </summary>
        IMergeOptionsSizeMargins Margins { get; set; }
        /// <summary>
        /// title size specification.
        /// </summary>
        IMergeOptionsSizeTitle Title { get; set; }
        /// <summary>
        /// cells size specification.
        /// </summary>
        IMergeOptionsSizeCell DefaultCells { get; set; }
        /// <summary>
        /// cells size specification of the title.
        /// </summary>
        IMergeOptionsSizeCell TitleCells { get; set; }
        /// <summary>
        /// indicates whether the columns need to be in the same width.
        /// </summary>
        Boolean SameColumnsWidth { get; set; }
        /// <summary>
        /// indicates whether the rows right be exported at the same height.
        /// </summary>
        Boolean SameRowsHeight { get; set; }
    }

    /// <summary>
    /// interface applicable to a RowColEdge object base (for sort, suppression, and totals).
    /// </summary>
    /// <typeparam name="T">type of row, column, and edge.</typeparam>
	[System.Runtime.InteropServices.ComVisible(false)]
    public interface IRowColEdge<T>
    {
        // row representation of T
        T Row { get; set; }
        // column representation of T
        T Column { get; set; }
        // edge representation of T
        T Edge { get; set; }
    }
    /// <summary>
    /// interface applicable to the sort object of merge options.
    /// </summary>
    public interface IMergeOptionsSorts : IRowColEdge<int>, IXMLTransformable, ICloneable<IMergeOptionsSorts>
    {
        /// <summary>
        /// indicates whether the unweighting data should use or not.
        /// </summary>
        Boolean UseUnweightingData { get; set; }
    }

    /// <summary>
    /// interface applicable to the suppression object.
    /// </summary>
    public interface IMergeOptionsSuppression : IXMLTransformable, ICloneable<IMergeOptionsSuppression>
    {
        /// <summary>
        /// indicates whether the suppression is active or not.
        /// </summary>
        Boolean Activate { get; set; }
        /// <summary>
        /// threshold value.
        /// </summary>
        Double ThresholdValue { get; set; }
    }

    /// <summary>
    /// interface applicable to the suppression object of the merge options.
    /// </summary>
    public interface IMergeOptionsSuppressions : IRowColEdge<IMergeOptionsSuppression>, IXMLTransformable, ICloneable<IMergeOptionsSuppressions>
    {
        /// <summary>
        /// indicator for unweighting.
        /// </summary>
        Boolean UseUnweightingData { get; set; }
        /// <summary>
        /// indicates whether the thrid way suppression is enabled or not.
        /// </summary>
        Boolean Enabled3WaySuppression { get; set; }
        /// <summary>
        /// indicates whether the edge should be treated individually or not.
        /// </summary>
        Boolean TreatEdgesIndividually { get; set; }
    }
    
    /// <summary>
    /// interface that defined usefull information on the breaks options.
    /// </summary>
    public interface IMergeOptionsBreaksBase
    {
        /// <summary>
        /// indicates whether 1 break per question in a row should be done or not.
        /// </summary>
        Boolean OnePagePerQuestionInRow { get; set; }
        /// <summary>
        /// indicates whether 1 break per question in a column should be done or not.
        /// </summary>
        Boolean OnePagePerQuestionInColumn { get; set; }
        /// <summary>
        /// indicates whether break the row first or not.
        /// </summary>
        Boolean BreakRowFirst { get; set; }
        /// <summary>
        /// indicated whether the report has been transposed or not.
        /// </summary>
        Boolean Transpose { get; set; }
    }
    /// <summary>
    /// Break settings specific to the merge options, layered on the shared base break flags.
    /// </summary>
    public interface IMergeOptionsBreaks : IMergeOptionsBreaksBase, IXMLTransformable, ICloneable<IMergeOptionsBreaks>
    {
        /// <summary>
        /// indicates that there is only 1 break for all report.
        /// </summary>
        Boolean OnePageForEveryThing { get; set; }
        /// <summary>
        /// position of the alignment.
        /// </summary>
        Int32 CalculationAlignment { get; set; }
        /// <summary>
        /// indicates whethre there should be one page per question in Edge or not.
        /// </summary>
        Boolean OnePagePerQuestionInEdge { get; set; }
        /// <summary>
        /// indicates whether there shoudl be 1 page per response in edge or not.
        /// </summary>
        Boolean OnePagePerResponseInEdge { get; set; }
        /// <summary>
        /// indicates whether the superposable question needs to be in a row.
        /// </summary>
        Boolean GroupSuperposableQuestionInRows { get; set; }
        /// <summary>
        /// indicates whether to break according to page layout or not.
        /// </summary>
        Boolean BreakAccordingToPageLayout { get; set; }
        /// <summary>
        /// indicates whether to copy total row in breaks or not.
        /// </summary>
        Boolean CopyTotalRowsInBreaks { get; set; }
        /// <summary>
        /// indicates whether to copy total columns or not.
        /// </summary>
        Boolean CopyTotalColumnInBreaks { get; set; }
        /// <summary>
        /// indicates whether run independent tabs or not.
        /// </summary>
        Boolean RunBrokenTabsIndependently { get; set; }
        /// <summary>
        /// Controls whether break processing overwrites the sub-population.
        /// </summary>
        Boolean OverwriteSubPopulation { get; set; }
    }

    /// <summary>
    /// interface applicable to the total option of merge options.
    /// </summary>
    public interface IMergeOptionsTotal : IXMLTransformable, ICloneable<IMergeOptionsTotal>
    {
        /// <summary>
        /// indicates whether the total needs to be visible or not.
        /// </summary>
        Boolean Visible { get; set; }
        /// <summary>
        /// indicates whether to show the total at the begining.
        /// </summary>
        Boolean ShowAtBeginning { get; set; }
        /// <summary>
        /// caption of the total.
        /// </summary>
        String Caption { get; set; }
    }

    /// <summary>
    /// interface applicable to the total group option of merge options.
    /// </summary>
    public interface IMergeOptionsTotals : IRowColEdge<IMergeOptionsTotal>, IXMLTransformable, ICloneable<IMergeOptionsTotals>
    {
        /// <summary>
        /// setting for the question specific.
        /// </summary>
        IMergeOptionsTotal Question { get; set; }
    }

    /// <summary>
    /// Marked non CLS-compliant because it exposes IItemProperties.
    /// </summary>
    [CLSCompliant(false)]
    public interface IMergeOptionsAdvancedSort : ICloneable<IMergeOptionsAdvancedSort>, IXMLTransformable
    {
        /// <summary>
        /// The shortcut of the question whose response drives the sort.
        /// </summary>
        String QuestionShortcut { get; set; }
        /// <summary>
        /// The position of the sorting response within that question.
        /// </summary>
        Int32 ResponseIndex { get; set; }
        /// <summary>
        /// True for an ascending sort, false for a descending one.
        /// </summary>
        Boolean Ascending { get; set; }
        /// <summary>
        /// Code of the calculation whose value the sort uses.
        /// </summary>
        Int32 CalculationCode { get; set; }
        /// <summary>
        /// Script attached to Calc collection.
        /// </summary>
        String Script { get; set; }
        /// <summary>
        /// Item properties attached to the sort.
        /// </summary>
        IItemProperties Properties { get; set; }
    }

    public interface IMergeOptionsChart : IMergeOptionsBreaksBase, IXMLTransformable, ICloneable<IMergeOptionsChart>
    {
    }

    public interface IMergeOptionsAdvancedSorts : IRowColEdge<IMergeOptionsAdvancedSort>, IXMLTransformable, ICloneable<IMergeOptionsAdvancedSorts>
    {
    }

    /// <summary>
    /// interface applicable to the caption object of merge options.
    /// </summary>
    public interface IMergeOptionsCaptions : IXMLTransformable, ICloneable<IMergeOptionsCaptions>
    {
		/// <summary>
		/// The caption style codes on these first lines are stored as raw integers.
		/// </summary>
		Int32 QuestionCaptionTabType { get; set; }
		Int32 QuestionCaptionTitleType { get; set; }
		Int32 QuestionCaptionSuperpositionType { get; set; }
		Boolean ShowCalculationCaptions { get; set; }
		Boolean QuestionCaptionsInTheirOwnRow { get; set; }
		Boolean EdgeCaptionsInTheirOwnColumn { get; set; }
		Boolean EmptyRowPerQuestion { get; set; }
		Boolean EmptyRowPerResponse { get; set; }
		Boolean EmptyColumnPerEdge { get; set; }
		Boolean ShowQuestionCaptionsInRow { get; set; }
		Boolean ShowQuestionCaptionsInColumn { get; set; }
		Boolean ShowQuestionCaptionsInEdge { get; set; }
		Boolean ShowResponseCaptionsInRow { get; set; }
		Boolean ShowColumnOrderLetterForSig { get; set; }
		Boolean ShowColumnOrderLetterInEdgeTotal { get; set; }
		Boolean ShowColumnOrderLetterInTotal { get; set; }
		Boolean SuperposeResponses { get; set; }
    }

    /// <summary>
    /// interface applicable to the merge options base of the xtab. this is a combination of all residual merge options!
    /// </summary>
	[CLSCompliant(false)]
	public interface IMergeOptions : IXMLTransformable, ICloneable<IMergeOptions>, IJSONTransformable
    {
        /// <summary>
        /// merge options totals.
        /// </summary>
        IMergeOptionsTotals Totals { get; set; }
        /// <summary>
        /// merge options captions.
        /// </summary>
        IMergeOptionsCaptions Captions { get; set; }
        /// <summary>
        /// merge options sortings.
        /// </summary>
        IMergeOptionsSorts Sortings { get; set; }
        /// <summary>
        /// merge options suppressions.
        /// </summary>
        IMergeOptionsSuppressions Suppressions { get; set; }
        /// <summary>
        /// merge options breaks.
        /// </summary>
        IMergeOptionsBreaks Breaks { get; set; }
        /// <summary>
        /// merge options numberformattings.
        /// </summary>
        IMergeOptionsNumberFormattings NumberFormattings { get; set; }
        /// <summary>
        /// merge options sizes.
        /// </summary>
        IMergeOptionsSizes Sizes { get; set; }
        /// <summary>
        /// merge options headers
        /// </summary>
        IMergeOptionsHeaders Headers { get; set; }
        /// <summary>
        /// merge options exports.
        /// </summary>
        IMergeOptionsExport Export { get; set; }
        /// <summary>
        /// merge options charts.
        /// </summary>
        IMergeOptionsChart Chart { get; set; }
        /// <summary>
        /// The advanced sort definitions, applied in addition to the plain Sortings.
        /// </summary>
        IMergeOptionsAdvancedSorts AdvancedSorts { get; set; }
        /// <summary>
        /// returns a AVS specific merge options.
        /// </summary>
        /// <returns>AVS Version of mergeoptions.</returns>
        MergeOptions ToAVSMergeOptions();
	}
}
