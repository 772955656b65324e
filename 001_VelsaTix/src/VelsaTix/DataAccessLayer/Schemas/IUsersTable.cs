using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all Users table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface IUsersTable : ITableSchemaEntity, ITableSchemaUpdatable
    {

        /// <summary>
        /// Foreign-key column names that tie a user to a group, company, right and language.
        /// </summary>
        string GroupId { get; }
        string CompanyId { get; }
        string RightId { get; }
        string LanguageId { get; }


        /// <summary>
        /// Column names for login, credential and session state. Password and AuthenticityToken
        /// name where credentials are stored, so every query that touches them matters.
        /// </summary>
        string Login { get; }
        string Password { get; }
        string Email { get; }
        string LastPasswordChange { get; }
        string LastConnectionAt { get; }
        string IsDisabled { get; }
        string LastKeywordSep { get; }
        string IsBreakLine { get; }
        string LastSubpopulationMode { get; }
        string ProfileDefinitionViewMode { get; }
        string LastSurveyId { get; }
        string IsVirtual { get; }
        string SurveyDirectory { get; }
        string AuthenticityToken { get; }
        string SAMAccountName { get; }
        string DefaultSurvey { get; }
        string UIPreferences { get; }
        string Guid { get; }
        string LastSessionId { get; }
        string LastSessionActivity { get; }
    }
}
