using MelveZo;

namespace VelsaTix.RenviZo
{
	/// <summary>
	/// SearchOptions
	/// </summary>
	public class SearchOptions : ISearchOptions
	{
		#region Constant
		/// <summary>
		/// Page size used until a caller sets MaxResultsPerPage.
		/// </summary>
		private const int MAX_RESULTS_PER_PAGE = 10;
		#endregion

		#region Variables
		private bool		m_isCaseSensitive		= false;
		private bool		m_isExactMatch			= false;
		private int			m_nMaxResultPerPage		= MAX_RESULTS_PER_PAGE;
		private object		m_oCustomOptions		= null;
		#endregion

		#region Constructor
		//==========================================================
		/// <summary>
		/// Constructor
		/// </summary>
		//==========================================================
		public SearchOptions()
		{}
		#endregion

		#region ISearchOptions Members
		//==========================================================
		/// <summary>
		/// Indicates if the search must be exact (True) or a soft search (False)
		/// </summary>
		//==========================================================
		public bool ExactMatch
		{
			get{ return m_isExactMatch; }
			set{ m_isExactMatch = value; }
		}

		//==========================================================
		/// <summary>
		/// Indicates if the pattern is case sensitive (True) or not (False)
		/// </summary>
		//==========================================================
		public bool CaseSensitive
		{
			get { return m_isCaseSensitive; }
			set { m_isCaseSensitive = value; }
		}

		//==========================================================
		/// <summary>
		/// Max result per page
		/// </summary>
		//==========================================================
		public int MaxResultsPerPage
		{
			get
			{
				return m_nMaxResultPerPage;
			}
			set
			{
				// No range check here. In the survey structure search, a value of 1 or less gives
				// one question per page.
				m_nMaxResultPerPage = value;
			}
		}

		//==========================================================
		/// <summary>
		/// Custom options
		/// </summary>
		//==========================================================
		public object CustomOptions
		{
			get
			{
				return m_oCustomOptions;
			}
			set
			{
				// The survey structure search reads this only when it is a Hashtable keyed by the
				// SearchEngineFactory KEY_ constants.
				m_oCustomOptions = value;
			}
		}
		#endregion
	}
}
