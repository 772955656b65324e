using System.Runtime.InteropServices;
using System.Xml;

namespace VelsaTix.Core
{
    /// <summary>
    /// Object that has the ability to serialize and deserialize a specific 
    /// type of object to/from XML.
    /// </summary>
    /// <typeparam name="T">Type of the object to transform from/to XML</typeparam>
    [ComVisible(false)]
    public interface IObjectTransformer<T> : IExceptionnable
    {
        /// <summary>
        /// Transforms a XMLNode into a specific object
        /// </summary>
        /// <param name="node">A XMLNode containing the element to convert into an object</param>
        /// <returns>The reconstructed object</returns>
        T GetObject(XmlNode node);

        /// <summary>Serializes this class to XML</summary>
        string GetXml(T Object);
    }

    /// <summary>
    /// Object that has the ability to serialize and deserialize a collection of specific 
    /// type of object to/from XML.
    /// </summary>
    /// <typeparam name="T">Type of the object to transform from/to XML</typeparam>
    /// <typeparam name="C">Type of the collection of objects to transform from/to XML</typeparam>
    [ComVisible(false)]
    public interface IObjectCollectionTransformer<T, C> : IObjectTransformer<T>
    {
        /// <summary>
        /// Transforms a XMLNode into a collection of specific objects
        /// </summary>
        /// <param name="node">A XMLNode containing a list of specific elements to convert into objects</param>
        /// <returns>A collection of the reconstructed specific objects</returns>
        C GetCollection(XmlNode node);

        /// <summary>
        /// Transforms a collection of objects into a XML.
        /// </summary>
        string GetXml(C objects);
    }
}
