/*
 * Maps rows of the AV_Companies table, keyed by CompanyId and labelled by CompanyName, to Company
 * objects, and CompanyCollection loads every row as one. A Company reads and writes its GUID and
 * Description columns through the shared row accessor. Its users and groups stay null until
 * LoadUsers or LoadGroups builds them from the company's Id. Save assigns a GUID not yet used in
 * the table before the base save, and Remove deletes the company's groups before the company
 * itself.
 */
using System;

using TelneNo;

namespace LorreLio
{
    #region Company Collection Class
    /// <summary>
    /// Loads every company row on construction, and its indexer returns items as Company instances.
    /// </summary>
    public class CompanyCollection : DbObjectCollectionBase
    {
        public CompanyCollection() : base()
        {
            Init("AV_Companies", "CompanyId", "CompanyName");

            // Load fills the list with plain DbObjectComposite rows, so the loop below replaces
            // each entry with a Company that wraps it and lets the indexer's cast to Company
            // succeed.
            this.Load(false);

            //Cast the Dbobject instance to Company instances
            for (int i = 0; i < this.Count; i++)
                this.List[i] = new Company((DbObjectComposite)this.List[i]);
        }

        /// <summary>
        /// Hides the base indexer so callers get a Company directly; the setter stores whatever it
        /// is given, so a value that is not a Company makes a later get throw InvalidCastException.
        /// </summary>
        public new Company this[int Index]
        {
            get
            {
                return (Company)this.List[Index];
            }
            set
            {
                this.List[Index] = value;
            }
        }
    }
    #endregion
    
    #region Company Class
    [Serializable()]
    public class Company : DbObjectBase
    {
        /// <summary>
        /// Id of the company that CanDelete refuses to remove.
        /// </summary>
        private const int DEFAULT_COMPANY_ID = 1;

        /// <summary>
        /// Null until LoadGroups or the Groups setter assigns it, because no constructor fills it;
        /// the same holds for m_MyUsers with LoadUsers.
        /// </summary>
        private GroupCollection m_MyGroups;
        private UserCollection m_MyUsers;

        #region Constructors

        public Company() : base()
        {
            Init("AV_Companies", "CompanyId", "CompanyName");
        }

        public Company(int CompanyId) : base()
        {
            Init("AV_Companies", "CompanyId", "CompanyName", CompanyId);
        }

        public Company(DbObjectComposite DBObject) : base()
        {
            this.Init(DBObject);
        }
        #endregion

        #region Properties
        public string GUID
        {
            get
            {
                return MyDbObject["GUID"].ValueAsString;
            }
            set
            {
                MyDbObject["GUID"].Value = value;
            }
        }

        public string Description
        {
            get
            {
                return MyDbObject["Description"].ValueAsString;
            }
            set
            {
                MyDbObject["Description"].Value = value;
            }
        }

        public UserCollection Users
        {
            get
            {
                return m_MyUsers;
            }
            set
            {
                m_MyUsers = value;
            }
        }

        public GroupCollection Groups
        {
            get
            {
                return m_MyGroups;
            }
            set
            {
                m_MyGroups = value;
            }
        }
        #endregion

        #region Functions

        public void LoadUsers()
        {
            m_MyUsers = new UserCollection(this.Id);
        }

        public void LoadGroups()
        {
            m_MyGroups = new GroupCollection(this.Id);
        }

        /// <summary>
        /// Returns a new GUID string that no AV_Companies row holds, or an empty string with
        /// MyLastException set when the query gives no reader.
        /// </summary>
        private string GetNewGUID()
        {
            string strSql = "SELECT GUID FROM AV_Companies";

            TelneNo.Query q = QueryFactory.GetQuery();
            System.Data.IDataReader reader = q.GetReader(strSql);

            if (reader == null)
            {
                MyLastException = new Exception("Cannot found the list of GUID");
                return string.Empty;
            }

            // Existing GUIDs are gathered once into a set, and repeated values are skipped because
            // Hashtable.Add throws on a key it already holds.
            System.Collections.Hashtable htb = new System.Collections.Hashtable();
            while (reader.Read())
            {
                if (!htb.ContainsKey(reader["GUID"].ToString()))
                    htb.Add(reader["GUID"].ToString(), true);
            }

            reader.Close();

            string strGUID = System.Guid.NewGuid().ToString().Replace("|",string.Empty);
            // A fresh GUID is drawn until it misses the set; a clash is very unlikely, so this
            // loop normally runs zero times.
            while (htb.ContainsKey(strGUID))
                strGUID = System.Guid.NewGuid().ToString().Replace("|", string.Empty);

            return strGUID;
        }

        protected override bool CanDelete()
        {
            // A company whose Id equals DEFAULT_COMPANY_ID (1) is refused, and MyLastException
            // explains why.
            if (Id == DEFAULT_COMPANY_ID)
            {
                MyLastException = new Exception("Cannot remove the default company");
                return false;
            }

            return true;
        }
        
        public override bool Remove()
        {
            // All groups are read and the reader is closed before any group is removed, so no
            // group's Remove runs while this reader is still open.
            System.Collections.ArrayList groups = new System.Collections.ArrayList();
            TelneNo.Query q = TelneNo.QueryFactory.GetQuery();
            string strSql = "SELECT * FROM AV_Groups WHERE CompanyId=" + MyDbObject.Id;
            System.Data.IDataReader reader = q.GetReader(strSql);
            System.Data.DataTable schema = q.GetSchemaTable("AV_Groups");
            while (reader.Read())
            {
                DbObjectComposite DBObject = new DbObjectComposite("AV_Groups", "GroupId", "GroupName", schema, reader);
                groups.Add(new Group(DBObject));
            }
            reader.Close();
            // The result of each group's Remove is not checked, and the company removal below runs
            // whatever those calls return.
            for (int i = 0; i < groups.Count; i++)
                ((TelneNo.IDbObject)groups[i]).Remove();
            return base.Remove();
        }

        public override bool Save()
        {
            // A company with no GUID gets one here; if GetNewGUID fails, it returns an empty
            // string, that value is stored, and the base save still runs.
            if (this.GUID == string.Empty)
                MyDbObject["GUID"].Value = GetNewGUID();

            return base.Save();
        }
        #endregion
    }
    #endregion    
}
