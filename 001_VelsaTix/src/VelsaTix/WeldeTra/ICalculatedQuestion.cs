/*
 * A calculated question implements IDbObjectSharing and holds a script, a type and a collection of
 * per-response scripts. It converts to an IQuestion, to script text for a given version string, or
 * to JSON. CopyTo rebuilds it through an ISyvonixScriptAdapator together with a portfolio report.
 */
using System;
using VelsaTix.EvroZo;

namespace VelsaTix.WeldeTra
{
    [Serializable]
    public enum eCalculatedQuestionType{
	    Numeric = 0,
	    Closed = 1,
	    Probability = 2
    }

    [System.CLSCompliant(false)]
    public interface ICalculatedQuestion : VelsaTix.TelneNo.IDbObjectSharing
    {
        eCalculatedQuestionType Type { get; set; }
        int SurveyId { get; set; }
        int LevelId { get; set; }
        string Script { get; set; }
        string LongCaption { get; set; }
        IResponseOfCalculatedQuestionCollection Responses { get; set; }

        IQuestion ToQuestion ();

        ICalculatedQuestion CopyTo(ISyvonixScriptAdapator adaptor, VelsaTix.Analysis.UserData.IPortfolioReport report);

        string ToScript(string version);

        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
