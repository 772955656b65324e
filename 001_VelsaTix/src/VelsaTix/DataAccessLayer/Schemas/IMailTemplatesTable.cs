namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the mail templates table.
    /// </summary>
    public interface IMailTemplatesTable : ITableSchemaEntity
    {
        /// <summary>
        /// Column name.
        /// </summary>
        string Description { get; }
    }
}
