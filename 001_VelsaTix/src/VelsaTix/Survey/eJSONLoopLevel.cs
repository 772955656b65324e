namespace VelsaTix.Survey
{
    /// <summary>
    /// Definition of the standard JSON Object for the Loop level structure
    /// </summary>
    public sealed class eJSONLoopLevel
    {
        // Array of questions in the level
        public const string QuestionInLevel = "questionsInLevel";
    }
}
