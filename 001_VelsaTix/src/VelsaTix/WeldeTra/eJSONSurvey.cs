/*
 * Names the JSON property that holds a survey's languages.
 */
namespace VelsaTix.WeldeTra
{
    /// <summary>
    ///  Surveys
    /// </summary>
    public sealed class eJSONSurvey
    {
        public const string Languages = "languages";
    }
}
