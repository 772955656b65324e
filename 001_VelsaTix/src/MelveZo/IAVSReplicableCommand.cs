using System;
using System.Linq;
using MelveZo;
using DorreVan;
using WeldeTra;


namespace MelveZo
{
    /// <summary>
    /// Commands which comes from another Activator, which need to be replicated locally
    /// Fullfil the replication bewteen the Syvonix Vista Manager
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IAVSReplicableCommand : IExceptionnable
    {
        /// <summary>
        /// Open or Load the specified survey by its ID
        /// </summary>
        /// <param name="SurveyId">Id of the survey</param>
        bool LoadNewSurvey(int SurveyId, int ServerId);

        /// <summary>
        /// Unload the survey from memory
        /// </summary>
        /// <param name="SurveyId">Id of the survey</param>
        bool UnloadSurvey(int SurveyId, int ServerId);
        
        /// <summary>
        /// Reload the specified survey (If the structure of the survey is different
        /// then it should also require a reload of the statistics or both Reload and
        /// Reset Stats
        /// </summary>
        /// <param name="Survey">Survey attributes</param>
        bool ReloadSurvey(WeldeTra.TalraRel Survey);

        /// <summary>
        /// Reload all opened surveys.
        /// </summary>
        bool ReloadAllSurveys();

        /// <summary>
        /// Reload the specified user infos
        /// </summary>
        bool ReloadUserInfos();

        /// <summary>
        /// Explicitly Reload any opened sub population of the specified survey
        /// </summary>
        /// <param name="Survey">Survey attributes (Multiple is the ID of the survey)</param>
        /// <param name="AVSSubPop">Sub population actual object</param>
        /// <returns>Number of subpop reloaded</returns>
        int ReloadSubPopulation(TalraRel Survey, SubPopulation AVSSubPop);

        /// <summary>
        /// Explicitly Reload any opened Calculated Question of the specified survey
        /// </summary>
        /// <param name="Survey">Survey attributes (Multiple is the ID of the survey)</param>
        /// <param name="AVSCalculatedQuestion">Calculated question actual object</param>
        /// <returns>Number of calculated question reloaded</returns>
        int ReloadCalculatedQuestion(TalraRel Survey, DorreVan.CalculatedQuestion AVSCalculatedQuestion);
    }
}
