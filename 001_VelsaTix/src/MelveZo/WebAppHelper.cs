namespace MelveZo
{
    /// <summary>
    /// Writes the tags that load scripts and style sheets into the HTML pages the library exports.
    /// </summary>
    public sealed class WebAppHelper
    {
        private static WebAppHelper s_Instance = new WebAppHelper();

        private WebAppHelper()
        {
        }

        public static WebAppHelper GetInstance()
        {
            return s_Instance;
        }

        public string ScriptTag(string Url)
        {
            return "<script type=\"text/javascript\" src=\"" + Converter.HTMLEncode(Url) + "\"></script>";
        }

        public string LinkTag(string Url)
        {
            return "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + Converter.HTMLEncode(Url) + "\" />";
        }
    }
}
