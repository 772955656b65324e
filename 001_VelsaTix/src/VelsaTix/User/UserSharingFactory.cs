/*
 * Stores and reads records that say which audience (everyone, a company, a group or one user) may
 * see, edit or own an object of a given type and id, plus each user's default sharing list. Static
 * factory methods hand out the private implementations nested below. FindSharing, GetPermission
 * and GetResharePermission each run one query against the users-sharing table, filtered by object,
 * survey and the current user's company, group and user id, and read only the first row ordered by
 * contact type. Collections load rows and can turn them into plain base records that render
 * themselves as JSON after looking up the contact's guid and name. Default sharing rows are kept
 * per creator and survey and are saved by replacing the whole set in one transaction.
 */
using System;
using System.Linq;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.User
{
    public static class UserSharingFactory
    {
        /// <summary>
        /// Levels stored in the Permission column. InitWritable compares against PermissionOwner,
        /// and the lookup methods below return 0, the same value as PermissionNone, when nothing
        /// matches.
        /// </summary>
        public const int PermissionNone = 0;
        public const int PermissionViewOnly = 1;
        public const int PermissionEdit = 2;
        public const int PermissionOwner = 3;
        /// <summary>
        /// Values for the ResharingPermission column. PermissionCannotShare has the same value, 0,
        /// that GetResharePermission returns when no row matches.
        /// </summary>
        public const int PermissionCannotShare = 0;
        public const int PermissionCanShare = 1;

        /// <summary>
        /// Loads every non-deleted sharing row of the object for all audiences, not just the
        /// current user. searchGlobally only widens the search when the context has a survey.
        /// </summary>
        public static IUserSharingCollection GetCollection(IContext context, string objectType, int objectId, bool searchGlobally = false)
        {
            return new UserSharingCollection(context, objectType, objectId, searchGlobally);
        }

        /// <summary>
        /// Empty collection bound to the context; no query runs.
        /// </summary>
        public static IUserSharingCollection GetCollection(IContext context)
        {
            return new UserSharingCollection(context);
        }

        public static IUserSharingBaseCollection GetBaseCollection()
        {
            return new UserSharingBaseCollection();
        }

        public static IUserDefaultSharingCollection GetDefaultSharingCollection()
        {
            return new UserDefaultSharingCollection();
        }

        /// <summary>
        /// Loads the current user's defaults for the context's survey; the parameterless overload
        /// gives an empty list.
        /// </summary>
        public static IUserDefaultSharingCollection GetDefaultSharingCollection(IContext context)
        {
            return new UserDefaultSharingCollection(context);
        }

        public static IUserDefaultSharing GetDefaultSharing()
        {
            return new UserDefaultSharing();
        }

        public static IUserSharingBase GetUserSharingBase()
        {
            return new UserSharingBase();
        }

        /// <summary>
        /// Writable is always false on records made here; only ToBase and the default collection's
        /// ToCollectionBase set it.
        /// </summary>
        public static IUserSharingBase GetUserSharingBase(UserEntityType entityType, int contactId = 0, int permission = 0, int resharingPermission = 0)
        {
            return new UserSharingBase(entityType, contactId, permission, resharingPermission);
        }

        /// <summary>
        /// A new, unsaved record; its Id stays 0 until saved.
        /// </summary>
        public static IUserSharing GetUserSharing(IContext context)
        {
            return new UserSharing(context);
        }

        /// <summary>
        /// Returns null when there is no context or user, when a survey-scoped search has no
        /// survey, or when no row matches. Otherwise it returns the first matching row as a
        /// UserSharing whose Writable is computed for the current user.
        /// </summary>
        public static IUserSharing FindSharing(IContext context, string objectType, int objectId, bool searchGlobally = false)
        {
            if (context == null || context.User==null)
                return null;

            if (!searchGlobally && context.Survey == null)
                return null;

            // With searchGlobally, surveyId stays 0, so only rows stored with survey id 0 match.
            // Otherwise only rows of the current survey match.
            int surveyId = 0;
            if (!searchGlobally)
            {
                surveyId = context.Survey.Id;
            }

            // The audience filter keeps rows shared with everyone, with the user's company, with
            // the user's group, or with the user directly. Deleted rows are dropped, and Top 1
            // with ORDER BY ContactType picks the match whose contact type value is lowest.
            string strSQL = "SELECT Top 1 * FROM " + Table.UsersSharing.TableName +
                    " WHERE " + Table.UsersSharing.ObjectType + "='" + Query.FormatString(objectType) +
                    "' AND " + Table.UsersSharing.ObjectId + "=" + objectId.ToString() +
                    " AND (" + Table.UsersSharing.SurveyId + "=" + surveyId.ToString() + (searchGlobally && surveyId!=0 ? " OR " + Table.UsersSharing.SurveyId +"=0)": ")") +
                    " AND ( (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.All).ToString() +
                            ")" +
                          " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.Company).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.CompanyId.ToString() + ")" +
                         " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.Group).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.GroupId.ToString() + ")" +
                         " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.User).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.Id.ToString() + "))" +
                    " AND " + Table.UsersSharing.IsDeleted + "=" + 0.ToString() +
                    " ORDER BY " + Table.UsersSharing.ContactType;
            Query query = QueryFactory.GetQuery();


            System.Data.IDataReader reader = query.GetReader(strSQL);
            // A null reader is treated the same as no match.
            if (reader == null)
                return null;

            IUserSharing item = null;
            if (reader.Read())
            {
                // Wraps the reader's current row, so this must run before the reader is closed.
                item = new UserSharing(context, new DbObjectComposite(context, Table.UsersSharing, reader));
            }
            reader.Close();

            return item;
        }

        /// <summary>
        /// Same filter and row choice as FindSharing, but returns only the Permission column. It
        /// gives 0 for a missing context, user or survey, and when no row matches.
        /// </summary>
        public static int GetPermission(IContext context, string objectType, int objectId, bool searchGlobally = false)
        {
            if (context == null || context.User == null)
                return 0;

            if (!searchGlobally && context.Survey == null)
                return 0;

            int surveyId = 0;
            if (!searchGlobally)
            {
                surveyId = context.Survey.Id;
            }

            string strSQL = "SELECT Top 1 ([" + Table.UsersSharing.Permission + "]) FROM " + Table.UsersSharing.TableName +
                    " WHERE " + Table.UsersSharing.ObjectType + "='" + Query.FormatString(objectType) +
                    "' AND " + Table.UsersSharing.ObjectId + "=" + objectId.ToString() +
                    " AND (" + Table.UsersSharing.SurveyId + "=" + surveyId.ToString() + (searchGlobally && surveyId != 0 ? " OR " + Table.UsersSharing.SurveyId + "=0)" : ")") +
                    " AND ( (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.All).ToString() +
                            ")" +
                          " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.Company).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.CompanyId.ToString() + ")" +
                         " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.Group).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.GroupId.ToString() + ")" +
                         " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.User).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.Id.ToString() + "))" +
                    " AND " + Table.UsersSharing.IsDeleted + "=" + 0.ToString() +
                    " ORDER BY " + Table.UsersSharing.ContactType;
            Query query = QueryFactory.GetQuery();


            System.Data.IDataReader reader = query.GetReader(strSQL);
            if (reader == null)
                return 0;

            int permission = 0;
            if (reader.Read())
            {
                // The cast needs the column to hold a non-null int, otherwise it throws
                // InvalidCastException.
                permission = (int)reader[Table.UsersSharing.Permission];
            }
            reader.Close();

            return permission;
        }

        /// <summary>
        /// Same filter and row choice as FindSharing, but returns only the ResharingPermission
        /// column, with 0 in every no-match case.
        /// </summary>
        public static int GetResharePermission(IContext context, string objectType, int objectId, bool searchGlobally = false)
        {
            if (context == null || context.User == null)
                return 0;

            if (!searchGlobally && context.Survey == null)
                return 0;

            int surveyId = 0;
            if (!searchGlobally)
            {
                surveyId = context.Survey.Id;
            }

            string strSQL = "SELECT Top 1 ([" + Table.UsersSharing.ResharingPermission + "]) FROM " + Table.UsersSharing.TableName +
                    " WHERE " + Table.UsersSharing.ObjectType + "='" + Query.FormatString(objectType) +
                    "' AND " + Table.UsersSharing.ObjectId + "=" + objectId.ToString() +
                    " AND (" + Table.UsersSharing.SurveyId + "=" + surveyId.ToString() + (searchGlobally && surveyId != 0 ? " OR " + Table.UsersSharing.SurveyId + "=0)" : ")") +
                    " AND ( (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.All).ToString() +
                            ")" +
                          " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.Company).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.CompanyId.ToString() + ")" +
                         " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.Group).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.GroupId.ToString() + ")" +
                         " OR (" + Table.UsersSharing.ContactType + "=" + ((int)UserEntityType.User).ToString() +
                                " AND " + Table.UsersSharing.ContactId + "=" + context.User.Id.ToString() + "))" +
                    " AND " + Table.UsersSharing.IsDeleted + "=" + 0.ToString() +
                    " ORDER BY " + Table.UsersSharing.ContactType;
            Query query = QueryFactory.GetQuery();


            System.Data.IDataReader reader = query.GetReader(strSQL);
            if (reader == null)
                return 0;

            int permission = 0;
            if (reader.Read())
            {
                // As in GetPermission, a null or non-int column value makes this cast throw.
                permission = (int)reader[Table.UsersSharing.ResharingPermission];
            }
            reader.Close();

            return permission;
        }

        /// <summary>
        /// A list of sharing rows; the constructor that takes an object fills it from the database
        /// at once.
        /// </summary>
        sealed class UserSharingCollection : BasicListBase<IUserSharing>, IUserSharingCollection
        {
            /// <summary>
            /// Passed to each loaded UserSharing so its Writable flag is judged against this
            /// context's user.
            /// </summary>
            readonly IContext _context;

            public UserSharingCollection(IContext context)
            {
                _context = context;
            }

            public UserSharingCollection(IContext context, string objectType, int objectId, bool searchGlobally = false)
            {
                _context = context;

                // Unlike FindSharing, a missing context or survey does not stop the load; it just
                // searches survey id 0.
                int surveyId = 0;
                if (context!=null && context.Survey!=null)
                {
                    surveyId = context.Survey.Id;
                }

                // Example: with survey 7 and searchGlobally, rows for survey 7 or survey 0 match;
                // without searchGlobally, only survey 7. There is no audience filter, so rows for
                // every contact are loaded.
                string strSQL = "SELECT * FROM " + Table.UsersSharing.TableName +
                                " WHERE " + Table.UsersSharing.ObjectType + "='" + Query.FormatString(objectType) +
                                "' AND " + Table.UsersSharing.ObjectId + "=" + objectId.ToString() +
                                " AND (" + Table.UsersSharing.SurveyId + "=" + surveyId.ToString() + (searchGlobally && surveyId != 0 ? " OR " + Table.UsersSharing.SurveyId + "=0)" : ")") +
                                " AND " + Table.UsersSharing.IsDeleted + "=" + 0.ToString() +
                                " ORDER BY " + Table.UsersSharing.ContactType;
                Query query = QueryFactory.GetQuery();

                System.Data.IDataReader reader = query.GetReader(strSQL);
                // A null reader leaves the collection empty rather than throwing.
                if (reader == null)
                    return;
                while (reader.Read())
                {
                    Add(new UserSharing(_context, new DbObjectComposite(context, Table.UsersSharing, reader)));
                }
                reader.Close();
            }

            /// <summary>
            /// Each row is copied through ToBase, so the copies keep the Writable value computed
            /// when the row was loaded.
            /// </summary>
            public IUserSharingBaseCollection ToCollectionBase()
            {
                IUserSharingBaseCollection collection = new UserSharingBaseCollection();

                foreach(IUserSharing sharing in this)
                {
                    collection.Add(sharing.ToBase());
                }
                
                return collection;
            }
        }

        /// <summary>
        /// One row of the users-sharing table. DbObjectBase holds the column values, and each
        /// property reads or writes one of them through MyDbObject.
        /// </summary>
        sealed class UserSharing : DbObjectBase, IUserSharing
        {
            public UserSharing(IContext context)
                : base(context, Table.UsersSharing)
            {
                // A new record starts read-only; InitWritable is not called here.
                Writable = false;
                Init();
            }
            public UserSharing(IContext context, DbObjectComposite dbObject)
                : base(context, Table.UsersSharing)
            {
                Writable = false;
                Init(dbObject);
                // Must follow Init(dbObject), because the rules read Id, CreatedBy, Permission and
                // the contact fields that Init loads.
                InitWritable();
            }

            /// <summary>
            /// An unsaved row (Id 0) is writable; with no user it is not; its creator may always
            /// write; an Owner row is writable when the current user belongs to its audience. In
            /// any other case the flag keeps the false set in the constructor. Example: Company
            /// row, ContactId 12, Permission 3: a user in company 12 may write, a user in company
            /// 13 may not.
            /// </summary>
            void InitWritable()
            {
                if (Id == 0)
                {
                    Writable = true;
                }
                else if ( Context == null || Context.User == null)
                {
                    Writable = false;
                }
                else if (Context.User.Id == CreatedBy)
                {
                    Writable = true;
                }
                else if( Permission == UserSharingFactory.PermissionOwner)
                {
                    switch(this.UserEntityType)
                    {
                        case UserEntityType.All:
                            Writable = true;
                            break;
                        case UserEntityType.Company:
                            Writable = (Context.User.CompanyId == ContactId);
                            break;
                        case UserEntityType.Group:
                            Writable = (Context.User.GroupId == ContactId);
                            break;
                        case UserEntityType.User:
                            Writable = (Context.User.Id == ContactId);
                            break;
                    }
                }
            }

            public string ObjectType
            {
                get { return MyDbObject[Table.UsersSharing.ObjectType].ValueAsString; }
                set { MyDbObject[Table.UsersSharing.ObjectType].Value = value; }
            }

            public int ObjectId
            {
                get { return MyDbObject[Table.UsersSharing.ObjectId].ValueAsInt; }
                set { MyDbObject[Table.UsersSharing.ObjectId].Value = value; }
            }

            public UserEntityType UserEntityType
            {
                // The stored int is cast to the enum unchecked, so an unknown value gives an
                // unnamed enum value; InitWritable and ToJSON then match none of their cases.
                get { return (UserEntityType)MyDbObject[Table.UsersSharing.ContactType].ValueAsInt; }
                set { MyDbObject[Table.UsersSharing.ContactType].Value = (int)value; }
            }

            public int ContactId
            {
                get { return MyDbObject[Table.UsersSharing.ContactId].ValueAsInt; }
                set { MyDbObject[Table.UsersSharing.ContactId].Value = value; }
            }

            public int SurveyId
            {
                get { return MyDbObject[Table.UsersSharing.SurveyId].ValueAsInt; }
                set { MyDbObject[Table.UsersSharing.SurveyId].Value = value; }
            }

            /// <summary>
            /// A snapshot: later changes to this row do not reach the returned object.
            /// </summary>
            public IUserSharingBase ToBase()
            {
                return new UserSharingBase(this.UserEntityType, ContactId, Permission, ResharingPermission, Writable);
            }

            public int Permission
            {
                get { return MyDbObject[Table.UsersSharing.Permission].ValueAsInt; }
                set { MyDbObject[Table.UsersSharing.Permission].Value = value; }
            }

            public int ResharingPermission
            {
                get { return MyDbObject[Table.UsersSharing.ResharingPermission].ValueAsInt; }
                set { MyDbObject[Table.UsersSharing.ResharingPermission].Value = value; }
            }

            /// <summary>
            /// Kept only in memory, not in MyDbObject; it is set by the constructors and
            /// InitWritable.
            /// </summary>
            public bool Writable
            { get; set; }

            public override bool Save()
            {
                // An empty name is filled from the key fields. Example: ObjectType "report",
                // ObjectId 42, contact type value 3, ContactId 15 gives "report,42,3,15".
                if (Name.Length == 0)
                {
                    Name = ObjectType + "," + ObjectId.ToString() + "," + ((int)UserEntityType).ToString() + "," + ContactId.ToString();
                }

                return base.Save();
            }

            /// <summary>
            /// Goes through ToBase, so it queries the database for the contact's guid and name.
            /// </summary>
            public string ToJSON()
            {
                return ToBase().ToJSON();
            }
        }

        class UserSharingBaseCollection : BasicListBase<IUserSharingBase>, IUserSharingBaseCollection
        {
            /// <summary>
            /// Items whose ToJSON returns an empty string, such as contacts that no longer exist,
            /// are left out of the output.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IUserSharingBase ushb in this)
                {
                    string strItem = ushb.ToJSON();
                    if (!String.IsNullOrWhiteSpace(strItem))
                    {
                        builder.Append(strItem);
                    }
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// An in-memory sharing entry with no database identity; only ToJSON touches the database.
        /// </summary>
        class UserSharingBase : IUserSharingBase
        {
            public UserSharingBase()
            {
            }

            public UserSharingBase(UserEntityType userEntityType, int contactId = 0, int permission=0, int resharingPermission=0, bool writable = false)
            {
                UserEntityType = userEntityType;
                ContactId = contactId;
                Permission = permission;
                ResharingPermission = resharingPermission;
                Writable = writable;
            }

            public UserEntityType UserEntityType
            { get; set; }

            public int ContactId
            { get; set; }

            public int Permission
            { get; set; }

            public int ResharingPermission
            { get; set; }

            public bool Writable { get; set; }

            /// <summary>
            /// All needs no lookup. Company, group and user entries look up the contact's guid and
            /// name by ContactId, and the method returns an empty string when the reader is null or
            /// no guid is found. An unknown contact type runs no query and writes an empty type.
            /// </summary>
            public string ToJSON()
            {
                string strContactType = "";
                string guid = "";
                string name = "";
                string strSQL = "";
                              
                switch(UserEntityType)
                {
                    case UserEntityType.All:
                        strContactType = "all";
                        break;
                    case UserEntityType.Company:
                        strContactType = "company";
                        strSQL = "SELECT [" + Table.Companies.Guid + "],[" + Table.Companies.Name + "] FROM " + Table.Companies.TableName + " WHERE " + Table.Companies.Id + "=" + ContactId.ToString();
                        break;
                    case UserEntityType.Group:
                        strContactType = "group";
                        strSQL = "SELECT [" + Table.Groups.Guid + "],[" + Table.Groups.Name + "]  FROM " + Table.Groups.TableName + " WHERE " + Table.Groups.Id + "=" + ContactId.ToString();
                        break;
                    case UserEntityType.User:
                        strContactType = "user";
                        strSQL = "SELECT [" + Table.Users.Guid + "],[" + Table.Users.Name + "]  FROM " + Table.Users.TableName + " WHERE " + Table.Users.Id + "=" + ContactId.ToString();
                        break;
                }

                if (strSQL != "")
                {
                    Query query = QueryFactory.GetQuery();
                    System.Data.IDataReader reader = query.GetReader(strSQL);
                    if (reader == null)
                        return "";

                    if (reader.Read())
                    {
                        guid = reader[0].ToString();
                        name = reader[1].ToString();
                    }
                    reader.Close();

                    // An empty guid means the contact was not found; the empty result lets the
                    // collections skip the entry.
                    if (guid == "")
                        return "";
                }                

                // Only permission and type are always written, permission as a number. Guid and
                // name appear only when non-empty, resharing only when not 0, writable only when
                // true. Example: an All entry with permission 1 yields just type "all" and
                // permission 1.
                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                json.Append("type", strContactType);
                json.AppendIfDifferent("guid", guid, "");
                json.AppendIfDifferent("name", name, "");
                json.Append("permission", (double)Permission);
                json.AppendIfDifferent("resharing", ResharingPermission, 0);
                json.AppendIfDifferent("writable", Writable, false);
                json.CloseObject();

                return json.ToString();
            }
        }

        /// <summary>
        /// The defaults the current user applies when sharing, kept per creator and survey.
        /// </summary>
        sealed class UserDefaultSharingCollection : BasicListBase<IUserDefaultSharing>, IUserDefaultSharingCollection
        {
            public UserDefaultSharingCollection()
            {
            }

            public UserDefaultSharingCollection(IContext context)
            {
                // Without a context or user the list stays empty.
                if (context == null || context.User == null)
                    return;

                int surveyId = 0;
                if (context.Survey != null)
                {
                    surveyId = context.Survey.Id;
                }

                // Uses survey id 0 when the context has no survey. Rows come in descending contact
                // type order.
                string strSQL = "SELECT * FROM " + Table.UsersDefaultSharing.TableName +
                                " WHERE " + Table.UsersDefaultSharing.SurveyId + "=" + surveyId.ToString() +
                                " AND " + Table.UsersDefaultSharing.CreatedBy + "=" + context.User.Id.ToString() +
                                " ORDER BY " + Table.UsersDefaultSharing.ContactType + " desc";
                Query query = QueryFactory.GetQuery();

                System.Data.IDataReader reader = query.GetReader(strSQL);
                if (reader == null)
                    return;
                while (reader.Read())
                {
                    Add(new UserDefaultSharing(reader));
                }
                reader.Close();
            }

            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IUserDefaultSharing item in this)
                {
                    string strItem = item.ToJSON();
                    if (!String.IsNullOrWhiteSpace(strItem))
                    {
                        builder.Append(strItem);
                    }
                }

                return builder.ToString();
            }

            /// <summary>
            /// Set only when Save fails and not cleared when a later Save succeeds, so check it
            /// only after a false result.
            /// </summary>
            public Exception LastException
            { get; private set; }

            /// <summary>
            /// Replaces the user's whole default list for the survey: every existing row is
            /// deleted and the current items are inserted in a single transaction.
            /// </summary>
            public bool Save(IUser user, int surveyId)
            {
                // Deletes by the survey id argument, not by each item's SurveyId. With an empty
                // collection only this delete runs, which clears the user's defaults for that
                // survey.
                string strSQL = "DELETE FROM " + Table.UsersDefaultSharing.TableName + 
                                " WHERE " + Table.UsersDefaultSharing.SurveyId + "=" + surveyId.ToString() +
                                " AND " + Table.UsersDefaultSharing.CreatedBy + "=" + user.Id.ToString();

                Query query = QueryFactory.GetQuery();
                // The delete runs in the same transaction as the inserts. LastException holds the
                // cause of a failure.
                QueryTransaction transaction = new QueryTransaction();
                transaction.Add( strSQL );

                // Creator and survey are fixed in the template; {0} to {3} take contact type,
                // contact id, permission and resharing. Example: user 5, survey 9, item (type
                // value 2, contact 15, permission 1, resharing 0) gives values (5,9, 2, 15, 1, 0).
                strSQL = "INSERT INTO " + Table.UsersDefaultSharing.TableName + "(" + Table.UsersDefaultSharing.CreatedBy + "," + 
                                        Table.UsersDefaultSharing.SurveyId + "," +
                                        Table.UsersDefaultSharing.ContactType + "," +
                                        Table.UsersDefaultSharing.ContactId + "," +
                                        Table.UsersDefaultSharing.Permission + "," +
                                        Table.UsersDefaultSharing.ResharingPermission + ") values (" +
                                        user.Id.ToString() + "," +
                                        surveyId.ToString() + ", {0}, {1}, {2}, {3})";
                foreach(IUserDefaultSharing item in this)
                {
                    transaction.Add( string.Format( strSQL, (int)item.UserEntityType, item.ContactId,
                                                            item.Permission,
                                                            item.ResharingPermission ) );
                }

                // A false result means the transaction failed. The cause is copied from the query
                // into LastException.
                if( !query.Execute(transaction) )
                {
                    LastException = query.LastException;
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Every entry is marked writable, since a user's own defaults are always editable by
            /// that user.
            /// </summary>
            public IUserSharingBaseCollection ToCollectionBase()
            {
                IUserSharingBaseCollection collection = new UserSharingBaseCollection();

                foreach (IUserDefaultSharing sharing in this)
                {
                    collection.Add(new UserSharingBase(sharing.UserEntityType, sharing.ContactId, sharing.Permission, sharing.ResharingPermission, true));
                }
                return collection;
            }
        }

        class UserDefaultSharing : IUserDefaultSharing
        {
            public UserDefaultSharing()
            {
            }
            /// <summary>
            /// Reads survey, contact and permission columns but not the creator. Each cast needs a
            /// non-null int column, otherwise it throws InvalidCastException.
            /// </summary>
            public UserDefaultSharing(System.Data.IDataReader record)
            {
                SurveyId = (int)record[Table.UsersDefaultSharing.SurveyId];
                UserEntityType = (UserEntityType)(int)record[Table.UsersDefaultSharing.ContactType];
                ContactId = (int)record[Table.UsersDefaultSharing.ContactId];
                Permission = (int)record[Table.UsersDefaultSharing.Permission];
                ResharingPermission = (int)record[Table.UsersDefaultSharing.ResharingPermission];
            }

            public string ToJSON()
            {
                // Writable is left at false, so the JSON has no writable field; a missing contact
                // makes this return an empty string.
                return new UserSharingBase(UserEntityType, ContactId, Permission, ResharingPermission).ToJSON();
            }

            public int SurveyId
            { get; set; }

            public UserEntityType UserEntityType
            { get; set; }

            public int ContactId
            { get; set; }

            public int Permission
            { get; set; }

            public int ResharingPermission
            { get; set; }
        }
    }
}
