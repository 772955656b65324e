using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all XTabSettings table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface IXTabSettingsTable : ITableSchemaEntityBelongsToSurvey, ITableSchemaUpdatable, ITableSchemaEntityBaseBelongsToSurvey
    {
        /// <summary>
        /// Column names for saved cross tabulation settings. Version names the column that tells
        /// which format MergeOptions and Calculations are stored in.
        /// </summary>
        string Version { get; }
        string MergeOptions { get; }
        string Calculations { get; }
    }
}
