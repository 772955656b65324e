using System;
using System.Collections;

using MelveZo;

using VelsaTix.MelveZo;

using VelreNix.Cryptography;

namespace VelsaTix.DalnoVia
{
	/// <summary>
	/// Creates the objects used to talk to the session manager.
	/// </summary>
	public sealed class SessionComFactory
	{
		/// <summary>
		/// Gets the client session.
		/// </summary>
		public static ISessionCom GetClientSession()
		{
			// Every call builds a new client, but the port, the crypt engine and both caches are
			// static, so all instances share them.
			return new ClientSession();
		}
		#region Client implementation


		/// <summary>
		/// I know what I am doing with this cache system, don't worry
		/// </summary>
		private class ClientSession : ISessionCom
		{
			/// <summary>
			/// Fixed key that both ends combine with the configured client key to derive the
			/// message key.
			/// </summary>
			private const string ENCRYPTION_KEY_OF_SESSION_MANAGER	= "<session-manager-encryption-key>";
			private static ResponseCache Cache = null;

			#region Constructor
			/// <summary>
			/// Constructor
			/// </summary>
			public ClientSession()
			{
				// Settings are read on first construction only. A port that converts to 0 makes
				// each later construction read the settings again.
				if (s_Port == 0 || s_CryptEngine == null)
				{
					var settings = AppSettings.GetInstance();
					var irPort = settings[AppSettings.eKey.SessionPort];
					s_Port = Converter.ToInt(irPort);
					s_CryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
				}
			}
			#endregion

			#region ISessionCom Members

			/// <summary>
			/// Gets the exception number.
			/// </summary>
			/// <value>The exception number.</value>
			public int ExceptionNumber
			{
				get
				{
					return m_nExceptionNumber;
				}
			}

			/// <summary>
			/// Create a new active directory session
			/// </summary>
			/// <remarks>Return the new session id</remarks>
			public string CreateNewActiveDirectorySession(string SAMAccountName)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SAM-ACCOUNT-NAME-", SAMAccountName);
			
				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--CREATE-AD-SESSION--",
					parameters);

				// answer to client
				if (response == null) return string.Empty;
				// The exception number is only overwritten when the reply carries one, so a later
				// reply without it leaves the earlier value in place.
				if (response.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(response.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return response.Message;
			}
			/// <summary>
			/// Create new session, used in any API request
			/// </summary>
			/// <remarks>Returning the session id.</remarks>
			/// <returns>A session id or null</returns>
			public string CreateNewSession(string Login, string Password)
			{
				return CreateNewSession(Login, Password, false);
			}
			/// <summary>
			/// Create a new session.
			/// </summary>
			public string CreateNewSession(string Login, string Password, bool ForceConnection)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-LOGIN-", Login);

				// password is encrypted
				CryptographyEngine encryptionEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA512);
				// Only the SHA512 output of the engine is sent, never the plain password.
				parameters.Add("-PASSWORD-", encryptionEngine.Encrypt(Password));

                // The server receives the flag as the text "1" or "0".
                int flagValue = ForceConnection ? 1 : 0;
                parameters.Add("-FORCE-", flagValue.ToString()); 

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--CREATE-NEW-SESSION--",
					parameters);

				// answer to client
				if (response == null) return string.Empty;
				if (response.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(response.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return response.Message;
			}
			/// <summary>
			/// Tell if the user can connect
			/// </summary>
			public bool CanConnectUser(string Login, string Password)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-LOGIN-", Login);

				// password is encrypted
				CryptographyEngine encryptionEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA512);
				parameters.Add("-PASSWORD-", encryptionEngine.Encrypt(Password));

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--CAN-CONNECT--",
					parameters);

				// answer to client
				if (response == null) return false;
				if (response.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(response.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				// A missing reply counts as "cannot connect".
				return Converter.ToBoolean(response.Message);
			}
			/// <summary>
			/// Delete the session tracking
			/// </summary>
			public void RemoveSession(string SessionId)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);

				// send message to server
				SendMessage(
					"--REMOVE-SESSION--",
					parameters);

				// cached replies may still map the removed session to a user
				lock (s_CacheLock)
				{
					if (Cache != null)
					{
						Cache.Recycle();
					}
				}
			}
			/// <summary>
			/// Connect as the specified user
			/// </summary>
			/// <remarks>Return the new session id, you must disconnect of your current session after using this method</remarks>
			public string ConnectAsUser(string SessionId, string UserId, string Password)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);

				// password is encrypted
				CryptographyEngine encryptionEngine1 = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA512);
				parameters.Add("-PASSWORD-", encryptionEngine1.Encrypt(Password));

				// userId is encrypted too using password as key
				CryptographyEngine encryptionEngine2 = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
				// The user id is encrypted with the already hashed password read back from the
				// parameters, so the password must be added first.
				parameters.Add("-USER-ID-", encryptionEngine2.Encrypt(UserId, (string)parameters["-PASSWORD-"]));

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--CONNECT-AS-USER--",
					parameters);

				// answer to client
				if (response == null) return string.Empty;
				if (response.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(response.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return response.Message;
			}
			/// <summary>
			/// Gets the user id with a session id
			/// </summary>
			public int GetUserId(string SessionId)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);

				// send message to server
				// the result is cached
				ISocketMessage response = SendMessageAndGetResponse(
					"--GET-USER-ID--",
					parameters,
					true
					);

				// answer to client
				if (response == null) return 0;
				return Converter.ToInt(response.Message);
			}
			/// <summary>
			/// Gets the session state (-1 if no presence)
			/// </summary>
			public int GetSessionState(string SessionId)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--GET-SESSION-STATE--",
					parameters);

				// answer to client
				if (response == null) return 0;
				return Converter.ToInt(response.Message);
			}
			/// <summary>
			/// Set the last presence.
			/// </summary>
			/// <param name="SessionId">The session id.</param>
			public void SetPresence(string SessionId)
			{
				// Skipped if the same session sent a presence within the last 10 seconds.
				if (IsRedundancyRequest(SessionId, "--SET-PRESENCE--")) return;

				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);

				// send message to server
				SendMessage(
					"--SET-PRESENCE--",
					parameters);
				// The throttle entry is recorded only after the send returns, so a send that
				// throws does not block the next attempt.
				CacheCall(SessionId, "--SET-PRESENCE--");
			}
			/// <summary>
			/// Set the last User activity.
			/// </summary>
			/// <param name="SessionId">The session id.</param>
			public void SetActivity(string SessionId)
			{
				// Skipped if the same session sent an activity within the last 30 seconds.
				if (IsRedundancyRequest(SessionId, "--SET-ACTIVITY--")) return;

				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);

				// send message to server
				SendMessage(
					"--SET-ACTIVITY--",
					parameters);
				CacheCall(SessionId, "--SET-ACTIVITY--");
			}
			/// <summary>
			/// Sets the current survey id.
			/// </summary>
			/// <param name="SessionId">The session id.</param>
			/// <param name="SurveyId">The survey id.</param>
			public void SetCurrentSurveyId(string SessionId, int SurveyId)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);
				// This key uses two leading dashes, unlike the other parameter keys; the server
				// matches the names exactly as written.
				parameters.Add("--SURVEY-ID--", SurveyId);

				// send message to server
				SendMessage(
					"--SET-SURVEY-ID--",
					parameters);
			}

			/// <summary>
			/// Gets the current survey id.
			/// </summary>
			/// <param name="SessionId">The session id.</param>
			/// <returns>The Current Survey Id</returns>
			public int GetCurrentSurveyId(string SessionId)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--GET-SURVEY-ID--",
					parameters);

				// answer to client
				if (response == null) return 0;
				return Converter.ToInt(response.Message);
			}
			/// <summary>
			/// Recreates the session.
			/// </summary>
			/// <param name="SessionId">The session id.</param>
			/// <param name="UserId">The user id.</param>
			/// <param name="SurveyId">The survey id.</param>
			/// <returns>New session Id</returns>
			public int RecreateSession(string SessionId, int UserId, int SurveyId)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SESSION-ID-", SessionId);
				parameters.Add("-USER-ID-", UserId);
				parameters.Add("--SURVEY-ID--", SurveyId);

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--RECREATE-SESSION--",
					parameters);

				// answer to client
				if (response == null) return 0;
				return Converter.ToInt(response.Message);
			}
		
			/// <summary>
			/// Gets SSO key.
			/// </summary>
			/// <param name="InternalSecureKey">Internal secure key.</param>
			/// <param name="Login">Login.</param>
			public string GetSSOKey(string InternalSecureKey, string Login)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-INTERNAL-SECURE-KEY-", InternalSecureKey);
				parameters.Add("-LOGIN-", Login);

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--GET-SSO-KEY--",
					parameters);

				// answer to client
				if (response == null) return string.Empty;
				if (response.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(response.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return response.Message;
			}

			/// <summary>
			/// Creates a SSO session.
			/// </summary>
			/// <param name="SSOKey">SSO key.</param>
			public string CreateNewSSOSession(string SSOKey)
			{
				HashList parameters = new HashList();

				// define parameters
				parameters.Add("-SSO-KEY-", SSOKey);

				// send message to server
				ISocketMessage response = SendMessageAndGetResponse(
					"--CREATE-SSO-SESSION--",
					parameters);

				// answer to client
				if (response == null) return string.Empty;
				if (response.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(response.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return response.Message;
			}
			#endregion

			/// <summary>
			/// Per instance, while the request throttle below is shared by all instances.
			/// </summary>
			private int m_nExceptionNumber = 0;
			private static Hashtable s_RequestsCache = new Hashtable();
			private static readonly object s_CacheLock = new object();
			/// <summary>
			/// Set when the class is first used, then pushed forward each time the throttle table
			/// is cleared.
			/// </summary>
			private static DateTime s_CacheTimeOut = DateTime.Now.AddMinutes(CACHE_EXPIRATION_TIMEOUT);
			/// <summary>
			/// Seconds of throttling after a presence call.
			/// </summary>
			private const int SET_PRESENCE_CACHE_CALL	= 10;
			/// <summary>
			/// Seconds of throttling after an activity call.
			/// </summary>
			private const int SET_ACTIVITY_CACHE_CALL	= 30;
			/// <summary>
			/// Minutes before the whole throttle table is dropped.
			/// </summary>
			private const int CACHE_EXPIRATION_TIMEOUT	= 5;
			/// <summary>
			/// Entry count at which the whole throttle table is dropped.
			/// </summary>
			private const int CACHE_MAX_SIZE			= 250;

			#region Private

			/// <summary>
			/// Checks the redundancy request.
			/// </summary>
			/// <param name="SessionId">The session id.</param>
			/// <param name="Text">The text.</param>
			private bool IsRedundancyRequest(string SessionId, string Text)
			{
				// Key is the message text followed by the session id, so presence and activity are
				// throttled separately.
				string IsRedundancyRequest_s = Text + SessionId;
				lock (s_CacheLock)
				{
					if (s_RequestsCache.ContainsKey(IsRedundancyRequest_s))
					{
						// The stored value is an expiry time; the request is redundant only while that
						// time is still in the future.
						if (((DateTime)s_RequestsCache[IsRedundancyRequest_s]).CompareTo(DateTime.Now) > 0)
						{
							return true;
						}
					}
				}
				return false;
			}
			/// <summary>
			/// Caches the call.
			/// </summary>
			/// <param name="SessionId">The session id.</param>
			/// <param name="Text">The text.</param>
			private void CacheCall(string SessionId, string Text)
			{
				string CacheCall_s = Text + SessionId;
                int wait = SET_PRESENCE_CACHE_CALL;
                if (Text == "--SET-ACTIVITY--")
                {
                    wait = SET_ACTIVITY_CACHE_CALL;
                }
				// The whole table is dropped when it holds 250 entries or after 5 minutes, so a
				// throttle can end before its own wait is over.
				lock (s_CacheLock)
				{
					if (s_RequestsCache.Count >= CACHE_MAX_SIZE || s_CacheTimeOut.CompareTo(DateTime.Now) < 0)
					{
						s_RequestsCache.Clear();
						s_CacheTimeOut = DateTime.Now.AddMinutes(CACHE_EXPIRATION_TIMEOUT);
					}
					// A presence sent at 12:00:00 blocks repeats until 12:00:10; an activity blocks
					// until 12:00:30.
					DateTime dt = DateTime.Now.AddSeconds(wait);
					if (s_RequestsCache.ContainsKey(CacheCall_s))
					{
						s_RequestsCache[CacheCall_s] = dt;
					}
					else
					{
						s_RequestsCache.Add(CacheCall_s, dt);
					}
				}
			}
			/// <summary>
			/// Sends the message and wait for a response.
			/// </summary>
			/// <param name="Text">The text.</param>
			/// <param name="Parameters">The parameters.</param>
			/// <returns>The response</returns>
			private ISocketMessage SendMessageAndGetResponse(string Text, HashList Parameters)
			{
				return SendMessageAndGetResponse(Text, Parameters, false);
			}

			/// <summary>
			/// Sends the message and wait for a response.
			/// </summary>
			/// <param name="Text">The text.</param>
			/// <param name="Parameters">The parameters.</param>
			/// <returns>The response</returns>
			private ISocketMessage SendMessageAndGetResponse(string Text, HashList Parameters, bool IsUseCache)
			{
				// prepapre message
				ISocketMessage msg = new SocketMessage();
				if (!IsUseCache)
				{
					// Uncached messages carry the current time, so every one encrypts differently.
					msg.DateOfMessage = DateTime.UtcNow.ToOADate(); // used to calculate lag
				}
				else
				{
					lock (s_CacheLock)
					{
						if (Cache == null)
						{
							Cache = new ResponseCache();
						}
					}
					// Cached messages use a fixed value instead, so identical requests give
					// identical encrypted text, which serves as the cache key.
					msg.DateOfMessage = 1;
				}
				msg.Message = Text;
				msg.Parameters = Parameters;
				// The cache key is the encrypted text, so it also depends on the configured client
				// key.
				string XmlMsg = EncryptMessage(msg.ToXml());

				if (IsUseCache)
				{
					lock (s_CacheLock)
					{
						if (Cache.ContainsKey(XmlMsg))
						{
							return (ISocketMessage)Cache[XmlMsg];
						}
					}
				}
				// send message
				SocketObject Socket = new SocketObject(s_Port);
				string sMsg = Socket.SendMessageAndGetResponse(XmlMsg);
				// An empty reply gives null, and callers fall back to their default return value.
				if (sMsg == string.Empty) return null;

				// answer to the client
				ISocketMessage sResponse = new SocketMessage();
				// A reply that fails to decrypt or parse gives null and is never cached.
				if (!sResponse.FromXml(DecryptMessage(sMsg))) return null;
				if (IsUseCache)
				{
					lock (s_CacheLock)
					{
						if (!Cache.ContainsKey(XmlMsg))
						{
							Cache.Add(XmlMsg, sResponse);
						}
					}
				}
				return sResponse;
			}
			/// <summary>
			/// Sends the message.
			/// </summary>
			/// <param name="Text">The text.</param>
			/// <param name="Parameters">The parameters.</param>
			private void SendMessage(string Text, HashList Parameters)
			{
				// prepapre message
				ISocketMessage msg = new SocketMessage();
				msg.DateOfMessage = DateTime.UtcNow.ToOADate(); // used to calculate lag
				msg.Message = Text;
				msg.Parameters = Parameters;

				// send message
				SocketObject Socket = new SocketObject(s_Port);
				Socket.SendMessage(EncryptMessage(msg.ToXml()));
			}
			/// <summary>
			/// Encrypt the Xml message before sending it.
			/// </summary>
			private string EncryptMessage(string XmlMessage)
			{
				AppSettings Settings = AppSettings.GetInstance();
				string ClientKey = Settings[AppSettings.eKey.EncryptionKey];
				// The message key is derived again on every call from the current client key
				// setting; both ends must derive the same key.
				string Key = s_CryptEngine.Encrypt(ClientKey, ENCRYPTION_KEY_OF_SESSION_MANAGER);
				string Encrypted = s_CryptEngine.Encrypt(XmlMessage, Key);

				return Encrypted;
			}
			/// <summary>
			/// Decrypts the message after receiving it.
			/// </summary>
			private string DecryptMessage(string EncryptedMessage)
			{
				AppSettings Settings = AppSettings.GetInstance();
				string ClientKey = Settings[AppSettings.eKey.EncryptionKey];
				string Key = s_CryptEngine.Encrypt(ClientKey, ENCRYPTION_KEY_OF_SESSION_MANAGER);
				string Decrypted = s_CryptEngine.Decrypt(EncryptedMessage, Key);

				return Decrypted;
			}
			#endregion

			/// <summary>
			/// Simple class for any response
			/// </summary>
			private class ResponseCache
			{
				#region Members
				private Hashtable m_myCache = new Hashtable();
				/// <summary>
				/// Once 2000 entries are stored, new replies are not cached until the next recycle.
				/// </summary>
				private const int MAX_SIZE = 2000;
				#region Time
				private DateTime m_dtCacheRecycle = DateTime.Now;
				private const int MINUTE_IN_MILLISECOND = 60000;
				/// <summary>
				/// 10 minutes, that is 600000 ms.
				/// </summary>
				private const int RECYCLE_TIME = 10 * MINUTE_IN_MILLISECOND;
				#endregion
				#endregion

				public ResponseCache()
				{
					Recycle();
				}
				public bool ContainsKey(object Key)
				{
					return m_myCache.ContainsKey(Key);
				}
				public void Add(object Key, object Value)
				{
					// verify if recycle time is later
					if (DateTime.Compare(DateTime.Now, m_dtCacheRecycle) > 0)
					{
						Recycle();
					}

					// verify cache max size
					if (m_myCache.Count >= MAX_SIZE) return;

					// add value in list
					if (!(m_myCache.ContainsKey(Key)))
					{
						m_myCache.Add(Key, Value);
					}
				}
				public object this[object Key]
				{
					get
					{
						return m_myCache[Key];
					}
					set
					{
						m_myCache[Key] = value;
					}
				}
				/// <summary>
				/// Drops every entry and sets the next recycle 10 minutes from now.
				/// </summary>
				public void Recycle()
				{
					m_myCache.Clear();
					m_dtCacheRecycle = DateTime.Now.AddMilliseconds(RECYCLE_TIME);
				}
			}

			#region class implementation datas

			private static int s_Port = 0;

			private static CryptographyEngine s_CryptEngine = null;


			#endregion
		}




		#endregion
	}
}
