/*
 * Writes named entries into a zip output stream, taking the content from a stream or from a
 * string. Backslashes in entry names are turned into forward slashes. After a write throws, the
 * output stream reference is dropped. From then on every WriteFile and Close call returns false
 * without touching the stream, and LastException keeps the first error. Close must be called to
 * finish the archive. The protected field lets ZipperMemory copy entries straight into the same
 * stream.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace VelsaTix.Core
{
    public class ZipperMemoryWriter : IExceptionnable
    {
        protected ZipOutputStream _zipOutputStream;

        public ZipperMemoryWriter(Stream outputStream)
        {
            _zipOutputStream = new ZipOutputStream(outputStream);
        }

        public virtual bool WriteFile(string fileName, Stream stream)
        {
            if (_zipOutputStream == null)
            {
                if (LastException == null)
                {
                    LastException = new Exception("The zip file is null");
                }
                return false;
            }

            // For example, "a\b.txt" becomes "a/b.txt".
            fileName = fileName.Replace("\\", "/");

            var entry = new ZipEntry(fileName);

            // Called outside the try, so an exception here reaches the caller and the field is not
            // cleared.
            _zipOutputStream.PutNextEntry(entry);

            try
            {
                // Copies only from the current position to the end, which needs a stream with a
                // known length. Example: Length 100 and Position 40 give a 60-byte buffer. The
                // loop then reads until 60 bytes are in or the stream ends early.
                var size = (int) (stream.Length - stream.Position);
                var buffer = new byte[size];
                // Fill the buffer with the data from the file
                var read = 0;
                int count;
                while (read < size && (count = stream.Read(buffer, read, size - read)) > 0)
                {
                    read += count;
                }
                // The caller's stream is closed here and cannot be reused.
                stream.Close();

                // Write the data from the file to the Zip file
                _zipOutputStream.Write(buffer, 0, read);
                return true;
            }
            catch (Exception ex)
            {
                _zipOutputStream = null;
                LastException = ex;
                return false;
            }
        }

        public virtual bool WriteFile(string fileName, string fileContent, Encoding encoding = null)
        {
            if (_zipOutputStream == null)
            {
                if (LastException == null)
                {
                    LastException = new Exception("The zip file is null");
                }
                return false;
            }

            fileName = fileName.Replace("\\", "/");
            var entry = new ZipEntry(fileName);

            _zipOutputStream.PutNextEntry(entry);
            if (encoding == null)
            {
                // Encoding.UTF8.GetBytes returns no byte order mark, so the entry holds only the
                // encoded text.
                encoding = Encoding.UTF8;
            }

            try
            {
                var buffer = encoding.GetBytes(fileContent);
                _zipOutputStream.Write(buffer, 0, buffer.Length);
                return true;
            }
            catch (Exception ex)
            {
                _zipOutputStream = null;
                LastException = ex;
                return false;
            }
        }

        public bool Close()
        {
            if (_zipOutputStream == null)
            {
                if (LastException == null)
                {
                    LastException = new Exception("The zip file is null");
                }
                return false;
            }

            try
            {
                // Finish completes the archive before the stream is closed. If this throws, the
                // field is not cleared, unlike in the write methods.
                _zipOutputStream.Finish();
                _zipOutputStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }

        }
        public Exception LastException { get; protected set; }
    }
}
