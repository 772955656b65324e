// ReSharper disable once CheckNamespace
namespace VelsaTix.TelneNo
{
	using System.IO;
	using System;
	using AppContext = VelsaTix.MelveZo.AppContext;

	/// <summary>
	/// Every IDbObject member reads through MyDbObject, so one of the Init overloads must run
	/// before any member is used.
	/// </summary>
	[Serializable]
	/// <summary>
	/// Base class for all database object
	/// </summary>
	public abstract class DbObjectBase : IDbObject, global::MelveZo.IExceptionnable, global::MelveZo.IMD5
	{
		protected DbObjectComposite MyDbObject;
		#region Temporary Vista objec & Object sharing

		/// <summary>
		/// When left empty, GetPermission and GetResharingPermission return 0, GetSharings returns
		/// an empty collection, and SaveSharing and DeleteSharing fail.
		/// </summary>
		protected string ObjectTypeName = string.Empty;
		/// <summary>
		/// When left empty, GetPermission skips the right-based check and goes straight to the
		/// owner and sharing checks.
		/// </summary>
		protected string PermissionKey = string.Empty;
		/// <summary>
		/// Static, so the counter is shared by every subclass and table in the process, and it
		/// restarts at FirstTempId with each new process.
		/// </summary>
		private static int _sLastTemporaryId = FirstTempId;

		/// <summary>
		/// Ids at or below this value are temporary: Init, Save and Delete route them to files in
		/// the temp directory instead of the database.
		/// </summary>
		public const int FirstTempId = -10000;
		private const int LastTempId = -100000;

		/// <summary>
		/// Get an unique temporary id of the new assumed database object
		/// </summary>
		private static int GetNewTemporaryId()
		{
			// The counter is decremented before it is returned. Starting at -10000, the first call
			// returns -10001. Once it passes -100000, it restarts and that call returns -10000
			// itself, which is still a temporary id.
			_sLastTemporaryId--;
			if (_sLastTemporaryId < LastTempId)
			{
				_sLastTemporaryId = FirstTempId;
			}
            
			return _sLastTemporaryId;
		}

		/// <summary>
		/// Initialize a new database object
		/// </summary>
		/// <param name="tableName">Name of table in thedatabase</param>
		/// <param name="fieldId">Name of the id field in thedatabase</param>
		/// <param name="fieldName">Name of the name field in the database</param>
		protected void Init(string tableName, string fieldId, string fieldName)
		{
			MyDbObject = new DbObjectComposite(tableName, fieldId, fieldName);
		}

		/// <summary>
		/// Initialize a new database object
		/// </summary>
		/// <param name="tableName">Name of table in thedatabase</param>
		/// <param name="fieldId">Name of the id field in thedatabase</param>
		/// <param name="fieldName">Name of the name field in the database</param>
		/// <param name="id">Id of the database object</param>
		protected void Init(string tableName, string fieldId, string fieldName, int id)
		{
			// If the temp file is missing, LoadTemporary leaves MyDbObject as it was and only
			// records the error in MyLastException.
			if (id <= FirstTempId)
			{
				LoadTemporary(tableName, id);
			}
			else
			{
				MyDbObject = new DbObjectComposite(tableName, fieldId, fieldName, id);
			}
		}

		/// <summary>
		/// Initize a database object from a database object composite
		/// </summary>
		/// <param name="dbObject">Database object</param>
		protected void Init(DbObjectComposite dbObject)
		{
			MyDbObject = dbObject;
		}

		protected void Init(string connectionString, string tableName, string fieldId, string fieldName)
		{
			MyDbObject = new DbObjectComposite(connectionString, tableName, fieldId, fieldName);
		}

		protected void Init(string connectionString, string tableName, string fieldId, string fieldName, int id)
		{
			MyDbObject = new DbObjectComposite(connectionString, tableName, fieldId, fieldName, id);
		}

		/// <summary>
		/// Adds nothing to the base serializer; it exists to fix T to DbObjectComposite so the
		/// whole composite is binary-formatted.
		/// </summary>
		class DbSerializer : global::MelveZo.SerializerBase<DbObjectComposite>
		{
		}

		/// <summary>
		/// Load temporary database object
		/// </summary>
		/// <param name="tableName">Name of the table in the database</param>
		/// <param name="id">Id of the temporrary database object</param>
		protected virtual void LoadTemporary(string tableName, int id)
		{
			var ser = new DbSerializer();
            
			// The path is built the same way in SaveTemporary and DeleteTemporary, so any change
			// must be made in all three. For table "Question" and id -10001 the file is
			// "Question-10001.bin". Invariant culture keeps the digits and minus sign independent
			// of the user's culture.
			string tmpFileName = AppContext.GetTempDirectory() + "\\" + tableName + id.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".bin";
			if (!File.Exists(tmpFileName))
			{
				MyLastException = new Exception("Cannot found the temporary base object from table '" + tableName + "' and id '" + id);
				return;
			}

			// Read errors and a failed cast propagate from Deserialize; they are not caught here.
			DbObjectComposite dco = ser.Deserialize(tmpFileName);
			Init(dco);
		}

		/// <summary>
		/// Save the temporary database object
		/// </summary>
		/// <returns>
		/// true: succeed
		/// false: otherwise
		/// </returns>
		protected virtual bool SaveTemporary()
		{
			//On new record set the new identifier
			if (Id == 0)
			{
				// The loop skips ids whose file already exists. Because the counter restarts in
				// each process and after wrapping, files from earlier sessions would otherwise be
				// overwritten.
				int newTempId;
				do
				{
					newTempId = GetNewTemporaryId();
				}
				while (File.Exists(AppContext.GetTempDirectory() + "\\" + MyDbObject.TableName + newTempId.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".bin"));
				// Id reads from MyDbObject, so this assignment must precede the file name built
				// below, which uses Id.
				MyDbObject[MyDbObject.FieldId].Value = newTempId;
				MyDbObject["UserId"].Value = AppContext.GetUserId();
				MyDbObject["CreationDate"].Value = DateTime.Now.ToOADate();
			}
			// An owner that is already set is kept; UserId is only filled in when it is 0.
			if (MyDbObject["UserId"].ValueAsInt == 0)
			{
				MyDbObject["UserId"].Value = AppContext.GetUserId();
			}
			// UpdatedBy and UpdateDate change on every temporary save. Dates are stored as OLE
			// Automation doubles to match the double date properties.
			MyDbObject["UpdatedBy"].Value = AppContext.GetUserId();
			MyDbObject["UpdateDate"].Value = DateTime.Now.ToOADate();

			string tmpFileName = AppContext.GetTempDirectory() + "\\" + MyDbObject.TableName + Id.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".bin";

			var ser = new DbSerializer();
			// The file is written before the virtual list is touched, so a failed write leaves the
			// list unchanged.
			if (!ser.Serialize(MyDbObject, tmpFileName))
			{
				MyLastException = ser.LastException;
				return false;
			}

			//Update the temporary list
			var vfl = global::MelveZo.VirtualObjectFactory.GetCollection(MyDbObject.TableName);
			// Entries in the virtual list are keyed by the id as an invariant-culture string.
			var vo = vfl.GetFromUniqueIdentifier(Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
			var surveyId = 0;
			// SurveyId is optional; tables without that field are listed with survey 0.
			if (MyDbObject.ContainsField("SurveyId"))
			{
				surveyId = MyDbObject["SurveyId"].ValueAsInt;
			}
			if (vo == null)
			{
				vfl.Add(global::MelveZo.VirtualObjectFactory.GetObject(Id, Name, surveyId));
			}
			else
			{
				vo.Name = Name;
				vo.SurveyId = surveyId;
				vfl.Update(vo);
			}

			// The result is that of saving the list only; the .bin file is already written even
			// when this returns false.
			return global::MelveZo.VirtualObjectFactory.Save(vfl);
		}

		/// <summary>
		/// Delete the temporary database object
		/// </summary>
		/// <returns>
		/// true: succeed
		/// false: otherwise
		/// </returns>
		protected virtual bool DeleteTemporary()
		{
			// The list entry is removed and saved before the file is deleted, and the result of
			// that save is ignored.
			global::MelveZo.IVirtualObjectCollection vfl = global::MelveZo.VirtualObjectFactory.GetCollection(MyDbObject.TableName);
			global::MelveZo.IVirtualObject vo = vfl.GetFromUniqueIdentifier(Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
			if (vo != null)
			{
				vfl.Remove(vo);
				global::MelveZo.VirtualObjectFactory.Save(vfl);
			}
            
			string tmpFileName = AppContext.GetTempDirectory() + "\\" + MyDbObject.TableName + Id.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".bin";
			if (File.Exists(tmpFileName))
			{
				// A failed delete is swallowed; this method always returns true.
				try
				{
					File.Delete(tmpFileName);
				}
				catch
				{
                    
				}
			}

			return true;
		}

		/// <summary>
		/// Try to determine whether the user could share the current item or not,
		/// It will check the current itemPermission with the right of the user currently logged in.
		/// </summary>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		/// <returns>
		/// True: the user could share the item
		/// false: otherwise
		/// </returns>
		protected virtual bool CanShareSharingItem(int surveyId, bool searchGlobally = false)
		{
			// The sharing scale used here is: reshare 1 to share, permission 2 to edit, and 3 to
			// delete, which is also the owner level.
			if (GetResharingPermission(surveyId, searchGlobally) >= 1)
			{
				return true;
			}
			MyLastException = new Exception("No enough permissions to share this item");
			return false;
		}

		/// <summary>
		/// Try to determine whether the user could save the current item or not,
		/// It will check the current itemPermission with the right of the user currently logged in.
		/// </summary>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		/// <returns>
		/// True: the user could save the item
		/// false: otherwise
		/// </returns>
		protected virtual bool CanEditSharingItem(int surveyId, bool searchGlobally = false)
		{
			if (GetPermission(surveyId, searchGlobally) >= 2)
			{
				return true;
			}
			MyLastException = new Exception("No enough permissions to save this item");
			return false;
		}
        
		/// <summary>
		/// Try to determine whether the user could delete the current item or not,
		/// It will check the current itemPermission with the right of the user currently logged in.
		/// </summary>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		/// <returns>
		/// True: the user could delete the item
		/// false: otherwise
		/// </returns>
		protected virtual bool CanDeleteSharingItem(int surveyId, bool searchGlobally = false)
		{
			if (GetPermission(surveyId, searchGlobally) >= 3)
			{
				return true;
			}
			MyLastException = new Exception("No enough permissions to delete this item");
			return false;
		}

		/// <summary>
		/// Get the Permission of the current user on the link object
		/// </summary>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		protected virtual int GetPermission(int surveyId, bool searchGlobally = false)
		{
			// The checks run in this order: object type, current user, right key, then ownership
			// and stored sharing. Any check that fails returns 0.
			if (ObjectTypeName == "")
			{
				MyLastException = new Exception("Object type is not specified for the object associated with " + MyDbObject.TableName);
				return 0;
			}

			var user = AppContext.GetUser();
			if (user == null)
			{
				MyLastException = new Exception("Could not found the current user");
				return 0;
			}

			//Check the permission given by the right
			if (PermissionKey != "")
			{
				var au = LorreLio.AuthorizationFactory.GetAuthorization(user.RightId);
				var p = au.GetPermission(PermissionKey);
				// A right value of 0 denies everything. Creating a new item (Id 0) needs at least
				// 2.
				if (p == 0)
				{
					MyLastException = new Exception("Access denied");
					return 0;
				}
				if (Id == 0 && p < 2)
				{
					MyLastException = new Exception("You're not authorized to create this item");
					return 0;
				}
			}

			// New items and items created by the current user get full level 3 without consulting
			// the sharing table. This runs after the right check, so a right denial still wins.
			if (Id == 0 || CreatedBy == user.Id)
			{
				return 3;
			}

			return LorreLio.UserSharingFactory.GetPermission(ObjectTypeName, Id, user, surveyId, searchGlobally);
		}

		/// <summary>
		/// Get the Reshare permission of the current user on the link object
		/// </summary>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		protected virtual int GetResharingPermission(int surveyId, bool searchGlobally = false)
		{
			if (ObjectTypeName == "")
			{
				MyLastException = new Exception("Object type is not specified for the object associated with " + MyDbObject.TableName);
				return 0;
			}

			var user = AppContext.GetUser();
			if (user == null)
			{
				MyLastException = new Exception("Could not found the current user");
				return 0;
			}

			// Unlike GetPermission, no right-based check applies to resharing; new items and items
			// created by the current user always get reshare 1.
			if (Id == 0 || CreatedBy == user.Id)
			{
				return 1;
			}

			return LorreLio.UserSharingFactory.GetResharePermission(ObjectTypeName, Id, user, surveyId, searchGlobally);
		}
        
		/// <summary>
		/// Get Sharing collection attached to the object
		/// </summary>
		/// <remarks>
		/// This method add the owner to the sharing list
		/// </remarks>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		/// <returns>Collection of sharing</returns>
		protected virtual LorreLio.IUserSharingCollection GetSharings(int surveyId, bool searchGlobally = false)
		{
			if (ObjectTypeName == "")
			{
				MyLastException = new Exception("Object type is not specified for the object associated with " + MyDbObject.TableName);
				return LorreLio.UserSharingFactory.GetCollection();
			}

			// An unsaved object returns an empty collection, not null.
			if (Id == 0)
			{
				MyLastException = new Exception("Could not found sharing of the non-existing object, please save the object first.");
				return LorreLio.UserSharingFactory.GetCollection();
			}

			var sharings = LorreLio.UserSharingFactory.GetCollection(ObjectTypeName, Id, surveyId, searchGlobally);
			//Add the owner in
			var us = LorreLio.UserSharingFactory.GetUserSharing();
			us.ContactType = 1;
			us.ContactId = CreatedBy;
			us.SurveyId = surveyId;
			us.Permission = 3;
			us.ResharingPermission = 1;
			us.ObjectId = Id;
			us.ObjectType = ObjectTypeName;
			sharings.Insert(0, us);
            
			return sharings;
		}

		/// <summary>
		/// Save sharing collection attached to the object
		/// </summary>
		/// <param name="collection">Collection of sharing to be saved</param>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		/// <returns>
		/// True: succeed
		/// False: otherwise
		/// </returns>
		protected virtual bool SaveSharing(LorreLio.IUserSharingBaseCollection collection, int surveyId, bool searchGlobally = false)
		{
			// Resharing right is checked first; GetPermission below then sets the ceiling for the
			// levels that may be granted.
			if (!CanShareSharingItem(surveyId, searchGlobally))
			{
				return false;
			}

			if (ObjectTypeName == "")
			{
				MyLastException = new Exception("Object type is not specified for the object associated with " + MyDbObject.TableName);
				return false;
			}

			if (Id == 0)
			{
				MyLastException = new Exception("Could not share non-existing object, please save the object first.");
				return false;
			}

			//Check current user permissions if the user is not the owner
			var userPermission = GetPermission(surveyId, searchGlobally);
			// A non-owner cannot grant more than their own level; for example, a user at 2 cannot
			// give 3. One offending entry rejects the whole collection before anything is saved.
			if (userPermission != 3)
			{
				foreach (LorreLio.IUserSharingBase usb in collection)
				{
					if (usb.Permission > userPermission)
					{
						MyLastException = new Exception("Could not apply permission higher to the current user permission");
						return false;
					}
				}
			}

			// The stored entries are loaded once. Entries not found there are created through
			// FindSharing with createWhenNotExist set to true.
			var ousc = LorreLio.UserSharingFactory.GetCollection(ObjectTypeName, Id, surveyId, searchGlobally);
			foreach (LorreLio.IUserSharingBase usb in collection)
			{
				//Avoid owner
				if (usb.ContactType == 1 && usb.ContactId == CreatedBy) continue;

				LorreLio.IUserSharing ous = FindSharing(ousc, usb, surveyId, true);
				//Update and save
				ous.Permission = usb.Permission;
				ous.ResharingPermission = usb.ResharingPermission;
				// Entries are saved one at a time, so entries saved earlier stay saved if a later
				// save throws.
				ous.Save();
			}
            
			return true;
		}

		/// <summary>
		/// Delete sharing collection attached to the object
		/// </summary>
		/// <param name="collection">Collection of sharing to be deleted</param>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		/// <param name="searchGlobally">
		/// -True: Multi-level survey
		/// -False: only check on the current specified level.
		/// Note: This only apply for questions & variables</param>
		/// <returns>
		/// True: succeed
		/// False: otherwise
		/// </returns>
		protected virtual bool DeleteSharing(LorreLio.IUserSharingBaseCollection collection, int surveyId, bool searchGlobally = false)
		{
			if (!CanShareSharingItem(surveyId, searchGlobally))
			{
				return false;
			}

			if (ObjectTypeName == "")
			{
				MyLastException = new Exception("Object type is not specified for the object associated with " + MyDbObject.TableName);
				return false;
			}

			// An unsaved object has no stored sharing, so there is nothing to delete and the call
			// succeeds.
			if (Id == 0)
			{
				return true;
			}

			var ousc = LorreLio.UserSharingFactory.GetCollection(ObjectTypeName, Id, surveyId, searchGlobally);
			foreach (LorreLio.IUserSharingBase usb in collection)
			{
				//Avoid owner
				if (usb.ContactType == 1 && usb.ContactId == CreatedBy) continue;

				// Entries that are not in the stored collection are skipped rather than created.
				LorreLio.IUserSharing ous = FindSharing(ousc, usb, surveyId, false);
				//Delete
				if (ous != null)
				{
					ous.Delete();
				}
			}

			return true;
		}

		/// <summary>
		/// Find an item inside the sharing collection
		/// </summary>
		/// <param name="collection">List of item sharing where the method will try to find the query</param>
		/// <param name="sharingBase">Sharing to find</param>
		/// <param name="surveyId">Survey Identifier on which the test will be done</param>
		private LorreLio.IUserSharing FindSharing(LorreLio.IUserSharingCollection collection, LorreLio.IUserSharingBase sharingBase, int surveyId, bool createWhenNotExist = false)
		{
			foreach (LorreLio.IUserSharing us in collection)
			{
				// Entries match on ContactType and ContactId only; SurveyId is not compared, and
				// the first match wins.
				if (us.ContactType == sharingBase.ContactType && us.ContactId == sharingBase.ContactId)
				{
					return us;
				}
			}
			if (!createWhenNotExist)
			{
				return null;
			}

			// The new entry is not added to the collection; the caller sets its levels and saves
			// it.
			LorreLio.IUserSharing newUs = LorreLio.UserSharingFactory.GetUserSharing();
			newUs.ObjectType = ObjectTypeName;
			newUs.ObjectId = Id;
			newUs.ContactType = sharingBase.ContactType;
			newUs.ContactId = sharingBase.ContactId;
			newUs.SurveyId = surveyId;

			return newUs;
		}

		#endregion

		#region Virutal methods

		/// <summary>
		/// Try to determine whether the item could be deleted or not
		/// </summary>
		/// <returns>
		/// True: the item could be deleted
		/// false: otherwise
		/// </returns>
		protected virtual bool CanDelete()
		{
			return true;
		}

		/// <summary>
		/// Try to determine whether the item could be saved or not
		/// </summary>
		/// <returns>
		/// True: the item could be saved
		/// false: otherwise
		/// </returns>
		protected virtual bool CanSave()
		{
			return true;
		}

		/// <summary>
		/// Try to determine whether the item could be restored or not
		/// </summary>
		/// <returns>
		/// True: the item could be restored
		/// false: otherwise
		/// </returns>
		protected virtual bool CanRestore()
		{
			return true;
		}


		/// <summary>
		/// No logical Survey Context: Check for risk of duplication for the current item
		/// </summary>
		/// <returns>
		/// -True: Item with the same name already exist
		/// -False: otherwise
		/// </returns>
		protected virtual bool IsRiskOfDuplicate()
		{
			// A duplicate is a non-deleted row of the same user with the same name and a different
			// id, so the object never matches itself. Name goes through Query.FormatString before
			// being quoted.
			string query = "SELECT [" + MyDbObject.FieldId + "] FROM [" + MyDbObject.TableName + "] WHERE [" + MyDbObject.FieldName + "]='" + VelsaTix.TelneNo.Query.FormatString(Name) + "' AND [" + MyDbObject.FieldId + "]<>" + Id + " AND [UserId]=" + AppContext.GetUserId() + " AND [isDeleted]=0";

			return IsRiskOfDuplicate(query);
		}

		/// <summary>
		/// Check for risk of duplication for the current item
		/// </summary>
		/// <returns>
		/// -True: Item with the same name already exist
		/// -False: otherwise
		/// </returns>
		protected virtual bool IsRiskOfDuplicate(int surveyId)
		{
			// The owner is CreatedBy, or the current user when CreatedBy is 0, as for a new item.
			string query = "SELECT [" + MyDbObject.FieldId + "] FROM [" + MyDbObject.TableName + "] WHERE [" + MyDbObject.FieldName + "]='" + VelsaTix.TelneNo.Query.FormatString(Name) + "' AND [" + MyDbObject.FieldId + "]<>" + Id + " AND [UserId]=" + (CreatedBy != 0 ? CreatedBy : AppContext.GetUserId()) + " AND [SurveyId]=" + surveyId + " AND [isDeleted]=0";

			return IsRiskOfDuplicate(query);
		}

		/// <summary>
		/// Checks for risk of duplication for the current item
		/// </summary>
		/// <param name="sqlQuery">query returning 1+ if this item exist</param>
		/// <returns>
		/// -True: Item with the same name already exist
		/// -False: otherwise
		/// </returns>
		protected virtual bool IsRiskOfDuplicate(string sqlQuery)
		{
			TelneNo.Query q = TelneNo.QueryFactory.GetQuery();
			var rdr = q.GetReader(sqlQuery);

			// A failed query counts as a duplicate, so callers stop, and the query's error is
			// kept.
			if (rdr == null)
			{
				MyLastException = q.LastException;
				return true;
			}
            
			bool use = rdr.Read();
			rdr.Close();
			if (use)
			{
				MyLastException = new Exception("Risk of duplicate name");
			}

			return use;
		}

		/// <summary>
		/// No logical SurveyId: Check how much item already add according to the author Right
		/// </summary>
		/// <returns>True if maximum of record is reached otherwise false</returns>
		protected virtual bool IsMaxRecordReached(string rightItem)
		{
			// HAVING narrows the groups to the one user and non-deleted rows. The result is one
			// row with the count, or no row when that user has none.
			string sqlQuery = "SELECT Count([" + MyDbObject.FieldId + "]) AS CountOfObject FROM [" + MyDbObject.TableName + "] GROUP BY [UserId],[isDeleted] HAVING [UserId]=" + (CreatedBy != 0 ? CreatedBy : AppContext.GetUserId()) + " AND [isDeleted]=0";

			return IsMaxRecordReached(sqlQuery, rightItem);
		}

		/// <summary>
		/// Check how much item already add in the survey according to the author Right
		/// </summary>
		/// <returns>True if maximum of record is reached otherwise false</returns>
		protected virtual bool IsMaxRecordReached(string rightItem, int surveyId)
		{
			string sqlQuery = "SELECT Count([" + MyDbObject.FieldId + "]) AS CountOfObject FROM [" + MyDbObject.TableName + "] GROUP BY [SurveyId],[UserId],[isDeleted] HAVING [SurveyId]=" + surveyId + " AND [UserId]=" + (CreatedBy != 0 ? CreatedBy : AppContext.GetUserId()) + " AND [isDeleted]=0";

			return IsMaxRecordReached(sqlQuery, rightItem);
		}

		/// <summary>
		/// Check how much item already add according to the author Right
		/// </summary>
		/// <returns>True if maximum of record is reached otherwise false</returns>
		protected bool IsMaxRecordReached(string sqlQuery, string rightItem)
		{
			// Only new items (Id 0) are limited; existing and temporary ids always return false.
			if (Id != 0)
			{
				return false;
			}
			global::LorreLio.Right right;
			if (CreatedBy != 0)
			{
				LorreLio.User user = new LorreLio.User(CreatedBy);
				right = new global::LorreLio.Right(user.RightId);
			}
			else
			{
				right = AppContext.GetRight();
			}
            
			//Anything items are allowed
			if (right.Id == 1) return false;
            
			TelneNo.Query q = TelneNo.QueryFactory.GetQuery();
			var rdr = q.GetReader(sqlQuery);

			if (rdr == null)
			{
				MyLastException = q.LastException;
				return true;
			}

			// Despite its name, this holds the current item count; it stays 0 when the query
			// returns no row.
			int maxItems = 0;
			if (rdr.Read())
			{
				// The direct cast requires the count column to come back as an int.
				maxItems = (int)rdr["CountOfObject"];
			}

			rdr.Close();

			int maxLimit = right.Analyse[rightItem].MaxUnits;
			// With MaxUnits 5, a fifth existing item blocks the next one while four still allow
			// it. MaxUnits 0 blocks every new item.
			if (maxItems >= maxLimit)
			{
				MyLastException = new Exception("The maximum number of items allowed has been reached");
				return true;
			}
			return false;
		}
		#endregion

		#region IDbObject interface

		/// <summary>
		/// Get identifier of the database object
		/// </summary>
		public virtual int Id
		{
			get
			{
				return MyDbObject.Id;
			}
		}

		/// <summary>
		/// Get or set name of the database object
		/// </summary>
		public virtual string Name
		{
			get
			{
				return MyDbObject.Name;
			}
			set
			{
				MyDbObject.Name = value;
			}
		}

		/// <summary>
		/// Get or set ApplyTo of the database object
		/// </summary>
		public virtual int ApplyTo
		{
			get
			{
				return MyDbObject.ApplyTo;
			}
			set
			{
				MyDbObject.ApplyTo = value;
			}
		}

		/// <summary>
		/// Get who creates the database object
		/// </summary>
		public virtual int CreatedBy
		{
			get
			{
				return MyDbObject.CreatedBy;
			}
		}

		/// <summary>
		/// Get date of creation of the database object
		/// </summary>
		public virtual double CreationDate
		{
			get
			{
				return MyDbObject.CreationDate;
			}
		}

		/// <summary>
		/// Get who update the database object for the last time
		/// </summary>
		public virtual int UpdatedBy
		{
			get
			{
				return MyDbObject.UpdatedBy;
			}
		}

		/// <summary>
		/// Get date of the last update of the database object
		/// </summary>
		public virtual double UpdateDate
		{
			get
			{
				return MyDbObject.UpdateDate;
			}
		}

		/// <summary>
		/// Get whether the database object has been deleted or not
		/// </summary>
		public virtual bool IsDeleted
		{
			get
			{
				return MyDbObject.IsDeleted;
			}
		}

		/// <summary>
		/// Get who deletes the database object
		/// </summary>
		public virtual int DeletedBy
		{
			get
			{
				return MyDbObject.DeletedBy;
			}
		}

		/// <summary>
		/// Get date of the deletion of the database object
		/// </summary>
		public virtual double DeletionDate
		{
			get
			{
				return MyDbObject.DeletionDate;
			}
		}

		/// <summary>
		/// Save the database object
		/// </summary>
		/// <returns>
		/// -true: Succeed
		/// -false: Otherwise 
		/// </returns>
		public virtual bool Save()
		{
			if (!CanSave()) return false;

			// The owner comes from the UserId field, or from the current user when it is 0. A
			// virtual owner or a temporary id saves to a file instead of the database.
			LorreLio.User user = (MyDbObject["UserId"].ValueAsInt != 0) ? new LorreLio.User(MyDbObject["UserId"].ValueAsInt) : AppContext.GetUser();
			if (user.IsVirtual || Id <= FirstTempId)
			{
				return SaveTemporary();
			}

			if (!MyDbObject.Save())
			{
				MyLastException = MyDbObject.LastException;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Delete the database object
		/// </summary>
		/// <remarks>
		/// The difference with the remove method is that this keep the data into the database
		/// By contrent the Remove method removes data from the database
		/// </remarks>
		/// <returns>
		/// -true: Succeed
		/// -false: Otherwise 
		/// </returns>
		public virtual bool Delete()
		{
			if (!CanDelete()) return false;

			LorreLio.User user = AppContext.GetUser();
			// Unlike Save, this tests the current user rather than the record's owner.
			if (user.IsVirtual || Id <= FirstTempId)
			{
				return DeleteTemporary();
			}

			if (!MyDbObject.Delete())
			{
				MyLastException = MyDbObject.LastException;
				return false;
			}
			return true;
		}

		/// <summary>
		/// REmove the database object
		/// </summary>
		/// <remarks>
		/// The difference with the delete method is that this removes data from the database
		/// By contrent the Delete method keeps the data into the database
		/// </remarks>
		/// <returns>
		/// -true: Succeed
		/// -false: Otherwise 
		/// </returns>
		public virtual bool Remove()
		{
			// Remove calls neither CanDelete nor the temporary-file path, and it does not update
			// MyLastException.
			return MyDbObject.Remove();
		}

		/// <summary>
		/// Restore the deleted data
		/// </summary>
		/// <returns>
		/// -true: Succeed
		/// -false: Otherwise 
		/// </returns>
		public virtual bool Restore()
		{
			if (!CanRestore()) return false;

			if (!MyDbObject.Restore())
			{
				MyLastException = MyDbObject.LastException;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Get last error occured in the database object
		/// </summary>
		public virtual Exception LastException
		{
			get
			{
				return MyLastException;
			}
		}

		/// <summary>
		/// Set by failing checks and operations; a later success does not clear it, so it can hold
		/// an older error.
		/// </summary>
		protected Exception MyLastException;

		#endregion

		#region IMelveZo interface

		/// <summary>
		/// Calculates the MD5 of the database object
		/// </summary>
		public virtual string GetMD5()
		{
			return MyDbObject.GetMD5();
		}
		#endregion
	}
}
