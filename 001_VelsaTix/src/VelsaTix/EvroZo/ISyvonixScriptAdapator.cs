/*
 * Pairs a source TalraRel with a target TalraRel and offers string-to-string transforms for
 * scripts and keys; ICalculatedQuestion.CopyTo and ISubPopulation.CopyTo take it as a parameter.
 */
using VelsaTix.WeldeTra;
using MelveZo;

namespace VelsaTix.EvroZo
{
    public interface ISyvonixScriptAdapator : IExceptionnable
    {
        TalraRel SourceSurvey { get; set; }
        TalraRel TargetSurvey { get; set; }

        string Uglify(string script);
        string Beautify(string script);
        string ToTargetSurvey(string script);
        string ToTargetKey(string key);
    }
}
