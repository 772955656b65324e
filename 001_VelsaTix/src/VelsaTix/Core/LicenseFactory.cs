/*
 * Loads, checks, installs and exports the application's license, which is held as an encrypted
 * string in the database version table. GetLicense lazily builds one shared License; its default
 * constructor reads the stored string, takes the engine version from its first four digits and,
 * for 4000, decrypts the rest with Blowfish under a key derived from a salt, a server GUID from
 * the Servers table and the company name. The decrypted XML fills a key/value list of limits and
 * dates that the properties and GetState read. UpdateLicense builds a separate License from an
 * .avlic file, or from one inside a .zip, requires GetState to be Ok, saves it under the same
 * derived key and then refreshes the shared instance. GenerateLicenceKey goes the other way,
 * packing the current infos, GUIDs, settings, machine and server data into a file encrypted under
 * a fixed public key.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exchange;
using VelsaTix.Security;
using VelsaTix.Security.Cryptography;
using VelsaTix.Survey;
using VelsaTix.User;
using HashList = MelveZo.HashList;
using MathUsefull = MelveZo.MathUsefull;
using Converter = MelveZo.Converter;
using Schemas = VelsaTix.DataAccessLayer.Schemas;
using FileIO = MelveZo.FileIO;


namespace VelsaTix.Core
{
    /// <summary>
    /// Factory for a license key
    /// </summary>
    public sealed class LicenseFactory
    {
        #region Variable

        /// <summary>
        /// Fixed cap on virtual accounts that does not come from the license content; GetState
        /// reports Exceed when UserFactory counts more than 3, so exactly 3 is still Ok.
        /// </summary>
        public const int MaxNumberOfVirtualAccount = 3;

        /// <summary>
        /// Singletton
        /// </summary>
        private static ILicense _license;

        #endregion

        #region Static methods

        /// <summary>
        /// Get the license object
        /// </summary>
        /// <returns></returns>
        public static ILicense GetLicense()
        {
            // The first call builds the instance from the database through Init. It is cached
            // whether or not loading succeeded, so callers must check GetState and LastException
            // instead of expecting an exception.
            return _license ?? (_license = new License());
        }

        /// <summary>
        /// Update the license
        /// </summary>
        /// <param name="fileName">Path of the file</param>
        public static void UpdateLicense(string fileName)
        {
            // Resolves the path to an .avlic file; a .zip is unpacked first, and any other
            // extension throws before anything is loaded.
            string licPath = GetLicensePath(fileName);

            // The file constructor does not throw when a well-formed file lacks the CompanyName
            // attribute or key text; it sets LastException and leaves the infos null, so GetState
            // below reports Unknown.
            ILicense lic = new License(licPath);
            // GetState also compares the limits against live counts from this database, so a
            // correctly decrypted key whose limits are below current usage is rejected here as
            // Exceed, not saved.
            if (lic.GetState() != eLicenceState.Ok)
            {
                throw lic.LastException;
            }

            // Save checks the state again and writes the infos to the database encrypted with the
            // key derived from this database's server GUID, which is the form Init reads back.
            if (!lic.Save())
            {
                throw lic.LastException;
            }

            // When the shared instance was never created, nothing is refreshed; the next
            // GetLicense call reads the newly saved row anyway.
            if (_license != null)
            {
                _license.Refresh();
            }
        }

        private static string GetLicensePath(string filePath)
        {
            // FileInfo.Extension keeps its leading dot, so dots are stripped and one is added
            // back, e.g. "key.avlic" gives ".avlic". A name with no extension gives "." and falls
            // through to the extension error. The comparisons are ordinal and case-sensitive, so
            // ".AVLIC" is rejected.
            FileInfo fileInfo = new FileInfo(filePath);
            string ext = "." + fileInfo.Extension.Replace(".", "");

            //Search the avlic file extension
            if (ext == ".avlic")
            {
                return filePath;
            }

            //Search a .zip file
            if (ext == ".zip")
            {
                if(fileInfo.Directory != null)
                {
                    // Extraction goes into a "~zipTemp" folder beside the archive.
                    string dir = fileInfo.Directory.FullName + "\\~zipTemp\\";
                    // The temp folder is wiped and recreated so that files left by an earlier
                    // extraction cannot be picked up as this archive's license.
                    FileIO.DeleteDirectory(dir);
                    Directory.CreateDirectory(dir);

                    Zipper zipper = new Zipper(filePath);
                    // Unzip failures surface as the zipper's own LastException.
                    if(!zipper.UnZip(dir))
                    {
                        throw zipper.LastException;
                    }

                    // Only files at the top level of the temp folder are searched. The first one
                    // with an .avlic extension, in Directory.GetFiles order, is returned. That
                    // path points inside the temp folder, which is left in place for the caller to
                    // load.
                    string[] files = Directory.GetFiles(dir);
                    if (files.Length == 0)
                    {
                        throw new Exception("Cannot found the file in the archive file");
                    }

                    foreach (string file in files)
                    {
                        var fileLic = new FileInfo(file);
                        string extLic = "." + fileLic.Extension.Replace(".", "");
                        if (extLic == ".avlic")
                        {
                            return file;
                        }
                    }
                }

                // Reached when the archive held no .avlic file at its top level, or when the
                // archive path has no directory.
                throw new Exception("Cannot found the license key in the archive file");
            }

            //Not found
            throw new Exception("Incorrect file extension");
        }

        #endregion

        #region Embadded class License

        /// <summary>
        /// Object that represent a License
        /// </summary>
        private class License : ILicense, IExceptionnable
        {
            #region Private enum

            /// <summary>
            /// Version numbers taken from the first four digits of a license string.
            /// </summary>
            private enum eVersion
            {
                V3000 = 3000,
                V4000 = 4000,
                /// <summary>
                /// Latest is an alias with the same value as V4000, so casting 4000 compares equal
                /// to V4000 in Init.
                /// </summary>
                Latest = 4000
            }

            /// <summary>
            /// Internal enum for servername datatype
            /// </summary>
            private enum eServerType
            {
                /// <summary>
                /// Stored as an int, 0 or 1, in the Servers.ServerType column and in the "type" XML
                /// attribute.
                /// </summary>
                Live = 0,
                Test
            }

            #endregion

            #region Private Class

            /// <summary>
            /// Object that represent servers info
            /// </summary>
            private sealed class ServerItemCollection : BasicListBase<ServerItem>
            {
                private const string XmlServerRoot = "servers";

                /// <summary>
                /// Constructor for the class
                /// </summary>
                public ServerItemCollection()
                {
                    // Reads every row of the Servers table with no filter, deleted rows included;
                    // the reader is closed only after the loop has finished.
                    string query = "SELECT * FROM " + Schemas.Table.Servers.TableName;
                    Query dbQuery = QueryFactory.GetQuery();
                    IDataReader reader = dbQuery.GetReader(query);
                    // Every row is wrapped with a context built from UserFactory.GetUser(null, 1)
                    // so that DbObjectComposite can expose the columns by schema entry.
                    IContext context = ContextFactory.CreateNewContext(UserFactory.GetUser(null, 1), null);
                    while (reader.Read())
                    {
                        Add(new ServerItem(new DbObjectComposite(context, 
                            (ITableSchemaEntity) Schemas.Table.Servers,reader)));
                    }
                    reader.Close();
                }

                /// <summary>
                /// Constructor
                /// </summary>
                public ServerItemCollection(XmlNode definition)
                {
                    // Builds one ServerItem from each child node, whatever the child's element
                    // name is.
                    for (int k = 0; k < definition.ChildNodes.Count; k++)
                    {
                        Add(new ServerItem(definition.ChildNodes[k]));
                    }
                }

                #region Interface IXmlTransformable Members

                /// <summary>
                /// Generate the xml for the ServerItemCollection object
                /// </summary>
                /// <returns></returns>
                public string ToXml()
                {
                    // Concatenates each item's self-closing element inside a <servers> element; an
                    // empty collection gives "<servers></servers>", which the XmlNode constructor
                    // turns back into an empty list.
                    string xString = "<" + XmlServerRoot + ">";
                    foreach (ServerItem serverMngVar in this)
                    {
                        xString += serverMngVar.ToXml();
                    }
                    xString += "</" + XmlServerRoot + ">";
                    return xString;
                }

                #endregion
            }

            /// <summary>
            /// Object the represent a server
            /// </summary>
            private struct ServerItem : IXmlTransformable
            {
                private const string XmlServer = "server";
                private const string XML_ATT_ID = "id";
                private const string XmlAttName = "name";
                private const string XmlAttGUID = "guid";
                private const string XmlAttType = "type";
                private const string XmlAttDeleted = "del";
                private int m_nId;
                private string m_strName;
                private eServerType m_nType;
                private string m_strGUID;
                private bool m_isDeleted;

                /// <summary>
                /// Contructor for this object
                /// </summary>
                /// <param name="dbObject"></param>
                public ServerItem(DbObjectComposite dbObject)
                {
                    // Copies the Servers columns one to one; the type column is cast straight to
                    // eServerType.
                    m_nId = dbObject[Schemas.Table.Servers.Id].ValueAsInt;
                    m_strName = dbObject[Schemas.Table.Servers.Name].ValueAsString;
                    m_strGUID = dbObject[Schemas.Table.Servers.Guid].ValueAsString;
                    m_nType = (eServerType) dbObject[Schemas.Table.Servers.ServerType].ValueAsInt;
                    m_isDeleted = dbObject[Schemas.Table.Servers.IsDeleted].ValueAsBool;
                }

                /// <summary>
                /// Constructor
                /// </summary>
                /// <param name="id"></param>
                /// <param name="name"></param>
                /// <param name="guid"></param>
                /// <param name="type"></param>
                /// <param name="isDeleted"></param>
                public ServerItem(int id,string name,string guid,eServerType type,bool isDeleted)
                {
                    m_nId = id;
                    m_strName = name;
                    m_strGUID = guid;
                    m_nType = type;
                    m_isDeleted = isDeleted;
                }

                /// <summary>
                /// Constructor for ServerItem
                /// </summary>
                /// <param name="definition"></param>
                public ServerItem(XmlNode definition)
                {
                    XmlAttributeCollection atts = definition.Attributes;

                    // A missing attribute gives 0, an empty string or false, so a partial element
                    // still yields an item instead of throwing.
                    m_nId = Converter.GetXmlValue<int>(0,atts[XML_ATT_ID]);
                    m_strName = Converter.GetXmlValue<string>(string.Empty,atts[XmlAttName]);
                    m_strGUID = Converter.GetXmlValue<string>(string.Empty,atts[XmlAttGUID]);
                    m_nType = (eServerType)Converter.GetXmlValue<int>(0,atts[XmlAttType]);
                    m_isDeleted = Converter.GetXmlValue<bool>(false,atts[XmlAttDeleted]);
                }
                /// <summary>
                /// Get the id
                /// </summary>
                public int Id
                {
                    get
                    {
                        return m_nId;
                    }
                }
                /// <summary>
                /// Get the type
                /// </summary>
                public eServerType Type
                {
                    get
                    {
                        return m_nType;
                    }
                }
                /// <summary>
                /// Get the server name
                /// </summary>
                public string Name
                {
                    get
                    {
                        return m_strName;
                    }
                }
                /// <summary>
                /// Get the server guid
                /// </summary>
                public string GUID
                {
                    get
                    {
                        return m_strGUID;
                    }
                }
                /// <summary>
                /// Flag that indicate if the server is deleted
                /// </summary>
                public bool IsDeleted
                {
                    get
                    {
                        return m_isDeleted;
                    }
                }
                #region Interface Members

                /// <summary>
                /// Generate xml from the ServerItem object
                /// </summary>
                /// <returns></returns>
                public string ToXml()
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<" + XmlServer);					
                    // Writes id, name, guid, type as its int value and del, the same attribute
                    // names the XmlNode constructor reads back.
                    sb.Append(Converter.GetXmlAttribute(XML_ATT_ID, Id));
                    sb.Append(Converter.GetXmlAttribute(XmlAttName,Name));
                    sb.Append(Converter.GetXmlAttribute(XmlAttGUID, GUID));
                    sb.Append(Converter.GetXmlAttribute(XmlAttType, (int)Type));
                    sb.Append(Converter.GetXmlAttribute(XmlAttDeleted, IsDeleted));
                    sb.Append("/>");
                    return sb.ToString();
                }

                #endregion
            }

            #endregion

            #region Variable
            /// <summary>
            /// XML attribute name on the root of an .avlic file that holds the company name.
            /// </summary>
            private const string XmlAttCompanyName = "CompanyName";
            private const string XmlAttId = "id";
            private const string XmlAttValue = "v";
            /// <summary>
            /// File name pattern for exported keys, filled with the machine name and extension,
            /// e.g. machine "SRV1" and ".avkey" give "LicKeySRV1.avkey".
            /// </summary>
            private const string LicenceKeyFileName = "LicKey{0}{1}";
            /// <summary>
            /// Key used only by GenerateLicenceKey to encrypt exported keys; stored licenses use
            /// the derived private key.
            /// </summary>
            private const string PublicLicenceKey = "PUBLIC-LICENCE-KEY-PLACEHOLDER";
            /// <summary>
            /// Root name that marks decrypted XML holding the infos as the first child and the GUID
            /// list as the second.
            /// </summary>
            private const string XmlRoot = "LicRoot";
            /// <summary>
            /// The following constants are keys in the decrypted info list; GetState requires Cmp,
            /// Uc, Sc, Sr and SrLv, and LoadInfos supplies defaults for Dnds, sUc, Sr, SrLv and
            /// kId.
            /// </summary>
            private const string KeyCompanyName = "Cmp";
            private const string KeyCreationDate = "Cd";
            private const string KeyLicenceDuration = "Dn";
            private const string KeyDundas = "Dnds";
            private const string KeyMaxUsers = "Uc";
            private const string KeySimultaneousUsers = "sUc";
            private const string KeyMaxSurveys = "Sc";
            private const string KeyMaxServers = "Sr";
            private const string KeyMaxServersLive = "SrLv";
            private const string XmlNodeGuids = "GUIDS";
            private const string KeyId = "kId";

            /// <summary>
            /// Object that contains some setting for the application
            /// </summary>
            private AppSettings _mMySettings;

            /// <summary>
            /// Informations that are stored in the license key
            /// Initialized in Init_Version4000()
            /// </summary>
            private HashList _mMyInfos;

            /// <summary>
            /// Guids that are avaibles with the licence key
            /// </summary>
            private HashList _mMyGuids;
            /// <summary>
            /// Both dates keep the construction time until CalculatesDuration replaces them from
            /// the Cd and Dn infos.
            /// </summary>
            private DateTime _mDtCreation = DateTime.Now;
            private DateTime _mDtExpiration = DateTime.Now;

            /// <summary>
            /// Remain time of the license key
            /// </summary>
            private int _mNRemainTime;

            #endregion

            #region Implementation ILicense
            /// <summary>
            /// Default constructor
            /// </summary>
            public License()
            {
                Init();
            }

            /// <summary>
            /// Contructor for a License
            /// </summary>
            /// <param name="licenseFileName"></param>
            public License(string licenseFileName)
            {
                // The settings are needed later by GenerateLicenceKey, which serialises them into
                // the exported key.
                if (_mMySettings == null)
                {
                    _mMySettings = AppSettings.GetInstance();
                }

                string companyName = string.Empty;
                string keyString = string.Empty;

                var doc = new XmlDocument();
                // With no resolver, the load does not fetch external DTDs or entities referenced
                // by the license file.
                doc.XmlResolver = null;
                doc.Load(licenseFileName);
                // The company name is the root's CompanyName attribute and the key is the root's
                // entire inner text, 4-digit version prefix included.
                if (doc.DocumentElement != null && doc.DocumentElement.Attributes[XmlAttCompanyName] != null)
                {
                    companyName = doc.DocumentElement.Attributes[XmlAttCompanyName].Value;
                    keyString = doc.DocumentElement.InnerText;
                }

                // The infos stay null on this path, so GetState reports Unknown.
                if (companyName == string.Empty || keyString == string.Empty)
                {
                    LastException = new Exception("Incorrect file format");
                }
                else
                {
                    // The prefix is not checked here; Init_Version4000 skips the first four
                    // characters, whatever they are.
                    Init_Version4000(companyName, keyString);
                }
            }

            /// <summary>
            /// Init the license
            /// </summary>
            /// <returns></returns>
            private bool Init()
            {
                if (_mMySettings == null)
                {
                    _mMySettings = AppSettings.GetInstance();
                }

                // V4000 is the default, so a stored key that is too short to carry a version
                // prefix is still handed to the 4000 engine.
                eVersion version = eVersion.V4000;
                Query query = QueryFactory.GetQuery();
                string queryStrinVariable = "SELECT * FROM " + Schemas.Table.DatabaseVersion.TableName;
                IDataReader reader = query.GetReader(queryStrinVariable);

                string licenceKey = string.Empty;
                string companyName = string.Empty;

                // Only the first row of DatabaseVersion is read; Save updates every row, so they
                // stay the same.
                if (reader.Read())
                {
                    licenceKey = reader[Schemas.Table.DatabaseVersion.License].ToString();
                    companyName = reader[Schemas.Table.DatabaseVersion.CompanyName].ToString();
                }

                reader.Close();

                // With no stored key, the presence of an old Lic.avlic resource file is taken as
                // the V3000 engine and rejected below. Without that file, the empty strings make
                // Init_Version4000 fail.
                if (licenceKey == string.Empty)
                {
                    //An old license file means an old license engine
                    string oldLicencePath = FileIO.GetServerResourcesPath() + "Lic.avlic";
                    if (File.Exists(oldLicencePath))
                    {
                        version = eVersion.V3000;
                    }
                }
                else if (licenceKey.Length > 4)
                {
                    // E.g. "4000AbC..." gives "4000", which is V4000. "3000..." is rejected below.
                    // A numeric prefix matching neither value, such as "5000", falls through to
                    // the final false without setting LastException.
                    string digits = licenceKey.Substring(0, 4);
                    if (MathUsefull.IsNumber(digits))
                    {
                        version = (eVersion)Converter.ToInt(digits);
                    }
                    else
                    {
                        LastException = new Exception("Cannot found the version number in to the license string");
                        return false;
                    }
                }

                if (version == eVersion.V3000)
                {
                    LastException = new Exception("License engine is too old");
                    return false;
                }
                if (version == eVersion.V4000)
                {
                    // The version check runs before decryption, so an old engine never reaches the
                    // Blowfish key derivation.
                    return Init_Version4000(companyName, licenceKey);
                }

                return false;
            }

            /// <summary>
            /// First initialization of the License
            /// </summary>
            /// <param name="CompanyName"></param>
            /// <param name="LicenseString">Licence in encrypted string</param>
            private bool Init_Version4000(string CompanyName, string LicenseString)
            {
                if (CompanyName == string.Empty || LicenseString == string.Empty)
                {
                    LastException = new Exception("Cannot found the company name or the license string");
                    return false;
                }

                //Generate privateKey
                string privateKey = GetPrivateKey_Version4000(CompanyName);
                // GetPrivateKey_Version4000 has already set LastException when it returns an empty
                // key.
                if(privateKey.Length == 0) return false;

                //Init Licence String
                string childLicenseString = LicenseString.Substring(4, LicenseString.Length-4);
                var cryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.BlowFish);
                // The key depends on both the server GUID and the company name, so a license made
                // for another database or company does not decrypt to readable XML here. An empty
                // result is caught next, and non-XML output fails in LoadXml.
                string decicripted = cryptoEngine.Decrypt(childLicenseString, privateKey);

                if (decicripted == string.Empty)
                {
                    LastException = new Exception("Cannot read the information from license string");
                    return false;
                }


                // LoadXml must run first because it fills the infos whose Cd and Dn entries
                // CalculatesDuration reads.
                if (!LoadXml(decicripted)) return false;
                if (!CalculatesDuration()) return false;

                return true;
            }

            /// <summary>
            /// Get the private key
            /// </summary>
            /// <param name="CompanyName"></param>
            /// <returns></returns>
            private string GetPrivateKey_Version4000(string CompanyName)
            {
                //Get Server GUID
                string query = "SELECT " + Schemas.Table.Servers.TableName + "." + Schemas.Table.Servers.Guid + "FROM " + Schemas.Table.Servers.TableName + "WHERE ((Left([" + Schemas.Table.Servers.TableName + "].[" + Schemas.Table.Servers.Guid + "],Len('bm8ae12n'))='bm8ae12n'));";
                // Selects the GUID of the Servers rows whose GUID begins with a fixed marker
                // string; only the first matching row is used.
                Query dbQuery = QueryFactory.GetQuery();
                IDataReader reader = dbQuery.GetReader(query);
                if (reader == null)
                {
                    LastException = new Exception("Cannot found the main server GUID");
                    return string.Empty;
                }
                
                string guid = string.Empty;
                if (reader.Read())
                {
                    guid = reader[Schemas.Table.Servers.Guid].ToString();
                }
                reader.Close();

                if (guid.Length == 0)
                {
                    LastException = new Exception("Cannot found the main server GUID");
                    return string.Empty;
                }

                // The salt, server GUID and company name are joined with "~'~" and put through the
                // Sha256 engine. The same inputs always give the same key, and changing the
                // company name or the server GUID changes it.
                string privateKey = "KEY-SALT-PLACEHOLDER~'~" + guid  + "~'~" + CompanyName;
                var cryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Sha256);

                return cryptoEngine.Encrypt(privateKey);
            }

            /// <summary>
            /// Get the company name that is registred to the license key
            /// </summary>
            public string CompanyName
            {
                get
                {
                    if (_mMyInfos == null) return string.Empty;

                    // Assumes the Cmp entry exists once the infos are loaded; GetState treats a
                    // missing Cmp as Unknown.
                    return _mMyInfos[KeyCompanyName].ToString();
                }
            }

            /// <summary>
            /// Get the creation date
            /// </summary>
            public DateTime DateCreation
            {
                get
                {
                    return _mDtCreation;
                }
            }

            /// <summary>
            /// Get the expiration date
            /// </summary>
            public DateTime DateExpiration
            {
                get
                {
                    return _mDtExpiration;
                }
            }

            /// <summary>
            /// Get the limit of the duration of the licence
            /// </summary>
            public int Duration
            {
                get
                {
                    if (_mMyInfos == null) return 0;

                    // Number of days the license runs from its creation date; 0 when no infos are
                    // loaded or no Dn entry exists.
                    return !_mMyInfos.ContainsKey(KeyLicenceDuration) ? 0 : Converter.ToInt(_mMyInfos[KeyLicenceDuration].ToString());
                }
            }

            /// <summary>
            /// Get the remain time 
            /// </summary>
            public int RemainDays
            {
                get
                {
                    // Whole days left, as computed by CalculatesDuration; 0 until then, which
                    // GetState treats as expired.
                    return _mNRemainTime;
                }
            }

            /// <summary>
            /// Get the max of the authorized users
            /// </summary>
            public int MaxUsers
            {
                get
                {
                    if (_mMyInfos == null) return 0;

                    return !_mMyInfos.ContainsKey(KeyMaxUsers) ? 0 : Converter.ToInt(_mMyInfos[KeyMaxUsers].ToString());
                }
            }

            /// <summary>
            /// Get the max of simultaneous users
            /// </summary>
            public int MaxSimultaneousUsers
            {
                get
                {
                    if (_mMyInfos == null) return -1;

                    // Unlike the other limits, this one gives -1 when absent; LoadInfos also
                    // inserts -1 when the key had no sUc entry.
                    return _mMyInfos.ContainsKey(KeySimultaneousUsers) ? Converter.ToInt(_mMyInfos[KeySimultaneousUsers].ToString()) : -1;
                }
            }

            /// <summary>
            /// Get the max of the authorized server
            /// </summary>
            public int MaxServers
            {
                get
                {
                    if (_mMyInfos == null) return 0;

                    // LoadInfos fills a missing Sr entry with the current server count, at least
                    // 1, so 0 here usually means no infos are loaded.
                    return !_mMyInfos.ContainsKey(KeyMaxServers) ? 0 : Converter.ToInt(_mMyInfos[KeyMaxServers].ToString());
                }
            }

            /// <summary>
            /// Get the max number of the live servers
            /// </summary>
            public int MaxLiveServers
            {
                get
                {
                    if (_mMyInfos == null) return 0;

                    // Defaults the same way as MaxServers when the key has no SrLv entry.
                    return !_mMyInfos.ContainsKey(KeyMaxServersLive) ? 0 : Converter.ToInt(_mMyInfos[KeyMaxServersLive].ToString());
                }
            }

            /// <summary>
            /// Get the max of the authorized surveys
            /// </summary>
            public int MaxSurveys
            {
                get
                {
                    if (_mMyInfos == null) return 0;

                    return !_mMyInfos.ContainsKey(KeyMaxSurveys) ? 0 : Converter.ToInt(_mMyInfos[KeyMaxSurveys].ToString());
                }
            }

            /// <summary>
            /// Get the customisable informations
            /// </summary>
            public object this[eLicenceInfo info]
            {
                get
                {
                    // Only Dundas and Id map to stored keys; every other enum value looks up an
                    // empty-string key.
                    return _mMyInfos == null ? null : _mMyInfos[GetInfoToKey(info)];
                }
            }


            /// <summary>
            /// 3 - Generate a new Licence Key for another server
            /// </summary>
            /// <returns></returns>
            public string GenerateLicenceKey()
            {
                // Server rows are read fresh from the database on each call and written to the
                // export whether or not the GUIDs came from the key.
                var servers = new ServerItemCollection();

                //Add the licence key elements
                string xmlString = "<root>";
                xmlString += "<infLic>";
                // Without loaded infos, an empty list is exported.
                HashList h_licInfos = _mMyInfos != null ? _mMyInfos.GetCopy() : new HashList();

                xmlString += h_licInfos.ToXml();

                HashList hGuids;

                // When no GUID list was loaded, the GUIDs of all Servers rows are used, deleted
                // rows included.
                if (_mMyGuids != null)
                {
                    hGuids = _mMyGuids.GetCopy();
                }
                else
                {
                    hGuids = new HashList();
                    foreach (ServerItem serverMngVar in servers)
                    {
                        hGuids.Add(serverMngVar.GUID, serverMngVar.GUID);
                    }
                }

                // Writes the GUID list under a GUIDS element, the same name LoadXml expects as the
                // second child of a LicRoot document.
                xmlString += hGuids.ToXml(XmlNodeGuids, string.Empty, string.Empty);

                xmlString += "</infLic>";
                //Add the license setting element
                xmlString += "<infConf>";
                // Both constructors set the settings before this point, so it is non-null here.
                xmlString += _mMySettings.ToXml();
                xmlString += "</infConf>";

                //Add the Machine Info element
                xmlString += "<infComp>";
                xmlString += MachineInfo.ToXml();
                xmlString += "</infComp>";

                //Add the server element
                xmlString += "<infServ>";
                xmlString += servers.ToXml();
                xmlString += "</infServ>";

                xmlString += "</root>";

                //Encrypt the xml string in function of the Private key                
                var cryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.BlowFish);
                // Prefixes "4000" using the invariant culture, then encrypts with the fixed public
                // key instead of the derived key Save uses.
                xmlString = 4000.ToString(CultureInfo.InvariantCulture) + cryptoEngine.Encrypt(xmlString, PublicLicenceKey);

                //Write the Encrypt licence key
                string licenceKeyPath = FileIO.GetServerResourcesPath() + string.Format(LicenceKeyFileName, MachineInfo.GetName(), ".avkey");
                // Any earlier export for this machine is overwritten; the writer is closed before
                // zipping so the archive gets the complete file.
                var myWriter = new StreamWriter(licenceKeyPath, false, Encoding.Default);
                myWriter.Write(xmlString);
                myWriter.Close();

                string licenceArchiveKeyPath = FileIO.GetServerResourcesPath() + string.Format(LicenceKeyFileName,
                                                                                               MachineInfo.GetName(),
                                                                                               ".zip");
                var zipper = new Zipper(licenceArchiveKeyPath, licenceKeyPath);
                // After a successful zip the loose .avkey file is removed and the archive path is
                // returned; if zipping fails, the .avkey path is returned instead.
                if (zipper.Zip())
                {
                    //Return zip file
                    try
                    {
                        File.Delete(licenceKeyPath);
                    }
                    catch
                    {
                        // Silently fail, not important
                    }
                    return licenceArchiveKeyPath;
                }

                //Return xml file
                return licenceKeyPath;
            }

            /// <summary>
            /// 5 - Licence key state
            /// </summary>
            /// <returns></returns>
            public eLicenceState GetState()
            {
                // The structural checks come first, so a list that is missing any required key
                // reports Unknown before expiry or counts are looked at.
                if (_mMyInfos == null) return eLicenceState.Unknown;
                if (_mMyInfos.Count == 0) return eLicenceState.Unknown;
                if (!_mMyInfos.ContainsKey(KeyCompanyName)) return eLicenceState.Unknown;
                if (!(_mMyInfos.ContainsKey(KeyMaxUsers) 
                    && _mMyInfos.ContainsKey(KeyMaxSurveys) 
                    && _mMyInfos.ContainsKey(KeyMaxServers)
                    && _mMyInfos.ContainsKey(KeyMaxServersLive)))
                {
                    return eLicenceState.Unknown;
                }
                // Expiry comes before the usage checks, so an expired license that is also over
                // its limits reports Expired.
                if (_mNRemainTime <= 0)
                {
                    return eLicenceState.Expired;
                }
                // Each comparison is strictly greater, so usage equal to the limit is allowed,
                // e.g. Uc of 10 with 10 users is Ok and 11 users is Exceed. All five counts are
                // queried from the database on every call.
                bool isUserExceed = UserFactory.GetUserCount() > Converter.ToInt(_mMyInfos[KeyMaxUsers].ToString());
                bool isVirtualUserExceed = UserFactory.GetVirtualUserCount() > MaxNumberOfVirtualAccount;
                bool isSurveyExceed = SurveyFactory.GetSurveyCount() > Converter.ToInt(_mMyInfos[KeyMaxSurveys].ToString());
                bool isServerExceed = ServerFactory.GetServerCount() > Converter.ToInt(_mMyInfos[KeyMaxServers].ToString());
                bool isLiveServerExceed = ServerFactory.GetLiveServerCount() > Converter.ToInt(_mMyInfos[KeyMaxServersLive].ToString());
                if (isUserExceed || isSurveyExceed || isVirtualUserExceed || isServerExceed || isLiveServerExceed)
                {
                    return eLicenceState.Exceed;
                }

                return eLicenceState.Ok;
            }

            /// <summary>
            /// Refresh the content of the licence file
            /// </summary>
            public void Refresh()
            {
                // Rereads the stored license from the database. If Init stops before LoadXml, for
                // example on an unknown version prefix, the previously loaded infos stay in place.
                Init();
            }

            /// <summary>
            /// Save the current licence
            /// </summary>
            /// <returns></returns>
            public bool Save()
            {
                // Requiring Ok also guarantees the infos are non-null for the serialisation below.
                if (GetState() != eLicenceState.Ok)
                {
                    LastException = new Exception("The licence is not valid");
                    return false;
                }

                // Only the info list is written; the GUID list is not part of the stored string.
                string licInfoString =_mMyInfos.ToXml();

                var cryptoEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.BlowFish);
                // Uses the same salt, GUID and company name derivation that Init uses to decrypt,
                // so the saved string can be read back only on this database and under this
                // company name.
                string encryptedVal = cryptoEngine.Encrypt(licInfoString, GetPrivateKey_Version4000(CompanyName));
                encryptedVal = 4000.ToString() + encryptedVal;

                Query dbQuery = QueryFactory.GetQuery();
                // String values pass through Query.FormatString. The update has no WHERE clause,
                // so every DatabaseVersion row gets the new company name and license, and Init
                // reads the first of them.
                string exeQueryString = "UPDATE " + Schemas.Table.DatabaseVersion.TableName + " SET " + Schemas.Table.DatabaseVersion.CompanyName + "='" + Query.FormatString(CompanyName) + "'," + Schemas.Table.DatabaseVersion.License + "='" + Query.FormatString(encryptedVal) + "'";
                if (!dbQuery.Execute(exeQueryString))
                {
                    LastException = dbQuery.LastException;
                    return false;
                }
                return true;
            }

            #endregion

            #region Private function
            /// <summary>
            /// Get the string keyName from the enumeration element
            /// </summary>
            /// <param name="info"></param>
            /// <returns></returns>
            private static string GetInfoToKey(eLicenceInfo info)
            {
                // Maps the two public info selectors to their stored keys; any other value gives
                // an empty string.
                if (info == eLicenceInfo.Dundas) return KeyDundas;
                return info == eLicenceInfo.Id ? KeyId : string.Empty;
            }

            /// <summary>
            /// Load the xml that is contained into the encrypted key
            /// </summary>
            /// <param name="xmlString"></param>
            /// <returns></returns>
            private bool LoadXml(string xmlString)
            {
                var doc = new XmlDocument();
                // External resources are not resolved while parsing the decrypted text; a parse
                // failure becomes a false result with LastException set.
                doc.XmlResolver = null;
                try
                {
                    doc.LoadXml(xmlString);
                }
                catch
                {
                    LastException = new Exception("Cannot read the licence information");
                    return false;
                }
                string infosString = xmlString;
                string guidsString = string.Empty;
                // A LicRoot document carries its own GUID list as the second child. Any other root
                // is treated as the bare info list, and the GUIDs are taken from the Servers table
                // instead.
                if (doc.DocumentElement != null && doc.DocumentElement.Name == XmlRoot)
                {
                    infosString = doc.DocumentElement.ChildNodes[0].OuterXml;
                    if (doc.DocumentElement.ChildNodes.Count < 2)
                    {
                        LastException = new Exception("Cannot found the GUIDs");
                        return false;
                    }
                    guidsString = doc.DocumentElement.ChildNodes[1].OuterXml;
                }
                else
                {
                    _mMyGuids = new HashList();
                    var servers = new ServerItemCollection();
                    foreach (ServerItem serverMngVar in servers)
                    {
                        _mMyGuids.Add(serverMngVar.GUID, serverMngVar.GUID);
                    }
                }
                // The infos are loaded before the GUIDs, so a GUID failure still leaves the new
                // infos in place.
                if (!LoadInfos(infosString)) return false;
                // When _mMyGuids is already set, whether from the Servers table above or from an
                // earlier load on this instance, the GUID string is not parsed.
                return _mMyGuids != null || LoadGuIs(guidsString);
            }

            /// <summary>
            /// Load the license information
            /// </summary>
            /// <param name="xmlString"></param>
            /// <returns></returns>
            private bool LoadInfos(string xmlString)
            {
                // Each load starts from a new list, so entries from an earlier load do not carry
                // over.
                _mMyInfos = new HashList();

                if (!_mMyInfos.FromXml(xmlString))
                {
                    LastException = new Exception("Cannot read the licence information");
                    return false;
                }

                // A list that parses but is empty is treated as unreadable, like a parse failure.
                if (_mMyInfos.Count == 0)
                {
                    LastException = new Exception("Cannot read the licence information");
                    return false;
                }

                if (!_mMyInfos.ContainsKey(KeyDundas))
                {
                    _mMyInfos.Add(KeyDundas,0);
                }

                if (!_mMyInfos.ContainsKey(KeySimultaneousUsers))
                {
                    _mMyInfos.Add(KeySimultaneousUsers, -1);
                }

                // Missing server limits default to the current server count, raised from 0 to 1.
                // E.g. with 3 servers a key lacking Sr gets Sr 3, so the server check in GetState
                // does not fail at that moment.
                int i = ServerFactory.GetServerCount();
                if(i==0)i=1;

                if (!_mMyInfos.ContainsKey(KeyMaxServers))
                {
                    _mMyInfos.Add(KeyMaxServers, i);
                }

                if (!_mMyInfos.ContainsKey(KeyMaxServersLive))
                {
                    _mMyInfos.Add(KeyMaxServersLive, i);
                }
                   
                // An empty Id is supplied so the Id indexer always finds an entry.
                if (!_mMyInfos.ContainsKey(KeyId))
                {
                    _mMyInfos.Add(KeyId, string.Empty);
                }

                return true;
            }

            /// <summary>
            /// Load the guids
            /// </summary>
            /// <param name="xmlString"></param>
            /// <returns></returns>
            private bool LoadGuIs(string xmlString)
            {
                // Replaces any earlier GUID list on this instance.
                _mMyGuids = new HashList();

                if (!_mMyGuids.FromXml(xmlString))
                {
                    LastException = new Exception("Cannot read the licence information");
                    return false;
                }

                // A key with an empty GUID list is rejected even when it parsed.
                if (_mMyGuids.Count == 0)
                {
                    LastException = new Exception("Cannot read the licence information");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// 4 - Calculate the remain duration of the licence
            /// </summary>
            private bool CalculatesDuration()
            {
                // Both the creation date and the duration must be present; otherwise the remaining
                // time stays 0 and GetState reports Expired.
                if (!_mMyInfos.ContainsKey(KeyCreationDate) || !_mMyInfos.ContainsKey(KeyLicenceDuration))
                {
                    LastException = new Exception("Cannot calculate the licence durations");
                    return false;
                }

                try
                {
                    // Cd is an OLE Automation date number and Dn a number of days that may be
                    // fractional. E.g. Cd 45000 with Dn 30 puts expiration 30 days after that
                    // date.
                    _mDtCreation = DateTime.FromOADate(Converter.ToDouble(_mMyInfos[KeyCreationDate].ToString()));
                    _mDtExpiration = _mDtCreation.AddDays(Converter.ToDouble(_mMyInfos[KeyLicenceDuration].ToString()));
                    TimeSpan ts = _mDtExpiration.Subtract(DateTime.Now);
                    // TimeSpan.Days truncates toward zero, so 0.9 days left gives 0, which
                    // GetState already treats as expired, and a past expiration gives a negative
                    // value.
                    _mNRemainTime = ts.Days;

                    return true;
                }
                catch
                {
                    // Out-of-range dates from FromOADate or AddDays throw, and those exceptions
                    // end here as a false result.
                    LastException = new Exception("Cannot calculate the licence durations");
                    return false;
                }
            }
            #endregion

            #region Implementation IExceptionnable
            /// <summary>
            /// Get the last exception
            /// </summary>
            public Exception LastException { get; private set; }

            #endregion
        }
        #endregion
    }
}
