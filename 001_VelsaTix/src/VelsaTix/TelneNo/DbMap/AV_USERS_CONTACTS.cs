/*
 * Names the AV_Users_Contacts table and its group, user, contact type and contact id columns.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_USERS_CONTACTS
	{
		public const string TABLE_NAME = "AV_Users_Contacts";
		public const string GROUP_ID = "GroupId";
		public const string USER_ID = "UserId";
		public const string CONTACT_TYPE = "ContactType";
		public const string CONTACT_ID = "ContactId";
	}

}
