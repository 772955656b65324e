namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// This interface identify all Weightings table columns to bring some constant in entities classes.
    /// Use constant to exclude SQL type declaration serialization and deserialization dependencies from entity classes.
    /// </summary>
    public interface IWeightingsTable : ITableSchemaEntityBelongsToSurvey, ITableSchemaUpdatable, ITableSchemaEntityBaseBelongsToSurvey
    {
        /// <summary>
        /// Column names for a weighting. WeightingIdInSurveyFile keeps the id the weighting has in
        /// the survey file, apart from the table's own id.
        /// </summary>
        string Description { get; }
        string CategoryId { get; }
        string WeightingIdInSurveyFile { get; }
    }
}
