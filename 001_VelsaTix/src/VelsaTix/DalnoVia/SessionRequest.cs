/*
 * Holds the string names of session requests and of their parameter keys, all as constants.
 */
namespace VelsaTix.DalnoVia
{
    public sealed class SessionRequest
    {
        /// <summary>
        /// Request names are wrapped in double hyphens and most parameter keys in single hyphens.
        /// PARAM_SURVEY_ID uses double hyphens, and PARAM_EXCEPTION_NUMBER has no trailing hyphen,
        /// so the exact strings have to be used as written.
        /// </summary>
        public const string CAN_CONNECT_USER = "--CAN-CONNECT--";

        public const string PARAM_LOGIN = "-LOGIN-";
        public const string PARAM_PASSWORD = "-PASSWORD-";
        public const string PARAM_FORCE_CONNECTION = "-FORCE-";
        
        /// <summary>
        /// This is the parameter key whose value is one of the SessionExceptionNumber codes.
        /// </summary>
        public const string PARAM_EXCEPTION_NUMBER = "-EXCEPTION-NUMBER";

        public const string PARAM_SESSION_ID = "-SESSION-ID-";

        public const string CREATE_NEW_SESSION = "--CREATE-NEW-SESSION--";

        /// <summary>
        /// The request name is followed by its PARAM_USER_ID parameter key.
        /// </summary>
        public const string CONNECT_AS_USER = "--CONNECT-AS-USER--";
        public const string PARAM_USER_ID = "-USER-ID-";
        
        public const string SET_PRESENCE = "--SET-PRESENCE--";

        public const string SET_ACTIVITY = "--SET-ACTIVITY--";

        public const string REMOVE_SESSION = "--REMOVE-SESSION--";
        
        public const string GET_USER_ID = "--GET-USER-ID--";
        
        public const string GET_SESSION_STATE = "--GET-SESSION-STATE--";     
        
        public const string GET_SURVEY_ID = "--GET-SURVEY-ID--";        
        
        /// <summary>
        /// The request name is followed by its PARAM_SURVEY_ID parameter key.
        /// </summary>
        public const string SET_SURVEY_ID = "--SET-SURVEY-ID--";
        public const string PARAM_SURVEY_ID = "--SURVEY-ID--";

        public const string RECREATE_SESSION = "--RECREATE-SESSION--";

        /// <summary>
        /// The request name is followed by its PARAM_INTERNAL_SECURE_KEY parameter key.
        /// </summary>
        public const string GET_SSO_KEY = "--GET-SSO-KEY--";
        public const string PARAM_INTERNAL_SECURE_KEY = "-INTERNAL-SECURE-KEY-";

        /// <summary>
        /// The request name is followed by its PARAM_SSO_KEY parameter key.
        /// </summary>
        public const string CREATE_SSO_SESSION = "--CREATE-SSO-SESSION--";
        public const string PARAM_SSO_KEY = "-SSO-KEY-";

        public const string CREATE_ACTIVE_DIRECTORY_SESSION = "--CREATE-AD-SESSION--";
        public const string PARAM_SAM_ACCOUNT_NAME = "-SAM-ACCOUNT-NAME-";

        public SessionRequest()
	    {
	    }
    }
}
