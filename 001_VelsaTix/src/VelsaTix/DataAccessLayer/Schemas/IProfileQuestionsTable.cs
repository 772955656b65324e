/*
 * Survey-owned profile questions: a definition, an AsMyView column and a version.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IProfileQuestionsTable : ITableSchemaEntityBelongsToSurvey
    {
        string Definition { get; }

        string AsMyView { get; }

        string Version { get; }
    }
}
