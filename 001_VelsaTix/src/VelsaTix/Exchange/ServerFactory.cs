using System;
using System.Data;
using Microsoft.Win32;
using System.Globalization;
using System.Collections;
using System.Web.Management;
using VelsaTix.Core;
using HashList = MelveZo.HashList;
using MathUsefull = MelveZo.MathUsefull;
using DbRegistry = MelveZo.DbRegistry;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.Exchange
{
	/// <summary>
	/// Factory to retrieve server info.
	/// </summary>
	public sealed class ServerFactory
	{
		private const string RegistryPath = @"Software\Jordan Ames\SyvonixVistaServer\Settings\";

		private static IServer _currentServer = null;

		/// <summary>
		/// Returns an empty list of servers to add item ourself.
		/// </summary>
		/// <returns></returns>
		public static IServerCollection GetEmptyServerCollection(IContext context)
		{
			return new ServerCollection(context, ServerCollection.eLoadType.Empty);
		}

		/// <summary>
		/// Returns a collection of servers
		/// </summary>
		public static IServerCollection GetServerCollection(IContext context)
		{
			return new ServerCollection(context, ServerCollection.eLoadType.All);
		}

		/// <summary>
		/// Returns a collection of root servers.
		/// </summary>
		public static IServerCollection GetRootServerCollection(IContext context)
		{
			return new ServerCollection(context, ServerCollection.eLoadType.Root);
		}

		/// <summary>
		/// Returns a collection of dependent servers of the referenceServerId server.
		/// </summary>
		public static IServerCollection GetDependentServerCollection(IContext context, int referenceServerId)
		{
			return new ServerCollection(context, referenceServerId);
		}

		/// <summary>
		/// Returns the current server.
		/// </summary>
		public static IServer GetCurrentServer(IContext context)
		{
			// Cached in a static field for the whole process, and the context given on the first
			// call stays attached; later calls ignore their context argument. If no row matches
			// the machine name, null is returned and the query repeats on the next call.
			if (_currentServer == null)
			{
				// we get server fitting with the computer name
				string mySql = "SELECT * FROM " + Table.Servers.TableName 
					+ " WHERE " + Table.Servers.Name + "='" 
					+ Query.FormatString(MachineInfo.GetName()) + "'";

				Query myRequest = QueryFactory.GetQuery();
				IDataReader myReader = myRequest.GetReader(mySql);

				if (myReader.Read())
				{
					_currentServer = new Server(context, 
						new DbObjectComposite(context, Table.Servers, myReader));
				}

				myReader.Close();
			}

			return _currentServer;
		}

		/// <summary>
		/// Returns a server defined by a specific id.
		/// </summary>
		public static IServer GetServer(IContext context, int serverId)
		{
			return new Server(context, serverId);
		}

		/// <summary>
		/// Returns a server defined by a specific databse object.
		/// </summary>
		public static IServer GetServer(IContext context, DbObjectComposite dbObject)
		{
			return new Server(context, dbObject);
		}

		/// <summary>
		/// Inserts current server in database.
		/// </summary>
		public static void AddCurrentServerInDatabase(IContext context)
		{
			// we get the computer name
			string computerName = MachineInfo.GetName();

			#region check if current server in database

			// we search server fitting with the computer name
			string mySql = "SELECT * FROM " + Table.Servers.TableName
				+ " WHERE " + Table.Servers.Name + "='"
				+  Query.FormatString(computerName) + "'";

			Query myRequest = QueryFactory.GetQuery();
			IDataReader myReader = myRequest.GetReader(mySql);

			bool serverExist = myReader.Read();

			myReader.Close();

			#endregion

			// Registers this machine only once, keyed by computer name; a deleted row with the
			// same name still counts as existing.
			if (serverExist == false)
			{
				// Webmode
				eSyvonixVistaWebSiteMode webMode = eSyvonixVistaWebSiteMode.Installed;

				AppSettings appSettings = AppSettings.GetInstance();

				string webFile = appSettings[AppSettings.eKey.PathSyvonixVista] + "Web.config";

				// No Web.config in the install folder means no web site on this machine.
				if (System.IO.File.Exists(webFile) == false)
				{
					webMode = eSyvonixVistaWebSiteMode.NoWebSite;
				}

				// instanciate new server
				IServer server = new Server(context);
				server.Name = computerName;
				server.SyvonixVistaWebSiteMode = webMode;
				server.SyvonixVistaServer.LoadingMode = eComponentLoadingMode.Standard;
				server.AvTasksManager.LoadingMode = eComponentLoadingMode.Standard;
				server.IPAddress = MachineInfo.GetIPAddress();
				server.Save();

				// Save assigns the Id, so the registry write must follow it.
				DbRegistry.WriteKey(RegistryPath, "ServerID", server.Id.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord);
			}
		}

		/// <summary>
		/// Returns the number of servers in database.
		/// </summary>
		/// <returns></returns>
		public static int GetServerCount()
		{
			Query myQuery = QueryFactory.GetQuery();

			string mySql = "Select Count(" + Table.Servers.Id
				+ ") As CountOfServers FROM " + Table.Servers.TableName
				+ " WHERE " + Table.Servers.IsDeleted + "=0";

			IDataReader myReader = myQuery.GetReader(mySql);

			// A null reader is treated as zero servers.
			if (myReader == null) return 0;

			int count = 0;

			if (myReader.Read())
			{
				count = Converter.ToInt(myReader["CountOfServers"].ToString());
			}

			myReader.Close();

			return count;
		}

		/// <summary>
		/// Returns the number of live servers.
		/// </summary>
		public static int GetLiveServerCount()
		{
			Query myQuery = QueryFactory.GetQuery();

			string mySql = "Select Count(" + Table.Servers.Id
				+ ") As CountOfServers FROM " + Table.Servers.TableName
				+ " WHERE " + Table.Servers.IsDeleted + "=0" 
				+ " AND " + Table.Servers.ServerType + "=" + ((int)eServerType.Live).ToString();

			IDataReader myReader = myQuery.GetReader(mySql);

			if (myReader == null) return 0;

			int count = 0;

			if (myReader.Read())
			{
				count = Converter.ToInt(myReader["CountOfServers"].ToString());
			}

			myReader.Close();

			return count;
		}

		/// <summary>
		/// Returns the servers on which survey browsing is enabled.
		/// </summary>
		public static IServerCollection GetServersForSurveyBrowsing(IContext context)
		{
			string mySql = "SELECT * FROM " + Table.Servers.TableName
				+ " WHERE " + Table.Servers.DisableSurveyBrowsing + "=0"
				+ " AND " + Table.Servers.IsDeleted + "=0";

			Query myRequest = QueryFactory.GetQuery();
			IDataReader myReader = myRequest.GetReader(mySql);

			IServerCollection servers = new ServerCollection(context, ServerCollection.eLoadType.Empty);

			while (myReader.Read())
			{
				servers.Add(new Server(context, new DbObjectComposite(context, Table.Servers, myReader)));
			}

			myReader.Close();

			return servers;
		}

		#region class ServerCollection : BasicListBase<IServer>, IServerCollection

		private class ServerCollection : BasicListBase<IServer>, IServerCollection
		{
			public enum eLoadType
			{
				/// <summary>
				/// Empty
				/// </summary>
				Empty,
				/// <summary>
				/// All
				/// </summary>
				All,
				/// <summary>
				/// Only root
				/// </summary>
				Root
			};

			private readonly IContext _context;

			/// <summary>
			/// Standard Constructor
			/// </summary>
			public ServerCollection(IContext context, eLoadType loadType)
			{
				_context = context;
				// -1 means no reference filter; 0 in the reference column marks a root server.
				CreateCollection(loadType, -1);
			}

			/// <summary>
			/// Constructor with a reference
			/// </summary>
			public ServerCollection(IContext context, int referenceServerId)
			{
				_context = context;
				CreateCollection(eLoadType.All, referenceServerId);
			}

			/// <summary>
			/// Loads the collection.
			/// </summary>
			private void CreateCollection(eLoadType loadType, int referenceServerId)
			{
				// Empty collections skip the database entirely; items are added by the caller.
				if (loadType == eLoadType.Empty) return;

				// get only the not deleted
				string mySql = "SELECT * FROM " + Table.Servers.TableName 
					+ " WHERE " + Table.Servers.IsDeleted + "=0";

				// all their root!
				if (loadType == eLoadType.Root)
				{
					mySql += " AND " + Table.Servers.ServerReferenceId + "=0";
				}

				// check the reference
				if (referenceServerId != -1)
				{
					mySql += " AND " + Table.Servers.ServerReferenceId + "=" 
						+ referenceServerId.ToString();
				}

				// Ordered by id so the collection order is stable between loads.
				mySql += " ORDER BY " + Table.Servers.Id;

				Query myRequest = QueryFactory.GetQuery();
				IDataReader myReader = myRequest.GetReader(mySql);

				// get result
				while (myReader.Read())
				{
					DbObjectComposite dbObject = new DbObjectComposite(_context, Table.Servers, myReader);
					Add(new Server(_context, dbObject));
				}

				myReader.Close();
			}
		}

		#endregion

		#region class Server : DbObjectBase, IServer

		private class Server : DbObjectBase, IServer
		{
			public Server(IContext context) : base(context, Table.Servers)
			{
				Init();
				InitComponents();
			}

			public Server(IContext context, int id) : base(context, Table.Servers)
			{
				Init(id);
				InitComponents();
			}

			public Server(IContext context, DbObjectComposite dbObject) : base(context, Table.Servers)
			{
				Init(dbObject);
				InitComponents();
			}

			/// <summary>
			/// ServerReferenceId is held in memory apart from the row so that Save can compare it
			/// with the stored value and detect a change of reference.
			/// </summary>
			private void InitComponents()
			{
				ServerReferenceId = MyDbObject[Table.Servers.ServerReferenceId].ValueAsInt;

				// The text argument is the parameter name sent to the manager when asking this
				// component's memory use. The three constructors decide which settings may later
				// be changed: this one allows mode and timeout, the task manager only mode, the
				// manager neither.
				SyvonixVistaServer = new ServerComponent(Context, this, "AVS",
					(int) MyDbObject[Table.Servers.SyvonixVistaServerPort].ValueAsInt,
					(int) MyDbObject[Table.Servers.SyvonixVistaServerMode].ValueAsInt,
					(int) MyDbObject[Table.Servers.SyvonixVistaServerTimeout].ValueAsInt);


				AvTasksManager = new ServerComponent(Context, this, "AVT",
					(int) MyDbObject[Table.Servers.AvTasksManagerPort].ValueAsInt,
					(int) MyDbObject[Table.Servers.AvTasksManagerMode].ValueAsInt);

                SyvonixVistaManager = new ServerComponent(Context, this, "AVM",
                    (int)MyDbObject[Table.Servers.SyvonixVistaManagerPort].ValueAsInt);
			}

			public string GUID
			{
				get { return MyDbObject[Table.Servers.Guid].ValueAsString; }
			}

			public eServerType Type
			{
				get { return (eServerType)MyDbObject[Table.Servers.ServerType].ValueAsInt; }
				set {
					// check the license if set to Live
                    if (MyDbObject[Table.Servers.ServerType].ValueAsInt != (int)eServerType.Live &&
						value == eServerType.Live)
                    {
                        // we can add a live server ?
                        int liveCount = GetLiveServerCount();

                        // get the license
                        ILicense license = LicenseFactory.GetLicense();

                        // When the licence limit is reached the assignment is silently dropped and
                        // the stored type stays unchanged; callers must read Type back to see
                        // whether it took. For example, with MaxLiveServers 2 and two live servers
                        // counted, a third is refused.
                        if (liveCount >= license.MaxLiveServers)
                        {
                            return;
                        }
                    }

					MyDbObject[Table.Servers.ServerType].Value = (int) value;
				}
			}

			public string Description
			{
				get { return MyDbObject[Table.Servers.Description].ValueAsString; }
				set { MyDbObject[Table.Servers.Description].Value = value; }
			}

			public string IPAddress
			{
				get { return MyDbObject[Table.Servers.IPAddress].ValueAsString; }
				set { MyDbObject[Table.Servers.IPAddress].Value = value; }
			}

			public string Url
			{
				get { return MyDbObject[Table.Servers.Url].ValueAsString; }
				set { MyDbObject[Table.Servers.Url].Value = value; }
			}

			public string Version
			{
				get { return MyDbObject[Table.Servers.Version].ValueAsString; }
			}

			public int ServerReferenceId
			{
				get;
				set;
			}

			public IServerComponent SyvonixVistaServer
			{
				get;
				set;
			}

			public IServerComponent SyvonixVistaManager
			{
				get;
				set;
			}

			public IServerComponent AvTasksManager
			{
				get;
				set;
			}

			public eSyvonixVistaWebSiteMode SyvonixVistaWebSiteMode
			{
				get { return (eSyvonixVistaWebSiteMode)MyDbObject[Table.Servers.SyvonixVistaWebSiteMode].ValueAsInt; }
				set { MyDbObject[Table.Servers.SyvonixVistaWebSiteMode].Value = (int) value; }
			}

			public double LastModification
			{
				get { return MyDbObject[Table.Servers.DateLastModified].ValueAsDouble; }
			}

			public double LastUpgrade
			{
				get { return MyDbObject[Table.Servers.DateUpdate].ValueAsDouble; }
			}

			/// <summary>
			/// Returns all servers mirroring this server.
			/// </summary>
			public IServerCollection GetMirroringServers()
			{
				// we create our server collection
				IServerCollection mirroringServers = GetEmptyServerCollection(Context);

				// request to get mirroring servers
                Query myRequest = QueryFactory.GetQuery();

				// building query string
				string formatedSql = "SELECT * FROM " + Table.Servers.TableName
					+ " WHERE " + Table.Servers.ServerReferenceId + "={0}"
					+ " AND " + Table.Servers.IsDeleted + "=0";
				// formate query
				string mySql = string.Format(formatedSql, Id);

				IDataReader myReader = myRequest.GetReader(mySql);

				while (myReader.Read())
				{
					// we check if the row id refers to our self server, if it is, step to the next row
					if (Id == (int)myReader[Table.Servers.Id])
					{
						//skip
						continue;
					}

					DbObjectComposite dbObject = new DbObjectComposite(Context, Table.Servers, myReader);
					mirroringServers.Add(new Server(Context, dbObject));
				}

				myReader.Close();

				// check if has a server refrence
				// and it is not a stand alone server
				if (ServerReferenceId != 0)
				{
					// add the reference server
					IServer masterServer = new Server(Context, ServerReferenceId);
					mirroringServers.Add(masterServer);
					// recursive call
					IServerCollection parentMirroringServers = masterServer.GetMirroringServers();
					// add each mirroring server
					foreach (IServer parentMirroringServer in parentMirroringServers)
					{
						// check if the row id refers to our self server, if it is, step to the next row
						if (Id == parentMirroringServer.Id)
						{
							// skip
							continue;
						}

						mirroringServers.Add(parentMirroringServer);
					}
				}

				return mirroringServers;
			}

			/// <summary>
			/// Returns the nb of surveys on that server.
			/// </summary>
			public int GetSurveysCount()
			{
				int serverId = Id;

				// Mirrors hold no surveys of their own once attached, since Save moves them to the
				// reference server, so the count is taken against the reference server.
				if (ServerReferenceId != 0)
				{
					serverId = ServerReferenceId;
				}

				// request to get surveys of a specific server
				string surveysSql = "SELECT COUNT(" + Table.Surveys.Id
					+ ") AS SurveysCount FROM "
					+ Table.Surveys.TableName + " WHERE "
					+ Table.Surveys.ServerId + "=" + serverId.ToString()
					+ " AND " + Table.Surveys.IsDeleted + "=0";

                Query myRequest = QueryFactory.GetQuery();
				IDataReader myReader = myRequest.GetReader(surveysSql);

                int count = 0;

				if (myReader.Read())
				{
					// Direct cast assumes the database returns the COUNT as a 32-bit int.
					count =	(int) myReader["SurveysCount"];
				}

				myReader.Close();

				return count;
			}

			public bool DisableSurveyBrowsing
			{
				get { return MyDbObject[Table.Servers.DisableSurveyBrowsing].ValueAsBool; }
				set { MyDbObject[Table.Servers.DisableSurveyBrowsing].Value = value; }
			}

			/// <summary>
			/// Saves the server.
			/// </summary>
			public override bool Save()
			{
				// update the loading mode
				RefreshComponentLoadingMode();

				bool onlyUpdateReference = false;

				// check is reference exists
				if (ServerReferenceId != 0 &&
					ServerReferenceId != (int)MyDbObject[Table.Servers.ServerReferenceId].ValueAsInt)
				{
					onlyUpdateReference = true;
				}

				// update system fields
				MyDbObject[Table.Servers.ServerReferenceId].Value = ServerReferenceId;
				MyDbObject[Table.Servers.Version].Value = VelsaTixApi.Application.Version.ToString();
				MyDbObject[Table.Servers.DateLastModified].Value = VelsaTixApi.Application.LastModified.ToOADate();

				MyDbObject[Table.Servers.SyvonixVistaServerPort].Value = SyvonixVistaServer.Port;
				MyDbObject[Table.Servers.SyvonixVistaServerMode].Value = (int) SyvonixVistaServer.LoadingMode;
				MyDbObject[Table.Servers.SyvonixVistaServerTimeout].Value = SyvonixVistaServer.Timeout;

				MyDbObject[Table.Servers.AvTasksManagerPort].Value = AvTasksManager.Port;
				MyDbObject[Table.Servers.AvTasksManagerMode].Value = (int) AvTasksManager.LoadingMode;

				MyDbObject[Table.Servers.SyvonixVistaManagerPort].Value = SyvonixVistaManager.Port;

				// if it is the first server created or a new server
				if (Id == 0 || MyDbObject[Table.Servers.Guid].ValueAsString == string.Empty)
				{
					// check if first server created
					int serverCount = ServerFactory.GetServerCount();

					if (serverCount == 0)
					{
						MyDbObject[Table.Servers.Guid].Value = "bm8ae12n-9a2f-4608-9211-410776d7ed87";
					}
					else
					{
						MyDbObject[Table.Servers.Guid].Value = GetNewGUID();
					}
				}

				if (base.Save())
				{
					if (onlyUpdateReference)
					{
						// move the surveys of this server to the reference server
						string surveysSql = "UPDATE " + Table.Surveys.TableName
							+ " SET " + Table.Surveys.ServerId + "=" + ServerReferenceId.ToString()
							+ " WHERE " + Table.Surveys.ServerId + "=" + Id.ToString();

						Query myQuery = QueryFactory.GetQuery();

						if (myQuery.Execute(surveysSql) == false)
						{
							SetException(new SqlExecutionException("Cannot re-affect the surveys of server to the parent server", myQuery.LastException), true);
							return false;
						}
					}

					// The socket port goes to the registry rather than the database; a port of 0
					// means unset and is replaced by DefaultAskiavistaserverPort (505).
					int socketPort = SyvonixVistaServer.Port;

					// check for defaults value
					if (socketPort == 0) socketPort = DefaultAskiavistaserverPort;

					// we do not need to save this property into database
					if (string.Equals(MyDbObject[Table.Servers.Name].ValueAsString, MachineInfo.GetName(), StringComparison.OrdinalIgnoreCase))
						DbRegistry.WriteKey(RegistryPath, "SocketPort",
											socketPort.ToString(
												CultureInfo.InvariantCulture), RegistryValueKind.DWord);
					return true;
				}

				return false;
			}

			#region private methods

			/// <summary>
			/// Creates a GUID not yet used by any server.
			/// </summary>
			private string GetNewGUID()
			{
				// hash table to store GUID
				Hashtable guids = new Hashtable();

				// query to select all guids of servers
				string sql = "SELECT " + Table.Servers.Guid + " FROM "
					+ Table.Servers.TableName;

                Query myQuery = QueryFactory.GetQuery();

				IDataReader myReader = myQuery.GetReader(sql);

				if (myReader != null)
				{
					while (myReader.Read())
					{
						string guid = myReader[Table.Servers.Guid].ToString();
						// Duplicates are skipped because Hashtable.Add throws on an existing key.
						if (guids.ContainsKey(guid) == false)
						{
							guids.Add(guid, true);
						}
					}

					myReader.Close();
				}

				string newGuid = Guid.NewGuid().ToString();

				// build a new guid
				while (guids.ContainsKey(newGuid))
				{
					newGuid = Guid.NewGuid().ToString();
				}

				return newGuid;
			}

			/// <summary>
			/// Refresh components loading mode.
			/// </summary>
			private void RefreshComponentLoadingMode()
			{
				eComponentLoadingMode loadingMode;

				// Root servers load their components as Standard, dependent ones as Mirroring;
				// components that are not installed stay so.
				if (ServerReferenceId == 0)
				{
					loadingMode = eComponentLoadingMode.Standard;
				}
				else
				{
					loadingMode = eComponentLoadingMode.Mirroring;
				}

				if (SyvonixVistaServer.LoadingMode != eComponentLoadingMode.NotInstalled)
				{
					SyvonixVistaServer.LoadingMode = loadingMode;
				}

				if (AvTasksManager.LoadingMode != eComponentLoadingMode.NotInstalled)
				{
					AvTasksManager.LoadingMode = loadingMode;
				}
			}

			#endregion
		}

		#endregion

		#region class ServerComponent : IServerComponent

		private class ServerComponent : IServerComponent
		{
			private eComponentLoadingMode _loadingMode = eComponentLoadingMode.Standard;
			private int _timeout;
			private readonly IServer _server;
			private readonly bool _isSetLoadingMode;
			private readonly bool _isSetTimeout;
			private readonly string _memUsageParam = string.Empty;
			private readonly IContext _context;

			public ServerComponent(IContext context, IServer myServer, string memoryUsageParameter,
				int port, int loadingMode, int timeout)
			{
				_context = context;
				_server = myServer;
				// default values
				_isSetLoadingMode = _isSetTimeout = true;
				_memUsageParam = memoryUsageParameter;
				Port = port;
				_loadingMode = (eComponentLoadingMode) loadingMode;
				_timeout = timeout;
			}

			public ServerComponent(IContext context, IServer myServer, string memoryUsageParameter,
				int port, int loadingMode) // no timeout
			{
				_context = context;
				_server = myServer;
				_isSetLoadingMode = true;
				_isSetTimeout = false;
				_memUsageParam = memoryUsageParameter;
				Port = port;
				_loadingMode = (eComponentLoadingMode) loadingMode;
			}

			public ServerComponent(IContext context, IServer myServer, string memoryUsageParameter,
				int port)
			{
				_context = context;
				_server = myServer;
				_isSetLoadingMode = _isSetTimeout = false;
				_memUsageParam = memoryUsageParameter;
				Port = port;
			}

			public int Port
			{
				get;
				set;
			}

			public eComponentLoadingMode LoadingMode
			{
				get { return _loadingMode; }
				set
				{
					// Components built without a loading mode throw here instead of ignoring the
					// value.
					if (_isSetLoadingMode == false)
					{
						throw new Exception("Cannot set the loading mode of this component");
					}

					_loadingMode = value;
				}
			}

			public int Timeout
			{
				get { return _timeout; }
				set
				{
					// Only components built with a timeout accept one.
					if (_isSetTimeout == false)
					{
						throw new Exception("Cannot set the timeout of this component");
					}

					_timeout = value;
				}
			}

			/// <summary>
			/// Gets memory usage.
			/// </summary>
			public long GetMemoryUsage()
			{
				return GetMemUsage("getMemUsage");
			}

			/// <summary>
			/// Gets peak memory usage.
			/// </summary>
			public long GetPeakMemoryUsage()
			{
				return GetMemUsage("getPeakMemUsage");
			}

			private long GetMemUsage(string remoteCommand)
			{
				// call remote process by latest version
				IRemoteCall remoteCall = RemoteFactory.GetRemoteCall(
					_context,
					eRemoteService.SyvonixVistaManager);

				// build param
				HashList param = new HashList();
				param.Add(_memUsageParam, true);

				string memory = remoteCall.CallAndWaitResponse(_server, remoteCommand, param);

				// An empty reply, a non-numeric reply or a value of zero or less all come back as
				// UnknownMemUsage (-1).
				if (memory == string.Empty) return UnknownMemUsage;
				if (MathUsefull.IsNumber(memory) == false) return UnknownMemUsage;

				long memoryValue = Converter.ToLong(memory);

				return (memoryValue <= 0) ? UnknownMemUsage : memoryValue;
			}
		}

		#endregion

		public const int DefaultAskiavistaserverPort = 505;
		public const int DefaultAskiavistamanagerPort = 953;
		public const int DefaultAvtasksmanagerPort = 954;

		public const string LocalIP = "127.0.0.1";

		/// <summary>
		/// Returned by the memory queries whenever the remote reply gives no usable positive
		/// number.
		/// </summary>
		public const long UnknownMemUsage = -1;
	}
}
