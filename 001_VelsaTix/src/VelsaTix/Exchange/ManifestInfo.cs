/*
 * Describes one updatable application: its name, versions, release date and update level,
 * per-language descriptions and detail links, a free-form info list and the files to fetch. The
 * XmlNode constructor reads an app element's attributes and children, and ToXml writes the same
 * shape back, so a record read by Manifest can be saved again. Descriptions and links are stored
 * under the language id as a string, and the int-based getters and setters convert to that form.
 * The nested UpdateFiles and UpdateFile structs carry the file list, with URL and local path
 * URL-encoded in the XML and decoded in memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Web;
using System.Xml;
using VelsaTix.Core;
using HashList = MelveZo.HashList;
using Converter = MelveZo.Converter;

namespace VelsaTix.Exchange
{
	/// <summary>
	/// Contient les informations pour une application pouvant être mise a jour
	/// </summary>
	public class ManifestInfo
	{
		#region XML Tag
		private const string XML_TAG_ROOT			 	= "app";
		private const string XML_ATT_APP_NAME					= "name";
		private const string XML_ATT_APP_VERSION				= "version";
		private const string XML_ATT_APP_COMPAT_VERSION			= "compatVersion";
		private const string XML_ATT_APP_RELEASE_DATE			= "releaseDate";
		private const string XML_ATT_APP_UPDATE_LEVEL			= "updateLevel";
		private const string XML_TAG_DESCRIPTION	=	"description";
		private const string XML_ATT_LANGUAGE				=	"languageId";
		private const string XML_TAG_DETAILS_LINK	=	"detailsUrl";
		private const string XML_TAG_UPDATE_FILES	=	"updateFiles";
		private const string XML_TAG_UPDATE_FILE	=	"file";
		private const string XML_ATT_UPDATE_FILE_HASH_VALUE		= "hashValue";
		private const string XML_ATT_UPDATE_FILE_HASH_ALGO		= "hashAlgo";
		private const string XML_ATT_UPDATE_FILE_URL			= "url";
		private const string XML_ATT_UPDATE_FILE_LOCAL_PATH		= "localPath";
		private const string XML_TAG_INFOS			= "infos";
		#endregion

		#region Members
		// Vars
		private string	m_strName		= string.Empty;
		private string	m_strVersion	= string.Empty;
		private string	m_strCompatVersion = string.Empty;
		private double	m_dtReleaseDate = 0;
		/// <summary>
		/// hard is kept when the XML has no updateLevel attribute.
		/// </summary>
		private eUpdateLevel m_nUpdateLevel = eUpdateLevel.hard;
		private HashList m_arrDescriptions = new HashList();
		private HashList m_arrLinkToDetails = new HashList();
		/// <summary>
		/// Built with the string constructor so that the list exists even when the XML has no
		/// updateFiles element.
		/// </summary>
		private UpdateFiles	m_arrUpdateFiles = new UpdateFiles(string.Empty);
		private HashList	m_arrInfos = new HashList();
		#endregion

		/// <summary>
		/// Leaves every field at its default: empty strings, date 0, level hard and empty lists.
		/// </summary>
		public ManifestInfo()
		{
		}

		public ManifestInfo(XmlNode Node)
		{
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
				// Stored as the enum's integer value; for example, "5" gives soft.
				m_nUpdateLevel = (eUpdateLevel)Converter.ToInt(Node.Attributes[XML_ATT_APP_UPDATE_LEVEL].Value);
			}
			for (int i=0; i<Node.ChildNodes.Count; i++)
			{
				// Children are matched by name only; any other child, including text and comment
				// nodes, is passed over.
				if (Node.ChildNodes[i].Name == XML_TAG_DESCRIPTION)
				{
					if (Node.ChildNodes[i].Attributes[XML_ATT_LANGUAGE] != null)
					{
						string strLanguageId = Node.ChildNodes[i].Attributes[XML_ATT_LANGUAGE].Value;
						// Only the first description per language is kept; a later element with
						// the same languageId is ignored.
						if (!m_arrDescriptions.ContainsKey(strLanguageId))
						{
							m_arrDescriptions.Add(strLanguageId, Node.ChildNodes[i].InnerText);
						}
					}
				}
				if (Node.ChildNodes[i].Name == XML_TAG_DETAILS_LINK)
				{
					if (Node.ChildNodes[i].Attributes[XML_ATT_LANGUAGE] != null)
					{
						string strLanguageId = Node.ChildNodes[i].Attributes[XML_ATT_LANGUAGE].Value;
						// Detail links follow the same first-one-wins rule per language.
						if (!m_arrLinkToDetails.ContainsKey(strLanguageId))
						{
							m_arrLinkToDetails.Add(strLanguageId, Node.ChildNodes[i].InnerText);
						}
					}
				}
				if (Node.ChildNodes[i].Name == XML_TAG_INFOS)
				{
					// The whole infos element, including its own tag, is handed to the HashList
					// parser.
					m_arrInfos.FromXml(Node.ChildNodes[i].OuterXml, XML_TAG_INFOS, string.Empty, string.Empty, string.Empty);
				}
				if (Node.ChildNodes[i].Name == XML_TAG_UPDATE_FILES)
				{
					// A later updateFiles element replaces an earlier one instead of adding to it.
					m_arrUpdateFiles = new UpdateFiles(Node.ChildNodes[i]);
				}
			}
		}

		#region Properties
		public string Name
		{
			get{ return m_strName;}
			set{ m_strName = value;}
		}

		public string Version
		{
			get{ return m_strVersion;}
			set{ m_strVersion = value;}
		}

		public string CompatVersion
		{
			get{ return m_strCompatVersion;}
			set{ m_strCompatVersion = value;}
		}

		public double ReleaseDate
		{
			get{ return m_dtReleaseDate;}
			set{ m_dtReleaseDate = value;}
		}

		public eUpdateLevel UpdateLevel
		{
			get{ return m_nUpdateLevel;}
			set{ m_nUpdateLevel = value;}
		}

		/// <summary>
		/// UpdateFiles is a struct, so the getter returns a copy. The copy holds the same
		/// ArrayList, so Add or Clear on it changes this record's list.
		/// </summary>
		public UpdateFiles	FilesForUpdate
		{
			get{ return m_arrUpdateFiles;}
			set{ m_arrUpdateFiles = value;}
		}

		public HashList	Informations
		{
			get{ return m_arrInfos;}
			set{ m_arrInfos = value;}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns an empty string, not null, when the language has no description.
		/// </summary>
		public string GetDescription(int LanguageId)
		{
			if (!m_arrDescriptions.ContainsKey(LanguageId.ToString()))
				return string.Empty;
			return m_arrDescriptions[LanguageId.ToString()].ToString();
		}

		/// <summary>
		/// Adds or replaces the description under the language's decimal string; for example, 1036
		/// is stored as "1036".
		/// </summary>
		public void SetDescription(int LanguageId, string Description)
		{
			if (m_arrDescriptions.ContainsKey(LanguageId.ToString()))
			{
				m_arrDescriptions[LanguageId.ToString()] = Description;
			}
			else
			{
				m_arrDescriptions.Add(LanguageId.ToString(), Description);
			}
		}

		public string GetDetailsLink(int LanguageId)
		{
			if (!m_arrLinkToDetails.ContainsKey(LanguageId.ToString()))
				return string.Empty;
			return m_arrLinkToDetails[LanguageId.ToString()].ToString();
		}

		public void SetDetailsLink(int LanguageId, string Link)
		{
			if (m_arrLinkToDetails.ContainsKey(LanguageId.ToString()))
			{
				m_arrLinkToDetails[LanguageId.ToString()] = Link;
			}
			else
			{
				m_arrLinkToDetails.Add(LanguageId.ToString(), Link);
			}
		}

		/// <summary>
		/// Attribute names match those read by the XmlNode constructor, so the output parses back
		/// into an equal record. ReleaseDate is formatted in the current culture and then commas
		/// become dots; for example, 38000,5 is written as 38000.5.
		/// </summary>
		public string ToXml()
		{
			// Head
			string strXml = "<" + XML_TAG_ROOT + " " 
				+ XML_ATT_APP_NAME + "=\"" + m_strName + "\" " 
				+ XML_ATT_APP_VERSION + "=\"" + m_strVersion + "\" " 
				+ XML_ATT_APP_RELEASE_DATE + "=\"" + m_dtReleaseDate.ToString().Replace(",",".") + "\" " 
				+ XML_ATT_APP_COMPAT_VERSION + "=\"" + m_strCompatVersion + "\" " 
				+ XML_ATT_APP_UPDATE_LEVEL + "=\"" + ((int)m_nUpdateLevel).ToString() + "\">";

			// Description
			for (int i = 0; i < m_arrDescriptions.Count; i++)
			{
				strXml += "<" + XML_TAG_DESCRIPTION + " " + XML_ATT_LANGUAGE + "=\"" + m_arrDescriptions.GetKey(i) + "\">";
				// Text is HTML-encoded so that characters such as < and & survive as element
				// content.
				strXml += Converter.HTMLEncode(m_arrDescriptions[i].ToString());
				strXml += "</" + XML_TAG_DESCRIPTION + ">";
			}
			
			// Detail link
			for (int i = 0; i < m_arrLinkToDetails.Count; i++)
			{
				strXml += "<" + XML_TAG_DETAILS_LINK + " " + XML_ATT_LANGUAGE + "=\"" + m_arrLinkToDetails.GetKey(i) + "\">";
				strXml += Converter.HTMLEncode(m_arrLinkToDetails[i].ToString());
				strXml += "</" + XML_TAG_DETAILS_LINK + ">";
			}

			// Infos
			strXml += m_arrInfos.ToXml(XML_TAG_INFOS, string.Empty, string.Empty, string.Empty);

			// Files for update
			strXml += m_arrUpdateFiles.ToXml();

			// Closing
			strXml += "</" + XML_TAG_ROOT + ">";
			return strXml;
		}
		#endregion

		/// <summary>
		/// Files for downloading
		/// </summary>
		[ComVisible(false)]
		public struct UpdateFiles
		{
			/// <summary>
			/// Null in a default-constructed UpdateFiles; both constructors create it, so one of
			/// them must run before Count, Add or ToXml.
			/// </summary>
			private ArrayList m_arrUpdateFiles;

			/// <summary>
			/// The argument is ignored; calling this overload is how an empty, usable list is
			/// obtained.
			/// </summary>
			public UpdateFiles(string dummy)
			{
				m_arrUpdateFiles = new ArrayList();
			}

			public UpdateFiles(XmlNode Node)
			{
				m_arrUpdateFiles = new ArrayList();
				for (int i = 0; i < Node.ChildNodes.Count; i++)
				{
					// Whitespace, comments and other non-element children are skipped, so each
					// file element becomes exactly one UpdateFile.
					if (Node.ChildNodes[i].NodeType != XmlNodeType.Element) continue;
					this.Add(new UpdateFile(Node.ChildNodes[i]));
				}
			}

			#region Properties
			public UpdateFile this[int Index]
			{
				get
				{
					// Unboxes a copy of the stored struct; changes to the returned value reach the
					// list only when written back through the setter.
					return (UpdateFile)m_arrUpdateFiles[Index];
				}
				set
				{
					m_arrUpdateFiles[Index] = value;
				}
			}

			public int Count
			{
				get{ return m_arrUpdateFiles.Count;}
			}
			#endregion

			#region Methods
			public void Add(UpdateFile File)
			{
				m_arrUpdateFiles.Add(File);
			}

			public void Clear()
			{
				m_arrUpdateFiles.Clear();
			}

			public string ToXml()
			{
				// Always emits the updateFiles wrapper, which is empty when Count is 0.
				string strXml = "<" + XML_TAG_UPDATE_FILES + ">";
				for (int i = 0; i < Count; i++)
				{
					strXml += this[i].ToXml();
				}
				strXml += "</" + XML_TAG_UPDATE_FILES + ">";
				return strXml;
			}
			#endregion
		}

		[ComVisible(false)]
		public struct UpdateFile
		{
			private string m_strUrl;
			private string m_strLocalPath;
			private string m_strHashValue;
			private eHashAlgorithm m_nHashAlgo;

			/// <summary>
			/// The argument is ignored; the overload gives every field a defined empty value.
			/// </summary>
			public UpdateFile(string dummy)
			{
				m_nHashAlgo		= eHashAlgorithm.NONE;
				m_strHashValue	= string.Empty;
				m_strUrl		= string.Empty;
				m_strLocalPath	= string.Empty;
			}

			public UpdateFile(XmlNode Node)
			{
				m_strUrl		= string.Empty;
				m_strLocalPath	= string.Empty;
				m_strHashValue	= string.Empty;
				m_nHashAlgo		= eHashAlgorithm.NONE;

				if (Node.Attributes[XML_ATT_UPDATE_FILE_URL] != null)
				{
					// URL and local path are URL-decoded on read and encoded by ToXml, so a value
					// with spaces round-trips; for example, "a b" is stored as "a+b".
					m_strUrl = HttpUtility.UrlDecode(Node.Attributes[XML_ATT_UPDATE_FILE_URL].Value);
				}
				if (Node.Attributes[XML_ATT_UPDATE_FILE_LOCAL_PATH] != null)
				{
					m_strLocalPath = HttpUtility.UrlDecode(Node.Attributes[XML_ATT_UPDATE_FILE_LOCAL_PATH].Value);
				}
				if (Node.Attributes[XML_ATT_UPDATE_FILE_HASH_VALUE] != null)
				{
					// Read as is, but HTML-encoded when written.
					m_strHashValue = Node.Attributes[XML_ATT_UPDATE_FILE_HASH_VALUE].Value;
				}
				if (Node.Attributes[XML_ATT_UPDATE_FILE_HASH_ALGO] != null)
				{
					// hashAlgo is an integer, so "1" gives SHA1; NONE is kept when the attribute
					// is absent.
					m_nHashAlgo = (eHashAlgorithm)Converter.ToInt(Node.Attributes[XML_ATT_UPDATE_FILE_HASH_ALGO].Value);
				}
			}

			#region Properties
			public string Url
			{
				get{ return m_strUrl;}
				set{ m_strUrl = value;}
			}

			public string LocalPath
			{
				get{ return m_strLocalPath;}
				set{ m_strLocalPath = value;}
			}

			public string HashValue
			{
				get{ return m_strHashValue;}
				set{ m_strHashValue = value;}
			}

			public eHashAlgorithm HashAlgo
			{
				get{ return m_nHashAlgo;}
				set{ m_nHashAlgo = value;}
			}
			#endregion

			#region Methods
			public string ToXml()
			{
				return "<" + XML_TAG_UPDATE_FILE + " "
					+ XML_ATT_UPDATE_FILE_URL			+ "=\"" + HttpUtility.UrlEncode(m_strUrl) + "\" "
					+ XML_ATT_UPDATE_FILE_LOCAL_PATH	+ "=\"" + HttpUtility.UrlEncode(m_strLocalPath) + "\" "
					+ XML_ATT_UPDATE_FILE_HASH_ALGO		+ "=\"" + ((int)this.m_nHashAlgo).ToString() + "\" "
					+ XML_ATT_UPDATE_FILE_HASH_VALUE	+ "=\"" + Converter.HTMLEncode(m_strHashValue) + "\"/>";
			}
			#endregion
		}

		#region Enums

		// Type de mise à jour
		public enum eUpdateLevel
		{
			hard = 0,
			soft = 5,
			quick = 10
		}

		// Type de hash
		public enum eHashAlgorithm
		{
			NONE = 0,
			SHA1 = 1,
			MD5 = 2,
		}

		#endregion
	}
}
