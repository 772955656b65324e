using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;
using System.IO;
using System.Linq;
using System.Threading;

using System.Globalization;
using System.Collections.Generic;

using TelvoVik;

using VelreNix.Cryptography;

using MelveZo;

using VelsaTix.LorreLio;
using VelsaTix.WeldeTra;
using VelsaTix.DalnoVia;
using VelsaTix.TelneNo;

namespace VelsaTix.MelveZo 
{
    /// <summary>
    /// The AppContext class manages the context of the current session and application.
    /// </summary>
    /// <remarks>
    /// The AppContext is a static (it has only static methods) and sealed class.
    /// You can defines if the ASP.NET application is an SyvonixVista or Portfolio the first time you call the LoadDefaultContext.
    /// The context of the session can be initialized automatically by requested cookies, 
    /// it means if the cookies exist for the current session, it is not useful to call the 
    /// CreateSession method.
    /// When the session was created, the SessionId and the IPAddress was initialized. This informations 
    /// can be retrieved by the GetSessionId and GetIPAddress methods. The SessionId can be created from the 
    /// user ID or from a parameter of the current HttpContext.
    /// Because AppContext is basically used in pages, you can store an object to your current session 
    /// with the application cache by the AddInCache and GetFromCache methods. With the AddInCache method, 
    /// your object will automatically release in specific times or when the session reach the end, 
    /// because all objects in cache are attached to the session.
    /// Do not use the class if you're not in the SyvonixVista or Portfolio.
    /// The Survey informations are also available in the AppContext. You can use the OpenSurvey to defined which 
    /// survey you want to work with. The GetSurvey allows to retrieve the survey item available in the current 
    /// session. Like the user, the survey is in the current session.
    /// </remarks>
    public sealed class AppContext
    {
        /// <summary>
        /// Commands replicated on all the Syvonix Vista servers
        /// </summary> 
        private class AVSReplicableCommand : IAVSReplicableCommand, IExceptionnable
        {
            #region Internal Class Members 
            private AVSReplicableCommand.eCommand _command = eCommand.NoCommand;
            private int _serverId;
            private IServer _server;
            private int _surveyId;
            private TalraRel _survey;
            private DorreVan.SubPopulation _subPopulation;
            private DorreVan.CalculatedQuestion _calculatedQuestion;

            /// <summary>
            /// The type of command
            /// </summary>
            private enum eCommand
            {
                NoCommand = 0,
                ReloadSurvey = 1,
                ReloadAllSurveys = 2,
                ReloadUserInfos = 3,
                ReloadSubPopulation = 4,
                ReloadCalculatedQuestion = 5,
                LoadNewSurvey = 6,
                UnloadSurvey = 7,
                ReloadSurveyData = 8
            }
            #endregion

            #region Constructor
            /// <summary>
            /// Contructor 
            /// </summary>
            public AVSReplicableCommand()
            {
                _userId = GetUserId();
            }
            #endregion

            #region Properties 
            private readonly int _userId;
            #endregion 

            #region Public Methods

            /// <summary>
            /// Allow to load a new survey in the Syvonix Vista Control
            /// </summary>
            /// <param name="surveyId">ID Of Survey To Load</param>
            /// <param name="serverId">ID Of Server on which to Load</param>
            /// <remarks> 
            /// This method load a survey in the AVS Control
            /// </remarks>
            /// <returns>The result of the load 0 if success</returns>
            public bool LoadNewSurvey(int surveyId, int serverId)
            {
                if (surveyId == 0)
                {
                    LastException = new Exception("The id of survey was not defined");
                    return false;
                }
                if (serverId == 0)
                {
                    LastException = new Exception("The id of server was not defined");
                    return false;
                }

                _surveyId = surveyId;
                _serverId = serverId;
                _survey = null;
                _command = eCommand.LoadNewSurvey;

                DorreVan.IAnalyse avsCtrl = AppContext.GetGenericSyvonixVistaCtrl(ServerFactory.GetServer(_serverId), ref _server, true);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short result = avsCtrl.LoadNewSurvey(_surveyId);
                ExecuteCommand();
                if (result == 0)
                {
                    return true;
                }
                LastException = new Exception("Cannot load the new survey, the code error is " + result);
                return false;
            }

            /// <summary>
            /// Allow to Unload a survey in the Syvonix Vista Control
            /// </summary>
            /// <param name="surveyId">ID Of Survey To Load</param>
            /// <param name="serverId">ID Of Server on which to Load</param>
            /// <remarks> 
            /// This method load a survey in the AVS Control
            /// </remarks>
            /// <returns>The result of the load 0 if success</returns>
            public bool UnloadSurvey(int surveyId, int serverId)
            {
                if (surveyId == 0)
                {
                    LastException = new Exception("The id of survey was not defined");
                    return false;
                }
                if (serverId == 0)
                {
                    LastException = new Exception("The id of server was not defined");
                    return false;
                }

                _surveyId = surveyId;
                _serverId = serverId;
                _survey = null;
                _command = eCommand.UnloadSurvey;

                DorreVan.IAnalyse avsCtrl = AppContext.GetGenericSyvonixVistaCtrl(ServerFactory.GetServer(_serverId), ref _server, true);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short result = avsCtrl.UnloadSurvey(_surveyId);
                ExecuteCommand();
                if (result == 0)
                {
                    return true;
                }
                LastException = new Exception("Cannot unload the survey, the code error is " + result);
                return false;
            }

            /// <summary>
            /// Allow to reload the structure of the survey in the Syvonix Vista Control
            /// </summary>
            /// <param name="survey">The survey to reload</param>
            /// <remarks> 
            /// This method reload the structure of the survey in the AVS Control
            /// </remarks>
            /// <returns>The result of the reload 0 if success</returns>
            public bool ReloadSurvey(TalraRel survey)
            {
                if (survey == null)
                {
                    LastException = new Exception("The survey was not defined");
                    return false;
                }

                _survey = survey;
                _command = eCommand.ReloadSurvey;

                DorreVan.IAnalyse avsCtrl = AppContext.GetSyvonixVistaCtrl(_survey.Id, ref _server);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short result = avsCtrl.ReloadCurrentSurvey();
                ExecuteCommand();
                if (result == 0)
                {
                    return true;
                }
                LastException = new Exception("Cannot reload the survey, the code error is " + result);
                return false;
            }

            /// <summary>
            /// Allow to reload the structure of the survey in the Syvonix Vista Control
            /// </summary>
            /// <param name="survey">The survey to reload</param>
            /// <remarks> 
            /// This method reload the data of the current survey in the AVS Control
            /// </remarks>
            /// <returns>The result of the reload 0 if success</returns>
            public bool ReloadSurveyData(TalraRel survey)
            {
                if (survey == null)
                {
                    LastException = new Exception("The survey was not defined");
                    return false;
                }

                _survey = survey;
                _command = eCommand.ReloadSurveyData;

                DorreVan.IAnalyse avsCtrl = AppContext.GetSyvonixVistaCtrl(_survey.Id, ref _server);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short result = avsCtrl.ReloadSurveyData(_survey.Id);
                ExecuteCommand();
                if (result == 0)
                {
                    return true;
                }
                LastException = new Exception("Cannot reload the survey data, the code error is " + result);
                return false;
            }

            /// <summary>
            /// Allow to reload all surveys structures of the portfolio in the Syvonix Vista Control
            /// </summary>
            /// <remarks> 
            /// This method reload all structures surveys of the portfolio in the AVS Control
            /// </remarks>
            /// <returns>The result of the reload 0 if success</returns>
            public bool ReloadAllSurveys()
            {
                _survey = null;
                _command = eCommand.ReloadAllSurveys;

                DorreVan.IAnalyse avsCtrl = AppContext.GetGenericSyvonixVistaCtrl(ServerFactory.GetCurrentServer(), ref _server, true);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short result = avsCtrl.ReloadAllSurveys();
                ExecuteCommand();
                if (result == 0)
                {
                    return true;
                }
                LastException = new Exception("Cannot reload the surveys, the code error is " + result);
                return false;
            }

            /// <summary>
            /// Allow to reload the user permissions in the Syvonix Vista Control
            /// </summary>
            /// <remarks> 
            /// This method reload user permissions in the AVS Control
            /// </remarks>
            /// <returns>The result of the reload 0 if success</returns>
            public bool ReloadUserInfos()
            {
                _survey = null;
                _command = eCommand.ReloadUserInfos;

                DorreVan.IAnalyse avsCtrl = AppContext.GetGenericSyvonixVistaCtrl(ServerFactory.GetCurrentServer(), ref _server, true);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return false;
                }

                short result = avsCtrl.ReloadUserInformation();
                ExecuteCommand();
                if (result == 0)
                {
                    return true;
                }
                LastException = new Exception("Cannot reload the survey, the code error is " + result);
                return false;
            }

            /// <summary>
            /// Allow to reload subpopulation in the Syvonix Vista Control
            /// </summary>
            /// <param name="survey">The survey to reload</param>
            /// <param name="avsSubPop">The subpopulation to reload</param>
            /// <remarks> 
            /// This method reload subpopulation in the AVS Control
            /// </remarks>
            /// <returns>The result of the reload 0 if success</returns>
            public int ReloadSubPopulation(TalraRel survey, DorreVan.SubPopulation avsSubPop)
            {
                if (survey == null)
                {
                    LastException = new Exception("The survey was not defined");
                    return -1;
                }

                _survey = survey;
                _command = eCommand.ReloadSubPopulation;
                _subPopulation = avsSubPop;

                DorreVan.IAnalyse avsCtrl = AppContext.GetSyvonixVistaCtrl(_survey.Id, ref _server);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return -2;
                }

                int result = avsCtrl.ReloadSubPopulation(_survey.Id, _subPopulation);
                ExecuteCommand();
                if (result != 0)
                {
                    LastException = new Exception("Cannot reload the sub-population, the code error is " + result);
                }
                return result;
            }

            /// <summary>
            /// Allow to reload a calculated question in the Syvonix Vista Control
            /// </summary>
            /// <param name="survey">The survey to reload</param>
            /// <param name="avsCalculatedQuestion">The calculated question to reload</param>
            /// <remarks> 
            /// This method reload calculated question in the AVS Control
            /// </remarks>
            /// <returns>The result of the reload 0 if success</returns>
            public int ReloadCalculatedQuestion(TalraRel survey, DorreVan.CalculatedQuestion avsCalculatedQuestion)
            {
                if (survey == null)
                {
                    LastException = new Exception("The survey was not defined");
                    return -1;
                }

                _survey = survey;
                _command = eCommand.ReloadCalculatedQuestion;
                _calculatedQuestion = avsCalculatedQuestion;

                DorreVan.IAnalyse avsCtrl = AppContext.GetSyvonixVistaCtrl(_survey.Id, ref _server);
                if (avsCtrl == null)
                {
                    LastException = new Exception("Cannot initialize the control");
                    return -2;
                }

                short result = avsCtrl.ReloadCalculatedQuestion(_survey.Id, _calculatedQuestion);
                ExecuteCommand();
                if (result != 0)
                {
                    LastException = new Exception("Cannot reload the calculated question, the code error is " + result);
                }
                return result;
            }
            #endregion 

            #region IExceptionable 
            /// <summary>
            /// Allow to have the last exception catched 
            /// </summary> 
            public Exception LastException { get; private set; }
            #endregion 

            #region Private Methods
            /// <summary>
            /// Call the method to execute commands asynchronously for all mirroring 
            /// servers of the "server" object. 
            /// </summary>
            private void ExecuteCommand()
            {
                ThreadStart myMethod = new ThreadStart(ExecuteCommandAsynch);
                Thread trdWorker = new Thread(myMethod);
                trdWorker.Start();
            }

            /// <summary>
            /// Execute commands asynchronously for all mirroring servers of the 
            /// "server" object. 
            /// </summary>
            private void ExecuteCommandAsynch()
            {
                if (_server == null)
                {
                    return;
                }
                // A survey is loaded or unloaded on the mirrors of its server only, not on every server.
                IServerCollection myServerCollection = (_survey == null && _command != eCommand.LoadNewSurvey && _command != eCommand.UnloadSurvey) 
                    ? ServerFactory.GetServerCollection() 
                    : _server.GetMirroringServers();
                IEnumerator<IServer> myServerCollectionEnum = myServerCollection.GetEnumerator();
                Hashtable registeredServers = new Hashtable();
                while (myServerCollectionEnum.MoveNext())
                {
                    if (myServerCollectionEnum.Current.SyvonixVistaServer.LoadingMode == eLoadingMode.NoLoad)
                    {
                        continue;
                    }
                    string registeredKey = myServerCollectionEnum.Current.IPAddress + ":" + myServerCollectionEnum.Current.SyvonixVistaServer.Port;
                    if (registeredServers.ContainsKey(registeredKey))
                    {
                        continue;
                    }
                    DorreVan.Analyse avsCtrl;
                    if (_survey != null)
                    {
                        avsCtrl = GetSyvonixVistaCtrlFromServer(_userId, _survey, myServerCollectionEnum.Current);
                    }
                    else 
                    {
                        IServer server = null;
                        avsCtrl = AppContext.GetGenericSyvonixVistaCtrl(myServerCollectionEnum.Current, ref server, false);
                    }
                    if (avsCtrl == null)
                    {
                        continue;
                    }
                    switch (_command)
                    {
                        case eCommand.NoCommand:
                            continue;
                        case eCommand.ReloadSurvey:
                            avsCtrl.ReloadCurrentSurvey();
                            break;
                        case eCommand.LoadNewSurvey:
                             avsCtrl.LoadNewSurvey(_surveyId);
                            break;
                        case eCommand.UnloadSurvey:
                            avsCtrl.UnloadSurvey(_surveyId);
                            break;
                        case eCommand.ReloadAllSurveys:
                            avsCtrl.ReloadAllSurveys();
                            break;
                        case eCommand.ReloadSurveyData:
                            if (_survey != null)
                            {
                                avsCtrl.ReloadSurveyData(_survey.Id);
                            }
                            break;
                        case eCommand.ReloadUserInfos:
                            avsCtrl.ReloadUserInformation();
                            break;
                        case eCommand.ReloadSubPopulation:
                            if (_survey != null)
                            {
                                avsCtrl.ReloadSubPopulation(_survey.Id, _subPopulation);
                            }
                            break;
                        case eCommand.ReloadCalculatedQuestion:
                            if (_survey != null)
                            {
                                avsCtrl.ReloadCalculatedQuestion(_survey.Id, _calculatedQuestion);
                            }
                            break;
                        default:
                            break;
                    }
                    registeredServers.Add(registeredKey, true);
                }
            }
            #endregion
        }

        
#region Class Members 

        /// <summary>
        /// The Application name (set in the LoadDefaultContext)
        /// </summary>
        private static string s_strApplicationName = string.Empty;
        /// <summary>
        /// The Application path (defined automatically)
        /// </summary>
        private static string s_strApplicationPath = string.Empty;
        /// <summary>
        /// The Application date (defined automatically)
        /// </summary>
        private static DateTime s_dtApplicationDate = DateTime.FromOADate(0);
        /// <summary>
        /// The Application version (defined automatically)
        /// </summary>
        private static Version s_myApplicationVersion = null;
        /// <summary>
        /// Is it an Syvonix Vista application 
        /// </summary>
        private static bool s_isSyvonixVista = false;

        /// <summary>
        /// Is the session use the cookie 
        /// </summary>
        private static bool s_isUseCookie = false;
 
        /// <summary>
        /// The encryption key for the portfolio query string
        /// </summary> 
        private const string ENCRYPTION_KEY_PORTFOLIO = "PORTFOLIO_ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// The parameter of the portfolio in the query string
        /// </summary> 
        public const string PARAMETER_PORTFOLIO = "p";
        /// <summary>
        /// The parameter of the portfolio item in the query string
        /// </summary> 
        public const string PARAMETER_PORTFOLIO_ITEM = "pC";
        /// <summary>
        /// The value that means no portfolio
        /// </summary> 
        private const int NO_PORTFOLIO = 0;
        /// <summary>
        /// The value for parameter of the portfolio item in the query string that means all elements of the portfolio
        /// </summary> 
        private const int ALL_PORTFOLIO_ITEM = 0;
        ///<summary>
        ///The key of the portfolio id in the session informations file
        ///</summary>
        private const string PORTFOLIO_ID = "portFolioId";
        ///<summary>session informations file </summary>
        public const string SESSION_INFO_FILENAME = "SessionInfos.xml";
        ///<summary>root node of the session informations file </summary>
        public const string SESSION_INFO_XML_MAIN = "main";
        ///<summary>The root path to the temporary files</summary>
        public const string ROOT_TEMPORARY_PATH = "{0}UserResources\\TemporaryFiles\\";
        ///<summary>The session parameter (Hidden block) </summary>
        public const string SESSION_PARAMETER = "s";
        ///<summary>The SSO parameter </summary>
        public const string SSO_PARAMETER = "sso";
        ///<summary>The fast entry parameter </summary>
        public const string FAST_ENTRY_PARAMETER = "f";
        ///<summary>The survey parameter </summary>
        public const string SURVEY_PARAMETER = "sry";
        /// <summary>The Browser parameter in the query string</summary>
        public const string BROWSER_PARAMETER = "b";

        /// <summary>The session cookie </summary>
        public const string USE_COOKIE_SESSION = "sessionCookie";

        /// <summary>
        /// -100
        /// </summary>
        private const int AVS_ERR_SOCKET_NOT_READY = -100;

        /// <summary>
        /// -1035
        /// </summary>
        private const int AVS_ERR_SURVEY_NOT_READY = -1035;

        private static ArrayList s_arrTranslationKey = null;
        private const string PREFIX_KEY_TRANSLATION = "transl";

        private static ICache s_myCache;
#endregion

#region Session Cookie

        /// <summary>
        /// The session manage.
        /// </summary>
        /// <remarks>
        /// You must use this class if the session is used with the cookies
        /// </remarks>
        private sealed class SessionCookie
        {
            /// <summary> 
            /// Create a session with the session id key
            /// </summary> 
            public static string CreateSession(string sessionId)
            {
                User existingUser = GetUserFromSessionId(sessionId);
                if (existingUser != null)
                {
                    return CreateSession(sessionId, existingUser);
                }
                return String.Empty;
            }

            /// <summary> 
            /// Create a session with user ID.
            /// </summary>
            /// <returns>
            /// Returns the SessionId, if an error append the string is empty.
            /// </returns>
            /// <param name="myUser">User need to create session.</param>
            /// <remarks>
            /// Only if the cookie not created will the session create a new SessionId for the new user. 
            /// If the cookie is already create, the session will exist automatically without call this method.
            /// </remarks>
            public static string CreateSession(User myUser)
            {
                // Read OLD cookie 
                string sessionId = ReadCookie("SessionId");
                if (sessionId != string.Empty)
                {
                    // Verify if the user is mine
                    SessionCacheItem mySession = GetSessionFromCache();
                    if (mySession != null)
                    {
                        if (mySession.User == myUser)
                        {
                            return sessionId;
                        }
                    }
                }
                // Generate NEW session Id
                sessionId = GenerateSessionIdKey(myUser);

                return CreateSession(sessionId, myUser);
            }

            /// <summary> 
            /// Remove the current session and write the old cookie.
            /// </summary>
            /// <remarks> 
            /// When you call this method the all session informations was deleted from the Syvonix Cache.
            /// </remarks>
            public static void RemoveSession()
            {
                HttpResponse myResponse = HttpContext.Current.Response;
                HttpRequest myRequest = HttpContext.Current.Request;
                string cookieKey = GetCookieKey("SessionId");

                HttpCookie myCookie = new HttpCookie(cookieKey);
                myCookie.Expires = DateTime.Now.AddDays(-1);
                myCookie.Secure = myRequest.IsSecureConnection;
                myResponse.Cookies.Add(myCookie);
            }

            /// <summary> 
            /// This method affects and writes the survey id.
            /// </summary>
            /// <param name="SurveyId">ID of the current survey</param>
            public static void OpenSurvey(int SurveyId)
            {
                SessionCacheItem mySession = GetSessionFromCache();
                if (mySession == null)
                {
                    return;
                }
                mySession.Survey = SurveyFactory.GetSurvey(SurveyId);
                s_myCache.Add(mySession);

                WriteCookie("SryCook", mySession.Survey.Id.ToString());
            }

            /// <summary> 
            /// Returns the user if the session exists otherwise returns nothing.
            /// </summary>
            public static SessionCacheItem GetSessionFromCache()
            {
                string sessionId = ReadCookie("SessionId");
                if (sessionId == string.Empty)
                {
                    return null;
                }
                // not in the cache
                if (!s_myCache.ContainsKey(sessionId))
                {
                    User existingUser = GetUserFromSessionId(sessionId);
                    if (existingUser == null)
                    {
                        return null;
                    }
                    CreateSession(sessionId, existingUser);
                }

                SessionCacheItem mySession = (SessionCacheItem)s_myCache[sessionId];
                if (mySession != null)
                {
                    return mySession;
                }
                return null;
            }

            /// <summary> 
            /// Returns the ID of the current user.
            /// </summary>
            /// <returns>
            /// Returns the ID. If an error append then the returned value is 0.
            /// </returns>
            public static int GetUserId()
            {
                SessionCacheItem mySession = GetSessionFromCache();
                if (mySession == null)
                {
                    return 0;
                }
                return mySession.User.Id;
            }

            /// <summary> 
            /// Returns the user's instance associated to the current session.
            /// </summary>
            /// <returns>
            /// If an error append then the returned value is nothing.
            /// </returns>
            public static User GetUser()
            {
                SessionCacheItem mySession = GetSessionFromCache();
                if (mySession == null)
                {
                    return null;
                }
                return mySession.User;
            }

            /// <summary> 
            /// Returns the survey's instance associated to the current session.
            /// </summary>
            /// <returns>
            /// If an error append then the returned value is nothing.
            /// </returns>
            public static TalraRel GetSurvey()
            {
                SessionCacheItem mySession = GetSessionFromCache();
                if (mySession == null)
                {
                    return null;
                }
                return mySession.Survey;
            }

            /// <summary> 
            /// Returns the temporary directory associated to the current session.
            /// </summary>
            /// <returns>
            /// If an error append then the returned value is string empty.
            /// </returns>
            public static string GetTempDirectory()
            {
                SessionCacheItem mySession = GetSessionFromCache();
                if (mySession == null)
                {
                    return string.Empty;
                }
                return mySession.TemporaryDirectory;
            }

            /// <summary> 
            /// Returns the current SessionId.
            /// </summary>
            /// <returns> 
            /// If an error append then the returned value is string empty.
            /// </returns>
            public static string GetSessionId()
            {
                string sessionId = ReadCookie("SessionId");
                if (sessionId != string.Empty)
                {
                    return sessionId;
                }
                return string.Empty;
            }

            /// <summary> 
            /// Refresh a session.
            /// </summary>
            /// <remarks> 
            /// This method refresh the approximative date of activity.
            /// </remarks>
            public static void RefreshSession()
            {
                string sessionId = ReadCookie("SessionId");
                if (sessionId == string.Empty)
                {
                    return;
                }
                // not in the cache
                if (!s_myCache.ContainsKey(sessionId))
                {
                    User existingUser = GetUserFromSessionId(sessionId);
                    if (existingUser == null)
                    {
                        return;
                    }
                    CreateSession(sessionId, existingUser);
                }

                SessionCacheItem mySession = (SessionCacheItem)s_myCache[sessionId];
                if (mySession == null)
                {
                    return;
                }

                mySession.VerifyTempDirectory();
            }

            //####################################################################################
            //####################################################################################
            //####################################################################################

            /// <summary> 
            /// Create a session with user ID.
            /// </summary>
            /// <returns>
            /// Returns the SessionId, if an error append the string is empty.
            /// </returns>
            /// <param name="myUser">User need to create session.</param>
            /// <remarks>
            /// Only if the cookie not created will the session create a new SessionId for the new user. 
            /// If the cookie is already create, the session will exist automatically without call this method.
            /// </remarks>
            private static string CreateSession(string sessionId, User myUser)
            {
                // Keep the Session Alive for 6 hours
                SessionCacheItem mySession = new SessionCacheItem(sessionId, myUser, null, 0, 0, string.Empty);
                mySession.ExpirationDate = DateTime.Now.AddHours(6);
                s_myCache.Add(mySession);

                WriteCookie("SessionId", sessionId);
                return sessionId;
            }

        private static string GenerateSessionIdKey(User myUser)
        {
            CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
            string dataToEncrypt = Guid.NewGuid().ToString().Replace("|", string.Empty) + "|" + myUser.AuthenticityToken;
            return mng.Encrypt(dataToEncrypt, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);
        }

            private static User GetUserFromSessionId(string sessionId)
            {
                CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
                string dataDecrypted = mng.Decrypt(sessionId, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);
                if (dataDecrypted == string.Empty)
                {
                    return null;
                }
                string[] vAry = dataDecrypted.Split('|');
                if (vAry.Length >= 2)
                {
                    return User.FindByAuthenticityToken(vAry[1]);
                }
                return null;
            }

            /// <summary> 
            /// Write an encrypted cookie.
            /// </summary>
            private static void WriteCookie(string cookieKey, string cookieValue)
            {
                HttpResponse myResponse = HttpContext.Current.Response;
                HttpRequest myRequest = HttpContext.Current.Request;
                CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);

                string vCookieKey = GetCookieKey(cookieKey);
                string vCookieValue = mng.Encrypt(cookieValue, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);
                HttpCookie cook = new HttpCookie(vCookieKey, vCookieValue);
                cook.Expires = DateTime.Now.AddDays(2);
                cook.Secure = myRequest.IsSecureConnection;
                myResponse.Cookies.Remove(vCookieKey);
                myResponse.Cookies.Add(cook);
            }
            
            /// <summary> 
            /// Read and decrypt a cookie.
            /// </summary>
            private static string ReadCookie(string cookieKey)
            {
                string vCookieKey = GetCookieKey(cookieKey);
                if (HttpContext.Current.Request.Cookies[vCookieKey]!= null)
                {
                    string vCookieValue = HttpContext.Current.Request.Cookies[vCookieKey].Value;
                    CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
                    string value = mng.Decrypt(vCookieValue, AppSettings.GetInstance()[AppSettings.eKey.EncryptionKey]);
                    return value;
                }
                return string.Empty;
            }
            
            private static string GetCookieKey(string key)
            {
                return AppContext.s_strApplicationName + "-" + key;
            }
        }

#endregion

#region Shared Members

        /// <summary>
        /// Returns a command replicated on all the Syvonix Vista servers.
        /// </summary>
        [CLSCompliant(false)]
        public static IAVSReplicableCommand GetAVSReplicableCommand()
        {
            return new AVSReplicableCommand();
        }

        /// <summary>
        /// Prepare the application context of Syvonix.
        /// </summary>
        /// <param name="ApplicationName">The application name</param>
        /// <param name="IsSyvonixVista">Determine if it's an Syvonix Vista app</param>
        /// <remarks>
        /// When the method will be called the AppContext is loaded and available for all other method.
        /// </remarks>
        public static void LoadDefaultContext(string ApplicationName, bool IsSyvonixVista)
        {
            s_strApplicationName = ApplicationName;
            s_strApplicationPath = GetApplicationPathByReflection();
            AppContext.InitVelsaTixInfos();

            s_myCache = AppContext.ApplicationCache.GetInstance();
            s_isSyvonixVista = IsSyvonixVista;
        }

        /// <summary>
        /// Prepare the application context of Syvonix.
        /// </summary>
        /// <param name="ApplicationName">The application name</param>
        /// <remarks>
        /// The application is by default Syvonix any non specific application (not an Syvonix Vista app).
        /// </remarks>
        /// <example>
        /// <code>
        /// Sub Page_Load
        ///     load the context for syvonix vista client
        ///     AppContext.LoadDefaultContext("SyvonixVistaClient")
        /// End Sub
        /// </code> 
        /// <code>
        /// Public Sub Application_Start
        ///     load the context for syvonix vista server
        ///     AppContext.LoadDefaultContext("SyvonixVistaServer", True)
        /// End Sub
        /// </code>
        /// </example>
        public static void LoadDefaultContext(string ApplicationName)
        {
            AppContext.LoadDefaultContext(ApplicationName, false);
        }

        /// <summary>
        /// Permits to enable the session use to cookies.
        /// </summary>
        /// <remarks>
        /// The session can use cookies to store all required informations about survey, user etc.
        /// The session based on cookies is very useful in the Web farm, it avoid to use the session memory (server side).
        /// </remarks>
        public static void EnableCookieSession()
        {
            s_isUseCookie = true;
        }

        /// <summary>
        /// Returns the application name.
        /// </summary>
        public static string ApplicationName
        {
            get { return s_strApplicationName; }
        }

        /// <summary>
        /// Returns the application path.
        /// </summary>
        public static string ApplicationPath
        {
            get { return s_strApplicationPath; }
        }

        private static string GetApplicationPathByReflection()
        {
            string strModName = string.Empty;
            FileInfo vFi;
            try
            {
                strModName = Assembly.GetEntryAssembly().GetModules()[0].FullyQualifiedName;
                vFi = new FileInfo(strModName);
                return vFi.Directory.FullName;
            }
            catch
            {
                HttpContext myHttpContext = HttpContext.Current;
                if (myHttpContext == null)
                {
                    return string.Empty;
                }
                return myHttpContext.Request.PhysicalApplicationPath;
            }
        }

        /// <summary> 
        /// Initializes some informations about this DLL.
        /// </summary> 
        /// <remarks>
        /// Initializes the version and the date
        /// </remarks>
        private static void InitVelsaTixInfos()
        {
            Assembly vAss = Assembly.GetExecutingAssembly();
            s_myApplicationVersion = vAss.GetName().Version;
            string strModName = vAss.GetModules()[0].FullyQualifiedName;
            s_dtApplicationDate = File.GetLastWriteTime(strModName);
        }

        /// <summary>
        /// Returns the application version.
        /// </summary>
        public static Version ApplicationVersion
        {
            get{ return s_myApplicationVersion; }
        }

        /// <summary>
        /// Returns the application date.
        /// </summary>
        public static DateTime ApplicationDate
        {
            get { return s_dtApplicationDate; }
        }

        /// <summary>
        /// Determines if the appcontext is used with syvonix vista.
        /// </summary>
        public static bool IsSyvonixVista
        {
            get { return s_isSyvonixVista; }
        }

        /// <summary>
        /// Create a session with user object.
        /// </summary>
        /// <returns>
        /// Returns the SessionId, if an error append the string is empty.
        /// </returns>
        /// <param name="myUser">User need to create session.</param>
        /// <remarks>
        /// Only if the cookie not created will the session create a new SessionId for the new user. 
        /// If the cookie is already create, the session will exist automatically without call this method.
        /// </remarks>
        public static string CreateSession(User myUser)
        {
            if (s_isUseCookie)
            {
                return AppContext.SessionCookie.CreateSession(myUser);
            }
            return string.Empty;
        }
        /// <summary> 
        /// Create a session with session id key.
        /// </summary>
        /// <returns>
        /// Returns the SessionId, if an error append the string is empty.
        /// </returns>
        /// <param name="sessionId">Id of session with encrypted value.</param>
        /// <remarks>
        /// Only if the cookie not created will the session create a new SessionId for the new user. 
        /// If the cookie is already create, the session will exist automatically without call this method.
        /// </remarks>
        public static string CreateSession(string sessionId)
        {
            if (s_isUseCookie)
            {
                return AppContext.SessionCookie.CreateSession(sessionId);
            }
            return string.Empty;
        }

        /// <summary> 
        /// Create a session with user object and survey object.
        /// </summary>
        /// <param name="sessionId">ID of the session</param>
        /// <param name="myUser">User need to create session</param>
        /// <param name="survey">OPTIONAL - Survey resource object</param>
        /// <remarks>
        /// Only if the cookie not created will the session create a new SessionId for the new user. 
        /// If the cookie is already create, the session will exist automatically without call this method.
        /// This method allow to create a session with user AND survey 
        /// If you create a session with survey the current session is ready. 
        /// In this case no others calls in the page are required to opening the survey.
        /// </remarks>
        /// <example>
        /// <code>
        /// Private Sub Page_Load(ByVal sender As System.Object, ByVal e As System.EventArgs) Handles MyBase.Load
        ///     ' Load the default context
        ///     AppContext.LoadDefaultContext("MyApplication")
        ///     ' Create the session
        ///     AppContext.CreateSession(SessionId, myUser, mySurveyResource)
        /// End Sub
        /// </code>
        /// </example>
        public static void CreateSession(string sessionId, User myUser, TalraRel survey)
        {
            // No Session Needed for cookies
            if (s_isUseCookie)
            {
                AppContext.SessionCookie.CreateSession(myUser);
                return;
            }

            CreateSession(sessionId, myUser, survey, NO_PORTFOLIO, ALL_PORTFOLIO_ITEM, string.Empty);
        }

        private static void CreateSession(string sessionId, User myUser, TalraRel survey, int PortfolioId, int PortfolioItemId, string PortfolioItemKey)
        {
            ICacheable mySession = new SessionCacheItem(sessionId, myUser, survey, PortfolioId, PortfolioItemId, PortfolioItemKey);
            s_myCache.Add(mySession);
        }

        private static SessionCacheItem GetSessionFromCache()
        {
            if (s_isUseCookie)
            {
                return SessionCookie.GetSessionFromCache();
            }

            string sessionId = GetSessionId();

            if (s_myCache.ContainsKey(sessionId))
            {
                SessionCacheItem mySession = (SessionCacheItem)s_myCache[sessionId];
                if (mySession != null)
                {
                    return mySession;
                }
            }

            RefreshEmptySession(sessionId);

            if (s_myCache.ContainsKey(sessionId))
            {
                SessionCacheItem mySession = (SessionCacheItem)s_myCache[sessionId];
                return mySession;
            }

            return null;
        }

        /// <summary> 
        /// Refresh a session.
        /// </summary>
        /// <remarks> 
        /// This method refresh the approximative date of activity.
        /// </remarks>
        public static void RefreshSession()
        {
            if (s_isUseCookie)
            {
                SessionCookie.RefreshSession();
                return;
            }

            string sessionId = GetSessionId();
            RefreshEmptySession(sessionId);
        }

        private static void RefreshEmptySession(string sessionId)
        {
            User existingUser = null;
            TalraRel survey = null;

            if (s_isSyvonixVista == false)
            {
                existingUser = new User(1);
            }
            else
            {
                int iUserId = GetUserIdFromCookie();
                if (iUserId == 0)
                {
                    return;
                }
                existingUser = new User(iUserId);
                int surveyId = GetSurveyIdFromCookie();
                if (surveyId != 0)
                {
                    survey = SurveyFactory.GetSurvey(surveyId, false);
                }
            }
            AppContext.CreateSession(sessionId, existingUser, survey);
        }

        /// <summary>
        /// Remove the session context.
        /// </summary>
        /// <remarks>
        /// This method remove the session context In IIS, the session device is completely remove 
        /// and the cookie is rebuilt to specifics initial values.
        /// </remarks>
        public static void RemoveSession()
        {
            string sessionId = GetSessionId();
            if (sessionId != string.Empty)
            {
                s_myCache.Remove(sessionId);
            }
            if (s_isUseCookie)
            {
                SessionCookie.RemoveSession();
            }
        }

        /// <summary>
        /// Restore the session in the context when the user is disconnected 
        /// </summary>
        /// <param name="sessionId">the session id</param>
        /// <returns>
        /// true if the restore succeed
        /// </returns>
        public static bool RestoreSession(string sessionId)
        {
            string sId = FileIO.CleanFileName(sessionId, true);

            AppSettings mySettings = AppSettings.GetInstance();
            string strSessionId = string.Format(ROOT_TEMPORARY_PATH, mySettings[AppSettings.eKey.PathSyvonixVista]);
            string dirSession = strSessionId + sId;

            if (System.IO.Directory.Exists(dirSession + "\\") == true && System.IO.File.Exists(dirSession + ".zip") == false)
            {
                // If we touch here the session is already up-to-date and cleaned
                return true;
            }
            if (System.IO.File.Exists(dirSession + ".zip") == false)
            {
                return false;
            }

            global::MelveZo.Zipper obj = new global::MelveZo.Zipper(dirSession + ".zip");
            // unzip 
            bool retVal = obj.UnZip(strSessionId);
            if (retVal == false)
            {
                return false;
            }
            // delete the zip 
            try
            {
                System.IO.File.Delete(dirSession + ".zip");
            }
            catch { }
           
            return System.IO.Directory.Exists(dirSession + "\\");
        }   
        
        /// <summary> 
        /// Returns the current SessionId.
        /// </summary>
        /// <returns> 
        /// If an error append then the returned value is string empty.
        /// </returns>
        public static string GetSessionId()
        {
            if (s_isUseCookie)
            {
                return SessionCookie.GetSessionId();
            }

            string sSessionId = string.Empty;
            if (s_isSyvonixVista == false || HttpContext.Current == null)
            {
                return s_strApplicationName;
            }
            sSessionId = AppContext.GetPorfolioSessionId();
            if (sSessionId != string.Empty)
            {
                return sSessionId;
            }
            if (HttpContext.Current.Request.Cookies["SessionId"] == null)
            {
                return string.Empty;
            }
            return HttpContext.Current.Request.Cookies["SessionId"].Value;
        }

        /// <summary> 
        /// Returns the current SessionId.
        /// </summary>
        /// <returns> 
        /// If an error append then the returned value is string empty.
        /// </returns>
        /// <remarks>
        /// Test the query string, if his portfolio is defined etc, read session 
        /// </remarks>
        private static string GetPorfolioSessionId()
        {
            if (HttpContext.Current == null) { return string.Empty; }

            string portfolioQueryString = HttpContext.Current.Request.Params[PARAMETER_PORTFOLIO];

            if (string.IsNullOrEmpty(portfolioQueryString))
            {
                return string.Empty;
            }

            string sessionId = HttpUtility.UrlEncode(portfolioQueryString);
            string portfolioItemQueryString = HttpContext.Current.Request.Params[PARAMETER_PORTFOLIO_ITEM];
            if (portfolioItemQueryString == null)
            {
                portfolioItemQueryString = string.Empty;
            }

            if (s_myCache.ContainsKey(sessionId))
            {
                SessionCacheItem mySession = (SessionCacheItem)s_myCache[sessionId];
                if (mySession.PortfolioItemKey == portfolioItemQueryString)
                {
                    return sessionId;
                }
            }

            CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            string portfolioValue = mng.Decrypt(portfolioQueryString, ENCRYPTION_KEY_PORTFOLIO);

            if (string.IsNullOrEmpty(portfolioValue))
            {
                return string.Empty;
            }
            if (MathUsefull.IsNumber(portfolioValue) == false)
            {
                return string.Empty;
            }

            int portfolioItemId = 0;
            if (portfolioItemQueryString != string.Empty)
            {
                string portfolioItemValue = mng.Decrypt(portfolioItemQueryString, ENCRYPTION_KEY_PORTFOLIO);
                if (portfolioItemValue == string.Empty)
                {
                    return string.Empty;
                }
                if (MathUsefull.IsNumber(portfolioItemValue) == false)
                {
                    return string.Empty;
                }
                portfolioItemId = global::MelveZo.Converter.ToInt(portfolioItemValue);
            }

            string querySQL;

            if (portfolioItemId == 0)
            {
                querySQL = 
                    "SELECT AV_Folders.* FROM (AV_Folders INNER JOIN AV_Users " +
                    "ON AV_Folders.UserId = AV_Users.UserId) INNER JOIN AV_Surveys " +
                    "ON AV_Folders.SurveyId = AV_Surveys.SurveyId WHERE " +
                    "AV_Folders.FolderId=" + global::MelveZo.Converter.ToInt(portfolioValue) + 
                    " AND AV_Surveys.isDeleted=0 AND AV_Users.IsDisabled=0 AND AV_Users.isDeleted=0;";
            }
            else
            {
                querySQL = 
                    "SELECT AV_Folders.* FROM ((AV_Folders INNER JOIN AV_FolderContent " +
                    "ON AV_Folders.FolderId = AV_FolderContent.FolderId) INNER JOIN AV_Users " +
                    "ON AV_Folders.UserId = AV_Users.UserId) INNER JOIN AV_Surveys " +
                    "ON AV_Folders.SurveyId = AV_Surveys.SurveyId WHERE AV_Folders.FolderId=" + global::MelveZo.Converter.ToInt(portfolioValue) + 
                    " AND AV_FolderContent.FolderContentId=" + portfolioItemId + 
                    " AND AV_Surveys.isDeleted=0 AND AV_Users.IsDisabled=0 AND AV_Users.isDeleted=0;";
            }

            Query myQ = QueryFactory.GetQuery();
            IDataReader dtRead = myQ.GetReader(querySQL);
            int userId = 0;
            int surveyId = 0;
            if (dtRead.Read())
            {
                userId = ((System.Int32)dtRead["UserId"]);
                surveyId = ((System.Int32)dtRead["SurveyId"]);
            }

            dtRead.Close();

            if (userId == 0)
            {
                return string.Empty;
            }

            int nPortfolioId = global::MelveZo.Converter.ToInt(portfolioValue);

            TalraRel survey = null;
            if (surveyId != 0)
            {
                survey = VelsaTix.WeldeTra.SurveyFactory.GetSurvey(surveyId, false);
            }

            CreateSession(sessionId, new User(userId), survey, nPortfolioId, portfolioItemId, portfolioItemQueryString);

            return sessionId;
        }
        
        /// <summary> 
        /// Returns the ID of the current user.
        /// </summary>
        /// <returns>
        /// Returns the ID. If an error append then the returned value is 0.
        /// </returns>
        public static int GetUserId()
        {
            if (s_isUseCookie)
            {
                return SessionCookie.GetUserId();
            }
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession != null)
            {
                return mySession.User.Id;
            }
            return 0;
        }

        private static int GetUserIdFromCookie()
        {
            if (HttpContext.Current == null)
            {
                return 0;
            }

            CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
            if (HttpContext.Current.Request.Cookies["UsrCook"] == null)
            {
                return 0;
            }
            string strValue = mng.Decrypt(HttpContext.Current.Request.Cookies["UsrCook"].Value, "COOKIE_ENCRYPTION_KEY_PLACEHOLDER");
            if (strValue.Length == 0)
            {
                return 0;
            }
            if (MathUsefull.IsNumber(strValue) == false)
            {
                return 0;
            }
            return global::MelveZo.Converter.ToInt(strValue);

        }

        /// <summary> 
        /// Returns the user's instance associated to the current session.
        /// </summary>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        public static User GetUser()
        {
            if (s_isUseCookie)
            {
                return SessionCookie.GetUser();
            }

            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return null;
            }
            return mySession.User;
        }

        /// <summary> 
        /// This method affects and writes the survey id.
        /// </summary>
        /// <param name="SurveyId">ID of the current survey</param>
        public static void OpenSurvey(int SurveyId)
        {
            if (s_isUseCookie)
            {
                SessionCookie.OpenSurvey(SurveyId);
                return;
            }

            SessionCacheItem mySession = GetSessionFromCache();
            if(mySession == null)
            {
                return;
            }
            mySession.Survey = SurveyFactory.GetSurvey(SurveyId);
            s_myCache.Add(mySession);

            if (s_isSyvonixVista || s_isUseCookie)
            {
                ISessionCom vClient;
                if (IsSyvonixVista)
                {
                    vClient = SessionComFactory.GetClientSession();
                    vClient.SetCurrentSurveyId(mySession.SessionId, SurveyId);
                }

                HttpResponse myResponse = HttpContext.Current.Response;
                HttpRequest myRequest = HttpContext.Current.Request;
                CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
              
                string vCrypt = mng.Encrypt(SurveyId.ToString(), "COOKIE_ENCRYPTION_KEY_PLACEHOLDER");
                HttpCookie cook = new HttpCookie("SryCook", vCrypt);
                cook.Expires = DateTime.Now.AddDays(2);
                cook.Secure = myRequest.IsSecureConnection;
                myResponse.Cookies.Remove("SryCook");
                myResponse.Cookies.Add(cook);
            }
        }

        /// <summary> 
        /// This method affects and writes the survey.
        /// </summary>
        /// <param name="Settings">Settings of the survey</param>
        [CLSCompliant(false)]
        public static void OpenSurvey(TalraRelSettings Settings)
        {
            OpenSurvey(Settings.SurveyId);
            GetSyvonixVistaCtrl(Settings, true);
        }

        /// <summary> 
        /// Returns the survey's instance associated to the current session.
        /// </summary>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        public static TalraRel GetSurvey()
        {
            if (s_isUseCookie)
            {
                SessionCookie.GetSurvey();
            }

            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return null;
            }
            return mySession.Survey;
        }

        private static int GetSurveyIdFromCookie()
        {
            CryptographyEngine mng = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
            if (HttpContext.Current.Request.Cookies["SryCook"] == null)
            {
                return 0;
            }
            string strValue = mng.Decrypt(HttpContext.Current.Request.Cookies["SryCook"].Value, "COOKIE_ENCRYPTION_KEY_PLACEHOLDER");
            if (strValue.Length == 0)
            {
                return 0;
            }
            if (MathUsefull.IsNumber(strValue) == false)
            {
                return 0;
            }
            return global::MelveZo.Converter.ToInt(strValue);
        }

        /// <summary>
        /// Returns the user's right.
        /// </summary>
        /// <returns>
        /// Returns the right. If an error append then the returned value is nothing.
        /// </returns>
        public static global::LorreLio.Right GetRight()
        {
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return null;
            }
            return mySession.Right;
        }

        ///<summary>Returns the id of the current portfolio</summary>
        public static int GetPortfolioId()
        {
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return 0;
            }
            return mySession.PortfolioId;
        }

        ///<summary>Returns the id of the current portfolio item</summary>
        /// <remarks>
        /// 0 is a valid value
        /// </remarks>
        public static int GetPortfolioItemId()
        {
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return 0;
            }
            return mySession.PortfolioItemId;
        }

        private static int GetLanguageId()
        {
            SessionCacheItem mySession = GetSessionFromCache();
            if(mySession == null)
            {
                return 0;
            }
            return mySession.User.LanguageId;
        }

        /// <summary>
        /// Get the temporary directory (debug or log)
        /// </summary>
        /// <remarks>
        /// return a string to the directory of the debug folder of the current session 
        /// </remarks>
        public static string GetTempDirectory()
        {
            if (s_isUseCookie)
            {
                return SessionCookie.GetTempDirectory();
            }
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return string.Empty;
            }
            return mySession.TemporaryDirectory;
        }

        /// <summary>
        /// Get a temporary file name of the current session
        /// </summary>
        public static string GetTempFile(string Extension)
        {
            string vExt = Extension.Replace(".", string.Empty);
            string strTempPath = AppContext.GetTempDirectory();
            return FileIO.GenerateFileName(strTempPath, vExt);
        }

        /// <summary>
        /// Transform a physic path to a relative path
        /// </summary>
        /// <remarks>
        /// Removes the application path and the Syvonix Vista path and replaces the back slashes by slashes.
        /// </remarks>
        public static string GetPathAsUrl(string Path)
        {
            string strFile = Path.ToLower().Replace(s_strApplicationPath.ToLower(), string.Empty);

            // remove the Syvonix Vista Path : user ressources 
            AppSettings mySettings = AppSettings.GetInstance();
            strFile = strFile.Replace(mySettings[AppSettings.eKey.PathSyvonixVista].ToLower(), string.Empty);

            // replace all back slate to slate
            strFile = "/" + strFile.Replace("\\", "/");
            strFile = strFile.Replace("//", "/");

            return strFile;
        }

        /// <summary> 
        /// Returns the IP address of the current session.
        /// </summary>
        /// <returns>
        /// Returns the IP Address. If an error append then the returned value is: 127.0.0.1
        /// </returns>
        public static string GetIPAddress()
        {
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return "127.0.0.1";
            }
            return mySession.IpAddress;
        }

        private static string GetTranslationKey(int LanguageId)
        {
            return PREFIX_KEY_TRANSLATION + "~" + LanguageId.ToString();
        }

        /// <summary>
        /// reload all translations in memory
        /// </summary>
        /// <remarks>
        /// Use wisely !!! (needs 2 to 3 seconds to reload all translations)
        /// </remarks>
        public static void ReloadTranslations()
        {
            if (s_arrTranslationKey == null)
            {
                s_arrTranslationKey = new ArrayList();
            }
            int i;
            ICacheable myItem;
            for (i = 0; i < s_arrTranslationKey.Count; i++)
            {
                myItem = s_myCache[s_arrTranslationKey[i].ToString()];
                if (myItem != null)
                {
                    s_myCache.Remove(myItem);
                }
            }
            s_arrTranslationKey.Clear();

            ILanguageCollection myLang = LanguageFactory.GetLanguageCollection();
            for (int a = 0; a < myLang.Count; a++)
            {
                string vKey = AppContext.GetTranslationKey(myLang[a].Id);
                CacheItem strTranslation = new CacheItem(string.Empty, vKey, new Translation(myLang[a].Id), true);
                s_myCache.Add(strTranslation);
                s_arrTranslationKey.Add(vKey);
            }
        }

        /// <summary>
        /// Returns the actual translation 
        /// </summary>
        /// <remarks>
        /// The good Translation is from the UserObject's LanguageId otherwise the English (2057)
        /// </remarks>
        public static Translation GetTranslation()
        {
            Translation myLang = GetTranslationFromCache();
            if (myLang != null)
            {
                return myLang;
            }
            ReloadTranslations();
            return GetTranslationFromCache();
        }

        /// <summary>
        /// Returns the Translation from the the specific Language
        /// </summary>
        /// <param name="LanguageId">The language ID</param>
        public static Translation GetTranslation(int LanguageId)
        {
            string vKeyTransl = AppContext.GetTranslationKey(LanguageId);
            Object myLang = AppContext.GetFromCache(vKeyTransl);
            if (myLang != null)
            {
                return (Translation)myLang;
            }
            ReloadTranslations();
            myLang = AppContext.GetFromCache(vKeyTransl);
            if (myLang != null)
            {
                return (Translation)myLang;
            }
            return null;
        }

        /// <summary>
        /// Returns the Translation from the the specific Language
        /// </summary>
        private static Translation GetTranslationFromCache()
        {
            //Search if this is the translation for the current user
            string vKeyTransl = AppContext.GetTranslationKey(AppContext.GetLanguageId());
            Object myLang = AppContext.GetFromCache(vKeyTransl);
            if (myLang != null)
            {
                return (Translation)myLang;
            }

            // if this is the cookie remember the user
            if (s_isSyvonixVista == true && HttpContext.Current != null
                && HttpContext.Current.Request.Cookies["RememberUser"] != null)
            {
                string strLanguage = HttpContext.Current.Request.Cookies["RememberUser"]["Language"];
                if (strLanguage != null && strLanguage != string.Empty && MathUsefull.IsNumber(strLanguage))
                {
                    int langId = global::MelveZo.Converter.ToInt(strLanguage);

                    vKeyTransl = AppContext.GetTranslationKey(langId);
                    myLang = AppContext.GetFromCache(vKeyTransl);
                    if (myLang != null)
                    {
                        return (Translation)myLang;
                    }
                }
            }
            // if nothing was found then get the english by default
            vKeyTransl = AppContext.GetTranslationKey(2057);
            myLang = AppContext.GetFromCache(vKeyTransl);
            if (myLang != null)
            {
                return (Translation)myLang;
            }
            return null;
        }

        /// <summary>
        /// Add an object in the application cache
        /// </summary>
        public static void AddInCache(string Key, object Value)
        {
            string strSessionId = GetSessionId();
            ICacheable cItem = new CacheItem(strSessionId, Key, Value);
            s_myCache.Add(cItem);
        }

        /// <summary>
        /// Add an object in the application cache
        /// </summary>
        public static void AddInCache(string Key, object Value, bool IsPermanent)
        {
            string strSessionId = GetSessionId();
            ICacheable cItem = new CacheItem(strSessionId, Key, Value, IsPermanent);
            s_myCache.Add(cItem);
        }

        /// <summary>
        /// Returns an item in the application cache
        /// </summary>
        public static object GetFromCache(string Key)
        {
            return s_myCache.GetValue(Key);
        }

        /// <summary>
        /// Remove an item in the application cache
        /// </summary>
        public static void RemoveFromCache(string Key)
        {
            ICacheable myItem = s_myCache[Key];
            if (myItem != null)
            {
                s_myCache.Remove(myItem);
            }
        }

        /// <summary>
        /// Instance to SyvonixVistaCtrl.Analyse interface for the current session
        /// </summary>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        /// <remarks>
        /// Call the Init method to connect the control to the AVS server (implicitely called in this method).
        /// </remarks>
        /// <example>
        /// VBScript
        /// <code>
        ///         Dim myAnalyse As SyvonixVistaCtrl.Analyse
        ///         
        ///         myAnalyse = AppContext.GetSyvonixVistaCtrl()
        ///         </code>
        /// </example> 
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetGenericSyvonixVistaCtrl(IServer ParentServer, ref IServer Server, bool IsRecursive)
        {
            if (ParentServer == null)
            {
                return null;
            }
            DorreVan.Analyse myAvCtrl =
                (DorreVan.Analyse)System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(new System.Guid("37722971-580D-43FD-B5C4-36805816E92F")));

            myAvCtrl.FilePath = "__init__";
            myAvCtrl.IPAddress = ParentServer.IPAddress == string.Empty ? "127.0.0.1" : ParentServer.IPAddress;
            myAvCtrl.ServerPort = ParentServer.SyvonixVistaServer.Port == 0 ? 505 : ParentServer.SyvonixVistaServer.Port;
            myAvCtrl.TimeOutDuration = ParentServer.SyvonixVistaServer.Timeout;
            short result = myAvCtrl.Init();
            
            if (result != AppContext.AVS_ERR_SOCKET_NOT_READY)
            {
                Server = ParentServer;
                return myAvCtrl;
            }
            if (IsRecursive == false)
            {
                return null;
            }
            IServerCollection myServerCollection = ParentServer.GetMirroringServers();
            IEnumerator<IServer> myServerCollectionEnum = myServerCollection.GetEnumerator();
            while (myServerCollectionEnum.MoveNext())
            {
                myAvCtrl.IPAddress = myServerCollectionEnum.Current.IPAddress == string.Empty ? "127.0.0.1" : myServerCollectionEnum.Current.IPAddress;
                myAvCtrl.ServerPort = myServerCollectionEnum.Current.SyvonixVistaServer.Port == 0 ? 505 : myServerCollectionEnum.Current.SyvonixVistaServer.Port;
                myAvCtrl.TimeOutDuration = myServerCollectionEnum.Current.SyvonixVistaServer.Timeout;
                result = myAvCtrl.Init();
                if (result != AppContext.AVS_ERR_SOCKET_NOT_READY)
                {
                    Server = myServerCollectionEnum.Current;
                    return myAvCtrl;
                }
            }
            return null;
        }

        /// <summary>
        /// Instance to SyvonixVistaCtrl.Analyse interface for the current session
        /// </summary>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        /// <remarks>
        /// Call the Init method to connect the control to the AVS server (implicitely called in this method).
        /// </remarks>
        /// <example>
        /// VBScript
        /// <code>
        ///         Dim myAnalyse As SyvonixVistaCtrl.Analyse
        ///         
        ///         myAnalyse = AppContext.GetSyvonixVistaCtrl()
        ///         </code>
        /// </example>
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl()
        {
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return null;
            }
            if (mySession.Survey == null)
            {
                return null;
            }
            if (mySession.SurveySettings != null) 
            {
                if (mySession.Survey.Id == mySession.SurveySettings.SurveyId)
                {
                    return mySession.GetSyvonixVistaCtrl();
                }
            }
            return GetSyvonixVistaCtrl(mySession.Survey.Id);
        }

        /// <summary>
        /// Instance to SyvonixVistaCtrl.Analyse interface for the current session
        /// </summary>
        /// <param name="SurveyId">the ID of the survey</param>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        /// <remarks>
        /// Call the Init method to connect the control to the AVS server (implicitely called in this method).
        /// </remarks>
        /// <example>
        /// VBScript
        /// <code>
        ///         Dim myAnalyse As SyvonixVistaCtrl.Analyse
        ///         
        ///         myAnalyse = AppContext.GetSyvonixVistaCtrl(mySurvey.Id)
        ///         </code>
        /// </example>        
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId)
        {
            IServer server = null;
            return GetSyvonixVistaCtrl(SurveyId, ref server);
        }

        /// <summary>
        /// Instance to SyvonixVistaCtrl.Analyse interface for the current session
        /// </summary>
        /// <param name="SurveyId">the ID of the survey</param>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        /// <remarks>
        /// Call the Init method to connect the control to the AVS server (implicitely called in this method).
        /// </remarks>
        /// <example>
        /// VBScript
        /// <code>
        ///         Dim myAnalyse As SyvonixVistaCtrl.Analyse
        ///         
        ///         myAnalyse = AppContext.GetSyvonixVistaCtrl(mySurvey.Id)
        ///         </code>
        /// </example> 
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId, ref IServer server)
        {
            return AppContext.GetSyvonixVistaCtrl(SurveyId, 0, ref server);
        }

        /// <summary>
        /// Instance to SyvonixVistaCtrl.Analyse interface for the current session
        /// </summary>
        /// <param name="SurveyId">the ID of the survey</param>
        /// <param name="LanguageId">the ID of the language to initialized the control</param>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        /// <remarks>
        /// Call the Init method to connect the control to the AVS server (implicitely called in this method).
        /// </remarks>
        /// <example>
        /// VBScript
        /// <code>
        ///         Dim myAnalyse As SyvonixVistaCtrl.Analyse
        ///         
        ///         myAnalyse = AppContext.GetSyvonixVistaCtrl(mySurvey.Id, 2057)
        ///         </code>
        /// </example>  
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId, int LanguageId)
        {
            IServer server = null;
            return GetSyvonixVistaCtrl(SurveyId, LanguageId, ref server);
        }

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(int SurveyId, int LanguageId, ref IServer Server)
        {
            TalraRelSettings mySettings = SurveySettingsFactory.GetDefault();
            mySettings.SurveyId = SurveyId;
            mySettings.LanguageId = LanguageId;
            return GetSyvonixVistaCtrl(mySettings, ref Server);
        }

        /// <summary>
        /// Instance to SyvonixVistaCtrl.Analyse 
        /// </summary>
        /// <param name="settings">the settings of the survey (survey, language, waves)</param>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        /// <remarks>
        /// Call the Init method to connect the control to the AVS server (implicitely called in this method).
        /// </remarks>
        ///<example>
        /// VBScript
        /// <code>
        ///         Dim myAnalyse As SyvonixVistaCtrl.Analyse
        ///         
        ///         myAnalyse = AppContext.GetSyvonixVistaCtrl(mySettings)
        ///         </code>
        /// </example>
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings)
        {
            IServer server = null;
            return GetSyvonixVistaCtrl(settings, ref server);
        }

        ///<summary> 
        /// Instance to SyvonixVistaCtrl.Analyse 
        /// </summary>
        /// <param name="settings">the settings of the survey (survey, language, waves)</param>
        /// <param name="ForceInit">force a new initialization of the control</param>
        /// <returns>
        /// If an error append then the returned value is nothing.
        /// </returns>
        /// <remarks>
        /// Call the Init method to connect the control to the AVS server (implicitely called in this method).
        /// </remarks>
        ///<example>
        /// VBScript
        /// <code>
        ///         Dim myAnalyse As SyvonixVistaCtrl.Analyse
        ///         
        ///         myAnalyse = AppContext.GetSyvonixVistaCtrl(mySettings, True)
        ///         </code>
        /// </example>
        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, bool ForceInit)
        {
            IServer server = null;
            return GetSyvonixVistaCtrl(settings, ref server, ForceInit);
        }

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, ref IServer server)
        {
            return AppContext.GetSyvonixVistaCtrl(settings, ref server, false);
        }

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, ref IServer server, bool forceInit)
        {
            SessionCacheItem mySession = GetSessionFromCache();
            if (mySession == null)
            {
                return null;
            }
            if (mySession.Survey == null || mySession.Survey.Id != settings.SurveyId)
            {
                IServer settingsServer;
                return SessionCacheItem.GetSyvonixVistaCtrlFromSettings(settings, out settingsServer);
            }
            DorreVan.Analyse ctrl = mySession.GetSyvonixVistaCtrl(settings, forceInit);
            server = mySession.GetServerOfInitializedControl();
            return ctrl;
        }

        [CLSCompliant(false)]
        public static DorreVan.Analyse GetSyvonixVistaCtrlFromServer(int userId, TalraRel survey, IServer server)
        {
            DorreVan.Analyse myAvCtrl =
                (DorreVan.Analyse)System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(new System.Guid("37722971-580D-43FD-B5C4-36805816E92F")));

            myAvCtrl.UserId = userId;
            myAvCtrl.FilePath = survey.Name;

            DorreVan.Analyse ctrl = myAvCtrl;

            int result = SessionCacheItem.InitSyvonixVistaCtrlInServer(ref ctrl, server);
            if (result != 0)
            {
                TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Warnings,
                    "Cannot initialized the SyvonixVistaCtrl", "Cannot initialized the SyvonixVistaCtrl\r\nThe return value is " + 
                    result, "VelsaTix.MelveZo.AppContext.SessionCacheItem.GetSyvonixVistaCtrl()", AppContext.GetUserId(), survey.Name);

                return null;
            }

            return ctrl;
        }
#endregion

#region Application Cache

        /// 
        /// <summary>
        /// ApplicationCache class which represent the cache of application.
        /// </summary>
        /// <remarks>
        /// This class implements ICache
        /// </remarks>
        ///
        private class ApplicationCache : ICache
        {
            #region Constant Members
            private const int MAX_SIZE = 500;
            private const int CollectTimeoutInMinute = 10;
            public const int ItemTimeoutInMinute = 5;
            #endregion

            #region Member variables
            private readonly Hashtable _mArrItems;
            private static ApplicationCache _sSingleInstance;
            #endregion

            #region Private Constructor
            private ApplicationCache()
            {
                CollectTimeout = CollectTimeoutInMinute;
                MaxSize = MAX_SIZE;
                _mArrItems = new Hashtable();
            }
            #endregion

            #region Instantiation
            public static ApplicationCache GetInstance()
            {
                return _sSingleInstance ?? (_sSingleInstance = new ApplicationCache());
            }
            #endregion

            #region ICache Members
            public int CollectTimeout
            {
                get; set;
            }

            public int MaxSize
            {
                get; set;
            }

            public int Count
            {
                get{return _mArrItems.Count;}
            }
            #endregion

            #region ICache Public Methods
            private void ResetItemTimeout(ICacheable item)
            {
                if (item.Timeout == 0)
                {
                    item.Timeout = ItemTimeoutInMinute;
                }
                item.ExpirationDate = DateTime.Now.AddMinutes(item.Timeout);

                //To start a collecting asynch
                CollectAsynch();
            }

            public ICacheable this[string key]
            {
                get{
                    if (!_mArrItems.ContainsKey(key))
                    {
                        return null;
                    }
                    var myItem = (ICacheable)_mArrItems[key];
                    ResetItemTimeout(myItem);
                    return myItem;
                }
                set{
                    lock (_mArrItems)
                    {
                        if (!_mArrItems.ContainsKey(key))
                        {
                            return;
                        }
                        ResetItemTimeout(value);
                        _mArrItems[key] = value;
                    }
                }
            }

            ///<summary> 
            /// Add an item to the applications cache.
            ///</summary>
            ///
            public void Add(ICacheable item)
            {
                if (item.Key == string.Empty)
                {
                    return;
                }
                ResetItemTimeout(item);
                lock (_mArrItems)
                {
                    if (_mArrItems.ContainsKey(item.Key))
                    {
                        _mArrItems[item.Key] = item;
                    }
                    else
                    {
                        _mArrItems.Add(item.Key, item);
                    }
                }

                //To start a collecting asynch
                CollectAsynch();
            }

            public bool ContainsKey(string key)
            {
                return _mArrItems.ContainsKey(key);
            }

            public object GetValue(string key)
            {
                if (_mArrItems.ContainsKey(key))
                {
                    return this[key].Value;
                }
                return null;
            }

            public void Remove(string sessionId)
            {
                lock (_mArrItems)
                {
                    var arrToRemove = (from k in _mArrItems.Keys.Cast<object>()
                                       let item = (ICacheable) _mArrItems[k]
                                       where item.SessionId == sessionId
                                       select k).Cast<object>()
                                        .Aggregate(new ArrayList(), (current, sItem) => {
                                                                            current.Add(sItem); 
                                                                            return current; });

                    foreach (object sItem in arrToRemove)
                    {
                        _mArrItems.Remove(sItem);
                    }
                }

            }

            /// <summary> 
            /// Remove an item from the application cache.
            /// </summary>
            public void Remove(ICacheable item)
            {
                lock (_mArrItems)
                {
                    if (!_mArrItems.ContainsKey(item.Key))
                    {
                        return;
                    }
                    _mArrItems.Remove(item.Key);
                }
            }

            /// <summary> 
            /// Clear and release all current object of application cache.
            /// </summary>
            public void Clear()
            {
                lock (_mArrItems)
                {
                    _mArrItems.Clear();
                }
            }
            #endregion

            #region ICache Private Methods
            private bool _collecting;

            private void Collect()
            {
                if (_collecting)
                {
                    return;
                }
                lock (_mArrItems)
                {
                    var toRelease = new ArrayList();

                    var toReleaseItems = (from k in _mArrItems.Keys.Cast<object>()
                                            select new {k, item = (ICacheable)_mArrItems[k]}
                                          into bItem where bItem.item.IsRemovable()
                                          select bItem.k);
                      
                    toReleaseItems.Aggregate(toRelease, (current, item) => { 
                                                            current.Add(item); 
                                                            return current; });

                    foreach (object sItem in toRelease)
                    {
                        _mArrItems.Remove(sItem);
                    }
                }
                //Reset the collect timeout after the collect
                if (CollectTimeout == 0)
                {
                    CollectTimeout = CollectTimeoutInMinute;
                }

                _collecting = false;
            }

            private void CollectAsynch()
            {
                _collecting = true;
                ThreadStart myMethod = Collect;
                var trdWorker = new Thread(myMethod);
                trdWorker.Start();
            }
            #endregion
        }
        #endregion

#region Application Cache

#region Absract Class AbstractCacheItem

        /// 
        /// <summary>
        /// AbstractCacheItem class which abstract the cache items.
        /// </summary>
        /// 
        private abstract class AbstractCacheItem : ICacheable
        {
            #region Class Member variables
            private bool m_isPermanent;
            private object m_myValue;
            #endregion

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
            #region ICacheable Members

            public string Key
            {
                get{ return m_strKey;}
            }

            public string SessionId
            {
                get{ return m_strSessionId;}
            }

            public int Timeout
            {
                get{ return m_nTimeoutInMinute;}
                set
                {
                    m_nTimeoutInMinute = value;
                }
            }

            public DateTime ExpirationDate
            {
                get{ return m_dtExpirationDate;}
                set
                {
                    m_dtExpirationDate = value;
                }
            }


            public bool IsPermanent 
            {
                get{ return m_isPermanent; } 
                set
                {
                    m_isPermanent = value;
                    if (m_isPermanent)
                    {
                        m_dtExpirationDate = DateTime.Now.AddDays(1);
                    }
                }
            }

            public bool IsRemovable()
            {
                if (m_myValue == null)
                {
                    return true;
                }

                if (m_isPermanent)
                {
                    return false;
                }

                if (DateTime.Compare(DateTime.Now, m_dtExpirationDate) > 0)
                {
                    return true;
                }

                if (IsSyvonixVista)
                {
                    if (m_strSessionId == string.Empty)
                    {
                        return false;
                    }

                    if (m_strSessionId == ApplicationName)
                    {
                        return false;
                    }

                    ISessionCom myClient = SessionComFactory.GetClientSession();
                    int state = myClient.GetSessionState(m_strSessionId);
                    if (state == 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            public object Value
            {
                get{ return m_myValue; }
                set
                {
                    m_myValue = value;
                }
            }
            #endregion

            #region Private Members Variables
            private string m_strKey = string.Empty;
            private string m_strSessionId = string.Empty;
            private int m_nTimeoutInMinute = 5;
            private DateTime m_dtExpirationDate = DateTime.Now;
            #endregion

        }
        #endregion

#region Class CacheItem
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
#endregion

#region Class SessionCacheItem
        /// 
        /// <summary>
        /// SessionCacheItem class which represent an item of the session cache.
        /// </summary>
        ///
        private class SessionCacheItem : AbstractCacheItem
        {
            public SessionCacheItem(string SessionId, User MyUser,
                TalraRel Survey, int PortfolioId, int PortfolioItemId, string PortfolioItemKey)
            {
                IpAddress = string.Empty;
                Init(SessionId, SessionId, MyUser.Id, false);
                User = MyUser;
                this.Survey = Survey;

                Right = new global::LorreLio.Right(MyUser.RightId);
                if (AppContext.s_isUseCookie == false
                    && Right.Authentication.Contains("AutoReconnectSession")
                    && Right.Authentication["AutoReconnectSession"].Visible)
                {
                    ISessionCom myComSession = SessionComFactory.GetClientSession();
                    int surveyId = 0;
                    if (this.Survey != null)
                    {
                        surveyId = this.Survey.Id;
                    }
                    myComSession.RecreateSession(SessionId, User.Id, surveyId);
                }
                this.PortfolioId = PortfolioId;
                this.PortfolioItemId = PortfolioItemId;
                this.PortfolioItemKey = PortfolioItemKey;
                VerifyTempDirectory();
            }

            /// <summary>
            /// Operation for the creation of temporary directory.
            /// </summary>
            /// <remarks>
            /// Operation for the creation of temporary directory.
            /// </remarks> 
            private void CreateTemporaryDirectory()
            {
                if (!System.IO.Directory.Exists(m_strTempDirectory))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(m_strTempDirectory);
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Get the temporary directory (debug or log)
            /// </summary>
            /// <remarks>
            /// return a string to the directory of the debug folder of the current session 
            /// </remarks>
            private string GetTempDirectory()
            {
                string sId = FileIO.CleanFileName(SessionId, true);
                AppSettings mySettings = AppSettings.GetInstance();
                string strSessionId = String.Format(AppContext.ROOT_TEMPORARY_PATH, mySettings[AppSettings.eKey.PathSyvonixVista]);
                string tempFolder = strSessionId + sId + @"\";
                return tempFolder;
            }

            public User User { get; set; }
            public TalraRel Survey { get; set; }
            public global::LorreLio.Right Right { get; set; }
            public string IpAddress { get; set; }
            public string TemporaryDirectory{
                get 
                {
                    return m_strTempDirectory;
                }
                set
                {
                    m_strTempDirectory = value;
                    CreateTemporaryDirectory();
                }
            }
            public int PortfolioId { get; set; }
            public int PortfolioItemId { get; set; }
            public string PortfolioItemKey { get; set; }
            public TalraRelSettings SurveySettings { get; set; }

            public void VerifyTempDirectory()
            {
                m_strTempDirectory = GetTempDirectory();
                CreateTemporaryDirectory();

                IpAddress = "127.0.0.1";
                if (HttpContext.Current != null)
                {
                    IpAddress = HttpContext.Current.Request.UserHostAddress;
                }

                var htlSessionInfo = new HashList();
                htlSessionInfo.Add("SessionId", SessionId);
                if (PortfolioId != 0)
                {
                    htlSessionInfo.Add(PORTFOLIO_ID, PortfolioId);
                }
                if (s_isUseCookie)
                {
                    htlSessionInfo.Add(USE_COOKIE_SESSION, 1);
                }

                string xmlFilename = m_strTempDirectory + SESSION_INFO_FILENAME;
                if (System.IO.File.Exists(xmlFilename))
                {
                    return;
                }

                string xmlSessionInfo = htlSessionInfo.ToXml(SESSION_INFO_XML_MAIN, string.Empty, string.Empty);
                try
                {
                    var fileWriter = new StreamWriter(xmlFilename, false, System.Text.Encoding.UTF8);
                    fileWriter.Write(xmlSessionInfo);
                    fileWriter.Close();
                }
                catch (Exception ex)
                {
                    LogEvent.AddEvent(LogEvent.eType.Errors,
                        "Cannot write the informations file of session", ex.Message + "\n\r" + ex.StackTrace, "VelsaTix.AppContext.VerifyTempDirectory()"
                    , User.Id, User.Name);
                }
            }

            public IServer GetServerOfInitializedControl()
            {
                return _mMyServer;
            }

            public DorreVan.Analyse GetSyvonixVistaCtrl()
            {
                ValidateSurveySettings();
                // Create the Instance of Vista Control
                DorreVan.Analyse vCtrl = GetSyvonixVistaCtrl(SurveySettings);
                return vCtrl;
            }

            private void ValidateSurveySettings()
            {
                if (SurveySettings.UserId == 0 && SurveySettings.SurveyId != 0)
                {
                    TalraRelSettings validSetting =
                            SurveySettingsFactory.GetByUser(SurveySettings.SurveyId, GetUser());
                    SurveySettings.UserId = validSetting.UserId;
                    SurveySettings.AllowedWaveIds = validSetting.AllowedWaveIds;
                }
            }

            public DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings)
            {
                return GetSyvonixVistaCtrl(settings, false);
            }

            public DorreVan.Analyse GetSyvonixVistaCtrl(TalraRelSettings settings, bool forceInit)
            {
                SurveySettings = settings;

                ValidateSurveySettings();

                if (!forceInit)
                {
                    // Create the Instance of Vista Control
                    DorreVan.Analyse vCtrlFromCache = GetSyvonixVistaCtrlFromCache();
                    if (vCtrlFromCache != null)
                    {
                        SetSyvonixVistaCtrlInCache(vCtrlFromCache);
                        return vCtrlFromCache;
                    }
                }

                // No instance found in Cache
                DorreVan.Analyse vCtrlFromSettings = SessionCacheItem.GetSyvonixVistaCtrlFromSettings(SurveySettings, out _mMyServer);
                if (vCtrlFromSettings == null)
                {
                    return null;
                }

                if (!forceInit)
                {
                    SetSyvonixVistaCtrlInCache(vCtrlFromSettings);
                }

                return vCtrlFromSettings;
            }

            ///<summary>
            ///Create an instace of DorreVan.Analyse by the survey settings
            ///</summary>
            public static DorreVan.Analyse GetSyvonixVistaCtrlFromSettings(TalraRelSettings settings, out IServer server)
            {
                server = null;
                TalraRel vSurvey = SurveyFactory.GetSurvey(settings.SurveyId);
                if (vSurvey == null)
                {
                    return null;
                }
                DorreVan.Analyse myAvCtrl =
                    (DorreVan.Analyse)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("37722971-580D-43FD-B5C4-36805816E92F")));

                myAvCtrl.UserId = settings.UserId;
                myAvCtrl.FilePath = vSurvey.Name;

                DorreVan.Analyse ctrl = myAvCtrl;
                if (settings.LanguageId != 0)
                {
                    ctrl.LanguageId = settings.LanguageId;
                }

                // Get the server (normal or mirroring)
                if (vSurvey.ServerId != 0)
                {
                    server = ServerFactory.GetServer(vSurvey.ServerId);
                }
                else
                {
                    server = ServerFactory.GetCurrentServer();
                }

                int result = InitSyvonixVistaCtrlInServer(ref ctrl, server);

                // Is the main server is broken ? 
                if (result == AppContext.AVS_ERR_SOCKET_NOT_READY)
                {
                    if (server == null)
                    {
                        return null;
                    }
                    // Is an mirroring server is OK ?
                    IServerCollection myServerCollection = server.GetMirroringServers();
                    IEnumerator<IServer> myServerCollectionEnum = myServerCollection.GetEnumerator();
                    while (myServerCollectionEnum.MoveNext() && result == AppContext.AVS_ERR_SOCKET_NOT_READY)
                    {
                        result = InitSyvonixVistaCtrlInServer(ref ctrl, myServerCollectionEnum.Current);
                        if (result != AppContext.AVS_ERR_SOCKET_NOT_READY)
                        {
                            server = myServerCollectionEnum.Current;
                        }
                    }
                }

                // Not ready ?
                if (result == AVS_ERR_SURVEY_NOT_READY)
                {
                    //Try again 2 more times with 150 ms spent
                    for (int i = 2; (i > 0) && (result == AVS_ERR_SURVEY_NOT_READY); i-- )
                    {
                        System.Threading.Thread.Sleep(150);
                        result = InitSyvonixVistaCtrlInServer(ref ctrl, server);
                    }
                }

                if (result != 0)
                {
                    TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Warnings,
                        "Cannot initialized the SyvonixVistaCtrl", "Cannot initialized the SyvonixVistaCtrl\r\nThe return value is " +
                        result, "VelsaTix.MelveZo.AppContext.SessionCacheItem.GetSyvonixVistaCtrl()", settings.UserId, vSurvey.Name);

                    return null;
                }

                if (vSurvey.DataSource.Type == eDataSourceType.WAVE)
                {
                    ctrl.Waves = GetWaveIndexes(vSurvey, settings, ctrl);
                }
                ctrl.Init();
                return ctrl;
            }

            public static int InitSyvonixVistaCtrlInServer(ref DorreVan.Analyse ctrl, IServer server)
            {
                // Configure the Syvonix Vista Control with the server
                if (server == null)
                {
                    return ctrl.Init();
                }
                if (server.SyvonixVistaServer.LoadingMode == eLoadingMode.NoLoad)
                {
                    return AppContext.AVS_ERR_SOCKET_NOT_READY;
                }
                ctrl.TimeOutDuration = server.SyvonixVistaServer.Timeout;
                ctrl.IPAddress = server.IPAddress == string.Empty ? "127.0.0.1" : server.IPAddress;
                ctrl.ServerPort = server.SyvonixVistaServer.Port == 0 ? 505 : server.SyvonixVistaServer.Port;
                return ctrl.Init();
            }

            private void SetSyvonixVistaCtrlInCache(DorreVan.Analyse syvonixVistaCtrl)
            {
                var avsCacheInfo = new AVSCache
                                       {
                                           AvCtrl = syvonixVistaCtrl, ExpireAt = DateTime.Now.AddSeconds(30)
                                       };

                string requestSignature = BuildSyvonixVistaCtrlSignature();
                if (_mArrSyvonixVistaCtrl.ContainsKey(requestSignature))
                {
                    _mArrSyvonixVistaCtrl[requestSignature] = avsCacheInfo;
                    return;
                }
                _mArrSyvonixVistaCtrl.Add(requestSignature, avsCacheInfo);
            }

            private static string GetWaveIndexes(TalraRel survey, TalraRelSettings settings, DorreVan.Analyse syvonixVistaCtrl)
            {
                IWaveCollection waves = WaveFactory.GetCollection(survey, syvonixVistaCtrl);

                IEnumerator<IWave> waveEnum = waves.GetEnumerator();
                var vetWaves = new Hashtable();
                while (waveEnum.MoveNext())
                {
                    vetWaves.Add(waveEnum.Current.Id.ToString(CultureInfo.InvariantCulture), waveEnum.Current.Order);
                }

                string sIds;
                if ((settings.WaveIds == string.Empty) && (settings.AllowedWaveIds != string.Empty))
                {
                    sIds = settings.AllowedWaveIds;
                }
                else
                {
                    sIds = settings.WaveIds;
                }
                if (sIds == string.Empty) { return string.Empty; }
                string[] vIds = sIds.Split(';');

                string vReturn = string.Empty;
                foreach (string strId in vIds.Where(strId => strId != string.Empty).Where(vetWaves.ContainsKey))
                {
                    if (vReturn != string.Empty)
                    {
                        vReturn += ";";
                    }
                    vReturn += vetWaves[strId];
                }
                return vReturn;
            }

            private DorreVan.Analyse GetSyvonixVistaCtrlFromCache()
            {
                string requestSignature = BuildSyvonixVistaCtrlSignature();
                if (!_mArrSyvonixVistaCtrl.ContainsKey(requestSignature))
                {
                    ReleaseControls();
                    return null;
                }
                if (_mArrSyvonixVistaCtrl[requestSignature] == null)
                {
                    ReleaseControls();
                    return null;
                }
                var avsCacheInfo = (AVSCache)_mArrSyvonixVistaCtrl[requestSignature];
                // this is not a timed out control 
                DorreVan.Analyse myAnalyseObj = avsCacheInfo.AvCtrl;
                try
                {
                    short result = myAnalyseObj.Init();
                    if (result == 0)
                    {
                        ReleaseControls();
                        return avsCacheInfo.AvCtrl;
                    }
                    avsCacheInfo.AvCtrl = null;
                    _mArrSyvonixVistaCtrl.Remove(requestSignature);

                    ReleaseControls();
                    return null;
                }
                catch
                {
                    avsCacheInfo.AvCtrl = null;
                    _mArrSyvonixVistaCtrl.Remove(requestSignature);

                    ReleaseControls();
                    return null;
                }
            }

            private struct AVSCache
            {
                public DorreVan.Analyse AvCtrl;
                public DateTime ExpireAt;
            }

            private void ReleaseControls()
            {
                if (_isReleasing)
                {
                    return;
                }

                _isReleasing = true;
                var arrSignaturesToRemove = new ArrayList();
                foreach (object sSignature in _mArrSyvonixVistaCtrl.Keys)
                {
                    var avsCacheInfo = (AVSCache)_mArrSyvonixVistaCtrl[sSignature];
                    if (DateTime.Now <= avsCacheInfo.ExpireAt)
                    {
                        continue;
                    }
                    avsCacheInfo.AvCtrl = null;
                    arrSignaturesToRemove.Add(sSignature);
                }
                foreach (object sSignature in arrSignaturesToRemove)
                {
                    _mArrSyvonixVistaCtrl.Remove(sSignature);
                }
                _isReleasing = false;
            }

            private IServer _mMyServer;
            private bool _isReleasing;
            private readonly Hashtable _mArrSyvonixVistaCtrl = new Hashtable();
            private string m_strTempDirectory = string.Empty;
            private string BuildSyvonixVistaCtrlSignature()
            {
                return SurveySettings.SurveyId.ToString(CultureInfo.InvariantCulture) + "~" +
                       SurveySettings.LanguageId.ToString(CultureInfo.InvariantCulture) + "~" +
                       SurveySettings.WaveIds + "~" +
                       SurveySettings.AllowedWaveIds + "~" +
                       SurveySettings.UserId + "~" +
                       Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture);
            }
        }
        #endregion
    #endregion
    } 
}
