using MelveZo;

namespace WeldeTra
{
	/// <summary>
	/// Waves from and to XML.
	/// </summary>
	public interface IWaveTransformer : IObjectCollectionTransformer<IWave, IWaveCollection>
	{
	}
}
