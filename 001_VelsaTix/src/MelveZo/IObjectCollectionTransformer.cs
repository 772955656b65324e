/*
 * Adds reading a collection from an XmlNode and writing a collection to XML on top of the
 * per-object transformer.
 */
using System.Xml;
using System.Runtime.InteropServices;

namespace MelveZo
{
    [ComVisible(false)]
    public interface IObjectCollectionTransformer<T, C>  : IObjectTransformer<T>, IExceptionnable
    {
        C GetCollection(XmlNode node);
        string GetXml(C objects);
    }
}
