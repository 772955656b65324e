/*
 * Serves as the shared base for persisted entities. It wraps a DbObjectComposite, which holds the
 * row and performs Save, Delete, Remove and Restore, and adds permission checks, sharing
 * management, duplicate and quota checks, and logging around it. Subclasses must call one of the
 * Init overloads before touching any IDbObject property, because every property and lifecycle call
 * forwards to MyDbObject. Checks do not throw: they record an exception through SetException,
 * exposed as LastException, and return false or 0, or true for the risk and quota checks. The
 * object's access level comes first from the user's right, looked up by PermissionKey, and then
 * from sharing records, which are read and written through UserSharingFactory keyed by
 * InternalEntityName and Id.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Data;
using System.Diagnostics;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Security;
using VelsaTix.User;

namespace VelsaTix.DataAccessLayer
{
    [Serializable]
    public abstract class DbObjectBase : IDbObject, IExceptionnable, IMd5
    {
        /// <summary>
        /// Maps InternalEntityName to the display name stored in FriendlyTypeName. Keys are
        /// lowercase and a default Hashtable compares case-sensitively, so a name with different
        /// casing, or one not listed, falls back to the internal name itself.
        /// </summary>
        private static readonly Hashtable FriendlyNameByObjectType = new Hashtable
                                                                         {
                                                                             {"portfolio", "portfolio"},
                                                                             {
                                                                                 "portfolioitem",
                                                                                 "portfolio item"
                                                                                 },
                                                                             {"profile", "profile"},
                                                                             {"xtabsettings", "cross-tab settings"},
                                                                             {"charttemplate", "chart template"},
                                                                             {"ccaserver", "SyvonixField server"},
                                                                             {"mailtemplate", "email template"},
                                                                             {"server", "server"},
                                                                             {"task", "scheduled task"},
                                                                             {"tabstyle", "table style"},
                                                                             {
                                                                                 "calculatedquestion",
                                                                                 "calculated question"
                                                                                 },
                                                                             {"subpopulation", "sub-population"},
                                                                             {"survey", "survey"},
                                                                             {"surveypackage", "package"},
                                                                             {"weighting", "weighting"},
                                                                             {
                                                                                 "authorization",
                                                                                 "authorization"
                                                                                 },
                                                                             {"company", "company"},
                                                                             {"group", "group of users"},
                                                                             {"right", "right"},
                                                                             {"user", "user"},
                                                                             {"usersharing", "sharing"},
                                                                             {"language", "language"}
                                                                         };

        public const int FirstTempId = -10000;
        protected readonly ITableSchemaEntity SchemaEntity;
        protected readonly IContext Context;
        private Exception _lastException;
        /// <summary>
        /// Subclasses must set this key. While it is empty, GetPermissionBase records
        /// NoPermissionKeyException and returns 0, so GetPermission and the edit and delete checks
        /// built on it fail.
        /// </summary>
        protected string PermissionKey = string.Empty;
        /// <summary>
        /// Stays null until an Init overload runs; until then every forwarding property and
        /// lifecycle method dereferences null.
        /// </summary>
        protected DbObjectComposite MyDbObject = null;

        protected DbObjectBase(IContext context, ITableSchemaEntity schemaEntity)
        {
            Context = context;
            SchemaEntity = schemaEntity;
            // The friendly name is resolved once here and never changes, because the property's
            // setter is private.
            FriendlyTypeName = FriendlyNameByObjectType.ContainsKey(schemaEntity.InternalEntityName)
                                   ? FriendlyNameByObjectType[schemaEntity.InternalEntityName].ToString()
                                   : schemaEntity.InternalEntityName;
        }

        /// <summary>
        /// Only the latest exception is kept; each call overwrites the previous one. Failures
        /// forwarded from MyDbObject or a Query pass fireLogEvent false, so they are recorded
        /// without raising an Error log event here.
        /// </summary>
        protected void SetException(Exception ex, string details, bool fireLogEvent = true)
        {
            _lastException = ex;
            if (fireLogEvent)
            {
                VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(Context, ex, ex.Message, details, EventLogEntryType.Error));
            }
        }

        protected void SetException(string message, string details, bool fireLogEvent = true)
        {
            SetException(new Exception(message), details, fireLogEvent);
        }

        protected void SetException(string message, bool fireLogEvent = true)
        {
            SetException(message, "", fireLogEvent);
        }

        protected void SetException(Exception ex, bool fireLogEvent = true)
        {
            SetException(ex, "", fireLogEvent);
        }

        /// <summary>
        /// The cast to IDataReader selects the reader overload of DbObjectComposite rather than the
        /// int id overload, and passes a null reader.
        /// </summary>
        protected void Init()
        {
            MyDbObject = new DbObjectComposite(Context, SchemaEntity, (IDataReader) null);
        }

        protected void Init(int id)
        {
            MyDbObject = new DbObjectComposite(Context, SchemaEntity, id);
        }

        protected void Init(DbObjectComposite dbObject)
        {
            MyDbObject = dbObject;
        }

        /// <summary>
        /// Sharing requires a resharing level of at least 1. Editing requires a permission of at
        /// least 2 and deleting at least 3. Every failing check records its own permission
        /// exception.
        /// </summary>
        protected virtual bool CanShareSharingItem(bool searchGlobally = false)
        {
            if (GetResharingPermission(searchGlobally) >= 1) return true;

            SetException(new NoPermissionToShareException(this), NoPermissionToShareException.GetDefaultDetails(this));
            return false;
        }

        /// <summary>
        /// This overload takes the entity identity explicitly and goes straight to
        /// GetPermission(entityName, ...), skipping the right and PermissionKey checks in
        /// GetPermissionBase. The parameterless overload runs those checks.
        /// </summary>
        protected virtual bool CanEditSharingItem(string entityName, int entityId, int createdBy,
                                                  bool searchGlobally = false)
        {
            if (GetPermission(entityName, entityId, createdBy, searchGlobally) >= 2) return true;

            SetException(new NoPermissionToSaveException(this), NoPermissionToSaveException.GetDefaultDetails(this));
            return false;
        }

        protected virtual bool CanEditSharingItem(bool searchGlobally = false)
        {
            if (GetPermission(searchGlobally) >= 2) return true;

            SetException(new NoPermissionToSaveException(this), NoPermissionToSaveException.GetDefaultDetails(this));
            return false;
        }

        protected virtual bool CanDeleteSharingItem(string entityName, int entityId, int createdBy,
                                                    bool searchGlobally = false)
        {
            if (GetPermission(entityName, entityId, createdBy, searchGlobally) >= 3) return true;

            SetException(new NoPermissionToDeleteException(this), NoPermissionToDeleteException.GetDefaultDetails(this));
            return false;
        }

        protected virtual bool CanDeleteSharingItem(bool searchGlobally = false)
        {
            if (GetPermission(searchGlobally) >= 3) return true;

            SetException(new NoPermissionToDeleteException(this), NoPermissionToDeleteException.GetDefaultDetails(this));
            return false;
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns 0 at the first failure, after recording an
        /// exception. A non-zero result is the level granted by the user's right for PermissionKey.
        /// Example: the right returns 1 and Id is 0, so creating is refused with
        /// NoAuthorizedToCreateException and the method returns 0.
        /// </summary>
        protected virtual int GetPermissionBase(bool searchGlobally = false)
        {
            if (SchemaEntity.InternalEntityName == "")
            {
                SetException(new NoObjectTypeException(MyDbObject));
                return 0;
            }

            if (Context == null || Context.User == null)
            {
                SetException(new CurrentUserNotFoundException());
                return 0;
            }

            if (PermissionKey == "")
            {
                SetException(new NoPermissionKeyException(MyDbObject));
                return 0;
            }

            // The authorization is looked up by the current user's RightId, not by the object's
            // creator.
            IAuthorization authorization = AuthorizationFactory.GetAuthorization(Context.User.RightId);
            int permission = authorization.GetPermission(PermissionKey);
            if (permission == 0)
            {
                SetException(new NoPermissionToAccessException(this));
                return 0;
            }

            // An unsaved object needs a right level of at least 2 before it can be created.
            if (Id == 0 && permission < 2)
            {
                SetException(new NoAuthorizedToCreateException(this));
                return 0;
            }

            return permission;
        }

        /// <summary>
        /// An unsaved entity (entityId 0) or one the current user created gets the full level 3.
        /// Otherwise the level comes from the sharing records for that entity and id.
        /// </summary>
        protected virtual int GetPermission(string entityName, int entityId, int createdBy, bool searchGlobally = false)
        {
            if (entityId == 0 || createdBy == Context.User.Id)
                return 3;

            return UserSharingFactory.GetPermission(Context, entityName, entityId, searchGlobally);
        }

        /// <summary>
        /// The right check only gates the result; the returned value comes from creator or sharing
        /// rules. Example: the right grants 1, Id is 42 and the current user is the creator, so the
        /// method returns 3.
        /// </summary>
        protected virtual int GetPermission(bool searchGlobally = false)
        {
            if (GetPermissionBase(searchGlobally) == 0)
            {
                return 0;
            }

            return GetPermission(SchemaEntity.InternalEntityName, Id, CreatedBy, searchGlobally);
        }

        /// <summary>
        /// Does not consult the authorization or PermissionKey. It returns 1 for an unsaved object
        /// or its creator, and otherwise the reshare level stored in sharing records.
        /// </summary>
        protected virtual int GetResharingPermission(bool searchGlobally = false)
        {
            if (SchemaEntity.InternalEntityName == "")
            {
                SetException(new NoObjectTypeException(MyDbObject));
                return 0;
            }

            if (Context == null || Context.User == null)
            {
                SetException(new CurrentUserNotFoundException());
                return 0;
            }

            if (Id == 0 || CreatedBy == Context.User.Id)
                return 1;

            return UserSharingFactory.GetResharePermission(Context, SchemaEntity.InternalEntityName, Id, searchGlobally);
        }

        /// <summary>
        /// On failure it records an exception and returns the result of GetCollection(Context),
        /// with no entity filter. On success it loads the stored sharings and prepends an in-memory
        /// entry for the creator with permission 3 and resharing 1. That entry is never saved here.
        /// </summary>
        protected virtual IUserSharingCollection GetSharings(bool searchGlobally = false)
        {
            if (SchemaEntity.InternalEntityName == "")
            {
                SetException(new NoObjectTypeException(MyDbObject));
                return UserSharingFactory.GetCollection(Context);
            }

            if (Id == 0)
            {
                SetException(new CouldNotAccessSharingItemNotSavedException(this));
                return UserSharingFactory.GetCollection(Context);
            }

            int surveyId = 0;
            // The survey id stays 0 when searching globally or when no survey is open in the
            // context.
            if (!searchGlobally && Context.Survey != null)
            {
                surveyId = Context.Survey.Id;
            }

            IUserSharingCollection userSharingCollection = UserSharingFactory.GetCollection(Context,
                                                                                            SchemaEntity.InternalEntityName,
                                                                                            Id, searchGlobally);
            IUserSharing userSharing = UserSharingFactory.GetUserSharing(Context);
            userSharing.UserEntityType = UserEntityType.User;
            userSharing.ContactId = CreatedBy;
            userSharing.SurveyId = surveyId;
            userSharing.Permission = 3;
            userSharing.ResharingPermission = 1;
            userSharing.ObjectId = Id;
            userSharing.ObjectType = SchemaEntity.InternalEntityName;
            // Putting the creator at index 0 lists them first. SaveSharing and DeleteSharing skip
            // the creator's entry, so a collection obtained here can be passed back unchanged.
            userSharingCollection.Insert(0, userSharing);

            return userSharingCollection;
        }

        /// <summary>
        /// Validates everything before writing, so a rejected collection leaves no partial changes.
        /// A caller without level 3 cannot grant more than their own level: with objectPermission
        /// 2, an entry asking for 3 records CouldNotApplyHigherPermissionException and nothing is
        /// saved. Each remaining entry then updates the matching stored sharing, or a newly created
        /// one, and saves it.
        /// </summary>
        protected virtual bool SaveSharing(IUserSharingBaseCollection collection, bool searchGlobally = false)
        {
            if (!CanShareSharingItem(searchGlobally)) return false;

            if (SchemaEntity.InternalEntityName == "")
            {
                SetException(new NoObjectTypeException(MyDbObject));
                return false;
            }

            if (Id == 0)
            {
                SetException(new CouldNotSaveSharingItemNotSavedException(this));
                return false;
            }

            // GetPermission can return 0 here, in which case any entry with a positive permission
            // is rejected.
            int objectPermission = GetPermission(searchGlobally);
            if (objectPermission != 3)
            {
                foreach (IUserSharingBase u in collection)
                {
                    if (u.Permission <= objectPermission)
                    {
                        continue;
                    }
                    SetException(new CouldNotApplyHigherPermissionException(this));
                    return false;
                }
            }

            IUserSharingCollection userSharingCollection = UserSharingFactory.GetCollection(Context,
                                                                                            SchemaEntity.
                                                                                                InternalEntityName,
                                                                                            Id, searchGlobally);
            foreach (IUserSharingBase u in collection)
            {
                // The creator's own access is implicit (GetPermission gives them 3), so no sharing
                // record is written for them.
                if (u.UserEntityType == UserEntityType.User && u.ContactId == CreatedBy)
                {
                    continue;
                }

                IUserSharing sharing = FindSharing(userSharingCollection, u, searchGlobally, true);

                sharing.Permission = u.Permission;
                sharing.ResharingPermission = u.ResharingPermission;
                sharing.Save();
            }

            return true;
        }

        /// <summary>
        /// An unsaved object has no stored sharings, so it returns true with nothing to do. Entries
        /// that have no stored match are ignored rather than treated as errors.
        /// </summary>
        protected virtual bool DeleteSharing(IUserSharingBaseCollection collection, bool searchGlobally = false)
        {
            if (!CanShareSharingItem(searchGlobally)) return false;

            if (SchemaEntity.InternalEntityName == "")
            {
                SetException(new NoObjectTypeException(MyDbObject));
                return false;
            }

            if (Id == 0)
            {
                return true;
            }

            IUserSharingCollection userSharingCollection = UserSharingFactory.GetCollection(Context,
                                                                                            SchemaEntity.
                                                                                                InternalEntityName,
                                                                                            Id, searchGlobally);
            foreach (IUserSharingBase u in collection)
            {
                if (u.UserEntityType == UserEntityType.User && u.ContactId == CreatedBy)
                {
                    continue;
                }
                IUserSharing sharing = FindSharing(userSharingCollection, u, searchGlobally, false);
                if (sharing != null)
                {
                    sharing.Delete();
                }
            }
            return true;
        }

        /// <summary>
        /// Matches on the pair UserEntityType and ContactId and returns the first hit. When nothing
        /// matches and creation is requested, it builds an unsaved sharing carrying the object,
        /// contact and survey fields. The caller must set its permission levels and save it.
        /// </summary>
        private IUserSharing FindSharing(IUserSharingCollection collection, IUserSharingBase sharingBase, bool searchGlobally, bool createWhenNotExist = false)
        {
            foreach (IUserSharing u in collection)
            {
                if (u.UserEntityType == sharingBase.UserEntityType && u.ContactId == sharingBase.ContactId)
                {
                    return u;
                }
            }

            if (!createWhenNotExist) return null;

            int surveyId = 0;
            if (!searchGlobally && Context != null && Context.Survey != null)
            {
                surveyId = Context.Survey.Id;
            }

            IUserSharing userSharing = UserSharingFactory.GetUserSharing(Context);
            userSharing.ObjectType = SchemaEntity.InternalEntityName;
            userSharing.ObjectId = Id;
            userSharing.UserEntityType = sharingBase.UserEntityType;
            userSharing.ContactId = sharingBase.ContactId;
            userSharing.SurveyId = surveyId;
            return userSharing;
        }

        /// <summary>
        /// These hooks default to allowing the operation. Subclasses override them to veto one;
        /// Save, Delete and Restore consult them first, while Remove does not.
        /// </summary>
        protected virtual bool CanDelete()
        {
            return true;
        }

        protected virtual bool CanSave()
        {
            return true;
        }

        protected virtual bool CanRestore()
        {
            return true;
        }

        /// <summary>
        /// Looks for another non-deleted row of the same table with the same name, a different Id,
        /// created by the current user. Name goes through Query.FormatString before being placed
        /// between quotes. If there is no user, it reports a risk (true).
        /// </summary>
        protected virtual bool IsRiskOfDuplicate()
        {
            if (Context == null || Context.User == null)
            {
                SetException(new CurrentUserNotFoundException());
                return true;
            }

            var sqlQuery = "SELECT [" + MyDbObject.SchemaEntity.Id + "] " +
                           "FROM [" + MyDbObject.SchemaEntity.TableName + "] " +
                           "WHERE [" + MyDbObject.SchemaEntity.Name + "]='" + Query.FormatString(Name) +
                           "' AND [" + MyDbObject.SchemaEntity.Id + "]<>" + Id + " " +
                           "AND [" + MyDbObject.SchemaEntity.CreatedBy + "]=" + Context.User.Id + " " +
                           "AND [" + MyDbObject.SchemaEntity.IsDeleted + "]=0";
            return IsRiskOfDuplicate(sqlQuery);
        }

        /// <summary>
        /// Same as the parameterless check, but scoped to one survey. The owner is CreatedBy when
        /// it is set, otherwise the current user, so an existing object is compared against its
        /// creator's rows.
        /// </summary>
        protected virtual bool IsRiskOfDuplicate(int surveyId)
        {
            if (Context == null || Context.User == null)
            {
                SetException(new CurrentUserNotFoundException());
                return true;
            }

            var sqlQuery = "SELECT [" + MyDbObject.SchemaEntity.Id + "] " +
                           "FROM [" + MyDbObject.SchemaEntity.TableName + "] " +
                           "WHERE [" + MyDbObject.SchemaEntity.Name + "]='" + Query.FormatString(Name) +
                           "' AND [" + MyDbObject.SchemaEntity.Id + "]<>" + Id + " " +
                           "AND [" + MyDbObject.SchemaEntity.CreatedBy + "]=" +
                           (CreatedBy != 0 ? CreatedBy : Context.User.Id) + " " +
                           "AND [" + Table.Surveys.Id + "]=" + surveyId + " " +
                           "AND [" + MyDbObject.SchemaEntity.IsDeleted + "]=0";
            return IsRiskOfDuplicate(sqlQuery);
        }

        protected virtual bool IsRiskOfDuplicate(string sqlQuery)
        {
            return IsRiskOfDuplicate(sqlQuery, new Hashtable());
        }

        /// <summary>
        /// Any returned row counts as a duplicate and records RiskDuplicate. If the reader cannot
        /// be obtained, the query's exception is recorded without logging and the method returns
        /// true, so a failed lookup also blocks. Only one Read is needed before closing.
        /// </summary>
        protected bool IsRiskOfDuplicate(string sqlQuery, Hashtable parameters)
        {
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sqlQuery, parameters);
            if (reader == null)
            {
                SetException(query.LastException, false);
                return true;
            }
            bool ret = reader.Read();
            reader.Close();
            if (ret)
            {
                SetException(new RiskDuplicate(this));
            }
            return ret;
        }

        /// <summary>
        /// Counts the owner's non-deleted rows. Grouping by creator and deleted flag and then
        /// filtering with HAVING leaves at most one row, whose CountOfObject is the total.
        /// </summary>
        protected virtual bool IsMaxRecordReached(string rightItem)
        {
            if (Context == null || Context.User == null)
            {
                SetException(new CurrentUserNotFoundException());
                return true;
            }
            var sqlQuery = "SELECT Count([" + MyDbObject.SchemaEntity.Id + "]) AS CountOfObject" +
                           " FROM [" + MyDbObject.SchemaEntity.TableName + "]" +
                           " GROUP BY [" + MyDbObject.SchemaEntity.CreatedBy + "],[" + MyDbObject.SchemaEntity.IsDeleted + "]" +
                           " HAVING [" + MyDbObject.SchemaEntity.CreatedBy + "]=" + (CreatedBy != 0 ? CreatedBy : Context.User.Id) +
                           " AND [" + MyDbObject.SchemaEntity.IsDeleted + "]=0";
            return IsMaxRecordReached(sqlQuery, rightItem);
        }

        protected virtual bool IsMaxRecordReached(string rightItem, int surveyId)
        {
            if (Context == null || Context.User == null)
            {
                SetException(new CurrentUserNotFoundException());
                return true;
            }
            var sqlQuery = "SELECT Count([" + MyDbObject.SchemaEntity.Id + "]) AS CountOfObject" +
                           " FROM [" + MyDbObject.SchemaEntity.TableName + "]" +
                           " GROUP BY [" + Table.Surveys.Id + "],[" + Table.Surveys.CreatedBy + "],[" + Table.Surveys.IsDeleted + "]" +
                           " HAVING [" + Table.Surveys.Id + "]=" + surveyId +
                           " AND [" + Table.Surveys.CreatedBy + "]=" + (CreatedBy != 0 ? CreatedBy : Context.User.Id) +
                           " AND [" + Table.Surveys.IsDeleted + "]=0";
            return IsMaxRecordReached(sqlQuery, rightItem);
        }

        /// <summary>
        /// Applies only to new objects: any saved Id returns false at once. The right is that of
        /// the owner (CreatedBy if set, else the current user), and right id 1 skips the limit.
        /// Example: MaxUnits is 5 and the count is 5, so 5 &gt;= 5 records
        /// MaximumItemReachedException and returns true. With MaxUnits 0, even an empty table gives
        /// 0 &gt;= 0 and blocks creation.
        /// </summary>
        protected bool IsMaxRecordReached(string sqlQuery, string rightItem)
        {
            if (Id != 0) return false;

            if (Context == null || Context.User == null)
            {
                SetException(new CurrentUserNotFoundException());
                return true;
            }

            Right userRight;
            if (CreatedBy != 0)
            {
                IUser user = UserFactory.GetUser(Context, CreatedBy);
                userRight = new Right(Context, user.RightId);
            }
            else
            {
                userRight = new Right(Context, Context.User.RightId);
            }

            if (userRight.Id == 1) return false;

            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sqlQuery);
            if (reader == null)
            {
                SetException(query.LastException, false);
                return true;
            }

            int countValue = 0;
            // With no matching row the count stays 0. The cast requires the database to return
            // CountOfObject as a 32-bit integer.
            if (reader.Read())
            {
                countValue = (int) reader["CountOfObject"];
            }
            reader.Close();

            // rightItem selects which entry of the right's Analyse limits applies.
            int maxUnits = userRight.Analyse[rightItem].MaxUnits;
            if (countValue >= maxUnits)
            {
                SetException(new MaximumItemReachedException(this));
                return true;
            }
            return false;
        }

        #region implementation of IDbObject

        /// <summary>
        /// The IDbObject members forward straight to MyDbObject. Only Name and ApplyTo can be set
        /// through this class; the audit fields are read-only.
        /// </summary>
        public virtual int Id
        {
            get { return MyDbObject.Id; }
        }

        public virtual string Name
        {
            get { return MyDbObject.Name; }
            set { MyDbObject.Name = value; }
        }

        public virtual int ApplyTo
        {
            get { return MyDbObject.ApplyTo; }
            set { MyDbObject.ApplyTo = value; }
        }

        public virtual int CreatedBy
        {
            get { return MyDbObject.CreatedBy; }
        }

        public virtual double CreatedAt
        {
            get { return MyDbObject.CreatedAt; }
        }

        public virtual int UpdatedBy
        {
            get { return MyDbObject.UpdatedBy; }
        }

        public virtual double UpdatedAt
        {
            get { return MyDbObject.UpdatedAt; }
        }

        public virtual bool IsDeleted
        {
            get { return MyDbObject.IsDeleted; }
        }

        public virtual int DeletedBy
        {
            get { return MyDbObject.DeletedBy; }
        }

        public virtual double DeletedAt
        {
            get { return MyDbObject.DeletedAt; }
        }

        public string FriendlyTypeName { get; private set; }

        public virtual Exception LastException
        {
            get { return _lastException; }
        }

        /// <summary>
        /// A veto from CanSave returns false without recording anything here (an override may
        /// record its own exception). A failure inside the composite copies its LastException
        /// without a second log event. Success raises an Information log event naming the object
        /// and its entity type.
        /// </summary>
        public virtual bool Save()
        {
            if (!CanSave()) return false;
            if (!MyDbObject.Save())
            {
                SetException(MyDbObject.LastException, false);
                return false;
            }
            VelsaTixApi.TriggerLogEvent(this,
                                             new LogEventArgs(Context,
                                                              String.Format("`{0}` {1} successfully saved", Name,
                                                                            SchemaEntity.InternalEntityName), "",
                                                              EventLogEntryType.Information));
            return true;
        }

        public virtual bool Delete()
        {
            if (!CanDelete()) return false;
            if (!MyDbObject.Delete())
            {
                SetException(MyDbObject.LastException, false);
                return false;
            }

            VelsaTixApi.TriggerLogEvent(this,
                                             new LogEventArgs(Context,
                                                              String.Format("`{0}` {1} successfully deleted", Name,
                                                                            SchemaEntity.InternalEntityName),
                                                              "",
                                                              EventLogEntryType.Information));
            return true;
        }

        /// <summary>
        /// Unlike Save, Delete and Restore, Remove consults no Can* hook and always goes straight
        /// to the composite.
        /// </summary>
        public virtual bool Remove()
        {
            if (!MyDbObject.Remove())
            {
                SetException(MyDbObject.LastException, false);
                return false;
            }
            VelsaTixApi.TriggerLogEvent(this,
                                             new LogEventArgs(Context,
                                                              String.Format("`{0}` {1} successfully removed", Name,
                                                                            SchemaEntity.InternalEntityName),
                                                              "",
                                                              EventLogEntryType.Information));
            return true;
        }

        public virtual bool Restore()
        {
            if (!CanRestore()) return false;
            if (!MyDbObject.Restore())
            {
                SetException(MyDbObject.LastException, false);
                return false;
            }

            VelsaTixApi.TriggerLogEvent(this,
                                             new LogEventArgs(Context,
                                                              String.Format("`{0}` {1} successfully restored", Name,
                                                                            SchemaEntity.InternalEntityName),
                                                              "",
                                                              EventLogEntryType.Information));
            return true;
        }

        #endregion

        /// <summary>
        /// The hash is whatever the composite computes for its row.
        /// </summary>
        public virtual string GetMd5()
        {
            return MyDbObject.GetMd5();
        }
    }
}
