/*
 * Hands out ISessionCom objects that talk to a session server over a socket. Each call builds a
 * SocketMessage from a command text and parameters and serializes it to XML. It then encrypts it
 * with a key derived from the EncryptionKey setting, sends it on the port from the SessionPort
 * setting, and decrypts and parses the reply. Port and cipher engine are static and shared by
 * every ClientSession, while the exception number from replies is kept per instance. Presence and
 * activity updates are throttled through a static table of per-session expiry times, and replies
 * to cache-enabled requests can be kept in a static ResponseCache.
 */
using System;
using System.Collections;

using System.Web;

using VelsaTix.Core;
using HashList = MelveZo.HashList;
using VelsaTix.Security.Cryptography;

namespace VelsaTix.Exchange
{
	//	a sealed factory class that returns an instance of ISessionCom
	public sealed class SessionComFactory
	{
		/// <summary>
		/// Each call returns a new ClientSession; only a construction that finds the statics unset
		/// reads the settings.
		/// </summary>
		public static ISessionCom GetClientSession()
		{
			return new ClientSession();
		}


		/// <summary>
		/// class that communicate with the server for all session dependent methods
		/// </summary>
		private class ClientSession : ISessionCom
		{
			//	Attributes
			private const string ENCRYPTION_KEY_OF_SESSION_MANAGER = "SESSION-MANAGER-KEY-PLACEHOLDER";
			/// <summary>
			/// Seconds during which a repeated SetPresence for the same session is dropped.
			/// </summary>
			private const int SET_PRESENCE_CACHE_CALL = 10;		//	in Seconds
			/// <summary>
			/// Seconds during which a repeated SetActivity for the same session is dropped.
			/// </summary>
			private const int SET_ACTIVITY_CACHE_CALL = 30;		//	in Seconds
			/// <summary>
			/// Minutes after which the next CacheCall clears the whole request table.
			/// </summary>
			private const int CACHE_EXPIRATION_TIMEOUT = 5;		//	in Minutes
			/// <summary>
			/// Entry count at which the next CacheCall clears the request table.
			/// </summary>
			private const int CACHE_MAX_SIZE = 250;
			/// <summary>
			/// Created on the first request sent with caching enabled.
			/// </summary>
			private static ResponseCache Cache = null;
			/// <summary>
			/// Maps command text plus session id to the time until which repeats are dropped.
			/// </summary>
			private static Hashtable s_RequestsCache = new Hashtable();
			private static DateTime s_CacheTimeOut = DateTime.Now.AddMinutes(CACHE_EXPIRATION_TIMEOUT);
			private static int s_Port = 0;
			private static CryptographyEngine s_CryptEngine = null;

			//	Instance Attributes
			private int m_nExceptionNumber = 0;

			//	Constructor
			public ClientSession()
			{
				// Both statics are set together; a configured port that converts to 0 makes every
				// construction read the settings again.
				if (s_Port == 0 || s_CryptEngine == null)
				{
					AppSettings oSettings = AppSettings.GetInstance();
					string strPort = oSettings[AppSettings.eKey.SessionPort];
					s_Port = Converter.ToInt(strPort);
					s_CryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
				}
			}

			//	Methods
			public bool CanConnectUser(string Login, string Password)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-LOGIN-", Login);

				CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Sha512);
				// The password goes through the Sha512 engine before sending, so the server
				// receives that output, not the plain text.
				arrParameters.Add("-PASSWORD-", cryptEngine.Encrypt(Password));

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--CAN-CONNECT--", arrParameters);
				// null means no reply or an unparsable one, and it is treated as a refusal.
				if (RecMessage == null) return false;

				//	Check the response
				if (RecMessage.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					// ExceptionNumber changes only when the reply carries -EXCEPTION-NUMBER;
					// otherwise it keeps the value from an earlier call on this instance.
					m_nExceptionNumber = Converter.ToInt(RecMessage.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return Converter.ToBoolean(RecMessage.Message);
			}

			public string CreateNewSession(string Login, string Password)
			{
				//	Default to connection to database when "force connection" is not specified
				return CreateNewSession(Login, Password, false);
			}
			public string CreateNewSession(string Login, string Password, bool ForceConnection)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-LOGIN-", Login);

				CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Sha512);
				arrParameters.Add("-PASSWORD-", cryptEngine.Encrypt(Password));

				//	Add "force connection" flag to the request
				string strForce = (ForceConnection) ? "1" : "0";
				// The flag travels as the string "1" or "0".
				arrParameters.Add("-FORCE-", strForce);
				
				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--CREATE-NEW-SESSION--", arrParameters);
				// An empty string stands for no usable reply; otherwise the reply text is returned
				// as is.
				if (RecMessage == null) return string.Empty;

				//	Check the response
				if (RecMessage.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(RecMessage.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return RecMessage.Message;
			}

			public string CreateNewActiveDirectorySession(string SAMAccountName)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SAM-ACCOUNT-NAME-", SAMAccountName);

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--CREATE-AD-SESSION--", arrParameters);
				if (RecMessage == null) return string.Empty;

				//	Check the response
				if (RecMessage.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(RecMessage.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return RecMessage.Message;
			}

			public string ConnectAsUser(string SessionId, string UserId, string Password)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);

				CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Sha512);
				arrParameters.Add("-PASSWORD-", cryptEngine.Encrypt(Password));

				CryptographyEngine cryptEngine2 = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
				// The user id is encrypted with Twofish, keyed by the already hashed password, so
				// -PASSWORD- must be added before this line.
				arrParameters.Add("-USER-ID-", cryptEngine2.Encrypt(UserId, (string)arrParameters["-PASSWORD-"]));

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--CONNECT-AS-USER--", arrParameters);
				if (RecMessage == null) return string.Empty;

				//Check the response
				if (RecMessage.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(RecMessage.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return RecMessage.Message;
			}

			public int GetUserId(string SessionId)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--GET-USER-ID--", arrParameters, false);
				// 0 stands for no usable reply.
				if (RecMessage == null) return 0;

				return Converter.ToInt(RecMessage.Message);
			}

			public int GetSessionState(string SessionId)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--GET-SESSION-STATE--", arrParameters);
				if (RecMessage == null) return 0;

				return Converter.ToInt(RecMessage.Message);
			}

			#region Presence and Activity
			//	WARNING !!!!
			//	Method use a cache to call the socket service
			public void SetPresence(string SessionId)
			{
				// Skips the send while an earlier SetPresence for this session is under 10 seconds
				// old. For example, a call at t=0 stores t+10 s, a call at t=5 s returns here, and
				// one at t=11 s is sent.
				if (IsRedundancyRequest(SessionId, "--SET-PRESENCE--"))
					return;
				//	Send request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);
				SendMessage("--SET-PRESENCE--", arrParameters);
				// The expiry is recorded only after SendMessage returns.
				CacheCall(SessionId, "--SET-PRESENCE--");
			}

			//	WARNING !!!!
			//	Method use a cache to call the socket service
			public void SetActivity(string SessionId)
			{
				// Same throttle with a 30-second window, tracked apart from presence under its own
				// key.
				if (IsRedundancyRequest(SessionId, "--SET-ACTIVITY--"))
					return;
				//	Send request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);
				SendMessage("--SET-ACTIVITY--", arrParameters);
				CacheCall(SessionId, "--SET-ACTIVITY--");
			}
			#endregion

			public void RemoveSession(string SessionId)
			{
				//	Send request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);
				// Sent without waiting for a reply, so the caller gets no confirmation.
				SendMessage("--REMOVE-SESSION--", arrParameters);
			}

			#region Current Survey
			public int GetCurrentSurveyId(string SessionId)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--GET-SURVEY-ID--", arrParameters, false);
				if (RecMessage == null) return 0;

				return Converter.ToInt(RecMessage.Message);
			}

			public void SetCurrentSurveyId(string SessionId, int SurveyId)
			{
				//	Build message
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);
				// This key has two leading dashes, unlike -SESSION-ID-, and must match the
				// server's key exactly.
				arrParameters.Add("--SURVEY-ID--", SurveyId);
				//Send the message
				SendMessage("--SET-SURVEY-ID--", arrParameters);
			}
			#endregion

			public int RecreateSession(string SessionId, int UserId, int SurveyId)
			{
				//	Build message
				HashList arrParameters = new HashList();
				arrParameters.Add("-SESSION-ID-", SessionId);
				arrParameters.Add("-USER-ID-", UserId);
				arrParameters.Add("--SURVEY-ID--", SurveyId);
				//Send the message
				ISocketMessage RecMessage = SendMessageAndGetResponse("--RECREATE-SESSION--", arrParameters);
				// The reply is converted to an integer; 0 stands for no usable reply.
				if (RecMessage == null) return 0;

				return Converter.ToInt(RecMessage.Message);
			}


			#region SINGLE SIGN ON
			/// <summary>
			/// The internal secure key is sent as given, without hashing.
			/// </summary>
			public string GetSSOKey(string InternalSecureKey, string Login)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-INTERNAL-SECURE-KEY-", InternalSecureKey);
				arrParameters.Add("-LOGIN-", Login);

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--GET-SSO-KEY--", arrParameters);
				if (RecMessage == null) return string.Empty;

				//	Check the response
				if (RecMessage.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(RecMessage.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return RecMessage.Message;
			}
			public string CreateNewSSOSession(string SSOKey)
			{
				//	Build Request
				HashList arrParameters = new HashList();
				arrParameters.Add("-SSO-KEY-", SSOKey);

				//	Send request and get the response
				ISocketMessage RecMessage = SendMessageAndGetResponse("--CREATE-SSO-SESSION--", arrParameters);
				if (RecMessage == null) return string.Empty;

				//	Check the response
				if (RecMessage.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
				{
					m_nExceptionNumber = Converter.ToInt(RecMessage.Parameters["-EXCEPTION-NUMBER"].ToString());
				}
				return RecMessage.Message;
			}
			#endregion


			#region Properties
			public int ExceptionNumber
			{
				get { return m_nExceptionNumber; }
			}
			#endregion


			#region Private methods

			#region Cache for "SET-PRESENCE" & "SET-ACTIVITY"
			private bool IsRedundancyRequest(string SessionId, string Text)
			{
				// Command text comes first in the key; for example, "--SET-PRESENCE--" and "42"
				// give "--SET-PRESENCE--42".
				string Key = Text + SessionId;
				if (!s_RequestsCache.ContainsKey(Key))
					return false;
				// A stored expiry later than now means the last send is still inside its window.
				if (((DateTime)s_RequestsCache[Key]).CompareTo(DateTime.Now) > 0)
				{
					return true;
				}
				return false;
			}

			private void CacheCall(string SessionId, string Text)
			{
				string Key = Text + SessionId;
				int nTimeOut = SET_PRESENCE_CACHE_CALL;
				if (Text == "--SET-ACTIVITY--")
				{
					nTimeOut = SET_ACTIVITY_CACHE_CALL;
				}	
				lock (s_RequestsCache)
				{
					// The whole table is dropped, not just stale entries, once it holds 250 keys
					// or its 5-minute timer has passed; every dropped key lets its next call
					// through.
					if (s_RequestsCache.Count >= CACHE_MAX_SIZE || s_CacheTimeOut.CompareTo(DateTime.Now) < 0)
					{
						s_RequestsCache.Clear();
						s_CacheTimeOut = DateTime.Now.AddMinutes(CACHE_EXPIRATION_TIMEOUT);
					}
					DateTime dtTimeOut = DateTime.Now.AddSeconds(nTimeOut);
					if (s_RequestsCache.ContainsKey(Key))
					{
						// A repeat call after expiry moves that key's expiry forward.
						s_RequestsCache[Key] = dtTimeOut;
					}
					else
					{
						s_RequestsCache.Add(Key, dtTimeOut);
					}
				}

			}
			#endregion

			//	Send a message to the socket server and return a ISocketMessage
			private ISocketMessage SendMessageAndGetResponse(string Text, HashList Parameters)
			{
				return SendMessageAndGetResponse(Text, Parameters, false);
			}
			private ISocketMessage SendMessageAndGetResponse(string Text, HashList Parameters, bool IsUseCache)
			{
				//	Create the message
				ISocketMessage Message = new SocketMessage();
				// Without caching, the message is stamped with the current UTC time as an OLE
				// date.
				if (!IsUseCache)
				{
					Message.DateOfMessage = DateTime.UtcNow.ToOADate();
				}
				else
				{
					if (Cache == null) Cache = new ResponseCache();
					// A fixed date keeps the XML of identical requests the same, so the encrypted
					// text can serve as the cache key.
					Message.DateOfMessage = 1;
				}
				Message.Message = Text;
				Message.Parameters = Parameters;
				
				//	Crypt the message
				string CryptedMessage = EncryptMessage(Message.ToXml());
				
				//	Send the message
				if (IsUseCache && Cache.ContainsKey(CryptedMessage))
				{
					// A cached reply object is returned as is and shared with earlier callers.
					return (ISocketMessage)Cache[CryptedMessage];
				}
				
				// A new SocketObject is opened for each request on the shared port.
				SocketObject oSocket = new SocketObject(s_Port);
				string Response = oSocket.SendMessageAndGetResponse(CryptedMessage);

				//	Check the message
				if (Response == string.Empty)
					return null;
				// An empty response, or XML that FromXml rejects, gives null, which callers turn
				// into false, 0 or an empty string.
				ISocketMessage RecMessage = new SocketMessage();
				if (!RecMessage.FromXml(DecryptMessage(Response)))
					return null;

				// Only replies that parsed are cached.
				if (IsUseCache && !Cache.ContainsKey(CryptedMessage))
				{
					Cache.Add(CryptedMessage, RecMessage);
				}
				return RecMessage;

			}

			//	Send a message to the socket server without waiting for a response
			private void SendMessage(string Text, HashList Parameters)
			{
				//	Create the message
				ISocketMessage Message = new SocketMessage();
				// Always stamped with the current time; this path never uses the response cache.
				Message.DateOfMessage = DateTime.UtcNow.ToOADate();
				Message.Message = Text;
				Message.Parameters = Parameters;
				
				//	Crypt the message
				string CryptedMessage = EncryptMessage(Message.ToXml());
				
				//	Send the message
				SocketObject oSocket = new SocketObject(s_Port);
				oSocket.SendMessage(CryptedMessage);
			}


			private string EncryptMessage(string XmlMessage)
			{
				AppSettings oSettings = AppSettings.GetInstance();
				string strKey = oSettings[AppSettings.eKey.EncryptionKey];

				// The key for each call is the configured EncryptionKey encrypted under the class
				// constant with the Rijndael engine, so both ends must share that setting.
				string key = s_CryptEngine.Encrypt(strKey, ENCRYPTION_KEY_OF_SESSION_MANAGER);
				string EncXmlMessage = s_CryptEngine.Encrypt(XmlMessage, key);
				return EncXmlMessage;
			}

			private string DecryptMessage(string EncryptedMessage)
			{
				AppSettings oSettings = AppSettings.GetInstance();
				string strKey = oSettings[AppSettings.eKey.EncryptionKey];

				// Derives the same key as EncryptMessage, so a reply decrypts only if the server
				// used the matching setting.
				string key = s_CryptEngine.Encrypt(strKey, ENCRYPTION_KEY_OF_SESSION_MANAGER);
				string DecMessage = s_CryptEngine.Decrypt(EncryptedMessage, key);
				return DecMessage;
			}
			#endregion


			/// <summary>
			/// internal cache of the server responses
			/// </summary>
			private class ResponseCache
			{
				/// <summary>
				/// Once 2000 entries are stored, Add ignores new keys until the next recycle.
				/// </summary>
				private const int MAX_SIZE = 2000;
				private const int MINUTE_IN_MILLISECOND = 1000*60;
				/// <summary>
				/// 10 × 60000 = 600000 ms, so the cache is cleared every 10 minutes.
				/// </summary>
				private const int RECYCLE_TIME= 10*MINUTE_IN_MILLISECOND;

				//	Cache is fine until the recycle date time
				private DateTime m_dtCacheRecycle = DateTime.Now;

				//	Vars
				private Hashtable m_myCache = new Hashtable();

				public ResponseCache()
				{
					this.Recycle();
				}

				//	Check if the key exist
				public bool ContainsKey(object Key)
				{
					return m_myCache.ContainsKey(Key);
				}

				//	Add ?
				public void Add(object Key, object Value)
				{
					//	Need to recycle ?
					if (DateTime.Compare(DateTime.Now, m_dtCacheRecycle)>0)
					{
						// Expiry is checked only here, so ContainsKey and the indexer still see
						// entries past the recycle time until the next Add.
						Recycle();
					}

					//	Limit cache size
					if (m_myCache.Count >= MAX_SIZE)
						return;

					//	Cache
					if (!m_myCache.ContainsKey(Key))
					{
						m_myCache.Add(Key, Value);
					}
				}


				//	Retrieve per key (Can throw Exception)
				public object this[object Key]
				{
					// Hashtable's indexer returns null for a missing key rather than throwing.
					get{ return m_myCache[Key]; }
					set{ m_myCache[Key] = value; }
				}

				//	recycle caching ...
				public void Recycle()
				{
					// Clears all entries and sets the next recycle 10 minutes ahead.
					this.m_myCache.Clear();
					this.m_dtCacheRecycle = DateTime.Now.AddMilliseconds(RECYCLE_TIME);
				}
			}
		}
	}
}
