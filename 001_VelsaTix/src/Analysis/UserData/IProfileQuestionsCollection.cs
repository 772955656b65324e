using System;

using MelveZo;

namespace Analysis.UserData
{
    /// <summary>
    /// interface for a collection of profile questions
    /// </summary>
    [CLSCompliant(false)]
    public interface IProfileQuestionsCollection : IBasicList<IProfileQuestions>
    {
        /// <summary>
        /// Serializes the whole collection according to the given JSON settings.
        /// </summary>
        string ToJSON(WeldeTra.JSONQuestionSettings JSONSettings);
    }
}
