using System;
using System.Data;
using System.Collections;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace TelneNo
{
	/// <summary>
	/// Summary description for QueryFactory.
	/// </summary>
	public sealed class QueryFactory
	{
		#region Enum eConnectionType
		public enum eConnectionType
		{
			OleDbConnection = 0,
			SqlConnection,
		}
		#endregion
		#region Implentation
		/// <summary>
		/// The default query, created lazily on the DBMain setting: one for each thread, as a query
		/// holds one connection, which only one thread at a time may use.
		/// </summary>
		[ThreadStatic]
		private static Query s_MyQuery;
		private static Hashtable s_arrQueries = new Hashtable();
		#endregion

        //Return a valid Query 
		public static Query GetQuery()
		{
			if (s_MyQuery == null)			
				s_MyQuery = new DefaultQuery();
			return s_MyQuery;
		}
		//Return a valid Query with a string connection.
		public static Query GetQuery(string ConnectionString)
		{
			if (!s_arrQueries.ContainsKey(ConnectionString.ToUpper()))
			{
				s_arrQueries.Add(ConnectionString.ToUpper(), new DefaultQuery(ConnectionString));
			}
			return (DefaultQuery)s_arrQueries[ConnectionString.ToUpper()];			
		}
		//Create a new Query
		public static Query GetQuery(eConnectionType ConnectionType, string ConnectionString)
		{
			// The connection type prefixes the key, so the same string can be cached under
			// different types.
			string strKey = ConnectionType.ToString() + ConnectionString.ToUpper();
			if (!s_arrQueries.ContainsKey(strKey))
			{
				s_arrQueries.Add(strKey, new DefaultQuery(ConnectionType, ConnectionString));
			}
			return (DefaultQuery)s_arrQueries[strKey];
		}

		/// <summary>
		/// Summary description for DefaultQuery.
		/// </summary>
		[Serializable]
		private class DefaultQuery : Query
		{
			//Get config settings
			public DefaultQuery()
			{
				MelveZo.AppSettings cfgSettings = MelveZo.AppSettings.GetInstance();
				this.Init(cfgSettings[MelveZo.AppSettings.eKey.DBMain]);
			}
			//Set the connection string and guess the ConnectionType
			public DefaultQuery(string ConnectionString)
			{
				this.Init(ConnectionString);
			}
			//Manually define the connection string with the connection type
			public DefaultQuery(QueryFactory.eConnectionType ConnectionType, string ConnectionString)
			{
				this.Init(ConnectionType, ConnectionString);
			}
			/// <summary>
			/// Represents the entry point for deserialization.
			/// </summary>
			/// <param name="info">[In] A SerializationInfo object which holds the serialize object data.</param>
			/// <param name="context">[In] A StreamContext object which contains contextual information about
			/// the destination of the serialize data stream.</param>
			public DefaultQuery( SerializationInfo info, StreamingContext context )
			{
				this.ConnectionString = info.GetString("connectionString");
				this.m_nConnectionType = (QueryFactory.eConnectionType)info.GetInt32("connectionType");
			}		
			
		} //End Class DefaultQuery
	}
}
