using System;
using System.IO;
using System.Text;

namespace MelveZo
{
    /// <summary>
    /// File-system helpers: safe file names, unique file names, the server resource folder,
    /// recursive delete, and files kept as base64 text in the database.
    /// </summary>
    public sealed class FileIO
    {
        /// <summary>
        /// Folder under PATHSyvonixVista that holds the server's own files (licence files).
        /// </summary>
        public const string SERVER_RESOURCES_FOLDER = "ServerResources\\";

        /// <summary>
        /// Replaces the characters that a file name can't hold with '_'.
        /// </summary>
        public static string CleanFileName(string FileName)
        {
            return CleanFileName(FileName, false);
        }

        /// <summary>
        /// Replaces the characters that a file name can't hold with '_'. Strict keeps only
        /// letters, digits, '-' and '_', for names taken from a request (session ids), so that
        /// no '.' or separator can lead out of the folder.
        /// </summary>
        public static string CleanFileName(string FileName, bool Strict)
        {
            if (FileName == null)
                return string.Empty;
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder builder = new StringBuilder(FileName.Length);
            foreach (char c in FileName)
            {
                bool bad = Strict ? !(char.IsLetterOrDigit(c) || c == '-' || c == '_')
                                  : (Array.IndexOf(invalid, c) >= 0 || c == '\\' || c == '/' || c == ':' || c == '*'
                                     || c == '?' || c == '"' || c == '<' || c == '>' || c == '|');
                builder.Append(bad ? '_' : c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A new file name, not yet used, in Directory with the given extension (with or without its dot).
        /// </summary>
        public static string GenerateFileName(string Directory, string Extension)
        {
            string ext = (Extension ?? string.Empty).TrimStart('.');
            if (ext != string.Empty)
                ext = "." + ext;
            string dir = Directory ?? string.Empty;
            if (dir != string.Empty && !dir.EndsWith("\\") && !dir.EndsWith("/"))
                dir += Path.DirectorySeparatorChar;
            string path;
            do
            {
                path = dir + Guid.NewGuid().ToString("N") + ext;
            }
            while (File.Exists(path) || System.IO.Directory.Exists(path));
            return path;
        }

        /// <summary>
        /// The folder of the server's own resources, ending with a separator.
        /// </summary>
        public static string GetServerResourcesPath()
        {
            AppSettings settings = AppSettings.GetInstance();
            return settings[AppSettings.eKey.PATHSyvonixVista] + SERVER_RESOURCES_FOLDER;
        }

        /// <summary>
        /// Deletes the folder and all it holds; a folder that isn't there is no error.
        /// </summary>
        public static bool DeleteDirectory(string DirectoryPath)
        {
            try
            {
                if (System.IO.Directory.Exists(DirectoryPath))
                    System.IO.Directory.Delete(DirectoryPath, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsDiretory(string Path)
        {
            return System.IO.Directory.Exists(Path);
        }

        /// <summary>
        /// Whether the file exists; the path may be a network (UNC) path.
        /// </summary>
        public static bool IsRemoteFileExist(string FilePath)
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// Whether the folder exists; the path may be a network (UNC) path.
        /// </summary>
        public static bool IsRemoteDirectoryExist(string DirectoryPath)
        {
            return System.IO.Directory.Exists(DirectoryPath);
        }

        /// <summary>
        /// The file's bytes as base64 text, to be stored in a database column.
        /// </summary>
        public static string EncodeFile(string FilePath)
        {
            return Convert.ToBase64String(File.ReadAllBytes(FilePath));
        }

        /// <summary>
        /// Writes the base64 text back to a file; false when the text or the file can't be written.
        /// </summary>
        public static bool DecodeFile(string Blob, string FilePath)
        {
            try
            {
                File.WriteAllBytes(FilePath, Convert.FromBase64String(Blob));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
