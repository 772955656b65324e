using System.Collections.Generic;
using MelveZo;

namespace LorreLio
{
    /// <summary>
    /// ICollection of sharing to get by default for all the user's surveys
    /// </summary>
    public interface IUserDefaultSharingCollection : IBasicList<IUserDefaultSharing>, ICollectionBase, IJSONTransformable, IExceptionnable
    {
        /// <summary>
        /// Save the collection of user default sharings
        /// </summary>
        bool Save(User user, int surveyId);

        /// <summary>
        /// Transform to a IUserSharingBaseCollection
        /// </summary>
        IUserSharingBaseCollection ToCollectionBase();
    }
}
