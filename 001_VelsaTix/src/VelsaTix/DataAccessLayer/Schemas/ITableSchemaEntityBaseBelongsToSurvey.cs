#region

using VelsaTix.DataAccessLayer.Schemas;

#endregion

namespace VelsaTix.DataAccessLayer.Schemas
{
  /// <summary>
  /// Advanced table representation for an entity hosted in a table which belong to a survey.
  /// </summary>
  public interface ITableSchemaEntityBaseBelongsToSurvey : ITableSchemaEntityBase
  {
    /// <summary>
    /// Gets the name of the column associated to the related-survey identifier column .
    /// </summary>
    /// <value>The survey id.</value>
    string SurveyId { get; }
  }
}
