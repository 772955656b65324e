/*
 * String constants naming the JSON properties for survey state: interview and question counts,
 * status, survey and data load times, and the two inversion flags.
 */
namespace VelsaTix.Survey
{
    public sealed class eJSONSurveyState
    {
        #region Constants

        public const string InterviewCount = "interviewCount";
        public const string QuestionCount = "questionCount";
        public const string Status = "status";
        public const string SurveyLoadedAt = "surveyLoadedAt";
        public const string DataLoadedAt = "dataLoadedAt";
        public const string IsInverted = "isInverted";
        public const string IsInverting = "isInverting";

        #endregion Constants
    }
}
