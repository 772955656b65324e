/*
 * Names the AV_Users_Sharing table. Its columns give a name, an object by type and id, a contact
 * by type and id, and a permission plus a resharing permission.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_USERS_SHARING
	{
		public const string TABLE_NAME = "AV_Users_Sharing";
		public const string ID = "SharingId";
		public const string NAME = "Name";
		public const string OBJECT_TYPE = "ObjectType";
		public const string OBJECT_ID = "ObjectId";
		public const string CONTACT_TYPE = "ContactType";
		public const string CONTACT_ID = "ContactId";
		public const string PERMISSION = "Permission";
		public const string RESHARING_PERMISSION = "ReSharingPermission";
	}
}
