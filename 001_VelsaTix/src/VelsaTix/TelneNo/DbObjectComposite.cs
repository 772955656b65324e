/*
 * Wraps one row of a table named at run time as a collection of fields built from that table's
 * schema, optionally filled from a reader's current row. The id column is flagged auto-increment,
 * and Id being 0 makes Save insert, otherwise update. Delete and Restore switch an isDeleted flag
 * and stamp audit columns through an update, while Remove deletes the row. Each successful insert
 * or update also writes a copy of the row to the same table name on the DbReport connection. Query
 * failures are reported by a false result and LastException.
 */
namespace VelsaTix.TelneNo
{
	using System;
	using System.Data;
	using System.Globalization;
	using global::MelveZo;
	using VelreNix.Cryptography;
	using VelsaTix.LorreLio;
	using AppContext = VelsaTix.MelveZo.AppContext;
	using AppSettings = VelsaTix.MelveZo.AppSettings;

	[Serializable]
	public class DbObjectComposite : IDbObject, IExceptionnable, IMD5, ICloneable<DbObjectComposite>
	{
		/// <summary>
		/// Cached schema; when a constructor is given one, Init does not read it from the database.
		/// </summary>
		private DataTable _mMySchemaTable;
		private Query _mMyQuery;
		/// <summary>
		/// Replaced by Init in every constructor except the parameterless one, which Clone uses
		/// before assigning its own copy.
		/// </summary>
		private IDbFieldCollection _mArrFields = DbObjectFactory.GetDbFieldCollection();

		public DbObjectComposite()
		{
			FieldName = String.Empty;
			FieldId = String.Empty;
			TableName = String.Empty;
		}

		public DbObjectComposite(string tableName, string fieldId, string fieldName, DataTable tableSchema, IDataReader record)
		{
			FieldName = String.Empty;
			FieldId = String.Empty;
			TableName = String.Empty;
			_mMyQuery = QueryFactory.GetQuery();
			_mMySchemaTable = tableSchema;
			Init(tableName, fieldId, fieldName, record);
		}

		public DbObjectComposite(string tableName, string fieldId, string fieldName)
		{
			FieldName = String.Empty;
			FieldId = String.Empty;
			TableName = String.Empty;
			_mMyQuery = QueryFactory.GetQuery();
			Init(tableName, fieldId, fieldName, null);
		}

		/// <summary>
		/// Loads by id; a null reader leaves the object without table, schema or fields beyond the
		/// initial empty collection, and a missing row builds fields from the schema alone while
		/// still setting LastException.
		/// </summary>
		public DbObjectComposite(string tableName, string fieldId, string fieldName, int id)
		{
			FieldName = String.Empty;
			FieldId = String.Empty;
			TableName = String.Empty;
			_mMyQuery = QueryFactory.GetQuery();
			string query = "SELECT * FROM [" + tableName + "] WHERE [" + fieldId + "]=" + id;
			IDataReader record = _mMyQuery.GetReader(query);
			if (record == null)
			{
				LastException = _mMyQuery.LastException;
				return;
			}
			if (!record.Read())
			{
				record.Close();
				LastException = new Exception("Cannot read the record");
				Init(tableName, fieldId, fieldName, null);
				return;
			}
			Init(tableName, fieldId, fieldName, record);
			record.Close();
		}

		public DbObjectComposite(string connectionString, string tableName, string fieldId, string fieldName, DataTable tableSchema, IDataReader record)
		{
			FieldName = String.Empty;
			FieldId = String.Empty;
			TableName = String.Empty;
			_mMyQuery = QueryFactory.GetQuery(connectionString);
			_mMySchemaTable = tableSchema;
			Init(tableName, fieldId, fieldName, record);
		}

		public DbObjectComposite(string connectionString, string tableName, string fieldId, string fieldName)
		{
			FieldName = String.Empty;
			FieldId = String.Empty;
			TableName = String.Empty;
			_mMyQuery = QueryFactory.GetQuery(connectionString);
			Init(tableName, fieldId, fieldName, null);
		}

		public DbObjectComposite(string connectionString, string tableName, string fieldId, string fieldName, int id)
		{
			FieldName = String.Empty;
			FieldId = String.Empty;
			TableName = String.Empty;
			_mMyQuery = QueryFactory.GetQuery(connectionString);

			string query = "SELECT * FROM [" + tableName + "] WHERE [" + fieldId + "]=" + id;
			IDataReader record = _mMyQuery.GetReader(query);
			if (record == null)
			{
				LastException = _mMyQuery.LastException;
				return;
			}
			if (!record.Read())
			{
				record.Close();
				LastException = new Exception("Cannot read the record");
				Init(tableName, fieldId, fieldName, null);
				return;
			}
			Init(tableName, fieldId, fieldName, record);
			record.Close();
		}

		/// <summary>
		/// The field named by fieldId is indexed directly, so it must exist in the schema; its
		/// auto-increment flag is cleared again only on the history copy.
		/// </summary>
		private void Init(string tableName, string fieldId, string fieldName, IDataReader record)
		{
			TableName = tableName;
			FieldId = fieldId;
			FieldName = fieldName;
			if (_mMySchemaTable == null)
			{
				_mMySchemaTable = _mMyQuery.GetSchemaTable(tableName);
			}
			if (record == null)
			{
				_mArrFields = DbObjectFactory.GetDbFieldCollection(this._mMySchemaTable);
			}
			else
			{
				_mArrFields = DbObjectFactory.GetDbFieldCollection(this._mMySchemaTable, record);
			}
			_mArrFields[FieldId].IsAutoIncrement = true;
		}

		public IDbField this[int index]
		{
			get { return _mArrFields[index]; }
			set { _mArrFields[index] = value; }
		}

		public IDbField this[string key]
		{
			get { return _mArrFields[key]; }
			set { _mArrFields[key] = value; }
		}
		#region Public properties
		/// <summary>
		/// 0 when there are no fields or no id field; Save reads 0 as "not stored yet".
		/// </summary>
		public int Id
		{
			get
			{
				if (_mArrFields == null)
				{
					return 0;
				}
				if (_mArrFields.ContainsField(FieldId))
				{
					return this[FieldId].ValueAsInt;
				}
				return 0;
			}
		}

		public string Name
		{
			get { return this[FieldName].ValueAsString; }
			set { this[FieldName].Value = value; }
		}

		/// <summary>
		/// Optional column: reading gives 0 and writing is ignored when the table has no ApplyTo
		/// field.
		/// </summary>
		public int ApplyTo
		{
			get
			{
				if (!ContainsField("ApplyTo"))
				{
					return 0;
				}
				return this["ApplyTo"].ValueAsInt;
			}
			set
			{
				if (!ContainsField("ApplyTo"))
				{
					return;
				}
				this["ApplyTo"].Value = value;
			}
		}

		/// <summary>
		/// Creator is read from the UserId column, which Save fills on insert.
		/// </summary>
		public int CreatedBy
		{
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

		public int DeletedBy
		{
			get { return this["DeletedBy"].ValueAsInt; }
		}

		public double DeletionDate
		{
			get { return this["DeletionDate"].ValueAsDouble; }
		}

		public Exception LastException { get; private set; }

		public string TableName { get; private set; }

		public string FieldId { get; private set; }

		public string FieldName { get; private set; }
		#endregion Public properties

		public bool ContainsField(string name)
		{
			return _mArrFields.ContainsField(name);
		}

		/// <summary>
		/// An empty Name stops the save before any field changes. On insert, UserId is set to the
		/// current user only when the id column is not UserId and UserId is still 0. Dates are OLE
		/// Automation values, days counted from 30 December 1899.
		/// </summary>
		public bool Save()
		{
			if (IsInvalidEntry()) return false;
			bool bInsert = (Id == 0);
			if (bInsert)
			{
				if (FieldId != "UserId" && this["UserId"].ValueAsInt == 0)
				{
					this["UserId"].Value = AppContext.GetUserId();
				}
				this["CreationDate"].Value = DateTime.Now.ToOADate();
			}
			this["UpdatedBy"].Value = AppContext.GetUserId();
			this["UpdateDate"].Value = DateTime.Now.ToOADate();
			if (bInsert)
			{
				return InsertNewRecord();
			}
			return UpdateRecord();
		}

		private bool InsertNewRecord()
		{
			string query = Query.GetInsertQuery(TableName, _mArrFields);
			int id = 0;
			// The ref argument receives the id assigned by the database; writing it back makes Id
			// non-zero, so a later Save updates that row.
			bool saved = _mMyQuery.Execute(query, ref id, TableName, FieldId);
			if (saved)
			{
				this[FieldId].Value = id;
				AddInHistory();
				return true;
			}
			LastException = _mMyQuery.LastException;
			return false;
		}

		private bool UpdateRecord()
		{
			string query = Query.GetUpdateQuery(TableName, _mArrFields, " WHERE [" + FieldId + "]=" + Id);
			if (_mMyQuery.Execute(query))
			{
				AddInHistory();
				return true;
			}
			LastException = _mMyQuery.LastException;
			return false;
		}

		/// <summary>
		/// The clone drops the auto-increment flag so the copy keeps the record's id; the result of
		/// the history insert is not checked and does not affect Save's result.
		/// </summary>
		private void AddInHistory()
		{
			IDbFieldCollection historyFields = _mArrFields.Clone();
			historyFields[FieldId].IsAutoIncrement = false;
			string query = Query.GetInsertQuery(TableName, historyFields);
			AppSettings oSettings = AppSettings.GetInstance();
			Query historyQuery = QueryFactory.GetQuery(oSettings[AppSettings.eKey.DbReport]);
			historyQuery.Execute(query);
		}

		private bool IsInvalidEntry()
		{
			if (Name == string.Empty)
			{
				LastException = new Exception("The name is empty");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Soft delete through an update, so it also writes a history copy; unlike Save it does not
		/// check Name.
		/// </summary>
		public bool Delete()
		{
			this["UpdatedBy"].Value = AppContext.GetUserId();
			this["UpdateDate"].Value = DateTime.Now.ToOADate();
			this["DeletedBy"].Value = AppContext.GetUserId(); ;
			this["DeletionDate"].Value = DateTime.Now.ToOADate();
			this["isDeleted"].Value = true;
			return UpdateRecord();
		}

		/// <summary>
		/// Deletes the row on the object's own connection with no history copy.
		/// </summary>
		public bool Remove()
		{
			string query = "DELETE FROM [" + TableName + "] WHERE [" + FieldId + "]=" + Id;
			return _mMyQuery.Execute(query);
		}

		/// <summary>
		/// Clears isDeleted but still stamps DeletedBy and DeletionDate with the current user and
		/// time.
		/// </summary>
		public bool Restore()
		{
			this["UpdatedBy"].Value = AppContext.GetUserId();
			this["UpdateDate"].Value = DateTime.Now.ToOADate();
			this["DeletedBy"].Value = AppContext.GetUserId(); ;
			this["DeletionDate"].Value = DateTime.Now.ToOADate();
			this["isDeleted"].Value = false;
			return UpdateRecord();
		}

		/// <summary>
		/// Uses the default connection; a null reader counts as not existing.
		/// </summary>
		public static bool IsExist(string tableName, string fieldId, int id)
		{
			string request = "SELECT [" + fieldId + "] FROM [" + tableName + "] WHERE [" + fieldId + "]=" + id;
			Query q = QueryFactory.GetQuery();
			IDataReader dr = q.GetReader(request);
			if (dr == null)
			{
				return false;
			}
			bool exist = dr.Read();
			dr.Close();
			return exist;
		}

		/// <summary>
		/// Id, CreatedBy and CreationDate are formatted with the invariant culture, while the
		/// values after them use default formatting, so the digest can depend on the current
		/// culture.
		/// </summary>
		public string GetMD5()
		{
			string concat = Id.ToString(CultureInfo.InvariantCulture)
				+ Name
				+ CreatedBy.ToString(CultureInfo.InvariantCulture)
				+ CreationDate.ToString(CultureInfo.InvariantCulture)
				+ UpdatedBy
				+ UpdateDate
				+ IsDeleted
				+ DeletedBy
				+ DeletionDate;
			CryptographyEngine oEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.MD5);
			return oEngine.Encrypt(concat);
		}

		/// <summary>
		/// Copies the field collection via its Clone but shares the query object and schema table;
		/// LastException is not carried over.
		/// </summary>
		public DbObjectComposite Clone()
		{
			return new DbObjectComposite
			{
				TableName = TableName,
				FieldId = FieldId,
				FieldName = FieldName,
				_mMyQuery = _mMyQuery,
				_mMySchemaTable = _mMySchemaTable,
				_mArrFields = _mArrFields.Clone()
			};
		}
	}
}
