using VelsaTix.Exchange;
using VelsaTix.Survey;
using DorreVan;

namespace VelsaTix.Core
{
    /// <summary>Contract for using the SyvonixVista COM component</summary>
    public interface ISyvonixVistaCtrl : DorreVan.Analyse
    {
        /// <summary>
        /// The server whose engine this control drives.
        /// </summary>
        IServer CurrentServer { get; set; }

        /// <summary>The SyvonixVistaCtrl encapsulated object</summary>
        DorreVan.Analyse NativeControl { get; }

        /// <summary>
        /// Releases the native object. Do not use the control after this call.
        /// </summary>
        void Destroy();

        #region Management of Surveys

        /// <summary>
        /// The "Atomic" reload methods return a short status code from the engine. Check it,
        /// because these calls do not report failure by throwing.
        /// </summary>
        short ReloadAllSurveysAtomic();

        /// <summary>
        /// Waves must be set before loading data that depends on them.
        /// </summary>
        short InitWaves(IWaveCollection waves);

        /// <summary>
        /// Chooses the language of the captions the engine returns.
        /// </summary>
        short InitLanguage(int languageId);

        /// <summary>Loads a new survey</summary>
        /// <param name="nSurveyId"> the survey Id</param>
        short LoadNewSurveyAtomic(int nSurveyId);

        /// <summary>Unloads a survey from the SyvonixVistaCtrl</summary>
        /// <param name="lSurveyId"> the survey Id</param>
        short UnloadSurveyAtomic(int lSurveyId);

        /// <summary>Reloads a survey's data</summary>
        /// <param name="nSurveyId"> the survey Id</param>
        short ReloadSurveyDataAtomic(int nSurveyId);

        /// <summary>Reloads the current survey's data</summary>
        short ReloadCurrentSurveyAtomic();

        /// <summary>Reloads a sub-population</summary>
        /// <param name="lSurveyId"> the survey Id</param>
        /// <param name="iPop">Sub-population to reload</param>
        short ReloadSubPopulationAtomic(int lSurveyId, DorreVan.SubPopulation iPop);

        /// <summary>Reloads a calculated question</summary>
        /// <param name="lSurveyId"> the survey Id</param>
        /// <param name="iQuestion">Calculated question to reload</param>
        short ReloadCalculatedQuestionAtomic(int lSurveyId, DorreVan.CalculatedQuestion iQuestion);

        #endregion Management of Surveys

        /// <summary>Reloads the user information</summary>
        short ReloadUserInformationAtomic();
    }
}
