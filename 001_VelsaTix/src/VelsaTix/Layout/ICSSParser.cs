namespace VelsaTix.Layout
{
  /// <summary>
  /// Parsed stylesheet. Selectors can be reached by position or by name; call Contains before a
  /// lookup by name.
  /// </summary>
  public interface ICSSParser
  {
    /// <summary>
    /// Gets or sets the <see cref="ICSSSelector"/> with the specified index.
    /// </summary>
    /// <value></value>
    ICSSSelector this[int Index] { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="ICSSSelector"/> with the specified name.
    /// </summary>
    /// <value></value>
    ICSSSelector this[string Name] { get; set; }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>The count.</value>
    int Count { get; }

    /// <summary>
    /// Determines whether the specified name contains name.
    /// </summary>
    /// <param name="Name">The name.</param>
    /// <returns></returns>
    bool Contains(string Name);
  }
}
