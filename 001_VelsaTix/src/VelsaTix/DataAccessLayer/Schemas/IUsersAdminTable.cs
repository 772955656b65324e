using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all Users Admin table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface IUsersAdminTable : ITableSchemaBase
    {
		/// <summary>
		/// Returns column names only; this table links a user id to an admin id and a type.
		/// </summary>
		string UserId { get; }
        string Id { get; }
		string Type { get; }
    }
}
