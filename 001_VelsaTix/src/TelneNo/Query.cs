/*
 * Wraps one ADO.NET connection, either OLE DB or SqlClient, chosen by Init, which also test-opens
 * it and detects whether the provider is Access or SQL. Every public operation first calls
 * OpenDatabase, which lazily creates or reopens that shared connection; commands are built by
 * GetCommand, which may lend a separate pooled SqlConnection through GetFreeConnection while a
 * reader still holds the shared one, and Release or the reader's close gives it back. Failures are
 * caught, stored in m_oException (read through LastException) and reported as a false or null
 * return instead of an exception. Static helpers build INSERT and UPDATE text from field
 * collections, and QueryTransaction carries an ordered list of statements for one Execute call.
 */
using System;

namespace TelneNo
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Data.SqlClient;
	using System.Runtime.Serialization;
	
	/// <summary>
	/// GetObjectData writes only the connection string and the connection type; the connection,
	/// reader, provider and last exception are not part of the serialized data.
	/// </summary>
	[Serializable()]
	public abstract class Query : ISerializable,IDisposable
	{
		/// <summary>
		/// Matched as a substring of the upper-cased OLE DB provider name, so any Jet provider
		/// string containing it is treated as Access.
		/// </summary>
		private const string ACCESS_PROVIDER = "MICROSOFT.JET.OLEDB";
		private const string SQL_PROVIDER = "SQLOLEDB";

		public enum eProvider
		{
			ACCESS,
			SQL
		}

		public const string SCHEMA_TABLE_FIELD_NAME = "COLUMN_NAME";
		public const string SCHEMA_TABLE_FIELD_TYPE = "DATA_TYPE";
		public const int SCHEMA_TABLE_FIELD_TYPE_TEXT = 130;

		#region attributes

		private string m_strConnectionString = string.Empty;
		/// <summary>
		/// May be overwritten by Init: a connection string with no Provider= keyword forces
		/// SqlConnection even if OLE DB was requested.
		/// </summary>
		protected QueryFactory.eConnectionType m_nConnectionType;
		protected Exception m_oException;
		private Query.eProvider m_nProvider = Query.eProvider.SQL;

		/// <summary>
		/// Created once and shared by every call; OpenDatabase reopens it when closed, and it is
		/// closed only by Dispose.
		/// </summary>
		private IDbConnection m_oDbConnection;
		/// <summary>
		/// Last reader opened on the shared connection; GetFreeConnection checks it to decide
		/// whether a command must borrow another connection.
		/// </summary>
		private IDataReader m_oReader;

		#endregion attributes

		#region private functions

		/// <summary>
		/// Returns true only if the connection could be opened. For example "Data
		/// Source=srv;Initial Catalog=db" has no PROVIDER=, so the SqlClient type is used and the
		/// provider becomes SQL.
		/// </summary>
		protected bool Init(string ConnectionString)
		{
			this.m_strConnectionString = ConnectionString;

			try
			{
				// a connection string without a Provider= keyword is a SqlClient one
				if (ConnectionString.ToUpper().IndexOf("PROVIDER=") == -1)
					this.m_nConnectionType = QueryFactory.eConnectionType.SqlConnection;
				if (this.m_nConnectionType == QueryFactory.eConnectionType.OleDbConnection)
				{
					this.m_oDbConnection = new OleDbConnection(this.m_strConnectionString);
				}
				else
				{
					this.m_oDbConnection = new SqlConnection(this.m_strConnectionString);
				}

				// Opening here makes a bad connection string or an unreachable server fail inside
				// Init, which then returns false with the error in m_oException.
				this.m_oDbConnection.Open();
				if (this.m_nConnectionType == QueryFactory.eConnectionType.OleDbConnection)
				{
					string Provider = ((OleDbConnection)this.m_oDbConnection).Provider.ToUpper();
					if (Provider.IndexOf(ACCESS_PROVIDER) != -1)
					{
						this.m_nProvider = Query.eProvider.ACCESS;
					}
					else
					{
						this.m_nProvider = Query.eProvider.SQL;
					}
				}
				if (this.m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
				{
					this.m_nProvider = Query.eProvider.SQL;
				}

				// The connection object stays in m_oDbConnection after closing, so OpenDatabase
				// later reopens the same instance.
				this.m_oDbConnection.Close();
				return true;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				return false;
			}
		}

		/// <summary>
		/// The type must be stored first because the single-argument Init reads m_nConnectionType
		/// when choosing the connection class.
		/// </summary>
		protected bool Init(QueryFactory.eConnectionType ConnectionType,
			string ConnectionString)
		{
			this.m_nConnectionType = ConnectionType;
			return Init(ConnectionString);
		}
		#endregion private functions

		#region public functions

		public string ConnectionString
		{
			get
			{
				return this.m_strConnectionString;
			}
			// Changing the string does not touch an existing m_oDbConnection; it only affects
			// connections created afterwards, such as those GetFreeConnection borrows.
			set
			{
				this.m_strConnectionString = value;
			}
		}

		public Query.eProvider Provider
		{
			get
			{
				return this.m_nProvider;
			}
			// Only decides how Execute with an identity value reads the new id.
			set
			{
				this.m_nProvider = value;
			}
		}

		/// <summary>
		/// Never reset on success, so it can still hold the error of an earlier call.
		/// </summary>
		public Exception LastException
		{
			get
			{
				return this.m_oException;
			}
		}

		/// <summary>
		/// Opens only when the connection is missing or in the Closed state; any other state counts
		/// as usable and returns true.
		/// </summary>
		private bool OpenDatabase()
		{
			bool bNeedOpen = false;
			if (this.m_oDbConnection == null)
				bNeedOpen = true;

			if (!bNeedOpen)
				bNeedOpen = (this.m_oDbConnection.State == ConnectionState.Closed);

			if (!bNeedOpen)
				return true;

			try
			{

				if (this.m_oDbConnection == null)
				{
					if (this.m_nConnectionType == QueryFactory.eConnectionType.OleDbConnection)
					{
						this.m_oDbConnection = new OleDbConnection(this.m_strConnectionString);
					}
					else
					{
						this.m_oDbConnection = new SqlConnection(this.m_strConnectionString);
					}
				}

				this.m_oDbConnection.Open();
				return true;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				return false;
			}
		}

		/// <summary>
		/// Returns true when there is nothing to close.
		/// </summary>
		private bool CloseDatabase()
		{
			if ((this.m_oDbConnection != null) && (this.m_oDbConnection.State == ConnectionState.Open))
			{
				try
				{
					this.m_oDbConnection.Close();
					return true;
				}
				catch (Exception ex)
				{
					this.m_oException = ex;
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// The command has no text yet; Execute(QueryTransaction) sets it for each statement.
		/// </summary>
		private IDbCommand GetCommand()
		{
			IDbCommand oCommand = null;
			if (this.m_nConnectionType == QueryFactory.eConnectionType.OleDbConnection)
			{
				oCommand = new OleDbCommand();
			}
			else if (this.m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
			{
				oCommand = new SqlCommand();
			}
			else
			{
				return null;
			}

			oCommand.Connection = this.GetFreeConnection();
			return oCommand;
		}

		/// <summary>
		/// The OLE DB branch binds the shared connection directly, while SqlClient goes through
		/// GetFreeConnection so an open reader does not block the command.
		/// </summary>
		private IDbCommand GetCommand(string SQLQuery)
		{
			if (this.m_nConnectionType == QueryFactory.eConnectionType.OleDbConnection)
			{
				return new OleDbCommand(SQLQuery, (OleDbConnection)this.m_oDbConnection);
			}
			else if (this.m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
			{
				return new SqlCommand(SQLQuery, (SqlConnection)this.GetFreeConnection());
			}

			return null;
		}


		/// <summary>
		/// SqlClient runs one reader at a time on a connection, where OLE DB opened more by itself: while a
		/// reader is still open on the shared connection, a command gets a pooled connection of its own,
		/// closed with its reader or after the command.
		/// </summary>
		private IDbConnection GetFreeConnection()
		{
			// Example: a SqlClient reader from GetReader is still open, so a new pooled connection
			// is opened for this command; if that open fails, the error is recorded and the shared
			// connection is returned anyway.
			if (!(this.m_oDbConnection is SqlConnection) || this.m_oReader == null || this.m_oReader.IsClosed)
				return this.m_oDbConnection;
			SqlConnection oConnection = new SqlConnection(this.m_strConnectionString);
			try
			{
				oConnection.Open();
				return oConnection;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				return this.m_oDbConnection;
			}
		}

		/// <summary>
		/// Closes only borrowed connections; the shared one stays open for later calls.
		/// </summary>
		private void Release(IDbCommand oCommand)
		{
			if (oCommand != null && oCommand.Connection != this.m_oDbConnection)
				oCommand.Connection.Close();
		}

		/// <summary>
		/// A borrowed connection is closed together with its reader by
		/// CommandBehavior.CloseConnection; a reader on the shared connection is remembered in
		/// m_oReader so later commands avoid that connection while it stays open.
		/// </summary>
		private IDataReader ExecuteReader(IDbCommand oCommand)
		{
			if (oCommand.Connection != this.m_oDbConnection)
				return oCommand.ExecuteReader(CommandBehavior.CloseConnection);
			return this.m_oReader = oCommand.ExecuteReader(CommandBehavior.Default);
		}

		public bool Execute(string SQLQuery)
		{
			if (!OpenDatabase())
				return false;

			IDbCommand oCommand = GetCommand(SQLQuery);
			try
			{
				oCommand.ExecuteNonQuery();
				return true;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				// The failing statement's text is attached to the exception under the key "query".
				this.m_oException.Data.Add("query", SQLQuery);
				return false;
			}
			finally
			{
				this.Release(oCommand);
			}
		}

		public bool Execute(string SQLQuery, ref int Value, string TableName, string FieldName)
		{
			if (!OpenDatabase())
			{
				return false;
			}

			IDbCommand oCommand = this.GetCommand(SQLQuery);
			try
			{
				// the new id comes from this insert's own session: SQL Server reads it in the same batch,
				// Access (one statement a command) right after, on the same connection
				if (this.m_nProvider == Query.eProvider.ACCESS)
				{
					oCommand.ExecuteNonQuery();
					oCommand.CommandText = "SELECT @@IDENTITY";
				}
				else
					oCommand.CommandText += ";SELECT SCOPE_IDENTITY()";
				// With SQL the command text becomes, for example, "INSERT INTO [T] ([a]) VALUES
				// (1);SELECT SCOPE_IDENTITY()". If the scalar is null, ToString throws, which is
				// caught and the method returns false.
				Value = MelveZo.Converter.ToInt(oCommand.ExecuteScalar().ToString());
				return true;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				return false;
			}
			finally
			{
				this.Release(oCommand);
			}
		}

		/// <summary>
		/// Execute a Transaction
		/// </summary>
		/// <param name="Transaction">Transaction collection</param>
		public bool Execute(QueryTransaction Transaction)
		{
			if (!OpenDatabase())
				return false;

			// One command is reused and its text replaced for each entry, in list order.
			IDbCommand oCommand = this.GetCommand();
			string Query = string.Empty;

			try
			{
				for (int i = 0; i < Transaction.Count; i++)
				{
					Query = Transaction[i];
					oCommand.CommandText = Query;
					oCommand.ExecuteNonQuery();
				}

				return true;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				// Statements before the failing one have already run; the rest are skipped, and
				// the failing text is stored under "query".
				this.m_oException.Data.Add("query", Query);
				return false;
			}
			finally
			{
				this.Release(oCommand);
			}
		}
		public IDataReader GetReader(string SQLQuery)
		{
			// An empty Hashtable, so no parameters are bound.
			return this.GetReader(SQLQuery, new System.Collections.Hashtable());
		}

		/// <summary>
		/// Reads with the values bound as command parameters (keys like "@id").
		/// </summary>
		public IDataReader GetReader(string SQLQuery, System.Collections.IDictionary Parameters)
		{
			// The caller owns the returned reader and must close it; until then, SqlClient
			// commands on this object borrow other connections.
			if (!OpenDatabase())
				return null;

			IDbCommand oCommand = GetCommand(SQLQuery);
			try
			{
				foreach (System.Collections.DictionaryEntry Entry in Parameters)
				{
					IDbDataParameter oParameter = oCommand.CreateParameter();
					oParameter.ParameterName = Entry.Key.ToString();
					// A null value is sent as DBNull.Value.
					oParameter.Value = Entry.Value ?? DBNull.Value;
					oCommand.Parameters.Add(oParameter);
				}
				return this.ExecuteReader(oCommand);
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				// The command's borrowed connection, if any, is closed before returning null.
				this.Release(oCommand);
				return null;
			}
		}

		public DataTable GetSchemaDatabase()
		{
			if (!OpenDatabase())
				return null;

			try
			{
				DataTable oSchemaTable = null;
				if (this.m_nConnectionType == QueryFactory.eConnectionType.OleDbConnection)
				{
					// All-null restrictions list every table; the shared connection is left open.
					oSchemaTable = ((OleDbConnection)this.m_oDbConnection).GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
						new object[] { null, null, null, null });
				}
				else if (this.m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
				{
					oSchemaTable = ((SqlConnection)this.m_oDbConnection).GetSchema("Tables");
				}

				return oSchemaTable;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				return null;
			}
		}

		public DataTable GetSchemaTable(string TableName)
		{
			if (!OpenDatabase())
				return null;

			try
			{
				DataTable oSchemaTable = null;
				if (this.m_nConnectionType == QueryFactory.eConnectionType.OleDbConnection)
				{
					// The third restriction is the table name, so only that table's columns are
					// returned.
					oSchemaTable = ((OleDbConnection)this.m_oDbConnection).GetOleDbSchemaTable(OleDbSchemaGuid.Columns,
						new object[] { null, null, TableName, null });
				}
				else if (this.m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
				{
					SqlConnection oConnection = (SqlConnection)this.GetFreeConnection();
					oSchemaTable = oConnection.GetSchema("Columns", new string[] { null, null, TableName, null });
					if (oConnection != this.m_oDbConnection)
						oConnection.Close();
					// SqlClient names the types; the callers read OLE DB type codes (130 = text)
					oSchemaTable.Columns[SCHEMA_TABLE_FIELD_TYPE].ColumnName = "TYPE_NAME";
					// A new integer column replaces the renamed one: "nvarchar" or "ntext" gives
					// 130, while "int" gives 3.
					oSchemaTable.Columns.Add(SCHEMA_TABLE_FIELD_TYPE, typeof(int));
					foreach (DataRow Row in oSchemaTable.Rows)
						Row[SCHEMA_TABLE_FIELD_TYPE] = Row["TYPE_NAME"].ToString().EndsWith("char") || Row["TYPE_NAME"].ToString().EndsWith("text") ? SCHEMA_TABLE_FIELD_TYPE_TEXT : 3;
				}

				return oSchemaTable;
			}
			catch (Exception ex)
			{
				this.m_oException = ex;
				return null;
			}
		}

		/// <summary>
		/// Auto-increment fields are skipped and names are bracketed; values are placed exactly as
		/// GetValueForQuery returns them. With fields Id (auto-increment) and Name the text is
		/// "INSERT INTO [T] ([Name]) VALUES ( " followed by Name's value and ")".
		/// </summary>
		public static string GetInsertQuery(string TableName, IDbFieldCollection Fields)
		{
			string FieldValues = "";
			string Values = "";
			int i;
			for (i = 0; i < Fields.Count; i++)
			{
				if (!Fields[i].IsAutoIncrement)
				{
					if (FieldValues != "")
					{
						FieldValues += ",";
						Values += ",";
					}
					FieldValues += "[" + Fields[i].Name + "]";
					Values += Fields[i].GetValueForQuery();
				}
			}

			string Query = "INSERT INTO [" + TableName + "] (" + FieldValues + ") VALUES ( " + Values + ")";
			return Query;
		}

		/// <summary>
		/// No condition is added, so the statement applies to every row of the table.
		/// </summary>
		public static string GetUpdateQuery(string TableName, IDbFieldCollection Fields)
		{
			string FieldValues = "";
			int i;
			for (i = 0; i < Fields.Count; i++)
			{
				if (!Fields[i].IsAutoIncrement)
				{
					if (FieldValues != "")
					{
						FieldValues += ",";
					}
					FieldValues += "[" + Fields[i].Name + "]=" + Fields[i].GetValueForQuery();
				}
			}
			string Query = "UPDATE [" + TableName + "] SET " + FieldValues;
			return Query;
		}

		public static string GetUpdateQuery(string TableName, IDbFieldCollection Fields, string SQLCondition)
		{
			// The condition is appended after one space and must carry its own WHERE keyword, e.g.
			// "WHERE [Id]=3".
			string Query = GetUpdateQuery(TableName, Fields) + " " + SQLCondition;
			return Query;
		}

		/// <summary>
		/// Null becomes empty and each single quote is doubled ("O'Neil" gives "O''Neil"); no
		/// surrounding quotes are added.
		/// </summary>
		public static string FormatString(string Value)
		{
			string ReturnValue = Value;
			if (Value == null)
				ReturnValue = string.Empty;

			ReturnValue = ReturnValue.Replace("'", "''");
			return ReturnValue;
		}

		public static string FormatBoolean(object Value)
		{
			// True is written as "-1", anything else as "0".
			bool bValue = MelveZo.Converter.ToBoolean(Value);
			if (bValue)
				return "-1";

			return "0";
		}

		#endregion public functions

		#region IDisposable Members
		private bool disposedValue = false;
		/// <summary>
		/// Closes the shared connection only on the first call and always returns true.
		/// </summary>
		protected bool Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
				CloseDatabase();
			}
			this.disposedValue = true;

			return this.disposedValue;
		}
		
		public void Dispose()
		{
			// Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion 

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("connectionString", this.m_strConnectionString);
			info.AddValue("connectionType", (int)this.m_nConnectionType);
		}

		#endregion
	}

	/// <summary>
	/// Ordered SQL statements run one by one by Query.Execute(QueryTransaction); the indexer
	/// returns each stored item through ToString.
	/// </summary>
	public class QueryTransaction : System.Collections.CollectionBase
	{
		public QueryTransaction()
		{ }

		public string this[int Index]
		{
			get
			{
				return List[Index].ToString();
			}
			set
			{
				List[Index] = value;
			}
		}

		public void Add(string SQLQuery)
		{
			List.Add(SQLQuery);
		}
	}
}
