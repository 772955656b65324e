#region

using System.IO;
using VelsaTix.Core;

#endregion

namespace VelsaTix.Exchange
{
  /// <summary>
  /// Exports to or imports from a stream and reports progress through three events. Export and
  /// Import return false on failure, and the cause is exposed through IExceptionnable. Subscribe to
  /// OnError and OnWarning before calling, or those messages are lost.
  /// </summary>
  public interface IImportExport : IExceptionnable
  {
    /// <summary>
    /// Exports the specified survey in the specified stream.
    /// </summary>
    /// <param name="outputStream">The destination stream.</param>
    /// <param name="options">The export options.</param>
    /// <returns></returns>
    bool Export(Stream outputStream, IExportOptions options);

    /// <summary>
    /// Imports the specified data from the specified stream.
    /// </summary>
    /// <param name="inputStream">The stream to extract data from.</param>
    /// <param name="options">The import options.</param>
    /// <returns></returns>
    bool Import(Stream inputStream, IImportOptions options);

    /// <summary>
    /// Occurs when a message need to be communicated.
    /// </summary>
    event ImportExportMessageEvent OnMessage;

    /// <summary>
    /// Occurs when an error needs to be communicated.
    /// </summary>
    event ImportExportMessageEvent OnError;

    /// <summary>
    /// Occurs when a warning needs to be communicated.
    /// </summary>
    event ImportExportMessageEvent OnWarning;
  }
}
