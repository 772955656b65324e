/*
 * Column names of stored chart templates: definition, source, source engine and format.
 */
using VelsaTix.DataAccessLayer;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IChartTemplatesTable : ITableSchemaEntity
    {
        string Definition { get; }

        string Source { get; }

        string SourceEngine { get; }

        string Format { get; }
    }
}
