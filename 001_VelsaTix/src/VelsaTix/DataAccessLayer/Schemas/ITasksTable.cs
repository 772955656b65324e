using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all Tasks table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface ITasksTable : ITableSchemaEntityBelongsToSurvey, ITableSchemaUpdatable, ITableSchemaEntityBaseBelongsToSurvey
    {
       /// <summary>
       /// Column names only; values such as the next or last execution, the periodicity and the
       /// chained success or fail task ids are read and written by task code through these names.
       /// </summary>
       string Description { get; }
       string Type { get; }
       string Periodicity { get; }
       string NextExecution { get; }
       string IsRunning { get; }
       string EmailId { get; } 
       string LastExecution { get; }       
       string ProgramPath { get; }
       string Parameters { get; }
       string Timeout { get; }
       string Wait { get; }
       string SuccessTaskId { get; }
       string FailTaskId { get; }
       string IsDisabled { get; }
       string InversionType { get; }       
    }
}
