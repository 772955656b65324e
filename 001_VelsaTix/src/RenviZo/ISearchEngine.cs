using System;
using MelveZo;

namespace RenviZo
{
    /// <summary>
    /// A structure of a Search engine
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ISearchEngine : IExceptionnable
    {
        /// <summary>
        /// Launches a search for the specified pattern
        /// </summary>
        /// <param name="Pattern">Pattern to search for</param>
        /// <param name="Options">Search options</param>
        /// <returns>Search results if found, otherwise null</returns>
        ISearchResults Search(string Pattern, ISearchOptions Options);
    }
}
