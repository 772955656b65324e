/*
 * Default sharing entry for one survey and contact; it repeats the contact and permission fields
 * of IUserSharingBase without inheriting it and has no Writable flag.
 */
namespace VelsaTix.User
{
    public interface IUserDefaultSharing : VelsaTix.Core.IJSONTransformable
    {
        #region Properties

        int SurveyId { get; set; }
        UserEntityType UserEntityType { get; set; }
        int ContactId { get; set; }
        int Permission { get; set; }
        int ResharingPermission { get; set; }

        #endregion
    }
}
