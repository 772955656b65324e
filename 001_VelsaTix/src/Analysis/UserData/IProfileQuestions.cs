using System;

using MelveZo;

using TelneNo;
using WeldeTra;

namespace Analysis.UserData
{
    /// <summary>
    /// Interface applicable to Profile Questions
    /// </summary>
    [CLSCompliant(false)]
	public interface IProfileQuestions : IDbObjectSharing , IExceptionnable, IMD5
    {
        /// <summary>
        /// Definition of the Profile Questions
        /// </summary>
        string Definition { get; set; }
        /// <summary>
        /// Id of the survey
        /// </summary>
        int SurveyId { get; set; }
        /// <summary>
        /// Read only property indicating if this profile question belongs to the current user
        /// </summary>
        bool AsMyView { get; }

        /// <summary>
        /// to save the Question collection into the database Profile Questions
        /// </summary>
        /// <param name="Questions">question collection to save</param>
        /// <returns>true if successful otherwis false</returns>
        bool Save(IQuestionCollection Questions);
        /// <summary>
        /// Get the Question collection out of the database Profile Questions
        /// </summary>
        /// <returns>The question collection of the Profile Questions</returns>
        IQuestionCollection GetQuestions();
        /// <summary>
        /// Serializes the profile question definition according to the given JSON settings.
        /// </summary>
        string ToJSON(JSONQuestionSettings JSONSettings);
    }
}
