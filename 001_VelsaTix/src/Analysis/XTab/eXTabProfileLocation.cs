namespace Analysis.XTab
{
    /// <summary>
    /// XTab profile location
    /// </summary>
    public enum eXTabProfileLocation
    {
        /// <summary>
        /// Profiles located in Rows
        /// </summary>
        Rows = 0,
        /// <summary>
        /// Profiles located in Columns
        /// </summary>
        Columns,
        /// <summary>
        /// Profiles located in Edges
        /// </summary>
        Edges
    }
}
