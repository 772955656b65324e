/*
 * Wraps one ADO.NET connection, OLE DB or SqlClient, behind methods that run SQL text,
 * parameterized commands, inserts that return the new identity, and ordered lists of statements.
 * On failure these methods return false or null and keep the exception in LastException instead of
 * throwing. Init must run first: it picks the connection type from the connection string, opens
 * once to learn the provider, then closes. Later calls reopen lazily through OpenDatabase and
 * leave the connection open until Refresh or Dispose. A SqlClient command issued while a reader is
 * still open gets its own connection, which Release or the reader closes; static helpers build
 * INSERT/UPDATE text and escape literals.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Globalization;
using System.Runtime.Serialization;
using VelsaTix.Core;
using Converter = MelveZo.Converter;

namespace VelsaTix.DataAccessLayer
{
    [Serializable]
    public abstract class Query : ISerializable, IDisposable
    {
        /// <summary>
        /// Decides which identity query the insert overload of Execute uses; Init sets Access only
        /// for a Jet OLE DB provider and SQL for everything else.
        /// </summary>
        public enum eProvider
        {
            Access,
            SQL
        }

        /// <summary>
        /// The shared connection, created by Init or OpenDatabase and then reused; Release and
        /// ExecuteReader compare a command's connection to it by reference to tell it from an extra
        /// connection.
        /// </summary>
        private IDbConnection _dbConnection;
        /// <summary>
        /// Last reader opened on the shared connection; GetFreeConnection checks whether it is
        /// still open.
        /// </summary>
        private IDataReader _reader;
        /// <summary>
        /// Seven fractional-second digits plus the UTC offset, for example "+02:00", so the offset
        /// survives the round trip as text.
        /// </summary>
        private const string DateTimeOffsetFormat = "yyyy-MM-dd HH:mm:ss.fffffff zzz";

        /// <summary>
        /// Compared with the upper-cased provider name, so the match ignores the case the provider
        /// reports.
        /// </summary>
        private const string AccessProvider="MICROSOFT.JET.OLEDB";

        /// <summary>
        /// Init switches this to SqlConnection when the connection string has no Provider= keyword.
        /// </summary>
        protected QueryFactory.eConnectionType ConnectionType=QueryFactory.eConnectionType.OleDbConnection;

        public const string SchemaTableFieldName = "COLUMN_NAME";
        public const string SchemaTableFieldType = "DATA_TYPE";
        public const int SchemaTableFieldTypeText = 0x82;

        public string ConnectionString { get; set; }
        public eProvider Provider { get; set; }

        /// <summary>
        /// Set by each failing call and cleared only by the constructor and Refresh, so a success
        /// afterwards does not reset it.
        /// </summary>
        public Exception LastException { get; protected set; }

        protected Query()
        {
            LastException = null;
            Provider = eProvider.SQL;
            ConnectionString = string.Empty;
        }

        /// <summary>
        /// The next call reopens the same connection object through OpenDatabase.
        /// </summary>
        public virtual void Refresh()
        {
            CloseDatabase();
            LastException = null;
        }

        /// <summary>
        /// Returns false when the connection object cannot be built or opened, with the cause in
        /// LastException; the trial open is what makes the provider known.
        /// </summary>
        protected bool Init(string connectionString)
        {
            ConnectionString = connectionString;

            try
            {
                // a connection string without a Provider= keyword is a SqlClient one
                if (connectionString.IndexOf("Provider=", StringComparison.OrdinalIgnoreCase) == -1)
                    ConnectionType = QueryFactory.eConnectionType.SqlConnection;
                if (ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
                    _dbConnection = new OleDbConnection(ConnectionString);
                else
                    _dbConnection = new SqlConnection(ConnectionString);
                _dbConnection.Open();

                if (ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
                {
                    // For example, "Microsoft.Jet.OLEDB" plus a version contains the constant and
                    // gives Access; any other OLE DB provider is treated as SQL.
                    string provider = ((OleDbConnection)_dbConnection).Provider.ToUpper();
                    Provider = (provider.IndexOf(AccessProvider, StringComparison.Ordinal) != -1) ? eProvider.Access : eProvider.SQL;
                }

                if (ConnectionType == QueryFactory.eConnectionType.SqlConnection)
                {
                    Provider = eProvider.SQL;
                }

                // Closed after the probe, but the object is kept, so OpenDatabase reopens this
                // same connection later.
                _dbConnection.Close();

                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                return false;
            }
        }

        /// <summary>
        /// A string without Provider= still ends as SqlConnection, whatever type is passed here.
        /// </summary>
        protected bool Init(QueryFactory.eConnectionType connectionType, string connectionString)
        {
            ConnectionType = connectionType;

            return Init(connectionString);
        }

        /// <summary>
        /// Any state other than Closed counts as already open and is left as is.
        /// </summary>
        bool OpenDatabase()
        {
            if(_dbConnection != null)
                if (_dbConnection.State != ConnectionState.Closed)
                    return true;

            try
            {
                // Only reached when Init never built a connection, for example because it was not
                // called.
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
            catch (Exception e)
            {
                LastException = e;
                return false;
            }
        }

        /// <summary>
        /// Only an Open connection is closed; a close error is recorded, not thrown, and the object
        /// stays for reuse.
        /// </summary>
        void CloseDatabase()
        {
            if(_dbConnection != null)
                if (_dbConnection.State == ConnectionState.Open)
                    try
                    {
                        _dbConnection.Close();
                    }
                    catch (Exception e)
                    {
                        LastException = e;
                    }
        }

        /// <summary>
        /// Used for statement lists, where one command is refilled for each statement; returns null
        /// for an unknown connection type.
        /// </summary>
        IDbCommand GetCommand()
        {
            IDbCommand command;
            switch (ConnectionType)
            {
                case QueryFactory.eConnectionType.OleDbConnection:
                    command = new OleDbCommand();
                    break;
                case QueryFactory.eConnectionType.SqlConnection:
                    command = new SqlCommand();
                    break;
                default:
                    return null;
            }
            command.Connection = GetFreeConnection();
            return command;
        }

        /// <summary>
        /// OLE DB commands always bind to the shared connection, while SqlClient ones may get an
        /// extra one from GetFreeConnection.
        /// </summary>
        IDbCommand GetCommand(string sqlQuery)
        {
            if(ConnectionType == QueryFactory.eConnectionType.OleDbConnection)
                return new OleDbCommand(sqlQuery, (OleDbConnection)_dbConnection);
            
            return ConnectionType == QueryFactory.eConnectionType.SqlConnection ? new SqlCommand(sqlQuery, (SqlConnection)GetFreeConnection()) : null;
        }

        /// <summary>
        /// SqlClient runs one reader at a time on a connection, where OLE DB opened more by itself: while a
        /// reader is still open on the shared connection, a command gets a pooled connection of its own,
        /// closed with its reader or after the command.
        /// </summary>
        IDbConnection GetFreeConnection()
        {
            // For example, after GetReader on a shared SqlConnection, the next command gets a new
            // connection; once that reader is closed, IsClosed is true and the shared one is used
            // again.
            if (!(_dbConnection is SqlConnection) || _reader == null || _reader.IsClosed)
                return _dbConnection;
            var connection = new SqlConnection(ConnectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch (Exception e)
            {
                // If the extra connection cannot open, the error is recorded and the command falls
                // back to the shared connection.
                LastException = e;
                return _dbConnection;
            }
        }

        /// <summary>
        /// Only extra connections are closed here; the shared one stays open for the next call, and
        /// a null command is ignored.
        /// </summary>
        void Release(IDbCommand command)
        {
            if (command != null && command.Connection != _dbConnection)
                command.Connection.Close();
        }

        /// <summary>
        /// An extra connection is handed to its reader with CloseConnection, so closing the reader
        /// frees it; only readers on the shared connection are remembered, so only they make later
        /// commands take an extra connection.
        /// </summary>
        IDataReader ExecuteReader(IDbCommand command)
        {
            if (command.Connection != _dbConnection)
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            return _reader = command.ExecuteReader(CommandBehavior.Default);
        }

        public bool Execute(string sqlQuery)
        {
            if (!OpenDatabase())
                return false;

            IDbCommand command = GetCommand(sqlQuery);
            try
            {
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                // The failing SQL text travels with the exception under the "query" key.
                LastException.Data.Add("query", sqlQuery);
                return false;
            }
            finally
            {
                Release(command);
            }
        }

        /// <summary>
        /// On success value holds the new identity, parsed by Converter.ToInt from the scalar's
        /// string form; on failure it keeps what the caller passed.
        /// </summary>
        public bool Execute(string sqlQuery, ref int value, string tableName, string fieldName)
        {
            if (!OpenDatabase())
                return false;

            IDbCommand command = GetCommand(sqlQuery);
            try
            {
                // the new id comes from this insert's own session: SQL Server reads it in the same batch,
                // Access (one statement a command) right after, on the same connection
                if (Provider == eProvider.Access)
                {
                    command.ExecuteNonQuery();
                    command.CommandText = "SELECT @@IDENTITY";
                }
                else
                    command.CommandText += ";SELECT SCOPE_IDENTITY()";
                // For example, SQL Server runs "INSERT ...;SELECT SCOPE_IDENTITY()" as one batch
                // and returns 42 as a decimal, whose text "42" becomes 42.
                value = Converter.ToInt(command.ExecuteScalar().ToString());
                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                return false;
            }
            finally
            {
                Release(command);
            }
        }

        /// <summary>
        /// Statements run one at a time in list order on one command, and no transaction is opened
        /// here. The first failure stops the loop and leaves earlier statements applied. An empty
        /// list returns true without touching the database.
        /// </summary>
        public bool Execute(QueryTransaction transaction)
        {
            if (!OpenDatabase())
                return false;

            IDbCommand command = GetCommand();
            // Declared outside the try so the catch can report exactly which statement failed.
            string sql = string.Empty;
            try
            {
                for (int i = 0; i < transaction.Count; i++)
                {
                    sql = transaction[i];
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                LastException.Data.Add("query", sql);
                return false;
            }
            finally
            {
                Release(command);
            }
        }

        /// <summary>
        /// The caller must close the returned reader; while one stays open on a shared
        /// SqlConnection, each later SqlClient command opens an extra connection.
        /// </summary>
        public IDataReader GetReader(string sqlQuery)
        {
            return GetReader(sqlQuery, new Hashtable());
        }

        /// <summary>
        /// Reads with the values bound as command parameters (keys like "@id").
        /// </summary>
        public IDataReader GetReader(string sqlQuery, IDictionary parameters)
        {
            if (!OpenDatabase())
                return null;

            IDbCommand command = GetCommand(sqlQuery);
            try
            {
                AddParameters(command, parameters);
                return ExecuteReader(command);
            }
            catch (Exception e)
            {
                LastException = e;
                // Only on failure: on success the connection belongs to the returned reader, and
                // an extra one closes with it.
                Release(command);
                return null;
            }
        }

        /// <summary>
        /// Writes with the values bound as command parameters (keys like "@id").
        /// </summary>
        public bool Execute(string sqlQuery, IDictionary parameters)
        {
            if (!OpenDatabase())
                return false;

            IDbCommand command = GetCommand(sqlQuery);
            try
            {
                AddParameters(command, parameters);
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                LastException.Data.Add("query", sqlQuery);
                return false;
            }
            finally
            {
                Release(command);
            }
        }

        /// <summary>
        /// Each entry becomes one parameter named by its key's ToString; a null value is sent as
        /// DBNull.Value, that is SQL NULL.
        /// </summary>
        static void AddParameters(IDbCommand command, IDictionary parameters)
        {
            foreach (DictionaryEntry entry in parameters)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = entry.Key.ToString();
                parameter.Value = entry.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Maps each column name to its DATA_TYPE text, both as strings, or returns null on any
        /// failure. The table name goes through FormatString before being placed in the quoted
        /// literal. If the same table name exists in several schemas, the first row for each column
        /// name wins.
        /// </summary>
        public virtual Hashtable GetSchemaTable(string tableName)
        {
            if (!OpenDatabase())
                return null;
            try
            {
                Hashtable schemaTable = new Hashtable();
                string query = "SELECT [" + SchemaTableFieldName + "],[" + SchemaTableFieldType + "] " +
                               "FROM [INFORMATION_SCHEMA].[COLUMNS] " +
                               "WHERE [TABLE_NAME]='" + FormatString(tableName) + "' " +
                               "ORDER BY [ORDINAL_POSITION]";
                IDataReader reader = GetReader(query);
                if (reader == null)
                {
                    return null;
                }
                while (reader.Read())
                {
                    if (schemaTable.ContainsKey(reader[SchemaTableFieldName])) continue;
                    schemaTable.Add(reader[SchemaTableFieldName].ToString(), reader[SchemaTableFieldType].ToString());
                }
                // Closing this reader frees the shared SqlConnection, so later SqlClient commands
                // stop taking extra connections.
                reader.Close();
                return schemaTable;
            }
            catch (Exception e)
            {
                LastException = e;
                return null;
            }
        }

        /// <summary>
        /// Skips auto-increment fields and uses each field's GetValueForQuery text as is. For
        /// example, fields Id (auto), Name and Age give "INSERT INTO [T] ([Name],[Age]) VALUES (
        /// x,y)", where x and y are those values.
        /// </summary>
        public static string GetInsertQuery(string tableName, IDbFieldCollection fields)
        {
            string field = "";
            string values = "";

            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i].IsAutoIncrement)
                    continue;
                if (field != "") { field += ","; values += ","; }
                field += "[" + fields[i].Name + "]";
                values += fields[i].GetValueForQuery();
            }

            string query = "INSERT INTO [" + tableName + "] (" + field + ") VALUES ( " + values + ")";

            return query;
        }

        /// <summary>
        /// Builds SET assignments for all fields except auto-increment ones, with no WHERE clause.
        /// </summary>
        public static string GetUpdateQuery(string tableName, IDbFieldCollection fields)
        {
            string value = "";

            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i].IsAutoIncrement)
                    continue;
                if (value != "") { value += ","; }
                value += "[" + fields[i].Name + "]" + "=" + fields[i].GetValueForQuery();
            }

            string query = "UPDATE [" + tableName + "] SET " + value;

            return query;
        }

        /// <summary>
        /// The condition is appended after a single space, so it must carry its own keyword, for
        /// example "WHERE [Id]=5".
        /// </summary>
        public static string GetUpdateQuery(string tableName, IDbFieldCollection fields, string sqlCondition)
        {
            return GetUpdateQuery(tableName, fields) + " " + sqlCondition;
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' literal, for example it's
        /// becomes it''s; the caller adds the quotes, and null gives an empty string.
        /// </summary>
        public static string FormatString(string value)
        {
            if (value == null)
                value = string.Empty;
            value = value.Replace("'", "''");

            return value;
        }

        /// <summary>
        /// True is written as -1, the value Access stores for True; false is written as 0.
        /// </summary>
        public static string FormatBoolean(object value)
        {
            bool v = Converter.ToBoolean(value);
            return v ? "-1" : "0";
        }

        /// <summary>
        /// Invariant culture keeps digits and separators independent of the thread's culture; the
        /// result is escaped but not quoted.
        /// </summary>
        public static string FormatDateTimeOffset(DateTimeOffset value)
        {
            return FormatString(value.ToString(DateTimeOffsetFormat, CultureInfo.InvariantCulture));
        }

        #region IDisposable Implementation

        private bool _disposedValue;

        /// <summary>
        /// Closes the shared connection on the first call only; the disposing flag is not read, and
        /// the result is always true.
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
            Dispose(true);
        	GC.SuppressFinalize(this);
        }
        #endregion

        #region ISerializable Implementation
        /// <summary>
        /// Only the connection string and connection type are written; Provider, LastException and
        /// any open connection are not.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("connectionString", ConnectionString);
            info.AddValue("connectionType", (int)ConnectionType);
        }
        #endregion
    }

    /// <summary>
    /// An ordered list of SQL statements for Execute(QueryTransaction); the getter returns the
    /// stored item's ToString.
    /// </summary>
    public class QueryTransaction : CollectionBase
    {
        public void Add(string sqlQuery)
        {
            List.Add(sqlQuery);
        }

        public string this[int index]
        {
            get => List[index].ToString();
            set => List[index] = value;
        }
    }

}
