/*
 * Wraps one row of a named table as a set of fields keyed by column name, and writes that row back
 * through a Query. Each constructor picks a Query (the default one or one for a connection string)
 * and may read the row by its id, then calls Init, which builds the fields from the schema and the
 * optional reader. Save stamps the audit columns, then inserts when Id is 0 and updates otherwise.
 * Each successful insert or update also copies the row into the table of the same name on the
 * DBReport connection. Query failures are stored in LastException and reported as a false return.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.Win32;

namespace TelneNo
{
	/// <summary>
	/// Summary description for DbObjectComposite.
	/// </summary>
	[Serializable]
	public class DbObjectComposite : IDbObject, MelveZo.IExceptionnable, MelveZo.IMD5, MelveZo.ICloneable<DbObjectComposite>
	{
		#region Members
		/// <summary>
		/// Column description used to build the fields; it is either passed in or fetched by Init,
		/// and clones share the same instance.
		/// </summary>
		private DataTable m_MySchemaTable;
		/// <summary>
		/// Query used for every read and write of this object; clones share it.
		/// </summary>
		private Query m_MyQuery;
		private string m_strTableName = string.Empty;
		private string m_strFieldId = string.Empty;
		private string m_strFieldName = string.Empty;
		/// <summary>
		/// Holds the last failure from a read, a name check or a query; a later success does not
		/// reset it.
		/// </summary>
		private Exception m_oException;
		//Contains the list of database fields
		private IDbFieldCollection m_arrFields = DbObjectFactory.GetDbFieldCollection();
		#endregion

		#region Contructors
		/// <summary>
		/// Leaves the Query and schema null and the field collection empty; Clone relies on this
		/// and fills the fields itself.
		/// </summary>
		public DbObjectComposite() {}
		public DbObjectComposite(string TableName, string FieldId, string FieldName, DataTable TableSchema, IDataReader Record)
		{
			m_MyQuery = QueryFactory.GetQuery();
			m_MySchemaTable = TableSchema;
			Init(TableName, FieldId, FieldName, Record);
		}
		public DbObjectComposite(string TableName, string FieldId, string FieldName)
		{
			m_MyQuery = QueryFactory.GetQuery();
			Init(TableName, FieldId, FieldName, null);
		}	
		/// <summary>
		/// Reads the row from the default Query. If there is no reader, Init never runs, so the
		/// fields stay empty and Id reads 0. If no row matches, for example id 7 is missing, the
		/// fields get schema defaults (0 or empty), so Id is 0 and a later Save inserts a new row.
		/// </summary>
		public DbObjectComposite(string TableName, string FieldId, string FieldName, int Id)
		{
			m_MyQuery = QueryFactory.GetQuery();	
			string strQuery = "SELECT * FROM [" + TableName + "] WHERE [" + FieldId + "]=" + Id;
			IDataReader dtrRecord = m_MyQuery.GetReader(strQuery);
			if (dtrRecord == null) 
			{
				m_oException = m_MyQuery.LastException;
				return;
			}
			if (!dtrRecord.Read() )
			{
				dtrRecord.Close();
				m_oException = new Exception("Cannot read the record");
				Init(TableName, FieldId, FieldName, null);
				return;
			}
			// The reader is closed only after Init has copied its values into the fields.
			Init(TableName, FieldId, FieldName, dtrRecord);
			if (dtrRecord != null) dtrRecord.Close();
		}		
		public DbObjectComposite(string ConnectionString, string TableName, string FieldId, string FieldName, DataTable TableSchema, IDataReader Record)
		{
			m_MyQuery = QueryFactory.GetQuery(ConnectionString);
			m_MySchemaTable = TableSchema;
			Init(TableName, FieldId, FieldName, Record);
		}
		public DbObjectComposite(string ConnectionString, string TableName, string FieldId, string FieldName)
		{
			m_MyQuery = QueryFactory.GetQuery(ConnectionString);
			Init(TableName, FieldId, FieldName, null);
		}	
		/// <summary>
		/// Same as the id constructor above, but uses the Query cached for this connection string.
		/// </summary>
		public DbObjectComposite(string ConnectionString, string TableName, string FieldId, string FieldName, int Id)
		{
			m_MyQuery = QueryFactory.GetQuery(ConnectionString);	
			string strQuery = "SELECT * FROM [" + TableName + "] WHERE [" + FieldId + "]=" + Id;
			IDataReader dtrRecord = m_MyQuery.GetReader(strQuery);
			if (dtrRecord == null) 
			{
				m_oException = m_MyQuery.LastException;
				return;
			}
			if (!dtrRecord.Read() )
			{
				dtrRecord.Close();
				m_oException = new Exception("Cannot read the record");
				Init(TableName, FieldId, FieldName, null);
				return;
			}
			Init(TableName, FieldId, FieldName, dtrRecord);
			if (dtrRecord != null) dtrRecord.Close();
		}
		#endregion

		/// <summary>
		/// The schema is fetched only when none was supplied. The id column is flagged
		/// auto-increment here, and AddInHistory clears that flag on its own copy before it builds
		/// its insert.
		/// </summary>
		private void Init(string TableName, string FieldId, string FieldName, System.Data.IDataReader Record)
		{
			m_strTableName = TableName;			
			m_strFieldId = FieldId;
			m_strFieldName = FieldName;			
			if (m_MySchemaTable == null) m_MySchemaTable = m_MyQuery.GetSchemaTable(TableName);
			if (Record == null) m_arrFields = DbObjectFactory.GetDbFieldCollection(m_MySchemaTable);
			else m_arrFields = DbObjectFactory.GetDbFieldCollection(m_MySchemaTable, Record);
			m_arrFields[m_strFieldId].IsAutoIncrement = true;			
		}

		#region DbObject Implementation
		public IDbField this[int Index]
		{
			get { return m_arrFields[Index]; }
			set { m_arrFields[Index] = value; }
		}
		public IDbField this[string Key]
		{
			get { return m_arrFields[Key]; }
			set { m_arrFields[Key] = value; }
		}
		/// <summary>
		/// Returns 0 when the id column is absent, as after a failed read in which Init never ran;
		/// Save treats 0 as a new record.
		/// </summary>
		public int Id
		{
			get 
			{ 
				if (m_arrFields == null) return 0;
				if (!m_arrFields.ContainsField(m_strFieldId)) return 0;
				return this[m_strFieldId].ValueAsInt;
			}
		}
		public string Name
		{
			get { return this[m_strFieldName].ValueAsString; }
			set { this[m_strFieldName].Value = value; }
		}
		public int ApplyTo 
		{
			get
			{
				// ApplyTo is an optional column: the getter gives 0 and the setter does nothing
				// when the table lacks it.
				if (!ContainsField("ApplyTo")) return 0;
				return this["ApplyTo"].ValueAsInt;
			}
			set
			{
				if (!ContainsField("ApplyTo")) return;
				this["ApplyTo"].Value = value;
			}
		}
		public int CreatedBy	
		{
			// CreatedBy reads the UserId column, which Save fills for new rows.
			get { return this["UserId"].ValueAsInt; }
		}
		public double CreationDate
		{
			get { return this["CreationDate"].ValueAsDouble; }			
		}
		public int UpdatedBy	
		{
			get { return this["UpdatedBy"].ValueAsInt; }
		}
		public double UpdateDate
		{
			get { return this["UpdateDate"].ValueAsDouble; }			
		}
		public bool IsDeleted		
		{
			get { return this["isDeleted"].ValueAsBool; }
		}
		/// <summary>
		/// Reads the DeletedBy column written by Delete.
		/// </summary>
		public int DeletedBy	
		{
			get { return this["DeletedBy"].ValueAsInt; }
		}
		public double DeletionDate
		{
			get { return this["DeletionDate"].ValueAsDouble; }			
		}
		public Exception LastException
		{
			get {return m_oException;}
		}
		public string TableName
		{
			get {return m_strTableName;}
		}
		public string FieldId
		{
			get {return m_strFieldId;}
		}
		public string FieldName
		{
			get {return m_strFieldName;}
		}
		public bool ContainsField(string Name)
		{
			return m_arrFields.ContainsField(Name);
		}
		/// <summary>
		/// Only a non-empty Name passes validation. The timestamps are OLE Automation day counts
		/// produced by ToOADate.
		/// </summary>
		public bool Save()
		{
			if (IsInvalidEntry()) return false;
			bool bNew = (this.Id == 0);
			//if the item is new
			if (bNew) 
			{
				// Skipped when UserId is the key column itself, because that column holds this
				// record's own id.
				if (m_strFieldId != "UserId") 
					if (this["UserId"].ValueAsInt == 0) this["UserId"].Value = MelveZo.AppContext.GetUserId();
				this["CreationDate"].Value = DateTime.Now.ToOADate();
			}			
			this["UpdatedBy"].Value = MelveZo.AppContext.GetUserId();
			this["UpdateDate"].Value =  DateTime.Now.ToOADate();
			// bNew was taken before any stamping, so the choice between insert and update depends
			// only on the id the record had on entry.
			if (bNew) return InsertNewRecord();
				return UpdateRecord();
		}
		private bool InsertNewRecord()
		{
			string strQuery = Query.GetInsertQuery(m_strTableName, m_arrFields);
			int nNewId = 0;
			//Add a new record
			bool isSuccess = m_MyQuery.Execute(strQuery, ref nNewId, m_strTableName, m_strFieldId);
			if (isSuccess) 
			{
				this[m_strFieldId].Value = nNewId;				
				AddInHistory();
				return true;
			}
			m_oException = m_MyQuery.LastException;
			return false;
		}
		private bool UpdateRecord()
		{
			// The WHERE clause uses the current Id, so updating a record whose Id is 0 targets the
			// row with id 0.
			string strQuery = Query.GetUpdateQuery(m_strTableName, m_arrFields, " WHERE [" + m_strFieldId + "]=" + Id);
			bool isSuccess = m_MyQuery.Execute(strQuery);
			if (isSuccess) 
			{
				AddInHistory();
				return true;
			}
			//Store the error
			m_oException = m_MyQuery.LastException;
			return isSuccess;
		}
		private void AddInHistory()
		{
			//Duplique our list of field in another list of field
			IDbFieldCollection arrFields = m_arrFields.Clone();
			arrFields[m_strFieldId].IsAutoIncrement = false;
			string strQuery = Query.GetInsertQuery(m_strTableName, arrFields);
			MelveZo.AppSettings cfgSettings = MelveZo.AppSettings.GetInstance();
			Query qHistory = QueryFactory.GetQuery(cfgSettings[MelveZo.AppSettings.eKey.DBReport]);
			// The result of the history insert is ignored, so Save reports only the outcome of the
			// main write.
			qHistory.Execute(strQuery);
		}
		private bool IsInvalidEntry()
		{
			if (this.Name == string.Empty) {
				m_oException = new Exception("The name is empty");
				return true;
			}				
			return false;
		}
		/// <summary>
		/// Soft delete: the row stays, with isDeleted set and the audit columns stamped, and it is
		/// written by UpdateRecord, which also adds a history copy.
		/// </summary>
		public bool Delete()
		{
			this["UpdatedBy"].Value = MelveZo.AppContext.GetUserId();
			this["UpdateDate"].Value = DateTime.Now.ToOADate();
			this["DeletedBy"].Value = MelveZo.AppContext.GetUserId();
			this["DeletionDate"].Value = DateTime.Now.ToOADate();
			this["isDeleted"].Value = true;
			return UpdateRecord();
		}
		/// <summary>
		/// Hard delete: no history copy is made and m_oException is not set on failure.
		/// </summary>
		public bool Remove()
		{
			string strQuery = "DELETE FROM [" + m_strTableName + "] WHERE [" + m_strFieldId + "]=" + Id;
			return m_MyQuery.Execute(strQuery);
		}
		/// <summary>
		/// Clears isDeleted but still overwrites DeletedBy and DeletionDate with the current user
		/// and time.
		/// </summary>
		public bool Restore()
		{
			this["UpdatedBy"].Value = MelveZo.AppContext.GetUserId();
			this["UpdateDate"].Value = DateTime.Now.ToOADate();
			this["DeletedBy"].Value = MelveZo.AppContext.GetUserId();
			this["DeletionDate"].Value = DateTime.Now.ToOADate();
			this["isDeleted"].Value = false;
			return this.UpdateRecord();
		}
		/// <summary>
		/// Uses the default Query and returns false when there is no reader or no matching row.
		/// </summary>
		public static bool IsExist(string TableName, string FieldId, int Id)
		{
			string strQuery = "SELECT [" + FieldId + "] FROM [" + TableName + "] WHERE [" + FieldId + "]=" + Id;
			Query MyQuery = QueryFactory.GetQuery();
			IDataReader dtrRecord = MyQuery.GetReader(strQuery);
			if (dtrRecord == null) return false;
			bool isFound = dtrRecord.Read();	
			dtrRecord.Close();
			return isFound;
		}
		#endregion
		#region GetCheckSum Implementation 
		public string GetMD5() /*Memeber of IMD5 */
		{			
			// The values are joined in a fixed order with no separators, then passed to the engine
			// in MD5 mode.
			string strValues = this.Id.ToString();
			strValues += this.Name;
			strValues += this.CreatedBy.ToString();
			strValues += this.CreationDate.ToString();
			strValues += this.UpdatedBy.ToString();
			strValues += this.UpdateDate.ToString();
			strValues += this.IsDeleted.ToString();
			strValues += this.DeletedBy.ToString();
			strValues += this.DeletionDate.ToString();
			VelreNix.Cryptography.CryptographyEngine me = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.MD5);
			return me.Encrypt(strValues);			
		}
		#endregion
		#region ICloneable Members

		/// <summary>
		/// Each field is cloned into a new collection, while the Query and schema are shared;
		/// LastException is not copied.
		/// </summary>
		public DbObjectComposite Clone()
		{
			DbObjectComposite dboClone = new DbObjectComposite();
			dboClone.m_strTableName = this.m_strTableName;
			dboClone.m_strFieldId = this.m_strFieldId;
			dboClone.m_strFieldName = this.m_strFieldName;
			dboClone.m_MyQuery = this.m_MyQuery;
			dboClone.m_MySchemaTable = this.m_MySchemaTable;
			dboClone.m_arrFields = this.m_arrFields.Clone();
			return dboClone;
		}
		#endregion	
	}
}
