/*
 * Declares the tree of merge options. IMergeOptions groups thirteen sub-option interfaces, each
 * with its own XML conversion and typed ICloneable, and converts the whole tree to
 * DorreVan.MergeOptions. Several groups share shapes. IRowColEdge<T> gives one value per row,
 * column and edge for totals, sorts, suppressions and advanced sorts. IMergeOptionsBreaksBase
 * gives the same four paging flags to breaks and charts. Number formats are declared twice: as
 * IMergeOptionsNumberFormatting, and as the JSON-capable INumberFormatting reached through
 * ToNumberFormatting. The file also holds string constants for calculation JSON and several small
 * enums.
 */
using System;
using DorreVan;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;

namespace VelsaTix.Survey.UserData
{
    public interface IMergeOptions : IXmlTransformable, ICloneable<IMergeOptions>, IJSONTransformableVerbosable
    {
        IMergeOptionsTotals Totals
        {
            get;
            set;
        }

        IMergeOptionsCaptions Captions
        {
            get;
            set;
        }

        IMergeOptionsSorts Sortings
        {
            get;
            set;
        }

        IMergeOptionsSuppressions Suppressions
        {
            get;
            set;
        }

        IMergeOptionsCleanup Cleanup
        {
            get;
            set;
        }

        IMergeOptionsBreaks Breaks
        {
            get;
            set;
        }

        IMergeOptionsNumberFormattings NumberFormattings
        {
            get;
            set;
        }

        IMergeOptionsSizes Sizes
        {
            get;
            set;
        }

        IMergeOptionsHeaders Headers
        {
            get;
            set;
        }

        IMergeOptionsExport Export
        {
            get;
            set;
        }

        IMergeOptionsChart Chart
        {
            get;
            set;
        }

        IMergeOptionsAdvancedSorts AdvancedSorts
        {
            get;
            set;
        }

        IMergeOptionsRawData RawData
        {
            get;
            set;
        }

        /// <summary>
        /// Produces the DorreVan.MergeOptions counterpart of the whole tree, so each sub-option
        /// group above feeds into one returned object.
        /// </summary>
        DorreVan.MergeOptions ToAVSMergeOptions();

        /// <summary>
        /// Returns a JSONBuilder instead of finished text and takes the verbose flag as a
        /// parameter, next to the members inherited from IJSONTransformableVerbosable.
        /// </summary>
        JSONBuilder ToJSONBuilder(bool verbose);
    }

    /// <summary>
    /// Holds the text settings for raw data: a separator for responses, a display mode, and four
    /// replacement strings split by numeric versus date-time and by DK versus NA, plus a date-time
    /// format string. Unlike most groups here it also extends IJSONTransformable.
    /// </summary>
    public interface IMergeOptionsRawData : IXmlTransformable, IJSONTransformable, ICloneable<IMergeOptionsRawData>
    {
        string ResponsesSeparator
        {
            get;
            set;
        }

        eRawDataDisplayValue DisplayValue
        {
            get;
            set;
        }

        string ReplaceNumericDKBy
        {
            get;
            set;
        }

        string ReplaceNumericNABy
        {
            get;
            set;
        }

        string ReplaceDateTimeDKBy
        {
            get;
            set;
        }

        string ReplaceDateTimeNABy
        {
            get;
            set;
        }

        string DateTimeFormat
        {
            get;
            set;
        }
    }

    /// <summary>
    /// These four paging flags are inherited by both IMergeOptionsBreaks and IMergeOptionsChart, so
    /// code typed against this base can read or set them on either one.
    /// </summary>
    public interface IMergeOptionsBreaksBase
    {
        bool OnePagePerQuestionInRow
        {
            get;
            set;
        }

        bool OnePagePerQuestionInColumn
        {
            get;
            set;
        }

        bool BreakRowFirst
        {
            get;
            set;
        }

        bool Transpose
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds eleven settings to the four base flags; CalculationAlignment is the only int among them
    /// and the rest are booleans.
    /// </summary>
    public interface IMergeOptionsBreaks : IMergeOptionsBreaksBase, IXmlTransformable, ICloneable<IMergeOptionsBreaks>
    {
        bool OnePageForEveryThing { get; set; }
        int CalculationAlignment { get; set; }
        bool OnePagePerQuestionInEdge { get; set; }
        bool OnePagePerResponseInEdge { get; set; }
        bool GroupSuperposableQuestionInRows { get; set; }
        bool BreakAccordingToPageLayout { get; set; }
        bool CopyTotalRowsInBreaks { get; set; }
        bool CopyTotalColumnInBreaks { get; set; }
        bool RunBrokenTabsIndependently { get; set; }
        bool OverrideSubPopulations { get; set; }
        bool NestEdges { get; set; }
    }

    /// <summary>
    /// Declares no members of its own, so chart paging uses only the four base flags, kept apart
    /// from the table Breaks settings as its own property on IMergeOptions.
    /// </summary>
    public interface IMergeOptionsChart : IMergeOptionsBreaksBase, IXmlTransformable, ICloneable<IMergeOptionsChart>
    {
    }

    /// <summary>
    /// Holds one IMergeOptionsAdvancedSort per axis, whereas Sortings holds only a plain int per
    /// axis.
    /// </summary>
    public interface IMergeOptionsAdvancedSorts : IRowColEdge<IMergeOptionsAdvancedSort>, IXmlTransformable, ICloneable<IMergeOptionsAdvancedSorts>
    {
    }

    /// <summary>
    /// Three caption settings are plain ints rather than enum members, so the type does not limit
    /// their range; the other fifteen members are boolean switches.
    /// </summary>
    public interface IMergeOptionsCaptions : IXmlTransformable, ICloneable<IMergeOptionsCaptions>
    {
        int QuestionCaptionTabType { get; set; }
        int QuestionCaptionTitleType { get; set; }
        int QuestionCaptionSuperpositionType { get; set; }
        bool ShowCalculationCaptions { get; set; }
        bool QuestionCaptionsInTheirOwnRow { get; set; }
        bool EdgeCaptionsInTheirOwnColumn { get; set; }
        bool EmptyRowPerQuestion { get; set; }
        bool EmptyRowPerResponse { get; set; }
        bool EmptyColumnPerEdge { get; set; }
        bool ShowQuestionCaptionsInRow { get; set; }
        bool ShowQuestionCaptionsInColumn { get; set; }
        bool ShowQuestionCaptionsInEdge { get; set; }
        bool ShowResponseCaptionsInRow { get; set; }

        bool ShowColumnOrderLetterForSig { get; set; }

        bool ShowRowOrderLetterForSig { get; set; }

        bool ShowColumnOrderLetterInEdgeTotal { get; set; }
        bool ShowColumnOrderLetterInTotal { get; set; }
        bool SuperposeResponses { get; set; }
    }

    public interface IMergeOptionsCleanup : IXmlTransformable, ICloneable<IMergeOptionsCleanup>
    {
        string CleanupScript { get; set; }
    }

    /// <summary>
    /// IsDefault lets a caller test whether these export settings differ from their defaults;
    /// IPortfolioSettings.ExportOptions in the portfolio model uses this same type.
    /// </summary>
    public interface IMergeOptionsExport : IXmlTransformable, ICloneable<IMergeOptionsExport>
    {
        eMergeOptionsExportImage ImageType { get; set; }
        bool IsSummaryPage { get; set; }
        bool IsSingleDocument { get; set; }
        bool IsOneTabPerSheet { get; set; }
        /// <summary>
        /// The summary header and footer reuse IMergeOptionsHeader, the same type that
        /// IMergeOptionsHeaders uses for page headers and footers.
        /// </summary>
        IMergeOptionsHeader SummaryHeader { get; set; }
        IMergeOptionsHeader SummaryFooter { get; set; }
        string SummaryNumeralResult { get; set; }
        string SummaryNumeralPage { get; set; }

        bool IsDefault();
    }

    /// <summary>
    /// Three text zones and an integer height; IsDefault is declared here as well as on
    /// IMergeOptionsExport.
    /// </summary>
    public interface IMergeOptionsHeader : IXmlTransformable, ICloneable<IMergeOptionsHeader>
    {
        string Left { get; set; }
        string Center { get; set; }
        string Right { get; set; }
        int Height { get; set; }

        bool IsDefault();
    }

    public interface IMergeOptionsHeaders : IXmlTransformable, ICloneable<IMergeOptionsHeaders>
    {
        string TopLeft { get; set; }
        string Footnote { get; set; }
        /// <summary>
        /// Headers and Footers are each a single IMergeOptionsHeader despite their plural names,
        /// and each carries its own Left, Center, Right and Height.
        /// </summary>
        IMergeOptionsHeader Headers { get; set; }
        IMergeOptionsHeader Footers { get; set; }
    }

    /// <summary>
    /// Declares three separate formats for counts, percentages and other values, plus one Alignment
    /// shared by all three.
    /// </summary>
    public interface IMergeOptionsNumberFormattings : IXmlTransformable, ICloneable<IMergeOptionsNumberFormattings>
    {
        IMergeOptionsNumberFormatting Count { get; set; }
        IMergeOptionsNumberFormatting Percentage { get; set; }
        IMergeOptionsNumberFormatting Other { get; set; }
        int Alignment { get; set; }
    }

    /// <summary>
    /// Format accepts an untyped object. ToNumberFormatting yields an INumberFormatting with
    /// matching fields under shorter names, such as PercentageSign and Parenthesis. The int
    /// ReplaceSmallThreshold fits the double SmallThreshold there without loss, but a fractional
    /// double such as 0.5 has no exact int form here.
    /// </summary>
    public interface IMergeOptionsNumberFormatting : IXmlTransformable, ICloneable<IMergeOptionsNumberFormatting>
    {
        int Digits { get; set; }
        bool ShowPercentageSign { get; set; }
        bool WrapTextWithParenthesis { get; set; }
        bool EnableZeroReplacement { get; set; }
        string ReplaceZeroBy { get; set; }
        bool EnableSmallReplacement { get; set; }
        int ReplaceSmallThreshold { get; set; }
        string ReplaceSmallBy { get; set; }

        string Format(object value);
        INumberFormatting ToNumberFormatting();
    }

    public interface INumberFormatting : IXmlTransformable, ICloneable<INumberFormatting>, IJSONTransformable
    {
        int Digits { get; set; }
        bool PercentageSign { get; set; }
        bool Parenthesis { get; set; }
        bool EnableZeroReplacement { get; set; }
        string ReplaceZeroBy { get; set; }
        bool EnableSmallReplacement { get; set; }
        double SmallThreshold { get; set; }
        string ReplaceSmallBy { get; set; }
    }

    /// <summary>
    /// Combines margins, title placement and two cell-size sets, one for default cells and one for
    /// title cells, each with minimum and maximum width and height, plus two equal-size flags.
    /// </summary>
    public interface IMergeOptionsSizes : IXmlTransformable, ICloneable<IMergeOptionsSizes>
    {
        IMergeOptionsSizeMargins Margins { get; set; }
        IMergeOptionsSizeTitle Title { get; set; }
        IMergeOptionsSizeCell DefaultCells { get; set; }
        IMergeOptionsSizeCell TitleCells { get; set; }
        bool SameColumnsWidth { get; set; }
        bool SameRowsHeight { get; set; }
    }

    public interface IMergeOptionsSizeMargins : IXmlTransformable, ICloneable<IMergeOptionsSizeMargins>
    {
        int Right { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Bottom { get; set; }
    }

    public interface IMergeOptionsSizeTitle : IXmlTransformable, ICloneable<IMergeOptionsSizeTitle>
    {
        bool Visible { get; set; }
        int LocationTop { get; set; }
        int Alignment { get; set; }
    }

    public interface IMergeOptionsSizeCell : IXmlTransformable, ICloneable<IMergeOptionsSizeCell>
    {
        int WidthMin { get; set; }
        int WidthMax { get; set; }
        int HeightMin { get; set; }
        int HeightMax { get; set; }
    }

    /// <summary>
    /// Stores a single int per axis through IRowColEdge&lt;int&gt;; UseUnweightingData also appears
    /// on IMergeOptionsSuppressions.
    /// </summary>
    public interface IMergeOptionsSorts : IRowColEdge<int>, IXmlTransformable, ICloneable<IMergeOptionsSorts>
    {
        bool UseUnweightingData { get; set; }
    }

    /// <summary>
    /// Each axis gets an IMergeOptionsSuppression, which pairs an Activate flag with a double
    /// ThresholdValue; the three switches here apply across the axes.
    /// </summary>
    public interface IMergeOptionsSuppressions : IRowColEdge<IMergeOptionsSuppression>, IXmlTransformable, ICloneable<IMergeOptionsSuppressions>
    {
        bool UseUnweightingData { get; set; }
        bool Enabled3WaySuppression { get; set; }
        bool TreatEdgesIndividually { get; set; }
    }

    public interface IMergeOptionsSuppression : IXmlTransformable, ICloneable<IMergeOptionsSuppression>
    {
        bool Activate { get; set; }
        double ThresholdValue { get; set; }
    }

    /// <summary>
    /// Gives four total settings in all, row, column and edge from IRowColEdge plus Question, each
    /// with Visible, ShowAtBeginning and Caption.
    /// </summary>
    public interface IMergeOptionsTotals : IRowColEdge<IMergeOptionsTotal>, IXmlTransformable, ICloneable<IMergeOptionsTotals>
    {
        IMergeOptionsTotal Question { get; set; }
    }

    public interface IMergeOptionsTotal : IXmlTransformable, ICloneable<IMergeOptionsTotal>
    {
        bool Visible { get; set; }
        bool ShowAtBeginning { get; set; }
        string Caption { get; set; }
    }

    /// <summary>
    /// Identifies a question both by key and by shortcut and a response by integer index, and
    /// converts to a ProfileAdvancedSortResponse.
    /// </summary>
    public interface IMergeOptionsAdvancedSort : ICloneable<IMergeOptionsAdvancedSort>, IXmlTransformable
    {
        string QuestionKey { get; set; }
        string QuestionShortcut { get; set; }
        int ResponseIndex { get; set; }
        bool Ascending { get; set; }
        int CalculationCode { get; set; }
        string Script { get; set; }
        string BaseScript { get; set; }
        IItemProperties Properties { get; set; }

        ProfileAdvancedSortResponse ToAVSResponseAdvancedSort();
    }

    /// <summary>
    /// These are const strings, so C# copies their values into every assembly that references them,
    /// and changing one requires rebuilding those callers. Some values differ from their member
    /// names: CfExtendTo is "extend", and the ranking values carry no prefix.
    /// </summary>
    public static class eJSONCalculation
    {
        public const string
            Dimension = "dimension",
            Table = "table",
            Chart = "chart",
            Code = "code",
            Hidden = "hidden",
            DisplayAtIntersection = "displayAtIntersection",
            DisplayInRows = "displayInRows",
            DisplayInColumns = "displayInColumns",
            TotalImplicit = "totalImplicit",
            RunTotalsInSubLevel = "runTotalsInSubLevel",
            TotalInRows = "totalInRows",
            TotalInColumns = "totalInColumns",
            Script = "script",
            BaseScript = "baseScript";

        public const string
            Ranking = "ranking",
            RankingActive = "active",
            RankingOrientation = "orientation",
            RankingDigits = "digits",
            RankingAscending = "ascending";

        public const string
            ConditionalFormattings = "conditionalFormattings",
            CfCondition = "condition",
            CfExtendTo = "extend",
            CfTotalRow = "totalRow",
            CfTotalColumn = "totalColumn",
            CfCrossTab = "crossTab",
            CfValues = "values";

        public const string
            NumberFormatting = "numberFormatting",
            AdvancedOptions = "advancedOptions";
    }

    /// <summary>
    /// Values are implicit: All is 0, Flat is 1 and Cross is 2. In eCalculationType, Flat is 0 and
    /// Cross is 1, so casting a number from one enum to the other mismatches.
    /// </summary>
    public enum eJSONCalculationDimension
    {
        All,
        Flat,
        Cross
    }

    public interface IRankingOptions : IXmlTransformable, ICloneable<IRankingOptions>, IJSONTransformable
    {
        bool IsActivate { get; set; }
        eRankingOrientation Orientation { get; set; }
        int SignificantDigit { get; set; }
        bool IsAscending { get; set; }
    }

    [Serializable]
    public enum eCalculatedQuestionType
    {
        Numeric,
        Closed,
        Probability
    }

    /// <summary>
    /// Holds one T for each of three axes. ComVisible(false) keeps this generic interface out of
    /// COM type export.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IRowColEdge<T>
    {
        T Row
        {
            get;
            set;
        }

        T Column
        {
            get;
            set;
        }

        T Edge
        {
            get;
            set;
        }
    }
}
