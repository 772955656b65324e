/*
 * Minimal XML node model that renders itself with ToXml.
 */
using System;

namespace VelsaTix.Core
{
    /// <summary>
    /// Values equal System.Xml.XmlNodeType's, so casts between them keep their meaning.
    /// </summary>
    public enum eXmlNodeType
    {
        Element = 1,
        Text = 3,
        EndElement = 15
    }

    public interface IXmlNode
    {
        string Name { get; set; }
        IXmlAttributeCollection Attributes { get; set; }
        string Value { get; set; }
        bool IsSingleTag { get; set; }
        eXmlNodeType Type { get; set; }

        string ToXml();
    }
}
