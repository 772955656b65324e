/*
 * Names the AV_DatabaseVersion table and four of its columns; no key column constant is declared
 * here.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_DATABASEVERSION
	{
		public const string TABLE_NAME = "AV_DatabaseVersion";
		public const string DATE_LAST_MODIFIED = "DateLastModified";
		public const string DATE_UPDATE = "DateOfUpdate";
		public const string COMPANY_NAME = "CompanyName";
		public const string LICENSE = "License";
	}
}
