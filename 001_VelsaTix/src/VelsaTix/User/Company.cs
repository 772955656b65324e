/*
 * Loads and manages rows of the companies table. CompanyCollection loads the rows and swaps each
 * raw DbObjectComposite in its list for a Company wrapping it, so its indexer can cast directly. A
 * Company gets a GUID on first Save and refuses deletion of the default company. Its Remove
 * deletes its groups and related contact rows before its own record. Its Users and Groups stay
 * null until LoadUsers or LoadGroups fills them or a caller assigns them.
 */
using System;
using System.Collections;
using System.Data;

using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;

namespace VelsaTix.User
{
    internal class CompanyCollection : DbObjectCollectionBase
    {
        #region Constructors
        public CompanyCollection(IContext context) : base(context, Table.Companies)
        {
            Load(false);
            // Replacing in place keeps positions aligned with the loaded rows; without it the
            // indexer's cast to Company would fail.
            for (int i = 0; i < Count; i++)
            {
                List[i] = new Company(context, (DbObjectComposite)List[i]);
            }
        }
        #endregion

        // Allow kind of tabular index access
        #region Properties
        public Company this[int index]
        {
            get
            {
                return (Company)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        #endregion
    }
	internal class Company : DbObjectBase
	{
		#region Constants

		/// <summary>
		/// Id of the company that CanDelete refuses to remove.
		/// </summary>
		private const int DefaultCompanyId = 1;

		#endregion

		#region Variables

		private IGroupCollection m_MyGroups = null;
		private IUserCollection m_MyUsers = null;

		#endregion

		#region Constructor

		public Company(IContext context)
			: base(context, Table.Companies)
		{
			Init();
		}

		public Company(IContext context, int companyId)
			: base(context, Table.Companies)
		{
			Init(companyId);
		}

		public Company(IContext context, DbObjectComposite dbObject)
			: base(context, Table.Companies)
		{
			Init(dbObject);
		}

		#endregion

		#region Properties

		public string GUID
		{
			get
			{
				return MyDbObject[Table.Companies.Guid].ValueAsString;
			}
			set
			{
				MyDbObject[Table.Companies.Guid].Value = value;
			}
		}

		public string Description
		{
			get
			{
				return MyDbObject[Table.Companies.Description].ValueAsString;
			}
			set
			{
				MyDbObject[Table.Companies.Description].Value = value;
			}
		}

		public IUserCollection Users
		{
			get { return m_MyUsers; }
			set { m_MyUsers = value; }
		}
		public IGroupCollection Groups
		{
			get { return m_MyGroups; }
			set { m_MyGroups = value; }
		}

		#endregion

		#region Public
		public void LoadUsers()
		{
			m_MyUsers = UserFactory.GetUserCollection(Context, Id);
		}

		public void LoadGroups()
		{
			m_MyGroups = GroupFactory.GetGroupCollection(Context, Id);
		}

		/// <summary>
		/// Collects every existing company GUID, then draws new Guid strings until one is not among
		/// them. If the query yields no reader, it records an exception and returns an empty
		/// string, which Save then stores.
		/// </summary>
		private string GetNewGUID()
		{
			string sql = "SELECT " + Table.Companies.Guid + " FROM " + Table.Companies.TableName;
			Query query = QueryFactory.GetQuery();

			IDataReader reader = query.GetReader(sql);
			if (reader == null)
			{
				SetException(new OutdatedDatabaseException("Could not find the companies GUID"));
				return string.Empty;
			}

			Hashtable guids = new Hashtable();
			while (reader.Read())
			{
                // Skips repeated values, because Hashtable.Add throws on a key it already holds.
                if (guids.ContainsKey(reader[Table.Companies.Guid].ToString())) continue;
				guids.Add(reader[Table.Companies.Guid].ToString(), true);
			}
			reader.Close();

			string guid = Guid.NewGuid().ToString().Replace("|", string.Empty);
			while (guids.ContainsKey(guid))
			{
				guid = Guid.NewGuid().ToString().Replace("|", string.Empty);
			}

			return guid;
		}
		protected override bool CanDelete()
		{
			if (Id == DefaultCompanyId)
			{
				SetException(new CouldNotDeleteDefaultItemException(this));
				return false;
			}
			return true;
		}

		public override bool Remove()
		{
			// Groups are read into a list and the reader closed before any is removed, because
			// each group's Remove opens its own queries.
			ArrayList groups = new ArrayList();

			Query query = QueryFactory.GetQuery();

			// There is no deleted-flag filter here, so every group row of this company is removed,
			// not only live ones.
			string sql = "SELECT * FROM " + Table.Groups.TableName + " WHERE " + Table.Groups.CompanyId + "=" + MyDbObject.Id;
			IDataReader reader = query.GetReader(sql);
			while (reader.Read())
			{
				DbObjectComposite composite = new DbObjectComposite(Context, Table.Groups, reader);
				groups.Add(GroupFactory.GetGroup(Context, composite));
			}
			reader.Close();

			for (int i = 0; i < groups.Count; i++)
			{
				((IDbObject)groups[i]).Remove();
			}

			// Drops UsersContacts rows whose contact type is 3 and whose contact id is this
			// company, before the base removes the company record.
			query.Execute("DELETE FROM " + Table.UsersContacts.TableName + " WHERE " + Table.UsersContacts.ContactType + "=3 AND " + Table.UsersContacts.ContactId + "=" + MyDbObject.Id);

			return base.Remove();
		}

		public override bool Save()
		{
			// A GUID is assigned only when none is stored, so an existing one is kept across
			// saves.
			if (GUID == string.Empty)
			{
				MyDbObject[Table.Companies.Guid].Value = GetNewGUID();
			}
			return base.Save();
		}

		#endregion
	}
}
