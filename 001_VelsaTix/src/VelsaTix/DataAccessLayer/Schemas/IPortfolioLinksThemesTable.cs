/*
 * Named theme entity with a definition column and a version column.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioLinksThemesTable : ITableSchemaEntity
    {
        string Definition { get; }
        string Version { get; }
    }
}
