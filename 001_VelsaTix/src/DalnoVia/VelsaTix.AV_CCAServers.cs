/*
 * Gives out CCAServer records backed by the AV_CCAServers table, with ServerName as the name
 * column. The collection reads every row that is not soft-deleted in a single query and wraps each
 * row in a DbObjectComposite. Single servers come either empty or loaded by Id through Init.
 */
using System.Data;
using MelveZo;
using TelneNo;

namespace DalnoVia
{
	public sealed class CCAServerFactory
	{		
		private class CCAServerCollection: BasicListBase<ICCAServer>, ICCAServerCollection
		{
			public CCAServerCollection ()
			{
				// isDeleted=0 leaves out soft-deleted rows, and the ORDER BY gives the collection
				// a stable order by server name.
				string SQLQuery = "SELECT * FROM AV_CCAServers WHERE isDeleted=0 ORDER BY ServerName";
				
				LoadCollection( SQLQuery);
			}

			private void LoadCollection( string SQLQuery)
			{
				Query Query = QueryFactory.GetQuery();
				// The schema is read once and handed to every row's DbObjectComposite, so the
				// table is not described again for each row.
				DataTable SchemaTable = Query.GetSchemaTable( "AV_CCAServers");
				IDataReader DataReader = Query.GetReader( SQLQuery);
				
				while( DataReader.Read())
				{
					Add( new CCAServer( new DbObjectComposite( "AV_CCAServers", "CCAServerId", "ServerName", SchemaTable, DataReader)));
				}
				
				DataReader.Close();
			}
		}

		private class CCAServer: DbObjectBase, ICCAServer
		{
			public CCAServer ()
			{
				Init ( "AV_CCAServers", "CCAServerId", "ServerName");
			}

			public CCAServer ( int Id)
			{
				Init ( "AV_CCAServers", "CCAServerId", "ServerName", Id);
			}
			
			public CCAServer ( DbObjectComposite DbObject)
			{
				Init ( DbObject);
			}

			public string Description
			{
				get
				{
					// Reads the value by column name from the wrapped row, so the column must
					// exist in the AV_CCAServers schema.
					return m_MyDbObject[ "Description"].ValueAsString;
				}

				set
				{
					m_MyDbObject[ "Description"].Value = value;
				}
			}

			public string SurveysConnectionString
			{
				get
				{
					return m_MyDbObject[ "SurveysConnectionString"].ValueAsString;
				}

				set
				{
					m_MyDbObject[ "SurveysConnectionString"].Value = value;
				}
			}

		}
		
		public static ICCAServerCollection GetCollection ()
		{
			return new CCAServerCollection ();
		}

		public static ICCAServer GetCCAServer ()
		{
			return new CCAServer ();
		}

		public static ICCAServer GetCCAServer ( int Id)
		{
			return new CCAServer ( Id);
		}

	}
}
