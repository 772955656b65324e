namespace VelsaTix.Exchange
{
    /// <summary>
    /// Describes a rule of behavior when an import is performed. 
    /// </summary>
    public interface IImportOptionsRule : IImportOptionsRuleBase
    {
        /// <summary>
        /// Gets or sets the mode for merging entities which already exist in the system.
        /// </summary>
        /// <value>The mode.</value>
        ImportMode Mode { get; set; }
    }
}
