/*
 * Holds string constants: one application name, and the keys for the support login, password and
 * version entries.
 */
namespace VelsaTix.Exchange
{
	public sealed class eManifestKeys
	{
		public const string ASKIAVISTA_APP_NAME = "SyvonixVista";
		public const string SUPPORT_LOGIN = "supportLogin";
		public const string SUPPORT_PASSWORD = "supportPwd";
		public const string SUPPORT_VERSION = "supportVersion";

		public eManifestKeys()
		{
		}
	}
}
