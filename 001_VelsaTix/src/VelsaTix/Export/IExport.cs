using System;
using System.Runtime.InteropServices;
using VelsaTix.Core;

namespace VelsaTix.Export
{
  /// <summary>
  /// Writes sheets through an exporter. Outputs holds one file per table, except for the HTML
  /// exporter, which writes all tables into one file. Check LastException after calls, since the
  /// methods do not throw.
  /// </summary>
  [ComVisible(false)]
  public interface IExport
  {
   
    /// <summary>
    /// Adds a new sheet. 
    /// </summary>
    /// <param name="dataTable">A structured sheet.</param>
    /// <returns></returns>
    bool AddSheet(IExportDataTable dataTable);

    /// <summary>
    /// Resets the cache.
    /// </summary>
    void ResetCache();

    /// <summary>
    /// Closes this instance.
    /// </summary>
    void Close();

    /// <summary>
    /// Gets the last exception.
    /// </summary>
    /// <value>The last exception.</value>
    Exception LastException { get; }

    /// <summary>
    /// Gets the output.
    /// </summary>
    /// <value>The output.</value>
    string Output { get; }

    /// <summary>
    /// Gets the outputs. One file per table export except for the HTML exporter (the content of the file include all tables output).
    /// </summary>
    /// <value>The outputs.</value>
    IBasicList<string> Outputs { get; }
  }
}
