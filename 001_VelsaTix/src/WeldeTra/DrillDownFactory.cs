/*
 * Loads drill-down themes and links from a database and returns them as interface-typed objects
 * through static factory methods. Each factory call builds a private class whose constructor gets
 * a query object from HierarchicalLevelFactory.GetQuery, runs SQL and fills itself from the data
 * reader. If no query object or reader is available, a collection stays empty and a single object
 * keeps empty strings and false. Link collections are built from two result sets: links matched
 * directly on the question shortcut, then links tied to a level whose question shortcut matches.
 * Key values pass through TelneNo.Query.FormatString before being placed inside quoted SQL
 * literals.
 */
using System.Data;
using System.Web;

using MelveZo;

namespace WeldeTra
{
    public sealed class DrillDownFactory
    {
        /// <summary>
        /// Returns the collection of drill-down themes
        /// </summary>
        /// <returns>Collection of drill-down themes</returns>
        public static IDrillDownThemeColllection GetThemeCollection()
        {
            // Every call constructs a new collection and runs the query again.
            return new DrillDownThemeCollection();
        }

        /// <summary>
        /// Returns a collection of links defined for given question
        /// </summary>
        /// <param name="Shortcut">Question shortcut you want link</param>
        /// <returns>Collection of links</returns>
        public static IDrillDownLinkCollection GetLinks(string Shortcut)
        {
            // Passes string.Empty as the entry code, so neither of the two link queries is
            // narrowed by an entry code.
            return new DrillDownLinkCollection(Shortcut);
        }

        /// <summary>
        /// Returns a collection of links defined for given question
        /// </summary>
        /// <param name="Shortcut">Question shortcut you want link</param>
        /// <param name="EntryCode">Answer entry code you want link</param>
        /// <returns>Collection of links</returns>
        public static IDrillDownLinkCollection GetLinks(string Shortcut, string EntryCode)
        {
            // An empty EntryCode gives the same result as the one-argument overload; any other
            // value narrows both the direct and the level-based link queries.
            return new DrillDownLinkCollection(Shortcut, EntryCode);
        }

        /// <summary>
        /// Gets link from link key
        /// </summary>
        /// <param name="DrillKey">Unique drill-dwon link key</param>
        /// <returns>Drill-down link object</returns>
        public static IDrillDownLink GetLink(string DrillKey)
        {
            // When no row has this key the returned link is not null; it keeps empty strings and
            // IsDrillUp false.
            return new DrillDownLink(DrillKey);
        }

        private class DrillDownThemeCollection : BasicListBase<IDrillDownTheme>, IDrillDownThemeColllection
        {

            #region Public Methods

            public DrillDownThemeCollection()
            {
                TelneNo.Query MyQuery = HierarchicalLevelFactory.GetQuery();

                // Without a query object the collection is returned empty instead of failing.
                if (MyQuery == null)
                    return;

                // No filter on isDeleted, so deleted themes are included in name order and callers
                // must check IsDeleted themselves.
                string strQuery = "SELECT * FROM DrillTheme ORDER BY [Name]";
                IDataReader Reader = MyQuery.GetReader(strQuery);
                if (Reader == null)
                    return;

                while (Reader.Read())
                {
                    this.Add(new DrillDownTheme(Reader));
                }
                Reader.Close();
            }
            #endregion
        }

        /// <summary>
        /// Class use to store a drill-down theme
        /// </summary>
        private class DrillDownTheme : IDrillDownTheme
        {

            #region Private Variables

            private string m_strKey = string.Empty;
            private string m_strName = string.Empty;
            private string m_strDescription = string.Empty;
            private bool m_isDeleted = false;
            private string m_strIconUrl = string.Empty;

            #endregion

            #region Constructor

            public DrillDownTheme(string Key)
            {
                TelneNo.Query MyQuery = HierarchicalLevelFactory.GetQuery();

                if (MyQuery == null)
                    return;

                // The key goes through FormatString before it is enclosed in quotes in the SQL
                // text.
                string QueryString = "SELECT * FROM DrillTheme WHERE DrillThemeKey='"
                                        + TelneNo.Query.FormatString(Key) + "'";
                IDataReader Reader = MyQuery.GetReader(QueryString);
                if (Reader == null)
                    return;

                // Only the first matching row is read; with no match the fields keep their empty
                // defaults.
                if (Reader.Read())
                {
                    Init(Reader);
                }
                Reader.Close();
            }

            public DrillDownTheme(IDataReader Reader)
            {
                Init(Reader);
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Shared by both constructors; it reads columns by name from the reader's current row,
            /// so the reader must already be positioned on a row.
            /// </summary>
            private void Init(IDataReader Reader)
            {
                m_strKey = Reader["DrillThemeKey"].ToString();
                m_strName = Reader["Name"].ToString();
                m_strDescription = Reader["Description"].ToString();
                m_strIconUrl = Reader["IconUrl"].ToString();
                // The value is cast straight to bool, so a database null in isDeleted makes the
                // cast throw InvalidCastException.
                m_isDeleted = (bool)Reader["isDeleted"];
            }
            #endregion

            #region IDrillDownTheme Members

            public string Key
            {
                get { return m_strKey; }
            }

            public string Name
            {
                get { return m_strName; }
            }

            public string Description
            {
                get { return m_strDescription; }
            }



            public bool IsDeleted
            {
                get { return m_isDeleted; }
            }

            public string IconUrl
            {
                get
                {
                    return m_strIconUrl;
                }
            }
            #endregion
        }

        private class DrillDownLinkCollection : BasicListBase<IDrillDownLink>, IDrillDownLinkCollection
        {
            #region Private Variables

            /// <summary>
            /// Kept in a field so Init(string) can reuse the query object; it is set before any
            /// query runs.
            /// </summary>
            private TelneNo.Query m_MyQuery;

            #endregion

            #region Constructor
            public DrillDownLinkCollection(string Shortcut)
            {
                Init(Shortcut, string.Empty);
            }

            public DrillDownLinkCollection(string Shortcut, string EntryCode)
            {
                Init(Shortcut, EntryCode);
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Runs two queries in turn and appends both result sets to this list. Nothing removes
            /// a row that satisfies both queries, so such a link is added twice.
            /// </summary>
            private void Init(string Shortcut, string EntryCode)
            {

                m_MyQuery = HierarchicalLevelFactory.GetQuery();
                // Returning here skips both queries, which also keeps Init(string) from using a
                // null m_MyQuery.
                if (m_MyQuery == null)
                    return;

                string strAnwserQuery = string.Empty;



                // For an entry code that FormatString leaves unchanged, such as A1, this builds "
                // AND ((DrillLink.EntryCode)='A1')", which fills placeholder {1} below.
                if (EntryCode != string.Empty)
                {
                    strAnwserQuery = " AND ((DrillLink.EntryCode)='"
                                     + TelneNo.Query.FormatString(EntryCode) + "')";
                }

                // {0} takes the shortcut and {1} the optional entry-code clause; the inner join
                // with DrillTheme drops links whose theme is marked deleted.
                string strQuery = @"SELECT DrillLink.*
                                    FROM DrillLink INNER JOIN DrillTheme ON DrillLink.DrillThemeKey = DrillTheme.DrillThemeKey
                                    WHERE (((DrillLink.Shortcut)='{0}') {1} AND ((DrillTheme.IsDeleted)=0));";

                this.Init(string.Format(strQuery,
                                        TelneNo.Query.FormatString(Shortcut),
                                        strAnwserQuery));


                // An empty clause means no entry code was given, so the level-based query is
                // chosen without the Hierarchy join.
                if (strAnwserQuery == string.Empty)
                {
                    // Finds links attached to any level whose QuestionShortcut equals the
                    // shortcut, rather than links carrying the shortcut themselves.
                    strQuery = @"SELECT DrillLink.*
                                    FROM (DrillLink INNER JOIN [Level] ON DrillLink.LevelKey = Level.LevelKey) INNER JOIN DrillTheme ON DrillLink.DrillThemeKey = DrillTheme.DrillThemeKey
                                    WHERE (((Level.QuestionShortcut)='{0}') AND ((DrillTheme.IsDeleted)=0));";
                }
                else
                {
                    // With an entry code, the level must also have a Hierarchy row whose Key
                    // equals that code; the code is concatenated directly, so only {0} remains to
                    // fill.
                    strQuery = @"SELECT DrillLink.*
                                FROM ((DrillLink INNER JOIN [Level] ON DrillLink.LevelKey = Level.LevelKey) INNER JOIN DrillTheme ON DrillLink.DrillThemeKey = DrillTheme.DrillThemeKey) INNER JOIN Hierarchy ON Level.LevelKey = Hierarchy.LevelKey
                                WHERE (((Level.QuestionShortcut)='{0}') AND ((DrillTheme.IsDeleted)=0) AND ((Hierarchy.Key)='"
                                    + TelneNo.Query.FormatString(EntryCode)
                                    + "'));";
                }

                // Only {0} is filled here; the entry code, if any, is already in the query text.
                this.Init(string.Format(strQuery,
                                        TelneNo.Query.FormatString(Shortcut)));
            }

            /// <summary>
            /// Adds rows to the existing list without clearing it, which is what lets the two
            /// queries accumulate.
            /// </summary>
            private void Init(string SQLQuery)
            {
                IDataReader Reader = m_MyQuery.GetReader(SQLQuery);
                if (Reader == null)
                    return;

                while (Reader.Read())
                {
                    this.Add(new DrillDownLink(Reader));
                }
                Reader.Close();
            }
            #endregion
        }

        /// <summary>
        /// Class use to store a drill-down link
        /// </summary>
        private class DrillDownLink : IDrillDownLink
        {

            #region Private Variables

            private string m_strKey = string.Empty;
            private string m_strThemeKey = string.Empty;
            private string m_strDescription = string.Empty;
            private string m_strLevelKey = string.Empty;
            private bool m_isDrillUp = false;
            private string m_strShortcut = string.Empty;
            private string m_strEntryCode = string.Empty;
            private string m_strTargetDefinition = string.Empty;

            #endregion

            #region Constructor

            /// <summary>
            /// The SQL text is built before the null check, but no query runs unless a query object
            /// exists.
            /// </summary>
            public DrillDownLink(string DrillKey)
            {
                string strQuery = "SELECT * FROM DrillLink WHERE DrillLinkKey='"
                                        + TelneNo.Query.FormatString(DrillKey) + "'";
                TelneNo.Query MyQuery = HierarchicalLevelFactory.GetQuery();
                if (MyQuery == null)
                    return;

                IDataReader Reader = MyQuery.GetReader(strQuery);
                if (Reader == null)
                    return;

                if (Reader.Read())
                {
                    Init(Reader);
                }
                Reader.Close();
            }

            public DrillDownLink(IDataReader Reader)
            {
                Init(Reader);
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Reads the current row by column name; the Target column feeds TargetDefinition.
            /// </summary>
            private void Init(IDataReader Reader)
            {
                m_strKey = Reader["DrillLinkKey"].ToString();
                m_strThemeKey = Reader["DrillThemeKey"].ToString();
                m_strDescription = Reader["Description"].ToString();
                m_strLevelKey = Reader["LevelKey"].ToString();
                // Cast directly to bool, so a database null in IsDrillUp makes the cast throw
                // InvalidCastException.
                m_isDrillUp = (bool)Reader["IsDrillUp"];
                m_strShortcut = Reader["Shortcut"].ToString();
                m_strEntryCode = Reader["EntryCode"].ToString();
                m_strTargetDefinition = Reader["Target"].ToString();
            }
            #endregion

            #region IDrillDownLink Members

            public string Key
            {
                get { return m_strKey; }
            }

            public string DrillDownThemeKey
            {
                get { return m_strThemeKey; }
            }

            public string LevelKey
            {
                get { return m_strLevelKey; }
            }

            /// <summary>
            /// Returns the value read from the Shortcut column.
            /// </summary>
            public string Shorcut
            {
                get { return m_strShortcut; }
            }

            public string EntryCode
            {
                get { return m_strEntryCode; }
            }

            public string TargetDefinition
            {
                get { return m_strTargetDefinition; }
            }

            public string Description
            {
                get { return m_strDescription; }
            }

            public bool IsDrillUp
            {
                get { return m_isDrillUp; }
            }
            #endregion
        }
    }
}
