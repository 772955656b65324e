/*
 * Column names that pair a source id with a current id for surveys, users and entities, alongside
 * a database Guid and an entity type.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// ImportationMap table.
    /// </summary>
    public interface IImportationMapTable : ITableSchemaBase
    {
        string Id { get; }

        string DatabaseGuid { get; }

        string SourceSurveyId { get; }

        string CurrentSurveyId { get; }

        string SourceUserId { get; }

        string CurrentUserId { get; }

        string EntityType { get; }

        string SourceEntityId { get; }

        string CurrentEntityId { get; }
    }
}
