using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all Translations table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface ITranslationsTable : ITableSchemaBase
    {
        /// <summary>
        /// Each property returns a column name, not a value. Key with LanguageId picks one
        /// translation; IsCustomized and PluginId mark where a row came from.
        /// </summary>
        string Key { get; }
        string Value { get; }
        string Group { get; }
        string Version { get; }
        string LanguageId { get; }
        string IsCustomized { get; }
        string PluginId { get; }
    }
}
