using System;
using MelveZo;
using System.Data;

namespace AlleVan
{
  /// <summary>
  /// Hidden from COM although the assembly uses COM elsewhere.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public interface IExport
  {
    
    /// <summary>
    /// Get the outputs produced by the exports. It can contain multiple strings if the outputs are suffixed
    /// due a limit of columns or lines.
    /// </summary>
    /// <value>Strings representing the exports</value>
    IBasicList<string> Outputs
    {
        get;
    }
  

    /// <summary>
    /// Each sheet adds to Outputs. When limits on columns or rows are reached, the output is split
    /// into several strings.
    /// </summary>
    bool AddSheet(IExportDataTable DataTable);
    void ResetCache();
    void Close();
    /// <summary>
    /// Reports the last failure, since AddSheet only returns a bool.
    /// </summary>
    Exception LastException
        { get; }

    /// <summary>
    /// Get the output produced by the exports
    /// </summary>
    /// <value>String representing the export</value>
    string Output
    {
      get;
    }

  }
}
