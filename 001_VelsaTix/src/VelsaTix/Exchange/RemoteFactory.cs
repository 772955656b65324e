/*
 * Builds socket clients and listeners for the remote manager and tasks services. A RemoteCall
 * wraps a command and its parameters in a SocketMessage, serializes it to XML, encrypts it with a
 * key derived from application settings, and sends it to the server's address on the service's
 * port. The Call overloads that resolve the current server then replay the same text to the
 * mirroring servers on a background thread. RemoteListener reverses the path: it strips the
 * wait-response prefix, decrypts, parses, and raises OnReceipt.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections;

using VelsaTix.Core;
using HashList = MelveZo.HashList;
using VelsaTix.Security.Cryptography;


namespace VelsaTix.Exchange
{
    /// <summary>
    /// Factory class that creates instance of IRemoteCall and IRemoteListener.
    /// </summary>
    public sealed class RemoteFactory
    {
        /// <summary>
        /// Creates an instance of <see cref="IRemoteCall"/>
        /// </summary>
        /// <returns></returns>
        public static IRemoteCall GetRemoteCall(IContext context, eRemoteService service)
        {
            IRemoteCall ret = new RemoteFactory.RemoteCall(context, service);
            return ret;
        }

        /// <summary>
        /// Creates an instance of <see cref="IRemoteListener"/>
        /// </summary>
        public static IRemoteListener GetRemoteListener(IContext context, eRemoteService service)
        {
            // Resolves the context's current server, so the listener binds to that server's IP
            // address and the service's port.
            return GetRemoteListener(service, ServerFactory.GetCurrentServer(context));
        }

        /// <summary>
        /// Creates an instance of <see cref="IRemoteListener"/>
        /// </summary>
        public static IRemoteListener GetRemoteListener(eRemoteService service, IServer server)
        {
            return new RemoteFactory.RemoteListener(service, server);
        }

        /// <summary>
        /// Base class for RemoteCall, RemoteListener, ...
        /// </summary>
        private abstract class RemoteBase
        {
            private const string ENCRYPTION_KEY_OF_REMOTE_SERVICES = "REMOTE_SERVICES_KEY_PLACEHOLDER";
            /// <summary>
            /// Each instance owns its Rijndael engine and a lazily derived key, so the key is
            /// derived once per call or listener object, on the first encrypt or decrypt.
            /// </summary>
            private CryptographyEngine m_CryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            private string m_strEncKey = string.Empty;
            /// <summary>
            /// Prepended to the already encrypted text, not to the XML, so the listener must strip
            /// it before decrypting.
            /// </summary>
            protected const string PREFIX_WAIT_RESPONSE = "__WaitResponse";
            protected eRemoteService p_Service = eRemoteService.None;

            /// <summary>
            /// The result depends on p_Service, so that field must be set first. A configured port
            /// of 0 falls back to 953 for the manager and 954 for the tasks manager. A null server
            /// or any other service gives 0.
            /// </summary>
            protected int GetPort(IServer server)
            {   
                if (server == null) return 0;

                if (p_Service == eRemoteService.SyvonixVistaManager)
                {
                    if (server.SyvonixVistaManager.Port == 0) { return 953; }
                    return server.SyvonixVistaManager.Port;
                }
                else if (p_Service == eRemoteService.AVTasksManager)
                {
                    return (server.AvTasksManager.Port == 0 ? 954 : server.AvTasksManager.Port);
                }

                return 0;
            }

            protected string GetIPAddress(IServer server)
            { 
                return (server == null ? string.Empty : server.IPAddress); 
            }

            protected SocketObject GetSocket(IServer server)
            {
                return new SocketObject(GetIPAddress(server), GetPort(server));
            }

            protected string EncryptMessage(string xmlMessage)
            {
                // An empty key field means the key is not yet derived. DecryptMessage makes the
                // same check, so whichever runs first triggers the derivation.
                if (m_strEncKey == string.Empty) InitEncryptionKey();

                string message = m_CryptEngine.Encrypt(xmlMessage, m_strEncKey);

                return message;
            }

            protected string DecryptMessage(string encryptedMessage)
            {
                if (m_strEncKey == string.Empty) InitEncryptionKey();

                return m_CryptEngine.Decrypt(encryptedMessage, m_strEncKey);
            }

            /// <summary>
            /// The working key is the settings EncryptionKey encrypted under a fixed class
            /// constant. Sender and listener therefore end up with the same key only if they read
            /// the same settings value.
            /// </summary>
            private void InitEncryptionKey()
            {
                AppSettings appSettings = AppSettings.GetInstance();
                string strKey = appSettings[AppSettings.eKey.EncryptionKey];
                m_strEncKey = m_CryptEngine.Encrypt(strKey, ENCRYPTION_KEY_OF_REMOTE_SERVICES);
            }


        }

        /// <summary>
        /// Implement the IRemoteCall interface
        /// </summary>
        private class RemoteCall : RemoteBase, IRemoteCall
        {
            private readonly IContext _context;
            /// <summary>
            /// Holds the encrypted text of the most recent message. The mirroring step reads it
            /// after the direct send, so InitMessage must run first.
            /// </summary>
            private string m_strLastMessage = string.Empty;

            public RemoteCall(IContext context, eRemoteService service)
            {
                _context = context;
                p_Service = service;
            }

            /// <summary>
            /// Stamps the current UTC time as an OLE Automation date, serializes the envelope to
            /// XML, and stores the encrypted result in m_strLastMessage instead of returning it.
            /// </summary>
            private void InitMessage(string command, HashList parameters)
            {
                ISocketMessage sockMessage = new SocketMessage();
                sockMessage.DateOfMessage = DateTime.UtcNow.ToOADate();
                sockMessage.Message = command;
                sockMessage.Parameters = parameters;
                m_strLastMessage = this.EncryptMessage(sockMessage.ToXml());
            }

            #region IRemoteCall Members

            public void Call(string command)
            {
                Call(command, new HashList());
            }
            /// <summary>
            /// Sends to the current server first. Unless the command is START_EMAILING, it then
            /// hands the same encrypted text to the mirroring servers on a new thread, which is
            /// neither joined nor tracked.
            /// </summary>
            public void Call(string command, HashList parameters)
            {
                IServer server = ServerFactory.GetCurrentServer(_context);
                Call(server, command, parameters);

                if (command == RemoteTasksCommand.START_EMAILING) return; 
                
                IServerCollection servers = server.GetMirroringServers();

                // Only mirrors whose web site mode is Installed keep receiving this command. Since
                // both command classes use the same text, the tasks variant also matches. Servers
                // are collected first and removed after the enumeration ends.
                if (command == RemoteManagerCommand.GENERATE_SURVEY_STRUCTURE)
                {
                    List<IServer> notInstalled = new List<IServer>();
                    IEnumerator<IServer> enumerator = servers.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.SyvonixVistaWebSiteMode != eSyvonixVistaWebSiteMode.Installed)
                        {
                            notInstalled.Add(enumerator.Current);
                        }
                    }
                    foreach (IServer notInstalledServer in notInstalled)
                        servers.Remove(notInstalledServer);
                }

                // Passing the encrypted m_strLastMessage means mirrors receive identical text,
                // including the original timestamp.
                MirroringRemoteCall mirroringCall = new MirroringRemoteCall(p_Service, servers, m_strLastMessage);
                ThreadStart ts = new ThreadStart(mirroringCall.Call);
                Thread t = new Thread(ts);
                t.Start();
            }

            /// <summary>
            /// Sends to one explicit server with no mirroring. With no prefix added, the listener
            /// closes the socket without replying.
            /// </summary>
            public void Call(IServer server, string command, HashList parameters)
            {
                InitMessage(command, parameters);

                SocketObject socket = GetSocket(server);
                socket.SendMessage(m_strLastMessage);
            }

            public void Call(IServer server, string command)
            {
                Call(server, command, new HashList());
            }

            public string CallAndWaitResponse(string command)
            {
                return CallAndWaitResponse(command, new HashList());
            }

            public string CallAndWaitResponse(string command, HashList parameters)
            {
                IServer server = ServerFactory.GetCurrentServer(_context);
                return CallAndWaitResponse(server, command, parameters);
            }

            public string CallAndWaitResponse(IServer server, string command)
            {
                return CallAndWaitResponse(server, command, new HashList());
            }

            public string CallAndWaitResponse(IServer server, string command, HashList parameters)
            {
                InitMessage(command, parameters);
                // The prefix is added after encryption, so the wire text is "__WaitResponse"
                // followed by the encrypted XML. m_strLastMessage keeps this prefixed form, and
                // the reply is returned without being decrypted here.
                m_strLastMessage = PREFIX_WAIT_RESPONSE + m_strLastMessage;

                SocketObject socket = GetSocket(server);
                return socket.SendMessageAndGetResponse(m_strLastMessage);
            }

            #endregion
        }

        /// <summary>
        /// Calls remote service of server(s) in the same cluster
        /// </summary>
        private class MirroringRemoteCall : RemoteBase
        {
            private string m_strEncryptedMessage = string.Empty;
            private IServerCollection m_MyServers = null;

            /// <summary>
            /// Takes text already encrypted by a RemoteCall, so this instance never derives a key
            /// of its own.
            /// </summary>
            public MirroringRemoteCall(eRemoteService Service, IServerCollection Servers, string EncryptedMessage)
            {
                p_Service = Service;
                m_MyServers = Servers;
                m_strEncryptedMessage = EncryptedMessage;
            }

            /// <summary>
            /// Runs on the background thread. It does nothing for a null collection or an empty
            /// message, and skips servers whose component for this service is NotInstalled.
            /// </summary>
            public void Call()
            {
                if (m_MyServers == null) return;
                if (m_strEncryptedMessage == string.Empty) return;

                Hashtable keys = new Hashtable();
                IEnumerator<IServer> enumerator = m_MyServers.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Avoid duplicating calls

                    if (keys.ContainsKey(enumerator.Current.Id)) continue;

                    if (p_Service == eRemoteService.SyvonixVistaManager && enumerator.Current.SyvonixVistaManager.LoadingMode == eComponentLoadingMode.NotInstalled)
                    {
                        continue;
                    }

                    if (p_Service == eRemoteService.AVTasksManager && enumerator.Current.AvTasksManager.LoadingMode == eComponentLoadingMode.NotInstalled)
                    {
                        continue;
                    }

                    SocketObject sock = GetSocket(enumerator.Current);
                    sock.SendMessage(m_strEncryptedMessage);

                    // The Id is recorded only after the send returns, so entries skipped as
                    // NotInstalled leave no mark.
                    keys.Add(enumerator.Current.Id, true);
                }
            }
        }

        /// <summary>
        /// Implement the IRemoteListener interface
        /// </summary>
        private class RemoteListener : RemoteBase, IRemoteListener
        {
            private SocketListener m_ListenerSocket = null;

            /// <summary>
            /// p_Service is assigned before GetPort, since the port depends on it. The arrival
            /// handler is attached here, before Start begins listening.
            /// </summary>
            public RemoteListener(eRemoteService Service, IServer Server)
            {
                p_Service = Service;
                m_ListenerSocket = new SocketListener(GetIPAddress(Server), GetPort(Server));
                m_ListenerSocket.OnDataArrival += new SocketDataArrival(m_ListenerSocket_OnDataArrival);
            }

            #region IRemoteListener Members

            /// <summary>
            /// Receives the open socket only when the sender asked for a response, otherwise null,
            /// along with the command text and parameters.
            /// </summary>
            public event ReceptionEventHandler OnReceipt;

            public void Start()
            {
                m_ListenerSocket.Listen();
            }

            public void Stop()
            {
                m_ListenerSocket.StopListen();
            }

            #endregion

            /// <summary>
            /// Handles one arrival: detect and strip the prefix, close one-way sockets, decrypt,
            /// then parse. An empty or unparsable result at any step ends quietly without raising
            /// OnReceipt.
            /// </summary>
            void m_ListenerSocket_OnDataArrival(object sender, SocketObject s)
            {
                //Recover the complete message
                string CompleteMessage = s.Message;
                bool needResponse = CompleteMessage.StartsWith(PREFIX_WAIT_RESPONSE, StringComparison.Ordinal);

                if (needResponse)
                {
                    // The cut removes the 14 characters of "__WaitResponse", keeping only the
                    // encrypted remainder.
                    CompleteMessage = CompleteMessage.Substring(PREFIX_WAIT_RESPONSE.Length, CompleteMessage.Length - PREFIX_WAIT_RESPONSE.Length);
                }

                // If no response need, close the non-persistent socket !
                
                if (!needResponse)
                {
                    // Nulling s makes subscribers receive null and skips the final close below.
                    s.Close();
                    s = null;
                }                    

                if (CompleteMessage == string.Empty) return;

                //Decrypting the message.
                CompleteMessage = DecryptMessage(CompleteMessage);
                if (CompleteMessage == string.Empty) return;

                ISocketMessage m = new SocketMessage();
                // On failure FromXml resets the message and returns false, so a bad payload is
                // dropped.
                if (!m.FromXml(CompleteMessage)) return;

                if (OnReceipt != null)
                {
                    OnReceipt(s, m.Message, m.Parameters);
                }

                // The reply socket is closed once OnReceipt returns, so a handler must write its
                // reply inside the event.
                if (s != null)
                {
                    s.Close();
                    s = null;
                }
            }
        }
    }
}
