using VelsaTix.Core;
using VelsaTix.User;

namespace VelsaTix.DataAccessLayer
{
    /// <summary>
    /// A stored object whose access is granted per user.
    /// </summary>
    public interface IDbObjectSharing : IDbObject, IExceptionnable, IMd5
    {
        /// <summary>
        /// Gets the list of UserSharing of this object
        /// </summary>
        /// <returns>Collection of UserSharing</returns>
        IUserSharingCollection GetSharings();

        /// <summary>
        /// Saves or deletes the given set of sharings; false means the operation failed.
        /// </summary>
        bool SaveSharing(IUserSharingBaseCollection collection);

        bool DeleteSharing(IUserSharingBaseCollection collection);
    }
}
