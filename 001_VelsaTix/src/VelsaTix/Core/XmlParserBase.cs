using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Core
{
    /// <summary>
    /// The base class for a XmlParser
    /// </summary>
    public class XmlParserBase : IXmlParser
    {
        /// <summary>
        /// The XmlObject use by the class to read xml
        /// </summary>
        private readonly XmlReader _xmlReader;

        /// <summary>
        /// The current node
        /// </summary>
        private IXmlNode _currentNode;

        #region Constructor

        /// <summary>
        /// Constructor which taking stream
        /// </summary>
        /// <param name="xmlStream">The stream to load from</param>
        protected XmlParserBase(Stream xmlStream)
        {
            // All three constructors that read raw input share the same settings; a reader passed
            // in keeps its own.
            _xmlReader = XmlReader.Create(xmlStream,GetReaderSettings());
        }

        /// <summary>
        /// Constructor which taking a string
        /// </summary>
        /// <param name="xmlText"></param>
        protected XmlParserBase(TextReader xmlText)
        {
            _xmlReader = XmlReader.Create(xmlText, GetReaderSettings());
        }

        /// <summary>
        /// Constructor which taking an XmlReader
        /// </summary>
        /// <param name="reader"></param>
        protected XmlParserBase(XmlReader reader)
        {
            _xmlReader = reader;
        }

        /// <summary>
        /// Get the xml reader settings
        /// </summary>
        /// <returns></returns>
        private XmlReaderSettings GetReaderSettings()
        {
            // DTDs are refused and comments, processing instructions and whitespace are skipped,
            // so MoveNext only sees elements, end tags and text.
            var xmlReaderSettings = new XmlReaderSettings
                    {
                        CheckCharacters = false,
                        CloseInput = true,
                        IgnoreComments = true,
                        IgnoreProcessingInstructions = true,
                        IgnoreWhitespace = true,
                        DtdProcessing = DtdProcessing.Prohibit,
                        ValidationType = ValidationType.None
                    };

            return xmlReaderSettings;
        }

        /// <summary>
        /// Gets the element at the current position of the enumerator
        /// </summary>
        /// <returns>
        /// The element in the collection at the current position of the enumerator.
        /// </returns>
        public IXmlNode Current
        {
            get
            {
                // Throws before the first MoveNext and after Dispose or Reset, since both leave
                // the current node null.
                if (_currentNode == null)
                {
                    throw new EnumeratorCurrentOutOfRange();
                }
                return _currentNode;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (_xmlReader == null) return;
            try
            {
                // The reader stays closed and is not replaced, so after Dispose or Reset MoveNext
                // reads nothing more and returns false.
                _xmlReader.Close();
                _currentNode = null;

                LastException = null;
            }
            catch { /* silently fail, file is locked, not important */}
        }

        /// <summary>
        /// Gets the element at the current position of the enumerator
        /// </summary>
        /// <returns>
        /// The element in the collection at the current position of the enumerator.
        /// </returns>
        object IEnumerator.Current
        {
            get
            {
                if (_currentNode == null)
                {
                    throw new EnumeratorCurrentOutOfRange();
                }
                return _currentNode;
            }
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        /// <wrap />
        public bool MoveNext()
        {
            if (_xmlReader == null)
            {
                LastException = new Exception("The XmlReader is null. Please call New() method first");
                return false;
            }

            while (_xmlReader.Read())
            {
                // Only elements, end tags and text are returned; CDATA and other node types are
                // skipped.
                if (_xmlReader.NodeType != XmlNodeType.Element && 
                    _xmlReader.NodeType != XmlNodeType.EndElement && 
                    _xmlReader.NodeType != XmlNodeType.Text)
                {
                    continue;
                }

                //Transform the _xmlReader content into an XmlNode
                _currentNode = TransformToXmlNode(_xmlReader);
                return true;
            }
            // At the end of input the reader is closed, and the last node stays as Current.
            _xmlReader.Close();
            return false;
        }

        /// <summary>
        /// Reset the enumerator
        /// </summary>
        public void Reset()
        {
            //Close the current _xmlReader if it's not null
            Dispose();
        }


        /// <summary>
        /// This method will transform a XmlReader to an XmlNode.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private IXmlNode TransformToXmlNode(XmlReader reader)
        {
            // A snapshot is taken because the XmlReader moves on with the next Read.
            return new XmlParserNode(reader);
        }

        /// <summary>
        /// Get the last exception
        /// </summary>
        public Exception LastException { get; private set; }
        #endregion
    }
}
