/*
 * Declares saved profile-question sets and calculated-question responses. IProfileQuestions
 * exposes a Definition string and a survey id, reads questions through GetQuestions, and stores a
 * question collection through Save. Each collection adds a ToJSON overload that takes
 * JSONQuestionSettings.
 */
using System;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Survey;
using VelsaTix.Analysis.XTab;
using VelsaTix.Survey.Scripting;

namespace VelsaTix.Survey.UserData
{
    public interface IProfileQuestions : IDbObjectSharing, IExceptionnable, IMd5
    {
        string Definition { get; set; }
        int SurveyId { get; set; }

        // Business-domain operations
        IQuestionCollection GetQuestions();
        Boolean Save(IQuestionCollection questions);

        Boolean AsMyView { get; }

        string ToJSON(JSONQuestionSettings jsonSettings);
    }

    public interface IProfileQuestionsCollection : IBasicList<IProfileQuestions>, IJSONTransformable
    {
        string ToJSON(JSONQuestionSettings jsonSettings);
    }

    public interface IResponseOfCalculatedQuestion : IJSONTransformable
    {
        string Caption { get; set; }
        string Script { get; set; }


        IResponse Response { get; }

        /// <summary>
        /// Takes a version string, so the script produced can depend on the version asked for.
        /// </summary>
        string ToScript(string version);

        string ToJSON(JSONQuestionSettings jsonSettings);
    }

    public interface IResponseOfCalculatedQuestionCollection : IBasicList<IResponseOfCalculatedQuestion>, IJSONTransformable
    {
        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
