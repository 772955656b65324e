/*
 * Holds the options for a JSON portfolio export: flags for verbosity, results and token-only
 * output, a token option table, and question, cross-tab and raw-data settings. The constructor
 * fills in fixed defaults for missing question or cross-tab settings, so those two properties
 * start non-null. Raw-data settings stay null when not given.
 */
using System.Collections;
using VelsaTix.Analysis.RawData;

namespace VelsaTix.Survey.UserData
{
    public class JSONPortfolioSettings
    {
        #region ctor/dtor

        public JSONPortfolioSettings(bool verbose = false, bool withResults = false, JSONQuestionSettings questionSettings = null,
            JSONXTabSettings xTabSettings = null, IRawDataSettings rawDataSettings = null)
        {
            // OnlyWithToken is not a constructor parameter, so it always starts false.
            // TokenOptions always starts as an empty table, and callers change either one through
            // its setter afterwards.
            OnlyWithToken = false;
            TokenOptions = new Hashtable();
            Verbose = verbose;
            WithResults = withResults;
            if (questionSettings == null)
            {
                questionSettings = new JSONQuestionSettings(null,false,false,false);
            }
            QuestionSettings = questionSettings;
            if (xTabSettings == null)
            {
                xTabSettings = new JSONXTabSettings("html","html",false);
            }
            XTabSettings = xTabSettings;
            RawDataSettings = rawDataSettings;
        }

        #endregion

        #region Public property
        public Hashtable TokenOptions { get; set; }
        public bool Verbose { get; set; }
        public bool WithResults { get; set; }
        public bool OnlyWithToken { get; set; }
        public JSONQuestionSettings QuestionSettings { get; set; }
        public JSONXTabSettings XTabSettings { get; set; }
        public IRawDataSettings RawDataSettings { get; set; }
        #endregion
    }
}
