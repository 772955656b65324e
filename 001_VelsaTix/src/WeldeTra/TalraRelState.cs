using System;
using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// Gets a Survey state
    /// </summary>
    public interface TalraRelState : IExceptionnable
    {

        /// <summary>
        /// Gets the interview count
        /// </summary>
        int InterviewCount { get; }
        /// <summary>
        /// Gets the question count (not including the calculated questions)
        /// </summary>
        int QuestionCount { get; }
        /// <summary>
        /// Gets the calculated question count
        /// </summary>
        int CalculatedQuestionCount { get; }
        /// <summary>
        /// Gets the global state
        /// </summary>
        eSurveyGlobalState State { get; }
        /// <summary>
        /// Gets the time to load the survey
        /// </summary>
        DateTime LoadSurveyTime { get; }
        /// <summary>
        /// Gets the time to load the survey data
        /// </summary>
        DateTime LoadDataTime { get; }
        /// <summary>
        /// Get a value indicating wether the survey is inverted or not
        /// </summary>
        bool IsInverted { get; }
        /// <summary>
        /// Get a value indicating wether the survey is inverting or not
        /// </summary>
        bool IsInverting { get; }
        /// <summary>
        /// Gets the inversion progress (0 -> 99)
        /// </summary>
        int InversionProgress { get; }

        /// <summary>
        /// Refreshes the values of the state
        /// </summary>
        /// <returns>Returns true if the survey is loaded, false otherwise</returns>
        bool Refresh();
    }

    /// <summary>
    /// The numeric values are explicit; ToBeDeleted still means the survey is loaded, so a test for
    /// "loaded" should consider both Loaded and ToBeDeleted.
    /// </summary>
    public enum eSurveyGlobalState
    {
        /// <summary>
        /// Not loaded in memory
        /// </summary>
        NotLoaded = 0,
        /// <summary>
        /// The load process has been launched, but not yet finished
        /// </summary>
        Loading = 1,
        /// <summary>
        /// The load process is finished
        /// </summary>
        Loaded = 2,
        /// <summary>
        /// The load failed
        /// </summary>
        InError = 3,
        /// <summary>
        /// Means the survey has been marked for deletion although still loaded
        /// </summary>
        ToBeDeleted = 4
    }
}
