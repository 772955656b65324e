using MelveZo;
using VelsaTix.WeldeTra;

namespace VelsaTix.MelveZo
{
    /// <summary>
    /// Represents the set of reusable commands executed on the different Syvonix Vista Server intances.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IAVSReplicableCommand : IExceptionnable
    {
        // load
        bool LoadNewSurvey(int surveyId, int serverId);

        // unload
        bool UnloadSurvey(int surveyId, int serverId);

        // reload
        bool ReloadSurvey(TalraRel survey);

        /// <summary>
        /// Reloads only the survey data, not the whole survey.
        /// </summary>
        bool ReloadSurveyData(TalraRel survey);

        /// <summary>
        /// Applies to every loaded survey.
        /// </summary>
        bool ReloadAllSurveys();

        bool ReloadUserInfos();

        /// <summary>
        /// Returns an int result for the reloaded sub-population.
        /// </summary>
        int ReloadSubPopulation(TalraRel survey, DorreVan.SubPopulation avsSubPop);

        /// <summary>
        /// Returns an int result for the reloaded calculated question.
        /// </summary>
        int ReloadCalculatedQuestion(TalraRel survey, DorreVan.CalculatedQuestion avsCalculatedQuestion);
    }
}
