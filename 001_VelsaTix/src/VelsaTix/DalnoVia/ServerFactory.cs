/*
 * Manages server records in the AV_Servers table and the three components each server runs.
 * ServerFactory's static methods build collections by filter, look up or register the machine the
 * code runs on, and count servers. Each row is wrapped in a Server, which splits its port,
 * loading-mode and timeout columns into ServerComponent objects on load and writes them back in
 * Save. The current server is cached in a static field after the first successful lookup. Save
 * also moves surveys to a new parent server and records the socket port in the registry when the
 * record matches this machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;

using MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.MelveZo;
using Microsoft.Win32;


namespace VelsaTix.DalnoVia
{
	public sealed class ServerFactory
	{
		/// <summary>
		/// Default ports for the manager, server and tasks manager components; Save falls back to
		/// the server port when the stored port is 0.
		/// </summary>
		public const int DEFAULT_ASKIAVISTAMANAGER_PORT = 953;
		public const int DEFAULT_ASKIAVISTASERVER_PORT = 505;
		public const int DEFAULT_AVTASKSMANAGER_PORT = 954;

		public const string LOCAL_IP = "127.0.0.1";
		/// <summary>
		/// Returned by GetMemUsage whenever a memory figure cannot be obtained or is not positive.
		/// </summary>
		public const long UNKNOWN_MEM_USAGE = -1;
		/// <summary>
		/// Registry key under which Save writes the socket port and AddCurrentServerInDatabase
		/// writes the new server id.
		/// </summary>
		private const string REGISTRY_PATH = @"Software\Jane Roe\SyvonixVistaServer\Settings\";

		#region private class ServerCollection
		
		private class ServerCollection : BasicListBase<IServer>, IServerCollection
		{
			/// <summary>
			/// Empty skips the query entirely, so callers get a list to fill themselves; All loads
			/// every non-deleted row; Root keeps only rows with no parent (ServerReferenceId 0).
			/// </summary>
			public enum eLoadType
			{
				Empty	= 0,
				All		= 1,
				Root	= 2,
			}

			public ServerCollection(eLoadType LoadType)
			{
				CreateCollection(LoadType, -1);
			}

			/// <summary>
			/// Loads the non-deleted servers whose parent is ReferenceServerId, that is, the
			/// mirrors of that server.
			/// </summary>
			public ServerCollection(int ReferenceServerId)
			{
				CreateCollection(eLoadType.All, ReferenceServerId);
			}

			/// <summary>
			/// Builds the WHERE clause step by step, and ReferenceServerId -1 means no parent
			/// filter. For example Root gives "SELECT * FROM AV_Servers WHERE isDeleted=0 AND
			/// ServerReferenceId=0 ORDER BY ServerId", while reference 7 gives "... WHERE
			/// isDeleted=0 AND ServerReferenceId=7 ORDER BY ServerId".
			/// </summary>
			private void CreateCollection(eLoadType LoadType, int ReferenceServerId)
			{
				if (LoadType == eLoadType.Empty)
					return;

				string QueryOptions = " WHERE isDeleted=0";
				
				if (LoadType == eLoadType.Root)
					QueryOptions+= " AND ServerReferenceId=0";
				
				if (ReferenceServerId != -1)
				{
					QueryOptions+= " AND ServerReferenceId=" + ReferenceServerId;
				}
	
				QueryOptions+= " ORDER BY ServerId";

				string SQLQuery = "SELECT * FROM AV_Servers" + QueryOptions;

				Query query = QueryFactory.GetQuery();
				IDataReader r = query.GetReader(SQLQuery);
				// One schema table is shared by all row wrappers created in the loop.
				DataTable dataTableSchema = query.GetSchemaTable("AV_Servers");

				while(r.Read())
				{
					DbObjectComposite DBObject = new DbObjectComposite("AV_Servers", "ServerId", "ServerName", dataTableSchema, r);
					Add(new Server(DBObject));
				}
				
				r.Close();
			}
		} // end of ServerCollection
		#endregion

		#region private class Server

		private class Server : DbObjectBase, IServer
		{
			private IServerComponent m_MyManagerComponent;
			private IServerComponent m_MyAVSComponent;
			private IServerComponent m_MyAVTasksComponent;
			
			/// <summary>
			/// Parent id held apart from the row so ServerReferenceId can change without touching
			/// the stored column; Save compares the two to decide whether surveys move, then writes
			/// it back.
			/// </summary>
			private int					m_nParentServerId;
			
			public Server()
			{
				Init("AV_Servers", "ServerId", "ServerName");
				InitComponents();
			}

			public Server(int Id)
			{
				Init("AV_Servers", "ServerId", "ServerName", Id);
				InitComponents();
			}

			public Server(DbObjectComposite DBObject)
			{
				Init(DBObject);
				InitComponents();
			}

			/// <summary>
			/// Copies the parent id and component columns out of the row. The constructor used for
			/// each component fixes what may later be changed: AVS keeps port, mode and timeout
			/// writable, AVT keeps port and mode only, and AVM keeps port only, so setting mode or
			/// timeout on AVM throws.
			/// </summary>
			private void InitComponents()
			{
				m_nParentServerId = MyDbObject["ServerReferenceId"].ValueAsInt;
				m_MyAVSComponent	= new ServerComponent(this, "AVS", 
					MyDbObject["SyvonixVistaServerPort"].ValueAsInt,
					MyDbObject["SyvonixVistaServerMode"].ValueAsInt,
					MyDbObject["SyvonixVistaServerTimeout"].ValueAsInt);

				m_MyAVTasksComponent	= new ServerComponent(this, "AVT", 
					MyDbObject["AVTasksManagerPort"].ValueAsInt,
					MyDbObject["AVTasksManagerMode"].ValueAsInt);

				m_MyManagerComponent		= new ServerComponent(this, "AVM", 
					MyDbObject["SyvonixVistaManagerPort"].ValueAsInt);
			}

			public string GUID
			{
				get{return MyDbObject["GUID"].ValueAsString;}
			}

			public eServerType Type
			{
				get{return (eServerType)MyDbObject["ServerType"].ValueAsInt;}

				set{
					// Switching a record whose stored type is not 0 to LIVE is silently ignored
					// once the live-server count already meets the licence's MaxLiveServers; all
					// other changes are written directly.
					if (MyDbObject["ServerType"].ValueAsInt != 0 && value == eServerType.LIVE)
					{
						// Avoid to update
						int liveServerCount = ServerFactory.GetLiveServerCount();
						ILicense license = LicenseFactory.GetLicense();
		
						if (liveServerCount >= license.MaxLiveServers) return;
					}
					
					MyDbObject["ServerType"].Value = (int)value;}
			}

			public string Description
			{
				get{return MyDbObject["Description"].ValueAsString;}
				set{MyDbObject["Description"].Value = value;}
			}

			public string IPAddress
			{
				get{return	MyDbObject["IpAddress"].ValueAsString;}
				set{MyDbObject["IpAddress"].Value = value;}
			}

			public string Url
			{
				get{return MyDbObject["UrlOfConnection"].ValueAsString;}
				set{MyDbObject["UrlOfConnection"].Value = value;}
			}

			public string Version
			{
				get{return MyDbObject["Version"].ValueAsString;}
			}

			/// <summary>
			/// Only changes the cached parent id; the row column is updated by Save.
			/// </summary>
			public int ServerReferenceId
			{
				get{return m_nParentServerId;}
				
				set{m_nParentServerId = value;}
			}

			public IServerComponent SyvonixVistaServer
			{
				get{return m_MyAVSComponent;}
				set{m_MyAVSComponent = value;}
			}

			public IServerComponent SyvonixVistaManager
			{
				get{return m_MyManagerComponent;}
				set{m_MyManagerComponent = value;}
			}

			public IServerComponent AVTasksManager
			{
				get{return m_MyAVTasksComponent;}
				set{m_MyAVTasksComponent = value;}
			}

			public eSyvonixVistaWebSiteMode SyvonixVistaWebSiteMode
			{
				get{return (eSyvonixVistaWebSiteMode)MyDbObject["SyvonixVistaWebSiteMode"].ValueAsInt;}
				set{MyDbObject["SyvonixVistaWebSiteMode"].Value = (int)value;}
			}

			public double LastModification
			{
				get{return MyDbObject["DateLastModified"].ValueAsDouble;}
			}

			public double LastUpgrade
			{
				get{return MyDbObject["DateOfUpdate"].ValueAsDouble;}
			}

			/// <summary>
			/// Returns the servers sharing this one's group, never including itself. For example,
			/// with root 1 mirrored by 2 and 3, calling it on 2 finds no servers pointing at 2,
			/// adds 1, then adds 1's own mirrors except 2, giving {1, 3}. On a root it returns only
			/// its direct mirrors, since the parent branch is skipped.
			/// </summary>
			public IServerCollection GetMirroringServers()
			{
				IServerCollection servers = ServerFactory.GetEmptyServerCollection();
				
				Query query = QueryFactory.GetQuery();
				DataTable dataTableSchema = query.GetSchemaTable("AV_Servers");

				string SQLQuery = string.Format("SELECT * FROM AV_Servers WHERE ServerReferenceId={0} AND isDeleted=0", Id);
				IDataReader r = query.GetReader(SQLQuery);
				while(r.Read())
				{
					// Don't add itself.
					if (Id != (int)r["ServerId"])
						servers.Add(new Server(new DbObjectComposite("AV_Servers", "ServerId", "ServerName", dataTableSchema, r)));
				}
				
				r.Close();

				// The recursive call on the parent stops recursing when that parent's own
				// ServerReferenceId is 0.
				if (ServerReferenceId != 0)
				{
					// Add of the rootserver and the mirroring of root server.
					IServer rootServer = new Server(ServerReferenceId);
					servers.Add(rootServer);

					IServerCollection serversOfRoot = rootServer.GetMirroringServers();
					IEnumerator<IServer> enumerator = serversOfRoot.GetEnumerator();
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.Id != Id)
							servers.Add(enumerator.Current);
					}
				}

				return servers;
			}

			/// <summary>
			/// Surveys are counted on the parent when this server mirrors one, so a mirror reports
			/// its root's non-deleted surveys; an empty result gives 0.
			/// </summary>
			public int GetSurveysCount()
			{
				int ServerId = Id;
				
				if (ServerReferenceId != 0) ServerId = ServerReferenceId;

				string SQLQuery = "SELECT COUNT(SurveyId) AS SurveysCount FROM AV_Surveys " +
					"WHERE ServerId=" + ServerId + " AND isDeleted=0";
				
				Query query = QueryFactory.GetQuery();
				IDataReader r = query.GetReader(SQLQuery);
				int nCount = 0;
				if (r.Read()) 
				{
					nCount = (int)r["SurveysCount"];
				}
				r.Close();

				return nCount;
			}

			#region IDictionaryBase Members

			public bool DisableSurveyBrowsing
			{
				get{ return MyDbObject["DisableSurveyBrowsing"].ValueAsBool; }
				set{ MyDbObject["DisableSurveyBrowsing"].Value = value; }
			}

			public override int Id
			{
				get
				{
					return base.Id;
				}
			}

			public override string Name
			{
				get
				{
					return base.Name;
				}
				set
				{
					base.Name = value;
				}
			}

			public override bool IsDeleted
			{
				get
				{
					return base.IsDeleted;
				}
			}

			/// <summary>
			/// Steps run in a fixed order. Loading modes are refreshed first so the mode columns
			/// written below match the parent setting, and ReAffectSurveys is computed before the
			/// parent column is overwritten, since it compares the cached parent against the stored
			/// one.
			/// </summary>
			public override bool Save()
			{
				// Prerefresh

				RefreshComponentLoadingMode();

				// True only when a non-zero parent that differs from the stored one is being set,
				// for example stored 0 and cached 5; clearing a parent back to 0 moves no surveys.
				bool ReAffectSurveys = (m_nParentServerId != 0 && 
					m_nParentServerId != MyDbObject["ServerReferenceId"].ValueAsInt);
				MyDbObject["ServerReferenceId"].Value = m_nParentServerId;
	
				MyDbObject["Version"].Value = AppContext.ApplicationVersion.ToString();
				MyDbObject["DateLastModified"].Value = AppContext.ApplicationDate.ToOADate();
				MyDbObject["SyvonixVistaServerPort"].Value = m_MyAVSComponent.Port;
				MyDbObject["SyvonixVistaServerMode"].Value = (int)m_MyAVSComponent.LoadingMode;
				MyDbObject["SyvonixVistaServerTimeout"].Value = m_MyAVSComponent.Timeout;
				MyDbObject["AVTasksManagerPort"].Value = m_MyAVTasksComponent.Port;
				MyDbObject["AVTasksManagerMode"].Value = (int)m_MyAVTasksComponent.LoadingMode;
				MyDbObject["SyvonixVistaManagerPort"].Value = m_MyManagerComponent.Port;

				if (base.Save())
				{
					// Surveys of this server move to the new parent only after the row itself has
					// saved. If that update fails, Save returns false with the query error wrapped
					// in MyLastException.
					if (ReAffectSurveys)
					{
						string strQuery = "UPDATE AV_Surveys SET ServerId=" + m_nParentServerId +
							" WHERE ServerId=" + Id;
						
						Query query = QueryFactory.GetQuery();
						if (!query.Execute(strQuery))
						{
							MyLastException = new Exception("Cannot re-affect the surveys of server to the parent server", query.LastException);
							return false;
						}
					}

					int nPort = SyvonixVistaServer.Port;
					if (nPort == 0)
						nPort = ServerFactory.DEFAULT_ASKIAVISTASERVER_PORT;

					// The registry port is written only when the record's name equals this
					// machine's name, ignoring case.
					if (string.Equals(Name, MachineInfo.GetName(), StringComparison.OrdinalIgnoreCase))
						global::MelveZo.DbRegistry.WriteKey(REGISTRY_PATH, "SocketPort", 
							nPort.ToString(), RegistryValueKind.DWord);

					return true;
				}

				return false;
			}

			#endregion

			/// <summary>
			/// Sets AVS and AVT to Standard for a root or to Mirroring for a child, leaving
			/// components marked NotInstalled alone. The manager component is not touched, which
			/// matters because its LoadingMode setter throws.
			/// </summary>
			private void RefreshComponentLoadingMode()
			{
				eComponentLoadingMode Mode = eComponentLoadingMode.NotInstalled;

				if (m_nParentServerId == 0)
				{
					Mode = eComponentLoadingMode.Standard;
				}
				else
				{
					Mode = eComponentLoadingMode.Mirroring;
				}

				if (m_MyAVSComponent.LoadingMode		!=eComponentLoadingMode.NotInstalled)
					m_MyAVSComponent.LoadingMode		= Mode;

				if (m_MyAVTasksComponent.LoadingMode	!=eComponentLoadingMode.NotInstalled)
					m_MyAVTasksComponent.LoadingMode	= Mode;
			}
		}// End of class Server
		
		#endregion

		#region private class ServerComponent
		
		private class ServerComponent : IServerComponent
		{
			private int				m_nPort;
			private int				m_nTimeout;
			private IServer			m_MyServer;
			private eComponentLoadingMode m_nLoadingMode = eComponentLoadingMode.Standard;

			/// <summary>
			/// These flags record which constructor built the component; the setters for
			/// LoadingMode and Timeout throw when their flag is false.
			/// </summary>
			bool m_isSetLoadingMode	= true;
			bool m_isSetTimeout		= true;
			/// <summary>
			/// Component tag ("AVS", "AVT" or "AVM") passed as the parameter key of the
			/// memory-usage remote call.
			/// </summary>
			string m_strMemUsageParam = string.Empty;
			
			public ServerComponent(IServer MyServer,
				string MemoryUsageParameter,
				int Port, 
				int LoadingMode,
				int Timeout)
			{
				m_MyServer				= MyServer;
				m_strMemUsageParam		= MemoryUsageParameter;

				m_nPort					= Port;
				
				m_nLoadingMode			= (eComponentLoadingMode)LoadingMode;
				m_nTimeout				= Timeout;
			}

			public ServerComponent(IServer MyServer,
				string MemoryUsageParameter, 
				int Port, 
				int LoadingMode)
			{
				m_MyServer				= MyServer;
				m_strMemUsageParam		= MemoryUsageParameter;

				m_nPort					= Port;

				m_nLoadingMode			= (eComponentLoadingMode)LoadingMode;

				m_isSetTimeout			= false;
			}

			/// <summary>
			/// Port-only form: the loading mode stays at its Standard default and the timeout at 0,
			/// and neither can be changed.
			/// </summary>
			public ServerComponent(IServer MyServer,
				string MemoryUsageParameter, 
				int Port)
			{
				m_MyServer				= MyServer;
				m_strMemUsageParam		= MemoryUsageParameter;
	
				m_nPort					= Port;
				
				m_isSetLoadingMode		= false;
				m_isSetTimeout			= false;
			}

			#region IServerComponent Members

			public int Port
			{
				get
				{
					return m_nPort;
				}

				set
				{
					m_nPort = value;
				}
			}

			public eComponentLoadingMode LoadingMode
			{
				get
				{
					return m_nLoadingMode;
				}

				set
				{
					if (!m_isSetLoadingMode)
						throw new Exception("Cannot set the loading mode of this component");

					m_nLoadingMode = value;
				}
			}

			public int Timeout
			{
				get
				{
					return m_nTimeout;
				}

				set
				{
					if (!m_isSetTimeout)
						throw new Exception("Cannot set the timeout of this component");

					m_nTimeout = value;
				}
			}

			#endregion

			public long GetMemoryUsage()
			{
				return GetMemUsage("getMemUsage");
			}

			public long GetPeakMemoryUsage()
			{
				return GetMemUsage("getPeakMemUsage");
			}

			/// <summary>
			/// Asks the manager service on m_MyServer to run RemoteCommand for this component and
			/// waits for the answer. An empty, non-numeric or non-positive reply all map to
			/// UNKNOWN_MEM_USAGE (-1), so callers see one value for every failure.
			/// </summary>
			private long GetMemUsage(string RemoteCommand)
			{
				IRemoteCall remoteCall = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);
				HashList Parameters = new HashList();
				Parameters.Add(m_strMemUsageParam, true);
				string strMemUsage = remoteCall.CallAndWaitResponse(m_MyServer, RemoteCommand, Parameters);

				// We check if we get a valid response.
				if (strMemUsage == string.Empty)
					return ServerFactory.UNKNOWN_MEM_USAGE;

				if (!MathUsefull.IsNumber(strMemUsage))
					return ServerFactory.UNKNOWN_MEM_USAGE;

				long nMemUsage = Converter.ToLong(strMemUsage);

				if (nMemUsage <= 0)
					return UNKNOWN_MEM_USAGE;

				return nMemUsage;
			}
		}// End of class ServerComponent

		#endregion

		/// <summary>
		/// Cached result of GetCurrentServer. It stays null while no row matches this machine, so
		/// each call repeats the lookup until one does.
		/// </summary>
		private static IServer s_MyCurrentServer = null;

		public static IServerCollection GetEmptyServerCollection()
		{
			return new ServerCollection(ServerCollection.eLoadType.Empty);
		}

		public static IServerCollection GetServerCollection()
		{
			return new ServerCollection(ServerCollection.eLoadType.All);
		}

		public static IServerCollection GetRootServerCollection()
		{
			return new ServerCollection(ServerCollection.eLoadType.Root);
		}

		public static IServerCollection GetDependentServerCollection(int ReferenceServerId)
		{
			return new ServerCollection(ReferenceServerId);
		}

		/// <summary>
		/// Looks up the row whose ServerName equals this machine's name and returns null when there
		/// is none. Once found, the same instance is returned on every later call, and changes
		/// saved elsewhere afterwards are not reloaded.
		/// </summary>
		public static IServer GetCurrentServer()
		{
			// Implement lazy loading.
			if (s_MyCurrentServer == null)
			{
				 // Find id of currentserver.
				string SQLQuery = "SELECT * FROM AV_Servers WHERE ServerName='" + TelneNo.Query.FormatString(MachineInfo.GetName()) + "'";
				Query query = QueryFactory.GetQuery();
				IDataReader r = query.GetReader(SQLQuery);
				DataTable dataTableSchema = query.GetSchemaTable("AV_Servers");
				
				if (r.Read())
				{
					s_MyCurrentServer = new Server(new DbObjectComposite("AV_Servers", "ServerId", "ServerName", dataTableSchema, r));
				} // End of if (r.Read())	
				r.Close();
			}

			return s_MyCurrentServer;
		}

		public static IServer GetServer(int ServerId)
		{
			return new Server(ServerId);
		}

		public static IServer GetServer(DbObjectComposite DbObject)
		{
			return new Server(DbObject);
		}

		/// <summary>
		/// Registers this machine once and does nothing if a row with its name already exists,
		/// deleted or not. A new row gets website mode NoWebSite when Web.config is missing from
		/// the configured install path, Standard modes for AVS and AVT, and the local IP. The id is
		/// written to the registry after Save.
		/// </summary>
		public static void AddCurrentServerInDatabase()
		{
			string strServerName = MachineInfo.GetName();

			string SQLQuery = "SELECT * FROM AV_Servers WHERE ServerName='" + Query.FormatString(strServerName) + "'";
			Query query = QueryFactory.GetQuery();
			IDataReader r = query.GetReader(SQLQuery);
			bool bExists = r.Read();
			r.Close();

			if (!bExists)
			{
				
				eSyvonixVistaWebSiteMode websiteMode = eSyvonixVistaWebSiteMode.Installed;
				
				AppSettings settings = AppSettings.GetInstance();
		
				string pathToFile = settings[AppSettings.eKey.PathSyvonixVista] + "Web.config";
				if (!File.Exists(pathToFile))
				{
					websiteMode = eSyvonixVistaWebSiteMode.NoWebSite;
				}

				IServer myCurrentServer = new Server();
				myCurrentServer.Name = strServerName;
				myCurrentServer.SyvonixVistaWebSiteMode = websiteMode;
				myCurrentServer.SyvonixVistaServer.LoadingMode	= eComponentLoadingMode.Standard;
				myCurrentServer.AVTasksManager.LoadingMode		= eComponentLoadingMode.Standard;

				myCurrentServer.IPAddress = MachineInfo.GetIPAddress();
	
				myCurrentServer.Save();
				DbRegistry.WriteKey(REGISTRY_PATH, "ServerID", myCurrentServer.Id.ToString(), RegistryValueKind.DWord);

			} // End of if (!bExists)
		}

		public static int GetServerCount()
		{
			Query query = QueryFactory.GetQuery();
			string sqlCount = "Select Count(ServerId) As CountOfServers FROM AV_Servers WHERE isDeleted=0";
			IDataReader r = query.GetReader(sqlCount);

			// A null reader is treated as zero servers; otherwise the count column is converted
			// through its string form.
			if (r == null) return 0;

			int nCount = 0;
			if (r.Read())
			{
				nCount = Converter.ToInt(r["CountOfServers"].ToString());
			}
			r.Close();

			return nCount;
		}

		/// <summary>
		/// Same count restricted to LIVE servers; the Type setter uses it to enforce the licence
		/// limit.
		/// </summary>
		public static int GetLiveServerCount()
		{
			Query query = QueryFactory.GetQuery();
			string sqlCount = "Select Count(ServerId) As CountOfServers FROM AV_Servers WHERE isDeleted=0 AND ServerType=" + (int)eServerType.LIVE;
			IDataReader r = query.GetReader(sqlCount);

			if (r == null) return 0;

			int nCount = 0;
			if (r.Read())
			{
				nCount = Converter.ToInt(r["CountOfServers"].ToString());
			}
			r.Close();

			return nCount;
		}

		/// <summary>
		/// Loads every non-deleted server that allows survey browsing into a collection created
		/// empty, so no second query runs.
		/// </summary>
		public static IServerCollection GetServersForSurveyBrowsing()
		{
			string strSQLQuery = "SELECT * FROM AV_Servers WHERE DisableSurveyBrowsing=0 AND isDeleted=0";
			Query query = QueryFactory.GetQuery();
			DataTable dataTableSchema = query.GetSchemaTable("AV_Servers");
			IDataReader r = query.GetReader(strSQLQuery);
			IServerCollection servers = new ServerCollection(ServerCollection.eLoadType.Empty);

			while (r.Read())
			{
				servers.Add(new Server(new DbObjectComposite("AV_Servers", "ServerId", "ServerName", dataTableSchema, r)));
			}
			r.Close();

			return servers;
		}

	}
}
