/*
 * Loads, saves and serializes profile-question records for the context's survey. The factory
 * methods create either a collection or a single record. The collection constructor picks one of
 * three SQL queries, based on the authentication type and the `all` flag, and wraps each row it
 * reads in a ProfileQuestions object. Each record stores its questions as an XML definition along
 * with a version number. GetQuestions parses that XML, sending any non-current version through a
 * transformer, and Save writes it back stamped with the current version. Saving a record runs
 * duplicate, record-count and sharing checks, and the first successful save of a new record
 * attaches the default sharings.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.User;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// Custom profile questions factory
    /// </summary>
    public static class ProfileQuestionsFactory
    {
        #region Constants

        public const string ObjectType = "profile";

        #endregion
        #region Properties

        /// <summary>
        /// Get a collection of all profile questions
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <returns>The collection of profile questions</returns>
        public static IProfileQuestionsCollection GetCollection(IContext context)
        {
            // Uses the constructor defaults (all = false, no portfolio entity), so outside
            // portfolio-link authentication the collection is filled from
            // GetSQLQueryForCollection.
            return new ProfileQuestionsCollection(context);
        }

        /// <summary>
        /// Get a collection of all profile questions linked to a simplifield portfolio
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <param name="portfolioLinkEntity"></param>
        /// <returns></returns>
        public static IProfileQuestionsCollection GetCollection(IContext context, IPortfolioLinkEntityBase portfolioLinkEntity)
        {
            // The entity is only consulted under portfolio-link authentication; for any other
            // authentication this overload loads the same rows as the single-argument one.
            return new ProfileQuestionsCollection(context, false, portfolioLinkEntity);
        }

        /// <summary>
        /// Get a collection of all profile questions
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <returns>The collection of profile questions</returns>
        public static IProfileQuestionsCollection GetAllProfiles(IContext context)
        {
            // Here all = true skips GetSQLQueryForCollection and reads every non-deleted profile
            // of the survey. Under portfolio-link authentication the constructor still takes the
            // portfolio branch, and because the entity is null that branch loads nothing.
            return new ProfileQuestionsCollection(context, true, null);
        }

        /// <summary>
        /// Writes one XML fragment per row, each on its own line and ordered by id, with no
        /// enclosing root element. When the context lacks a user or survey, the query text is ""
        /// and is still handed to GetReader.
        /// </summary>
        public static string SerializeCollectionToXml(IContext context)
        {
            string strQuery = GetSQLQueryForCollection(context, "*", " ORDER BY " + Table.ProfileQuestions.Id);
            Query dbQuery = QueryFactory.GetQuery();

            IDataReader reader = dbQuery.GetReader(strQuery);
            StringBuilder builder = new StringBuilder();

            while (reader.Read())
            {
                // Each row is read into a field collection for the table's schema and serialized
                // directly, without building ProfileQuestions objects.
                IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(Table.ProfileQuestions.InternalSchema, reader);
                builder.AppendLine(((IXmlSerializable)fields).SerializeToXml());
            }
            reader.Close();

            return builder.ToString();
        }

        /// <summary>
        /// Returns "" when the context, user or survey is missing. Otherwise it passes the table,
        /// user, survey id, false, the field list and the order clause to GetSharedSqlString. The
        /// default order clause contains the ##fieldName## placeholder, passed on unchanged.
        /// </summary>
        static private string GetSQLQueryForCollection(IContext context
            , string fieldsSelection = "*"
            , string orderByClause = " ORDER BY ##fieldName##")
        {
            if (context == null || context.User == null || context.Survey == null)
                return "";
            else
                return DbObjectCollectionBase.GetSharedSqlString(Table.ProfileQuestions, context.User,
                                                    context.Survey.Id, false, fieldsSelection, orderByClause);
        }

        /// <summary>
        /// Get a new instance of profile questions 
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <returns>The profile question instance</returns>
        public static IProfileQuestions GetProfile(IContext context)
        {
            return new ProfileQuestions(context);
        }

        /// <summary>
        /// Get a instance of profile question from its id
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <param name="profileId">Id of the profile to load</param>
        /// <returns>The profile question instance</returns>
        public static IProfileQuestions GetProfile(IContext context, int profileId)
        {
            return new ProfileQuestions(context, profileId);
        }

        #endregion

        #region ProfileQuestionsCollection
        /// <summary>
        /// A list of profiles that is filled once by the constructor. It stays empty when the
        /// context, user or survey is missing, or when the portfolio branch finds no ids.
        /// </summary>
        private class ProfileQuestionsCollection : BasicListBase<IProfileQuestions>, IProfileQuestionsCollection
        {
            private readonly IContext _context;
            /// <summary>
            /// Initialize a new instance of profiles collection
            /// </summary>
            /// <param name="context">Context to use</param>
            /// <param name="all">Set to true to load all profiles whatever the current permission</param>
            public ProfileQuestionsCollection(IContext context, bool all = false, IPortfolioLinkEntityBase porfolioLinkEntity = null)
            {
                _context = context;
                // This guard also protects the loaders below, each of which dereferences
                // _context.Survey.Id.
                if (context == null || context.User == null || context.Survey == null) return;

                // With portfolio-link authentication the `all` flag is ignored.
                if (_context.Authentication == AuthenticationType.PortfolioLink)
                {
                    LoadPortfolioLink(porfolioLinkEntity);
                }
                else
                {
                    if (all)
                    {
                        LoadAll();
                    }
                    else
                    {
                        LoadUserCollection();
                    }
                }
            }

            /// <summary>
            /// Unlike LoadUserCollection, this filters only on survey id and the deleted flag, and
            /// orders by name.
            /// </summary>
            private void LoadAll()
            {
                string strQuery =
                    "SELECT * FROM " + Table.ProfileQuestions.TableName
                    + " WHERE " + Table.ProfileQuestions.SurveyId + "=" + _context.Survey.Id.ToString()
                    + " AND " + Table.ProfileQuestions.IsDeleted + "=0"
                    + " ORDER BY " + Table.ProfileQuestions.Name;

                InitCollection(strQuery);
            }

            private void LoadUserCollection()
            {

                string strQuery = ProfileQuestionsFactory.GetSQLQueryForCollection(_context);
                InitCollection(strQuery);
            }

            /// <summary>
            /// Returns without loading when the entity is null or its visibility is anything other
            /// than SpecifiedOrProfiles.
            /// </summary>
            private void LoadPortfolioLink(IPortfolioLinkEntityBase portfolioLinkEntity)
            {
                if (portfolioLinkEntity == null || portfolioLinkEntity.Visibility != ePortfolioLinkEntityVisibility.SpecifiedOrProfiles)
                {
                    return;
                }

                string searchIds = "";

                // Entries equal to -9999 are skipped. For example, AllowedIds {4, -9999, 7} gives
                // "4,7", and the query then uses IN (4,7).
                foreach (int allowedId in portfolioLinkEntity.AllowedIds.Where(allowedId => allowedId != -9999))
                {
                    if (searchIds != "") searchIds += ",";
                    // The invariant culture keeps the SQL text independent of the current culture.
                    searchIds += allowedId.ToString(CultureInfo.InvariantCulture);
                }

                // Stops here when every id was skipped or the list was empty, so no query
                // containing "IN ()" is ever built.
                if (searchIds == "")
                {
                    return;
                }

                string strQuery =
                    "SELECT * FROM " + Table.ProfileQuestions.TableName
                    + " WHERE " + Table.ProfileQuestions.SurveyId + "=" + _context.Survey.Id.ToString()
                    + " AND " + Table.ProfileQuestions.Id + " IN (" + searchIds + ") "
                    + " AND " + Table.ProfileQuestions.IsDeleted + "=0"
                    + " ORDER BY " + Table.ProfileQuestions.Name;

                InitCollection(strQuery);
            

            }

            /// <summary>
            /// Adds one ProfileQuestions per row, in reader order, each sharing this collection's
            /// context.
            /// </summary>
            private void InitCollection(string sqlQuery)
            {
                Query dbQuery = QueryFactory.GetQuery();

                IDataReader reader = dbQuery.GetReader(sqlQuery);
                while (reader.Read())
                {
                    this.Add(new ProfileQuestions(this._context, new DbObjectComposite(_context, Table.ProfileQuestions, reader)));
                }
                reader.Close();
            }

            /// <summary>
            /// Appends each profile's JSON through one builder, in collection order.
            /// </summary>
            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IProfileQuestions profile in this)
                {
                    builder.Append(profile.ToJSON(jsonSettings));
                }
                return builder.ToString();
            }

            public string ToJSON()
            {
                return ToJSON(new JSONQuestionSettings(null, false, false, false));
            }
        }

        #endregion

        #region ProfileQuestions

        /// <summary>
        /// Wraps a single ProfileQuestions table row. Each constructor sets PermissionKey to
        /// "profiles" before calling Init.
        /// </summary>
        private class ProfileQuestions : DbObjectBase, IProfileQuestions, IDbObjectSharing
        {
            // The last version of the definition
            private const int LastVersion = 53;

            /// <summary>
            /// Translation key used by the Name getter for "My View" profiles; the constant below
            /// is the name written on Save.
            /// </summary>
            private const string MyViewTranslationKey = "tabMyView";
            private const string MyViewDefaultName = "_My_View_";

            /// <summary>
            /// Initialize a new instance of profile questions
            /// </summary>
            /// <param name="context">Context to use</param>
            public ProfileQuestions(IContext context)
                : base(context, Table.ProfileQuestions)
            {
                this.PermissionKey = "profiles";
                this.Init();

                // A new record starts at the current version, so a definition saved for it is
                // later parsed directly.
                MyDbObject[Table.ProfileQuestions.Version].Value = LastVersion;
            }

            /// <summary>
            /// Initialize a new instance of profile questions and load the profile definition
            /// </summary>
            /// <param name="context">Context to use</param>
            /// <param name="profileId">Questions profile ID</param>
            public ProfileQuestions(IContext context, int profileId)
                : base(context, Table.ProfileQuestions)
            {
                this.PermissionKey = "profiles";
                this.Init(profileId);
            }

            /// <summary>
            /// for internal use
            /// </summary>
            public ProfileQuestions(IContext context, DbObjectComposite dbObject)
                : base(context, Table.ProfileQuestions)
            {
                this.PermissionKey = "profiles";
                // Initializes from a row that has already been read; InitCollection uses this for
                // each row.
                this.Init(dbObject);
            }

            public string Definition
            {
                get
                {
                    return this.MyDbObject[Table.ProfileQuestions.Definition].ValueAsString;
                }
                set
                {
                    this.MyDbObject[Table.ProfileQuestions.Definition].Value = value;
                }
            }

            public int SurveyId
            {
                get
                {
                    return this.MyDbObject[Table.ProfileQuestions.SurveyId].ValueAsInt;
                }
                set
                {
                    this.MyDbObject[Table.ProfileQuestions.SurveyId].Value = value;
                }
            }

            /// <summary>
            /// Only read here; the constructor and Save write the column directly through
            /// MyDbObject.
            /// </summary>
            private int Version
            {
                get
                {
                    return this.MyDbObject[Table.ProfileQuestions.Version].ValueAsInt;
                }
            }

            /// <summary>
            /// Get all the questions instances for this profile
            /// </summary>
            /// <returns>A collection of questions instances</returns>
            public IQuestionCollection GetQuestions()
            {
                XmlDocument xmlDoc = new XmlDocument();
                // LoadXml throws XmlException when Definition is empty or not well-formed; nothing
                // here catches it.
                xmlDoc.LoadXml(Definition);

                // Any stored version other than 53, whether older or newer, takes the transformer
                // path. For example, version 52 is transformed, while 53 goes straight to
                // QuestionFactory.
                if (Version != LastVersion)
                {
                    IQuestionTransformer transformer = QuestionTransformerFactory.GetTransformer(Context, QuestionTransformerFactory.eQuestionTransformerVersion.Version52);
                    IQuestionCollection converted = transformer.GetCollection(xmlDoc.DocumentElement);

                    // On failure, records the transformer's last exception on this object and
                    // returns null; ToJSON then leaves out the definition.
                    if (converted == null)
                    {
                        this.SetException(transformer.LastException, false);
                        return null;
                    }

                    foreach (IQuestion oldquestion in converted)
                    {
                        // Each converted question is refreshed before returning. The conversion is
                        // not stored, so it runs again on every call until Save stamps the current
                        // version.
                        oldquestion.Refresh();
                    }

                    return converted;
                }

                // Current-version definitions are parsed directly, using the definition context
                // from XTabFactory.
                return QuestionFactory.GetCollection(this.Context, xmlDoc.DocumentElement, XTabFactory.GetDefinitionContext(this.Context));
            }

            /// <summary>
            /// Save all the questions in this profile
            /// </summary>
            /// <param name="questions">The questions to save</param>
            /// <returns>True on success</returns>
            public bool Save(IQuestionCollection questions)
            {
                // Definition and version are set together, so the saved XML is read back through
                // the direct path of GetQuestions.
                this.Definition = questions.ToXml();
                MyDbObject[Table.ProfileQuestions.Version].Value = LastVersion;

                return this.Save();
            }

            public bool AsMyView
            {
                get
                {
                    return MyDbObject[Table.ProfileQuestions.AsMyView].ValueAsBool;
                }
            }

            public override string Name
            {
                get
                {
                    // For a My View profile, the translation under "tabMyView" is returned instead
                    // of the stored name. It falls back to the stored name when there is no
                    // context, no translation, or an empty one.
                    if (AsMyView)
                    {
                        string sNameTranslated = "";
                        if (Context != null && Context.Translation != null)
                        {
                            sNameTranslated = Context.Translation[MyViewTranslationKey];
                        }
                        if (sNameTranslated != "") return sNameTranslated;
                    }
                    
                    return base.Name;
                }
                set
                {
                    base.Name = value;
                }
            }

            /// <summary>
            /// Checks run in order (duplicate risk, the "Profiles" record limit for the survey,
            /// sharing edit rights, then the base checks), and the first failure returns false. The
            /// &amp;&amp; short-circuits, so base.CanSave is skipped when sharing edit is denied.
            /// </summary>
            protected override bool CanSave()
            {
                if (this.IsRiskOfDuplicate(SurveyId))
                    return false;

                if (this.IsMaxRecordReached("Profiles", SurveyId))
                    return false;

                return CanEditSharingItem() && base.CanSave();
            }

            /// <summary>
            /// A My View profile has its stored name overwritten with "_My_View_" and ApplyTo set
            /// to 1 before saving, while the Name getter keeps showing the translated text.
            /// </summary>
            public override bool Save()
            {
                if (AsMyView)
                {
                    Name = MyViewDefaultName;
                    ApplyTo = 1;
                }

                // Checked before base.Save, because afterwards a newly stored record is expected
                // to have Id greater than zero.
                bool wasANewProfile = Id == 0;

                bool Result = base.Save();
                // Default sharings are attached only on the first successful store of a new
                // record; the result of SaveSharing does not affect Result.
                if (wasANewProfile && Id > 0)
                {
                    IUserSharingBaseCollection defaultSharings = UserSharingFactory.GetDefaultSharingCollection(Context).ToCollectionBase();
                    SaveSharing(defaultSharings);
                }

                return Result;
            }

            /// <summary>
            /// Sharing delete rights are checked first, and the &amp;&amp; skips base.CanDelete
            /// when they are denied.
            /// </summary>
            protected override bool CanDelete()
            {
                return CanDeleteSharingItem() && base.CanDelete();
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                JSONBuilder jsonBuilder = new JSONBuilder();
                jsonBuilder.OpenObject();
                jsonBuilder.Append("id", Id);
                jsonBuilder.Append("name", Name);

                // Under portfolio-link authentication only id and name are emitted, without
                // permissions, definition or md5.
                if (Context != null && Context.Authentication == AuthenticationType.PortfolioLink)
                {
                    jsonBuilder.CloseObject();
                    return jsonBuilder.ToString();
                }

                jsonBuilder.Append("permission", this.GetPermission());
                jsonBuilder.Append("resharing", this.GetResharingPermission());
                // The definition is included only when Verbose or Recursive is set, and only if
                // GetQuestions returned a collection; md5 is appended either way.
                if (jsonSettings.Verbose || jsonSettings.Recursive)
                {
                    IQuestionCollection questions = this.GetQuestions();
                    if (questions != null)
                        jsonBuilder.Append("definition", questions.ToJSON(jsonSettings), false);
                }
                jsonBuilder.Append("md5", GetMd5());
                jsonBuilder.CloseObject();

                return jsonBuilder.ToString();
            }

            #region Sharing
            /// <summary>
            /// These members forward to the DbObjectBase implementations; Save also calls
            /// SaveSharing for new records.
            /// </summary>
            public IUserSharingCollection GetSharings()
            {
                return base.GetSharings();
            }
            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return base.SaveSharing(collection);
            }
            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return base.DeleteSharing(collection);
            }
            #endregion
        }

        #endregion
    }
}
