using MelveZo;
using TelneNo;

namespace WeldeTra
{
  /// <summary>
  /// Definition of a drill down theme
  /// </summary>
  public interface IDrillDownTheme
  {
    /// <summary>
    /// IsDeleted lets a removed theme still be resolved by Key.
    /// </summary>
    string Key { get;}
    string Name { get;}
    string Description { get;}
    string IconUrl { get;}
    bool IsDeleted { get;}
  }
}
