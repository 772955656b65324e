namespace VelsaTix.Exchange
{
  /// <summary>
  /// Posiibles values for the use case when an entity or a survey to import already exists in the current system.
  /// </summary>
  public enum ImportMode
  {
    /// <summary>
    /// Skip the imported entity. This is the safer mode, keep the current system unchanged.
    /// </summary>
    Skip = 0,

    /// <summary>
    /// Overrides the entity or survey with the imported one. Current data will be lost.
    /// </summary>
    Override = 1,

    /// <summary>
    /// Create a copy of the imported entity in the current system, there will be twice entities like this one after the importation.
    /// </summary>
    Duplicate = 2
  }
}
