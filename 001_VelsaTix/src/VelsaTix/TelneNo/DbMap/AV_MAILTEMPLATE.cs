/*
 * Names the AV_Emails table and its id and name columns.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_MAILTEMPLATE
	{
		public const string TABLE_NAME = "AV_Emails";
		public const string ID = "EmailId";
		public const string NAME = "Name";
	}
}
