/*
 * Signs a web user into the application and starts their session. Each entry point takes a session
 * id from the service returned by SessionComFactory.GetClientSession and then calls
 * InitializeSession. The entry points are the Windows identity checked against Active Directory, a
 * login and password, an existing session id, or a single sign-on key. InitializeSession loads the
 * user, queues the session and user cookies, registers the session in AppContext and raises
 * OnConnection. A successful login then ends the response, either with the splash page or with a
 * direct redirect. A failure returns false and leaves its message in LastException.
 */
using System;
using System.IO;
using System.Text;

using System.Web;
using System.Web.Caching;
using System.Web.UI;

using MelveZo;
using VelreNix.Cryptography;
using VelsaTix.TelneNo;
using VelsaTix.LorreLio;
using VelsaTix.WeldeTra;
using VelsaTix.DalnoVia;
using DorreVan;

namespace VelsaTix.MelveZo
{
	/// <summary>
	/// Keys for values held in the application cache; PAGE_SPLASH holds the splash page HTML that
	/// RedirectToSplashPage reads from disk once.
	/// </summary>
	public sealed class eCacheKey
	{
		public const string PAGE_SPLASH = "splashPage";
		public const string EXPORT_OPTIONS = "exportOptions";
	}
	
	/// <summary>
	/// Names of the cookies the application uses; InitializeSession writes the SESSION_ID and
	/// USER_ID cookies.
	/// </summary>
	public sealed class eCookieKey
	{
		public const string	REMEMBERED_USER				= "RememberUser";
		public const string	REMEMBERED_USER_LANGUAGE_ID	= "Language";
		public const string	REMEMBERED_USER_LOGIN		= "Login";
		public const string SESSION_ID					= "SessionId";
		public const string BROWSER_ID					= "BrowserId";
		public const string USER_ID						= "UsrCook";
		public const string SURVEY_ID					= "SryCook";
	}

	/// <summary>
	/// Connection of a user to the application.
	/// </summary>
	public class UserConnection
	{
		#region Enumeration
		/// <summary>
		/// Tells Connect(ConnectionType, ...) how to read its key argument: as an existing session
		/// id, or as a single sign-on key to exchange for a new session.
		/// </summary>
		public enum ConnectionType
		{
			BySessionId = 1,
			BySSOKey = 2
		}
		#endregion
		
		#region ActiveDirectoryWrapper Class
		/// <summary>
		/// Resolves the Windows identity of the request to a sAMAccountName that exists in the
		/// directory. A failure yields false or an empty name, not an exception.
		/// </summary>
		private sealed class ActiveDirectoryWrapper
		{
			/// <summary>
			/// Builds the search root from application settings, converting the authentication type
			/// setting to an int and casting it to AuthenticationTypes flags. Returns null only
			/// when the path is "auto" and the rootDSE lookup throws.
			/// </summary>
			private static System.DirectoryServices.DirectoryEntry GetDirectoryEntry()
			{
				AppSettings	oAppSettings	= AppSettings.GetInstance();
				string strActiveDirectoryPath = oAppSettings[AppSettings.eKey.ActiveDirectoryPath];
			
				System.DirectoryServices.AuthenticationTypes	AuthenticationType = (System.DirectoryServices.AuthenticationTypes)Converter.ToInt(oAppSettings[AppSettings.eKey.ActiveDirectoryAuthenticationType]);

				if (strActiveDirectoryPath == "auto")
				{
					try
					{
						System.DirectoryServices.DirectoryEntry oRootDSE = new System.DirectoryServices.DirectoryEntry("LDAP://rootDSE");
						strActiveDirectoryPath = "LDAP://" + oRootDSE.Properties["defaultNamingContext"].Value.ToString();
					}
					catch (Exception ex)
					{
						TelvoVik.LogEvent.AddEvent(ex);
						return null;
					}
				}

				// The caller owns the returned entry and must dispose it; IsUserExist does so on
				// both its success and its failure path.
				System.DirectoryServices.DirectoryEntry oDirectoryEntry = new System.DirectoryServices.DirectoryEntry() {Path=strActiveDirectoryPath, AuthenticationType=AuthenticationType};

				return oDirectoryEntry;
			}

			/// <summary>
			/// Escapes the characters that are special in an LDAP filter as a backslash plus two
			/// hex digits, so the name is matched literally. For example, a(b* becomes a\28b\2a.
			/// Every other character passes through unchanged.
			/// </summary>
			private static string EscapeLdapFilterValue(string Value)
			{
				StringBuilder stb = new StringBuilder();
				foreach (char c in Value)
				{
					switch (c)
					{
						case '\\':	stb.Append(@"\5c"); break;
						case '*':	stb.Append(@"\2a"); break;
						case '(':	stb.Append(@"\28"); break;
						case ')':	stb.Append(@"\29"); break;
						case '\0':	stb.Append(@"\00"); break;
						default:	stb.Append(c); break;
					}
				}
				return stb.ToString();
			}

			/// <summary>
			/// True when the directory holds at least one person/user object whose sAMAccountName
			/// equals the name. A missing directory entry or a failed search is logged and returned
			/// as false, the same result as an unknown user.
			/// </summary>
			private static bool IsUserExist(string UserName)
			{
				System.DirectoryServices.DirectoryEntry oDirectoryEntry = GetDirectoryEntry();
				if (oDirectoryEntry == null)
					return false;

				System.DirectoryServices.DirectorySearcher oSearcher = new System.DirectoryServices.DirectorySearcher();
				oSearcher.SearchRoot = oDirectoryEntry;
				oSearcher.Filter = string.Format("(&(objectCategory=person)(objectClass=user) (sAMAccountName={0}))", EscapeLdapFilterValue(UserName));
	           
				System.DirectoryServices.SearchResultCollection er = null;

				try
				{
				// FindAll is what contacts the directory. If it throws, the catch block disposes
				// the searcher and entry itself, because the using block below is never reached.
				er = oSearcher.FindAll();
				}
				catch(Exception ex)
				{
					TelvoVik.LogEvent.AddEvent(ex);
					oSearcher.Dispose();
					oDirectoryEntry.Dispose();
					return false;
				}
	           
				// The stacked using statements dispose the results, the searcher and the entry
				// even as the count is returned.
				using (oDirectoryEntry)
				using (oSearcher)
				using (er)
				{
					return er.Count > 0;
				}
			}

			public static string GetCurrentSAMAccountName(System.Security.Principal.IPrincipal User)
			{
				string strUserName = User.Identity.Name;
				int nSeparatorIndex = strUserName.IndexOf("\\");
				if (nSeparatorIndex > 0)
				{
					strUserName = strUserName.Remove(0, nSeparatorIndex + 1);
				}

				if (strUserName != string.Empty && IsUserExist(strUserName))
				{
					return strUserName;
				}
				
				return string.Empty;
			}
		}
		#endregion

		#region Variables
		/// <summary>
		/// Turns session error codes into messages; only the three-argument constructor sets it.
		/// </summary>
		private	Translation		m_MyTranslation					= null;
		private	Exception		m_MyLastException				= null;

		/// <summary>
		/// Target URL after login: it is substituted into the splash page, or used directly for
		/// fast entry.
		/// </summary>
		private string			m_strRedirectionLink			= string.Empty;
		/// <summary>
		/// Substituted for _REL_PATH_ in the splash page.
		/// </summary>
		private string			m_strRelativUrlPrefix			= string.Empty;
		#endregion

		#region Constructor and initialization function
		public UserConnection(string RedirectionLink, Translation MyTranslation, string RelativUrlPrefix)
		{
			m_strRedirectionLink	= RedirectionLink;
			m_MyTranslation			= MyTranslation;
			m_strRelativUrlPrefix	= RelativUrlPrefix;
		}

		public UserConnection()
		{}
		#endregion

		#region Properties
		//==========================================================
		/// <summary>
		/// Last exception
		/// </summary>
		//==========================================================
		public Exception LastException
		{
			get{return m_MyLastException;}
		}
		#endregion

		/// <summary>
		/// Logs in the Windows user of the request without a password. The account name may be
		/// empty when the user is not found; in that case the session service decides, and an empty
		/// session id counts as failure. On success, RedirectToSplashPage ends the response, which
		/// in ASP.NET normally aborts the request thread.
		/// </summary>
		public bool ConnectWithActiveDirectory(System.Security.Principal.IPrincipal User)
		{
			string strUserName	= ActiveDirectoryWrapper.GetCurrentSAMAccountName(User);

			ISessionCom	MyDALSession = SessionComFactory.GetClientSession();
			string strSessionId = MyDALSession.CreateNewActiveDirectorySession(strUserName);
			if (strSessionId == string.Empty)
			{
				// A non-zero ExceptionNumber selects the translated message "errSession" plus the
				// number, so code 3 looks up errSession3. Zero means the service returned no id
				// and no code, which is reported as MsgSessionManagerClose.
				if(MyDALSession.ExceptionNumber != 0)
				{
					m_MyLastException	= new Exception(m_MyTranslation["errSession" + MyDALSession.ExceptionNumber]);
				}
				else
				{
					m_MyLastException	= new Exception(m_MyTranslation["MsgSessionManagerClose"]);
				}
				return false;
			}
			InitializeSession(strSessionId);

			RedirectToSplashPage(string.Empty);

			return true;
		}

		#region Connect function
		//==========================================================
		/// <summary>
		/// Function to use to connect
		/// </summary>
		/// <returns>True if connected with suvcess else false</returns>
		//==========================================================
		public bool Connect(string Login, string Password, bool IsForceConnection)
		{
			AppSettings		oAppSettings				= AppSettings.GetInstance();
			// The manifest is read on every call, before the credentials are compared.
			VelsaTix.DalnoVia.Manifest oManifest = new VelsaTix.DalnoVia.Manifest(oAppSettings[AppSettings.eKey.PathSyvonixCtrl] + "manifest.xml");
			VelsaTix.DalnoVia.ManifestInfo oSyvonixVista = oManifest["SyvonixVista"];
			if(Login == "syvonixSupport" && Password == "supportVersion")
			{
				if (oSyvonixVista == null)
				{
					m_MyLastException = new Exception("Cannot found the manifest informations");
					return false;
				}

				// Both support paths require the AllowSupportAccount setting to convert to true.
				if(Converter.ToBoolean(oAppSettings[AppSettings.eKey.AllowSupportAccount]) == false)
				{
					m_MyLastException = new Exception("The support account is disable");
					return false;
				}

				m_MyLastException = new Exception("The version of support account is "+oSyvonixVista.Informations["supportVersion"].ToString());
				return false;
			}

			if (Login == "syvonixSupport" && Password == "<UPDATE_PASSWORD>")
			{
				if(Converter.ToBoolean(oAppSettings[AppSettings.eKey.AllowSupportAccount]) == false)
				{
					m_MyLastException = new Exception("The support account is disable");
					return false;
				}

				// Unload the application domain before the update to release the file locks.
                HttpRuntime.UnloadAppDomain();

                // The entered password string is the argument passed to Call. This happens after
                // the application domain has been scheduled to unload.
                IRemoteCall oCaller = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);
				oCaller.Call(Password);
				m_MyLastException = new Exception("The update is processing, refresh the page to know if it's done.");
				return false;
			}

			ISessionCom	MyDALSession = SessionComFactory.GetClientSession();
			string strSessionId = MyDALSession.CreateNewSession(	Login,
																	Password,
																	IsForceConnection);
			
			if(strSessionId == string.Empty)
			{
				if(MyDALSession.ExceptionNumber != 0)
				{
					m_MyLastException	= new Exception(m_MyTranslation["errSession" + MyDALSession.ExceptionNumber]);
				}
				else
				{
					m_MyLastException	= new Exception(m_MyTranslation["MsgSessionManagerClose"]);
				}

				// Failed attempts with a non-empty login are logged as warnings that include the
				// login, not the password.
				if (Login != string.Empty)
				{
					TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Warnings, "User try to connect",
						"A user try to connect with the login '" + Login + "'",
						"VelsaTix.MelveZo.UserConnection.Connect()");
				}

				return false;
			}

			InitializeSession(strSessionId);

			RedirectToSplashPage(string.Empty);

			return true;
		}
		#endregion

        //==========================================================
		/// <summary>
		/// Connection function
		/// </summary>
		//==========================================================
		public bool Connect(ConnectionType ConnectionType, string SSOKeyOrSessionId, bool IsFastEntry, string SurveyName)
		{
			// Enters with an existing session id or an SSO key. A session id is accepted when the
			// service reports any state other than 0. An SSO key is exchanged for a new session
			// id, and an empty result is rejected. Only these two enumeration values set
			// strSessionId.
			ISessionCom	MyDALSession = SessionComFactory.GetClientSession();

			string	strSessionId = string.Empty;
			
			//Connect by SessionId
			if (ConnectionType == UserConnection.ConnectionType.BySessionId)
			{
				strSessionId = SSOKeyOrSessionId;

				// Check session state
				int	nSessionState	= MyDALSession.GetSessionState(strSessionId);
				if(nSessionState == 0)	// 0 SessionNULL
				{
					m_MyLastException	= new Exception("Unknown session id");
					return false;
				}
			}

			//Connect by SSO key
			if (ConnectionType == UserConnection.ConnectionType.BySSOKey)
			{
				strSessionId = MyDALSession.CreateNewSSOSession(SSOKeyOrSessionId);
				if (strSessionId == string.Empty)
				{
					m_MyLastException	= new Exception("Invalid SSO key");
					return false;
				}
			}

			// Initialize Client Object and COOKIES
			InitializeSession(strSessionId);

			// Fast entry
			if(IsFastEntry)
			{
				// Fast entry skips the splash page and redirects to the redirection link with a
				// fresh browser id and the URL-encoded survey name; "My Survey" becomes
				// sry=My+Survey. Passing true to Redirect ends the response.
				HttpResponse oResponse	= HttpContext.Current.Response;
				string	strBrowserId	= Guid.NewGuid().ToString();
				string strUrl			= m_strRedirectionLink + string.Format("?b={0}&sry={1}", HttpUtility.UrlEncode(strBrowserId), HttpUtility.UrlEncode(SurveyName));
				oResponse.Redirect(strUrl, true);
			}
			else
			{
				RedirectToSplashPage(SurveyName);
			}

			return true;
		}

		//==========================================================
		/// <summary>
		/// Session Initialization
		/// </summary>
		/// <param name="SessionId"></param>
		/// <returns></returns>
		//==========================================================
		public bool InitializeSession(string SessionId)
		{
			HttpRequest	oRequest	= HttpContext.Current.Request;

			ISessionCom	oSessionCom	= SessionComFactory.GetClientSession();

			// Obtain the user id from the session
			int			nUserId			= oSessionCom.GetUserId(SessionId);
			
			if(nUserId == 0 || oSessionCom.ExceptionNumber != 0)
			{
				m_MyLastException = new Exception("Cannot obtain the id of user");
				return false;
			}

			// Create The User
			User		MyUser			= new User(nUserId);

			// Clean cookies
			oRequest.Cookies.Clear();

			// IF UserLanguage not set, put English like default value
			ILanguage	oLanguage		= LanguageFactory.GetLanguage(MyUser.LanguageId);
			if(oLanguage.IsDisabled || oLanguage.IsDeleted || oLanguage.Id == 0)
			{
				MyUser.LanguageId = 2057;
				MyUser.Save();
			}

			HttpResponse	oResponse		= HttpContext.Current.Response;

			//Initializing Cookies - Encrypting values
			CryptographyEngine oCryptoEng	= new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
			
			// - Session Id
			HttpCookie	oCookieSessionId	= new HttpCookie(eCookieKey.SESSION_ID, SessionId);
			// Both cookies expire two days after login and are marked Secure only when this
			// request arrived over HTTPS. The session id is written as given; the user id is
			// Twofish-encrypted under a fixed key.
			oCookieSessionId.Expires		= DateTime.Now.AddDays(2); 
			oCookieSessionId.Secure			= oRequest.IsSecureConnection;
			oResponse.Cookies.Add(oCookieSessionId);

			// - UserId
			string _strUserId					= oCryptoEng.Encrypt(MyUser.Id.ToString(), "<USER_COOKIE_KEY>");
			HttpCookie oCookieUserId			= new HttpCookie(eCookieKey.USER_ID, _strUserId);
			oCookieUserId.Expires				= DateTime.Now.AddDays(2); 
			oCookieUserId.Secure				= oRequest.IsSecureConnection;
			oResponse.Cookies.Add(oCookieUserId);
			
			AppContext.CreateSession(SessionId, MyUser, null);
			
			// Handlers run only after the cookies are queued and CreateSession has returned.
			if (OnConnection != null)
				OnConnection(this, null);

			return true;
		}

		#region RedirectToSplashPage function
		/// <summary>
		/// Replaces any buffered output with the splash page and ends the response. The template is
		/// read from PageSplash.htm in the application folder on first use, then cached under
		/// PAGE_SPLASH. Each call substitutes a new GUID browser id, the redirection link, the
		/// relative prefix and the survey name; only the survey name is HTML-encoded.
		/// </summary>
		private void RedirectToSplashPage(string SurveyName)
		{
			HttpResponse	oResponse			= HttpContext.Current.Response;
			
			string	strBrowserId = Guid.NewGuid().ToString();
			// Clear all informations of this buffer (print before)
			oResponse.Clear();
			
			// Read HTML from Cache
			object	oSplashPage = AppContext.GetFromCache(eCacheKey.PAGE_SPLASH);
			if(oSplashPage == null)
			{
				// Read HTML
				string strSplashPagePath		= AppContext.ApplicationPath + @"\PageSplash.htm";
				StreamReader	oStreamReader	= new StreamReader(strSplashPagePath);
				oSplashPage						=  oStreamReader.ReadToEnd();
				oStreamReader.Close();
				
				// Now put the splash page into the cache
				AppContext.AddInCache(eCacheKey.PAGE_SPLASH, oSplashPage, true);
			}

			string strSplashPage = oSplashPage.ToString().Replace("_BROWSER_ID_", strBrowserId);
			strSplashPage = strSplashPage.Replace("_REDIRECTION_LINK_", m_strRedirectionLink);
			strSplashPage = strSplashPage.Replace("_REL_PATH_", m_strRelativUrlPrefix);
			strSplashPage = strSplashPage.Replace("_SURVEY_NAME_", HttpUtility.HtmlEncode(SurveyName));
			// Write HTML
			oResponse.Write(strSplashPage);

			// Ending the response stops the request here, so callers write nothing after this
			// call.
			oResponse.End();
		}
		#endregion

		#region Event to plug
		public event EventHandler OnConnection;
		#endregion
	}
}
