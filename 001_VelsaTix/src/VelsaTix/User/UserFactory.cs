/*
 * Reads and writes users in the Users table and hands them out as IUser and IUserCollection, along
 * with the views of manageable entities and contacts. The nested User wraps one row held in
 * MyDbObject, and its setters change only that in-memory row. Save runs CanSave (entry checks,
 * then the duplicate check, then the licence check for a new row) and then fills a missing
 * authenticity token and GUID before the base class writes the row. SaveColumn and the session
 * methods write single columns directly. E-mails pass through Twofish with a shared key, and
 * passwords are kept only as SHA512 hashes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Security.Cryptography;
using VelsaTix.Survey;
using Converter = MelveZo.Converter;

namespace VelsaTix.User
{
    /// <summary>
    /// Well-known users that can be asked for without their id.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// The default user stored in the database (UserFactory.DefaultUserId).
        /// </summary>
        DbDefaultUser
    }

    /// <summary>
    /// Entry point for users (AV_Users rows) and user lists; the concrete User and UserCollection
    /// types stay private behind the IUser and IUserCollection interfaces.
    /// </summary>
    public static class UserFactory
    {
        /// <summary>
        /// The user with this id is the default and CanDelete refuses to remove it.
        /// </summary>
        public const int DefaultUserId = 1;

        /// <summary>
        /// Reserved login that no saved user may take.
        /// </summary>
        public const string SupportLogin = "syvonixSupport";

        /// <summary>
        /// Shared Twofish key of the stored e-mails. Changing it leaves every stored e-mail
        /// undecryptable.
        /// </summary>
        private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Starts a user that is not yet stored; while its Id is 0, CanSave applies the licence
        /// check and stores it disabled.
        /// </summary>
        public static IUser GetUser(IContext context)
        {
            return new User(context);
        }

        /// <summary>
        /// Reads the row with this id; ReAssignDataExecution treats an Id of 0 on the result as an
        /// id with no user.
        /// </summary>
        public static IUser GetUser(IContext context, int userId)
        {
            return new User(context, userId);
        }

        /// <summary>
        /// Builds the user from a row already read, as UserCollection does for each row of its
        /// reader.
        /// </summary>
        public static IUser GetUser(IContext context, DbObjectComposite composite)
        {
            return new User(context, composite);
        }

        /// <summary>
        /// UserType has the single member DbDefaultUser, so the argument is not read and the
        /// DefaultUserId user is loaded.
        /// </summary>
        public static IUser GetUser(IContext context, UserType userType)
        {
            return new User(context, DefaultUserId);
        }

        public static IUserCollection GetUserCollection(IContext context)
        {
            return new UserCollection(context, 0, 0);
        }

        public static IUserCollection GetUserCollection(IContext context, int companyId)
        {
            return new UserCollection(context, companyId, 0);
        }

        public static IUserCollection GetUserCollection(IContext context, int companyId, int groupId)
        {
            return new UserCollection(context, companyId, groupId);
        }

        /// <summary>
        /// Number of users that are not deleted; LicenseFactory compares it with MaxUsers.
        /// </summary>
        public static int GetUserCount()
        {
            // Deleted users are not counted but virtual users are, so virtual users also take up
            // places in the licence check of CanSave.
            return Count("SELECT COUNT(" + Table.Users.Id + ") AS CountOfUsers FROM " + Table.Users.TableName + " WHERE " + Table.Users.IsDeleted + "=0");
        }

        /// <summary>
        /// Number of virtual users that are not deleted. True is stored as -1 in IsVirtual.
        /// </summary>
        public static int GetVirtualUserCount()
        {
            return Count("SELECT COUNT(" + Table.Users.Id + ") AS CountOfUsers FROM " + Table.Users.TableName + " WHERE " + Table.Users.IsDeleted + "=0 AND " + Table.Users.IsVirtual + "=-1");
        }

        /// <summary>
        /// The companies, groups and users that the context user may manage.
        /// </summary>
        public static IManageableUserEntityCollection GetManageableUserEntityCollection(IContext context)
        {
            // The rights of context.User are read once, in the constructor, so later changes to
            // them are not seen by the returned object.
            return new ManageableUserEntityCollection(context);
        }

        /// <summary>
        /// The contacts that the context user can see and share with.
        /// </summary>
        public static IUserContactCollection GetUserContactCollection(IContext context)
        {
            // Only the user of the context is passed on.
            return UserContactFactory.GetUserContactCollection(context.User);
        }

        /// <summary>
        /// The SQL must name its count column CountOfUsers, the alias read below; with no reader or
        /// no row the result is 0.
        /// </summary>
        private static int Count(string sql)
        {
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sql);
            if (reader == null)
            {
                return 0;
            }
            int total = 0;
            if (reader.Read())
            {
                // The value goes through its string form and Converter.ToInt, so the numeric type
                // the driver returns for COUNT does not matter here.
                total = Converter.ToInt(reader["CountOfUsers"].ToString());
            }
            reader.Close();
            return total;
        }

        private static string EncryptInfo(string info)
        {
            // A new engine is made on each call; DecryptInfo must use the same algorithm and key,
            // since Email's getter reverses what its setter did.
            CryptographyEngine encryptor = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
            return encryptor.Encrypt(info, EncryptionKey);
        }

        private static string DecryptInfo(string info)
        {
            CryptographyEngine encryptor = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
            return encryptor.Decrypt(info, EncryptionKey);
        }

        private static string HashPassword(string password)
        {
            CryptographyEngine encryptor = new CryptographyEngine(CryptographyEngine.AlgorithmType.Sha512);
            // No key is given and the hash is one-way, so a password is checked by hashing the
            // candidate and comparing hashes, as SetPassword does with the stored value.
            return encryptor.Encrypt(password);
        }

        /// <summary>
        /// Reads every stored value of the column and draws new GUIDs until one is unused; if the
        /// column cannot be read, returns empty.
        /// </summary>
        private static string GetNewUniqueValue(string column)
        {
            string sql = "SELECT " + column + " FROM " + Table.Users.TableName;
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sql);
            if (reader == null)
            {
                return string.Empty;
            }

            // The Hashtable serves as a set of the stored values; the ContainsKey check skips
            // repeats because Hashtable.Add throws on a key it already holds.
            Hashtable values = new Hashtable();
            while (reader.Read())
            {
                if (values.ContainsKey(reader[column].ToString())) continue;
                values.Add(reader[column].ToString(), true);
            }
            reader.Close();

            string value = Guid.NewGuid().ToString().Replace("|", string.Empty);
            // Redraws while the value is already stored; a repeated GUID is very unlikely, so the
            // loop normally runs zero times.
            while (values.ContainsKey(value))
            {
                value = Guid.NewGuid().ToString().Replace("|", string.Empty);
            }
            return value;
        }

        /// <summary>
        /// Most setters change only the in-memory row MyDbObject; Save, Remove, ReAssignData,
        /// SaveColumn and GenerateNewAuthenticityToken are the members here that write to the
        /// database.
        /// </summary>
        private class User : DbObjectBase, IUser
        {
            /// <summary>
            /// Set only by SetPassword when the stored hash really changes; CanSave reads it to
            /// stamp the change date.
            /// </summary>
            private bool _isPasswordChanged;

            #region Constructor

            public User(IContext context)
                : base(context, Table.Users)
            {
                Init();
            }

            public User(IContext context, int userId)
                : base(context, Table.Users)
            {
                Init(userId);
            }

            public User(IContext context, DbObjectComposite dbObject)
                : base(context, Table.Users)
            {
                Init(dbObject);
            }

            #endregion

            #region Properties

            public string GUID
            {
                // Filled by Save with GetNewUniqueValue when empty.
                get { return MyDbObject[Table.Users.Guid].ValueAsString; }
                set { MyDbObject[Table.Users.Guid].Value = value; }
            }

            public string Login
            {
                get { return MyDbObject[Table.Users.Login].ValueAsString; }
                set { MyDbObject[Table.Users.Login].Value = value; }
            }

            /// <summary>
            /// Stored encrypted: code that reads the column directly sees ciphertext.
            /// </summary>
            public string Email
            {
                // Each read decrypts again; assigning a value read straight from the column would
                // encrypt ciphertext a second time.
                get { return DecryptInfo(MyDbObject[Table.Users.Email].ValueAsString); }
                set { MyDbObject[Table.Users.Email].Value = EncryptInfo(value); }
            }

            /// <summary>
            /// An OLE Automation date stamped in CanSave after a password change;
            /// DateTime.FromOADate turns it back into a DateTime.
            /// </summary>
            public double DateOfPasswordChange
            {
                get { return MyDbObject[Table.Users.LastPasswordChange].ValueAsDouble; }
            }

            public double DateOfLastConnexion
            {
                // Written by UpdateLastConnection; ToJSON treats 0 or less as no connection.
                get { return MyDbObject[Table.Users.LastConnectionAt].ValueAsDouble; }
            }

            public int GroupId
            {
                get { return MyDbObject[Table.Users.GroupId].ValueAsInt; }
                set { MyDbObject[Table.Users.GroupId].Value = value; }
            }

            public int CompanyId
            {
                get { return MyDbObject[Table.Users.CompanyId].ValueAsInt; }
                set { MyDbObject[Table.Users.CompanyId].Value = value; }
            }

            public int RightId
            {
                get { return MyDbObject[Table.Users.RightId].ValueAsInt; }
                set { MyDbObject[Table.Users.RightId].Value = value; }
            }

            public int LanguageId
            {
                get { return MyDbObject[Table.Users.LanguageId].ValueAsInt; }
                set { MyDbObject[Table.Users.LanguageId].Value = value; }
            }

            public bool IsDisabled
            {
                get { return MyDbObject[Table.Users.IsDisabled].ValueAsBool; }
                set { MyDbObject[Table.Users.IsDisabled].Value = value; }
            }

            public string LastKeywordSeparator
            {
                get { return MyDbObject[Table.Users.LastKeywordSep].ValueAsString; }
                set { MyDbObject[Table.Users.LastKeywordSep].Value = value; }
            }

            public bool IsBreakLine
            {
                get { return MyDbObject[Table.Users.IsBreakLine].ValueAsBool; }
                set { MyDbObject[Table.Users.IsBreakLine].Value = value; }
            }

            public int LastSubPopulationMode
            {
                get { return MyDbObject[Table.Users.LastSubpopulationMode].ValueAsInt; }
                set { MyDbObject[Table.Users.LastSubpopulationMode].Value = value; }
            }

            public int ProfileDefinitionViewMode
            {
                get { return MyDbObject[Table.Users.ProfileDefinitionViewMode].ValueAsInt; }
                set { MyDbObject[Table.Users.ProfileDefinitionViewMode].Value = value; }
            }

            public int LastSurveyId
            {
                get { return MyDbObject[Table.Users.LastSurveyId].ValueAsInt; }
                set { MyDbObject[Table.Users.LastSurveyId].Value = value; }
            }

            public bool IsVirtual
            {
                get { return MyDbObject[Table.Users.IsVirtual].ValueAsBool; }
                set { MyDbObject[Table.Users.IsVirtual].Value = value; }
            }

            public string SurveyDirectory
            {
                get { return MyDbObject[Table.Users.SurveyDirectory].ValueAsString; }
                set { MyDbObject[Table.Users.SurveyDirectory].Value = value; }
            }

            /// <summary>
            /// Read-only here; it is filled by Save when empty or replaced by
            /// GenerateNewAuthenticityToken, both through GetNewUniqueValue.
            /// </summary>
            public string AuthenticityToken
            {
                get { return MyDbObject[Table.Users.AuthenticityToken].ValueAsString; }
            }

            public string SAMAccountName
            {
                get { return MyDbObject[Table.Users.SAMAccountName].ValueAsString; }
                set { MyDbObject[Table.Users.SAMAccountName].Value = value; }
            }

            public int DefaultSurveyId
            {
                get { return MyDbObject[Table.Users.DefaultSurvey].ValueAsInt; }
                set { MyDbObject[Table.Users.DefaultSurvey].Value = value; }
            }

            public string UIPreferences
            {
                get { return MyDbObject[Table.Users.UIPreferences].ValueAsString; }
                set { MyDbObject[Table.Users.UIPreferences].Value = value; }
            }

            public string LastSessionId
            {
                // Set through SaveLastSessionId, which updates the stored row at once.
                get { return MyDbObject[Table.Users.LastSessionId].ValueAsString; }
            }

            public double LastSessionActivity
            {
                // Set by SaveLastSessionActivity to the current local time in OLE Automation form.
                get { return MyDbObject[Table.Users.LastSessionActivity].ValueAsDouble; }
            }

            #endregion

            #region Public

            /// <summary>
            /// Only the SHA512 hash is stored; the same password again leaves the change date as
            /// it is. The reserved support password is refused.
            /// </summary>
            public bool SetPassword(string password)
            {
                // Null or empty is refused before hashing, and the stored hash stays as it is.
                if (string.IsNullOrEmpty(password))
                {
                    SetException(new InvalidPasswordException());
                    return false;
                }
                string hash = HashPassword(password);
                // The reserved password is recognised by its hash, computed anew on each call.
                if (hash == HashPassword("SUPPORT_PASSWORD_PLACEHOLDER"))
                {
                    SetException(new CouldNotSetPasswordException("Cannot use this password"));
                    return false;
                }
                // An equal hash means the same password, so true is returned without setting
                // _isPasswordChanged and Save will not move DateOfPasswordChange.
                if (MyDbObject[Table.Users.Password].ValueAsString == hash)
                {
                    return true;
                }
                _isPasswordChanged = true;
                // Only the in-memory row changes; the hash reaches the database with the next
                // successful Save, and CanSave then stamps the change date.
                MyDbObject[Table.Users.Password].Value = hash;
                return true;
            }

            /// <summary>
            /// Moves the rows of the given survey from this user to userId.
            /// </summary>
            public bool ReAssignData(int userId, int surveyId)
            {
                // One UPDATE per survey-scoped table; for surveyId 12, only rows with SurveyId 12
                // and CreatedBy equal to this user's Id move to userId.
                List<string> queries = new List<string>();
                foreach (ITableSchemaEntityBelongsToSurvey table in GetSurveyDataTables())
                {
                    queries.Add("UPDATE " + table.TableName + " SET " + table.CreatedBy + "=@userId WHERE " + table.CreatedBy + "=@id AND " + table.SurveyId + "=@surveyId");
                }
                // The same parameters serve every statement in the list.
                Hashtable parameters = new Hashtable { { "@userId", userId }, { "@id", Id }, { "@surveyId", surveyId } };
                return ReAssignDataExecution(userId, queries, parameters);
            }

            /// <summary>
            /// Moves every row owned by this user to userId.
            /// </summary>
            public bool ReAssignData(int userId)
            {
                // Covers the survey tables plus ChartTemplates, TabStyles and Tasks, which the
                // survey form leaves out.
                List<string> queries = new List<string>();
                foreach (ITableSchemaEntity table in GetAllDataTables())
                {
                    queries.Add("UPDATE " + table.TableName + " SET " + table.CreatedBy + "=@userId WHERE " + table.CreatedBy + "=@id");
                }
                Hashtable parameters = new Hashtable { { "@userId", userId }, { "@id", Id } };
                return ReAssignDataExecution(userId, queries, parameters);
            }

            /// <summary>
            /// The new token is saved at once.
            /// </summary>
            public void GenerateNewAuthenticityToken()
            {
                // Save runs the checks of CanSave, so the token is stored only when those pass.
                MyDbObject[Table.Users.AuthenticityToken].Value = GetNewUniqueValue(Table.Users.AuthenticityToken);
                Save();
            }

            /// <summary>
            /// Concurrent sessions are disabled per group of users.
            /// </summary>
            public bool IsConcurrentSessionsDisabled()
            {
                // Any non-zero DisableConcurrentUsers on the user's group counts as disabled.
                return GroupFactory.GetGroup(Context, GroupId).DisableConcurrentUsers != 0;
            }

            public bool SaveLastSessionId(string sessionId)
            {
                // Goes through SaveColumn, so the checks of Save are not run.
                return SaveColumn(Table.Users.LastSessionId, sessionId);
            }

            public bool SaveLastSessionActivity()
            {
                // Current local time as an OLE Automation date.
                return SaveColumn(Table.Users.LastSessionActivity, DateTime.Now.ToOADate());
            }

            public bool UpdateLastConnection()
            {
                // Stored in the same form that DateOfLastConnexion reads back and ToJSON converts
                // with DateTime.FromOADate.
                return SaveColumn(Table.Users.LastConnectionAt, DateTime.Now.ToOADate());
            }

            public string ToJSON()
            {
                ILanguage language = LanguageFactory.GetLanguage(Context, LanguageId);
                IGroup group = GroupFactory.GetGroup(Context, GroupId);
                Company company = new Company(Context, CompanyId);
                IAuthorization authorization = AuthorizationFactory.GetAuthorization(RightId);
                // Ids of 0 or less mean no survey and skip the lookup.
                TalraRel lastSurvey = LastSurveyId > 0 ? SurveyFactory.GetSurvey(Context, LastSurveyId) : null;
                TalraRel defaultSurvey = DefaultSurveyId > 0 ? SurveyFactory.GetSurvey(Context, DefaultSurveyId) : null;

                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                json.Append("guid", GUID);
                json.Append("name", Name);
                json.Append("login", Login);
                json.Append("email", Email);
                json.Append("company", company.Name);
                json.Append("group", group.Name);
                // A null language leaves the language key out.
                if (language != null)
                {
                    json.Append("language", language.TwoISOLetter);
                }
                // A last survey that was deleted is left out.
                if (lastSurvey != null && !lastSurvey.IsDeleted)
                {
                    json.Append("lastSurvey", lastSurvey.Name);
                }
                // only append default survey if valid
                if ((defaultSurvey != null && !defaultSurvey.IsDeleted) || DefaultSurveyId <= 0)
                {
                    // DefaultSurveyId 0 gives "defaultSurvey": 0; id 7 of a live survey gives 7;
                    // id 7 of a deleted survey gives no key.
                    json.Append("defaultSurvey", DefaultSurveyId);
                }
                // new DateTime() is DateTime.MinValue, so a user with no recorded connection gets
                // the ISO form of that value rather than a missing key.
                DateTime lastConnection = new DateTime();
                if (DateOfLastConnexion > 0)
                {
                    lastConnection = DateTime.FromOADate(DateOfLastConnexion);
                }
                json.Append("lastConnection", Converter.ToISODate(lastConnection));
                // Empty preferences, like an empty authorization definition below, leave their key
                // out.
                if (UIPreferences != "")
                {
                    json.Append("uiPreferences", UIPreferences, false);
                }
                if (authorization.Definition != "")
                {
                    json.Append("authorizations", authorization.Definition, false);
                }
                json.CloseObject();
                return json.ToString();
            }

            /// <summary>
            /// Removes the rights on users and groups, the allocations and all the data of the
            /// user before the user row itself.
            /// </summary>
            public override bool Remove()
            {
                // Every table of GetAllDataTables loses the rows this user created before any
                // allocation row is touched.
                List<string> queries = new List<string>();
                foreach (ITableSchemaEntity table in GetAllDataTables())
                {
                    queries.Add("DELETE FROM " + table.TableName + " WHERE " + table.CreatedBy + "=@id");
                }
                // Rows where this user is the manager, the same rows that GetList reads for the
                // user.
                queries.Add("DELETE FROM " + Table.UsersAdmin.TableName + " WHERE " + Table.UsersAdmin.UserId + "=@id");
                // Rows where this user is the managed entity of someone else, matched by entity id
                // and the User type.
                queries.Add("DELETE FROM " + Table.UsersAdmin.TableName + " WHERE " + Table.UsersAdmin.Id + "=@id AND " + Table.UsersAdmin.Type + "=@type");
                // Package allocations tied to this user in GroupSurveyPackages.
                queries.Add("DELETE FROM " + Table.GroupSurveyPackages.TableName + " WHERE " + Table.GroupSurveyPackages.UserId + "=@id");
                // @type is the User value of AdministrateEntity.eEntityType and is used only by
                // the second UsersAdmin statement.
                Execute(QueryFactory.GetQuery(), queries, new Hashtable { { "@id", Id }, { "@type", (int)AdministrateEntity.eEntityType.User } });

                return base.Remove();
            }

            /// <summary>
            /// The token and GUID are filled in only after CanSave passes.
            /// </summary>
            public override bool Save()
            {
                // Checks come first; when they refuse, the token and GUID stay empty in memory as
                // well.
                if (!CanSave()) return false;
                if (AuthenticityToken == string.Empty)
                {
                    // The token and the GUID are each drawn unique against all stored values of
                    // their column, deleted users included, since GetNewUniqueValue reads the
                    // whole table.
                    MyDbObject[Table.Users.AuthenticityToken].Value = GetNewUniqueValue(Table.Users.AuthenticityToken);
                }
                if (GUID == string.Empty)
                {
                    MyDbObject[Table.Users.Guid].Value = GetNewUniqueValue(Table.Users.Guid);
                }
                return base.Save();
            }

            #endregion

            #region Protected

            /// <summary>
            /// A new user is checked against the licence and its number of users, and is saved
            /// disabled.
            /// </summary>
            protected override bool CanSave()
            {
                // Refusals come in this order: invalid entry, then duplicate, then the licence for
                // new users only; the first failing check sets the exception and stops.
                if (IsInvalidEntry()) return false;
                if (IsRiskOfDuplicate()) return false;
                if (Id == 0)
                {
                    ILicense licence = LicenseFactory.GetLicense();
                    if (licence.GetState() != eLicenceState.Ok)
                    {
                        SetException(new InvalidLicenseException());
                        return false;
                    }
                    // With MaxUsers 50 and 50 non-deleted users, a 51st new user is refused;
                    // existing users can still be saved because this check runs only while Id is
                    // 0.
                    if (GetUserCount() >= licence.MaxUsers)
                    {
                        SetException(new MaximumItemReachedException(this));
                        return false;
                    }
                    IsDisabled = true;
                }
                if (_isPasswordChanged)
                {
                    // Stamped in memory here, just before base.Save writes the row.
                    MyDbObject[Table.Users.LastPasswordChange].Value = DateTime.Now.ToOADate();
                }
                return true;
            }

            /// <summary>
            /// Name and login must each be unique among all users, and so must a non-empty
            /// SAMAccountName.
            /// </summary>
            protected override bool IsRiskOfDuplicate()
            {
                // Names are bracketed; the OR group is closed after the optional SAMAccountName
                // term, so the Id exclusion applies to every alternative.
                string sql = "SELECT [" + Table.Users.Id + "] FROM [" + Table.Users.TableName + "] WHERE ([" + Table.Users.Name + "]=@name OR [" + Table.Users.Login + "]=@login";
                if (SAMAccountName != string.Empty)
                {
                    sql += " OR [" + Table.Users.SAMAccountName + "]=@samAccountName";
                }
                // Excluding this row's Id lets an existing user save under its own name, while a
                // new user with Id 0 is compared with every row; deleted users are not filtered,
                // so their names stay taken.
                sql += ") AND ([" + Table.Users.Id + "]<>@id)";
                // @samAccountName is supplied even when the SQL does not use it.
                return IsRiskOfDuplicate(sql, new Hashtable { { "@name", Name }, { "@login", Login }, { "@samAccountName", SAMAccountName }, { "@id", Id } });
            }

            protected override bool CanDelete()
            {
                // Only the id is checked, so this rule lets any other user be deleted.
                if (Id == DefaultUserId)
                {
                    SetException(new CouldNotDeleteDefaultItemException(this));
                    return false;
                }
                return true;
            }

            #endregion

            #region Private

            private bool IsInvalidEntry()
            {
                // Compared with ==, so the match is ordinal and case-sensitive.
                if (Login == SupportLogin)
                {
                    SetException("Cannot use this login");
                    return true;
                }
                if (Login == string.Empty)
                {
                    SetException("Cannot save the user with the empty login");
                    return true;
                }
                // The stored hash column is checked, not a property, so a new user must go through
                // SetPassword before Save.
                if (MyDbObject[Table.Users.Password].ValueAsString == string.Empty)
                {
                    SetException(new InvalidPasswordException());
                    return true;
                }
                // RightId 0 counts as no right.
                if (RightId == 0)
                {
                    SetException("Cannot save the user with empty right");
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Tables whose rows are owned by a user.
            /// </summary>
            private static ITableSchemaEntity[] GetAllDataTables()
            {
                // A new array is made on each call; Remove and the full ReAssignData both loop
                // over it, so a table added here is both reassigned and deleted with its user.
                return new ITableSchemaEntity[]
                {
                    Table.ChartTemplates, Table.TabStyles, Table.Portfolios, Table.PortfolioItems, Table.XTabSettings,
                    Table.ProfileQuestions, Table.SubPopulations, Table.CalculatedQuestions, Table.Tasks
                };
            }

            /// <summary>
            /// The survey-scoped subset of GetAllDataTables.
            /// </summary>
            private static ITableSchemaEntityBelongsToSurvey[] GetSurveyDataTables()
            {
                // ChartTemplates, TabStyles and Tasks are left out, so the survey form of
                // ReAssignData does not move their rows.
                return new ITableSchemaEntityBelongsToSurvey[]
                {
                    Table.Portfolios, Table.PortfolioItems, Table.XTabSettings, Table.ProfileQuestions,
                    Table.SubPopulations, Table.CalculatedQuestions
                };
            }

            /// <summary>
            /// The table updates run one after another; the first that fails stops the rest.
            /// </summary>
            private bool ReAssignDataExecution(int userId, List<string> queries, Hashtable parameters)
            {
                // Checks run before any query: the same user first, then a target that could not
                // be read or is deleted.
                if (userId == Id)
                {
                    SetException(new CouldNotReassignDataException("Cannot re-assign the data to the same user"));
                    return false;
                }
                // An Id of 0 on the loaded target is treated as no such user.
                IUser target = new User(Context, userId);
                if (target.Id == 0 || target.IsDeleted)
                {
                    SetException(new CouldNotReassignDataException("Cannot re-assign the data to a deleted user"));
                    return false;
                }
                Query query = QueryFactory.GetQuery();
                // On failure, the exception of the failing statement, kept in query.LastException,
                // is passed on.
                if (!Execute(query, queries, parameters))
                {
                    SetException(new CouldNotReassignDataException(query.LastException));
                    return false;
                }
                // Logs only after every statement succeeded, naming both users.
                VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(Context, "Re-allocate the data of user '" + Name + "' to '" + target.Name + "'", "", EventLogEntryType.Information));
                return true;
            }

            /// <summary>
            /// Writes one column of the stored row without going through the checks of Save.
            /// </summary>
            private bool SaveColumn(string column, object value)
            {
                // Memory is updated first, so the property shows the new value even when the user
                // is unsaved or the update below fails.
                MyDbObject[column].Value = value;
                // A user not yet stored has no row to update; the value waits for Save and true is
                // returned.
                if (Id == 0) return true;
                Query query = QueryFactory.GetQuery();
                string sql = "UPDATE [" + Table.Users.TableName + "] SET [" + column + "]=@value WHERE [" + Table.Users.Id + "]=@id";
                if (!query.Execute(sql, new Hashtable { { "@value", value }, { "@id", Id } }))
                {
                    SetException(query.LastException, false);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Runs the queries one after another with the same parameters; the first that fails
            /// stops the rest and leaves its exception in query.LastException.
            /// </summary>
            private static bool Execute(Query query, List<string> queries, Hashtable parameters)
            {
                foreach (string sql in queries)
                {
                    // Stops at the first false; with three statements and the second failing, the
                    // third never runs.
                    if (!query.Execute(sql, parameters)) return false;
                }
                return true;
            }

            #endregion
        }

        /// <summary>
        /// What a user manages: everything when the Users item of the Administration rights is
        /// visible at Level.All, else the companies, groups and users allocated to the user in
        /// AV_Users_Admin (AdministrateEntity, which also holds what these contain).
        /// </summary>
        private class ManageableUserEntityCollection : IManageableUserEntityCollection
        {
            private readonly IContext _context;
            /// <summary>
            /// True when the context user may manage everything; the other checks are then skipped.
            /// </summary>
            private readonly bool _manageAll;
            /// <summary>
            /// Null when the constructor had no context user.
            /// </summary>
            private readonly AdministrateEntity _administrateEntity;

            public ManageableUserEntityCollection(IContext context)
            {
                _context = context;
                // Without a context user the fields keep their defaults, _manageAll false and
                // _administrateEntity null, so every method below gives false or an empty list.
                if (context == null || context.User == null) return;

                RightItem users = new Right(context, context.User.RightId).Administration[eRightAdmin.USERS];
                // A missing Users item, a hidden one or any level other than All gives false.
                _manageAll = users != null && users.Visible && users.Level == Right.Level.All;
                _administrateEntity = new AdministrateEntity(context, context.User.Id);
            }

            public bool ManageAll()
            {
                return _manageAll;
            }

            public bool CanRecursivelyManage(UserEntityType type, int userEntityId = 0)
            {
                if (_manageAll) return true;
                if (userEntityId == 0 || _administrateEntity == null) return false;
                // The cast is by number, so UserEntityType and AdministrateEntity.eEntityType must
                // keep matching values; an id of 0 is refused before it.
                return _administrateEntity.Contains(userEntityId, (AdministrateEntity.eEntityType)type);
            }

            /// <summary>
            /// The entities of the type that are allocated to the user themselves.
            /// </summary>
            public IList<IUserEntity> GetList(UserEntityType type)
            {
                // With full rights the whole table is read, just as in GetListRecursively.
                if (_manageAll) return Load(type, null);
                if (_context == null || _context.User == null) return new List<IUserEntity>();

                List<int> ids = new List<int>();
                // Only direct allocations: rows where this user is the manager and the type
                // matches, with no expansion into contained entities.
                string sql = "SELECT " + Table.UsersAdmin.Id + " FROM " + Table.UsersAdmin.TableName + " WHERE " + Table.UsersAdmin.UserId + "=@userId AND " + Table.UsersAdmin.Type + "=@type";
                Hashtable parameters = new Hashtable { { "@userId", _context.User.Id }, { "@type", (int)type } };
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(sql, parameters);
                // No reader gives an empty list rather than every entity.
                if (reader == null) return new List<IUserEntity>();
                while (reader.Read())
                {
                    ids.Add(Converter.ToInt(reader[Table.UsersAdmin.Id].ToString()));
                }
                reader.Close();
                return Load(type, ids);
            }

            /// <summary>
            /// The entities of the type that the user manages, those within a managed company or
            /// group included.
            /// </summary>
            public IList<IUserEntity> GetListRecursively(UserEntityType type)
            {
                if (_manageAll) return Load(type, null);
                List<int> ids = new List<int>();
                if (_administrateEntity != null)
                {
                    AdministrateEntity.eEntityType entityType = (AdministrateEntity.eEntityType)type;
                    // Count and the indexer both work per type, so i runs over that type's entries
                    // only.
                    for (int i = 0; i < _administrateEntity.Count(entityType); i++)
                    {
                        ids.Add(_administrateEntity[i, entityType]);
                    }
                }
                // With no allocation, ids is empty and Load returns an empty list.
                return Load(type, ids);
            }

            /// <summary>
            /// Reads the non-deleted entities of the type, ordered by name; null ids reads them all.
            /// </summary>
            private IList<IUserEntity> Load(UserEntityType type, List<int> ids)
            {
                List<IUserEntity> list = new List<IUserEntity>();
                ITableSchemaEntity table;
                string guid;
                // The switch picks the table and GUID column; an unknown type returns the empty
                // list before any query.
                switch (type)
                {
                    case UserEntityType.Company:
                        table = Table.Companies;
                        guid = Table.Companies.Guid;
                        break;
                    case UserEntityType.Group:
                        table = Table.Groups;
                        guid = Table.Groups.Guid;
                        break;
                    case UserEntityType.User:
                        table = Table.Users;
                        guid = Table.Users.Guid;
                        break;
                    default:
                        return list;
                }
                // An empty id list returns at once, which keeps the SQL from ending in an empty IN
                // (); null means no id filter.
                if (ids != null && ids.Count == 0) return list;

                Hashtable parameters = new Hashtable();
                string sql = "SELECT " + table.Id + ", " + table.Name + ", " + guid + ", " + table.IsDeleted + " FROM " + table.TableName + " WHERE " + table.IsDeleted + "=0";
                if (ids != null)
                {
                    List<string> names = new List<string>();
                    foreach (int id in ids)
                    {
                        // One parameter per id: ids 4 and 9 give @id0 and @id1 and the clause IN
                        // (@id0,@id1).
                        names.Add("@id" + names.Count);
                        parameters.Add(names[names.Count - 1], id);
                    }
                    sql += " AND " + table.Id + " IN (" + string.Join(",", names) + ")";
                }
                sql += " ORDER BY " + table.Name;
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(sql, parameters);
                if (reader == null) return list;
                while (reader.Read())
                {
                    // Values are converted from their string forms, as Count does.
                    list.Add(new UserEntity(type, Converter.ToInt(reader[table.Id].ToString()), reader[guid].ToString(), reader[table.Name].ToString(), Converter.ToBoolean(reader[table.IsDeleted].ToString())));
                }
                reader.Close();
                return list;
            }
        }

        /// <summary>
        /// A company, group or user seen as a contact: its type, id, GUID and name.
        /// </summary>
        private class UserEntity : IUserEntity
        {
            public UserEntity(UserEntityType type, int id, string guid, string name, bool isDeleted)
            {
                Type = type;
                Id = id;
                GUID = guid;
                Name = name;
                IsDeleted = isDeleted;
            }

            public UserEntityType Type { get; private set; }
            public int Id { get; private set; }
            public string GUID { get; private set; }
            public string Name { get; private set; }
            public bool IsDeleted { get; private set; }

            /// <summary>
            /// IsDeleted is kept on the object but not written out; type is the numeric value of
            /// UserEntityType.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                json.Append("type", (int)Type);
                json.Append("id", Id);
                json.Append("guid", GUID);
                json.Append("name", Name);
                json.CloseObject();
                return json.ToString();
            }
        }

        /// <summary>
        /// Read-only snapshot of the non-deleted users ordered by name, taken once at construction.
        /// A companyId or groupId of 0 does not filter.
        /// </summary>
        private class UserCollection : BasicListBase<IUser>, IUserCollection
        {
            public UserCollection(IContext context, int companyId, int groupId)
            {
                Hashtable parameters = new Hashtable();
                string sql = "SELECT * FROM [" + Table.Users.TableName + "] WHERE [" + Table.Users.IsDeleted + "]=0";
                if (companyId != 0)
                {
                    sql += " AND [" + Table.Users.CompanyId + "]=@companyId";
                    parameters.Add("@companyId", companyId);
                }
                if (groupId != 0)
                {
                    sql += " AND [" + Table.Users.GroupId + "]=@groupId";
                    parameters.Add("@groupId", groupId);
                }
                sql += " ORDER BY [" + Table.Users.Name + "]";
                Query query = QueryFactory.GetQuery();

                IDataReader reader = query.GetReader(sql, parameters);
                // Without a reader the collection stays empty.
                if (reader == null) return;

                while (reader.Read())
                {
                    // Each User is built from the current reader row, before the reader moves on.
                    Add(new User(context, new DbObjectComposite(context, Table.Users, reader)));
                }
                reader.Close();
            }

            public IUser GetById(int userId)
            {
                // Linear search; returns null for an id outside the snapshot, such as a deleted
                // user or one outside the company or group filter.
                foreach (IUser user in this)
                {
                    if (user.Id == userId) return user;
                }
                return null;
            }
        }
    }
}
