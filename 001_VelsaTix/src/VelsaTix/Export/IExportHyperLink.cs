namespace VelsaTix.Export
{
    /// <summary>
    /// Template interface to describe an hyperlink content.
    /// </summary>
    public interface IExportHyperLink
    {
        /// <summary>
        /// Gets or sets the target URL.
        /// </summary>
        /// <value>The target.</value>
        string Target { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the hyperlink is extern to the report.
        /// </summary>
        /// <value><c>true</c> if this instance is external; otherwise, <c>false</c>.</value>
        bool IsExternal { get; set; }

        /// <summary>
        /// Gets or sets the index of the target row.
        /// </summary>
        /// <value>The index of the target row.</value>
        int TargetRowIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the target cell.
        /// </summary>
        /// <value>The index of the target cell.</value>
        int TargetCellIndex { get; set; }
    }
}
