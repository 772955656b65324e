namespace DalnoVia
{
	using global::MelveZo;
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Collections;
	using System.Collections.Generic;
	using System.Threading;
	
	public sealed class RemoteManagerCommand
	{
		public const string START_CALCULATION_ENGINE = "StartAVS";
		public const string STOP_CALCULATION_ENGINE = "StopAVS";
		public const string RESTART_CALCULATION_ENGINE = "RestartAVS";
		
		public const string START_TASKS_MANAGER = "StartAVTasks";
		public const string STOP_TASKS_MANAGER = "StopAVTasks";
		public const string RESTART_TASKS_MANAGER = "RestartAVTasks";
		
		public const string RESTART_SESSION_MANAGER = "RestartSessionManager";
		
		public const string RELOAD_SETTINGS = "ReloadSettings";
		
		public const string CHECK_LICENCES = "CheckLicences";
		
		public const string REMOVE_SESSION = "RemoveSession";
		
		public const string DOWNLOAD_MANIFEST = "DwndManifest";
		
		public const string GET_SERVER_STATE = "GetServerState";
		
		//*** The AVManger will return the content of a directory
		public const string GET_DIRECTORY_CONTENT = "GetDirContent";
		public const string IS_FILE_EXIST = "IsFileExist";
		public const string IS_DIRECTORY_EXIST = "IsDirectoryExist";
		
		public const string GENERATE_SURVEY_STRUCTURE = "GenerateSurveyStructure";
		
		public const string PARAM_DIRECTORY_PATH = "DirPath";
		public const string PARAM_FILE_PATH = "FilePath";
		public const string PARAM_FILE_TYPE_WELDETRA = "weldeTra";
		public const string PARAM_FILE_TYPE_DIMENSION = "dimensionSurvey";
		public const string PARAM_FILE_TYPE_IMAGES = "images";
		
		
		public const string GET_MEMORY_USAGE = "getMemUsage";
		public const string GET_PEAK_MEMORY_USAGE = "getPeakMemUsage";
		public const string PARAM_MEM_USAGE_OF_AVS = "AVS";
		public const string PARAM_MEM_USAGE_OF_AVT = "AVT";
		public const string PARAM_MEM_USAGE_OF_AVM = "AVM";
		
		public const string GET_SUB_POPULATION_LIST_FROM_SURVEY = "GetSubPopListFromSurvey";
		public const string PARAM_SURVEY_ID = "sryId";
		
		public const string GET_SUB_POPULATION_DEFINITION_FROM_SURVEY = "GetSubPopDefFromSurvey";
		public const string PARAM_SUB_POP_ID = "spId";
		
		public const string GET_WEIGHTING_LIST_FROM_SURVEY = "GetWeightingListFromSurvey";
	}
	
	//*** The possible command for the RemoteTasks service
	public sealed class RemoteTasksCommand
	{
		//*** The possible command for the RemoteTasks service
		public const string START_EMAILING = "StartEmailing";
		public const string START_TASK = "StartTask";
		public const string RELOAD_SETTINGS = "ReloadSettings";
		
		//*** Used to generate the structure of a survey
		public const string GENERATE_SURVEY_STRUCTURE = "GenerateSurveyStructure";
		public const string PARAM_SURVEY_ID = "suvyId";
		
		//*** The possible parameters
		public const string PARAM_SESSION_ID = "sessId";
		public const string PARAM_MAILING_INFOS = "emailing";
		public const string PARAM_TASK_ID = "taskId";
	}

	/*!
	  \brief Creates the suitable Remote classes (call and listener) for the service selected on the configuration file
	  \ingroup DalnoVia
	*/	
	public sealed class RemoteFactory
	{
		// Create the Remote Call for a communication with a remote service
		// Used by the VisualLauch to call a Remote Services
		public static IRemoteCall GetRemoteCall(eRemoteService Service) {
			// Each call creates a new instance. An instance keeps the last message it built, so
			// one instance should not serve calls from several threads.
			return new RemoteCall(Service);
		}
		
		// Create the Remote Listener for a service
		// Used by the VisualLauch to add event handler OnReceipt to manage calls from the Remote Services
		public static IRemoteListener GetRemoteListener(eRemoteService Service) {
			//*** The remote call is done using the Synchronous TCP socket
			return GetRemoteListener(Service, ServerFactory.GetCurrentServer());	
		}
		
		/// <summary>
		/// The listener binds to this server's address and the port for the service.
		/// </summary>
		public static IRemoteListener GetRemoteListener(eRemoteService Service, IServer Server) {
			//*** The remote call is done using the Synchronous TCP socket
			return new RemoteListener(Service, Server);		
		}
		
		#region Implementation of RemoteCallSync
		///////////////////////////////////////
		private abstract class RemoteBase {
			//*** The encryption key to encrypt remote services passwords
			private const string ENCRYPTION_KEY_OF_REMOTE_SERVICES = "<remote-services-encryption-key>";
			
			/// <summary>
			/// Added in front of the encrypted text, outside the encryption, so the listener can
			/// tell a response is wanted before it decrypts.
			/// </summary>
			protected const string PREFIX_WAIT_RESPONSE = "__WaitResponse";
			
			protected eRemoteService p_Service;
			
			protected int GetPort() {
				return GetPort(ServerFactory.GetCurrentServer());
			}
			
			/// <summary>
			/// A port of 0 in the configuration falls back to 953 for the manager and 954 for the
			/// tasks service. A null server or any other service gives 0.
			/// </summary>
			protected int GetPort(IServer Server) {
				if (Server == null) {
					return 0;
				}
				//*** Return the port corresponding to the service
				if (p_Service == eRemoteService.SyvonixVistaManager) {
				    if (Server.SyvonixVistaManager.Port == 0) {
    				    return 953;
				    }
					return Server.SyvonixVistaManager.Port;
				} else if (p_Service == eRemoteService.AVTasksManager) {
				    if (Server.AVTasksManager.Port == 0) {
    				    return 954;
				    }
					return Server.AVTasksManager.Port;
				}
				
				return 0;
			}
			
			protected string GetIPAddress() {
				return GetIPAddress(ServerFactory.GetCurrentServer());
			}
			
			protected string GetIPAddress(IServer Server) {
				//*** If the server is not defined
				if (Server == null)
					return string.Empty;
				
				//*** Return the IP address of the server
				return Server.IPAddress;
			}
			
			protected SocketObject GetSocket(IServer Server) {
				return new SocketObject(GetIPAddress(Server), GetPort(Server));
			}
			
			//*** Encrypt the message using Rijndael
			protected string EncryptMessage(string XmlMessage) {
				//*** If the crypt key is not define
				if (m_strEncKey == string.Empty) {
					//*** Init the key
					InitEncryptionKey();
				}
				
				// Both sides must derive the same key from the same global setting, or the other
				// side cannot decrypt the message.
				string strEncryptMsg = m_CryptEngine.Encrypt(XmlMessage, m_strEncKey);
				return strEncryptMsg;
			}
			
			//*** Decrypt the message using Rijndael
			protected string DecryptMessage(string EncryptedMessage) {
				//*** If the crypt key is note define
				if (m_strEncKey == string.Empty) {
					//*** Init the key
					InitEncryptionKey();
				}
				//*** Decrypt the message
				return m_CryptEngine.Decrypt(EncryptedMessage, m_strEncKey);
				
			}
			
			/// <summary>
			/// The working key is the global encryption setting encrypted with the service
			/// constant. It is worked out once per instance, on first use.
			/// </summary>
			private void InitEncryptionKey() {
				//*** Get the global encryption key
				AppSettings WSettings = AppSettings.GetInstance();
				string strUsersEncKey = WSettings[AppSettings.eKey.EncryptionKey];
				m_strEncKey = m_CryptEngine.Encrypt(strUsersEncKey, ENCRYPTION_KEY_OF_REMOTE_SERVICES);
			}
			
			//*** Member to store the Rijndael encryption key
			private VelreNix.Cryptography.CryptographyEngine m_CryptEngine =
				new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.Rijndael);
			private string m_strEncKey = string.Empty;
		}
		//*** End of RemoteBase
		
		//*** Remote Call implementation
		private class RemoteCall : RemoteBase, IRemoteCall {
			
			public RemoteCall(eRemoteService Service) {
				//*** Save the Service where the call will be made
				p_Service = Service;
			}
			/// <summary>
			/// Holds the encrypted message from the most recent InitMessage. The mirror call reuses
			/// it, so it must be set before the mirror thread is created.
			/// </summary>
			private string m_strLastMessage = string.Empty;
			
			private void InitMessage(string Command, HashList Parameters) {
				//*** Create the message XML
				ISocketMessage WSocketMessage = new SocketMessage();
				//*** Set the date of the message
				WSocketMessage.DateOfMessage = DateTime.UtcNow.ToOADate();
				//*** Add the message
				WSocketMessage.Message = Command;
				//*** Add the parameters
				WSocketMessage.Parameters = Parameters;

				//*** Encrypt and Save the callant method to retreive the
				//*** response
				m_strLastMessage = EncryptMessage(WSocketMessage.ToXml());
			}
			
			/// ***
			/// Call the remote service asynchonously
			/// ***
			public void Call(string Command) {
				Call(Command, new HashList());
			}
			
			/// <summary>
			/// Sends to the current server first, then sends the same encrypted message to the
			/// mirror servers on a separate thread. The mirror thread is started without waiting
			/// for it to finish.
			/// </summary>
			public void Call(string Command, HashList Parameters) {
				IServer MyServer = ServerFactory.GetCurrentServer();
				
				//*** Send the call to the it's own server
				Call(MyServer, Command, Parameters);
				
				// Emailing runs on the current server only. Sending it to the mirrors too would
				// run it more than once.
				if (Command == RemoteTasksCommand.START_EMAILING) {
					return;
				}
				IServerCollection MirroringServers = MyServer.GetMirroringServers();
				
				//*** Only where SyvonixVista is installed (not just support files)
				List<IServer> ExcludedServers = new List<IServer>();
				if (Command == RemoteTasksCommand.GENERATE_SURVEY_STRUCTURE) {
					IEnumerator<IServer> itServer = MirroringServers.GetEnumerator();
					while (itServer.MoveNext()) {
						if (itServer.Current.SyvonixVistaWebSiteMode != eSyvonixVistaWebSiteMode.Installed) {
							ExcludedServers.Add(itServer.Current);
						}
					}
				}

				//*** Make the call on each mirroring servers
				//*** Instanciate the class
				MirroringRemoteCall AsynchCall = new MirroringRemoteCall(p_Service, MirroringServers,
					m_strLastMessage);
				AsynchCall.ExcludedServers = ExcludedServers;
				//*** Create a new delegate to make the synchromous call
				ThreadStart BeginCallDegegate = new ThreadStart(AsynchCall.Call);
				//*** Create a new thread
				Thread CallingThread = new Thread(BeginCallDegegate);
				//*** Run the call in a separate thread
				CallingThread.Start();
			}
			
			/// <summary>
			/// Sends the message with no marker, so the listener closes the connection before it
			/// handles the message.
			/// </summary>
			public void Call(IServer Server, string Command, HashList Parameters) {
				InitMessage(Command, Parameters);
				//*** Get the socket for communication
				SocketObject WSocket = GetSocket(Server);
				//*** Send the message
				WSocket.SendMessage(m_strLastMessage);
			}
			
			public void Call(IServer Server, string Command) {
				Call(Server, Command, new HashList());
			}

			/// ***
			/// Call the remote service and wait for the response
			/// ***
			public string CallAndWaitResponse(string Command) {
				return CallAndWaitResponse(Command, new HashList());
			}
			
			public string CallAndWaitResponse(string Command, HashList Parameters) {
				return CallAndWaitResponse(ServerFactory.GetCurrentServer(), Command, Parameters);
			}
			
			#region CallAndWaitResponse
			public string CallAndWaitResponse(IServer Server, string Command) {
				return CallAndWaitResponse(Server, Command, new HashList());
			}
			
			/// <summary>
			/// The marker goes on after encryption. m_strLastMessage keeps the marker, so a later
			/// mirror call on this instance must start with InitMessage again.
			/// </summary>
			public string CallAndWaitResponse(IServer Server, string Command, HashList Parameters) {
				InitMessage(Command, Parameters);
				//*** Add the header to inform other side that we wait for the response
				m_strLastMessage = PREFIX_WAIT_RESPONSE + m_strLastMessage;
				//*** Get the socket for communication
				SocketObject WSocket = GetSocket(Server);
				return WSocket.SendMessageAndGetResponse(m_strLastMessage);
			}
			#endregion
		} // End of RemoteCall class


/// ***
/// To make Asynchonous Calls
/// ***

		/// <summary>
		/// Call mirroring AVManager services asynchronously
		/// </summary>
		/// <remarks>1 request string is calculated, then sent to each of the servers in turn, sending is stopped
		/// and thread released when all servers have been reached</remarks>
		private class MirroringRemoteCall : RemoteBase {
			private IServerCollection m_MyServers;
			//*** The last message to send		
			private string m_strEncryptedMessage = string.Empty; 
			//*** Servers that must not receive the message
			public List<IServer> ExcludedServers = new List<IServer>();
			
			public MirroringRemoteCall(eRemoteService Service, IServerCollection Servers,
				string EncryptedMessage) : base() {
	
				p_Service = Service;
				m_MyServers = Servers;
				m_strEncryptedMessage = EncryptedMessage;
			}
			
			/// <summary>
			/// Sends the message once per server Id, even when several entries point to the same
			/// machine. A server is skipped when the service being called is stopped there.
			/// </summary>
			public void Call() {
				if (m_MyServers == null) {
					return;
				}
				if (m_strEncryptedMessage == string.Empty) {
					return;
				}
				Hashtable IDsOfAlreadyServed = new Hashtable();
				//*** Send to each server that have the corresponding service & is running (leave those stopped)
				IEnumerator<IServer> itServer = m_MyServers.GetEnumerator();
				while (itServer.MoveNext()) {
					if (ExcludedServers.Contains(itServer.Current)) {
						continue;
					}
					//*** Check that server hasn't been reached already (same PC can be represented as several IP addresses)
					if (! IDsOfAlreadyServed.ContainsKey(itServer.Current.Id)) {
						//*** Make sure it's relevant to send avs requests (server is running)
						if ((p_Service != eRemoteService.SyvonixVistaManager) || (itServer.Current.SyvonixVistaManager.LoadingMode != eComponentLoadingMode.NotInstalled)) {
							//*** Make sure it's relevant to send avt requests (server is running)
							if ((p_Service != eRemoteService.AVTasksManager) || (itServer.Current.AVTasksManager.LoadingMode != eComponentLoadingMode.NotInstalled)) {
								//*** Get the socket for communication
								SocketObject WSocket = GetSocket(itServer.Current);
								//*** Send the message
								WSocket.SendMessage(m_strEncryptedMessage);
								//*** If the sending finished add it to the sent list
								IDsOfAlreadyServed.Add(itServer.Current.Id, true);
							}
						}
					}
				}
			}
		} //*** End of Asynchronous call
		/////////////////////////////////////
		#endregion

		
		#region Implementation of IRemoteListener
		//*** Remote Listener implementation
		private class RemoteListener : RemoteBase, IRemoteListener {
			private SocketListener m_ListenerSocket;
			
			public RemoteListener(eRemoteService Service, IServer Server) : base() {
				//*** Save the service
				p_Service = Service;
				//*** Create the listener socked
				m_ListenerSocket = new SocketListener(GetIPAddress(Server), GetPort(Server));
				//*** Set the socket event
				m_ListenerSocket.OnDataArrival += new SocketDataArrival(m_ListenerSocket_OnDataArrival);
			}
			
			public bool Start() {
				//*** Start to listen for the response
				try {
					m_ListenerSocket.Listen();
				} catch (Exception ex) {
					m_MyLastException = ex;
					return false;
				}
				return true;
			}
			
			public Exception LastException {
				get { return m_MyLastException; }
			}
			private Exception m_MyLastException;
			
			public void Stop() {
				//*** Stop to listen for the response
				m_ListenerSocket.StopListen();
			}

			#region Member of the IRemoteListener interface
			//*** Event handler
			public event ReceptionEventHandler OnReceipt;

			// Handler for socket data arrival, prepare and forward to sub-scriber
			private void m_ListenerSocket_OnDataArrival(object sender, SocketObject s) {
				// The text may start with the marker and is otherwise encrypted. The marker is
				// checked with an ordinal comparison, before decryption.
				string WResult = s.Message;
				// Check is we wait for response or no response is expected
				bool WaitResponse = WResult.StartsWith(PREFIX_WAIT_RESPONSE, StringComparison.Ordinal);
				
			    // Remove command header indicating if response is expected
				if (WaitResponse) {
					WResult = WResult.Substring(PREFIX_WAIT_RESPONSE.Length, WResult.Length-PREFIX_WAIT_RESPONSE.Length);
				}
				//*** If we don't wait for response close the connection
				if (! WaitResponse){
					// With no response expected, the connection is closed first and handlers get a
					// null socket, so they cannot reply.
					s.Close();
					s = null;
				}
				
				// If no result, exit
				if (WResult == string.Empty)
				{
					// Empty text, a failed decryption or XML that cannot be read all drop the
					// message without raising OnReceipt.
					return;
				}
  			
			    // Decrypt
				WResult = DecryptMessage(WResult);
				
				// If no result, exit
				if (WResult == string.Empty) {
					return;
				}
				
				// Prepare xml interpreter
				ISocketMessage SocketMessage = new SocketMessage();
				
				// Transpose xml, and exit if no result
				if (! SocketMessage.FromXml(WResult)) {
					return;
				}
				
			    //*** Call the event
				if (OnReceipt != null) {
					OnReceipt(s, SocketMessage.Message, SocketMessage.Parameters);
				}
				
				// When a response was expected, the handler replies on the open socket. The
				// connection is closed only after the handler returns.
				if (s != null) {
					s.Close();
					s = null;
				}
			} // End of m_ListenerSocket_OnDataArrival

			#endregion
		} // End of RemoteListener class
		#endregion
	}
}
