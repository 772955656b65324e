/*
 * Column names for a survey's calculated questions: captions, type, script, responses and level.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface ICalculatedQuestionsTable : ITableSchemaEntityBelongsToSurvey
    {
        string LongCaption { get; }
        string Type { get; }

        string Script { get; }

        string Responses { get; }

        string LevelId { get; }
    }
}
