namespace VelsaTix.Survey
{
    /// <summary>
    /// Values of the int survey settings that choose a caption (TalraRelSettings.CaptionInProfile):
    /// DefaultValue defers to the survey's own choice; the others are eCaptionType values.
    /// </summary>
    public static class eSurveySettings
    {
        public const int DefaultValue = -1;
        public const int ShortCaption = 0;
        public const int ShortCut = 1;
    }
}
