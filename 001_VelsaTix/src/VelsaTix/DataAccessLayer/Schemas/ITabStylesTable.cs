/*
 * Named tab style entity with version, definition, root class name and DefaultV6 columns.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface ITabStylesTable : ITableSchemaEntity
    {
        string Version { get; }
        string Definition { get; }
        string RootClassname { get; }
        string DefaultV6 { get; }
    }
}
