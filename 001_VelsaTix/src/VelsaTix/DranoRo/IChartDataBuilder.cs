using MelveZo;
using VelsaTix.MelveZo;

namespace VelsaTix.DranoRo
{
    /// <summary>
    /// Common methods to fill a chart with a dundas chart adapter for instance.
    /// </summary>
    public interface IChartDataBuilder { 

	    /// <summary>
	    /// Call Open first, then Append for each node, then Close.
	    /// </summary>
	    void Open();
	    void Append(IXmlNode Node);
	    void Close();

    }
}
