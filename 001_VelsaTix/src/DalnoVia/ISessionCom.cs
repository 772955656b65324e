/*
 * Declares a session contract keyed by string session ids: a login and password, a directory
 * account name or an SSO key each yield a session id, and later calls read or set that session's
 * user, current survey, state, presence and activity.
 */
using System;
using System.Net.Sockets;
using MelveZo;

namespace DalnoVia
{
    public interface ISessionCom
    {
        bool CanConnectUser(string Login, string Password);
        string CreateNewSession(string Login, string Password);
        string CreateNewSession(string Login, string Password, bool ForceConnection);
        string CreateNewActiveDirectorySession(string SAMAccountName);
        /// <summary>
        /// The string returned here has the same type as the SSOKey parameter that
        /// CreateNewSSOSession takes.
        /// </summary>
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
        /// <summary>
        /// Errors are reported as an int, not as an exception object.
        /// </summary>
        int ExceptionNumber
        {
            get;
        }

    }
}
