namespace VelsaTix.Exchange
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Template interface for entities 
  /// </summary>
  public interface IImportationMap : Core.IExceptionnable
  {
    /// <summary>
    /// Finds the entity map for the specified entity type and for the specified id in the original survey.
    /// </summary>
    /// <param name="entityType">Type of the entity.</param>
    /// <param name="sourceEntityId">The source entity id.</param>
    /// <returns></returns>
    IList<IImportationMapItem> Find(string entityType, int sourceEntityId);

    /// <summary>
    /// Adds the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    void Add(IImportationMapItem item);

    /// <summary>
    /// Saves this instance.
    /// </summary>
    /// <returns></returns>
    bool Save();

    /// <summary>
    /// Deletes this instance.
    /// </summary>
    /// <returns></returns>
    bool Delete();
  }
}
