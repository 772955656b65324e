// Stand-in for the session manager service, a server outside this code that the web sites tell
// which sessions are alive and that AVCleaner asks before it removes a session's temporary folder.
// It speaks the library's own wire format (DalnoVia.SocketObject: a 6-digit length, then the
// encrypted DalnoVia.SocketMessage XML) on 127.0.0.1:<SessionPort>, with the key derived from the
// EncryptionKey setting, both read from the Syvonix.config beside it. It keeps the session states
// in memory and answers the messages the code sends about them:
//   --SET-PRESENCE--, --SET-ACTIVITY--  the session is alive (state 1)
//   --REMOVE-SESSION--                  the session is gone
//   --GET-SESSION-STATE--               1 for a live session, 0 for any other
// Session ids given on the command line start alive. It prints one line once it listens.
using System;
using System.Collections.Generic;
using System.Threading;
using DalnoVia;
using MelveZo;
using VelreNix.Cryptography;

namespace SessionManager
{
    internal static class Program
    {
        private const string ENCRYPTION_KEY_OF_SESSION_MANAGER = "SESSION_MANAGER_ENCRYPTION_KEY";
        private static readonly HashSet<string> s_LiveSessions = new HashSet<string>();
        private static CryptographyEngine s_Engine;
        private static string s_Key;

        private static int Main(string[] args)
        {
            AppContext.LoadDefaultContext("SessionManager");
            AppSettings settings = AppSettings.GetInstance();
            int port = Converter.ToInt(settings[AppSettings.eKey.SessionPort]);
            s_Engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            s_Key = s_Engine.Encrypt(settings[AppSettings.eKey.EncryptionKey], ENCRYPTION_KEY_OF_SESSION_MANAGER);
            foreach (string id in args)
                s_LiveSessions.Add(id);

            var listener = new SocketListener("127.0.0.1", port);
            listener.OnDataArrival += OnDataArrival;
            try
            {
                listener.Listen();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SessionManager: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("SessionManager listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void OnDataArrival(object sender, SocketObject socket)
        {
            try
            {
                ISocketMessage request = new SocketMessage();
                if (socket.Message == null || !request.FromXml(s_Engine.Decrypt(socket.Message, s_Key)))
                    return;
                string sessionId = request.Parameters.ContainsKey("-SESSION-ID-") ? request.Parameters["-SESSION-ID-"].ToString() : string.Empty;
                string answer = null;
                lock (s_LiveSessions)
                {
                    switch (request.Message)
                    {
                        case "--SET-PRESENCE--":
                        case "--SET-ACTIVITY--":
                            s_LiveSessions.Add(sessionId);
                            break;
                        case "--REMOVE-SESSION--":
                            s_LiveSessions.Remove(sessionId);
                            break;
                        case "--GET-SESSION-STATE--":
                            answer = s_LiveSessions.Contains(sessionId) ? "1" : "0";
                            break;
                    }
                }
                if (answer != null)
                {
                    ISocketMessage response = new SocketMessage();
                    response.DateOfMessage = DateTime.UtcNow.ToOADate();
                    response.Message = answer;
                    socket.SendMessage(s_Engine.Encrypt(response.ToXml(), s_Key));
                }
            }
            finally
            {
                socket.Close();
            }
        }
    }
}
