/*
 * Client-side access to a session manager reached over a socket on a configured port. Each public
 * operation puts its arguments into a HashList under dash-delimited keys, wraps them with a
 * command text in a SocketMessage, serializes that to XML, encrypts it and sends it.
 * Request/response operations decrypt and parse the reply, return its Message text (converted to
 * int or bool where needed) and record any exception number the reply carries, while one-way
 * operations go through SendMessage. The port, the Rijndael engine, the presence/activity throttle
 * table and the optional response cache are static, so every ClientSession shares them.
 * SetPresence and SetActivity check that throttle table first and refresh it after sending, so
 * repeats within a short window are not sent.
 */
using System;

namespace DalnoVia
{
    public sealed class SessionComFactory
    {
        /// <summary>
        /// Each call returns a new ClientSession; the shared port and engine are set up by the
        /// first constructor that finds them unset.
        /// </summary>
        public static ISessionCom GetClientSession()
        {
            return new ClientSession();
        }

        class ClientSession : ISessionCom
        {
            // Members
            // -------
            static readonly string ENCRYPTION_KEY_OF_SESSION_MANAGER = "SESSION_MANAGER_ENCRYPTION_KEY";
            /// <summary>
            /// Per-instance value set only when a reply contains "-EXCEPTION-NUMBER"; nothing
            /// resets it, so a later reply without that key leaves the earlier number in place.
            /// </summary>
            private int m_nExceptionNumber;
            /// <summary>
            /// Seconds during which a repeated SetPresence for the same session is skipped.
            /// </summary>
            private const int SET_PRESENCE_CACHE_CALL = 10;
            /// <summary>
            /// Seconds during which a repeated SetActivity for the same session is skipped;
            /// CacheCall picks this for "--SET-ACTIVITY--" only.
            /// </summary>
            private const int SET_ACTIVITY_CACHE_CALL = 30;
            /// <summary>
            /// Minutes after which CacheCall wipes the whole throttle table.
            /// </summary>
            private const int CACHE_EXPIRATION_TIMEOUT = 5; // Minutes
            /// <summary>
            /// When the throttle table holds this many keys, CacheCall clears it completely before
            /// adding the next one.
            /// </summary>
            private const int CACHE_MAX_SIZE = 250;

            /// <summary>
            /// Created lazily by the first SendMessageAndGetResponse call that asks for caching.
            /// </summary>
            static private ResponseCache Cache = null;
            /// <summary>
            /// Throttle table keyed by command text followed by session id, holding the DateTime
            /// until which that call is suppressed.
            /// </summary>
            static private System.Collections.Hashtable s_RequestsCache = new System.Collections.Hashtable();
            /// <summary>
            /// Starts at type initialization plus five minutes and is pushed forward each time
            /// CacheCall clears the table.
            /// </summary>
            static private DateTime s_CacheTimeOut = DateTime.Now.AddMinutes(CACHE_EXPIRATION_TIMEOUT);
            /// <summary>
            /// Zero means not yet loaded; the constructor reads it from settings while it stays
            /// zero.
            /// </summary>
            static private int s_Port = 0;
            static private VelreNix.Cryptography.CryptographyEngine s_CryptEngine = null;

            /// <summary>
            /// Reply store keyed by encrypted request text. It is emptied only inside Add once ten
            /// minutes have passed, and at 2000 entries it refuses new ones instead of evicting old
            /// ones.
            /// </summary>
            class ResponseCache
            {
                private const int MAX_SIZE = 2000;
                private const int MINUTE_IN_MILLISECOND = 60000;
                private const int RECYCLE_TIME = 10 * MINUTE_IN_MILLISECOND;

                private DateTime m_dtCacheRecycle = System.DateTime.Now;
                private System.Collections.Hashtable m_myCache = new System.Collections.Hashtable();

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
                    // Expiry is checked only here, so ContainsKey and the indexer can still return
                    // entries older than ten minutes until the next Add.
                    if (System.DateTime.Compare(System.DateTime.Now, m_dtCacheRecycle) > 0)
                    {
                        Recycle();
                    }
                    // A full cache drops the new entry silently until the next recycle empties it.
                    if (m_myCache.Count >= MAX_SIZE)
                    {
                        return;
                    }
                    // An existing key keeps its first value; later Adds with that key are ignored.
                    if (!m_myCache.ContainsKey(Key))
                    {
                        m_myCache.Add(Key, Value);
                    }
                }

                public object this[object Key]
                {
                    get { return m_myCache[Key]; }
                    // The setter writes directly, bypassing both the size cap and the recycle
                    // check in Add.
                    set { m_myCache[Key] = value; }
                }

                public void Recycle()
                {
                    m_myCache.Clear();
                    // 10 * 60000 = 600000 ms, so the next Add after ten minutes clears everything.
                    m_dtCacheRecycle = System.DateTime.Now.AddMilliseconds(RECYCLE_TIME);
                }
            }

            // Constructor
            // -----------

            public ClientSession()
            {
                // If the configured port converts to 0, this branch runs on every construction,
                // rereading settings and replacing the shared engine.
                if (s_Port == 0 || s_CryptEngine == null)
                {
                    MelveZo.AppSettings AppSettings = MelveZo.AppSettings.GetInstance();
                    string s_Port_str = AppSettings[MelveZo.AppSettings.eKey.SESSIONPort];
                    s_Port = MelveZo.Converter.ToInt(s_Port_str);
                    // This one Rijndael engine serves both key derivation and message encryption
                    // in EncryptMessage and DecryptMessage.
                    s_CryptEngine = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.Rijndael);
                }
            }

            // Methods
            // -------
            public bool CanConnectUser(string Login, string Password)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-LOGIN-", Login);
                VelreNix.Cryptography.CryptographyEngine HashEngine = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.SHA512);
                // The password is sent as the output of the SHA512 engine, not as entered.
                objProperties.Add("-PASSWORD-", HashEngine.Encrypt(Password));

                ISocketMessage objResponse = SendMessageAndGetResponse("--CAN-CONNECT--", objProperties);

                // Null means the socket returned an empty string or the reply failed to parse; the
                // exception number is then left unchanged.
                if (objResponse == null)
                {
                    return false;
                }
                if (objResponse.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
                {
                    m_nExceptionNumber = MelveZo.Converter.ToInt(objResponse.Parameters["-EXCEPTION-NUMBER"].ToString());
                }
                // The server's verdict travels as Message text and is converted to bool here.
                return MelveZo.Converter.ToBoolean(objResponse.Message);
            }

            public string CreateNewSession(string Login, string Password)
            {
                // Defaults ForceConnection to false.
                return CreateNewSession(Login, Password, false);
            }

            public string CreateNewSession(string Login, string Password, bool ForceConnection)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();

                objProperties.Add("-LOGIN-", Login);
                VelreNix.Cryptography.CryptographyEngine objCrypto = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.SHA512);
                objProperties.Add("-PASSWORD-", objCrypto.Encrypt(Password));
                // The flag travels as the string "1" or "0".
                string value = ForceConnection ? "1" : "0";
                objProperties.Add("-FORCE-", value);

                ISocketMessage objResponse = SendMessageAndGetResponse("--CREATE-NEW-SESSION--", objProperties);

                if (objResponse == null)
                {
                    // An empty string signals no usable reply; otherwise the Message text below is
                    // returned as received.
                    return string.Empty;
                }
                if (objResponse.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
                {
                    m_nExceptionNumber = MelveZo.Converter.ToInt(objResponse.Parameters["-EXCEPTION-NUMBER"].ToString());
                }
                return objResponse.Message;
            }

            public string CreateNewActiveDirectorySession(string SAMAccountName)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                // Only the account name is sent; no password is attached for this kind of session.
                objProperties.Add("-SAM-ACCOUNT-NAME-", SAMAccountName);

                ISocketMessage objResponse = SendMessageAndGetResponse("--CREATE-AD-SESSION--", objProperties);

                if (objResponse == null)
                {
                    return string.Empty;
                }
                if (objResponse.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
                {
                    m_nExceptionNumber = MelveZo.Converter.ToInt(objResponse.Parameters["-EXCEPTION-NUMBER"].ToString());
                }
                return objResponse.Message;

            }

            public string ConnectAsUser(string SessionId, string UserId, string Password)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);
                VelreNix.Cryptography.CryptographyEngine objCrypto = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.SHA512);
                objProperties.Add("-PASSWORD-", objCrypto.Encrypt(Password));
                VelreNix.Cryptography.CryptographyEngine objCrypto1 = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.Twofish);
                // The user id is encrypted by the Twofish engine using the hashed password just
                // stored under "-PASSWORD-" as its key, so this line must follow that Add, and the
                // cast needs that value to be a string.
                objProperties.Add("-USER-ID-", objCrypto1.Encrypt(UserId, (string)objProperties["-PASSWORD-"]));
                ISocketMessage objResponse = SendMessageAndGetResponse("--CONNECT-AS-USER--", objProperties);

                if (objResponse == null)
                {
                    return string.Empty;
                }
                if (objResponse.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
                {
                    m_nExceptionNumber = MelveZo.Converter.ToInt(objResponse.Parameters["-EXCEPTION-NUMBER"].ToString());
                }
                return objResponse.Message;
            }

            public int GetUserId(string SessionId)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);

                // Passes false explicitly, the same as the two-argument overload does.
                ISocketMessage objResponse = SendMessageAndGetResponse("--GET-USER-ID--", objProperties, false);

                if (objResponse == null)
                {
                    // Zero is returned on no reply, so it cannot be told apart from a server
                    // answer of 0.
                    return 0;
                }
                return MelveZo.Converter.ToInt(objResponse.Message);
            }

            public int GetSessionState(string SessionId)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);

                // Returns the state as an int from the Message text, or 0 when there is no reply.
                ISocketMessage objResponse = SendMessageAndGetResponse("--GET-SESSION-STATE--", objProperties);

                if (objResponse == null)
                {
                    return 0;
                }
                return MelveZo.Converter.ToInt(objResponse.Message);
            }

            public void SetPresence(string SessionId)
            {
                // A SetPresence for the same session still inside its 10-second window sends
                // nothing.
                if (IsRedundancyRequest(SessionId, "--SET-PRESENCE--") == true)
                {
                    return;
                }
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);
                // One-way send: no reply is read and no exception number is recorded.
                SendMessage("--SET-PRESENCE--", objProperties);
                // Recorded after sending, so the window starts now; a presence call at 12:00:00
                // suppresses further ones for that session until 12:00:10.
                CacheCall(SessionId, "--SET-PRESENCE--");
            }

            public void SetActivity(string SessionId)
            {
                // Same throttle as SetPresence, but CacheCall gives activity a 30-second window.
                if (IsRedundancyRequest(SessionId, "--SET-ACTIVITY--") == true)
                {
                    return;
                }
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);
                SendMessage("--SET-ACTIVITY--", objProperties);
                CacheCall(SessionId, "--SET-ACTIVITY--");
            }

            /// <summary>
            /// Reads the table without the lock CacheCall takes; returns true only when a stored
            /// expiry is still in the future.
            /// </summary>
            private bool IsRedundancyRequest(string SessionId, string Text)
            {
                // For session "abc" the key is "--SET-PRESENCE--abc", so presence and activity for
                // one session are throttled separately.
                string key = Text + SessionId;

                if (!s_RequestsCache.ContainsKey(key))
                { return false; }

                if (((DateTime)s_RequestsCache[key]).CompareTo(DateTime.Now) > 0)
                {
                    return true;
                }
                return false;

            }
            private void CacheCall(string SessionId, string Text)
            {
                string key = Text + SessionId;

                // Let a 10 seconds timeout for a call to be sended again.
                // The call is bypassed if it's sended before the timeout.
                int delais = SET_PRESENCE_CACHE_CALL;
                // Any text other than "--SET-ACTIVITY--" gets the 10-second window.
                if (Text == "--SET-ACTIVITY--")
                {
                    delais = SET_ACTIVITY_CACHE_CALL;
                }

                // Remove the request cache every 5 minutes. So it need 5 more minutes to refresh its cache
                // for refreshing the modify date.
                lock (s_RequestsCache)
                {
                    // Clearing also drops windows that have not expired, so the first repeat after
                    // a clear is sent again.
                    if (s_RequestsCache.Count >= CACHE_MAX_SIZE || s_CacheTimeOut.CompareTo(DateTime.Now) < 0)
                    {
                        s_RequestsCache.Clear();
                        s_CacheTimeOut = DateTime.Now.AddMinutes(CACHE_EXPIRATION_TIMEOUT);
                    }
                    DateTime CacheExpirationDate = System.DateTime.Now.AddSeconds(delais);
                    if (s_RequestsCache.ContainsKey(key))
                    {
                        // A repeat after expiry overwrites the old time, restarting the window.
                        s_RequestsCache[key] = CacheExpirationDate;
                    }
                    else
                    {
                        s_RequestsCache.Add(key, CacheExpirationDate);
                    }
                }
                return;
            }

            public void RemoveSession(string SessionId)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);

                // Sent one-way; the caller gets no confirmation that the session was removed.
                SendMessage("--REMOVE-SESSION--", objProperties);
            }

            public int GetCurrentSurveyId(string SessionId)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);

                // Returns 0 on no reply, the same value a server answer of 0 would give.
                ISocketMessage objResponse = SendMessageAndGetResponse("--GET-SURVEY-ID--", objProperties, false);

                if (objResponse == null)
                {
                    return 0;
                }
                return MelveZo.Converter.ToInt(objResponse.Message);
            }

            public void SetCurrentSurveyId(string SessionId, int SurveyId)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);
                // The survey id goes in as an int value under the "--SURVEY-ID--" key.
                objProperties.Add("--SURVEY-ID--", SurveyId);

                SendMessage("--SET-SURVEY-ID--", objProperties);
            }

            public int RecreateSession(string SessionId, int UserId, int SurveyId)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SESSION-ID-", SessionId);
                objProperties.Add("-USER-ID-", UserId);
                objProperties.Add("--SURVEY-ID--", SurveyId);

                // The Message text is converted to int below, with 0 returned when there is no
                // reply.
                ISocketMessage objResponse = SendMessageAndGetResponse("--RECREATE-SESSION--", objProperties);

                if (objResponse == null)
                {
                    return 0;
                }
                return MelveZo.Converter.ToInt(objResponse.Message);
            }

            public string GetSSOKey(string InternalSecureKey, string Login)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                // The key travels inside the same encrypted message as every other parameter, with
                // no separate hashing.
                objProperties.Add("-INTERNAL-SECURE-KEY-", InternalSecureKey);
                objProperties.Add("-LOGIN-", Login);

                ISocketMessage objResponse = SendMessageAndGetResponse("--GET-SSO-KEY--", objProperties);

                if (objResponse == null)
                {
                    return string.Empty;
                }
                if (objResponse.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
                {
                    m_nExceptionNumber = MelveZo.Converter.ToInt(objResponse.Parameters["-EXCEPTION-NUMBER"].ToString());
                }
                return objResponse.Message;
            }

            public string CreateNewSSOSession(string SSOKey)
            {
                MelveZo.HashList objProperties = new MelveZo.HashList();
                objProperties.Add("-SSO-KEY-", SSOKey);

                // Like the other session-creating calls, returns the raw Message text and records
                // any exception number.
                ISocketMessage objResponse = SendMessageAndGetResponse("--CREATE-SSO-SESSION--", objProperties);

                if (objResponse == null)
                {
                    return string.Empty;
                }
                if (objResponse.Parameters.ContainsKey("-EXCEPTION-NUMBER"))
                {
                    m_nExceptionNumber = MelveZo.Converter.ToInt(objResponse.Parameters["-EXCEPTION-NUMBER"].ToString());
                }
                return objResponse.Message;
            }

            private ISocketMessage SendMessageAndGetResponse(string Text,
                                                             MelveZo.HashList Parameters)
            {
                // Sends without the response cache.
                return SendMessageAndGetResponse(Text, Parameters, false);
            }
            private ISocketMessage SendMessageAndGetResponse(string Text,
                                                            MelveZo.HashList Parameters,
                                                            bool IsUseCache)
            {

                ISocketMessage objMessage = new SocketMessage();
                // An uncached request is stamped with the current UTC time as an OLE Automation
                // date, so every request carries a different date.
                if (IsUseCache == false)
                {
                    objMessage.DateOfMessage = System.DateTime.UtcNow.ToOADate();
                }
                else
                {
                    // Builds the shared cache on the first request that asks for it.
                    if (Cache == null) Cache = new ResponseCache();
                    // Force set to 1 in order to have a 9 bytes message
                    objMessage.DateOfMessage = System.DateTime.FromOADate(1).ToOADate();
                }
                objMessage.Message = Text;
                objMessage.Parameters = Parameters;

                string EncrytedMessage = this.EncryptMessage(objMessage.ToXml());

                // A hit returns the stored response object itself, so every caller with the same
                // request gets that same instance.
                if (IsUseCache && Cache.ContainsKey(EncrytedMessage))
                {
                    return (ISocketMessage)Cache[EncrytedMessage];
                }

                // A new SocketObject is created for each request on the shared port.
                SocketObject Socket = new SocketObject(s_Port);

                string Response = Socket.SendMessageAndGetResponse(EncrytedMessage);
                // An empty reply string becomes null, which each caller maps to its own default
                // such as false, 0 or empty.
                if (Response == string.Empty)
                {
                    return null;
                }

                ISocketMessage objResponse = new SocketMessage();
                // A reply whose decrypted XML does not parse also yields null.
                if (objResponse.FromXml(this.DecryptMessage(Response)) == false)
                {
                    return null;
                }

                // Only parsed replies are cached; null results are never stored.
                if (IsUseCache && !Cache.ContainsKey(EncrytedMessage))
                {
                    Cache.Add(EncrytedMessage, objResponse);
                }
                return objResponse;
            }

            private void SendMessage(string Text, MelveZo.HashList Parameters)
            {
                ISocketMessage objRequest = new SocketMessage();
                // One-way messages always carry the current UTC time and never use the response
                // cache.
                objRequest.DateOfMessage = System.DateTime.UtcNow.ToOADate();
                objRequest.Message = Text;
                objRequest.Parameters = Parameters;

                SocketObject Socket = new SocketObject(s_Port);
                Socket.SendMessage(EncryptMessage(objRequest.ToXml()));
            }

            /// <summary>
            /// The message key is derived each time: the EncryptionKey setting is encrypted with
            /// the constant key, and that result becomes the key for the XML. Both steps use the
            /// shared Rijndael engine.
            /// </summary>
            private string EncryptMessage(string XmlMessage)
            {
                MelveZo.AppSettings AppSettings = MelveZo.AppSettings.GetInstance();
                string MachineKey = AppSettings[MelveZo.AppSettings.eKey.EncryptionKey];

                // The setting is reread on every call, so a change to EncryptionKey affects the
                // next message.
                string strTempKey = s_CryptEngine.Encrypt(MachineKey, ENCRYPTION_KEY_OF_SESSION_MANAGER);
                string EncryptedMessage = s_CryptEngine.Encrypt(XmlMessage, strTempKey);
                return EncryptedMessage;
            }

            private string DecryptMessage(string EncryptedMessage)
            {
                MelveZo.AppSettings AppSettings = MelveZo.AppSettings.GetInstance();
                string MachineKey = AppSettings[MelveZo.AppSettings.eKey.EncryptionKey];

                string strTempKey = s_CryptEngine.Encrypt(MachineKey, ENCRYPTION_KEY_OF_SESSION_MANAGER);
                // Replies are decrypted with a key derived the same way, so EncryptMessage and
                // DecryptMessage must stay in step.
                string DecryptedMessage = s_CryptEngine.Decrypt(EncryptedMessage, strTempKey);
                return DecryptedMessage;
            }

            /// <summary>
            /// Returns 0 until a reply with "-EXCEPTION-NUMBER" arrives; after that, the last
            /// number reported.
            /// </summary>
            public int ExceptionNumber
            {
                get
                {
                    return m_nExceptionNumber;
                }
            }
        }
    }
}
