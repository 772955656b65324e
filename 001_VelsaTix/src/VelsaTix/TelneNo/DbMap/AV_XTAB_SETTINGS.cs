/*
 * Names the AV_Settings table, with id, caption, merge options definition and calculations
 * definition columns.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_XTAB_SETTINGS
	{
		public const string TABLE_NAME = "AV_Settings";
		public const string ID = "SettingsId";
		public const string NAME = "Caption";
		public const string MERGE_OPTIONS = "MergeOptionsDefinition";
		public const string CALCULATIONS = "CalculationsDefinition";
	}
}
