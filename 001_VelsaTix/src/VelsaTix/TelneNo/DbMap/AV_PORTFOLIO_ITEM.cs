/*
 * Names the AV_FolderContent table. Its FolderId column, exposed as PORTFOLIO_ID, has the same
 * text as AV_PORTFOLIO.ID, and FolderContentOrder is exposed as ORDER.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_PORTFOLIO_ITEM
	{
		public const string TABLE_NAME = "AV_FolderContent";
		public const string ID = "FolderContentId";
		public const string NAME = "FolderContentTitle";
		public const string PORTFOLIO_ID = "FolderId";
		public const string ORDER = "FolderContentOrder";
		public const string DEFINITION = "FolderContentDefinition";
		public const string LOADING_OPTIONS = "LoadingOptions";
	}
}
