namespace VelsaTix.Survey
{
    /// <summary>
    /// Aggregation of a question's settings (IQuestionSettings.Aggregation); Auto is the default.
    /// </summary>
    public enum eJSONSettingsAggregation
    {
        Auto = 0
    }

    /// <summary>
    /// Sort of a question's responses (IQuestionSettings.Sort); Alphabetic is the default.
    /// </summary>
    public enum eJSONSettingsSort
    {
        Alphabetic = 1
    }

    /// <summary>
    /// Sort of a question in raw data (IQuestionSettings.RawDataSort); 1 and 2 sort ascending and
    /// descending, Alphanumeric (no sort on the question) is the default.
    /// </summary>
    public enum eJSONSettingsRawDataSort
    {
        Alphanumeric = 0
    }
}
