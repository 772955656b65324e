using System;

namespace DalnoVia
{
	/// <summary>
	/// Enum witch represents the informations of the manifest file
	/// </summary>
	public sealed class eManifestKeys
	{
		//---SyvonixVista
		public const string	ASKIAVISTA_APP_NAME = "SyvonixVista";
		/// <summary>
		/// Settings keys for the application named above; the values are the literal key strings
		/// stored in the settings.
		/// </summary>
		public const string SUPPORT_LOGIN = "supportLogin";
		public const string SUPPORT_PASSWORD = "supportPwd";
		public const string SUPPORT_VERSION = "supportVersion";
	}
}
