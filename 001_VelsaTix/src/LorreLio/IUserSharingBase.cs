using MelveZo;

namespace LorreLio
{
    /// <summary>
    /// Interface containing base properties of a IUserSharingUser object 
    /// </summary>
    public interface IUserSharingBase : IJSONTransformable
    {
        /// <summary>
        /// Property containing the type of the contact collaborator (email, enterprise profil, enterprise user or vista user)
        /// </summary>
        int ContactType { get; set; }

        /// <summary>
        /// Property containing the id of the contact collaborator (email, enterprise profil, enterprise user or vista user)
        /// </summary>
        int ContactId { get; set; }

        /// <summary>
        /// Property containing the permission of the contact collaborator
        /// </summary>
        int Permission { get; set; }

        /// <summary>
        /// Property containing the re-sharing permission role of the contact collaborator
        /// </summary>
        int ResharingPermission { get; set; }

        /// <summary>
        /// Property containing if the permission role can write or not
        /// </summary>
        bool Writable { get; set; }
    }
}
