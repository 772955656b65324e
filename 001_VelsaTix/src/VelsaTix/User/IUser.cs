/*
 * Contract for a user account: identity and login, links to group, company, right and language, UI
 * and survey preferences, and session and token tracking. Its methods reassign data, renew the
 * token and record session and connection details, each write reporting success as bool.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using System.Security.Cryptography;

namespace VelsaTix.User
{
    public interface IUser : IDbObject, IExceptionnable, IMd5, IJSONTransformable
    {
        #region Properties

        string GUID { get; set; }
        string Login { get; set; }
		/// <summary>
		/// A method placed among the properties: the password has no getter here and can be set
		/// through this interface only by this call.
		/// </summary>
		bool SetPassword(string password);
        string Email { get; set; }
		/// <summary>
		/// These dates are doubles and have no setters on this interface.
		/// </summary>
		double DateOfPasswordChange { get; }
        double DateOfLastConnexion { get; }
        int GroupId { get; set; }
        int CompanyId { get; set; }
        int RightId { get; set; }
        int LanguageId { get; set; }
        bool IsDisabled { get; set; }
        string LastKeywordSeparator { get; set; }
        bool IsBreakLine { get; set; }
        int LastSubPopulationMode { get; set; }
        int ProfileDefinitionViewMode { get; set; }
        int LastSurveyId { get; set; }
        bool IsVirtual { get; set; }
        string SurveyDirectory { get; set; }
        /// <summary>
        /// No setter here; GenerateNewAuthenticityToken is the only member of this interface named
        /// for the token.
        /// </summary>
        string AuthenticityToken { get; }
        string SAMAccountName { get; set; }
        int DefaultSurveyId { get; set; }
        string UIPreferences { get; set; }

        /// <summary>
        /// Read-only here; SaveLastSessionId and SaveLastSessionActivity are the members named for
        /// these two values.
        /// </summary>
        string LastSessionId { get; }
        double LastSessionActivity { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Two overloads, one taking a survey id as well as the user id and one taking only the
        /// user id.
        /// </summary>
        bool ReAssignData(int userId, int surveyId);
        bool ReAssignData(int userId);
        void GenerateNewAuthenticityToken();
        bool IsConcurrentSessionsDisabled();
        bool SaveLastSessionId(string sessionId);
        bool SaveLastSessionActivity();
        bool UpdateLastConnection();

        #endregion
    }
}
