using MelveZo;
using TelneNo;

namespace WeldeTra
{
  /// <summary>
  /// Define a level in an Hierarchical structure
  /// </summary>
  public interface IHierarchicalLevel : IBasicList<IHierarchicalItem>
  {

    /// <summary>
    /// Levels form a chain through ParentKey. Call LoadItems before enumerating the items.
    /// </summary>
    string Key { get; }

    string ParentKey { get; }

    string Name { get; }

    string QuestionShortcut { get; }

    void LoadItems();
  }

}
