/*
 * Declares a read-only view of a survey's status: interview, question and calculated-question
 * counts, an eSurveyGlobalState, survey and data load times, inversion flags and progress. It has
 * a Refresh method that returns a bool.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;

using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;

namespace VelsaTix.Survey
{
    /// <summary>
    /// States run from 0 to 4 with no gaps.
    /// </summary>
    public enum eSurveyGlobalState
    {
        NotLoaded = 0,
        Loading = 1,
        Loaded = 2,
        InError = 3,
        ToBeDeleted = 4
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
