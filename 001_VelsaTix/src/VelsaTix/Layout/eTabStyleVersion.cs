namespace VelsaTix.Layout
{
  /// <summary>
  /// Versions of CSS styling LANGUAGEs
  /// </summary>
  public enum eTabStyleVersion
  {
    /// <summary>
    /// First bit
    /// </summary>
    First = 201,

    /// <summary>
    /// Version 201
    /// </summary>
    Version201 = 201,

    /// <summary>
    /// Version 210 - IE8
    /// </summary>
    Version210 = 210,

    /// <summary>
    /// Version 300 - IE8
    /// </summary>
    Version300 = 300,

    /// <summary>
    /// Version 301 - Dynamic cells
    /// </summary>
    Version301 = 301,

    /// <summary>
    /// Last bit
    /// </summary>
    Last = 301
  }
}
