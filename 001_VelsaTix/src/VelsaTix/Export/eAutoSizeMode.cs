namespace VelsaTix.Export
{
  /// <summary>
  /// Per-column sizing. Default leaves sizing to the exporter.
  /// </summary>
  public enum eAutoSizeMode
  {
    /// <summary>
    /// Default resizing mode
    /// </summary>
    Default,

    /// <summary>
    /// Specifies that the column must not been resized.
    /// </summary>
    DontResize,

    /// <summary>
    /// Specifies that the column size must be auto-defined.
    /// </summary>
    AutoResize
  }
}
