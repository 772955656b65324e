using System.IO;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Layout
{
  /// <summary>
  /// Template for chart graph definitions.
  /// </summary>
  public interface IChartTemplate : IDbObjectSharing, ICloneable<IChartTemplate>, IXmlTransformable, IJSONTransformableVerbosable
  {
    /// <summary>
    /// Gets or sets the definition.
    /// </summary>
    /// <value>The definition.</value>
    string Definition { get; set; }

    /// <summary>
    /// Gets the kind of chart engine used to interpret the definition and render chart.
    /// </summary>
    /// <value>The chart engine.</value>
    eChartEngine ChartEngine { get; set; }

    /// <summary>
    /// Exports the current instance into the specified stream as Xml content.
    /// </summary>
    /// <param name="outputStream">The output stream.</param>
    void Export(Stream outputStream);
  }

  /// <summary>
  /// The chart templates that a user may use, "No chart" first.
  /// </summary>
  public interface IChartTemplateCollection : IBasicList<IChartTemplate>, IJSONTransformableVerbosable
  {
  }
}
