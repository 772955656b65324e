/*
 * Builds and returns every survey-related object the application works with: surveys, their
 * languages and data sources, name-based equivalence maps between two surveys, live survey state
 * and inversion jobs. Each of these is a private nested class behind a public interface. Surveys,
 * data sources and removed languages are read straight from database tables through QueryFactory
 * queries, while language lists, survey state and inversion come from the analysis control
 * supplied by AppContext. A Survey loads its data sources when built, unless fast load is asked
 * for, and loads its languages lazily on first use. Saving a new survey checks the licence, picks
 * a server, stores the row, writes the data sources under the new id and then asks the replicable
 * command to load it. An inversion polls the control once per second, on the caller's thread or on
 * a new one, and reports its progress through events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using DorreVan;
using MelveZo;
using VelsaTix.MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.DalnoVia;
using VelsaTix.LorreLio;
using WeldeTra;
namespace VelsaTix.WeldeTra
{
    /// <summary>
    /// The concrete classes nested here are all private, so code outside this class reaches them
    /// only through these static methods and the interfaces they return.
    /// </summary>
    public sealed class SurveyFactory
    {
        /// <summary>
        /// Attribute name under which SurveyLanguage.ToXml stores a language's abbreviation as an
        /// extra property of each list item.
        /// </summary>
        public const string XmlAttAbbreviation = "abb";
        /// <summary>
        /// When a survey's server id equals this value, Survey.Save replaces it with the server
        /// that GetBetterServer picks, before the row is written.
        /// </summary>
        public const int DontOpenSurvey = -1;
        public const int OpenLatestSurvey = 0;

        /// <summary>
        /// Each event delegate passes the inverter that raised it, so one handler can serve several
        /// inversions. Error also carries the control's error code, or 0 when a check failed before
        /// the inversion started.
        /// </summary>
        public delegate void Done(TalraRelInverter sender);
        public delegate void Error(TalraRelInverter sender, int errorCode);
        public delegate void ProgressChanged(TalraRelInverter sender, int percentageDone);
        public delegate void Reloading(TalraRelInverter sender);
        public delegate void Success(TalraRelInverter sender);

        /// <summary>
        /// Uses a control the caller already has, so no control is looked up by survey id. Failures
        /// are reported through the collection's LastException rather than thrown.
        /// </summary>
        [CLSCompliant(false)]
        public static TalraRelLanguageCollection GetLanguages(Analyse syvonixVistaCtrl, TalraRel survey)
        {
            return new SurveyLanguageCollection(syvonixVistaCtrl, survey);
        }
        /// <summary>
        /// Looks the control up in AppContext for this survey id before the languages are read.
        /// </summary>
        public static TalraRelLanguageCollection GetLanguages(int surveyId)
        {
            return new SurveyLanguageCollection(surveyId);
        }
        /// <summary>
        /// Returns a standalone language with a fixed id, the name "Default" and the abbreviation
        /// "DEF". It is built fresh on each call and starts out visible.
        /// </summary>
        public static TalraRelLanguage GetDefaultLanguage()
        {
            return new SurveyLanguage(-9999, "Default", "DEF");
        }
        /// <summary>
        /// Holds the survey's languages as the analysis control reports them. Each one is marked
        /// visible unless AV_Survey_RemovedLanguages lists it for this survey. Hidden languages
        /// stay in the list and GetById still finds them, but ToXml and ToJSON leave them out.
        /// </summary>
        private sealed class SurveyLanguageCollection : BasicListBase<TalraRelLanguage>, TalraRelLanguageCollection
        {
            public SurveyLanguageCollection(int surveyId)
            {
                // If AppContext returns no control, InitLanguages records the error and the list
                // stays empty.
                Analyse syvonixVistaCtrl = AppContext.GetSyvonixVistaCtrl(surveyId);
                InitLanguages(syvonixVistaCtrl, surveyId);
            }
            public SurveyLanguageCollection(IAnalyse syvonixVistaCtrl, IDbObject survey)
            {
                InitLanguages(syvonixVistaCtrl, survey.Id);
            }
            /// <summary>
            /// Fills the list from the control's results. If the control is null, or
            /// GetLanguageList throws, it sets LastException and returns with an empty list, so
            /// callers should check LastException or Count rather than expect an exception.
            /// </summary>
            private void InitLanguages(IAnalyse syvonixVistaCtrl, int surveyId)
            {
                // Cleared first, so LastException holds a value only when this load failed.
                LastException = null;
                if (syvonixVistaCtrl == null)
                {
                    LastException = new Exception("The SyvonixVistaCtrl was not initialized, please initialized it first");
                    return;
                }
                // The control returns a count and three arrays as untyped out values. The arrays
                // run in step, so element i of each one describes the same language.
                object count, languageIds, languages, abbreviations;
                try
                {
                    syvonixVistaCtrl.GetLanguageList(out count, out languageIds, out languages, out abbreviations);
                }
                catch
                {
                    LastException = new Exception("Cannot get the list of languages");
                    return;
                }
                // The casts expect an int count and object arrays with at least that many
                // elements. For a count of 3 the loop reads indexes 0, 1 and 2 of each array.
                int todo = (int)count;
                object[] arrLanguageIds = (object[])languageIds;
                object[] arrLanguages = (object[])languages;
                object[] arrAbreviations = (object[])abbreviations;
                for (int i = 0; i < todo; i++)
                    Add(new SurveyLanguage((int)arrLanguageIds[i], arrLanguages[i].ToString(), arrAbreviations[i].ToString()));
                // Runs only after every language has been added, so visibility is set over the
                // whole list.
                VerifyRemovedLanguages(surveyId);
            }
            /// <summary>
            /// Puts the survey's removed language ids into a Hashtable, where only the keys matter
            /// and the value is an unused empty string. The ContainsKey check skips repeated rows,
            /// because Hashtable.Add throws on a duplicate key. Every language's Visible flag is
            /// then set, so a language is hidden exactly when its id is in the table. For example,
            /// removed ids {2} on languages 1, 2 and 3 give visible, hidden, visible.
            /// </summary>
            private void VerifyRemovedLanguages(int surveyId)
            {
                Hashtable removedLanguages = new Hashtable();
                string query = "SELECT LanguageId FROM AV_Survey_RemovedLanguages WHERE SurveyId=" + surveyId;
                Query databaseQuery = QueryFactory.GetQuery();
                IDataReader reader = databaseQuery.GetReader(query);
                // A null reader leaves the set empty, so every language becomes visible.
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        if (!removedLanguages.ContainsKey((int)reader["LanguageId"]))
                            removedLanguages.Add((int)reader["LanguageId"], string.Empty);
                    }
                    reader.Close();
                }
                for (int i = 0; i < Count; i++)
                    this[i].Visible = !removedLanguages.ContainsKey(this[i].Id);
            }
            /// <summary>
            /// Linear search that returns the first language with the given id, hidden or not, and
            /// null when none matches.
            /// </summary>
            public TalraRelLanguage GetById(int languageId)
            {
                for (IEnumerator<TalraRelLanguage> enumerator = GetEnumerator(); enumerator.MoveNext(); )
                    if (enumerator.Current.Id == languageId)
                        return enumerator.Current;
                return null;
            }
            /// <summary>
            /// Wraps the visible languages' XML in a single items element. An empty or fully hidden
            /// list gives just the empty wrapper.
            /// </summary>
            public string ToXml()
            {
                StringBuilder output = new StringBuilder();
                output.Append("<items>");
                for (IEnumerator<TalraRelLanguage> enumerator = GetEnumerator(); enumerator.MoveNext(); )
                {
                    if (enumerator.Current.Visible)
                        output.Append(enumerator.Current.ToXml());
                }
                output.Append("</items>");
                return output.ToString();
            }
            /// <summary>
            /// Appends each visible language's JSON object to one builder; how the objects are
            /// joined is left to JSONBuilder.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder output = new JSONBuilder();
                foreach (TalraRelLanguage language in this)
                {
                    if (language.Visible)
                        output.Append(language.ToJSON());
                }
                return output.ToString();
            }
            /// <summary>
            /// Set only by InitLanguages; it is null after a successful load.
            /// </summary>
            public Exception LastException { get; private set; }
        }
        /// <summary>
        /// An in-memory language. A new instance is visible until VerifyRemovedLanguages hides it.
        /// </summary>
        private class SurveyLanguage : TalraRelLanguage
        {
            public SurveyLanguage(int id, string name, string abbreviation)
            {
                Id = id;
                Name = name;
                Abbreviation = abbreviation;
                Visible = true;
            }
            public int Id { get; set; }
            public string Name { get; set; }
            public string Abbreviation { get; set; }
            public bool Visible { get; set; }
            public string ToXml()
            {
                // The id is formatted with the invariant culture, so the XML value does not depend
                // on the server's locale. The abbreviation is added as an extra property named by
                // XmlAttAbbreviation.
                XmlListItem _item = new XmlListItem(Id.ToString(System.Globalization.CultureInfo.InvariantCulture), 0, Name);
                _item.AdditionalProps.Add(XmlAttAbbreviation, Abbreviation);
                return _item.ToXml();
            }
            /// <summary>
            /// Writes id, name and abbr as one object; Visible is not part of the output.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder output = new JSONBuilder();
                output.OpenObject();
                output.Append("id", Id);
                output.Append("name", Name);
                output.Append("abbr", Abbreviation);
                output.CloseObject();
                return output.ToString();
            }
        }
        /// <summary>
        /// Returns the surveys the user reaches through their group's survey packages.
        /// </summary>
        public static TalraRelCollection GetCollection(VelsaTix.LorreLio.User myUser)
        {
            return new SurveyCollection(myUser);
        }
        /// <summary>
        /// Returns only the surveys packaged for the group as a whole, not those in user-specific
        /// package rows.
        /// </summary>
        public static TalraRelCollection GetCollection(global::LorreLio.Group myGroup)
        {
            return new SurveyCollection(myGroup);
        }
        /// <summary>
        /// Returns an empty collection, because the parameterless constructor runs no query.
        /// </summary>
        public static TalraRelCollection GetCollection()
        {
            return new SurveyCollection();
        }
        /// <summary>
        /// Surveys hosted on one server and not flagged as deleted, sorted by name. Because
        /// serverId is an int, only a number goes into the formatted query.
        /// </summary>
        public static TalraRelCollection GetCollectionFromServer(int serverId)
        {
            string query = string.Format("SELECT * FROM AV_Surveys WHERE ServerId={0} and isDeleted=0 ORDER BY name", serverId);
            return new SurveyCollection(query);
        }
        /// <summary>
        /// A survey list filled from any query that returns AV_Surveys rows. Each row becomes a
        /// Survey built in fast mode, so no data sources are read per row.
        /// </summary>
        private class SurveyCollection : BasicListBase<TalraRel>, TalraRelCollection
        {
            public SurveyCollection()
            {
            }
            /// <summary>
            /// Joins surveys to the user's group through AV_GroupSurveyPackages and AV_Users.
            /// DISTINCT drops the repeats that occur when a survey sits in several of the group's
            /// packages.
            /// </summary>
            public SurveyCollection(VelsaTix.LorreLio.User myUser)
            {
                global::LorreLio.Right userRights = new global::LorreLio.Right(myUser.RightId);
                string offLine = string.Empty;
                // Users whose rights hide the Administration entry see only surveys with
                // IsOffLine=0; all others see offline surveys as well.
                if (!userRights.Administration["Administration"].Visible)
                    offLine = " AND IsOffLine=0";
                string query = string.Concat("SELECT DISTINCT AV_Surveys.* FROM (AV_Surveys INNER JOIN AV_GroupSurveyPackages ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId) INNER JOIN AV_Users ON AV_GroupSurveyPackages.GroupId = AV_Users.GroupId WHERE AV_Users.UserId=", myUser.Id.ToString(), " AND AV_Surveys.isDeleted=0", offLine, " ORDER BY AV_Surveys.name");
                Init(query);
            }
            public SurveyCollection(global::LorreLio.Group myGroup)
            {
                // UserId=0 keeps only the package rows that apply to the whole group, not those
                // tied to a single user.
                string query = "SELECT DISTINCT AV_Surveys.* FROM AV_Surveys INNER JOIN AV_GroupSurveyPackages ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId WHERE AV_GroupSurveyPackages.GroupId=" + myGroup.Id + " AND AV_GroupSurveyPackages.UserId=0 AND AV_Surveys.isDeleted=0 ORDER BY AV_Surveys.name";
                Init(query);
            }
            public SurveyCollection(string sqlQuery)
            {
                Init(sqlQuery);
            }
            /// <summary>
            /// Reads the AV_Surveys schema once and reuses it for every row's DbObjectComposite,
            /// with SurveyId as the key field and Name as the name field.
            /// </summary>
            private void Init(string sqlQuery)
            {
                Query _myQuery = QueryFactory.GetQuery();
                DataTable schemaTable = _myQuery.GetSchemaTable("AV_Surveys");
                IDataReader reader = _myQuery.GetReader(sqlQuery);
                while (reader.Read())
                {
                    DbObjectComposite dbObjectComposite = new DbObjectComposite("AV_Surveys", "SurveyId", "Name", schemaTable, reader);
                    Add(new Survey(dbObjectComposite, true));
                }
                reader.Close();
            }
            /// <summary>
            /// Appends each survey's own JSON object, which holds only id, name and description.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder output = new JSONBuilder();
                foreach (TalraRel survey in this)
                    output.Append(survey.ToJSON());
                return output.ToString();
            }
        }
        /// <summary>
        /// Pairs the source survey's items with the target survey's items of the same name, so a
        /// source id can be translated into its counterpart in the target.
        /// </summary>
        [CLSCompliant(false)]
        public static TalraRelsEquivalenceMap GetEquivalenceMap(TalraRel source, TalraRel target)
        {
            return new SurveyEquivalenceMap(source, target);
        }
        /// <summary>
        /// Matches calculated questions, subpopulations and weightings between two surveys by exact
        /// name. Each of the three kinds has its own table, keyed by the source item's id with the
        /// target object as the value. The Get methods return null for source ids that have no
        /// counterpart.
        /// </summary>
        private class SurveyEquivalenceMap : TalraRelsEquivalenceMap
        {
            public SurveyEquivalenceMap(TalraRel source, TalraRel target)
            {
                Source = source;
                Target = target;
                // The current user is read before the null check, and each collection is fetched
                // for that user, so only items the user can see are paired.
                _mCurrentUser = AppContext.GetUser();
                // If either survey is missing, all three maps stay empty, every Has method returns
                // false and every Get method returns null.
                if (Source == null || Target == null)
                    return;
                CreateCalculatedQuestionsMap();
                CreateSubPopulationsMap();
                CreateWeightingsMap();
            }
            /// <summary>
            /// If several source subpopulations share a name, the first one in collection order
            /// keeps that name and the others get no entry. If a target name appears twice, the
            /// same source id is mapped twice and Add keeps the last target. For example, source
            /// {Men: 5} and a target Men with id 9 give the entry 5 → that target.
            /// </summary>
            private void CreateSubPopulationsMap()
            {
                ISubPopulationCollection sourceSubPopulations = SubPopulationFactory.GetCollection(Source.Id, _mCurrentUser);
                Hashtable sourceSubPops = new Hashtable();
                foreach (ISubPopulation subPopulation in sourceSubPopulations)
                {
                    if (!sourceSubPops.ContainsKey(subPopulation.Name))
                        sourceSubPops.Add(subPopulation.Name, subPopulation.Id);
                }
                ISubPopulationCollection targetSubPopulations = SubPopulationFactory.GetCollection(Target.Id, _mCurrentUser);
                foreach (ISubPopulation subPopulation in targetSubPopulations)
                {
                    if (sourceSubPops.ContainsKey(subPopulation.Name))
                        Add((int)sourceSubPops[subPopulation.Name], subPopulation);
                }
            }
            /// <summary>
            /// Same name matching as for subpopulations: the first source question wins a shared
            /// name, and the last matching target is the one kept.
            /// </summary>
            private void CreateCalculatedQuestionsMap()
            {
                ICalculatedQuestionCollection sourceCalcQuestions = CalculatedQuestionFactory.GetCollection(Source.Id, _mCurrentUser);
                Hashtable scq = new Hashtable();
                foreach (ICalculatedQuestion calculatedQuestion in sourceCalcQuestions)
                {
                    if (!scq.ContainsKey(calculatedQuestion.Name))
                        scq.Add(calculatedQuestion.Name, calculatedQuestion.Id);
                }
                ICalculatedQuestionCollection targetCalcQuestions = CalculatedQuestionFactory.GetCollection(Target.Id, _mCurrentUser);
                foreach (ICalculatedQuestion calculatedQuestion in targetCalcQuestions)
                {
                    if (scq.ContainsKey(calculatedQuestion.Name))
                        Add((int)scq[calculatedQuestion.Name], calculatedQuestion);
                }
            }
            /// <summary>
            /// Same name matching as the other two maps, applied to weightings.
            /// </summary>
            private void CreateWeightingsMap()
            {
                IWeightingCollection sourceWeighting = WeightingFactory.GetCollection(Source.Id, _mCurrentUser);
                Hashtable swc = new Hashtable();
                foreach (IWeighting weighting in sourceWeighting)
                {
                    if (!swc.ContainsKey(weighting.Name))
                        swc.Add(weighting.Name, weighting.Id);
                }
                IWeightingCollection targetWeightings = WeightingFactory.GetCollection(Target.Id, _mCurrentUser);
                foreach (IWeighting weighting in targetWeightings)
                {
                    if (swc.ContainsKey(weighting.Name))
                        Add((int)swc[weighting.Name], weighting);
                }
            }
            /// <summary>
            /// The user whose visibility decides which source and target items are compared; it is
            /// fixed at construction.
            /// </summary>
            private readonly VelsaTix.LorreLio.User _mCurrentUser;
            public TalraRel Source { get; private set; }
            public TalraRel Target { get; private set; }
            /// <summary>
            /// Maps a source subpopulation id to the target subpopulation object.
            /// </summary>
            private readonly Hashtable _mSubPopMap = new Hashtable();
            /// <summary>
            /// Inserts the pair or overwrites an existing one, so adding the same source id again
            /// replaces the earlier target instead of throwing as Hashtable.Add would.
            /// </summary>
            public void Add(int sourceSubPopulationId, ISubPopulation targetSubPopulation)
            {
                if (_mSubPopMap.ContainsKey(sourceSubPopulationId))
                    _mSubPopMap[sourceSubPopulationId] = targetSubPopulation;
                else
                    _mSubPopMap.Add(sourceSubPopulationId, targetSubPopulation);
            }
            public bool HasTargetSubPopulation(int sourceSubPopulationId)
            {
                return _mSubPopMap.ContainsKey(sourceSubPopulationId);
            }
            /// <summary>
            /// Returns null when no target has been mapped for this source id.
            /// </summary>
            public ISubPopulation GetTargetSubPopulation(int sourceSubPopulationId)
            {
                if (HasTargetSubPopulation(sourceSubPopulationId))
                    return (ISubPopulation)_mSubPopMap[sourceSubPopulationId];
                return null;
            }
            /// <summary>
            /// Maps a source calculated question id to the target question object; its Add
            /// overwrites an existing entry in the same way.
            /// </summary>
            private readonly Hashtable _mCalcMap = new Hashtable();
            public void Add(int sourceCalculatedQuestionId, ICalculatedQuestion targetCalcualtedQuestion)
            {
                if (_mCalcMap.ContainsKey(sourceCalculatedQuestionId))
                    _mCalcMap[sourceCalculatedQuestionId] = targetCalcualtedQuestion;
                else
                    _mCalcMap.Add(sourceCalculatedQuestionId, targetCalcualtedQuestion);
            }
            public bool HasTargetCalculatedQuestion(int sourceCalcualatedQuestionId)
            {
                return _mCalcMap.ContainsKey(sourceCalcualatedQuestionId);
            }
            public ICalculatedQuestion GetTargetCalculatedQuestion(int sourceCalculatedQuestionId)
            {
                if (HasTargetCalculatedQuestion(sourceCalculatedQuestionId))
                    return (ICalculatedQuestion)_mCalcMap[sourceCalculatedQuestionId];
                return null;
            }
            /// <summary>
            /// Maps a source weighting id to the target weighting object; its Add overwrites an
            /// existing entry in the same way.
            /// </summary>
            private readonly Hashtable _mWeightMap = new Hashtable();
            public void Add(int sourceWeightingId, IWeighting targetWeighting)
            {
                if (_mWeightMap.ContainsKey(sourceWeightingId))
                    _mWeightMap[sourceWeightingId] = targetWeighting;
                else
                    _mWeightMap.Add(sourceWeightingId, targetWeighting);
            }
            public bool HasTargetWeighting(int sourceWeightingId)
            {
                return _mWeightMap.ContainsKey(sourceWeightingId);
            }
            public IWeighting GetTargetWeighting(int sourceWeightingId)
            {
                if (HasTargetWeighting(sourceWeightingId))
                    return (IWeighting)_mWeightMap[sourceWeightingId];
                return null;
            }
        }
        /// <summary>
        /// Reads a fresh list from the database on every call, independent of any Survey instance's
        /// cached list.
        /// </summary>
        public static IBasicList<TalraRelDataSource> GetSurveyDataSources(int surveyId)
        {
            return new SurveyDataSourceCollection(surveyId);
        }
        /// <summary>
        /// A survey's data sources as rows of AV_Survey_Categories, sorted by the Order column. The
        /// parameterless constructor gives an empty in-memory list for surveys that are not saved
        /// yet.
        /// </summary>
        private sealed class SurveyDataSourceCollection : BasicListBase<TalraRelDataSource>
        {
            public SurveyDataSourceCollection()
            {
            }
            public SurveyDataSourceCollection(int surveyId)
            {
                string query = "SELECT * FROM AV_Survey_Categories WHERE SurveyId=" + surveyId + " ORDER BY [Order]";
                Query databaseQuery = QueryFactory.GetQuery();
                IDataReader reader = databaseQuery.GetReader(query);
                // A failed query leaves the list empty and records no error; Survey treats this
                // the same as a survey with no sources.
                if (reader == null)
                    return;
                // The schema is read once and shared by every row's field collection.
                DataTable schemaTable = databaseQuery.GetSchemaTable("AV_Survey_Categories");
                while (reader.Read())
                {
                    IDbFieldCollection dbFieldCollection = DbObjectFactory.GetDbFieldCollection(schemaTable, reader);
                    Add(new SurveyDataSource(dbFieldCollection));
                }
                reader.Close();
            }
        }
        /// <summary>
        /// Returns an unsaved survey whose data source list starts empty and in memory.
        /// </summary>
        public static TalraRel GetSurvey()
        {
            return new Survey();
        }
        /// <summary>
        /// Uses the survey already open in AppContext when its id matches, and otherwise loads one;
        /// returns null when the loaded id differs from the one asked for.
        /// </summary>
        public static TalraRel GetSurvey(int surveyId)
        {
            TalraRel survey = GetSurvey(surveyId, true);
            if (survey == null)
                return null;
            if (survey.Id != surveyId)
                return null;
            return survey;
        }
        /// <summary>
        /// With compareWithContext true, a matching context survey is returned as the same
        /// instance, so changes made through it affect the open survey. Otherwise a new Survey is
        /// loaded with its data sources. A load that does not end up with the requested id counts
        /// as not found and returns null.
        /// </summary>
        public static TalraRel GetSurvey(int surveyId, bool compareWithContext)
        {
            if (compareWithContext)
            {
                TalraRel context = AppContext.GetSurvey();
                if (context != null && context.Id == surveyId)
                    return context;
            }
            TalraRel newSurvey = new Survey(surveyId, false);
            if (newSurvey.Id != surveyId)
                return null;
            return newSurvey;
        }
        /// <summary>
        /// Builds a full survey from an existing row, so its data sources are read from the
        /// database.
        /// </summary>
        public static TalraRel GetSurvey(DbObjectComposite dbObject)
        {
            return new Survey(dbObject, false);
        }
        public static TalraRel GetSurvey(DbObjectComposite dbObject, bool fastLoad)
        {
            return new Survey(dbObject, fastLoad);
        }
        /// <summary>
        /// Searches only the current user's surveys, which come in name order, and compares names
        /// case-sensitively with ==. Returns the first match, or null when there is no user or no
        /// match.
        /// </summary>
        public static TalraRel GetSurveyByName(string name)
        {
            VelsaTix.LorreLio.User user = AppContext.GetUser();
            if (user == null)
                return null;
            TalraRelCollection surveyCollection = GetCollection(user);
            IEnumerator<TalraRel> enumerator = surveyCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Name == name)
                    return enumerator.Current;
            }
            return null;
        }
        /// <summary>
        /// Hands the reload of every survey to the replicable command and returns its result.
        /// </summary>
        public static bool ReloadAllSurveys()
        {
            IAVSReplicableCommand avsCmnd = AppContext.GetAVSReplicableCommand();
            return avsCmnd.ReloadAllSurveys();
        }
        /// <summary>
        /// Wraps a row of AV_Surveys. The server id is held in a separate field that Save writes
        /// into the row. Data sources are read at construction unless fast load is asked for, and
        /// languages are read when first used.
        /// </summary>
        private sealed class Survey : DbObjectBase, TalraRel
        {
            public Survey()
            {
                // Starts with server id 0, which differs from DontOpenSurvey. A caller must set
                // ServerId to DontOpenSurvey to have Save pick a server.
                Init("AV_Surveys", "SurveyId", "Name");
                _mArrDataSources = new SurveyDataSourceCollection();
            }
            public Survey(int surveyId, bool fastLoad)
            {
                Init("AV_Surveys", "SurveyId", "Name", surveyId);
                // The row's server id is copied, so that Save can later compare the stored value
                // with a newly set one.
                _mNServerId = MyDbObject["ServerId"].ValueAsInt;
                // Fast load leaves _mArrDataSources null. DataSource, Save and AddDataSource read
                // it from the database when they first need it.
                if (fastLoad)
                    return;
                _mArrDataSources = new SurveyDataSourceCollection(surveyId);
            }
            public Survey(DbObjectComposite dbObject, bool isFastLoad)
            {
                Init(dbObject);
                _mNServerId = MyDbObject["ServerId"].ValueAsInt;
                if (isFastLoad)
                    return;
                _mArrDataSources = new SurveyDataSourceCollection(Id);
            }
            /// <summary>
            /// Loads at most once per instance: once _mMyLanguages is set, later calls do nothing.
            /// If the row's default language is 0, the first visible language becomes the default
            /// in memory only, and the row is not saved here. For example, with language 3 hidden
            /// and language 7 visible, the default becomes 7.
            /// </summary>
            private void LoadLanguages()
            {
                if (_mMyLanguages != null)
                    return;
                _mMyLanguages = new SurveyLanguageCollection(Id);
                // With no languages, whether from an empty list or a failed control, the stored
                // default is left as it is.
                if (_mMyLanguages.Count == 0)
                    return;
                if (MyDbObject["DefaultLanguageId"].ValueAsInt == 0)
                {
                    for (IEnumerator<TalraRelLanguage> enumerator = _mMyLanguages.GetEnumerator(); enumerator.MoveNext(); )
                    {
                        if (enumerator.Current.Visible)
                        {
                            MyDbObject["DefaultLanguageId"].ValueAsInt = enumerator.Current.Id;
                            break;
                        }
                    }
                }
            }
            /// <summary>
            /// Looks for another row in the same table with the same name but a different id. The
            /// name passes through Query.FormatString before it is placed between quotes.
            /// </summary>
            protected override bool IsRiskOfDuplicate()
            {
                string checkDuplicatesQuery = "SELECT [" + MyDbObject.FieldId + "] FROM [" + MyDbObject.TableName + "] WHERE [" + MyDbObject.FieldName + "]='" + Query.FormatString(Name) + "' AND [" + MyDbObject.FieldId + "]<>" + Id;
                return IsRiskOfDuplicate(checkDuplicatesQuery);
            }
            /// <summary>
            /// Runs in this order: duplicate-name check, data source presence, licence checks for
            /// new surveys, server choice, row save, follow-up steps for a new survey, server move,
            /// then reopening the open survey. It returns false at the first failed step. If a data
            /// source fails to save for a new survey, the survey row has already been stored at
            /// that point.
            /// </summary>
            public override bool Save()
            {
                if (IsRiskOfDuplicate())
                    return false;
                // A survey must always have at least one data source; on a new survey they are
                // saved below, once the new survey id is known.
                if (_mArrDataSources == null)
                    _mArrDataSources = new SurveyDataSourceCollection(Id);
                if (_mArrDataSources.Count == 0)
                {
                    MyLastException = new Exception("At least one data source needed");
                    return false;
                }
                // An id of 0 means the row has not been inserted yet. It is captured before
                // MyDbObject.Save assigns the new id.
                bool newSurvey = Id == 0;
                ILicense licence;
                if (newSurvey)
                {
                    licence = LicenseFactory.GetLicense();
                    if (licence.GetState() != eLicenseState._elsSuccess)
                    {
                        MyLastException = new Exception("Incorrect licence information");
                        return false;
                    }
                    // Counts surveys that are not deleted. With MaxSurveys at 10 and 10 existing
                    // surveys, the new one is refused.
                    if (GetSurveyCount() >= licence.MaxSurveys)
                    {
                        MyLastException = new Exception("The max allowed number of surveys was reached");
                        return false;
                    }
                }
                // Until Save runs, the in-memory server id may still be DontOpenSurvey.
                if (_mNServerId == DontOpenSurvey)
                    _mNServerId = GetBetterServer();
                // A move counts only for an existing survey whose stored server id is non-zero and
                // differs from the new one. Changing from 0 to another server triggers no unload.
                bool hasServerChanged = !newSurvey && MyDbObject["ServerId"].ValueAsInt != 0 && MyDbObject["ServerId"].ValueAsInt != _mNServerId;
                // Kept before the row is overwritten, so that the unload below targets the
                // previous server.
                int oldServerId = MyDbObject["ServerId"].ValueAsInt;
                MyDbObject["ServerId"].Value = _mNServerId;
                if (!MyDbObject.Save())
                {
                    MyLastException = MyDbObject.LastException;
                    return false;
                }
                if (newSurvey)
                {
                    // The data sources were built before the survey had an id, so the id is set here
                    // after MyDbObject.Save has assigned it.
                    for (int i = 0; i < _mArrDataSources.Count; i++)
                    {
                        _mArrDataSources[i].SurveyId = Id;
                        if (!_mArrDataSources[i].Save())
                        {
                            MyLastException = _mArrDataSources[i].LastException;
                            return false;
                        }
                    }
                    // The command loads the survey on its server. Settings are then added for
                    // group 1, and also for the creating user's group when that group is not 1, so
                    // group 1 is never added twice. User infos are reloaded last.
                    IAVSReplicableCommand cmd = AppContext.GetAVSReplicableCommand();
                    cmd.LoadNewSurvey(Id, ServerId);
                    SurveySettingsFactory.AddSurvey(Id, 1);
                    VelsaTix.LorreLio.User user = AppContext.GetUser();
                    if (user.GroupId != 1)
                        SurveySettingsFactory.AddSurvey(Id, user.GroupId);
                    IAVSReplicableCommand helper = AppContext.GetAVSReplicableCommand();
                    helper.ReloadUserInfos();
                }
                // The survey is unloaded from its old server and then loaded on the new one, in
                // that order.
                if (hasServerChanged)
                {
                    IAVSReplicableCommand cmd = AppContext.GetAVSReplicableCommand();
                    cmd.UnloadSurvey(Id, oldServerId);
                    IAVSReplicableCommand cmd2 = AppContext.GetAVSReplicableCommand();
                    cmd2.LoadNewSurvey(Id, ServerId);
                }
                // When an existing survey that is currently open in AppContext is saved, it is
                // opened again.
                if (!newSurvey)
                {
                    TalraRel context = AppContext.GetSurvey();
                    if (context != null && context.Id == Id)
                        AppContext.OpenSurvey(Id);
                }
                return true;
            }
            /// <summary>
            /// Base deletion runs first. Only if it succeeds is the survey unloaded from its server
            /// and its tasks marked with IsDisabled=-1.
            /// </summary>
            public override bool Delete()
            {
                if (!base.Delete())
                    return false;
                IAVSReplicableCommand cmd = AppContext.GetAVSReplicableCommand();
                cmd.UnloadSurvey(Id, ServerId);
                string updateQuery = "UPDATE AV_Tasks SET IsDisabled=-1 WHERE SurveyId=" + Id;
                Query myQuery = QueryFactory.GetQuery();
                myQuery.Execute(updateQuery);
                return true;
            }
            /// <summary>
            /// Deletes the survey's dependent rows in one transaction, then calls base.Remove for
            /// the survey itself. Rows in AV_Package_RemovedItems and AV_FolderContent are keyed by
            /// package or folder rather than by survey, so those ids are read first and a delete is
            /// queued for each.
            /// </summary>
            public override bool Remove()
            {
                Query myQuery = QueryFactory.GetQuery();
                QueryTransaction transaction = new QueryTransaction();
                transaction.Add("DELETE FROM AV_GroupSurveyPackages WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Survey_Categories WHERE SurveyId=" + MyDbObject.Id);
                // These reads run before the transaction executes, so the package and folder ids
                // come from the data as it stands before any delete. Each reader is closed before
                // the next query.
                string query = "SELECT PackageId FROM AV_Packages WHERE SurveyId=" + MyDbObject.Id;
                IDataReader reader = myQuery.GetReader(query);
                while (reader.Read())
                    transaction.Add("DELETE FROM AV_Package_RemovedItems WHERE PackageId=" + reader["PackageId"].ToString());
                reader.Close();
                transaction.Add("DELETE FROM AV_Packages WHERE SurveyId=" + MyDbObject.Id);
                query = "SELECT FolderId FROM AV_Folders WHERE SurveyId=" + MyDbObject.Id;
                reader = myQuery.GetReader(query);
                while (reader.Read())
                    transaction.Add("DELETE FROM AV_FolderContent WHERE FolderId=" + reader["FolderId"].ToString());
                reader.Close();
                transaction.Add("DELETE FROM AV_Folders WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_GroupSurveyPlugIn WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Survey_Profiles WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Survey_RemovedLanguages WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Survey_SubPopulations WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Survey_Variables WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Survey_Weightings WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Tasks WHERE SurveyId=" + MyDbObject.Id);
                transaction.Add("DELETE FROM AV_Tasks WHERE SurveyId=" + MyDbObject.Id);
                myQuery.Execute(transaction);
                return base.Remove();
            }
            /// <summary>
            /// Returns the first source in Order, or null when there is none. The list is read
            /// again from the database when it is missing or empty, and otherwise the cached list
            /// is used as it is.
            /// </summary>
            public TalraRelDataSource DataSource
            {
                get
                {
                    if (_mArrDataSources == null)
                        _mArrDataSources = new SurveyDataSourceCollection(Id);
                    else if (_mArrDataSources.Count == 0)
                        _mArrDataSources = new SurveyDataSourceCollection(Id);
                    if (_mArrDataSources.Count == 0)
                        return null;
                    return _mArrDataSources[0];
                }
            }
            public string Description
            {
                get
                {
                    return MyDbObject["Description"].ValueAsString;
                }
                set
                {
                    MyDbObject["Description"].Value = value;
                }
            }
            /// <summary>
            /// Stored as an int and cast to the enum, so a stored value with no matching member
            /// passes through unchanged.
            /// </summary>
            public eCaptionType CaptionInTree
            {
                get
                {
                    return (eCaptionType)MyDbObject["CaptionInTree"].ValueAsInt;
                }
                set
                {
                    MyDbObject["CaptionInTree"].Value = (int)value;
                }
            }
            public eCaptionType CaptionInProfile
            {
                get
                {
                    return (eCaptionType)MyDbObject["CaptionInProfile"].ValueAsInt;
                }
                set
                {
                    MyDbObject["CaptionInProfile"].Value = (int)value;
                }
            }
            public bool IsShowDK
            {
                get
                {
                    return MyDbObject["IsShowDK"].ValueAsBool;
                }
                set
                {
                    MyDbObject["IsShowDK"].Value = value;
                }
            }
            public bool IsShowNA
            {
                get
                {
                    return MyDbObject["IsShowNA"].ValueAsBool;
                }
                set
                {
                    MyDbObject["IsShowNA"].Value = value;
                }
            }
            public bool SelectDKByDefault
            {
                get
                {
                    return MyDbObject["SelectDKByDefault"].ValueAsBool;
                }
                set
                {
                    MyDbObject["SelectDKByDefault"].Value = value;
                }
            }
            public bool SelectNAByDefault
            {
                get
                {
                    return MyDbObject["SelectNAByDefault"].ValueAsBool;
                }
                set
                {
                    MyDbObject["SelectNAByDefault"].Value = value;
                }
            }
            /// <summary>
            /// Both accessors load the languages first, so a stored 0 is replaced by the first
            /// visible language before the value is read or overwritten.
            /// </summary>
            public int DefaultLanguageId
            {
                get
                {
                    LoadLanguages();
                    return MyDbObject["DefaultLanguageId"].ValueAsInt;
                }
                set
                {
                    LoadLanguages();
                    MyDbObject["DefaultLanguageId"].Value = value;
                }
            }
            /// <summary>
            /// An OLE Automation date stored as a double and written by SetLastUsedToNow; it has no
            /// setter.
            /// </summary>
            public double LastUsed
            {
                get
                {
                    return MyDbObject["LastUsed"].ValueAsDouble;
                }
            }
            public bool ShowCompletedOnly
            {
                get
                {
                    return MyDbObject["ShowCompletedOnly"].ValueAsBool;
                }
                set
                {
                    MyDbObject["ShowCompletedOnly"].Value = value;
                }
            }
            public bool ReloadData()
            {
                IAVSReplicableCommand avsCmnd = AppContext.GetAVSReplicableCommand();
                bool hasReloaded = avsCmnd.ReloadSurveyData(this);
                if (!hasReloaded)
                    MyLastException = avsCmnd.LastException;
                return hasReloaded;
            }
            /// <summary>
            /// Writes the local time as an OA date and saves only the underlying row, so none of
            /// the checks in Survey.Save run.
            /// </summary>
            public void SetLastUsedToNow()
            {
                MyDbObject["LastUsed"].Value = DateTime.Now.ToOADate();
                MyDbObject.Save();
            }
            /// <summary>
            /// SurveyState queries the control in its constructor, so each call returns a fresh
            /// snapshot.
            /// </summary>
            public TalraRelState GetSurveyState()
            {
                return new SurveyState(this);
            }
            /// <summary>
            /// For DIMENSION sources, builds an OLE DB connection string from the file path and a
            /// component chosen by file extension; other types keep the path as the connection
            /// string. The new source is named after the file with ".qes" removed, and its Order is
            /// the current count, so the first source gets 0.
            /// </summary>
            public bool AddDataSource(string filePath, eDataSourceType dataSourceType)
            {
                string connectionString = filePath;
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                if (dataSourceType == eDataSourceType.DIMENSION)
                {
                    string data_source_type = string.Empty;
                    // Replace removes every dot before one is added back in front, so ".sav" stays
                    // ".sav". A file without an extension gives "." and an empty component. The
                    // comparisons are case-sensitive, so ".SAV" also gives an empty component.
                    string file_extension = "." + fileInfo.Extension.Replace(".", string.Empty);
                    if (file_extension == ".pkd")
                        data_source_type = "mrQvDsc";
                    else if (file_extension == ".sav")
                        data_source_type = "mrSavDsc";
                    // The path fills Location and Initial Catalog, and the chosen component fills
                    // Data Source and MR Init MDSC.
                    connectionString = string.Format("Provider=mrOleDB.Provider;Persist Security Info=False;User ID=\"\";Data Source={1};Location={0};Extended Properties=\"\";Initial Catalog={0};Mode=ReadWrite;MR Init MDSC={1};MR Init MDM Version=\"\";MR Init MDM Language=\"\";MR Init MDM Context=\"\";MR Init MDM Label Type=\"\";MR Init MDM Access=0;MR Init MDM DataSource Use=0;MR Init MDM Version Variable=False;MR Init Category Names=0;MR Init Category Values=0;MR Init Allow Dirty=False;MR Init Validation=True;MR Init Input Locale=0;MR Init Output Locale=0;MR Init Project=\"\";MR Init Custom=\"\";MR Init MDM Document=\"\"", filePath, data_source_type);
                }
                // Loads any sources already saved, so that Order follows the existing ones.
                if (_mArrDataSources == null)
                    _mArrDataSources = new SurveyDataSourceCollection(Id);
                TalraRelDataSource newDataSource = new SurveyDataSource
                {
                    Name = fileInfo.Name.Replace(".qes", string.Empty),
                    Type = dataSourceType,
                    ConnectionString = connectionString,
                    SurveyId = Id,
                    Order = _mArrDataSources.Count
                };
                // A saved survey writes the source at once and reloads the list from the database;
                // an unsaved one keeps it in memory until Survey.Save stores them.
                if (Id != 0)
                {
                    if (!newDataSource.Save())
                    {
                        MyLastException = newDataSource.LastException;
                        return false;
                    }
                    // Read again so the list holds the new CategoryId and the database order.
                    _mArrDataSources = new SurveyDataSourceCollection(Id);
                }
                else
                {
                    _mArrDataSources.Add(newDataSource);
                }
                return true;
            }
            /// <summary>
            /// Has the command reload the survey itself. On failure the command's exception is
            /// copied into MyLastException.
            /// </summary>
            public bool Reload()
            {
                IAVSReplicableCommand avsCmnd = AppContext.GetAVSReplicableCommand();
                bool hasReloaded = avsCmnd.ReloadSurvey(this);
                if (!hasReloaded)
                    MyLastException = avsCmnd.LastException;
                return hasReloaded;
            }
            /// <summary>
            /// Deletes the row with that category id, then reads this survey's list again from the
            /// database.
            /// </summary>
            public bool RemoveDataSource(int dataSourceId)
            {
                string removeSql = "DELETE FROM AV_Survey_Categories WHERE CategoryId=" + dataSourceId;
                Query myQuery = QueryFactory.GetQuery();
                if (!myQuery.Execute(removeSql))
                {
                    MyLastException = myQuery.LastException;
                    return false;
                }
                _mArrDataSources = new SurveyDataSourceCollection(Id);
                return true;
            }
            /// <summary>
            /// Takes category ids separated by ";" and assigns Order 1, 2, 3 and so on in the given
            /// sequence, all in one transaction. The number of split parts must equal Count minus
            /// one. For "12;15", id 12 gets Order 1 and id 15 gets Order 2.
            /// </summary>
            public bool SetDataSourcesOrder(string order)
            {
                string[] ids = order.Split(';');
                if (ids.Length != _mArrDataSources.Count - 1)
                {
                    MyLastException = new Exception("The count of ids don't match");
                    return false;
                }
                QueryTransaction transaction = new QueryTransaction();
                int sqlOrder = 1;
                // Empty parts are skipped without using up an order number. A non-numeric id
                // returns false before anything is executed.
                foreach (string id in ids.Where(id => id != string.Empty))
                {
                    int categoryId;
                    if (!int.TryParse(id, out categoryId))
                    {
                        MyLastException = new Exception("Invalid data source id");
                        return false;
                    }
                    transaction.Add(string.Format("UPDATE AV_Survey_Categories SET [Order]={0} WHERE CategoryId={1}", sqlOrder, categoryId));
                    sqlOrder++;
                }
                Query myQuery = QueryFactory.GetQuery();
                if (!myQuery.Execute(transaction))
                {
                    MyLastException = myQuery.LastException;
                    return false;
                }
                _mArrDataSources = new SurveyDataSourceCollection(Id);
                return true;
            }
            /// <summary>
            /// Among root servers whose loading mode is not the enum's default, picks the one with
            /// the lowest peak memory; on a tie the earlier server is kept. For example, peaks of
            /// 800, -1 and 500 select the third server. If none qualifies, it picks the server with
            /// the fewest surveys, and failing that the current server.
            /// </summary>
            private int GetBetterServer()
            {
                IServerCollection myServers = ServerFactory.GetRootServerCollection();
                IEnumerator<IServer> enumerator = myServers.GetEnumerator();
                long peakMemoy = -1;
                IServer betterServer = null;
                while (enumerator.MoveNext())
                {
                    // Servers with the default loading mode are skipped in both passes.
                    if (enumerator.Current.SyvonixVistaServer.LoadingMode != default(eServerLoadingMode))
                    {
                        long peakCurrentServer = enumerator.Current.SyvonixVistaServer.GetPeakMemoryUsage();
                        // A server whose memory reads -1 (bad connection) is never a candidate.
                        if (peakCurrentServer == -1)
                            continue;
                        if (betterServer == null)
                        {
                            peakMemoy = peakCurrentServer;
                            betterServer = enumerator.Current;
                        }
                        else if (peakCurrentServer != -1 && peakCurrentServer < peakMemoy)
                        {
                            peakMemoy = peakCurrentServer;
                            betterServer = enumerator.Current;
                        }
                    }
                }
                // This fallback only runs when the memory pass found no server, e.g. when every
                // eligible server's memory reads -1.
                int surveysCount = -1;
                if (betterServer == null)
                {
                    // Resets the same enumerator for the second pass, so this relies on the
                    // collection's enumerator supporting Reset.
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.SyvonixVistaServer.LoadingMode != default(eServerLoadingMode))
                        {
                            int currentSurveysCount = enumerator.Current.GetSurveysCount();
                            if (betterServer == null)
                            {
                                surveysCount = currentSurveysCount;
                                betterServer = enumerator.Current;
                            }
                            else if (currentSurveysCount < surveysCount)
                            {
                                surveysCount = currentSurveysCount;
                                betterServer = enumerator.Current;
                            }
                        }
                    }
                }
                // Final fallback when neither pass selected a server.
                if (betterServer == null)
                    betterServer = ServerFactory.GetCurrentServer();
                return betterServer.Id;
            }
            public bool UseInvertData
            {
                get
                {
                    return MyDbObject["IsInverted"].ValueAsBool;
                }
                set
                {
                    MyDbObject["IsInverted"].Value = value;
                }
            }
            /// <summary>
            /// Setting this changes only the in-memory value. The next Save writes it into the row
            /// and, for an existing survey, moves the survey to that server.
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
            public int CCASurveyId
            {
                get
                {
                    return MyDbObject["CCASurveyId"].ValueAsInt;
                }
                set
                {
                    MyDbObject["CCASurveyId"].Value = value;
                }
            }
            public int CCAServerId
            {
                get
                {
                    return MyDbObject["CCAServerId"].ValueAsInt;
                }
                set
                {
                    MyDbObject["CCAServerId"].Value = value;
                }
            }
            public eDataStorageType DataStorageType
            {
                get
                {
                    return (eDataStorageType)MyDbObject["DataStorage"].ValueAsInt;
                }
                set
                {
                    MyDbObject["DataStorage"].Value = (int)value;
                }
            }
            /// <summary>
            /// The setter loads first, so a missing default language is still filled from the
            /// survey's own languages before the list is replaced.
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
            private TalraRelLanguageCollection _mMyLanguages;
            private SurveyDataSourceCollection _mArrDataSources;
            private int _mNServerId;
            /// <summary>
            /// Writes only id, name and description.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder output = new JSONBuilder();
                output.OpenObject();
                output.Append("id", Id);
                output.Append("name", Name);
                output.Append("description", Description);
                output.CloseObject();
                return output.ToString();
            }
        }
        /// <summary>
        /// A single AV_Survey_Categories row held as a field collection. The Path column holds the
        /// connection string, CategoryId is the id, and an id of 0 means the row has not been
        /// inserted.
        /// </summary>
        private class SurveyDataSource : TalraRelDataSource
        {
            private readonly Query _mMyQuery;
            private IDbFieldCollection _mArrDbFields;
            public SurveyDataSource()
            {
                LastException = null;
                _mMyQuery = QueryFactory.GetQuery();
                // A new source gets fields built from the table schema, with no row behind them.
                _mArrDbFields = DbObjectFactory.GetDbFieldCollection(_mMyQuery.GetSchemaTable("AV_Survey_Categories"));
            }
            public SurveyDataSource(IDbFieldCollection fields)
            {
                LastException = null;
                _mMyQuery = QueryFactory.GetQuery();
                _mArrDbFields = fields;
            }
            public int Id
            {
                get
                {
                    return _mArrDbFields["CategoryId"].ValueAsInt;
                }
            }
            public string Name
            {
                get
                {
                    return _mArrDbFields["Name"].ValueAsString;
                }
                set
                {
                    _mArrDbFields["Name"].Value = value;
                }
            }
            public string ConnectionString
            {
                get
                {
                    return _mArrDbFields["Path"].ValueAsString;
                }
                set
                {
                    _mArrDbFields["Path"].Value = value;
                }
            }
            public int SurveyId
            {
                get
                {
                    return _mArrDbFields["SurveyId"].ValueAsInt;
                }
                set
                {
                    _mArrDbFields["SurveyId"].Value = value;
                }
            }
            public int Order
            {
                get
                {
                    return _mArrDbFields["Order"].ValueAsInt;
                }
                set
                {
                    _mArrDbFields["Order"].Value = value;
                }
            }
            public eDataSourceType Type
            {
                get
                {
                    return (eDataSourceType)_mArrDbFields["Type"].ValueAsInt;
                }
                set
                {
                    _mArrDbFields["Type"].Value = (int)value;
                }
            }
            /// <summary>
            /// Inserts when Id is 0, then reads the row back by its new id so the fields include
            /// the generated CategoryId; otherwise it updates the row by id. Failures set
            /// LastException and return false.
            /// </summary>
            public bool Save()
            {
                // The flag is set on every call, before either statement is built.
                _mArrDbFields["CategoryId"].IsAutoIncrement = true;
                if (Id == 0)
                {
                    string insertClause = Query.GetInsertQuery("AV_Survey_Categories", _mArrDbFields);
                    int newCategoryId = 0;
                    if (!_mMyQuery.Execute(insertClause, ref newCategoryId, "AV_Survey_Categories", "CategoryId"))
                    {
                        LastException = _mMyQuery.LastException;
                        return false;
                    }
                    string selectClause = "SELECT * FROM AV_Survey_Categories WHERE CategoryId=" + newCategoryId;
                    IDataReader reader = _mMyQuery.GetReader(selectClause);
                    DataTable schemaTable = _mMyQuery.GetSchemaTable("AV_Survey_Categories");
                    // If the read-back fails or finds no row, the fields keep their earlier values
                    // with Id 0, so a later Save would insert again.
                    if (reader != null)
                    {
                        if (reader.Read())
                            _mArrDbFields = DbObjectFactory.GetDbFieldCollection(schemaTable, reader);
                        reader.Close();
                    }
                }
                else
                {
                    string updateClause = Query.GetUpdateQuery("AV_Survey_Categories", _mArrDbFields, " WHERE CategoryId=" + Id);
                    if (!_mMyQuery.Execute(updateClause))
                    {
                        LastException = _mMyQuery.LastException;
                        return false;
                    }
                }
                return true;
            }
            public Exception LastException { get; private set; }
        }
        /// <summary>
        /// Counts survey rows that are not deleted and returns 0 when the query fails; Save uses it
        /// for the licence limit.
        /// </summary>
        public static int GetSurveyCount()
        {
            Query myQuery = QueryFactory.GetQuery();
            IDataReader reader = myQuery.GetReader("Select Count(SurveyId) As CountOfSurveys FROM AV_Surveys WHERE isDeleted=0");
            if (reader == null)
                return 0;
            int count = 0;
            if (reader.Read())
                count = Converter.ToInt(reader["CountOfSurveys"].ToString());
            reader.Close();
            return count;
        }
        /// <summary>
        /// The inverter loads the survey at construction without the context shortcut; every other
        /// check waits until an inversion is started.
        /// </summary>
        public static TalraRelInverter GetInverter(int surveyId, eInversionType inversionType)
        {
            return new SurveyInverter(surveyId, inversionType);
        }

        /// <summary>
        /// Starts an inversion on the control, then polls once per second until Refresh sees an
        /// error or success. The events start as empty delegates, so they can be raised without a
        /// null check.
        /// </summary>
        private class SurveyInverter : TalraRelInverter
        {
            public event ProgressChanged OnProgressChanged = delegate { };
            public event Reloading OnReloading = delegate { };
            public event Success OnSuccess = delegate { };
            public event Error OnError = delegate { };
            public event Done OnDone = delegate { };

            private readonly TalraRel _survey;
            public int ErrorCode { get; private set; }
            public int PercentageDone { get; private set; }
            public bool IsRunning { get; private set; }
            public bool HasFailed { get; private set; }
            public eInversionType InversionType { get; private set; }
            public System.Exception LastException { get; private set; }
            TalraRel TalraRelInverter.Survey
            {
                get { return _survey; }
            }
            /// <summary>
            /// Set by InitializeInversion; StartInversion and Refresh need it before they can run.
            /// </summary>
            private IAnalyse _avsControl;
            private int _inversionId;

            /// <summary>
            /// A survey that fails to load leaves _survey null, which InitializeInversion reports
            /// as an error.
            /// </summary>
            public SurveyInverter(int surveyId, eInversionType inversionType)
            {
                _survey = SurveyFactory.GetSurvey(surveyId, false);
                InversionType = inversionType;
            }

            /// <summary>
            /// Maps the control's progress value. A negative value is an error code. 101 means
            /// success and ends the loop. 100 raises OnReloading and is still reported as progress.
            /// Any other value only updates progress: 42, for example, raises OnProgressChanged(42)
            /// unless 42 was the last value reported.
            /// </summary>
            public void Refresh()
            {
                var progression = _avsControl.GetInversionDone(_inversionId);

                if (progression < 0)
                {
                    TriggerError(progression);
                    return;
                }

                // This check comes before the one for 100, so 101 raises no progress event.
                if (progression == 101)
                {
                    TriggerSuccess();
                    return;
                }

                if (progression == 100)
                {
                    OnReloading(this);
                }

                TriggerProgression(progression);
            }

            /// <summary>
            /// Blocks for the whole polling loop. Returns false if a check fails before the start
            /// or if the run fails.
            /// </summary>
            public bool StartSynch()
            {
                if (!InitializeInversion())
                    return false;
                StartInversion();
                return !HasFailed;
            }

            /// <summary>
            /// Returns true as soon as the thread starts. The result then arrives through events
            /// and HasFailed, and those events are raised on the worker thread.
            /// </summary>
            public bool StartAsynch()
            {
                if (!InitializeInversion())
                    return false;
                var inversionThreadStarter = new ThreadStart(StartInversion);
                Thread inversionThread = new Thread(inversionThreadStarter);
                inversionThread.Start();
                return true;
            }

            /// <summary>
            /// An inversion id of 0 or less is passed on as an error code. IsRunning is set only
            /// after a valid id arrives, and TriggerError or TriggerSuccess clears it, which ends
            /// the loop.
            /// </summary>
            private void StartInversion()
            {
                // Resets again, so an inverter that is started again begins from a clean state.
                ResetState();
                _inversionId = _avsControl.InvertSurvey((int)InversionType);
                if (_inversionId <= 0)
                {
                    TriggerError(_inversionId);
                    return;
                }

                IsRunning = true;
                while (IsRunning)
                {
                    Thread.Sleep(1000);
                    Refresh();
                }
            }
            private void ResetState()
            {
                PercentageDone = 0;
                HasFailed = false;
                ErrorCode = 0;
                IsRunning = false;
            }

            /// <summary>
            /// Unless an exception is given, builds a message that includes the survey name when
            /// the survey exists. Raises OnError and then OnDone.
            /// </summary>
            private void TriggerError(int errorCode, System.Exception ex = null)
            {
                IsRunning = false;
                ErrorCode = errorCode;
                HasFailed = true;
                if (ex == null)
                    LastException = _survey != null ? new System.Exception("Could not invert the survey '" + _survey.Name + "' the error code is: " + errorCode) : new System.Exception("Could not invert the survey the error code is: " + errorCode);
                else
                    LastException = ex;
                OnError(this, errorCode);
                OnDone(this);
            }
            /// <summary>
            /// Repeated polls with the same value raise the event only once. Since ResetState sets
            /// the value to 0, a first reading of 0 raises nothing.
            /// </summary>
            private void TriggerProgression(int percentageDone)
            {
                if (PercentageDone == percentageDone)
                    return;

                PercentageDone = percentageDone;
                OnProgressChanged(this, percentageDone);
            }
            /// <summary>
            /// Raises OnSuccess and then OnDone; PercentageDone keeps the last value reported.
            /// </summary>
            private void TriggerSuccess()
            {
                IsRunning = false;
                OnSuccess(this);
                OnDone(this);
            }
            /// <summary>
            /// Checks in order that the survey exists, is not deleted, is not in error, is loaded
            /// and is not already inverting, and that a control can be obtained. Each failure uses
            /// error code 0 with its own exception and raises OnError and OnDone.
            /// </summary>
            private bool InitializeInversion()
            {
                ResetState();
                if (_survey == null)
                {
                    TriggerError(0, new System.Exception("Cannot found the survey"));
                    return false;
                }
                if (_survey.IsDeleted)
                {
                    TriggerError(0, new System.Exception("Cannot invert and reload deleted survey"));
                    return false;
                }

                TalraRelState state = _survey.GetSurveyState();
                if (state.State == eSurveyGlobalState.InError)
                {
                    TriggerError(0, new System.Exception("The survey '" + _survey.Name + "' is in error state inside SyvonixVistaServer"));
                    return false;
                }
                if (state.State != eSurveyGlobalState.Loaded)
                {
                    TriggerError(0, new System.Exception("The survey '" + _survey.Name + "' is not loaded, state code is: " + state.State));
                    return false;
                }
                if (state.IsInverting)
                {
                    TriggerError(0, new System.Exception("The survey '" + _survey.Name + " is currently inverting"));
                    return false;
                }

                // Default settings aimed at this survey with language 0 are used to obtain the
                // control.
                TalraRelSettings surveySettings = SurveySettingsFactory.GetDefault();
                surveySettings.SurveyId = _survey.Id;
                surveySettings.LanguageId = 0;
                IServer avsServer = null;
                _avsControl = AppContext.GetSyvonixVistaCtrl(surveySettings, ref avsServer);

                if (_avsControl == null)
                {
                    TriggerError(0, new System.Exception("Cannot initialize the control"));
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// A snapshot of the survey as the control reports it, filled by Refresh in the
        /// constructor. If Refresh fails, the properties keep their defaults and LastException
        /// holds the reason; the constructor does not throw.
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
                TalraRelSettings surveySettings = SurveySettingsFactory.GetDefault();
                surveySettings.SurveyId = _survey.Id;
                surveySettings.LanguageId = 0;
                IServer avsServer = null;
                IAnalyse avsControl = AppContext.GetSyvonixVistaCtrl(surveySettings, ref avsServer);
                if (avsControl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                DorreVan.Survey pSurveyInformations = new DorreVan.Survey();
                short ret;

                // Any non-zero return counts as a failure and is reported with its code. Values
                // from an earlier successful Refresh are kept.
                ret = avsControl.GetSurveyInformation(_survey.Id, pSurveyInformations);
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

            /// <summary>
            /// Maps the five known states to lowercase keys for JSON; any other state gives an
            /// empty string.
            /// </summary>
            private string StatusAsString()
            {
                string result = "";
                switch (State)
                {
                    case eSurveyGlobalState.NotLoaded:
                        result = "notLoaded";
                        break;
                    case eSurveyGlobalState.Loading:
                        result = "loading";
                        break;
                    case eSurveyGlobalState.Loaded:
                        result = "loaded";
                        break;
                    case eSurveyGlobalState.InError:
                        result = "error";
                        break;
                    case eSurveyGlobalState.ToBeDeleted:
                        result = "toBeDeleted";
                        break;
                }
                return result;
            }

            /// <summary>
            /// CalculatedQuestionCount and InversionProgress are not written. Both times are
            /// converted to ISO dates through Converter.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder output = new JSONBuilder();
                output.OpenObject();
                output.Append("interviewCount", InterviewCount);
                output.Append("questionCount", QuestionCount);
                output.Append("status", StatusAsString());
                output.Append("isInverted", IsInverted);
                output.Append("isInverting", IsInverting);
                output.Append("surveyLoadedAt", Converter.ToISODate(LoadSurveyTime));
                output.Append("dataLoadedAt", Converter.ToISODate(LoadDataTime));
                output.CloseObject();
                return output.ToString();
            }
        }
    }
}
