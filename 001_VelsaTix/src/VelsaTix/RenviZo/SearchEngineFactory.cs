/*
 * Searches the question structure of one survey for a text pattern and returns the matching
 * questions split into pages. GetSurveyStructureSearch hands out an engine bound to a survey id.
 * Its Search asks the survey's Analyse object for matching question ids and loads each question.
 * It drops questions hidden by an optional package, can mark matching responses as selected, and
 * packs the rest into pages of at most MaxResultsPerPage. Each page holds one SearchResultItem
 * whose object is that page's question collection. An error yields null with the reason in
 * LastException; no match yields an empty result set.
 */
using System;
using System.Collections;

using MelveZo;
using VelsaTix.WeldeTra;
using VelsaTix.MelveZo;
using DorreVan;

namespace VelsaTix.RenviZo
{
	#region SearchEngineFactory class
	/// <summary>
	/// Factory of search engines
	/// </summary>
	public sealed class SearchEngineFactory
	{
		#region Static member
		/// <summary>
		/// Keys of the Hashtable expected in ISearchOptions.CustomOptions. The values must be boxed
		/// ints, except SelectMatchingResponses, which must be a bool; otherwise the casts in
		/// Search throw.
		/// </summary>
		public const string KEY_LOCATION_LEVEL = "LocationKey";
		public const string KEY_PACKAGE_ID = "PackageId";
		public const string KEY_ONLY_SELECT_MATCHING_RESPONSES = "SelectMatchingResponses";
		public const string KEY_QUESTION_CLASS = "QuestionClassId";
		#endregion

		#region Search Engines
		/// <summary>
		/// Search Engine on survey structure
		/// </summary>
		/// <param name="SurveyId">Id of the survey for which we would like to search</param>
		/// <returns>Search Engine Object</returns>
		[CLSCompliant(false)]
		public static ISearchEngine GetSurveyStructureSearch(int SurveyId)
		{
			// No lookup happens here; a survey id of 0 is rejected only when Search runs.
			return new SurveyStructureSearchEngine(SurveyId);
		}
		#endregion

		#region SearchEngineBase Class
		/// <summary>
		/// Exposes the error of the last failed search. Subclasses set m_MyLastException before
		/// returning null, and a later successful search does not reset it.
		/// </summary>
		private abstract class SearchEngineBase : ISearchEngine, global::MelveZo.IExceptionnable
		{
			protected Exception m_MyLastException;

			//==========================================================================
			/// <summary>
			/// Search a string
			/// </summary>
			/// <param name="Pattern">String pattern to search</param>
			/// <param name="Options">Search options</param>
			/// <returns>The results of the search, or null on error (see LastException)</returns>
			//==========================================================================
			public abstract ISearchResults Search(string Pattern, ISearchOptions Options);

			//==========================================================
			/// <summary>
			/// Last exception
			/// </summary>
			//==========================================================
			public Exception LastException
			{
				get { return m_MyLastException; }
			}
		}
		#endregion

		#region Search Result collection class
		/// <summary>
		/// Ordered list of result pages; it adds nothing to BasicListBase.
		/// </summary>
		private class SearchResults : BasicListBase<ISearchResultPage>, ISearchResults
		{
			#region Constructor & Initialization Function
			//==========================================================
			/// <summary>
			/// Constructor
			/// </summary>
			//==========================================================
			public SearchResults() {}
			#endregion
		}
		#endregion

		#region SearchResultPage Class
		/// <summary>
		/// One page of result items; this engine puts exactly one item on each page.
		/// </summary>
		private class SearhResultPage : BasicListBase<ISearchResultItem>, ISearchResultPage
		{
			#region Constructor & Initialization Function
			//==========================================================
			/// <summary>
			/// Constructor
			/// </summary>
			//==========================================================
			public SearhResultPage() {}
			#endregion
		}
		#endregion

		#region SearchResultItem Class
		/// <summary>
		/// Read-only result entry. Every constructor overload funnels into Init, with each omitted
		/// string set to empty.
		/// </summary>
		private class SearchResultItem : ISearchResultItem
		{
			#region Variables
			private object	m_oResult			= null;
			
			private string	m_strName			= string.Empty;
			private string	m_strDescription	= string.Empty;
			private string	m_strLocation		= string.Empty;
			private string  m_strSearchEngine	= string.Empty;
			#endregion

			#region Constructor and initialization function
			public SearchResultItem(string Name, string Description, string Location, object Result, string SearchEngine)
			{
				Init(Name, Description, Location, Result, SearchEngine);
			}
			
			public SearchResultItem(string Name, string Description, string Location, object Result)
			{
				Init(Name, Description, Location, Result, string.Empty);
			}

			public SearchResultItem(string Name, string Description, object Result)
			{
				Init(Name, Description, string.Empty,  Result, string.Empty);
			}

			public SearchResultItem(string Name, object Result)
			{
				Init(Name, string.Empty, string.Empty,  Result, string.Empty);
			}

			public SearchResultItem(object Result)
			{
				Init(string.Empty, string.Empty, string.Empty,  Result, string.Empty);
			}

			public SearchResultItem(object Result, string SearchEngine)
			{
				Init(string.Empty, string.Empty, string.Empty,  Result, SearchEngine);
			}
		
			public SearchResultItem(string Name, object Result, string SearchEngine)
			{
				Init(Name, string.Empty, string.Empty,  Result, SearchEngine);
			}
			
			public SearchResultItem(string Name, string Description, object Result, string SearchEngine)
			{
				Init(Name, Description, string.Empty,  Result, SearchEngine);
			}
		
			//==========================================================
			/// <summary>
			/// Initializes the object
			/// </summary>
			//==========================================================
			private void Init(string Name, string Description, string Location,  object Result, string SearchEngine)
			{
				m_strName			= Name;
				m_strDescription	= Description;
				m_strLocation		= Location;
				m_oResult			= Result;
				m_strSearchEngine	= SearchEngine;
			}
			#endregion

			#region ISearchResultItem Members

			//==========================================================
			/// <summary>
			/// Gets the name
			/// </summary>
			//==========================================================
			public string Name
			{
				get { return m_strName; }
			}

			//==========================================================
			/// <summary>
			/// Gets the description
			/// </summary>
			//==========================================================
			public string Description
			{
				get { return m_strDescription;}
			}

			//==========================================================
			/// <summary>
			/// Gets the location
			/// </summary>
			//==========================================================
			public string Location
			{
				get { return m_strLocation;}
			}

			//==========================================================
			/// <summary>
			/// Gets the search engine name
			/// </summary>
			//==========================================================
			public string SearchEngine
			{
				get { return m_strSearchEngine;}
			}
		
			//==========================================================
			///	<summary>
			/// Gets the object
			/// </summary>
			//==========================================================
			public object GetObject()
			{
				// Returns the wrapped result as given; for the survey structure engine it is an
				// IQuestionCollection.
				return m_oResult;
			}
			#endregion
		}
		#endregion
		
		#region SurveyStructureSearch Class
		/// <summary>
		/// Searches one survey. The survey id is fixed at construction, so one instance serves
		/// repeated searches on the same survey.
		/// </summary>
		private class SurveyStructureSearchEngine : SearchEngineBase
		{
			#region Variables
			private int			m_nSurveyId				= 0;
			/// <summary>
			/// Engine name stamped on every item this class produces.
			/// </summary>
			private string		SEARCH_ENGINE_AVS	= "SyvonixVistaServer";
			#endregion

			#region Constructor and Initialization function
			public SurveyStructureSearchEngine(int SurveyId)
			{
				m_nSurveyId	= SurveyId;
			}
			#endregion

			#region SearchEngineBase Members

			//===============================================================
			/// <summary>
			/// Search a pattern in the survey structure
			/// </summary>
			/// <param name="Pattern">Pattern to search</param>
			/// <param name="Options">Search options</param>
			//===============================================================
			public override ISearchResults Search(string Pattern, ISearchOptions Options)
			{
				if(m_nSurveyId == 0)
				{
					m_MyLastException = new Exception("The id of survey was not defined");
					return	null;
				}

				Analyse	 oAnalyse = VelsaTix.MelveZo.AppContext.GetSyvonixVistaCtrl(m_nSurveyId);
				
				if(oAnalyse == null)
				{
					m_MyLastException = new Exception("Cannot obtain the SyvonixVistaCtrl object");
					return null;
				}
		
				// Defaults when an option is absent: no package filter (-1), location level 0, no
				// question class filter (-1), and no response selection.
				int			nPackageId		= -1;
				int			nLocationLevel	= 0;
				int			nQuestionClassId	= -1;
				bool		isExactMatch	= false;

				//CustomOption should be a hashtable ....
				Hashtable	oCustomOptions	= Options.CustomOptions as Hashtable;
				if(oCustomOptions != null )
				{
					if(oCustomOptions.ContainsKey(KEY_PACKAGE_ID))
						nPackageId		= (int)oCustomOptions[KEY_PACKAGE_ID];

					if(oCustomOptions.ContainsKey(KEY_LOCATION_LEVEL))
						 nLocationLevel	= (int)oCustomOptions[KEY_LOCATION_LEVEL];

					if(oCustomOptions.ContainsKey(KEY_ONLY_SELECT_MATCHING_RESPONSES))
						 isExactMatch	= (bool)oCustomOptions[KEY_ONLY_SELECT_MATCHING_RESPONSES];

					if(oCustomOptions.ContainsKey(KEY_QUESTION_CLASS))
						 nQuestionClassId = (int)oCustomOptions[KEY_QUESTION_CLASS];
				}

				ISearchResults	oResults		= new SearchResults();
				object	oQuestionIdList	= null;
				// A null id list after FindString means no match, and an empty result set is
				// returned.
				oAnalyse.FindString(Pattern, nLocationLevel, Options.ExactMatch, Options.CaseSensitive,
									-1, nQuestionClassId, -1, out oQuestionIdList);
				
				if(oQuestionIdList == null)
					return oResults;

				// The list is an object array of boxed int question ids, which are loaded one by
				// one through Refresh.
				object[]	oValues = (object[])oQuestionIdList;
				// package
				TalraRelPackage	oPackage = (nPackageId != -1)?SurveyPackageFactory.GetPackage(nPackageId):null;
				
				//Question Collection
				IQuestionCollection		QuestionCol			= QuestionFactory.GetCollection();
				
				// parse the array
				for(int cx=0; cx<oValues.Length; cx++)
				{
					int		nQuestionId					= (int)oValues[cx];
					IQuestion	oQuestion					= QuestionFactory.GetQuestion();
					oQuestion.Id							= nQuestionId;
					oQuestion.Refresh();
					
					// Without a package every question is kept; with one, questions the package
					// hides are skipped and take no room on a page.
					if(oPackage == null || !oPackage.IsQuestionHidden(oQuestion.Key))
					{
						// With SelectMatchingResponses, each response of a closed question is
						// marked selected exactly when its caption contains the pattern. Matching
						// uses the current culture and the CaseSensitive option, so "yes" ignoring
						// case selects "Yes" and "Yes, often" but not "No".
						if(isExactMatch && oQuestion.IsClosed())
						{
							for(int nResponseIndex=0; nResponseIndex < oQuestion.Responses.Count; nResponseIndex++)
							{
								string	strCaption = oQuestion.Responses[nResponseIndex].Caption;
								oQuestion.Responses[nResponseIndex].IsSelected = (strCaption.IndexOf(Pattern, Options.CaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) == -1)?false:true;
							}
						}

						QuestionCol.Add(oQuestion);

						// A page closes as soon as it reaches MaxResultsPerPage: 23 visible
						// questions with the default of 10 give pages of 10, 10 and 3. A limit of
						// 0 or less puts each question on its own page.
						if(QuestionCol.Count >= Options.MaxResultsPerPage)
						{
							ISearchResultPage	oPage	= new SearhResultPage();
							oPage.Add(new SearchResultItem(QuestionCol, SEARCH_ENGINE_AVS));
							oResults.Add(oPage);
							
							// New page
							QuestionCol			= QuestionFactory.GetCollection();
						}
					}
					// end if
				}
				// end for
	
				if(QuestionCol.Count > 0)
				{
					// The remainder forms the last page; no empty page is added when the count
					// divides evenly.
					ISearchResultPage	oPage	= new SearhResultPage();
					oPage.Add(new SearchResultItem(QuestionCol, SEARCH_ENGINE_AVS));
					oResults.Add(oPage);
				}

				return oResults;
			}
			#endregion
		}
		#endregion
	}
	#endregion
}
