/*
 * Builds and loads survey records kept in the AV_Surveys table and its related tables, and hands
 * them out behind the TalraRel family of interfaces. The static methods create private nested
 * types: Survey wraps one database row, SurveyCollection fills a list from a SQL query, and the
 * data-source, language, state and equivalence-map types each cover one related part. Loading goes
 * through QueryFactory readers. Saving a survey checks for a duplicate name, for a data source
 * and, on a new survey, for the license limit; it then picks a server, writes the row and notifies
 * servers through replicable commands. Much of the code reads AppContext for the current user, the
 * open survey and the per-survey control.
 */
namespace WeldeTra
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;

    using MelveZo;

    using TelneNo;

    using DalnoVia;

    using LorreLio;

    /// <summary>
    /// Static entry point. Every concrete type below is a private nested class, so callers only
    /// ever receive interface-typed objects.
    /// </summary>
    public sealed class SurveyFactory
    {
        /// <summary>
        /// Callback signatures whose sender is a TalraRelInverter. Error adds an integer code and
        /// ProgressChanged adds a percentage.
        /// </summary>
        public delegate void Start(TalraRelInverter sender);
        public delegate void Done(TalraRelInverter sender);
        public delegate void Error(TalraRelInverter sender, int errorCode);
        public delegate void ProgressChanged(TalraRelInverter sender, int percentageDone);
        public delegate void Reloading(TalraRelInverter sender);
        public delegate void Success(TalraRelInverter sender);

        /// <summary>
        /// Returns an unsaved survey with Id 0 and an empty data-source list. Save treats Id 0 as a
        /// new record, and AddDataSource queues sources on it until that first Save.
        /// </summary>
        public static TalraRel GetSurvey()
        {
            return new Survey();
        }

        /// <summary>
        /// Loads with the AppContext shortcut turned on and returns null when no survey with that
        /// id could be loaded. Example: asking for 42 while survey 42 is open in AppContext returns
        /// that same open instance rather than a fresh read.
        /// </summary>
        public static TalraRel GetSurvey(int SurveyId)
        {
            TalraRel result = GetSurvey(SurveyId, true);
            if (result == null)
            {
                return null;
            }

            if (result.Id != SurveyId)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Retrieve a survey by its id.
        /// </summary>
        /// <param name="CompareWithContext">If the survey id is loaded in the Application context, return the already 
        /// loaded survey to save some loading time.</param>
        public static TalraRel GetSurvey(int SurveyId, bool CompareWithContext)
        {
            // When allowed, the survey already open in AppContext is reused if its Id matches.
            // This skips both the row read and the data-source query.
            if (CompareWithContext)
            {
                TalraRel lSurvey = AppContext.GetSurvey();
                if (lSurvey != null)
                {
                    if (lSurvey.Id == SurveyId)
                    {
                        return lSurvey;
                    }
                }
            }

            // A full load, with fastLoad false, also reads the survey's data sources. A loaded Id
            // that differs from the requested one is treated as not found and gives null.
            TalraRel result = new Survey(SurveyId, false);
            if (result.Id != SurveyId)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Wraps a row that was already read. With FastLoad false the constructor also queries the
        /// survey's data sources. With true it skips that query, and the DataSource getter or Save
        /// loads them on first use.
        /// </summary>
        public static TalraRel GetSurvey(DbObjectComposite DbObject)
        {
            return new Survey(DbObject, false);
        }

        public static TalraRel GetSurvey(DbObjectComposite DbObject, bool FastLoad)
        {
            return new Survey(DbObject, FastLoad);
        }

        /// <summary>
        /// Scans the collection visible to the current user, which is the one the parameterless
        /// GetCollection builds. Names are compared with C# string equality, which is ordinal and
        /// case-sensitive, so "Wave1" does not match "wave1". Returns the first match, or null if
        /// none matches.
        /// </summary>
        public static TalraRel GetSurveyByName(string Name)
        {
            TalraRelCollection Surveys = GetCollection();
            IEnumerator<TalraRel> surveyEnum = Surveys.GetEnumerator();
            while (surveyEnum.MoveNext())
            {
                if (surveyEnum.Current.Name == Name)
                {
                    return surveyEnum.Current;
                }
            }
            return null;
        }

        #region Collection members

        /// <summary>
        /// Surveys reached through AV_GroupSurveyPackages for the group of the given user. Offline
        /// surveys are hidden when the user's right hides Administration.
        /// </summary>
        public static TalraRelCollection GetCollection(User MyUser)
        {
            return new SurveyCollection(MyUser);
        }

        /// <summary>
        /// Surveys packaged for the given group, limited to package rows whose UserId is 0.
        /// </summary>
        public static TalraRelCollection GetCollection(Group MyGroup)
        {
            return new SurveyCollection(MyGroup);
        }

        public static TalraRelCollection GetCollection()
        {
            return new SurveyCollection();
        }

        /// <summary>
        /// The SQL is built here and passed straight to the collection. No visibility rule for the
        /// current user applies; only the server id and the deleted flag filter the rows.
        /// </summary>
        public static TalraRelCollection GetCollectionFromServer(int ServerId)
        {
            string lSQLQuery =
                $"SELECT * FROM AV_Surveys WHERE ServerId={ServerId} and isDeleted=0 ORDER BY Name";
            return new SurveyCollection(lSQLQuery);
        }

        /// <summary>
        /// A list filled once, when it is constructed, from a SQL query. Each row becomes a
        /// fast-loaded Survey, so no per-row data-source query runs while the list is built.
        /// </summary>
        private sealed class SurveyCollection : BasicListBase<TalraRel>, TalraRelCollection
        {
            public SurveyCollection()
            {
                // Right id 1 sees every survey. Any other right reads its level from its
                // "SurveysOfGroup" administration entry, and a hidden entry narrows the level to
                // the user's own group. Example: an entry with Level 3 and Visible false ends as
                // HisGroupOnly.
                var loUser = AppContext.GetUser();
                eSurveysLevel SurveyVisibleLevel = eSurveysLevel.AllSurveys;
                if (loUser.RightId != 1)
                {
                    Right MyRight = new Right(loUser.RightId);
                    // The stored number is cast directly to eSurveysLevel. Numbers other than 2, 3
                    // or 4 reach the default branch of GetSQLQueryOfAdmin, which returns an empty
                    // string.
                    SurveyVisibleLevel = (eSurveysLevel)MyRight.Administration["SurveysOfGroup"].Level;
                    if (!MyRight.Administration["SurveysOfGroup"].Visible)
                    {
                        SurveyVisibleLevel = eSurveysLevel.HisGroupOnly;
                    }
                }
                string lSql = GetSQLQueryOfAdmin(SurveyVisibleLevel);
                Init(lSql);
            }

            public SurveyCollection(User MyUser)
            {
                Right MyRight = new Right(MyUser.RightId);
                string lAddFilter = string.Empty;
                // A user whose right hides the "Administration" entry sees only surveys with
                // IsOffLine=0. Other users also see offline ones.
                if (!MyRight.Administration["Administration"].Visible)
                {
                    lAddFilter = " AND IsOffLine=0";
                }
                // Membership follows the user's GroupId through AV_Users. Unlike the group
                // overload, the package rows are not filtered on their UserId column here.
                string lSQLQuery = "SELECT AV_Surveys.* FROM (AV_Surveys INNER JOIN AV_GroupSurveyPackages ON " +
                                   "AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId) INNER JOIN AV_Users ON AV_GroupSurveyPackages.GroupId = AV_Users.GroupId " +
                                   $"WHERE AV_Users.UserId={MyUser.Id} AND AV_Surveys.isDeleted=0{lAddFilter} ORDER BY AV_Surveys.Name";
                Init(lSQLQuery);
            }

            public SurveyCollection(Group MyGroup)
            {
                // Only package rows whose UserId is 0 are counted. Deleted surveys are left out,
                // and the list is ordered by survey name.
                string lSQLQuery =
                    $"SELECT AV_Surveys.* FROM AV_Surveys INNER JOIN AV_GroupSurveyPackages ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId " +
                    $"WHERE AV_GroupSurveyPackages.GroupId={MyGroup.Id} AND AV_GroupSurveyPackages.UserId=0 AND AV_Surveys.isDeleted=0 " +
                    $"ORDER BY AV_Surveys.Name";
                Init(lSQLQuery);
            }

            public SurveyCollection(string SQLQuery)
            {
                Init(SQLQuery);
            }

            /// <summary>
            /// Reads the AV_Surveys schema once and reuses it for every row. Each row is wrapped in
            /// a DbObjectComposite keyed on SurveyId, with Name as its name field, and is added as
            /// a fast-loaded Survey. The reader is closed once the loop ends.
            /// </summary>
            private void Init(string SQLQuery)
            {
                Query MyQuery = QueryFactory.GetQuery();
                DataTable SchemaTable = MyQuery.GetSchemaTable("AV_Surveys");
                IDataReader lReader = MyQuery.GetReader(SQLQuery);
                while (lReader.Read())
                {
                    DbObjectComposite lDbObject = new DbObjectComposite("AV_Surveys", "SurveyId", "Name", SchemaTable, lReader);
                    Add(new Survey(lDbObject, true));
                }
                lReader.Close();
            }

            /// <summary>
            /// Maps a visibility level to SQL. AllSurveys gives every non-deleted survey.
            /// HisGroupOnly gives the current user's group packages with UserId=0. ManagedGroup
            /// combines three id subqueries. Any other value gives an empty string.
            /// </summary>
            private string GetSQLQueryOfAdmin(eSurveysLevel VisibleLevel)
            {
                switch (VisibleLevel)
                {
                    case eSurveysLevel.AllSurveys:
                        return "Select * from AV_Surveys where isDeleted=0 order by [Name]";
                    case eSurveysLevel.HisGroupOnly:
                        return "SELECT AV_Surveys.* FROM AV_Surveys INNER JOIN (AV_Users INNER JOIN AV_GroupSurveyPackages ON AV_Users.GroupId = " +
                               $"AV_GroupSurveyPackages.GroupId) ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId WHERE AV_Users.UserId=" +
                               $"{AppContext.GetUserId()} AND AV_GroupSurveyPackages.UserId=0 AND AV_Surveys.isDeleted=0 ORDER BY AV_Surveys.Name";
                    case eSurveysLevel.ManagedGroup:
                        #region Sql of managed group

                        // Surveys in packages of groups the current user administers, found
                        // through AV_Users_Admin rows with itemType 2 joined to AV_Groups. Deleted
                        // surveys and deleted groups are dropped by the HAVING clause.
                        string SurveyOfManagedGroups =
                            @"SELECT AV_GroupSurveyPackages.SurveyId
                                                                FROM AV_Surveys INNER JOIN ((AV_Users_Admin INNER JOIN AV_Groups ON AV_Users_Admin.itemId = AV_Groups.GroupId) INNER JOIN AV_GroupSurveyPackages ON AV_Groups.GroupId = AV_GroupSurveyPackages.GroupId) ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId
                                                                GROUP BY AV_GroupSurveyPackages.SurveyId, AV_Users_Admin.UserId, AV_Users_Admin.itemType, AV_Surveys.isDeleted, AV_Groups.isDeleted
                                                                HAVING (((AV_Users_Admin.UserId)=" + AppContext.GetUserId() + @") AND ((AV_Users_Admin.itemType)=2) AND ((AV_Surveys.isDeleted)=0) AND ((AV_Groups.isDeleted)=0))";
                        // The same idea one level up. AV_Users_Admin rows with itemType 3 are
                        // joined to AV_Companies, and every non-deleted group of such a
                        // non-deleted company adds its surveys.
                        string SurveyOfManagedCompanies =
                            @"SELECT AV_GroupSurveyPackages.SurveyId
                                                                FROM AV_Users_Admin INNER JOIN (AV_Companies INNER JOIN (AV_Surveys INNER JOIN (AV_Groups INNER JOIN AV_GroupSurveyPackages ON AV_Groups.GroupId = AV_GroupSurveyPackages.GroupId) ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId) ON AV_Companies.CompanyId = AV_Groups.CompanyId) ON AV_Users_Admin.itemId = AV_Companies.CompanyId
                                                                GROUP BY AV_GroupSurveyPackages.SurveyId, AV_Users_Admin.UserId, AV_Users_Admin.itemType, AV_Surveys.isDeleted, AV_Groups.isDeleted, AV_Companies.isDeleted
                                                                HAVING (((AV_Users_Admin.UserId)=" + AppContext.GetUserId() + @") AND ((AV_Users_Admin.itemType)=3) AND ((AV_Surveys.isDeleted)=0) AND ((AV_Groups.isDeleted)=0) AND ((AV_Companies.isDeleted)=0))";
                        // Surveys in the current user's own group packages. The package rows are
                        // not filtered on UserId here, unlike the HisGroupOnly query.
                        string SurveyOfHisGroup =
                            @"SELECT AV_Surveys.SurveyId
                                                                 FROM AV_Surveys INNER JOIN (AV_Users INNER JOIN AV_GroupSurveyPackages ON AV_Users.GroupId = AV_GroupSurveyPackages.GroupId) ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId
                                                                 GROUP BY AV_Surveys.SurveyId, AV_Users.UserId, AV_Surveys.isDeleted
                                                                 HAVING (((AV_Users.UserId)=" + AppContext.GetUserId() + @") AND ((AV_Surveys.isDeleted)=0))";

                        // Each subquery is LEFT JOINed on SurveyId, and a survey is kept when any
                        // one of the three matched, which works as a union of the three sets. In
                        // every subquery the HAVING clause pins each grouped column other than
                        // SurveyId to one value, so each returns at most one row per survey and
                        // the joins do not duplicate survey rows. Example: a survey reached only
                        // through a managed company has nulls from the other two joins and still
                        // passes the OR.
                        return $@"SELECT AV_Surveys.* FROM ((AV_Surveys LEFT JOIN ({SurveyOfHisGroup})AS SurveyOfHisGroup ON AV_Surveys.SurveyId=SurveyOfHisGroup.SurveyId) LEFT JOIN ({SurveyOfManagedCompanies}) AS SurveyOfManagedCompanies ON AV_Surveys.SurveyId=SurveyOfManagedCompanies.SurveyId) LEFT JOIN ({SurveyOfManagedGroups}) AS  SurveyOfManagedGroups ON AV_Surveys.SurveyId=SurveyOfManagedGroups.SurveyId WHERE (((SurveyOfHisGroup.SurveyId) Is Not Null)) OR (((SurveyOfManagedGroups.SurveyId) Is Not Null)) OR (((SurveyOfManagedCompanies.SurveyId) Is Not Null)) ORDER BY AV_Surveys.Name";
                        #endregion
                    default:
                        return string.Empty;
                }
            }

            #region "IJSONTransformable implemented"

            /// <summary>
            /// The numbers match the Level values read from a right. A larger value gives a wider
            /// set: 4 is every survey, 3 is the own group plus managed groups and companies, and 2
            /// is the own group only.
            /// </summary>
            private enum eSurveysLevel
            {
                AllSurveys = 4,
                ManagedGroup = 3,
                HisGroupOnly = 2
            }

            /// <summary>
            /// Appends each survey's JSON in list order. With verbose set, each survey also adds
            /// its language list, which loads that survey's languages.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                JSONBuilder lBuilder = new JSONBuilder();

                foreach (TalraRel lSurvey in this)
                {
                    lBuilder.Append(lSurvey.ToJSON(verbose));
                }

                return lBuilder.ToString();
            }

            public string ToJSON()
            {
                return this.ToJSON(false);
            }

            /// <summary>
            /// Passes the user on to each survey. Survey.ToJSON(User) returns the verbose form.
            /// </summary>
            public string ToJSON(User user)
            {
                JSONBuilder lBuilder = new JSONBuilder();

                foreach (TalraRel lSurvey in this)
                {
                    lBuilder.Append(lSurvey.ToJSON(user));
                }

                return lBuilder.ToString();
            }

            #endregion
        }
        #endregion

        #region Languages

        /// <summary>
        /// Languages are read from the given control. Those listed in AV_Survey_RemovedLanguages
        /// for this survey are then marked not visible.
        /// </summary>
        [CLSCompliant(false)]
        public static TalraRelLanguageCollection GetLanguages(DorreVan.Analyse SyvonixVistaCtrl, TalraRel Survey)
        {
            return new SurveyLanguageCollection(SyvonixVistaCtrl, Survey);
        }

        /// <summary>
        /// Builds a new visible language object on each call. It is not read from any control or
        /// table.
        /// </summary>
        public static TalraRelLanguage GetDefaultLanguage()
        {
            return new SurveyLanguage(-9999, "Default", "DEF");
        }
        #endregion

        #region GetEquivalenceMap
        /// <summary>
        /// Pairs items of two surveys that have equal names. The pairing is computed once, in the
        /// constructor.
        /// </summary>
        [CLSCompliant(false)]
        public static TalraRelsEquivalenceMap GetEquivalenceMap(TalraRel Source, TalraRel Target)
        {
            return new SurveyEquivalenceMap(Source, Target);
        }

        /// <summary>
        /// Maps the ids of calculated questions, sub-populations and weightings in the source
        /// survey to the target survey's objects with the same name. Each kind has its own
        /// Hashtable, so the same integer id can be mapped separately for a sub-population and for
        /// a weighting.
        /// </summary>
        private class SurveyEquivalenceMap : TalraRelsEquivalenceMap
        {
            private TalraRel m_source;
            private TalraRel m_target;
            private Hashtable m_subPopMap = new Hashtable();
            private Hashtable m_calcMap = new Hashtable();
            private Hashtable m_weightMap = new Hashtable();
            /// <summary>
            /// Captured once at construction and passed to each factory, so both surveys' lists are
            /// the ones visible to that user.
            /// </summary>
            private User m_currentUser;

            public SurveyEquivalenceMap(TalraRel Source, TalraRel Target)
            {
                m_source = Source;
                m_target = Target;
                m_currentUser = AppContext.GetUser();

                // If either survey is null, all three maps stay empty, every Has call returns
                // false and every Get call returns null.
                if (m_source != null && m_target != null)
                {
                    CreateCalculatedQuestionsMap();
                    CreateSubPopulationsMap();
                    CreateWeightingsMap();
                }
            }

            #region helper methods
            /// <summary>
            /// Works in two passes. The first indexes source names to ids, keeping the first id
            /// when a name repeats. The second stores each target item whose name is known under
            /// that source id. Example: source "Men" with id 7 and target "Men" with id 31 map 7 to
            /// the target item 31. If two target items share a name, the later one replaces the
            /// earlier through Add.
            /// </summary>
            private void CreateSubPopulationsMap()
            {
                ISubPopulationCollection sourceSubPops = SubPopulationFactory.GetCollection(m_source.Id, m_currentUser);

                Hashtable sources = new Hashtable();
                foreach (ISubPopulation sp in sourceSubPops)
                {
                    // Hashtable.Add throws on a duplicate key, so this guard keeps only the first
                    // source item with a given name.
                    if (!sources.ContainsKey(sp.Name))
                    {
                        sources.Add(sp.Name, sp.Id);
                    }
                }

                ISubPopulationCollection targetSubPops = SubPopulationFactory.GetCollection(m_target.Id, m_currentUser);

                foreach (ISubPopulation sp in targetSubPops)
                {
                    if (sources.ContainsKey(sp.Name))
                    {
                        // The unboxing cast holds because only int ids are stored above. The
                        // overload of Add is picked by the static type of sp, so the item lands in
                        // the sub-population table.
                        this.Add(((int)sources[sp.Name]), sp);
                    }
                }
            }

            /// <summary>
            /// Same two-pass name matching as the sub-population map, with calculated questions
            /// read for each survey and stored in m_calcMap.
            /// </summary>
            private void CreateCalculatedQuestionsMap()
            {
                ICalculatedQuestionCollection sourceCalcQuest = CalculatedQuestionFactory.GetCollection(m_source.Id, m_currentUser);
                Hashtable sources = new Hashtable();
                foreach (ICalculatedQuestion cq in sourceCalcQuest)
                {
                    if (!sources.ContainsKey(cq.Name))
                    {
                        sources.Add(cq.Name, cq.Id);
                    }
                }

                ICalculatedQuestionCollection targetCalcQuest = CalculatedQuestionFactory.GetCollection(m_target.Id, m_currentUser);

                foreach (ICalculatedQuestion cq in targetCalcQuest)
                {
                    if (sources.ContainsKey(cq.Name))
                    {
                        this.Add(((int)sources[cq.Name]), cq);
                    }
                }
            }

            /// <summary>
            /// Same two-pass name matching, for weightings, stored in m_weightMap.
            /// </summary>
            private void CreateWeightingsMap()
            {
                IWeightingCollection sourceWeights = WeightingFactory.GetCollection(m_source.Id, m_currentUser);
                Hashtable sources = new Hashtable();
                foreach (IWeighting w in sourceWeights)
                {
                    if (!sources.ContainsKey(w.Name))
                    {
                        sources.Add(w.Name, w.Id);
                    }
                }

                IWeightingCollection targetWeights = WeightingFactory.GetCollection(m_target.Id, m_currentUser);

                foreach (IWeighting w in targetWeights)
                {
                    if (sources.ContainsKey(w.Name))
                    {
                        this.Add(((int)sources[w.Name]), w);
                    }
                }
            }
            #endregion

            #region TalraRelsEquivalenceMap Members

            public TalraRel Source
            {
                get
                {
                    return m_source;
                }
            }

            public TalraRel Target
            {
                get
                {
                    return m_target;
                }
            }

            /// <summary>
            /// Insert or replace: a second Add with the same source id replaces the earlier target
            /// instead of throwing.
            /// </summary>
            public void Add(int SourceSubPopulationId, ISubPopulation TargetSubPopulation)
            {
                if (this.m_subPopMap.ContainsKey(SourceSubPopulationId))
                {
                    this.m_subPopMap[SourceSubPopulationId] = TargetSubPopulation;
                }
                else
                {
                    this.m_subPopMap.Add(SourceSubPopulationId, TargetSubPopulation);
                }
            }

            public bool HasTargetSubPopulation(int SourceSubPopulationId)
            {
                return this.m_subPopMap.ContainsKey(SourceSubPopulationId);
            }

            /// <summary>
            /// Returns null for an unmapped id. The cast cannot fail, because only this overload of
            /// Add writes ISubPopulation values into m_subPopMap.
            /// </summary>
            public ISubPopulation GetTargetSubPopulation(int SourceSubPopulationId)
            {
                if (this.HasTargetSubPopulation(SourceSubPopulationId))
                {
                    return (ISubPopulation)this.m_subPopMap[SourceSubPopulationId];
                }

                return null;
            }

            /// <summary>
            /// Insert or replace, as for sub-populations, into m_calcMap.
            /// </summary>
            public void Add(int SourceCalculatedQuestionId, ICalculatedQuestion TargetCalcualtedQuestion)
            {
                if (this.m_calcMap.ContainsKey(SourceCalculatedQuestionId))
                {
                    this.m_calcMap[SourceCalculatedQuestionId] = TargetCalcualtedQuestion;
                }
                else
                {
                    this.m_calcMap.Add(SourceCalculatedQuestionId, TargetCalcualtedQuestion);
                }
            }

            public bool HasTargetCalculatedQuestion(int SourceCalcualatedQuestionId)
            {
                return this.m_calcMap.ContainsKey(SourceCalcualatedQuestionId);
            }

            /// <summary>
            /// Returns null for an unmapped id; only ICalculatedQuestion values are stored in this
            /// table.
            /// </summary>
            public ICalculatedQuestion GetTargetCalculatedQuestion(int SourceCalculatedQuestionId)
            {
                if (this.HasTargetCalculatedQuestion(SourceCalculatedQuestionId))
                {
                    return (ICalculatedQuestion)this.m_calcMap[SourceCalculatedQuestionId];
                }

                return null;
            }

            /// <summary>
            /// Insert or replace, as for sub-populations, into m_weightMap.
            /// </summary>
            public void Add(int SourceWeightingId, IWeighting TargetWeighting)
            {
                if (this.m_weightMap.ContainsKey(SourceWeightingId))
                {
                    this.m_weightMap[SourceWeightingId] = TargetWeighting;
                }
                else
                {
                    this.m_weightMap.Add(SourceWeightingId, TargetWeighting);
                }
            }

            public bool HasTargetWeighting(int SourceWeightingId)
            {
                return this.m_weightMap.ContainsKey(SourceWeightingId);
            }

            /// <summary>
            /// Returns null for an unmapped id; only IWeighting values are stored in this table.
            /// </summary>
            public IWeighting GetTargetWeighting(int SourceWeightingId)
            {
                if (this.HasTargetWeighting(SourceWeightingId))
                {
                    return (IWeighting)this.m_weightMap[SourceWeightingId];
                }

                return null;
            }

            #endregion
        }
        #endregion

        #region Survey helpers

        /// <summary>
        /// Passes the request to the replicable command from AppContext and returns that command's
        /// result.
        /// </summary>
        public static bool ReloadAllSurveys()
        {
            IAVSReplicableCommand lCmdQuery = AppContext.GetAVSReplicableCommand();
            return lCmdQuery.ReloadAllSurveys();
        }

        /// <summary>
        /// Builds a new list each call by querying AV_Survey_Categories for the survey, ordered by
        /// [Order].
        /// </summary>
        public static IBasicList<TalraRelDataSource> GetSurveyDataSources(int SurveyId)
        {
            return new SurveyDataSourceCollection(SurveyId);
        }

        /// <summary>
        /// Counts non-deleted survey rows. Returns 0 when the reader is null or yields no row. The
        /// value goes through ToString and Converter.ToInt before it is returned. Save compares
        /// this count with the license limit.
        /// </summary>
        public static int GetSurveyCount()
        {
            Query lQuery = QueryFactory.GetQuery();
            string lSql = "Select Count(SurveyId) As CountOfSurveys FROM AV_Surveys WHERE isDeleted=0";
            IDataReader lReader = lQuery.GetReader(lSql);
            if (lReader == null)
            {
                return 0;
            }

            int lCount = 0;
            if (lReader.Read())
            {
                lCount = MelveZo.Converter.ToInt(lReader["CountOfSurveys"].ToString());
            }
            lReader.Close();
            return lCount;
        }

        /// <summary>
        /// Removes the last four characters of the first data source's connection string and
        /// appends ".qhd". Example: "D:\data\wave1.qes" becomes "D:\data\wave1.qhd". The suffix is
        /// removed by length without checking it. The survey needs a data source, and a path
        /// shorter than four characters makes Remove throw.
        /// </summary>
        public static string GetHierarchyFilePath(TalraRel Survey)
        {
            string lPath = Survey.DataSource.ConnectionString;
            lPath = lPath.Remove(lPath.Length - ".qes".Length, ".qes".Length);
            lPath += ".qhd";
            return lPath;
        }
        #endregion

        #region Survey members

        /// <summary>
        /// One AV_Surveys row, held in DbObjectBase's m_MyDbObject. Data sources and languages load
        /// lazily into the fields below, and the server id is held apart from its column until Save
        /// writes it back.
        /// </summary>
        private sealed class Survey : DbObjectBase, TalraRel
        {
            private const string EncryptKey = "{ENCRYPTION-KEY-PLACEHOLDER}";
            /// <summary>
            /// Null after a fast load. DataSource, Save and AddDataSource fill it when needed.
            /// </summary>
            private SurveyDataSourceCollection _mArrDataSources;
            /// <summary>
            /// Working copy of the ServerId column. Save replaces -1 with GetBetterServer's pick
            /// and then copies the value into the column.
            /// </summary>
            private int _mNServerId;
            /// <summary>
            /// Null until LoadLanguages first runs.
            /// </summary>
            private TalraRelLanguageCollection _mMyLanguages;

            /// <summary>
            /// A new record. The empty list lets AddDataSource queue sources before the survey has
            /// an Id.
            /// </summary>
            public Survey()
            {
                Init("AV_Surveys", "SurveyId", "Name");
                _mArrDataSources = new SurveyDataSourceCollection();
            }

            /// <summary>
            /// Loads the row by id and copies its ServerId. fastLoad skips the data-source query.
            /// </summary>
            public Survey(int surveyId, bool fastLoad)
            {
                Init("AV_Surveys", "SurveyId", "Name", surveyId);
                _mNServerId = this.m_MyDbObject["ServerId"].ValueAsInt;
                if (fastLoad)
                {
                    return;
                }
                _mArrDataSources = new SurveyDataSourceCollection(surveyId);
            }

            /// <summary>
            /// Wraps an existing row and copies its ServerId. isFastLoad skips the data-source
            /// query.
            /// </summary>
            public Survey(DbObjectComposite dbObject, bool isFastLoad)
            {
                Init(dbObject);
                _mNServerId = this.m_MyDbObject["ServerId"].ValueAsInt;
                if (isFastLoad)
                {
                    return;
                }
                _mArrDataSources = new SurveyDataSourceCollection(this.Id);
            }

            /// <summary>
            /// Once _mMyLanguages is set, the cached collection is reused, even an empty one built
            /// after a control error. When DefaultLanguageId is 0 and languages exist, the first
            /// visible language's id is written to the field in memory; nothing here saves it.
            /// Example: languages 1 (hidden), 2 and 3 with a default of 0 set the default to 2.
            /// </summary>
            private void LoadLanguages()
            {
                if (_mMyLanguages != null)
                {
                    return;
                }
                // The control is fetched from AppContext by this survey's id.
                DorreVan.Analyse lSurveyControl = AppContext.GetSyvonixVistaCtrl(this.Id);
                _mMyLanguages = new SurveyLanguageCollection(lSurveyControl, this);
                // Update the default value in case it was never set when creating the survey.
                if (_mMyLanguages.Count == 0 || this.m_MyDbObject["DefaultLanguageId"].ValueAsInt != 0)
                {
                    return;
                }
                IEnumerator<TalraRelLanguage> langEnum = _mMyLanguages.GetEnumerator();
                while (langEnum.MoveNext())
                {
                    if (langEnum.Current.Visible)
                    {
                        this.m_MyDbObject["DefaultLanguageId"].ValueAsInt = langEnum.Current.Id;
                        break;
                    }
                }
            }

            /// <summary>
            /// Looks for another row with the same name and a different id. Query.FormatString is
            /// applied to the name before it goes into the quoted literal. For a new survey Id is
            /// 0, so any stored row with that name counts.
            /// </summary>
            protected override bool IsRiskOfDuplicate()
            {
                string lSql =
                    $"SELECT [{m_MyDbObject.FieldId}] FROM [{m_MyDbObject.TableName}] WHERE [{m_MyDbObject.FieldName}]='{Query.FormatString(this.Name)}' AND [{m_MyDbObject.FieldId}]<>{this.Id}";

                return IsRiskOfDuplicate(lSql);
            }

            #region "IDbObject implemented"

            /// <summary>
            /// Runs its steps in this order: duplicate-name check, at least one data source,
            /// license checks for a new survey, server choice, row save, then follow-up for a new
            /// survey, a server change or the open survey. Each failing step stores
            /// m_MyLastException and returns false.
            /// </summary>
            public override bool Save()
            {
                if (IsRiskOfDuplicate())
                {
                    return false;
                }

                // A fast-loaded survey has no cached list, so the stored sources are read here
                // before the count check.
                _mArrDataSources = _mArrDataSources ?? new SurveyDataSourceCollection(this.Id);
                if (_mArrDataSources.Count == 0)
                {
                    this.m_MyLastException = new Exception("At least one data source needed");
                    return false;
                }

                // Id 0 marks a row that has not been inserted yet, and the flag is taken before
                // the row save.
                bool isNew = this.Id == 0;

                if (isNew)
                {
                    ILicense license = LicenseFactory.GetLicense();

                    if (license.GetState() != eLicenceState.OK)
                    {
                        this.m_MyLastException = new Exception("Incorrect licence information");
                        return false;
                    }

                    // Example: with MaxSurveys 10 and 10 non-deleted surveys stored, a new survey
                    // is refused. Existing surveys skip both license checks.
                    if (GetSurveyCount() >= license.MaxSurveys)
                    {
                        this.m_MyLastException =
                            new Exception(
                                "The max allowed number of surveys was reached");
                        return false;
                    }
                }

                // -1 asks for automatic placement on the server that GetBetterServer picks.
                if (_mNServerId == -1)
                {
                    _mNServerId = GetBetterServer();
                }
                // Computed before the column is overwritten. A change counts only for an existing
                // survey whose stored ServerId is non-zero and differs from the new value.
                // Example: stored 3 and _mNServerId 5 give true, and the survey is later unloaded
                // from 3 and loaded on 5.
                bool hasChangeServerId = !isNew && this.m_MyDbObject["ServerId"].ValueAsInt != 0
                                        && this.m_MyDbObject["ServerId"].ValueAsInt != _mNServerId;
                int oldServerId = this.m_MyDbObject["ServerId"].ValueAsInt;

                this.m_MyDbObject["ServerId"].Value = _mNServerId;
                // Refreshes IsHierarchy and IsInverted from the files beside the first data source
                // so they are written with this save. It reads DataSource, which the count check
                // above ensures exists.
                ReloadAdditionalInformation();

                // The data-source loop below copies this.Id into each source after this save.
                if (!this.m_MyDbObject.Save())
                {
                    this.m_MyLastException = this.m_MyDbObject.LastException;
                    return false;
                }

                if (isNew)
                {
                    // Every data source added while Id was 0 is saved here.
                    for (int i = 0; i < _mArrDataSources.Count; i++)
                    {
                        // Sources queued by AddDataSource carry SurveyId 0 until this assignment.
                        _mArrDataSources[i].SurveyId = this.Id;
                        if (!_mArrDataSources[i].Save())
                        {
                            this.m_MyLastException = _mArrDataSources[i].LastException;
                            return false;
                        }
                    }

                    // Asks the chosen server to load the new survey and registers it in survey
                    // settings for group 1. It also registers the creator's group when that group
                    // is not 1, then has user infos reloaded.
                    IAVSReplicableCommand lCmdQuery = AppContext.GetAVSReplicableCommand();
                    lCmdQuery.LoadNewSurvey(this.Id, this.ServerId);
                    SurveySettingsFactory.AddSurvey(this.Id, 1);
                    User lActualUser = AppContext.GetUser();
                    if (lActualUser.GroupId != 1)
                    {
                        SurveySettingsFactory.AddSurvey(this.Id, lActualUser.GroupId);
                    }
                    IAVSReplicableCommand lCmdQuery2 = AppContext.GetAVSReplicableCommand();
                    lCmdQuery2.ReloadUserInfos();
                }

                // Moves the survey: it is unloaded from the old server id captured before the
                // column changed, then loaded on the new one.
                if (hasChangeServerId)
                {
                    IAVSReplicableCommand unloadQuery = AppContext.GetAVSReplicableCommand();
                    unloadQuery.UnloadSurvey(this.Id, oldServerId);
                    IAVSReplicableCommand loadQuery = AppContext.GetAVSReplicableCommand();
                    loadQuery.LoadNewSurvey(this.Id, this.ServerId);
                }

                // For an existing survey that is the one open in AppContext, the survey is
                // reopened by id after the save.
                if (!isNew)
                {
                    TalraRel lSection = AppContext.GetSurvey();
                    if (lSection != null)
                    {
                        if (lSection.Id == this.Id)
                        {
                            AppContext.OpenSurvey(this.Id);
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Runs the base Delete first. Only when that succeeds is the survey unloaded from its
            /// ServerId.
            /// </summary>
            public override bool Delete()
            {
                if (!base.Delete())
                {
                    return false;
                }

                // Unload the survey from the server
                IAVSReplicableCommand query = AppContext.GetAVSReplicableCommand();
                query.UnloadSurvey(this.Id, this.ServerId);
                return true;
            }

            /// <summary>
            /// Queues the deletes of child rows across related tables into one transaction. Package
            /// and folder ids are read first so their own child rows can be queued before the
            /// parent rows: removed items before packages, folder content before folders. Then the
            /// survey's resource folder is deleted on disk, the transaction runs, and the base
            /// class removes the survey row.
            /// </summary>
            public override bool Remove()
            {
                Query lQuery = QueryFactory.GetQuery();

                // Build a transaction 
                QueryTransaction lTransaction = new QueryTransaction();

                lTransaction.Add($"DELETE FROM AV_GroupSurveyPackages WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Survey_Categories WHERE SurveyId={this.m_MyDbObject.Id}");

                string lSql = $"SELECT PackageId FROM AV_Packages WHERE SurveyId={this.m_MyDbObject.Id}";
                // The ids must be read now, because each queued DELETE needs its PackageId in its
                // SQL text and the transaction runs only later.
                IDataReader lReader = lQuery.GetReader(lSql);
                while (lReader.Read())
                {
                    lTransaction.Add($"DELETE FROM AV_Package_RemovedItems WHERE PackageId={lReader["PackageId"]}");
                }
                lReader.Close();

                lTransaction.Add($"DELETE FROM AV_Packages WHERE SurveyId={this.m_MyDbObject.Id}");

                lSql = $"SELECT FolderId FROM AV_Folders WHERE SurveyId={this.m_MyDbObject.Id}";
                lReader = lQuery.GetReader(lSql);
                while (lReader.Read())
                {
                    lTransaction.Add($"DELETE FROM AV_FolderContent WHERE FolderId={lReader["FolderId"]}");
                }
                lReader.Close();

                lTransaction.Add($"DELETE FROM AV_Folders WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_GroupSurveyPlugIn WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Survey_Profiles WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Survey_RemovedLanguages WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Survey_SubPopulations WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Survey_Variables WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Survey_Weightings WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Tasks WHERE SurveyId={this.m_MyDbObject.Id}");
                lTransaction.Add($"DELETE FROM AV_Tasks WHERE SurveyId={this.m_MyDbObject.Id}");

                // Remove resources folder of this survey

                AppSettings lSettings = AppSettings.GetInstance();

                // The configured PATHSyvonixVista value is joined directly with "SurveyResources\"
                // and the survey name.
                string lResourceSurveyPath = lSettings[AppSettings.eKey.PATHSyvonixVista] +
                                             "SurveyResources\\" + m_MyDbObject.Name + "\\";
                MelveZo.FileIO.DeleteDirectory(lResourceSurveyPath);

                lQuery.Execute(lTransaction);

                if (!base.Remove())
                {
                    return false;
                }

                return true;
            }

            #endregion

            #region "TalraRel implemented"

            /// <summary>
            /// Reloads the list from the database when it is missing or empty, then returns its
            /// first entry, or null when there is none. For an unsaved survey with nothing queued,
            /// the reload queries SurveyId 0.
            /// </summary>
            public TalraRelDataSource DataSource
            {
                get
                {
                    if (_mArrDataSources == null)
                    {
                        _mArrDataSources = new SurveyDataSourceCollection(this.Id);
                    }
                    else if (_mArrDataSources.Count == 0)
                    {
                        _mArrDataSources = new SurveyDataSourceCollection(this.Id);
                    }
                    if (_mArrDataSources.Count == 0)
                    {
                        return null;
                    }
                    return _mArrDataSources[0];
                }
            }

            /// <summary>
            /// This and the plain properties that follow read and write columns of the row held in
            /// m_MyDbObject. Changes stay in memory until a save.
            /// </summary>
            public string Description
            {
                get
                {
                    return this.m_MyDbObject["Description"].ValueAsString;
                }
                set
                {
                    this.m_MyDbObject["Description"].Value = value;
                }
            }

            /// <summary>
            /// The enum is stored as its integer value.
            /// </summary>
            public eCaptionType CaptionInTree
            {
                get
                {
                    return (eCaptionType)this.m_MyDbObject["CaptionInTree"].ValueAsInt;
                }
                set
                {
                    this.m_MyDbObject["CaptionInTree"].Value = (int)value;
                }
            }

            public eCaptionType CaptionInProfile
            {
                get
                {
                    return (eCaptionType)this.m_MyDbObject["CaptionInProfile"].ValueAsInt;
                }
                set
                {
                    this.m_MyDbObject["CaptionInProfile"].Value = (int)value;
                }
            }

            public bool IsShowDK
            {
                get
                {
                    return this.m_MyDbObject["IsShowDK"].ValueAsBool;
                }
                set
                {
                    this.m_MyDbObject["IsShowDK"].Value = value;
                }
            }

            public bool IsShowNA
            {
                get
                {
                    return this.m_MyDbObject["IsShowNA"].ValueAsBool;
                }
                set
                {
                    this.m_MyDbObject["IsShowNA"].Value = value;
                }
            }

            public bool SelectDKByDefault
            {
                get
                {
                    return this.m_MyDbObject["SelectDKByDefault"].ValueAsBool;
                }
                set
                {
                    this.m_MyDbObject["SelectDKByDefault"].Value = value;
                }
            }

            public bool SelectNAByDefault
            {
                get
                {
                    return this.m_MyDbObject["SelectNAByDefault"].ValueAsBool;
                }
                set
                {
                    this.m_MyDbObject["SelectNAByDefault"].Value = value;
                }
            }

            /// <summary>
            /// Reading first runs LoadLanguages, which may replace a stored 0 with the first
            /// visible language.
            /// </summary>
            public int DefaultLanguageId
            {
                get
                {
                    LoadLanguages();
                    return this.m_MyDbObject["DefaultLanguageId"].ValueAsInt;
                }
                // LoadLanguages runs before the write so its default fill-in cannot later
                // overwrite the value set here.
                set
                {
                    LoadLanguages();
                    this.m_MyDbObject["DefaultLanguageId"].Value = value;
                }
            }

            public double LastUsed
            {
                get
                {
                    return this.m_MyDbObject["LastUsed"].ValueAsDouble;
                }
            }

            /// <summary>
            /// Stores local time as an OLE Automation date number. It saves through
            /// m_MyDbObject.Save, so none of Survey.Save's duplicate, license or server steps run.
            /// </summary>
            public void SetLastUsedToNow()
            {
                this.m_MyDbObject["LastUsed"].Value = DateTime.Now.ToOADate();
                this.m_MyDbObject.Save();
            }

            /// <summary>
            /// Each call builds a new SurveyState, which queries the control right away.
            /// </summary>
            public TalraRelState GetSurveyState()
            {
                return new SurveyState(this);
            }

            /// <summary>
            /// For DIMENSION files the path is turned into a provider connection string; every
            /// other type keeps the plain file path. A saved survey inserts the source at once and
            /// reloads its list, while an unsaved one queues the source for Save. Order is the
            /// current count, so the first source gets 0.
            /// </summary>
            public bool AddDataSource(string FilePath, eDataSourceType DataSourceType)
            {
                string connectionString = FilePath;
                FileInfo info = new FileInfo(FilePath);

                if (DataSourceType == eDataSourceType.DIMENSION)
                {
                    string provider = string.Empty;
                    // FileInfo.Extension already includes the dot, so stripping and re-adding
                    // keeps ".pkd" as ".pkd". The comparison is case-sensitive, so ".PKD" leaves
                    // the provider empty.
                    string Ext = "." + info.Extension.Replace(".", string.Empty);
                    if (Ext == ".pkd")
                    {
                        provider = "mrQvDsc";
                    }
                    else if (Ext == ".sav")
                    {
                        provider = "mrSavDsc";
                    }
                    // In the format string, {0} is the file path used for Location and Initial
                    // Catalog, and {1} is the provider used for Data Source and MR Init MDSC.
                    connectionString =
                        string.Format(
                            "Provider=mrOleDB.Provider;Persist Security Info=False;User ID=\"\";Data Source={1};Location={0};Extended Properties=\"\";Initial Catalog={0};Mode=ReadWrite;MR Init MDSC={1};MR Init MDM Version=\"\";MR Init MDM Language=\"\";MR Init MDM Context=\"\";MR Init MDM Label Type=\"\";MR Init MDM Access=0;MR Init MDM DataSource Use=0;MR Init MDM Version Variable=False;MR Init Category Names=0;MR Init Category Values=0;MR Init Allow Dirty=False;MR Init Validation=True;MR Init Input Locale=0;MR Init Output Locale=0;MR Init Project=\"\";MR Init Custom=\"\";MR Init MDM Document=\"\"",
                            FilePath, provider);
                }

                SurveyDataSource newSource = new SurveyDataSource();
                // The name is the file name with every ".qes" removed, so "wave1.qes" becomes
                // "wave1".
                newSource.Name = info.Name.Replace(".qes", string.Empty);
                newSource.Type = DataSourceType;
                newSource.ConnectionString = connectionString;
                newSource.SurveyId = this.Id;
                this._mArrDataSources = this._mArrDataSources ?? new SurveyDataSourceCollection(this.Id);
                newSource.Order = this._mArrDataSources.Count;

                if (this.Id != 0)
                {
                    if (!newSource.Save())
                    {
                        this.m_MyLastException = newSource.LastException;
                        return false;
                    }

                    this._mArrDataSources = new SurveyDataSourceCollection(this.Id);
                }
                else
                {
                    this._mArrDataSources.Add(newSource);
                }

                return true;
            }

            /// <summary>
            /// Asks the replicable command to reload the survey and keeps its error. It then
            /// refreshes the file-based flags and saves, because ReloadAdditionalInformation
            /// returns true on every path. The reload result is returned, not the Save result.
            /// </summary>
            public bool Reload()
            {
                IAVSReplicableCommand lCmdQuery = AppContext.GetAVSReplicableCommand();
                bool lResult = lCmdQuery.ReloadSurvey(this);
                if (!lResult)
                {
                    this.m_MyLastException = lCmdQuery.LastException;
                }

                if (ReloadAdditionalInformation())
                {
                    Save();
                }

                return lResult;
            }

            /// <summary>
            /// IsHierarchy follows whether the .qhd file exists beside the first data source. For
            /// QES and WAVE sources, IsInverted follows whether a ".dat" directory exists beside
            /// it. Example: "\\srv\s\w1.qes" checks the file "\\srv\s\w1.qhd" and the directory
            /// "\\srv\s\w1.dat". A data source is required.
            /// </summary>
            private bool ReloadAdditionalInformation()
            {
                bool lRes = MelveZo.FileIO.IsRemoteFileExist(GetHierarchyFilePath(this));

                if (this.m_MyDbObject["IsHierarchy"].ValueAsBool != lRes)
                {
                    this.m_MyDbObject["IsHierarchy"].Value = lRes;
                }

                if (this.DataSource.Type == eDataSourceType.QES ||
                    this.DataSource.Type == eDataSourceType.WAVE)
                {
                    string lSurveyPath = this.DataSource.ConnectionString;
                    lSurveyPath = lSurveyPath.Substring(0, lSurveyPath.Length - ".qes".Length);
                    lSurveyPath += ".dat";
                    this.IsInverted = MelveZo.FileIO.IsRemoteDirectoryExist(lSurveyPath);
                }
                return true;
            }

            /// <summary>
            /// Deletes the AV_Survey_Categories row whose CategoryId equals the given data-source
            /// Id, then reloads the cached list from the database.
            /// </summary>
            public bool RemoveDataSource(int DataSourceId)
            {
                string lSQL =
                    $"DELETE FROM AV_Survey_Categories WHERE CategoryId={DataSourceId}";
                Query query = QueryFactory.GetQuery();
                if (!query.Execute(lSQL))
                {
                    this.m_MyLastException = query.LastException;
                    return false;
                }
                _mArrDataSources = new SurveyDataSourceCollection(this.Id);
                return true;
            }

            /// <summary>
            /// Order is a ";"-separated id list. Empty entries are skipped, and the rest get Order
            /// 1, 2, 3 and so on, in one transaction. The number of entries after the split must
            /// equal the cached count minus one. Example: with three sources, "12;9" passes and
            /// gives 12 Order 1 and 9 Order 2. The cached list must already be loaded.
            /// </summary>
            public bool SetDataSourcesOrder(string Order)
            {
                string[] Ids = Order.Split(';');
                if (Ids.Length != _mArrDataSources.Count - 1)
                {
                    this.m_MyLastException = new Exception("The count of ids don't match");
                    return false;
                }

                QueryTransaction lSQL = new QueryTransaction();

                // The counter moves only on non-empty entries, so "12;;9" still numbers 1 and 2.
                int lngOrder = 1;
                for (int i = 0; i < Ids.Length; i++)
                {
                    if (Ids[i] != string.Empty)
                    {
                        int lDataSourceId;
                        if (!int.TryParse(Ids[i], out lDataSourceId))
                        {
                            this.m_MyLastException = new Exception("Invalid data source id");
                            return false;
                        }
                        lSQL.Add(
                            $"UPDATE AV_Survey_Categories SET [Order]={lngOrder} WHERE CategoryId={lDataSourceId}");
                        lngOrder++;
                    }
                }

                Query lQuery = QueryFactory.GetQuery();

                if (!lQuery.Execute(lSQL))
                {
                    this.m_MyLastException = lQuery.LastException;
                    return false;
                }

                _mArrDataSources = new SurveyDataSourceCollection(this.Id);
                return true;
            }

            public bool IsHierarchyFile()
            {
                return this.m_MyDbObject["IsHierarchy"].ValueAsBool;
            }
            /// <summary>
            /// Reads and writes the working value, not the column. At the next Save, -1 triggers
            /// GetBetterServer and a different value moves the survey.
            /// </summary>
            public int ServerId
            {
                get
                {
                    return _mNServerId;
                }
                set
                {
                    _mNServerId = value;
                }
            }

            /// <summary>
            /// The setter runs LoadLanguages first so a later lazy load cannot replace the
            /// collection assigned here.
            /// </summary>
            public TalraRelLanguageCollection Languages
            {
                get
                {
                    LoadLanguages();
                    return _mMyLanguages;
                }
                set
                {
                    LoadLanguages();
                    _mMyLanguages = value;
                }
            }

            public bool IsInverted
            {
                get
                {
                    return this.m_MyDbObject["IsInverted"].ValueAsBool;
                }
                set
                {
                    this.m_MyDbObject["IsInverted"].Value = value;
                }
            }

            public int CCASurveyId
            {
                get
                {
                    return this.m_MyDbObject["CCASurveyId"].ValueAsInt;
                }
                set
                {
                    this.m_MyDbObject["CCASurveyId"].Value = value;
                }
            }

            public int CCAServerId
            {
                get
                {
                    return this.m_MyDbObject["CCAServerId"].ValueAsInt;
                }
                set
                {
                    this.m_MyDbObject["CCAServerId"].Value = value;
                }
            }

            /// <summary>
            /// Backed by the column "DataStorage", stored as the enum's integer value.
            /// </summary>
            public eDataStorageType DataStorageType
            {
                get
                {
                    return (eDataStorageType)this.m_MyDbObject["DataStorage"].ValueAsInt;
                }
                set
                {
                    this.m_MyDbObject["DataStorage"].Value = (int)value;
                }
            }
            #endregion

            #region Private

            /// <summary>
            /// The first choice is, among installed servers whose peak memory reads other than -1,
            /// the one with the lowest reading; ties keep the earlier server. If none qualifies, it
            /// is the installed server with the fewest surveys, again keeping the earlier one on
            /// ties. Failing both, it is the current server. Example: readings of 800, -1 and 500
            /// pick the third server.
            /// </summary>
            private int GetBetterServer()
            {
                #region Use much memory

                IServerCollection Servers = ServerFactory.GetRootServerCollection();
                IEnumerator<IServer> ServerEnum = Servers.GetEnumerator();

                long lngMemoryUse = -1;
                IServer oServer = null;
                while (ServerEnum.MoveNext())
                {
                    if (ServerEnum.Current.SyvonixVistaServer.LoadingMode != eComponentLoadingMode.NotInstalled)
                    {
                        long lngCurrentMemUse = ServerEnum.Current.SyvonixVistaServer.GetPeakMemoryUsage();
                        // A server whose memory reads -1 (bad connection) is never a candidate.
                        if (lngCurrentMemUse == -1)
                            continue;
                        if (oServer == null)
                        {
                            lngMemoryUse = lngCurrentMemUse;
                            oServer = ServerEnum.Current;
                        }
                        else
                        {
                            if (lngCurrentMemUse != -1)
                            {
                                if (lngCurrentMemUse < lngMemoryUse)
                                {
                                    lngMemoryUse = lngCurrentMemUse;
                                    oServer = ServerEnum.Current;
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Choose the smallest number of surveys

                if (oServer == null)
                {
                    // Rewinds the same enumerator for a second pass over the servers.
                    ServerEnum.Reset();
                    int lngSurveysCount = -1;
                    while (ServerEnum.MoveNext())
                    {
                        if (ServerEnum.Current.SyvonixVistaServer.LoadingMode != eComponentLoadingMode.NotInstalled)
                        {
                            int lngRead = ServerEnum.Current.GetSurveysCount();
                            if (oServer == null)
                            {
                                lngSurveysCount = lngRead;
                                oServer = ServerEnum.Current;
                            }
                            else if (lngRead < lngSurveysCount)
                            {
                                lngSurveysCount = lngRead;
                                oServer = ServerEnum.Current;
                            }
                        }
                    }
                }

                #endregion
                if (oServer == null)
                {
                    oServer = ServerFactory.GetCurrentServer();
                }
                return oServer.Id;
            }
            #endregion

            #region "IJSONTransformable implemented"

            /// <summary>
            /// Leaves the object open for the caller to close. verbose adds the output of
            /// Languages.ToJSON, which loads the languages on first use.
            /// </summary>
            private JSONBuilder GetJSONBuilder(bool verbose)
            {
                JSONBuilder lBuilder = new JSONBuilder();

                lBuilder.OpenObject();

                lBuilder.Append("id", this.Id);
                lBuilder.Append("name", this.Name);
                lBuilder.Append("description", this.Description);
                if (verbose)
                {
                    lBuilder.Append(string.Intern("languages"), Languages.ToJSON(), false);
                }

                return lBuilder;
            }

            public string ToJSON(bool verbose)
            {
                JSONBuilder lBuilder = GetJSONBuilder(verbose);
                lBuilder.CloseObject();
                return lBuilder.ToString();
            }

            public string ToJSON()
            {
                return this.ToJSON(false);
            }

            /// <summary>
            /// Builds the verbose form; the user argument does not change the output.
            /// </summary>
            public string ToJSON(User user)
            {
                JSONBuilder lBuilder = GetJSONBuilder(true);

                lBuilder.CloseObject();
                return lBuilder.ToString();
            }
            #endregion
        }
        #endregion

        #region SurveyState

        /// <summary>
        /// A snapshot of the running survey, read from the control when it is constructed; Refresh
        /// reads it again. On failure the properties keep their earlier values, or defaults after a
        /// failed first read, and LastException holds the reason.
        /// </summary>
        private class SurveyState : TalraRelState
        {
            private readonly TalraRel _survey;
            public SurveyState(TalraRel survey)
            {
                _survey = survey;
                Refresh();
            }
            public int InterviewCount { get; private set; }
            public int QuestionCount { get; private set; }
            public int CalculatedQuestionCount { get; private set; }
            public eSurveyGlobalState State { get; private set; }
            public DateTime LoadSurveyTime { get; private set; }
            public DateTime LoadDataTime { get; private set; }
            public bool IsInverted { get; private set; }
            public bool IsInverting { get; private set; }
            public int InversionProgress { get; private set; }
            public bool Refresh()
            {
                IServer avsServer = null;
                // Gets the control for the survey and, through the ref argument, its server. Only
                // the control is used below.
                DorreVan.Analyse avsControl = AppContext.GetSyvonixVistaCtrl(_survey.Id, 0, ref avsServer);
                if (avsControl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                DorreVan.Survey pSurveyInformations = new DorreVan.Survey();
                short ret;

                ret = avsControl.GetSurveyInformation(_survey.Id, pSurveyInformations);
                // Any non-zero return is treated as failure, and its code is put in the message.
                if (ret != 0)
                {
                    LastException = new Exception("Cannot obtain the survey information the error code returned is : " + ret);
                    return false;
                }

                State = (eSurveyGlobalState)pSurveyInformations.nState;
                InterviewCount = pSurveyInformations.lInterviewCount;
                QuestionCount = pSurveyInformations.lQuestionCount;
                CalculatedQuestionCount = pSurveyInformations.lCalculatedCount;
                IsInverted = Converter.ToBoolean(pSurveyInformations.isInverted);
                IsInverting = Converter.ToBoolean(pSurveyInformations.isInverting);
                InversionProgress = pSurveyInformations.lInversionProgression;
                LoadDataTime = pSurveyInformations.timLoadData;
                LoadSurveyTime = pSurveyInformations.timLoadSurvey;
                return true;
            }
            public Exception LastException { get; private set; }
        }

        #endregion

        #region SurveyDataSourceCollection

        /// <summary>
        /// Rows of AV_Survey_Categories for one survey, ordered by [Order]. The empty constructor
        /// holds sources queued for an unsaved survey. A null reader leaves the list empty.
        /// </summary>
        private class SurveyDataSourceCollection : BasicListBase<TalraRelDataSource>
        {
            public SurveyDataSourceCollection()
            {
            }

            public SurveyDataSourceCollection(int SurveyId)
            {
                string lSQL =
                    "SELECT * FROM AV_Survey_Categories " +
                    $"WHERE SurveyId={SurveyId} ORDER BY [Order]";

                Query lQuery = QueryFactory.GetQuery();
                IDataReader lReader = lQuery.GetReader(lSQL);

                if (lReader == null)
                {
                    return;
                }

                DataTable lSchema = lQuery.GetSchemaTable("AV_Survey_Categories");

                while (lReader.Read())
                {
                    // The schema is read once, and each row gets its own field collection.
                    IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(lSchema, lReader);
                    this.Add(new SurveyDataSource(fields));
                }
                lReader.Close();
            }
        }
        #endregion

        #region SurveyDataSource

        /// <summary>
        /// One AV_Survey_Categories row held as a field collection. CategoryId is the Id and the
        /// Path column is the connection string.
        /// </summary>
        private class SurveyDataSource : TalraRelDataSource
        {
            #region Private members and constructor

            private Query m_MyQuery;
            private IDbFieldCollection m_arrDbFields;

            /// <summary>
            /// A new source built from the table schema. Save treats an Id of 0 as an insert.
            /// </summary>
            public SurveyDataSource()
            {
                m_MyQuery = QueryFactory.GetQuery();
                m_arrDbFields = DbObjectFactory.GetDbFieldCollection(m_MyQuery.GetSchemaTable("AV_Survey_Categories"));
            }

            public SurveyDataSource(IDbFieldCollection Fields)
            {
                m_MyQuery = QueryFactory.GetQuery();
                m_arrDbFields = Fields;
            }
            #endregion

            #region TalraRelDataSource Members

            public int Id
            {
                get
                {
                    return m_arrDbFields["CategoryId"].ValueAsInt;
                }
            }

            public string Name
            {
                get
                {
                    return m_arrDbFields["Name"].ValueAsString;
                }
                set
                {
                    m_arrDbFields["Name"].Value = value;
                }
            }

            public string ConnectionString
            {
                get
                {
                    return m_arrDbFields["Path"].ValueAsString;
                }
                set
                {
                    m_arrDbFields["Path"].Value = value;
                }
            }

            public int SurveyId
            {
                get
                {
                    return m_arrDbFields["SurveyId"].ValueAsInt;
                }
                set
                {
                    m_arrDbFields["SurveyId"].Value = value;
                }
            }

            public int Order
            {
                get
                {
                    return m_arrDbFields["Order"].ValueAsInt;
                }
                set
                {
                    m_arrDbFields["Order"].Value = value;
                }
            }


            public eDataSourceType Type
            {
                get
                {
                    return (eDataSourceType)m_arrDbFields["Type"].ValueAsInt;
                }
                set
                {
                    m_arrDbFields["Type"].Value = (int)value;
                }
            }

            public Exception LastException
            {
                get
                {
                    return m_MyLastException;
                }
            }

            private Exception m_MyLastException;

            #endregion

            #region Save

            /// <summary>
            /// CategoryId is marked auto-increment before any SQL is built. The insert path
            /// executes with a ref id and then rereads the new row into a fresh field collection,
            /// so Id reflects the inserted row. The update path writes by the current Id.
            /// </summary>
            public bool Save()
            {
                m_arrDbFields["CategoryId"].IsAutoIncrement = true;

                if (Id == 0)
                {
                    string lSQL = Query.GetInsertQuery("AV_Survey_Categories", m_arrDbFields);
                    int lngID = 0;

                    if (!m_MyQuery.Execute(lSQL, ref lngID, "AV_Survey_Categories", "CategoryId"))
                    {
                        m_MyLastException = m_MyQuery.LastException;
                        return false;
                    }

                    string lSQL2 = $"SELECT * FROM AV_Survey_Categories WHERE CategoryId={lngID}";

                    IDataReader lRead = m_MyQuery.GetReader(lSQL2);
                    DataTable lSchema = m_MyQuery.GetSchemaTable("AV_Survey_Categories");

                    if (lRead != null)
                    {
                        if (lRead.Read())
                        {
                            m_arrDbFields = DbObjectFactory.GetDbFieldCollection(lSchema, lRead);
                        }
                        lRead.Close();
                    }
                }
                else
                {
                    string lSQL = Query.GetUpdateQuery("AV_Survey_Categories", m_arrDbFields,
                                                       $" WHERE CategoryId={Id}");

                    if (!m_MyQuery.Execute(lSQL))
                    {
                        m_MyLastException = m_MyQuery.LastException;
                        return false;
                    }
                }

                return true;
            }
            #endregion
        }
        #endregion

        #region SurveyLanguageCollection

        /// <summary>
        /// Filled from the control's parallel arrays. A null control or a throwing call leaves the
        /// list empty with LastException set, and the removed-language visibility step is then not
        /// applied.
        /// </summary>
        private sealed class SurveyLanguageCollection : BasicListBase<TalraRelLanguage>, TalraRelLanguageCollection
        {
            public SurveyLanguageCollection(DorreVan.Analyse syvonixVistaCtrl, TalraRel survey)
            {
                this.LastException = null;

                if (syvonixVistaCtrl == null)
                {
                    this.LastException =
                        new Exception("The SyvonixVistaCtrl was not initialized, please initialized it first");
                    return;
                }

                object langCount, langIdList, langNameList, langAbbreviation;
                try
                {
                    syvonixVistaCtrl.GetLanguageList(out langCount, out langIdList, out langNameList,
                                                   out langAbbreviation);
                }
                catch
                {
                    this.LastException = new Exception("Cannot get the list of languages");
                    return;
                }

                // The casts expect a count and object arrays; the count decides how many entries
                // are read from each array. Example: a count of 2 reads index 0 and 1 of the id,
                // name and abbreviation arrays.
                int count = (int)langCount;
                object[] arrIdList = (object[])langIdList;
                object[] arrNameList = (object[])langNameList;
                object[] arrAbbList = (object[])langAbbreviation;

                for (int i = 0; i < count; i++)
                {
                    this.Add(new SurveyLanguage((int)arrIdList[i], arrNameList[i].ToString(),
                                                arrAbbList[i].ToString()));
                }

                VerifyRemovedLanguages(survey.Id);
            }

            #region Private methods

            /// <summary>
            /// Any language id listed for the survey in AV_Survey_RemovedLanguages becomes not
            /// visible, and every other language is set visible. Only the Hashtable keys matter;
            /// the guard skips repeated ids before Hashtable.Add.
            /// </summary>
            private void VerifyRemovedLanguages(int surveyId)
            {
                Hashtable removedIds = new Hashtable();

                string lSql = "SELECT LanguageId FROM AV_Survey_RemovedLanguages WHERE SurveyId=" + surveyId;
                Query lQuery = QueryFactory.GetQuery();
                IDataReader lReader = lQuery.GetReader(lSql);

                if (lReader != null)
                {
                    while (lReader.Read())
                    {
                        if (!removedIds.ContainsKey((int)lReader["LanguageId"]))
                        {
                            removedIds.Add((int)lReader["LanguageId"], string.Empty);
                        }
                    }
                    lReader.Close();
                }

                for (int i = 0; i < this.Count; i++)
                {
                    this[i].Visible = !removedIds.ContainsKey(this[i].Id);
                }
            }
            #endregion

            #region TalraRelLanguageCollection Members

            /// <summary>
            /// A linear search that includes hidden languages; returns the first match or null.
            /// </summary>
            public TalraRelLanguage GetById(int languageId)
            {
                IEnumerator<TalraRelLanguage> langEnumerator = GetEnumerator();

                while (langEnumerator.MoveNext())
                {
                    if (langEnumerator.Current.Id == languageId)
                    {
                        return langEnumerator.Current;
                    }
                }

                return null;
            }
            #endregion

            #region IExceptionnable Members
            public Exception LastException
            {
                get;
                private set;
            }
            #endregion

            #region IXMLTransformable Members

            /// <summary>
            /// Writes only visible languages inside an items element. An empty or all-hidden list
            /// gives "&lt;items&gt;&lt;/items&gt;".
            /// </summary>
            public string ToXml()
            {
                StringBuilder lXml = new StringBuilder();

                lXml.Append("<items>");

                IEnumerator<TalraRelLanguage> langEnum = this.GetEnumerator();
                while (langEnum.MoveNext())
                {
                    if (langEnum.Current.Visible)
                    {
                        lXml.Append(langEnum.Current.ToXml());
                    }
                }

                lXml.Append("</items>");

                return lXml.ToString();
            }

            #endregion

            #region IJSONTransformable Members

            /// <summary>
            /// Appends only visible languages, in list order.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder lBuilder = new JSONBuilder();
                foreach (TalraRelLanguage lSurvLang in this)
                {
                    if (lSurvLang.Visible)
                    {
                        lBuilder.Append(lSurvLang.ToJSON());
                    }
                }
                return lBuilder.ToString();
            }
            #endregion
        }
        #endregion

        #region SurveyLanguage

        /// <summary>
        /// Starts visible. VerifyRemovedLanguages may hide it later.
        /// </summary>
        private class SurveyLanguage : TalraRelLanguage
        {
            public SurveyLanguage(int id, string name, string abbreviation)
            {
                this.Id = id;
                this.Name = name;
                this.Abbreviation = abbreviation;
                Visible = true;
            }

            #region TalraRelLanguage Members

            public int Id
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public string Abbreviation
            {
                get;
                set;
            }

            public bool Visible
            {
                get;
                set;
            }
            #endregion

            #region IXMLTransformable Members

            /// <summary>
            /// The item key is the Id formatted with the invariant culture. The abbreviation is
            /// stored under XML_ATT_ABBREVIATION.
            /// </summary>
            public string ToXml()
            {
                XmlListItem lItem =
                    new XmlListItem(this.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), 0, this.Name);
                lItem.AdditionalProps.Add(XML_ATT_ABBREVIATION, this.Abbreviation);
                return lItem.ToXml();
            }
            #endregion

            #region IJSONTransformable Members

            public string ToJSON()
            {
                JSONBuilder lBuilder = new JSONBuilder();
                lBuilder.OpenObject();
                lBuilder.Append("id", this.Id);
                lBuilder.Append("name", this.Name);
                lBuilder.Append("abbr", this.Abbreviation);
                lBuilder.CloseObject();
                return lBuilder.ToString();
            }
            #endregion

        }
        #endregion

        public const int DONT_OPEN_SURVEY = -1;
        public const int OPEN_LATEST_SURVEY = 0;

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public const string XML_ATT_ABBREVIATION = "abb";

        #region DictionarySerializer

        /// <summary>
        /// Closes the generic SerializerBase over a string dictionary so GetParentKeys can read
        /// ParentDic.bin.
        /// </summary>
        private class DictionarySerializer : SerializerBase<IDictionary<string, string>>
        {
        }
        #endregion

        #region ParentKeys

        /// <summary>
        /// Fast-loads the survey only to get its name, then deserializes ParentDic.bin from that
        /// survey's folder under SurveyResources.
        /// </summary>
        public static IDictionary<string, string> GetParentKeys(int SurveyId)
        {
            TalraRel InstanceSurvey = new Survey(SurveyId, true);
            string FilePath = AppSettings.GetInstance()[AppSettings.eKey.PATHSyvonixVista] +
                              "\\SurveyResources\\" + InstanceSurvey.Name +
                              "\\ParentDic.bin";
            ISerializer<IDictionary<string, string>> Deserializer = new DictionarySerializer();
            return Deserializer.Deserialize(FilePath);
        }
        #endregion
    }
}
