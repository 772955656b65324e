using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace MelveZo
{
    /// <summary>
    /// Provides a base for all XML parser. <br />
    /// This class provides the basic to read an Xml structure without loading it into memory. Developer can create node by node
    /// as they read the XML structure.
    /// </summary>
    public abstract class XmlParserBase : IXmlParser
    {
        #region Properties and events

        /// <summary>
        /// Null until New() is called; MoveNext reports that case through LastException instead of
        /// throwing.
        /// </summary>
        XmlReader m_MyXmlReader = null;
        /// <summary>
        /// Null before the first successful MoveNext and after Dispose, so reading Current then
        /// throws.
        /// </summary>
        IXmlNode m_MyCurrentNode = null;
        Exception m_MyLastException = null;
        /// <summary>
        /// Each New overload only stores a reader; nothing is read until the first MoveNext.
        /// </summary>
        protected virtual void New(Stream XmlStream)
        {
            // CloseInput in the settings means closing the reader also closes this stream.
            m_MyXmlReader = XmlReader.Create(XmlStream, GetReaderSettings());
        }

        protected virtual void New(TextReader XmlText)
        {
            m_MyXmlReader = XmlReader.Create(XmlText, GetReaderSettings());
        }

        protected virtual void New(XmlReader Reader)
        {
            // A caller-supplied reader is used as is, so GetReaderSettings does not apply to it.
            m_MyXmlReader = Reader;
        }

        /// <summary>
        /// Returns the settings used to create the reader
        /// </summary>
        /// <returns></returns>
        protected virtual XmlReaderSettings GetReaderSettings()
        {
            // DTDs are refused, so a document with a DOCTYPE fails while reading. Comments,
            // processing instructions and whitespace-only text are never returned as nodes.
            return new XmlReaderSettings()
            {
                CheckCharacters = false,
                CloseInput = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
                DtdProcessing = DtdProcessing.Prohibit,
                ValidationType = ValidationType.None
            };
        }

        /// <summary>
        /// Returns the current XmlNode
        /// </summary>
        public IXmlNode Current
        {
            get
            {
                if (m_MyCurrentNode == null)
                {
                    throw new EnumeratorCurrentOutOfRange();
                }
                return m_MyCurrentNode;
            }
        }

        /// <summary>
        /// Closes all linked ressource
        /// </summary>
        public void Dispose()
        {
            if (m_MyXmlReader != null)
            {
                try
                {
                    // Close errors are swallowed so Dispose can be called more than once. The
                    // reader reference is kept, and later MoveNext calls return false.
                    m_MyXmlReader.Close();
                    m_MyCurrentNode = null;
                    m_MyLastException = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the current XmlNode
        /// </summary>
        object IEnumerator.Current
        {
            get
            {
                if (m_MyCurrentNode == null)
                {
                    throw new EnumeratorCurrentOutOfRange();
                }
                return m_MyCurrentNode;
            }
        }

        /// <summary>
        /// Move the cursor to the next position
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            if (m_MyXmlReader == null)
            {
                // The error is stored rather than thrown; check LastException when this returns
                // false.
                m_MyLastException = new Exception("The XmlReader is null. Please call New() method first");
                return false;
            }
            while (m_MyXmlReader.Read())
            {
                // Only start tags, end tags and text are returned; every other node kind is
                // skipped.
                if (m_MyXmlReader.NodeType == XmlNodeType.Element || m_MyXmlReader.NodeType == XmlNodeType.EndElement || m_MyXmlReader.NodeType == XmlNodeType.Text)
                {
                    // The node is built while the reader still sits on it, because the reader then
                    // moves to its attributes.
                    m_MyCurrentNode = TransformToXmlNode(m_MyXmlReader);
                    return true;
                }
            }
            // When the end of input is reached the reader, and with it the input, is closed.
            m_MyXmlReader.Close();
            return false;
        }

        /// <summary>
        /// Reset the cursor to the beginning
        /// </summary>
        public void Reset()
        {
            // There is no rewind: this closes the input, so further MoveNext calls return false.
            this.Dispose();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Transform the XmlReader into a XmlNode
        /// </summary>
        protected virtual IXmlNode TransformToXmlNode(XmlReader Reader)
        {
            // Override this to return a custom node type; it runs once for each returned node.
            return new XmlParserNode(Reader);
        }
        #endregion

        #region Events implementation
        /// <summary>
        /// Returns the last exception encounter while parsing. <br />
        /// If there were no error, the result is null
        /// </summary>
        public Exception LastException
        {
            get { return m_MyLastException; }
        }
        #endregion
    }
}
