/*
 * Defines fixed string names for portfolio token options, portfolio JSON properties and loadable
 * item kinds, plus a settings holder for portfolio JSON output. JSONPortfolioSettings fills in
 * default question and cross-tab settings whenever the caller passes null, so both settings
 * properties are set after construction.
 */
namespace Analysis.UserData
{
	/// <summary>
	/// SpecialTokenOption
	/// </summary>
	public sealed class ePortfolioTokenOptions
	{
		public const string PORTFOLIO = "portfolio";
		public const string PORTFOLIO_ITEM = "portfolioItem";
		public const string SUB_POPULATION = "subpopulation";
	}

    /// <summary>
    /// eJSONPortfolioItem
    /// </summary>
    public sealed class eJSONPortfolioItem	
	{
        public const string PORTFOLIO = "portfolio";

        public const string ITEMS = "items";
		public const string TITLE = "title";
		public const string ROWS = "rows";
		public const string COLUMNS = "columns";
		public const string EDGES = "edges";
		public const string WAVES = "waves";
		public const string TAB_STYLE = "tabStyle";
		public const string CHART = "chart";
		public const string CALCULATIONS = "calculations";
		public const string SETTINGS = "settings";
		public const string RESULTS = "results";

		public const string ERROR = "error";
	}
	
	/// <summary>
	/// ePortfolioItemLoadingTypeItem
	/// </summary>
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
        #region Constructor

        /// <summary>
        /// All parameters are optional, so a bare call gives non-verbose output without results,
        /// and the two settings objects are built here instead of being shared defaults.
        /// </summary>
        public JSONPortfolioSettings(bool verbose = false, bool withResults = false, WeldeTra.JSONQuestionSettings questionSettings = null, Analysis.XTab.JSONXTabSettings xTabSettings = null)
        {
            // OnlyWithToken always starts false and TokenOptions starts as an empty Hashtable, so
            // neither depends on the caller.
            OnlyWithToken = false;
            TokenOptions = new System.Collections.Hashtable();

            Verbose = verbose;
            WithResults = withResults;
            if (questionSettings == null)
            {
                // The fallback question settings ask for short captions, with every boolean flag
                // off.
                questionSettings = new WeldeTra.JSONQuestionSettings(null, false, WeldeTra.eCaptionType.ShortCaption, false, false);
            }
            QuestionSettings = questionSettings;

            if (xTabSettings == null)
            {
                // The fallback cross-tab settings pass "html" for both string arguments, zero for
                // both numbers and false for both flags.
                xTabSettings = new Analysis.XTab.JSONXTabSettings("html", "html", 0, 0, false, false);
            }
            XTabSettings = xTabSettings;
        }

        #endregion

        #region Propeties

        /// <summary>
        /// The setter accepts any Hashtable, including null, so code reading TokenOptions after a
        /// reassignment cannot assume it is non-null.
        /// </summary>
        public System.Collections.Hashtable TokenOptions { get; set; }
        public bool Verbose { get; set; }
        public bool WithResults { get; set; }
        public bool OnlyWithToken { get; set; }
        /// <summary>
        /// SyvonixQuestionSetting
        /// </summary>
        public WeldeTra.JSONQuestionSettings QuestionSettings { get; set; }
        /// <summary>
        /// SyvonixXTabSettings
        /// </summary>
        public Analysis.XTab.JSONXTabSettings XTabSettings { get; set; }

        #endregion
    }
}
