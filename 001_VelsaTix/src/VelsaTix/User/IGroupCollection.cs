using VelsaTix.Core;

namespace VelsaTix.User
{
    /// <summary>
    /// Collection of groups.
    /// </summary>
    public interface IGroupCollection : IBasicList<IGroup>
    {
    }
}
