namespace WeldeTra
{
    /// <summary>
    /// Keys of the survey settings stored as JSON.
    /// </summary>
    public sealed class eJSONSurveySettings
    {
        /// <summary>
        /// These values are the keys stored in the settings JSON; changing one stops stored
        /// settings from being read.
        /// </summary>
        public const string TabStyle = "tabStyle";
        public const string ChartTemplate = "chart";
        public const string XtabSettings = "settings";
        public const string Language = "language";
        public const string Contacts = "contacts";
    }
}
