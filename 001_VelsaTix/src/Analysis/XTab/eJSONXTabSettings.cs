namespace Analysis.XTab
{
	/// <summary>
	/// Liste des mots clefs dans le fichier de configuration d'une table
	/// </summary>
	public sealed class eJSONXTabSettings
	{
		/// <summary>
		/// Key names read from the table settings file; they must match the spelling used in that
		/// file.
		/// </summary>
		public const string CALCULATIONS = "calculations";
		public const string CURRENT_SURVEY_ONLY = "currentSurveyOnly";
	}
}
