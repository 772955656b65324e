namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the languages table.
    /// </summary>
    public interface ILanguagesTable : ITableSchemaEntity
    {
        /// <summary>
        /// Column name.
        /// </summary>
        string IsDisabled { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string DecimalSymbol { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string ThousandSeparator { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string IsRightToLeft { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string TwoISOLetter { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string IsTranslated { get; }
    }
}
