/*
 * Names the AV_Packages table with its PackageId and Name columns.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SURVEY_PACKAGES
	{
		public const string TABLE_NAME = "AV_Packages";
		public const string ID = "PackageId";
		public const string NAME = "Name";
	}
}
