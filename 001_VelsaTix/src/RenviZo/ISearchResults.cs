using MelveZo;

namespace RenviZo
{
    /// <summary>
    /// One page of search results
    /// </summary>
    public interface ISearchResultPage : IBasicList<ISearchResultItem>
    {
    }

    /// <summary>
    /// Results of a search, page by page
    /// </summary>
    public interface ISearchResults : IBasicList<ISearchResultPage>
    {
    }
}
