namespace VelsaTix.Export
{
  /// <summary>
  /// Template interface for describing a Dictionnaries collection.
  /// </summary>
  public interface IExportDataRow
  {
    /// <summary>
    /// Adds the specified data cell.
    /// </summary>
    /// <param name="dataCell">The data cell.</param>
    void Add(IExportDataCell dataCell);

    /// <summary>
    /// Gets or sets the <see cref="IExportDataCell"/> at the specified column index.
    /// </summary>
    /// <value></value>
    IExportDataCell this[int index] { get; set; }

    /// <summary>
    /// Gets the number of cells in this row
    /// </summary>
    int Count { get; }

    /// <summary>
    /// Gets or sets the row index
    /// </summary>
    int Index { get; set; }
  }
}
