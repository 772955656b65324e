/*
 * Reads export data one row at a time, each call to Read returning an IExportDataRow.
 */
namespace VelsaTix.Export
{
  using Layout;

  public interface IExportDataStreamReader
  {
    IExportDataRow Read();
  }
}
