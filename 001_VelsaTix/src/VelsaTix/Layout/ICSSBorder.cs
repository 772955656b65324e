namespace VelsaTix.Layout
{
  /// <summary>
  /// One border side. GetDefinition combines the hex color, the pixel size and the type into one
  /// definition string.
  /// </summary>
  public interface ICSSBorder
  {
    /// <summary>
    /// Gets or sets the hexa colors.
    /// </summary>
    /// <value>The HexaColors.</value>
    string HexaColor { get; set; }

    /// <summary>
    /// Gets or sets the size.
    /// </summary>
    /// <value>The size of border (in pixel)</value>
    int Size { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>The type.</value>
    string Type { get; set; }

    /// <summary>
    /// Gets the definition.
    /// </summary>
    /// <returns></returns>
    string GetDefinition();
  }
}
