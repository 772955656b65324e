/*
 * Loads, merges and saves per-survey settings rows of the AV_GroupSurveyPackages table at two
 * levels: a group row with UserId 0, and optional user rows that override it. The public static
 * methods are the entry points and hand out nested SurveySettings objects or
 * SurveySettingsCollection lists behind the TalraRelSettings interfaces. Inheritance rests on the
 * InheritsSettingsValue sentinel: when rows are merged in load order, a user row holding -9999 in
 * a column keeps the group's value, while raw reads keep the sentinel as stored. Saving replaces a
 * row by deleting on its key and inserting the current fields, and the collection renders the
 * visible entries as XML for the current user.
 */
using System;
using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// All public members are static; the class itself holds no instance state, only the sentinel
    /// constant and the nested types that do the loading and saving.
    /// </summary>
    [System.CLSCompliant(false)]
    public sealed class SurveySettingsFactory
    {
        #region private Classes
        /// <summary>
        /// List of settings rows, one per survey, filled once in a constructor from a query and
        /// paired with a lookup of the survey objects so ToXml can emit names and captions. Items
        /// are read with getRealValues true, so values appear as stored (sentinel included) and no
        /// item gets a nested UserSettings.
        /// </summary>
        private class SurveySettingsCollection : MelveZo.BasicListBase<TalraRelSettings>, TalraRelSettingsCollection
        {
            /// <summary>
            /// Survey objects keyed by their Id, filled by InitSurveyCollection; ToXml leaves out
            /// any settings item whose SurveyId has no entry here.
            /// </summary>
            System.Collections.Hashtable m_MySurveys;

            /// <summary>
            /// Group view: only group-level rows (UserId 0) of surveys not flagged deleted, so the
            /// list holds at most one row per survey, in survey name order.
            /// </summary>
            public SurveySettingsCollection(LorreLio.Group MyGroup)
            {
                // The join on AV_Surveys only filters out deleted surveys and supplies the sort
                // key; only AV_GroupSurveyPackages columns are returned.
                string SQLQuery = "SELECT AV_GroupSurveyPackages.* FROM AV_Surveys INNER JOIN AV_GroupSurveyPackages ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId WHERE (((AV_GroupSurveyPackages.GroupId)=" + MyGroup.Id + ") AND ((AV_GroupSurveyPackages.UserId)=0) AND ((AV_Surveys.isDeleted)=0)) ORDER BY AV_Surveys.Name;";
                InitCollection(SQLQuery);
                // Surveys are loaded separately from the settings rows; ToXml pairs the two by
                // SurveyId.
                InitSurveyCollection(SurveyFactory.GetCollection(MyGroup));
            }

            /// <summary>
            /// User view: for the user's group it fetches both the group row and the user's own row
            /// of each survey. Sorting by survey name, then GroupId, then UserId descending puts
            /// the user's row first, and InitCollection keeps only the first row per SurveyId.
            /// Example: with rows (group 3, user 0) and (group 3, user 12) for one survey, user 12
            /// gets the UserId 12 row, while a user with no own row gets the UserId 0 row.
            /// </summary>
            public SurveySettingsCollection(LorreLio.User MyUser)
            {
                string SQLQuery = @"SELECT AV_GroupSurveyPackages.*
                                        FROM (AV_GroupSurveyPackages INNER JOIN 
                                        (
                                            SELECT AV_GroupSurveyPackages.SurveyId, AV_GroupSurveyPackages.GroupId, AV_GroupSurveyPackages.UserId
                                            FROM AV_GroupSurveyPackages
                                            GROUP BY AV_GroupSurveyPackages.SurveyId, AV_GroupSurveyPackages.GroupId, AV_GroupSurveyPackages.UserId
                                            HAVING (((AV_GroupSurveyPackages.GroupId)={0}) AND ((AV_GroupSurveyPackages.UserId)=0 Or (AV_GroupSurveyPackages.UserId)={1}))
                                        ) AS SelectSurveys ON (AV_GroupSurveyPackages.UserId = SelectSurveys.UserId) AND (AV_GroupSurveyPackages.GroupId = SelectSurveys.GroupId) AND (AV_GroupSurveyPackages.SurveyId = SelectSurveys.SurveyId)) INNER JOIN AV_Surveys ON SelectSurveys.SurveyId = AV_Surveys.SurveyId
                                        ORDER BY AV_Surveys.Name, SelectSurveys.GroupId, SelectSurveys.UserId DESC";
                // Placeholder {0} takes the user's group id and {1} the user id, both used in the
                // HAVING clause.
                InitCollection(string.Format(SQLQuery, MyUser.GroupId, MyUser.Id));

                // The survey lookup is built from the user's group rather than from the user.
                LorreLio.Group MyGroup = new LorreLio.Group(MyUser.GroupId);
                InitSurveyCollection(SurveyFactory.GetCollection(MyGroup));
            }

            /// <summary>
            /// Copies the surveys into m_MySurveys by Id. If the enumeration yields the same Id
            /// twice, the first object is kept and later ones are skipped, instead of letting
            /// Hashtable.Add throw on a duplicate key.
            /// </summary>
            private void InitSurveyCollection(TalraRelCollection Surveys)
            {
                System.Collections.Generic.IEnumerator<TalraRel> GetSurveys = Surveys.GetEnumerator();
                m_MySurveys = new System.Collections.Hashtable();
                while (GetSurveys.MoveNext())
                {
                    if (!m_MySurveys.ContainsKey(GetSurveys.Current.Id))
                        m_MySurveys.Add(GetSurveys.Current.Id, GetSurveys.Current);
                }
            }

            /// <summary>
            /// Runs the query and adds one SurveySettings per distinct SurveyId in reader order, so
            /// the query's ORDER BY decides which row wins when a survey has several.
            /// </summary>
            private void InitCollection(string SQLQuery)
            {

                TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();
                System.Data.IDataReader DataReader = MyQuery.GetReader(SQLQuery);
                System.Collections.Hashtable Ids = new System.Collections.Hashtable();
                while (DataReader.Read())
                {
                    // Ids serves only as a seen-set; later rows for a SurveyId already added are
                    // dropped.
                    if (!Ids.ContainsKey(DataReader["SurveyId"]))
                    {
                        Add(new SurveySettings(DataReader, true));
                        Ids.Add(DataReader["SurveyId"], true);
                    }
                }
                DataReader.Close();
            }

            #region TalraRelsCollection Membres


            /// <summary>
            /// Builds a &lt;root&gt; element with one self-closing &lt;item&gt; per settings entry.
            /// An entry is left out when its resolved offline flag is true and the current user
            /// lacks administration rights, or when its SurveyId is missing from m_MySurveys.
            /// </summary>
            public string ToXml()
            {
                System.Collections.Generic.IEnumerator<TalraRelSettings> GetSurveys = GetEnumerator();
                System.Text.StringBuilder XmlCollection = new System.Text.StringBuilder();
                XmlCollection.Append("<root>");
                bool Admin = false;

                // Admin becomes true only when both the Administration and SurveysOfGroup entries
                // are visible; one of them alone is not enough.
                LorreLio.Right MyRight = AppContext.GetRight();
                if (MyRight.Administration["Administration"].Visible && MyRight.Administration["SurveysOfGroup"].Visible)
                    Admin = true;

                // Inherited offline flags are resolved against the current user from AppContext,
                // not against the user the collection was built for.
                LorreLio.User User = AppContext.GetUser();

                while (GetSurveys.MoveNext())
                {

                    TalraRelSettings SurveyGroup = GetSurveys.Current;
                    Boolean isOffLine;
                    // A raw row holding -9999 for IsOffLine inherits, so the flag is taken from
                    // the merged settings of this survey for the current user. Each such item
                    // costs one extra query through GetByUser.
                    if (SurveyGroup.IsOffLine == InheritsSettingsValue)
                    {
                        TalraRelSettings settings = SurveySettingsFactory.GetByUser(SurveyGroup.SurveyId, User);
                        isOffLine = Converter.ToBoolean(settings.IsOffLine);
                    }
                    else
                    {
                        isOffLine = Converter.ToBoolean(SurveyGroup.IsOffLine);
                    }
                    // Offline surveys are hidden from non-admins; admins see them too, marked with
                    // t set to 1.
                    if (!isOffLine || Admin)
                    {
                        if (m_MySurveys.ContainsKey(SurveyGroup.SurveyId))
                        {
                            TalraRel Survey = (TalraRel)m_MySurveys[SurveyGroup.SurveyId];
                            // The t attribute carries the resolved flag as 1 or 0.
                            int isOffLineInt = 0;
                            if (isOffLine)
                                isOffLineInt = 1;
                            // Name and description are HTML-encoded because they land inside
                            // attribute values. The package, subpopulation, weighting, universe
                            // and language ids come from the settings row, the captions from the
                            // survey, and the DK and NA flags are written as integers.
                            XmlCollection.AppendFormat("<item id=\"{0}\" c=\"{1}\" t=\"{2}\" d=\"{3}\" pId=\"{4}\" sId=\"{5}\" wId=\"{6}\" uId=\"{7}\" lgId=\"{8}\" cInTree=\"{9}\" cInProfile=\"{10}\" isDk=\"{11}\" isNa=\"{12}\" />", Survey.Id, Converter.HTMLEncode(Survey.Name), isOffLineInt, Converter.HTMLEncode(Survey.Description), SurveyGroup.PackageId, SurveyGroup.SubPopulationId, SurveyGroup.WeightingId, SurveyGroup.UniverseId, SurveyGroup.LanguageId, Survey.CaptionInTree, Survey.CaptionInProfile, Converter.ToInt(Survey.IsShowDK), Converter.ToInt(Survey.IsShowNA));
                        }
                    }
                }

                XmlCollection.Append("</root>");
                return XmlCollection.ToString();


            }

            #endregion
        }
        /// <summary>
        /// One settings row of a survey, or the merged result of a group row and a user row. Fields
        /// start from fixed defaults and Init overlays a record on them. UserSettings, when set,
        /// holds the user's own row and takes over saving.
        /// </summary>
        private class SurveySettings : ItemPropertiesBase, TalraRelSettings
        {
            /// <summary>
            /// Defaults only, with every key id 0; used by GetDefault and AddSurvey. Among the
            /// defaults, SettingsId and TabStyleId are 1, IsOffLine and PackageId are -1, the
            /// default-question ids are -1 and the filtered-question ids are 0.
            /// </summary>
            public SurveySettings()
            {
                LoadingOptions = string.Empty;
                FiltredQuestionsInEdgeMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInColMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInRowMode = eFiltredQuestionsMode.ExcludeSelection;
                UserSettings = null;
                LastException = null;
                SettingsId = 1;
                AllInterviewsSubPopulationId = -1;
                WaveIds = string.Empty;
                ChartTemplateId = 0;
                TabStyleId = 1;
                DefaultQuestionsInEdge = -1;
                DefaultQuestionsInColumn = -1;
                DefaultQuestionsInRow = -1;
                FiltredQuestionsInEdge = 0;
                FiltredQuestionsInColumn = 0;
                FiltredQuestionsInRow = 0;
                AllowedWaveIds = string.Empty;
                AllowedWeightingIds = string.Empty;
                IsOffLine = -1;
                PackageId = -1;
                LanguageId = 0;
                GroupId = 0;
                UserId = 0;
                SurveyId = 0;
                InitForSurveySettings();
            }

            /// <summary>
            /// Builds from the reader's current row after setting the same defaults. With
            /// getRealValues true every column is copied as stored, sentinel included; with false,
            /// a column holding -9999 keeps the default set just before.
            /// </summary>
            public SurveySettings(System.Data.IDataReader record, bool getRealValues)
            {
                LoadingOptions = string.Empty;
                FiltredQuestionsInEdgeMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInColMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInRowMode = eFiltredQuestionsMode.ExcludeSelection;
                UserSettings = null;
                LastException = null;
                SettingsId = 1;
                AllInterviewsSubPopulationId = -1;
                WaveIds = string.Empty;
                ChartTemplateId = 0;
                TabStyleId = 1;
                DefaultQuestionsInEdge = -1;
                DefaultQuestionsInColumn = -1;
                DefaultQuestionsInRow = -1;
                FiltredQuestionsInEdge = 0;
                FiltredQuestionsInColumn = 0;
                FiltredQuestionsInRow = 0;
                AllowedWaveIds = string.Empty;
                AllowedWeightingIds = string.Empty;
                IsOffLine = -1;
                PackageId = -1;
                LanguageId = 0;
                GroupId = 0;
                UserId = 0;
                SurveyId = 0;
                InitForSurveySettings();
                Init(record, getRealValues);
            }

            /// <summary>
            /// Merged settings for one user: defaults, then the group row, then the user's row,
            /// each overlaying the last. UserSettings starts as an all-inherit object, so a user
            /// without a row of their own still has one to edit and save.
            /// </summary>
            public SurveySettings(int surveyId, LorreLio.User myUser)
            {
                LoadingOptions = string.Empty;
                FiltredQuestionsInEdgeMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInColMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInRowMode = eFiltredQuestionsMode.ExcludeSelection;
                UserSettings = null;
                LastException = null;
                SettingsId = 1;
                AllInterviewsSubPopulationId = -1;
                WaveIds = string.Empty;
                ChartTemplateId = 0;
                TabStyleId = 1;
                DefaultQuestionsInEdge = -1;
                DefaultQuestionsInColumn = -1;
                DefaultQuestionsInRow = -1;
                FiltredQuestionsInEdge = 0;
                FiltredQuestionsInColumn = 0;
                FiltredQuestionsInRow = 0;
                AllowedWaveIds = string.Empty;
                AllowedWeightingIds = string.Empty;
                IsOffLine = -1;
                PackageId = -1;
                LanguageId = 0;
                InitForSurveySettings();

                // Must run before the query loop, because reading a user row replaces this default
                // with the user's stored row.
                InitDefaultUserSettings(myUser.Id, myUser.GroupId, surveyId);

                // Rows must match the survey and be either the group row (UserId 0) or the user's
                // row. The LEFT JOINs add one isDeleted flag per referenced weighting,
                // subpopulation, settings, tab style, chart template and profile, and Init checks
                // each flag through IsDeleted before taking the reference.
                string sqlQuery = string.Format(@"SELECT AV_GroupSurveyPackages.*, 
                                                      AV_Survey_Weightings.isDeleted AS WH, 
                                                      AV_Survey_SubPopulations.isDeleted AS SP, 
                                                      subpop.isDeleted AS DefaultSP, 
                                                      AV_Settings.isDeleted AS ST, 
                                                      AV_TabStyles.isDeleted AS TAB, 
                                                      AV_ChartTemplates.isDeleted AS CH, 
                                                      AV_NotProfileRow.isDeleted AS NQR, 
                                                      AV_NotProfileCol.isDeleted AS NQC,
                                                      AV_NotProfileEdge.isDeleted AS NQE,
                                                      AV_ProfileRow.isDeleted AS QR, 
                                                      AV_ProfileCol.isDeleted AS QC,
                                                      AV_ProfileEdge.isDeleted AS QE 
                                                    FROM (((((((((((AV_GroupSurveyPackages 
                                                      LEFT JOIN AV_Survey_Weightings ON AV_GroupSurveyPackages.WeightingId = AV_Survey_Weightings.WeightingId) 
                                                      LEFT JOIN AV_Survey_SubPopulations ON AV_GroupSurveyPackages.SubPopulationId = AV_Survey_SubPopulations.SubPopulationId) 
                                                      LEFT JOIN AV_Survey_SubPopulations as subpop ON AV_GroupSurveyPackages.DefaultSubPopulationId = subpop.SubPopulationId) 
                                                      LEFT JOIN AV_Settings ON AV_GroupSurveyPackages.SettingsId = AV_Settings.SettingsId) 
                                                      LEFT JOIN AV_ChartTemplates ON AV_GroupSurveyPackages.ChartTemplateId = AV_ChartTemplates.ChartTemplateId) 
                                                      LEFT JOIN AV_TabStyles ON AV_GroupSurveyPackages.TabStyleId = AV_TabStyles.TabStyleId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_NotProfileRow ON AV_GroupSurveyPackages.NotAllowedQuestionInRow = AV_NotProfileRow.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_NotProfileCol ON AV_GroupSurveyPackages.NotAllowedQuestionInCol = AV_NotProfileCol.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_NotProfileEdge ON AV_GroupSurveyPackages.NotAllowedQuestionInEdge = AV_NotProfileEdge.SurveyProfileId)
                                                      LEFT JOIN AV_Survey_Profiles AS AV_ProfileRow ON AV_GroupSurveyPackages.DefaultQuestionsInRow = AV_ProfileRow.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_ProfileCol ON AV_GroupSurveyPackages.DefaultQuestionsInColumn = AV_ProfileCol.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_ProfileEdge ON AV_GroupSurveyPackages.DefaultQuestionsInEdge = AV_ProfileEdge.SurveyProfileId
                                                WHERE (AV_GroupSurveyPackages.SurveyId={0}) AND 
                                                     ((AV_GroupSurveyPackages.GroupId={1} AND AV_GroupSurveyPackages.UserId=0)  OR 
                                                     (AV_GroupSurveyPackages.GroupId={1} AND AV_GroupSurveyPackages.UserId={2})) 
                                                ORDER BY AV_GroupSurveyPackages.UserId;", surveyId, myUser.GroupId, myUser.Id);

                TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();
                System.Data.IDataReader DataReader = MyQuery.GetReader(sqlQuery);
                // ORDER BY UserId returns the group row first, so the user's row overlays it.
                // Example: a group PackageId of 5 and a user PackageId of -9999 leave PackageId at
                // 5; a user PackageId of 8 gives 8.
                while (DataReader.Read())
                    Init(DataReader, false);
                DataReader.Close();
                // Set after the loop so the object carries the requested user's key even when no
                // row was found, or when only the group row was read and left UserId at 0.
                UserId = myUser.Id;
                GroupId = myUser.GroupId;
                SurveyId = surveyId;
            }

            /// <summary>
            /// Settings of the group row alone. User rows are never read, so UserSettings stays
            /// null and Save writes the group row itself; if no row exists, the defaults remain.
            /// </summary>
            public SurveySettings(int surveyId, LorreLio.Group myGroup)
            {
                LoadingOptions = string.Empty;
                FiltredQuestionsInEdgeMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInColMode = eFiltredQuestionsMode.ExcludeSelection;
                FiltredQuestionsInRowMode = eFiltredQuestionsMode.ExcludeSelection;
                UserSettings = null;
                LastException = null;
                SettingsId = 1;
                AllInterviewsSubPopulationId = -1;
                WaveIds = string.Empty;
                ChartTemplateId = 0;
                TabStyleId = 1;
                DefaultQuestionsInEdge = -1;
                DefaultQuestionsInColumn = -1;
                DefaultQuestionsInRow = -1;
                FiltredQuestionsInEdge = 0;
                FiltredQuestionsInColumn = 0;
                FiltredQuestionsInRow = 0;
                AllowedWaveIds = string.Empty;
                AllowedWeightingIds = string.Empty;
                IsOffLine = -1;
                PackageId = -1;
                LanguageId = 0;
                InitForSurveySettings();

                string sqlQuery = string.Format(@"SELECT AV_GroupSurveyPackages.*, 
                                                      AV_Survey_Weightings.isDeleted AS WH, 
                                                      AV_Survey_SubPopulations.isDeleted AS SP, 
                                                      subpop.isDeleted AS DefaultSP, 
                                                      AV_Settings.isDeleted AS ST, 
                                                      AV_TabStyles.isDeleted AS TAB, 
                                                      AV_ChartTemplates.isDeleted AS CH, 
                                                      AV_NotProfileRow.isDeleted AS NQR, 
                                                      AV_NotProfileCol.isDeleted AS NQC,
                                                      AV_NotProfileEdge.isDeleted AS NQE,
                                                      AV_ProfileRow.isDeleted AS QR, 
                                                      AV_ProfileCol.isDeleted AS QC,
                                                      AV_ProfileEdge.isDeleted AS QE
                                                    FROM (((((((((((AV_GroupSurveyPackages 
                                                      LEFT JOIN AV_Survey_Weightings ON AV_GroupSurveyPackages.WeightingId = AV_Survey_Weightings.WeightingId) 
                                                      LEFT JOIN AV_Survey_SubPopulations ON AV_GroupSurveyPackages.SubPopulationId = AV_Survey_SubPopulations.SubPopulationId) 
                                                      LEFT JOIN AV_Survey_SubPopulations as subpop ON AV_GroupSurveyPackages.DefaultSubPopulationId = subpop.SubPopulationId) 
                                                      LEFT JOIN AV_Settings ON AV_GroupSurveyPackages.SettingsId = AV_Settings.SettingsId) 
                                                      LEFT JOIN AV_ChartTemplates ON AV_GroupSurveyPackages.ChartTemplateId = AV_ChartTemplates.ChartTemplateId) 
                                                      LEFT JOIN AV_TabStyles ON AV_GroupSurveyPackages.TabStyleId = AV_TabStyles.TabStyleId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_NotProfileRow ON AV_GroupSurveyPackages.NotAllowedQuestionInRow = AV_NotProfileRow.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_NotProfileCol ON AV_GroupSurveyPackages.NotAllowedQuestionInCol = AV_NotProfileCol.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_NotProfileEdge ON AV_GroupSurveyPackages.NotAllowedQuestionInEdge = AV_NotProfileEdge.SurveyProfileId)
                                                      LEFT JOIN AV_Survey_Profiles AS AV_ProfileRow ON AV_GroupSurveyPackages.DefaultQuestionsInRow = AV_ProfileRow.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_ProfileCol ON AV_GroupSurveyPackages.DefaultQuestionsInColumn = AV_ProfileCol.SurveyProfileId) 
                                                      LEFT JOIN AV_Survey_Profiles AS AV_ProfileEdge ON AV_GroupSurveyPackages.DefaultQuestionsInEdge = AV_ProfileEdge.SurveyProfileId
                                                    WHERE (AV_GroupSurveyPackages.SurveyId={0}) AND 
                                                         (AV_GroupSurveyPackages.GroupId={1} AND AV_GroupSurveyPackages.UserId=0)
                                                    ORDER BY AV_GroupSurveyPackages.UserId;", surveyId, myGroup.Id);

                TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();
                System.Data.IDataReader DataReader = MyQuery.GetReader(sqlQuery);
                // Only the first matching row is read.
                if (DataReader.Read())
                    Init(DataReader, false);
                DataReader.Close();
                // Keys are forced to the requested group and survey, with UserId 0, whether or not
                // a row was found.
                UserId = 0;
                GroupId = myGroup.Id;
                SurveyId = surveyId;
            }

            /// <summary>
            /// Overlays this object with one record. GroupId, UserId and SurveyId are always copied
            /// and must be non-null integers because of the direct casts. Every other column goes
            /// through GetValue; references guarded by IsDeleted are skipped when the joined target
            /// is flagged deleted, which leaves the earlier value in place. Mode columns are read
            /// even when the matching question list is skipped.
            /// </summary>
            private void Init(System.Data.IDataReader record, bool getRealValues)
            {

                GroupId = (int)record["GroupId"];
                UserId = (int)record["UserId"];
                SurveyId = (int)record["SurveyId"];
                PackageId = (int)GetValue(PackageId, record["PackageId"], getRealValues);
                LanguageId = (int)GetValue(LanguageId, record["LanguageId"], getRealValues);
                IsOffLine = (int)GetValue(IsOffLine, record["IsOffLine"], getRealValues);

                FiltredQuestionsInRowMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInRowMode, record["NotAllowedQuestionInRowMode"], getRealValues);
                if (!IsDeleted(record, "NQR"))
                    FiltredQuestionsInRow = (int)GetValue(FiltredQuestionsInRow, record["NotAllowedQuestionInRow"], getRealValues);

                FiltredQuestionsInColMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInColMode, record["NotAllowedQuestionInColMode"], getRealValues);
                if (!IsDeleted(record, "NQC"))
                    FiltredQuestionsInColumn = (int)GetValue(FiltredQuestionsInColumn, record["NotAllowedQuestionInCol"], getRealValues);

                FiltredQuestionsInEdgeMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInEdgeMode, record["NotAllowedQuestionInEdgeMode"], getRealValues);
                if (!IsDeleted(record, "NQE"))
                    FiltredQuestionsInEdge = (int)GetValue(FiltredQuestionsInEdge, record["NotAllowedQuestionInEdge"], getRealValues);

                if (!IsDeleted(record, "QR"))
                    DefaultQuestionsInRow = (int)GetValue(DefaultQuestionsInRow, record["DefaultQuestionsInRow"], getRealValues);

                if (!IsDeleted(record, "QC"))
                    DefaultQuestionsInColumn = (int)GetValue(DefaultQuestionsInColumn, record["DefaultQuestionsInColumn"], getRealValues);

                if (!IsDeleted(record, "QE"))
                    DefaultQuestionsInEdge = (int)GetValue(DefaultQuestionsInEdge, record["DefaultQuestionsInEdge"], getRealValues);

                // String columns pass through ToString, so a database null becomes an empty
                // string, and a sentinel read with getRealValues false keeps the prior string.
                AllowedWeightingIds = GetValue(AllowedWeightingIds, record["AllowedWeighting"], getRealValues).ToString();

                LevelId = (int)GetValue(LevelId, record["LevelId"], getRealValues);

                // The SubPopulationId column feeds AllInterviewsSubPopulationId, while
                // DefaultSubPopulationId feeds SubPopulationId; Save maps them back the same way.
                if (!IsDeleted(record, "SP"))
                    AllInterviewsSubPopulationId = (int)GetValue(AllInterviewsSubPopulationId, record["SubPopulationId"], getRealValues);

                if (!IsDeleted(record, "DefaultSP"))
                    SubPopulationId = (int)GetValue(SubPopulationId, record["DefaultSubPopulationId"], getRealValues);

                if (!IsDeleted(record, "WH"))
                    WeightingId = (int)GetValue(WeightingId, record["WeightingId"], getRealValues);

                UniverseId = (int)GetValue(UniverseId, record["UniverseId"], getRealValues);
                WaveIds = GetValue(WaveIds, record["WaveIds"], getRealValues).ToString();
                AllowedWaveIds = GetValue(AllowedWaveIds, record["AllowedWaveIds"], getRealValues).ToString();
                if (!IsDeleted(record, "TAB"))
                    TabStyleId = (int)GetValue(TabStyleId, record["TabStyleId"], getRealValues);

                if (!IsDeleted(record, "CH"))
                    ChartTemplateId = (int)GetValue(ChartTemplateId, record["ChartTemplateId"], getRealValues);

                if (!IsDeleted(record, "ST"))
                    SettingsId = (int)GetValue(SettingsId, record["SettingsId"], getRealValues);

                LoadingOptions = GetValue(LoadingOptions, record["LoadingOptions"], getRealValues).ToString();
                // Only a user row read in merge mode stores a raw copy of itself as UserSettings,
                // replacing the all-inherit default. The nested read uses getRealValues true, so
                // it never recurses further and keeps -9999 wherever the user inherits.
                if (UserId > 0 && !getRealValues)
                {
                    UserSettings = new SurveySettings(record, true);
                }




            }

            /// <summary>
            /// Reads one joined isDeleted flag. Returns false when the column is absent (the
            /// collection queries have none, so GetOrdinal throws) or when it is null because the
            /// LEFT JOIN found no target; otherwise returns the stored boolean.
            /// </summary>
            private static bool IsDeleted(System.Data.IDataReader record, string fieldName)
            {
                int ordinal;
                try
                {
                    ordinal = record.GetOrdinal(fieldName);
                }
                catch
                {
                    return false;
                }

                if (!record.IsDBNull(ordinal))
                    return record.GetBoolean(ordinal);

                return false;
            }

            /// <summary>
            /// Seeds UserSettings with every field at -9999, strings as "-9999" and modes as
            /// InheritsFromGroup. Saving it before any change therefore writes a user row that
            /// inherits everything from the group; its own UserSettings is null, so it saves
            /// itself.
            /// </summary>
            private void InitDefaultUserSettings(int userId, int groupId, int surveyId)
            {
                UserSettings = new SurveySettings
                               {
                                   GroupId = groupId,
                                   UserId = userId,
                                   SurveyId = surveyId,
                                   PackageId = InheritsSettingsValue,
                                   LanguageId = InheritsSettingsValue,
                                   IsOffLine = InheritsSettingsValue,
                                   FiltredQuestionsInRow = InheritsSettingsValue,
                                   FiltredQuestionsInRowMode = eFiltredQuestionsMode.InheritsFromGroup,
                                   FiltredQuestionsInColumn = InheritsSettingsValue,
                                   FiltredQuestionsInColMode = eFiltredQuestionsMode.InheritsFromGroup,
                                   FiltredQuestionsInEdge = InheritsSettingsValue,
                                   FiltredQuestionsInEdgeMode = eFiltredQuestionsMode.InheritsFromGroup,
                                   DefaultQuestionsInRow = InheritsSettingsValue,
                                   DefaultQuestionsInColumn = InheritsSettingsValue,
                                   DefaultQuestionsInEdge = InheritsSettingsValue,
                                   AllowedWeightingIds = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                   AllowedWaveIds = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                   LevelId = InheritsSettingsValue,
                                   AllInterviewsSubPopulationId = InheritsSettingsValue,
                                   SubPopulationId = InheritsSettingsValue,
                                   WeightingId = InheritsSettingsValue,
                                   UniverseId = InheritsSettingsValue,
                                   WaveIds = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                   TabStyleId = InheritsSettingsValue,
                                   ChartTemplateId = InheritsSettingsValue,
                                   SettingsId = InheritsSettingsValue,
                                   LoadingOptions = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                               };
            }
            /// <summary>
            /// Chooses the value for one column. With getRealValues true the record value is
            /// returned untouched. Otherwise a value whose text is "-9999" returns defaultValue,
            /// which is the field's current value, so inheritance works; anything else, DBNull
            /// included, is returned as read.
            /// </summary>
            private static object GetValue(object defaultValue, object value, bool getRealValues)
            {
                if (getRealValues)
                    return value;
                if (value.ToString() == InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    return defaultValue;
                else
                    return value;
            }


            #region Membres de TalraRelSettings
            /// <summary>
            /// SurveyId, UserId and GroupId together form the key of the row that Save deletes and
            /// reinserts.
            /// </summary>
            public int SurveyId
            {
                get;
                set;
            }

            public int UserId
            {
                get;
                set;
            }

            public int GroupId
            {
                get;
                set;
            }
            public int LanguageId { get; set; }
            public int PackageId
            {
                get;
                set;
            }

            /// <summary>
            /// Stored in the SubPopulationId column, which differs from the SubPopulationId
            /// property; that property uses DefaultSubPopulationId.
            /// </summary>
            public int AllInterviewsSubPopulationId
            {
                get;
                set;
            }

            /// <summary>
            /// Raw value of the IsOffLine column, -1 by default. The value -9999 means inherit, and
            /// ToXml resolves it through GetByUser.
            /// </summary>
            public int IsOffLine { get; set; }

            /// <summary>
            /// Stored as text in the AllowedWeighting column.
            /// </summary>
            public string AllowedWeightingIds
            {
                get;
                set;
            }

            public string AllowedWaveIds
            {
                get;
                set;
            }

            /// <summary>
            /// Stored in NotAllowedQuestionInRow. The row, column and edge lists each pair with a
            /// mode property that is saved as an integer.
            /// </summary>
            public int FiltredQuestionsInRow
            {
                get;
                set;
            }

            public int FiltredQuestionsInColumn
            {
                get;
                set;
            }

            public int FiltredQuestionsInEdge
            {
                get;
                set;
            }

            /// <summary>
            /// Profile ids from the DefaultQuestions columns; -1 by default, and left unchanged
            /// when the joined profile is flagged deleted.
            /// </summary>
            public int DefaultQuestionsInRow
            {
                get;
                set;
            }

            public int DefaultQuestionsInColumn
            {
                get;
                set;
            }

            public int DefaultQuestionsInEdge
            {
                get;
                set;
            }

            public int TabStyleId
            {
                get;
                set;
            }

            public int ChartTemplateId
            {
                get;
                set;
            }

            public string WaveIds
            {
                get;
                set;
            }

            public int SettingsId
            {
                get;
                set;
            }

            /// <summary>
            /// Joins language, package, allowed weightings, allowed waves and waves with dashes.
            /// </summary>
            public string GetCacheHash()
            {
                // Example: LanguageId 2, PackageId 5, AllowedWeightingIds "1,3", an empty
                // AllowedWaveIds and WaveIds "4" give "2-5-1,3--4". Empty parts leave adjacent
                // dashes, and every other field is ignored.
                return string.Format("{0}-{1}-{2}-{3}-{4}", LanguageId, PackageId, AllowedWeightingIds, AllowedWaveIds, WaveIds);
            }

            /// <summary>
            /// Writes the settings back by deleting the row keyed by SurveyId, GroupId and UserId,
            /// then inserting all fields. When UserSettings is set, only that nested object is
            /// saved, and its failure is copied into LastException; the outer object's own values
            /// are not written in that case. Settings from GetByUser always have UserSettings, so
            /// they save the user row.
            /// </summary>
            public bool Save()
            {
                if (UserSettings != null)
                {
                    if (!UserSettings.Save())
                    {
                        LastException = UserSettings.LastException;
                        return false;
                    }
                    return true;
                }

                TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();
                // The field list is built from the table schema so GetInsertQuery can produce the
                // insert from the values assigned below.
                System.Data.DataTable SchemaTable = MyQuery.GetSchemaTable("AV_GroupSurveyPackages");
                TelneNo.IDbFieldCollection Fields = TelneNo.DbObjectFactory.GetDbFieldCollection(SchemaTable);
                Fields["SurveyId"].Value = SurveyId;
                Fields["GroupId"].Value = GroupId;
                Fields["UserId"].Value = UserId;
                Fields["PackageId"].Value = PackageId;
                Fields["LanguageId"].Value = LanguageId;
                Fields["IsOffLine"].Value = IsOffLine;
                Fields["NotAllowedQuestionInRowMode"].Value = (int)FiltredQuestionsInRowMode;
                Fields["NotAllowedQuestionInRow"].Value = FiltredQuestionsInRow;
                Fields["NotAllowedQuestionInColMode"].Value = (int)FiltredQuestionsInColMode;
                Fields["NotAllowedQuestionInCol"].Value = FiltredQuestionsInColumn;
                Fields["NotAllowedQuestionInEdgeMode"].Value = (int)FiltredQuestionsInEdgeMode;
                Fields["NotAllowedQuestionInEdge"].Value = FiltredQuestionsInEdge;
                Fields["DefaultQuestionsInRow"].Value = DefaultQuestionsInRow;
                Fields["DefaultQuestionsInColumn"].Value = DefaultQuestionsInColumn;
                Fields["DefaultQuestionsInEdge"].Value = DefaultQuestionsInEdge;
                Fields["AllowedWeighting"].Value = AllowedWeightingIds;
                Fields["SubPopulationId"].Value = AllInterviewsSubPopulationId;
                Fields["DefaultSubPopulationId"].Value = SubPopulationId;
                Fields["WeightingId"].Value = WeightingId;
                Fields["UniverseId"].Value = UniverseId;
                Fields["LevelId"].Value = LevelId;
                Fields["WaveIds"].Value = WaveIds;
                Fields["AllowedWaveIds"].Value = AllowedWaveIds;
                Fields["TabStyleId"].Value = TabStyleId;
                Fields["ChartTemplateId"].Value = ChartTemplateId;
                Fields["SettingsId"].Value = SettingsId;
                Fields["LoadingOptions"].Value = LoadingOptions;

                // The delete makes the insert act as an update when the row already exists; if the
                // delete fails, nothing is inserted and false is returned.
                string sqlQuery = string.Format("DELETE FROM AV_GroupSurveyPackages WHERE SurveyId={0} AND GroupId={1} AND UserId={2}", SurveyId, GroupId, UserId);


                if (!MyQuery.Execute(sqlQuery))
                {
                    LastException = MyQuery.LastException;
                    return false;
                }

                sqlQuery = TelneNo.Query.GetInsertQuery("AV_GroupSurveyPackages", Fields);
                if (!MyQuery.Execute(sqlQuery))
                {
                    LastException = MyQuery.LastException;
                    return false;
                }

                return true;
            }

            #endregion


            /// <summary>
            /// Error from the last failed Save, taken from the query object or from UserSettings;
            /// null after construction.
            /// </summary>
            public System.Exception LastException
            {
                get;
                private set;
            }

            /// <summary>
            /// The user's own stored row when this object is a merged user view; null for
            /// group-level, default and raw collection items.
            /// </summary>
            public TalraRelSettings UserSettings
            {
                get;
                set;
            }


            /// <summary>
            /// Mode of each filtered-question list, saved to the matching
            /// NotAllowedQuestionIn...Mode column and ExcludeSelection by default.
            /// </summary>
            public eFiltredQuestionsMode FiltredQuestionsInRowMode
            { get; set; }

            public eFiltredQuestionsMode FiltredQuestionsInColMode
            { get; set; }

            public eFiltredQuestionsMode FiltredQuestionsInEdgeMode
            { get; set; }

            /// <summary>
            /// Text of the LoadingOptions column; empty by default.
            /// </summary>
            public string LoadingOptions
            { get; set; }

            /// <summary>
            /// The copy is rebuilt by ItemPropertiesFactory from this object's key string rather
            /// than by copying fields here.
            /// </summary>
            public override IItemProperties Clone()
            {
                IItemProperties ret = ItemPropertiesFactory.FromKey(ToKey());
                return ret;
            }

            #region IJSONTransformable Members

            /// <summary>
            /// Serialises the shared item properties, then the language, settings, tab style and
            /// chart ids. For user-level settings it also loads the user and that user's default
            /// sharings for this survey and embeds them as contacts, which costs extra lookups on
            /// every call.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append((IItemProperties)this, eJSONItemPropertyCompare.ZeroValue);
                builder.Append("language", LanguageId);
                builder.Append("settings", SettingsId);
                builder.Append("tabStyle", TabStyleId);
                builder.Append("chart", ChartTemplateId);

                if (UserId != 0)
                {
                    LorreLio.User user = new LorreLio.User(this.UserId);
                    LorreLio.IUserDefaultSharingCollection defaultSharings = LorreLio.UserSharingFactory.GetDefaultSharingCollection(user, this.SurveyId);
                    builder.Append("contacts", defaultSharings.ToJSON(), false);
                }
                builder.CloseObject();

                return builder.ToString();
            }

            #endregion
        }
        #endregion


        /// <summary>
        /// Marks a value as inherited from the group row. GetValue compares it as the invariant
        /// string "-9999", and ToXml compares it as an int.
        /// </summary>
        public const int InheritsSettingsValue = -9999;

        /// <summary>
        /// Group-level rows of the group's surveys not flagged deleted, as raw values.
        /// </summary>
        public static TalraRelSettingsCollection GetCollection(LorreLio.Group myGroup)
        {
            return new SurveySettingsCollection(myGroup);
        }

        /// <summary>
        /// One raw row per survey for the user's group: the user's own row where present, otherwise
        /// the group row.
        /// </summary>
        public static TalraRelSettingsCollection GetCollection(LorreLio.User myUser)
        {
            return new SurveySettingsCollection(myUser);
        }

        /// <summary>
        /// The group row only, with defaults when it is absent.
        /// </summary>
        public static TalraRelSettings GetByGroup(int surveyId, LorreLio.Group myGroup)
        {
            return new SurveySettings(surveyId, myGroup);
        }

        /// <summary>
        /// The group row overlaid by the user's row, with UserSettings ready to save.
        /// </summary>
        public static TalraRelSettings GetByUser(int surveyId, LorreLio.User myUser)
        {
            return new SurveySettings(surveyId, myUser);
        }

        /// <summary>
        /// Writes a default group row (UserId 0) for the survey, replacing any existing group row
        /// of the pair. The Save result is not returned.
        /// </summary>
        public static void AddSurvey(int surveyId, int groupId)
        {
            TalraRelSettings settings = new SurveySettings();
            settings.GroupId = groupId;
            settings.SurveyId = surveyId;
            settings.Save();
        }

        /// <summary>
        /// Deletes every row of the survey and group, user rows included, since UserId is not in
        /// the condition; the Execute result is not returned.
        /// </summary>
        public static void RemoveSurvey(int surveyId, int groupId)
        {
            string commandText = "DELETE FROM AV_GroupSurveyPackages WHERE SurveyId=" + surveyId + " AND GroupId=" + groupId;
            TelneNo.Query q = TelneNo.QueryFactory.GetQuery();
            q.Execute(commandText);
        }

        /// <summary>
        /// Fresh, unsaved defaults with every key id 0.
        /// </summary>
        public static TalraRelSettings GetDefault()
        {
            return new SurveySettings();
        }
    }
}
