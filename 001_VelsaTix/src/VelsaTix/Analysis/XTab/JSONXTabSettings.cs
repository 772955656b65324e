/*
 * Carries a set of output options for the XTab analysis: table and chart formats that default to
 * "html", a width and height that default to 0, and two flags that default to false.
 */
namespace VelsaTix.Analysis.XTab
{
    public class JSONXTabSettings
    {
        public JSONXTabSettings(string tableFormat = "html", string chartFormat = "html", int width = 0, int height = 0, bool verbose = false, bool useCSSLess = false)
        {
            TableFormat = tableFormat;
            ChartFormat = chartFormat;
            Width = width;
            Height = height;
            Verbose = verbose;
            UseCSSLess = useCSSLess;
        }
        public string TableFormat { get;set; }
        public string ChartFormat { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Verbose { get; set; }
        public bool UseCSSLess { get; set; }
    }
}
