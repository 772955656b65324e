/*
 * Copies every entry from an input zip stream into an output zip stream, optionally nesting all of
 * them under a root folder, and lets the caller add more files through the inherited writer.
 * ReadAll performs the copy, and the WriteFile overrides put the same root prefix on added names.
 * The archive is finished through the base class Close. Exceptions thrown by the streams during
 * ReadAll are not caught and reach the caller.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace VelsaTix.Core
{
    public class ZipperMemory : ZipperMemoryWriter
    {
        private ZipInputStream _zipInputStream;
        private readonly string _rootDirectoryName = string.Empty;

        public ZipperMemory(Stream inputStream, Stream outputStream)
            : base(outputStream)
        {
            _zipInputStream = new ZipInputStream(inputStream);
        }

        /// <summary>
        /// The root is given a trailing slash, so "docs" plus "a.txt" becomes "docs/a.txt".
        /// </summary>
        public ZipperMemory(string rootDirectoryName, Stream inputStream, Stream outputStream) : this(inputStream, outputStream)
        {
            if (!rootDirectoryName.EndsWith("/"))
            {
                rootDirectoryName += "/";
            }
            _rootDirectoryName = rootDirectoryName;
        }

        public bool ReadAll()
        {
            // The base writer sets this field to null after a failed write, so an earlier failure
            // stops the copy. Any LastException already recorded is kept.
            if (_zipOutputStream == null)
            {
                if (LastException == null)
                {
                    LastException = new Exception("The ouput stream is null");
                }
                return false;
            }

            if (_zipInputStream == null)
            {
                if (LastException == null)
                {
                    LastException = new Exception("The input stream is null");
                }
                return false;
            }


            if (_rootDirectoryName != string.Empty)
            {
                // An explicit directory entry for the root is written before any copied entry.
                _zipOutputStream.PutNextEntry(new ZipEntry(_rootDirectoryName));
            }


            ZipEntry currEntry = _zipInputStream.GetNextEntry();
             
            while (currEntry != null)
            {
                // The new entry carries only the name. The source entry's date and size are not
                // copied.
                var entry = new ZipEntry(_rootDirectoryName + currEntry.Name);

                _zipOutputStream.PutNextEntry(entry);

                // A directory entry gets its header only, with no data.
                if (currEntry.IsDirectory)
                {
                    currEntry = _zipInputStream.GetNextEntry();
                    continue;
                }
                
                const int dwSize = 4096;
                var data = new byte[dwSize];
                var iSize = _zipInputStream.Read(data, 0, dwSize);

                while (iSize > 0)
                {
                    _zipOutputStream.Write(data, 0, iSize); // Write the file content in the Ouput
                    iSize = _zipInputStream.Read(data, 0, dwSize);
                }

                currEntry = _zipInputStream.GetNextEntry();
            }

            return true;
        }

        public override bool WriteFile(string fileName, Stream stream)
        {
            return base.WriteFile(_rootDirectoryName + fileName, stream);
        }

        public override bool WriteFile(string fileName, string fileContent, System.Text.Encoding encoding = null)
        {
            return base.WriteFile(_rootDirectoryName + fileName, fileContent, encoding);
        }
    }
}
