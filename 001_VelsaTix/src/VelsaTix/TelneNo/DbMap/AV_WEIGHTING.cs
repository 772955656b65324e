/*
 * Names the AV_Survey_Weightings table; WEIGHTING_ID_IN_SURVEY_FILE maps to the
 * WeightingInAnayseId column text.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_WEIGHTING
	{
		public const string TABLE_NAME = "AV_Survey_Weightings";
		public const string ID = "WeightingId";
		public const string NAME = "Caption";
		public const string CATEGORY_ID = "CategoryId";
		public const string WEIGHTING_ID_IN_SURVEY_FILE = "WeightingInAnayseId";
	}
}
