/*
 * Declares a chart data builder with Open, Append of XML nodes, and Close.
 */
using MelveZo;

namespace DranoRo
{
    public interface IChartDataBuilder
    {
        void Open();
        void Append(IXmlNode Node);
        void Close();
    }
}
