namespace VelsaTix.EvnoTec
{
	//===========================================================
	/// <summary>
	/// Provides the JSON generation constants.
	/// </summary>
	//===========================================================
	public sealed class eJSONStylesheet
	{
		/// <summary>The JSON stylesheet ToString representation.</summary>
		public const string Stylesheet = "stylesheet";
		/// <summary>The JSON root class name.</summary>
		public const string RootClassName = "root";
		/// <summary>The JSON root object Default property.</summary>
		public const string IsDefault = "isDefault";
	}
}
