namespace MelveZo
{
	/// <summary>
	/// JSON keys used for languages.
	/// </summary>
	public sealed class eJSONLanguage
	{
		/// <summary>
		/// ISO 639-1 Standard (Alpha-2)
		/// </summary>
		public const string ISOLetter = "isoLetter";
	}
}
