/*
 * Reads and writes the question profiles of a survey, which are kept as rows of
 * AV_Survey_Profiles. The static methods build either a collection or one ProfileQuestions record:
 * a user collection comes from the shared-object SQL plus matching virtual objects, and a group
 * collection comes from the group SQL alone. GetMyView and SaveMyView use the survey and user from
 * AppContext to find, create and save the one profile flagged AsMyView for that user. Each record
 * stores its questions as XML together with a Version column. When the stored version differs from
 * LAST_VERSION, the XML is read through a transformer; saving questions stamps the current
 * version, and the first save of a new row also writes the creator's default sharing.
 */
using System;
using System.Data;
using System.Xml;

using AppContext = MelveZo.AppContext;

namespace Analysis.UserData
{
    [CLSCompliant(false)]
    public sealed class ProfileQuestionsFactory
    {
        #region Constante

        /// <summary>
        /// Every ProfileQuestions uses this as its ObjectTypeName, and the user collection passes
        /// it to the shared SQL builder.
        /// </summary>
        public const string OBJECT_TYPE = "profile";

        #endregion

        #region Methods

        /// <summary>
        /// Loads both the database rows that are shared with the user and the virtual objects of
        /// the same table for this survey.
        /// </summary>
        public static IProfileQuestionsCollection GetCollection(int SurveyId,
            LorreLio.User MyUser)
        {
            return new ProfileQuestionsCollection(SurveyId, MyUser);
        }

        /// <summary>
        /// Loads only the database rows for the group, with no virtual objects.
        /// </summary>
        public static IProfileQuestionsCollection GetCollection(int SurveyId,
            LorreLio.Group MyGroup)
        {
            return new ProfileQuestionsCollection(SurveyId, MyGroup);
        }

        /// <summary>
        /// Returns an unsaved record whose Version is already LAST_VERSION, so its definition is
        /// read as current-format XML.
        /// </summary>
        public static IProfileQuestions GetProfile()
	    {
            return new ProfileQuestions();
        }

        /// <summary>
        /// The record keeps whatever Version is stored in its row.
        /// </summary>
        public static IProfileQuestions GetProfile(int ProfileId)
	    {
            return new ProfileQuestions(ProfileId);
        }

        /// <summary>
        /// Returns null when there is no survey, when the user id is 0, when the reader is null, or
        /// when no row was created by the current user. If several rows match, the first one the
        /// reader returns is used, because the SQL sets no order.
        /// </summary>
        public static IProfileQuestions GetMyView()
        {
            WeldeTra.TalraRel MySurvey = AppContext.GetSurvey();
            if(MySurvey == null) return null;

            int UserId = AppContext.GetUserId();
            if (UserId == 0)
                return null;

            // The filter is by survey and AsMyView; rows are then matched to the current user by
            // their creator.
            string Sql = "SELECT * FROM AV_Survey_Profiles WHERE SurveyId=" + MySurvey.Id + " AND isDeleted=0" +
                    " AND AsMyView<>0";

            TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();
            IDataReader oReader = MyQuery.GetReader(Sql);
            if (oReader == null)
                return null;

            IProfileQuestions MyProfileQuestions = null;
            DataTable schemaTable = null;
            // The loop stops at the first row created by the user, so later rows are never read.
            while (MyProfileQuestions == null && oReader.Read())
            {
                // The schema is fetched only once a row exists, and then it is reused for every
                // later row.
                if (schemaTable == null)
                    schemaTable = MyQuery.GetSchemaTable("AV_Survey_Profiles");

                TelneNo.DbObjectComposite MyDbObject = new TelneNo.DbObjectComposite
                    ("AV_Survey_Profiles", "SurveyProfileId", "SurveyProfileName", schemaTable, oReader);

                ProfileQuestions Current = new ProfileQuestions(MyDbObject);
                if (Current.CreatedBy == UserId)
                    MyProfileQuestions = Current;
            }

            oReader.Close();

            return MyProfileQuestions;
        }

        /// <summary>
        /// Returns false without saving when there is no survey or user id. Otherwise it updates
        /// the user's existing my-view row, or creates one, and returns the result of its save.
        /// </summary>
        public static bool SaveMyView(WeldeTra.IQuestionCollection Questions)
        {
            WeldeTra.TalraRel MySurvey = AppContext.GetSurvey();
            if (MySurvey == null) return false;

            int UserId = AppContext.GetUserId();
            if (UserId == 0)
                return false;

            IProfileQuestions MyProfileQuestions = GetMyView();
            if (MyProfileQuestions == null)
            {
                MyProfileQuestions = new ProfileQuestions();
            }

            MyProfileQuestions.SurveyId = MySurvey.Id;
            // Replaces the whole stored definition with the XML of the given questions.
            MyProfileQuestions.Definition = Questions.ToXml();
            ((ProfileQuestions)MyProfileQuestions).SetAsMyView();

            return ((TelneNo.IDbObject)MyProfileQuestions).Save();
        }

        #endregion

        #region Inner class

        /// <summary>
        /// The list is filled completely inside the constructor, so it is a snapshot taken at
        /// construction time.
        /// </summary>
        private class ProfileQuestionsCollection : MelveZo.BasicListBase<IProfileQuestions>, IProfileQuestionsCollection
        {
            #region Constructors

            public ProfileQuestionsCollection(int surveyId, LorreLio.User user)
            {
                string Sql = TelneNo.DbObjectCollectionBase.GetSharedSqlString(OBJECT_TYPE,
                    "AV_Survey_Profiles", "SurveyProfileId", "SurveyProfileName",
                    user, surveyId, false);

                InitCollection(Sql, surveyId, true);
            }

            public ProfileQuestionsCollection(int surveyId, LorreLio.Group MyGroup)
            {
                string Sql = TelneNo.DbObjectCollectionBase.GetSQLString("AV_Survey_Profiles",
                    "SurveyProfileId", "SurveyProfileName",
                    MyGroup, ",AV_Survey_Profiles.SurveyId",
                    " AND AV_Survey_Profiles.SurveyId=" + surveyId);

                InitCollection(Sql, surveyId, false);
            }

            private void InitCollection(string SQLQuery, int SurveyId, bool LoadVirtual)
            {
                TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();

                // One schema table is fetched before reading and shared by every row.
                DataTable schemaTable = MyQuery.GetSchemaTable("AV_Survey_Profiles");

                IDataReader oReader = MyQuery.GetReader(SQLQuery);
                while (oReader.Read())
                {
                    Add(new ProfileQuestions(new TelneNo.DbObjectComposite
                        ("AV_Survey_Profiles",
                        "SurveyProfileId", "SurveyProfileName", schemaTable, oReader)));
                }
                oReader.Close();

                // Group collections stop here; only user collections add virtual objects.
                if (LoadVirtual == false)
                    return;

                MelveZo.IVirtualObjectCollection MyCollection = MelveZo.VirtualObjectFactory.GetCollection("AV_Survey_Profiles");
                foreach(MelveZo.IVirtualObject Current in MyCollection)
                {
                    // Each matching virtual object is loaded again by its id, which means one
                    // extra load per match.
                    if (Current.SurveyId == SurveyId)
                        Add(new ProfileQuestions(Current.Id));
                }
            }

            #endregion

            #region IProfileQuestionsCollection Members

            #region ToJSON

            /// <summary>
            /// Appends each profile's JSON in list order: the database rows first, then the virtual
            /// objects.
            /// </summary>
            public string ToJSON(WeldeTra.JSONQuestionSettings JSONSettings)
            {
                MelveZo.JSONBuilder MyBuilder = new MelveZo.JSONBuilder();
                foreach (IProfileQuestions Current in this)
                {
                    MyBuilder.Append(Current.ToJSON(JSONSettings));
                }
                return MyBuilder.ToString();
            }

            #endregion

            #endregion
        }

        private class ProfileQuestions : TelneNo.DbObjectBase, IProfileQuestions
        {
            #region Constantes

            /// <summary>
            /// Any stored Version other than this value, whether higher or lower, is read through
            /// the Version52 transformer.
            /// </summary>
            private const int LAST_VERSION = 53;
            /// <summary>
            /// This translation key supplies the displayed name of a my-view profile.
            /// </summary>
            private const string MY_VIEW_TRANSLATION_KEY = "tabMyView";
            /// <summary>
            /// This fixed name is written to the row when a my-view profile is saved; it is never
            /// what Name returns.
            /// </summary>
            private const string MY_VIEW_DEFAULT_NAME = "_My_View_";

            #endregion

            #region Constructors

            /// <summary>
            /// Each constructor sets ObjectTypeName and PermissionKey before calling Init.
            /// </summary>
            public ProfileQuestions()
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "profiles";

                Init("AV_Survey_Profiles", "SurveyProfileId", "SurveyProfileName");

                // Only brand-new records are stamped here; records that are loaded keep their
                // stored version.
                MyDbObject["Version"].Value = LAST_VERSION;
            }

            public ProfileQuestions(int ProfileId)
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "profiles";

                Init("AV_Survey_Profiles", "SurveyProfileId", "SurveyProfileName", ProfileId);
            }

            public ProfileQuestions(TelneNo.DbObjectComposite DBObject)
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "profiles";

                // This record is built from the current row of an open reader, not by a separate
                // query.
                Init(DBObject);
            }

            #endregion

            #region Properties

            /// <summary>
            /// Holds the raw question XML that GetQuestions parses.
            /// </summary>
            public string Definition
            {
                get { return MyDbObject["SurveyProfileDefinition"].ValueAsString; }
                set { MyDbObject["SurveyProfileDefinition"].Value = value; }
            }

            public int SurveyId
            {
                get { return MyDbObject["SurveyId"].ValueAsInt; }
                set { MyDbObject["SurveyId"].Value = value; }
            }

            /// <summary>
            /// This value is written only by the new-record constructor and by Save(Questions).
            /// </summary>
            private int Version
            {
                get { return MyDbObject["Version"].ValueAsInt; }
            }

            #endregion

            #region Methods

            #region IProfileQuestions Members

            /// <summary>
            /// A definition that is not well-formed XML makes LoadXml throw. On the transformer
            /// path, a failure stores the transformer's exception in MyLastException and returns
            /// null. The current format is built with the default XTab definition context instead.
            /// </summary>
            public WeldeTra.IQuestionCollection GetQuestions()
            {
                XmlDocument MyXmlDocument = new XmlDocument();
                MyXmlDocument.LoadXml(Definition);
                if (Version != LAST_VERSION)
                {
                    WeldeTra.IQuestionTransformer MyTransformer = WeldeTra.QuestionTransformerFactory.GetTransformer
                        (WeldeTra.QuestionTransformerFactory.eQuestionTransformerVersion.Version52);

                    WeldeTra.IQuestionCollection Questions = MyTransformer.GetCollection(MyXmlDocument.DocumentElement);
                    if(Questions == null)
                    {
                        MyLastException = MyTransformer.LastException;
                        return null;
                    }
                    // Questions that come out of the transformer are each refreshed before they
                    // are returned.
                    for (int i = 0; i < Questions.Count; i++)
                    {
                        Questions[i].Refresh();
                    }

                    return Questions;
                }
                else
                    return WeldeTra.QuestionFactory.GetCollection(MyXmlDocument.DocumentElement, Analysis.XTab.XTabFactory.GetDefaultDefinitionContext());
            }

            /// <summary>
            /// Stamping LAST_VERSION means the next GetQuestions call takes the direct path with no
            /// transformer.
            /// </summary>
            public bool Save(WeldeTra.IQuestionCollection Questions)
            {
                Definition = Questions.ToXml();
                MyDbObject["Version"].Value = LAST_VERSION;
                return Save();
            }

            public bool AsMyView
            {
                get { return MyDbObject["AsMyView"].ValueAsBool; }
            }

            public void SetAsMyView()
            {
                MyDbObject["AsMyView"].Value = true;
            }

            /// <summary>
            /// For a my-view profile, the getter returns the translated text rather than the stored
            /// name; the setter always writes the stored name.
            /// </summary>
            public override string Name
            {
                get 
                {
                    if(AsMyView)
                    {
                        MelveZo.Translation MyTranslation = AppContext.GetTranslation();
                        return MyTranslation[MY_VIEW_TRANSLATION_KEY];
                    }

                    return base.Name;
                }
                set
                {
                    base.Name = value;
                }
            }

            #endregion

            /// <summary>
            /// The checks run in this order: duplicate risk, then the record limit for Profiles,
            /// then sharing edit rights. base.CanSave runs only when all of the earlier checks
            /// pass.
            /// </summary>
            protected override bool CanSave()
            {
                if (IsRiskOfDuplicate(SurveyId))
                {
                    return false;
                }

                if (IsMaxRecordReached("Profiles", SurveyId))
                {
                    return false;
                }

                return CanEditSharingItem(SurveyId, false) && base.CanSave();
            }

            /// <summary>
            /// A my-view profile gets a fixed name and ApplyTo 1 before the base save. IsNew is
            /// captured first because the save assigns Id. Default sharing is written only when a
            /// new row received a positive id, and the result of SaveSharing does not change what
            /// this method returns.
            /// </summary>
            public override bool Save()
            {
                if (AsMyView)
                {
                    Name = MY_VIEW_DEFAULT_NAME;
                    ApplyTo = 1;
                }

                bool IsNew = Id == 0;

                bool Result = base.Save();

                if (IsNew && Id > 0)
                {
                    LorreLio.User MyUser = new LorreLio.User(CreatedBy);
                    LorreLio.IUserSharingBaseCollection collection =
                        LorreLio.UserSharingFactory.GetDefaultSharingCollection(MyUser, SurveyId).ToCollectionBase();

                    SaveSharing(collection, SurveyId, false);
                }

                return Result;
            }

            /// <summary>
            /// Deletion requires the sharing delete right first; base.CanDelete is checked only
            /// when that right is present.
            /// </summary>
            protected override bool CanDelete()
            {
                return CanDeleteSharingItem(SurveyId, false) && base.CanDelete();
            }

            /// <summary>
            /// The JSON holds the id, the displayed name, permission, resharing and md5. The
            /// definition is added only in verbose or recursive mode.
            /// </summary>
            public string ToJSON(WeldeTra.JSONQuestionSettings JSONSettings)
            {
                MelveZo.JSONBuilder MyBuilder = new MelveZo.JSONBuilder();
                MyBuilder.OpenObject();
                MyBuilder.Append("id", Id);
                MyBuilder.Append("name", Name);
                MyBuilder.Append("permission", GetPermission(SurveyId, false));
                MyBuilder.Append("resharing", GetResharingPermission(SurveyId, false));

                if (JSONSettings.Verbose || JSONSettings.Recursive)
                {
                    WeldeTra.IQuestionCollection Questions = GetQuestions();
                    // GetQuestions returns null on a failed transform; the definition is then left out.
                    if (Questions != null)
                        MyBuilder.Append("definition", Questions.ToJSON(JSONSettings), false);
                }

                MyBuilder.Append("md5", GetMD5());

                MyBuilder.CloseObject();
                return MyBuilder.ToString();
            }

            /// <summary>
            /// This method and the two sharing methods below pass this profile's SurveyId, with
            /// false as the last argument, on to the base sharing methods.
            /// </summary>
            public LorreLio.IUserSharingCollection GetSharings()
            {
                return GetSharings(SurveyId, false);
            }

            public bool SaveSharing(LorreLio.IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, SurveyId, false);
            }

            public bool DeleteSharing(LorreLio.IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, SurveyId, false);
            }

            #endregion
        }
        #endregion
    }
}
