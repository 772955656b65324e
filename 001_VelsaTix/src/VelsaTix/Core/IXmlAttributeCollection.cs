/*
 * Attribute list, searchable by name, that renders all attributes as one string.
 */
namespace VelsaTix.Core
{
    public interface IXmlAttributeCollection : IBasicList<IXmlAttribute>
    {
        IXmlAttribute this[string name] { get; set; }

        bool Contains(string name);

        string ToXmlAttributes();
    }
}
