/*
 * String constant naming the JSON property for a language abbreviation.
 */
namespace VelsaTix.Survey
{
    public sealed class eJSONSurveyLanguage
    {
        #region Constants

        public const string Abbreviation = "abbr";

        #endregion Constants

    }
}
