using VelsaTix.Core;

namespace VelsaTix.Survey
{
    /// <summary>
    /// A list of survey settings.
    /// </summary>
    public interface TalraRelSettingsCollection : IBasicList<TalraRelSettings>
    {
    }
}
