namespace VelsaTix.Exchange
{
  /// <summary>
  /// Describes a basic rule of behavior when an import is performed. 
  /// </summary>
  public interface IImportOptionsRuleBase
  {
    /// <summary>
    /// Gets or sets a value indicating whether the data can be imported
    /// </summary>
    bool Allowed { get; set; }
  }
}
