/*
 * Reads server records from the AV_Servers table and hands them out through the IServer and
 * IServerCollection interfaces. ServerCollection runs a filtered SELECT and wraps each row in a
 * Server. A Server reads and writes most columns directly through m_MyDbObject. It keeps its
 * parent id and three ServerComponent objects in fields, and copies them back to the row only in
 * Save. A ServerReferenceId of 0 marks a root server, and any other value names the root that a
 * mirror depends on. GetCurrentServer caches the server whose name matches the machine name in a
 * static field.
 */
using System;
using System.Linq;
using TelneNo;
using System.Data;
using MelveZo;
using Microsoft.Win32;
using System.IO;

namespace DalnoVia
{
    public sealed class ServerFactory
    {
        //Internal objects and constantes
        private class ServerCollection : BasicListBase<IServer>, IServerCollection
        {
            /// <summary>
            /// Empty runs no query, All loads every non-deleted server, and Root adds the filter
            /// ServerReferenceId=0.
            /// </summary>
            public enum eLoadType { Empty = 0, All = 1, Root = 2 }

            public ServerCollection(eLoadType LoadType)
            {
                // -1 means no reference filter, so only LoadType shapes the WHERE clause.
                CreateCollection(LoadType,-1);
            }

            public ServerCollection(int ReferenceServerId)
            {
                // Always loads with All plus a reference filter, so only rows pointing at the
                // given id are returned; for 7 the query becomes "SELECT * FROM AV_Servers WHERE
                // isDeleted=0 AND ServerReferenceId=7 ORDER BY ServerId".
                CreateCollection(eLoadType.All, ReferenceServerId);
            }

            private void CreateCollection(eLoadType LoadType, int ReferenceServerId)
            {
                // An Empty collection is returned unfilled so callers such as
                // GetEmptyServerCollection and GetServersForSurveyBrowsing can add servers
                // themselves.
                if (LoadType == eLoadType.Empty) return;

                string strSelectSQL = "SELECT * FROM AV_Servers WHERE isDeleted=0";
                // Example: Root with -1 gives "SELECT * FROM AV_Servers WHERE isDeleted=0 AND
                // ServerReferenceId=0 ORDER BY ServerId"; the ORDER BY must stay last since the
                // filters are appended before it.
                if (LoadType == eLoadType.Root)
                    strSelectSQL += " AND ServerReferenceId=0";
                if (ReferenceServerId != -1)
                    strSelectSQL += " AND ServerReferenceId="+ReferenceServerId;
                strSelectSQL += " ORDER BY ServerId";

                //Chargement de tous les serveurs disponibles dans l'ordre des ids
                //=> important de renvoyer en mode miroir les serveurs dans l'ordre
                //des ids
                Query myQuery = QueryFactory.GetQuery();
                IDataReader reader = myQuery.GetReader(strSelectSQL);
                // The table schema is read once and shared by every row's DbObjectComposite
                // instead of being fetched per row.
                DataTable tableSchema = myQuery.GetSchemaTable("AV_Servers");
                while (reader.Read())
                {
                    // Each row becomes a composite keyed on ServerId with ServerName as its name
                    // column, and the Server constructor then builds its components from that row.
                    DbObjectComposite MyComposite = new DbObjectComposite("AV_Servers", "ServerId", "ServerName", tableSchema, reader);
                    Add(new Server(MyComposite));
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Wraps one AV_Servers row held in m_MyDbObject; the parent id and the components are
        /// cached copies, so their changes reach the row only when Save runs.
        /// </summary>
        private class Server : DbObjectBase, IServer
        {
            private IServerComponent m_MyManagerComponent = null;
            private IServerComponent m_MyAVSComponent = null;
            private IServerComponent m_MyAVTasksComponent = null;
            /// <summary>
            /// 0 means this server is a root; any other value is the id of the root it mirrors.
            /// </summary>
            private int m_nParentServerId = 0;

            public Server()
            {
                Init("AV_Servers", "ServerId", "ServerName");
                // Every constructor calls InitComponents after Init because it reads columns from
                // m_MyDbObject, which Init sets up.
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

            private void InitComponents()
            {
                m_nParentServerId = m_MyDbObject["ServerReferenceId"].ValueAsInt;
                // AVS gets port, mode and timeout, AVT port and mode, and AVM only a port, so
                // setting LoadingMode or Timeout on the AVM component throws; each string is also
                // the parameter sent when querying memory usage.
                m_MyAVSComponent = new ServerComponent(this, "AVS", m_MyDbObject["SyvonixVistaServerPort"].ValueAsInt,
                    m_MyDbObject["SyvonixVistaServerMode"].ValueAsInt, m_MyDbObject["SyvonixVistaServerTimeout"].ValueAsInt);
                m_MyAVTasksComponent = new ServerComponent(this, "AVT", m_MyDbObject["AVTasksManagerPort"].ValueAsInt,
                    m_MyDbObject["AVTasksManagerMode"].ValueAsInt);
                m_MyManagerComponent = new ServerComponent(this, "AVM", m_MyDbObject["SyvonixVistaManagerPort"].ValueAsInt);
            }

            public string GUID
            {
                get { return m_MyDbObject["GUID"].ValueAsString; }
            }

            public eServerType Type
            {
                get { return (eServerType)m_MyDbObject["ServerType"].ValueAsInt; }
                set
                {
                    //Avant d'attribuer le type de serveur, on vérifie qu'on est pas en train
                    //de changé le type de serveur miroir en serveur principal, si c'est le cas
                    //on vérifie que l'on n'a pas dépassé la licence en nombre de serveur
                    if ((m_MyDbObject["ServerType"].ValueAsInt != (int)eServerType.Live)&&(value==eServerType.Live))
                    {
                        // The live count is checked only on a change from a non-Live type to Live;
                        // other assignments skip the license check.
                        int nNbLiveServer = GetLiveServerCount();
                        ILicense license = LicenseFactory.GetLicense();
                        // When the count already reaches the license limit the setter returns
                        // silently and the type stays unchanged; with MaxLiveServers 2 and two
                        // Live servers, assigning Live does nothing.
                        if (nNbLiveServer >= license.MaxLiveServers)
                            return;
                    }
                    m_MyDbObject["ServerType"].Value = (int)value;
                }
            }

            public string Description
            {
                get { return m_MyDbObject["Description"].ValueAsString; }
                set { m_MyDbObject["Description"].Value = value; }
            }

            public string IPAddress
            {
                get { return m_MyDbObject["IpAddress"].ValueAsString; }
                set { m_MyDbObject["IpAddress"].Value = value; }
            }

            public string Url
            {
                get { return m_MyDbObject["UrlOfConnection"].ValueAsString; }
                set { m_MyDbObject["UrlOfConnection"].Value = value; }
            }

            public string Version
            {
                get { return m_MyDbObject["Version"].ValueAsString; }
            }

            /// <summary>
            /// Reads and writes the cached field, not the ServerReferenceId column, which Save
            /// updates.
            /// </summary>
            public int ServerReferenceId
            {
                get { return m_nParentServerId; }
                set { m_nParentServerId = value; }
            }

            public IServerComponent SyvonixVistaServer
            {
                get { return m_MyAVSComponent; }
                set { m_MyAVSComponent = value; }
            }

            public IServerComponent SyvonixVistaManager
            {
                get { return m_MyManagerComponent; }
                set { m_MyManagerComponent = value; }
            }

            public IServerComponent AVTasksManager
            {
                get { return m_MyAVTasksComponent; }
                set { m_MyAVTasksComponent = value; }
            }

            public DalnoVia.eSyvonixVistaWebSiteMode SyvonixVistaWebSiteMode
            {
                get { return (eSyvonixVistaWebSiteMode)m_MyDbObject["SyvonixVistaWebSiteMode"].ValueAsInt; }
                set { m_MyDbObject["SyvonixVistaWebSiteMode"].Value = (int)value; }
            }

            /// <summary>
            /// Save stores this as an OLE Automation date from ToOADate, so DateTime.FromOADate
            /// turns it back into a date.
            /// </summary>
            public double LastModification
            {
                get { return m_MyDbObject["DateLastModified"].ValueAsDouble; }
            }

            public double LastUpgrade
            {
                get { return m_MyDbObject["DateOfUpdate"].ValueAsDouble; }
            }

            /// <summary>
            /// Returns the other members of this server's mirror group. For root 1 with mirrors 2
            /// and 3, server 1 gets [2,3]. Server 2 finds no dependents of its own, adds 1, then
            /// adds 1's mirrors except itself, giving [1,3].
            /// </summary>
            public IServerCollection GetMirroringServers()
            {
                IServerCollection lstMirroringServers = GetEmptyServerCollection();

                //On récupéère les serveurs qui on pour ReferenceServerId
                //l'id du serveur courant
                Query myQuery = QueryFactory.GetQuery();
                DataTable tableSchema = myQuery.GetSchemaTable("AV_Servers");
                string strSQL = string.Format("SELECT * FROM AV_Servers WHERE ServerReferenceId={0} AND isDeleted=0", Id);
                IDataReader reader = myQuery.GetReader(strSQL);
                while (reader.Read())
                {
                    // Leaves out the current server's own row should it reference itself.
                    if (Id != (int)reader["ServerId"])
                        lstMirroringServers.Add(new Server(new DbObjectComposite("AV_Servers", "ServerId", "ServerName", tableSchema, reader)));
                }
                reader.Close();

                //Si l'id du serveur référent est différent de zéro
                //Alors le serveur courant est un serveur miroir, on récupère
                //le serveur principal et ces miroirs avec lui
                if (ServerReferenceId != 0)
                {
                    // The root is loaded fresh by id, and its own GetMirroringServers supplies the
                    // sibling mirrors.
                    IServer MyReferentServer = new Server(ServerReferenceId);
                    lstMirroringServers.Add(MyReferentServer);
                    IServerCollection lstMirroir = MyReferentServer.GetMirroringServers();
                    foreach (IServer MyMirroirServer in lstMirroir)
                        if (MyMirroirServer.Id != this.Id)
                            lstMirroringServers.Add(MyMirroirServer);
                }
                return lstMirroringServers;
            }

            /// <summary>
            /// The count is taken on the root: server 5 with ServerReferenceId 2 runs the query
            /// with ServerId=2, which matches Save moving a mirror's surveys to its root.
            /// </summary>
            public int GetSurveysCount()
            {
                //On récupère l'id du serveur principal
                //Le serveur principal est l'id du serveur référent
                //ou l'id du serveur courant si le serveur référent est égal à zéro
                int nReferentServerId = Id;
                if (ServerReferenceId != 0)
                    nReferentServerId = ServerReferenceId;

                string strSQL = "SELECT COUNT(SurveyId) AS SurveysCount FROM AV_Surveys WHERE ServerId="+nReferentServerId+" AND isDeleted=0";
                Query myQuery = QueryFactory.GetQuery();
                IDataReader reader = myQuery.GetReader(strSQL);
                int nCount = 0;
                // With no row read the count stays 0; the cast requires the COUNT column to come
                // back as an int.
                if (reader.Read())
                    nCount = (int)reader["SurveysCount"];
                reader.Close();
                return nCount;
            }

            public bool DisableSurveyBrowsing
            {
                get { return m_MyDbObject["DisableSurveyBrowsing"].ValueAsBool; }
                set { m_MyDbObject["DisableSurveyBrowsing"].Value = value; }
            }


            // IDbObject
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
            /// The step order matters: loading modes are refreshed first so the modes written below
            /// match the parent, and the change test runs before the ServerReferenceId column is
            /// overwritten, or it would always compare equal.
            /// </summary>
            public override bool Save()
            {
                RefreshComponentLoadingMode();
                // Only a move to a non-zero parent that differs from the stored one counts as a
                // change; becoming a root (0) does not.
                bool bServerReferenceHasChanged = m_nParentServerId != 0 &&
                    !(m_nParentServerId == m_MyDbObject["ServerReferenceId"].ValueAsInt);

                m_MyDbObject["ServerReferenceId"].Value = m_nParentServerId;
                // Version and DateLastModified are stamped from AppContext on every save.
                m_MyDbObject["Version"].Value = AppContext.ApplicationVersion.ToString();
                m_MyDbObject["DateLastModified"].Value = AppContext.ApplicationDate.ToOADate();
                // Component values are copied back into their columns; the AVM component has only
                // its port stored.
                m_MyDbObject["SyvonixVistaServerPort"].Value = m_MyAVSComponent.Port;
                m_MyDbObject["SyvonixVistaServerMode"].Value = (int)m_MyAVSComponent.LoadingMode;
                m_MyDbObject["SyvonixVistaServerTimeout"].Value = m_MyAVSComponent.Timeout;
                m_MyDbObject["AVTasksManagerPort"].Value = m_MyAVTasksComponent.Port;
                m_MyDbObject["AVTasksManagerMode"].Value = (int)m_MyAVTasksComponent.LoadingMode;
                m_MyDbObject["SyvonixVistaManagerPort"].Value = m_MyManagerComponent.Port;

                // If the base save fails, no survey moves or registry write happen and false is
                // returned.
                if (base.Save())
                {
                    //Si le serveur a changé de mode, on affecte l'id du serveur
                    //référent aux surveys du serveur principal s'il existe encore
                    if (bServerReferenceHasChanged)
                    {
                        // Example: server 5 becoming a mirror of 2 runs "UPDATE AV_Surveys SET
                        // ServerId=2 WHERE ServerId=5". This runs after the row is saved, so on
                        // failure the row keeps the new parent while Save returns false with
                        // m_MyLastException set.
                        string strSQL = "UPDATE AV_Surveys SET ServerId=" + m_nParentServerId + " WHERE ServerId=" + Id;
                        Query myQuery = QueryFactory.GetQuery();
                        if (!myQuery.Execute(strSQL))
                        {
                            m_MyLastException = new Exception("Cannot re-affect the surveys of server to the parent server", myQuery.LastException);
                            return false;
                        }
                    }

                    //Si le port défini dans la base est '0', on prend le port par défaut de 505
                    int nPort = SyvonixVistaServer.Port;
                    // The port then goes under SocketPort in the registry only when this server's
                    // Name matches the machine name, ignoring case, so saving another server's
                    // record leaves the local registry untouched.
                    if (nPort == 0) nPort = ServerFactory.DEFAULT_ASKIAVISTASERVER_PORT;

                    //Et on modifie le port de connexion utilisé par défaut en << dur >>
                    if (string.Equals(Name, MachineInfo.GetName(), StringComparison.OrdinalIgnoreCase))
                        DbRegistry.WriteKey(REGISTRY_PATH, "SocketPort", nPort.ToString(), Microsoft.Win32.RegistryValueKind.DWord);
                    return true;
                }
                else return false;
            }

            /// <summary>
            /// Sets Standard for a root and Mirroring for a mirror. Components marked NotInstalled
            /// keep that mode, and the AVM component is skipped because its LoadingMode setter
            /// throws.
            /// </summary>
            private void RefreshComponentLoadingMode()
            {
                eComponentLoadingMode nComponentLoadingMode = eComponentLoadingMode.NotInstalled;
                if (m_nParentServerId == 0)
                    nComponentLoadingMode = eComponentLoadingMode.Standard;
                else nComponentLoadingMode = eComponentLoadingMode.Mirroring;

                if (this.m_MyAVSComponent.LoadingMode != eComponentLoadingMode.NotInstalled)
                    this.m_MyAVSComponent.LoadingMode = nComponentLoadingMode;

                if (this.m_MyAVTasksComponent.LoadingMode != eComponentLoadingMode.NotInstalled)
                    this.m_MyAVTasksComponent.LoadingMode = nComponentLoadingMode;
            }
        }

        /// <summary>
        /// Holds one component's port, loading mode and timeout. The constructor used decides which
        /// of mode and timeout may be set later, and memory usage is fetched by a remote call to
        /// the manager service.
        /// </summary>
        private class ServerComponent : IServerComponent
        {
            private int m_nPort;
            private int m_nTimeout;
            private IServer m_MyServer;
            private eComponentLoadingMode m_nLoadingMode = eComponentLoadingMode.Standard;
            /// <summary>
            /// Cleared by the shorter constructors; when false, the matching setter throws instead
            /// of storing.
            /// </summary>
            private bool m_isSetLoadingMode = true;
            private bool m_isSetTimeout = true;
            /// <summary>
            /// Sent as the single parameter name in memory usage calls, so the remote side knows
            /// which component is meant.
            /// </summary>
            private string m_strMemUsageParam = string.Empty;

            public ServerComponent(IServer MyServer, string MemoryUsageParameter, int Port, int LoadingMode, int Timeout)
            {
                m_MyServer = MyServer;
                m_strMemUsageParam = MemoryUsageParameter;
                m_nPort = Port;
                m_nLoadingMode = (eComponentLoadingMode)LoadingMode;
                m_nTimeout = Timeout;
            }

            /// <summary>
            /// Timeout is not passed here and stays 0.
            /// </summary>
            public ServerComponent(IServer MyServer, string MemoryUsageParameter, int Port, int LoadingMode)
            {
                m_MyServer = MyServer;
                m_strMemUsageParam = MemoryUsageParameter;
                m_nPort = Port;
                m_nLoadingMode = (eComponentLoadingMode)LoadingMode;
                m_isSetTimeout = false;
            }

            /// <summary>
            /// The loading mode keeps its Standard field default even though it cannot be set
            /// afterwards.
            /// </summary>
            public ServerComponent(IServer MyServer, string MemoryUsageParameter, int Port)
            {
                m_MyServer = MyServer;
                m_strMemUsageParam = MemoryUsageParameter;
                m_nPort = Port;
                m_isSetLoadingMode = false;
                m_isSetTimeout = false;
            }

            public int Port
            {
                get { return m_nPort; }
                set { m_nPort = value; }
            }

            public eComponentLoadingMode LoadingMode
            {
                get { return m_nLoadingMode; }
                set
                {
                    if (!m_isSetLoadingMode) throw new Exception("Cannot set the loading mode of this component");
                    m_nLoadingMode = value;
                }
            }

            public int Timeout
            {
                get { return m_nTimeout; }
                set
                {
                    if (!m_isSetTimeout) throw new Exception("Cannot set the timeout of this component");
                    m_nTimeout = value;
                }
            }

            public long GetMemoryUsage()
            {
                return GetMemUsage("getMemUsage");
            }

            public long GetPeakMemoryUsage()
            {
                return GetMemUsage("getPeakMemUsage");
            }

            /// <summary>
            /// Calls RemoteCommand on the manager service for m_MyServer with one parameter,
            /// m_strMemUsageParam set to true; for the AVS component getMemUsage is sent with
            /// AVS=true. An empty, non-numeric or non-positive reply, such as "0", yields
            /// UNKNOWN_MEM_USAGE.
            /// </summary>
            private long GetMemUsage(string RemoteCommand)
            {
                IRemoteCall MyRemoteFactory = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);
                HashList hshParams = new HashList();
                hshParams.Add(m_strMemUsageParam, true);
                string MemoryUsage = MyRemoteFactory.CallAndWaitResponse(m_MyServer, RemoteCommand, hshParams);
                if (MemoryUsage == string.Empty) return UNKNOWN_MEM_USAGE;
                if (!MathUsefull.IsNumber(MemoryUsage)) return UNKNOWN_MEM_USAGE;

                long lMemUsage = Converter.ToLong(MemoryUsage);
                if (lMemUsage <= 0) return UNKNOWN_MEM_USAGE;
                return lMemUsage;
            }
        }


        #region Constantes
        /// <summary>
        /// Used by Save when the stored AVS port is 0.
        /// </summary>
        public const int DEFAULT_ASKIAVISTASERVER_PORT = 505;
        public const int DEFAULT_ASKIAVISTAMANAGER_PORT = 953;
        public const int DEFAULT_AVTASKSMANAGER_PORT = 954;
        public const string LOCAL_IP = "127.0.0.1";
        /// <summary>
        /// Returned by GetMemUsage when no usable positive value comes back.
        /// </summary>
        public const long UNKNOWN_MEM_USAGE = -1;
        /// <summary>
        /// Base registry key under which Save writes SocketPort and AddCurrentServerInDatabase
        /// writes ServerID.
        /// </summary>
        private const string REGISTRY_PATH = @"Software\Jane Doe\SyvonixVistaServer\Settings\";
        #endregion

        /// <summary>
        /// Filled once by GetCurrentServer; if no matching row exists it stays null and the next
        /// call queries again.
        /// </summary>
        private static IServer s_MyCurrentServer = null;

        /// <summary>
        /// Obtient une collection de serveurs vide
        /// </summary>
        /// <returns></returns>
        public static IServerCollection GetEmptyServerCollection()
        {
            // Builds the collection without querying, ready for callers to Add servers.
            return new ServerCollection(ServerCollection.eLoadType.Empty);
        }

        /// <summary>
        /// Obtient acces a la liste des serveurs declares dans Syvonix Vista Server
        /// </summary>
        /// <returns></returns>
        public static IServerCollection GetServerCollection()
        {
            return new ServerCollection(ServerCollection.eLoadType.All);
        }

        /// <summary>
        /// Obtient une collection des serveurs principaux
        /// </summary>
        /// <returns></returns>
        public static IServerCollection GetRootServerCollection()
        {
            return new ServerCollection(ServerCollection.eLoadType.Root);
        }

        /// <summary>
        /// Obtient une collection des serveurs miroirs données
        /// </summary>
        /// <param name="ReferenceServerId"></param>
        /// <returns></returns>
        public static IServerCollection GetDependentServerCollection(int ReferenceServerId)
        {
            // Returns only the direct dependents of the given id, not the root itself.
            return new ServerCollection(ReferenceServerId);
        }

        /// <summary>
        /// Renvoie l'objet Server représentant ce serveur
        /// </summary>
        /// <returns></returns>
        public static IServer GetCurrentServer()
        {
            // Matches on ServerName alone, with the machine name passed through
            // Query.FormatString. The first row read becomes the cached result for every later
            // call, even if that row changes afterwards.
            if (s_MyCurrentServer == null)
            {
                string strSelectSQL = "SELECT * FROM AV_Servers WHERE ServerName='"+Query.FormatString(MachineInfo.GetName())+"'";
                Query myQuery = QueryFactory.GetQuery();
                IDataReader reader = myQuery.GetReader(strSelectSQL);
                DataTable tableSchema = myQuery.GetSchemaTable("AV_Servers");

                if (reader.Read())
                {
                    DbObjectComposite myComposite = new DbObjectComposite("AV_Servers", "ServerId", "ServerName", tableSchema, reader);
                    s_MyCurrentServer = new Server(myComposite);
                }
                reader.Close();
            }
            return s_MyCurrentServer;
        }

        /// <summary>
        /// Creation d'une instance vers le serveur Single portant ce Id
        /// </summary>
        /// <param name="ServerId"></param>
        /// <returns></returns>
        public static IServer GetServer(int ServerId)
        {
            // Loads a new instance by id on every call, with no caching.
            return new Server(ServerId);
        }

        /// <summary>
        /// Obtient une instance du serveur à partir de sa représentation en DbObject
        /// </summary>
        /// <param name="DbObject"></param>
        /// <returns></returns>
        public static IServer GetServer(DbObjectComposite DbObject)
        {
            return new Server(DbObject);
        }

        /// <summary>
        /// Ajoute le serveur courant dans la base de données 
        /// si il n'y est pas enrigistré, puis initialisation de la base de 
        /// registre du serveur courant.
        /// </summary>
        public static void AddCurrentServerInDatabase()
        {
            // Creates a row only when none has this machine's name; an existing row is left as is
            // and the registry is not touched.
            string strServerName = MachineInfo.GetName();

            string strSelect = "SELECT * FROM AV_Servers WHERE ServerName='" + Query.FormatString(strServerName) + "'";
            Query myQuery = QueryFactory.GetQuery();
            IDataReader reader = myQuery.GetReader(strSelect);
            bool isThisServerAlreadyAdded = reader.Read();
            reader.Close();
            if (!isThisServerAlreadyAdded)
            {
                //Pour Syvonix Vista CE par défaut c'est en serveur standalone
                eSyvonixVistaWebSiteMode nWebMode = eSyvonixVistaWebSiteMode.Installed;

                //Determination de si Syvonix Vista WebSite est installé dans Syvonix Vista Server
                AppSettings settings = AppSettings.GetInstance();
                // The path setting is joined directly to "Web.config", so it must end with a
                // directory separator for the file check to succeed.
                string strWebFileName = settings[AppSettings.eKey.PATHSyvonixVista] + "Web.config";
                if(!File.Exists(strWebFileName))
                    nWebMode = eSyvonixVistaWebSiteMode.NoWebSite;
                
                //Ajout du serveur
                IServer MyServer = new Server();
                MyServer.Name = strServerName;
                MyServer.SyvonixVistaWebSiteMode = nWebMode;
                // These setters work because AVS and AVT were built with a loading mode; Save then
                // sets both to Standard anyway, since a new server has parent 0.
                MyServer.SyvonixVistaServer.LoadingMode = eComponentLoadingMode.Standard;
                MyServer.AVTasksManager.LoadingMode = eComponentLoadingMode.Standard;
                MyServer.IPAddress = MachineInfo.GetIPAddress();
                // The result of Save is not checked before Id is written to the registry under
                // ServerID.
                MyServer.Save();

                //Ajout des informations dans la base de registre
                DbRegistry.WriteKey(REGISTRY_PATH, "ServerID", MyServer.Id.ToString(), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Obtient le nombre de serveurs (principaux et miroirs) contenus dans la base
        /// </summary>
        /// <returns></returns>
        public static int GetServerCount()
        {
            Query cmd = QueryFactory.GetQuery();
            string strSQL = "Select Count(ServerId) As CountOfServers FROM AV_Servers WHERE isDeleted=0";
            IDataReader reader = cmd.GetReader(strSQL);
            
            // A null reader yields 0 instead of a count.
            if (reader == null)
                return 0;
            
            int nCount = 0;
            if (reader.Read())
                nCount = Converter.ToInt(reader["CountOfServers"].ToString());

            reader.Close();

            return nCount;
        }

        /// <summary>
        /// Obtient le nombre de serveurs principaux contenus dans la base
        /// </summary>
        /// <returns></returns>
        public static int GetLiveServerCount()
        {
            Query cmd = QueryFactory.GetQuery();
            // Counts only Live servers; the Type setter compares this against the license limit.
            string strSQL = "Select Count(ServerId) As CountOfServers FROM AV_Servers WHERE isDeleted=0 AND ServerType=" + (int)eServerType.Live;
            IDataReader reader = cmd.GetReader(strSQL);

            if (reader == null)
                return 0;

            int nCount = 0;
            if (reader.Read())
                nCount = Converter.ToInt(reader["CountOfServers"].ToString());

            reader.Close();

            return nCount;
        }

        /// <summary>
        /// Obtient une collection de serveurs sur lesquels on peut browser les enquêtes
        /// </summary>
        /// <returns></returns>
        public static IServerCollection GetServersForSurveyBrowsing()
        {
            //Chargement de tous les serveurs disponibles dans l'ordre des ids
            //=> important de renvoyer en mode miroir les serveurs dans l'ordre
            //des ids
            string strSelectSQL = "SELECT * FROM AV_Servers WHERE DisableSurveyBrowsing=0 AND isDeleted=0";
            // Starts from an Empty collection and fills it here, because this filter on
            // DisableSurveyBrowsing matches none of the eLoadType queries.
            Query myQuery = QueryFactory.GetQuery();
            DataTable tableSchema = myQuery.GetSchemaTable("AV_Servers");
            IDataReader reader = myQuery.GetReader(strSelectSQL);
            IServerCollection lstAvailableServers = new ServerCollection(ServerCollection.eLoadType.Empty);
            while (reader.Read())
            {
                DbObjectComposite MyComposite = new DbObjectComposite("AV_Servers", "ServerId", "ServerName", tableSchema, reader);
                lstAvailableServers.Add(new Server(MyComposite));
            }
            reader.Close();

            return lstAvailableServers;
        }
    }
}
