/*
 * Writes named entries into a zip archive streamed to the given output stream, using SharpZipLib's
 * ZipOutputStream. Each AddFile call starts a new entry and writes its bytes, and Close must come
 * last to finish the archive. A write failure drops the zip stream, so every later AddFile or
 * Close returns false while LastException keeps the error that caused it.
 */
using System;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace MelveZo
{
    public class ZipperMemoryStream : IExceptionnable
    {
        private ZipOutputStream _zipOutputStream;

        public ZipperMemoryStream(Stream outputStream)
        {
            _zipOutputStream = new ZipOutputStream(outputStream);
        }

        public bool AddFile(string fileName, Stream stream)
        {
            if (_zipOutputStream == null)
            {
                if (LastException == null) LastException = new Exception("The zip file is null");
                return false;
            }

            // Zip entry names use forward slashes, so a\b.txt becomes a/b.txt.
            fileName = fileName.Replace("\\", "/");

            ZipEntry entry = new ZipEntry(fileName);
            _zipOutputStream.PutNextEntry(entry);

            // Now write out the data for this individual entry
            try
            {
                // The whole source is read into memory. The loop repeats because Read may return
                // fewer bytes than asked, and it stops early when Read returns 0. The source
                // stream is closed here.
                int size = (int)stream.Length;
                byte[] buffer = new byte[size];
                int read = 0, n;
                while (read < size && (n = stream.Read(buffer, read, size - read)) > 0) read += n;
                stream.Close();

                _zipOutputStream.Write(buffer, 0, read);
                return true;
            }
            catch (Exception ex)
            {
                // With the zip stream set to null, this object cannot write any more, and later
                // calls return false.
                _zipOutputStream = null;
                LastException = ex;
                return false;
            }
        }

        public bool AddFile(string fileName, string fileContent, Encoding encoding = null)
        {
            if (_zipOutputStream == null)
            {
                if (LastException == null) LastException = new Exception("The zip file is null");
                return false;
            }

            fileName = fileName.Replace("\\", "/");

            ZipEntry entry = new ZipEntry(fileName);
            _zipOutputStream.PutNextEntry(entry);

            // Defaults to UTF-8, and GetBytes adds no byte-order mark.
            if (encoding == null) encoding = Encoding.UTF8;

            try
            {
                byte[] buffer = encoding.GetBytes(fileContent);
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

        /// <summary>
        /// Close the Zip stream.
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            if (_zipOutputStream == null)
            {
                if (LastException == null) LastException = new Exception("The zip file is null");
                return false;
            }

            try
            {
                // Finish writes the closing zip records before Close closes the stream.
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

        public Exception LastException { get; private set; }
    }
}
