/*
 * Names the AV_TabStyles table and its columns, including RootClassName and DefaultV6. The class
 * is abstract, so it cannot be instantiated directly.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public abstract class AV_TABSTYLES
	{
		public const string TABLE_NAME = "AV_TabStyles";
		public const string ID = "TabStyleId";
		public const string NAME = "TabStyleName";
		public const string DEFINITION = "Definition";
		public const string ROOT_CLASSNAME = "RootClassName";
		public const string DEFAULT_V6 = "DefaultV6";
	}
}
