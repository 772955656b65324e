/*
 * String constant naming the JSON property for survey languages.
 */
using VelsaTix.Core;
namespace VelsaTix.Survey
{
    public sealed class eJSONSurvey
    {
        #region Constants
        public const string Languages = "languages";
        #endregion Constants
    }
}
