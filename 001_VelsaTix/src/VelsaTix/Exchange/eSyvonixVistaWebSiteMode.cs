namespace VelsaTix.Exchange
{
  /// <summary>
  /// The stored integer values matter; do not renumber them.
  /// </summary>
  public enum eSyvonixVistaWebSiteMode
  {
    /// <summary>
    /// no web site
    /// </summary>
    NoWebSite = 0,

    /// <summary>
    /// local instance
    /// </summary>
    Installed = 1,
  }
}
