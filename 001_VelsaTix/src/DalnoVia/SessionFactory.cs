namespace DalnoVia
{
	/// <summary>
	/// States of a session.
	/// </summary>
	public sealed class SessionState
	{
		/// <summary>Unknown session.</summary>
		public const int UNKNOWN	= 0;
		/// <summary>Session is active.</summary>
		public const int ACTIVE		= 1;
		/// <summary>Session is inactive.</summary>
		public const int INACTIVE	= 2;
	}
	/// <summary>
	/// Session requests and their parameters.
	/// </summary>
	public sealed class SessionRequest
	{
		/// <summary>Allows to check if a user can connect.</summary>
		public const string CAN_CONNECT_USER = "--CAN-CONNECT--";
		/// <summary>Param login.</summary>
		public const string PARAM_LOGIN		= "-LOGIN-";
		/// <summary>Param password.</summary>
		public const string PARAM_PASSWORD	= "-PASSWORD-";
		/// <summary>Param if we want to force the connection.</summary>
		public const string PARAM_FORCE_CONNECTION	= "-FORCE-";
		/// <summary>Param exception number.</summary>
		public const string PARAM_EXCEPTION_NUMBER	= "-EXCEPTION-NUMBER";

		/// <summary>Allows to create a new session.</summary>
		public const string CREATE_NEW_SESSION	= "--CREATE-NEW-SESSION--";
		/// <summary>Param session id.</summary>
		public const string PARAM_SESSION_ID	= "-SESSION-ID-";

		/// <summary>Create a new session for a specific user.</summary>
		public const string CONNECT_AS_USER		= "--CONNECT-AS-USER--";
		/// <summary>Param user identifier.</summary>
		public const string PARAM_USER_ID		= "-USER-ID-";

		/// <summary>Set the activity type of a user.</summary>
		public const string SET_PRESENCE		= "--SET-PRESENCE--";
		/// <summary>Set the activity.</summary>
		public const string SET_ACTIVITY		= "--SET-ACTIVITY--";

		/// <summary>Remove a session.</summary>
		public const string REMOVE_SESSION		= "--REMOVE-SESSION--";

		/// <summary>Get the user identifier from a session id.</summary>
		public const string GET_USER_ID			= "--GET-USER-ID--";

		/// <summary>Get the state of a session id.</summary>
		public const string GET_SESSION_STATE	= "--GET-SESSION-STATE--";

		/// <summary>Get the survey identifier from a session id.</summary>
		public const string GET_SURVEY_ID		= "--GET-SURVEY-ID--";
		/// <summary>Set the survey identifier from a session id.</summary>
		public const string SET_SURVEY_ID		= "--SET-SURVEY-ID--";
		/// <summary>Param survey identifier.</summary>
		public const string PARAM_SURVEY_ID		= "--SURVEY-ID--";

		/// <summary>Call webservice to update session user right tree</summary>
		public const string RECREATE_SESSION	= "--RECREATE-SESSION--";

		/// <summary>Get the key to connect WebEncodeur using SSO</summary>
		public const string GET_SSO_KEY			= "--GET-SSO-KEY--";
		/// <summary>Param internal secure key</summary>
		public const string PARAM_INTERNAL_SECURE_KEY = "-INTERNAL-SECURE-KEY-";
		
		/// <summary>Create a new session using the Sso.</summary>
		public const string CREATE_SSO_SESSION	= "--CREATE-SSO-SESSION--";
		/// <summary>Param Sso</summary>
		public const string PARAM_SSO_KEY = "-SSO-KEY-";

		/// <summary>
		/// Gets the session Id of a user connecting with Active Directory
		/// </summary>
		public const string CREATE_ACTIVE_DIRECTORY_SESSION = "--CREATE-AD-SESSION--";
		/// <summary>
		/// Param Sam Account Name
		/// </summary>
		public const string PARAM_SAM_ACCOUNT_NAME = "-SAM-ACCOUNT-NAME-";
	}
	/// <summary>
	/// Error numbers returned by session requests.
	/// </summary>
	public sealed class SessionExceptionNumber
	{
		/// <summary>No error.</summary>
		public const int NO_ERROR						= 0;
		/// <summary>Unknown user.</summary>
		public const int UNKNOWN_USER					= -1;
		/// <summary>User deleted.</summary>
		public const int USER_DELETED					= -2;
		/// <summary>User disabled.</summary>
		public const int USER_DISABLED					= -3;
		/// <summary>User already connected.</summary>
		public const int USER_ALREADY_CONNECTED			= -4;
		/// <summary>User has locked its survey.</summary>
		public const int USER_LOCKED					= -5;
		/// <summary>User licence has expired.</summary>
		public const int USER_LICENCE_EXPIRED			= -6;
        /// <summary>User password has expired.</summary>
        public const int USER_PASSWORD_EXPIRED          = -7;
		/// <summary>Maximum simultaneous users has been reached</summary>
		public const int MAX_SIMULTANEOUS_USERS_REACHED = -8;

		/// <summary>Unknown session.</summary>
		public const int UNKNOWN_SESSION		= -101;

		/// <summary>Cannot obtain SSO.</summary>
		public const int INVALID_SECURE_KEY_TO_OBTAIN_SSO	= -500;

		/// <summary>SSO is invalid.</summary>
		public const int INVALID_SSO_KEY	= -501;

		/// <summary>SSO has expired.</summary>
		public const int SSO_KEY_EXPIRED	= -502;
	}
}
