namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all UsersDefaultSharing table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface IUsersDefaultSharingTable : ITableSchemaBase
    {
        /// <summary>
        /// Column names for the default sharing a creator applies to a survey, with separate
        /// sharing and resharing permission columns.
        /// </summary>
        string CreatedBy { get; }
        string SurveyId { get; }
        string ContactType { get; }
        string ContactId { get; }
        string Permission { get; }
        string ResharingPermission { get; }
    }
}
