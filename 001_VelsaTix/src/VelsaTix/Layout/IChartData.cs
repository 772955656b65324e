using VelsaTix.Core;

namespace VelsaTix.Layout
{
  using System;
  using System.Collections;
  using System.Data;

  /// <summary>
  /// Data behind a chart. CaptionsInRow and CaptionsInCol only apply when IsCrossTab returns true.
  /// The getters take row and column indexes into Data.
  /// </summary>
  public interface IChartData : VelsaTix.Core.IExceptionnable
  {
    /// <summary>
    /// Gets the dataset.
    /// </summary>
    /// <value>The dataset.</value>
    DataSet Data { get; }

    /// <summary>                                                                  
    /// Determines whether the chart is a cross tabulation.
    /// </summary>
    /// <returns></returns>
    bool IsCrossTab();

    /// <summary>
    /// Gets the captions in row for cross tabulation.
    /// </summary>
    /// <value>The captions in row.</value>
    ArrayList CaptionsInRow { get; }

    /// <summary>
    /// Gets the captions in col for cross tabulation.
    /// </summary>
    /// <value>The captions in col.</value>
    ArrayList CaptionsInCol { get; }

    /// <summary>
    /// Gets data from the specified row/column.
    /// </summary>
    /// <param name="RowIndex">Index of the row.</param>
    /// <param name="ColIndex">Index of the col.</param>
    /// <returns></returns>
    string GetData(int RowIndex, int ColIndex);

    /// <summary>
    /// Gets properties for the data in the specified row/column
    /// </summary>
    /// <param name="RowIndex">Index of the row.</param>
    /// <param name="ColIndex">Index of the col.</param>
    /// <returns></returns>
    string GetDataProperties(int RowIndex, int ColIndex);

    /// <summary>
    /// Gets the href prefix to add in the cell href attribute.
    /// </summary>
    /// <param name="RowIndex">Index of the row.</param>
    /// <param name="ColIndex">Index of the col.</param>
    /// <returns></returns>
    string GetHrefProperty(int RowIndex, int ColIndex);

    /// <summary>
    /// Interprets the specified text.
    /// </summary>
    /// <param name="Text">The text.</param>
    /// <returns></returns>
    string Interpret(string Text);
  }
}
