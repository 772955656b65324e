using System.Drawing;
using MelveZo;

namespace DranoRo
{
  #region Font Enums
  /// <summary>
  /// Style of the text
  /// </summary>
  public enum eFontStyle
  {
    /// <summary>
    /// The values are powers of two, so styles can be combined as flags. For example, Bold | Italic
    /// gives 3.
    /// </summary>
    Regular = 0,
    Bold = 1,
    Italic = 2,
    Underline = 4
  }
  #endregion
}
