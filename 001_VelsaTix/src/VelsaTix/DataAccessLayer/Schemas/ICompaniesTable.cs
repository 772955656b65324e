using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the companies table.
    /// </summary>
    public interface ICompaniesTable : ITableSchemaEntity
    {
        /// <summary>
        /// Column name.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string LanguageId { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Guid { get; }
    }
}
