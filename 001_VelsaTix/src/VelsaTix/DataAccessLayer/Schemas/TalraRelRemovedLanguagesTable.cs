/*
 * Columns pairing a survey with a language removed from it.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface TalraRelRemovedLanguagesTable : ITableSchemaBase
    {
        string SurveyId { get; }

        string LanguageId { get; }
    }
}
