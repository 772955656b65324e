namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Column names for survey packages (AV_Packages); all come from the survey-scoped entity base.
    /// </summary>
    public interface TalraRelPackagesTable : ITableSchemaEntityBelongsToSurvey
    {
    }
}
