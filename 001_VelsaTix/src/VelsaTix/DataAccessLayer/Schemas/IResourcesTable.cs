/*
 * Column names for stored resources, matching IResource: type, content, url, file name and size,
 * Md5 and Guid.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IResourcesTable : ITableSchemaEntity
    {
        string Type { get; }

        string Content { get; }

        string Url { get; }

        string FileName { get; }

        string FileSize { get; }

        string Md5 { get; }

        string Guid { get; }
    }
}
