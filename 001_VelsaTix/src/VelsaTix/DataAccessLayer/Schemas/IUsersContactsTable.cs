namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all Users Contacts table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface IUsersContactsTable : ITableSchemaBase
    {
        /// <summary>
        /// Column names for the link between a user or group and a contact of a given contact type.
        /// </summary>
        string GroupId { get; }
        string UserId { get; }
        string ContactType { get; }
        string ContactId { get; }
    }
}
