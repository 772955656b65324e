/*
 * Loads, merges and saves per-survey settings rows of the AV_GroupSurveyPackages table, where a
 * row with UserId 0 holds a group's settings and a row with a user id holds that user's overrides.
 * The nested SurveySettings reads rows through Init, which either takes each column as stored or,
 * through GetValue, keeps the value it already holds wherever the column contains the
 * InheritsSettingsValue marker -9999. Reading the group row before the user row therefore yields
 * the user's effective settings. SurveySettingsCollection loads one settings object per survey for
 * a group or a user and renders them, with the survey data, as XML. The public static methods
 * construct these private classes, add a group's default row or delete a survey's rows for a
 * group.
 */
#region "using"
using System;
using System.Collections;
using System.Data;

using MelveZo;
using VelsaTix.MelveZo;
using VelsaTix.TelneNo;
using WeldeTra;
using LorreLio;
using VelsaTix.LorreLio;
using VelsaTix.EvnoTec;
#endregion

namespace VelsaTix.WeldeTra
{
    #region "SurveySettingsFactory"
    /// <summary>Represents a survey settings factory class.</summary>
    [CLSCompliant(false)]
    public sealed class SurveySettingsFactory
    {

        #region public constant
        /// <summary>The integer value used to test a value inherited from parent.</summary>
        public const int InheritsSettingsValue = -9999;

        #endregion

        #region public enum

        #region enum Caption
        /// <summary>An enumeration representing the type of caption.</summary>
        public enum Caption
        {
            /// <summary>The default caption.</summary>
            Default = -1,

            /// <summary>The question shortcut caption.</summary>
            Shortcut = 1,

            /// <summary>The question caption.</summary>
            Caption = 0
        }
        #endregion

        #endregion

        #region "SurveySettingsCollection class"
        /// <summary>A survey setting collection factory class.</summary>
        private class SurveySettingsCollection : BasicListBase<TalraRelSettings>, TalraRelSettingsCollection
        {
            /// <summary>
            /// Surveys of the group, keyed by survey id and filled by InitSurveyCollection after
            /// the settings rows are read. ToXml looks each settings row up here and skips rows
            /// whose survey is absent, so both constructors must fill it before ToXml runs.
            /// </summary>
            Hashtable _mMySurveys;

            /// <summary>Constructor.</summary>
            /// <param name="myGroup ">The group to search setting on.</param>
            public SurveySettingsCollection(global::LorreLio.Group myGroup)
            {
                // Selects this group's group-level rows (UserId 0) for surveys not flagged
                // deleted, sorted by survey name. The group id is concatenated into the SQL text
                // as a number.
                string sql = "SELECT AV_GroupSurveyPackages.* "
                    + "FROM AV_Surveys INNER JOIN AV_GroupSurveyPackages "
                    + "ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId "
                    + "WHERE (((AV_GroupSurveyPackages.GroupId)=" + myGroup.Id + ") AND ((AV_GroupSurveyPackages.UserId)=0) AND ((AV_Surveys.isDeleted)=0)) ORDER BY AV_Surveys.Name;";

                // Settings rows are read first, then the survey lookup is built from the group's
                // surveys; ToXml needs both.
                InitCollection(sql);
                InitSurveyCollection(SurveyFactory.GetCollection(myGroup));
            }

            /// <summary>Constructor.</summary>
            /// <param name="myUser">The User to search setting on.</param>
            public SurveySettingsCollection(User myUser)
            {
                // The inner query picks the distinct (SurveyId, GroupId, UserId) keys in the
                // user's group that are either group rows (UserId 0) or this user's rows, and the
                // join brings back their full rows. Within a survey, UserId DESC puts a row with a
                // user id above 0 ahead of the group row, and InitCollection keeps only the first
                // row per survey, so a user row wins. Example: rows for survey 12 with UserId 0
                // and 45 arrive as 45, then 0; the 45 row is kept with raw values, -9999 markers
                // included.
                InitCollection(string.Format(
                                        @"SELECT AV_GroupSurveyPackages.*
                                        FROM (AV_GroupSurveyPackages INNER JOIN 
                                        (
                                            SELECT AV_GroupSurveyPackages.SurveyId, AV_GroupSurveyPackages.GroupId, AV_GroupSurveyPackages.UserId
                                            FROM AV_GroupSurveyPackages
                                            GROUP BY AV_GroupSurveyPackages.SurveyId, AV_GroupSurveyPackages.GroupId, AV_GroupSurveyPackages.UserId
                                            HAVING (((AV_GroupSurveyPackages.GroupId)={0}) AND ((AV_GroupSurveyPackages.UserId)=0 Or (AV_GroupSurveyPackages.UserId)={1}))
                                        ) AS SelectSurveys ON (AV_GroupSurveyPackages.UserId = SelectSurveys.UserId) AND (AV_GroupSurveyPackages.GroupId = SelectSurveys.GroupId) AND (AV_GroupSurveyPackages.SurveyId = SelectSurveys.SurveyId)) INNER JOIN AV_Surveys ON SelectSurveys.SurveyId = AV_Surveys.SurveyId
                                        ORDER BY AV_Surveys.Name, SelectSurveys.GroupId, SelectSurveys.UserId DESC",
                                        myUser.GroupId,
                                        myUser.Id)
                    );

                // The survey lookup comes from the user's group, so a settings row whose survey is
                // not attached to that group is left out of ToXml.
                var group = new global::LorreLio.Group(myUser.GroupId);
                InitSurveyCollection(SurveyFactory.GetCollection(group));
            }

            /// <summary>
            /// Replaces _mMySurveys with a new table of the given surveys keyed by Id. When an Id
            /// repeats, the first survey enumerated is kept and later ones are ignored.
            /// </summary>
            private void InitSurveyCollection(IBasicList<TalraRel> surveys)
            {
                var enumSurveys = surveys.GetEnumerator();
                _mMySurveys = new Hashtable();

                while (enumSurveys.MoveNext())
                {
                    if (!(_mMySurveys.ContainsKey(enumSurveys.Current.Id)))
                    {
                        _mMySurveys.Add(enumSurveys.Current.Id, enumSurveys.Current);
                    }
                }
            }

            /// <summary>
            /// Runs the query and adds one SurveySettings per distinct SurveyId. Each is built with
            /// getRealValues true, so every property holds the stored column value, inherit marker
            /// -9999 included, with no merge against a parent row. Only the first row seen for a
            /// survey is kept, which is why both queries order their rows so the preferred row
            /// comes first.
            /// </summary>
            private void InitCollection(string sqlQuery)
            {
                var query = QueryFactory.GetQuery();
                var record = query.GetReader(sqlQuery);
                var hashTable = new Hashtable();
                while (record.Read())
                {
                    // Boxed integers compare by value, so the boxed SurveyId works as a Hashtable
                    // key and a second row for the same survey is dropped.
                    if (!(hashTable.ContainsKey(record["SurveyId"])))
                    {
                        Add(new SurveySettings(record, true));
                        hashTable.Add(record["SurveyId"], true);
                    }
                }

                record.Close();
            }

            /// <summary>Get a xml representation.</summary>
            /// <returns>xml representation.</returns>
            public string ToXml()
            {
                // Builds the XML in the collection's enumeration order, one self-closing item
                // element per listed survey inside a root element; an empty collection gives
                // "<root></root>".
                var enumSurvey = GetEnumerator();
                var text = new System.Text.StringBuilder();
                text.Append("<root>");

                // hasRight is true only when both the Administration and SurveysOfGroup entries of
                // the current right are visible; with it, offline surveys are listed too,
                // otherwise they are omitted.
                bool hasRight = false;

                Right right = AppContext.GetRight();
                if (right.Administration["Administration"].Visible
                        && right.Administration["SurveysOfGroup"].Visible)
                {
                    hasRight = true;
                }

                // The current user is needed only to resolve rows whose IsOffLine holds the
                // inherit marker.
                User user = AppContext.GetUser();

                while (enumSurvey.MoveNext())
                {
                    var current = enumSurvey.Current;
                    var offLine = false;
                    // A row loaded with raw values may hold -9999 for IsOffLine, which is a marker
                    // and not a flag, so the user's merged settings from GetByUser supply the
                    // group row's value instead. This costs one extra database query per such row.
                    // Example: user row IsOffLine -9999 and group row IsOffLine 1 give a merged
                    // IsOffLine of 1.
                    if (current.IsOffLine == InheritsSettingsValue)
                    {
                        var userSettings = GetByUser(current.SurveyId, user);
                        offLine = Converter.ToBoolean(userSettings.IsOffLine);
                    }
                    else
                    {
                        offLine = Converter.ToBoolean(current.IsOffLine);
                    }
                    // A survey is written when it is not offline or when hasRight is set, and only
                    // if it is also one of the surveys in _mMySurveys.
                    if (!offLine || hasRight)
                    {
                        if (_mMySurveys.ContainsKey(current.SurveyId))
                        {
                            var survey = (TalraRel)_mMySurveys[current.SurveyId];
                            // The t attribute carries the resolved offline flag as 0 or 1, not the
                            // stored column, so an inherited flag appears already resolved.
                            int isOffLine = 0;
                            if (offLine)
                            {
                                isOffLine = 1;
                            }

                            // Each item joins survey data (id, name, description, the two caption
                            // types and the DK/NA display flags through Converter.ToInt) with this
                            // settings row's package, sub-population, weighting, universe and
                            // language ids. Only the name and description pass through HTMLEncode.
                            text.AppendFormat("<item "
                                + "id=\"{0}\" c=\"{1}\" t=\"{2}\" d=\"{3}\" pId=\"{4}\" sId=\"{5}\" wId=\"{6}\" uId=\"{7}\" lgId=\"{8}\" cInTree=\"{9}\" cInProfile=\"{10}\" isDk=\"{11}\" isNa=\"{12}\" />",
                                                        survey.Id,
                                                        Converter.HTMLEncode(survey.Name),
                                                        isOffLine,
                                                        Converter.HTMLEncode(survey.Description),
                                                        current.PackageId,
                                                        current.SubPopulationId,
                                                        current.WeightingId,
                                                        current.UniverseId,
                                                        current.LanguageId,
                                                        survey.CaptionInTree,
                                                        survey.CaptionInProfile,
                                                        Converter.ToInt(survey.IsShowDK),
                                                        Converter.ToInt(survey.IsShowNA));
                        }
                    }
                }

                text.Append("</root>");

                return text.ToString();
            }

        }
        #endregion

        #region "SurveySetting class"
        /// <summary>A survey setting class.</summary>
        private class SurveySettings : ItemPropertiesBase, TalraRelSettings
        {
            /// <summary>Empty constructor.</summary>
            public SurveySettings()
            {
                // Defaults for a settings object tied to no row: -1 for package, offline flag,
                // default questions, captions and the all-interviews sub-population, 0 for ids and
                // filtered questions, and the default tab style's id. Constructors that merge rows
                // keep these wherever a row holds -9999. Note that -1 here differs from the
                // inherit marker -9999.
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
                // TabStyleFactory is called on every construction, including the objects made for
                // default user rows and raw user rows.
                TabStyleId = TabStyleFactory.GetDefaultTabStyle().Id;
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
                CaptionInTree = -1;
                CaptionInProfile = -1;

                InitForSurveySettings();

            }

            /// <summary>Constructor.</summary>
            /// <param name="record ">The IDataReader data.</param>
            /// <param name="getRealValues">If true, gets datas for the row and doesn't get inherits data.</param>
            public SurveySettings(IDataReader record, bool getRealValues)
            {
                // Starts from the same defaults as the empty constructor, then Init overwrites
                // them from the single row it is given.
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
                TabStyleId = TabStyleFactory.GetDefaultTabStyle().Id;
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
                CaptionInTree = -1;
                CaptionInProfile = -1;


                InitForSurveySettings();

                // With getRealValues true, Init never creates UserSettings, so an object built
                // here keeps UserSettings null and its Save writes its own row directly.
                Init(record, getRealValues);
            }

            /// <summary>Constructor.</summary>
            /// <param name="surveyId">The survey Id.</param>
            /// <param name="myUser">The user.</param>
            public SurveySettings(int surveyId, User myUser)
            {
                // GroupId, UserId and SurveyId are not defaulted here because they are set from
                // the arguments after the query runs.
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
                TabStyleId = TabStyleFactory.GetDefaultTabStyle().Id;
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
                CaptionInTree = -1;
                CaptionInProfile = -1;

                InitForSurveySettings();

                // UserSettings starts as an all-inherit user row so that Save writes a user row
                // even when the user has none yet; a real user row read below replaces it.
                InitDefaultUserSettings(myUser.Id, myUser.GroupId, surveyId);

                // DefaultSP is read from the subpop alias, which is joined on DefaultSubPopulationId.
                var sql = string.Format(@"SELECT AV_GroupSurveyPackages.*, 
                                                      AV_Survey_Weightings.isDeleted AS WH, 
                                                      AV_Survey_SubPopulations.isDeleted AS SP, 
                                                      subpop.isDeleted AS DefaultSP, 
                                                      AV_Settings.isDeleted AS ST, 
                                                      AV_TabStyles.isDeleted AS TAB, 
                                                      AV_TabStyles.Version AS TABVersion,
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

                // Each aliased isDeleted column (WH, SP, DefaultSP, ST, TAB, CH, NQR and the rest)
                // comes from a LEFT JOIN on an id the row refers to; Init skips a field whose
                // referenced entry is flagged deleted, so the value held before stays. TABVersion
                // lets Init also ignore tab styles older than version 300.
                var query = QueryFactory.GetQuery();
                var record = query.GetReader(sql);

                // Rows arrive sorted by UserId ascending: the group row (UserId 0) first, then the
                // user's row. Each Init call keeps the current value wherever the row holds -9999,
                // so the user row overrides the group row field by field. Example: group PackageId
                // 3 with user PackageId -9999 gives 3; with user PackageId 8 it gives 8. With no
                // rows, the defaults and the all-inherit UserSettings remain.
                while (record.Read())
                {
                    Init(record, false);
                }

                record.Close();

                // The ids are set from the arguments after the loop because each Init call
                // replaced them with its row's ids; when the user has no row, the last row read is
                // the group row with UserId 0.
                UserId = myUser.Id;
                GroupId = myUser.GroupId;
                SurveyId = surveyId;
            }

            /// <summary>Constructor.</summary>
            /// <param name="surveyId">The survey Id.</param>
            /// <param name="myGroup">The Group.</param>
            public SurveySettings(int surveyId, global::LorreLio.Group myGroup)
            {
                // Unlike the user constructor, this one never sets UserSettings, so it stays null
                // and Save writes the group row itself.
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
                TabStyleId = TabStyleFactory.GetDefaultTabStyle().Id;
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
                CaptionInTree = -1;
                CaptionInProfile = -1;

                InitForSurveySettings();

                // This query selects no TABVersion column, so IsOldTabStyleVersion returns false
                // and only the TAB deleted flag can stop the tab style id from being read.
                var sql = string.Format(@"SELECT AV_GroupSurveyPackages.*, 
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

                var query = QueryFactory.GetQuery();
                var record = query.GetReader(sql);

                // Only the first row is used; the filter admits just the group row (UserId 0) for
                // this survey and group. When none exists, the defaults remain and the ids set
                // below still make Save write a row for this group and survey.
                if (record.Read())
                {
                    Init(record, false);
                }

                record.Close();

                UserId = 0;
                GroupId = myGroup.Id;
                SurveyId = surveyId;
            }

            /// <summary>
            /// Copies one AV_GroupSurveyPackages row into the properties. With getRealValues true
            /// each column is taken as stored; with false, GetValue keeps the property's current
            /// value wherever the column holds -9999, which lets successive calls layer a user row
            /// over a group row. Fields that refer to another table are read only when their joined
            /// isDeleted flag is not set. Integer columns are unboxed with (int), so each must hold
            /// a non-null Int32 or the cast throws InvalidCastException.
            /// </summary>
            private void Init(IDataReader record, bool getRealValues)
            {
                // The key columns bypass GetValue, so each call replaces them with the current
                // row's ids even in merge mode.
                GroupId = (int)record["GroupId"];
                UserId = (int)record["UserId"];
                SurveyId = (int)record["SurveyId"];

                PackageId = (int)GetValue(PackageId, record["PackageId"], getRealValues);

                LanguageId = (int)GetValue(LanguageId, record["LanguageId"], getRealValues);

                IsOffLine = (int)GetValue(IsOffLine, record["IsOffLine"], getRealValues);

                // The filter mode is read even when its profile is flagged deleted; in that case
                // only the profile id kept under the NQR flag stays at its previous value.
                FiltredQuestionsInRowMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInRowMode, record["NotAllowedQuestionInRowMode"], getRealValues);
                if (!IsDeleted(record, "NQR"))
                {
                    FiltredQuestionsInRow = (int)GetValue(FiltredQuestionsInRow, record["NotAllowedQuestionInRow"], getRealValues);
                }

                FiltredQuestionsInColMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInColMode, record["NotAllowedQuestionInColMode"], getRealValues);
                if (!IsDeleted(record, "NQC"))
                {
                    FiltredQuestionsInColumn = (int)GetValue(FiltredQuestionsInColumn, record["NotAllowedQuestionInCol"], getRealValues);
                }

                FiltredQuestionsInEdgeMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInEdgeMode, record["NotAllowedQuestionInEdgeMode"], getRealValues);
                if (!IsDeleted(record, "NQE"))
                {
                    FiltredQuestionsInEdge = (int)GetValue(FiltredQuestionsInEdge, record["NotAllowedQuestionInEdge"], getRealValues);
                }

                if (!IsDeleted(record, "QR"))
                {
                    DefaultQuestionsInRow = (int)GetValue(DefaultQuestionsInRow, record["DefaultQuestionsInRow"], getRealValues);
                }

                if (!IsDeleted(record, "QC"))
                {
                    DefaultQuestionsInColumn = (int)GetValue(DefaultQuestionsInColumn, record["DefaultQuestionsInColumn"], getRealValues);
                }
                if (!IsDeleted(record, "QE"))
                {
                    DefaultQuestionsInEdge = (int)GetValue(DefaultQuestionsInEdge, record["DefaultQuestionsInEdge"], getRealValues);
                }

                // String columns pass through ToString, so a DBNull column becomes an empty string
                // instead of throwing.
                AllowedWeightingIds = GetValue(AllowedWeightingIds, record["AllowedWeighting"], getRealValues).ToString();

                // LevelId and UniverseId have no joined deleted flag and are always read through
                // GetValue.
                LevelId = (int)GetValue(LevelId, record["LevelId"], getRealValues);

                // Column SubPopulationId feeds AllInterviewsSubPopulationId and column
                // DefaultSubPopulationId feeds SubPopulationId; Save writes them back with the
                // same crossed mapping.
                if (!IsDeleted(record, "SP"))
                {
                    AllInterviewsSubPopulationId = (int)GetValue(AllInterviewsSubPopulationId, record["SubPopulationId"], getRealValues);
                }
                if (!IsDeleted(record, "DefaultSP"))
                {
                    SubPopulationId = (int)GetValue(SubPopulationId, record["DefaultSubPopulationId"], getRealValues);
                }
                if (!IsDeleted(record, "WH"))
                {
                    WeightingId = (int)GetValue(WeightingId, record["WeightingId"], getRealValues);
                }

                UniverseId = (int)GetValue(UniverseId, record["UniverseId"], getRealValues);

                WaveIds = GetValue(WaveIds, record["WaveIds"], getRealValues).ToString();

                AllowedWaveIds = GetValue(AllowedWaveIds, record["AllowedWaveIds"], getRealValues).ToString();

                // The tab style id is taken only when the referenced style is not deleted and not
                // older than version 300; otherwise the default tab style id from the constructor,
                // or the value merged from an earlier row, stays.
                if (!IsDeleted(record, "TAB") && !IsOldTabStyleVersion(record))
                {
                    TabStyleId = (int)GetValue(TabStyleId, record["TabStyleId"], getRealValues);
                }

                if (!IsDeleted(record, "CH"))
                {
                    ChartTemplateId = (int)GetValue(ChartTemplateId, record["ChartTemplateId"], getRealValues);
                }

                if (!IsDeleted(record, "ST"))
                {
                    SettingsId = (int)GetValue(SettingsId, record["SettingsId"], getRealValues);
                }

                LoadingOptions = GetValue(LoadingOptions, record["LoadingOptions"], getRealValues).ToString();
                // CaptionInTree and CaptionInProfile start at -1, the Caption.Default value that
                // GetCaptionTypeAsString resolves against the survey's own caption type.
                CaptionInTree = (int)GetValue(CaptionInTree, record["CaptionInTree"], getRealValues);
                CaptionInProfile = (int)GetValue(CaptionInProfile, record["CaptionInProfile"], getRealValues);


                // A user row read in merge mode is also kept raw as UserSettings, so Save stores
                // the user's own choices, inherit markers included, and not the merged values. A
                // group row (UserId 0) leaves UserSettings unchanged.
                if (UserId > 0 && !getRealValues)
                {
                    UserSettings = new SurveySettings(record, true);
                }
            }

            /// <summary>
            /// Reports whether a joined isDeleted column is true. A column missing from the result
            /// set (GetOrdinal throws) counts as not deleted, so the queries of
            /// SurveySettingsCollection, which select no alias columns, read every field.
            /// GetBoolean requires the column to be a boolean type.
            /// </summary>
            private static bool IsDeleted(IDataReader record, string fieldName)
            {
                int idx;
                try
                {
                    idx = record.GetOrdinal(fieldName);
                }
                catch
                {
                    return false;
                }

                // A LEFT JOIN with no matching entry yields DBNull, which counts as not deleted,
                // so an id with no referenced row is still read.
                if (!record.IsDBNull(idx))
                {
                    return record.GetBoolean(idx);
                }
                return false;
            }

            /// <summary>
            /// Decides whether the stored tab style id should be ignored; a result set without a
            /// TABVersion column returns false.
            /// </summary>
            private static bool IsOldTabStyleVersion(IDataReader record)
            {
                int idxVersion;
                try
                {
                    idxVersion = record.GetOrdinal("TABVersion");
                }
                catch
                {
                    return false;
                }

                // A null version means no tab style row was joined, so the stored id is treated as
                // old and TabStyleId keeps its value, unless that id is the inherit marker.
                if (record.IsDBNull(idxVersion))
                {
                    return record["TabStyleId"].ToString() != InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                // Versions below 300 count as old: version 250 returns true and TabStyleId keeps
                // its value, version 300 returns false and the stored id is read. GetInt32
                // requires TABVersion to be an Int32 column.
                int tabVersion = record.GetInt32(idxVersion);
                return (tabVersion < 300);
            }

            /// <summary>
            /// Builds a user row whose every setting is the inherit marker: numbers are -9999,
            /// strings its invariant text "-9999", and filter modes InheritsFromGroup. Saved
            /// unchanged, it stores a user row that defers every field to the group row. It comes
            /// from the empty constructor, so its own UserSettings is null and its Save writes the
            /// row directly.
            /// </summary>
            private void InitDefaultUserSettings(int userId, int groupId, int surveyId)
            {
                UserSettings = new SurveySettings
                {
                    GroupId = groupId,
                    UserId = userId,
                    SurveyId = surveyId,
                    PackageId = SurveySettingsFactory.InheritsSettingsValue,
                    LanguageId = SurveySettingsFactory.InheritsSettingsValue,

                    IsOffLine = SurveySettingsFactory.InheritsSettingsValue,
                    FiltredQuestionsInRow = SurveySettingsFactory.InheritsSettingsValue,
                    FiltredQuestionsInRowMode = eFiltredQuestionsMode.InheritsFromGroup,

                    FiltredQuestionsInColumn = SurveySettingsFactory.InheritsSettingsValue,
                    FiltredQuestionsInColMode = eFiltredQuestionsMode.InheritsFromGroup,

                    FiltredQuestionsInEdge = SurveySettingsFactory.InheritsSettingsValue,
                    FiltredQuestionsInEdgeMode = eFiltredQuestionsMode.InheritsFromGroup,

                    DefaultQuestionsInRow = SurveySettingsFactory.InheritsSettingsValue,
                    DefaultQuestionsInColumn = SurveySettingsFactory.InheritsSettingsValue,
                    DefaultQuestionsInEdge = SurveySettingsFactory.InheritsSettingsValue,

                    AllowedWeightingIds = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture),

                    AllowedWaveIds = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture),

                    LevelId = SurveySettingsFactory.InheritsSettingsValue,
                    AllInterviewsSubPopulationId = SurveySettingsFactory.InheritsSettingsValue,
                    SubPopulationId = SurveySettingsFactory.InheritsSettingsValue,
                    WeightingId = SurveySettingsFactory.InheritsSettingsValue,
                    UniverseId = SurveySettingsFactory.InheritsSettingsValue,
                    WaveIds = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    TabStyleId = SurveySettingsFactory.InheritsSettingsValue,
                    ChartTemplateId = SurveySettingsFactory.InheritsSettingsValue,
                    SettingsId = InheritsSettingsValue,
                    LoadingOptions = InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    CaptionInTree = SurveySettingsFactory.InheritsSettingsValue,
                    CaptionInProfile = SurveySettingsFactory.InheritsSettingsValue
                };
            }

            /// <summary>
            /// Returns the column value unless merging and the value's text equals "-9999", in
            /// which case the current property value is returned. The comparison is by text, so an
            /// Int32 -9999 and a string "-9999" both match. Example: in merge mode with current
            /// LanguageId 2, a column value of -9999 gives 2 and a value of 4 gives 4. A DBNull
            /// value is returned unchanged, since its text is empty.
            /// </summary>
            private static object GetValue(object defaultValue, object value, bool getRealValues)
            {
                if (getRealValues)
                {
                    return value;
                }

                return (!(value.ToString() == InheritsSettingsValue.ToString(System.Globalization.CultureInfo.InvariantCulture)) ? value : defaultValue);
            }

            /// <summary>The Id of the Survey.</summary>
            public int SurveyId { get; set; }

            /// <summary>The id of the User.</summary>
            public int UserId { get; set; }

            /// <summary>The Id of the Group.</summary>
            public int GroupId { get; set; }

            /// <summary>Gets or sets the LanguageId.</summary>
            /// <value>The LanguageId.</value>
            public int LanguageId { get; set; }

            /// <summary>Gets or sets the package Id to use.</summary>
            /// <value>The package Id.</value>
            public int PackageId { get; set; }

            /// <summary>Gets or sets the subpopulationId for all interviews.</summary>
            /// <value>The subpopulationId for all interviews.</value>
            public int AllInterviewsSubPopulationId { get; set; }

			/// <summary>Gets or sets the isOffLine to use.</summary>
            /// <value>The isOffLine.</value>
            public int IsOffLine { get; set; }

            /// <summary>Gets or sets the allowed weighting.</summary>
            /// <value>The allowed weighting.</value>
            public string AllowedWeightingIds { get; set; }

            /// <summary>Gets or sets the allowed wave ids.</summary>
            /// <value>The allowed wave ids.</value>
            public string AllowedWaveIds { get; set; }

            /// <summary>Gets or sets the rows not allowed question.</summary>
            /// <value>The rows not allowed question.</value>
            public int FiltredQuestionsInRow { get; set; }

            /// <summary>Gets or sets the columns not allowed question.</summary>
            /// <value>The columns not allowed question.</value>
            public int FiltredQuestionsInColumn { get; set; }

            /// <summary>Gets or sets the edges not allowed question.</summary>
            /// <value>The edges not allowed question.</value>
            public int FiltredQuestionsInEdge { get; set; }

            /// <summary>Gets the rows default question.</summary>
            /// <value>The rows default question.</value>
            public int DefaultQuestionsInRow { get; set; }

            /// <summary>Gets the columns default question.</summary>
            /// <value>The columns default question.</value>
            public int DefaultQuestionsInColumn { get; set; }

            /// <summary>Gets the edges default question.</summary>
            /// <value>The edges default question.</value>
            public int DefaultQuestionsInEdge { get; set; }

            /// <summary>Gets or sets the tab style to use.</summary>
            /// <value>The tab style to use.</value>
            public int TabStyleId { get; set; }

            /// <summary>Gets or sets the chart template to use.</summary>
            /// <value>The chart template to use.</value>
            public int ChartTemplateId { get; set; }

            /// <summary>Gets or sets the wave ids.</summary>
            /// <value>The wave ids.</value>
            public string WaveIds { get; set; }

            /// <summary>Gets or sets the settingsId.</summary>
            /// <value>The settingsId.</value>
            public int SettingsId { get; set; }

            /// <summary>Gets the cache hash code based on properties that change the interview generated.</summary>
            /// <returns>The cache hash code.</returns>
            public string GetCacheHash()
            {
                // Example: LanguageId 2, PackageId 5, AllowedWeightingIds "7", empty
                // AllowedWaveIds and WaveIds "4" give "2-5-7--4". Tab style, chart template,
                // sub-population and the other settings do not enter the key, so changing them
                // leaves it unchanged.
                return string.Format("{0}-{1}-{2}-{3}-{4}", LanguageId, PackageId, AllowedWeightingIds, AllowedWaveIds, WaveIds);
            }

            /// <summary>
            /// Gets or sets the type of the caption in tree.
            /// </summary>
            /// <value>The caption in tree.</value>
            public int CaptionInTree { get; set; }

            /// <summary>
            /// Gets or sets the type of the caption in profile.
            /// </summary>
            /// <value>The caption in profile.</value>
            public int CaptionInProfile { get; set; }

            /// <summary>Save the settings.</summary>
            /// <returns>True if sucessfull.</returns>
            public bool Save()
            {
                // An object built for a user has UserSettings set and saves only that user row,
                // copying its LastException on failure; the merged values on this object itself
                // are not written. Changes meant to be stored for a user must therefore be made on
                // UserSettings.
                if (UserSettings != null)
                {
                    if (!UserSettings.Save())
                    {
                        LastException = UserSettings.LastException;
                        return false;
                    }

                    return true;
                }

                // The field collection is built from the table's schema, then each property is
                // written to its column, with the crossed sub-population mapping and the filter
                // modes as ints.
                Query query = QueryFactory.GetQuery();
                DataTable table = query.GetSchemaTable("AV_GroupSurveyPackages");
                var record = DbObjectFactory.GetDbFieldCollection(table);

                record["SurveyId"].Value = SurveyId;
                record["GroupId"].Value = GroupId;
                record["UserId"].Value = UserId;
                record["PackageId"].Value = PackageId;
                record["LanguageId"].Value = LanguageId;
                record["IsOffLine"].Value = IsOffLine;
                record["NotAllowedQuestionInRowMode"].Value = (int)FiltredQuestionsInRowMode;
                record["NotAllowedQuestionInRow"].Value = FiltredQuestionsInRow;
                record["NotAllowedQuestionInColMode"].Value = (int)FiltredQuestionsInColMode;
                record["NotAllowedQuestionInCol"].Value = FiltredQuestionsInColumn;
                record["NotAllowedQuestionInEdgeMode"].Value = (int)FiltredQuestionsInEdgeMode;
                record["NotAllowedQuestionInEdge"].Value = FiltredQuestionsInEdge;
                record["DefaultQuestionsInRow"].Value = DefaultQuestionsInRow;
                record["DefaultQuestionsInColumn"].Value = DefaultQuestionsInColumn;
                record["DefaultQuestionsInEdge"].Value = DefaultQuestionsInEdge;
                record["AllowedWeighting"].Value = AllowedWeightingIds;
                record["SubPopulationId"].Value = AllInterviewsSubPopulationId;
                record["DefaultSubPopulationId"].Value = SubPopulationId;
                record["WeightingId"].Value = WeightingId;
                record["UniverseId"].Value = UniverseId;

                record["LevelId"].Value = LevelId;
                record["WaveIds"].Value = WaveIds;
                record["AllowedWaveIds"].Value = AllowedWaveIds;
                record["TabStyleId"].Value = TabStyleId;
                record["ChartTemplateId"].Value = ChartTemplateId;
                record["SettingsId"].Value = SettingsId;
                record["LoadingOptions"].Value = LoadingOptions;
                record["CaptionInTree"].Value = CaptionInTree;
                record["CaptionInProfile"].Value = CaptionInProfile;

                // The row with this exact (SurveyId, GroupId, UserId) key is deleted first so that
                // the insert below replaces it instead of adding a second row for the key. A
                // failed delete returns false before any insert and keeps the query's exception.
                string sql = "DELETE FROM AV_GroupSurveyPackages WHERE SurveyId=" + SurveyId + " AND GroupId=" + GroupId + " AND UserId=" + UserId;

                if (!query.Execute(sql))
                {
                    LastException = query.LastException;
                    return false;
                }

                //Generate the SQL statement
                sql = Query.GetInsertQuery("AV_GroupSurveyPackages", record);

                //Execute the SQL Statement
                if (!query.Execute(sql))
                {
                    LastException = query.LastException;
                    return false;
                }

                return true;
            }

            /// <summary>Gets the lasts exception.</summary>
            /// <value>The lasts exception.</value>
            public Exception LastException { get; private set; }

            /// <summary>Gets or Sets the user setting.</summary>
            /// <value>The user settings.</value>
            public TalraRelSettings UserSettings { get; set;}
            
            /// <summary>
            /// Gets or Sets the row filtered question mode.
            /// </summary>
            public eFiltredQuestionsMode FiltredQuestionsInRowMode { get; set; }

            /// <summary>
            /// Gets or Sets the column filtered question mode.
            /// </summary>
            public eFiltredQuestionsMode FiltredQuestionsInColMode { get; set; }

            /// <summary>
            /// Gets or Sets the edge filtered question mode.
            /// </summary>
            public eFiltredQuestionsMode FiltredQuestionsInEdgeMode { get; set; }

            /// <summary>Loading options</summary>
            /// <value>Loading options.</value>
            public string LoadingOptions { get; set; }

            /// <summary>Clone.</summary>
            /// <returns>The clone.</returns>
            public override IItemProperties Clone()
            {
                // The copy is built only from this object's key through ItemPropertiesFactory, not
                // by copying the fields declared in this class.
                IItemProperties clone = ItemPropertiesFactory.FromKey(this.ToKey());
                return clone;
            }

            /// <summary>
            /// Maps a caption setting to its JSON text. -1 (Caption.Default) means the survey's own
            /// caption type is used. Only a resolved 1 (Caption.Shortcut) gives "shortcut"; 0,
            /// -9999 and any other value give "caption". Example: CaptionInTree -1 with a survey
            /// type whose int value is 1 gives "shortcut".
            /// </summary>
            private string GetCaptionTypeAsString(int captionType, eCaptionType surveyCaptionType)
            {
                captionType = captionType == -1 ? (int)surveyCaptionType : captionType;

                if (captionType == (int)Caption.Shortcut)
                {
                    return "shortcut";
                }

                return "caption";
            }
            /// <summary>
            /// Get the settings as a json object
            /// </summary>
            /// <returns>The JSON string.</returns>
            public string ToJSON()
            {
                // After the generic properties written by Append(this, ...) come explicit entries
                // for the language, settings, tab style and chart ids and the two caption types,
                // resolved against the survey fetched by SurveyId on each call; captionInDimension
                // is built from CaptionInProfile.
                var sb = new JSONBuilder();
                sb.OpenObject();
                sb.Append(this, eJSONItemPropertyCompare.ZeroValue);
                sb.Append("language", LanguageId);
                sb.Append("settings", SettingsId);
                sb.Append("tabStyle", TabStyleId);
                sb.Append("chart", ChartTemplateId);
                TalraRel survey = SurveyFactory.GetSurvey(SurveyId);
                sb.Append("captionInTree", GetCaptionTypeAsString(CaptionInTree, survey.CaptionInTree));
                sb.Append("captionInDimension", GetCaptionTypeAsString(CaptionInProfile, survey.CaptionInProfile));
                // Sharings are added only for a user's settings, looked up through a User built
                // from UserId; group settings (UserId 0) get none.
                if (UserId != 0)
                {
                    User sharedUser = new User(UserId);
                    var sharingCollection = UserSharingFactory.GetDefaultSharingCollection(sharedUser, SurveyId);
                    sb.Append("sharings", sharingCollection.ToJSON(), false);
                }
                sb.CloseObject();
                return sb.ToString();
            }

        }
        #endregion

        #region public methods

        /// <summary>Get a setting collection by Group.</summary>
        /// <param name="myGroup">The group containing the setting.</param>
        /// <returns>A TalraRelSettings.</returns>
        public static TalraRelSettingsCollection GetCollection(global::LorreLio.Group myGroup) 
        {
            // Each call builds a new collection and runs its queries again; nothing is cached
            // here.
            return new SurveySettingsCollection(myGroup);
        }

        /// <summary>Get a setting collection by User.</summary>
        /// <param name="myUser">The User containing the setting.</param>
        /// <returns>A TalraRelSettings with all setting datas.</returns>
        public static TalraRelSettingsCollection GetCollection(User myUser)
        {
            // Rows are the user's own where they exist and the group's otherwise, each holding raw
            // values with -9999 markers kept.
            return new SurveySettingsCollection(myUser);
        }

        /// <summary>Get a setting by Group.</summary>
        /// <param name="myGroup">The group containing the setting.</param>
        /// <param name="surveyId">The id of the survey.</param>
        /// <returns>A TalraRelSettings.</returns>
        public static TalraRelSettings GetByGroup(int surveyId, global::LorreLio.Group myGroup)
        {
            // Returns the group row's settings, with any -9999 replaced by the empty constructor's
            // defaults; Save on the result writes the group row.
            return new SurveySettings(surveyId, myGroup);
        }

        /// <summary>Get a setting by User.</summary>
        /// <param name="myUser">The user containing the setting.</param>
        /// <param name="surveyId">The id of the survey.</param>
        /// <returns>A TalraRelSettings.</returns>
        public static TalraRelSettings GetByUser(int surveyId, User myUser)
        {
            // Returns the user's merged, effective settings; Save on the result writes its
            // UserSettings, the raw user row.
            return new SurveySettings(surveyId, myUser);
        }

        /// <summary>Add a new survey into a group.</summary>
        /// <param name="surveyId">The survey Id.</param>
        /// <param name="groupId">The group Id.</param>
        public static void AddSurvey(int surveyId, int groupId)
        {
            // A new object with default values and UserId 0 is saved as this survey's group row,
            // replacing any existing group row for the pair; Save's boolean result is not passed
            // to the caller.
            TalraRelSettings _mSetting = new SurveySettings();
            _mSetting.GroupId = groupId;
            _mSetting.SurveyId = surveyId;
            _mSetting.Save();
        }

        /// <summary>Remove a survey from a group.</summary>
        /// <param name="surveyId">The survey Id.</param>
        /// <param name="groupId">The group Id.</param>
        public static void RemoveSurvey(int surveyId, int groupId)
        {
            // The filter has no UserId condition, so the group row and every user row for this
            // survey in the group are removed; the Execute result is not passed to the caller.
            string sql = "DELETE FROM AV_GroupSurveyPackages WHERE SurveyId=" + surveyId + " AND GroupId=" + groupId;

            var query = QueryFactory.GetQuery();
            query.Execute(sql);
        }

        /// <summary>Get a new settings.</summary>
        /// <returns>a TalraRelSettings.</returns>
        public static TalraRelSettings GetDefault()
        {
            // The returned object is tied to no row: its ids are 0 and UserSettings is null, so
            // Save writes a row under whatever ids are set on it.
            return new SurveySettings();
        }
        #endregion
        
    }
    #endregion
}
