/*
 * Holds integer result codes for session operations: NO_ERROR is 0 and every failure code is
 * negative.
 */
namespace VelsaTix.DalnoVia
{
    public sealed class SessionExceptionNumber
    {
        public const int NO_ERROR = 0;
        
        /// <summary>
        /// The codes from -1 to -8 concern the user, -101 concerns the session, and the codes from
        /// -500 down concern SSO keys.
        /// </summary>
        public const int UNKNOWN_USER = -1;
        public const int USER_DELETED = -2;
        public const int USER_DISABLED = -3;
        public const int USER_ALREADY_CONNECTED = -4;
        public const int USER_LOCKED = -5;
        public const int USER_LICENCE_EXPIRED = -6;
        public const int USER_PASSWORD_EXPIRED = -7;
        public const int MAX_SIMULTANEOUS_USERS_REACHED = -8;
        
        public const int UNKNOWN_SESSION = -101;

        public const int INVALID_SECURE_KEY_TO_OBTAIN_SSO = -500;
        public const int INVALID_SSO_KEY = -501;
        public const int SSO_KEY_EXPIRED = -502;

	    public SessionExceptionNumber()
	    {
	    }
    }
}
