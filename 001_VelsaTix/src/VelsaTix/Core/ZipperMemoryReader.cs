/*
 * Walks a zip stream one entry at a time as a non-generic enumerator. Each file's content is
 * loaded fully into a MemoryStream exposed through Current and CurrentStream, together with its
 * name and directory flag. Every MoveNext closes the previous stream, so callers must use or copy
 * the data before advancing. Reset does not rewind; it only records an exception. Close releases
 * the current stream and the zip input.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace VelsaTix.Core
{
    public class ZipperMemoryReader : IEnumerator, IExceptionnable
    {
         
        private ZipInputStream _zipInputStream;

        public ZipperMemoryReader(Stream inputStream)
        {
            _zipInputStream = new ZipInputStream(inputStream);
        }

        #region IEnumerator Members
        public Exception LastException { get; private set; }

        public bool MoveNext()
        {
            // Closes the stream from the previous entry.
            if (CurrentStream != null)
                CurrentStream.Close();

            ZipEntry zipEntry = _zipInputStream.GetNextEntry(); 
            if (zipEntry == null)
                return false;

            CurrentFileName = zipEntry.Name;
            IsDirectory = zipEntry.IsDirectory;
            if (IsDirectory)
            {
                // For directory entries Current and CurrentStream are null.
                Current = null;
                return true;
            }

            const int dwSize = 4096;
            var data = new byte[dwSize];
            var memoryStream = new MemoryStream();

            var iSize = _zipInputStream.Read(data, 0, dwSize);
            while (iSize > 0)
            {
                memoryStream.Write(data, 0, iSize); // Write the file content in the Ouput

                iSize = _zipInputStream.Read(data, 0, dwSize);
            }

            // The position is left at the end after writing, so a caller must seek to 0 before
            // reading the content.
            Current = memoryStream;
            return true;
        }

        public void Reset()
        {
            LastException = new Exception("Could not reset the ZipperMemoryReader");
        }

        public Stream CurrentStream
        {
            get
            {
                // Current holds only a MemoryStream or null, so this cast does not fail.
                var st = (Stream) Current;
                return st;
            }
        }

        public string CurrentFileName { get; private set; }
        public bool IsDirectory { get; private set; }

        public object Current { get; private set; }

        #endregion

        public void Close()
        {
            if (CurrentStream != null)
            {
                CurrentStream.Close();
            }
            if (_zipInputStream != null)
            {
                _zipInputStream.Close();
            }
        }
    }
}
