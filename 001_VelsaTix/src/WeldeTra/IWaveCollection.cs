/*
 * Lists waves and converts them to and from a string of wave ids through FromIds and ToIds,
 * besides XML and JSON output.
 */
using MelveZo;

namespace WeldeTra
{
    public interface IWaveCollection : IBasicList<IWave>, IXMLTransformable, IExceptionnable, IJSONTransformable
    {
        void FromIds(string SelectedWaves);

        string ToIds();
    }
}
