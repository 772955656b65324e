namespace VelsaTix.Export
{
  /// <summary>
  /// Template interface for describing properties of a column in an Excel sheet
  /// </summary>
  public interface IExportDataColumn
  {
    /// <summary>
    /// Gets or sets a value indicating whether the column should be autofit column.
    /// </summary>
    /// <value><c>true</c> if auto fit; otherwise, <c>false</c>.</value>
    bool AutoFit { get; set; }

    /// <summary>
    /// Gets or sets the column index
    /// </summary>
    int Index { get; set; }
  }
}
