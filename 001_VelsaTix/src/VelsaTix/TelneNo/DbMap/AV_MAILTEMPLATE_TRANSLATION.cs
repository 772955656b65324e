/*
 * Names the AV_EmailContent table, whose EmailId and LanguageId columns match the ids in
 * AV_MAILTEMPLATE and AV_LANGUAGES. The isHtml and isReadReceipt columns are written in lowercase.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_MAILTEMPLATE_TRANSLATION
	{
		public const string TABLE_NAME = "AV_EmailContent";
		public const string TEMPLATE_ID = "EmailId";
		public const string LANGUAGE_ID = "LanguageId";
		public const string SUBJECT = "Subject";
		public const string BODY = "Body";
		public const string PRIORITY = "Priority";
		public const string IS_HTML = "isHtml";
		public const string IS_READ_RECEIPT = "isReadReceipt";
		public const string ATTACHMENTS = "Attachments";
	}
}
