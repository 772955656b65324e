/*
 * Declares string constants used as keys for portfolio tokens, JSON portfolio fields and loading
 * item types. It also declares a settings holder whose constructor fills in defaults for anything
 * not supplied.
 */
using VelsaTix.WeldeTra;
using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;
using MelveZo;

namespace VelsaTix.Analysis.UserData
{
    /// <summary>
    /// Each of these classes is a holder of string constants rather than an enum, so values are
    /// compared as text and case matters.
    /// </summary>
    public sealed class ePortfolioTokenOptions
    {
        public const string Portfolio = "portfolio";
        public const string PortfolioItem = "portfolioItem";
        public const string SubPopulation = "subpopulation";
    }

    public sealed class eJSONPortfolioItem
    {
        public const string Portfolio = "portfolio";
        public const string Items = "items";
        public const string Title = "title";
        public const string Rows = "rows";
        public const string Columns = "columns";
        public const string Edges = "edges";
        public const string ExcludedWaves = "excludedWaves";
        public const string TabStyle = "tabStyle";
        public const string Chart = "chart";
        public const string Calculations = "calculations";
        public const string Settings = "settings";
        public const string Results = "results";
        public const string Error = "error";
    }

    public sealed class ePortfolioItemLoadingTypeItem
    {
        public const string SUBPOPULATION = "SubPopulation";
        public const string CALCULATED_QUESTION = "CalculatedQuestion";
        public const string XTAB_SETTINGS = "XTabSettings";
        public const string TAB_STYLE = "TabStyle";
        public const string CHART_TEMPLATE = "ChartTemplate";
    }

    public class JSONPortfolioSettings
    {
        /// <summary>
        /// Every argument is optional. A null questionSettings or xTabSettings is replaced by a
        /// default instance built with the arguments shown, so both properties are non-null right
        /// after construction, although their setters still accept null later. OnlyWithToken starts
        /// false and TokenOptions starts as an empty Hashtable, whatever the arguments.
        /// </summary>
        public JSONPortfolioSettings(bool verbose = false, bool withResults = false, JSONQuestionSettings questionSettings = null, JSONXTabSettings xTabSettings = null)
        {
            OnlyWithToken = false;
            TokenOptions = new System.Collections.Hashtable();

            Verbose = verbose;
            WithResults = withResults;
            if (questionSettings == null)
            {
                questionSettings = new JSONQuestionSettings(null, false, false, false);
            }
            QuestionSettings = questionSettings;
            if (xTabSettings == null)
            {
                xTabSettings = new JSONXTabSettings("html", "html", 0, 0, false, false);
            }
            XTabSettings = xTabSettings;
        }

        /// <summary>
        /// Starts empty and is not filled by the constructor.
        /// </summary>
        public System.Collections.Hashtable TokenOptions { get; set; }
        public bool Verbose { get; set; }
        public bool WithResults { get; set; }
        public bool OnlyWithToken { get; set; }
        public JSONQuestionSettings QuestionSettings { get; set; }
        public JSONXTabSettings XTabSettings { get; set; }
    }
}
