namespace Analysis.UserData
{
    /// <summary>
    /// Portfolio item loading type
    /// </summary>
    public enum ePortfolioItemLoadingType
    {
        /// <summary>
        /// Static loading
        /// </summary>
        Static = 0,
        /// <summary>
        /// Dynamic loading
        /// </summary>
        Dynamic = 1
    }
}
