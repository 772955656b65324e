/*
 * Contract for objects that render themselves as an XML string.
 */
namespace VelsaTix.Core
{
    public interface IXmlTransformable
    {
        string ToXml();
    }
}
