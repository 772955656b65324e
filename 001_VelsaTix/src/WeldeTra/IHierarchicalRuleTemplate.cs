using MelveZo;

namespace WeldeTra
{
  /// <summary>
  /// Structure of a HierarchicalRuleTemplate
  /// </summary>
  public interface IHierarchicalRuleTemplate
  {
    /// <summary>
    /// Rule holds the rule text that the template provides.
    /// </summary>
    string Key { get; }

    string Name { get; }

    string Description { get; }

    string Rule { get; }
  }
}
