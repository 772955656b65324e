/*
 * Column names of a cache holding key and value entries per survey, with expiration and audit
 * columns.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface ICacheTable : ITableSchemaBase
    {
        string CreatedBy { get; }
        string UpdatedAt { get; }
        string SurveyId { get; }
        string Key { get; }
        string Value { get; }
        string Expiration { get; }
    }
}
