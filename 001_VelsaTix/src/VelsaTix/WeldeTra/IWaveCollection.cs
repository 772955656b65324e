/*
 * A list of waves that reads and writes its selection as a single id string.
 */
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface IWaveCollection : IBasicList<IWave>, IXMLTransformable, IExceptionnable, IJSONTransformable
    {
        void FromIds(string selectedWaves);

        string ToIds();

        string ToJSON(JSONWavesSettings jsonWavesSettings);
    }
}
