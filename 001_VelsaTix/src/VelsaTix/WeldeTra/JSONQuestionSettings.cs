/*
 * Bundles options for building question JSON (an optional script adaptor and flags for verbose,
 * recursive, response-count and property output) and names the JSON field keys as string
 * constants.
 */
using VelsaTix.EvroZo;

namespace VelsaTix.WeldeTra
{
    public class JSONQuestionSettings
    {
        /// <summary>
        /// Every parameter is optional, so a bare call gives a null adaptor and every flag false.
        /// </summary>
        public JSONQuestionSettings(ISyvonixScriptAdapator adaptor = null, bool verbose = false, bool recursive = false, bool showResponseCount = false)
        {
            // ShowProperties has no constructor parameter, so callers who want it must set it
            // after construction.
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
    }


    public sealed class eJSONQuestion
    {
		public const string Key = "key";
		public const string Shortcut = "shortcut";
		public const string Caption = "caption";
		public const string Children = "children";
        public const string Sort = "sort";
		public const string Statistic = "statistic";
        public const string Aggregation = "aggregation";
        public const string BreakAfter = "breakAfter";
    }
}
