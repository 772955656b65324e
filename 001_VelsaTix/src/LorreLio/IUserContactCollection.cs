using MelveZo;

namespace LorreLio
{
    /// <summary>
    /// The contacts one user may see, scoped by user and group.
    /// </summary>
    public interface IUserContactCollection : IBasicList<IUserContact>, IJSONTransformable
    {
        int UserId { get; set; }
        int GroupId { get; set; }
        /// <summary>
        /// When true, visibility checks are not limited to the listed contacts.
        /// </summary>
        bool SeeAll { get; set; }

        bool CanSeeCompany(int companyId);
        bool CanSeeGroup(int groupId);
        bool CanSeeUser(int userId);

        /// <summary>
        /// Contact types can be given as a string or an int, and contacts by id or GUID.
        /// </summary>
        bool CanSee(string contactType, int contactId);
		bool CanSee(int contactType, int contactId);

		bool CanSee(string contactType, string contactGUID);
		bool CanSee(int contactType, string contactGUID);

        /// <summary>
        /// Returns IUserContact object with given contact type and id in collection 
        /// </summary>
        IUserContact GetContact(int contactType, int contactId, bool enforceSearchOutOfUserScope = false);

		/// <summary>
		/// Returns IUserContact object with given contact type and GUID in collection 
		/// </summary>
		IUserContact GetContact(int contactType, string contactGUID, bool enforceSearchOutOfUserScope = false);
        /// <summary>
        /// The optional flag lets the search go past the user's own visible scope.
        /// </summary>
        IUserContact GetContact(string contactType, int contactId, bool enforceSearchOutOfUserScope = false);
		IUserContact GetContact(string contactType, string contactGUID, bool enforceSearchOutOfUserScope = false);

	}
}
