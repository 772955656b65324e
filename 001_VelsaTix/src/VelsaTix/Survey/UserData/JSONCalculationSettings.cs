/*
 * Option objects passed to the JSON output of cross-tab settings: JSONXTabSettings holds table and
 * chart format strings ("html" by default), a verbose flag and optional calculation settings, and
 * JSONCalculationSettings holds the calculation dimension (All by default), its own verbose flag,
 * a script adaptor and a definition context.
 */
using VelsaTix.Analysis.XTab;
using VelsaTix.Survey.Scripting;

namespace VelsaTix.Survey.UserData
{
    public class JSONXTabSettings
    {
        public JSONXTabSettings(string tableFormat = "html", string chartFormat = "html", bool verbose = false, JSONCalculationSettings calculationSettings = null)
        {
            TableFormat = tableFormat;
            ChartFormat = chartFormat;
            Verbose = verbose;
            // May stay null; when Verbose is on, XTabSettings.ToJSON then falls back to settings
            // with the All dimension and Verbose off.
            CalculationSettings = calculationSettings;
        }

        public string TableFormat { get; set; }

        public string ChartFormat { get; set; }

        public JSONCalculationSettings CalculationSettings { get; set; }

        public bool Verbose { get; set; }
    }

    public class JSONCalculationSettings
    {
        public JSONCalculationSettings(eJSONCalculationDimension dimension = eJSONCalculationDimension.All, bool verbose = false, ISyvonixScriptAdapator adaptor = null)
        {
            Dimension = dimension;
            Verbose = verbose;
            Adaptor = adaptor;
        }

        public ISyvonixScriptAdapator Adaptor { get; set; }

        public eJSONCalculationDimension Dimension { get; set; }

        public bool Verbose { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns it.
        /// </summary>
        public IXTabDefinitionContext XTabDefinitionContext { get; set; }
    }
}
