using VelsaTix.Core;

namespace VelsaTix.Layout
{
  /// <summary>
  /// One CSS selector with its properties. Parse fills the properties from a definition, and
  /// GetInitialDefinition returns the text that was parsed.
  /// </summary>
  public interface ICSSSelector
  {
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the font.
    /// </summary>
    /// <value>The font.</value>
    IFont Font { get; set; }

    /// <summary>
    /// Gets or sets the borders.
    /// </summary>
    /// <value>The borders.</value>
    CSSBorders Borders { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="String"/> with the specified index.
    /// </summary>
    /// <value></value>
    string this[int Index] { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="String"/> with the specified property name.
    /// </summary>
    /// <value></value>
    string this[string PropertyName] { get; set; }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>The count.</value>
    int Count { get; }

    /// <summary>
    /// Determines whether the specified Name contains property.
    /// </summary>
    /// <param name="PropertyName">Name of the property.</param>
    /// <returns></returns>
    bool Contains(string PropertyName);

    /// <summary>
    /// Gets the name of the property.
    /// </summary>
    /// <param name="Index">The index.</param>
    /// <returns></returns>
    string GetPropertyName(int Index);

    /// <summary>
    /// Parses the specified definition.
    /// </summary>
    /// <param name="Definition">The definition.</param>
    void Parse(string Definition);

    /// <summary>
    /// Gets the initial definition.
    /// </summary>
    /// <returns></returns>
    string GetInitialDefinition();
  }
}
