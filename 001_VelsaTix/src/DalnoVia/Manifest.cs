using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Text;
using MelveZo;

namespace DalnoVia
{
	/// <summary>
	/// Use to read a remote manifest file and compare it with the latest version installed
	/// </summary>
	public class Manifest
	{
		#region Variables

		/// <summary>
		/// Failures are reported through this field and a false return rather than by throwing, so
		/// callers must read LastException after a false result.
		/// </summary>
		private Exception		m_MyLastException			= null;
		private string			m_strLocalFilePath			= string.Empty;
		private string			m_strRemoteUrl				= string.Empty;
		private HashList		m_arrInfos					= new HashList();

		public const string    DEFAULT_FILENAME             = "manifest.xml";

		#endregion
		
		#region Constants
		
		private const string XML_TAG_ROOT					= "manifest";
		private const string XML_ATT_VERSION				= "version";
		private const string VERSION						= "1.0.0";
		private const string TEMPORARY_SUFFIX				= "~tmp";
		#endregion

		#region Constructors

		/// <summary>
		/// Create a new instance of the Manifest object
		/// </summary>
		/// <param name="LocalFilePath"></param>
		public Manifest(string LocalFilePath)
		{
			//---Init attributes
			m_strLocalFilePath = LocalFilePath;
			Init(m_strLocalFilePath);
		}
		
		/// <summary>
		/// Create a new instance of the manifest
		/// </summary>
		/// <param name="RemoteUrl"></param>
		/// <param name="LocalFilePath"></param>
		public Manifest(string RemoteUrl, string LocalFilePath)
		{
			//---Init attributes
			m_strLocalFilePath = LocalFilePath;
			m_strRemoteUrl = RemoteUrl;
			Init(m_strLocalFilePath);
		}

		#endregion
		
		#region Public properties

		/// <summary>
		/// Get or set the local file path
		/// </summary>
		public string LocalFilePath
		{
			get
			{
				return m_strLocalFilePath;
			}
			set
			{
				m_strLocalFilePath = value;
			}
		}
		
		/// <summary>
		/// Get or set the remote url
		/// </summary>
		public string RemoteUrl
		{
			get
			{
				return m_strRemoteUrl;
			}
			set
			{
				m_strRemoteUrl = value;
			}
		}

		/// <summary>
		/// Get the application informations
		/// </summary>
		public ManifestInfo this[string ApplicationName]
		{
			get
			{
				if (!m_arrInfos.ContainsKey(ApplicationName))
					return null;

				return (ManifestInfo)m_arrInfos[ApplicationName];
			}
			set
			{
				m_arrInfos[ApplicationName] = value;
			}
		}

		/// <summary>
		/// Get the number of informations in the manifest
		/// </summary>
		public int Count
		{
			get
			{
				return m_arrInfos.Count;
			}
		}
		
		/// <summary>
		/// Get the last exceptino encountered
		/// </summary>
		public Exception LastException
		{
			get
			{
				return m_MyLastException;
			}
		}

		#endregion
		
		#region Private methods
		/// <summary>
		/// The list is cleared before anything else, so a missing or unreadable file leaves the
		/// manifest empty; Download uses that empty count to detect a failed load.
		/// </summary>
		private void Init(string FilePath)
		{
			m_arrInfos = new HashList();
			if (!File.Exists(FilePath))
			{
				m_MyLastException = new Exception("Cannot find the file '"+FilePath+"'");
				return;
			}
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities in the file are not fetched while
			// loading.
			xmlDoc.XmlResolver = null;
			try 
			{
				xmlDoc.Load(FilePath);
			}
			catch 
			{
				m_MyLastException = new Exception("Cannot load the manifest file");
				return;
			}

			//---Add the infos
			for (int i=0;i<xmlDoc.DocumentElement.ChildNodes.Count;i++)
			{
				// Every child of the root becomes an entry; entries with the same name replace
				// earlier ones through Add, so the last one in the file wins.
				Add(new ManifestInfo(xmlDoc.DocumentElement.ChildNodes[i]));
			}
		}
		
		/// <summary>
		/// Add or replace an information about the application in the manifest
		/// </summary>
		/// <param name="ApplicationInfo"></param>
		public void Add(ManifestInfo ApplicationInfo)
		{
			if(m_arrInfos == null)
				m_arrInfos = new HashList();

			//---Test if the application already exists on the list
			if (m_arrInfos.ContainsKey(ApplicationInfo.Name))
			{
				m_arrInfos[ApplicationInfo.Name] = ApplicationInfo;
				return;
			}
			m_arrInfos.Add(ApplicationInfo.Name, ApplicationInfo);
		}
		
		/// <summary>
		/// Download the file and read it
		/// </summary>
		/// <returns></returns>
		public bool Download()
		{
			if (m_strRemoteUrl == string.Empty)
			{
				m_MyLastException = new Exception("The remote url was not defines");
				return false;
			}
			
			//---No error attach to the current object
			//---Try to download the manifest file
			string strTempFileName = m_strLocalFilePath.Replace(".xml", TEMPORARY_SUFFIX+".xml");
			

			WebClient client = new WebClient();
			
			try 
			{
				client.DownloadFile(m_strRemoteUrl, strTempFileName);
			}
			catch(Exception err)
			{
				//---No file to download on the remote site
				m_MyLastException = err;
				return false;
			}

			//---Save the current information and try to load the temp file
			HashList arrCurrentInfo = m_arrInfos.GetCopy();
			Init(strTempFileName);
			
			// An empty result means the download could not be read or held no applications; the
			// previous entries are put back and the local file is left untouched.
			if (m_arrInfos.Count == 0)
			{
				//--> Restore the original object
				m_arrInfos = arrCurrentInfo.GetCopy();
				m_MyLastException = new Exception("The manifest don't contains the informations");
				return false;
			}

			//---No error found on the manifest => Remove the temporary file
			try
			{
				// A temporary file that cannot be deleted does not stop the manifest from being
				// saved.
				File.Delete(strTempFileName);
			}
			catch{}
			//---Save the manifest
			return Save();
		}
		
		/// <summary>
		/// Get the manifest file in an Xml Format
		/// </summary>
		/// <returns></returns>
		public string ToXml()
		{
			//---Get the current version
			string xml	= "<"+XML_TAG_ROOT+" "+XML_ATT_VERSION+"=\""+VERSION+"\">";
			
			//---Read each item in the xml file
			for (int i=0; i<m_arrInfos.Count;i++)
			{
				// Entries are written in list order by position, not by name.
				xml += ((ManifestInfo)m_arrInfos[i]).ToXml();
			}

			xml += "</"+XML_TAG_ROOT+">";
			return xml;
		}
		
		/// <summary>
		/// Save the manifest to the Local file path
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			try 
			{
				// The file is overwritten, not appended to, and written as UTF-8.
				StreamWriter sw = new StreamWriter(m_strLocalFilePath, false, Encoding.UTF8);

				//---Write the xml in the file
				sw.Write(ToXml());
				sw.Close();
				return true;
			}
			catch(Exception err)
			{
				m_MyLastException = err;
			}
			return false;
		}

		#endregion



	}
}
