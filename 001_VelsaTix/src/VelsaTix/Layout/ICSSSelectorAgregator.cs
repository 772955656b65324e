namespace VelsaTix.Layout
{
  /// <summary>
  /// Merge folds another selector's properties into this one.
  /// </summary>
  public interface ICSSSelectorAgregator : ICSSSelector
  {
    /// <summary>
    /// Merges the specified selector.
    /// </summary>
    /// <param name="selector">The selector.</param>
    void Merge(ICSSSelector selector);
  }
}
