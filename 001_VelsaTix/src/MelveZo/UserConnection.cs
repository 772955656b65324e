/*
 * Signs a web user into the session manager by one of four routes: the Windows identity checked
 * against Active Directory, a login and password, an existing session id, or a single sign-on key.
 * Each successful route passes the session id to InitializeSession. That method loads the user,
 * replaces an unusable language, writes the SessionId and encrypted UsrCook cookies, registers the
 * session in AppContext and raises OnConnection. The caller then gets either the cached splash
 * page with its placeholders filled or, for fast entry, a direct redirect. Failed routes return
 * false and leave a message in LastException.
 */
using System;
using System.Web;
using System.IO;
using System.Text;
using System.DirectoryServices;
using System.Security.Principal;
using DorreVan;
using DalnoVia;
using TelvoVik;
using VelreNix.Cryptography;
using LorreLio;

namespace MelveZo
{
	public class UserConnection
	{
		#region Constructor

		/// <summary>
		/// Stores the redirection link and relative URL prefix that RedirectToSplashPage writes
		/// into the splash page. It also stores the translation table that the session-manager
		/// error paths read their messages from, so those paths need this constructor rather than
		/// the empty one.
		/// </summary>
		public UserConnection(string RedirectionLink, Translation MyTranslation, string RelativUrlPrefix)
		{
			m_strRedirectionLink = RedirectionLink;
			m_MyTranslation = MyTranslation;
			m_strRelativUrlPrefix = RelativUrlPrefix;
		}

		public UserConnection()
		{
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Holds the message of the most recent failed call. Successful calls do not clear it, so
		/// read it only after a method has returned false.
		/// </summary>
		public Exception LastException
		{
			get { return m_MyLastException; }
		}

		#endregion Properties

		#region Methods
		
		/// <summary>
		/// Strips the domain from the Windows identity, confirms the account in Active Directory
		/// and opens a session for it. An account that is not found reaches the session manager as
		/// an empty alias.
		/// </summary>
		public bool ConnectWithActiveDirectory(IPrincipal User)
		{
			string strUserAlias = ActiveDirectoryWrapper.GetCurrentSAMAccountName(User);

			// check is this user is known by syvonix
			ISessionCom SessionCom = SessionComFactory.GetClientSession();
			string SessionId = SessionCom.CreateNewActiveDirectorySession(
				strUserAlias
				);
			// An empty id means refusal. A non-zero ExceptionNumber selects a translated message
			// by key (for example, number 3 gives "errSession3"); otherwise the session manager is
			// reported as closed.
			if (SessionId == string.Empty)
			{
				if (SessionCom.ExceptionNumber != 0)
					m_MyLastException = new Exception(m_MyTranslation["errSession" + SessionCom.ExceptionNumber]);
				else
					m_MyLastException = new Exception(m_MyTranslation["MsgSessionManagerClose"]);
				return false;
			}

			// RedirectToSplashPage calls Response.End, which in classic ASP.NET aborts the request
			// thread, so the return below is normally not reached.
			InitializeSession(SessionId);
			RedirectToSplashPage(string.Empty);



			return true;
		}


		/// <summary>
		/// Handles the support account before normal login. Both support branches return false and
		/// report only through LastException; the second one first unloads the application domain
		/// and asks the manager service to update.
		/// </summary>
		public bool Connect(string Login, string Password, bool IsForceConnection)
		{
			#region Check if it's support account
			AppSettings appSettings = AppSettings.GetInstance();
			//Manifest
			Manifest mftAVS = new Manifest(appSettings[AppSettings.eKey.PATHSyvonixCtrl] + "manifest.xml");
			ManifestInfo mftInfo = mftAVS["SyvonixVista"];
			if ( Login == "syvonixSupport" && Password == "SUPPORT_PASSWORD_PLACEHOLDER")
			{
				//Check if the manifest info can be found
				if (mftInfo == null)
				{
					m_MyLastException = new Exception("Cannot found the manifest informations");
					return false;
				}
	
				//Check if it's open
				if (Converter.ToBoolean(appSettings[AppSettings.eKey.AllowSupportAccount]) == false)
				{
					//it's for support
					m_MyLastException = new Exception("The support account is disable");
					return false;
				}

				//it's for support
				m_MyLastException = new Exception("The version of support account is " + mftInfo.Informations["supportVersion"].ToString());

				return false;
			}

			if (Login == "syvonixSupport" && Password == "UPDATE_PASSWORD_PLACEHOLDER")
			{
				//Check if it's open
				if (Converter.ToBoolean(appSettings[AppSettings.eKey.AllowSupportAccount]) == false)
				{
					m_MyLastException = new Exception("The support account is disable");
					return false;
				}

				//it's for support
				System.Web.HttpRuntime.UnloadAppDomain();
				IRemoteCall remoteCall = RemoteFactory.GetRemoteCall(DalnoVia.eRemoteService.SyvonixVistaManager);
				remoteCall.Call("DevGate_DoUpdate!");
				m_MyLastException = new Exception("The update is processing, refresh the page to know if it's done.");
				return false;
			}
			#endregion Check if it's support account

			//Create an instance of ISessionCom
			ISessionCom SessionCom = SessionComFactory.GetClientSession();

			//Create a new session
			string SessionId = SessionCom.CreateNewSession(Login, Password, IsForceConnection);
			// A refused login records a translated message, as in the directory route. When a
			// login was typed it also logs a warning naming that login; an empty login leaves no
			// log entry.
			if (SessionId == string.Empty)
			{
				//Verify if it's a legal exception
				if (SessionCom.ExceptionNumber != 0)
					m_MyLastException = new Exception(m_MyTranslation["errSession" + SessionCom.ExceptionNumber]);
				else
					m_MyLastException = new Exception(m_MyTranslation["MsgSessionManagerClose"]);

				//Trace error message
				if (Login != string.Empty)
					LogEvent.AddEvent(LogEvent.eType.Warnings, 
						"User try to connect",
						"A user try to connect with the login '" + Login + "'",
						"VelsaTix.MelveZo.UserConnection.Connect()");
				return false;
			}
			InitializeSession(SessionId);
			RedirectToSplashPage(string.Empty);
			return true;
		}

		/// <summary>
		/// Attaches the request to a session in one of two ways. It reuses an existing id, accepted
		/// only when GetSessionState reports a non-zero state, or it creates a session from a
		/// single sign-on key.
		/// </summary>
		public bool Connect(UserConnection.ConnectionType ConnectionType, string SSOKeyOrSessionId, 
			bool IsFastEntry, string SurveyName)
		{
			//Create an instance of ISessionCom
			ISessionCom SessionCom = SessionComFactory.GetClientSession();
			string SessionId = string.Empty;
			if (ConnectionType == ConnectionType.BySessionId)
			{
				SessionId = SSOKeyOrSessionId;
				int SessionState = SessionCom.GetSessionState(SessionId);
				if (SessionState == 0)
				{
					m_MyLastException = new Exception("Unknown session id");
					return false;
				}
			}

			if (ConnectionType == ConnectionType.BySSOKey)
			{
				//Create a new session
				SessionId = SessionCom.CreateNewSSOSession(SSOKeyOrSessionId);
				if (SessionId == string.Empty)
				{
					m_MyLastException = new Exception("Invalid SSO key");
					return false;
				}
			}
			InitializeSession(SessionId);

			// Fast entry skips the splash page and redirects straight to the redirection link,
			// with a fresh GUID in b and the URL-encoded survey name in sry; for example, "My
			// Survey" becomes sry=My+Survey. Redirect with true ends the response.
			if (IsFastEntry)
			{
				HttpResponse Response = HttpContext.Current.Response;
				string IdWave = Guid.NewGuid().ToString();
				string Url = m_strRedirectionLink + string.Format("?b={0}&sry={1}", 
					HttpUtility.UrlEncode(IdWave), HttpUtility.UrlEncode(SurveyName));
				Response.Redirect(Url, true);
			}
			else
			{
				RedirectToSplashPage(SurveyName);
			}
			return true;
		}

		/// <summary>
		/// Public so that a caller holding a session id can prepare the user context directly.
		/// Returns false when the manager returns no user id or reports an error.
		/// </summary>
		public bool InitializeSession(string SessionId)
		{
			//Create an instance of ISessionCom
			ISessionCom SessionCom = SessionComFactory.GetClientSession();

			int UsrId = SessionCom.GetUserId(SessionId);
			if (UsrId == 0 || SessionCom.ExceptionNumber != 0)
			{
				m_MyLastException = new Exception("Cannot obtain the id of user");
				return false;
			}

			User MyUser = new User(UsrId);

			HttpRequest Request = HttpContext.Current.Request;
			//delete all the cookies (maybe some cookies are corrupt)
			Request.Cookies.Clear();

			//get the language id of user language
			ILanguage MyLanguage = LanguageFactory.GetLanguage(MyUser.LanguageId);
			

			// A language that is disabled, deleted or unknown (id 0) is replaced by a fixed
			// default language id. The change is saved to the user record, so later sessions start
			// with it.
			if (MyLanguage.IsDisabled || MyLanguage.IsDeleted || MyLanguage.Id == 0)
			{
				//the user language cannot be use, use the default one
				MyUser.LanguageId = 2057;

				//save user language
				MyUser.Save();

			}

			HttpResponse Response = HttpContext.Current.Response;
			//synchhronize the language in Session and cookie variables
			CryptographyEngine csEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Twofish);
			// Both cookies last two days and are marked Secure only when the current request
			// arrived over HTTPS.
			HttpCookie newCookie = new HttpCookie("SessionId", SessionId);
			//two day
			newCookie.Expires = DateTime.Now.AddDays(2);
			newCookie.Secure = Request.IsSecureConnection;
			Response.Cookies.Add(newCookie);

			// The user id is stored Twofish-encrypted, so whatever reads UsrCook back must decrypt
			// with the same algorithm and key.
			string crypIdUser = csEngine.Encrypt(MyUser.Id.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");

			HttpCookie newCookie2 = new HttpCookie("UsrCook", crypIdUser);
			//two day
			newCookie2.Expires = DateTime.Now.AddDays(2);
			newCookie2.Secure = Request.IsSecureConnection;
			Response.Cookies.Add(newCookie2);


			// The AppContext session is registered before OnConnection fires, so handlers can
			// already reach it. The event is raised with null event arguments.
			AppContext.CreateSession(SessionId, MyUser, null);
			if (OnConnection != null)
				OnConnection(this, null);
			return true;
		}



		/// <summary>
		/// Replaces the whole response with the splash page. The HTML template is read from
		/// PageSplash.htm in the application folder on first use and kept in the AppContext cache
		/// under "splashPage"; later calls reuse the cached text.
		/// </summary>
		private void RedirectToSplashPage(string SurveyName)
		{
			HttpResponse Response = HttpContext.Current.Response;
			string IdWait = Guid.NewGuid().ToString();
			Response.Clear();

			object objSplashPage = AppContext.GetFromCache("splashPage");
			if (objSplashPage == null)
			{
				string strFileName = AppContext.ApplicationPath + "\\PageSplash.htm";
				StreamReader srSplashPage = new StreamReader(strFileName);
				objSplashPage = srSplashPage.ReadToEnd();
				srSplashPage.Close();
				AppContext.AddInCache("splashPage", objSplashPage, true);
			}

			// Each placeholder is replaced everywhere it occurs. _BROWSER_ID_ gets a fresh GUID,
			// _REDIRECTION_LINK_ and _REL_PATH_ get the constructor values as given, and
			// _SURVEY_NAME_ gets the HTML-encoded survey name.
			string strResponse = objSplashPage.ToString().Replace("_BROWSER_ID_", IdWait);

			strResponse = strResponse.Replace("_REDIRECTION_LINK_", m_strRedirectionLink);

			strResponse = strResponse.Replace("_REL_PATH_", m_strRelativUrlPrefix);
			strResponse = strResponse.Replace("_SURVEY_NAME_", HttpUtility.HtmlEncode(SurveyName));

			Response.Write(strResponse);
			// Ending the response here means nothing after a call to this method runs in the
			// normal flow.
			Response.End();
		}

		#endregion Methods

		#region Event Python

		//Create the event OnConnection
		public event System.EventHandler OnConnection;
		#endregion Event Python

		#region Enumerations

		/// <summary>
		/// Selects how Connect interprets its key argument: 1 treats it as an existing session id,
		/// 2 as a single sign-on key.
		/// </summary>
		public enum ConnectionType { BySessionId=1, BySSOKey=2};
		#endregion Enumerations

		#region ActiveDirectoryWrapper
		/// <summary>
		/// Looks up Windows accounts in Active Directory, using the directory path and
		/// authentication type from the application settings.
		/// </summary>
		private sealed class ActiveDirectoryWrapper
		{
			/// <summary>
			/// Returns a directory root for searches, or null when the path is "auto" and the
			/// default naming context cannot be read. The authentication type setting is read as
			/// the integer value of AuthenticationTypes.
			/// </summary>
			private static DirectoryEntry GetDirectoryEntry()
			{
				AppSettings appSettings = AppSettings.GetInstance();

				string strAuthenticationType = appSettings[AppSettings.eKey.ActiveDirectoryAuthenticationType];
				string strDirectoryPath = appSettings[AppSettings.eKey.ActiveDirectoryPath];

				AuthenticationTypes authenticationType = (AuthenticationTypes)Converter.ToInt(strAuthenticationType);
				
				if (strDirectoryPath == "auto")
				{
					try
					{
						//"LDAP://rootDSE" is a technique to retrieve the defaultNamingContext
						DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE");
						strDirectoryPath = "LDAP://" + rootDSE.Properties["defaultNamingContext"].Value.ToString();
					}
					catch(Exception e)
					{
						LogEvent.AddEvent(e);
						return null;
					}
				}

				DirectoryEntry directoryEntry = new DirectoryEntry();
				directoryEntry.Path = strDirectoryPath;
				directoryEntry.AuthenticationType = authenticationType;

				return directoryEntry;
			}

			/// <summary>
			/// Escapes the characters that have meaning in an LDAP search filter so that they match
			/// literally; for example, a*b becomes a\2ab. Null gives an empty string.
			/// </summary>
			private static string EscapeLdapFilterValue(string Value)
			{
				if (Value == null)
					return string.Empty;
				StringBuilder sbEscaped = new StringBuilder();
				foreach (char ch in Value)
				{
					switch (ch)
					{
						case '\\': sbEscaped.Append("\\5c"); break;
						case '*': sbEscaped.Append("\\2a"); break;
						case '(': sbEscaped.Append("\\28"); break;
						case ')': sbEscaped.Append("\\29"); break;
						case '\0': sbEscaped.Append("\\00"); break;
						default: sbEscaped.Append(ch); break;
					}
				}
				return sbEscaped.ToString();
			}

			/// <summary>
			/// Returns true only when the search finds at least one person-category user with that
			/// account name. A missing directory root gives false, and so does a failed search,
			/// which is logged.
			/// </summary>
			private static bool IsUserExist(string UserName)
			{
				DirectoryEntry directoryEntry = GetDirectoryEntry();
				bool result = false;
				if (directoryEntry != null)
				{
					using (directoryEntry)
					using (DirectorySearcher directorySearcher = new DirectorySearcher())
					{
						directorySearcher.SearchRoot = directoryEntry;
						directorySearcher.Filter = string.Format("(&(objectCategory=person)(objectClass=user) (sAMAccountName={0}))", EscapeLdapFilterValue(UserName));
						SearchResultCollection searchResults = null;


						try
						{
							//Find
							searchResults = directorySearcher.FindAll();
						}
						catch (Exception e)
						{
							LogEvent.AddEvent(e);
							return false;
						}
						using (searchResults)
						{
							result = searchResults.Count > 0;
						}
					}
				}
				return result;
			}
		
		
			/// <summary>
			/// Drops everything up to the first backslash, so DOMAIN\alias becomes alias. A name
			/// with no backslash, or one starting with a backslash, is kept whole. An empty name,
			/// or one not found in the directory, yields an empty string.
			/// </summary>
			public static string GetCurrentSAMAccountName(IPrincipal User)
			{
				string result = User.Identity.Name;
				int e = result.IndexOf(@"\");
				if (e > 0)
				{
					result = result.Remove(0,e+1);
				}

				if (result != string.Empty && IsUserExist(result))
				{
					return result;
				}
				else
				{
					return string.Empty;
				}
			}
		}
		#endregion ActiveDirectoryWrapper

		#region private variables
		private Translation m_MyTranslation;
		private string m_strRedirectionLink = string.Empty;

		private string m_strRelativUrlPrefix = string.Empty;

		//Last error
		private Exception m_MyLastException;
		#endregion
	}
}
