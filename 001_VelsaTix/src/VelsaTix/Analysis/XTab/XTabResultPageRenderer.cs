/*
 * Constants shared by tabulation results: which kind a page is, where a profile sits, short keys
 * for table and chart markup, and the JSON property names of pages and definitions. Writing and
 * reading only agree when both sides use the same constant, so a value changed here changes it for
 * every user of that constant.
 */
using VelsaTix.Core;
using VelsaTix.Export;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Analysis.XTab
{
    public enum eXTabResultType
    {
        Table,
        Chart
    }

    public enum eXTabProfileLocation
    {
        Rows,
        Columns,
        Edges
    }

    /// <summary>
    /// Values repeat: Header and Height are both "h", Row and Right are both "r", and Column,
    /// Center and Value are all "c". These keys can only be told apart by where they appear, and
    /// editing one leaves the others unchanged.
    /// </summary>
    public static class XmlMap
    {
        public const string Header = "h";
        public const string Footer = "f";
        public const string Title = "t";
        public const string Row = "r";
        public const string Column = "c";

        public const string ChartDefinition = "def";
        public const string ChartData = "data";
        public const string ChartCaptionOfQuestionInRow = "qRow";
        public const string ChartCaptionOfQuestionInColumn = "qCol";
        public const string ChartValue = "v";

        public const string Left = "l";
        public const string Center = "c";
        public const string Right = "r";
        public const string Align = "al";
        public const string Value = "c";
        public const string Colspan = "cs";
        public const string Rowspan = "rs";
        public const string ClassnameMain = "cl";
        public const string ClassnameBorderBottom = "brB";
        public const string ClassnameBorderRight = "brR";
        public const string Visible = "isV";
        public const string Height = "h";
        public const string Width = "w";
        public const string Style = "st";
        public const string Id = "id";
        public const string CalculationId = "calcId";
        public const string RowId = "rowIdx";
        public const string ColId = "colIdx";
    }

    /// <summary>
    /// Despite the e prefix, eJSONPage and eJSONXTabDefinition are static classes of string
    /// constants, not enums, so their members cannot be cast to or from integers.
    /// </summary>
    public static class eJSONPage
    {
        public const string Output = "output";
        public const string FormatJSON = "json";
        public const string FormatHTML = "html";
    }

    public static class eJSONXTabDefinition
    {
        public const string Title = "title";
        public const string Rows = "rows";
        public const string Columns = "columns";
        public const string Edges = "edges";
        public const string ExcludedWaves = "excludedWaves";
        public const string TabStyle = "tabStyle";
        public const string Chart = "chart";
        public const string Calculations = "calculations";
        public const string Settings = "settings";
    }
}
