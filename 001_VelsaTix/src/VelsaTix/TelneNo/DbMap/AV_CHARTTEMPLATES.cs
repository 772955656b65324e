/*
 * Holds the chart template table name and its column names. The class is abstract, so it cannot be
 * instantiated directly and is used only for its constants.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public abstract class AV_CHARTTEMPLATES
	{
		public const string TABLE_NAME = "AV_ChartTemplates";
		public const string ID = "ChartTemplateId";
		public const string NAME = "Name";
		public const string DEFINITION = "Definition";
		public const string SOURCE = "Source";
		public const string SOURCEENGINE = "SourceEngine";
		public const string FORMAT = "ImageFormat";
	}
}
