/*
 * Maps the folder table AV_Folders, giving its id, name and settings column names.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_PORTFOLIO
	{
		public const string TABLE_NAME = "AV_Folders";
		public const string ID = "FolderId";
		public const string NAME = "FolderName";
		public const string SETTINGS = "Settings";
	}
}
