/*
 * Writes a zip archive through SharpZipLib from a list of file and directory paths, and extracts
 * an archive into a directory. Paths gather through the constructors, AddFile or ZipDirectory's
 * recursive walk. Zip turns each path into an entry named either by its file name alone or, when
 * RootDirectory is set, by its path below that root. UnZip resolves every entry's path and stops
 * at one that falls outside the target directory. Failures return false with the cause in
 * LastException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace MelveZo
{
    public class Zipper : IExceptionnable
    {
        /// <summary>
        /// Paths to archive, files and directories alike, in the order they become entries.
        /// </summary>
        private readonly System.Collections.ArrayList _mArrFilePath = new System.Collections.ArrayList();

        public Zipper()
        {
            RootDirectory = string.Empty;
            ZipPath = string.Empty;
        }

        public Zipper(string zipPath)
        {
            RootDirectory = string.Empty;
            ZipPath = string.Empty;
            if (zipPath != string.Empty)
            {
                ZipPath = zipPath;
            }
        }

        public Zipper(string zipPath, string filePath)
        {
            RootDirectory = string.Empty;
            _mArrFilePath.Add(filePath);
            ZipPath = zipPath;
        }

        public Zipper(string zipPath, IEnumerable<string> filePath)
        {
            RootDirectory = string.Empty;
            ZipPath = zipPath;
            foreach (string fPath in filePath)
            {
                _mArrFilePath.Add(fPath);
            }
        }

        public string ZipPath { get; set; }

        public string RootDirectory { get; set; }

        public void AddFile(string filePath)
        {
            _mArrFilePath.Add(filePath);
        }

        /// <summary>
        /// If the ZipPath already exists, the zipfile will be overwrite.
        /// </summary>
        /// <returns></returns>
        public bool Zip()
        {
            try
            {
                // With nothing to add or no target, the method returns false without touching
                // LastException.
                if (_mArrFilePath.Count < 1 || ZipPath == string.Empty)
                {
                    return false;
                }
                if (File.Exists(ZipPath))
                {
                    File.Delete(ZipPath);
                }

                ZipOutputStream s = new ZipOutputStream(File.Create(ZipPath));
                foreach (string d in _mArrFilePath)
                {
                    // A null entry means the path is skipped; with a RootDirectory that is the
                    // case for every directory.
                    ZipEntry entry = GetNewZipEntry(d);
                    if (entry != null)
                    {
                        s.PutNextEntry(entry);
                        // Data is written only for existing files, so a directory entry made
                        // without a RootDirectory is added with no content.
                        if (File.Exists(d))
                        {
                            FileStream fs = new FileStream(d, FileMode.Open, FileAccess.Read);

                            // Reads the whole file into one buffer sized by its length and writes
                            // it as the entry's data.
                            int size = (int) fs.Length;
                            byte[] buffer = new byte[size];
                            fs.Read(buffer, 0, size);
                            fs.Close();

                            s.Write(buffer, 0, size);
                        }
                    }
                }
                // Finish completes the archive before Close releases the output file.
                s.Finish();
                s.Close();
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }
            return true;
        }

        public bool ZipDirectory(string path)
        {
            // Clears earlier paths, so files given to a constructor or AddFile are left out.
            _mArrFilePath.Clear();

            DirectoryInfo dirInfo = new DirectoryInfo(path);

            if (!dirInfo.Exists)
            {
                LastException = new Exception("Cannot found the directory");
                return false;
            }

            if (dirInfo.Parent != null)
            {
                // Using the parent as root makes entry names start at the directory itself.
                // Zipping C:\data\docs sets the root to C:\data\, so C:\data\docs\a.txt becomes
                // the entry docs\a.txt. The root stays on the object after the call.
                this.RootDirectory = dirInfo.Parent.FullName + "\\";
            }

            this.AddDirectoryToZip(path);

            return this.Zip();
        }

        private void AddDirectoryToZip(string path)
        {
            // Adds the directory itself, then its files, then recurses into each subdirectory, so
            // each folder comes before its contents.
            this._mArrFilePath.Add(path);

            string[] arrFile = Directory.GetFiles(path);
            foreach (string file in arrFile)
            {
                this._mArrFilePath.Add(file);
            }

            string[] arrDirPath = Directory.GetDirectories(path);
            foreach (string dirPath in arrDirPath)
            {
                this.AddDirectoryToZip(dirPath);
            }
        }

        private ZipEntry GetNewZipEntry(string path)
        {
            if (this.RootDirectory != string.Empty)
            {
                // Replace removes every occurrence of the root text, and the loop below strips any
                // leading backslashes left over.
                string entryPath = path.Replace(this.RootDirectory, string.Empty);
                if (entryPath == string.Empty)
                {
                    return null;
                }
                // The empty checks before and inside the loop keep Substring(0, 1) from running on
                // an empty string.
                while (entryPath.Substring(0, 1) == "\\")
                {
                    entryPath = entryPath.Substring(1, entryPath.Length - 1);
                    if (entryPath == string.Empty)
                    {
                        return null;
                    }
                }

                //the directory is empty
                if (entryPath == string.Empty)
                {
                    return null;
                }

                //the directory is empty
                if (entryPath.Replace("\\", string.Empty).Trim() == string.Empty)
                {
                    return null;
                }

                ZipEntry entry = new ZipEntry(entryPath);
                // Directories under a root get no entry of their own; their structure comes only
                // from the file entry names, so an empty directory is left out. Unlike the branch
                // below, date and size are not set on these entries.
                if (FileIO.IsDiretory(path))
                {
                    return null;
                }
                return entry;
            }
            else
            {
                // Without a root, each entry is named by its last path part only, so files from
                // different folders land at the archive's top level.
                if (FileIO.IsDiretory(path))
                {
                    DirectoryInfo dir = new DirectoryInfo(path);
                    ZipEntry entry = new ZipEntry(dir.Name);
                    return entry;
                }
                else
                {
                    FileInfo fi = new FileInfo(path);
                    ZipEntry entry = new ZipEntry(fi.Name);
                    entry.DateTime = fi.LastWriteTime;
                    entry.Size = fi.Length;

                    return entry;
                }
            }
        }

        /// <summary>
        /// Unzip a zip file (the file specified in constructor
        /// </summary>
        /// <param name="dirExtract">The directory to unzip</param>
        /// <returns>return False if an error occured during unzip process. Otherwise return True.</returns>
        public bool UnZip(string dirExtract)
        {
            // Both checks fail fast with LastException set and nothing opened.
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
            FileStream objFile = new FileStream(ZipPath, FileMode.Open, FileAccess.Read);
            ZipInputStream objUnzip = new ZipInputStream(objFile);

            try
            {
                ZipEntry entry = objUnzip.GetNextEntry();

                // A trailing separator lets entry names be appended directly to form paths under
                // the directory.
                if (!dirExtract.EndsWith(Path.DirectorySeparatorChar.ToString()) && !dirExtract.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    dirExtract += Path.DirectorySeparatorChar;
                }
                Directory.CreateDirectory(dirExtract);
                string baseFullPath = Path.GetFullPath(dirExtract);

                while (entry != null)
                {
                    // An entry such as ../x.txt resolves outside the base and stops extraction
                    // with false; entries already written stay on disk.
                    if (!IsInsideDirectory(baseFullPath, dirExtract + entry.Name))
                    {
                        LastException = new Exception(string.Format("The entry '{0}' is outside the extraction directory", entry.Name));
                        return false;
                    }

                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(dirExtract + entry.Name);
                    }
                    else
                    {
                        // Parent folders are created because an archive need not hold separate
                        // directory entries. A name without a folder gives an empty directory
                        // part, which already exists.
                        if (!Directory.Exists(dirExtract + Path.GetDirectoryName(entry.Name)))
                        {
                            Directory.CreateDirectory(dirExtract + Path.GetDirectoryName(entry.Name));
                        }
                        FileStream objWrite = new FileStream(dirExtract + entry.Name,
                                                             FileMode.Create,
                                                             FileAccess.Write);
                        try
                        {
                            const int bufferSize = 4096;
                            byte[] objData = new byte[bufferSize];
                            // Copies in 4096-byte chunks until Read returns 0 at the end of the
                            // current entry.
                            int bytes = objUnzip.Read(objData, 0, bufferSize);
                            while (bytes > 0)
                            {
                                objWrite.Write(objData, 0, bytes);
                                bytes = objUnzip.Read(objData, 0, bufferSize);
                            }
                        }
                        finally
                        {
                            objWrite.Close();
                        }
                    }

                    // Only a failure reading the next entry header is caught here. Errors while
                    // writing an entry propagate out of UnZip after the streams are closed.
                    try
                    {
                        entry = objUnzip.GetNextEntry();
                    }
                    catch (Exception ex)
                    {
                        this.LastException = ex;
                        return false;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early returns inside the loop.
                objUnzip.Close();
                objFile.Close();
            }

            return true;
        }

        private static bool IsInsideDirectory(string baseFullPath, string path)
        {
            // The trailing separator stops a sibling such as C:\out2 from passing as inside
            // C:\out; the comparison ignores case.
            string basePrefix = baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                                    ? baseFullPath
                                    : baseFullPath + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Holds the latest failure from Zip, ZipDirectory or UnZip; a success does not clear it.
        /// </summary>
        public Exception LastException { get; private set; }
    }
}
