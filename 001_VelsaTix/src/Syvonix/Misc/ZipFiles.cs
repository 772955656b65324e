/*
 * ZipFiles walks the entries of one zip archive, whose path is fixed at construction, using
 * SharpZipLib's ZipInputStream. ListContent appends each entry name to a caller's StringBuilder.
 * CheckContent runs a DiagFile check on each entry name. Both methods turn exceptions thrown
 * inside their loop into a returned ZipError and close the stream in finally.
 */
using System;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Syvonix.Misc;


namespace Syvonix.Misc
{
    public delegate void ZipFileProcessed(int percentCompleted);

    public class ZipFiles
    {
        private readonly string _existingZipFile;
        public event ZipFileProcessed ZipFileProcessingProgess;

        #region Constructors
        public ZipFiles(string existingZipFile)
        {
            _existingZipFile = existingZipFile;
        }
        #endregion

        #region Functions

        public ZipError ListContent(ref StringBuilder sbContent)
        {
            // ErrorMessage starts as "Unknown error" and success only sets InnerError to null, so
            // callers must test InnerError for null to detect success.
            var e = new ZipError { ErrorMessage = "Unknown error", InnerError = null };

            // The archive is opened before the try, so a missing or locked file throws from here
            // instead of coming back as a ZipError.
            var theFile =
                new ZipInputStream(File.OpenRead(_existingZipFile));
            string currentFile;

            try
            {

                ZipEntry theEntry;
                // GetNextEntry returns null after the last entry. An empty archive therefore
                // appends nothing and still counts as success.
                while ((theEntry = theFile.GetNextEntry()) != null)
                {
                    currentFile = theEntry.Name;
                    sbContent.Append(currentFile);
                    // Each name ends with CRLF, so entries "a.txt" and "b/c.txt" give
                    // "a.txt\r\nb/c.txt\r\n".
                    sbContent.Append("\r\n");
                }

                e.InnerError = null;
            }
            catch (Exception ex)
            {
                e.ErrorMessage = "Error opening " + _existingZipFile;
                // The inner exception's message is preferred when there is one, since it usually
                // names the real cause.
                e.InnerError = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            }
            finally
            {
                // The finally block releases the file handle even when reading an entry throws.
                theFile.Close();
                theFile.Dispose();
            }
            return e;
        }

        public ZipError CheckContent(string diagName)
        {
            var e = new ZipError { ErrorMessage = "Unknown error", InnerError = null };

            var theFile =
                new ZipInputStream(File.OpenRead(_existingZipFile));
            string currentFile;

            try
            {
                ZipEntry theEntry;
                while ((theEntry = theFile.GetNextEntry()) != null)
                {
                    currentFile = theEntry.Name;
                    // If a check throws, the loop ends there, the remaining entries go unchecked,
                    // and the exception is returned as the ZipError.
                    new DiagFile(currentFile).Check(diagName, false);
                }
                e.InnerError = null;
            }
            catch (Exception ex)
            {
                e.ErrorMessage = "Error opening " + _existingZipFile;
                e.InnerError = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            }
            finally
            {
                theFile.Close();
                theFile.Dispose();
            }
            return e;
        }

        #endregion
    }
}
