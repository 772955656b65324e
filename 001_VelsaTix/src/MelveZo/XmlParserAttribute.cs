using System;
using System.Xml;

namespace MelveZo
{
    /// <summary>
    /// An attribute of an XML node
    /// </summary>
    public class XmlParserAttribute : IXmlAttribute
    {
        #region Properties and events

        string m_strName = string.Empty;
        string m_strValue = string.Empty;

        /// <summary>
        /// Both name and value start empty; set Name before writing, or the output is an attribute
        /// with no name.
        /// </summary>
        public XmlParserAttribute()
        { }

        public XmlParserAttribute(string Name, string Value)
        {
            m_strName = Name;
            m_strValue = Value;
        }
        #endregion

        #region IXmlAttribute Members
        /// <summary>
        /// Gets or sets the name of this attribute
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
        /// Gets or sets the value of this attribute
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
        /// Gets an Xml interpretation of this attribute
        /// </summary>
        /// <returns>an Xml interpretation of this attribute</returns>
        public string ToXmlAttribute()
        {
            // Only the value is encoded; quotes inside it must be escaped by HTMLEncode for the
            // double-quoted output to stay well formed.
            return string.Format("{0}=\"{1}\"", m_strName, Converter.HTMLEncode(m_strValue));
        }
        #endregion

    }
}
