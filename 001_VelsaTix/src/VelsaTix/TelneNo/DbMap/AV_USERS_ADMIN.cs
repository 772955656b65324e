/*
 * Names the AV_USERS_ADMIN table and its user, item id and item type columns. The abstract class
 * has a protected constructor, so only derived classes can call it.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public abstract class AV_USERS_ADMIN
	{
		public const string TABLE_NAME = "AV_USERS_ADMIN";
		public const string USER_ID = "UserId";
		public const string ID = "ItemId";
		public const string TYPE = "ItemType";

        protected AV_USERS_ADMIN() { }
	}
}
