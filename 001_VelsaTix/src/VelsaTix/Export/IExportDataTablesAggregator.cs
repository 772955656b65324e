namespace VelsaTix.Export
{
  /// <summary>
  /// Template interface to describe some collection of collection of dictionnaries
  /// </summary>
  public interface IExportDataTablesAggregator :
      Core.IBasicList<IExportDataTableCollection>
  {
    /// <summary>
    /// Converts current instance to data table collection
    /// </summary>
    IExportDataTableCollection ToDataTableCollection(string summarySheetTitle = "");
  }
}
