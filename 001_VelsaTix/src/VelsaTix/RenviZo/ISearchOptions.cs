/*
 * Holds the match flags, a per-page result cap and an untyped slot for engine-specific options.
 */
namespace VelsaTix.RenviZo
{
    public interface ISearchOptions
    {
        bool ExactMatch { get; set; }
        bool CaseSensitive { get; set; }
        int MaxResultsPerPage { get; set; }

        object CustomOptions { get; set; }        
    }
}
