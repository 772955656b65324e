/*
 * Collects string keys as constants, grouped into static classes by the kind of object they name
 * keys for: merge and table options, number formatting, cross-tab settings, portfolio items and
 * portfolio links. Every member is const, so its value is copied into each assembly that reads it
 * at compile time; changing a value means rebuilding those callers too. Several values repeat
 * across classes, such as "calculations", "results" and "portfolio", so a key found by its value
 * alone can't tell which class it belongs to.
 */
namespace VelsaTix.Survey.UserData
{
	public static class eJSONMergeOptions
	{
		// entities
		public const string Rows = "rows";
		public const string Columns = "columns";
		public const string Edges = "edges";

		// options
		public const string Nested = "nested";
		public const string Calculations = "calculations";
		public const string Results = "results";
		public const string RawData = "rawData";
		public const string Total = "total";
		public const string ShowCaption = "showCaption";
		public const string Suppression = "suppression";
		public const string Sort = "sort";
		public const string BreakTable = "breakTable";
		public const string BreakTableOnResponses = "breakTableOnResponses";
		public const string BreakChart = "breakChart";
		public const string CopyTotal = "copyTotal";

		public const string TotalQuestion = "totalQuestion";
		/// <summary>
		/// The value is "onTheirOwnRow", singular, while the member name ends in Rows; only the
		/// string value is ever compared or written.
		/// </summary>
		public const string OnTheirOwnRows = "onTheirOwnRow";
		public const string Align = "align";
		public const string TopLeftCell = "topLeftCell";
		public const string Footnote = "footnote";
		public const string SinglePage = "singlePage";
		public const string TransposeTable = "transposeTable";
		public const string TransposeChart = "transposeChart";
		public const string Superpose = "superpose";
		// in Limitations object
		public const string OverrideSubPopulations = "overrideSubPopulations";
		// New added for suppression
		public const string UseUnweightedForSuppression = "useUnweightedForSuppression";
		// New added for Cleanup script
		public const string CleanupScript = "cleanupScript";
		// advanced sort
		public const string AdvancedSort = "advancedSort";
		/// <summary>
		/// "calculation" is the singular form and a separate key from Calculations ("calculations")
		/// above.
		/// </summary>
		public const string Calculation = "calculation";
		public const string Question = "question";
		/// <summary>
		/// The member names carry a Question prefix, but the keys themselves are only "shortcut"
		/// and "key".
		/// </summary>
		public const string QuestionShortcut = "shortcut";
		public const string QuestionKey = "key";
		public const string ResponseIndex = "responseIndex";
		public const string Ascending = "ascending";
		public const string CalculationScript = "calculationScript"; // variable name;
		public const string CalculationBaseScript = "calculationBaseScript"; //variable name;

		// RawData Options
		public const string RawDataResponsesSeparator = "separator"; // string
		public const string RawDataDisplayValue = "displayValue";
		public const string RawDataReplaceNumericDKBy = "replaceNumericDKBy"; // string
		public const string RawDataReplaceNumericNABy = "replaceNumericNABy"; // string
		public const string RawDataReplaceDateTimeDKBy = "replaceDateTimeDKBy"; // string
		public const string RawDataReplaceDateTimeNABy = "replaceDateTimeNABy"; // string
		public const string RawDataDateTimeFormat = "dateTimeFormat"; // string
	}

	/// <summary>
	/// None of these keys repeats a value used by the other classes in this file.
	/// </summary>
	public static class eJSONNumberFormatting
	{
		public const string Digits = "digits";
		public const string PercentSign = "percentSign";
		public const string Parenthesis = "parenthesis";
		public const string ReplaceZeroBy = "replaceZeroBy";
		public const string ReplaceSmallBy = "replaceSmallBy";
	}

	/// <summary>
	/// Calculations has the same value, "calculations", as eJSONMergeOptions.Calculations.
	/// </summary>
	public static class eJSONXTabSettings
	{
		public const string Calculations = "calculations";
		public const string CurrentSurveyOnly = "currentSurveyOnly";
	}

	/// <summary>
	/// Portfolio and Results repeat values from eJSONPortfolioLink and eJSONMergeOptions; Error is
	/// unique to this class.
	/// </summary>
	public static class eJSONPortfolioItem
	{
		public const string Portfolio = "portfolio";
		public const string Items = "items";
		public const string Results = "results";

		public const string Error = "error";
	}

	// ------------------------ Portfolio link options ----------------------------

	public static class eJSONPortfolioLink
	{
		/// <summary>
		/// The value is the same "portfolio" string as eJSONPortfolioItem.Portfolio.
		/// </summary>
		public const string Portfolio = "portfolio";
		
		public const string LinkId = "linkId";
		public const string ExpireAt = "expireAt";

		public const string DefaultEntity = "defaultEntity";
		/// <summary>
		/// DefaultEntity and DefaultEntities differ only by the plural, as do Resource and
		/// Resources below; each form is its own key.
		/// </summary>
		public const string DefaultEntities = "defaultEntities";
		public const string Visibility = "visibility";
		public const string SelectionMode = "selectionMode";
		public const string AllowedEntities = "allowedEntities";

		public const string Waves = "waves";
		public const string ProfileRows = "profileRows";
		public const string ProfileColumns = "profileColumns";
		public const string ProfileEdges = "profileEdges";

		public const string Footer = "footer";

		public const string DefaultPortfolioItem = "defaultPortfolioItem";

		// UI
		public const string Layout = "layout";
		public const string Theme = "theme";
		public const string Resources = "resources";
		/// <summary>
		/// Resource entries use short generic keys such as "title", "action", "guid" and "url",
		/// which appear in no other class here.
		/// </summary>
		public const string ResourceTitle = "title";
		public const string ResourceAction = "action";
		public const string ResourceGUID = "guid";
		public const string ResourceUrl = "url";

		public const string Resource = "resource";

	}
}
