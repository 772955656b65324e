namespace VelsaTix.Layout
{
  /// <summary>
  /// Export targets for a tab style: compiled CSS or the LESS source.
  /// </summary>
  public enum eTabStyleFormat
  {
    /// <summary>
    /// CSS Standard
    /// </summary>
    CSS,

    /// <summary>
    /// LESS Language
    /// </summary>
    Less
  }
}
