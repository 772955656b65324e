/*
 * Searches a survey's structure for questions that match a text pattern. The factory returns an
 * engine bound to one survey id. Search asks that survey's analysis control for matching question
 * ids and loads each question. It can skip questions hidden in a package and mark the responses
 * whose captions contain the pattern. Questions are grouped into pages of at most
 * MaxResultsPerPage; each page holds a single item whose object is the question collection.
 * Failures return null and set LastException. SearchOptions carries the flags, and extra settings
 * travel in a Hashtable under the public key constants.
 */
using System;
using System.Collections;
using MelveZo;

using WeldeTra;

namespace RenviZo
{
    public sealed class SearchEngineFactory
    {
        /// <summary>
        /// Keys for the Hashtable in ISearchOptions.CustomOptions. Search unboxes their values as
        /// int, int, bool and int, so a value of another type throws an InvalidCastException.
        /// </summary>
        public const string KEY_LOCATION_LEVEL = "LocationKey";
        public const string KEY_PACKAGE_ID = "PackageId";
        public const string KEY_ONLY_SELECT_MATCHING_RESPONSES = "SelectMatchingResponses";
        public const string KEY_QUESTION_CLASS = "QuestionClassId";

        #region SearchEngineBase
        /// <summary>
        /// Shared base that stores the last error for the private engines.
        /// </summary>
        private abstract class SearchEngineBase : RenviZo.ISearchEngine
        {
            protected Exception m_MyLastException;

            #region ISearchEngine Membres
            public abstract ISearchResults Search(string Pattern, ISearchOptions Options);
            #endregion

            #region IExceptionnable Membres

            public Exception LastException
            {
                get { return m_MyLastException; }
            } 

            #endregion
        }

        #endregion

        #region Objets Search
        private class SearchResults : BasicListBase<ISearchResultPage>,ISearchResults
        {
            public SearchResults()
            {
            }
        }

        private class SearhResultPage : BasicListBase<ISearchResultItem>, ISearchResultPage
        {
            public SearhResultPage()
            {
            }
        }

        /// <summary>
        /// Every constructor goes through Init, and any text not given becomes an empty string
        /// rather than null.
        /// </summary>
        private class SearchResultItem : ISearchResultItem
        {
            string m_strName = string.Empty;
            string m_strDescription = string.Empty;
            string m_strLocation = string.Empty;
            object m_oResult;
            string m_strSearchEngine = string.Empty;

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
                Init(Name, string.Empty, string.Empty, Result,string.Empty);
            }

            public SearchResultItem(object Result)
            {
                Init(string.Empty, string.Empty, string.Empty, Result,string.Empty);
            }

            public SearchResultItem(object Result,string SearchEngine)
            {
                Init(string.Empty, string.Empty, string.Empty, Result, SearchEngine);
            }
            public SearchResultItem(string Name, object Result,string SearchEngine)
            {
                Init(Name, string.Empty, string.Empty, Result, SearchEngine);
            }

            public SearchResultItem(string Name, string Description, object Result, string SearchEngine)
            {
                Init(Name, Description, string.Empty, Result, SearchEngine);
            }

            private void Init(string Name, string Description, string Location, object Result, string SearchEngine)
            {
                m_strName = Name;
                m_strDescription = Description;
                m_strLocation = Location;
                m_oResult = Result;
                m_strSearchEngine = SearchEngine;
            }


            #region ISearchResultItem Membres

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

            public object GetObject()
            {
                return m_oResult;
            }

            public string SearchEngine
            {
                get { return m_strSearchEngine; }
            } 
            #endregion
        }
        #endregion

        #region SurveyStructureSearchEngine
        private class SurveyStructureSearchEngine : SearchEngineBase 
        {
            /// <summary>
            /// A value of 0 means no survey; Search then refuses to run.
            /// </summary>
            private int m_nSurveyId;
            private const string SEARCH_ENGINE_AVS = "SyvonixVistaServer";

            public SurveyStructureSearchEngine(int SurveyId)
            {
                m_nSurveyId = SurveyId;
            }

            #region ISearchEngine Membres

            /// <summary>
            /// Defaults when an option is absent, or CustomOptions is not a Hashtable: package -1
            /// (no hidden-question filter), location level 0, question class -1, and no response
            /// marking.
            /// </summary>
            public override ISearchResults Search(string Pattern, ISearchOptions Options)
            {
                if (m_nSurveyId == 0)
                {
                    m_MyLastException = new Exception("The id of survey was not defined");
                    return null;
                }
                
                DorreVan.Analyse oAnalyse = AppContext.GetSyvonixVistaCtrl(m_nSurveyId);
                if (oAnalyse == null)
                {
                    m_MyLastException = new Exception("Cannot obtain the SyvonixVistaCtrl object");
                    return null; ;
                }

                int nPackageId = -1;
                int nLocationLevel = 0;
                int nQuestionClass = -1;

                bool bOnlySelectMatchingResponses = false;

                Hashtable aOptions = Options.CustomOptions as Hashtable;
                if (aOptions != null)
                {
                    if (aOptions.ContainsKey(KEY_PACKAGE_ID))
                    {
                        nPackageId = (int)aOptions[KEY_PACKAGE_ID];
                    }

                    if (aOptions.ContainsKey(KEY_LOCATION_LEVEL))
                    {
                        nLocationLevel = (int)aOptions[KEY_LOCATION_LEVEL];
                    }

                    if (aOptions.ContainsKey(KEY_ONLY_SELECT_MATCHING_RESPONSES))
                    {
                        bOnlySelectMatchingResponses = (bool)aOptions[KEY_ONLY_SELECT_MATCHING_RESPONSES];
                    }

                    if (aOptions.ContainsKey(KEY_QUESTION_CLASS))
                    {
                        nQuestionClass = (int)aOptions[KEY_QUESTION_CLASS];
                    }
                }


                ISearchResults Results = new SearchResults();
                object oQuestionIds = null;

                oAnalyse.FindString(
                    Pattern,
                    nLocationLevel,
                    Options.ExactMatch,
                    Options.CaseSensitive,
                    -1,
                    nQuestionClass,
                    -1,
                    out oQuestionIds
                    );

                // No ids means an empty result set rather than null.
                if (oQuestionIds == null)
                    return Results;

                // The ids arrive as an array of boxed ints.
                object[] oIds = (object[])oQuestionIds;
                // The package is loaded once, and only when a package id was supplied.
                TalraRelPackage Pack = nPackageId != -1 ? SurveyPackageFactory.GetPackage(nPackageId) : null;
                IQuestionCollection Questions = QuestionFactory.GetCollection();
                for (int i = 0; i < oIds.Length; i++)
                {
                    int id = (int)oIds[i];
                    IQuestion objQuestion = QuestionFactory.GetQuestion();
                    objQuestion.Id = id;
                    // Each question is loaded from storage by its id before it is filtered or
                    // marked.
                    objQuestion.Refresh();

                    if (Pack != null)
                    {
                        if (Pack.IsQuestionHidden(objQuestion.Key))
                            continue;
                    }

                    // Responses are marked only on closed questions and only when the option asks
                    // for it. Every response is set, so earlier selections are overwritten.
                    if (bOnlySelectMatchingResponses && objQuestion.IsClosed())
                    {
                        for (int j = 0; j < objQuestion.Responses.Count; j++)
                        {
                            string strText = objQuestion.Responses[j].Caption;
                            // Marks responses whose caption contains the pattern, ignoring the
                            // exact-match option; case follows the case-sensitive option.
                            objQuestion.Responses[j].IsSelected = (strText.IndexOf(Pattern, Options.CaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) != -1);
                        }
                    }

                    Questions.Add(objQuestion);

                    // With MaxResultsPerPage 10 and 23 kept questions, the pages hold 10, 10 and 3
                    // questions. A limit of 0 or less puts each question on its own page, because
                    // the count is already 1 after the first add.
                    if (Questions.Count >= Options.MaxResultsPerPage)
                    {
                        ISearchResultPage Page = new SearhResultPage();
                        Page.Add(new SearchResultItem(Questions,SEARCH_ENGINE_AVS));
                        Results.Add(Page);
                        Questions = QuestionFactory.GetCollection();     
                    }
                }

                // The last, partial page is added only if it holds at least one question.
                if (Questions.Count > 0)
                {
                    ISearchResultPage Page = new SearhResultPage();
                    Page.Add(new SearchResultItem(Questions, SEARCH_ENGINE_AVS));
                    Results.Add(Page);
                }

                return Results;
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// The id is not checked here; an id of 0 is reported only when Search is called.
        /// </summary>
        [CLSCompliant(false)]
        public static ISearchEngine GetSurveyStructureSearch(int SurveyId)
        {
            return new SurveyStructureSearchEngine(SurveyId);
        }
    }
}
namespace RenviZo
{
    /// <summary>
    /// Plain holder for search settings. Defaults are not exact, not case-sensitive, 10 results per
    /// page, and no custom options.
    /// </summary>
    public class SearchOptions : ISearchOptions
    {
        bool m_isCaseSensitive;
        bool m_isExactMatch;
        object m_oCustomOptions;

        private const int MAX_RESULTS_PER_PAGE = 10;
        int m_nMaxResultPerPage = MAX_RESULTS_PER_PAGE;

        public SearchOptions()
        {
        }


        #region ISearchOptions Membres

        public bool ExactMatch
        {
            get
            {
                return m_isExactMatch;
            }
            set
            {
                m_isExactMatch = value;
            }
        }

        public bool CaseSensitive
        {
            get
            {
                return m_isCaseSensitive;
            }
            set
            {
                m_isCaseSensitive = value;
            }
        }

        public int MaxResultsPerPage
        {
            get
            {
                return m_nMaxResultPerPage;
            }
            set
            {
                m_nMaxResultPerPage = value;
            }
        }

        /// <summary>
        /// The survey search reads this only when it is a Hashtable keyed by SearchEngineFactory's
        /// KEY_ constants.
        /// </summary>
        public object CustomOptions
        {
            get
            {
                return m_oCustomOptions ;
            }
            set
            {
                m_oCustomOptions = value;
            }
        }

        #endregion
    }
}
