/*
 * Holds the JSON property names for a survey's state: interview and question counts, status, load
 * times and inversion flags.
 */
namespace VelsaTix.WeldeTra
{
	public sealed class eJSONSurveyState
	{
		public const string InterviewCount = "interviewCount";
		public const string QuestionCount = "questionCount";
		public const string Status = "status";
		public const string SurveyLoadedAt = "surveyLoadedAt";
		public const string DataLoadedAt = "dataLoadedAt";
		public const string IsInverted = "isInverted";
		public const string IsInverting = "isInverting";
	}
}
