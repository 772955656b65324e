namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the mail template translations table.
    /// </summary>
    public interface IMailTemplateTranslationsTable : ITableSchemaBase
    {
        /// <summary>
        /// Column name.
        /// </summary>
        string TemplateId { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string LanguageId { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Subject { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Body { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Priority { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string IsHTML { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string IsReadReceipt { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string Attachments { get; }
    }
}
