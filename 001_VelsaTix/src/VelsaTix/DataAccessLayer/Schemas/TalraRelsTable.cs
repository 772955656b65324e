/*
 * Column names of TalraRel records: server, description, caption choices, DK and NA display and
 * default selection, default language, inversion, hierarchy, last use, CCA ids, storage and a
 * completed-only flag.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface TalraRelsTable : ITableSchemaEntity
    {
        string ServerId { get; }
        string Description { get; }
        string CaptionInTree { get; }
        string CaptionInProfile { get; }
        string ShowDK { get; }
        string ShowNA { get; }
        string DefaultLanguageId { get; }
        string IsInverted { get; }
        string IsHierarchy { get; }
        string SelectDKByDefault { get; }
        string SelectNAByDefault { get; }
        string LastUsed { get; }
        string CCASurveyId { get; }
        string DataStorage { get; }
        string CCAServerId { get; }
        string ShowCompletedOnly { get; }
    }
}
