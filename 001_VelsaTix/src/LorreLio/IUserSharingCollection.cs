using MelveZo;

namespace LorreLio
{
    /// <summary>
    /// Interface containing the collection of IUserSharing objects
    /// </summary>
    public interface IUserSharingCollection : IBasicList<IUserSharing>, ICollectionBase
    {
        /// <summary>
        /// Transform a IUserSharingCollection to a IUserSharingBaseCollection
        /// </summary>
        /// <returns>return a IUserSharingBaseCollection</returns>
        IUserSharingBaseCollection ToCollectionBase();
    }
}
