/*
 * Declares a calculated question as a shared database object with a type, survey and level ids, a
 * script, a long caption and responses.
 */
using System;
using MelveZo;
using EvroZo;
using TelneNo;
using LorreLio;
using LorreLio;

namespace WeldeTra
{
    // CalculatedQuestion
    // Description :
    //	To define a calculated question structure
    /// <summary>
    /// Interface of the CalculatedQuestion object
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ICalculatedQuestion : IDbObjectSharing
    {
        eCalculatedQuestionType Type
        {
            get;
            set;
        }


        int SurveyId
        {
            get;
            set;
        }

        int LevelId
        {
            get;
            set;
        }

        string Script
        {
            get;
            set;
        }

        string LongCaption
        {
            get;
            set;
        }

        IResponseOfCalculatedQuestionCollection Responses
        {
            get;
            set;
        }

        IQuestion ToQuestion();
        /// <summary>
        /// The adaptor's ToTargetSurvey and ToTargetKey translate scripts and keys from its source
        /// survey to its target survey.
        /// </summary>
        ICalculatedQuestion CopyTo(EvroZo.ISyvonixScriptAdapator Adaptor, Analysis.UserData.IPortfolioReport Report);
        /// <summary>
        /// The script version is passed as a string.
        /// </summary>
        string ToScript(string Version);

        string ToJSON(JSONQuestionSettings JSONSettings);
    }
}
