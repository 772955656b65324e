namespace Analysis.XTab
{
    /// <summary>
    /// XTab result type
    /// </summary>
    public enum eXTabResultType
    {
        /// <summary>
        /// XTab result in table format
        /// </summary>
        Table = 0,
        /// <summary>
        /// XTab result in chart format
        /// </summary>
        Chart
    }
}
