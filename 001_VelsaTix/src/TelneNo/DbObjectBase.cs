using System;
using System.Data;

using MelveZo;
using LorreLio;

namespace TelneNo
{
	/// <summary>
	/// Database object base class
	/// </summary>
	[Serializable]
	public abstract class DbObjectBase: IDbObject, IExceptionnable, IMD5
	{
		/// <summary>
		/// Default ending ID fof temporary object
		/// </summary>
		public const int FIRST_TEMP_ID = -10000;

		/// <summary>
		/// Temporary ids run from FIRST_TEMP_ID down to this bound. The counter is shared by every
		/// instance and every table in the process.
		/// </summary>
		private const int LAST_TEMP_ID = -100000;
		/// <summary>
		/// Last ID for temporary object
		/// </summary>
		private static int s_lastTemporaryId = -10000;

		/// <summary>
		/// Get a new ID for temporary object
		/// </summary>
		/// <returns></returns>
		private static int GetNewTemporaryId()
		{
			// The counter is decremented before it is returned, so the first id handed out is
			// -10001. When it drops below -100000 it wraps to -10000, which is then returned
			// itself. The cycle therefore yields -10001 to -100000 and then -10000, which is 90001
			// distinct values before any repeat.
			s_lastTemporaryId --;
			if (s_lastTemporaryId < LAST_TEMP_ID)
			{
				s_lastTemporaryId = FIRST_TEMP_ID;
			}

			return s_lastTemporaryId;
		}

		/// <summary>
		/// Protected constructor to avoid direct instantiate from outside
		/// </summary>
		protected DbObjectBase()
		{
		}

        /// <summary>
        /// Type name app objects such as UserGroup, Right, Contact...
        /// </summary>
        protected string ObjectTypeName = string.Empty;

        /// <summary>
        /// PermissionKey defined base on LorreLio.AuthKeys
        /// </summary>
        protected string PermissionKey = string.Empty;

		/// <summary>
		/// Our database object implemented by a composite object
		/// </summary>
		protected DbObjectComposite m_MyDbObject;

		/// <summary>
		/// Last exception
		/// </summary>
		protected Exception m_MyLastException;

		/// <summary>
		/// The same database object and last exception, under the names that the sharing and
		/// authorization classes use
		/// </summary>
		protected DbObjectComposite MyDbObject { get { return m_MyDbObject; } set { m_MyDbObject = value; } }
		protected Exception MyLastException { get { return m_MyLastException; } set { m_MyLastException = value; } }

		/// <summary>
		/// Temporary init function for parent
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="FieldId"></param>
		/// <param name="FieldName"></param>
		protected void Init(string TableName, string FieldId, string FieldName)
		{
			m_MyDbObject = new DbObjectComposite(TableName, FieldId, FieldName);
		}

		/// <summary>
		/// Initialize the object with the table name, field id and field name and a existing id
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="FieldId"></param>
		/// <param name="FieldName"></param>
		/// <param name="Id"></param>
		protected void Init(string TableName, string FieldId, string FieldName, int Id)
		{
			// The test uses <= rather than <, so -10000 also counts as temporary. This matches the
			// value produced by the wrap in GetNewTemporaryId. On this path FieldId and FieldName
			// are not used, because the composite comes from the stored file.
			if (Id <= FIRST_TEMP_ID)
			{
				LoadTemporary(TableName, Id);
			}
			else
			{
				m_MyDbObject = new DbObjectComposite(TableName, FieldId, FieldName, Id);
			}
		}

		/// <summary>
		/// Prep for recursive construction
		/// </summary>
		/// <param name="DbObject"></param>
		protected void Init(DbObjectComposite DbObject)
		{
			m_MyDbObject = DbObject;
		}

		/// <summary>
		/// Initilize objet with connection string and a new object
		/// </summary>
		/// <param name="ConnectionString"></param>
		/// <param name="TableName"></param>
		/// <param name="FieldId"></param>
		/// <param name="FieldName"></param>
		protected void Init(string ConnectionString, string TableName, string FieldId, string FieldName)
		{
			m_MyDbObject = new DbObjectComposite(ConnectionString, TableName, FieldId, FieldName);
		}

		/// <summary>
		/// Initialize object with connection string and a existing object id
		/// </summary>
		/// <param name="ConnectionString"></param>
		/// <param name="TableName"></param>
		/// <param name="FieldId"></param>
		/// <param name="FieldName"></param>
		/// <param name="Id"></param>
		protected void Init(string ConnectionString, string TableName, string FieldId, string FieldName, int Id)
		{
			m_MyDbObject = new DbObjectComposite(ConnectionString, TableName, FieldId, FieldName, Id);
		}

		/// <summary>
		/// Load an object stored in temporary folder
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="Id"></param>
		protected virtual void LoadTemporary(string TableName, int Id)
		{
			ISerializer<DbObjectComposite> mySerializer = new DbSerializer();
			// The name is temp directory + "\" + table + id + ".bin", for example table Contact
			// and id -10001 give "Contact-10001.bin". SaveTemporary and DeleteTemporary build the
			// same pattern, so all three must change together.
			string FileName = AppContext.GetTempDirectory() + @"\" + TableName + Id.ToString() + ".bin";

			// A missing file throws nothing. Only LastException is set and m_MyDbObject keeps its
			// previous value, so callers must check LastException after Init.
			if (!System.IO.File.Exists(FileName))
			{
				m_MyLastException = new Exception("Cannot found the temporary base object from table '" + TableName + "' and id '" + Id);
				return;
			}

			DbObjectComposite New = mySerializer.Deserialize(FileName);
			// The deserialized composite replaces the current one whole, including its table and
			// field names.
			Init(New);
		}

		/// <summary>
		/// Save the object to the temporary file
		/// </summary>
		/// <returns></returns>
		protected virtual bool SaveTemporary()
		{
			// Id 0 marks an object that has never been saved. Only then are a temporary id, an
			// owner and a creation date assigned.
			if (Id == 0)
			{
				//	A new required auto increment id, skipping those whose file is still on disk
				int NewId;
				// Ids whose file still exists are skipped. After the counter wraps, this keeps an
				// older temporary object from being overwritten. The path here must match the one
				// built below.
				do
					NewId = GetNewTemporaryId();
				while (System.IO.File.Exists(AppContext.GetTempDirectory() + @"\" + m_MyDbObject.TableName + NewId.ToString() + ".bin"));
				// The file name and the virtual collection key below both read Id, so they depend
				// on the id written here.
				m_MyDbObject[m_MyDbObject.FieldId].Value = NewId;
				m_MyDbObject["UserId"].Value = AppContext.GetUserId();
                m_MyDbObject["CreationDate"].Value = DateTime.Now.ToOADate();
			}
			// This also runs for objects that already have an id, so a stored object with no owner
			// gets the current user.
			if (m_MyDbObject["UserId"].ValueAsInt == 0)
			{
				//	Specify the user if not yet set
				m_MyDbObject["UserId"].Value = AppContext.GetUserId();
			}

			m_MyDbObject["UpdatedBy"].Value = AppContext.GetUserId();
            m_MyDbObject["UpdateDate"].Value = DateTime.Now.ToOADate();

			//	create the new file name with ID
			string FileName = AppContext.GetTempDirectory() + @"\" + m_MyDbObject.TableName + Id.ToString() + ".bin";

			//	Save the temporary file
			ISerializer<DbObjectComposite> mySerializer = new DbSerializer();
			// On failure nothing is added to the virtual collection, and the serializer's error
			// becomes LastException.
			if (!mySerializer.Serialize(m_MyDbObject, FileName))
			{
				m_MyLastException = mySerializer.LastException;
				return false;
			}
			
			//	Save into temporary collection for virtual object
			IVirtualObjectCollection Collection = VirtualObjectFactory.GetCollection(m_MyDbObject.TableName);

			// The virtual collection is keyed by the id as a string. One entry per temporary
			// object is kept, added on the first save and updated on later ones.
			IVirtualObject Teest = Collection.GetFromUniqueIdentifier(this.Id.ToString());
			int surveyId = 0;

			// Tables without a SurveyId field register the object under survey 0.
			if(m_MyDbObject.ContainsField("SurveyId"))
			{
				surveyId = m_MyDbObject["SurveyId"].ValueAsInt;
			}

			if(Teest == null)
			{
				Collection.Add(VirtualObjectFactory.GetObject(
					this.Id,
					this.Name,	
					surveyId)
				);
			}
			else
			{
				Teest.Name = this.Name;
				Teest.SurveyId = surveyId;

				Collection.Update(Teest);
			}

			// By this point the file is already written. A false result here means only the
			// collection could not be saved.
			return VirtualObjectFactory.Save(Collection);
		}

		/// <summary>
		/// Delete a temporary file
		/// </summary>
		/// <returns></returns>
		protected virtual bool DeleteTemporary()
		{
			// The collection entry is removed before the file. The result of saving the collection
			// is not checked.
			IVirtualObjectCollection Collection = VirtualObjectFactory.GetCollection(m_MyDbObject.TableName);

			IVirtualObject objectToDelete = Collection.GetFromUniqueIdentifier(this.Id.ToString());

			if(objectToDelete != null)
			{
				Collection.Remove(objectToDelete);

				VirtualObjectFactory.Save(Collection);
			}
			
	
			string FileName = AppContext.GetTempDirectory() + @"\" + m_MyDbObject.TableName + Id.ToString() + ".bin";

			if (System.IO.File.Exists(FileName))
			{
				// Errors while deleting the file are ignored, and the method returns true whether
				// or not the entry or the file existed.
				try
				{
					System.IO.File.Delete(FileName);
				}
				catch
				{
				}
			}

			return true;
		}

        /// <summary>
        /// Check whether have permission to share or reshare an item
        /// </summary>
        /// <param name="surveyId">In which case we retrieve the permission.</param>
        /// <param name="searchGlobally">Set to true means find best permission globally</param>
        /// <returns>true if user can share this item, otherwise return false and set its last exception.</returns>
        protected virtual bool CanShareSharingItem(int surveyId, bool searchGlobally = false)
        {
            // The reshare level must be at least 1. Edit needs a level of 2 and delete needs 3,
            // all compared as plain ints.
            if (GetResharingPermission(surveyId, searchGlobally) >= 1)
            {
                return true;
            }
            m_MyLastException = new Exception("No enough permissions to share this item");
            return false;
        }

        /// <summary>
        /// Check whether have permission to edit this item
        /// </summary>
        /// <param name="surveyId">In which case we retrieve the permission.</param>
        /// <param name="searchGlobally">Set to true means find best permission globally</param>
        /// <returns>true if user can edit this item, otherwise return false and set its last exception.</returns>
        protected virtual bool CanEditSharingItem(int surveyId, bool searchGlobally = false)
        {
            if (GetPermission(surveyId, searchGlobally) >= 2)
            {
                return true;
            }
            m_MyLastException = new Exception("No enough permissions to save this item");
            return false;
        }

        /// <summary>
        /// Check whether have permission to edit this item
        /// </summary>
        /// <param name="surveyId">In which case we retrieve the permission.</param>
        /// <param name="searchGlobally">Set to true means find best permission globally</param>
        /// <returns>true if user can delete this item, otherwise return false and set its last exception.</returns>
        protected virtual bool CanDeleteSharingItem(int surveyId, bool searchGlobally = false)
        {
            if (GetPermission(surveyId, searchGlobally) >= 3)
            {
                return true;
            }
            m_MyLastException = new Exception("No enough permissions to delete this item");
            return false;
        }

        /// <summary>
        /// Get permissions of an item for user who is specified by MelveZo.AppContext.GetUser()
        /// </summary>
        /// <param name="surveyId">In which case we retrieve the permission. Zero means in all surveys.</param>
        /// <param name="searchGlobally">Set to true means find best permission globally</param>
        /// <returns>Return LorreLio.Level, if found nothing, return LorreLio.Level.Inaccessible (0). </returns>
        protected virtual int GetPermission(int surveyId, bool searchGlobally = false)
        {
            // Every failure path sets LastException and returns Inaccessible (0), so the Can...
            // checks turn it into false.
            if (ObjectTypeName == "")
            {
                m_MyLastException = new Exception("Object type is not specified for the object associated with " + m_MyDbObject.TableName);
                return (int) LorreLio.Level.Inaccessible;
            }

            LorreLio.User user = AppContext.GetUser();
            if (user == null)
            {
                m_MyLastException = new Exception("Could not found the current user");
                return (int)LorreLio.Level.Inaccessible;
            }

            // Check corresponding item access permission first from user's authorization
            if (PermissionKey != "")
            {
                LorreLio.IAuthorization authorization = LorreLio.AuthorizationFactory.GetAuthorization(user.RightId);
                int permission = authorization.GetPermission(PermissionKey);
                if (permission == 0) //Inaccessible
                {
                    m_MyLastException = new Exception("Access denied");
                    return (int)LorreLio.Level.Inaccessible;
                }
                // Creating an item requires at least level 2 on the permission key. For example, a
                // user with level 1 can view shared items but cannot create a new one.
                if (Id == 0 && permission < 2) // New item, and user does not have the right to access the item
                {
                    m_MyLastException = new Exception("You're not authorized to create this item");
                    return (int)LorreLio.Level.Inaccessible;
                }
            }

            // Whether create by this user already
            if (Id == 0 || CreatedBy == user.Id)
            {
                return (int)LorreLio.Level.Administration;
            }

            // Determine from sharing
            return LorreLio.UserSharingFactory.GetPermission(ObjectTypeName, Id, user, surveyId, searchGlobally);
        }

        /// <summary>
        /// Get permissions of an item for user who is specified by MelveZo.AppContext.GetUser()
        /// </summary>
        /// <param name="surveyId">In which case we retrieve the permission. Zero means in all surveys.</param>
        /// <param name="searchGlobally">Set to true means find best permission globally</param>
        /// <returns>Return LorreLio.ResharingLevel, if found nothing, return LorreLio.ResharingLevel.No (0). </returns>
        protected virtual int GetResharingPermission(int surveyId, bool searchGlobally = false)
        {
            if (ObjectTypeName == "")
            {
                m_MyLastException = new Exception("Object type is not specified for the object associated with " + m_MyDbObject.TableName);
                return (int)LorreLio.ResharingLevel.No;
            }

            LorreLio.User user = AppContext.GetUser();
            if (user == null)
            {
                m_MyLastException = new Exception("Could not found the current user");
                return (int)LorreLio.ResharingLevel.No;
            }

            // Whether create by this user already
            if (Id == 0 || CreatedBy == user.Id)
            {
                return (int)LorreLio.ResharingLevel.Allowed;
            }

            // Determine from sharing
            return LorreLio.UserSharingFactory.GetResharePermission(ObjectTypeName, Id, user, surveyId, searchGlobally);
        }

        /// <summary>
        /// Gets sharings of this item
        /// </summary>
        /// <param name="surveyId">Which survey we want to view sharing.</param>
        /// <param name="searchGlobally">Optional boolean value, true means search resharing permission globally.</param>
        /// <returns>Empty collection when error happened, please check LastException property for detail.</returns>
        protected virtual LorreLio.IUserSharingCollection GetSharings(int surveyId, bool searchGlobally = false)
        {
            // Errors return an empty collection rather than null, so callers can always iterate
            // the result.
            if (ObjectTypeName == "")
            {
                m_MyLastException = new Exception("Object type is not specified for the object associated with " + m_MyDbObject.TableName);
                return LorreLio.UserSharingFactory.GetCollection();
            }
            if (Id == 0)
            {
                m_MyLastException = new Exception("Could not found sharing of the non-existing object, please save the object first.");
                return LorreLio.UserSharingFactory.GetCollection();
            }
            LorreLio.IUserSharingCollection coll = LorreLio.UserSharingFactory.GetCollection(ObjectTypeName, Id, surveyId, searchGlobally);

            // Add the creator always
            LorreLio.IUserSharing creatorSharing = LorreLio.UserSharingFactory.GetUserSharing();
            creatorSharing.ContactType = (int)LorreLio.ContactType.User;
            creatorSharing.ContactId = CreatedBy;
            creatorSharing.SurveyId = surveyId;
            creatorSharing.Permission = (int)LorreLio.Level.Administration;
            creatorSharing.ResharingPermission = (int)LorreLio.ResharingLevel.Allowed;
            creatorSharing.ObjectId = Id;
            creatorSharing.ObjectType = ObjectTypeName;
            coll.Insert(0, creatorSharing);

            return coll;
        }

        /// <summary>
        /// Save all sharings
        /// </summary>
        /// <param name="collection">Sharing to save.</param>
        /// <param name="surveyId">Which survey we want to save the item property under. zero means we handle some special case, we will overwrite this property to -1.</param>
        /// <param name="searchGlobally">Optional boolean value, true means search resharing permission globally.</param>
        /// <returns>Return false when the current user does not have enough permission, otherwise, return true.</returns>
        protected virtual bool SaveSharing(LorreLio.IUserSharingBaseCollection collection, int surveyId, bool searchGlobally = false)
        {
            // The reshare check comes first. For a new item (Id 0) GetResharingPermission returns
            // Allowed, so the Id check below still rejects it.
            if (!CanShareSharingItem(surveyId, searchGlobally)) // Check Reshare permission
            {
                return false;
            }
            if (ObjectTypeName == "")
            {
                m_MyLastException = new Exception("Object type is not specified for the object associated with " + m_MyDbObject.TableName);
                return false;
            }
            if (Id == 0)
            {
                m_MyLastException = new Exception("Could not share non-existing object, please save the object first.");
                return false;
            }
            // Existing sharings are loaded once and matched by contact, so each incoming entry
            // updates its stored row instead of adding a second one.
            LorreLio.IUserSharingCollection sharings = LorreLio.UserSharingFactory.GetCollection(ObjectTypeName, Id, surveyId, searchGlobally);
            LorreLio.IUserSharing sharing;
            foreach (LorreLio.IUserSharingBase sharingBase in collection)
            {
                // The creator's entry is skipped, so the creator row added by GetSharings is never
                // written as a real sharing.
                if (sharingBase.ContactType == (int)ContactType.User && sharingBase.ContactId == CreatedBy)
                {
                    continue;
                }
                // With create set, this never returns null. A new sharing is not inserted into the
                // loaded collection.
                sharing = FindSharing(sharings, sharingBase, surveyId, true);
                sharing.Permission = sharingBase.Permission;
                sharing.ResharingPermission = sharingBase.ResharingPermission;
                sharing.Save();
            }
            return true;
        }

        /// <summary>
        /// Delete all sharings
        /// </summary>
        /// <param name="collection">Sharing to delete.</param>
        /// <param name="surveyId">Which survey we want to delete the item property under. zero means in all surveys.</param>
        /// <param name="searchGlobally">Optional boolean value, true means search resharing permission globally.</param>
        /// <returns>Return false when the current user does not have enough permission, otherwise, return true.</returns>
        protected virtual bool DeleteSharing(LorreLio.IUserSharingBaseCollection collection, int surveyId, bool searchGlobally = false)
        {
            if (!CanShareSharingItem(surveyId, searchGlobally)) // Check Reshare permission
            {
                return false;
            }
            if (ObjectTypeName == "")
            {
                m_MyLastException = new Exception("Object type is not specified for the object associated with " + m_MyDbObject.TableName);
                return false;
            }
            // An unsaved object has no stored sharings, so there is nothing to delete and this
            // counts as success.
            if (Id == 0)
            { // Do nothing
                return true;
            }
            LorreLio.IUserSharingCollection sharings = LorreLio.UserSharingFactory.GetCollection(ObjectTypeName, Id, surveyId, searchGlobally);
            LorreLio.IUserSharing sharing;
            foreach (LorreLio.IUserSharingBase sharingBase in collection)
            {
                if (sharingBase.ContactType == (int)ContactType.User && sharingBase.ContactId == CreatedBy)
                {
                    continue;
                }
                // Without create, contacts that have no stored sharing return null and are
                // skipped.
                sharing = FindSharing(sharings, sharingBase, surveyId, false);
                if (sharing != null)
                {
                    sharing.Delete();
                }
            }
            return true;
        }

        /// <summary>
        /// Find sharing from collection, if not yet existed and anyway to create it, creates it and add to collection
        /// </summary>
        /// <param name="collection">Coll to find or add new sharing</param>
        /// <param name="sharingBase">sharingBase which defines sharing type and sharing user ID</param>
        /// <param name="surveyId">In which survey</param>
        /// <param name="createWhenNotExist">Create new sharing when it does not exist within the collection</param>
        /// <returns>A existing sharing with null assigned permissions. </returns>
        private LorreLio.IUserSharing FindSharing(LorreLio.IUserSharingCollection collection, LorreLio.IUserSharingBase sharingBase, int surveyId, bool createWhenNotExist = false)
        {
            foreach (LorreLio.IUserSharing sharing in collection)
            {
                // A match needs both contact type and contact id. Survey id is not compared, so
                // the match relies on the collection being loaded for the survey being saved.
                if (sharing.ContactType == sharingBase.ContactType && sharing.ContactId == sharingBase.ContactId)
                {
                    return sharing;
                }
            }
            if (!createWhenNotExist)
            {
                return null;
            }
            LorreLio.IUserSharing newSharing = LorreLio.UserSharingFactory.GetUserSharing();
            newSharing.ObjectType = ObjectTypeName;
            newSharing.ObjectId = Id;
            newSharing.ContactType = sharingBase.ContactType;
            newSharing.ContactId = sharingBase.ContactId;
            newSharing.SurveyId = surveyId;
            return newSharing;
        }

        /// <summary>
        /// Can we delete this object ?
        /// In derived class, override this function and
        /// return false in following and save corresponding exception to m_MyLastException, case:
        ///	Exceptions may be one or more of following reasons:
        ///		A: When already deleted by the current user
        ///		B: When the current user don't have enough right
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanDelete()
        {
            return true;
        }

        /// <summary>
        /// Can we save this object ?
        /// In derived class, override this function and
        /// return false in following and save corresponding exception to m_MyLastException, case:
        ///	Exceptions may be one or more of following reasons:
        ///		A: The name is already used
        ///		B: When the user don't not have enough rights
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanSave()
        {
            return true;
        }

        /// <summary>
        /// Can we restore this object ?
        /// In derived class, override this function and
        /// return false in following and save corresponding exception to m_MyLastException, case:
        ///	Exceptions may be one or more of following reasons:
        ///		A: When the user don't not have enough rights
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanRestore()
        {
            return true;
        }

        /// <summary>
        /// Check if there would be a risk of duplicate naame
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsRiskOfDuplicate()
        {
            // Only non-deleted rows of the same user with the same name count, and the object's
            // own row is excluded by id. For a new object the filter is "<>0". The name passes
            // through Query.FormatString before it is quoted.
            string SqlQuery = "SELECT [" + m_MyDbObject.FieldId + "] FROM [" + m_MyDbObject.TableName + "]" 
                + @" WHERE [" + m_MyDbObject.FieldName + "]='" + Query.FormatString(this.Name) + @"'" 
                + @" AND [" + m_MyDbObject.FieldId + "]<>" + this.Id + @""
                + @" AND [UserId]=" + AppContext.GetUserId() 
                + @" AND [isDeleted]=0";
            return IsRiskOfDuplicate(SqlQuery);
        }

        /// <summary>
        /// Check if there would be a risk of duplicate naame
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsRiskOfDuplicate(int SurveyId)
        {
            string SqlQuery = "SELECT [" + m_MyDbObject.FieldId + "] FROM [" + m_MyDbObject.TableName + "]" 
                + @" WHERE [" + m_MyDbObject.FieldName + "]='" + Query.FormatString(this.Name) + @"'"
                + @" AND [" + m_MyDbObject.FieldId + "]<>" + this.Id + @""
                + @" AND [UserId]=" + (this.CreatedBy != 0 ? this.CreatedBy : AppContext.GetUserId()) 
                + @" AND [SurveyId]=" + SurveyId
                + @" AND [isDeleted]=0";
            return IsRiskOfDuplicate(SqlQuery);
        }

        /// <summary>
        /// Check if there would be a risk of duplicate naame
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsRiskOfDuplicate(string SQLQuery)
        {
            Query MyQuery = QueryFactory.GetQuery();
            IDataReader Reader = MyQuery.GetReader(SQLQuery);
            // A failed query counts as a risk, so a save guarded by this check is refused rather
            // than allowed.
            if (Reader == null)
            {
                m_MyLastException = MyQuery.LastException;
                return true;
            }
            bool Risk = Reader.Read();
            Reader.Close();
            if (Risk)
            {
                m_MyLastException = new Exception("Risk of duplicate name");
            }
            return Risk;
        }

        /// <summary>
        /// Can we create this object, is the user has reached his maximum of rights
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsMaxRecordReached(string RightItem)
        {
            // Grouping with HAVING yields at most one row, the count for this user's non-deleted
            // rows. When the user has none, no row comes back.
            string SQLQuery = "SELECT Count([" + m_MyDbObject.FieldId + "]) AS CountOfObject" 
                + @" FROM [" + m_MyDbObject.TableName + "]" 
                + @" GROUP BY [UserId],[isDeleted]" 
                + @" HAVING [UserId]=" + (this.CreatedBy != 0 ? this.CreatedBy : AppContext.GetUserId()) 
                + @" AND [isDeleted]=0";	
            return IsMaxRecordReached(SQLQuery, RightItem);
        }

        /// <summary>
        /// Can we create this object, is the user has reached his maximum of rights
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsMaxRecordReached(string RightItem, int SurveyId)
        {
            string SQLQuery = "SELECT Count([" + m_MyDbObject.FieldId + "]) AS CountOfObject" 
                + @" FROM [" + m_MyDbObject.TableName + "]" 
                + @" GROUP BY [SurveyId],[UserId],[isDeleted]" 
                + @" HAVING [SurveyId]=" + SurveyId
                + @" AND [UserId]=" + (this.CreatedBy != 0 ? this.CreatedBy : AppContext.GetUserId()) 
                + @" AND [isDeleted]=0";	
            return IsMaxRecordReached(SQLQuery, RightItem);
        }

        /// <summary>
        /// Can we create this object, is the user has reached his maximum of rights
        /// </summary>
        /// <returns></returns>
        protected bool IsMaxRecordReached(string SQLQuery, string RightItem)
        {
            // The limit applies only to new objects. Saving an existing one never counts against
            // it.
            if (this.Id != 0)
            {
                return false;
            }

            Right MyRight = null;

            // Recuperation du room pour le Crea d'un user
            if (this.CreatedBy != 0)
            {
                User MyUser = new User(this.CreatedBy);
                MyRight = new Right(MyUser.RightId);
            }
            else
            {
                MyRight = AppContext.GetRight();
            }

            // Don't check for administrators
            if (MyRight.Id == 1)
            {
                return false;
            }

            Query MyQuery = QueryFactory.GetQuery();
            IDataReader Reader = MyQuery.GetReader(SQLQuery);
            // A failed query counts as the limit being reached, which blocks creation.
            if (Reader == null)
            {
                m_MyLastException = MyQuery.LastException;
                return true;
            }
            int Records = 0;
            // No row means the user has no items yet, so the count stays 0.
            if (Reader.Read())
            {
                Records = (int)Reader["CountOfObject"];
            }
            Reader.Close();

            // Limite max sur ces objets
            int Max = (int)MyRight.Analyse[RightItem].MaxUnits;
            // The limit is reached at equality. For example, MaxUnits 5 with 5 existing items
            // refuses a sixth.
            if (Records >= Max)
            {
                m_MyLastException = new Exception("The maximum number of items allowed has been reached");
                return true;
            }
            return false;
        }

		/// <summary>
		/// Read only ID
		/// </summary>
		public virtual int Id { get { return m_MyDbObject.Id; } }

		/// <summary>
		/// Getter/Setter of the name
		/// </summary>
		public virtual string Name
		{
			get { return m_MyDbObject.Name; }
			set { m_MyDbObject.Name = value; }
		}

        /// <summary>
        /// Getter/Setter of the ApplyTo
        /// </summary>
        public virtual int ApplyTo
        {
            get { return m_MyDbObject.ApplyTo; }
            set { m_MyDbObject.ApplyTo = value; }
        }

		/// <summary>
		/// Getter/Setter of the CreatedBy ID
		/// </summary>
		public virtual int CreatedBy { get { return m_MyDbObject.CreatedBy; } }

		/// <summary>
		/// Getter/Setter of the creation date
		/// </summary>
		public virtual double CreationDate { get { return m_MyDbObject.CreationDate; } }

		/// <summary>
		/// Getter/Setter of the last update ID
		/// </summary>
		public virtual int UpdatedBy { get { return m_MyDbObject.UpdatedBy; } }

		/// <summary>
		/// Getter/Setter of the update date
		/// </summary>
		public virtual double UpdateDate { get { return m_MyDbObject.UpdateDate; } }

		/// <summary>
		/// Gets the state of the object: is deleted or not
		/// </summary>
		public virtual bool IsDeleted { get { return m_MyDbObject.IsDeleted; } }

		/// <summary>
		/// Gets who was at the origine of deletion
		/// </summary>
		public virtual int DeletedBy { get { return m_MyDbObject.DeletedBy; } }

		/// <summary>
		/// Gets the deletion date
		/// </summary>
		public virtual double DeletionDate { get { return m_MyDbObject.DeletionDate; } }

		/// <summary>
		/// Gets the last exception
		/// </summary>
		public virtual System.Exception LastException
		{
			get { return m_MyLastException; }
		}

		/// <summary>
		/// Save a database object in the persistent layer
		/// </summary>
		/// <returns></returns>
		public virtual bool Save()
		{
			if (!CanSave())
			{
				return false;
			}

			// The owner stored in the record decides the mode when set; otherwise the current user
			// does. Delete uses only the current user.
			LorreLio.User MyUser = (m_MyDbObject["UserId"].ValueAsInt != 0)? new User(m_MyDbObject["UserId"].ValueAsInt) : AppContext.GetUser();

			// Virtual users and temporary ids are kept only in temp files and the virtual
			// collection. The database is never touched on this path.
			if ( MyUser.IsVirtual || (Id <= FIRST_TEMP_ID)) //Dirty fix for new object / question created in virtual mode
			{
				return SaveTemporary();
			}

			if (!m_MyDbObject.Save())
			{
				m_MyLastException = m_MyDbObject.LastException;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Deletes a database object from the persistent layer
		/// </summary>
		/// <returns></returns>
		public virtual bool Delete()
		{
			if (!CanDelete())
			{
				return false;
			}

			LorreLio.User MyUser = AppContext.GetUser();

			// The mode is decided by the current user here, not by the record's owner as in Save.
			if ( MyUser.IsVirtual ||(Id <= FIRST_TEMP_ID))  //Dirty fix for new object / question created in virtual mode
			{
				return DeleteTemporary();
			}

			if (!m_MyDbObject.Delete())
			{
				m_MyLastException = m_MyDbObject.LastException;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Removes a database object from the persistent layer
		/// Note: the object is deleted, despite it is used or not
		/// </summary>
		/// <returns></returns>
		public virtual bool Remove()
		{
			// Unlike Delete, this runs no CanDelete check and has no temporary-file branch.
			// LastException is not copied from the composite.
			return m_MyDbObject.Remove();
		}

		/// <summary>
		/// Restore a database object from the persistent layer
		/// </summary>
		/// <returns></returns>
		public virtual bool Restore()
		{
			if (!CanRestore())
			{
				return false;
			}

			// There is no temporary branch here, so restore always goes to the composite.
			if (!m_MyDbObject.Restore())
			{
				m_MyLastException = m_MyDbObject.LastException;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get the global MD5 key of the object
		/// </summary>
		/// <returns></returns>
		public virtual string GetMD5()
		{
			return m_MyDbObject.GetMD5();
		}

		/// <summary>
		/// A database manager for temporary object
		/// </summary>
		private class DbSerializer : SerializerBase<DbObjectComposite>
		{
			/// <summary>
			/// Default constructor
			/// </summary>
			public DbSerializer()
			{
			}
		}
	}
}
