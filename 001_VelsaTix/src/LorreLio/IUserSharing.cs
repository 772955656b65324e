using MelveZo;
using TelneNo;

namespace LorreLio
{
    /// <summary>
    /// Defines the interface of a sharing user item
    /// </summary>
    public interface IUserSharing : IUserSharingBase, IJSONTransformable, IDbObject, IExceptionnable, IMD5
    {
        /// <summary>
        /// Property containing the type of the objet (ECatalog or some)
        /// </summary>
        string ObjectType { get; set; }

        /// <summary>
        /// Property containing the object id
        /// </summary>
        int ObjectId { get; set; }

        /// <summary>
        /// Property containing the survey id
        /// </summary>
        int SurveyId { get; set; }

        /// <summary>
        /// Transform a IUserSharing to a IUserSharingBase 
        /// </summary>
        /// <returns>return a IUserSharingBase </returns>
        IUserSharingBase ToBase();
    }
}
