/*
 * A type that renders itself as an XML string through ToXml.
 */
namespace MelveZo
{
    public interface IXMLTransformable
    {
        string ToXml();
    }
}
