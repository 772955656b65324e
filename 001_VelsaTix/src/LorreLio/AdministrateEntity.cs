/*
 * Builds, for one user id, the sets of company, group and user ids that user may administer, and
 * lets callers query, change and store those sets. The constructor runs Init, which reads the
 * user's admin rows from AV_USERS_ADMIN joined to companies, groups and users, and passes every id
 * it finds to Add. Add keeps each id once, keyed by its decimal text in a per-type HashList.
 * Contains, Count and the indexer read those lists. Save rewrites the user's admin rows from the
 * current lists.
 */
namespace LorreLio
{
	using System;
	using System.Data;
	using MelveZo;
	using TelneNo;

	public class AdministrateEntity
	{
		#region Public Fields

		/// <summary>
		/// The numeric values are written to and matched against the ItemType column of
		/// AV_USERS_ADMIN, so changing a number changes which stored rows are read and deleted.
		/// </summary>
		public enum eEntityType : int
		{
			User = 1,
			Group = 2,
			Company = 3
		}

		#endregion Public Fields

		#region Private Fields

		/// <summary>
		/// Id of the administering user; every query and every saved row is filtered or stamped
		/// with it.
		/// </summary>
		private int m_nUserId;
		/// <summary>
		/// Each of the three lists maps an id's text, such as "12", to true; only the keys are
		/// used.
		/// </summary>
		private HashList m_Companies;
		private HashList m_Groups;
		private HashList m_Users;

		#endregion Private Fields

		#region Constructors

		public AdministrateEntity(int UserId)
		{
			m_nUserId = UserId;
			Init();
		}

		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// Four queries fill the lists in turn, and a fallback runs only when all three lists are
		/// still empty afterwards.
		/// </summary>
		private void Init()
		{
			const string USERS = "AV_Users";
			const string GROUPS = "AV_Groups";
			const string COMPANIES = "AV_Companies";
			const string USERSADMIN = "AV_USERS_ADMIN";
			const string FIELD_USERID = "UserId";
			const string FIELD_ITEM_ID = "ItemId";
			const string FIELD_ITEM_TYPE = "ItemType";
			const string FIELD_COMPANYID = "CompanyId";
			const string FIELD_GROUPID = "GroupId";

			m_Companies = new HashList();
			m_Groups = new HashList();
			m_Users = new HashList();

			Query q = QueryFactory.GetQuery();
			string sSql;

			//User as a company admin
			sSql = "SELECT " + USERS + "." + FIELD_GROUPID + "," + USERS + "." + FIELD_USERID
				+ "," + USERSADMIN + "." + FIELD_ITEM_ID
				+ " FROM " + USERSADMIN
				+ " INNER JOIN (" + COMPANIES
				+ " INNER JOIN " + USERS
				+ " ON " + COMPANIES + "." + FIELD_COMPANYID + " = " + USERS + "." + FIELD_COMPANYID
				+ ") ON " + USERSADMIN + "." + FIELD_ITEM_ID + " = " + COMPANIES + "." + FIELD_COMPANYID
				+ " GROUP BY " + USERSADMIN + "." + FIELD_ITEM_TYPE + ", " + USERSADMIN + "." + FIELD_USERID + ", "
				+ USERS + "." + FIELD_GROUPID + ", " + USERS + "." + FIELD_USERID + "," + USERSADMIN + "." + FIELD_ITEM_ID
				+ " HAVING (" + USERSADMIN + "." + FIELD_ITEM_TYPE + "=" + (int)eEntityType.Company
				+ " AND " + USERSADMIN + "." + FIELD_USERID + "=" + m_nUserId + ")";
			// Company-admin rows: one row per user in each administered company, so the company,
			// that user's group and that user are all added; GROUP BY with HAVING both filters to
			// this user and collapses duplicate rows.
			IDataReader dr = q.GetReader(sSql);
			while (dr.Read())
			{
				int nCompanyId = (int)dr[FIELD_ITEM_ID];
				Add(nCompanyId, eEntityType.Company);
				int nGroupId = (int)dr[FIELD_GROUPID];
				Add(nGroupId, eEntityType.Group);
				int nUserId = (int)dr[FIELD_USERID];
				Add(nUserId, eEntityType.User);
			}
			dr.Close();

			//User as a group admin
			sSql = "SELECT " + GROUPS + "." + FIELD_COMPANYID + "," + USERS + "." + FIELD_USERID + "," + USERSADMIN + "." + FIELD_ITEM_ID
				+ " FROM (" + GROUPS
				+ " INNER JOIN " + USERSADMIN + " ON " + GROUPS + "." + FIELD_GROUPID + "=" + USERSADMIN + "." + FIELD_ITEM_ID + ")"
				+ " INNER JOIN " + USERS + " ON " + GROUPS + "." + FIELD_GROUPID + "=" + USERS + "." + FIELD_GROUPID
				+ " GROUP BY " + USERSADMIN + "." + FIELD_ITEM_TYPE + "," + USERSADMIN + "." + FIELD_USERID + "," + GROUPS + "."
				+ FIELD_COMPANYID + "," + USERS + "." + FIELD_USERID + "," + USERSADMIN + "." + FIELD_ITEM_ID
				+ " HAVING (" + USERSADMIN + "." + FIELD_ITEM_TYPE + "=" + (int)eEntityType.Group
				+ " AND " + USERSADMIN + "." + FIELD_USERID + "=" + m_nUserId + ")";
			// Group-admin rows: each administered group joined to its member users, adding the
			// group's company, the group and each member.
			dr = q.GetReader(sSql);
			while (dr.Read())
			{
				int nCompanyId = (int)dr[FIELD_COMPANYID];
				Add(nCompanyId, eEntityType.Company);
				int nGroupId = (int)dr[FIELD_ITEM_ID];
				Add(nGroupId, eEntityType.Group);
				int nUserId = (int)dr[FIELD_USERID];
				Add(nUserId, eEntityType.User);
			}
			dr.Close();

			//User as an user admin
			sSql = "SELECT " + USERS + "." + FIELD_COMPANYID + "," + USERS + "." + FIELD_GROUPID + "," + USERSADMIN + "." + FIELD_ITEM_ID
				+ " FROM " + USERS
				+ " INNER JOIN " + USERSADMIN + " ON " + USERS + "." + FIELD_USERID + "=" + USERSADMIN + "." + FIELD_ITEM_ID
				+ " GROUP BY " + USERSADMIN + "." + FIELD_ITEM_TYPE + "," + USERSADMIN + "." + FIELD_USERID + "," + USERS + "."
				+ FIELD_COMPANYID + "," + USERS + "." + FIELD_GROUPID + "," + USERSADMIN + "." + FIELD_ITEM_ID
				+ " HAVING (" + USERSADMIN + "." + FIELD_ITEM_TYPE + "=" + (int)eEntityType.User
				+ " AND " + USERSADMIN + "." + FIELD_USERID + "=" + m_nUserId + ")";
			// User-admin rows: each administered user, adding that user's company and group as
			// well.
			dr = q.GetReader(sSql);
			while (dr.Read())
			{
				int nCompanyId = (int)dr[FIELD_COMPANYID];
				Add(nCompanyId, eEntityType.Company);
				int nGroupId = (int)dr[FIELD_GROUPID];
				Add(nGroupId, eEntityType.Group);
				int nUserId = (int)dr[FIELD_ITEM_ID];
				Add(nUserId, eEntityType.User);
			}
			dr.Close();

			//Groups of the companies the user administers
			sSql = "SELECT " + GROUPS + "." + FIELD_GROUPID
				+ " FROM (" + COMPANIES
				+ " INNER JOIN " + USERSADMIN + " ON " + COMPANIES + "." + FIELD_COMPANYID + "=" + USERSADMIN + "." + FIELD_ITEM_ID + ")"
				+ " INNER JOIN " + GROUPS + " ON " + COMPANIES + "." + FIELD_COMPANYID + " = " + GROUPS + "." + FIELD_COMPANYID
				+ " WHERE (" + USERSADMIN + "." + FIELD_USERID + "=" + m_nUserId + ")"
				+ " AND (" + USERSADMIN + "." + FIELD_ITEM_TYPE + "=" + (int)eEntityType.Company + ");";
			// The first query joins users, so a group without users in an administered company
			// never shows up there; this query adds every group of those companies by company
			// alone.
			dr = q.GetReader(sSql);
			while (dr.Read())
			{
				int nGroupId = (int)dr[FIELD_GROUPID];
				Add(nGroupId, eEntityType.Group);
			}
			dr.Close();

			//No access resolved
			if (Count(eEntityType.User) == 0
				&& Count(eEntityType.Group) == 0
				&& Count(eEntityType.Company) == 0)
			{
				// With no admin rows at all, access falls back to the user's own company and group
				// plus every user id returned by UserCollection for that company and group.
				User oUser = new User(m_nUserId);

				Add(oUser.CompanyId, eEntityType.Company);
				Add(oUser.GroupId, eEntityType.Group);

				UserCollection oUsers = new UserCollection(oUser.CompanyId, oUser.GroupId);
				for (int n = 0; n < oUsers.Count; n++)
				{
					Add(oUsers[n].Id, eEntityType.User);
				}
			}
		}

		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// Duplicate ids are ignored, so Add(5, Group) twice leaves one key "5"; a list set to null
		/// is recreated on demand, and an undefined enum value adds nothing.
		/// </summary>
		public void Add(int ItemId, eEntityType ItemType)
		{
			switch (ItemType)
			{
				case eEntityType.Company:
					if (m_Companies == null)
					{
						m_Companies = new HashList();
					}
					if (!m_Companies.ContainsKey(ItemId.ToString()))
					{
						m_Companies.Add(ItemId.ToString(), true);
					}
					break;

				case eEntityType.Group:
					if (m_Groups == null)
					{
						m_Groups = new HashList();
					}
					if (!m_Groups.ContainsKey(ItemId.ToString()))
					{
						m_Groups.Add(ItemId.ToString(), true);
					}
					break;

				case eEntityType.User:
					if (m_Users == null)
					{
						m_Users = new HashList();
					}
					if (!m_Users.ContainsKey(ItemId.ToString()))
					{
						m_Users.Add(ItemId.ToString(), true);
					}
					break;
			}
		}

		public void Clear()
		{
			ClearEntity(eEntityType.Company);
			ClearEntity(eEntityType.Group);
			ClearEntity(eEntityType.User);
		}

		/// <summary>
		/// Empties the list of one type but keeps the instance; a null list is left null.
		/// </summary>
		private void ClearEntity(eEntityType ItemType)
		{
			switch (ItemType)
			{
				case eEntityType.Company:
					if (m_Companies == null)
					{
						return;
					}
					m_Companies.Clear();
					break;

				case eEntityType.Group:
					if (m_Groups == null)
					{
						return;
					}
					m_Groups.Clear();
					break;

				case eEntityType.User:
					if (m_Users == null)
					{
						return;
					}
					m_Users.Clear();
					break;
			}
		}

		public void Save()
		{
			SaveEntity(eEntityType.Company);
			SaveEntity(eEntityType.Group);
			SaveEntity(eEntityType.User);
		}

		/// <summary>
		/// Deletes this user's stored rows of the given type before the null check, so a null list
		/// removes the rows and inserts none.
		/// </summary>
		private void SaveEntity(eEntityType ItemType)
		{
			const string USERSADMIN = "AV_USERS_ADMIN";
			const string FIELD_USERID = "UserId";
			const string FIELD_ITEM_ID = "ItemId";
			const string FIELD_ITEM_TYPE = "ItemType";
			string sSql = "DELETE FROM " + USERSADMIN + " WHERE " + FIELD_USERID + "=" + m_nUserId + " AND " + FIELD_ITEM_TYPE + "=" + (int)ItemType;
			Query q = QueryFactory.GetQuery();
			q.Execute(sSql);
			HashList hList = null;
			switch (ItemType)
			{
				case eEntityType.Company:
					hList = m_Companies;
					break;

				case eEntityType.Group:
					hList = m_Groups;
					break;

				case eEntityType.User:
					hList = m_Users;
					break;
			}
			if (hList == null)
			{
				return;
			}

			IDbFieldCollection oFields = DbObjectFactory.GetDbFieldCollection();
			oFields.Add(DbObjectFactory.GetDbField(FIELD_USERID, DbObjectFactory.eFieldType.NUMBER, m_nUserId));
			oFields.Add(DbObjectFactory.GetDbField(FIELD_ITEM_TYPE, DbObjectFactory.eFieldType.NUMBER, (int)ItemType));
			oFields.Add(DbObjectFactory.GetDbField(FIELD_ITEM_ID, DbObjectFactory.eFieldType.NUMBER, -1));
			// Builds one insert statement with ItemId set to -1, then turns that -1 into a format
			// slot, so one statement text is reused for every key.
			string sSqlpattern = Query.GetInsertQuery(USERSADMIN, oFields).Replace("-1", "{0}");

			for (int n = 0; n < hList.Count; n++)
			{
				// Each stored key text is placed in the slot; key "42" yields an insert with
				// ItemId 42 for this user and type.
				sSql = string.Format(sSqlpattern, hList.GetKey(n));
				q.Execute(sSql);
			}
		}

		public bool Contains(int ItemId, eEntityType ItemType)
		{
			switch (ItemType)
			{
				case eEntityType.Company:
					if (m_Companies == null)
					{
						return false;
					}
					return m_Companies.ContainsKey(ItemId.ToString());

				case eEntityType.Group:
					if (m_Groups == null)
					{
						return false;
					}
					return m_Groups.ContainsKey(ItemId.ToString());

				case eEntityType.User:
					if (m_Users == null)
					{
						return false;
					}
					return m_Users.ContainsKey(ItemId.ToString());

				default:
					return false;
			}
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// Converts the key at Index back to an int; a null list or an undefined type gives 0.
		/// </summary>
		public int this[int Index, eEntityType ItemType]
		{
			get
			{
				switch (ItemType)
				{
					case eEntityType.Company:
						if (m_Companies == null)
						{
							return 0;
						}
						return Converter.ToInt(m_Companies.GetKey(Index));

					case eEntityType.Group:
						if (m_Groups == null)
						{
							return 0;
						}
						return Converter.ToInt(m_Groups.GetKey(Index));

					case eEntityType.User:
						if (m_Users == null)
						{
							return 0;
						}
						return Converter.ToInt(m_Users.GetKey(Index));

					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// Gives 0 for a null list or an undefined type; Init relies on this for its fallback test.
		/// </summary>
		public int Count(eEntityType ItemType)
		{
			switch (ItemType)
			{
				case eEntityType.Company:
					if (m_Companies == null)
					{
						return 0;
					}
					return m_Companies.Count;

				case eEntityType.Group:
					if (m_Groups == null)
					{
						return 0;
					}
					return m_Groups.Count;

				case eEntityType.User:
					if (m_Users == null)
					{
						return 0;
					}
					return m_Users.Count;

				default:
					return 0;
			}
		}

		#endregion Public Properties
	}
}
