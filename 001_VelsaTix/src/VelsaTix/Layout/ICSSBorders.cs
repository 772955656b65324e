
namespace VelsaTix.Layout
{
  using Core;

  /// <summary>
  /// Describe borders properties for all sides.  
  /// </summary>
  internal interface ICSSBorders : ICSSBorder
  {
    /// <summary>
    /// Gets or sets the bottom border.
    /// </summary>
    /// <value>The bottom.</value>
    ICSSBorder Bottom { get; set; }

    /// <summary>
    /// Gets or sets the left border.
    /// </summary>
    /// <value>The left.</value>
    ICSSBorder Left { get; set; }

    /// <summary>
    /// Gets or sets the right border.
    /// </summary>
    /// <value>The right.</value>
    ICSSBorder Right { get; set; }

    /// <summary>
    /// Gets or sets the border at specified position.
    /// </summary>
    /// <value></value>
    ICSSBorder this[CSSBorders.ePosition Position] { get; set; }

    /// <summary>
    /// Gets or sets the top border.
    /// </summary>
    /// <value>The top.</value>
    ICSSBorder Top { get; set; }
  }
}
