using System;
using MelveZo;
using TelneNo;
using System.Data;
using System.Diagnostics.Contracts;

namespace LorreLio
{
    /// <summary>
    /// Factory for obtaining all the user sharing related object
    /// </summary>
    public sealed class UserSharingFactory
    {
        /// <summary>
        /// Permission levels are ordered. A higher value grants more: none, view, edit, owner.
        /// </summary>
        public const int PermissionNone = 0;
        public const int PermissionViewOnly = 1;
        public const int PermissionEdit = 2;
        public const int PermissionOwner = 3;

        /// <summary>
        /// Reshare flag stored in ReSharingPermission: 0 cannot reshare, 1 can.
        /// </summary>
        public const int PermissionCannotShare = 0;
        public const int PermissionCanShare = 1;

        /// <summary>
        /// Create a new collectiion of user sharing
        /// </summary>
        /// <param name="objectType">Type of the object to share : Survey or List</param>
        /// <param name="objectId">Id of the object to share</param>
        /// <param name="surveyId">Survey id</param>
        /// <param name="searchGlobally">Search for all shared objects or excatly the one for the specified survey</param>
        /// <returns>Collection of user sharing</returns>
        public static IUserSharingCollection GetCollection(string objectType, int objectId, int surveyId, bool searchGlobally = false)
        {
            return new UserSharingCollection(objectType, objectId, surveyId, searchGlobally);
        }

        /// <summary>
        /// Create a new empty collection
        /// </summary>
        /// <returns>a new empty collection</returns>
        public static IUserSharingCollection GetCollection()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // The parameterless constructor is marked obsolete, so the warning is suppressed only
            // around this call, which is meant to return an empty list.
            return new UserSharingCollection();
#pragma warning restore CS0618 // Type or member is obsolete
        }


        /// <summary>
        /// Create a new empty base sharing collection
        /// </summary>
        /// <returns>a new empty base sharing collection</returns>
        public static IUserSharingBaseCollection GetBaseCollection()
        {
            return new UserSharingBaseCollection();
        }


        /// <summary>
        /// Create a Default Sharing collection
        /// </summary>
        /// <returns>A new default sharing collection</returns>
        public static IUserDefaultSharingCollection GetDefaultSharingCollection()
        {
            return new UserDefaultSharingCollection();
        }



        /// <summary>
        /// Create a Default Sharing collection
        /// </summary>
        /// <param name="user">Get the collection of this user</param>
        /// <param name="surveyId">Get the collection of this surveyid</param>
        /// <returns>A new default sharing collection</returns>
        public static IUserDefaultSharingCollection GetDefaultSharingCollection(User user,int surveyId)
        {
            return new UserDefaultSharingCollection(user, surveyId);
        }


        /// <summary>
        /// Create a Default sharing
        /// </summary>
        /// <returns>A new DefaultSharing</returns>
        public static IUserDefaultSharing GetDefaultSharing()
        {
            return new UserDefaultSharing();
        }

        /// <summary>
        /// Create a BaseSharing
        /// </summary>
        /// <returns>A new BaseSharing</returns>
        public static IUserSharingBase GetUserSharingBase()
        {
            return new UserSharingBase();
        }

        /// <summary>
        /// Create a BaseSharing
        /// </summary>
        /// <returns>A new BaseSharing</returns>
        public static IUserSharingBase GetUserSharingBase(int contactType, int contactId=0,int permission=0,int resharingPermission=0)
        {
            // Entries made here are never writable. Use the default-sharing conversion when a
            // writable entry is needed.
            return new UserSharingBase(contactType, contactId, permission, resharingPermission,false);
        }


        /// <summary>
        /// Create a new UserSharing
        /// </summary>
        /// <returns>New UserSharing</returns>
        public static IUserSharing GetUserSharing()
        {
            return new UserSharing();
        }


        /// <summary>
        /// Collection of DB object for AV_Users_sharing
        /// </summary>
        private sealed class UserSharingCollection : BasicListBase<IUserSharing>, IUserSharingCollection
        {
            [Obsolete]
            public UserSharingCollection()
            {
            }

            /// <summary>
            /// Create a collection of UserSharing
            /// </summary>
            /// <param name="objectType">type of the object shared</param>
            /// <param name="objectId">id of the object shared</param>
            /// <param name="surveyId">Survey id curent</param>
            /// <param name="searchGlobally">Get all the sharing or just the one for the specified survey if global </param>
            public UserSharingCollection(string objectType, int objectId, int surveyId, bool searchGlobally = false)
            {
                // When searchGlobally is set and surveyId is not 0, rows stored with SurveyId 0
                // are also matched. With surveyId 0 the extra clause would only repeat the first
                // test, so it is left out. Rows come back sorted by ContactType ascending: user
                // first, then group, company and all.
                String query = "SELECT * FROM AV_Users_Sharing WHERE ObjectType='" + Query.FormatString(objectType) + "' AND ObjectId=" + objectId +
                    " AND (SurveyId="+surveyId + (searchGlobally && surveyId != 0 ? " OR SurveyId=0)" : ")") +
                     " AND isDeleted=0 ORDER BY ContactType";


                Query _query = QueryFactory.GetQuery();
                // The schema is needed to build each DbObjectComposite. If it cannot be read, the
                // collection stays empty.
                DataTable schemaTable = _query.GetSchemaTable("AV_Users_Sharing");
                if (schemaTable == null)
                    return;

                IDataReader reader = _query.GetReader(query);
                // A null reader also leaves the collection empty instead of throwing.
                if (reader == null)
                    return;

                while (reader.Read())
                {
                    DbObjectComposite dbobject = new DbObjectComposite("AV_Users_Sharing", "SharingId", "Name", schemaTable, reader);
                    Add(new UserSharing(dbobject));
                }
                // The reader is closed only after every row has been wrapped, since each
                // UserSharing is built from the current reader row.
                reader.Close();
            }

            /// <summary>
            /// Transform to IUserSharingBaseCollection
            /// </summary>
            /// <returns>Basic pas serializable collection</returns>
            public IUserSharingBaseCollection ToCollectionBase()
            {
                IUserSharingBaseCollection collection =  new UserSharingBaseCollection();
                foreach (IUserSharing us in this)
                {
                    collection.Add(us.ToBase());
                }


                return collection;
            }

        }

        /// <summary>
        /// DB object for AV_Users_Sharing
        /// </summary>
        private sealed class UserSharing : DbObjectBase, IUserSharing
        {
            public UserSharing()
                : base()
            {
                Writable = false;
                Init("AV_Users_Sharing", "SharingId", "Name");
            }

            public UserSharing(DbObjectComposite dbObject)
            {
                // Writable is set false first so that InitWritable only has to turn it on in the
                // cases it grants. It must run after Init, because it reads Id, CreatedBy,
                // Permission, ContactType and ContactId from the loaded record.
                Writable = false;
                Init(dbObject);
                InitWritable();
            }

            /// <summary>
            /// Sets Writable in this order. An unsaved record (Id 0) is always writable. The
            /// creator can always write it. Anyone else can write it only when the row grants Owner
            /// (3) and the row's contact covers the current user. Any other case leaves Writable
            /// false, as set by the constructor.
            /// </summary>
            private void InitWritable()
            {
                if (Id == 0)
                {
                    Writable = true;
                    return;
                }
                User user = AppContext.GetUser();
                if (user.Id == CreatedBy)
                {
                    Writable = true;
                    return;
                }



                // Only Owner rows give write access. ContactType 4 covers everyone, 3 a company, 2
                // a group and 1 a single user. An unknown type leaves Writable false.
                if (Permission == 3)
                {
                    switch (ContactType)
                    {
                        case 4:
                            Writable = true;
                            break;
                        case 3:
                            Writable = user.CompanyId == ContactId;
                            break;
                        case 2:
                            Writable = user.GroupId == ContactId;
                            break;
                        case 1:
                            Writable = user.Id == ContactId;
                            break;
                        default:
                            break;
                    }
                }
            }

            /// <summary>
            /// Object that share
            /// </summary>
            public string ObjectType { get { return MyDbObject["ObjectType"].ValueAsString; } set { MyDbObject["ObjectType"].Value = value; } }
            /// <summary>
            /// Id of the object that share SurveyId or ListId
            /// </summary>
            public int ObjectId { get { return MyDbObject["ObjectId"].ValueAsInt; } set { MyDbObject["ObjectId"].Value = value; } }

            /// <summary>
            /// Type of this contact (all, company, group or user)
            /// </summary>
            public int ContactType { get { return MyDbObject["ContactType"].ValueAsInt; } set { MyDbObject["ContactType"].Value = value; } }

            /// <summary>
            /// Id of the company, group or user
            /// </summary>
            public int ContactId { get { return MyDbObject["ContactId"].ValueAsInt; } set { MyDbObject["ContactId"].Value = value; } }

            /// <summary>
            /// SurveyId
            /// </summary>
            public int SurveyId { get { return MyDbObject["SurveyId"].ValueAsInt; } set { MyDbObject["SurveyId"].Value = value; } }

            /// <summary>
            /// Transform to base call
            /// </summary>
            /// <returns>Basic class</returns>
            public IUserSharingBase ToBase()
            {
                // Copies the record's values, including the computed Writable, into a plain object
                // that does not depend on the database row.
                return new UserSharingBase(ContactType, ContactId, Permission, ResharingPermission,Writable);
            }

            /// <summary>
            /// View, Edit or Owner
            /// </summary>
            public int Permission { get { return MyDbObject["Permission"].ValueAsInt; } set { MyDbObject["Permission"].Value = value; } }
            /// <summary>
            /// Reshare permission
            /// </summary>
            public int ResharingPermission { get { return MyDbObject["ReSharingPermission"].ValueAsInt; } set { MyDbObject["ReSharingPermission"].Value = value; } }
            /// <summary>
            /// if not true is read only
            /// </summary>
            public bool Writable { get; set; }

            public override bool Save()
            {
                if (Name.Length == 0)
                {
                    // When no name is given, one is built from the key fields before saving. For
                    // example, ObjectType "Survey", ObjectId 12, ContactType 1 and ContactId 45
                    // give the name "Survey,12,1,45".
                    Name = ObjectType + "," + ObjectId + "," + ContactType + "," + ContactId;
                }
                return base.Save();
            }

            /// <summary>
            /// Transform to json
            /// </summary>
            /// <returns>JSON</returns>
            public string ToJSON()
            {
                // The JSON comes from the base object, so the database-only fields (ObjectType,
                // ObjectId, SurveyId) are never exported.
                return ToBase().ToJSON();
            }
        }



        /// <summary>
        /// Basic collection for UserSharingBase
        /// Use ToJSON to obtain
        /// </summary>
        private class UserSharingBaseCollection : BasicListBase<IUserSharingBase>, IUserSharingBaseCollection
        {
            /// <summary>
            /// Transform to json
            /// </summary>
            /// <returns>JSON</returns>
            public string ToJSON()
            {
                // Appends each entry's JSON in list order. Entries whose contact lookup fails give
                // an empty string and are skipped.
                JSONBuilder jb = new JSONBuilder();

                foreach (IUserSharingBase usb in this)
                {
                    string json = usb.ToJSON();
                    if (json != "")
                        jb.Append(json);
                }
                return jb.ToString();
            }
        }

        /// <summary>
        /// Basic DB object UserSharing base 
        /// </summary>
        private class UserSharingBase : IUserSharingBase
        {
            public UserSharingBase()
            {
            }


            public UserSharingBase(int contactType, int contactId=0, int permission=0, int resharingPermission=0, bool writable=false)
            {
                ContactType = contactType;
                ContactId = contactId;
                Permission = permission;
                ResharingPermission = resharingPermission;
                Writable = writable;
            }


            /// <summary>
            /// Type of this contact (all, company, group or user)
            /// </summary>
            public int ContactType { get; set; }
            /// <summary>
            /// Id of the company, group or user
            /// </summary>
            public int ContactId { get; set; }
            /// <summary>
            /// View, Edit or Owner
            /// </summary>
            public int Permission { get; set; }
            /// <summary>
            /// Reshare permission
            /// </summary>
            public int ResharingPermission { get; set; }
            /// <summary>
            /// if not true is read only
            /// </summary>
            public bool Writable { get; set; }

            /// <summary>
            /// Transform the record into a JSON string
            /// </summary>
            /// <returns>JSON string representing the user sharing</returns>
            public string ToJSON()
            {
                // Turns one sharing entry into a JSON object. For company, group and user
                // contacts, the GUID and name are looked up first. Type 4 ("all") needs no lookup.
                // An unknown type yields an empty "type" with no lookup.
                String query = "";
                String guid = "";
                String name = "";
                String t = "";

                switch (ContactType)
                {
                    case 4:
                        t = "all";
                        break;
                    case 3:
                        t = "company";
                        query = "SELECT [GUID],[CompanyName] FROM AV_Companies WHERE CompanyId=" + ContactId;

                        break;
                    case 2:
                        t = "group";
                        query = "SELECT [GUID],[GroupName]  FROM AV_Groups WHERE GroupId=" + ContactId;
                        break;
                    case 1:
                        t = "user";
                        query = "SELECT [GUID],[UserName]  FROM AV_Users WHERE UserId=" + ContactId;
                        break;

                }

                if (query != "")
                {
                    Query _query = QueryFactory.GetQuery();
                    IDataReader reader = _query.GetReader(query);
                    // If no reader is returned, the entry gives an empty string rather than an
                    // object.
                    if (reader == null)
                        return "";
                    if (reader.Read())
                    {
                        guid = reader[0].ToString();
                        name = reader[1].ToString();
                    }
                    reader.Close();
                    // A contact that no longer exists produces no GUID, so an empty string is
                    // returned and the entry simply drops out of the collection JSON.
                    if (guid == "")
                    {
                        return "";
                    }
                }

                JSONBuilder jb = new JSONBuilder();

                jb.OpenObject();

                jb.Append("type", t);
                // guid, name, resharing and writable are written only when they differ from their
                // empty or default value. permission and type are always written.
                jb.AppendIfDifferent("guid", guid,"");
                jb.AppendIfDifferent("name", name,"");
                jb.Append("permission", Permission);
                jb.AppendIfDifferent("resharing", ResharingPermission, 0);
                jb.AppendIfDifferent("writable", Writable, false);

                jb.CloseObject();

                return jb.ToString();

            }
        }


        private sealed class UserDefaultSharingCollection : BasicListBase<IUserDefaultSharing>, IUserDefaultSharingCollection
        {

            /// <summary>
            /// an empty collection
            /// </summary>
            [Obsolete]
            public UserDefaultSharingCollection()
            {
            }

            /// <summary>
            /// Create a collecction for a particular user and survey
            /// </summary>
            /// <param name="user">User</param>
            /// <param name="surveyId">SurveyId</param>
            public UserDefaultSharingCollection(User user, int surveyId)
            {
                // Defaults are scoped to one user and one survey. Sorting by ContactType
                // descending lists the "all" entry first and single users last.
                String query = "SELECT * FROM AV_Users_DefaultSharing WHERE SurveyId=" + surveyId + " AND UserId=" + user.Id + " ORDER BY ContactType desc";

                Query _query = QueryFactory.GetQuery();

                IDataReader reader = _query.GetReader(query);
                if (reader == null)
                    return;

                while (reader.Read())
                {
                    // Each row is copied into its own object while the reader is positioned on it.
                    Add(new UserDefaultSharing(reader));
                }
                reader.Close();

            }

            public string ToJSON()
            {
                JSONBuilder jb = new JSONBuilder();

                foreach(IUserDefaultSharing sharing in this)
                {
                    string json = sharing.ToJSON();
                    if (json != "")
                        jb.Append(json);
                }

                return jb.ToString();
            }


            public System.Exception LastException
            {
                get;
                private set;
            }


            /// <summary>
            /// Replaces the user's defaults for this survey with the entries in this collection.
            /// The old rows are deleted first, so saving never appends to them. The inserts then
            /// run as one transaction. The user id and survey id come from the arguments, not from
            /// the entries' own SurveyId.
            /// </summary>
            public bool Save(User user, int surveyId)
            {
                //Delete old entries
                string query = "DELETE FROM AV_Users_DefaultSharing WHERE SurveyId=" + surveyId + " AND UserId=" + user.Id;
                Query _query = QueryFactory.GetQuery();
                // If the delete fails, nothing is inserted. The query's exception is kept in
                // LastException and false is returned.
                if (!_query.Execute(query))
                {
                    LastException = _query.LastException;
                    return false;
                }
                //inset into BD
                string baseStatement = "INSERT INTO AV_Users_DefaultSharing(UserId,SurveyId,ContactType,ContactId,Permission,ReSharingPermission) " +
                    "values (" + user.Id + "," + surveyId +", {0}, {1}, {2}, {3})";

                QueryTransaction transaction = new QueryTransaction();
                foreach (IUserDefaultSharing sharing in this)
                {
                    transaction.Add(string.Format(baseStatement,  sharing.ContactType, sharing.ContactId,sharing.Permission,sharing.ResharingPermission));
                }

                // If the insert transaction fails, its exception is stored in LastException the
                // same way.
                if (!_query.Execute(transaction))
                {
                    LastException = _query.LastException;
                    return false;
                }
                return true;

            }

            public IUserSharingBaseCollection ToCollectionBase()
            {
                IUserSharingBaseCollection collection = new UserSharingBaseCollection();
                foreach (IUserDefaultSharing us in this)
                {
                    // Defaults always belong to the user editing them, so every converted entry is
                    // marked writable.
                    collection.Add(new UserSharingBase(us.ContactType,us.ContactId,us.Permission,us.ResharingPermission,true));
                }


                return collection;
            }
        }

        private class UserDefaultSharing : IUserDefaultSharing
        {

            public UserDefaultSharing()
            {

            }

            public UserDefaultSharing(IDataReader record)
            {
                // Every column is cast straight to int, so all five must be non-null ints, or the
                // cast throws.
                SurveyId = (int)record["SurveyId"];
                ContactType = (int)record["ContactType"];
                ContactId = (int )record["ContactId"];
                Permission = (int )record["Permission"];
                ResharingPermission = (int)record["ReSharingPermission"];
            }

            /// <summary>
            /// Transform to JSon
            /// </summary>
            /// <returns>Jsom</returns>
            public string ToJSON()
            {
                // Built with Writable false, so a default's own JSON never includes the writable
                // flag.
                return new UserSharingBase(ContactType, ContactId, Permission, ResharingPermission).ToJSON();
            }

            public int SurveyId { get; set; }
            public int ContactType { get; set; }
            public int ContactId { get; set; }
            public int Permission { get; set; }
            public int ResharingPermission { get; set; }
        }

        /// <summary>
        /// Obtain the permission for an object for a user and survey
        /// </summary>
        /// <param name="objectType">Object type</param>
        /// <param name="objectId">Object id</param>
        /// <param name="user">User to check</param>
        /// <param name="surveyId">Current surveyId for this object</param>
        /// <param name="searchGlobally">Search also for shared objects by the owners</param>
        /// <returns>Permission 0 None, 1 ViewOnly, 2 can Edit , 3 is owner</returns>
        public static int GetPermission(string objectType, int objectId, User user,int surveyId, bool searchGlobally = false)
        {

            // Top 1 with ORDER BY ContactType ascending returns the most specific matching row,
            // not the highest one. If a user row grants 1 and an "all" row grants 3, the result is
            // 1 because user (1) sorts before all (4). Rows with SurveyId 0 join the search only
            // when searchGlobally is set and surveyId is not 0.
            String query = "SELECT Top 1 ([Permission]) FROM AV_Users_Sharing WHERE ObjectType='" + Query.FormatString(objectType) + "' AND ObjectId=" + objectId +
                    " AND (SurveyId=" + surveyId +(searchGlobally && surveyId!=0?" OR SurveyId=0)":")") +
                     " AND ( (ContactType=4)" +
                     " OR (ContactType=3 AND ContactId=" + user .CompanyId + ")"+
                     " OR (ContactType=2 AND ContactId=" + user .GroupId + ")"+
                     " OR (ContactType=1 AND ContactId=" + user.Id + "))" +
                     " AND isDeleted=0 ORDER BY ContactType";
                     

                Query _query = QueryFactory.GetQuery();
                IDataReader reader = _query.GetReader(query);
                // A missing reader counts as no permission (0), just like no matching row.
                if (reader == null)
                    return 0;

                int permission = 0;

                if (reader.Read())
                {
                    // The cast requires Permission to be stored as an int. A DBNull value would
                    // throw here.
                    permission = (int)reader["Permission"];
                }
                reader.Close();
                return permission;
        }


        /// <summary>
        /// Obtain the reshare permission for an object for a user and survey
        /// </summary>
        /// <param name="objectType">Object type</param>
        /// <param name="objectId">Object id</param>
        /// <param name="user">User to check</param>
        /// <param name="surveyId">Current surveyId for this object</param>
        /// <param name="searchGlobally">Search also for shared objects by the owners</param>
        /// <returns>Reshare permission 0 cannot share, 1 can share</returns>
        public static int GetResharePermission(string objectType, int objectId, User user, int surveyId, bool searchGlobally = false)
        {

            // The same most-specific-first rule as GetPermission applies. The reshare flag comes
            // from the single narrowest matching row, so a user-level 0 hides an all-level 1.
            String query = "SELECT Top 1 ([ReSharingPermission]) FROM AV_Users_Sharing WHERE ObjectType='" + Query.FormatString(objectType) + "' AND ObjectId=" + objectId +
                     " AND (SurveyId=" + surveyId  + (searchGlobally && surveyId != 0 ? " OR SurveyId=0)" : ")") +
                     " AND ( (ContactType=4)" +
                     " OR (ContactType=3 AND ContactId=" + user.CompanyId + ")" +
                     " OR (ContactType=2 AND ContactId=" + user.GroupId + ")" +
                     " OR (ContactType=1 AND ContactId=" + user.Id + "))" +
                     " AND isDeleted=0 ORDER BY ContactType";


            Query _query = QueryFactory.GetQuery();
            IDataReader reader = _query.GetReader(query);
            // A missing reader counts as cannot share (0).
            if (reader == null)
                return 0;

            int permission = 0;

            if (reader.Read())
            {
                permission = (int)reader["ReSharingPermission"];
            }
            reader.Close();
            return permission;
        }
    }

}
