/*
 * Gathers the table and column names for rows keyed by group, user and package ids, each row
 * carrying its own settings. The constants fall into sets: identifying ids, selection defaults,
 * question filters per table axis, default questions per axis, and references to waves, styles,
 * templates and settings. Because these are const, their values are compiled into calling code, so
 * changing one requires rebuilding every caller.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_GROUPSURVEYPACKAGES
	{
		public const string TABLE_NAME="AV_GroupSurveyPackages";
		public const string GROUP_ID = "GroupId";
		public const string USER_ID = "UserId";
		public const string PACKAGE_ID = "PackageId";
		public const string LANGUAGE_ID = "LanguageId";
		public const string ALL_INTERVIEW_SUBPOPULATION_ID = "SubPopulationId";
		/// <summary>
		/// The constant names differ from the column text: ALL_INTERVIEW_SUBPOPULATION_ID maps to
		/// SubPopulationId, and SELECTED_SUBPOPULATION_ID maps to DefaultSubPopulationId.
		/// </summary>
		public const string SELECTED_SUBPOPULATION_ID = "DefaultSubPopulationId";

		public const string WEIGHTING_ID = "WeightingId";
		public const string UNIVERSE_ID = "UniverseId";
		public const string IS_OFFLINE = "IsOffLine";

		/// <summary>
		/// Each axis (row, col and edge) has a mode column and a list column, paired by name.
		/// </summary>
		public const string FILTRED_QUESTIONS_IN_ROW_MODE = "NotAllowedQuestionInRowMode";
		public const string FILTRED_QUESTIONS_IN_ROW = "NotAllowedQuestionInRow";
		public const string FILTRED_QUESTIONS_IN_COL_MODE = "NotAllowedQuestionInColMode";
		public const string FILTRED_QUESTIONS_IN_COL = "NotAllowedQuestionInCol";
		public const string FILTRED_QUESTIONS_IN_EDGE_MODE = "NotAllowedQuestionInEdgeMode";
		public const string FILTRED_QUESTIONS_IN_EDGE = "NotAllowedQuestionInEdge";

		/// <summary>
		/// One default-questions column per axis, in the same row, column and edge order as the
		/// filter pairs above.
		/// </summary>
		public const string DEFAULT_QUESTIONS_IN_ROW = "DefaultQuestionsInRow";
		public const string DEFAULT_QUESTIONS_IN_COLUMN = "DefaultQuestionsInColumn";
		public const string DEFAULT_QUESTIONS_IN_EDGE = "DefaultQuestionsInEdge";
        public const string ALLOWED_WEIGHTINGS = "AllowedWeighting";

		public const string LEVEL_ID = "LevelId";
		public const string WAVE_IDS="WaveIds";
		public const string ALLOWED_WAVES = "AllowedWaveIds";
		public const string TABSTYLE_ID = "TabStyleId";
		public const string CHARTTEMPLATE_ID = "ChartTemplateId";
		public const string SETTINGS_ID = "SettingsId";
		public const string LOADING_OPTIONS = "LoadingOptions";
        public const string CAPTION_IN_TREE = "CaptionInTree";
        public const string CAPTION_IN_PROFILE = "CaptionInProfile";
	}

}
