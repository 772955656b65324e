/*
 * A named extended list of virtual objects whose batch type is itself, and which can be rendered
 * as XML.
 */
namespace MelveZo
{
    public interface IVirtualObjectCollection : IExtendedList<IVirtualObject, IVirtualObjectCollection>, IBasicList<IVirtualObject>, IXMLTransformable
    {
        string Name { get; set; }
    }
}
