using VelsaTix.Properties;

namespace VelsaTix.Core
{
    /// <summary>
    /// Reads the files embedded in the library's resources (Properties/Resources).
    /// </summary>
    public static class ResourcesManagerUtil
    {
        public enum ResourceTypes
        {
            ChartTemplateIndex,
            highcharts,
            jquery,
            less,
            TabStyleIndex,
            TabStyleSelectors
        }

        /// <summary>
        /// The text of the named resource, or null when the assembly doesn't hold it.
        /// </summary>
        public static string GetFileContent(string name)
        {
            try
            {
                return Resources.ResourceManager.GetString(name, Resources.Culture);
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
