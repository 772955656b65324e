namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    ///     This interface identify all UsersSharing table columns to bring some constant in entities classes.
    ///     Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface IUsersSharingTable : IUsersDefaultSharingTable, ITableSchemaEntityBelongsToSurvey,
        ITableSchemaUpdatable, ITableSchemaEntityBaseBelongsToSurvey
    {
        /// <summary>
        /// These members hide the same-named members of IUsersDefaultSharingTable. ObjectType and
        /// ObjectId name which shared object a row covers.
        /// </summary>
        string CreatedBy { get; }
        string SurveyId { get; }
        string ObjectType { get; }
        string ObjectId { get; }
    }
}
