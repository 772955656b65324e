using System;
using System.Web;
using System.Web.Security;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;


namespace VelsaTix.Exchange
{
    /// <summary>
    /// Session state.
    /// </summary>
    public sealed class SessionState
    {
        /// <summary>
        /// UNKNOWN
        /// </summary>
        public const int UNKNOWN = 0;
        /// <summary>
        /// ACTIVE
        /// </summary>
        public const int ACTIVE = 1;
        /// <summary>
        /// INACTIVE
        /// </summary>
        public const int INACTIVE = 2;
    }

    /// <summary>
    /// Request used on session.
    /// </summary>
    public sealed class SessionRequest
    {
        /// <summary>
        /// can connect user param
        /// </summary>
        public const string CAN_CONNECT_USER = "--CAN-CONNECT--";

        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_LOGIN = "-LOGIN-";
        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_PASSWORD = "-PASSWORD-";
        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_FORCE_CONNECTION = "-FORCE-";
        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_EXCEPTION_NUMBER = "-EXCEPTION-NUMBER";
        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_SESSION_ID = "-SESSION-ID-";

        /// <summary>
        /// create a new session id
        /// </summary>
        public const string CREATE_NEW_SESSION = "--CREATE-NEW-SESSION--";
        /// <summary>
        /// connect the user into a session
        /// </summary>
        public const string CONNECT_AS_USER = "--CONNECT-AS-USER--";

        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_USER_ID = "-USER-ID-";

        /// <summary>
        /// set presence
        /// </summary>
        public const string SET_PRESENCE = "--SET-PRESENCE--";
        /// <summary>
        /// set activity
        /// </summary>
        public const string SET_ACTIVITY = "--SET-ACTIVITY--";

        /// <summary>
        /// remove session
        /// </summary>
        public const string REMOVE_SESSION = "--REMOVE-SESSION--";

        /// <summary>
        /// get user id
        /// </summary>
        public const string GET_USER_ID = "--GET-USER-ID--";

        /// <summary>
        /// get session state
        /// </summary>
        public const string GET_SESSION_STATE = "--GET-SESSION-STATE--";

		/// <summary>
		/// get survey id.
		/// </summary>
    	public const string GET_SURVEY_ID = "--GET-SURVEY-ID--";

		/// <summary>
		/// set survey id.
		/// </summary>
		public const string SET_SURVEY_ID = "--SET-SURVEY-ID--";

		/// <summary>
		/// survey id param.
		/// </summary>
		public const string PARAM_SURVEY_ID = "--SURVEY-ID--";

        /// <summary>
        /// recreates a session id
        /// </summary>
        public const string RECREATE_SESSION = "--RECREATE-SESSION--";

        /// <summary>
        /// get sso key
        /// </summary>
        public const string GET_SSO_KEY = "--GET-SSO-KEY--";

        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_INTERNAL_SECURE_KEY = "-INTERNAL-SECURE-KEY-";

        /// <summary>
        /// connect the user into a session
        /// </summary>
        public const string CREATE_SSO_SESSION = "--CREATE-SSO-SESSION--";

        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_SSO_KEY = "-SSO-KEY-";

        /// <summary>
        /// connect current logged in active directory user
        /// </summary>
        public const string CREATE_ACTIVE_DIRECTORY_SESSION = "--CREATE-AD-SESSION--";

        /// <summary>
        /// parameter
        /// </summary>
        public const string PARAM_SAM_ACCOUNT_NAME = "-SAM-ACCOUNT-NAME-";
    }

    /// <summary>
    /// Exception number used on session.
    /// </summary>
    public sealed class SessionExceptionNumber
    {
        /// <summary>
        /// NO ERROR
        /// </summary>
        public const int NO_ERROR = 0;

        /// <summary>
        /// UNKNOWN_USER
        /// </summary>
        public const int UNKNOWN_USER = -1;

        /// <summary>
        /// USER_DELETED
        /// </summary>
        public const int USER_DELETED = -2;

        /// <summary>
        /// USER_DISABLED
        /// </summary>
        public const int USER_DISABLED = -3;

        /// <summary>
        /// USER_ALREADY_CONNECTED
        /// </summary>
        public const int USER_ALREADY_CONNECTED = -4;

        /// <summary>
        /// USER_LOCKED
        /// </summary>
        public const int USER_LOCKED = -5;

        /// <summary>
        /// USER_LICENCE_EXPIRED
        /// </summary>
        public const int USER_LICENCE_EXPIRED = -6;

        /// <summary>
        /// USER_PASSWORD_EXPIRED
        /// </summary>
        public const int USER_PASSWORD_EXPIRED = -7;

        /// <summary>
        /// MAX_SIMULTANEOUS_USERS_REACHED
        /// </summary>
        public const int MAX_SIMULTANEOUS_USERS_REACHED = -8;

        /// <summary>
        /// UNKNOWN_SESSION
        /// </summary>
        public const int UNKNOWN_SESSION = -101;

        /// <summary>
        /// INVALID_SECURE_KEY_TO_OBTAIN_SSO
        /// </summary>
        public const int INVALID_SECURE_KEY_TO_OBTAIN_SSO = -500;

        /// <summary>
        /// INVALID_SSO_KEY
        /// </summary>
        public const int INVALID_SSO_KEY = -501;


        /// <summary>
        /// SSO_KEY_EXPIRED
        /// </summary>
        public const int SSO_KEY_EXPIRED = -502;
    }
}
