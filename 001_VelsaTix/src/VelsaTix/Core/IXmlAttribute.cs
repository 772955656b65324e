/*
 * A name and value pair that renders itself as XML attribute text.
 */
namespace VelsaTix.Core
{
    public interface IXmlAttribute
    {
        string Name { get; set; }

        string Value { get; set; }

        string ToXmlAttribute();
    }
}
