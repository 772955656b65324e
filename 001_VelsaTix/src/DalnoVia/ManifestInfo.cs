using System;
using System.Xml;
using System.Collections;
using MelveZo;

namespace DalnoVia
{
	/// <summary>
	/// Use to storage informations about the releases
	/// </summary>
	public class ManifestInfo
	{
		#region Variables

		/// <summary>
		/// Set or get the name of the application
		/// </summary>
		private string			m_strName				= string.Empty;
		/// <summary>
		/// Set or get the version of the application
		/// </summary>
		private string			m_strVersion			= string.Empty;
		/// <summary>
		/// Set the minimum version comatible
		/// </summary>
		private string			m_strCompatVersion		= string.Empty;
		/// <summary>
		/// Set the release date
		/// </summary>
		private double			m_dtReleaseDate;
		/// <summary>
		/// Set or get the update level
		/// </summary>
		private eUpdateLevel	m_nUpdateLevel;
		/// <summary>
		/// Set or get all descriptions
		/// </summary>
		private HashList	    m_arrDescriptions		= new HashList();
		/// <summary>
		/// Set or get all links to the details
		/// </summary>
		private HashList		m_arrLinkToDetails		= new HashList();

		/// <summary>
		/// A struct cannot declare a parameterless constructor, so the dummy string constructor is
		/// used to make sure the list exists.
		/// </summary>
		private UpdateFiles		m_arrUpdateFiles		= new UpdateFiles(string.Empty);

		private HashList		m_arrInfos				= new HashList();

		#endregion

		#region Constants
		private const string XML_TAG_ROOT				= "app";
		private const string XML_ATT_APP_NAME			= "name";
		private const string XML_ATT_APP_VERSION		= "version";
		private const string XML_ATT_APP_COMPAT_VERSION = "compatVersion";
		private const string XML_ATT_APP_RELEASE_DATE	= "releaseDate";
		private const string XML_ATT_APP_UPDATE_LEVEL	= "updateLevel";
		private const string XML_TAG_DESCRIPTION		= "description";
		private const string XML_ATT_LANGUAGE			= "languageId";
		private const string XML_TAG_DETAILS_LINK		= "detailsUrl";
		private const string XML_TAG_UPDATE_FILES		= "updateFiles";
		private const string XML_TAG_UPDATE_FILE		= "file";
		private const string XML_ATT_UPDATE_FILE_HASH_VALUE		= "hashValue";
		private const string XML_ATT_UPDATE_FILE_HASH_ALGO		= "hashAlgo";
		private const string XML_ATT_UPDATE_FILE_URL    = "url";
		private const string XML_ATT_UPDATE_FILE_LOCAL_PATH     = "localPath";
		private const string XML_TAG_INFOS				= "infos";
		#endregion

		#region Constructors

		/// <summary>
		/// Create a new instance on the object
		/// </summary>
		public ManifestInfo()
		{
		}

		/// <summary>
		/// Create a new instance on the object based on a xml node
		/// </summary>
		/// <param name="Node"></param>
		public ManifestInfo(XmlNode Node)
		{
			// Each attribute is optional; a missing one keeps the default: empty strings, a
			// release date of 0 and the update level hard (0).
			if (Node.Attributes[XML_ATT_APP_NAME] != null) 
			{
				m_strName = Node.Attributes[XML_ATT_APP_NAME].Value;
			}
			if (Node.Attributes[XML_ATT_APP_VERSION] != null) 
			{
				m_strVersion = Node.Attributes[XML_ATT_APP_VERSION].Value;
			}
			if (Node.Attributes[XML_ATT_APP_COMPAT_VERSION] != null) 
			{
				m_strCompatVersion = Node.Attributes[XML_ATT_APP_COMPAT_VERSION].Value;
			}
			if (Node.Attributes[XML_ATT_APP_RELEASE_DATE] != null) 
			{
				m_dtReleaseDate = Converter.ToDouble(Node.Attributes[XML_ATT_APP_RELEASE_DATE].Value);
			}
			if (Node.Attributes[XML_ATT_APP_UPDATE_LEVEL] != null) 
			{
				// The number is cast to the enum directly, so a value other than 0, 5 or 10 is
				// kept as it is.
				m_nUpdateLevel = (eUpdateLevel)Converter.ToInt(Node.Attributes[XML_ATT_APP_UPDATE_LEVEL].Value);
			}
		
			for (int l=0;l<Node.ChildNodes.Count;l++)
			{
				// A description or link without a language id is ignored, and for a repeated
				// language id only the first one is kept.
				if (Node.ChildNodes[l].Name == XML_TAG_DESCRIPTION && Node.ChildNodes[l].Attributes[XML_ATT_LANGUAGE] != null)
				{
					string desc		= Node.ChildNodes[l].Attributes[XML_ATT_LANGUAGE].Value;
					if (!m_arrDescriptions.ContainsKey(desc)) 
					{
						m_arrDescriptions.Add(desc, Node.ChildNodes[l].InnerText);
					}
				}
				if (Node.ChildNodes[l].Name == XML_TAG_DETAILS_LINK && Node.ChildNodes[l].Attributes[XML_ATT_LANGUAGE] != null) 
				{
					string link = Node.ChildNodes[l].Attributes[XML_ATT_LANGUAGE].Value;

					if (!m_arrLinkToDetails.ContainsKey(link)) 
					{
						m_arrLinkToDetails.Add(link, Node.ChildNodes[l].InnerText);
					}
				}
				if (Node.ChildNodes[l].Name == XML_TAG_INFOS)
				{
					// The infos element is handed to the list as its own XML, using the same tag
					// name that ToXml writes.
					m_arrInfos.FromXml(Node.ChildNodes[l].OuterXml, XML_TAG_INFOS, string.Empty, string.Empty, string.Empty);
				}
				if (Node.ChildNodes[l].Name == XML_TAG_UPDATE_FILES) 
				{
					// If several update file blocks appear, only the last one is kept.
					m_arrUpdateFiles = new UpdateFiles(Node.ChildNodes[l]);
				}
			}

		}
		#endregion

		#region Public properties

		/// <summary>
		/// Get or set the name of the information
		/// </summary>
		public string Name
		{
			get
			{
				return m_strName;
			}
			set
			{
				m_strName = value;
			}
		}

		/// <summary>
		/// Get or set the version number
		/// </summary>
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
		
		/// <summary>
		/// Get or set the minimum version compatible
		/// </summary>
		public string CompatVersion
		{
			get
			{
				return m_strCompatVersion;
			}
			set
			{
				m_strCompatVersion = value;
			}
		}

		/// <summary>
		/// Get or set the release date
		/// </summary>
		public double ReleaseDate
		{
			get
			{
				return m_dtReleaseDate;
			}
			set
			{
				m_dtReleaseDate = value;
			}
		}

		/// <summary>
		/// Get or set the update level
		/// </summary>
		public eUpdateLevel UpdateLevel
		{
			get
			{
				return m_nUpdateLevel;
			}
			set
			{
				m_nUpdateLevel = value;
			}
		}

		/// <summary>
		/// Get the list of the file need by this release
		/// </summary>
		public UpdateFiles FilesForUpdate
		{
			get
			{
				return m_arrUpdateFiles;
			}
			set
			{
				m_arrUpdateFiles = value;
			}
		}

		/// <summary>
		/// Get or set some informations
		/// </summary>
		public HashList  Informations
		{
			get
			{
				return m_arrInfos;
			}
			set
			{
				m_arrInfos = value;
			}
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Get the description
		/// </summary>
		/// <param name="LanguageId"></param>
		/// <returns></returns>
		public string GetDescription(int LanguageId)
		{
			// Language ids are stored as their decimal strings, so 1036 is looked up under the key
			// "1036".
			if (!m_arrDescriptions.ContainsKey(LanguageId.ToString()))
				return string.Empty;
			
			return m_arrDescriptions[LanguageId.ToString()].ToString();
		}

		/// <summary>
		/// Set the description
		/// </summary>
		/// <param name="LanguageId"></param>
		/// <param name="Description"></param>
		public void SetDescription(int LanguageId, string Description)
		{
			if (m_arrDescriptions.ContainsKey(LanguageId.ToString()))
			{
				m_arrDescriptions[LanguageId.ToString()] = Description;
				return;
			}
			m_arrDescriptions.Add(LanguageId.ToString(), Description);
		}
		
		/// <summary>
		/// Get the link to the details
		/// </summary>
		/// <param name="LanguageId"></param>
		/// <returns></returns>
		public string GetDetailsLink(int LanguageId)
		{
			if (!m_arrLinkToDetails.ContainsKey(LanguageId.ToString()))
				return string.Empty;
			
			return m_arrLinkToDetails[LanguageId.ToString()].ToString();
		}

		/// <summary>
		/// Set the link to the details
		/// </summary>
		/// <param name="LanguageId"></param>
		/// <param name="Link"></param>
		public void SetDetailsLink(int LanguageId, string Link)
		{
			if (m_arrLinkToDetails.ContainsKey(LanguageId.ToString()))
			{
				m_arrLinkToDetails[LanguageId.ToString()] = Link;
				return;
			}
			m_arrLinkToDetails.Add(LanguageId.ToString(), Link);
		}

		/// <summary>
		/// Get the current information in a Xml format
		/// </summary>
		/// <returns></returns>
		public string	ToXml()
		{
			string xml = "<"+XML_TAG_ROOT+" "+XML_ATT_APP_NAME+"=\"" + m_strName + "\"";
			xml += " "+XML_ATT_APP_VERSION+"=\"" + m_strVersion + "\"";
			// The comma is replaced so a culture with a decimal comma still writes a dot: 1.5
			// becomes "1,5" and is then written as "1.5".
			xml += " "+XML_ATT_APP_RELEASE_DATE+"=\"" + m_dtReleaseDate.ToString().Replace(",",".") + "\"";
			xml += " "+XML_ATT_APP_COMPAT_VERSION+"=\"" + m_strCompatVersion + "\"";
			// The update level is stored as its number, so hard, soft and quick are written as 0,
			// 5 and 10.
			xml += " "+XML_ATT_APP_UPDATE_LEVEL+"=\"" + ((int)m_nUpdateLevel).ToString() + "\">";

			//---Add the descriptions
			for (int i =0;i<m_arrDescriptions.Count;i++)
			{
				xml += "<"+XML_TAG_DESCRIPTION+" "+XML_ATT_LANGUAGE+"=\"" + m_arrDescriptions.GetKey(i) + "\">";
				// Description and link text are HTML-encoded so that markup characters in them
				// stay inside the element.
				xml += Converter.HTMLEncode(m_arrDescriptions[i].ToString());
				xml += "</"+XML_TAG_DESCRIPTION+">";
			}
			
			//---Add the details link
			for (int i=0; i<m_arrLinkToDetails.Count;i++)
			{
				xml += "<"+XML_TAG_DETAILS_LINK+" "+XML_ATT_LANGUAGE+"=\"" + m_arrLinkToDetails.GetKey(i) + "\">";
				xml += Converter.HTMLEncode(m_arrLinkToDetails[i].ToString());
				xml += "</"+XML_TAG_DETAILS_LINK+">";
			}

			//---Add the infos
			xml += m_arrInfos.ToXml(XML_TAG_INFOS, string.Empty, string.Empty, string.Empty);

			//---Add all file for update
			xml += m_arrUpdateFiles.ToXml();
			xml += "</" + XML_TAG_ROOT+">";

			return xml;
		}

		#endregion

		/// <summary>
		/// List of all update level available
		/// </summary>
		public enum eUpdateLevel
		{
			/// <summary>
			/// A hard update always need the restart of the process
			/// </summary>
			hard  = 0,
			/// <summary>
			/// A soft update can wait until the user restart the process
			/// </summary>
			soft  = 5,
			/// <summary>
			/// A quick update can only affect a few part of the system
			/// </summary>
			quick = 10
		}

		/// <summary>
		/// List of all hash available
		/// </summary>
		public enum eHashAlgorithm
		{
			/// <summary>
			/// No hash
			/// </summary>
			NONE	= 0,
			/// <summary>
			/// use the Sha1 encryption
			/// </summary>
			SHA1	= 1,
			/// <summary>
			/// Use the Md5 encryption
			/// </summary>
			MD5		= 2
		}

		/// <summary>
		/// List of all file need to update the system
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public struct UpdateFiles
		{
			/// <summary>
			/// Copies of this struct share one list, so adding to a copy also changes the original.
			/// </summary>
			private ArrayList m_arrUpdateFiles;
			
			/// <summary>
			/// Create a new instance
			/// </summary>
			/// <param name="dummy"></param>
			public UpdateFiles(string dummy)
			{
				// The argument is ignored; this constructor only exists because a struct cannot
				// declare a parameterless one.
				m_arrUpdateFiles = new ArrayList();
			}
			/// <summary>
			/// Istantifiate the object based on a Xml Node
			/// </summary>
			/// <param name="Node"></param>
			public UpdateFiles(XmlNode Node)
			{
				m_arrUpdateFiles = new ArrayList();
				for (int i=0;i<Node.ChildNodes.Count;i++)
				{
					// Each child element becomes a file entry, whatever its tag name.
					if (Node.ChildNodes[i].NodeType != XmlNodeType.Element) continue;
					Add(new UpdateFile(Node.ChildNodes[i]));
				}
			}

			/// <summary>
			/// Get a files
			/// </summary>
			public UpdateFile this[int Index]
			{
				get
				{
					return (UpdateFile)m_arrUpdateFiles[Index];
				}
				set
				{
					m_arrUpdateFiles[Index] = value;
				}
			}

			/// <summary>
			/// Get the number of objects
			/// </summary>
			public int Count
			{
				get
				{
					return m_arrUpdateFiles.Count;
				}
			}
			
			/// <summary>
			/// Add a new file to the UpdateFiles
			/// </summary>
			/// <param name="File"></param>
			public void Add(UpdateFile File)
			{
				m_arrUpdateFiles.Add(File);
			}
			
			/// <summary>
			/// Clear all the files added
			/// </summary>
			public void Clear()
			{
				m_arrUpdateFiles.Clear();
			}

			/// <summary>
			/// Get All files in a Xml format
			/// </summary>
			/// <returns></returns>
			public string ToXml()
			{
				string xml = "<"+XML_TAG_UPDATE_FILES+">";
				for (int i=0;i<Count;i++)
				{
					xml += this[i].ToXml();
				}
				xml += "</"+XML_TAG_UPDATE_FILES+">";
				return xml;
			}
		}

		/// <summary>
		/// Class use to contain the informations about an update file
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public struct UpdateFile
		{
			private	string			m_strUrl;
			private string			m_strLocalPath;
			private string			m_strHashValue;
			private eHashAlgorithm  m_nHashAlgo;
			
			/// <summary>
			/// Create a new instance of the object
			/// </summary>
			/// <param name="dummy"></param>
			public UpdateFile(string dummy)
			{
				// The argument is ignored; every field starts empty, with no hash.
				m_nHashAlgo		= eHashAlgorithm.NONE;
				m_strHashValue  = string.Empty;
				m_strUrl		= string.Empty;
				m_strLocalPath  = string.Empty;
			}
			
			/// <summary>
			/// Create a new instance of the object based on a Node
			/// </summary>
			/// <param name="Node"></param>
			public UpdateFile(XmlNode Node)
			{
				m_strUrl		= string.Empty;
				m_strLocalPath  = string.Empty;
				m_strHashValue  = string.Empty;
				m_nHashAlgo		= eHashAlgorithm.NONE;

				if (Node.Attributes[XML_ATT_UPDATE_FILE_URL] != null)
				{
					m_strUrl = System.Web.HttpUtility.UrlDecode(Node.Attributes[XML_ATT_UPDATE_FILE_URL].Value);
				}
				if (Node.Attributes[XML_ATT_UPDATE_FILE_LOCAL_PATH] != null)
				{
					m_strLocalPath = System.Web.HttpUtility.UrlDecode(Node.Attributes[XML_ATT_UPDATE_FILE_LOCAL_PATH].Value);
				}

				if (Node.Attributes[XML_ATT_UPDATE_FILE_HASH_VALUE] != null)
				{
					m_strHashValue = Node.Attributes[XML_ATT_UPDATE_FILE_HASH_VALUE].Value;
				}
				if (Node.Attributes[XML_ATT_UPDATE_FILE_HASH_ALGO] != null)
				{
					// The number is cast directly, so a value that is not 0, 1 or 2 is kept as it
					// is.
					m_nHashAlgo = (eHashAlgorithm)Converter.ToInt(Node.Attributes[XML_ATT_UPDATE_FILE_HASH_ALGO].Value);
				}
			}

			/// <summary>
			/// Get or set the remote url to batch to download the file
			/// </summary>
			public string Url
			{
				get
				{
					return m_strUrl;
				}
				set
				{
					m_strUrl = value;
				}
			}

			/// <summary>
			/// Get or set the local path of the file
			/// </summary>
			public string LocalPath
			{
				get
				{
					return m_strLocalPath;
				}
				set
				{
					m_strLocalPath = value;
				}
			}

			/// <summary>
			/// Get or set the hash value
			/// </summary>
			public string HashValue
			{
				get
				{
					return m_strHashValue;
				}
				set
				{
					m_strHashValue = value;
				}
			}
			
			/// <summary>
			/// Get or set the way the hash is compute
			/// </summary>
			public eHashAlgorithm HashAlgo
			{
				get
				{
					return m_nHashAlgo;
				}
				set
				{
					m_nHashAlgo = value;
				}
			}
			
			/// <summary>
			/// Format the current information in an xml string
			/// </summary>
			/// <returns></returns>
			public string ToXml()
			{
				string			xml;
				xml = "<" + XML_TAG_UPDATE_FILE+" ";
				// The url and local path are URL-encoded when written.
				xml += XML_ATT_UPDATE_FILE_URL+"=\""+System.Web.HttpUtility.UrlEncode(m_strUrl) + "\" ";
				xml += XML_ATT_UPDATE_FILE_LOCAL_PATH+"=\"" + System.Web.HttpUtility.UrlEncode(m_strLocalPath) + "\" ";
				xml += XML_ATT_UPDATE_FILE_HASH_ALGO+"=\"" + ((int)m_nHashAlgo).ToString()  + "\" ";
				xml += XML_ATT_UPDATE_FILE_HASH_VALUE+"=\"" + Converter.HTMLEncode(m_strHashValue)  + "\"/>";

				return xml;
			}
		}
	}
}
