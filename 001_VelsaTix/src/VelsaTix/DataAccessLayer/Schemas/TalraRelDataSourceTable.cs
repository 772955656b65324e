/*
 * Column names for a survey's data sources: type, connection string and order.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface TalraRelDataSourceTable : ITableSchemaEntityBaseBelongsToSurvey
    {
        string Type { get; }
        string ConnectionString { get; }
        string Order { get; }
    }
}
