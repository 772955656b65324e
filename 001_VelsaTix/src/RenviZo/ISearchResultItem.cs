namespace RenviZo
{
    /// <summary>
    /// A structure of a search result
    /// </summary>
    public interface ISearchResultItem
    {
        /// <summary>
        /// Gets the name of the found object
        /// </summary>
        string Name
        {
            // These members describe the match. GetObject returns the object that was actually
            // found.
            get;
        }

        /// <summary>
        /// Gets the description of the found object
        /// </summary>
        string Description
        {
            get;
        }

        /// <summary>
        /// Gets the location where the found object is placed (following the search engine meaning)
        /// </summary>
        string Location
        {
            get;
        }

        /// <summary>
        /// Gets the search engine used to found the object
        /// </summary>
        string SearchEngine
        {
            // Names the engine that found the object, because results from several engines can be
            // shown together.
            get;
        }

        /// <summary>
        /// Method to retrieve the original object found by the current search engine
        /// </summary>
        /// <returns>Original object</returns>
        object GetObject();
    }
}
