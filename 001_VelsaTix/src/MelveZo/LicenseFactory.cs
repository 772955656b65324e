/*
 * Gives the application one shared licence object and installs new licences from files. The nested
 * License reads an encrypted licence string from the database, or a licence file. It derives a
 * BlowFish key by hashing the main server GUID with the company name, and decrypts the string into
 * a key/value list and a list of server GUIDs. From those it computes creation, expiration and
 * remaining days. GetState compares the stored limits with live counts of users, surveys and
 * servers. Failures inside License are mostly recorded in LastException with a false or empty
 * return, and UpdateLicense turns them into thrown exceptions.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;

using TelneNo;
using VelreNix.Cryptography;
using DalnoVia;
using LorreLio;
using WeldeTra;

namespace MelveZo
{
	/// <summary>
	/// Gives access to the application licence and installs new licences.
	/// </summary>
	public sealed class LicenseFactory
    {
        /// <summary>
        /// Some user are readonly and don't require a license
        /// </summary>
        public const int MAX_NUMBER_OF_VIRTUAL_ACCOUNT = 3;
        #region class License

        /// <summary>
        /// Holds one decoded licence. Either constructor fills m_MyInfos, m_MyGuids and the dates,
        /// and every getter and GetState read only those fields.
        /// </summary>
        private class License: ILicense, IExceptionnable
		{

            #region private Constants declaration
            private const string XML_ATT_COMPANY_NAME = "CompanyName";
            private const string XML_ATT_ID = "id";
            private const string XML_ATT_VALUE = "v";

            /// <summary>
            /// Format for key request file names, where {0} takes the machine name and {1} the
            /// extension, for example "SRV1" and ".avkey" give "LicKeySRV1.avkey".
            /// </summary>
            private const string LICENCE_KEY_FILE_NAME = "LicKey{0}{1}";
            /// <summary>
            /// BlowFish key used only by GenerateLicenceKey; unlike the licence key it does not
            /// depend on the server GUID or company name.
            /// </summary>
            private const string PUBLIC_LICENCE_KEY = "PUBLIC_LICENCE_KEY_PLACEHOLDER";
            /// <summary>
            /// A decrypted licence whose root element has this name carries the infos as its first
            /// child and the GUID list as its second; any other root is read whole as infos.
            /// </summary>
            private const string XML_ROOT = "LicRoot";

            /// <summary>
            /// Keys inside m_MyInfos; Cd holds an OLE automation date and Dn a number of days, both
            /// read by CalculatesDuration.
            /// </summary>
            private const string KEY_COMPANY_NAME = "Cmp";
            private const string KEY_CREATION_DATE = "Cd";
            private const string KEY_LICENCE_DURATION = "Dn";
            private const string KEY_DUNDAS = "Dnds";

            /// <summary>
            /// Limit keys; GetState requires Uc, Sc, Sr and SrLv to be present, while sUc is only
            /// exposed through MaxSimultaneousUsers.
            /// </summary>
            private const string KEY_MAX_USERS = "Uc";
            private const string KEY_SIMULTANEOUS_USERS = "sUc";
            private const string KEY_MAX_SURVEYS = "Sc";
            private const string KEY_MAX_SERVERS = "Sr";
            private const string KEY_MAX_SERVERS_LIVE = "SrLv";
            private const string XML_NODE_GUIDS = "GUIDS";

            private const string KEY_ID = "kId";
            #endregion

            #region Private Members
            /// <summary>
            /// Settings singleton, fetched lazily by both constructors and serialised into the key
            /// request by GenerateLicenceKey.
            /// </summary>
            private AppSettings m_MySettings = null;
            /// <summary>
            /// Null until LoadInfos runs, and every getter treats null as "no licence".
            /// </summary>
            private HashList m_MyInfos = null;
            /// <summary>
            /// Once set, LoadXml does not reload it, so a later Refresh keeps the earlier GUID
            /// list.
            /// </summary>
            private HashList m_MyGuids = null;

            /// <summary>
            /// These keep their construction-time values until CalculatesDuration succeeds; with
            /// m_nRemainTime left at 0, GetState reports Expired if the infos are otherwise
            /// complete.
            /// </summary>
            DateTime m_dtCreation = DateTime.Now;
            DateTime m_dtExpiration = DateTime.Now;
            private int m_nRemainTime = 0;

            private Exception m_MyLastException = null;
            #endregion

            #region Constructors & Init

            /// <summary>
            /// Loads the licence stored in the database; the bool from Init is discarded, so
            /// callers learn about failure through GetState and LastException.
            /// </summary>
            public License()
			{
                // Get the current License
                Init();
			}

            /// <summary>
            /// Loads a licence file whose root element carries the company name as an attribute and
            /// the encrypted licence string as its text.
            /// </summary>
            public License(string LicenseFileName)
            {
                // Get the information in the licence file
                if (m_MySettings == null)
                {
                    m_MySettings = AppSettings.GetInstance();
                }

                string strCompanyName = string.Empty;
                string strLicense = string.Empty;
                XmlDocument docXml = new XmlDocument();
                docXml.Load(LicenseFileName);

                // Without the attribute both strings stay empty and the format error below is
                // recorded.
                if (docXml.DocumentElement.Attributes[XML_ATT_COMPANY_NAME] != null)
                {
                    strCompanyName = docXml.DocumentElement.Attributes[XML_ATT_COMPANY_NAME].Value;
                    strLicense = docXml.DocumentElement.InnerText;
                }

                if (strCompanyName == string.Empty || strLicense == string.Empty)
                {
                    m_MyLastException = new Exception("Incorrect file format");
                    return;
                }

                // Verify the licence string
                Init_Version4000(strCompanyName, strLicense);
            }
            
            /// <summary>
            /// Picks the licence format from the first four characters of the stored string, for
            /// example "4000…" gives v4000. An empty string with Lic.avlic present counts as v3000
            /// and is rejected as too old. An empty string without that file stays v4000 and then
            /// fails in Init_Version4000 on the empty values.
            /// </summary>
            private bool Init()
            {
                if (m_MySettings == null)
                {
                    m_MySettings = AppSettings.GetInstance();
                }

                // get the version
                eVersion nLicenseVersion = eVersion.v4000;
                // Only the first row of AV_DatabaseVersion is read.
                Query oQuery = QueryFactory.GetQuery();
                string strSql = "SELECT * FROM AV_DatabaseVersion";
                IDataReader oDataReader = oQuery.GetReader(strSql);

                string strLicenseString = string.Empty;
                string strCompanyName = string.Empty;
                if (oDataReader.Read())
                {
                    strLicenseString = oDataReader["License"].ToString();
                    strCompanyName = oDataReader["CompanyName"].ToString();
                }
                oDataReader.Close();

                string strLicenceFile = string.Empty;
                if (strLicenseString == string.Empty)
                {
                    strLicenceFile = FileIO.GetServerResourcesPath() + "Lic.avlic";
                    if (File.Exists(strLicenceFile))
                    {
                        nLicenseVersion = eVersion.v3000;
                    }
                }
                else if (strLicenseString.Length > 4)
                {
                    string strVersion = strLicenseString.Substring(0, 4);
                    if (MathUsefull.IsNumber(strVersion))
                    {
                        // A numeric prefix other than 3000 or 4000 matches neither check below, so
                        // Init returns false without recording an exception.
                        nLicenseVersion = (eVersion)Converter.ToInt(strVersion);
                    }
                    else
                    {
                        m_MyLastException = new Exception("Cannot found the version number in to the license string");
                        return false;
                    }
                }

                if (nLicenseVersion == eVersion.v3000)
                {
                    m_MyLastException = new Exception("License engine is too old");
                    return false;
                }

                return nLicenseVersion == eVersion.v4000 && Init_Version4000(strCompanyName, strLicenseString);
            }

            /// <summary>
            /// Strips the four-character version prefix and decrypts the rest with the key derived
            /// from the server GUID and company name. For example "4000XYZ" decrypts "XYZ". It then
            /// parses the XML and computes the dates, and that order matters because
            /// CalculatesDuration reads m_MyInfos filled by LoadXml.
            /// </summary>
            private bool Init_Version4000(string CompanyName, string LicenseString)
            {
                if (CompanyName == string.Empty || LicenseString == string.Empty)
                {
                    m_MyLastException = new Exception("Cannot found the company name or the license string");
                    return false;
                }

                string strPrivateKey = GetPrivateKey_Version4000(CompanyName);
                // GetPrivateKey_Version4000 has already recorded why it returned an empty key.
                if (strPrivateKey.Length == 0)
                {
                    return false;
                }

                string strLic = LicenseString.Substring(4, LicenseString.Length - 4);
                CryptographyEngine oCryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.BlowFish);
                string strText = oCryptoEngine.Decrypt(strLic, strPrivateKey);

                // An empty result is treated as a wrong key or corrupted string.
                if (strText == string.Empty)
                {
                    m_MyLastException = new Exception("Cannot read the information from license string");
                    return false;
                }

                if (!LoadXml(strText))
                {
                    return false;
                }
                if (!CalculatesDuration())
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Builds the licence key from the first AV_Servers row whose GUID starts with the
            /// fixed prefix in the query. The SHA256 output becomes the BlowFish key, so a stored
            /// licence can only be decrypted while that GUID and the company name stay unchanged.
            /// </summary>
            private string GetPrivateKey_Version4000(string CompanyName)
            {
                // Get the main server GUID
                string strSql = @"SELECT AV_Servers.GUID
                                    FROM AV_Servers
                                    WHERE ((Left([AV_Servers].[GUID],Len('bm8ae12n'))='bm8ae12n'));";

                Query oQuery = QueryFactory.GetQuery();
                IDataReader oDataReader = oQuery.GetReader(strSql);
                if (oDataReader == null)
                {
                    m_MyLastException = new Exception("Cannot found the main server GUID");
                    return string.Empty;
                }

                string strGUID = string.Empty;
                // Only the first matching server is used when several GUIDs share the prefix.
                if (oDataReader.Read())
                {
                    strGUID = oDataReader["GUID"].ToString();
                }
                oDataReader.Close();

                if (strGUID.Length == 0)
                {
                    m_MyLastException = new Exception("Cannot found the main server GUID");
                    return string.Empty;
                }

                // For example GUID "G1" and company "C" give the fixed prefix followed by
                // "~'~G1~'~C", which is then hashed.
                string strKey = "19012009~'~" + strGUID + "~'~" + CompanyName;

                CryptographyEngine oCryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.SHA256);
                return oCryptoEngine.Encrypt(strKey);
            }
            #endregion

            #region Public members of ILicense Members
            public string CompanyName
            {
                get
                {
                    if (m_MyInfos == null)
                    {
                        return string.Empty;
                    }
                    return m_MyInfos[KEY_COMPANY_NAME].ToString();
                }
            }

            public DateTime DateCreation
            {
                get { return m_dtCreation; }
            }
            public DateTime DateExpiration
            {
                get { return m_dtExpiration; }
            }

            /// <summary>
            /// Licence length in days taken from Dn, or 0 when no licence or key is loaded.
            /// </summary>
            public int Duration
            {
                get
                {
                    if (m_MyInfos == null)
                    {
                        return 0;
                    }
                    if (!m_MyInfos.ContainsKey(KEY_LICENCE_DURATION))
                    {
                        return 0;
                    }
                    return Converter.ToInt(m_MyInfos[KEY_LICENCE_DURATION].ToString());
                }
            }

            /// <summary>
            /// Whole days left, as computed by CalculatesDuration.
            /// </summary>
            public int RemainDays
            {
                get { return m_nRemainTime; }
            }

            public int MaxUsers
            {
                get
                {
                    if (m_MyInfos == null)
                    {
                        return 0;
                    }
                    if (!m_MyInfos.ContainsKey(KEY_MAX_USERS))
                    {
                        return 0;
                    }
                    return Converter.ToInt(m_MyInfos[KEY_MAX_USERS].ToString());
                }
            }

            /// <summary>
            /// Returns -1 rather than 0 when absent, the same default LoadInfos inserts for sUc.
            /// </summary>
            public int MaxSimultaneousUsers
            {
                get
                {
                    if (m_MyInfos == null)
                    {
                        return -1;
                    }
                    if (!m_MyInfos.ContainsKey(KEY_SIMULTANEOUS_USERS))
                    {
                        return -1;
                    }
                    return Converter.ToInt(m_MyInfos[KEY_SIMULTANEOUS_USERS].ToString());
                }
            }
            public int MaxServers
            {
                get
                {
                    if (m_MyInfos == null)
                    {
                        return 0;
                    }
                    if (!m_MyInfos.ContainsKey(KEY_MAX_SERVERS))
                    {
                        return 0;
                    }
                    return Converter.ToInt(m_MyInfos[KEY_MAX_SERVERS].ToString());
                }
            }
            public int MaxLiveServers
            {
                get
                {
                    if (m_MyInfos == null)
                    {
                        return 0;
                    }
                    if (!m_MyInfos.ContainsKey(KEY_MAX_SERVERS_LIVE))
                    {
                        return 0;
                    }
                    return Converter.ToInt(m_MyInfos[KEY_MAX_SERVERS_LIVE].ToString());
                }
            }
            public int MaxSurveys
            {
                get
                {
                    if (m_MyInfos == null)
                    {
                        return 0;
                    }
                    if (!m_MyInfos.ContainsKey(KEY_MAX_SURVEYS))
                    {
                        return 0;
                    }
                    return Converter.ToInt(m_MyInfos[KEY_MAX_SURVEYS].ToString());
                }
            }

            /// <summary>
            /// Only DUNDAS and ID map to stored keys; any other value is looked up under an empty
            /// key.
            /// </summary>
            public object this[eLicenceInfo Info]
            {
                get {
                    if (m_MyInfos == null)
                    {
                        return null;
                    }
                    return m_MyInfos[GetInfoToKey(Info)];
                }
            }

            /// <summary>
            /// Builds an XML licence request holding the licence infos, the GUID list (stored, or
            /// else every current server), settings, machine details and the server list. It
            /// encrypts the request with the fixed key, prefixes the version and writes it under
            /// the server resources path. It returns the zipped file when zipping succeeds and the
            /// plain .avkey file otherwise.
            /// </summary>
            public string GenerateLicenceKey()
            {
                // The constructor reads every AV_Servers row; the same collection feeds the GUID
                // fallback and the infServ section.
                ServerItemCollection Servers = new ServerItemCollection();

                // Creates the information for licences
                string strLicValues = "<root>";
                strLicValues += "<infLic>";

                HashList hlInfo = null;
                if (m_MyInfos != null)
                {
                    hlInfo = m_MyInfos.GetCopy();
                }
                else
                {
                    hlInfo = new HashList();
                }

                strLicValues += hlInfo.ToXml();

                HashList hlGUIDS = null;
                if (m_MyGuids != null)
                {
                    hlGUIDS = m_MyGuids.GetCopy();
                }
                else
                {
                    hlGUIDS = new HashList();
                    // Each GUID is stored as both key and value.
                    foreach (ServerItem Server in Servers) 
                    {
                        hlGUIDS.Add(Server.GUID, Server.GUID);
                    }
                }	
                strLicValues += hlGUIDS.ToXml(XML_NODE_GUIDS, string.Empty, string.Empty);
                strLicValues += "</infLic>";

                // Creates the informaion for the configuration
                strLicValues += "<infConf>";
                strLicValues += m_MySettings.ToXml();
                strLicValues += "</infConf>";

                // Creates the information for the server
                strLicValues += "<infComp>";
                strLicValues += MachineInfo.ToXml();
                strLicValues += "</infComp>";

                // Creates the information about the server
                strLicValues += "<infServ>";
                strLicValues += Servers.ToXml();
                strLicValues += "</infServ>";

                strLicValues += "</root>";

                CryptographyEngine oCryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.BlowFish);

                // For example encrypted text "Q…" becomes "4000Q…", the same four-digit prefix
                // that Init reads back.
                strLicValues = (int)LicenseFactory.License.eVersion.Latest +
                    oCryptoEngine.Encrypt(strLicValues, PUBLIC_LICENCE_KEY);

                #region write in a file

                string strFileNameKey = FileIO.GetServerResourcesPath() +
                    string.Format(LICENCE_KEY_FILE_NAME, MachineInfo.GetName(), ".avkey");

                // creates 1 files key
                StreamWriter stmFileCountry = new StreamWriter(strFileNameKey, false, System.Text.Encoding.Default);
                stmFileCountry.Write(strLicValues);
                stmFileCountry.Close();

                string strZipFileNameKey = FileIO.GetServerResourcesPath() +
                    string.Format(LICENCE_KEY_FILE_NAME, MachineInfo.GetName(), ".zip");

                Zipper oZipper = new Zipper(strZipFileNameKey, strFileNameKey);

                // A failed delete is ignored and the zip path is still returned.
                if (oZipper.Zip())
                    {
                        // remove the .avkey
                        try
                        {
                            File.Delete(strFileNameKey);
                        }
                        catch
                        {
                        }

                        return strZipFileNameKey;

                    }
                    else
                    {
                        return strFileNameKey;
                    }
                #endregion
            }

            /// <summary>
            /// Checks run in order: missing infos, company name or any of the four limit keys give
            /// Unknown; then zero or negative remaining days give Expired; then any live count
            /// above its limit gives Exceed. Comparisons are strict, so with Uc = 10 a count of 10
            /// users is OK and 11 is Exceed. Virtual users are compared with
            /// MAX_NUMBER_OF_VIRTUAL_ACCOUNT rather than with a licence value.
            /// </summary>
            public eLicenceState GetState()
            {
                if (m_MyInfos == null)
                {
                    return eLicenceState.Unknown;
                }

                if (m_MyInfos.Count == 0
                    || !m_MyInfos.ContainsKey(KEY_COMPANY_NAME))
                {
                    return eLicenceState.Unknown;
                }

                if (
                    !m_MyInfos.ContainsKey(KEY_MAX_USERS)
                    || !m_MyInfos.ContainsKey(KEY_MAX_SURVEYS)
                    || !m_MyInfos.ContainsKey(KEY_MAX_SERVERS)
                    || !m_MyInfos.ContainsKey(KEY_MAX_SERVERS_LIVE)
                    )
                {
                    return eLicenceState.Unknown;
                }

                // Because RemainDays truncates, a licence expiring later today has 0 days and
                // already counts as Expired.
                if (m_nRemainTime <= 0)
                {
                    return eLicenceState.Expired;
                }

                bool bUser = User.GetUserCount() > Converter.ToInt(m_MyInfos[KEY_MAX_USERS].ToString());

                // count virtual users
                bool bVirtualUsers = User.GetVirtualUserCount() > LicenseFactory.MAX_NUMBER_OF_VIRTUAL_ACCOUNT;
                
                bool bSurveys = SurveyFactory.GetSurveyCount() > Converter.ToInt(m_MyInfos[KEY_MAX_SURVEYS].ToString());
                bool bServers = ServerFactory.GetServerCount() > Converter.ToInt(m_MyInfos[KEY_MAX_SERVERS].ToString());
                bool bServersLive = ServerFactory.GetLiveServerCount() > Converter.ToInt(m_MyInfos[KEY_MAX_SERVERS_LIVE].ToString());

                if (bUser || bSurveys || bVirtualUsers || bServers || bServersLive)
                {
                    return eLicenceState.Exceed;
                }

                return eLicenceState.OK;
            }

            /// <summary>
            /// Rereads the database row, replacing m_MyInfos and the dates on success; if Init
            /// fails early, the previous values remain.
            /// </summary>
            public void Refresh()
            {
                Init();
            }

            /// <summary>
            /// Only a licence in the OK state is written. The infos alone are re-encrypted with the
            /// key derived from the current server GUID and this company name, and the versioned
            /// string is stored with the company name. The UPDATE has no WHERE clause, so every
            /// AV_DatabaseVersion row receives it.
            /// </summary>
            public bool Save()
            {
                if (GetState() != eLicenceState.OK)
                {
                    m_MyLastException = new Exception("The licence is not valid");
                    return false;
                }

                string strText = m_MyInfos.ToXml();

                CryptographyEngine oCryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.BlowFish);
                string strLicString = oCryptoEngine.Encrypt(strText, GetPrivateKey_Version4000(CompanyName));

                // insert 
                strLicString = ((int)eVersion.Latest) + strLicString;

                Query oQuery = QueryFactory.GetQuery();

                string strSql = "UPDATE AV_DatabaseVersion SET CompanyName='" + Query.FormatString(this.CompanyName)
                    + "',License='" + Query.FormatString(strLicString) + "'";

                if (!oQuery.Execute(strSql))
                {
                    m_MyLastException = oQuery.LastException;
                    return false;
                }

                return true;
            }
            #endregion

            #region private members

            private string GetInfoToKey(eLicenceInfo Info)
            {
                if (Info == eLicenceInfo.DUNDAS)
                {
                    return KEY_DUNDAS;
                }
                else if (Info == eLicenceInfo.ID)
                {
                    return KEY_ID;
                }
                return string.Empty;
            }

            /// <summary>
            /// Parses the decrypted text. With a LicRoot root, child 0 is the infos and child 1 the
            /// GUIDs. Otherwise the whole text is read as infos and the GUID list is rebuilt from
            /// the current AV_Servers rows.
            /// </summary>
            private bool LoadXml(string XmlString)
            {
                XmlDocument oXmlDoc = new XmlDocument();
                try
                {
                    oXmlDoc.LoadXml(XmlString);
                }
                catch
                {
                    m_MyLastException = new Exception("Cannot read the licence information");
                    return false;
                }

                string strInfo = XmlString;
                string strGUIDs = string.Empty;
                if (oXmlDoc.DocumentElement.Name == XML_ROOT)
                {
                    strInfo = oXmlDoc.DocumentElement.ChildNodes[0].OuterXml;

                    if (oXmlDoc.DocumentElement.ChildNodes.Count < 2)
                    {
                        m_MyLastException = new Exception("Cannot found the GUIDs");
                        return false;
                    }

                    strGUIDs = oXmlDoc.DocumentElement.ChildNodes[1].OuterXml;
                }
                else
                {
                    // old version 
                    m_MyGuids = new HashList();

                    ServerItemCollection Servers = new ServerItemCollection();
                    foreach (ServerItem Server in Servers) 
                    {
                        m_MyGuids.Add(Server.GUID, Server.GUID);
                    }	
                }

                if (!LoadInfos(strInfo))
                {
                    return false;
                }

                // GUIDs come from the XML only when no list exists yet; the fallback branch has
                // just filled one.
                if (m_MyGuids == null)
                {
                    return LoadGUIs(strGUIDs);
                }
                

                return true;
            }

            /// <summary>
            /// Replaces m_MyInfos and fills defaults for optional keys: Dnds 0, sUc -1, kId empty,
            /// and Sr and SrLv the current server count (at least 1). For example, with 0 servers
            /// both limits become 1, and with 3 servers they become 3. Cmp, Uc and Sc get no
            /// default, so without them GetState reports Unknown.
            /// </summary>
            private bool LoadInfos(string XmlString)
            {
                m_MyInfos = new HashList();

                if (!m_MyInfos.FromXml(XmlString))
                {
                    m_MyLastException = new Exception("Cannot read the licence information");
                    return false;
                }
                if (m_MyInfos.Count == 0)
                {
                    m_MyLastException = new Exception("Cannot read the licence information");
                    return false;
                }

                if (!m_MyInfos.ContainsKey(KEY_DUNDAS))
                {
                    m_MyInfos.Add(KEY_DUNDAS, 0);
                }
                if (!m_MyInfos.ContainsKey(KEY_SIMULTANEOUS_USERS))
                {
                    m_MyInfos.Add(KEY_SIMULTANEOUS_USERS, -1);
                }

                // Defaulting the server limits to the current count means such a licence only
                // exceeds once servers are added.
                int nServers = ServerFactory.GetServerCount();
                if (nServers == 0)
                {
                    nServers = 1;
                }
                if (!m_MyInfos.ContainsKey(KEY_MAX_SERVERS))
                {
                    m_MyInfos.Add(KEY_MAX_SERVERS, nServers);
                }
                if (!m_MyInfos.ContainsKey(KEY_MAX_SERVERS_LIVE))
                {
                    m_MyInfos.Add(KEY_MAX_SERVERS_LIVE, nServers);
                }
                if (!m_MyInfos.ContainsKey(KEY_ID))
                {
                    m_MyInfos.Add(KEY_ID, string.Empty);
                }

                return true;
            }

            /// <summary>
            /// An unreadable or empty GUID list both count as failure.
            /// </summary>
            private bool LoadGUIs(string XmlString)
            {

                m_MyGuids = new HashList();

                if (!m_MyGuids.FromXml(XmlString))
                {
                    m_MyLastException = new Exception("Cannot read the licence information");
                    return false;
                }
                if (m_MyGuids.Count == 0)
                {
                    m_MyLastException = new Exception("Cannot read the licence information");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Cd is converted from an OLE automation date, and expiration is that date plus Dn
            /// days. For example, with Dn = 365 and 10.5 days left, m_nRemainTime becomes 10.
            /// Conversion errors are caught and recorded as a duration failure.
            /// </summary>
            private bool CalculatesDuration()
            {
                if (!m_MyInfos.ContainsKey(KEY_CREATION_DATE) || !m_MyInfos.ContainsKey(KEY_LICENCE_DURATION))
                {
                    m_MyLastException = new Exception("Cannot calculate the licence durations");
                    return false;
                }
                try
                {
                    m_dtCreation = DateTime.FromOADate(Converter.ToDouble(m_MyInfos[KEY_CREATION_DATE].ToString()));
                    m_dtExpiration = m_dtCreation.AddDays(Converter.ToDouble(m_MyInfos[KEY_LICENCE_DURATION].ToString()));

                    TimeSpan tsDiff = m_dtExpiration.Subtract(DateTime.Now);
                    m_nRemainTime = tsDiff.Days;

                    return true;
                }
                catch
                {
                    m_MyLastException = new Exception("Cannot calculate the licence durations");
                    return false;
                }
            }
            #endregion

            #region Public Members

            public Exception LastException
            {
                get
                {
                    return m_MyLastException;
                }
            }
            #endregion

            #region private Structures and Constants
            /// <summary>
            /// Latest shares the value of v4000 and is the prefix written by Save and
            /// GenerateLicenceKey.
            /// </summary>
            private enum eVersion : int
            {
                v3000 = 3000,
                v4000 = 4000,
                Latest = 4000,
            }

            private enum eServerType : int
            {
                Live = 0,
                Test = 1,
            }

            /// <summary>
            /// Server list filled either from every AV_Servers row or from the child nodes of an
            /// XML element; ToXml writes the "servers" wrapper around each item's XML.
            /// </summary>
            private class ServerItemCollection : BasicListBase<ServerItem>
            {
                private const string XML_SERVER_ROOT = "servers";

                public ServerItemCollection()
                {
                    string strSql = @"SELECT * FROM AV_Servers";

                    Query oQuery = QueryFactory.GetQuery();
                    // The schema table lets DbObjectComposite map the reader's columns by name.
                    DataTable oSchemaTable = oQuery.GetSchemaTable("AV_Servers");
                    IDataReader oReader = oQuery.GetReader(strSql);
                    while (oReader.Read())
                    {
                        DbObjectComposite bCompositeObj = new DbObjectComposite("AV_Servers", "ServerId", "ServerName", oSchemaTable, oReader); 
                        this.Add(new ServerItem(bCompositeObj));
                    }
                    oReader.Close();
                }

                /// <summary>
                /// Every child node becomes an item, whatever its element name.
                /// </summary>
                public ServerItemCollection(XmlNode Definition) 
                {
                    for (int i = 0; i < Definition.ChildNodes.Count; i++)
                    {
                        Add(new ServerItem(Definition.ChildNodes[i]));
                    }
                }

                #region Methods
                public string ToXml()
                {
                    string strXml = "<servers>";

                    foreach (ServerItem oServerItem in this)
                    {
                        strXml += oServerItem.ToXml();
                    }

                    strXml += "</servers>";

                    return strXml;
                }
                #endregion

            }

            /// <summary>
            /// One server row, built from a database row, from explicit values, or from XML
            /// attributes. ToXml writes the same attribute names that the XML constructor reads
            /// back.
            /// </summary>
            private struct ServerItem : IXMLTransformable
            {
                private const string XML_SERVER = "server";
                private const string XML_ATT_ID = "id";
                private const string XML_ATT_NAME = "name";
                private const string XML_ATT_GUID = "guid";
                private const string XML_ATT_TYPE = "type";
                private const string XML_ATT_DELETED = "del";

                #region private members
                private int m_nId;
                private string m_strName;
                private eServerType m_nType;
                private string m_strGUID;
                private bool m_isDeleted;
                #endregion

                #region public members
                public ServerItem(DbObjectComposite DBObject) 
                {
                    m_nId = DBObject["ServerId"].ValueAsInt;
                    m_strName = DBObject["ServerName"].ValueAsString;
                    m_strGUID = DBObject["GUID"].ValueAsString;
                    m_nType = (eServerType)DBObject["ServerType"].ValueAsInt;
                    m_isDeleted = DBObject["isDeleted"].ValueAsBool;
                }

                public ServerItem(int Id, string Name, string GUID, eServerType Type, bool IsDeleted)
                {
                    m_nId = Id;
                    m_strName = Name;
                    m_strGUID = GUID;
                    m_nType = Type;
                    m_isDeleted = IsDeleted;
                }

                public ServerItem(XmlNode Definition)
                {
                    XmlAttributeCollection Atts = Definition.Attributes;
                    // Missing attributes fall back to 0, an empty string or false, so a server
                    // without a type reads as Live.
                    m_nId = Converter.GetXmlValue(0, Atts[XML_ATT_ID]);
                    m_strName = Converter.GetXmlValue(string.Empty, Atts[XML_ATT_NAME]);
                    m_strGUID = Converter.GetXmlValue(string.Empty, Atts[XML_ATT_GUID]);
                    m_nType = (eServerType)Converter.GetXmlValue(0, Atts[XML_ATT_TYPE]);
                    m_isDeleted = Converter.GetXmlValue(false, Atts[XML_ATT_DELETED]);
                }

                public int Id
                {
                    get { return m_nId; }
                }

                public eServerType Type
                {
                    get { return m_nType; }
                }

                public string Name
                {
                    get { return m_strName; }
                }

                public string GUID
                {
                    get { return m_strGUID; }
                }
                public bool IsDeleted
                {
                    get { return m_isDeleted; }
                }
                #endregion

                public string ToXml()
                {
                    System.Text.StringBuilder oSB = new System.Text.StringBuilder();
                    oSB.Append("<server");
                    oSB.Append(Converter.GetXmlAttribute(XML_ATT_ID, Id));
                    oSB.Append(Converter.GetXmlAttribute(XML_ATT_NAME, Name));
                    oSB.Append(Converter.GetXmlAttribute(XML_ATT_GUID, GUID));
                    oSB.Append(Converter.GetXmlAttribute(XML_ATT_TYPE, (int)Type));
                    oSB.Append(Converter.GetXmlAttribute(XML_ATT_DELETED, IsDeleted));
                    oSB.Append("/>");

                    return oSB.ToString();
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Created on the first GetLicense call and reused afterwards; UpdateLicense refreshes this
        /// instance rather than replacing it.
        /// </summary>
        private static ILicense s_License = null;

        /// <summary>
        /// A licence whose loading failed is cached all the same, and only Refresh or UpdateLicense
        /// reloads it.
        /// </summary>
        public static ILicense GetLicense()
        {
            if (s_License == null)
            {
                s_License = new License();
            }

            return s_License;
        }

        /// <summary>
        /// Resolves the file, unzipping it when needed, and decrypts it with the key from the
        /// database server GUID and the file's company name. It then checks that the state is OK,
        /// saves it to the database and refreshes the cached licence. Each failure is thrown as the
        /// recorded exception.
        /// </summary>
        public static void UpdateLicense(string FileName)
        {
            string strLicenseFile = string.Empty;
            try
            {
                strLicenseFile = GetLicensePath(FileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            ILicense oLicense = new License(strLicenseFile);

            if (oLicense.GetState() != eLicenceState.OK)
            {
                throw oLicense.LastException;
            }

            if (!oLicense.Save())
            {
                throw oLicense.LastException;
            }

            // When nothing is cached yet, the next GetLicense reads the newly saved row.
            if (s_License != null)
            {
                s_License.Refresh();
            }
        }

        /// <summary>
        /// Returns a .avlic path directly, or unpacks a .zip and returns the first .avlic inside
        /// it. The extension is normalised to one leading dot, and the comparison is
        /// case-sensitive, so "A.AVLIC" gives ".AVLIC" and is rejected. A name without an extension
        /// gives "." and is also rejected.
        /// </summary>
        private static string GetLicensePath(string FilePath)
        {
            FileInfo oSrcFileInfo = new FileInfo(FilePath);
            string strCompareExt = "." + oSrcFileInfo.Extension.Replace(".", "");

            if (strCompareExt == ".avlic")
            {
                return FilePath;
            }

            if (strCompareExt == ".zip")
            {
                // The temporary folder sits beside the archive and is cleared first, so files from
                // an earlier unzip are not picked up.
                string strFolderLicense = oSrcFileInfo.Directory.FullName + "\\~zipTemp\\";

                FileIO.DeleteDirectory(strFolderLicense);

                try
                {
                    Directory.CreateDirectory(strFolderLicense);
                }
                catch (Exception ex)
                {
                    throw ex;
                }



                Zipper oZipper = new Zipper(FilePath);

                if (!oZipper.UnZip(strFolderLicense))
                {
                    throw oZipper.LastException;
                }

                string[] strFiles = Directory.GetFiles(strFolderLicense);

                if (strFiles.Length == 0)
                {
                    throw new Exception("Cannot found the file in the archive file");
                }
                // The first .avlic in GetFiles order wins, and the temporary folder is left in
                // place.
                foreach (string strFile in strFiles)
                {
                FileInfo oFileInfo = new FileInfo(strFile);
                string strExt = "." + oFileInfo.Extension.Replace(".", "");

                if (strExt == ".avlic")
                {
                        return strFile;
                    }
                }
                throw new Exception("Cannot found the license key in the archive file");
            }
            throw new Exception("Incorrect file extension");
        }

	}
}
