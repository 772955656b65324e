namespace VelsaTix.Export
{
  using VelsaTix.Layout;

  /// <summary>
  /// Template interface for describing a data structure on an Excel sheet.
  /// </summary>
  public interface IExportChart
  {
    /// <summary>
    /// The row position of the top left cell to fill.
    /// </summary>
    /// <value>The index of the row.</value>
    int RowIndex { get; set; }

    /// <summary>
    /// Gets or sets the rowspan.
    /// </summary>
    /// <value>The rowspan.</value>
    int Rowspan { get; set; }

    /// <summary>
    /// Gets or sets the index of the column.
    /// </summary>
    /// <value>The index of the column.</value>
    int ColumnIndex { get; set; }

    /// <summary>
    /// Gets or sets the colspan.
    /// </summary>
    /// <value>The colspan.</value>
    int Colspan { get; set; }

    /// <summary>
    /// Gets or sets the begin data row.
    /// </summary>
    /// <value>The begin data row.</value>
    int BeginDataRow { get; set; }

    /// <summary>
    /// Gets or sets the end data row.
    /// </summary>
    /// <value>The end data row.</value>
    int EndDataRow { get; set; }

    /// <summary>
    /// Gets or sets the begin data column.
    /// </summary>
    /// <value>The begin data column.</value>
    int BeginDataColumn { get; set; }

    /// <summary>
    /// Gets or sets the end data column.
    /// </summary>
    /// <value>The end data column.</value>
    int EndDataColumn { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether chart's template is an embedded imaged file with specified path.
    /// </summary>
    /// <value><c>true</c> if this instance is image file; otherwise, <c>false</c>.</value>
    bool IsImageFile { get; set; }

    /// <summary>
    /// Gets or sets the image file path.
    /// </summary>
    /// <value>The image file path.</value>
    string ImageFilePath { get; set; }

    /// <summary>
    /// Gets or sets the template.
    /// </summary>
    /// <value>The template.</value>
    IChartTemplate Template { get; set; }
  }
}
