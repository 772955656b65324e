namespace VelsaTix.Export
{
  /// <summary>
  /// Template interface for describing an ordered collection of columns
  /// </summary>
  public interface IExportDataColumnCollection
  {
    /// <summary>
    /// Gets or sets a value indicating whether all columns should be auto-fitted.
    /// </summary>
    /// <value><c>true</c> if auto fit; otherwise, <c>false</c>.</value>
    bool AutoFit { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="IExportDataColumn"/> at the specified index.
    /// </summary>
    /// <value></value>
    IExportDataColumn this[int index] { get; set; }

    /// <summary>
    /// Creates a new column and insert it into the current collection
    /// </summary>
    /// <returns></returns>
    IExportDataColumn NewColumn();

    /// <summary>
    /// Gets the count of columns
    /// </summary>
    int Count { get; }
  }
}
