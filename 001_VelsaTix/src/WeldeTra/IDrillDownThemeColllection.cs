using MelveZo;

namespace WeldeTra
{
  /// <summary>
  /// The drill down themes.
  /// </summary>
  public interface IDrillDownThemeColllection : IBasicList<IDrillDownTheme>
  {
  }
}
