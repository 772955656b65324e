using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Text;

using MelveZo;
using System.CodeDom;

using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics.CodeAnalysis;


namespace VelsaTix.DalnoVia
{
    #region Manifest
    /// <summary>
    /// Define the default value of the informations key in the manifest
    /// </summary>
    public sealed class eManifestKeys
    {
        /// <summary>
        /// Default Value of the key SyvonixVista
        /// </summary>
        public const string ASKIAVISTA_APP_NAME = "SyvonixVista";
        /// <summary>
        /// Default Value of the key Login
        /// </summary>
        public const string SUPPORT_LOGIN = "supportLogin";
        /// <summary>
        /// Default Value of the key Password
        /// </summary>
        public const string SUPPORT_PASSWORD = "supportPwd";
        /// <summary>
        /// Default Value of the key Version
        /// </summary>
        public const string SUPPORT_VERSION = "supportVersion";
    }

    /// <summary>
    /// Class used to manipulate the manifest file
    /// </summary>
    public class Manifest
    {
        #region Constant definition
        public const string DEFAULT_FILENAME = "manifest.xml";

        private const string XML_TAG_ROOT = "manifest";
        private const string XML_ATT_VERSION = "version";
        private const string VERSION = "1.0.0";
        
        private const string TEMPORARY_SUFFIX = "~tmp";
        #endregion

        #region Members definition
        /// <summary>
        /// Last Exception catch
        /// </summary>
        private Exception m_MyLastException;

        /// <summary>
        /// Full Path to the local manifest file
        /// </summary>
        private string m_strLocalFilePath = string.Empty;

        /// <summary>
        /// Url to the manifest file
        /// </summary>
        private string m_strRemoteUrl = string.Empty;

        /// <summary>
        /// List of informations defined in the manifest
        /// </summary>
        private HashList m_arrInfos = new HashList();
        #endregion

        #region Constructor/Destructor
        // Constructor
        
        /// <summary>
        /// Create a new instance from the local manifest
        /// </summary>
        /// <param name="LocalFilePath">FullPath to the local manifest</param>
        public Manifest(string LocalFilePath)
        {
            m_strLocalFilePath = LocalFilePath;
            // Only the local file is read here. RemoteUrl is used later by Download.
            Init(m_strLocalFilePath);
        }
        
        /// <summary>
        /// Create a new instance with specific manifest
        /// </summary>
        /// <param name="RemoteUrl">Url of the remote manifest</param>
        /// <param name="LocalFilePath">FullPath to the local manifest</param>
        public Manifest(string RemoteUrl, string LocalFilePath)
        {
            m_strLocalFilePath = LocalFilePath;
            m_strRemoteUrl = RemoteUrl;
            Init(m_strLocalFilePath);
        }

        /// <summary>
        /// FullPath to the local manifest
        /// </summary>
        public string LocalFilePath
        {
            get { return m_strLocalFilePath; }
            // Setting the path does not reload. It only changes where Save and Download write.
            set { m_strLocalFilePath = value; }
        }

        /// <summary>
        /// FullPath to the remote manifest
        /// </summary>
        public string RemoteUrl
        {
            get { return m_strRemoteUrl; }
            set { m_strRemoteUrl = value; }
        }

        /// <summary>
        /// Access an informations in the manifest with a mnemonic of the application
        /// </summary>
        /// <param name="ApplicationName">Mnemonic of the application</param>
        /// <returns>Information about the version available</returns>
        public ManifestInfo this[string ApplicationName]
        {
            get
            {
                // Unknown names give null. The setter adds or replaces.
                if (!m_arrInfos.ContainsKey(ApplicationName)) return null;
                return ((ManifestInfo)m_arrInfos[ApplicationName]);
            }
            set { m_arrInfos[ApplicationName] = value; }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Return the number of informations
        /// </summary>
        public int Count
        {
            get { return m_arrInfos.Count; }
        }


        /// <summary>
        /// La dernière exception
        /// </summary>
        public Exception LastException
        {
            get { return m_MyLastException; }
        }
        #endregion

        #region Methods
        
        /// <summary>
        /// Load the informations in the manifest file
        /// </summary>
        /// <param name="FilePath">Full Path to the manifest file</param>
        private void Init(string FilePath)
        {
            // The list is cleared before any check, so a missing or unreadable file leaves the
            // manifest empty with LastException set.
            m_arrInfos = new HashList();
            if (!System.IO.File.Exists(FilePath))
            {
                m_MyLastException = new Exception("Cannot find the file '" + FilePath + "'");
                return;
            }
            
            XmlDocument MyDomRoot = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            MyDomRoot.XmlResolver = null;
            try
            {
                MyDomRoot.Load(FilePath);
            }
            catch
            {
                m_MyLastException = new Exception("Cannot load the manifest file");
                return;
            }

            // Every child of the root becomes an entry. Entries with the same Name replace earlier
            // ones through Add.
            for (int i = 0; i < MyDomRoot.DocumentElement.ChildNodes.Count; i++) 
            {
                Add(new ManifestInfo(MyDomRoot.DocumentElement.ChildNodes[i]));
            }
        }

        /// <summary>
        /// Add a new informations
        /// </summary>
        /// <param name="ApplicationInfo">Informations</param>
        public void Add(ManifestInfo ApplicationInfo)
        {
            if (m_arrInfos == null) m_arrInfos = new HashList();
            // Existing names are overwritten, so the last entry with a given name wins.
            if (m_arrInfos.ContainsKey(ApplicationInfo.Name))
            {
                m_arrInfos[ApplicationInfo.Name] = ApplicationInfo;
                return;
            }
            m_arrInfos.Add(ApplicationInfo.Name, ApplicationInfo);
        }

        /// <summary>
        /// Télécharge un manifest
        /// </summary>
        /// <returns>Vrai si le manifest a été téléchargé</returns>
        public bool Download()
        {
            // Localisation de la nouveau url et fichier temporaire
            if (m_strRemoteUrl == string.Empty)
            {
                m_MyLastException = new Exception("The remote url was not defines");
                return false;
            }
            
            // Every ".xml" in the path gets the suffix, e.g. "c:\app\manifest.xml" becomes
            // "c:\app\manifest~tmp.xml". A path without ".xml" maps to itself.
            string TmpLocalFilePath = m_strLocalFilePath.Replace(".xml", TEMPORARY_SUFFIX + ".xml");

            // Téléchargement du manifest
            System.Net.WebClient MyClient = new System.Net.WebClient();
            try
            {
                MyClient.DownloadFile(m_strRemoteUrl, TmpLocalFilePath);
            }
            catch (Exception E)
            {
                m_MyLastException = E;
                return false;
            }

            // Init replaces m_arrInfos, so the current entries are copied first and put back if
            // the downloaded file yields none. On that path the temporary file is left on disk.
            HashList MyBackup = (HashList) m_arrInfos.GetCopy();
            Init(TmpLocalFilePath);
            // A count of zero covers both a file that failed to load and a file with no entries.
            if (m_arrInfos.Count == 0)
            {
                m_arrInfos = (HashList ) MyBackup.GetCopy();
                m_MyLastException = new Exception("The manifest don't contains the informations");
                return false;
            }

            // Failure to delete the temporary file is ignored. The local file is then rewritten
            // from the entries in memory, not copied from the download.
            try
            {
                // Suppression du fichier xml temporaire
                System.IO.File.Delete(TmpLocalFilePath);
            }
            catch { }

            // Sauvegarde
            return Save();
        }

        public string ToXml()
        {
            // The root always carries version 1.0.0, whatever version attribute the loaded file
            // had.
            string Xml = "<" + XML_TAG_ROOT + " " + XML_ATT_VERSION + "=\"" + VERSION + "\">";
            for(int i=0;i<m_arrInfos.Count;i++)
            {
                // Entries are read by position here and by name in the indexer.
                Xml += ((ManifestInfo) m_arrInfos[i]).ToXml();
            }
            Xml += "</" + XML_TAG_ROOT + ">";
            return Xml;
        }

        /// <summary>
        /// Enregistre le manifest
        /// </summary>
        /// <returns>Vrai si tout est ok</returns>
        public bool Save()
        {
            try
            {
                // Overwrites the file, since append is false. Encoding.UTF8 writes a byte order
                // mark.
                StreamWriter MyWriter = new StreamWriter(m_strLocalFilePath, false, System.Text.Encoding.UTF8);
                MyWriter.Write(this.ToXml());
                MyWriter.Close();
                return true;
            }
            catch (Exception E)
            {
                m_MyLastException = E;
                return false;
            }
        }
        #endregion
    }
    #endregion
}
