/*
 * Represents one row of the AV_Users table through the inherited MyDbObject, whose columns the
 * properties read and write. The password is kept only as a SHA512 hash and the email
 * Twofish-encrypted. Save runs CanSave first, which validates the entry, checks for duplicates
 * and, for a new user, checks the license cap; it then fills an empty authenticity token and GUID
 * before writing the row. Remove and ReAssignData act on fixed lists of tables keyed by UserId
 * inside one transaction. ToJSON gathers company, group, language, rights and survey details into
 * one JSON object.
 */
using System;
using System.Collections;
using System.Data;
using System.DirectoryServices;
using VelsaTix.TelneNo;
using VelreNix.Cryptography;

namespace VelsaTix.LorreLio
{
	public class User : DbObjectBase, global::MelveZo.IJSONTransformable
	{
		/// <summary>
		/// CanDelete refuses to delete the user with this Id.
		/// </summary>
		public const int DefaultUserId = 1;
		/// <summary>
		/// IsInvalidEntry refuses to save any user whose login equals this value.
		/// </summary>
		public const string SupportLogin = "syvonixSupport";
		/// <summary>
		/// Set by the Password setter when the new hash differs from the stored one; CanSave then
		/// stamps DateOfPasswordChange with the current time.
		/// </summary>
		private bool _mIsPasswordChanged;
		/// <summary>
		/// Key used by EncryptInfo and DecryptInfo for the email column, so decrypting stored
		/// emails needs the same value they were encrypted with.
		/// </summary>
		private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

		public User() : base()
		{
			// Binds the object to table AV_Users with UserId as key column and UserName as name
			// column.
			Init("AV_Users", "UserId", "UserName");
		}
		public User(int userId) : base()
		{
			Init("AV_Users", "UserId", "UserName", userId);
		}
		/// <summary>
		/// Wraps an already read row, as FindByAuthenticityToken does with its query result.
		/// </summary>
		public User(DbObjectComposite dbObject) : base()
		{
			Init(dbObject);
		}

        public string GUID
        {
            get { return MyDbObject["GUID"].ValueAsString; }
            set { MyDbObject["GUID"].Value = value; }
        }

		public string Login
		{
			get{ return MyDbObject["UserLogin"].ValueAsString; }
			set{ MyDbObject["UserLogin"].Value = value; }
		}
		/// <summary>
		/// Write-only. The value is hashed before being compared with the stored hash, so assigning
		/// the password already stored leaves both the column and the change flag untouched.
		/// </summary>
		public string Password
		{
			set
			{ 
				CryptographyEngine enc = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA512);
				string pwdHashed = enc.Encrypt(value);
				if(pwdHashed != MyDbObject["UserPassword"].ValueAsString)
				{
					_mIsPasswordChanged = true;
					MyDbObject["UserPassword"].Value = pwdHashed;
				}
			}
		}
		public string Email
		{
			// The column holds ciphertext, and each read decrypts it anew.
			get{ return DecryptInfo(MyDbObject["UserEmail"].ValueAsString); }
			set{ MyDbObject["UserEmail"].Value = EncryptInfo(value); }
		}
		/// <summary>
		/// Stored as an OLE Automation date (a double), read-only here and written by CanSave.
		/// </summary>
		public double DateOfPasswordChange
		{
			get{ return MyDbObject["DateOfPasswordChange"].ValueAsDouble; }
		}
		/// <summary>
		/// ToJSON treats a value of zero or less as never connected.
		/// </summary>
		public double DateOfLastConnexion
		{
			get{ return MyDbObject["DateOfLastConnexion"].ValueAsDouble; }
		}
		public int GroupId
		{
			get{ return MyDbObject["GroupId"].ValueAsInt; }
			set{ MyDbObject["GroupId"].Value = value; }
		}
		public int CompanyId
		{
			get{ return MyDbObject["CompanyId"].ValueAsInt; }
			set{ MyDbObject["CompanyId"].Value = value; }
		}
		public int RightId
		{
			get{ return MyDbObject["RightId"].ValueAsInt; }
			set{ MyDbObject["RightId"].Value = value; }
		}
		public int LanguageId
		{
			get{ return MyDbObject["LanguageId"].ValueAsInt; }
			set{ MyDbObject["LanguageId"].Value = value; }
		}
		public bool IsDisabled
		{
			get{ return MyDbObject["IsDisabled"].ValueAsBool; }
			set{ MyDbObject["IsDisabled"].Value = value; }
		}
		//Style du user
		public string LastKeywordSeparator
		{
			get{ return MyDbObject["LatestKeyWordSeparator"].ValueAsString; }
			set{ MyDbObject["LatestKeyWordSeparator"].Value = value; }
		}
		public bool IsBreakLine
		{
			get{ return MyDbObject["isUseBreakLine"].ValueAsBool; }
			set{ MyDbObject["isUseBreakLine"].Value = value; }
		}
		public int LastSubPopulationMode
		{
			get{ return MyDbObject["LatestSubPopMode"].ValueAsInt; }
			set{ MyDbObject["LatestSubPopMode"].Value = value; }
		}
		public int ProfileDefinitionViewMode
		{
			get{ return MyDbObject["ProfileDefViewMode"].ValueAsInt; }
			set{ MyDbObject["ProfileDefViewMode"].Value = value; }
		}
		public int LastSurveyId
		{
			get{ return MyDbObject["LatestSurveyId"].ValueAsInt; }
			set{ MyDbObject["LatestSurveyId"].Value = value; }
		}
        public bool IsVirtual
        {
            get { return MyDbObject["IsVirtual"].ValueAsBool; }
            set { MyDbObject["IsVirtual"].Value = value; }
        }
		public string SurveyDirectory
		{
			get{ return MyDbObject["SurveyDirectory"].ValueAsString; }
			set{ MyDbObject["SurveyDirectory"].Value = value; }
		}
		/// <summary>
		/// Read-only here; Save and GenerateNewAuthenticityToken fill the column.
		/// </summary>
		public string AuthenticityToken
		{
			get{ return MyDbObject["AuthencityToken"].ValueAsString; }
		}
        public string SAMAccountName
        {
            get { return MyDbObject["SAMAccountName"].ValueAsString; }
            set { MyDbObject["SAMAccountName"].Value = value; }
        }
        public int DefaultSurveyId
        {
            get { return MyDbObject["DefaultSurveyId"].ValueAsInt; }
            set { MyDbObject["DefaultSurveyId"].Value = value; }
        }

        public string UIPreferences
        {
            get { return MyDbObject["UIPreferences"].ValueAsString; }
            set { MyDbObject["UIPreferences"].Value = value; }
        }

		/// <summary>
		/// Each call builds a fresh Twofish engine keyed with EncryptionKey; DecryptInfo below is
		/// the matching private inverse used by the Email getter.
		/// </summary>
		public static string EncryptInfo(string info)
		{
			CryptographyEngine enc = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
			return enc.Encrypt(info, EncryptionKey);
		}
		private string DecryptInfo(string info)
		{
			CryptographyEngine enc = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
			return enc.Decrypt(info, EncryptionKey);
		}

		/// <summary>
		/// Counts rows not marked deleted and returns 0 when no reader is obtained or no row comes
		/// back; CanSave compares this count with the license's MaxUsers.
		/// </summary>
		public static int GetUserCount()
		{
			Query query = QueryFactory.GetQuery();
            string sql = "Select Count(UserId) As CountOfUsers FROM AV_Users WHERE isDeleted=0";
			IDataReader reader = query.GetReader(sql);
			if(reader == null)
				return 0;
			int count = 0;
			if(reader.Read())
				count = global::MelveZo.Converter.ToInt(reader["CountOfUsers"].ToString());
			reader.Close();
			return count;
		}
		public static int GetVirtualUserCount()
		{
			Query query = QueryFactory.GetQuery();
            // Only non-deleted rows whose IsVirtual column equals -1 are counted.
            string sql = "Select Count(UserId) As CountOfUsers FROM AV_Users WHERE isDeleted=0 AND IsVirtual=-1;";
			IDataReader reader = query.GetReader(sql);
			if(reader == null)
				return 0;
			int count = 0;
			if(reader.Read())
                count = global::MelveZo.Converter.ToInt(reader["CountOfUsers"].ToString());
			reader.Close();
			return count;
		}
		public static User FindByAuthenticityToken(string authenticityToken)
		{
			// The token passes through Query.FormatString before being placed in the quoted
			// literal.
			string sql = "SELECT * FROM AV_Users WHERE AuthencityToken='"+Query.FormatString(authenticityToken) +"'";
			Query query = QueryFactory.GetQuery();
			IDataReader reader = query.GetReader(sql);
			if(reader == null)
				return null;
			User result = null;
			// Only the first matching row is used; it is wrapped with the table schema so the
			// resulting User has the same layout as one loaded by id.
			if(reader.Read())
			{
				DataTable schema = query.GetSchemaTable("AV_Users");
				DbObjectComposite dBComposite = new DbObjectComposite("AV_Users", "UserId", "UserName", schema, reader);
				result = new User(dBComposite);
			}
			reader.Close();
			return result;
		}

		/// <summary>
		/// Tables holding per-user rows keyed by UserId, used by the unscoped ReAssignData and by
		/// Remove.
		/// </summary>
		private static ArrayList GetAllDataTableName()
		{
			ArrayList myDataTableName = new ArrayList();
			myDataTableName.Add("AV_ChartTemplates");
			myDataTableName.Add("AV_TabStyles");
			myDataTableName.Add("AV_Folders");
			myDataTableName.Add("AV_FolderContent");
			myDataTableName.Add("AV_Settings");
			myDataTableName.Add("AV_Survey_Profiles");
			myDataTableName.Add("AV_Survey_SubPopulations");
			myDataTableName.Add("AV_Survey_Variables");
			myDataTableName.Add("AV_Tasks");
			return myDataTableName;
		}
		/// <summary>
		/// Subset of the previous list whose rows also carry a SurveyId, used by the survey-scoped
		/// ReAssignData; it leaves out AV_ChartTemplates, AV_TabStyles and AV_Tasks.
		/// </summary>
		private static ArrayList GetSurveyDataTableName()
		{
			ArrayList myDataTableName = new ArrayList();
			myDataTableName.Add("AV_Folders");
			myDataTableName.Add("AV_FolderContent");
			myDataTableName.Add("AV_Settings");
			myDataTableName.Add("AV_Survey_Profiles");
			myDataTableName.Add("AV_Survey_SubPopulations");
			myDataTableName.Add("AV_Survey_Variables");
			return myDataTableName;
		}
		private bool ReAssignDataValidation(IDbObject myTargetUser)
		{
			//check same user
			if (this.Id == myTargetUser.Id)
			{
				this.MyLastException = new Exception("Cannot re-assign the data to the same user");
				return false;
			}
			//check new user is deleted
			if (myTargetUser.Id == 0 || myTargetUser.IsDeleted)
			{
				this.MyLastException = new Exception("Cannot re-assign the data to a deleted user");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds one UPDATE per table by putting the table name into {0}, e.g. "UPDATE {0} SET
		/// UserId=7 WHERE UserId=3" with AV_Folders gives "UPDATE AV_Folders SET UserId=7 WHERE
		/// UserId=3". All statements run in one transaction. Success is logged as an Operation
		/// event, and failure copies the query's exception into MyLastException.
		/// </summary>
		private bool ReAssignDataExecution(int userId, string sqlUpdateFormat, IList tableNames)
		{
			User myTargetUser = new User(userId);
			if (!this.ReAssignDataValidation(myTargetUser))
				return false;

			QueryTransaction transaction = new QueryTransaction();
			foreach (object tableName in tableNames)
			{
				transaction.Add(string.Format(sqlUpdateFormat, tableName));
			}
			Query query = QueryFactory.GetQuery();
			if (query.Execute(transaction))
			{
				TelvoVik.LogEvent.eType opType = TelvoVik.LogEvent.eType.Operation;
				string logTitle = string.Format("Re-allocate the data of user '{0}' to '{1}'", this.Name, myTargetUser.Name);
				string description = string.Format("Re-allocate the data of user '{0}' to '{1}'", this.Name, myTargetUser.Name);
				string stackTrace = "LorreLio.User.ReAssignDataExecution();";
				TelvoVik.LogEvent.AddEvent(opType, logTitle, description, stackTrace);
				return true;
			}
			this.MyLastException = query.LastException;
			return false;
		}
		public bool ReAssignData(int userId, int surveyId)
		{
			// The user ids and survey id are concatenated in as integers, leaving only {0} for
			// ReAssignDataExecution to fill.
			string sqlUpdateFormat = "UPDATE {0} SET UserId="+userId+" WHERE UserId="+this.Id+" AND SurveyId="+surveyId;
			return ReAssignDataExecution(userId, sqlUpdateFormat, GetSurveyDataTableName());
		}
		public bool ReAssignData(int userId)
		{
			string sqlUpdateFormat = "UPDATE {0} SET UserId="+userId+" WHERE UserId="+this.Id;
			return ReAssignDataExecution(userId, sqlUpdateFormat, GetAllDataTableName());
		}

		/// <summary>
		/// Loads every existing token into a Hashtable, then draws new GUID strings until one is
		/// not already taken. When no reader is obtained it returns an empty string with
		/// MyLastException set, and Save then keeps an empty token, which the next Save tries to
		/// fill again.
		/// </summary>
		private string GetNewAuthenticityToken()
		{
			string authenticityToken;
			Query query = QueryFactory.GetQuery();
			IDataReader reader = query.GetReader("SELECT AuthencityToken FROM AV_Users");
			if(reader == null)
			{
				this.MyLastException = new Exception("Cannot found the list of authenticity tokens");
				return string.Empty;
			}
			Hashtable tokens = new Hashtable();
			while(reader.Read())
			{
				if(!tokens.ContainsKey(reader["AuthencityToken"].ToString()))
					tokens.Add(reader["AuthencityToken"].ToString(), true);
			}
			reader.Close();
			
			authenticityToken = Guid.NewGuid().ToString().Replace("|", string.Empty);
			while(tokens.ContainsKey(authenticityToken))
			{
				authenticityToken = Guid.NewGuid().ToString().Replace("|", string.Empty);
			}
			return authenticityToken;
		}

        /// <summary>
        /// Same approach as GetNewAuthenticityToken, applied to the GUID column.
        /// </summary>
        private string GetNewGUID()
        {
            string guid;
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader("SELECT GUID FROM AV_Users");
            if (reader == null)
            {
                this.MyLastException = new Exception("Cannot found the list of GUID");
                return string.Empty;
            }
            Hashtable existingGUIDs = new Hashtable();
            while (reader.Read())
            {
                if (!existingGUIDs.ContainsKey(reader["GUID"].ToString()))
                    existingGUIDs.Add(reader["GUID"].ToString(), true);
            }
            reader.Close();

            guid = Guid.NewGuid().ToString().Replace("|", string.Empty);
            while (existingGUIDs.ContainsKey(guid))
            {
                guid = Guid.NewGuid().ToString().Replace("|", string.Empty);
            }
            return guid;
        }

		/// <summary>
		/// Replaces any existing token and writes the row at once through Save, so the usual
		/// CanSave checks apply.
		/// </summary>
		public void GenerateNewAuthenticityToken()
		{
			MyDbObject["AuthencityToken"].Value = GetNewAuthenticityToken();
			Save();
		}
		/// <summary>
		/// The checks run in order and stop at the first failure, each setting MyLastException. The
		/// license checks apply only to a new user (Id 0): with MaxUsers 10 and 10 non-deleted
		/// users, an insert is refused while edits to existing users still save.
		/// </summary>
		protected override bool CanSave()
		{
			MyDbObject["UserId"].IsAutoIncrement = true;
			if(IsInvalidEntry())
				return false;
			if(IsRiskOfDuplicate())
				return false;
			if(this.Id == 0)
			{
                global::MelveZo.ILicense license = global::MelveZo.LicenseFactory.GetLicense();
				if(license.GetState() != global::MelveZo.LicenseState.Valid)
				{
					this.MyLastException = new Exception("Incorrect licence information");
					return false;
				}
                if (GetUserCount() >= license.MaxUsers)
				{
					this.MyLastException = new Exception("The max allowed number of users was reached");
					return false;
				}
				// Every newly inserted user starts disabled, whatever IsDisabled was set to before
				// saving.
				this.IsDisabled = true; //new user is disabled
			}

			if(_mIsPasswordChanged)
			{
                MyDbObject["DateOfPasswordChange"].Value = DateTime.Now.ToOADate();
			}

			return true;
		}
		/// <summary>
		/// Returns true, with MyLastException set, on the first rule broken: the reserved support
		/// login, an empty login, an empty stored password, the reserved password, or no right
		/// assigned.
		/// </summary>
		private bool IsInvalidEntry()
		{
			if(MyDbObject["UserLogin"].ValueAsString == SupportLogin)
			{
				this.MyLastException = new Exception("Cannot use this login");
				return true;
			}
			if(MyDbObject["UserLogin"].ValueAsString == string.Empty)
			{
				this.MyLastException = new Exception("Cannot save the user with the empty login");
				return true;
			}
			if(MyDbObject["UserPassword"].ValueAsString == string.Empty)
			{
				this.MyLastException = new Exception("Cannot save the user with the empty password");
				return true;
			}
			// The stored column holds a hash, so the reserved password is caught by comparing it
			// with the hash of the literal "supportVersion".
			CryptographyEngine enc = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA512);
			string supportVerison = enc.Encrypt("supportVersion");
			if(MyDbObject["UserPassword"].ValueAsString == supportVerison)
			{
				this.MyLastException = new Exception("Cannot use this password");
				return true;
			}

			if (this.RightId == 0)
			{
				this.MyLastException = new Exception("Cannot save the user with empty right");
				return true;
			}

			return false;
		}
		protected override bool IsRiskOfDuplicate()
		{
			// Looks for another row (a different UserId) with the same name or the same login,
			// doubling single quotes in both values.
			string sql = "SELECT [UserId] FROM [AV_Users] WHERE ([UserName]='"+MyDbObject["UserName"].ValueAsString.Replace("'", "''")+"' OR [UserLogin]='"+MyDbObject["UserLogin"].ValueAsString.Replace("'", "''")+"') AND ([UserId]<>"+this.Id+")";
			if(IsRiskOfDuplicate(sql))
				return true;

			// The SAMAccountName check is skipped when it is empty, so any number of users may
			// leave it blank.
			if(MyDbObject["SAMAccountName"].ValueAsString != string.Empty)
			{
				sql = "SELECT [UserId] FROM [AV_Users] WHERE [SAMAccountName]='"+MyDbObject["SAMAccountName"].ValueAsString.Replace("'", "''")+"' AND [UserId]<>"+this.Id;
				if(IsRiskOfDuplicate(sql))
				{
                    MyLastException = new Exception("Risk of duplicate SAMAccountName");
					return true;
				}
			}
			return false;
		}
		protected override bool CanDelete()
		{
			if(Id == DefaultUserId)
			{
				this.MyLastException = new Exception("Cannot remove the default user");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Queues deletes for every per-user table and for AV_GroupSurveyPackages in one
		/// transaction. AV_USERS_ADMIN gets two deletes, one by UserId and one by ItemId with the
		/// user item type. The user row itself goes last through base.Remove.
		/// </summary>
		public override bool Remove()
		{
			Query query = QueryFactory.GetQuery();
			QueryTransaction myTransaction = new QueryTransaction();

			string sql = "DELETE FROM {0} WHERE UserId=" + MyDbObject.Id;

			ArrayList dataTableName = User.GetAllDataTableName();
			foreach (object name in dataTableName)
			{
				myTransaction.Add(string.Format(sql, name));
			}

			myTransaction.Add(string.Format(sql, "AV_USERS_ADMIN"));
			myTransaction.Add("DELETE FROM AV_USERS_ADMIN WHERE ItemId=" + MyDbObject.Id + " AND ItemType=" + (int)eUserAdminType.User);
			myTransaction.Add(string.Format(sql, "AV_GroupSurveyPackages"));

			query.Execute(myTransaction);

			return base.Remove();
		}
		/// <summary>
		/// CanSave must pass before the token and GUID are generated, so a rejected save leaves
		/// both columns unchanged.
		/// </summary>
		public override bool Save()
		{
			if(!this.CanSave())
				return false;
			if(AuthenticityToken == string.Empty)
				MyDbObject["AuthencityToken"].Value = GetNewAuthenticityToken();

            if (GUID == string.Empty)
                MyDbObject["GUID"].Value = GetNewGUID();

			if(!MyDbObject.Save())
			{
				this.MyLastException = MyDbObject.LastException;
				return false;
			}
			return true;
		}

        /// <summary>
        /// Loads the linked language, company, group and authorization, plus the last and default
        /// surveys only when their ids are positive. The email goes out decrypted through the Email
        /// getter.
        /// </summary>
        public string ToJSON()
        {
            global::MelveZo.ILanguage oLanguage = global::MelveZo.LanguageFactory.GetLanguage(LanguageId);
            global::LorreLio.Company company = new global::LorreLio.Company(CompanyId);
            global::LorreLio.Group group = new global::LorreLio.Group(GroupId);
            IAuthorization iAuthorizations = AuthorizationFactory.GetAuthorization(RightId);
            VelsaTix.WeldeTra.TalraRel lastSurvey = null;
            if (LastSurveyId > 0) { lastSurvey = VelsaTix.WeldeTra.SurveyFactory.GetSurvey(LastSurveyId); }
            VelsaTix.WeldeTra.TalraRel defaultSurvey = null;
            if (DefaultSurveyId > 0) { defaultSurvey = VelsaTix.WeldeTra.SurveyFactory.GetSurvey(DefaultSurveyId); }
            global::MelveZo.JSONBuilder jsb = new global::MelveZo.JSONBuilder();
            jsb.OpenObject();

            jsb.Append("guid",      GUID);
            jsb.Append("name",      Name);
            jsb.Append("login",     Login);

            jsb.Append(eJSONUser.Email,             Email);
            jsb.Append(eJSONUser.Company,           company.Name);
            jsb.Append(eJSONUser.Group,             group.Name);
            if (oLanguage != null) { jsb.Append(eJSONUser.Language, oLanguage.TwoISOLetter); }

            // The last survey's name is written only when that survey exists and is not deleted.
            if (lastSurvey != null && !lastSurvey.IsDeleted) { jsb.Append(eJSONUser.LastSurvey,      lastSurvey.Name); }
            // The default survey id is written when its survey is live or when the id is zero or
            // less. For example, id 0 gives "defaultSurvey":0, while id 12 pointing to a deleted
            // survey leaves the key out.
            if ((defaultSurvey != null && !defaultSurvey.IsDeleted) || DefaultSurveyId <= 0) { jsb.Append(eJSONUser.DefaultSurvey,  DefaultSurveyId); }

            // A user who never connected is reported with DateTime.MinValue converted to an ISO
            // date.
            DateTime lastConnection = DateTime.MinValue;
            if (DateOfLastConnexion > 0)
            {
                lastConnection = DateTime.FromOADate(DateOfLastConnexion);
            }
            jsb.Append(eJSONUser.LastConnection, global::MelveZo.Converter.ToISODate(lastConnection));

            if (UIPreferences != "") { jsb.Append(eJSONUser.UIPreferences, UIPreferences, false); }
            if (iAuthorizations.Definition != "") { jsb.Append(eJSONUser.Authorizations, iAuthorizations.Definition, false); }

            jsb.CloseObject();
            return jsb.ToString();
        }
	}
}
