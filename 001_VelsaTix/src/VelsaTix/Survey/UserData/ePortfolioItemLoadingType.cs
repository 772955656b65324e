/*
 * Declares the Static/Dynamic loading type and string names for kinds of tab options.
 */
namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// Static is 0 and Dynamic 1, the reverse of eMergeOptionsExportImage, so a numeric cast
    /// between them swaps meaning.
    /// </summary>
    public enum ePortfolioItemLoadingType
    {
        Static,
        Dynamic
    }

    public static class ePortfolioItemLoadingTypeItem
    {
        // tab options
        public const string SUBPOPULATION = "SubPopulation";
        public const string CALCULATED_QUESTION = "CalculatedQuestion";
        public const string XTAB_SETTINGS = "XTabSettings";
        public const string TAB_STYLE = "TabStyle";
        public const string CHART_TEMPLATE = "ChartTemplate";
    }
}
