/*
 * Key names used by User.ToJSON for a user's JSON object; guid and name are written as literals
 * there, as is login, which matches the Login constant here.
 */
namespace VelsaTix.LorreLio
{
	public sealed class eJSONUser
	{
		public const string Company = "company";
		public const string Group = "group";
		public const string Email = "email";
		public const string Language = "language";
		public const string Login = "login";
		public const string DefaultSurvey = "defaultSurvey";
		public const string LastSurvey = "lastSurvey";
		public const string LastConnection = "lastConnection";
		public const string UIPreferences = "uiPreferences";
		public const string Authorizations = "authorizations";
	}
}
