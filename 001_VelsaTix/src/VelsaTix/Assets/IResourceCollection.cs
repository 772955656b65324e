using VelsaTix.Core;

namespace VelsaTix.Assets
{
    /// <summary>
    /// Collection of resources, serializable to JSON.
    /// </summary>
    public interface IResourceCollection : IBasicList<IResource>, IJSONTransformable
    {
    }
}
