using Converter = MelveZo.Converter;

namespace VelsaTix.Core
{
    /// <summary>
    /// Implementation of IXmlAttribute
    /// </summary>
    public class XmlParserAttribute : IXmlAttribute
    {
        /// <summary>
        /// Constructor for an empty XmlParserAttribute
        /// </summary>
        public XmlParserAttribute()
        {
            Value = string.Empty;
            Name = string.Empty;
        }

        /// <summary>
        /// Constructor for XmlParserAttribute taking a valuable name and value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public XmlParserAttribute(string name,string value)
        {
            Name = name;
            Value = value;
        }
        #region IXmlAttribute Members

        /// <summary>
        /// Get or Set the name of the attribute
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or Set the value of the attribute
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Serialize this attribute
        /// </summary>
        /// <returns></returns>
        public string ToXmlAttribute()
        {
            // Only the value is encoded; the name is written as it stands.
            return string.Format("{0}=\"{1}\"",Name,Converter.HTMLEncode(Value));
        }

        #endregion
    }
}
