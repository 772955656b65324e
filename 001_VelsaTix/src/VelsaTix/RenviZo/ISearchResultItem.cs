/*
 * One search hit: descriptive strings, a SearchEngine string and the underlying object returned by
 * GetObject.
 */
namespace VelsaTix.RenviZo
{
    public interface ISearchResultItem
    {
        string Name { get; }
        string Description { get; }
        string Location { get; }
        string SearchEngine { get; }

        object GetObject ();
    }
}
