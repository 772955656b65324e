/*
 * Stored resource contract: a shared, JSON-convertible database object whose body is reachable as
 * text Content, a Url or a Stream, with its file name, size, Md5 and read-only Guid, plus the JSON
 * key names for those fields.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using System;
using System.IO;
namespace VelsaTix.Assets
{
    // Constants

    public static class eJSONResource
    {
        public const string Content = "content";
        public const string FileName = "fileName";
        public const string FileSize = "fileSize";
        public const string Url = "url";
    }

    // Enum

    public enum eResourceType { Text, Image}

    /// <summary>
    /// Contract IResource
    /// </summary>
    public interface IResource: IDbObjectSharing, IJSONTransformable
    {
        eResourceType Type { get; set; }
        string FileName { get; set; }
        int FileSize { get; set; }
        string Content { get; set; }
        string Url { get; set; }

        Stream GetStream();
        bool SetStream(Stream stream);

        string Md5 { get; set; }
        string Guid { get; }

        string GetMimeType();
    }
}
