using System.Collections.Generic;

namespace MelveZo
{
	#region eCacheKey Class
	/// <summary>
	/// List of cache keys
	/// </summary>
	public sealed class eCacheKey
	{
		/// <summary>
		/// Key used to cache the welcome text
		/// </summary>
		public const string PAGE_SPLASH = "splashPage";

		/// <summary>
		/// Key used to cache the export options
		/// </summary>
		public const string EXPORT_OPTIONS = "exportOptions";
	}
	#endregion
	#region eCookieKey Class
	/// <summary>
	/// Enumeration of the different available names for cookies.
	/// </summary>
	public sealed class eCookieKey
	{
		/// <summary>
		/// Gets/Sets the name of the login cookie that defines the user has authorized the system to remember his login.
		/// </summary>
		public const string REMEMBERED_USER = "RememberUser";

		/// <summary>
		/// Gets/Sets the name of the login cookie that defines the user has authorized the system to remember his language prefference.
		/// </summary>
		public const string REMEMBERED_USER_LANGUAGE_ID = "Language";

		/// <summary>
		/// Gets/Sets the name of the login cookie that defines the user has authorized the system to remember his login name.
		/// </summary>
		public const string REMEMBERED_USER_LOGIN = "Login";


		/// <summary>
		/// Gets the name of the session cookies
		/// </summary>
		public const string SESSION_ID = "SessionId";

		/// <summary>
		/// Gets the name of the browser cookie
		/// </summary>
		public const string BROWSER_ID = "BrowserId";


		/// <summary>
		/// Gets the name of the user cookie
		/// </summary>
		public const string USER_ID = "UsrCook";

		/// <summary>
		/// Gets the name of the survey cookie
		/// </summary>
		public const string SURVEY_ID = "SryCook";

	}
	#endregion
}
