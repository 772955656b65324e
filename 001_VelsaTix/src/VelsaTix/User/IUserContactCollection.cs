/*
 * Contract for the contacts a user or group may see, with checks by company, group or user and
 * lookups of a contact by kind plus int id or GUID string.
 */
using VelsaTix.Core;

namespace VelsaTix.User
{
    public interface IUserContactCollection : IBasicList<IUserEntity>, ICollectionBase, IJSONTransformable
    {
        #region Properties

        int UserId { get; set; }
        int GroupId { get; set; }
        bool SeeAll { get; set; }

        #endregion

        #region Methods

        bool CanSeeCompany(int companyId);
        bool CanSeeGroup(int groupId);
        bool CanSeeUser(int userId);
        bool CanSee(UserEntityType entityType, int contactId);
        bool CanSee(UserEntityType entityType, string contactGUID);
        /// <summary>
        /// enforceSearchOutOfUserScope defaults to false, and that default is compiled into each
        /// caller.
        /// </summary>
        IUserEntity GetContact(UserEntityType entityType, int contactId, bool enforceSearchOutOfUserScope = false);
        IUserEntity GetContact(UserEntityType entityType, string contactGUID, bool enforceSearchOutOfUserScope = false);

        #endregion
    }
}
