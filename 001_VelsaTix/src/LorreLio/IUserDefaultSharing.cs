/*
 * Describes one default sharing entry as JSON-transformable ints: the survey, the contact type and
 * id, a permission and a resharing permission.
 */
using MelveZo;

namespace LorreLio
{
    public interface IUserDefaultSharing : IJSONTransformable
    {
        int SurveyId { get; set; }

        int ContactType { get; set; }
        int ContactId { get; set; }
        int Permission { get; set; }
        int ResharingPermission { get; set; }
    }
}
