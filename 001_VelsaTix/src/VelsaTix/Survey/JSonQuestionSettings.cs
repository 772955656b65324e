/*
 * Option bag for JSON output of questions: an optional script adaptor, verbose, recursive and
 * response-count flags, a properties flag and a definition context.
 */
using VelsaTix.Analysis.XTab;
using VelsaTix.Survey.Scripting;

namespace VelsaTix.Survey
{
    public class JSONQuestionSettings
    {
        public JSONQuestionSettings(ISyvonixScriptAdapator adaptor = null,
                                    bool verbose = false,
                                    bool recursive = false,
                                    bool showResponseCount = false)
        {
            // ShowProperties is not a constructor parameter, so it always starts false.
            // XTabDefinitionContext stays null until it is set.
            ShowProperties = false;
            Adaptor = adaptor;
            Verbose = verbose;
            Recursive = recursive;
            ShowResponseCount = showResponseCount;
        }

        public ISyvonixScriptAdapator Adaptor { get; set; }
        public bool Verbose { get; set; }
        public bool Recursive { get; set; }
        public bool ShowResponseCount { get; set; }
        public bool ShowProperties { get; set; }
        public IXTabDefinitionContext XTabDefinitionContext { get; set; }
    }
}
