/*
 * Names the AV_Package_RemovedItems table, keyed by PackageId, with a RemovedItem column.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SURVEY_PACKAGE_REMOVEITEMS
	{
		public const string TABLE_NAME = "AV_Package_RemovedItems";
		public const string PACKAGE_ID = "PackageId";
		public const string ITEM_KEY = "RemovedItem";
	}
}
