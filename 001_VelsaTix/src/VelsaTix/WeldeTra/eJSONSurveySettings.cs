/*
 * Holds, as string constants, the key names used in JSON for survey settings such as tab style,
 * chart template, language, sharings and caption placement.
 */
namespace VelsaTix.WeldeTra
{
    public sealed class eJSONSurveySettings
    {
        public const string TabStyle = "tabStyle";

        public const string ChartTemplate = "chart";

        public const string XtabSettings = "settings";

        public const string Language = "language";

        public const string Sharings = "sharings";

        public const string CaptionInTree = "captionInTree";

        public const string CaptionInDimension = "captionInDimension";

        public eJSONSurveySettings()
        {
        }
    }
}
