using VelsaTix.Core;

namespace VelsaTix.Survey
{
	#region ISearchResults
	/// <summary>
	/// Results of a search
	/// </summary>
	public interface ISearchResultPage : IBasicList<ISearchResultItem>
	{}
	#endregion

	#region ISearchResults
	/// <summary>
	/// Results of a search
	/// </summary>
	public interface ISearchResults : IBasicList<ISearchResultPage>
	{}
	#endregion
}
