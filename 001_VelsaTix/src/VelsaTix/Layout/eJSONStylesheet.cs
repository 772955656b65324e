namespace VelsaTix.Layout
{
  /// <summary>
  /// Keys used in the JSON representation of a stylesheet.
  /// </summary>
  public static class eJSONStylesheet
  {
    /// <summary>
    /// The stylesheet key
    /// </summary>
    public const string Stylesheet = "stylesheet";

    /// <summary>
    /// The root class name key
    /// </summary>
    public const string RootClassName = "root";

    /// <summary>
    /// The default flag key
    /// </summary>
    public const string IsDefault = "isDefault";
  }
}
