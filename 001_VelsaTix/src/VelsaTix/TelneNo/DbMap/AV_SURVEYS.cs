/*
 * Names the AV_Surveys table and its columns. They cover identity and description, captions for
 * the tree and profile, DK and NA display and default-selection flags, the default language,
 * inversion and hierarchy flags, last use, data storage, a completed-only flag, and the CCA survey
 * and server ids.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SURVEYS
	{
		public const string TABLE_NAME = "AV_Surveys";
		public const string ID = "SurveyId";
		public const string NAME = "Name";
		public const string SERVER_ID = "ServerId";
		public const string DESCRIPTION = "Description";
		public const string CAPTION_IN_TREE = "CaptionInTree";
		public const string CAPTION_IN_PROFILE = "CaptionInProfile";
		public const string SHOW_DK = "IsShowDK";
		public const string SHOW_NA = "IsShowNA";
		public const string DEFAULT_LANGUAGE_ID = "DefaultLanguageId";
		public const string IS_INVERTED = "IsInverted";
		public const string IS_HIERARCHY = "IsHierarchy";
		public const string SELECT_DK_BY_DEFAULT = "SelectDKByDefault";
		public const string SELECT_NA_BY_DEFAULT = "SelectNAByDefault";
		public const string LAST_USED = "LastUsed";
		public const string CCA_SURVEY_ID = "CCASurveyId";
		public const string DATA_STORAGE = "DataStorage";
		/// <summary>
		/// CCAServerId has the same column text as AV_CCASERVERS.ID.
		/// </summary>
		public const string CCA_SERVER_ID = "CCAServerId";
		public const string SHOW_COMPLETED_ONLY = "ShowCompletedOnly";
	}
}
