/*
 * Creates and caches database query objects and runs SQL text through them over either an OLE DB
 * or a SQL Server connection, chosen by a connection type. QueryFactory keeps one Query per
 * upper-cased connection string (plus type, when given) and one default Query built from
 * application settings; before returning any of them it calls Refresh if that Query holds a
 * recorded error. A Query opens its connection on first use and leaves it open until Refresh or
 * Dispose closes it. Failures are stored in LastException and signalled by false or null returns
 * rather than thrown. Static helpers build INSERT and UPDATE text from a field collection, and
 * QueryTransaction holds a list of statements run in order.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using MelveZo;
using VelsaTix.MelveZo;

namespace VelsaTix.TelneNo
{
	#region QueryFactory
	public sealed class QueryFactory
	{
		//======================================================================
		/// <summary>
		/// Would be created as the default query.
		/// </summary>
		//======================================================================
		private static Query _defaultQuery;

		//======================================================================
		/// <summary>
		/// All the different query created.
		/// </summary>
		//======================================================================
		private static readonly System.Collections.Hashtable Queries = new System.Collections.Hashtable();

		//======================================================================
		public static Query GetQuery()
		{
			// The default instance is built on the first call and the same object is returned on
			// every later call.
			if (_defaultQuery == null)
			{
				_defaultQuery = new DefaultQuery();
			}
			// A stored error only closes the connection and clears LastException; the next
			// operation reopens it through OpenDatabase.
			if (_defaultQuery.LastException != null)
			{
				_defaultQuery.Refresh();
			}
			return _defaultQuery;
		}

		//======================================================================
		/// <summary>
		/// Create a Query for the given connectionString.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		//======================================================================
		public static Query GetQuery(string connectionString)
		{
			// The key is upper-cased, so strings differing only in letter case share one instance;
			// this overload leaves ConnectionType at its default of OleDbConnection.
			if (!Queries.ContainsKey(connectionString.ToUpper()))
			{
				Queries.Add(connectionString.ToUpper(), new DefaultQuery(connectionString));
			}
			DefaultQuery oQuery = (DefaultQuery)Queries[connectionString.ToUpper()];
			if (oQuery.LastException!=null)
			{
				oQuery.Refresh();
			}
			return oQuery;
		}

		//======================================================================
		/// <summary>
		/// Create a Query for the given connectionType and connectionString.
		/// </summary>
		/// <param name="connectionType">eConnectionType</param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		//======================================================================
		public static Query GetQuery(eConnectionType connectionType, string connectionString)
		{
			// The enum name is prepended to the key, e.g. SqlConnection with "server=x" gives
			// "SqlConnectionSERVER=X", so this cache entry is separate from the one the
			// single-argument overload makes for the same string.
			string key = connectionType+connectionString.ToUpper();
			if (!Queries.ContainsKey(key))
			{
				Queries.Add(key, new DefaultQuery(connectionType, connectionString));
			}
			DefaultQuery oQuery = (DefaultQuery)Queries[key];
			if (oQuery.LastException != null)
			{
				oQuery.Refresh();
			}
			return oQuery;
		}

		//======================================================================
		[Serializable]
		private class DefaultQuery : Query
		{
			//======================================================================
			/// <summary>
			/// default constructor
			/// </summary>
			//======================================================================
			public DefaultQuery()
			{
				// Reads the DbMain entry from the application settings; the OLE DB type applies
				// because ConnectionType is not set first.
				AppSettings appSetting	= AppSettings.GetInstance();
				Init(appSetting[AppSettings.eKey.DbMain]);
			}

			//======================================================================
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="connectionString">Should be a OleDbConnection connection string.</param>
			//======================================================================
			public DefaultQuery(string connectionString)
			{
				Init(connectionString);
			}

			//======================================================================
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="connectionType">eConnectionType</param>
			/// <param name="connectionString">Dependant on the connectionType.</param>
			//======================================================================
			public DefaultQuery(eConnectionType connectionType, string connectionString)
			{
				Init(connectionType, connectionString);
			}

			//======================================================================
			protected DefaultQuery(SerializationInfo info, StreamingContext context)
			{
				// Restores only the two values written by GetObjectData and does not call Init, so
				// Provider keeps the base constructor's SQL value and the connection is created on
				// first use.
				ConnectionString = info.GetString("connectionString");
				ConnectionType = (QueryFactory.eConnectionType)info.GetInt32("connectionType");
			}
		}

		//======================================================================
		public enum eConnectionType
		{
			/// <summary>
			/// GetObjectData stores these as integers, so the numeric values must stay stable for
			/// serialized data to read back.
			/// </summary>
			OleDbConnection = 0,
			SqlConnection = 1
		}
	}
	#endregion QueryFactory

	#region Query
	//======================================================================
	[Serializable]
	public abstract class Query : ISerializable, IDisposable
	{
		//======================================================================
		public enum eProvider
		{
			/// <summary>
			/// Init picks Access when the OLE DB provider name contains the Jet provider text; any
			/// other provider, OLE DB or SQL Server, gives SQL.
			/// </summary>
			Access = 0,
			SQL
		}

		//======================================================================
		public string ConnectionString{get;set;}
		public eProvider Provider{get;set;}
		/// <summary>
		/// Defaults to OleDbConnection (0) until Init with a type sets it; every connection and
		/// command factory below branches on it.
		/// </summary>
		protected QueryFactory.eConnectionType ConnectionType;
		/// <summary>
		/// Only Refresh and the constructor clear this, so an error stays visible after later calls
		/// succeed.
		/// </summary>
		public Exception LastException{get;protected set;}


		//======================================================================
		private const string AccessProvider = "MICROSOFT.JET.OLEDB";

		//======================================================================
		public void Refresh()
		{
			// Closes the connection but keeps the connection object, so the next OpenDatabase
			// reopens it with the same connection string.
			CloseDatabase();
			LastException = null;
		}

		//======================================================================
		public const string SchemaTableFieldName = "COLUMN_NAME";
		public const string SchemaTableFieldType = "DATA_TYPE";
		public const int SchemaTableFieldTypeText = 130;

		#region Initialiser

		/// <summary>
		/// Opens the connection once to check it and to learn the provider, then closes it. On
		/// failure it stores the exception and returns false; the constructors ignore that result,
		/// so a failed Init leaves LastException set for the factory to refresh.
		/// </summary>
		protected bool Init(string connectionString)
		{
			ConnectionString = connectionString;
			try
			{
				if (ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
					_dbConnection = new OleDbConnection(ConnectionString);
				else
					_dbConnection = new SqlConnection(ConnectionString);

				_dbConnection.Open();

				if (ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
				{
					string sProvider = ((OleDbConnection)_dbConnection).Provider.ToUpper();

					// The provider name is upper-cased before an ordinal search, so a name such as
					// Microsoft.Jet.OLEDB in any letter case matches.
					Provider = (sProvider.IndexOf(AccessProvider, StringComparison.Ordinal)!=-1)? eProvider.Access:eProvider.SQL;
				}

				if (ConnectionType == QueryFactory.eConnectionType.SqlConnection)
					Provider = Query.eProvider.SQL;
				

				// The connection object is kept after closing so OpenDatabase can reopen it
				// without building a new one.
				_dbConnection.Close();
				return true;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return false;
			}
		}

		/// <summary>
		/// The type must be set before Init runs, because Init chooses the connection class from
		/// it.
		/// </summary>
		protected bool Init(QueryFactory.eConnectionType connectionType, string connectionString)
		{
			ConnectionType = connectionType;
			return Init(connectionString);
		}

		#endregion Initialiser

		protected Query()
		{
			LastException = null;
			Provider = Query.eProvider.SQL;
			ConnectionString = string.Empty;
		}

		
		//======================================================================
		private IDbConnection _dbConnection;
		/// <summary>
		/// Does nothing and returns true when a connection exists in any state other than Closed.
		/// It builds the connection only when none exists, which happens when Init failed before
		/// assigning it. An open error is stored and reported as false.
		/// </summary>
		private bool OpenDatabase()
		{
			bool ret;
			ret = (_dbConnection==null);
			if (!ret)
			{
				ret = (_dbConnection.State == ConnectionState.Closed);
			}
			if (!ret)
			{
				return true;
			}

			try
			{
				if (_dbConnection == null)
				{
					if (ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
						_dbConnection = new OleDbConnection(ConnectionString);
					else 
						_dbConnection = new SqlConnection(ConnectionString);
				}
				_dbConnection.Open();
				return true;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return false;
			}
		}
		private void CloseDatabase()
		{
			if (_dbConnection != null)
			{
				// Only an open connection is closed; the object itself is kept for reuse.
				if (_dbConnection.State == ConnectionState.Open)
				{
					try
					{
						_dbConnection.Close();
					}
					catch (Exception ex)
					{
						LastException = ex;
					}
				}
			}
		}


		/// <summary>
		/// Builds an empty command bound to the current connection. The transaction overload uses
		/// it to run every statement on one command, and it returns null for a type outside the
		/// enum.
		/// </summary>
		private IDbCommand GetCommand()
		{
			IDbCommand dbCmd;

			switch (ConnectionType)
			{
				case QueryFactory.eConnectionType.OleDbConnection:
					dbCmd = new OleDbCommand();
					break;
				case QueryFactory.eConnectionType.SqlConnection:
					dbCmd = new SqlCommand();
					break;
				default:
					return null;
			}
			dbCmd.Connection = _dbConnection;
			return dbCmd;
		}

		/// <summary>
		/// Builds a command for the given text on the current connection, cast to the class that
		/// matches ConnectionType.
		/// </summary>
		private IDbCommand GetCommand(string sqlQuery)
		{
			if (ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
			{
				return new OleDbCommand(sqlQuery, (OleDbConnection)_dbConnection);
			}
			if (ConnectionType == QueryFactory.eConnectionType.SqlConnection)
			{
				return new SqlCommand(sqlQuery, (SqlConnection)_dbConnection);
			}
			return null;
		}
		//======================================================================
		/// <summary>
		/// Execute an update, insert or delete query on the database
		/// </summary>
		/// <param name="sqlQuery"></param>
		/// <returns></returns>
		//======================================================================
		public bool Execute(string sqlQuery)
		{
			if (!OpenDatabase())
				return false;

			IDbCommand myCommand = GetCommand(sqlQuery);

			try
			{
				myCommand.ExecuteNonQuery();
				return true;
			}
			catch(Exception oEx)
			{
				LastException = oEx;
				// The failing SQL text is attached under the key "query" so callers can see which
				// statement failed.
				LastException.Data.Add("query", sqlQuery);
				return false;
			}
		}

		//======================================================================
		public bool Execute(string sqlQuery, ref int value, string tableName, string fieldName)
		{
			if (!OpenDatabase())
			{
				return false;
			}

			// Neither tableName nor fieldName is read; the identity comes only from the session
			// queries below.
			IDbCommand dbCommand = GetCommand(sqlQuery);
			try
			{
				// the new id comes from this insert's own session: SQL Server reads it in the same batch,
				// Access (one statement a command) right after, on the same connection
				if (Provider == eProvider.Access)
				{
					dbCommand.ExecuteNonQuery();
					dbCommand.CommandText = "SELECT @@IDENTITY";
				}
				else
					dbCommand.CommandText += ";SELECT SCOPE_IDENTITY()";
				// For SQL the insert returns no rows, so ExecuteScalar reads the first column of
				// the SCOPE_IDENTITY result; the value goes through its string form into
				// Converter.ToInt before it is stored in value.
				value = Converter.ToInt(dbCommand.ExecuteScalar().ToString());
				return true;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return false;
			}
		}

		//======================================================================
		/// <summary>
		/// Execute a bounch of update, insert or delete query on the database
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		//======================================================================
		public bool Execute(QueryTransaction transaction)
		{
			if (!OpenDatabase())
				return false;

			IDbCommand myCommand = GetCommand();
			string sqlQuery = string.Empty;
			try
			{
				// Statements run in list order and the loop stops at the first failure. Statements
				// already run are not rolled back here, and sqlQuery holds the failing text for
				// the exception data.
				for (int i=0;i<transaction.Count;i++)
				{
					sqlQuery = transaction[i];
					myCommand.CommandText = sqlQuery;
					myCommand.ExecuteNonQuery();
				}
				return true;
			}
			catch(Exception oEx)
			{
				LastException = oEx;
				LastException.Data.Add("query", sqlQuery);
				return false;
			}
		}
		
		//======================================================================
		/// <summary>
		/// get data from database
		/// </summary>
		/// <param name="sqlQuery"></param>
		/// <returns></returns>
		//======================================================================
		public IDataReader GetReader(string sqlQuery)
		{
			if (!OpenDatabase())
			{
				return null;
			}
			IDbCommand myCommand = GetCommand(sqlQuery);
			try
			{
				// The reader uses the shared connection with default behaviour, so closing the
				// reader does not close the connection.
				return myCommand.ExecuteReader(CommandBehavior.Default);
			}
			catch(Exception oEx)
			{
				LastException = oEx;
				return null;
			}
		}

		//======================================================================
		public DataTable GetSchemaDatabase()
		{
			DataTable dtSchema;

			if (!OpenDatabase())
			{
				return null;
			}
			try
			{
				dtSchema = null;
				if (ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
				{
					// Four null restrictions (catalog, schema, table, type) return every table the
					// provider reports.
					dtSchema = ((OleDbConnection)_dbConnection).GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[4]);
				}
				else if (ConnectionType == QueryFactory.eConnectionType.SqlConnection)
				{
					dtSchema = ((SqlConnection)_dbConnection).GetSchema("Tables");
				}
				return dtSchema;
			}
			catch(Exception ex)
			{
				LastException = ex;
				return null;
			}
		
		}

		//======================================================================
		public DataTable GetSchemaTable(string tableName)
		{
			DataTable dtSchema;

			if (!OpenDatabase())
			{
				return null;
			}
			try
			{
				dtSchema = null;
				switch (ConnectionType)
				{
					case QueryFactory.eConnectionType.OleDbConnection:
						// Restrictions follow catalog, schema, table, column order, so tableName
						// in the third slot limits the rows to that table's columns.
						dtSchema = ((OleDbConnection)_dbConnection).GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[]{null,null,tableName,null});
						break;
					case QueryFactory.eConnectionType.SqlConnection:
						dtSchema = ((SqlConnection)_dbConnection).GetSchema("Columns", new string[]{null,null,tableName,null});
						break;
				}
				return dtSchema;
			}
			catch(Exception ex)
			{
				LastException = ex;
				return null;
			}
		}

		//======================================================================
		/// <summary>
		/// Generate a query to insert an entity.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="fields">list of fields to insert</param>
		/// <returns></returns>
		//======================================================================
		public static string GetInsertQuery(string tableName, IDbFieldCollection fields)
		{
			string fieldNames = "";// give the field names, which mean all the field, expect the autonumber one.
			string fieldValues = "";// give the fields values

			// Auto-increment fields are skipped and a comma goes before every field after the
			// first. With fields Id (auto), Name, Age this yields INSERT INTO [T] ([Name],[Age])
			// VALUES ( a,b), where a and b are the GetValueForQuery results.
			for (int i=0;i<fields.Count;i++)
			{
				//======================================================================
				// do not do the sql-insert if it is an autonumber ;
				//======================================================================
				if (!fields[i].IsAutoIncrement)
				{
					if (fieldNames != "")
					{
						fieldNames += ",";
						fieldValues += ",";
					}
					fieldNames += "[" + fields[i].Name + "]";
					fieldValues += fields[i].GetValueForQuery();
				}
			}
			string sqlQuery = "INSERT INTO [" + tableName + "] (" + fieldNames + ") VALUES ( " + fieldValues + ")";
			return sqlQuery;
		}

		//======================================================================
		/// <summary>
		/// generate the update query 
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="fields">list of fields to update</param>
		/// <returns></returns>
		//======================================================================
		public static string GetUpdateQuery(string tableName, IDbFieldCollection fields)
		{
			// Produces assignments only, with no WHERE clause, so on its own it updates every row
			// of the table.
			string strUpdateDescription = "";
			for (int i=0;i<fields.Count;i++)
			{
				//======================================================================
				// do not do the sql-insert if it is an autonumber;
				//======================================================================
				if (!fields[i].IsAutoIncrement)
				{
					if (strUpdateDescription != "")
					{
						strUpdateDescription += Convert.ToString(",");
					}
					strUpdateDescription = strUpdateDescription + "[" + fields[i].Name + Convert.ToString("]=")+fields[i].GetValueForQuery();
				}
			}
			string sqlQuery = "UPDATE [" + tableName + "] SET " + strUpdateDescription;
			return sqlQuery;
		}

		//======================================================================
		public static string GetUpdateQuery(string tableName, IDbFieldCollection fields, string sqlCondition)
		{
			// The condition goes after a single space and must carry its own keyword, e.g. "WHERE
			// [Id]=5" gives UPDATE [T] SET ... WHERE [Id]=5.
			return GetUpdateQuery(tableName, fields) + " " + sqlCondition;
		}

		#region override values
		/// <summary>
		/// Null becomes an empty string and each single quote is doubled, e.g. it's becomes it''s;
		/// surrounding quotes are not added.
		/// </summary>
		public static string FormatString(string value)
		{
			string ret = value;
			if (value==null) ret = string.Empty;
			ret = ret.Replace("'", "''");
			return ret;
		}

		/// <summary>
		/// Converter.ToBoolean decides truth; true is written as -1 and false as 0.
		/// </summary>
		public static string FormatBoolean(object value)
		{
			bool bvalue = Converter.ToBoolean(value);
			if (bvalue) return "-1";
			else return "0";
		}
		#endregion override values


		#region IDisposable Members

		private bool _disposedValue;
		/// <summary>
		/// The connection is closed only on the first call; the flag is set afterwards, so repeated
		/// calls do nothing, and the method returns that flag, which is true by then.
		/// </summary>
		protected bool Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				CloseDatabase();
			}

			_disposedValue = true;
			return _disposedValue;
		}
		public void Dispose()
		{
			// Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region ISerializable Members

		/// <summary>
		/// Only the connection string and type are stored, under the same keys that DefaultQuery's
		/// serialization constructor reads back.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("connectionString", ConnectionString);
			info.AddValue("connectionType", (int)ConnectionType);
		}

		#endregion
	}
	#endregion Query

	//======================================================================
	public class QueryTransaction:System.Collections.CollectionBase
	{
		/// <summary>
		/// Statements are kept in insertion order, which is the order Execute(QueryTransaction)
		/// runs them.
		/// </summary>
		public void Add(string sqlQuery)
		{
			List.Add(sqlQuery);
		}
		public string this[int index]
		{
			get
			{
				// Entries are read back through ToString, so an entry set to null throws here.
				return List[index].ToString();
			}
			set
			{
				List[index] = value;
			}
		}
	}
}
