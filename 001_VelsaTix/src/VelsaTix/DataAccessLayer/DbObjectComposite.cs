/*
 * Wraps one database row as a set of named fields and adds the audit and lifecycle behaviour
 * shared by the typed objects. A row comes either from a reader already positioned on it or by id
 * through the thread's default Query, and Init turns it into a field collection shaped by the
 * schema's column types. Save chooses between insert and update from Id and stamps the created and
 * updated audit columns with the context user and OLE Automation dates. Delete and Restore flip
 * IsDeleted through the same update path, while Remove erases the row. Most failures do not throw:
 * the operation returns false and leaves the cause in LastException.
 */
using System;
using System.Data;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Security.Cryptography;
using System.Globalization;

namespace VelsaTix.DataAccessLayer
{
	/// <summary>
	/// Implements the IDbObject interface
	/// </summary>
	[Serializable()]
	public class DbObjectComposite : IDbObject, IExceptionnable, IMd5, ICloneable<DbObjectComposite>
	{
		readonly Query _query;
		readonly IContext _context;
		/// <summary>
		/// Starts as an empty collection so Id and ContainsField still answer (0 and false) when
		/// the id constructor returns early after a failed query; Init replaces it otherwise.
		/// </summary>
		IDbFieldCollection _fields = DbObjectFactory.GetDbFieldCollection();


		/// <summary>
		/// A null record gives every schema column its type default; a non-null record must already
		/// be positioned on a row, because Init reads the current row's values.
		/// </summary>
		public DbObjectComposite(IContext context, ITableSchemaEntity schemaEntity, IDataReader record = null)
		{
			_context = context;
			SchemaEntity = schemaEntity;
			_query = QueryFactory.GetQuery();

			Init(record);
		}

		public DbObjectComposite(IContext context, ITableSchemaEntity schemaEntity, int id)
		{
			_context = context;
			SchemaEntity = schemaEntity;
			_query = QueryFactory.GetQuery();

			string sqlQuery = "SELECT * FROM [" + SchemaEntity.TableName + "] WHERE [" + SchemaEntity.Id + "]=" + id;
			IDataReader record = _query.GetReader(sqlQuery);
			// A null reader means the query failed; _fields then stays the empty initial
			// collection and Id reads 0.
			if (record == null)
			{
				LastException = _query.LastException;
				return;
			}

			// No row for the id: the object falls back to a blank record built from the schema,
			// with Id 0, while LastException still reports the miss.
			if (!record.Read())
			{
				record.Close();
				LastException = new Exception("Cannot read the record");
				Init();

				return;
			}

			// Values are copied out of the reader by Init, which is why the reader can only be
			// closed afterwards.
			Init(record);
			record.Close();
		}

		private void Init(IDataReader record = null)
		{			
			_fields = record == null ? DbObjectFactory.GetDbFieldCollection(SchemaEntity.InternalSchema) : DbObjectFactory.GetDbFieldCollection(SchemaEntity.InternalSchema, record);
			// The flag is carried over by Clone and written as the isAutoIncrement attribute in
			// the field XML.
			_fields[SchemaEntity.Id].IsAutoIncrement = true;
		}

		#region IDbObject Members

		public IDbField this[int index]
		{
			get { return _fields[index]; }
			set { _fields[index] = value; }
		}

		public IDbField this[string key]
		{
			get { return _fields[key]; }
			set { _fields[key] = value; }
		}

		public int Id
		{
			get
			{
				if (_fields == null)
					return 0;
				// Returns 0 when there is no id column, and Save treats an Id of 0 as a new
				// record.
				return !_fields.ContainsField(SchemaEntity.Id) ? 0 : this[SchemaEntity.Id].ValueAsInt;
			}
		}

		public string Name
		{
			get { return this[SchemaEntity.Name].ValueAsString; }
			set { this[SchemaEntity.Name].Value = value; }
		}

		public int ApplyTo
		{
			// ApplyTo is optional in the schema: reading a missing column yields 0 and writing to
			// one is silently dropped.
			get { return !ContainsField("ApplyTo") ? 0 : this["ApplyTo"].ValueAsInt; }
			set
			{
				if (!ContainsField("ApplyTo"))
					return;
				this["ApplyTo"].Value = value;
			}
		}

		public int CreatedBy
		{
			get { return this[SchemaEntity.CreatedBy].ValueAsInt; }
		}

		/// <summary>
		/// The timestamp properties hold OLE Automation dates as written by Save, Delete and
		/// Restore: days as a double, with the time of day in the fraction.
		/// </summary>
		public double CreatedAt
		{
			get { return this[SchemaEntity.CreatedAt].ValueAsDouble; }
		}

		public int UpdatedBy
		{
			get { return this[SchemaEntity.UpdatedBy].ValueAsInt; }
		}

		public double UpdatedAt
		{
			get { return this[SchemaEntity.UpdatedAt].ValueAsDouble; }
		}

		public bool IsDeleted
		{
			get { return this[SchemaEntity.IsDeleted].ValueAsBool; }
		}

		public int DeletedBy
		{
			get { return this[SchemaEntity.DeletedBy].ValueAsInt; }
		}

		public double DeletedAt
		{
			get { return this[SchemaEntity.DeletedAt].ValueAsDouble; }
		}

		public string FriendlyTypeName
		{
			get { return string.Empty; }
		}

		public Exception LastException { get; private set; }

		public ITableSchemaEntity SchemaEntity { get; private set; }


		public bool ContainsField(string name)
		{
			return _fields.ContainsField(name);
		}

		public bool Save()
		{
			if (IsInvalidEntry())
				return false;

			// Example: a blank record has Id 0, so CreatedBy is filled from the current user
			// unless already set, CreatedAt is stamped and InsertNewRecord runs; after success Id
			// holds the generated value, so the next Save goes to UpdateRecord.
			bool isNewRecord = Id == 0;
			if (isNewRecord)
			{
				if (this[SchemaEntity.CreatedBy].ValueAsInt == 0)
				{
					this[SchemaEntity.CreatedBy].Value = _context.User.Id;
				}
				this[SchemaEntity.CreatedAt].Value = DateTime.Now.ToOADate();
			}

			this[SchemaEntity.UpdatedBy].Value = _context.User.Id;
			this[SchemaEntity.UpdatedAt].Value = DateTime.Now.ToOADate();

			return isNewRecord ? InsertNewRecord() : UpdateRecord();
		}

		private bool InsertNewRecord()
		{
			string query = Query.GetInsertQuery(SchemaEntity.TableName, _fields);

			int insertId = 0;
			// Execute fills insertId with the new row's id for the given table and id column;
			// copying it into the id field is what turns later saves into updates.
			bool success = _query.Execute(query, ref insertId, SchemaEntity.TableName, SchemaEntity.Id);
			if (success)
			{
				this[SchemaEntity.Id].Value = insertId;
				return true;
			}

			LastException = _query.LastException;
			return false;
		}

		private bool UpdateRecord()
		{
			// Every field in the collection goes into the update; the WHERE clause limits it to
			// the row with the current Id.
			string query = Query.GetUpdateQuery(SchemaEntity.TableName, _fields, " WHERE [" + SchemaEntity.Id + "]=" + Id);
			if (_query.Execute(query))
			{
				return true;
			}

			LastException = _query.LastException;
			return false;
		}

		/// <summary>
		/// Returns true, meaning invalid, when there is no user in the context or the name field is
		/// empty, and sets LastException in each case; the name check expects the schema to have a
		/// name column.
		/// </summary>
		private bool IsInvalidEntry()
		{
			if (_context == null || _context.User == null)
			{
				LastException = new CurrentUserNotFoundException();
				return true;
			}

			if (Name == string.Empty)
			{
				LastException = new Exception("The name is empty");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Soft delete: the row stays in place and only its audit columns and IsDeleted flag
		/// change, persisted through UpdateRecord.
		/// </summary>
		public bool Delete()
		{
			if (_context == null || _context.User == null)
			{
				LastException = new CurrentUserNotFoundException();
				return false;
			}

			this[SchemaEntity.UpdatedBy].Value = _context.User.Id;
			this[SchemaEntity.UpdatedAt].Value = DateTime.Now.ToOADate();
			this[SchemaEntity.DeletedBy].Value = _context.User.Id;
			this[SchemaEntity.DeletedAt].Value = DateTime.Now.ToOADate();
			this[SchemaEntity.IsDeleted].Value = true;

			return UpdateRecord();
		}

		/// <summary>
		/// Physically deletes the row; unlike Delete, it needs no current user and sets nothing in
		/// LastException.
		/// </summary>
		public bool Remove()
		{
			string query = "DELETE FROM [" + SchemaEntity.TableName + "] WHERE [" + SchemaEntity.Id + "]=" + Id;

			return _query.Execute(query);
		}

		/// <summary>
		/// Clears IsDeleted and stamps the same four audit columns as Delete, so DeletedBy and
		/// DeletedAt end up holding the restoring user and time.
		/// </summary>
		public bool Restore()
		{
			if (_context == null || _context.User == null)
			{
				LastException = new CurrentUserNotFoundException();
				return false;
			}

			this[SchemaEntity.UpdatedBy].Value = _context.User.Id;
			this[SchemaEntity.UpdatedAt].Value = DateTime.Now.ToOADate();
			this[SchemaEntity.DeletedBy].Value = _context.User.Id;
			this[SchemaEntity.DeletedAt].Value = DateTime.Now.ToOADate();
			this[SchemaEntity.IsDeleted].Value = false;

			return UpdateRecord();
		}

		/// <summary>
		/// Returns false both when the query fails (null reader) and when no row matches, so the
		/// caller cannot tell a failure from absence.
		/// </summary>
		public static bool IsExist(string tableName, string fieldId, int id)
		{
			string query = "SELECT [" + fieldId + "] FROM [" + tableName + "] WHERE [" + fieldId + "]=" + id;
			Query query1 = QueryFactory.GetQuery();
			IDataReader reader = query1.GetReader(query);
			if (reader == null)
				return false;
			bool exist = reader.Read();
			reader.Close();
			return exist;
		}

		public string GetMd5()
		{
			// Joins the id, name and audit values into one string and hashes it, so the result
			// changes when any of these columns changes; the first four values use the invariant
			// culture and the rest use default string conversion.
			string sData = Id.ToString(CultureInfo.InvariantCulture)
			               + Name + CreatedBy.ToString(CultureInfo.InvariantCulture)
			               + CreatedAt.ToString(CultureInfo.InvariantCulture) + UpdatedBy
			               + UpdatedAt + IsDeleted + DeletedBy + DeletedAt;

			var engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Md5);
			return engine.Encrypt(sData);
		}

		public DbObjectComposite Clone()
		{
			// The constructor first builds a blank field set from the schema, and the object
			// initializer then replaces it with a copy of this object's fields; LastException is
			// not carried over.
			return new DbObjectComposite(_context, SchemaEntity) { _fields = _fields.Clone() };
		}

		#endregion
	}
}
