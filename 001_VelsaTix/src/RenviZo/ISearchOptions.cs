namespace RenviZo
{
    /// <summary>
    /// Options for a single Search call. CustomOptions passes data that is specific to each engine.
    /// </summary>
    public interface ISearchOptions
    {
        /// <summary>
        /// Get or set exact match flag
        /// </summary>
        bool ExactMatch
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set case sensitive flag
        /// </summary>
        bool CaseSensitive
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set maximum results per page
        /// </summary>
        int MaxResultsPerPage
        {
            // Controls the page size of the results.
            get;
            set;
        }

        /// <summary>
        /// Get or set custom options
        /// </summary>
        object CustomOptions
        {
            get;
            set;
        }
    }
}
