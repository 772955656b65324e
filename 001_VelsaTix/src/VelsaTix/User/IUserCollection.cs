/*
 * List of IUser items that adds lookup of one user by numeric id.
 */
using VelsaTix.Core;

namespace VelsaTix.User
{
    public interface IUserCollection : IBasicList<IUser>, ICollectionBase
    {
        IUser GetById(int userId);
    }
}
