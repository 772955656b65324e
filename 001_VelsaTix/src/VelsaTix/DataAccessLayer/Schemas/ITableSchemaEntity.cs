namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// An audited entity table: Id and Name columns, an internal entity name and the audit columns.
    /// </summary>
    public interface ITableSchemaEntity : ITableSchemaUpdatable, ITableSchemaEntityBase, ITableSchemaBaseInternalEntityName
    {
    }

    /// <summary>
    /// An audited entity table whose rows belong to a survey (SurveyId column).
    /// </summary>
    public interface ITableSchemaEntityBelongsToSurvey : ITableSchemaEntity, ITableSchemaEntityBaseBelongsToSurvey
    {
    }
}
