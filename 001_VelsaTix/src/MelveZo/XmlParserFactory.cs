using System.IO;
using System.Xml;

namespace MelveZo
{
    /// <summary>
    /// This class provides the constructor for an Xml parser
    /// </summary>
    public sealed class XmlParserFactory
    {
        public static IXmlParser CreateFromFile(string Path)
        {
            // The file handle stays open until the parser is disposed or read to the end; the
            // reader's CloseInput setting then closes it.
            StreamReader InputFile = new StreamReader(Path);
            return new StandardXmlParser(InputFile);
        }

        public static IXmlParser CreateFromString(string Xml)
        {
            StringReader Input = new StringReader(Xml);
            return new StandardXmlParser(Input);
        }

        public static IXmlParser CreateFromXmlReader(XmlReader Reader)
        {
            // The given reader keeps its own settings, and disposing the parser closes it.
            return new StandardXmlParser(Reader);
        }

        /// <summary>
        /// This Xml parser use the native imbedded .Net Xml read to parse the XML file/string.
        /// </summary>
        class StandardXmlParser : XmlParserBase
        {
            public StandardXmlParser(Stream XmlStream)
            {
                New(XmlStream);
            }

            public StandardXmlParser(TextReader XmlText)
            {
                New(XmlText);
            }

            public StandardXmlParser(XmlReader Reader)
            {
                New(Reader);
            }
        }
    }
}
