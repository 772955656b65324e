/*
 * Sharing record tied to an object type, object id and survey, on top of the contact and
 * permission fields of IUserSharingBase.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using System.Security.Cryptography;

namespace VelsaTix.User
{
    public interface IUserSharing : IUserSharingBase, IJSONTransformable, IDbObject, IExceptionnable, IMd5
    {
        #region Properties

        string ObjectType { get; set; }
        int ObjectId { get; set; }
        int SurveyId { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns an IUserSharingBase, though IUserSharing already extends that interface.
        /// </summary>
        IUserSharingBase ToBase();

        #endregion
    }
}
