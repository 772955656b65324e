/*
 * Maps one row of the AV_Groups table through DbObjectBase, with each property reading or writing
 * a column of MyDbObject. Save fills an empty GUID column with a value not already in the table
 * and then defers to the base save. Remove first removes every AV_Users row carrying this group's
 * id and then removes the group itself. CanDelete refuses the group whose id is DEFAULT_GROUP_ID.
 * Users stays unset until LoadUsers runs or the setter is called.
 */
using System;
using System.Collections;
using System.Data;
using MelveZo;
using TelneNo;

namespace LorreLio
{
	public class Group : DbObjectBase
	{
		//======================================================================
		/// <summary>
		/// The ID of the default group
		/// </summary>
		//======================================================================
		public const int DEFAULT_GROUP_ID = 1;

		//======================================================================
		/// <summary>
		/// the users in the group
		/// </summary>
		//======================================================================
		UserCollection m_MyUsers;

		
		//======================================================================
		/// <summary>
		/// Create a new group
		/// </summary>
		//======================================================================
		public Group()
		{
			// Binds the object to table AV_Groups, key column GroupId and name column GroupName,
			// without loading a row.
			Init("AV_Groups", "GroupId", "GroupName");
		}

		//======================================================================
		/// <summary>
		/// Create a new group
		/// Load the group information
		/// </summary>
		//======================================================================
		public Group(int GroupId)
		{
			// Same binding, but loads the row whose GroupId matches.
			Init("AV_Groups", "GroupId", "GroupName", GroupId);
		}

		//======================================================================
		/// <summary>
		/// Create a new group
		/// Initialise from a DbObjectComposite
		/// </summary>
		/// <remarks>used by the DbObjectCollection</remarks>
		//======================================================================
		public Group(DbObjectComposite DBObject)
		{
			// Takes a row that has already been read, in the same way Remove builds User objects
			// from AV_Users rows.
			Init(DBObject);
		}


		//======================================================================
		#region properties
		public string GUID
		{
			get {return  MyDbObject["GUID"].ValueAsString;}
			set {MyDbObject["GUID"].Value = value;}
		}
		
		public int CompanyId
		{
			get {return MyDbObject["CompanyId"].ValueAsInt;}
			set {MyDbObject["CompanyId"].Value = value;}
		}
		
		public string Description
		{
			get {return  MyDbObject["Description"].ValueAsString;}
			set {MyDbObject["Description"].Value = value;}
		}
		
		public int DefaultTabStyle
		{
			get {return MyDbObject["TabStyleId"].ValueAsInt;}
			set {MyDbObject["TabStyleId"].Value = value;}
		}
		
		public int DefaultSurvey
		{
			get {return MyDbObject["DefaultSurveyId"].ValueAsInt;}
			set {MyDbObject["DefaultSurveyId"].Value = value;}
		}

		public int DefaultPlugIn
		{
			get {return MyDbObject["DefaultPlugInId"].ValueAsInt;}
			set {MyDbObject["DefaultPlugInId"].Value = value;}
		}

		/// <summary>
		/// The expiration date column is exposed as a double, not a DateTime.
		/// </summary>
		public double LicenceExpiration
		{
			get {return MyDbObject["dateOfExpiration"].ValueAsDouble;}
			set {MyDbObject["dateOfExpiration"].Value = value;}
		}

		public int LicenceEmail
		{
			get{return MyDbObject["AlertLicenceEmail"].ValueAsInt;}
			set {MyDbObject["AlertLicenceEmail"].Value = value;}
		}

		public string LicenceSendAlertTo
		{
			get {return  MyDbObject["SendAlertTo"].ValueAsString;}
			set {MyDbObject["SendAlertTo"].Value = value;}
		}

		/// <summary>
		/// Holds no users until LoadUsers or the setter assigns them.
		/// </summary>
		public UserCollection Users
		{
			get{return m_MyUsers;}
			set{m_MyUsers = value;}
		}
		#endregion properties

		// initalisation methods
		//======================================================================
		public void LoadUsers()
		{
			// Uses CompanyId and Id, so the group row must be loaded first. Each call replaces any
			// earlier collection.
			m_MyUsers = new UserCollection(CompanyId, Id);
		}

		//======================================================================
		/// <summary>
		/// Generate a GUID
		/// </summary>
		/// <returns></returns>
		//======================================================================
		private string GetNewGUID()
		{
			// Reads every GUID already in the table so the new one can be checked against them.
			string sqlQuery = "SELECT GUID FROM AV_Groups";
			Query MyQuery = QueryFactory.GetQuery();
			IDataReader dr = MyQuery.GetReader(sqlQuery);

			// If no reader comes back, the reason goes to MyLastException and an empty string is
			// returned, which Save then writes into the column.
			if (dr==null)
			{
				MyLastException = new Exception("Cannot found the list of GUID");
				return string.Empty;
			}

			//---------------------------------------------------------------
			// search all the existing GUID's
			//---------------------------------------------------------------
			Hashtable arrGUID = new Hashtable();
			// The Hashtable serves as a set, and duplicate GUIDs are skipped because Add would
			// throw on a key it already holds.
			while (dr.Read())
			{
				if (!arrGUID.ContainsKey(dr["GUID"].ToString()))
				{
					arrGUID.Add(dr["GUID"].ToString(),true);
				}
			}
			dr.Close();

			//---------------------------------------------------------------
			// generate a GUID
			//---------------------------------------------------------------
			string strGUID = Guid.NewGuid().ToString().Replace("|", string.Empty);
			// Draws new values until one is absent from the set read above.
			while (arrGUID.ContainsKey(strGUID))
			{
				strGUID = Guid.NewGuid().ToString().Replace("|", string.Empty);
			}
			return strGUID;
		}

		//======================================================================
		/// <summary>
		/// cannot remove the default group
		/// </summary>
		/// <returns></returns>
		//======================================================================
		protected override bool CanDelete()
		{
			// Returns false and records the reason only when Id is 1; every other id may be
			// deleted.
			if (Id == DEFAULT_GROUP_ID)
			{
				MyLastException = new Exception("Cannot remove the default group");
				return false;
			}
			return true;
		}


		//======================================================================
		#region IDbObject members

		//======================================================================
		/// <summary>
		/// removing the group remove all the users in the group
		/// </summary>
		/// <returns></returns>
		//======================================================================
		public override bool Remove()
		{
			//---------------------------------------------------------------
			// remove the users in the group
			//---------------------------------------------------------------
			ArrayList arrUser = new ArrayList();
			// User rows are gathered and the reader closed before any user is removed.
			Query MyQuery = QueryFactory.GetQuery();
			string sqlQuery = "SELECT * FROM AV_Users WHERE GroupId=" + MyDbObject.Id;
			IDataReader dr = MyQuery.GetReader(sqlQuery);
			// The schema is fetched once and shared by every composite built in the loop.
			DataTable schema = MyQuery.GetSchemaTable("AV_Users");
			while(dr.Read())
			{
				DbObjectComposite MyDbComposite = new DbObjectComposite("AV_Users","UserId", "UserName", schema, dr);
				arrUser.Add( new User(MyDbComposite));
			}
			dr.Close();

			// Users go before the group. Each user's Remove result is ignored, so the group is
			// removed whether or not they succeed.
			for (int i=0;i<arrUser.Count;i++)
			{
				((IDbObject)arrUser[i]).Remove();
			}

			//---------------------------------------------------------------
			// remove myself
			//---------------------------------------------------------------

			return base.Remove();
		}

		//======================================================================
		public override bool Save()
		{
			// A GUID is only generated when the column is empty, so an existing one is kept on
			// later saves.
			if (GUID == string.Empty)
			{
				MyDbObject["GUID"].Value = GetNewGUID();
			}
			return base.Save();
		}
		#endregion IDbObject members

	}
}
