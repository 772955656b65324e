/*
 * Names the AV_Survey_Profiles table and its id, name, definition and AsMyView columns as string
 * constants.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SURVEY_PROFILE
	{
		public const string TABLE_NAME = "AV_Survey_Profiles";
		public const string ID = "SurveyProfileId";
		public const string NAME = "SurveyProfileName";
		public const string DEFINITION = "SurveyProfileDefinition";
		public const string AS_MY_VIEW = "AsMyView";
	}
}
