/*
 * Names the AV_Rights table and its id, name, description, definition and authorizations columns.
 * The class is abstract, so it cannot be instantiated directly.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public abstract class AV_RIGHTS
	{
		public const string TABLE_NAME = "AV_Rights";
		public const string ID = "RightId";
		public const string NAME = "RightName";
		public const string DESCRIPTION = "Description";
		public const string DEFINITION = "Definition";
		public const string AUTHORIZATIONS = "Authorizations";
	}
}
