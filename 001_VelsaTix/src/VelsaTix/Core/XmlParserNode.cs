using System.Xml;
using Converter = MelveZo.Converter;

namespace VelsaTix.Core
{
    /// <summary>
    /// Implementation of IXmlNode
    /// </summary>
    public class XmlParserNode : IXmlNode
    {
        /// <summary>
        /// Constructor for a naked XmlParserNode
        /// </summary>
        public XmlParserNode()
        {
            Type = eXmlNodeType.Element;
            IsSingleTag = false;
            Value = string.Empty;
            Attributes = new XmlParserAttributes();
            Name = string.Empty;
        }

        /// <summary>
        /// Constructor that taking a valuable xml reader
        /// </summary>
        /// <param name="reader"></param>
        public XmlParserNode(XmlReader reader)
        {
            // The node is a copy of the reader's current position taken at construction time;
            // later reads do not change it.
            Attributes=new XmlParserAttributes();
            Name = reader.Name;
            Value = reader.Value;
            // This cast relies on eXmlNodeType using the same numbers as System.Xml.XmlNodeType.
            Type = (eXmlNodeType)reader.NodeType;
            IsSingleTag= reader.IsEmptyElement;

            // Reading attributes moves the reader onto them; the next Read goes on from there, and
            // Name and Value were saved before the move.
            if (reader.HasAttributes)
            {
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    // Duplicate names are dropped by XmlParserAttributes.Add.
                    Attributes.Add(new XmlParserAttribute(reader.Name,reader.Value));
                }
            }
        }

        /// <summary>
        /// Get or Set the name of the node
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get the list of attributes of this node
        /// </summary>
        public IXmlAttributeCollection Attributes { get; set; }

        /// <summary>
        /// Get or Set the content of the node
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Get or Set true/false if the node is a single tags
        /// </summary>
        public bool IsSingleTag { get; set; }

        /// <summary>
        /// Get or Set the type of the node
        /// </summary>
        public eXmlNodeType Type { get; set; }

        /// <summary>
        /// Serialize the XmlParserNode
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            switch (Type)
            {
                case eXmlNodeType.Element:
                    // Elements are written without their content; a node that is not empty needs
                    // its own matching EndElement node.
                    return string.Format(!IsSingleTag ? "<{0}{1}>" : "<{0}{1}/>", Name, Attributes.ToXmlAttributes());
                case eXmlNodeType.EndElement:
                    return string.Format("</{0}>",Name);
            }
            // Text and any other type are written as encoded Value only.
            return Converter.HTMLEncode(Value);
        }
    }
}
