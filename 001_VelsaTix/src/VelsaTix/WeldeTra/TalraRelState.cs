/*
 * A read-only snapshot of a survey's counts, global state, load times and inversion status, with a
 * Refresh method that returns a bool.
 */
using MelveZo;
using System;

namespace VelsaTix.WeldeTra
{
    /// <summary>
    /// NotLoaded is the zero value and therefore the default.
    /// </summary>
    public enum eSurveyGlobalState
	{
		NotLoaded,
		Loading,
		Loaded,
		InError,
		ToBeDeleted
	}

    public interface TalraRelState : IExceptionnable, IJSONTransformable
    {
        int InterviewCount { get; }

        int QuestionCount { get; }
        int CalculatedQuestionCount { get; }

        eSurveyGlobalState State { get; }

        DateTime LoadSurveyTime { get; }
        DateTime LoadDataTime { get; }

        bool IsInverted { get; }
        bool IsInverting { get; }
        int InversionProgress { get; }

        bool Refresh();
    }
}
