using System.IO;
using System.Xml;
using VelsaTix;

namespace VelsaTix.Core
{
    /// <summary>
    /// Factory for xml parser
    /// </summary>
    public sealed class XmlParserFactory
    {
        /// <summary>
        /// Create a new xml parser from a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IXmlParser CreateFromFile(string path)
        {
            // The parser owns this reader; with CloseInput set in the base settings, closing the
            // parser closes the file.
            StreamReader sr = new StreamReader(path);

            return new StandardXmlParser(sr);
        }

        /// <summary>
        /// Create a new xml parser from a string
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static IXmlParser CreateFromString(string xml)
        {
            StringReader sr = new StringReader(xml);

            return new StandardXmlParser(sr);
        }

        /// <summary>
        /// Create a new xml parser from an existing XmlReader
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static IXmlParser CreateFromXmlReader(XmlReader reader)
        {
            return new StandardXmlParser(reader);
        }


        private class StandardXmlParser : XmlParserBase
        {
            /// <summary>
            /// Both constructors only forward to the base; all reading behaviour lives in
            /// XmlParserBase.
            /// </summary>
            public StandardXmlParser(TextReader xmlText) : base(xmlText) { }
            public StandardXmlParser(XmlReader reader) : base(reader) { }
        }
    }
}
