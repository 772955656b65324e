/*
 * Runs a text search over survey questions through the context's SyvonixVistaCtrl and returns the
 * matches grouped into pages. SearchEngineFactory hands out a SurveyStructureSearchEngine bound to
 * an IContext. Its Search reads optional filters from a Hashtable in ISearchOptions.CustomOptions
 * under the KEY_ constants and calls FindString to get question ids. It then loads each question,
 * drops those hidden in the requested package, can mark matching responses as selected, and fills
 * question collections up to MaxResultsPerPage. Each page holds one SearchResultItem that wraps a
 * whole question collection, and a failed context check is reported through LastException with a
 * null return.
 */
using System;
using System.Collections;
using VelsaTix.Core;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    public interface ISearchOptions
    {
        bool ExactMatch { get; set; }
        bool CaseSensitive { get; set; }
        /// <summary>
        /// Number of questions per page in the structure engine, compared with &gt;= after each
        /// add; a value of zero or less puts every question on its own page, since a count of 1
        /// already reaches it.
        /// </summary>
        int MaxResultsPerPage { get; set; }
        /// <summary>
        /// The structure engine reads this only when it is a Hashtable keyed by the
        /// SearchEngineFactory KEY_ constants; values are cast directly, so a wrongly typed value
        /// throws InvalidCastException.
        /// </summary>
        object CustomOptions { get; set; }
    }

    public class SearchOptions : ISearchOptions
    {
        //
        //  Public
        //

        #region ISearchOptions Members

        public bool ExactMatch
        {
            get { return m_isExactMatch; }

            set { m_isExactMatch = value; }
        }

        public bool CaseSensitive
        {
            get { return m_isCaseSensitive; }

            set { m_isCaseSensitive = value; }
        }

        public int MaxResultsPerPage
        {
            get { return m_nMaxResultPerPage; }

            set { m_nMaxResultPerPage = value; }
        }

        public object CustomOptions
        {
            get { return m_oCustomOptions; }

            set { m_oCustomOptions = value; }
        }

        #endregion

        //
        //  Private
        //

        #region Constants

        private const int MAX_RESULTS_PER_PAGE = 10;

        #endregion

        #region Variables

        /// <summary>
        /// Defaults to 10 questions per page unless a caller overrides it.
        /// </summary>
        private int m_nMaxResultPerPage = MAX_RESULTS_PER_PAGE;
        private bool m_isCaseSensitive = false;
        private bool m_isExactMatch = false;
        private object m_oCustomOptions = null;

        #endregion
    }

    public interface ISearchResultItem
    {
        string Name { get; }
        string Description { get; }
        string Location { get; }
        /// <summary>
        /// Identifies the engine that produced the item; the structure engine stamps
        /// "SyvonixVistaServer".
        /// </summary>
        string SearchEngine { get; }

        /// <summary>
        /// For the structure engine this returns the IQuestionCollection holding one page of
        /// questions.
        /// </summary>
        object GetObject();
    }

    public interface ISearchEngine : IExceptionnable
    {
        ISearchResults Search(string pattern, ISearchOptions options);
    }

    public sealed class SearchEngineFactory
    {
        /// <summary>
        ///     To add a extra key to the context CustomOptions for the surveystructure search engine
        /// </summary>
        public const string KEY_PACKAGE_ID = "PackageId";

        /// <summary>
        /// The stored key text is "LocationKey", which differs from the constant's name, so callers
        /// must put values in through the constant itself.
        /// </summary>
        public const string KEY_LOCATION_LEVEL = "LocationKey";
        public const string KEY_QUESTION_CLASS = "QuestionClassId";
        /// <summary>
        /// When the value is true, Search rewrites the selection of every response on each matching
        /// closed question.
        /// </summary>
        public const string KEY_ONLY_SELECT_MATCHING_RESPONSES = "SelectMatchingResponses";

        /// <summary>
        /// Returns a new engine on each call; a null context is not rejected here but makes Search
        /// fail.
        /// </summary>
        public static ISearchEngine GetSurveyStructureSearch(IContext context)
        {
            return new SurveyStructureSearchEngine(context);
        }

        private abstract class SearchEngineBase : ISearchEngine
        {
            protected SearchEngineBase()
            {
                // Starts empty; derived engines set it when a search cannot run.
                LastException = null;
            }

            //
            //  Public
            //

            #region ISearchEngine Members

            public abstract ISearchResults Search(string pattern, ISearchOptions options);

            #endregion

            #region IExceptionnable Members

            /// <summary>
            /// Only derived engines can set it, through the protected setter.
            /// </summary>
            public Exception LastException { get; protected set; }

            #endregion
        }

        //
        //  The result of the search as pages
        //
        private class SearchResults : BasicListBase<ISearchResultPage>, ISearchResults
        {
        }

        //
        //  A page of the search result
        //
        private class SearhResultPage : BasicListBase<ISearchResultItem>, ISearchResultPage
        {
        }

        /// <summary>
        /// Searches question text through the SyvonixVistaCtrl of the context and groups the
        /// matching questions into pages.
        /// </summary>
        private class SurveyStructureSearchEngine : SearchEngineBase
        {
            //
            //  Public
            //

            public override ISearchResults Search(string pattern, ISearchOptions options)
            {
                // Both checks are needed because FindString is called through SyvonixVistaCtrl.
                if (_context == null || _context.SyvonixVistaCtrl == null)
                {
                    LastException = new Exception("The context or the SyvonixVistaCtrl is null");
                    return null;
                }


                // A packageId of -1 means no package filter and no package is loaded;
                // questionClassId and nLocationLevel go to FindString unchanged when no key
                // supplies them.
                int packageId = -1, nLocationLevel = 0;
                int questionClassId = -1;
                bool onlySelectMatchingResponses = false;
                // Any CustomOptions that is not a Hashtable, including null, leaves every default
                // above in place.
                var hashTable = (options.CustomOptions as Hashtable);
                
                if (hashTable != null)
                {
                    if (hashTable.ContainsKey(KEY_PACKAGE_ID))
                    {
                        packageId = (int)hashTable[KEY_PACKAGE_ID];
                    }
                    if (hashTable.ContainsKey(KEY_LOCATION_LEVEL))
                    {
                        nLocationLevel = (int)hashTable[KEY_LOCATION_LEVEL];
                    }
                    if (hashTable.ContainsKey(KEY_ONLY_SELECT_MATCHING_RESPONSES))
                    {
                        onlySelectMatchingResponses = (bool)hashTable[KEY_ONLY_SELECT_MATCHING_RESPONSES];
                    }
                    if (hashTable.ContainsKey(KEY_QUESTION_CLASS))
                    {
                        questionClassId = (int)hashTable[KEY_QUESTION_CLASS];
                    }
                }

                // Created before the search so that a search with no hits still returns an empty
                // result set.
                var results = new SearchResults();

                object result;
                
                // FindString hands back its hits through the out parameter, which is read below as
                // an object array of question ids; the two literal -1 arguments are passed as they
                // stand.
                _context.SyvonixVistaCtrl.FindString(pattern, nLocationLevel, options.ExactMatch, options.CaseSensitive, -1, questionClassId, -1, out result);
                // No hits gives an empty, non-null result, which callers can tell apart from the
                // null returned on failure.
                if (result == null)
                {
                    return results;
                }

                // Each element is later unboxed with an int cast, so FindString must return boxed
                // ints.
                var ids = (object[])result;
                TalraRelPackage package = packageId != -1 ? SurveyPackageFactory.GetPackage(_context, packageId) : null;
                IQuestionCollection questionList = QuestionFactory.GetCollection(_context);
                for (int i = 0; i < ids.Length; i++)
                {
                    int qId = (int)ids[i];
                    // Each id gets a fresh question object; Id must be set before Refresh, which
                    // loads the question for that id.
                    IQuestion question = QuestionFactory.GetQuestion(_context);
                    question.Id = qId;
                    question.Refresh();

                    //Skip Hidden questions
                    if (package != null && package.IsQuestionHidden(question.Key)) continue;

                    // Only closed questions have their responses touched; other questions are
                    // added as found.
                    if (onlySelectMatchingResponses && question.IsClosed())
                    {
                        // Select responses
                        foreach (IResponse response in question.Responses)
                        {
                            var caption = response.Caption;
                            // The caption match is ordinal and always a substring test, whatever
                            // ExactMatch says; case follows CaseSensitive. Every response of a
                            // closed question is overwritten, so non-matching ones are deselected.
                            response.IsSelected = caption.IndexOf(pattern, options.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;
                        }
                    }
                    
                    ((IBasicList<IQuestion>)questionList).Add(question);

                    // Example: 23 ids with no hidden questions and a maximum of 10 give pages of
                    // 10 and 10 here, and the remaining 3 become the last page below. Skipped
                    // hidden questions do not count toward a page.
                    if (questionList.Count >= options.MaxResultsPerPage)
                    {
                        //
                        //  Create a page
                        //
                        ISearchResultPage page = new SearhResultPage();

                        // The whole collection becomes the single item of the page rather than one
                        // item per question.
                        page.Add(new SearchResultItem(questionList, SEARCH_ENGINE_AVS));
                        results.Add(page);

                        // A new collection is started so the finished page keeps its own
                        // questions.
                        questionList = QuestionFactory.GetCollection(_context);
                    }
                }

                // Holds the questions left over after the last full page; when the count divides
                // evenly, the list is empty and no extra page is added.
                if (questionList.Count > 0)
                {
                    //
                    //  Create a page
                    //
                    ISearchResultPage page = new SearhResultPage();

                    page.Add(new SearchResultItem(questionList, SEARCH_ENGINE_AVS));
                    results.Add(page);
                }

                return results;
            }

            //
            //  Private
            //

            #region Constructor

            public SurveyStructureSearchEngine(IContext context)
            {
                _context = context;
            }

            #endregion

            #region Constants

            /// <summary>
            /// The engine name recorded on every result item this engine creates.
            /// </summary>
            private readonly string SEARCH_ENGINE_AVS = "SyvonixVistaServer";

            #endregion

            #region Variables

            private readonly IContext _context;

            #endregion
        }

        /// <summary>
        /// Holds one search hit; all constructors route through Init and fill any fields they do
        /// not take with empty strings, and nothing changes the values afterwards.
        /// </summary>
        private class SearchResultItem : ISearchResultItem
        {
            //
            //  Public
            //

            #region ISearchResultItem Members

            public string Name
            {
                get { return m_strName; }
            }

            public string Description
            {
                get { return m_strDescription; }
            }

            public string Location
            {
                get { return m_strLocation; }
            }

            public string SearchEngine
            {
                get { return m_strSearchEngine; }
            }

            public object GetObject()
            {
                return m_oResult;
            }

            #endregion

            //
            //  Private
            //

            #region Constructor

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
                Init(Name, Description, string.Empty, Result, string.Empty);
            }

            public SearchResultItem(string Name, object Result)
            {
                Init(Name, string.Empty, string.Empty, Result, string.Empty);
            }

            public SearchResultItem(object Result)
            {
                Init(string.Empty, string.Empty, string.Empty, Result, string.Empty);
            }

            public SearchResultItem(object Result, string SearchEngine)
            {
                Init(string.Empty, string.Empty, string.Empty, Result, SearchEngine);
            }

            public SearchResultItem(string Name, object Result, string SearchEngine)
            {
                Init(Name, string.Empty, string.Empty, Result, SearchEngine);
            }

            public SearchResultItem(string Name, string Description, object Result, string SearchEngine)
            {
                Init(Name, Description, string.Empty, Result, SearchEngine);
            }

            /// <summary>
            /// The single place where fields are assigned; arguments are stored as given, so a null
            /// passed in stays null.
            /// </summary>
            private void Init(string Name, string Description, string Location,
                              object Result, string SearchEngine)
            {
                m_strName = Name;
                m_strDescription = Description;
                m_strLocation = Location;
                m_oResult = Result;
                m_strSearchEngine = SearchEngine;
            }

            #endregion

            #region Variables

            /// <summary>
            /// These initial values are always replaced by Init, because every constructor calls
            /// it.
            /// </summary>
            private string m_strName = string.Empty;
            private string m_strDescription = string.Empty;
            private string m_strLocation = string.Empty;
            private string m_strSearchEngine = string.Empty;
            private object m_oResult = null;

            #endregion
        }
    }
}
