using System;
using System.Xml;

namespace MelveZo
{
    public class XmlParserNode : IXmlNode
    {
        #region Properties and events
        /// <summary>
        /// Taken from IsEmptyElement, so for "&lt;a/&gt;" no separate EndElement node follows.
        /// </summary>
        bool m_nIsSingleTag = false;
        string m_strName = string.Empty;
        string m_strValue = string.Empty;
        eXmlNodeType m_nType = eXmlNodeType.Element;
        IXmlAttributeCollection m_arrAttributes = new XmlParserAttributes();

        public XmlParserNode()
        { }

        public XmlParserNode(XmlReader Reader)
        {
            m_strName = Reader.Name;
            m_strValue = Reader.Value;
            // The reader's node type is cast by number into eXmlNodeType.
            m_nType = (eXmlNodeType)Reader.NodeType;
            // This is read before moving to the attributes, since IsEmptyElement is false on an
            // attribute node.
            m_nIsSingleTag = Reader.IsEmptyElement;
            if (Reader.HasAttributes)
            {
                for (int i = 0; i < Reader.AttributeCount; i++)
                {
                    // This leaves the reader on the last attribute. The next Read still moves on
                    // to the following node.
                    Reader.MoveToAttribute(i);
                    // For a repeated name, the collection keeps only the first value.
                    m_arrAttributes.Add(new XmlParserAttribute(Reader.Name, Reader.Value));
                }
            }
        }
        #endregion

        #region IXmlNode Members
        /// <summary>
        /// Gets or sets the name of the node
        /// </summary>
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        /// <summary>
        /// Gets or sets the attributes of this node
        /// </summary>
        public IXmlAttributeCollection Attributes
        {
            get
            {
                return m_arrAttributes;
            }
            set
            {
                m_arrAttributes = value;
            }
        }

        /// <summary>
        /// Gets or sets the current value of this node
        /// </summary>
        public string Value
        {
            get
            {
                return m_strValue;
            }
            set
            {
                m_strValue = value;
            }
        }

        /// <summary>
        /// Indicates if this node is a self-closing element tag.
        /// To know the type of node, check the property Type
        /// </summary>
        public bool IsSingleTag
        {
            get
            {
                return m_nIsSingleTag;
            }
            set
            {
                m_nIsSingleTag = value;
            }
        }

        /// <summary>
        /// Gets or sets the current type of node
        /// </summary>
        public eXmlNodeType Type
        {
            get
            {
                return m_nType;
            }
            set
            {
                m_nType = value;
            }
        }


        /// <summary>
        /// Transform the node into an Xml string
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            // Attribute values are encoded, but the name is written unchanged.
            if (m_nType == eXmlNodeType.Element)
            {
                if (m_nIsSingleTag)
                {
                    return string.Format("<{0}{1}/>", m_strName, m_arrAttributes.ToXmlAttributes());
                }
                else
                {
                    return string.Format("<{0}{1}>", m_strName, m_arrAttributes.ToXmlAttributes());
                }
            }
            else if (m_nType == eXmlNodeType.EndElement)
            {
                // End tags carry no attributes, so only the name is written.
                return string.Format("</{0}>", m_strName);
            }
            else
            {
                // Text and every other node type are written as the encoded value, with no markup
                // around it.
                return Converter.HTMLEncode(m_strValue);
            }
        }
        #endregion
    }
}
