/*
 * Contact, permission, resharing permission and Writable fields common to sharing records, all
 * settable.
 */
using VelsaTix.Core;

namespace VelsaTix.User
{
    public interface IUserSharingBase : IJSONTransformable
    {
        #region Properties

        UserEntityType UserEntityType { get; set; }
        int ContactId { get; set; }
        int Permission { get; set; }
        int ResharingPermission { get; set; }
        bool Writable { get; set; }

        #endregion
    }
}
