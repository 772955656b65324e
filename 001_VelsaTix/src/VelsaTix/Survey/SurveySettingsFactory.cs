/*
 * Creates, loads, saves and serializes per-survey settings kept in the GroupSurveyPackages table,
 * one row per survey, group and user, where UserId 0 marks the group row. A user row may hold
 * InheritsSettingsValue in any column, and loading a user's settings merges the group row first
 * and then the user row, so marker columns keep the group's value. SurveySettings holds one such
 * record, SurveySettingsCollection builds a name-sorted list of them for a group or for the
 * current user, and TotalResponses with its three TotalResponse parts holds per-location totals
 * stored as XML in one column. Saving deletes the row for the record's key and inserts a new one
 * built by GetFieldCollection. When a user layer is attached as UserSettings, saving goes to that
 * layer instead of the merged record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Layout;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using Converter = MelveZo.Converter;

namespace VelsaTix.Survey
{
    /// <summary>
    /// Defines the Factory for managing SurveySetting
    /// </summary>
    public static class SurveySettingsFactory
    {
        /// <summary>
        /// Marker written into a user row's column to mean "use the group's value". GetValue
        /// compares its invariant string form, so one marker serves both int columns (-9999) and
        /// string columns ("-9999"). It also marks inherited total responses and tab style ids.
        /// </summary>
        public const int InheritsSettingsValue = -9999;
        /// <summary>
        /// Gets the collection of TalraRelSetting of a group
        /// </summary>
        /// <param name="context">Contains the settings file</param>
        /// <param name="myGroup">the group</param>
        /// <returns></returns>
        public static TalraRelSettingsCollection GetCollection(IContext context, IGroup myGroup)
        {
            // The collection holds only group rows (UserId 0) of surveys that are not flagged
            // deleted, one per survey, ordered by survey name.
            return new SurveySettingsCollection(context, myGroup);
        }

        /// <summary>
        /// Gets the collection of TalraRelSetting of the user
        /// </summary>
        /// <param name="context">Contains the settings file</param>
        /// <returns></returns>
        public static TalraRelSettingsCollection GetCollection(IContext context)
        {
            // The collection is empty when the context or its user is null. Otherwise each survey
            // takes the user's own row if one exists and the group row if not.
            return new SurveySettingsCollection(context);
        }

        /// <summary>
        /// FromUser gives the group row merged with the user row and attaches the raw user layer,
        /// FromGroup gives the group row alone, and Empty keeps the constructor defaults.
        /// </summary>
        public static TalraRelSettings GetSurveySettings(IContext context, eSurveySettingsLoadMode loadMode)
        {
            return new SurveySettings(context, loadMode);
        }

        /// <summary>
        /// Writes a default-valued group row (UserId 0) for the survey. An Empty record has no
        /// UserSettings, so Save writes this row itself and first deletes any existing group row
        /// for the same survey and group, so repeated calls replace the row rather than duplicating
        /// it.
        /// </summary>
        public static void AddSurvey(IContext context, int surveyId, int groupId)
        {
            TalraRelSettings surveySettings = new SurveySettings(context, eSurveySettingsLoadMode.Empty);
            surveySettings.GroupId = groupId;
            surveySettings.SurveyId = surveyId;
            surveySettings.Save();
        }

        public static void RemoveSurvey(int surveyId, int groupId)
        {
            // The WHERE clause has no UserId condition, so this removes the group row together
            // with every user row stored for that survey in that group.
            string sqlQuery = "DELETE FROM " + Table.GroupSurveyPackages.TableName + 
                " WHERE " + Table.GroupSurveyPackages.SurveyId + "=" + surveyId +
                " AND " + Table.GroupSurveyPackages.GroupId + "=" + groupId;
            var query = QueryFactory.GetQuery();
            query.Execute(sqlQuery);

        }

        public static TalraRelSettings GetDefault()
        {
            // Builds a record of defaults with a null context, so its TotalResponses are also
            // built with a null context.
            return new SurveySettings(null, eSurveySettingsLoadMode.Empty);
        }

        /// <summary>
        /// Serializes the survey settings of the context to xml
        /// </summary>
        /// <returns>The xml code</returns>
        public static string SerializeCollectionToXml(IContext context)
        {
            // Serializes only the record held by context.SurveySettings, not a collection, by
            // filling the same field set that Save inserts.
            IDbFieldCollection dbFields = GetFieldCollection(context.SurveySettings);


            return dbFields.SerializeToXml();
        }

        /// <summary>
        /// Maps each settings property onto its GroupSurveyPackages column. The three filter modes
        /// are stored as their enum integers, and TotalResponses is stored as XML text: the inherit
        /// marker when inheriting, an empty string when no location is enabled, otherwise a
        /// TotalResponses element. Save uses this collection for its insert, so a new column must
        /// be added here to be persisted.
        /// </summary>
        private static IDbFieldCollection GetFieldCollection(TalraRelSettings surveySettings)
        {
            IDbFieldCollection dbFields = DbObjectFactory.GetDbFieldCollection(Table.GroupSurveyPackages.InternalSchema);
            dbFields[Table.GroupSurveyPackages.SurveyId].Value = surveySettings.SurveyId;
            dbFields[Table.GroupSurveyPackages.GroupId].Value = surveySettings.GroupId;
            dbFields[Table.GroupSurveyPackages.UserId].Value = surveySettings.UserId;
            dbFields[Table.GroupSurveyPackages.PackageId].Value = surveySettings.PackageId;
            dbFields[Table.GroupSurveyPackages.LanguageId].Value = surveySettings.LanguageId;
            dbFields[Table.GroupSurveyPackages.IsOffline].Value = surveySettings.IsOffLine;
            dbFields[Table.GroupSurveyPackages.FiltredQuestionsInRowMode].Value = (int)surveySettings.FiltredQuestionsInRowMode;
            dbFields[Table.GroupSurveyPackages.FiltredQuestionsInRow].Value = surveySettings.FiltredQuestionsInRow;
            dbFields[Table.GroupSurveyPackages.FiltredQuestionsInColMode].Value = (int)surveySettings.FiltredQuestionsInColMode;
            dbFields[Table.GroupSurveyPackages.FiltredQuestionsInCol].Value = surveySettings.FiltredQuestionsInColumn;
            dbFields[Table.GroupSurveyPackages.FiltredQuestionsInEdgeMode].Value = (int)surveySettings.FiltredQuestionsInEdgeMode;
            dbFields[Table.GroupSurveyPackages.FiltredQuestionsInEdge].Value = surveySettings.FiltredQuestionsInEdge;
            dbFields[Table.GroupSurveyPackages.DefaultQuestionsInRow].Value = surveySettings.DefaultQuestionsInRow;
            dbFields[Table.GroupSurveyPackages.DefaultQuestionsInColumn].Value = surveySettings.DefaultQuestionsInColumn;
            dbFields[Table.GroupSurveyPackages.DefaultQuestionsInEdge].Value = surveySettings.DefaultQuestionsInEdge;
            dbFields[Table.GroupSurveyPackages.AllowedWeightings].Value = surveySettings.AllowedWeightingIds;
            dbFields[Table.GroupSurveyPackages.AllInterviewSubpopulationId].Value = surveySettings.AllInterviewsSubPopulationId;
            dbFields[Table.GroupSurveyPackages.SelectedSubpopulationId].Value = surveySettings.SubPopulationId;
            dbFields[Table.GroupSurveyPackages.WeightingId].Value = surveySettings.WeightingId;
            dbFields[Table.GroupSurveyPackages.UniverseId].Value = surveySettings.UniverseId;
            dbFields[Table.GroupSurveyPackages.LevelId].Value = surveySettings.LevelId;
            dbFields[Table.GroupSurveyPackages.WaveIds].Value = surveySettings.WaveIds;
            dbFields[Table.GroupSurveyPackages.AllowedWaves].Value = surveySettings.AllowedWaveIds;
            dbFields[Table.GroupSurveyPackages.TabStyleId].Value = surveySettings.TabStyleId;
            dbFields[Table.GroupSurveyPackages.ChartTemplateId].Value = surveySettings.ChartTemplateId;
            dbFields[Table.GroupSurveyPackages.SettingsId].Value = surveySettings.SettingsId;
            dbFields[Table.GroupSurveyPackages.LoadingOptions].Value = surveySettings.LoadingOptions;
            dbFields[Table.GroupSurveyPackages.CaptionInTree].Value = surveySettings.CaptionInTree;
            dbFields[Table.GroupSurveyPackages.CaptionInProfile].Value = surveySettings.CaptionInProfile;
            dbFields[Table.GroupSurveyPackages.Scenarios].Value = surveySettings.Scenarios;
            // ToXml gives the marker, "" or wrapped XML, which the TotalResponses(context, xmlDef)
            // constructor parses back on load.
            dbFields[Table.GroupSurveyPackages.TotalResponses].Value = surveySettings.TotalResponses.ToXml();
            return dbFields;
        }

        /// <summary>
        /// These values line up with the integers that GetCaptionTypeAsString tests: -1 defers to
        /// the survey's own caption type, 1 means shortcut, and any other value means caption.
        /// </summary>
        public enum Caption
        {
            Default = -1,
            Shortcut = 1,
            Caption = 0
        };

        #region SurveySettingsCollection
        /// <summary>
        /// Read-only list holding one TalraRelSettings per survey, sorted by survey name. It is
        /// built either for a group (group rows only) or for the current user (user rows where they
        /// exist, otherwise group rows).
        /// </summary>
        private class SurveySettingsCollection : BasicListBase<TalraRelSettings>, TalraRelSettingsCollection
        {
            /// <summary>
            /// Maps survey id to survey object; when a survey appears more than once, the first one
            /// seen is kept. It stays null if the user constructor returns early.
            /// </summary>
            private Hashtable _mMySurveys;
            readonly IContext _context;
            #region Constructors
            public SurveySettingsCollection(IContext context, IGroup myGroup)
            {
                _context = context;
                // The inner join with AV_Surveys drops rows whose survey no longer exists and
                // supplies the name used for sorting. Only group rows (UserId 0) are selected.
                string sqlQuery = "SELECT AV_GroupSurveyPackages.* " +
                    "FROM AV_Surveys INNER JOIN AV_GroupSurveyPackages ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId " +
                    "WHERE (((AV_GroupSurveyPackages.GroupId)=" + myGroup.Id +
                    ") AND ((AV_GroupSurveyPackages.UserId)=0) AND ((AV_Surveys.isDeleted)=0)) ORDER BY AV_Surveys.Name;";
                // Rows must be loaded before the survey map; both are filled from the same group.
                InitCollection(sqlQuery);
                InitSurveyCollection(SurveyFactory.GetCollection(context, myGroup));
            }
            public SurveySettingsCollection(IContext context)
            {
                _context = context;
                // With no context or user there is nothing to select; the list stays empty and the
                // survey map stays null.
                if (_context == null || _context.User == null) return;
                
                // The derived table picks the key triples in the user's group that belong to the
                // group (UserId 0) or to this user, and joins back to get the full rows. Sorting
                // by name and then UserId DESC puts the user's row ahead of the group row for each
                // survey, so InitCollection's first-wins rule keeps the user row. Example: survey
                // A has rows for UserId 0 and 42; for user 42 the row with 42 comes first and is
                // kept.
                InitCollection(string.Format(@"SELECT AV_GroupSurveyPackages.*
                                        FROM (AV_GroupSurveyPackages INNER JOIN 
                                        (
                                            SELECT AV_GroupSurveyPackages.SurveyId, AV_GroupSurveyPackages.GroupId, AV_GroupSurveyPackages.UserId
                                            FROM AV_GroupSurveyPackages
                                            GROUP BY AV_GroupSurveyPackages.SurveyId, AV_GroupSurveyPackages.GroupId, AV_GroupSurveyPackages.UserId
                                            HAVING (((AV_GroupSurveyPackages.GroupId)={0}) AND ((AV_GroupSurveyPackages.UserId)=0 Or (AV_GroupSurveyPackages.UserId)={1}))
                                        ) AS SelectSurveys ON (AV_GroupSurveyPackages.UserId = SelectSurveys.UserId) AND (AV_GroupSurveyPackages.GroupId = SelectSurveys.GroupId) AND (AV_GroupSurveyPackages.SurveyId = SelectSurveys.SurveyId)) INNER JOIN AV_Surveys ON SelectSurveys.SurveyId = AV_Surveys.SurveyId
                                        ORDER BY AV_Surveys.Name, SelectSurveys.GroupId, SelectSurveys.UserId DESC",
                        _context.User.GroupId, _context.User.Id));

                // Surveys are taken from the user's group, matching the GroupId used in the query.
                IGroup userGroup = GroupFactory.GetGroup(_context, _context.User.GroupId);
                InitSurveyCollection(SurveyFactory.GetCollection(_context, userGroup));
            }

            /// <summary>
            /// Walks the enumerator by hand and skips ids already present instead of letting
            /// Hashtable.Add throw on a duplicate key.
            /// </summary>
            private void InitSurveyCollection(IBasicList<TalraRel> surveys)
            {
                IEnumerator<TalraRel> surveyEnumerator = surveys.GetEnumerator();

                _mMySurveys = new Hashtable();
                while (surveyEnumerator.MoveNext())
                {
                    if (_mMySurveys.ContainsKey(surveyEnumerator.Current.Id))
                        continue;

                    _mMySurveys.Add(surveyEnumerator.Current.Id, surveyEnumerator.Current);
                }
            }
            /// <summary>
            /// Init all the collection
            /// </summary>
            private void InitCollection(string sqlQuery)
            {
                // The reader is read to the end and then closed.
                var query = QueryFactory.GetQuery();

                // Rows arrive in the query's ORDER BY, and that order decides which row wins for
                // each survey.
                IDataReader record = query.GetReader(sqlQuery);
                Hashtable surveysHash = new Hashtable();

                while (record.Read())
                {
                    // The key is the boxed survey id from the reader. Boxed ints compare by value
                    // in a Hashtable, so a second row for the same survey is skipped.
                    if (surveysHash.ContainsKey(record[Table.XTabSettings.SurveyId]))
                        continue;
                    // getRealValues true keeps marker values as stored and, because Init only
                    // creates a user layer when getRealValues is false, no UserSettings is
                    // attached to list items.
                    Add(new SurveySettings(_context, record, true));

                    surveysHash.Add(record[Table.XTabSettings.SurveyId], true);
                }
                record.Close();
            }
            #endregion
        }
        #endregion

        #region SurveySettings
        /// <summary>
        /// One settings record for a survey. It can be a plain group or user row, or a merged view
        /// whose UserSettings holds the user's raw row for saving.
        /// </summary>
        private class SurveySettings : ItemPropertiesBase, TalraRelSettings
        {
            /// <summary>
            /// Sets the defaults that GetValue falls back to when the first row read holds the
            /// marker or a column is skipped as deleted. For several ids, -1 means "not set", and
            /// CaptionInTree/CaptionInProfile -1 defer to the survey in ToJSON. TabStyleId needs a
            /// lookup of the default tab style.
            /// </summary>
            private SurveySettings(IContext context)
                : base(context)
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
                Scenarios = "";
                TotalResponses = new TotalResponses(Context);
                InitForSurveySettings();
            }

            /// <summary>
            /// Any mode outside the three handled cases leaves the constructor defaults untouched.
            /// </summary>
            public SurveySettings(IContext context, eSurveySettingsLoadMode loadMode)
                : this(context)
            {
                
                switch (loadMode)
                {
                    //Create a SurveySettings using values of the user on a selected survey
                    case eSurveySettingsLoadMode.FromUser:
                        LoadFromUser();
                        break;

                    //Create a SurveySettings using values of the group on a selected survey
                    case eSurveySettingsLoadMode.FromGroup:
                        LoadFromGroup();
                        break;

                    //Create an empty SurveySettings 
                    case eSurveySettingsLoadMode.Empty:
                        break;
                }
            }
            /// <summary>
            /// Builds a record straight from one reader row; getRealValues decides whether marker
            /// values are kept (true) or replaced by the defaults (false).
            /// </summary>
            public SurveySettings(IContext context, IDataReader record, bool getRealValues)
                : this(context)
            {
                Init(record, getRealValues);
            }

            /// <summary>
            /// Needs a context with a user and a survey; without them it returns and the record
            /// keeps its defaults with ids 0. The all-inherit user layer is created first, so
            /// saving still writes a user row even when the user has none yet.
            /// </summary>
            private void LoadFromUser()
            {
                if (Context == null || Context.User == null || Context.Survey == null)
                    return;
                
                InitDefaultUserSettings(Context.User.Id, Context.User.GroupId, Context.Survey.Id);
                // Each LEFT JOIN exposes the isDeleted flag of a referenced record under a short
                // alias, which Init checks through IsDeleted before taking that id. A missing
                // referenced record gives NULL, which counts as not deleted. Only this query also
                // returns TABVersion. ORDER BY UserId returns the group row (0) before the user
                // row.
                string sqlQuery = string.Format(@"SELECT AV_GroupSurveyPackages.*, 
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
ORDER BY AV_GroupSurveyPackages.UserId;",
                Context.Survey.Id, Context.User.GroupId, Context.User.Id);
                var query = QueryFactory.GetQuery();

                IDataReader record = query.GetReader(sqlQuery);
                // Each row goes through Init: the group row sets the base values, then the user
                // row overrides only the columns that do not hold the marker. Example: group
                // LanguageId 3 with user LanguageId -9999 stays 3, while user LanguageId 5 gives
                // 5. The user row also replaces the all-inherit UserSettings with the raw row.
                while (record.Read())
                {
                    Init(record, false);
                }
                record.Close();
                // The merged record is always labelled as the user's record, even when only the
                // group row, or no row at all, was found.
                UserId = Context.User.Id;
                GroupId = Context.User.GroupId;
                SurveyId = Context.Survey.Id;
            }

            /// <summary>
            /// Same preconditions as LoadFromUser, but only the group row is read and no
            /// UserSettings is attached, so Save writes this record's own row with UserId 0.
            /// </summary>
            private void LoadFromGroup()
            {
                if (Context == null || Context.User == null || Context.Survey == null)
                    return;
                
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
ORDER BY AV_GroupSurveyPackages.UserId;",
                Context.Survey.Id, Context.User.GroupId);
                var query = QueryFactory.GetQuery();

                IDataReader record = query.GetReader(sqlQuery);
                // At most one row is expected; only the first is read.
                if (record.Read())
                {
                    Init(record, false);
                }
                record.Close();
                // The ids are set from the context whether or not a row was found, so a group with
                // no stored row still saves under the correct key.
                UserId = 0;
                GroupId = Context.User.GroupId;
                SurveyId = Context.Survey.Id;

            }
            /// <summary>
            /// The key ids are copied as they stand. Every other column passes through GetValue,
            /// where the current property value acts as the fallback for the marker. Referenced ids
            /// are taken only when IsDeleted says the joined record is not flagged, otherwise the
            /// earlier value stays. The direct int casts need these columns to hold integer values.
            /// Rows from the collection queries lack the alias columns, so IsDeleted returns false
            /// and every column is read.
            /// </summary>
            private void Init(IDataReader record, bool getRealValues)
            {
                GroupId = (int)record[Table.GroupSurveyPackages.GroupId];
                UserId = (int)record[Table.GroupSurveyPackages.UserId];
                SurveyId = (int)record[Table.GroupSurveyPackages.SurveyId];
                PackageId = (int)GetValue(PackageId, record[Table.GroupSurveyPackages.PackageId], getRealValues);
                LanguageId = (int)GetValue(LanguageId, record[Table.GroupSurveyPackages.LanguageId], getRealValues);
                IsOffLine = (int)GetValue(IsOffLine, record[Table.GroupSurveyPackages.IsOffline], getRealValues);
                // The filter mode is read regardless of the deleted check, which guards only the
                // profile id that follows.
                FiltredQuestionsInRowMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInRowMode, record[Table.GroupSurveyPackages.FiltredQuestionsInRowMode], getRealValues);
                if (!IsDeleted(record, "NQR"))
                {
                    FiltredQuestionsInRow = (int)GetValue(FiltredQuestionsInRow, record[Table.GroupSurveyPackages.FiltredQuestionsInRow], getRealValues);
                }
                FiltredQuestionsInColMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInColMode, record[Table.GroupSurveyPackages.FiltredQuestionsInColMode], getRealValues);
                if (!IsDeleted(record, "NQC"))
                {
                    FiltredQuestionsInColumn = (int)GetValue(FiltredQuestionsInColumn, record[Table.GroupSurveyPackages.FiltredQuestionsInCol], getRealValues);
                }
                FiltredQuestionsInEdgeMode = (eFiltredQuestionsMode)GetValue((int)FiltredQuestionsInEdgeMode, record[Table.GroupSurveyPackages.FiltredQuestionsInEdgeMode], getRealValues);
                if (!IsDeleted(record, "NQE"))
                {
                    FiltredQuestionsInEdge = (int)GetValue(FiltredQuestionsInEdge, record[Table.GroupSurveyPackages.FiltredQuestionsInEdge], getRealValues);
                }

                if (!IsDeleted(record, "QR"))
                {
                    DefaultQuestionsInRow = (int)GetValue(DefaultQuestionsInRow, record[Table.GroupSurveyPackages.DefaultQuestionsInRow], getRealValues);
                }

                if (!IsDeleted(record, "QC"))
                {
                    DefaultQuestionsInColumn = (int)GetValue(DefaultQuestionsInColumn, record[Table.GroupSurveyPackages.DefaultQuestionsInColumn], getRealValues);
                }

                if (!IsDeleted(record, "QE"))
                {
                    DefaultQuestionsInEdge = (int)GetValue(DefaultQuestionsInEdge, record[Table.GroupSurveyPackages.DefaultQuestionsInEdge], getRealValues);
                }

                // String columns go through ToString, so a DBNull comes out as an empty string.
                AllowedWeightingIds = GetValue(AllowedWeightingIds, record[Table.GroupSurveyPackages.AllowedWeightings], getRealValues).ToString();
                LevelId = (int)GetValue(LevelId, record[Table.GroupSurveyPackages.LevelId], getRealValues);

                // SP is the flag of the subpopulation joined on SubPopulationId, and it guards the
                // all-interviews subpopulation; DefaultSP guards the selected one below.
                if (!IsDeleted(record, "SP"))
                {
                    AllInterviewsSubPopulationId = (int)GetValue(AllInterviewsSubPopulationId, record[Table.GroupSurveyPackages.AllInterviewSubpopulationId], getRealValues);
                }

                if (!IsDeleted(record, "DefaultSP"))
                {
                    SubPopulationId = (int)GetValue(SubPopulationId, record[Table.GroupSurveyPackages.SelectedSubpopulationId], getRealValues);
                }

                if (!IsDeleted(record, "WH"))
                {
                    WeightingId = (int)GetValue(WeightingId, record[Table.GroupSurveyPackages.WeightingId], getRealValues);
                }
                UniverseId = (int)GetValue(UniverseId, record[Table.GroupSurveyPackages.UniverseId], getRealValues);
                WaveIds = GetValue(WaveIds, record[Table.GroupSurveyPackages.WaveIds], getRealValues).ToString();
                AllowedWaveIds = GetValue(AllowedWaveIds, record[Table.GroupSurveyPackages.AllowedWaves], getRealValues).ToString();
                // The stored tab style is taken only when it is not flagged deleted and
                // IsOldTabStyleVersion does not reject it, which only happens in the user load,
                // where TABVersion exists.
                if (!IsDeleted(record, "TAB") && !IsOldTabStyleVersion(record))
                {
                    TabStyleId = (int)GetValue(TabStyleId, record[Table.GroupSurveyPackages.TabStyleId], getRealValues);
                }
                if (!IsDeleted(record, "CH"))
                {
                    ChartTemplateId = (int)GetValue(ChartTemplateId, record[Table.GroupSurveyPackages.ChartTemplateId], getRealValues);
                }
                if (!IsDeleted(record, "ST"))
                {
                    SettingsId = (int)GetValue(SettingsId, record[Table.GroupSurveyPackages.SettingsId], getRealValues);
                }
                LoadingOptions = GetValue(LoadingOptions, record[Table.GroupSurveyPackages.LoadingOptions], getRealValues).ToString();

                CaptionInTree = (int)GetValue(CaptionInTree, record[Table.GroupSurveyPackages.CaptionInTree], getRealValues);
                CaptionInProfile = (int)GetValue(CaptionInProfile, record[Table.GroupSurveyPackages.CaptionInProfile], getRealValues);

                Scenarios = GetValue(Scenarios, record[Table.GroupSurveyPackages.Scenarios], getRealValues).ToString();

                // The TotalResponses column holds XML, an empty string, or the inherit marker. An
                // inherited value falls back to the XML of the totals already loaded, usually the
                // group's.
                string xmlDef = GetValue(TotalResponses.ToXml(), record[Table.GroupSurveyPackages.TotalResponses], getRealValues).ToString();
                // Blank XML gives three disabled locations, and the marker string gives an
                // inheriting totals object.
                TotalResponses = new TotalResponses(Context, xmlDef);

                // During a merge (getRealValues false), a user row also becomes the UserSettings
                // layer with its raw values, markers included, so Save writes back the user's own
                // choices rather than the merged group values. The nested record uses true, so
                // this does not recurse.
                if (UserId > 0 && getRealValues == false)
                {
                    UserSettings = new SurveySettings(Context, record, true);
                }
            }

            /// <summary>
            /// Returns false when the query did not return the alias column (GetOrdinal throws) or
            /// when the value is NULL because the LEFT JOIN found nothing. Otherwise it converts
            /// the isDeleted flag to a bool.
            /// </summary>
            private static bool IsDeleted(IDataReader record, string fieldName)
            {
                int fieldNo;
                try
                {
                    fieldNo = record.GetOrdinal(fieldName);
                }
                catch
                {
                    return false;
                }

                return !record.IsDBNull(fieldNo) && Convert.ToBoolean(record.GetValue(fieldNo));
            }

            /// <summary>
            /// Only the user load query provides TABVersion; without the column the style is not
            /// treated as old. When the column exists but is NULL, because no tab style record
            /// matched, the style counts as old, so the stored id is ignored, unless that id is the
            /// inherit marker. Example: version 250
            /// is old, 300 is not.
            /// </summary>
            private static bool IsOldTabStyleVersion(IDataReader record)
            {
                int fieldNo;
                try
                {
                    fieldNo = record.GetOrdinal("TABVersion");
                }
                catch
                {
                    return false;
                }
                if (record.IsDBNull(fieldNo))
                {
                    // The string comparison mirrors GetValue: an inherited tab style id is let
                    // through even without a joined style, and Init's GetValue then keeps the
                    // current TabStyleId.
                    return record[Table.GroupSurveyPackages.TabStyleId].ToString() != InheritsSettingsValue.ToString(CultureInfo.InvariantCulture);
                }
                int version = record.GetInt32(fieldNo);
                return version < 300;
            }

            /// <summary>
            /// Builds a user layer in which every setting is the inherit marker and TotalResponses
            /// inherits. Saved as it is, it stores a user row that defers every column to the
            /// group. Init replaces it when the user already has a stored row.
            /// </summary>
            private void InitDefaultUserSettings(int userId, int groupId, int surveyId)
            {
                UserSettings = new SurveySettings(Context, eSurveySettingsLoadMode.Empty)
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
                    AllowedWeightingIds = InheritsSettingsValue.ToString(CultureInfo.InvariantCulture),
                    AllowedWaveIds = InheritsSettingsValue.ToString(CultureInfo.InvariantCulture),
                    LevelId = InheritsSettingsValue,
                    AllInterviewsSubPopulationId = InheritsSettingsValue,
                    SubPopulationId = InheritsSettingsValue,
                    WeightingId = InheritsSettingsValue,
                    UniverseId = InheritsSettingsValue,
                    WaveIds = InheritsSettingsValue.ToString(CultureInfo.InvariantCulture),
                    TabStyleId = InheritsSettingsValue,
                    ChartTemplateId = InheritsSettingsValue,
                    SettingsId = InheritsSettingsValue,
                    LoadingOptions = InheritsSettingsValue.ToString(CultureInfo.InvariantCulture),
                    CaptionInTree = InheritsSettingsValue,
                    CaptionInProfile = InheritsSettingsValue,
                    Scenarios = InheritsSettingsValue.ToString(CultureInfo.InvariantCulture),
                    TotalResponses = { IsInherits = true}
                };
            }

            /// <summary>
            /// Compares the invariant string forms, so int -9999 and string "-9999" both return
            /// defaultValue, while "1,2" or 7 are returned unchanged. Callers pass the current
            /// property value as the default, so a marker keeps what an earlier row or the
            /// constructor set. The value must not be null, since ToString is called on it.
            /// </summary>
            private static object GetValue(object defaultValue, object value, bool getRealValues)
            {
                if (getRealValues)
                    return value;

                return value.ToString() == InheritsSettingsValue.ToString(CultureInfo.InvariantCulture) ? defaultValue : value;
            }
            #region TalraRelSettings Members
            public int SurveyId { get; set; }
            public int UserId { get; set; }
            public int GroupId { get; set; }
            public int LanguageId { get; set; }
            public int PackageId { get; set; }
            public int AllInterviewsSubPopulationId { get; set; }
            public int IsOffLine { get; set; }
            public string AllowedWeightingIds { get; set; }
            public string AllowedWaveIds { get; set; }
            public int FiltredQuestionsInRow { get; set; }
            public int FiltredQuestionsInColumn { get; set; }
            public int FiltredQuestionsInEdge { get; set; }
            public int DefaultQuestionsInRow { get; set; }
            public int DefaultQuestionsInColumn { get; set; }
            public int DefaultQuestionsInEdge { get; set; }
            public int TabStyleId { get; set; }
            public int ChartTemplateId { get; set; }
            public string WaveIds { get; set; }
            public int SettingsId { get; set; }


            /// <summary>
            /// Joins language, package, allowed weightings, allowed waves, wave ids and scenarios
            /// with '-'; other settings such as tab style or chart template do not change the hash.
            /// Example: LanguageId 2, PackageId -1 and four empty strings give "2--1----".
            /// </summary>
            public string GetCacheHash()
            {
                return LanguageId + "-" + PackageId + "-" + AllowedWeightingIds + "-" + AllowedWaveIds + "-" + WaveIds + "-" + Scenarios;
            }

            public int CaptionInTree { get; set; }
            public int CaptionInProfile { get; set; }
            public string Scenarios { get; set; }
            public ITotalResponses TotalResponses { get; set; }

            /// <summary>
            /// With a user layer attached, only that layer is written and the merged values of this
            /// record are not stored; its failure is copied into LastException. Otherwise the row
            /// for this survey/group/user key is deleted and then reinserted. If the delete fails,
            /// the insert is not attempted.
            /// </summary>
            public bool Save()
            {
                if(UserSettings != null)
                {
                    if (UserSettings.Save())
                        return true;
                    LastException = UserSettings.LastException;
                    return false;
                }
                // The field values are captured before any statement runs, so the insert uses this
                // record's state at the time of the call.
                IDbFieldCollection dbFields = GetFieldCollection(this);
                string sqlQuery = "DELETE FROM " + Table.GroupSurveyPackages.TableName +
                    " WHERE " + Table.GroupSurveyPackages.SurveyId + "=" + SurveyId +
                    " AND " + Table.GroupSurveyPackages.GroupId + "=" + GroupId +
                    " AND " + Table.GroupSurveyPackages.UserId + "=" + UserId;
                var query = QueryFactory.GetQuery();
                if (!query.Execute(sqlQuery))
                {
                    LastException = query.LastException;
                    return false;
                }
                sqlQuery = Query.GetInsertQuery(Table.GroupSurveyPackages.TableName, dbFields);

                if (!query.Execute(sqlQuery))
                {
                    LastException = query.LastException;
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Holds the exception of the last failed save step.
            /// </summary>
            public Exception LastException { get; private set; }
            public TalraRelSettings UserSettings { get; set; }

            public eFiltredQuestionsMode FiltredQuestionsInRowMode { get; set; }
            public eFiltredQuestionsMode FiltredQuestionsInColMode { get; set; }
            public eFiltredQuestionsMode FiltredQuestionsInEdgeMode { get; set; }
            public string LoadingOptions { get; set; }
            #endregion

            /// <summary>
            /// Builds a fresh instance from this object's key through ItemPropertiesFactory with a
            /// null context, rather than copying the fields.
            /// </summary>
            public override IItemProperties Clone()
            {
                IItemProperties newItem = ItemPropertiesFactory.FromKey(null, ToKey());
                return newItem;
            }

            /// <summary>
            /// A stored -1 is replaced by the survey's own caption type as an int, and then only 1
            /// maps to "shortcut" while every other value maps to "caption". Example: CaptionInTree
            /// -1 with a survey value that converts to 1 gives "shortcut"; CaptionInTree 0 gives
            /// "caption".
            /// </summary>
            private string GetCaptionTypeAsString(int captionType, eCaptionType surveyCaptionType)
            {
                captionType = captionType == -1 ? (int)surveyCaptionType : captionType;
                return captionType == 1 ? "shortcut" : "caption";
            }

            /// <summary>
            /// Adds the explicit keys after the generic property output. The caption fields need
            /// the survey loaded for SurveyId. totalResponses is included only when at least one
            /// location is enabled. Sharings are included only for user records (UserId not 0).
            /// </summary>
            public string ToJSON()
            {
                var jsonEncoder = new JSONBuilder();
                jsonEncoder.OpenObject();
                jsonEncoder.Append(this, null, eJSONItemPropertyCompare.ZeroValue);

                jsonEncoder.Append("language", LanguageId);
                jsonEncoder.Append("settings", SettingsId);
                jsonEncoder.Append("tabStyle", TabStyleId);
                jsonEncoder.Append("chart", ChartTemplateId);
                var survey = SurveyFactory.GetSurvey(Context, SurveyId);
                jsonEncoder.Append("captionInTree", GetCaptionTypeAsString(CaptionInTree, survey.CaptionInTree));
                jsonEncoder.Append("captionInDimension", GetCaptionTypeAsString(CaptionInProfile, survey.CaptionInProfile));

                string totalResponses = TotalResponses.ToJSON();
                if (!string.IsNullOrWhiteSpace(totalResponses))
                {
                    jsonEncoder.Append("totalResponses", totalResponses, false);
                }

                if (UserId != 0)
                {
                    var userSharings = UserSharingFactory.GetDefaultSharingCollection(Context);
                    jsonEncoder.Append("sharings", userSharings.ToJSON(), false);
                }

                jsonEncoder.CloseObject();

                return jsonEncoder.ToString();
            }
        }
        #endregion

        #region TotalResponses
        /// <summary>
        /// Groups the total-response definitions for rows, columns and edges. The inherit flag
        /// overrides all three when the object is written to XML.
        /// </summary>
        private class TotalResponses : ITotalResponses
        {
            /// <summary>
            /// All three locations start with Enable false and a new response, so ToXml and ToJSON
            /// give empty output until XML enables one.
            /// </summary>
            public TotalResponses(IContext context)
            {
                Row = new TotalResponse(context, eXTabProfileLocation.Rows);
                Column = new TotalResponse(context, eXTabProfileLocation.Columns);
                Edge = new TotalResponse(context, eXTabProfileLocation.Edges);
            }

            /// <summary>
            /// A blank definition leaves all locations disabled, and the marker string sets
            /// IsInherits without parsing. Otherwise the XML is parsed and each direct child named
            /// Rows, Columns or Edges replaces that location; other child names are ignored.
            /// Malformed XML makes LoadXml throw.
            /// </summary>
            public TotalResponses(IContext context, string xmlDef)
                : this(context)
            {
                if (string.IsNullOrWhiteSpace(xmlDef))
                {
                    return;
                }

                if (xmlDef == SurveySettingsFactory.InheritsSettingsValue.ToString(CultureInfo.InvariantCulture))
                {
                    IsInherits = true;
                    return;
                }
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlDef);
                if (xmlDoc.DocumentElement == null)
                {
                    return;
                }

                // Only direct children of the root are examined; if a name appears twice, the
                // later element wins.
                foreach (XmlNode topElem in xmlDoc.DocumentElement.ChildNodes)
                {
                    switch (topElem.Name)
                    {
                        case "Rows":
                            Row = new TotalResponse(context, eXTabProfileLocation.Rows, topElem);
                            break;
                        case "Columns":
                            Column = new TotalResponse(context, eXTabProfileLocation.Columns, topElem);
                            break;
                        case "Edges":
                            Edge = new TotalResponse(context, eXTabProfileLocation.Edges, topElem);
                            break;
                    }
                }
            }

            public ITotalResponse Row { get; set; }

            public ITotalResponse Column { get; set; }

            public ITotalResponse Edge { get; set; }

            /// <summary>
            /// Returns an empty string when no location produces JSON, which lets
            /// SurveySettings.ToJSON leave out the totalResponses key. Otherwise only the non-empty
            /// locations become keys.
            /// </summary>
            public string ToJSON()
            {
                string row = Row.ToJSON();
                string column = Column.ToJSON();
                string edge = Edge.ToJSON();

                if (string.IsNullOrWhiteSpace(row) && string.IsNullOrWhiteSpace(column) && string.IsNullOrWhiteSpace(edge))
                {
                    return string.Empty;
                }

                var jsonEncoder = new JSONBuilder();
                jsonEncoder.OpenObject();

                if (!string.IsNullOrWhiteSpace(row))
                {
                    jsonEncoder.Append("rows", row, false);
                }

                if (!string.IsNullOrWhiteSpace(column))
                {
                    jsonEncoder.Append("columns", column, false);
                }

                if (!string.IsNullOrWhiteSpace(edge))
                {
                    jsonEncoder.Append("edges", edge, false);
                }

                jsonEncoder.CloseObject();

                return jsonEncoder.ToString();
            }

            /// <summary>
            /// The inherit marker takes precedence over any enabled location. Example: with only
            /// Rows enabled at position 2, the result is the Rows element wrapped in a
            /// TotalResponses element, the form the XML constructor reads back.
            /// </summary>
            public string ToXml()
            {
                if (IsInherits)
                {
                    return SurveySettingsFactory.InheritsSettingsValue.ToString(CultureInfo.InvariantCulture);
                }

                string rows = Row.ToXml() + Column.ToXml() + Edge.ToXml();
                if (string.IsNullOrWhiteSpace(rows))
                {
                    return "";
                }

                return "<TotalResponses>" + rows + "</TotalResponses>";
            }

            /// <summary>
            /// if true use group values, if false, it has user value
            /// </summary>
            public bool IsInherits { get; set; }
        }
        #endregion

        #region TotalResponse
        /// <summary>
        /// One location's total-response definition. It stays disabled unless it is loaded from an
        /// XML element that contains an Item child.
        /// </summary>
        private class TotalResponse : ITotalResponse
        {
            private readonly eXTabProfileLocation _location;

            public TotalResponse(IContext context, eXTabProfileLocation location)
            {
                _location = location;
                // Every instance gets a response object, so ToXml and ToJSON can call Response
                // without a null check.
                Response = QuestionFactory.GetResponse(context);
            }

            /// <summary>
            /// Only the first Item child is loaded. An element without children or without an Item
            /// leaves Enable false and Position 0, so it is written back as nothing.
            /// </summary>
            public TotalResponse(IContext context, eXTabProfileLocation location, XmlNode node)
                : this(context, location)
            {
                if (!node.HasChildNodes) {return;}
                
                XmlNode itemNode = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(subNode => subNode.Name == "Item");
                if (itemNode == null)
                {
                    return;
                }

                Enable = true;

                Response.LoadFromXml(null, itemNode, XTabFactory.GetDefinitionContext(context));
                if (node.Attributes != null && node.Attributes["Position"] != null)
                {
                    // Position is changed only when the Position attribute is present, with the
                    // current value passed in alongside it.
                    Position = Converter.GetXmlValue(Position, node.Attributes["Position"]);
                }
            }

            /// <summary>
            /// Disabled locations give an empty string. Otherwise the builder from GetJSONBuilder
            /// gets a position key and is closed here, so it must come back with its object still
            /// open.
            /// </summary>
            public string ToJSON()
            {
                if (!Enable)
                {
                    return string.Empty;
                }

                JSONBuilder jsonEncoder = Response.GetJSONBuilder(new JSONQuestionSettings());
                jsonEncoder.Append("position", Position);
                jsonEncoder.CloseObject();

                return jsonEncoder.ToString();
            }

            /// <summary>
            /// return as 
            /// <Rows Position="..."> response xml </Rows> 
            /// or 
            /// <Columns Position="..."> response xml </Columns> 
            /// etc.
            /// </summary>
            public string ToXml()
            {
                // A disabled location writes nothing, which lets TotalResponses.ToXml detect that
                // no location is enabled.
                if (Enable == false) return "";

                string tagName;
                switch (_location)
                {
                    case eXTabProfileLocation.Rows:
                        tagName = "Rows";
                        break;
                    case eXTabProfileLocation.Columns:
                        tagName = "Columns";
                        break;
                    case eXTabProfileLocation.Edges:
                        tagName = "Edges";
                        break;
                    // A location outside the three known ones writes nothing and so drops out of
                    // the stored XML.
                    default:
                        return "";
                }

                StringBuilder str = new StringBuilder();
                // Position is written as its integer text, matching the attribute that the XmlNode
                // constructor reads.
                string position = " Position=\"" + Position + "\"";
                str.Append("<" + tagName + position + ">");
                // The response XML is appended as raw markup inside the location element, and the
                // constructor later finds it as the Item child.
                str.Append(Response.ToXml());
                str.Append("</" + tagName + ">");
                return str.ToString();
            }

            public bool Enable { get; set; }
            public int Position { get; set; }
            public IResponse Response { get; set; }
        }
        #endregion
    }
}
