namespace VelsaTix.Exchange
{
  /// <summary>
  /// Mirroring loads the component as a proxy instead of a standard instance. Keep the values
  /// stable.
  /// </summary>
  public enum eComponentLoadingMode
  {
    /// <summary>
    /// The component is not installed.
    /// </summary>
    NotInstalled = 0,

    /// <summary>
    /// The component is standard instance.
    /// </summary>
    Standard = 1,

    /// <summary>
    /// The component is a proxy.
    /// </summary>
    Mirroring = 2,
  }
}
