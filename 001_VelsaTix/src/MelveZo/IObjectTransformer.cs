/*
 * Converts an XmlNode into a T, and a T into an XML string.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace MelveZo
{
    [ComVisible(false)]
    public interface IObjectTransformer<T> : IExceptionnable
    {
        T GetObject(XmlNode node);
        string GetXml(T Object);
    }
}
