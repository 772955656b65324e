using System.Xml;

namespace VelsaTix.Core
{
    /// <summary>
    /// Round-trips an object through XML.
    /// </summary>
    public interface IXmlSerializable
    {
        /// <summary>
        /// Serializes this instance to an XML string.
        /// </summary>
        /// <returns>XML string of serialized version of this instance.</returns>
        string SerializeToXml();

        /// <summary>
        /// Serializes this instance to an XML string.
        /// </summary>
        /// <returns>XML string of serialized version of this instance.</returns>
        string SerializeToXml(string append);

        /// <summary>
        /// Returns false when the node could not be read into this instance.
        /// </summary>
        bool DeserializeFromXml(XmlNode node);
    }
}
