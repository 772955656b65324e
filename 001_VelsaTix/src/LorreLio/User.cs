using System;
using System.Data;
using System.Collections;
using System.DirectoryServices;
using MelveZo;
using TelneNo;
using VelreNix.Cryptography;
using TelvoVik;
using WeldeTra;

namespace LorreLio
{
    /// <summary>User object class</summary>
	public class User:DbObjectBase, MelveZo.IJSONTransformable
	{
		/// <summary>
		/// Id of the default user; CanDelete refuses to remove the user whose Id is 1.
		/// </summary>
		public const int DefaultUserId = 1;
		/// <summary>
		/// Reserved login. IsInvalidEntry rejects any user saved with it.
		/// </summary>
		public const string SupportLogin = "syvonixSupport";
		/// <summary>
		/// Shared Twofish key for EncryptInfo and DecryptInfo. Changing it leaves every stored
		/// e-mail undecryptable.
		/// </summary>
		private const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

		/// <summary>
		/// Set only by the Password setter when the stored hash really changes. CanSave reads it to
		/// stamp DateOfPasswordChange.
		/// </summary>
		private bool m_IsPasswordChanged;

		#region ==================================================  C O N S T R U C T O R S  ==================================================  

        /// <summary>User default constructor</summary>
		public User()
		{
            Init("AV_Users", "UserId", "UserName");
		}
		/// <summary>User constructor that loads a user that exist</summary>
        /// <param name="UserId">The Id of the User</param>
		public User(int UserId)
		{
            Init("AV_Users", "UserId", "UserName", UserId);
		}
		/// <summary>User constructor that loads a user that exist</summary>
        /// <param name="dbObject">The database object</param>
		public User(DbObjectComposite dbObject)
		{
            Init(dbObject);
		}
        #endregion
        #region ===========================================               P A R A M E T E R S               ===========================================  
        /// <summary>
        /// GUID = Global unique identifier
        /// </summary>
        public string GUID
        {
            get
            {
                return m_MyDbObject["GUID"].ValueAsString;
            }
            set
            {
                m_MyDbObject["GUID"].Value = value;
            }
        }
        /// <summary>
        /// Login of the User
        /// </summary>
        public string Login
        {
            get
            {
                return m_MyDbObject["UserLogin"].ValueAsString;
            }
            set
            {
                m_MyDbObject["UserLogin"].Value = value;
            }
        }
        /// <summary>
        /// Password of the User
        /// </summary>
        public string Password
        {
            set
            {
                // Only the SHA512 hash is stored and there is no getter, so the plain password
                // cannot be read back from this object.
                CryptographyEngine encryptor = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA512);
                string password = encryptor.Encrypt(value);
                // Assigning the same password again leaves the change flag off, so the change date
                // is not bumped.
                if (m_MyDbObject["UserPassword"].ValueAsString == password)
                {
                    return;
                }
                // Makes the next CanSave record the time of the change.
                m_IsPasswordChanged = true;
                m_MyDbObject["UserPassword"].Value = password;

            }
        }
        /// <summary>
        /// Email of the User
        /// </summary>
        public string Email
        {
            get
            {
                // The column holds Twofish ciphertext, so every read decrypts it.
                return DecryptInfo(m_MyDbObject["UserEmail"].ValueAsString);
            }
            set
            {
                // Stored encrypted. Code that reads the UserEmail column directly sees ciphertext,
                // not the address.
                m_MyDbObject["UserEmail"].Value = EncryptInfo(value);
            }
        }
        /// <summary>
        /// Date of the recent password change
        /// </summary>
        public double DateOfPasswordChange
        {
            get
            {
                // OLE Automation date held as a double. It is set by CanSave when the password
                // changes.
                return m_MyDbObject["DateOfPasswordChange"].ValueAsDouble;
            }
        }
        /// <summary>
        /// Date of the recent connexion
        /// </summary>
        public double DateOfLastConnexion
        {
            get
            {
                // OLE Automation date. ToJSON treats a value of 0 or less as never connected.
                return m_MyDbObject["DateOfLastConnexion"].ValueAsDouble;
            }
        }
        /// <summary>
        /// ID of the Group
        /// </summary>
        public int GroupId
        {
            get
            {
                return m_MyDbObject["GroupId"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["GroupId"].Value = value;
            }
        }
        /// <summary>
        /// ID of the Company
        /// </summary>
        public int CompanyId
        {
            get
            {
                return m_MyDbObject["CompanyId"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["CompanyId"].Value = value;
            }
        }
        /// <summary>
        /// ID of the right of use
        /// </summary>
        public int RightId
        {
            get
            {
                return m_MyDbObject["RightId"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["RightId"].Value = value;
            }
        }
        /// <summary>
        /// ID of the current Language
        /// </summary>
        public int LanguageId
        {
            get
            {
                return m_MyDbObject["LanguageId"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["LanguageId"].Value = value;
            }
        }
        /// <summary>
        /// Gets or Sets if the User is disable
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return m_MyDbObject["IsDisabled"].ValueAsBool;
            }
            set
            {
                m_MyDbObject["IsDisabled"].Value = value;
            }
        }
        /// <summary>
        /// Latest Keyword separator (used in Open Analysis)
        /// </summary>
        public string LastKeywordSeparator
        {
            get
            {
                return m_MyDbObject["LatestKeyWordSeparator"].ValueAsString;
            }
            set
            {
                m_MyDbObject["LatestKeyWordSeparator"].Value = value;
            }
        }
        /// <summary>
        /// Break Line (used in Open Analysis)
        /// </summary>
        public bool IsBreakLine
        {
            get
            {
                return m_MyDbObject["isUseBreakLine"].ValueAsBool;
            }
            set
            {
                m_MyDbObject["isUseBreakLine"].Value = value;
            }
        }
        /// <summary>
        /// Latest SubPopulation Mode (used in Analysis and Filters)
        /// </summary>
        public int LastSubPopulationMode
        {
            get
            {
                return m_MyDbObject["LatestSubPopMode"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["LatestSubPopMode"].Value = value;
            }
        }
        /// <summary>
        /// Profile Definition View Mode (used in Profile Definition)
        /// </summary>
        public int ProfileDefinitionViewMode
        {
            get
            {
                return m_MyDbObject["ProfileDefViewMode"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["ProfileDefViewMode"].Value = value;
            }
        }
        /// <summary>
        /// Latest Survey ID (used in the Portfolio management)
        /// </summary>
        public int LastSurveyId
        {
            get
            {
                return m_MyDbObject["LatestSurveyId"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["LatestSurveyId"].Value = value;
            }
        }
        /// <summary>
        /// Is Virtual user
        /// </summary>
        public bool IsVirtual
        {
            get
            {
                return m_MyDbObject["IsVirtual"].ValueAsBool;
            }
            set
            {
                m_MyDbObject["IsVirtual"].Value = value;
            }
        }
        /// <summary>
        /// Gets or Sets the survey directory of the User
        /// </summary>
        public string SurveyDirectory
        {
            get
            {
                return m_MyDbObject["SurveyDirectory"].ValueAsString;
            }
            set
            {
                m_MyDbObject["SurveyDirectory"].Value = value;
            }
        }
        /// <summary>
        /// Gets the Authenticity Token of the current User
        /// </summary>
        public string AuthenticityToken
        {
            get
            {
                // The column name is spelled "AuthencityToken" in the table, and every query here
                // uses that spelling.
                return m_MyDbObject["AuthencityToken"].ValueAsString;
            }
        }
        /// <summary>
        /// Gets or Sets the Active Directory Account name
        /// </summary>
        public string SAMAccountName
        {
            get
            {
                return m_MyDbObject["SAMAccountName"].ValueAsString;
            }
            set
            {
                m_MyDbObject["SAMAccountName"].Value = value;
            }
        }
        /// <summary>
        /// Gets or Sets the Default Survey Id of the User
        /// </summary>
        public int DefaultSurveyId
        {
            get
            {
                return m_MyDbObject["DefaultSurveyId"].ValueAsInt;
            }
            set
            {
                m_MyDbObject["DefaultSurveyId"].Value = value;
            }
        }
        /// <summary>
        /// Gets or Sets the UI Preferences string of the User
        /// </summary>
        public string UIPreferences
        {
            get
            {
                return m_MyDbObject["UIPreferences"].ValueAsString;
            }
            set
            {
                m_MyDbObject["UIPreferences"].Value = value;
            }
        }
        #endregion
        #region ===============================================  P R I V A T E   M E T H O D S  ===============================================   
        /// <summary>
        /// Encrypt Confidential Information
        /// </summary>
        /// <param name="Info">Confidential information</param>
        /// <returns>Encrypted Confidential information</returns>
        public static string EncryptInfo(string Info)
        {
			// Public and static so callers can encrypt a value the same way before comparing it
			// with the UserEmail column.
			VelreNix.Cryptography.CryptographyEngine encryptor = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.Twofish);
            return encryptor.Encrypt(Info, ENCRYPTION_KEY);
        }

        /// <summary>
        /// Decrypt Confidential Information
        /// </summary>
        /// <param name="Info">Encrypted Confidential information</param>
        /// <returns>Confidential information</returns>
        private string DecryptInfo(string Info)
        {
            VelreNix.Cryptography.CryptographyEngine encryptor = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.Twofish);
            return encryptor.Decrypt(Info, ENCRYPTION_KEY);
        }
        /// <summary>
        /// Get the total of users stored in the database
        /// </summary>
        /// <returns>Total of users</returns>
        public static int GetUserCount()
        {
            Query myQuery = QueryFactory.GetQuery();
            // Soft-deleted users are excluded. This count is what CanSave checks against the
            // licence's MaxUsers.
            string sql = "Select Count(UserId) As CountOfUsers FROM AV_Users WHERE isDeleted=0";
            IDataReader reader = myQuery.GetReader(sql);
            // When no reader can be obtained, the count is reported as 0.
            if (reader == null)
            {
                return 0;
            }
            int total = 0;
            if (reader.Read())
            {
                total = Converter.ToInt(reader["CountOfUsers"].ToString());
            }
            reader.Close();
            return total;
        }

        /// <summary>
        /// Get the total of virtual users stored in the database
        /// </summary>
        /// <returns>Total of users</returns>
        public static int GetVirtualUserCount()
        {
            Query myQuery = QueryFactory.GetQuery();
            // True is stored as -1 in IsVirtual, so the filter compares with -1 rather than 1.
            string sql = "Select Count(UserId) As CountOfUsers FROM AV_Users WHERE isDeleted=0 AND IsVirtual=-1;";
            IDataReader reader = myQuery.GetReader(sql);
            if (reader == null)
            {
                return 0;
            }
            int total = 0;
            if (reader.Read())
            {
                total = Converter.ToInt(reader["CountOfUsers"].ToString());
            }
            reader.Close();
            return total;
        }

        /// <summary>
        /// Get an user with the given Authenticity Token
        /// </summary>
        /// <param name="AuthenticityToken">The Authenticity Token</param>
        /// <returns>An user object</returns>
        public static User FindByAuthenticityToken(string AuthenticityToken)
        {
            // The token is escaped with Query.FormatString before being put into the literal.
            string sql = "SELECT * FROM AV_Users WHERE AuthencityToken='" + Query.FormatString(AuthenticityToken) + "'";
            Query myQuery = QueryFactory.GetQuery();
            IDataReader reader = myQuery.GetReader(sql);
            if (reader == null)
            {
                return null;
            }

            User MyUser = null;
            // Only the first matching row is used. The result is null when no row matches or no
            // reader is available.
            if (reader.Read())
            {
                DataTable dbSchemaTable = myQuery.GetSchemaTable("AV_Users");
                DbObjectComposite MyDbObject = new DbObjectComposite("AV_Users", "UserId", "UserName", dbSchemaTable,reader);
                MyUser = new User(MyDbObject);
            }
            reader.Close();
            return MyUser;
        }        
        /// <summary>
        /// Returns a list of table names
        /// </summary>
        /// <returns>List of table names</returns>
        private ArrayList GetAllDataTableName()
        {
            // Tables whose rows carry a UserId column. ReAssignData(int) moves rows in all of them
            // and Remove deletes from all of them.
            return new ArrayList()
            {
                "AV_ChartTemplates",
                "AV_TabStyles",
                "AV_Folders",
                "AV_FolderContent",
                "AV_Settings",
                "AV_Survey_Profiles",
                "AV_Survey_SubPopulations",
                "AV_Survey_Variables",
                "AV_Tasks"
            };
        }        
        /// <summary>
        /// Returns a list of table names involved in surveys
        /// </summary>
        /// <returns>List of table names</returns>
        private ArrayList GetSurveyDataTableName()
        {
            // Survey-scoped subset: every table here must also have a SurveyId column, because
            // ReAssignData(int, int) filters on it.
            return new ArrayList()
            {
                "AV_Folders",
                "AV_FolderContent",
                "AV_Settings",
                "AV_Survey_Profiles",
                "AV_Survey_SubPopulations",
                "AV_Survey_Variables"
            };
        }
        /// <summary>
        /// Validation of the information prior to re-assign the data to other user
        /// </summary>
        /// <param name="MyTargetUser">The User that will gather the data</param>
        /// <returns>TRUE if the validation was successful</returns>
        private bool ReAssignDataValidation(User MyTargetUser)
        {
            // Rejects moving data onto the same user.
            if (Id == MyTargetUser.Id)
            {
                m_MyLastException = new Exception("Cannot re-assign the data to the same user");
                return false;
            }
            // Id 0 means the target user could not be loaded.
            if (MyTargetUser.Id == 0 || MyTargetUser.IsDeleted)
            {
                m_MyLastException = new Exception("Cannot re-assign the data to a deleted user");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Execute the re-assignement of the data to other user
        /// </summary>
        /// <param name="UserId">The User Id that will gather the data</param>
        /// <param name="SqlUpdateFormat">The format of the sql query</param>
        /// <param name="TableNames">List of tables to update</param>
        /// <returns>TRUE if the operation was successful</returns>
        private bool ReAssignDataExecution(int UserId, string SqlUpdateFormat, ArrayList TableNames)
        {
            User target = new User(UserId);
            if (ReAssignDataValidation(target) == false)
            {
                return false;
            }
            // All table updates run in one transaction, so the data is moved either completely or
            // not at all.
            QueryTransaction queryT = new QueryTransaction();

            for (int i = 0; i < TableNames.Count; i++)
            {
                // Each format string has a single {0} placeholder, which is filled with the table
                // name.
                queryT.Add(String.Format(SqlUpdateFormat, TableNames[i].ToString()));
            }
            Query myQuery = QueryFactory.GetQuery();
            if (myQuery.Execute(queryT))
            {
                LogEvent.eType eventType = LogEvent.eType.Infos;
                string message = "Re-allocate the data of user '" + Name + "' to '" + target.Name + "'";
                LogEvent.AddEvent(eventType, message, "Re-allocate the data of user '" + Name + "' to '" + target.Name + "'", "LorreLio.User.ReAssignDataExecution();");
                return true;
            }
            // On failure the query's exception is surfaced through LastException.
            m_MyLastException = myQuery.LastException;
            return false;
        }
        #endregion
        #region ================================================  P U B L I C   M E T H O D S  ================================================   
        /// <summary>
        /// Re-assign the current data stored for an user to an other user of a given survey
        /// </summary>
        /// <param name="UserId">The User Id that will gather the data</param>
        /// <param name="SurveyId">Id of the survey</param>
        /// <returns>TRUE if the operation was successful</returns>
        public bool ReAssignData(int UserId, int SurveyId)
        {
            // Only rows of the given survey are moved, from this user to UserId.
            string sql = "UPDATE {0} SET UserId=" + UserId + " WHERE UserId=" + Id + " AND SurveyId=" + SurveyId;
            return ReAssignDataExecution(UserId, sql, GetSurveyDataTableName());
        }
        /// <summary>
        /// Re-assign the current data stored for an user to an other user
        /// </summary>
        /// <param name="UserId">The User Id that will gather the data</param>
        /// <returns>TRUE if the operation was successful</returns>
        public bool ReAssignData(int UserId)
        {
            // Moves every row owned by this user in all listed tables.
            string sql = "UPDATE {0} SET UserId=" + UserId + " WHERE UserId=" + Id;
            return ReAssignDataExecution(UserId, sql, GetAllDataTableName());
        }

		/// <summary>
        /// Gets a new authenticity token (not in database and not empty)
        /// </summary>
        /// <returns>An authenticity token</returns>
        private string GetNewAuthenticityToken()
        {
            // Loads every existing token, deleted users included, so a new token cannot collide
            // with any stored one.
            string sql = "SELECT AuthencityToken FROM AV_Users";
            Query myQuery = QueryFactory.GetQuery();
            IDataReader reader = myQuery.GetReader(sql);
            if (reader == null)
            {
                m_MyLastException = new Exception("Cannot found the list of authenticity tokens");
                // An empty string signals failure. Save would then store the empty token, and the
                // next Save tries again.
                return string.Empty;
            }
            Hashtable listOfAu = new Hashtable();
            while (reader.Read())
            {
                if (!listOfAu.ContainsKey(reader["AuthencityToken"].ToString()))
                {
                    listOfAu.Add(reader["AuthencityToken"].ToString(), true);
                }
            }
            reader.Close();
            string au = System.Guid.NewGuid().ToString().Replace("|", string.Empty);
            // Draws new GUIDs until one is not already in the table.
            while (listOfAu.ContainsKey(au))
            {
                au = System.Guid.NewGuid().ToString().Replace("|", string.Empty);
            }
            return au;
        }
		
        /// <summary>
        /// Gets a new guid (not in database and not empty)
        /// </summary>
        /// <returns>A guid</returns>
        private string GetNewGUID()
        {
            // Same scheme as GetNewAuthenticityToken, applied to the GUID column.
            string sql = "SELECT GUID FROM AV_Users";
            Query myQuery = QueryFactory.GetQuery();
            IDataReader reader = myQuery.GetReader(sql);
            if (reader == null)
            {
                m_MyLastException = new Exception("Cannot found the list of GUID");
                return string.Empty;
            }
            Hashtable listOfGUID = new Hashtable();
            while (reader.Read())
            {
                if (!listOfGUID.ContainsKey(reader["GUID"].ToString()))
                {
                    listOfGUID.Add(reader["GUID"].ToString(), true);
                }
            }
            reader.Close();
            string guid = System.Guid.NewGuid().ToString().Replace("|", string.Empty);
            while (listOfGUID.ContainsKey(guid))
            {
                guid = System.Guid.NewGuid().ToString().Replace("|", string.Empty);
            }
            return guid;
        }
		/// <summary>
        /// Generate a new authenticity token for the Current User
        /// WARNING: The new authenticity token is automatically saved in the database
        /// </summary>
        public void GenerateNewAuthenticityToken()
        {
            // The new token is written to the object before Save. If CanSave rejects the save, the
            // token stays in memory but is not stored.
            m_MyDbObject["AuthencityToken"].Value = GetNewAuthenticityToken();
            Save();
        }

        /// <summary>
        /// Can Save function is called before the Save function
        /// </summary>
        /// <returns>True if we can save the information, else False</returns>
        protected override bool CanSave()
        {
            // Lets the data layer generate UserId when a new row is inserted.
            m_MyDbObject["UserId"].IsAutoIncrement = true;
            if (IsInvalidEntry())
            {
                return false;
            }
            if (IsRiskOfDuplicate())
            {
                return false;
            }			
            // Id 0 means a new user. The licence is checked only at creation.
            if (Id == 0)
            {
                MelveZo.ILicense licence = MelveZo.LicenseFactory.GetLicense();
                if (licence.GetState() != MelveZo.eLicenceState.OK)
                {
                    m_MyLastException = new Exception("Incorrect licence information");
                    return false;
                }
                // Example: with MaxUsers = 10 and 10 non-deleted users already stored, the 11th
                // creation is refused.
                if (GetUserCount() >= licence.MaxUsers)
                {
                    m_MyLastException = new Exception("The max allowed number of users was reached");
                    return false;
                }
                // New users are always saved disabled, whatever IsDisabled was set to before.
                IsDisabled = true;
            }
            if (m_IsPasswordChanged)
            {
                // Stamped only when the Password setter changed the hash since this object was
                // loaded.
                m_MyDbObject["DateOfPasswordChange"].Value = DateTime.Now.ToOADate();
            }
            return true;
        }
        /// <summary>
        /// Checking if the submited information are valid
        /// </summary>
        /// <returns>True if they are invalid, else false</returns>
        private bool IsInvalidEntry()
        {
            // Login checks compare exact strings, so case and spacing matter.
            if (m_MyDbObject["UserLogin"].ValueAsString == SupportLogin)
            {
                m_MyLastException = new Exception("Cannot use this login");
                return true;
            }
            if (m_MyDbObject["UserLogin"].ValueAsString == string.Empty)
            {
                m_MyLastException = new Exception("Cannot save the user with the empty login");
                return true;
            }
            if (m_MyDbObject["UserPassword"].ValueAsString == string.Empty)
            {
                m_MyLastException = new Exception("Cannot save the user with the empty password");
                return true;
            }
            CryptographyEngine encryptor = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA512);
            // Compares the stored hash with the hash of the reserved support password. That
            // password cannot be used by a regular user.
            string password = encryptor.Encrypt("SUPPORT_PASSWORD_PLACEHOLDER");
            if (m_MyDbObject["UserPassword"].ValueAsString == password)
            {
                m_MyLastException = new Exception("Cannot use this password");
                return true;
            }
            // A right must be assigned, and 0 means none.
            if (RightId == 0)
            {
                m_MyLastException = new Exception("Cannot save the user with empty right");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checking if we are about to save a duplicate object in the database
        /// </summary>
        /// <returns>True if it's a duplicate object, else false</returns>
        protected override bool IsRiskOfDuplicate()
        {
            // Name and login must each be unique. Quotes are doubled, and the user's own Id is
            // excluded so that re-saving an existing user does not count as a duplicate.
            string sql = "SELECT [UserId] FROM [AV_Users] WHERE ([UserName]='" + m_MyDbObject["UserName"].ValueAsString.Replace("'", "''") + "' OR [UserLogin]='" + m_MyDbObject["UserLogin"].ValueAsString.Replace("'", "''") + "') AND ([UserId]<>" + Id + ")";
            if (IsRiskOfDuplicate(sql))
            {
                return true;
            }
            // SAMAccountName is optional. Only a non-empty value must be unique.
            if (m_MyDbObject["SAMAccountName"].ValueAsString != string.Empty)
            {
                sql = "SELECT [UserId] FROM [AV_Users] WHERE [SAMAccountName]='" + m_MyDbObject["SAMAccountName"].ValueAsString.Replace("'", "''") + "' AND [UserId]<>" + Id;
                if (IsRiskOfDuplicate(sql))
                {
                    m_MyLastException = new Exception("Risk of duplicate SAMAccountName");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Can Delete function is called before the delete function
        /// </summary>
        /// <returns>True if we can delete the information, else False</returns>
        protected override bool CanDelete()
        {
            // Same Id as DefaultUserId.
            if (Id == 1)
            {
                m_MyLastException = new Exception("Cannot remove the default user");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Remove the current Object from the Database Management system
        /// WARNING: Remove the rights and all the data related to the user
        /// </summary>
        /// <returns>True if the remove function is successful; false when it fails</returns>
        public override bool Remove()
        {
            // Remove all the data associated to the user
            Query myQuery = QueryFactory.GetQuery();
            QueryTransaction queryT = new QueryTransaction();
            // Dependent rows are queued first and the user row is removed last by base.Remove.
            string sql = "DELETE FROM {0} WHERE UserId=" + m_MyDbObject.Id;
            ArrayList lstDataTableName = GetAllDataTableName();
            for (int i = 0; i < lstDataTableName.Count; i++)
            {
                queryT.Add(String.Format(sql, lstDataTableName[i].ToString()));
            }
            // Remove all the rights on users and groups
            queryT.Add(String.Format(sql, "AV_USERS_ADMIN"));
            // Rights other users hold over this user, recorded with the User item type.
            queryT.Add("DELETE FROM AV_USERS_ADMIN WHERE ItemId=" + m_MyDbObject.Id + " AND ItemType=" + ((int)AdministrateEntity.eEntityType.User));
            
            // Cleaning up group survey packages
            queryT.Add(String.Format(sql, "AV_GroupSurveyPackages"));

            myQuery.Execute(queryT);

            return base.Remove();
        }

        /// <summary>
        /// Save the current Object
        /// </summary>
        /// <returns>True if the Save function is successful; False when it fails</returns>
        public override bool Save()
        {
            if (!CanSave())
            {
                return false;
            }
            // The token and GUID are filled in only after CanSave passes, so a rejected save runs
            // no extra queries.
            if (AuthenticityToken == string.Empty)
            {
                m_MyDbObject["AuthencityToken"].Value = GetNewAuthenticityToken();
            }
            if (GUID == string.Empty)
            {
                m_MyDbObject["GUID"].Value = GetNewGUID();
            }

            if (!m_MyDbObject.Save())
            {
                m_MyLastException = m_MyDbObject.LastException;
                return false;
            }
            return true;
        }
		
		/// <summary>
        /// To Json
        /// </summary>
        /// <returns>JSON string respresentation of the current object</returns>
        public string ToJSON()
        {
            // Related objects are loaded for their display names. The company and group names
            // appear in the output even when the Ids are 0.
            MelveZo.ILanguage lng = MelveZo.LanguageFactory.GetLanguage(LanguageId);
            Company cpy = new Company(CompanyId);
            Group grp = new Group(GroupId);

            IAuthorization rght = AuthorizationFactory.GetAuthorization(RightId);
            WeldeTra.TalraRel srv = null;
            // An Id of 0 or less means no survey is set, so no lookup is made.
            if (LastSurveyId > 0)
            {
                srv = WeldeTra.SurveyFactory.GetSurvey(LastSurveyId);
            }
            WeldeTra.TalraRel def = null;
            if (DefaultSurveyId > 0)
            {
                def = WeldeTra.SurveyFactory.GetSurvey(DefaultSurveyId);
            }

            MelveZo.JSONBuilder json = new MelveZo.JSONBuilder();
            json.OpenObject();
            json.Append("guid", GUID);
            json.Append("name", Name);
            json.Append("login", Login);
            // The e-mail is exported decrypted.
            json.Append("email", Email);
            json.Append("company", cpy.Name);
            json.Append("group", grp.Name);
            if (lng != null)
            {
                json.Append("language", lng.TwoISOLetter);
            }
            if (srv != null && srv.IsDeleted == false)
            {
                json.Append("lastSurvey", srv.Name);
            }          
            
            // only append default survey if valid
            if((def != null && def.IsDeleted == false) || DefaultSurveyId <= 0)
            {
                json.Append("defaultSurvey", DefaultSurveyId);
            }

            // When the user has never connected, DateTime's default value is exported.
            DateTime lastConnection = new DateTime();
            if (DateOfLastConnexion > 0)
            {
                lastConnection = DateTime.FromOADate(DateOfLastConnexion);
            }
            json.Append("lastConnection", Converter.ToISODate(lastConnection));
            if (UIPreferences != "")
            {
                // Skipped when the preferences string is empty.
                json.Append("uiPreferences", UIPreferences, false);
            }
            // Skipped when the right has no definition.
            if (rght.Definition != "")
            {
                json.Append("authorizations", rght.Definition, false);
            }
            json.CloseObject();
            return json.ToString();
        }
        #endregion
    }
}
