/*
 * Hands out Query objects and keeps the table schema caches they use. The default and report
 * queries are created lazily, once per thread. Queries for explicit connection strings live in one
 * static table shared by all threads. Every getter checks the query's LastException and calls
 * Refresh before returning it. A Refresh empties the matching static schema cache and reruns the
 * table setup for the main or report database.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using Table = VelsaTix.DataAccessLayer.Schemas.Table;

namespace VelsaTix.DataAccessLayer
{
    public sealed class QueryFactory
    {
        public enum eConnectionType
        {
            OleDbConnection,
            SqlConnection
        }

        // one of each for every thread (a web request, a task): a query holds one connection, which
        // only one thread at a time may use
        [ThreadStatic]
        static Query _defaultQuery;
        [ThreadStatic]
        static Query _reportQuery;
        /// <summary>
        /// Keyed by the upper-cased connection string; the two-argument overload prefixes the key
        /// with the connection type name.
        /// </summary>
        static readonly Hashtable Queries = new Hashtable();
        static readonly Hashtable CacheTableSchemas = new Hashtable();
        static readonly Hashtable ReportCacheTableSchemas = new Hashtable();

        public static Query GetQuery()
        {
            if (_defaultQuery == null)
            {
                _defaultQuery = new DefaultQuery();
            }

            if (_defaultQuery.LastException != null)
            {
                _defaultQuery.Refresh();
            }

            return _defaultQuery;
        }

        public static Query GetQuery(string connectionString)
        {
            // Example: "Server=a" and "SERVER=A" share one query stored under the key "SERVER=A".
            if (!Queries.ContainsKey(connectionString.ToUpper()))
            {
                Queries.Add(connectionString.ToUpper(), new DefaultQuery(connectionString));
            }

            var query = (DefaultQuery)Queries[connectionString.ToUpper()];
            if (query.LastException != null)
            {
                query.Refresh();
            }

            return query;
        }

        public static Query GetQuery(eConnectionType connectionType, string connectionString)
        {
            // Example: SqlConnection with "Server=a" uses the key "SqlConnectionSERVER=A", so this
            // overload does not share the instance that GetQuery(string) creates for the same
            // text.
            string key = connectionType + connectionString.ToUpper();
            if (!Queries.ContainsKey(key))
            {
                Queries.Add(key, new DefaultQuery(connectionType, connectionString));
            }

            var query = (DefaultQuery)Queries[key];
            if (query.LastException != null)
            {
                query.Refresh();
            }

            return query;
        }

        public static Query GetReportQuery()
        {
            if (_reportQuery == null)
            {
                _reportQuery = new ReportQuery();
            }

            if (_reportQuery.LastException != null)
            {
                _reportQuery.Refresh();
            }

            return _reportQuery;
        }

        /// <summary>
        /// Creates the thread's default query, refreshing it if it holds an error, before the main
        /// table definitions are initialised.
        /// </summary>
        public static void InitializeSyvonixVistaDatabase()
        {
            GetQuery();
            Table.InitMainTables();
        }

        public static void InitializeSyvonixVistaReportDatabase()
        {
            GetReportQuery();
            Table.InitReportTables();
        }

        [Serializable()]
        private class DefaultQuery : Query
        {
            public DefaultQuery()
            {
                var appSettings = AppSettings.GetInstance();
                Init(appSettings[AppSettings.eKey.DbMain]);
            }

            public DefaultQuery(string connectionString)
            {
                Init(connectionString);
            }

            public DefaultQuery(eConnectionType connectionType, string connectionString)
            {
                Init(connectionType, connectionString);
            }

            /// <summary>
            /// Restores only the connection string and type from the serialized data; no Init call
            /// is made here.
            /// </summary>
            protected DefaultQuery(SerializationInfo info, StreamingContext context)
            {
                ConnectionString = info.GetString("connectionString");
                ConnectionType = (eConnectionType)info.GetInt32("connectionType");
            }

            /// <summary>
            /// Serves schemas from CacheTableSchemas, a single cache for every DefaultQuery on
            /// every thread, keyed by the table name exactly as given. The second ContainsKey check
            /// keeps Hashtable.Add from throwing ArgumentException when the entry appears between
            /// the first check and the add.
            /// </summary>
            public override Hashtable GetSchemaTable(string tableName)
            {
                if (!CacheTableSchemas.ContainsKey(tableName))
                {
                    Hashtable schemaTable = base.GetSchemaTable(tableName);
                    if (!CacheTableSchemas.ContainsKey(tableName))
                    {
                        CacheTableSchemas.Add(tableName, schemaTable);
                    }
                    return schemaTable;
                }

                // On this path the key was already present, so the cached schema is returned; the
                // database is read only if the entry has been removed in between.
                return CacheTableSchemas.ContainsKey(tableName) ? (Hashtable)CacheTableSchemas[tableName] : base.GetSchemaTable(tableName);
            }

            /// <summary>
            /// Clearing the shared cache affects every DefaultQuery. The main database setup then
            /// runs through the thread's default query, even when this instance came from a
            /// connection-string overload.
            /// </summary>
            public override void Refresh()
            {
                base.Refresh();

                CacheTableSchemas.Clear();
                InitializeSyvonixVistaDatabase();
            }
        }

        [Serializable()]
        private class ReportQuery : Query
        {
            public ReportQuery()
            {
                var appSettings = AppSettings.GetInstance();
                Init(appSettings[AppSettings.eKey.DbReport]);
            }

            /// <summary>
            /// Uses the same caching scheme as DefaultQuery but with a separate cache, so report
            /// and main schemas for the same table name stay apart.
            /// </summary>
            public override Hashtable GetSchemaTable(string tableName)
            {
                if (!ReportCacheTableSchemas.ContainsKey(tableName))
                {
                    Hashtable schemaTable = base.GetSchemaTable(tableName);
                    if (!ReportCacheTableSchemas.ContainsKey(tableName))
                    {
                        ReportCacheTableSchemas.Add(tableName, schemaTable);
                    }
                    return schemaTable;
                }

                return ReportCacheTableSchemas.ContainsKey(tableName) ? (Hashtable)ReportCacheTableSchemas[tableName] : base.GetSchemaTable(tableName);
            }

            public override void Refresh()
            {
                base.Refresh();

                ReportCacheTableSchemas.Clear();
                InitializeSyvonixVistaReportDatabase();
            }
        }
    }
}
