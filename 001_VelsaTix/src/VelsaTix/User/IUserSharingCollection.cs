/*
 * List of IUserSharing items that can be turned into a base collection.
 */
using VelsaTix.Core;

namespace VelsaTix.User
{
    public interface IUserSharingCollection : IBasicList<IUserSharing>, ICollectionBase
    {
        IUserSharingBaseCollection ToCollectionBase();
    }
}
