using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the rights table.
    /// </summary>
    public interface IRightsTable : ITableSchemaEntity
    {
        /// <summary>
        /// Column name.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Definition { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Authorizations { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Version { get; }
    }
}
