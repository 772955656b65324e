/*
 * Keeps a set of per-application ManifestInfo records, keyed by application name, that are loaded
 * from a local XML file, refreshed from a remote URL and written back. Both constructors load the
 * local file at once through Init. A file that is missing or fails to parse is recorded in
 * LastException instead of thrown. Download fetches the remote file to a temporary path beside the
 * local one and reloads from it. If nothing was read it restores the previous set; otherwise Save
 * writes the downloaded set over the local file.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;

using VelsaTix.Core;
using HashList = MelveZo.HashList;

namespace VelsaTix.Exchange
{
	/// <summary>
	/// Contient les informations des applications
	/// </summary>
	public class Manifest
	{
		#region XML Files
public const string DEFAULT_FILENAME = "manifest.xml";
		#endregion

		#region XML Tag
		private const string XML_TAG_ROOT  = "manifest";
		private const string XML_ATT_VERSION = "version";
		private const string VERSION = "1.0.0";
		#endregion

		#region Tag
		/// <summary>
		/// Inserted before ".xml" to form the download path; for example, C:\app\manifest.xml
		/// becomes C:\app\manifest~tmp.xml.
		/// </summary>
		private const string TEMPORARY_SUFFIX = "~tmp";
		#endregion

		#region Members
		// Vars
		private string		m_strLocalFilePath	 = string.Empty;
		private string		m_strRemoteUrl		 = string.Empty;
		/// <summary>
		/// Maps application name to ManifestInfo; Add replaces an existing entry of the same name,
		/// so names stay unique.
		/// </summary>
		private HashList	m_arrInfos			 = new HashList();
		/// <summary>
		/// Set on failure by Init, Download and Save and never cleared on success, so it may
		/// describe an older failure.
		/// </summary>
		private Exception	m_MyLastException	 = null;
		#endregion

		#region Contructors
		/// <summary>
		/// Loads the file at once; a missing or unreadable file leaves Count at 0 and sets
		/// LastException.
		/// </summary>
		public Manifest(  string LocalFilePath)
		{
			m_strLocalFilePath = LocalFilePath;
			Init(m_strLocalFilePath);
		}

		/// <summary>
		/// The remote URL is only stored here for Download; nothing is fetched yet.
		/// </summary>
		public Manifest(string RemoteUrl, string LocalFilePath)
		{
			m_strLocalFilePath = LocalFilePath;
			m_strRemoteUrl		 = RemoteUrl;
			Init(m_strLocalFilePath);
		}
		#endregion
		
		#region Properties
		public string LocalFilePath
		{
			get{ return m_strLocalFilePath;}
			set{ m_strLocalFilePath = value;}
		}

		public string RemoteUrl
		{
			get{ return m_strRemoteUrl;}
			set{ m_strRemoteUrl = value;}
		}

		/// <summary>
		/// Returns null for an unknown name; the setter stores under the given name even if it
		/// differs from the record's own Name.
		/// </summary>
		public ManifestInfo this[string ApplicationName]
		{
			get
			{
				if (!m_arrInfos.ContainsKey(ApplicationName)) 
					return null; 
				else 
					return (ManifestInfo)m_arrInfos[ApplicationName];
			}
			set
			{
				m_arrInfos[ApplicationName] = value;
			}
		}

		public int Count
		{
			get { return m_arrInfos.Count; }
		}

		public Exception LastException
		{
			get { return m_MyLastException; }
		}
		#endregion

		#region Methods
		//	Initialize with an existing manifest
		private void Init(string FilePath)
		{
			//	Initialize (prevent "+=" bug)
			m_arrInfos = new HashList();

			//	Check that file exist
			if (!File.Exists(FilePath))
			{
				m_MyLastException = new Exception("Cannot find the file '"+FilePath+"'");
				return;
			}

			//	Load the xml file
			XmlDocument oXml = new XmlDocument();
			// With no resolver, external DTDs or entities referenced by the file are not fetched
			// while loading.
			oXml.XmlResolver = null;
			try
			{
				oXml.Load(FilePath);
			}
			catch
			{
				m_MyLastException = new Exception("Cannot load the manifest file");
				return;
			}

			//	Collect informations
			for (int i = 0; i < oXml.DocumentElement.ChildNodes.Count; i++)
			{
				// Every child of the root element becomes a record, and Add keys it by its name
				// attribute, so a later app with the same name replaces an earlier one.
				Add(new ManifestInfo(oXml.DocumentElement.ChildNodes[i]));
			}

		}

		public void Add(ManifestInfo ApplicationInfo)
		{
			if ( m_arrInfos == null )
			{
				m_arrInfos = new HashList();
			}

			if (m_arrInfos.ContainsKey(ApplicationInfo.Name))
			{
				m_arrInfos[ApplicationInfo.Name] = ApplicationInfo;
			}
			else
			{
				m_arrInfos.Add(ApplicationInfo.Name, ApplicationInfo);
			}
		}

		public bool Download()
		{
			if (m_strRemoteUrl == string.Empty)
			{
				m_MyLastException = new Exception("The remote url was not defines");
				return false;
			}
			
			//	Download an interpret the file

			string Load = m_strLocalFilePath.Replace(".xml", TEMPORARY_SUFFIX+".xml"); ;
			WebClient myWebClient = new WebClient();

			try
			{
				// Network or I/O errors are stored and false is returned, with the current records
				// untouched.
				myWebClient.DownloadFile(m_strRemoteUrl, Load);
			}
			catch (Exception ex)
			{
				m_MyLastException = ex;
				return false;
			}
			
			//	Copy the news
			HashList oPreviousInfos = m_arrInfos.GetCopy();
			// Init replaces the record set, so a copy is taken first. A temporary file that fails
			// to load or has no children yields Count 0, which triggers the restore below; its
			// message then overwrites the one Init set.
			Init(Load);

			//	Check result
			if (m_arrInfos.Count == 0)
			{
				//	Restore
				m_arrInfos = oPreviousInfos.GetCopy();

				m_MyLastException = new Exception("The manifest don't contains the informations");
				return false;
			}

			//	Clean remote manifest
			try
			{
				// Deletion errors are ignored; when the restore branch returned early, the
				// temporary file stays on disk.
				File.Delete(Load);
			}
			catch {}

			//	Save the locates informations
			return Save();
			
		}

		public string ToXml()
		{
			string strXml = "<manifest version=\"" + VERSION + "\">";
			for (int i=0; i < m_arrInfos.Count; i++)
			{
				// Records are written by position, in the HashList's own order.
				strXml += ((ManifestInfo)m_arrInfos[i]).ToXml();
			}
			strXml += "</manifest>";
			return strXml;
		}

		public bool Save()
		{
			try
			{
				// Overwrites the local file (append is false) with UTF-8 text built by ToXml.
				StreamWriter w = new StreamWriter(m_strLocalFilePath, false, Encoding.UTF8);
				w.Write(ToXml());
				w.Close();
				return true;
			}
			catch (Exception ex)
			{
				m_MyLastException = ex;
				return false;
			}
		}
		#endregion
	}
}
