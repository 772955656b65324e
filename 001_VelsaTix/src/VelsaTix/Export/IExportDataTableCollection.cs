using VelsaTix.Core;

namespace VelsaTix.Export
{
  /// <summary>
  /// Tables exported together under one common title. Add takes a whole list of tables.
  /// </summary>
  public interface IExportDataTableCollection : IBasicList<IExportDataTable>
  {
    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    string Title { get; set; }

    /// <summary>
    /// Adds the specified items.
    /// </summary>
    /// <param name="items">The items.</param>
    void Add(IBasicList<IExportDataTable> items);
  }
}
