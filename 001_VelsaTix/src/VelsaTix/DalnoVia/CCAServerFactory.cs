/*
 * Loads and creates CCA server records from the AV_CCAServers table behind the ICCAServer
 * interfaces. GetCollection builds a list of every non-deleted row ordered by ServerName, while
 * GetCCAServer creates either a new record or one bound to an id. Description and
 * SurveysConnectionString read and write columns of the wrapped row object.
 */
using System.Data;
using VelsaTix.TelneNo;


namespace VelsaTix.DalnoVia
{
	public sealed class CCAServerFactory
	{
		private class CCAServerCollection : global::MelveZo.BasicListBase<ICCAServer>, ICCAServerCollection
		{
			public CCAServerCollection()
			{
				string sqlQuery = "SELECT * FROM AV_CCAServers WHERE isDeleted=0 ORDER BY ServerName";
		
				LoadCollection(sqlQuery);
			}

			/// <summary>
			/// The table schema is fetched once and shared by every row wrapper, and each reader
			/// row becomes one CCAServer; the reader is closed only after the loop ends.
			/// </summary>
			private void LoadCollection(string SQLQuery)
			{
				Query query = QueryFactory.GetQuery();
				
				DataTable dataTableSchema = query.GetSchemaTable("AV_CCAServers");
				IDataReader r = query.GetReader(SQLQuery);

				while(r.Read())
				{
					DbObjectComposite dbObject = new DbObjectComposite("AV_CCAServers", "CCAServerId", "ServerName", dataTableSchema, r);
					Add(new CCAServer(dbObject));
				}

				r.Close();
			}
		} // end of class CCAServerCollection


		private class CCAServer : DbObjectBase, ICCAServer
		{
			public CCAServer()
			{
				Init("AV_CCAServers", "CCAServerId", "ServerName");
			}

			public CCAServer(int Id)
			{
				Init("AV_CCAServers", "CCAServerId", "ServerName", Id);
			}

			public CCAServer(DbObjectComposite DbObject)
			{
				Init(DbObject);
			}

			public string Description
			{
				get{return MyDbObject["Description"].ValueAsString;}
				set{MyDbObject["Description"].Value = value;}
			}

			public string SurveysConnectionString
			{
				get{return MyDbObject["SurveysConnectionString"].ValueAsString;}
				set{MyDbObject["SurveysConnectionString"].Value = value;}
			}
		} // End of class CCAServer
	
	
		public static ICCAServerCollection GetCollection()
		{
			return new CCAServerCollection();
		}

		public static ICCAServer GetCCAServer()
		{
			return new CCAServer();
		}

		public static ICCAServer GetCCAServer(int Id)
		{
			return new CCAServer(Id);
		}
	}
}
