/*
 * Column names for a survey's portfolio items: version, parent portfolio, order, definition,
 * loading options and type.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioItemsTable : ITableSchemaEntityBelongsToSurvey
    {
        string Version { get; }
        string PortfolioId { get; }
        string Order { get; }
        string Definition { get; }
        string LoadingOptions { get; }
        string Type { get; }
    }
}
