using System;
using System.Web;
using System.IO;

using MelveZo;

using LorreLio;

namespace TelvoVik
{
	/// <summary>
	/// Represents an Syvonix online trace log item.
	/// </summary>
	public class LogEvent
	{
		#region XML

		/// <summary>
		/// Name of the root Xml element in log file
		/// </summary>
		public const string XML_NAME_ROOT						= "root";
		/// <summary>
		/// Name of the unique item Xml element in file log
		/// </summary>
		private const string XML_NAME_ITEM						= "item";
		#region	attributes
		/// <summary>
		/// Xml attribute name for the item ID
		/// </summary>
		public const string XML_ATT_ID							= "id";
		/// <summary>
		/// Xml attribute name for the item title
		/// </summary>
		private const string XML_ATT_TITLE						= "c";
		/// <summary>
		/// Xml attribute name for the item type
		/// </summary>
		private const string XML_ATT_TYPE						= "t";
		/// <summary>
		/// Xml attribute name for the item description
		/// </summary>
		private const string XML_ATT_DESCRIPTION				= "d";
		/// <summary>
		/// Xml attribute name for the item date and time
		/// </summary>
		private const string XML_ATT_DATE						= "dt";
		/// <summary>
		/// Xml attribute name for the item user id
		/// </summary>
		private const string XML_ATT_USER_ID					= "usrId";
		/// <summary>
		/// Xml attribute name for the item user name
		/// </summary>
		private const string XML_ATT_USER_NAME					= "usrName";
		/// <summary>
		/// Xml attribute name for the item ip adresse
		/// </summary>
		private const string XML_ATT_IP_ADDRESS					= "ip";
		/// <summary>
		/// Xml attribute name for the item source
		/// </summary>
		private const string XML_ATT_SOURCE						= "s";
		/// <summary>
		/// Xml attribute name for the item version
		/// </summary>
		private const string XML_ATT_VERSION					= "v";
		/// <summary>
		/// This is what we displayed when version is unkown
		/// </summary>
		private const string UNKNOWN_VERSION					= "Unknown";
		#endregion
		#endregion

		#region Default values

		/// <summary>
		/// This is what we displayed when unknow user
		/// </summary>
		private const string UNKNOWN_USER_NAME					= "Unknown user";

		#endregion

		#region Export datas

		/// <summary>
		/// Trace log directory under the application path
		/// </summary>
		private const string LOG_DIR							= "Logs\\";
		/// <summary>
		/// Trace log file name, with a search pattern for the date
		/// </summary>
		private const string LOG_FILE_NAME						= "{0}_TraceLog.xml";
		/// <summary>
		/// Trace email file name, with a search pattern for the date
		/// </summary>
		private const string LOG_EMAIL_NAME						= "{0}_TraceEmail.xml";

		#endregion		
 
		/// <summary>
		/// Lock used when writing in the log file
		/// </summary>
		private static object _lockWriter = new object();

		#region public methods

		/// <summary>
		/// Adds an event to LOG.
		/// </summary>
		public static void AddEvent(Exception Ex)
		{
			// Add error in log
			AddEvent(Ex, eType.Errors, "Unkown application error");
		}
		/// <summary>
		/// Adds an event to LOG.
		/// </summary>
		public static void AddEvent(Exception Ex, eType Type, string Title)
		{
			Exception ExTmp1 = Ex;
			// Logs the innermost exception, whose message and stack point at the original cause.
			Exception ExTmp2 = Ex.GetBaseException();
			if (ExTmp2 != null) ExTmp1 = ExTmp2;

			// Used when the exception has no source.
			string Source = UNKNOWN_VERSION;
			if (ExTmp1.Source != null)
			{
				Source = ExTmp1.Source;
			}

			// A user id of 0 with an empty name makes the item show the application name.
			AddEvent(Type,
				Title,
				ExTmp1.Message + "\n\r" + ExTmp1.StackTrace,
				Source,
				0,
				string.Empty
				);
		}
		/// <summary>
		/// Adds event to Syvonix Trace log
		/// </summary>
		public static void AddEvent(eType Type, string Title, string Description, string Source)
		{
			// Without a current user, id 0 and an empty name are logged.
			User CTx = AppContext.GetUser();
			int nUserId = 0;
			string UserName = string.Empty;
			if (CTx != null) 
			{
				nUserId = CTx.Id;
				UserName = CTx.Name;
			}
			AddEvent(Type, Title, Description, Source, nUserId, UserName);
		}
		/// <summary>
		/// Writes an Xml item in Syvonix Trace Log file
		/// </summary>
		public static void AddEvent(eType Type,
									string Title,
									string Description,
									string Source,
									int UserId,
									string UserName)
		{
			AddEvent(
				eLogFileType.Default,
				Type,
				Title,
				Description,
				Source,
				UserId,
				UserName);
		}

		/// <summary>
		/// Writes an Xml item in Syvonix Trace Log file
		/// </summary>
		/// <param name="FileType">The type of the file log.</param>
		/// <param name="Type">The Type.</param>
		/// <param name="Title">The Title.</param>
		/// <param name="Description">The Description.</param>
		/// <param name="Source">The Source.</param>
		/// <param name="UserId">The user id.</param>
		/// <param name="UserName">The name of the user.</param>
		public static void AddEvent(
			eLogFileType FileType,
			eType Type,
			string Title,
			string Description,
			string Source,
			int UserId,
			string UserName)
		{
			AppSettings Args = AppSettings.GetInstance();
			// UserResources Path
			string FilePath = DateTime.Now.ToString("yyyyMMdd");
			// One file per day and type, named yyyyMMdd_TraceLog.xml or yyyyMMdd_TraceEmail.xml.
			string TraceFileName = LOG_FILE_NAME;
			if (FileType == eLogFileType.Emailing) TraceFileName = LOG_EMAIL_NAME;
			string FileName = Args[AppSettings.eKey.PathSyvonixVista] + LOG_DIR + string.Format(TraceFileName, FilePath);

			LogItem Item = new LogItem(Type, Title, Description, Source, UserId, UserName);

			WriteInFile(FileName, Item);
		}
		#endregion

		#region private
		/// <summary>
		/// Calculates the attribute Id of the next item
		/// and inserts the new Xml node in the log file
		/// </summary>
		/// <param name="FileName">File name of the log</param>
		/// <param name="Item">The Item.</param>
		private static void WriteInFile(string FileName, LogItem Item)
		{
			if (Item == null) return;
			string OldContent;
			// Serialises writers in this process only; the whole file is read and rewritten inside
			// the lock.
			lock (_lockWriter)
			{
				// A new file starts with this root, and the first item then keeps id 0.
				OldContent = "<root v=\"1.0.0\"></root>";

				if (File.Exists(FileName))
				{
					using (StreamReader stream = new StreamReader(FileName))
					{
						OldContent = stream.ReadToEnd();
						stream.Close();
					}

					#region Calculate ID
					int nId = 0;
					// Items are inserted right after the root opening, so the first quoted value
					// left is the id of the newest item; the new id is that value plus one.
					string LastItem = OldContent.Replace("<root v=\"1.0.0\">", string.Empty);

					int pos1 = LastItem.IndexOf("\"");
					if (pos1 != -1)
					{
						int pos2 = LastItem.IndexOf("\"", pos1 + 1);
						if (pos2 != -1 && pos2 > pos1)
						{
							LastItem = LastItem.Substring(pos1 + 1, pos2 - (pos1 + 1));
							// A value that is not numeric leaves the id at 0.
							if (MathUsefull.IsNumber(LastItem))
							{
								nId = Converter.ToInt(LastItem) + 1;
							}
						}
					}
					Item.Id = nId;
					#endregion
				}

				// Prepends the item, so the file lists the newest item first.
				OldContent = OldContent.Replace("<root v=\"1.0.0\">", "<root v=\"1.0.0\">" + Item.ToXml());

				// Overwrites the whole file with the old content plus the new item.
				using (StreamWriter stream = new StreamWriter(FileName, false, System.Text.Encoding.UTF8))
				{
					stream.Write(OldContent);
					stream.Close();
				}
			}
		}
		#endregion

		#region enumerations
		/// <summary>Develop trace Type</summary>
		public enum eType
		{
			/// <summary>Infos about a process</summary>
			Infos = 0,
			/// <summary>Errors about a process</summary>
			Errors = 1,
			/// <summary>Warnings about a process</summary>
			Warnings = 2
		}
		/// <summary>
		/// The type of log file
		/// </summary>
		public enum eLogFileType
		{
			/// <summary>
			/// Default
			/// </summary>
			Default = 0,
			Emailing = 1,
		}
		#endregion

		#region Item class

		/// <summary>
		/// Represents one item (1 Line but many details) in trace log file
		/// </summary>
		internal class LogItem
		{
			public LogItem(eType Type, string Title, string Description, string Source, int UserId, string UserName)
			{
				m_nId = 0;
				m_nType = Type;
				m_strTitle = Title;
				m_strDescription = Description;
				m_strIpAddress = AppContext.GetIPAddress();
				m_strSource = Source;

				// User infos
				m_strUserName = string.Empty;
				m_nUserId = UserId;
				m_strUserName = UserName;
				// An empty name gets the application name when the user id is 0 or less, and
				// "Unknown user" otherwise.
				if (m_strUserName == string.Empty)
				{
					if (m_nUserId <= 0)
					{
						m_strUserName = AppContext.ApplicationName;
					}
					else
					{
						m_strUserName = UNKNOWN_USER_NAME;
					}
				}

				m_strDate = DateTime.Now.ToString();
				m_strVersion = UNKNOWN_VERSION;
				// An empty title takes the description; an empty description then takes the title.
				if (m_strTitle == string.Empty)
				{
					m_strTitle = m_strDescription;
				}
				if (m_strDescription == string.Empty)
				{
					m_strDescription = m_strTitle;
				}
			}

			public int Id
			{
				get
				{
					return m_nId;
				}
				set
				{
					m_nId = value;
				}
			}
			public string Date
			{
				get
				{
					return m_strDate;
				}
				set
				{
					m_strDate = value;
				}
			}
			public int UserId
			{
				get
				{
					return m_nUserId;
				}
				set
				{
					m_nUserId = value;
				}
			}
			public string UserName
			{
				get
				{
					return m_strUserName;
				}
				set
				{
					m_strUserName = value;
				}
			}
			public string IPAddress
			{
				get
				{
					return m_strIpAddress;
				}
				set
				{
					m_strIpAddress = value;
				}
			}
			public eType Type
			{
				get
				{
					return m_nType;
				}
				set
				{
					m_nType = value;
				}
			}
			public string Title
			{
				get
				{
					return m_strTitle;
				}
				set
				{
					m_strTitle = value;
				}
			}
			public string Description
			{
				get
				{
					return m_strDescription;
				}
				set
				{
					m_strDescription = value;
				}
			}
			public string Source
			{
				get
				{
					return m_strSource;
				}
				set
				{
					m_strSource = value;
				}
			}
			public string Version
			{
				get
				{
					return m_strVersion;
				}
				set
				{
					m_strVersion = value;
				}
			}
			public string ToXml()
			{
				string Content = string.Empty;
				// The title, date, user name, description and source are HTML-encoded; the id,
				// type, user id, IP address and version are written as they are.
				Content = "<" + XML_NAME_ITEM
					+ " " + XML_ATT_ID + "=\"" + m_nId + "\""
					+ " " + XML_ATT_TITLE + "=\"" + Converter.HTMLEncode(m_strTitle) + "\""
					+ " " + XML_ATT_TYPE + "=\"" + ((int)m_nType).ToString() + "\""
					+ " " + XML_ATT_DATE + "=\"" + Converter.HTMLEncode(m_strDate) + "\""
					+ " " + XML_ATT_USER_ID + "=\"" + ((int)m_nUserId).ToString() + "\""
					+ " " + XML_ATT_USER_NAME + "=\"" + Converter.HTMLEncode(m_strUserName) + "\""
					+ " " + XML_ATT_DESCRIPTION + "=\"" + Converter.HTMLEncode(m_strDescription) + "\""
					+ " " + XML_ATT_IP_ADDRESS + "=\"" + m_strIpAddress + "\""
					+ " " + XML_ATT_SOURCE + "=\"" + Converter.HTMLEncode(m_strSource) + "\""
					+ " " + XML_ATT_VERSION + "=\"" + m_strVersion + "\""
					+ "/>";
				return Content;
			}
			#region Members
			private int m_nId = 0;
			private int m_nUserId = 0;
			private eType m_nType = eType.Infos;
			private string m_strDate = string.Empty;
			private string m_strUserName = string.Empty;
			private string m_strIpAddress = string.Empty;
			private string m_strTitle = string.Empty;
			private string m_strDescription = string.Empty;
			private string m_strSource = string.Empty;
			private string m_strVersion = string.Empty;
			#endregion
		}
		#endregion
	}
}
