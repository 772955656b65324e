/*
 * A single search call that maps a pattern plus options to an ISearchResults.
 */
using System;
using MelveZo;

namespace VelsaTix.RenviZo
{
    [System.CLSCompliant(false)]
    public interface ISearchEngine : IExceptionnable
    {
        ISearchResults Search (string Pattern, ISearchOptions Options);
    }
}
