using MelveZo;

namespace VelsaTix.RenviZo
{
	#region ISearchEngine
	/// <summary>
	/// Search Engine  
	/// </summary>
	public interface ISearchEngine
	{
		/// <summary>
		/// SearchResult object.
		/// If no (true, false) result because there is an error, the LastException of this object will set
		/// </summary>
		ISearchResults Search(string Pattern, ISearchOptions Options);
	}
	#endregion

	#region ISearchOptions Interface
	/// <summary>
	/// ISearchOptions
	/// </summary>
	public interface ISearchOptions
	{
		/// <summary>
		/// Indicates if the search must be exact (True) or a soft search (False)
		/// </summary>
		bool					ExactMatch			{ get; set; }

		/// <summary>
		/// Indicates if the pattern is case sensitive (True) or not (False)
		/// </summary>
		bool					CaseSensitive		{ get; set; }
		
		/// <summary>
		/// Max result per page
		/// </summary>
		int						MaxResultsPerPage   { get; set; }

		/// <summary>
		/// Custom options
		/// </summary>
		object CustomOptions { get; set; }
	}
	#endregion

	#region ISearchResult
	/// <summary>
	/// Item common to all search result
	/// </summary>
	public interface ISearchResultItem
	{
		/// <summary>
		/// SearchResultItem in SearchEngineFactory returns string.Empty, never null, for text
		/// fields its constructor did not receive.
		/// </summary>
		string			Name			{ get; }
		string			Description		{ get; }
		string			Location		{ get; }
		/// <summary>
		/// Names the engine that produced the item, so callers know how to cast GetObject.
		/// </summary>
		string			SearchEngine	{ get; }
		object			GetObject(); // Must be cast in the obtained object: Question, Choice, Variable, Parameter, Function, ...
	}
	#endregion
}
