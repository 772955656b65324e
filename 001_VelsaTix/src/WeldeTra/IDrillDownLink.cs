using MelveZo;
using TelneNo;

namespace WeldeTra
{
  /// <summary>
  /// Definition of a drill down link
  /// </summary>
  public interface IDrillDownLink
  {
    /// <summary>
    /// Links to a target level, or to a parent level when IsDrillUp is true, inside a theme
    /// identified by DrillDownThemeKey.
    /// </summary>
    string Key { get;}
    string DrillDownThemeKey { get; }
    string Description { get;}
    string LevelKey { get;}
    bool IsDrillUp { get;}
    string Shorcut { get;}
    string EntryCode { get;}
    string TargetDefinition { get;}
  }
}
