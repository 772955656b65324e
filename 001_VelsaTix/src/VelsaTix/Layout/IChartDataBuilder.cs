namespace VelsaTix.Layout
{
  using Core;

  /// <summary>
  /// Template interface for building chart data content.
  /// </summary>
  public interface IChartDataBuilder
  {
    /// <summary>
    /// Opens the data content.
    /// </summary>
    void Open();

    /// <summary>
    /// Encode and append the specified node.
    /// </summary>
    /// <param name="node">The chart source node to encode and append to chart data stream.</param>
    void Append(IXmlNode node);

    /// <summary>
    /// Closes the source chart data content.
    /// </summary>
    void Close();
  }
}
