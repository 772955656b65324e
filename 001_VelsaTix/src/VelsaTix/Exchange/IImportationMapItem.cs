namespace VelsaTix.Exchange
{
  /// <summary>
  /// Links an entity id in the source database, identified by DatabaseGuid, to the id the entity
  /// got in the current database. Later imports use this link to remap references.
  /// GetSqlQueryToSave and GetSqlParametersToSave give the SQL that writes the item into the map.
  /// </summary>
  public interface IImportationMapItem
  {
    /// <summary>
    /// Gets the unique identification number of the instance.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets or sets the databaseGuid
    /// </summary>
    string DatabaseGuid { get; set; }
    
    /// <summary>
    /// Gets or sets the source survey id.
    /// </summary>
    /// <value>The source survey id.</value>
    int SourceSurveyId { get; set; }

    /// <summary>
    /// Gets or sets the source user id.
    /// </summary>
    /// <value>The source user id.</value>
    int SourceUserId { get; set; }

    /// <summary>
    /// Gets or sets the current survey id.
    /// </summary>
    /// <value>The current survey id.</value>
    int CurrentSurveyId { get; set; }

    /// <summary>
    /// Gets or sets the current user id.
    /// </summary>
    /// <value>The current user id.</value>
    int CurrentUserId { get; set; }

    /// <summary>
    /// Gets or sets the type of the entity.
    /// </summary>
    /// <value>The type of the entity.</value>
    string EntityType { get; set; }

    /// <summary>
    /// Gets or sets the source entity id.
    /// </summary>
    /// <value>The source entity id.</value>
    int SourceEntityId { get; set; }

    /// <summary>
    /// Gets or sets the current entity id.
    /// </summary>
    /// <value>The current entity id.</value>
    int CurrentEntityId { get; set; }

    /// <summary>
    /// Gets an SQL request built for SqlCommand serializaion into Xml-based import file.
    /// </summary>
    /// <returns></returns>
    string GetSqlQueryToSave();

    /// <summary>
    /// Gets the values of the SQL request, as parameters.
    /// </summary>
    System.Collections.Hashtable GetSqlParametersToSave();
  }
}
