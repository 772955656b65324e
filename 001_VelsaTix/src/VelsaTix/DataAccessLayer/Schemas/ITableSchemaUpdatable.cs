namespace VelsaTix.DataAccessLayer.Schemas
{
  /// <summary>
  /// Column names for tables whose rows record who created, last changed and soft-deleted them, and
  /// when. Rows flagged by the IsDeleted column stay in the table, so queries that should skip them
  /// must filter on it.
  /// </summary>
  public interface ITableSchemaUpdatable : ITableSchemaBase
  {
    /// <summary>
    /// Gets the name of the column which holds the creator login.
    /// </summary>
    /// <value>The name of the column.</value>
    string CreatedBy { get; }

    /// <summary>
    /// Gets the name of the column which holds the creation datetime.
    /// </summary>
    /// <value>The name of the column.</value>
    string CreatedAt { get; }

    /// <summary>
    /// Gets the name of the column which holds the last-modifier login.
    /// </summary>
    /// <value>The name of the column.</value>
    string UpdatedBy { get; }

    /// <summary>
    /// Gets the name of the column which holds the last-modification datetime.
    /// </summary>
    /// <value>The name of the column.</value>
    string UpdatedAt { get; }

    /// <summary>
    /// Gets the name of the column which holds the IsDeleted property.
    /// </summary>
    /// <value>The name of the column.</value>
    string IsDeleted { get; }

    /// <summary>
    /// Gets the name of the column which holds the login of the user which deleted the row.
    /// </summary>
    /// <value>The name of the column.</value>
    string DeletedBy { get; }

    /// <summary>
    /// Gets the name of the column which holds the datetime of deletion.
    /// </summary> 
    /// <value>The name of the column.</value>
    string DeletedAt { get; }
  }
}
