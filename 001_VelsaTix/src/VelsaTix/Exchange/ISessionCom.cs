namespace VelsaTix.Exchange
{
  using System;

  /// <summary>
  /// Explorer services interface (Manager, Task Manager, and server itself need to communicate with the web instances to handle user's sessions).
  /// </summary>
  public interface ISessionCom
  {
    /// <summary>
    /// Determines whether a user can be connected with the specified login and password.
    /// </summary>
    /// <param name="Login">The login.</param>
    /// <param name="Password">The password.</param>
    /// <returns></returns>
    bool CanConnectUser(String Login, String Password);

    /// <summary>
    /// Creates a new session with the specified login and password.
    /// </summary>
    /// <param name="Login">The login.</param>
    /// <param name="Password">The password.</param>
    /// <returns></returns>
    string CreateNewSession(String Login, String Password);

    /// <summary>
    /// Creates a new session with the specified login and password.
    /// </summary>
    /// <param name="Login">The login.</param>
    /// <param name="Password">The password.</param>
    /// <param name="ForceConnection">If <code>true</code>, the creationof the session is forced</param>
    /// <returns></returns>
    string CreateNewSession(String Login, String Password, bool ForceConnection);

    /// <summary>
    /// Creates a new Active Directory session.
    /// </summary>
    /// <param name="SAMAccountName">Name of the SAM account.</param>
    /// <returns></returns>
    string CreateNewActiveDirectorySession(String SAMAccountName);

    /// <summary>
    /// Creates a new SSO session.
    /// </summary>
    /// <param name="SSOKey">The SSO Session key..</param>
    /// <returns></returns>
    string CreateNewSSOSession(String SSOKey);

    /// <summary>
    /// Gets the SSO key.
    /// </summary>
    /// <param name="InternalSecureKey">The internal secure key.</param>
    /// <param name="Login">The login to generate key.</param>
    /// <returns></returns>
    string GetSSOKey(string InternalSecureKey, string Login);

    /// <summary>
    /// Turns a session to Active or Restore one.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    /// <param name="UserId">The user id.</param>
    /// <param name="Password">The password.</param>
    /// <returns></returns>
    string ConnectAsUser(string SessionId, string UserId, string Password);

    /// <summary>
    /// Gets the user id.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    /// <returns></returns>
    int GetUserId(string SessionId);

    /// <summary>
    /// Gets the survey id currently edited.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    /// <returns></returns>
    int GetCurrentSurveyId(string SessionId);

    /// <summary>
    /// Gets the session state.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    /// <returns></returns>
    int GetSessionState(string SessionId);

    /// <summary>
    /// Recreates the session.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    /// <param name="UserId">The user id.</param>
    /// <param name="SurveyId">The survey id.</param>
    /// <returns></returns>
    int RecreateSession(string SessionId, int UserId, int SurveyId);

    /// <summary>
    /// Sets the presence indicator on a session.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    void SetPresence(string SessionId);

    /// <summary>
    /// Sets the activity on a session.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    void SetActivity(string SessionId);

    /// <summary>
    /// Sets the current survey id have been opened by the user.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    /// <param name="SurveyId">The survey id.</param>
    void SetCurrentSurveyId(string SessionId, int SurveyId);

    /// <summary>
    /// Removes the session.
    /// </summary>
    /// <param name="SessionId">The session id.</param>
    void RemoveSession(string SessionId);

    /// <summary>
    /// Gets the exception number.
    /// </summary>
    /// <value>The exception number.</value>
    int ExceptionNumber { get; }
  }
}
