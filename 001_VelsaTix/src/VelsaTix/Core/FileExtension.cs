/*
 * Lowercase file extensions, each with its leading dot, for building and matching file names. For
 * example "report" + PDF yields "report.pdf", and the values match what Path.GetExtension returns
 * for lowercase names.
 */
namespace VelsaTix.Core
{
    public static class FileExtension
    {
        public const string EXCEL = ".xls";
        public const string PDF = ".pdf";
        public const string ACCESS = ".mdb";
        public const string ACCESS_LOCKED = ".ldb";
        public const string ZIP = ".zip";
        public const string XML = ".xml";
        public const string HTM = ".htm";
        public const string BINARY = ".bin";
        public const string LICENCE_FILE = ".avlic";
        public const string LICENCE_KEY = ".avkey";
        public const string QES = ".qes";
        public const string PKD = ".pkd";
        public const string SAV = ".sav";
        public const string QEM = ".qem";
        public const string QEW = ".qew";
        public const string QHD = ".qhd";
        public const string INVERTED_DATA = ".dat";
        public const string NEVRON_TEMPLATE = ".nsv";
        /// <summary>
        /// Same value as XML, so an extension check alone cannot tell these two kinds of file
        /// apart.
        /// </summary>
        public const string DUNDAS_TEMPLATE = ".xml";
        public const string PNG = ".png";
        public const string SVG = ".svg";
        public const string JPEG = ".jpg";
        public const string SWF = ".swf";
        public const string Stylesheet = ".css";
    }
}
