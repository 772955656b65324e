/*
 * Column names for a survey's subpopulations: description, version, type, script, three logic
 * columns, a question id, a condition type and values.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface ISubPopulationsTable : ITableSchemaEntityBelongsToSurvey
    {
        string Description { get; }
        
        string Version { get; }
        
        string Type { get; }
        
        string Script { get; }
        
        string Logic12 { get; }
        
        string Logic14 { get; }
        
        string Logic34 { get; }
        
        string Questionid { get; }
        
        string ConditionType { get; }
        
        string Values { get; }
    }
}
