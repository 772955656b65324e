/*
 * Builds a zip file on disk from a list of paths or a whole directory tree, and extracts a zip
 * file into a folder, using SharpZipLib streams. Paths gather in _filePaths through the
 * constructors, AddFile or the recursive walk in ZipDirectory. Zip then writes one entry per path,
 * and GetNewZipEntry chooses each entry's name. RootDirectory drives that naming: when it is set,
 * names are relative to it; when it is empty, only the bare file or folder name is used. Most
 * failures return false and leave the exception in LastException instead of throwing.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using FileIO = MelveZo.FileIO;

namespace VelsaTix.Core
{
    public class Zipper : IExceptionnable
    {
        public Zipper()
        {
            RootDirectory = string.Empty;
            ZipPath = string.Empty;
        }

        public Zipper(string zipPath)
        {
            RootDirectory = string.Empty;
            ZipPath = string.Empty;
            // Only a non-empty argument replaces the empty default.
            if (zipPath != string.Empty)
                ZipPath = zipPath;
        }

        public Zipper(string zipPath, string filePath)
        {
            RootDirectory = string.Empty;
            _filePaths.Add(filePath);
            ZipPath = zipPath;
        }

        public Zipper(string zipPath, System.Collections.Generic.IEnumerable<string> filePath)
        {
            RootDirectory = string.Empty;
            ZipPath = zipPath;

            foreach (string  file in filePath)
            {
                _filePaths.Add(file);                
            }
        }

        public string ZipPath { get; set; }
        public string RootDirectory { get; set; }

        public System.Exception LastException { get; private set; }

        private readonly System.Collections.ArrayList _filePaths = new System.Collections.ArrayList();

        public void AddFile(string filePath)
        {
            _filePaths.Add(filePath);
        }

        public bool Zip()
        {
            try
            {
                // With no paths or no target, returns false without setting LastException.
                if (_filePaths.Count < 1 || ZipPath == string.Empty)
                    return false;

                // An existing archive at ZipPath is deleted so the new one replaces it.
                if (File.Exists(ZipPath))
                    File.Delete(ZipPath);

                // Create the ZIP file
                var zipOutputStream = new ZipOutputStream(File.Create(ZipPath));
                

                foreach (string path in _filePaths)
                {
                    ZipEntry entry = GetNewZipEntry(path);

                    // A null entry skips the path. This covers the root itself and, when
                    // RootDirectory is set, every directory.
                    if (entry == null)
                        continue;

                    // Write the file to the zip
                    zipOutputStream.PutNextEntry(entry);

                    // The entry header is written before this check, so a directory or missing
                    // file still leaves an empty entry in the archive.
                    if (!File.Exists(path)) 
                        continue;
                    var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);

                    // The whole file is loaded into one buffer sized from its length, cast to int.
                    var size = (int)fileStream.Length;
                    var buffer = new byte[size];
                    // Fill the buffer with the data from the file
                    fileStream.Read(buffer, 0, size);
                    fileStream.Close();

                    // Write the data from the file to the Zip file
                    zipOutputStream.Write(buffer, 0, size);
                }

                // finish and close the zip file
                zipOutputStream.Finish();
                zipOutputStream.Close();
            }
            catch (Exception e)
            {
                LastException = e;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces any previously added paths. It then sets RootDirectory to the folder's parent
        /// plus a backslash, so entry names start with the folder's own name. Example: for
        /// C:\data\logs the root is "C:\data\", and C:\data\logs\a.txt becomes "logs\a.txt".
        /// RootDirectory stays set afterwards, which affects later Zip calls. A folder with no
        /// parent leaves RootDirectory unchanged.
        /// </summary>
        public bool ZipDirectory(string path)
        {
            _filePaths.Clear();

            var dirInfo = new DirectoryInfo(path);
            if (!dirInfo.Exists)
            {
                LastException = new Exception("Cannot found the directory");
                return false;
            }

            if (dirInfo.Parent != null)
                RootDirectory = dirInfo.Parent.FullName + "\\";

            AddDirectoryToZip(path);
            return Zip();
        }

        /// <summary>
        /// Adds the directory itself, then its files, then recurses into each subfolder, giving a
        /// depth-first list with parents before children.
        /// </summary>
        private void AddDirectoryToZip(string path)
        {
            _filePaths.Add(path);

            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                _filePaths.Add(file);
            }

            var folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                AddDirectoryToZip(folder);
            }         
        }

        private ZipEntry GetNewZipEntry(string path)
        {
            if (RootDirectory != string.Empty)
            {
                // Removes every occurrence of the RootDirectory text from the path. A path equal
                // to the root comes out empty and is skipped.
                string entryFile = path.Replace(RootDirectory, string.Empty);
                if (entryFile == string.Empty)
                    return null;

                // Strips leading backslashes one at a time and gives up once nothing remains.
                while (entryFile.Substring(0, 1) == "\\")
                {
                    entryFile = entryFile.Substring(1, entryFile.Length - 1);
                    if (entryFile == string.Empty)
                        return null;
                }

                if (entryFile == string.Empty)
                    return null;

                if (entryFile.Replace("\\", string.Empty).Trim() == string.Empty)
                    return null;

                var entry = new ZipEntry(entryFile);
                // Entries made under a root get no date or size here, unlike those in the branch
                // below.
                return FileIO.IsDiretory(path) ? null : entry; // Don't support directories
            }
            else
            {
                // Without a root, a directory becomes an entry named with its folder name alone,
                // and files are stored flat by file name. Two files with the same name in
                // different folders therefore produce duplicate entry names.
                if (FileIO.IsDiretory(path))
                {
                    var dir = new DirectoryInfo(path);
                    var directoryEntry = new ZipEntry(dir.Name);
                    return directoryEntry;
                }

                var file = new FileInfo(path);

                return new ZipEntry(file.Name)
                    {
                        DateTime = file.LastWriteTime,
                        Size = file.Length
                    };
            }
        }

        /// <summary>
        /// Extracts every entry under dirExtract. Entry names are appended to dirExtract, which gets
        /// a trailing separator if it lacks one, e.g. "C:\out\" plus "a/b.txt".
        /// </summary>
        public bool UnZip(string dirExtract)
        {
            // The checks below return false with a LastException set. Opening the streams happens
            // outside the try, so a failure there throws to the caller.
            if (ZipPath == string.Empty)
            {
                LastException = new Exception("The path of zip file was not defined");
                return false;
            }

            if (!File.Exists(ZipPath))
            {
                LastException = new Exception(string.Format("The file '{0}' cannot be found", ZipPath));
                return false;
            }

            var fsInput = new FileStream(ZipPath, FileMode.Open, FileAccess.Read);
            var zipInputStream = new ZipInputStream(fsInput);
            try
            {
                ZipEntry currEntry = zipInputStream.GetNextEntry();

                if (!dirExtract.EndsWith(Path.DirectorySeparatorChar.ToString()) && !dirExtract.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    dirExtract += Path.DirectorySeparatorChar;
                Directory.CreateDirectory(dirExtract);

                while (currEntry != null)
                {
                    // An entry that fails the containment check is skipped and recorded in
                    // LastException. Extraction still continues, and the method can still return
                    // true.
                    if (!IsInsideDirectory(dirExtract, currEntry.Name))
                        LastException = new Exception(string.Format("The entry '{0}' is outside of the extraction directory", currEntry.Name));
                    else if (currEntry.IsDirectory)
                        Directory.CreateDirectory(dirExtract + currEntry.Name);
                    else
                    {

                        // The parent folder is created for every file entry, because an archive
                        // may contain file entries without matching directory entries.
                        if (!Directory.Exists(dirExtract + Path.GetDirectoryName(currEntry.Name)))
                            Directory.CreateDirectory(dirExtract + Path.GetDirectoryName(currEntry.Name));

                        var fsOutput = new FileStream(dirExtract + currEntry.Name, FileMode.Create, FileAccess.Write);
                        try
                        {
                            // Copies in 4096-byte chunks until Read returns 0. The last Write call
                            // then writes zero bytes.
                            const int dwSize = 4096;
                            var data = new byte[dwSize];
                            int iSize;
                            do
                            {
                                iSize = zipInputStream.Read(data, 0, dwSize);
                                fsOutput.Write(data, 0, iSize);
                            }
                            while (iSize > 0);
                        }
                        finally
                        {
                            fsOutput.Close();
                        }
                    }

                    // A broken entry header ends the extraction with false instead of throwing, and
                    // earlier entries stay on disk.
                    try
                    {
                        currEntry = zipInputStream.GetNextEntry();
                    }
                    catch (Exception ex)
                    {
                        LastException = ex;
                        return false;
                    }
                }
            }
            finally
            {
                zipInputStream.Close();
                fsInput.Close();
            }
            return true;
        }

        /// <summary>
        /// Rejects rooted names. It also rejects any segment made only of dots and spaces that is
        /// longer than one character, such as ".." or ". ". Finally it checks that the resolved
        /// path starts with the resolved base, ignoring case. Example: "C:\out\" with "a/b.txt"
        /// resolves to C:\out\a\b.txt and passes, while "../x" fails the segment test.
        /// </summary>
        private static bool IsInsideDirectory(string dirExtract, string entryName)
        {
            if (Path.IsPathRooted(entryName))
                return false;

            foreach (string part in entryName.Split('/', '\\'))
            {
                if (part.TrimEnd('.', ' ') == string.Empty && part.Length > 1)
                    return false;
            }

            string basePath = Path.GetFullPath(dirExtract);
            string targetPath = Path.GetFullPath(dirExtract + entryName);
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

    }
}
