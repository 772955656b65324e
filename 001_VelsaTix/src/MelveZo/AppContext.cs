/*
 * Keeps the per-user context of a web or desktop host in static state: application identity, a
 * process-wide cache of sessions, translations and arbitrary values, and the analysis controls
 * bound to each session. LoadDefaultContext must run first, because it creates the shared
 * ApplicationCache that nearly every other method reads through m_myCache. The current session id
 * comes from one of three places. In cookie mode, set by EnableCookieSession, it comes from an
 * encrypted cookie handled by SessionCookie. Otherwise it comes from an encrypted portfolio link
 * parameter, a plain SessionId cookie, or simply the application name. On a cache miss a
 * SessionCacheItem is rebuilt from cookies or the database, and AVSReplicableCommand replays
 * survey reload commands on mirror servers from a background thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using DalnoVia;
using TelvoVik;
using VelreNix.Cryptography;
using WeldeTra;
using LorreLio;

namespace MelveZo
{
    /// <summary>
    /// Provides access to all informations that concerned the current session of the user.
    /// </summary>
    public sealed class AppContext 
    {
        // Private constants 
        private const string ENCRYPTION_KEY_PORTFOLIO = "<portfolio-encryption-key>";
        /// <summary>
        /// Key shared by the Twofish-encrypted UsrCook and SryCook cookies in cache mode; the
        /// portfolio key above is used with Rijndael for the p and pC link parameters.
        /// </summary>
        private const string ENCRYPTION_KEY_USER = "<user-cookie-encryption-key>";

        // Constants
        public const string PARAMETER_PORTFOLIO = "p";
        /// <summary>
        /// Request parameter carrying the encrypted portfolio item id; its raw value is also kept
        /// as the session's PortfolioItemKey, so a cached portfolio session is reused only for the
        /// same item link.
        /// </summary>
        public const string PARAMETER_PORTFOLIO_ITEM = "pC";
        /// <summary>
        /// A PortfolioId of 0 means the session did not come from a portfolio link;
        /// VerifyTempDirectory then leaves portFolioId out of the session info file.
        /// </summary>
        private const int NO_PORTFOLIO = 0;
        /// <summary>
        /// A PortfolioItemId of 0 selects the whole folder, which switches GetPorfolioSessionId to
        /// the query without the AV_FolderContent join.
        /// </summary>
        private const int ALL_PORTFOLIO_ITEM = 0;
		/// <summary>
		/// Element name under which VerifyTempDirectory writes the portfolio id into
		/// SessionInfos.xml.
		/// </summary>
		private const string PORTFOLIO_ID = "portFolioId";
        public const string SESSION_INFO_FILENAME = "SessionInfos.xml";
        public const string SESSION_INFO_XML_MAIN = "main";
        /// <summary>
        /// The {0} placeholder is filled with the PATHSyvonixVista setting and no separator is
        /// inserted, so a setting of C:\Data\ yields C:\Data\UserResources\TemporaryFiles\ as the
        /// root that holds one subfolder or zip per session.
        /// </summary>
        public const string ROOT_TEMPORARY_PATH = @"{0}UserResources\TemporaryFiles\";
        public const string SESSION_PARAMETER = "s";
        public const string SSO_PARAMETER = "sso";
        public const string FAST_ENTRY_PARAMETER = "f";
        public const string SURVEY_PARAMETER = "sry";
        public const string BROWSER_PARAMETER = "b";
        /// <summary>
        /// Written with value 1 into SessionInfos.xml when cookie sessions are enabled.
        /// </summary>
        public const string USE_COOKIE_SESSION = "sessionCookie";

        /// <summary>
        /// Process-wide state set by LoadDefaultContext and EnableCookieSession and read by every
        /// session call; none of it is reset afterwards.
        /// </summary>
        private static string s_strApplicationName = string.Empty;
        private static string s_strApplicationPath = string.Empty;
        /// <summary>
        /// Placeholder until InitVelsaTixInfos replaces it with the assembly file's last write
        /// time.
        /// </summary>
        private static DateTime s_dtApplicationDate = DateTime.FromOADate(0);
        private static Version s_myApplicationVersion = null;
        /// <summary>
        /// Selects Vista behaviour: session ids from cookies or portfolio links, users rebuilt from
        /// UsrCook, and remote session state checks during cache collection.
        /// </summary>
        private static bool s_isSyvonixVista = false;
        /// <summary>
        /// Once true, most public session methods delegate to SessionCookie instead of the id-keyed
        /// cache logic below.
        /// </summary>
        private static bool s_isUseCookie = false;

        /// <summary>
        /// Cache keys added by the last ReloadTranslations, kept so the next reload can remove
        /// exactly those entries before adding new ones.
        /// </summary>
        private static ArrayList s_arrTranslationKey = null;

        // Constante liées au SyvonixVistaCtrl
        private const int AVS_ERR_SOCKET_NOT_READY = -100;
        /// <summary>
        /// Returned while the server is still loading the survey; SessionCacheItem retries
        /// initialization up to three times when it sees this code.
        /// </summary>
        private const int AVS_ERR_SURVEY_NOT_READY = -1035; // MSGID_SRVERR_CANNOT_INIT_VSTSRY

        private const string PREFIX_KEY_TRANSLATION = "transl";

        /// <summary>
        /// Shared singleton cache; it stays null until LoadDefaultContext runs, so cache or session
        /// calls made before that throw.
        /// </summary>
        private static ICache m_myCache;

        /// <summary>
        /// Creates the context
        /// </summary>
        /// <param name="ApplicationName">The application name</param>
        /// <param name="IsSyvonixVista">Indicates that the application is the Non-Dataentry</param>
        public static void LoadDefaultContext(string ApplicationName, bool IsSyvonixVista)
        {
            // The name also serves as the session id in non-Vista mode and as the prefix of cookie
            // names in cookie mode, so it must be set before any session is created.
            s_strApplicationName = ApplicationName;
            s_strApplicationPath = GetApplicationPathByReflection();
            InitVelsaTixInfos();

            // GetInstance returns the same singleton on every call, so loading the context twice
            // keeps the existing cached sessions.
            m_myCache = ApplicationCache.GetInstance();

            s_isSyvonixVista = IsSyvonixVista;
        }

        /// <summary>
        /// Creates the context
        /// </summary>
        /// <param name="ApplicationName">The application name</param>
        public static void LoadDefaultContext(string ApplicationName)
        {
            // Shorthand for a non-Vista host, where every request shares the single session named
            // after the application.
            LoadDefaultContext(ApplicationName, false);
        }

        /// <summary>
        /// Enables the cookie session
        /// </summary>
        public static void EnableCookieSession()
        {
            // Must be called after LoadDefaultContext and before sessions are created, since
            // SessionCacheItem reads the flag in its constructor and in VerifyTempDirectory.
            s_isUseCookie = true;
        }

        #region Application

        /// <summary>
        /// Returns the folder of the entry assembly's first module. In ASP.NET, GetEntryAssembly
        /// returns null, so the exception is caught and the request's physical application path is
        /// used; with no current request the result is an empty string.
        /// </summary>
        private static string GetApplicationPathByReflection()
        {
            string appfile;
            FileInfo fi;

            try
            {
                appfile = Assembly.GetEntryAssembly().GetModules()[0].FullyQualifiedName;
                fi = new FileInfo(appfile);
                return fi.Directory.FullName;
            }
            catch
            {
                HttpContext hc = HttpContext.Current;
                if (hc == null)
                    return string.Empty;

                return hc.Request.PhysicalApplicationPath;
            }
        }

        /// <summary>
        /// Reads the version and file date of the assembly that contains AppContext, not of the
        /// host executable, so ApplicationVersion and ApplicationDate describe this library.
        /// </summary>
        private static void InitVelsaTixInfos()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            s_myApplicationVersion = currentAssembly.GetName().Version;

            string CurrentAssemblyFileName = currentAssembly.GetModules()[0].FullyQualifiedName;
            s_dtApplicationDate = File.GetLastWriteTime(CurrentAssemblyFileName);
        }

        /// <summary>
        /// Gets the application name
        /// </summary>
        public static string ApplicationName
        {
            get { return s_strApplicationName; }
        }

        /// <summary>
        /// Gets the path of the current application
        /// </summary>
        public static string ApplicationPath
        {
            get { return s_strApplicationPath; }
        }

        /// <summary>
        /// Gets the version of the VelsaTix.dll
        /// </summary>
        public static Version ApplicationVersion
        {
            get { return s_myApplicationVersion; }
        }

        /// <summary>
        /// Gets the date of the VelsaTix.dll
        /// </summary>
        public static DateTime ApplicationDate
        {
            get { return s_dtApplicationDate; }
        }

        /// <summary>
        /// Return true if the current application is Non-Dataentry, else false
        /// </summary>
        public static bool IsSyvonixVista
        {
            get { return s_isSyvonixVista; }
        }

        #endregion

        #region Gestion des sessions

        /// <summary>
        /// Create the new session for a specific user. The session id is generated in the function
        /// </summary>
        /// <param name="MyUser">The user</param>
        /// <returns>Session id</returns>
        public static string CreateSession(User MyUser)
        {
            // In cache mode this overload creates nothing and returns an empty id; sessions there
            // come from the three-argument overload or from cache misses.
            if (!s_isUseCookie)
                return string.Empty;

            return SessionCookie.CreateSession(MyUser);
        }

        /// <summary>
        /// Create the new session for a specific user. The session id is generated in the function
        /// </summary>
        /// <param name="SessionId">The session id</param>
        /// <returns>Session id</returns>
        public static string CreateSession(string SessionId)
        {
            // In cookie mode the id is accepted only if it decrypts to a known user; otherwise an
            // empty string is returned and no session is stored.
            if (!s_isUseCookie)
                return string.Empty;

            return SessionCookie.CreateSession(SessionId);
        }

        /// <summary>
        /// Create the new session for a specific user.
        /// </summary>
        /// <param name="SessionId">The session id</param>
        /// <param name="MyUser">The user</param>
        /// <param name="Survey">The survey</param>
        public static void CreateSession(string SessionId, User MyUser, TalraRel Survey)
        {
            // Cookie mode ignores SessionId and Survey: SessionCookie generates or reuses its own
            // id for the user and writes it to the cookie.
            if (s_isUseCookie)
            {
                SessionCookie.CreateSession(MyUser);
                return;
            }

            // A session created this way has no portfolio, covers the whole folder and has an
            // empty item key.
            CreateSession(SessionId, MyUser, Survey, NO_PORTFOLIO, ALL_PORTFOLIO_ITEM, string.Empty);
        }

        /// <summary>
        /// Create the new session for a specific user.
        /// </summary>
        /// <param name="SessionId">The session id</param>
        /// <param name="MyUser">The user</param>
        /// <param name="Survey">The survey</param>
        /// <param name="PortfolioId">The portfolio identifier</param>
        private static void CreateSession(string SessionId, User MyUser, TalraRel Survey, int PortfolioId, int PortfolioItemId, string PortfolioItemKey)
        {
            // Constructing the item may call the remote session service and creates the temp
            // folder and SessionInfos.xml; Add replaces any item under the same id and resets its
            // expiration.
            SessionCacheItem cache = new SessionCacheItem(SessionId, MyUser, Survey, PortfolioId, PortfolioItemId, PortfolioItemKey);
            m_myCache.Add(cache);
        }

        /// <summary>
        /// Gets the session for the current session id.
        /// </summary>
        /// <returns>The session</returns>
        private static SessionCacheItem GetSessionFromCache()
        {
            // Lookup order: cached item for the current id; otherwise rebuild through
            // RefreshEmptySession and look again. Null means the rebuild declined, for example a
            // Vista request without a valid UsrCook cookie.
            if (s_isUseCookie)
                return SessionCookie.GetSessionFromCache();

            string SessionId = GetSessionId();
            if (m_myCache.ContainsKey(SessionId))
            {
                SessionCacheItem session = (SessionCacheItem)m_myCache[SessionId];

                if (session != null)
                    return session;
            }

            // Reached both for unknown ids and for keys whose cached item is null.
            RefreshEmptySession(SessionId);
            if (m_myCache.ContainsKey(SessionId))
            {
                SessionCacheItem session = (SessionCacheItem)m_myCache[SessionId];
                return session;
            }

            return null;
        }

        /// <summary>
        /// Refresh the session for the current session id
        /// </summary>
        public static void RefreshSession()
        {
            // In cache mode this always builds a new SessionCacheItem and adds it over any
            // existing one, so its survey, settings and cached controls are replaced by fresh
            // values.
            if (s_isUseCookie)
            {
                SessionCookie.RefreshSession();
                return;
            }

            string SessionId = GetSessionId();
            RefreshEmptySession(SessionId);
        }

        /// <summary>
        /// Rebuilds a session for an id that has no usable cache entry. Outside Vista every session
        /// gets User(1) and no survey. In Vista the user comes from UsrCook and the survey from
        /// SryCook, and nothing is created when the user id is 0.
        /// </summary>
        private static void RefreshEmptySession(string SessionId)
        {
            User usr = null;
            TalraRel svr = null;

            if (!s_isSyvonixVista)
            {
                usr = new User(1);
            }
            else
            {
                //
                // There is no session. 
                //
                // If the portfolio is closed, this method should not reload the session with the context.
                // The context must be restored via the "RestoreSession" method.
                //
                int nUserId = GetUserIdFromCookie();
                if (nUserId == 0)
                    return;

                usr = new User(nUserId);
                int nSurveyId = GetSurveyIdFromCookie();
                // A missing or unreadable survey cookie yields 0, and the session is then created
                // without a survey.
                if (nSurveyId != 0)
                    svr = SurveyFactory.GetSurvey(nSurveyId, false);
            }
            // Goes through the public three-argument overload, so the cookie-mode check there
            // applies as well.
            CreateSession(SessionId, usr, svr);
        }

        /// <summary>
        /// Remove the session with the specific session id
        /// </summary>
        /// <param name="SessionId">The session id</param>
        public static void RemoveSession(string SessionId)
        {
            // Removes every cache entry owned by this session id, including values stored through
            // AddInCache, not only the session item; permanent entries have an empty owner and
            // survive.
            m_myCache.Remove(SessionId);
        }

        /// <summary>
        /// Makes sure the session's temp folder exists on disk, unzipping an archived one if
        /// needed. For id abc: if root\abc\ exists and root\abc.zip does not, it returns true; with
        /// no zip it returns false; otherwise the zip is extracted into the root and deleted, and
        /// the result is whether root\abc\ now exists.
        /// </summary>
        public static bool RestoreSession(string SessionId)
        {
			// Cleaned the same way as SessionCacheItem.GetTempDirectory, so both resolve the same
			// folder name.
			string strCleanedSessionId = FileIO.CleanFileName(SessionId, true);
            AppSettings settings = AppSettings.GetInstance();
            
            string strTempSessionPath = String.Format(ROOT_TEMPORARY_PATH, settings[AppSettings.eKey.PATHSyvonixVista]);
            string strTempSessionDir = strTempSessionPath + strCleanedSessionId;

            // A folder alongside a zip counts as not restored, so the archive is extracted again
            // over it.
            if (Directory.Exists(strTempSessionDir + @"\") && !File.Exists(strTempSessionDir + ".zip"))
                return true;
            else if (!File.Exists(strTempSessionDir + ".zip"))
                return false;

            Zipper UnZipper = new Zipper(strTempSessionDir + ".zip");
            bool UnZipped = UnZipper.UnZip(strTempSessionPath);
            
            if (!UnZipped)
                return false;

            // Failing to delete the archive is ignored; the result depends only on the folder.
            try
            {
                File.Delete(strTempSessionDir + ".zip");
            }
            catch
            {
            }
            
            return Directory.Exists(strTempSessionDir + @"\");
        }

        /// <summary>
        /// Gets the session id for the current session
        /// </summary>
        /// <returns>The session id</returns>
        public static string GetSessionId()
        {
            // The id is resolved by mode. Cookie mode uses the decrypted cookie. Non-Vista hosts
            // and calls without an HTTP request get the application name, so they share one
            // session. Vista tries the portfolio link first and then the SessionId cookie,
            // returning empty when there is neither.
            if (s_isUseCookie)
                return SessionCookie.GetSessionId();

            string SessionId = string.Empty;
            if (!s_isSyvonixVista || HttpContext.Current == null)
                return s_strApplicationName;

            // A valid portfolio link wins over the browser's own SessionId cookie, so the same
            // browser can hold a separate portfolio session.
            if ((SessionId = GetPorfolioSessionId()) != string.Empty)
                return SessionId;

            if (HttpContext.Current.Request.Cookies["SessionId"] == null)
                return string.Empty;

            return HttpContext.Current.Request.Cookies["SessionId"].Value;
        }

        /// <summary>
        /// Turns the p and pC link parameters into a session id, creating the session on first use.
        /// The URL-encoded p value is the cache key and the session id. A cached session is reused
        /// only when its stored item key equals pC, with a missing pC treated as empty; otherwise
        /// the parameters are decrypted, checked against the database and a new session replaces
        /// the old one.
        /// </summary>
        private static string GetPorfolioSessionId()
        {
            if (HttpContext.Current == null)
                return string.Empty;

            string PortfolioParam = HttpContext.Current.Request.Params[PARAMETER_PORTFOLIO];
            if (string.IsNullOrEmpty(PortfolioParam))
                return string.Empty;
            // Encoding makes the raw parameter usable as a key; the same string later becomes the
            // temp folder name after CleanFileName.
            string PortfolioParamAsKey = HttpUtility.UrlEncode(PortfolioParam);

            // If it's in cache it means that the user comes from a link.
            // In this case we check that the portfolio item key of the link is the same (for extranet)
            string PortfolioItemParam = HttpContext.Current.Request.Params[PARAMETER_PORTFOLIO_ITEM];
            if (PortfolioItemParam == null)
                PortfolioItemParam = string.Empty;
            // A different pC for the same p falls through and rebuilds, replacing the cached
            // session for that key.
            if (m_myCache.ContainsKey(PortfolioParamAsKey))
            {
                SessionCacheItem existingSession = (SessionCacheItem)m_myCache[PortfolioParamAsKey];
                if (existingSession.PortfolioItemKey == PortfolioItemParam)
                    return PortfolioParamAsKey;
            }

            CryptographyEngine MyCryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            // Anything that does not decrypt to a numeric folder id ends with an empty id, and
            // GetSessionId then falls back to the SessionId cookie.
            string strPortfolioFolderId = MyCryptEngine.Decrypt(PortfolioParam, ENCRYPTION_KEY_PORTFOLIO);
            if (string.IsNullOrEmpty(strPortfolioFolderId))
                return string.Empty;

            if (!MathUsefull.IsNumber(strPortfolioFolderId))
                return string.Empty;

            // Without pC the whole folder is opened; with pC its value must decrypt to a number
            // too, or the link is rejected.
            int nPortfolioItemId = ALL_PORTFOLIO_ITEM;
            if (PortfolioItemParam != string.Empty)
            {
                string PortfolioItemIdAsStr = MyCryptEngine.Decrypt(PortfolioItemParam, ENCRYPTION_KEY_PORTFOLIO);
                if (PortfolioItemIdAsStr == string.Empty)
                    return string.Empty;

                if (!MathUsefull.IsNumber(PortfolioItemIdAsStr))
                    return string.Empty;

                nPortfolioItemId = Converter.ToInt(PortfolioItemIdAsStr);
            }

            string strQuery;
            // Both queries return the folder only when its survey is not deleted and its owner is
            // enabled and not deleted; the item variant also requires the item to belong to that
            // folder.
            if (nPortfolioItemId == ALL_PORTFOLIO_ITEM)
            {
                strQuery =
                    "SELECT AV_Folders.* " +
                    "FROM (AV_Folders INNER JOIN AV_Users ON AV_Folders.UserId = AV_Users.UserId) INNER JOIN AV_Surveys ON AV_Folders.SurveyId = AV_Surveys.SurveyId " +
                    "WHERE AV_Folders.FolderId=" + strPortfolioFolderId + " AND AV_Surveys.isDeleted=0 AND AV_Users.IsDisabled=0 AND AV_Users.isDeleted=0;";
            }
            else
            {
                strQuery =
                    "SELECT AV_Folders.* " +
                    "FROM ((AV_Folders INNER JOIN AV_FolderContent ON AV_Folders.FolderId = AV_FolderContent.FolderId) INNER JOIN AV_Users ON AV_Folders.UserId = AV_Users.UserId) INNER JOIN AV_Surveys ON AV_Folders.SurveyId = AV_Surveys.SurveyId " +
                    "WHERE AV_Folders.FolderId=" + strPortfolioFolderId + " AND AV_FolderContent.FolderContentId=" + nPortfolioItemId + " AND AV_Surveys.isDeleted=0 AND AV_Users.IsDisabled=0 AND AV_Users.isDeleted=0;";
            }

            // Only the first row is read and the reader is closed right after, so a missing row
            // leaves both ids at 0.
            TelneNo.Query MyQuery = TelneNo.QueryFactory.GetQuery();
            System.Data.IDataReader recFolder = MyQuery.GetReader(strQuery);

            int nUserId = 0;
            int nSurveyId = 0;

            if (recFolder.Read())
            {
                nUserId = (int)recFolder["UserId"];
                nSurveyId = (int)recFolder["SurveyId"];
            }
            recFolder.Close();

            // No matching folder yields an empty id and no session.
            if (nUserId == 0)
                return string.Empty;

            int PortfolioId = Converter.ToInt(strPortfolioFolderId);

            TalraRel Survey = null;
            if (nSurveyId != 0)
                Survey = SurveyFactory.GetSurvey(nSurveyId, false);

            // The session belongs to the folder's owner, not to whoever opened the link, and keeps
            // the raw pC so later requests can be matched against it.
            CreateSession(PortfolioParamAsKey, new User(nUserId), Survey, PortfolioId, nPortfolioItemId, PortfolioItemParam);

            return PortfolioParamAsKey;
        }

        /// <summary>
        /// Gets the user id for the current session
        /// </summary>
        /// <returns>The user id</returns>
        public static int GetUserId()
        {
            // Returns 0 when no session can be found or rebuilt.
            if (s_isUseCookie)
                return SessionCookie.GetUserId();

            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.User.Id;

            return 0;
        }

		/// <summary>
		/// Returns 0 when there is no request, no UsrCook cookie, an empty decryption result or a
		/// non-numeric one; otherwise the decrypted number.
		/// </summary>
		private static int GetUserIdFromCookie()
		{
			if (HttpContext.Current == null)
				return 0;

			CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);

			if (HttpContext.Current.Request.Cookies["UsrCook"] == null)
				return 0;

			string UserIdTxt = cryptEngine.Decrypt(HttpContext.Current.Request.Cookies["UsrCook"].Value, ENCRYPTION_KEY_USER);
			if (UserIdTxt.Length == 0)
				return 0;

			if (!MathUsefull.IsNumber(UserIdTxt))
				return 0;

			return Converter.ToInt(UserIdTxt);
		}

        /// <summary>
        /// Gets the user for the current session
        /// </summary>
        /// <returns>The user</returns>
        public static User GetUser()
        {
            // In cache mode this may rebuild the session, so its result can be a newly constructed
            // User.
            if (s_isUseCookie)
                return SessionCookie.GetUser();

            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.User;

            return null;
        }

        /// <summary>
        /// Open the specific survey for the current session.
        /// </summary>
        /// <param name="SurveyId">The survey</param>
        public static void OpenSurvey(int SurveyId)
        {
            // Stores the survey on the current session and, in Vista, tells the remote session
            // service and writes SryCook so a rebuilt session reopens the same survey. Without a
            // session nothing happens.
            if (s_isUseCookie)
            {
                SessionCookie.OpenSurvey(SurveyId);
                return;
            }

            SessionCacheItem session = GetSessionFromCache();

            if (session == null)
                return;

            // Re-adding the same item resets its expiration in ApplicationCache.Add, so opening a
            // survey also extends the session.
            session.Survey = SurveyFactory.GetSurvey(SurveyId);
            m_myCache.Add(session);

            // Cookie mode returned above, so this block runs only for Vista hosts.
            if (s_isSyvonixVista || s_isUseCookie)
            {
                if (s_isSyvonixVista)
                {
                    ISessionCom ClientSession = SessionComFactory.GetClientSession();
                    ClientSession.SetCurrentSurveyId(session.SessionId, SurveyId);
                }

                // Needs an active HTTP request, since the cookie is written to the current
                // response.
                HttpResponse response = HttpContext.Current.Response;
                HttpRequest request = HttpContext.Current.Request;

                CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
                // Encrypted with the user-cookie key so that GetSurveyIdFromCookie can read it
                // back.
                string SyntheticSurveyId = cryptEngine.Encrypt(SurveyId.ToString(), ENCRYPTION_KEY_USER);

                HttpCookie SurveyCookie = new HttpCookie("SryCook", SyntheticSurveyId);
                // The cookie lasts two days and is marked Secure only when the request itself came
                // over HTTPS.
                SurveyCookie.Expires = DateTime.Now.AddDays(2);
			    SurveyCookie.Secure = request.IsSecureConnection;

                // Removing first keeps a single SryCook in the response if the survey is opened
                // twice in one request.
                response.Cookies.Remove("SryCook");
                response.Cookies.Add(SurveyCookie);
            }
        }

        /// <summary>
        /// Open the specific survey for the current session.
        /// </summary>
        /// <param name="Settings">The survey</param>
        [CLSCompliant(false)]
        public static void OpenSurvey(TalraRelSettings Settings)
        {
            // After switching the survey, the control is forced to reinitialize with these
            // settings instead of reusing the session's cached one.
            OpenSurvey(Settings.SurveyId);
            GetSyvonixVistaCtrl(Settings, true);           // To reload  .PRJ & force reload AVS
        }
        /// <summary>
        /// Gets the survey for the current session
        /// </summary>
        /// <returns>The survey</returns>
        public static TalraRel GetSurvey()
        {
            if (s_isUseCookie)
                SessionCookie.GetSurvey();

            // In cookie mode GetSessionFromCache itself routes to SessionCookie, so this lookup
            // serves both modes.
            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.Survey;

            return null;
        }

        /// <summary>
        /// Only called from the Vista branch of RefreshEmptySession after a user id was read from
        /// UsrCook, which already required a current request; returns 0 for a missing, empty or
        /// non-numeric value.
        /// </summary>
        private static int GetSurveyIdFromCookie()
        {
			CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);

			if (HttpContext.Current.Request.Cookies["SryCook"] == null)
				return 0;

			string SyntheticSurveyId = cryptEngine.Decrypt(HttpContext.Current.Request.Cookies["SryCook"].Value, ENCRYPTION_KEY_USER);
			if (SyntheticSurveyId.Length == 0)
				return 0;

			if (!MathUsefull.IsNumber(SyntheticSurveyId))
				return 0;

			return Converter.ToInt(SyntheticSurveyId);
        }

        /// <summary>
        /// Gets the right for the current session
        /// </summary>
        /// <returns>The right</returns>
        public static Right GetRight()
        {
            // Null when there is no session; otherwise the Right built from the user's RightId
            // when the session was created.
            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.Right;

            return null;
        }

        /// <summary>
        /// Gets the portfolio id for the current session
        /// </summary>
        /// <returns>The portfolio id</returns>
        public static int GetPortfolioId()
        {
			// 0 for sessions that did not come from a portfolio link and when there is no session.
			SessionCacheItem session = GetSessionFromCache();

			if (session != null)
				return session.PortfolioId;

			return 0;
        }

        /// <summary>
        /// Gets the portfolio item id for the current session
        /// </summary>
        /// <returns>The portfolio item id</returns>
        public static int GetPortfolioItemId()
        {
            // 0 either means the whole folder or that no session exists.
            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.PortfolioItemId;

            return 0;
        }

        /// <summary>
        /// Gets the language id for the current session
        /// </summary>
        /// <returns>The language id</returns>
        private static int GetLanguageId()
        {
            // Drives the translation lookup; 0 without a session, which GetTranslationFromCache
            // turns into the key transl~0.
            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.User.LanguageId;

            return 0;
        }

        /// <summary>
        /// Gets the temporary directory for the current session
        /// </summary>
        /// <returns>The temporary directory</returns>
        public static string GetTempDirectory()
        {
            // Each session has its own folder under the temporary root, named after its cleaned
            // session id.
            if (s_isUseCookie)
                return SessionCookie.GetTempDirectory();

            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.TemporaryDirectory;

            return string.Empty;
        }

        /// <summary>
        /// Every dot is removed, so ".xls" becomes "xls" and "tar.gz" becomes "targz", before the
        /// name is generated inside the session's temp folder.
        /// </summary>
        public static string GetTempFile(string Extension)
        {
            string CleanExtension = Extension.Replace(".", string.Empty);
            string TempDirectory = GetTempDirectory();

            return FileIO.GenerateFileName(TempDirectory, CleanExtension);
        }

        /// <summary>
        /// Turns a physical path into a site-relative URL by lowercasing it, removing the
        /// application path and the PATHSyvonixVista path, and switching to forward slashes. With
        /// app path c:\site\, C:\Site\UserResources\TemporaryFiles\abc\f.xls becomes
        /// /userresources/temporaryfiles/abc/f.xls; the whole result is lowercase.
        /// </summary>
        public static string GetPathAsUrl(string Path)
        {
            string Url = Path.ToLower().Replace(s_strApplicationPath.ToLower(), string.Empty);

            AppSettings settings = AppSettings.GetInstance();
            Url = Url.Replace(settings[AppSettings.eKey.PATHSyvonixVista].ToLower(), string.Empty);

            Url = @"/" + Url.Replace(@"\", @"/");
            // Collapses the double slash produced when the remaining path already started with a
            // separator.
            Url = Url.Replace("//", "/");

            return Url;
        }

        /// <summary>
        /// Gets the IP address for the current session
        /// </summary>
        /// <returns>The IP address</returns>
        public static string GetIPAddress()
        {
            // The address is captured when the session is created or its temp folder verified; the
            // loopback address is returned when there is no session.
            SessionCacheItem session = GetSessionFromCache();

            if (session != null)
                return session.IPAddress;

            return "127.0.0.1";
        }

        #endregion

        #region Translation

		/// <summary>
		/// For language 1036 the key is transl~1036; ReloadTranslations and every lookup must build
		/// keys the same way.
		/// </summary>
		private static string GetTranslationKey(int LanguageId)
		{
			return "transl~" + LanguageId.ToString();
		}

		/// <summary>
		/// Replaces the cached Translation objects. It removes the keys added by the previous
		/// reload and then adds one permanent entry per language returned by LanguageFactory. The
		/// entries have no owning session, so RemoveSession never drops them, and Collect keeps
		/// them while their value is not null.
		/// </summary>
		public static void ReloadTranslations()
		{
			if (s_arrTranslationKey == null)
				s_arrTranslationKey = new ArrayList();

			for (int nIndex = 0; nIndex < s_arrTranslationKey.Count; nIndex++)
			{
				ICacheable cache = m_myCache[s_arrTranslationKey[nIndex].ToString()];
				if (cache != null)
					m_myCache.Remove(cache);
			}
			// The list is rebuilt from scratch, so languages removed since the last reload are no
			// longer tracked.
			s_arrTranslationKey.Clear();

			ILanguageCollection col = LanguageFactory.GetLanguageCollection();
			for (int nIndex = 0; nIndex < col.Count; nIndex++)
			{
				string Key = GetTranslationKey(col[nIndex].Id);
				CacheItem cache = new CacheItem(string.Empty, Key, new Translation(col[nIndex].Id), true);
				m_myCache.Add(cache);

				s_arrTranslationKey.Add(Key);
			}
		}

		/// <summary>
		/// Gets the translation for the current session
		/// </summary>
		/// <returns>The translation</returns>
		public static Translation GetTranslation()
		{
			// A miss reloads every language, not only the one needed, and then looks once more;
			// null is still possible if not even the default language has an entry.
			Translation Translation = GetTranslationFromCache();
			if (Translation != null)
				return Translation;

			ReloadTranslations();
			return GetTranslationFromCache();
		}

        /// <summary>
        /// Gets the translation for the specifc language
        /// </summary>
        /// <param name="LanguageId">The language</param>
        /// <returns>The translation</returns>
        public static Translation GetTranslation(int LanguageId)
        {
            // Same pattern for an explicit language: on a miss everything is reloaded and the key
            // is looked up again.
            string strKey = GetTranslationKey(LanguageId);

            object MyInstance = GetFromCache(strKey);
            if (MyInstance != null)
                return (Translation)MyInstance;

            ReloadTranslations();

            MyInstance = GetFromCache(strKey);
            if (MyInstance != null)
                return (Translation)MyInstance;

            return null;
        }

        /// <summary>
        /// Fallback order: the session user's language, then in Vista the Language value of the
        /// RememberUser cookie, then language 2057. The first cached Translation found is returned,
        /// and null if none is.
        /// </summary>
        private static Translation GetTranslationFromCache()
        {
            // Looking up the language resolves the session, which can rebuild it from cookies as a
            // side effect.
            string strKey = GetTranslationKey(AppContext.GetLanguageId());

            object MyInstance = GetFromCache(strKey);
            if (MyInstance != null)
                return (Translation)MyInstance;

            if (s_isSyvonixVista && HttpContext.Current != null && HttpContext.Current.Request.Cookies["RememberUser"] != null)
            {
                string RememberLanguageId = HttpContext.Current.Request.Cookies["RememberUser"]["Language"];
                // The remembered language is used only when it parses as a number.
                if (RememberLanguageId != null && RememberLanguageId != string.Empty && MathUsefull.IsNumber(RememberLanguageId))
                {
                    int nLanguageId = Converter.ToInt(RememberLanguageId);

                    strKey = GetTranslationKey(nLanguageId);
                    MyInstance = GetFromCache(strKey);
                    if (MyInstance != null)
                        return (Translation)MyInstance;
                }
            }

            int AVS_DEFAULTLANGUAGE = 2057;
            strKey = GetTranslationKey(AVS_DEFAULTLANGUAGE);
            MyInstance = GetFromCache(strKey);
            return (MyInstance != null) ? (Translation)MyInstance : null;
        }

        #endregion

        #region Gestion du cache

        /// <summary>
        /// Add a new record in cache
        /// </summary>
        /// <param name="Key">The Key</param>
        /// <param name="Value">The Value</param>
        public static void AddInCache(string Key, object Value)
        {
            // The entry is owned by the current session, so RemoveSession drops it, and it expires
            // after the item timeout, five minutes by default. Keys are not prefixed with the
            // session id, so two sessions using the same key share one entry.
            string SessionId = GetSessionId();

            ICacheable cache = new CacheItem(SessionId, Key, Value);
            m_myCache.Add(cache);
        }

        /// <summary>
        /// Add a new record in cache
        /// </summary>
        /// <param name="Key">The Key</param>
        /// <param name="Value">The Value</param>
        /// <param name="IsPermanent">Indicate that the value is permanent</param>
        public static void AddInCache(string Key, object Value, bool IsPermanent)
        {
            // A permanent entry loses its session owner and is kept by Collect, so it outlives the
            // session that added it.
            string SessionId = GetSessionId();

            ICacheable cache = new CacheItem(SessionId, Key, Value, IsPermanent);
            m_myCache.Add(cache);
        }

        /// <summary>
        /// Gets the specific record in cache
        /// </summary>
        /// <param name="Key">The key</param>
        /// <returns>The record</returns>
        public static object GetFromCache(string Key)
        {
            // Returns null for an unknown key; expiration is not checked here, so an expired entry
            // stays readable until a collection removes it.
            return m_myCache.GetValue(Key);
        }

        /// <summary>
        /// Remove the specific record in cache
        /// </summary>
        /// <param name="Key">The key</param>
        public static void RemoveFromCache(string Key)
        {
            // Removes only the entry with this key, whichever session added it.
            ICacheable cache = m_myCache[Key];
            if (cache != null)
                m_myCache.Remove(cache);
        }

        #endregion

		#region SyvonixVista Ctrl

        /// <summary>
        /// Builds a control with no survey file and connects it to ParentServer, falling back to
        /// loopback and port 505 when the server leaves them unset. Any result except
        /// AVS_ERR_SOCKET_NOT_READY counts as reachable, and the server that answered is returned
        /// through Server. With IsRecursive, the same control is retried on each mirror in turn;
        /// null means none answered.
        /// </summary>
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetGenericSyvonixVistaCtrl(IServer ParentServer, ref IServer Server, bool IsRecursive)
        {
            if (ParentServer == null)
                return null;

            DorreVan.Analyse SyvonixVistaCtrl = new DorreVan.Analyse();

            SyvonixVistaCtrl.FilePath = "__init__";
            SyvonixVistaCtrl.IPAddress = (ParentServer.IPAddress != string.Empty) ? ParentServer.IPAddress : "127.0.0.1";
            SyvonixVistaCtrl.ServerPort = (ParentServer.SyvonixVistaServer.Port != 0) ? ParentServer.SyvonixVistaServer.Port : 505;
            SyvonixVistaCtrl.TimeOutDuration = ParentServer.SyvonixVistaServer.Timeout;

            short ReturnValue = SyvonixVistaCtrl.Init();
            if (ReturnValue != AVS_ERR_SOCKET_NOT_READY)
            {
                Server = ParentServer;
                return SyvonixVistaCtrl;
            }

            // Without recursion, an unreachable parent ends the search immediately.
            if (!IsRecursive)
                return null;

            IServerCollection col = ParentServer.GetMirroringServers();
            IEnumerator<IServer> ienumMirroring = col.GetEnumerator();

            while (ienumMirroring.MoveNext())
            {
                SyvonixVistaCtrl.IPAddress = (ienumMirroring.Current.IPAddress != string.Empty) ? ienumMirroring.Current.IPAddress : "127.0.0.1";
                SyvonixVistaCtrl.ServerPort = (ienumMirroring.Current.SyvonixVistaServer.Port != 0) ? ienumMirroring.Current.SyvonixVistaServer.Port : 505;
                SyvonixVistaCtrl.TimeOutDuration = ienumMirroring.Current.SyvonixVistaServer.Timeout;
                
                ReturnValue = SyvonixVistaCtrl.Init();
                if (ReturnValue != AVS_ERR_SOCKET_NOT_READY)
                {
                    Server = ienumMirroring.Current;
                    return SyvonixVistaCtrl;
                }
            }

            return null;
        }

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl()
        {
            // Null without a session or without an open survey.
            SessionCacheItem session = GetSessionFromCache();
            if (session == null)
                return null;

            if (session.Survey == null)
                return null;

            // The session's own settings are reused only when they belong to the open survey;
            // otherwise default settings are built for it through the overloads below.
            if (session.SurveySettings != null && session.Survey.Id == session.SurveySettings.SurveyId)
                return session.GetSyvonixVistaCtrl();

            return GetSyvonixVistaCtrl(session.Survey.Id);
        }

        [CLSCompliant(false)]
		public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId)
		{
			IServer Server = null;
			return GetSyvonixVistaCtrl(SurveyId, ref Server);
		}
		
        [CLSCompliant(false)]
		public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId, ref IServer server)
		{
            return GetSyvonixVistaCtrl(SurveyId, 0, ref server);
        }

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId, int LanguageId)
        {
            IServer Server = null;
            return GetSyvonixVistaCtrl(SurveyId, LanguageId, ref Server);
        }

		[CLSCompliant(false)]
		public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId, int LanguageId, ref IServer Server)
		{
			// Starts from default settings; a LanguageId of 0 leaves the language choice to the
			// control.
			TalraRelSettings Settings = SurveySettingsFactory.GetDefault();
			Settings.SurveyId = SurveyId;
			Settings.LanguageId = LanguageId;

			return GetSyvonixVistaCtrl(Settings, ref Server);
		}

        [CLSCompliant(false)]
		public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings)
		{
			IServer Server = null;
			return GetSyvonixVistaCtrl(settings, ref Server);
		}

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, bool ForceInit)
        {
            IServer Server = null;
            return GetSyvonixVistaCtrl(settings, ref Server, ForceInit);
        }
        
        [CLSCompliant(false)]
		public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, ref IServer server)
		{
			// Without forcing, a cached control whose settings signature matches is reused.
			return GetSyvonixVistaCtrl(settings, ref server, false);
		}

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, ref IServer server, bool forceInit)
        {
			SessionCacheItem session = GetSessionFromCache();
			if (session == null)
				return null;

            // Outside the web the program has one session, which its threads (the tasks) take in turn.
            lock (session)
            {
                // The control and its server are read under the same lock, so the returned server
                // is the one this initialization chose.
                DorreVan.Analyse AVS = session.GetSyvonixVistaCtrl(settings, forceInit);
                server = session.GetServerOfInitializedControl();

                return AVS;
            }
        }

        /// <summary>
        /// Initializes a fresh control for the given survey on exactly this server, without mirror
        /// fallback or retries. A non-zero result is logged as a warning and null returned. The
        /// user id in the log entry comes from GetUserId, which can resolve or rebuild the current
        /// session.
        /// </summary>
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrlFromServer(int UserId, TalraRel Survey, IServer Server)
        {
            // Initialiation d'Syvonix Vista Ctrl
            DorreVan.Analyse AVS = new DorreVan.Analyse();

            AVS.UserId = UserId;
            AVS.FilePath = Survey.Name;

            int ReturnValue = SessionCacheItem.InitSyvonixVistaCtrlInServer(ref AVS, Server);
            if (ReturnValue != 0)
            {
                LogEvent.AddEvent(LogEvent.eType.Warnings, "Cannot initialized the SyvonixVistaCtrl",
                    "Cannot initialized the SyvonixVistaCtrl" + Environment.NewLine + "The return value is " + ReturnValue, 
                    "VelsaTix.MelveZo.AppContext.SessionCacheItem.GetSyvonixVistaCtrl()", GetUserId(), Survey.Name);
                return null;
            }

            return AVS;
        }

        #region IAVSReplicableCommand Members

        /// <summary>
        /// Each call returns a new command object that captures the current user id at
        /// construction.
        /// </summary>
        [CLSCompliant(false)]
        public static IAVSReplicableCommand GetAVSReplicableCommand()
        {
            return new AVSReplicableCommand();
        }

        /// <summary>
        /// Runs a reload or load command on one control synchronously and then replays it on other
        /// servers from a new thread. The fields set by each public method are read later by that
        /// thread, so they are assigned before ExecuteCommand starts it. Failures are reported
        /// through the return value and LastException.
        /// </summary>
        private class AVSReplicableCommand : IAVSReplicableCommand, IExceptionnable
        {
            /// <summary>
            /// The command the background thread replays; NoCommand makes it skip every server.
            /// </summary>
            private enum eCommand : int
            {
                NoCommand = 0,
                ReloadSurvey = 1,
                ReloadAllSurveys = 2,
                ReloadUserInfos = 3,
                ReloadSubPopulation = 4,
                ReloadCalculatedQuestion = 5,
                LoadNewSurvey = 6,
                UnloadSurvey = 7,
            }

            /// <summary>
            /// Every field below is written by the public methods and read by ExecuteCommandAsynch
            /// on another thread.
            /// </summary>
            private eCommand m_nCommand = eCommand.NoCommand;

            private int m_nServerId = 0;
            /// <summary>
            /// Receives the server that answered first and decides which mirror set the replay
            /// uses.
            /// </summary>
            private IServer m_MyServer = null;

            private int m_nSurveyId = 0;
            private TalraRel m_MySurvey = null;

            /// <summary>
            /// Taken on the creating thread, where the request's session can be resolved; the
            /// replay thread uses this copy.
            /// </summary>
            private int m_nUserId;

            private DorreVan.SubPopulation m_MySubPop = null;
            private DorreVan.CalculatedQuestion m_MyCalculatedQuestion = null;

            private Exception m_MyLastException = null;

            public AVSReplicableCommand()
            {
                m_nUserId = AppContext.GetUserId();
            }
            
            #region IAVSReplicableCommand Members

            /// <summary>
            /// Rejects id 0 for the survey or the server. It loads the survey through a generic
            /// control on the given server or its first reachable mirror, then starts the replay on
            /// that server's mirrors. Returns true only when the first server reports 0.
            /// </summary>
            public bool LoadNewSurvey(int SurveyId, int ServerId)
            {
                if (SurveyId == 0)
                {
                    m_MyLastException = new Exception("The id of survey was not defined");
                    return false;
                }

                if (ServerId == 0)
                {
                    m_MyLastException = new Exception("The id of server was not defined");
                    return false;
                }

                m_nSurveyId = SurveyId;
                m_nServerId = ServerId;
                // A null survey makes the replay use generic controls, since the survey to load
                // has no control bound to it yet.
                m_MySurvey = null;

                m_nCommand = eCommand.LoadNewSurvey;

                // ServerFactory.GetServer(ServerId) is the starting point; a null server makes
                // GetGenericSyvonixVistaCtrl return null and the call fail.
                DorreVan.IAnalyse SyvonixVistaCtrl = GetGenericSyvonixVistaCtrl(ServerFactory.GetServer(m_nServerId), ref m_MyServer, true);
                if (SyvonixVistaCtrl == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short nRet = SyvonixVistaCtrl.LoadNewSurvey(m_nSurveyId);
                // The replay starts whatever the local result was; only the return value reflects
                // nRet.
                ExecuteCommand();

                if (nRet == 0)
                    return true;

                m_MyLastException = new Exception("Cannot load the new survey, the code error is " + nRet.ToString());
                return false;
            }
            
            /// <summary>
            /// Same flow as LoadNewSurvey, unloading the survey on the first reachable server and
            /// then on its mirrors.
            /// </summary>
            public bool UnloadSurvey(int SurveyId, int ServerId)
            {
                if (SurveyId == 0)
                {
                    m_MyLastException = new Exception("The id of survey was not defined");
                    return false;
                }

                if (ServerId == 0)
                {
                    m_MyLastException = new Exception("The id of server was not defined");
                    return false;
                }

                m_nSurveyId = SurveyId;
                m_nServerId = ServerId;
                m_MySurvey = null;

                m_nCommand = eCommand.UnloadSurvey;

                DorreVan.IAnalyse SyvonixVistaCtrl = GetGenericSyvonixVistaCtrl(ServerFactory.GetServer(m_nServerId), ref m_MyServer, true);
                if (SyvonixVistaCtrl == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short nRet = SyvonixVistaCtrl.UnloadSurvey(m_nSurveyId);
                ExecuteCommand();

                if (nRet == 0)
                    return true;

                m_MyLastException = new Exception("Cannot unload the survey, the code error is " + nRet.ToString());
                return false;
            }

			/// <summary>
			/// Unlike the load commands, this goes through the current session's control for the
			/// survey, so it needs a resolvable session and leaves m_MyServer set to that session's
			/// initialized server.
			/// </summary>
			public bool ReloadSurvey(TalraRel Survey)
			{
				if (Survey == null)
				{
					m_MyLastException = new Exception("The survey was not defined");
					return false;
				}

				m_MySurvey = Survey;

				m_nCommand = eCommand.ReloadSurvey;

				// May reuse or reinitialize the session's cached control for this survey.
				DorreVan.IAnalyse SyvonixVistaCtrl = GetSyvonixVistaCtrl(m_MySurvey.Id, ref m_MyServer);
				if (SyvonixVistaCtrl == null)
				{
					m_MyLastException = new Exception("Cannot initialize the control");
					return false;
				}

				short nRet = SyvonixVistaCtrl.ReloadCurrentSurvey();
				ExecuteCommand();

				if (nRet == 0)
					return true;

				m_MyLastException = new Exception("Cannot reload the survey, the code error is " + nRet.ToString());
				return false;
			}

            /// <summary>
            /// With no survey and a command other than load or unload, the replay goes to every
            /// server in ServerFactory's collection, not only to mirrors.
            /// </summary>
            public bool ReloadAllSurveys()
            {
                m_MySurvey = null;
                m_nCommand = eCommand.ReloadAllSurveys;

                DorreVan.IAnalyse SyvonixVistaCtrl = GetGenericSyvonixVistaCtrl(ServerFactory.GetCurrentServer(), ref m_MyServer, true);
                if (SyvonixVistaCtrl == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short nRet = SyvonixVistaCtrl.ReloadAllSurveys();
                ExecuteCommand();

                if (nRet == 0)
                    return true;

                m_MyLastException = new Exception("Cannot reload the surveys, the code error is " + nRet.ToString());
                return false;
            }

            /// <summary>
            /// Starts from the current server and then, like ReloadAllSurveys, replays on every
            /// known server.
            /// </summary>
            public bool ReloadUserInfos()
            {
                m_MySurvey = null;
                m_nCommand = eCommand.ReloadUserInfos;

                DorreVan.IAnalyse SyvonixVistaCtrl = GetGenericSyvonixVistaCtrl(ServerFactory.GetCurrentServer(), ref m_MyServer, true);
                if (SyvonixVistaCtrl == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short nRet = SyvonixVistaCtrl.ReloadUserInformation();
                ExecuteCommand();

                if (nRet == 0)
                    return true;

                m_MyLastException = new Exception("Cannot reload the survey, the code error is " + nRet.ToString());
                return false;
            }

            /// <summary>
            /// Returns -1 for a null survey, -2 when no control could be obtained, and otherwise
            /// the control's own code, where 0 means success.
            /// </summary>
            public int ReloadSubPopulation(TalraRel Survey, DorreVan.SubPopulation AVSSubPop)
            {
                if (Survey == null)
                {
                    m_MyLastException = new Exception("The survey was not defined");
                    return -1;
                }

                m_MySurvey = Survey;

                m_nCommand = eCommand.ReloadSubPopulation;
                m_MySubPop = AVSSubPop;

                DorreVan.IAnalyse SyvonixVistaCtrl = GetSyvonixVistaCtrl(m_MySurvey.Id, ref m_MyServer);
                if (SyvonixVistaCtrl == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the control");
                    return -2;
                }

                short nRet = SyvonixVistaCtrl.ReloadSubPopulation(m_MySurvey.Id, m_MySubPop);
                ExecuteCommand();

                if (nRet != 0)
                    m_MyLastException = new Exception("Cannot reload the sub-population, the code error is " + nRet.ToString());

                return nRet;
            }

            /// <summary>
            /// Same contract as ReloadSubPopulation: -1, -2, or the control's code, with 0 meaning
            /// success.
            /// </summary>
            public int ReloadCalculatedQuestion(TalraRel Survey, DorreVan.CalculatedQuestion AVSCalculatedQuestion)
            {
                if (Survey == null)
                {
                    m_MyLastException = new Exception("The survey was not defined");
                    return -1;
                }

                m_MySurvey = Survey;

                m_nCommand = eCommand.ReloadCalculatedQuestion;
                m_MyCalculatedQuestion = AVSCalculatedQuestion;

                DorreVan.IAnalyse SyvonixVistaCtrl = GetSyvonixVistaCtrl(m_MySurvey.Id, ref m_MyServer);
                if (SyvonixVistaCtrl == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the control");
                    return -2;
                }

                short nRet = SyvonixVistaCtrl.ReloadCalculatedQuestion(m_MySurvey.Id, m_MyCalculatedQuestion);
                ExecuteCommand();

                if (nRet != 0)
                    m_MyLastException = new Exception("Cannot reload the calculated question, the code error is " + nRet.ToString());

                return nRet;
            }
            
            #endregion

            /// <summary>
            /// Returns immediately; whatever happens on the replay thread is not reported to the
            /// caller or to LastException.
            /// </summary>
            private void ExecuteCommand()
            {
                ThreadStart MyTh = new ThreadStart(ExecuteCommandAsynch);
                Thread MyThread = new Thread(MyTh);

                MyThread.Start();
            }

            /// <summary>
            /// Runs the stored command once per distinct reachable endpoint among the chosen
            /// servers. Servers marked NotInstalled are skipped. Survey-bound commands open a
            /// control for the survey on each server; the others use a generic control without
            /// mirror fallback.
            /// </summary>
            private void ExecuteCommandAsynch()
            {
                // Nothing is replayed when the synchronous step never found a server.
                if (m_MyServer == null)
                    return;

                // A survey is loaded or unloaded on the mirrors of its server only, not on every server.
                IServerCollection col =  ((m_MySurvey != null || m_nCommand == eCommand.LoadNewSurvey || m_nCommand == eCommand.UnloadSurvey) ? m_MyServer.GetMirroringServers() : ServerFactory.GetServerCollection());
                IEnumerator<IServer> ienumServer = col.GetEnumerator();

                Hashtable Mirrors = new Hashtable();

                while (ienumServer.MoveNext())
                {
                    if (ienumServer.Current.SyvonixVistaServer.LoadingMode != eComponentLoadingMode.NotInstalled)
                    {
						// The endpoint key is the IP address, a colon and the port, so two server
						// records pointing at the same endpoint run the command only once.
						string Mirror = string.Concat(ienumServer.Current.IPAddress, ":", ienumServer.Current.SyvonixVistaServer.Port);

                        if (Mirrors.ContainsKey(Mirror))
                            continue;

                        DorreVan.Analyse SyvonixVistaCtrl = null;
                        // GetSyvonixVistaCtrlFromServer logs and returns null for a server that
                        // fails, and that server is then skipped.
                        if (m_MySurvey != null)
                        {
                            SyvonixVistaCtrl = GetSyvonixVistaCtrlFromServer(m_nUserId, m_MySurvey, ienumServer.Current);
                        }
                        else
                        {
                            IServer TempServer = null;
                            SyvonixVistaCtrl = GetGenericSyvonixVistaCtrl(ienumServer.Current, ref TempServer, false);
                        }

                        if (SyvonixVistaCtrl != null)
                        {
                            switch (m_nCommand)
                            {
                                // Leaves the endpoint unmarked; the command field never holds
                                // NoCommand at this point for the public methods above.
                                case eCommand.NoCommand:
									continue;
                                case eCommand.LoadNewSurvey:
                                    SyvonixVistaCtrl.LoadNewSurvey(m_nSurveyId);
                                    break;
                                case eCommand.UnloadSurvey:
                                    SyvonixVistaCtrl.UnloadSurvey(m_nSurveyId);
                                    break;
                                case eCommand.ReloadAllSurveys:
                                    SyvonixVistaCtrl.ReloadAllSurveys();
                                    break;
                                case eCommand.ReloadSurvey:
                                    SyvonixVistaCtrl.ReloadCurrentSurvey();
                                    break;
                                case eCommand.ReloadUserInfos:
                                    SyvonixVistaCtrl.ReloadUserInformation();
                                    break;
                                case eCommand.ReloadSubPopulation:
                                    SyvonixVistaCtrl.ReloadSubPopulation(m_MySurvey.Id, m_MySubPop);
                                    break;
                                case eCommand.ReloadCalculatedQuestion:
                                    SyvonixVistaCtrl.ReloadCalculatedQuestion(m_MySurvey.Id, m_MyCalculatedQuestion);
                                    break;
                            }
                            // Marked only after a control was obtained, so a later record for the
                            // same endpoint gets another try if this one failed.
                            Mirrors.Add(Mirror, true);
                        }
                    }
                }
            }

            #region IExceptionnable Members

            /// <summary>
            /// Holds the error from the most recent failing call; successful calls do not clear it.
            /// </summary>
            public Exception LastException
            {
                get { return m_MyLastException; }
            }

            #endregion
        }
    
		#endregion

		#endregion

        #region ApplicationCache

        /// <summary>
        /// Process-wide store of ICacheable entries keyed by their Key, with writes serialized on
        /// the hashtable. Expired or orphaned entries are only removed when Add meets a full cache
        /// and runs Collect; reads never evict.
        /// </summary>
        private class ApplicationCache : ICache
        {
            /// <summary>
            /// Collection is triggered when a new key arrives and 500 or more entries are stored;
            /// the new entry is added even if nothing could be removed, so the count can grow past
            /// this.
            /// </summary>
            private const int MAX_SIZE = 500;
            private const int MINUTE_IN_MILLISECOND = 60000;
            private const int COLLECT_TIMEOUT_IN_MINUTE = 10;
            /// <summary>
            /// Items with Timeout 0 get five minutes, and Add sets their expiration to now plus
            /// their timeout.
            /// </summary>
            public const int ITEM_TIMEOUT_IN_MINUTE = 5;

            /// <summary>
            /// Minutes between collections; Collect restores the default of 10 when it finds 0.
            /// </summary>
            private int m_nTimeoutInMin = COLLECT_TIMEOUT_IN_MINUTE;
            private Hashtable m_arrItems;

            private int m_nMaxSize = MAX_SIZE;

            private static ApplicationCache s_SingleInstance;

            private DateTime m_dtDateToCollect = DateTime.Now;

            #region Private Methods

            private ApplicationCache()
            {
                m_arrItems = new Hashtable();
                m_dtDateToCollect = DateTime.Now.AddMinutes(m_nTimeoutInMin);
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Lazily creates the single instance on first call; LoadDefaultContext stores it in
            /// m_myCache.
            /// </summary>
            public static ApplicationCache GetInstance()
            {
                if (s_SingleInstance == null)
                    s_SingleInstance = new ApplicationCache();

                return s_SingleInstance;
            }

            #endregion

            #region ICache Members

            public int CollectTimeout
            {
                get { return m_nTimeoutInMin; }
                set
                {
                    m_nTimeoutInMin = value;
                }
            }

			public int MaxSize
			{
				get { return m_nMaxSize; }
				set { m_nMaxSize = value; }
			}

            public int Count
            {
				get { return m_arrItems.Count; }
            }

            /// <summary>
            /// Get returns null for unknown keys; set only replaces existing keys and silently
            /// ignores new ones, so new entries must go through Add.
            /// </summary>
            public ICacheable this[string Key]
            {
                get
                {
                    if (!m_arrItems.ContainsKey(Key))
                        return null;

                    return (ICacheable)(m_arrItems[Key]);
                }
                set
                {
                    lock (m_arrItems)
                    {
                        if (!m_arrItems.ContainsKey(Key))
                            return;

                        m_arrItems[Key] = value;
                    }
                }
            }

            /// <summary>
            /// Stores or replaces an entry under its Key, ignoring items whose Key is empty.
            /// </summary>
            public void Add(ICacheable Item)
            {
                if (Item.Key == string.Empty)
                    return;

                // A Timeout of 0 falls back to the five-minute default.
                if (Item.Timeout == 0)
                    Item.Timeout = ITEM_TIMEOUT_IN_MINUTE;
                // The expiration is always recomputed here from Timeout, so one set on the item
                // beforehand is replaced; with the default timeout an item added now expires five
                // minutes later.
                Item.ExpirationDate = DateTime.Now.AddMinutes(Item.Timeout);

                lock (m_arrItems)
                {
                    // Replacing an existing key never triggers a collection.
                    if (m_arrItems.ContainsKey(Item.Key))
                    {
                        m_arrItems[Item.Key] = Item;
                    }
                    else
                    {
                        if (m_arrItems.Count >= m_nMaxSize)
                            Collect();
                    
                        m_arrItems.Add(Item.Key, Item);
                    }
                }
            }

            public bool ContainsKey(string Key)
            {
                return m_arrItems.ContainsKey(Key);
            }

            /// <summary>
            /// Returns the stored object, not the wrapper, and ignores expiration.
            /// </summary>
            public object GetValue(string Key)
            {
                if (!m_arrItems.ContainsKey(Key))
                    return null;

                return this[Key].Value;
            }

            /// <summary>
            /// Deletes every entry whose owner is this session id. Keys are gathered first because
            /// a Hashtable cannot be changed while its keys are enumerated.
            /// </summary>
            public void Remove(string SessionId)
            {
                lock (m_arrItems)
                {
                    ArrayList Keys = new ArrayList();

                    foreach (object Key in m_arrItems.Keys)
                    {
                        ICacheable Item = (ICacheable)m_arrItems[Key];

                        if (Item.SessionId == SessionId)
                            Keys.Add(Key);
                    }

                    for (int nIndex = 0; nIndex < Keys.Count; nIndex++)
                        m_arrItems.Remove(Keys[nIndex]);
                }
            }
            /// <summary>
            /// Removes whatever entry currently holds the item's key, even if it is a different
            /// object.
            /// </summary>
            public void Remove(ICacheable Item)
            {
                lock (m_arrItems)
                {
                    if (!m_arrItems.ContainsKey(Item.Key))
                        return;

                    m_arrItems.Remove(Item.Key);
                }
            }
            public void Clear()
            {
                lock (m_arrItems)
                {
                    m_arrItems.Clear();
                }
            }

            /// <summary>
            /// Drops each entry that reports IsRemovable. It runs only from Add, already inside the
            /// lock on the hashtable, which protects the enumeration.
            /// </summary>
            private void Collect()
            {
                ArrayList arrTempNames = new ArrayList();

                foreach (object Key in m_arrItems.Keys)
                {
                    ICacheable Item = (ICacheable)m_arrItems[Key];

                    // For Vista sessions this can call the remote session service once per entry.
                    if (Item.IsRemovable())
                        arrTempNames.Add(Key);
                }

                for (int nIndex = 0; nIndex < arrTempNames.Count; nIndex++)
                    m_arrItems.Remove(arrTempNames[nIndex]);
                
                if (m_nTimeoutInMin == 0)
                    m_nTimeoutInMin = COLLECT_TIMEOUT_IN_MINUTE;

                m_dtDateToCollect = DateTime.Now.AddMinutes(m_nTimeoutInMin);
            }

            #endregion
        }

        #endregion

        #region Cache methods

        /// <summary>
        /// Base for cache entries: key, owning session, value and expiry. Subclasses must call Init
        /// from their constructors. Non-permanent items keep their session id and expire after the
        /// timeout, while permanent ones lose the session id and get a one-day expiry that
        /// IsRemovable ignores.
        /// </summary>
        private abstract class AbstractCacheItem : ICacheable
        {
            #region Fields

            private string m_strKey = string.Empty;
            private string m_strSessionId = string.Empty;
            private int m_nTimeoutInMinute = ApplicationCache.ITEM_TIMEOUT_IN_MINUTE;
            private DateTime m_dtExpirationDate = DateTime.Now;
            private bool m_isPermanent;
            private object m_myValue;

            #endregion

			/// <summary>
			/// Uses the default timeout field, so the expiry set here is the five-minute default;
			/// ApplicationCache.Add recomputes it anyway.
			/// </summary>
			protected void Init(string SessionId, string Key, object Value, bool IsPermanent)
            {
				m_strKey = Key;
				m_myValue = Value;
				m_isPermanent = IsPermanent;

				if (!m_isPermanent)
				{
					m_strSessionId = SessionId;
					m_dtExpirationDate = DateTime.Now.AddMinutes(m_nTimeoutInMinute);
				}
				else
				{
					m_strSessionId = string.Empty;
					m_dtExpirationDate = DateTime.Now.AddDays(1);
				}
            }

            #region ICacheable Membres

            public string Key
            {
                get { return m_strKey; }
            }
            public string SessionId
            {
                get { return m_strSessionId; }
            }
            public int Timeout
            {
                get { return m_nTimeoutInMinute; }
                set { m_nTimeoutInMinute = value; }
            }
            public DateTime ExpirationDate
            {
                get { return m_dtExpirationDate; }
                set { m_dtExpirationDate = value; }
            }
            /// <summary>
            /// Turning an item permanent also pushes its expiry one day ahead; turning it back
            /// leaves the expiry unchanged.
            /// </summary>
            public bool IsPermanent
            {
                get { return m_isPermanent; }
                set
                {
                    m_isPermanent = value;
					if (m_isPermanent)
						m_dtExpirationDate = DateTime.Now.AddDays(1);
                }
            }
            /// <summary>
            /// Checks in order: a null value is always removable; a permanent item never is; past
            /// expiry it is removable. In Vista, items without a session or owned by the
            /// application-name session are kept, and others are removed when the remote service
            /// reports state 0. Anything else is kept.
            /// </summary>
            public bool IsRemovable()
            {
                if (m_myValue == null)
                    return true;

                if (m_isPermanent)
                    return false;

                if (DateTime.Compare(DateTime.Now, m_dtExpirationDate) > 0)
                    return true;

                if (AppContext.IsSyvonixVista)
                {
                    if (m_strSessionId == string.Empty)
                        return false;

                    if (m_strSessionId == AppContext.ApplicationName)
                        return false;

                    ISessionCom ClientSession = SessionComFactory.GetClientSession();
                    int nState = ClientSession.GetSessionState(m_strSessionId);

                    if (nState == 0)
                        return true;
                }
                
                return false;
            }

            public object Value
            {
                get { return m_myValue; }
                set { m_myValue = value; }
            }

            #endregion
        }

        /// <summary>
        /// Plain entry used for translations and AddInCache values; the three-argument constructor
        /// makes a non-permanent entry.
        /// </summary>
        private class CacheItem : AbstractCacheItem
        {
            public CacheItem(string SessionId, string Key, object Value)
            {
                Init(SessionId, Key, Value, false);
            }

            public CacheItem(string SessionId, string Key, object Value, bool IsPermanent)
            {
                Init(SessionId, Key, Value, IsPermanent);
            }
        }

        /// <summary>
        /// Cached per-session state: user, right, survey, portfolio ids, temp folder, client IP and
        /// the analysis controls opened for each survey. Its Key and SessionId are both the session
        /// id. Its Value is the user id, so IsRemovable never treats a session as empty.
        /// </summary>
        private class SessionCacheItem : AbstractCacheItem
        {
            private string m_strIpAddress = string.Empty;
            private string m_strTempDirectory = string.Empty;
			private string m_strPortfolioItemKey = string.Empty;

            private User m_MyUser;
            private Right m_MyRight;

            private TalraRel m_MySurvey;
            private int m_nSurveyLanguageId;
            /// <summary>
            /// Language list of survey m_nSurveyLanguageId, reloaded whenever a control is built
            /// for a different survey.
            /// </summary>
            private TalraRelLanguageCollection m_MySurveyLanguages;

            private int m_nPortfolioId;
            private int m_nPortfolioItemId;

            /// <summary>
            /// Server on which the last control initialization succeeded; null if the primary
            /// server and all mirrors were unreachable.
            /// </summary>
            private IServer m_MyServer;

            private TalraRelSettings m_MySurveySettings;

			/// <summary>
			/// Controls keyed by survey id and, beside them, the settings signature each was built
			/// with, used to decide whether a cached control still fits.
			/// </summary>
			private Hashtable m_arrSyvonixVistaCtrl = new Hashtable();
			private Hashtable m_arrSyvonixVistaCtrlSignature = new Hashtable();
            
            public SessionCacheItem(string SessionId, User MyUser, TalraRel Survey, int PortfolioId, int PortfolioItemId, string PortfolioItemKey)
            {
				// Key and owner are both the session id, so RemoveSession(SessionId) also removes
				// the session item itself.
				Init(SessionId, SessionId, MyUser.Id, false);

                m_MyUser = MyUser;
                m_MySurvey = Survey;
                m_MyRight = new Right(MyUser.RightId);

                // In cache mode, a user whose right shows AutoReconnectSession has the remote
                // session recreated with the user and survey ids, with 0 for the survey when none
                // is open.
                if (!s_isUseCookie)
                {
                    if (m_MyRight.Authentication.Contains("AutoReconnectSession"))
                    {
                        if (m_MyRight.Authentication["AutoReconnectSession"].Visible)
                        {
                            ISessionCom ClientSession = SessionComFactory.GetClientSession();
                            int nSurveyId = 0;
                            if (m_MySurvey != null)
                                nSurveyId = m_MySurvey.Id;

                            ClientSession.RecreateSession(SessionId, m_MyUser.Id, nSurveyId);
                        }
                    }
                }
                
                m_nPortfolioId = PortfolioId;
                m_nPortfolioItemId = PortfolioItemId;
                m_strPortfolioItemKey = PortfolioItemKey;

                // Must run after the portfolio fields are set, because it writes the portfolio id
                // into the session info file.
                VerifyTempDirectory();
            }

			/// <summary>
			/// Failures are swallowed; a missing folder then surfaces when VerifyTempDirectory
			/// fails to write the info file and logs the error.
			/// </summary>
			private void CreateTemporaryDirectory()
			{
				if (!Directory.Exists(m_strTempDirectory))
				{
					try
					{
						Directory.CreateDirectory(m_strTempDirectory);
					}
					catch
					{
					}
				}
			}

            /// <summary>
            /// For a session id abc this gives the temporary root followed by abc\, with the id
            /// cleaned for use as a file name.
            /// </summary>
            private string GetTempDirectory()
            {
                string CleanedSessionId = FileIO.CleanFileName(SessionId, true);
                AppSettings settings = AppSettings.GetInstance();

                string strTempSessionPath = String.Format(ROOT_TEMPORARY_PATH, settings[AppSettings.eKey.PATHSyvonixVista]);
                string strTempSessionDir = strTempSessionPath + CleanedSessionId + @"\";

				return strTempSessionDir;
            }

            #region Properties

            public User User
            {
                get { return m_MyUser; }
                set { m_MyUser = value; }
            }
            public TalraRel Survey
            {
                get { return m_MySurvey; }
                set { m_MySurvey = value; }
            }

            public Right Right
            {
                get { return m_MyRight; }
                set { m_MyRight = value; }
            }
            public string IPAddress
            {
                get { return m_strIpAddress; }
                set { m_strIpAddress = value; }
            }
            public string TemporaryDirectory
            {
                get { return m_strTempDirectory; }
                // Assigning a folder also creates it if it does not exist yet.
                set 
                {
                    m_strTempDirectory = value;
                    CreateTemporaryDirectory();
                }
            }

            public int PortfolioId
            {
                get { return m_nPortfolioId; }
                set { m_nPortfolioId = value; }
            }
            public int PortfolioItemId
            {
                get { return m_nPortfolioItemId; }
                set { m_nPortfolioItemId = value; }
            }
			public string PortfolioItemKey
			{
				get { return m_strPortfolioItemKey; }
				set { m_strPortfolioItemKey = value; }
			}

            public TalraRelSettings SurveySettings
            {
                get { return m_MySurveySettings; }
                set { m_MySurveySettings = value; }
            }

            #endregion

            /// <summary>
            /// Recomputes and creates the temp folder, refreshes the client IP from the current
            /// request or loopback, and writes SessionInfos.xml. The file is written only when
            /// missing, so it keeps the values from its first creation. It holds a main root with
            /// SessionId, portFolioId for portfolio sessions and sessionCookie 1 in cookie mode.
            /// </summary>
            public void VerifyTempDirectory()
            {
                m_strTempDirectory = GetTempDirectory();
                CreateTemporaryDirectory();

                m_strIpAddress = "127.0.0.1";
                if (HttpContext.Current != null)
                    m_strIpAddress = HttpContext.Current.Request.UserHostAddress;

                HashList SessionCol = new HashList();
                SessionCol.Add("SessionId", SessionId);
                if (m_nPortfolioId != NO_PORTFOLIO)
                    SessionCol.Add(PORTFOLIO_ID, m_nPortfolioId);
                if (s_isUseCookie)
                    SessionCol.Add(USE_COOKIE_SESSION, (int)1);

                string FilePath = m_strTempDirectory + SESSION_INFO_FILENAME;
                if (!File.Exists(FilePath))
                {
                    string XmlSession = SessionCol.ToXml(SESSION_INFO_XML_MAIN, string.Empty, string.Empty);
                    try
                    {
                        // Encoding.UTF8 writes a byte-order mark before the XML.
                        StreamWriter oSwfInit = new StreamWriter(FilePath, false, System.Text.Encoding.UTF8);
                        oSwfInit.Write(XmlSession);
                        oSwfInit.Close();
                    }
                    catch (Exception e)
                    {
                        LogEvent.AddEvent(LogEvent.eType.Errors, "Cannot write the informations file of session",
                            e.Message + "\n\r" + e.StackTrace, "VelsaTix.AppContext.VerifyTempDirectory()", m_MyUser.Id, m_MyUser.Name);
                    }
                }
            }

			/// <summary>
			/// Null before any initialization and after a failed one in which no mirror answered.
			/// </summary>
			public IServer GetServerOfInitializedControl()
			{
				return m_MyServer;
			}

			/// <summary>
			/// Rebuilds with the settings already stored, so it requires them to be set;
			/// AppContext.GetSyvonixVistaCtrl checks this before calling.
			/// </summary>
			public DorreVan.Analyse GetSyvonixVistaCtrl()
            {
				ValidateSurveySettings();

				DorreVan.Analyse AVS = GetSyvonixVistaCtrl(m_MySurveySettings);

                return AVS;
            }

			/// <summary>
			/// Mutates the settings object in place; callers that pass their own settings see
			/// UserId and AllowedWaveIds change. The per-user settings come from
			/// AppContext.GetUser, which resolves the current session.
			/// </summary>
			private void ValidateSurveySettings()
			{
				// If the user id is not defined, then we take the id of the current user
				if (m_MySurveySettings.UserId == 0 && m_MySurveySettings.SurveyId != 0)
				{
					TalraRelSettings NewSettings = SurveySettingsFactory.GetByUser(m_MySurveySettings.SurveyId, AppContext.GetUser());
					m_MySurveySettings.UserId = NewSettings.UserId;
					m_MySurveySettings.AllowedWaveIds = NewSettings.AllowedWaveIds;
				}
			}

            public DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings)
            {
                return GetSyvonixVistaCtrl(settings, false);
            }

			/// <summary>
			/// Returns a ready control for the survey in settings, or null. Unless forced, a cached
			/// control that still initializes and whose signature matches is reused. Otherwise the
			/// survey's cached control, or a new one, is configured and connected to the survey's
			/// server, falling back to mirrors and retrying while the survey loads. A visible
			/// requested language is then applied, and the control is cached under the new
			/// signature.
			/// </summary>
			public DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, bool forceInit)
			{
                // The session keeps these settings, so the session-level GetSyvonixVistaCtrl later
                // rebuilds with them.
                m_MySurveySettings = settings;

				ValidateSurveySettings();

                DorreVan.Analyse SyvonixVistaCtrl;

                if (!forceInit)
                {
					// Check if we have an SyvonixVistaCtrl in memory
					SyvonixVistaCtrl = GetSyvonixVistaCtrlFromCache();
					if (SyvonixVistaCtrl != null)
					{
						// Re-storing refreshes the stored signature, which is unchanged here since
						// it just matched.
						SetSyvonixVistaCtrlInCache(SyvonixVistaCtrl);
						return SyvonixVistaCtrl;
					}
                }

				TalraRel Survey = SurveyFactory.GetSurvey(m_MySurveySettings.SurveyId);
				if (Survey == null)
                    return null;

                // Try load from cache again because the survey parameter can be different.
                // The cache is shared with all users.
				SyvonixVistaCtrl = GetSyvonixVistaCtrlFromCache(Survey.Id);

				if (SyvonixVistaCtrl == null)
				{
					// If nothing is found in the cache, we create a new syvonixVistaCtrl
					SyvonixVistaCtrl = new DorreVan.Analyse();
				}

                // Initialization
                SyvonixVistaCtrl.UserId = m_MyUser.Id;
                SyvonixVistaCtrl.FilePath = Survey.Name;
                if (Survey.DataSource.Type == eDataSourceType.WAVE)
                    SyvonixVistaCtrl.Waves = GetWaveIndexes();

                // Get the server
                m_MyServer = (Survey.ServerId != 0) ? ServerFactory.GetServer(Survey.ServerId) : ServerFactory.GetCurrentServer();

                SyvonixVistaCtrl.UseCompletedDataOnly = (short)1;
                int ReturnValue = InitSyvonixVistaCtrlInServer(ref SyvonixVistaCtrl, m_MyServer);

				// Check the status of the server, in the case the server is stopped
				if (ReturnValue == AVS_ERR_SOCKET_NOT_READY)
				{
					// Get the first mirrored server
					IServerCollection col = m_MyServer.GetMirroringServers();
					// Cleared so that it stays null when no mirror answers.
					m_MyServer = null;

					IEnumerator<IServer> ienumMirroring = col.GetEnumerator();
					// Stops at the first mirror whose result is anything other than
					// socket-not-ready, and records that mirror as the server.
					while (ienumMirroring.MoveNext() && ReturnValue == AVS_ERR_SOCKET_NOT_READY)
					{
                        ReturnValue = InitSyvonixVistaCtrlInServer(ref SyvonixVistaCtrl, ienumMirroring.Current);
						if (ReturnValue != AVS_ERR_SOCKET_NOT_READY)
							m_MyServer = ienumMirroring.Current;
					}
				}

				// If the state is SURVEY_NOT_READY, it means the aplication server is ready but the survey is on the loading phase.
				// Through a little management, we can wait until loading ends and reinitialize.
				if (ReturnValue == AVS_ERR_SURVEY_NOT_READY)
				{
					// With i going 3, 2, 1, at most three more attempts are made one second apart,
					// so the request can stall for about three seconds.
					for (int i = 3; i > 0 && ReturnValue == AVS_ERR_SURVEY_NOT_READY; i--)
					{
						System.Threading.Thread.Sleep(1000);
						ReturnValue = InitSyvonixVistaCtrlInServer(ref SyvonixVistaCtrl, m_MyServer);
					}
				}

				// Any remaining non-zero code is logged and the control is not cached.
				if (ReturnValue != 0)
				{
					LogEvent.AddEvent(LogEvent.eType.Warnings, "Cannot initialized the SyvonixVistaCtrl",
						"Cannot initialized the SyvonixVistaCtrl\r\nThe return value is " + ReturnValue,
						"VelsaTix.MelveZo.AppContext.SessionCacheItem.GetSyvonixVistaCtrl()", m_MyUser.Id, Survey.Name);
					return null;
				}

				// Apply the requested language only when it is a visible language of the survey
				TalraRelLanguage SurveyLanguage = null;
				int nRequestedLanguageId = m_MySurveySettings.LanguageId;
				if (nRequestedLanguageId != 0)
				{
					// When a language is requested, the list comes from the survey object; the
					// block further down loads it from the control only when it is still missing
					// or belongs to another survey.
					if (m_MySurveyLanguages == null || m_nSurveyLanguageId != Survey.Id)
					{
						m_nSurveyLanguageId = Survey.Id;
						m_MySurveyLanguages = Survey.Languages;
					}

					SurveyLanguage = m_MySurveyLanguages.GetById(nRequestedLanguageId);
					// A requested language that is hidden or unknown leaves the control's language
					// as it was.
					if (SurveyLanguage != null && !SurveyLanguage.Visible)
						SurveyLanguage = null;
				}

				int nLanguageId = 0;
				if (SurveyLanguage != null)
					nLanguageId = SurveyLanguage.Id;

				if (nLanguageId != 0)
					SyvonixVistaCtrl.LanguageId = nLanguageId;

				// The control is initialized again after the language step; its return value does
				// not change the result.
				SyvonixVistaCtrl.Init();

                SetSyvonixVistaCtrlInCache(SyvonixVistaCtrl);

                // Reached with a missing list only when no language was requested, since the
                // earlier block already loaded it otherwise.
                if (m_MySurveyLanguages == null || m_nSurveyLanguageId != Survey.Id)
                {
                    m_nSurveyLanguageId = Survey.Id;
                    m_MySurveyLanguages = SurveyFactory.GetLanguages(SyvonixVistaCtrl, Survey);
                }

                return SyvonixVistaCtrl;
            }

            /// <summary>
            /// With no server it just reinitializes the control with its current connection. A
            /// NotInstalled server reports socket-not-ready without being contacted, so callers
            /// move on to mirrors. Otherwise timeout, address and port are copied from the server,
            /// defaulting to loopback and port 505, before Init.
            /// </summary>
            public static int InitSyvonixVistaCtrlInServer(ref DorreVan.Analyse ctrl, IServer server)
			{
				if (server == null)
					return ctrl.Init();

				if (server.SyvonixVistaServer.LoadingMode == eComponentLoadingMode.NotInstalled)
					return AVS_ERR_SOCKET_NOT_READY;

                ctrl.TimeOutDuration = server.SyvonixVistaServer.Timeout;
                ctrl.IPAddress = (server.IPAddress != string.Empty) ? server.IPAddress : "127.0.0.1";
                ctrl.ServerPort = (server.SyvonixVistaServer.Port != 0) ? server.SyvonixVistaServer.Port : 505;

                return ctrl.Init();
			}

			/// <summary>
			/// Stores the control and its signature under the survey id of the current settings, so
			/// both tables always describe the same settings.
			/// </summary>
			private void SetSyvonixVistaCtrlInCache(DorreVan.Analyse SyvonixVistaCtrl)
			{
				if (m_arrSyvonixVistaCtrl.ContainsKey(m_MySurveySettings.SurveyId))
                    m_arrSyvonixVistaCtrl[m_MySurveySettings.SurveyId] = SyvonixVistaCtrl;
				else
					m_arrSyvonixVistaCtrl.Add(m_MySurveySettings.SurveyId, SyvonixVistaCtrl);

				string Signature = BuildSyvonixVistaCtrlSignature();
				if (m_arrSyvonixVistaCtrlSignature.ContainsKey(m_MySurveySettings.SurveyId))
					m_arrSyvonixVistaCtrlSignature[m_MySurveySettings.SurveyId] = Signature;
				else
					m_arrSyvonixVistaCtrlSignature.Add(m_MySurveySettings.SurveyId, Signature);
			}

			/// <summary>
			/// Converts the selected wave ids into their Order values, joined with ';'. WaveIds is
			/// used, or AllowedWaveIds when WaveIds is empty and AllowedWaveIds is not. With waves
			/// id 12 at order 1 and id 15 at order 2, "15;;12;99" gives "2;1": empty parts and
			/// unknown ids are dropped. A repeated wave id in the collection makes Hashtable.Add
			/// throw.
			/// </summary>
			private string GetWaveIndexes()
			{
				IWaveCollection MyCollection = WaveFactory.GetCollection(m_MySurveySettings);
				IEnumerator<IWave> ienum = MyCollection.GetEnumerator();

				Hashtable arrWaves = new Hashtable();
				while (ienum.MoveNext())
					arrWaves.Add(ienum.Current.Id.ToString(), ienum.Current.Order);

				string SelectedWaves = string.Empty;
				if (m_MySurveySettings.WaveIds == string.Empty && m_MySurveySettings.AllowedWaveIds != string.Empty)
					SelectedWaves = m_MySurveySettings.AllowedWaveIds;
				else
					SelectedWaves = m_MySurveySettings.WaveIds;

				// No selection yields an empty string, which is still assigned to the control's
				// Waves.
				if (SelectedWaves == string.Empty)
					return string.Empty;

				string[] arrSelectedWaves = SelectedWaves.Split(';');
				string WaveOrder = string.Empty;

				for (int nIndex = 0; nIndex < arrSelectedWaves.Length; nIndex++)
				{
					if (arrSelectedWaves[nIndex] == string.Empty)
						continue;

					if (arrWaves.ContainsKey(arrSelectedWaves[nIndex]))
					{
						if (WaveOrder != string.Empty)
							WaveOrder += ';';

						WaveOrder += arrWaves[arrSelectedWaves[nIndex]].ToString();
					}
				}
				return WaveOrder;
			}

			#region SyvonixVistaCtrl cache

			/// <summary>
			/// A cached control is returned only if Init on it now returns 0; a non-zero result or
			/// an exception means it is not reused.
			/// </summary>
			private DorreVan.Analyse GetSyvonixVistaCtrlFromCache(int SurveyId)
			{
				if (m_arrSyvonixVistaCtrl.ContainsKey(SurveyId))
				{
					DorreVan.Analyse SyvonixVistaCtrl = (DorreVan.Analyse)m_arrSyvonixVistaCtrl[SurveyId];

					try
					{
						short ret = SyvonixVistaCtrl.Init();
						if (ret == 0)
							return SyvonixVistaCtrl;
					}
					catch
					{
						return null;
					}
				}

				return null;
			}

			/// <summary>
			/// Same check, plus the stored signature must match the current settings according to
			/// CompareSignature.
			/// </summary>
			private DorreVan.Analyse GetSyvonixVistaCtrlFromCache()
			{
				DorreVan.Analyse SyvonixVistaCtrl = GetSyvonixVistaCtrlFromCache(m_MySurveySettings.SurveyId);
				if (SyvonixVistaCtrl == null)
					return null;

				string CurrentSignature = BuildSyvonixVistaCtrlSignature();
                string strSignature = string.Empty;

				if (m_arrSyvonixVistaCtrlSignature.ContainsKey(m_MySurveySettings.SurveyId))
					strSignature = m_arrSyvonixVistaCtrlSignature[m_MySurveySettings.SurveyId].ToString();
				
                if (!CompareSignature(CurrentSignature, strSignature))
					return null;

				return SyvonixVistaCtrl;
			}

			/// <summary>
			/// For language 1036, waves "3;4", no allowed waves and user 57 this gives
			/// 1036~3;4~~57.
			/// </summary>
			private string BuildSyvonixVistaCtrlSignature()
			{
				string Signature = m_MySurveySettings.LanguageId.ToString() + "~" +
					m_MySurveySettings.WaveIds + "~" + 
					m_MySurveySettings.AllowedWaveIds + "~" +
					m_MySurveySettings.UserId;

				return Signature;
			}

			/// <summary>
			/// Signatures match when equal, or when all parts match except the language while the
			/// first signature's language is 0. So 0~3~~57 accepts a control built with 1036~3~~57,
			/// but 1036~3~~57 does not accept 0~3~~57.
			/// </summary>
			private bool CompareSignature(string Signature1, string Signature2)
			{
				if (Signature1 == Signature2)
					return true;

				string[] StrSignatureElement1 = Signature1.Split('~');
				string[] StrSignatureElement2 = Signature2.Split('~');

				if (StrSignatureElement1.Length != StrSignatureElement2.Length) return false;

				for (int nElementIndex = 0; nElementIndex < StrSignatureElement1.Length; nElementIndex++)
				{
					if (nElementIndex == 0 && Converter.ToInt(StrSignatureElement1[nElementIndex]) == 0)
						continue;

					if (StrSignatureElement1[nElementIndex] != StrSignatureElement2[nElementIndex])
						return false;
				}

				return true;
			}
			#endregion
        }

        #endregion

        #region Session

        /// <summary>
        /// Cookie-based sessions. A session id is the Twofish encryption of a new GUID, a '|' and
        /// the user's authenticity token, using the configured EncryptionKey. The id is then
        /// stored, encrypted again, in a cookie named after the application. On a cache miss the
        /// session is rebuilt by decrypting the id and finding the user by that token.
        /// </summary>
        private sealed class SessionCookie
        {
			/// <summary>
			/// The id is accepted only if it decrypts to a user found by token; otherwise nothing
			/// is stored and an empty string is returned.
			/// </summary>
			public static string CreateSession(string SessionId)
			{
                User MyUser = GetUserFromSessionId(SessionId);
				if (MyUser == null)
					return string.Empty;

				return CreateSession(SessionId, MyUser);
			}

            /// <summary>
            /// Keeps the browser's existing session when its cached User compares equal to MyUser
            /// with ==; otherwise a new id is generated and written to the cookie.
            /// </summary>
            public static string CreateSession(User MyUser)
            {
                string SessionId = ReadCookie("SessionId");
                if (SessionId != string.Empty)
                {
                    SessionCacheItem session = GetSessionFromCache();
                    if (session != null && session.User == MyUser)
                        return SessionId;
                }
                SessionId = GenerateSessionIdKey(MyUser);

                return CreateSession(SessionId, MyUser);
            }

            /// <summary>
            /// Unlike cache mode, SryCook here is written through WriteCookie, so its name gets the
            /// application prefix and its value uses the configured EncryptionKey.
            /// </summary>
            public static void OpenSurvey(int SurveyId)
            {
                SessionCacheItem session = GetSessionFromCache();

                if (session == null)
                    return;

                session.Survey = SurveyFactory.GetSurvey(SurveyId);
                m_myCache.Add(session);

                WriteCookie("SryCook", session.Survey.Id.ToString());
            }

            /// <summary>
            /// Returns null when the request has no session cookie or the id no longer maps to a
            /// user; a missing cache entry is rebuilt first.
            /// </summary>
            public static SessionCacheItem GetSessionFromCache()
            {
                string SessionId = ReadCookie("SessionId");
                if (SessionId == string.Empty)
                    return null;

                if (!m_myCache.ContainsKey(SessionId))
                {
                    User MyUser = GetUserFromSessionId(SessionId);
                    if (MyUser == null)
                        return null;

                    CreateSession(SessionId, MyUser);
                }

                SessionCacheItem session = (SessionCacheItem)m_myCache[SessionId];
                if (session != null)
                    return session;

                return null;
            }

            public static int GetUserId()
            {
                SessionCacheItem session = GetSessionFromCache();

                return (session != null) ? session.User.Id : 0;
            }

            public static User GetUser()
            {
                SessionCacheItem session = GetSessionFromCache();

                if (session != null)
                    return session.User;

                return null;
            }

            public static TalraRel GetSurvey()
            {
                SessionCacheItem session = GetSessionFromCache();

                if (session != null)
                    return session.Survey;

                return null;
            }

            public static string GetTempDirectory()
            {
                SessionCacheItem session = GetSessionFromCache();

                if (session != null)
                    return session.TemporaryDirectory;

                return string.Empty;
            }

            /// <summary>
            /// The decrypted cookie value; empty when the cookie is missing.
            /// </summary>
            public static string GetSessionId()
            {
                string SessionId = ReadCookie("SessionId");
                if (SessionId != string.Empty)
                    return SessionId;

                return string.Empty;
            }

            /// <summary>
            /// Rebuilds the session if needed, then recreates its temp folder and info file and
            /// refreshes the client IP; nothing happens without a valid cookie.
            /// </summary>
            public static void RefreshSession()
            {
                string SessionId = ReadCookie("SessionId");
                if (SessionId == string.Empty)
                    return;

                if (!m_myCache.ContainsKey(SessionId))
                {
                    User MyUser = GetUserFromSessionId(SessionId);
                    if (MyUser == null)
                        return;

                    CreateSession(SessionId, MyUser);
                }

                SessionCacheItem session = (SessionCacheItem)m_myCache[SessionId];
                if (session == null)
                    return;

                session.VerifyTempDirectory();
            }
			
			/// <summary>
			/// New cookie sessions start without survey or portfolio, and the cookie is rewritten
			/// with the id.
			/// </summary>
			private static string CreateSession(string SessionId, User MyUser)
            {
                SessionCacheItem Session = new SessionCacheItem(SessionId, MyUser, null, NO_PORTFOLIO, ALL_PORTFOLIO_ITEM, string.Empty);

                // ApplicationCache.Add recomputes ExpirationDate from Timeout, so this six-hour
                // value is replaced when the item is added.
                Session.ExpirationDate = DateTime.Now.AddHours(6);
                m_myCache.Add(Session);

                WriteCookie("SessionId", SessionId);

                return SessionId;
            }
            
            /// <summary>
            /// The GUID is stripped of '|' so that the only '|' in the clear text is the separator
            /// GetUserFromSessionId splits on.
            /// </summary>
            private static string GenerateSessionIdKey(User MyUser)
            {
                CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);

                string UUID = Guid.NewGuid().ToString().Replace("|", string.Empty);
                string tempClear = UUID + "|" + MyUser.AuthenticityToken;

                string tempCrypted = cryptEngine.Encrypt(tempClear, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);

                return tempCrypted;
            }

            /// <summary>
            /// Null when decryption yields an empty string or no '|' separator; otherwise the
            /// second part is looked up as an authenticity token.
            /// </summary>
            private static User GetUserFromSessionId(string SessionId)
            {
                CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);

                string Param = cryptEngine.Decrypt(SessionId, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);

                if (Param == string.Empty)
                    return null;

                string[] aaParam = Param.Split('|');
                if (aaParam.Length < 2)
                    return null;

                return User.FindByAuthenticityToken(aaParam[1]);
            }

            /// <summary>
            /// Needs an active HTTP request. The cookie name is prefixed, the value encrypted, the
            /// lifetime set to two days and Secure set only on HTTPS requests; any cookie of that
            /// name already in the response is replaced.
            /// </summary>
            private static void WriteCookie(string CookieKey, string CookieValue)
            {
                HttpResponse response = HttpContext.Current.Response;
                HttpRequest request = HttpContext.Current.Request;
                CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);

                string FullCookieKey = GetCookieKey(CookieKey);
                string CryptedValue = cryptEngine.Encrypt(CookieValue, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);

                HttpCookie MyCookie = new HttpCookie(FullCookieKey, CryptedValue);
                MyCookie.Expires = DateTime.Now.AddDays(2);
                MyCookie.Secure = request.IsSecureConnection;

                response.Cookies.Remove(FullCookieKey);
                response.Cookies.Add(MyCookie);
            }

            /// <summary>
            /// Needs an active HTTP request; a missing cookie gives an empty string, otherwise the
            /// decrypted value is returned.
            /// </summary>
            private static string ReadCookie(string CookieKey)
            {
                string FullCookieKey = GetCookieKey(CookieKey);
                if (HttpContext.Current.Request.Cookies[FullCookieKey] == null)
                    return string.Empty;

                string CryptedCookie = HttpContext.Current.Request.Cookies[FullCookieKey].Value;
                CryptographyEngine cryptEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);

                string CookieValue = cryptEngine.Decrypt(CryptedCookie, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);

                return CookieValue;
            }

            /// <summary>
            /// For application MyApp and key SessionId this gives MyApp-SessionId, so several
            /// applications on one host keep separate cookies.
            /// </summary>
            private static string GetCookieKey(string Key)
            {
                return s_strApplicationName + "-" + Key;
            }
        }

        #endregion
    }
}
