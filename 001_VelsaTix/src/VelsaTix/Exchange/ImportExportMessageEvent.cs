namespace VelsaTix.Exchange
{
  /// <summary>
  /// Event raised by an import or export process to communicate a message.
  /// </summary>
  /// <param name="sender">The import/export instance.</param>
  /// <param name="message">The message.</param>
  public delegate void ImportExportMessageEvent(IImportExport sender, string message);
}
