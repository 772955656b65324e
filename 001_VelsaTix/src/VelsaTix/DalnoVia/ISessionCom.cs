/*
 * A session service keyed by session id strings. It checks logins and creates sessions from a
 * password, with an optional force flag, from an Active Directory account, or from an SSO key
 * obtained through GetSSOKey. It can switch to another user, read the user id, survey id and
 * state, and recreate a session with a user and a survey. It also records presence, activity and
 * the current survey, removes sessions, and counts exceptions.
 */
namespace VelsaTix.DalnoVia
{
    public interface ISessionCom
	{
        bool CanConnectUser(string Login, string Password);
        string CreateNewSession(string Login, string Password);
        string CreateNewSession(string Login, string Password, bool ForceConnection);
        string CreateNewActiveDirectorySession(string SAMAccountName);
        string GetSSOKey(string InternalSecureKey, string Login);
        string CreateNewSSOSession(string SSOKey);
        string ConnectAsUser(string SessionId, string UserId, string Password);
        int GetUserId(string SessionId);
        int GetCurrentSurveyId(string SessionId);
        int GetSessionState(string SessionId);
        int RecreateSession(string SessionId, int UserId, int SurveyId);

        void SetPresence(string SessionId);
        void SetActivity(string SessionId);
        void SetCurrentSurveyId(string SessionId, int SurveyId);
        void RemoveSession(string SessionId);
        
        // Informations
        int ExceptionNumber { get; }
	}
}
