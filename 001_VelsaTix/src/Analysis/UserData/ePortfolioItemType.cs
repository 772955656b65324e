namespace Analysis.UserData
{
    /// <summary>
    /// Portfolio item type
    /// </summary>
    public enum ePortfolioItemType
    {
        /// <summary>
        /// Chapter
        /// </summary>
        Chapter = 0,
        /// <summary>
        /// Crosstab
        /// </summary>
        CrossTab = 1,
        /// <summary>
        /// Table of contents
        /// </summary>
        TOC = 2
    }
}
