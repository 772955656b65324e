/*
 * Names the AV_Survey_RemovedLanguages table, with only a LanguageId column constant.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SURVEY_REMOVEDLANGUAGES
	{
		public const string TABLE_NAME = "AV_Survey_RemovedLanguages";
		public const string LANGUAGE_ID = "LanguageId";
	}
}
