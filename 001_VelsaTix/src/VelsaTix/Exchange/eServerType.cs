namespace VelsaTix.Exchange
{
  /// <summary>
  /// Integer values are stored; Live is 0 and is the default value.
  /// </summary>
  public enum eServerType
  {
    /// <summary>
    /// Live server.
    /// </summary>
    Live = 0,
    
    /// <summary>
    /// Test server.
    /// </summary>
    Test = 1,
  }
}
