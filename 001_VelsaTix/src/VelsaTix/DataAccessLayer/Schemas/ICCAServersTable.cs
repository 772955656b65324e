using VelsaTix.DataAccessLayer;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the CCA servers table.
    /// </summary>
    public interface ICCAServersTable : ITableSchemaEntity
    {
        /// <summary>
        /// Column name.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string SurveysConnectionString { get; }
    }
}
