/*
 * Loads the program's settings from an XML file into an in-memory table of sections (appSettings,
 * ssoSettings, ajaxSettings and any other section the file holds), each mapping string ids to
 * values, and serves them through a lazily built singleton with enum-keyed and string-keyed
 * indexers. Init finds the file through GetConfigFilePath. When there is no usable path or file it
 * fills built-in defaults; otherwise LoadSettings reads the file's entries, overlays version data
 * queried from the database, upgrades files whose root has no version and lets Update add missing
 * keys and write the file back. Save rebuilds the whole file from the table via ToXml, stamps it
 * with LastVersion and drops the ids IsDontSaveNode lists. One static lock, SyncRoot, is taken by
 * GetInstance, Reload and the eKey getter; the other accessors read and write the table without
 * it. Failures caught inside LoadSettings, and Init's missing-key and missing-file cases, are kept
 * in LastException rather than thrown.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml;

using MelveZo;

using TelneNo;

namespace MelveZo
{
    /// <summary>
    /// Singleton global application settings
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Save writes this as the v attribute of the root element. LoadSettings only tests whether
        /// that attribute exists, not its value, so any version stamp at all skips UpdateV10.
        /// </summary>
        private const String LastVersion = "1.1.7.0";

        /// <summary>
        /// Default for the ManifestUrl id, used both by LoadDefaultSettings and by Update when a
        /// loaded file lacks that id.
        /// </summary>
        private const String ManifestUrl = "http://www.vendor.example/SyvonixUpdater/SyvonixVistaManifest.xml";
        /// <summary>
        /// Default for the LinkForHelp id. Its ??LanguageId?? token has no section prefix, so
        /// Interpret, which only rewrites ??section.key?? tokens, leaves it untouched.
        /// </summary>
        private const String HelpUrl = "http://www.vendor.example/SyvonixUpdater/SyvonixVistaHelp.htm?lg=??LanguageId??";

        /// <summary>
        /// Public id looked up in the host's ConfigurationManager.AppSettings to locate the
        /// settings file in a web host; GetConfigFilePath returns its first value unchanged.
        /// </summary>
        public const string KeyAskiaconfigPath = "syvonixConfigPath";

        /// <summary>
        /// File name looked for directly under AppContext.ApplicationPath; a file found there takes
        /// precedence over the web lookup.
        /// </summary>
        private const String AskiaconfigFilename = "Syvonix.config";
        /// <summary>
        /// Root element name written by Save. LoadSettings does not check the root's name and reads
        /// every child of whatever root the file has.
        /// </summary>
        private const String XmlConfigNode       = "configuration";
        /// <summary>
        /// Section names serve both as element names in the file and as top-level keys of
        /// _mArrConfiguration, so an element with another name in the file becomes a separate
        /// section.
        /// </summary>
        private const String XmlSettingsNode     = "appSettings";
        private const String XmlSSONode          = "ssoSettings";
        private const String XmlAJAXNode         = "ajaxSettings";
        /// <summary>
        /// The same attribute name v carries the version on the root and appSettings elements and
        /// the value on each entry element. UpdateV10 therefore reads the appSettings element's v
        /// as a version, while an entry's v is its value.
        /// </summary>
        private const String XmlAttVersion       = "v";
        /// <summary>
        /// LoadSettings skips entries that lack this id attribute.
        /// </summary>
        private const String XmlAttId            = "id";
        private const String XmlAttValue         = "v";

        //All app settings key names
        private const String KeyDbMain                        = "MainDatabase";
        /// <summary>
        /// Each constant here is an id attribute in the file and a key of the appSettings section;
        /// KeyToString maps every eKey value to one of them.
        /// </summary>
        private const String KeyDbReport                      = "ReportDatabase";
        private const String KeyDbUpdate                      = "UpdateDatabase";
        private const String KeyPathAskiavista                = "SyvonixVistaPath";
        private const String KeyPathAskiactrl                 = "SyvonixCtrlPath";
        private const String KeyPathAskiaqes                  = "SyvonixQesPath";
        private const String KeyPathAskiabase                 = "SyvonixBasePath";
        private const String KeyPathInstallDir                = "InstallDir";
        private const String KeyIsFreshInstall                = "IsFreshInstall";
        private const String KeyUrlAskiavistaRoot             = "LinkOfSyvonixVistaRoot";
        private const String KeyUrlAskiavistaConnection       = "LinkOfSyvonixVista";
        private const String KeyUrlCompanySite                = "LinkOfWebSite";
        private const String KeyUrlComment                    = "LinkForComment";
        private const String KeyUrlDownloadCenter             = "LinkForDownloadCenter";
        private const String KeyUrlFaq                        = "LinkForFAQ";
        private const String KeyUrlHelp                       = "LinkForHelp";
        private const String KeyEmlSenderAdr                  = "EmlSenderAdr";
        private const String KeyEmlSenderName                 = "EmlSenderName";
        private const String KeyEmlSendAlertTo                = "EmlToSendAlert";
        private const String KeyEmlActivationLinkTimeout      = "EmlActivationLnkTimeOutInDay";
        private const String KeySmtpServer                    = "SmtpServer";
        private const String KeySmtpPort                      = "SmtpPort";
        private const String KeySmtpEnableSsl                 = "SmtpEnableSSL";
        private const String KeySmtpLogin                     = "SmtpLogin";
        private const String KeySmtpPassword                  = "SmtpPwd";
        private const String KeyAlertLicence                  = "AlertLicence";
        private const String KeyToolbar                       = "AppToolBar";
        private const String KeyManifestIsDownload            = "ManifestAllowDwnd";
        private const String KeyManifestUrl                   = "ManifestUrl";
        private const String KeyAllowSupportAccount           = "AllowSupportAccount";
        private const String KeyAutoStartAVS                  = "AutoStartAVS";
        private const String KeyAVSDependOfService            = "AVSDependOfService";
        private const String KeyAutoStartAvtasks              = "AutoStartAVTasksMgr";
        private const String KeyAutoStartAvmanager            = "AutoStartAVManager";
        private const String KeyIsUnicode                     = "IsUnicodeEncoding";
        private const String KeyAllowKillJitDebugger          = "AllowKillJITDebugger";
        private const String KeyChartEngine                   = "ChartEngine";
        private const String KeyIsAccessLocked                = "IsAccessLocked";
        private const String KeyIsAvmRunning                  = "IsAVMRunning";
        private const String KeyIsCategory                    = "IsCategories";
        /// <summary>
        /// These six version ids are filled from the database by LoadWithDatabase when a file is
        /// loaded. IsDontSaveNode strips them on save, so they are not kept in the file.
        /// </summary>
        private const String KeyVerApp                        = "Version";
        private const String KeyVerAppDateLastModified        = "DateLastModified";
        private const String KeyVerAppDateUpdate              = "DateOfUpdate";
        private const String KeyVerDb                         = "DBVersion";
        private const String KeyVerDbDateLastModified         = "DBDateLastModified";
        private const String KeyVerDbDateUpdate               = "DBDateOfUpdate";
        private const String KeySessionPresenceTimeout        = "SessionPresenceTimeOutInSecond";
        private const String KeySessionActivityTimeout        = "SessionActivityTimeOutInSecond";
        private const String KeySessionMaxLife                = "SessionMaxLifeInMinute";
        private const String KeySessionMaxLoginAttempts       = "SessionMaxLoginAttemptsBeforeLock";
        private const String KeySessionLockTimeout            = "SessionLockTimeOutInMinute";
        private const String KeyPortfolioCacheTimeout         = "PortfolioCacheTimeOutInMinute";
        private const String KeyPathXssAllowedElements        = "XSSAllowedElements";
        private const String KeyEncryptionKey                 = "EncryptionKey";
        private const String KeySessionPort                   = "SessionPort";
        private const String KeyRemoteHost                    = "DefaultRemoteIp";
        private const String KeyLogsDeletionTimeout           = "LogsDeletionTimeOutInDay";
        private const String KeyLogsBackupDirectory           = "LogsBackupDirectory";
        private const String KeyUseActiveDirectory            = "UseActiveDirectory";
        private const String KeyActiveDirectoryPath           = "ActiveDirectoryPath";
        private const String KeyActiveDirectoryAuthenticationType = "ActiveDirectoryAuthType";
        /// <summary>
        /// LoadDefaultSettings gives this id "1", whereas Update gives "0" to a loaded file that
        /// lacks it.
        /// </summary>
        private const String KeyUseBrivaRix           = "UseBrivaRix";

        // Single signon settings keys
        private const String KeySSOAuthenticateMode           = "AuthenticateMode"; // 0 || 1 || 2
        /// <summary>
        /// The SSO ids live in the ssoSettings section and are reached through eSSOKey and its
        /// KeyToString overload.
        /// </summary>
        private const String KeySSOIdentityEncryption         = "IdentityEncryptionKey";
        private const String KeySSOAllowIdentityFilePath      = "AllowedIdentityFilePath";
        private const String KeySSOKeyTimeout                 = "SSOKeyTimeOutInMs";

        // Ajax settings key
        private const String KeyAJAXKeyAllowDomains           = "AllowedDomains";
        /// <summary>
        /// The AJAX ids live in the ajaxSettings section. SessionTimeout defaults to the boxed
        /// integer -1, which the getter returns as the text "-1".
        /// </summary>
        private const String KeyAJAXKeySessionTimeout         = "SessionTimeout";

        /// <summary>
        /// List of availables keys
        /// </summary>
        public enum eKey
        {
            // Database
            DbMain                               = 0,
            /// <summary>
            /// Values are grouped in ranges with gaps (0-2, 10-15, 30-36 and so on). The file
            /// stores the string ids from KeyToString, not these numbers.
            /// </summary>
            DbReport                             = 1,
            DbUpdate                             = 2,

            // Chemins
            PathSyvonixVista                       = 10,
            PathSyvonixCtrl                        = 11,
            PathSyvonixQes                         = 12,
            PathSyvonixBase                        = 13,
            PathxssAllowedElements               = 14,
            PathInstallDir                       = 15,

            // Liens
            UrlSyvonixVistaRoot                    = 30,
            UrlSyvonixVistaConnection              = 31,
            UrlCompanySite                       = 32,
            UrlComment                           = 33,
            UrlDownloadCenter                    = 34,
            Urlfaq                               = 35,
            UrlHelp                              = 36,

            // Parametres de l'expéditeur de mails systeme
            EmlSenderAddress                     = 50,
            EmlSenderName                        = 51,
            EmlSendAlertTo                       = 52,
            EmlActivationLinkTimeOut             = 53,

            //SMTP Config
            SmtpServer                           = 70,
            SmtpLogin                            = 71,
            SmtpPassword                         = 72,
            SmtpPort                             = 73,
            SmtpEnableSsl                        = 74,

            //Session TimeOut
            SessionPresenceTimeOut               = 80,
            SessionActivityTimeOut               = 81,
            SessionMaxLife                       = 82,
            SessionMaxLoginAttempts              = 83,
            SessionLockTimeOut                   = 84,
            SessionPort                          = 85,

            //Versions
            VerApp                               = 90,
            VerAppDateModified                   = 91,
            VerAppDateUpdate                     = 92,
            Verdb                                = 100,
            VerdbDateModified                    = 101,
            VerdbDateUpdate                      = 102,

            // Licence
            AlertLicence                         = 201,

            // MAJ
            ManifestAllowDownload                = 202,
            ManifestUrl                          = 203,

            // Services
            AutoStartAvManager                   = 204,
            AutoStartAVS                         = 205,
            AutoStartAvTasksMgr                  = 206,
            IsUnicodeEncoding                    = 207,
	        ToolBar                              = 208,
            AllowKillJitDebugger                 = 209,
            IsAccessLocked                       = 210,
            ChartEngine                          = 211,

            // Cache TimeOut
            PortfolioCacheTimeOut                = 212,
            AVSDependOfService                   = 213,

            // Vista settings
            AllowSupportAccount                  = 214,
            IsAvmRunning                         = 215,

            IsCategories                         = 216,
            EncryptionKey                        = 217,

            DefaultRemoteHost                    = 219,

            // Logs settings
            LogsDeletionTimeOut                  = 220,
            LogsBackupDirectory                  = 221,

            // Fresh Install?
            IsFreshInstall                       = 222,

            // use Syvonix Vista reader
            UseBrivaRix                  = 223,

            // Use active directory or not
            UseActiveDirectory                   = 224,
            ActiveDirectoryPath                  = 225,
            ActiveDirectoryAuthenticationType    = 226,

            // The spellings of the earlier releases, still used by their callers
            DBMain                               = DbMain,
            DBReport                             = DbReport,
            PATHSyvonixVista                     = PathSyvonixVista,
            PATHSyvonixCtrl                      = PathSyvonixCtrl,
            URLSyvonixVistaRoot                  = UrlSyvonixVistaRoot,
            EMLSenderAddress                     = EmlSenderAddress,
            EMLSenderName                        = EmlSenderName,
            SMTPServer                           = SmtpServer,
            SMTPLogin                            = SmtpLogin,
            SMTPPassword                         = SmtpPassword,
            SMTPPort                             = SmtpPort,
            SMTPEnableSSL                        = SmtpEnableSsl,
            SESSIONPort                          = SessionPort,

            // The names AVCleaner and AVTasksManager read: the logs lie in <PathSyvonixVista>Logs\,
            // AVCleaner.exe in the install folder
            SyvonixVistaLogsFolder               = PathSyvonixVista,
            User                                 = PathSyvonixVista,
            LogsBackupFolder                     = LogsBackupDirectory,
            /// <summary>
            /// BackupLogsJobDays reads LogsDeletionTimeOutInDay (30 by default), and Shared reads
            /// InstallDir (C:\Syvonix\ by default).
            /// </summary>
            BackupLogsJobDays                    = LogsDeletionTimeOut,
            Shared                               = PathInstallDir,
        }

        /// <summary>
        /// List of availables single signon keys
        /// </summary>
        public enum eSSOKey
        {
            // SSO Settings
            AuthenticateMode                     = 500,
            IdentityEncryption                   = 501,
            TrustKeysFilePath                    = 502,
            SSOKeyTimeout                        = 503
        }

        /// <summary>
        /// List of availables ajax keys
        /// </summary>
        public enum eAJAXKey
        {
            // Ajax Settings
            AllowedDomains                        = 600,
            SessionTimeout                        = 601
        }

        /// <summary>
        /// The one shared instance. It is created, and replaced when its appSettings section is
        /// empty, only inside GetInstance while SyncRoot is held.
        /// </summary>
        private static AppSettings   _sMySettings;
        /// <summary>
        /// Static, so a single lock covers every instance. A C# lock is reentrant on the same
        /// thread, which lets the eKey getter call Reload, which locks again, without blocking
        /// itself.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Maps each section name to a HashList of id to value. Being readonly, the same table
        /// object lives as long as the instance; Init empties and refills it in place rather than
        /// swapping it.
        /// </summary>
        private readonly HashList    _mArrConfiguration = new HashList();

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        private AppSettings()
        {
            LastException = null;
            // Init runs during construction, so creating the instance may read the settings file,
            // query the database and rewrite the file before GetInstance returns.
            Init();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reload setting
        /// </summary>
        public void Reload()
        {
            // Holding SyncRoot keeps GetInstance and the eKey getter, which take the same lock,
            // from reading the table while Init has emptied it and is refilling it.
            lock (SyncRoot)
            {
                Init();
            }
        }

        /// <summary>
        /// Returns the settings file path. When a web host has no syvonixConfigPath value it
        /// returns an empty string and sets LastException, and Init and Save both treat the empty
        /// string as having no file. Example: with ApplicationPath C:\App holding Syvonix.config,
        /// the result is C:\App\Syvonix.config whatever the host configuration says.
        /// </summary>
        private string GetConfigFilePath()
        {
            // A settings file beside the application always wins, even in a web context, so a
            // local Syvonix.config overrides the syvonixConfigPath key.
            string configFile = AppContext.ApplicationPath + "\\" + AskiaconfigFilename;
            if (File.Exists(configFile))
            {
                return configFile;
            }
            

            var webConfigFile = AppContext.ApplicationPath + "\\" + "Web.config";
            // In a web host the file location must come from the syvonixConfigPath key. When
            // neither the web flag nor a Web.config is present, the local path is returned even
            // though it does not exist, and Init then falls back to defaults.
            if (AppContext.IsSyvonixVista || File.Exists(webConfigFile))
            {
                var askiaconfigPath = string.Empty;
                // GetValues returns null for a missing key, hence the null test; when the key
                // holds several values, only the first is used.
                if (ConfigurationManager.AppSettings.HasKeys())
                {
                    var configurationValues = ConfigurationManager.AppSettings.GetValues(KeyAskiaconfigPath);
                    if (configurationValues!=null && configurationValues.Length>0)
                    {
                        askiaconfigPath = configurationValues[0];                    
                    }
                }

                // Init then loads defaults but leaves this exception in LastException, and Save
                // returns false without writing.
                if (askiaconfigPath.Length == 0)
                {
                    LastException = new Exception("The key 'syvonixConfigPath' was not found into the web.config file");
                    return string.Empty;
                }
                // The path is returned without checking that it exists; Init makes that check and
                // falls back to defaults.
                return askiaconfigPath;
            }

            return configFile;
        }

        /// <summary>
        /// Rebuilds the whole table from scratch and is reached from the constructor and from
        /// Reload. Emptying the table first means a key or section removed from the file does not
        /// survive a reload.
        /// </summary>
        private void Init()
        {
            // Reset before GetConfigFilePath so that LastException reflects only this load;
            // GetConfigFilePath may set it again.
            LastException = null;
            _mArrConfiguration.Clear();

            // Load file with setting
            string configFile = GetConfigFilePath();

            // With an empty path the defaults are loaded, the database is not queried and nothing
            // is written, so the defaults exist only in memory.
            if (configFile.Length == 0)
            {
                // If config file doesn't exist: load default values
                LoadDefaultSettings();
                return;
            }


            // A path that does not exist also gets the defaults only in memory, and the file is
            // not created here. The exception is set after LoadDefaultSettings so that it stays
            // visible.
            if (!File.Exists(configFile))
            {
                // If config file doesn't exist: load default values
                LoadDefaultSettings();
                LastException = new Exception("The config file was not found");
                return;
            }

            // Loading from the file starts from the emptied table, not from the defaults, so only
            // ids read from the file, the database version ids and what Update adds are present.
            // An id such as AppToolBar that is among the defaults but missing from the file stays
            // absent, and the eKey getter then reloads before reading it.
            LoadSettings(configFile);
        }

        /// <summary>
        /// Load default application settings.
        /// </summary>
        private void LoadDefaultSettings()
        {
            // Setting
            if (_mArrConfiguration.ContainsKey(XmlSettingsNode))
            {
                // Replacing the section with a fresh HashList, rather than adding into it,
                // discards every earlier appSettings entry before the defaults go in.
                _mArrConfiguration[XmlSettingsNode] = new HashList();
            }
            else
            {
                _mArrConfiguration.Add(XmlSettingsNode, new HashList());
            }

            // The values below mix strings and boxed integers (for example -1, 30 and 952). The
            // getters turn each back into text with ToString, so 952 is read as "952".
            Add(KeyDbMain, string.Empty);
            Add(KeyDbReport, string.Empty);
            Add(KeyDbUpdate, string.Empty);
            // Directory defaults end in a backslash so file names can be appended directly, as
            // Update does with askiactrlPath + "XSSAllowedElements.xml".
            Add(KeyPathAskiavista, "C:\\Inetpub\\wwwroot\\SyvonixVista\\");
            Add(KeyPathAskiactrl, "C:\\Syvonix\\SyvonixCtrl\\");
            Add(KeyPathAskiabase, "C:\\Syvonix\\SyvonixCtrl\\");
            Add(KeyPathAskiaqes, "C:\\Syvonix\\SyvonixQes\\");
            Add(KeyPathInstallDir, "C:\\Syvonix\\");
            Add(KeyPathXssAllowedElements, "C:\\Syvonix\\SyvonixCtrl\\XSSAllowedElements.xml");
            Add(KeyUrlAskiavistaRoot, "http://localhost/SyvonixVista/");
            Add(KeyUrlAskiavistaConnection, "http://localhost/SyvonixVista/Authentificate.aspx");
            Add(KeyUrlCompanySite, "http://www.vendor.example");
            Add(KeyUrlComment, string.Empty);
            Add(KeyUrlDownloadCenter, string.Empty);
            Add(KeyUrlFaq, string.Empty);
            Add(KeyUrlHelp, HelpUrl);
            Add(KeyEmlSenderAdr, "sender@provider.ext");
            Add(KeyEmlSenderName, "SyvonixVista");
            Add(KeyEmlSendAlertTo, string.Empty);
            Add(KeyEmlActivationLinkTimeout, -1);
            Add(KeyVerApp, "0.0.0.0");
            Add(KeyVerAppDateLastModified, 0);
            Add(KeyVerAppDateUpdate, 0);
            Add(KeyVerDb, "0.0.0.0");
            Add(KeyVerDbDateLastModified, 0);
            Add(KeyVerDbDateUpdate, 0);
            Add(KeySmtpServer, "smtp.provider.ext");
            Add(KeySmtpPort, "25");
            Add(KeySmtpEnableSsl, "0");
            Add(KeySmtpLogin, string.Empty);
            Add(KeySmtpPassword, string.Empty);
            Add(KeyAlertLicence, "60;45;30;15;8;3;1;0");
            Add(KeyToolbar, "[+lt]div align=[+q]right[+q][+gt][+lt]b[+gt][+lt]i[+gt]SyvonixVista[+lt]/i[+gt][+lt]/b[+gt] [+lt]font size=[+q]-1[+q][+gt][+lt]i[+gt]??VersionId??[+lt]/i[+gt][+lt]/font[+gt][+lt]/div[+gt]");
            Add(KeyManifestIsDownload, "0");
            Add(KeyManifestUrl, ManifestUrl);
            Add(KeyAllowSupportAccount, "0");
            Add(KeyAutoStartAVS, "0");
            Add(KeyAVSDependOfService, "0");
            Add(KeyAutoStartAvtasks, "0");
            Add(KeyAutoStartAvmanager, "0");
            Add(KeyIsAvmRunning, "0");
            Add(KeyIsUnicode, "0");
            Add(KeyIsAccessLocked, "0");
            Add(KeyAllowKillJitDebugger, "0");
            Add(KeyChartEngine, "0");
            Add(KeyIsCategory, "0");
            // Going by the unit in each id, 30 and 900 are seconds (900 s = 15 minutes), while
            // 1440 and 10 are minutes (1440 min = 24 hours).
            Add(KeySessionPresenceTimeout, 30);
            Add(KeySessionActivityTimeout, 900);
            Add(KeySessionMaxLife, 1440);
            Add(KeySessionMaxLoginAttempts, 5);
            Add(KeySessionLockTimeout, 10);
            Add(KeySessionPort, 952);
            Add(KeyPortfolioCacheTimeout, 5);
            Add(KeyEncryptionKey, "<encryption-key>");
            Add(KeyRemoteHost, "127.0.0.1");
            Add(KeyLogsDeletionTimeout, 30);
            Add(KeyLogsBackupDirectory, string.Empty);
            Add(KeyIsFreshInstall, "0");
            Add(KeyUseBrivaRix, "1");
            Add(KeyUseActiveDirectory, "0");
            Add(KeyActiveDirectoryPath, "auto");
            Add(KeyActiveDirectoryAuthenticationType, "0");


            // Single SignOn
            if (_mArrConfiguration.ContainsKey(XmlSSONode))
            {
                _mArrConfiguration[XmlSSONode] = new HashList();
            }
            else
            {
                _mArrConfiguration.Add(XmlSSONode, new HashList());
            }

            Add(XmlSSONode, KeySSOAuthenticateMode, "0");
            Add(XmlSSONode, KeySSOIdentityEncryption, "<identity-encryption-key>");
            Add(XmlSSONode, KeySSOAllowIdentityFilePath, "C:\\Syvonix\\SyvonixCtrl\\SSOTrustKeys.config");
            Add(XmlSSONode, KeySSOKeyTimeout, "10000");


            // Ajax
            if (_mArrConfiguration.ContainsKey(XmlAJAXNode))
            {
                _mArrConfiguration[XmlAJAXNode] = new HashList();
            }
            else
            {
                _mArrConfiguration.Add(XmlAJAXNode, new HashList());
            }

            Add(XmlAJAXNode, KeyAJAXKeyAllowDomains, "http://localhost");
            Add(XmlAJAXNode, KeyAJAXKeySessionTimeout, -1);
        }

        /// <summary>
        /// Load application settings.
        /// </summary>
        /// <param name="filePath">xml setting file path.</param>
        private void LoadSettings(string filePath)
        {
            try
            {
                XmlDocument docConfiguration = new XmlDocument();
                // With no resolver, Load does not fetch external resources such as a DTD or
                // entities referenced by the file.
                docConfiguration.XmlResolver = null;

                // Open xml file
                docConfiguration.Load(filePath);

                // Update
                XmlNode xmlSettings = null;

                // Returning here leaves the table empty: Init has already cleared it, no defaults
                // are loaded, the database is not queried and nothing is saved.
                if (docConfiguration.DocumentElement == null)
                {
                    LastException = new Exception("Invalid Syvonix.config file");
                    return;
                }

                // Every child of the root is read as a section whatever its name, so sections
                // other than the three known ones are kept in the table and written back by Save.
                // Comment and text nodes have no child entries and add nothing.
                for (int i = 0; i < docConfiguration.DocumentElement.ChildNodes.Count; i++)
                {
                    XmlNode nodesArray = docConfiguration.DocumentElement.ChildNodes[i];

                    // Keeps the appSettings element for UpdateV10. If the file has several, the
                    // last one wins; with none, this stays null.
                    if (nodesArray.Name == XmlSettingsNode)
                    {
                        xmlSettings = docConfiguration.DocumentElement.ChildNodes[i];
                    }

                    // A section is created only when one of its entries has both id and v, through
                    // Add. Entries missing either attribute are skipped silently, a repeated id
                    // overwrites the earlier value, and values read here are strings.
                    for (int u = 0; u < nodesArray.ChildNodes.Count; u++)
                    {
                        XmlAttributeCollection att = nodesArray.ChildNodes[u].Attributes;
                        if ((att != null) && (att[XmlAttId] != null))
                        {
                            if ((nodesArray.ChildNodes[u].Attributes != null) && (nodesArray.ChildNodes[u].Attributes[XmlAttValue] != null))
                            {
                                XmlAttributeCollection attributes = nodesArray.ChildNodes[u].Attributes;
                                if (attributes != null)
                                {
                                    Add(nodesArray.Name, attributes[XmlAttId].Value, attributes[XmlAttValue].Value);
                                }
                            }
                        }
                    }
                }

                // Load version and date modified with database
                LoadWithDatabase();

                // upgrade parameters if version differt
                bool boolUpgrade = false;
                if (docConfiguration.DocumentElement.Attributes[XmlAttVersion] == null)
                {
                    UpdateV10(xmlSettings);
                    boolUpgrade = true;
                }

                //UpgradeToLastVersion
                Update(boolUpgrade);
            }
            catch (Exception except)
            {
                // Any exception from reading or parsing the XML, the database queries, the upgrade
                // or Save ends the load here and is kept in LastException. Entries added before
                // the failure stay in the table, and no defaults are filled in.
                LastException = except;
            }
        }

        /// <summary>
        /// Update of application setting if not exist
        /// </summary>
        /// <param name="forceUpdate">Indicates whether the key should be forced to be updated</param>      
        private void Update(bool forceUpdate)
        {
            // Starting from forceUpdate means an upgraded file is saved even when no id below is
            // missing. Each block adds one missing id with its default and raises the flag, so the
            // file is written at most once, at the end. Integer defaults such as 0 and 25 read
            // back through the getters as "0" and "25", the same text the string "0" of
            // LoadDefaultSettings gives.
            bool boolUpdateSetting = forceUpdate;
            // Paths derived below reuse the configured SyvonixCtrl directory, falling back to the
            // built-in default when that key is absent.
            var askiactrlPath = DefaultSettings.ContainsKey(KeyPathAskiactrl) ? DefaultSettings[KeyPathAskiactrl].ToString() : "C:\\Syvonix\\SyvonixCtrl\\";

            // Setting
            if (!DefaultSettings.ContainsKey(KeySessionPresenceTimeout))
            {
                Add(KeySessionPresenceTimeout, 30);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeySessionActivityTimeout))
            {
                Add(KeySessionActivityTimeout, 900);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeySessionMaxLife))
            {
                Add(KeySessionMaxLife, 1440);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeySessionMaxLoginAttempts))
            {
                Add(KeySessionMaxLoginAttempts, 5);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeySessionLockTimeout))
            {
                Add(KeySessionLockTimeout, 10);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyPortfolioCacheTimeout))
            {
                Add(KeyPortfolioCacheTimeout, 5);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyEmlActivationLinkTimeout))
            {
                Add(KeyEmlActivationLinkTimeout, -1);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyAVSDependOfService))
            {
                Add(KeyAVSDependOfService, 0);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyAllowKillJitDebugger))
            {
                Add(KeyAllowKillJitDebugger, 0);
                boolUpdateSetting = true;
            }
	        
            // MAJ
            if (!DefaultSettings.ContainsKey(KeyManifestUrl))
            {
                Add(KeyManifestUrl, ManifestUrl);
                boolUpdateSetting = true;
            }

            // Unlike its neighbours, this block leaves the flag alone, so adding this id by itself
            // does not trigger a save; it reaches the file only when another change causes Save.
            if (!DefaultSettings.ContainsKey(KeyManifestIsDownload))
            {
                Add(KeyManifestIsDownload, 0);
            }

            if (!DefaultSettings.ContainsKey(KeyAllowSupportAccount))
            {
                Add(KeyAllowSupportAccount, 0);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyIsAvmRunning))
            {
                Add(KeyIsAvmRunning, 0);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyIsCategory))
            {
                Add(KeyIsCategory, 0);
                boolUpdateSetting = true;
            }

            // This id is dropped from the table and the file is rewritten. IsDontSaveNode also
            // filters it, so it is not written back in any case.
            if (DefaultSettings.ContainsKey("SyvonixVistaCtrlTimeOutInMs"))
            {
                Remove("SyvonixVistaCtrlTimeOutInMs");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeySmtpPort))
            {
                Add(KeySmtpPort, 25);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeySmtpEnableSsl))
            {
                Add(KeySmtpEnableSsl, 0);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyEncryptionKey))
            {
                Add(KeyEncryptionKey, "<encryption-key>");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeySessionPort))
            {
                Add(KeySessionPort, 952);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyPathXssAllowedElements))
            {
                // Example: with SyvonixCtrlPath set to C:\Syvonix\SyvonixCtrl\, this gives
                // C:\Syvonix\SyvonixCtrl\XSSAllowedElements.xml.
                Add(KeyPathXssAllowedElements, askiactrlPath + "XSSAllowedElements.xml");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyRemoteHost))
            {
                // From here on the blocks call DefaultSettings.Add directly instead of the Add
                // helper; because each is guarded by ContainsKey, the resulting entry is the same.
                DefaultSettings.Add(KeyRemoteHost, "127.0.0.1");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyLogsDeletionTimeout))
            {
                DefaultSettings.Add(KeyLogsDeletionTimeout, 30);
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyLogsBackupDirectory))
            {
                // The configured SyvonixCtrl path already ends in a backslash by default, so this
                // yields a doubled separator, for example C:\Syvonix\SyvonixCtrl\\LogsBackup\.
                DefaultSettings.Add(KeyLogsBackupDirectory, askiactrlPath + "\\LogsBackup\\");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyPathInstallDir))
            {
                DefaultSettings.Add(KeyPathInstallDir, "C:\\Syvonix\\");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyIsFreshInstall))
            {
                DefaultSettings.Add(KeyIsFreshInstall, "0");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyUseBrivaRix))
            {
                // A loaded file missing this id gets "0", whereas LoadDefaultSettings gives "1".
                DefaultSettings.Add(KeyUseBrivaRix, "0");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyUseActiveDirectory))
            {
                DefaultSettings.Add(KeyUseActiveDirectory, "0");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyActiveDirectoryPath))
            {
                DefaultSettings.Add(KeyActiveDirectoryPath, "auto");
                boolUpdateSetting = true;
            }

            if (!DefaultSettings.ContainsKey(KeyActiveDirectoryAuthenticationType))
            {
                DefaultSettings.Add(KeyActiveDirectoryAuthenticationType, "0");
                boolUpdateSetting = true;
            }

            // Single SignOn
            if (!SSOSettings.ContainsKey(KeySSOAuthenticateMode))
            {
                // SSOSettings creates the ssoSettings section on first access, so these checks
                // also work for a file without that element and leave it with all four SSO ids.
                SSOSettings.Add(KeySSOAuthenticateMode, "0");
                boolUpdateSetting = true;
            }

            if (!SSOSettings.ContainsKey(KeySSOIdentityEncryption))
            {
                SSOSettings.Add(KeySSOIdentityEncryption, "<identity-encryption-key>");
                boolUpdateSetting = true;
            }

            if (!SSOSettings.ContainsKey(KeySSOAllowIdentityFilePath))
            {
                // This indexes the SyvonixCtrl key directly rather than using askiactrlPath, so it
                // depends on that key being present in the loaded file.
                SSOSettings.Add(KeySSOAllowIdentityFilePath, DefaultSettings[KeyPathAskiactrl] + "SSOTrustKeys.config");
                boolUpdateSetting = true;
            }

            if (!SSOSettings.ContainsKey(KeySSOKeyTimeout))
            {
                SSOSettings.Add(KeySSOKeyTimeout, "10000");
                boolUpdateSetting = true;
            }

            // Ajax
            if (!AJAXSettings.ContainsKey(KeyAJAXKeyAllowDomains))
            {
                // The same applies to ajaxSettings, which AJAXSettings creates on demand.
                AJAXSettings.Add(KeyAJAXKeyAllowDomains, "http://localhost");
                boolUpdateSetting = true;
            }

            if (!AJAXSettings.ContainsKey(KeyAJAXKeySessionTimeout))
            {
                AJAXSettings.Add(KeyAJAXKeySessionTimeout, -1);
                boolUpdateSetting = true;
            }

            if (boolUpdateSetting)
            {
                // Save resolves the path again and rewrites the whole file from the table,
                // including unknown sections read from it. Its result is not checked, and an
                // exception from it falls into the catch of LoadSettings.
                Save();
            }
        }

        private void UpdateV10(XmlNode xmlSettings)
        {
            bool boolNewVersion = false;

            if ((xmlSettings.Attributes != null) && (xmlSettings.Attributes[XmlAttVersion] == null))
            {
                boolNewVersion = true;
                Add(KeyIsAccessLocked, "0");
            }

            if (xmlSettings.Attributes != null)
            {
                if (boolNewVersion || (xmlSettings.Attributes[XmlAttVersion].Value == "1.0.0.1"))
                {
                    boolNewVersion = true;
                    Add(KeyAutoStartAvmanager, "0");
                }
            }

            if (xmlSettings.Attributes != null)
            {
                if (boolNewVersion || (xmlSettings.Attributes[XmlAttVersion].Value == "1.0.0.2"))
                {
                    boolNewVersion = true;
                    Add(KeyAllowKillJitDebugger, "0");
                }
            }

            if (xmlSettings.Attributes != null)
            {
                if (boolNewVersion || (xmlSettings.Attributes[XmlAttVersion].Value == "1.0.0.3"))
                {
                    boolNewVersion = true;
                    Add(KeyChartEngine, "0");
                }
            }

            if (xmlSettings.Attributes != null)
            {
                if (boolNewVersion || (xmlSettings.Attributes[XmlAttVersion].Value == "1.0.0.4"))
                {
                    Add(KeyEmlSendAlertTo, string.Empty);
                }
            }
        }

        private void LoadWithDatabase()
        {
            // The main database connection string is read from appSettings without the indexer's
            // reload, which would load the file and come back here. Without it the string is
            // empty, and the behaviour then depends on QueryFactory.
            var query = QueryFactory.GetQuery(this[XmlSettingsNode, KeyDbMain]);

            // Load Version & Date modified
            var sbReq = "SELECT * FROM AV_Servers where ServerName='" + MachineInfo.GetName().Replace("'", "''") + "'";

            // Get data
            var reader = query.GetReader(sbReq);
            if (reader == null)
            {
                LastException = query.LastException;
                return;
            }

            // Only the first matching row is read, and column values are stored as the reader
            // returns them, not converted to text.
            if (reader.Read())
            {
                Add(KeyVerApp, reader[KeyVerApp]);
                Add(KeyVerAppDateLastModified, reader[KeyVerAppDateLastModified]);
                Add(KeyVerAppDateUpdate, reader[KeyVerAppDateUpdate]);
            }
            else
            {
                Add(KeyVerApp, "0.0.0.0");
                Add(KeyVerAppDateLastModified, 0);
                Add(KeyVerAppDateUpdate, 0);
            }

            // The first reader is closed before the same query object runs the second statement.
            reader.Close();

            //Load l'ersion de la DB
            sbReq = "SELECT * FROM AV_DatabaseVersion";

            // Get data
            reader = query.GetReader(sbReq);
            if (reader == null)
            {
                LastException = query.LastException;
                return;
            }

            if (reader.Read())
            {
                // The database version comes from AV_DatabaseVersion columns with the same names
                // as the application ones (Version, DateLastModified, DateOfUpdate) and is stored
                // under the DB ids.
                Add(KeyVerDb, reader[KeyVerApp]);
                Add(KeyVerDbDateLastModified, reader[KeyVerAppDateLastModified]);
                Add(KeyVerDbDateUpdate, reader[KeyVerAppDateUpdate]);
            }
            else
            {
                Add(KeyVerDb, "0.0.0.0");
                Add(KeyVerDbDateLastModified, 0);
                Add(KeyVerDbDateUpdate, 0);
            }
            reader.Close();
        }

        /// <summary>
        /// Shorthand for the appSettings section, used by the defaults, Update, UpdateV10 and
        /// LoadWithDatabase.
        /// </summary>
        private void Add(string id, object value)
        {
            Add(XmlSettingsNode, id, value);
        }

        /// <summary>
        /// Insert-or-replace: creates the section when it is missing and overwrites an existing id,
        /// so the last Add for an id wins.
        /// </summary>
        private void Add(string configurationPart, string id, object value)
        {
            if (!_mArrConfiguration.ContainsKey(configurationPart))
            {
                _mArrConfiguration.Add(configurationPart, new HashList());
            }

            HashList hparElement = (HashList) _mArrConfiguration[configurationPart];
            if (hparElement.ContainsKey(id))
            {
                hparElement[id] = value;
            }
            else
            {
                hparElement.Add(id, value);
            }
        }

        /// <summary>
        /// Remove settings from list.
        /// </summary>
        /// <param name="id">Unique identifier.</param>
        private void Remove(string id)
        {
            Remove(XmlSettingsNode, id);
        }

        /// <summary>
        /// Does nothing when the section or the id is absent.
        /// </summary>
        private void Remove(string configurationPart, string id)
        {
            if (!_mArrConfiguration.ContainsKey(configurationPart))
            {
                return;
            }

            HashList hparElement = (HashList) _mArrConfiguration[configurationPart];
            if (hparElement.ContainsKey(id))
            {
                hparElement.Remove(id);
            }
        }

        /// <summary>
        /// Convert key to string
        /// </summary>
        /// <param name="key">setting key.</param>
        /// <returns>key string</returns>
        private static string KeyToString(eKey key)
        {
            // Every value declared in eKey has a case, and the aliases match through the values
            // they share. An undeclared value such as (eKey)3 falls through to the empty string.
            switch (key)
            {
                //database
                case eKey.DbMain:
                    return KeyDbMain;
                case eKey.DbReport:
                    return KeyDbReport;
                case eKey.DbUpdate:
                    return KeyDbUpdate;

                //chemins
                case eKey.PathSyvonixVista:
                    return KeyPathAskiavista;
                case eKey.PathSyvonixCtrl:
                    return KeyPathAskiactrl;
                case eKey.PathSyvonixQes:
                    return KeyPathAskiaqes;
                case eKey.PathSyvonixBase:
                    return KeyPathAskiabase;
                case eKey.PathxssAllowedElements:
                    return KeyPathXssAllowedElements;

                //liens
                case eKey.UrlSyvonixVistaRoot:
                    return KeyUrlAskiavistaRoot;
                case eKey.PathInstallDir:
                    return KeyPathInstallDir;
                case eKey.UrlSyvonixVistaConnection:
                    return KeyUrlAskiavistaConnection;
                case eKey.UrlCompanySite:
                    return KeyUrlCompanySite;
                case eKey.UrlComment:
                    return KeyUrlComment;
                case eKey.UrlDownloadCenter:
                    return KeyUrlDownloadCenter;
                case eKey.Urlfaq:
                    return KeyUrlFaq;
                case eKey.UrlHelp:
                    return KeyUrlHelp;

                // Email parameters
                case eKey.EmlSenderAddress:
                    return KeyEmlSenderAdr;
                case eKey.EmlSenderName:
                    return KeyEmlSenderName;
                case eKey.EmlSendAlertTo:
                    return KeyEmlSendAlertTo;
                case eKey.EmlActivationLinkTimeOut:
                    return KeyEmlActivationLinkTimeout;

                // SMTP
                case eKey.SmtpServer:
                    return KeySmtpServer;
                case eKey.SmtpPort:
                    return KeySmtpPort;
                case eKey.SmtpEnableSsl:
                    return KeySmtpEnableSsl;
                case eKey.SmtpLogin:
                    return KeySmtpLogin;
                case eKey.SmtpPassword:
                    return KeySmtpPassword;
                // versions
                case eKey.VerApp:
                    return KeyVerApp;
                case eKey.VerAppDateModified:
                    return KeyVerAppDateLastModified;
                case eKey.VerAppDateUpdate:
                    return KeyVerAppDateUpdate;
                case eKey.Verdb:
                    return KeyVerDb;
                case eKey.VerdbDateModified:
                    return KeyVerDbDateLastModified;
                case eKey.VerdbDateUpdate:
                    return KeyVerDbDateUpdate;

                // Licence
                case eKey.AlertLicence:
                    return KeyAlertLicence;

                // MAJ
                case eKey.ManifestAllowDownload:
                    return KeyManifestIsDownload;
                case eKey.ManifestUrl:
                    return KeyManifestUrl;

                // Autres
                case eKey.AllowSupportAccount:
                    return KeyAllowSupportAccount;

                // Services
                case eKey.AutoStartAvManager:
                    return KeyAutoStartAvmanager;
                case eKey.AutoStartAVS:
                    return KeyAutoStartAVS;
                case eKey.AVSDependOfService:
                    return KeyAVSDependOfService;
                case eKey.AutoStartAvTasksMgr:
                    return KeyAutoStartAvtasks;
                    
                //Vista
                case eKey.IsAvmRunning:
                    return KeyIsAvmRunning;
                case eKey.IsUnicodeEncoding:
                    return KeyIsUnicode;

                case eKey.IsCategories:
                    return KeyIsCategory;
                case eKey.ToolBar:
                    return KeyToolbar;
                case eKey.AllowKillJitDebugger:
                    return KeyAllowKillJitDebugger;
                case eKey.IsAccessLocked:
                    return KeyIsAccessLocked;
                case eKey.ChartEngine:
                    return KeyChartEngine;

                //Session TimeOut
                case eKey.SessionPresenceTimeOut:
                    return KeySessionPresenceTimeout;
                case eKey.SessionActivityTimeOut:
                    return KeySessionActivityTimeout;
                case eKey.SessionMaxLife:
                    return KeySessionMaxLife;
                case eKey.SessionMaxLoginAttempts:
                    return KeySessionMaxLoginAttempts;
                case eKey.SessionLockTimeOut:
                    return KeySessionLockTimeout;
                case eKey.SessionPort:
                    return KeySessionPort;
                // Cache TimeOut
                case eKey.PortfolioCacheTimeOut:
                    return KeyPortfolioCacheTimeout;
                case eKey.EncryptionKey:
                    return KeyEncryptionKey;
                case eKey.DefaultRemoteHost:
                    return KeyRemoteHost;
                case eKey.LogsDeletionTimeOut:
                    return KeyLogsDeletionTimeout;
                case eKey.LogsBackupDirectory:
                    return KeyLogsBackupDirectory;
                case eKey.IsFreshInstall:
                    return KeyIsFreshInstall;
                case eKey.UseBrivaRix:
                    return KeyUseBrivaRix;
                case eKey.UseActiveDirectory:
                    return KeyUseActiveDirectory;
                case eKey.ActiveDirectoryPath:
                    return KeyActiveDirectoryPath;
                case eKey.ActiveDirectoryAuthenticationType:
                    return KeyActiveDirectoryAuthenticationType;
            }

            return string.Empty;
        }

        /// <summary>
        /// Convert singleSignOnKey to string
        /// </summary>
        /// <param name="key">single signon setting key.</param>
        /// <returns>key string</returns>
        private static string KeyToString(eSSOKey key)
        {
            // Maps the SSO enum to ssoSettings ids, with TrustKeysFilePath becoming
            // AllowedIdentityFilePath; undeclared values give the empty string.
            switch (key)
            {
                case eSSOKey.AuthenticateMode:
                    return KeySSOAuthenticateMode;
                case eSSOKey.IdentityEncryption:
                    return KeySSOIdentityEncryption;
                case eSSOKey.TrustKeysFilePath:
                    return KeySSOAllowIdentityFilePath;
                case eSSOKey.SSOKeyTimeout:
                    return KeySSOKeyTimeout;
            }

            return string.Empty;
        }

        /// <summary>
        /// Convert ajaxKey to string
        /// </summary>
        /// <param name="key">ajax key</param>
        /// <returns>key as a string</returns>
        private static string KeyToString(eAJAXKey key)
        {
            // Maps the AJAX enum to ajaxSettings ids; undeclared values give the empty string.
            switch (key)
            {
                case eAJAXKey.AllowedDomains:
                    return KeyAJAXKeyAllowDomains;
                case eAJAXKey.SessionTimeout:
                    return KeyAJAXKeySessionTimeout;
            }

            return string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the appSettings section. When the section is missing it calls Reload and checks
        /// again; if it is still missing, it records LastException and returns null, which the eKey
        /// getter turns into a null result.
        /// </summary>
        private HashList DefaultSettings
        {
            get
            {
                if (_mArrConfiguration == null)
                {
                    Reload();
                }
                if (_mArrConfiguration == null)
                {
                    LastException = new Exception("Cannot obtain the configuration node");
                    return null;
                }
                if (!_mArrConfiguration.ContainsKey(XmlSettingsNode))
                {
                    Reload();
                }
                if (!_mArrConfiguration.ContainsKey(XmlSettingsNode))
                {
                    LastException = new Exception("Cannot obtain the appSettings node");
                    return null;
                }

                return (HashList) _mArrConfiguration[XmlSettingsNode];
            }
        }

        /// <summary>
        /// Creates an empty ssoSettings section on first access instead of reloading, so reading
        /// through it does not return null; it takes no lock.
        /// </summary>
        private HashList SSOSettings
        {
            get
            {
                if (!_mArrConfiguration.ContainsKey(XmlSSONode))
                {
                    _mArrConfiguration.Add(XmlSSONode, new HashList());
                }

                return (HashList) _mArrConfiguration[XmlSSONode];
            }
        }

        /// <summary>
        /// The same on-demand creation, for ajaxSettings.
        /// </summary>
        private HashList AJAXSettings
        {
            get
            {
                if (!_mArrConfiguration.ContainsKey(XmlAJAXNode))
                {
                    _mArrConfiguration.Add(XmlAJAXNode, new HashList());
                }

                return (HashList) _mArrConfiguration[XmlAJAXNode];
            }
        }

        /// <summary>
        /// Get or set value by key
        /// </summary>
        /// <param name="key">searched key</param>
        /// <returns>key value</returns>
        public string this[eKey key]
        {
            // Runs under SyncRoot. A key absent from appSettings triggers a full Reload (file,
            // database queries, upgrade and possibly a save) before the second lookup, and this
            // repeats on each read of a key that the reload still does not supply.
            get
            {
                lock (SyncRoot)
                {
                    if (DefaultSettings == null)
                    {
                        return null;
                    }
                    if (!DefaultSettings.ContainsKey(KeyToString(key)))
                    {
                        Reload();
                    }

                    // The stored object is turned into text, so the integer 30 comes back as "30".
                    return DefaultSettings[KeyToString(key)].ToString();
                }
            }
            // The setter takes no lock and changes only the in-memory table; the value reaches the
            // file only when Save is called.
            set { DefaultSettings[KeyToString(key)] = value; }
        }

        public string this[eSSOKey ssoKey]
        {
            // Unlike the eKey getter, this takes no lock and does not reload when the id is
            // missing.
            get { return SSOSettings[KeyToString(ssoKey)].ToString(); }
            set { SSOSettings[KeyToString(ssoKey)] = value; }
        }

        public string this[eAJAXKey ajaxKey]
        {
            get { return AJAXSettings[KeyToString(ajaxKey)].ToString(); }
            set { AJAXSettings[KeyToString(ajaxKey)] = value; }
        }

        public string this[string configurationPart, string key]
        {
            get
            {
                if (!_mArrConfiguration.ContainsKey(configurationPart))
                {
                    return string.Empty;
                }

                HashList hparElement = (HashList) _mArrConfiguration[configurationPart];
                if (!hparElement.ContainsKey(key))
                {
                    return string.Empty;
                }

                return hparElement[key].ToString();
            }

            set
            {                
                Add(configurationPart, key, value);
            }
        }

        /// <summary>
        /// Exception resulted by setting reading
        /// </summary>
        public Exception LastException { get; private set; }

        #endregion

        #region Save

        /// <summary>
        /// Save setting informations in one file.
        /// </summary>
        /// <param name="fileName">file path.</param>
        /// <returns>boolean</returns>
        public bool Save(string fileName)
        {
            // Create main node
            string strXml = "<" + XmlConfigNode + " " + XmlAttVersion + "=\"" + LastVersion + "\">";

            // Build xml structure from hashlist structure
            strXml += ToXml();
            strXml += "</" + XmlConfigNode + ">";

            XmlDocument docConfiguration = new XmlDocument();
            // Reparsing the text makes the entries editable as nodes. ToXml output that is not
            // well-formed XML throws here instead of being written.
            docConfiguration.LoadXml(strXml);

            // Search settings node
            XmlNode settingsNode = docConfiguration.GetElementsByTagName(XmlSettingsNode).Item(0);
            // Without an appSettings element the file is not written and false is returned.
            if (settingsNode == null)
            {
                LastException = new Exception("Error while reading the syvonix.config file");
                return false;
            }

            // Removing a child shifts the later ones down, so i-- makes the same index be checked
            // again. Example: with children Version, DateLastModified and SmtpPort, removing
            // Version at i=0 moves DateLastModified to index 0, and the decrement ensures it is
            // tested and removed too.
            for (int i = 0; i < settingsNode.ChildNodes.Count; i++)
            {
                // Nodes without attributes, such as whitespace or text nodes, are passed over.
                XmlAttributeCollection att = settingsNode.ChildNodes[i].Attributes;
                if (att != null)
                {
                    string keyConfig = att[XmlAttId].Value;
                    if (IsDontSaveNode(keyConfig))
                    {
                        settingsNode.RemoveChild(settingsNode.ChildNodes[i]);
                        i--;
                    }
                }
            }

            // Save XML
            docConfiguration.Save(fileName);

            return true;
        }

        /// <summary>
        /// Lists the ids not written to the file: the six version ids, which come from the
        /// database, and five other ids. The comparison is ordinal and case-sensitive, so an id
        /// spelled "version" would still be saved.
        /// </summary>
        private static bool IsDontSaveNode(string key)
        {
            if (key == KeyVerApp) return true;
            if (key == KeyVerAppDateLastModified) return true;
            if (key == KeyVerAppDateUpdate) return true;
            if (key == KeyVerDb) return true;
            if (key == KeyVerDbDateLastModified) return true;
            if (key == KeyVerDbDateUpdate) return true;
            if (key == "ServerId") return true;
            if (key == "SyvonixVistaCtrlTimeOutInMs") return true;
            if (key == "LinkOfLiveUpdate") return true;
            if (key == "VerifyUpdate") return true;
            if (key == "VerifyUpdateTime") return true;

            return false;
        }

        /// <summary>
        /// Save settings in default configuration file.
        /// </summary>
        /// <returns>boolean</returns>
        public bool Save()
        {
            // Uses the same path lookup as Init. An empty path returns false, with LastException
            // already set by GetConfigFilePath.
            var configFile = GetConfigFilePath();
            if (configFile.Length == 0)
            {
                return false;
            }

            if (!Save(configFile))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Convert settings list in xml structure
        /// </summary>
        /// <returns>xml structure in string</returns>
        public string ToXml()
        {
            // Appends each section's XML in the table's index order, with the section name as
            // element name and id and v as attribute names. The result has no single root; Save
            // wraps it in the configuration element.
            StringBuilder sbResult = new StringBuilder();

            for (int i = 0; i < _mArrConfiguration.Count; i++)
            {
                HashList hash = (HashList) _mArrConfiguration[i];
                sbResult.Append(hash.ToXml(_mArrConfiguration.GetKey(i), string.Empty, XmlAttId, XmlAttValue));
            }

            return sbResult.ToString();
        }

        #endregion

        /// <summary>
        /// Replaces each ??section.key?? token in text with the current value; for example,
        /// ??appSettings.SmtpPort?? becomes 25 with the defaults. Matching is case-sensitive,
        /// unknown tokens stay as they are and values go in unescaped. Because entries are applied
        /// one after another, a value that itself contains a token for a later entry is expanded
        /// too. No lock is taken.
        /// </summary>
        public string Interpret(string text)
        {
            string strResult = text;

            for (int u = 0; u < _mArrConfiguration.Count; u++)
            {
                string strNamePattern = _mArrConfiguration.GetKey(u) + ".";
                HashList hashElement = (HashList) _mArrConfiguration[u];

                for (int i = 0; i < hashElement.Count; i++)
                {
                    string strVar = strNamePattern + hashElement.GetKey(i);
                    strResult = strResult.Replace("??" + strVar + "??", hashElement[i].ToString());
                }
            }

            return strResult;
        }

        #region Singleton

        /// <summary>
        /// Create Singleton instance of settings.
        /// </summary>
        /// <returns>configuration</returns>
        public static AppSettings GetInstance()
        {
            // Holding SyncRoot also covers the constructor, so when several threads call at once,
            // the first load runs only once.
            lock (SyncRoot)
            {
                // If settings doesn't exist
                if (_sMySettings == null)
                {
                    _sMySettings = new AppSettings();
                }
                else if (_sMySettings.DefaultSettings.Count == 0)
                {
                    // An instance whose appSettings section is empty is replaced by a fresh one,
                    // which repeats the whole load; callers holding the earlier object keep using
                    // it. DefaultSettings may itself reload before Count is read.
                    _sMySettings = new AppSettings();
                }
                return _sMySettings;
            }
        }

        #endregion
    }
}
