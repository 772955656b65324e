using MelveZo;
using TelneNo;

namespace WeldeTra
{
  /// <summary>
  /// Define an element in an Hierarchical structure
  /// </summary>
  public interface IHierarchicalItem
  {
    /// <summary>
    /// Items are linked to their parent through ParentKey, and LevelKey names the level they belong
    /// to.
    /// </summary>
    string LevelKey { get; }

    string Key { get; }

    string ParentKey { get; }

    string Name { get; }
  }

}
