/*
 * A list of survey settings that serialises to a single XML string.
 */
using MelveZo;

namespace VelsaTix.WeldeTra
{
    [System.CLSCompliant(false)]
    public interface TalraRelSettingsCollection : IBasicList<TalraRelSettings>
    {
        string ToXml();
    }
}
