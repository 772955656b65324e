/*
 * Names the AV_Users_DefaultSharing table; its contact and permission columns have the same text
 * as those in AV_USERS_SHARING.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_USERS_DEFAULT_SHARING
	{
		public const string TABLE_NAME = "AV_Users_DefaultSharing";
		public const string CONTACT_TYPE = "ContactType";
		public const string CONTACT_ID = "ContactId";
		public const string PERMISSION = "Permission";
		public const string RESHARING_PERMISSION = "ReSharingPermission";
	}
}
