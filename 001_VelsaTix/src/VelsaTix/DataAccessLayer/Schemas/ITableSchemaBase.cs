/*
 * Base schema contracts: a table name plus a Hashtable schema, extended either with an internal
 * entity name or with Id and Name columns for entity tables.
 */
using System.Collections;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database structure from the DbAccessLayer perpective.
    /// </summary>
    public interface ITableSchemaBase
    {
        string TableName { get; }

        Hashtable InternalSchema { get; }
    }

    public interface ITableSchemaBaseInternalEntityName : ITableSchemaBase
    {
        string InternalEntityName { get; }
    }

    public interface ITableSchemaEntityBase : ITableSchemaBase
    {
        string Id { get; }

        string Name { get; }
    }
}
