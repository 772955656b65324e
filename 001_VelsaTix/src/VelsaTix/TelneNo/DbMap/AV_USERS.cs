/*
 * Names the AV_Users table and its columns. They cover identity, links to the creator, group,
 * company, right and language, login, password and email, the connection and password-change
 * dates, saved interface choices, and account, token and default survey fields.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_USERS
	{
		public const string TABLE_NAME = "AV_Users";
		public const string ID = "UserId";
		public const string NAME = "UserName";
		public const string CREATED_BY = "CreatedBy";
		public const string GROUP_ID = "GroupId";
		public const string COMPANY_ID = "CompanyId";
		public const string RIGHT_ID = "RightId";
		public const string LANGUAGE_ID = "LanguageId";
		public const string LOGIN = "UserLogin";
		public const string PASSWORD = "UserPassword";
		public const string EMAIL = "UserEmail";
		public const string LAST_PASSWORD_CHANGE = "DateOfPasswordChange";
		public const string LAST_CONNEXION_DATE = "DateOfLastConnexion";
		public const string IS_DISABLED = "IsDisabled";
		public const string LAST_KEYWORD_SEP = "LatestKeyWordSeparator";
		public const string IS_BREAK_LINE = "isUseBreakLine";
		public const string LAST_SUBPOPULATION_MODE = "LatestSubPopMode";
		public const string PROFILE_DEFINITION_VIEW_MODE = "ProfileDefViewMode";
		public const string LAST_SURVEY_ID = "LatestSurveyId";
		public const string IS_VIRTUAL = "IsVirtual";
		public const string SURVEY_DIRECTORY = "SurveyDirectory";
		/// <summary>
		/// The value, not the constant name, must match the column exactly, as with AuthencityToken
		/// and DateOfLastConnexion here.
		/// </summary>
		public const string AUTHENTICITY_TOKEN = "AuthencityToken";
		public const string SAM_ACCOUNT_NAME = "SAMAccountName";
		public const string DEFAULT_SURVEY = "DefaultSurveyId";
		public const string UI_PREFERENCES = "UIPreferences";
	}
}
