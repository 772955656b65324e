/*
 * List of default sharing entries that can be saved for a user and survey and turned into an
 * IUserSharingBaseCollection.
 */
using VelsaTix.Core;

namespace VelsaTix.User
{
    public interface IUserDefaultSharingCollection : IBasicList<IUserDefaultSharing>, ICollectionBase, IJSONTransformable, IExceptionnable
    {
        #region Methods

        bool Save(IUser user, int surveyId);
        IUserSharingBaseCollection ToCollectionBase();

        #endregion
    }
}
