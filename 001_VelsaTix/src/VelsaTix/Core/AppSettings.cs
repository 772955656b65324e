/*
 * Keeps the application's settings in memory as named parts (appSettings, ssoSettings,
 * ajaxSettings and any other top-level element of Syvonix.config), each a HashList of id/value
 * pairs, behind one shared instance handed out by GetInstance. Construction and Reload run Init,
 * which empties the parts, locates the config file through the host folder, a Web.config app
 * setting or the registry, and then either fills built-in defaults or parses the file. After
 * parsing, version rows come from the main database, a root without a version attribute is
 * migrated, and Update adds every missing key and rewrites the file when anything changed. Callers
 * read and write through indexers keyed by the three enums or by part and key name, Save writes
 * the parts back as XML without database-derived and retired keys, and Interpret fills
 * ??part.key?? tokens in text. SyncRoot guards instance creation, Reload and the eKey getter.
 */
#region

using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using VelsaTix.DataAccessLayer;
using HashList = MelveZo.HashList;
using DbRegistry = MelveZo.DbRegistry;
using Schemas = VelsaTix.DataAccessLayer.Schemas;

#endregion

namespace VelsaTix.Core {
    /// <summary>
    /// AppSettings
    /// In order to speed up the requesting of a configuration setting, 
    /// you should constructing a local copy of the configuration settings. 
    /// This object is a singleton
    /// </summary>
    public class AppSettings {
        /// <summary>
        /// Identifies the appSettings entries; each member is turned into its stored key name by
        /// KeyToString, so the config file holds those names and never these numbers. Within a
        /// group the values count up from the group's explicit start, e.g. DbReport is 1 and
        /// PathSyvonixCtrl is 11.
        /// </summary>
        public enum eKey {
            #region Database

            DbMain = 0,
            DbReport,
            DbUpdate,

            #endregion

            #region Path

            PathSyvonixVista = 10,
            PathSyvonixCtrl,
            PathSyvonixQes,
            PathSyvonixBase,
            PathxssAllowedElements,
            PathInstallDir,

            #endregion

            #region Url

            UrlSyvonixVistaRoot = 30,
            UrlSyvonixVistaConnection,
            UrlCompanySite,
            UrlComment,
            UrlDownloadCenter,
            Urlfaq,
            UrlHelp,

            #endregion

            #region Email

            EmlSenderAddress = 50,
            EmlSenderName,
            EmlSendAlertTo,
            EmlActivationLinkTimeOut,

            #endregion

            #region SMTP

            SmtpServer = 70,
            SmtpLogin,
            SmtpPassword,
            SmtpPort,
            SmtpEnableSsl,

            #endregion

            #region Session configuration

            SessionPresenceTimeOut = 80,
            SessionActivityTimeOut,
            SessionMaxLife,
            SessionMaxLoginAttempts,
            SessionLockTimeOut,
            SessionPort,

            #endregion

            #region Version

            VerApp = 90,
            VerAppDateModified,
            VerAppDateUpdate,
            /// <summary>
            /// Verdb starts a new run at 100, so the app version members take 90 to 92 and the
            /// database version members take 100 to 103.
            /// </summary>
            Verdb = 100,
            VerdbDateModified,
            VerdbDateUpdate,
            VerdbGUID,

            #endregion

            #region Other

            AlertLicence = 201,
            ManifestAllowDownload,
            ManifestUrl,
            AutoStartAvManager,
            AutoStartAVS,
            AutoStartAvTasksMgr,
            IsUnicodeEncoding,
            ToolBar,
            AllowKillJitDebugger,
            IsAccessLocked,
            ChartEngine,
            PortfolioCacheTimeOut,
            AVSDependOfService,
            AllowSupportAccount,
            IsAvmRunning,
            IsCategories,
            EncryptionKey,
            /// <summary>
            /// The explicit 219 leaves 218 unused, because IsCategories is 216 and EncryptionKey is
            /// 217; the members after it run from 220 to 226.
            /// </summary>
            DefaultRemoteHost = 219,
            LogsDeletionTimeOut,
            LogsBackupDirectory,
            IsFreshInstall,
            UseBrivaRix,
            UseActiveDirectory,
            ActiveDirectoryPath,
            ActiveDirectoryAuthenticationType

            #endregion
        }

        /// <summary>
        /// Identifies the ssoSettings entries; KeyToString(eSSOKey) maps them to stored names, and
        /// they are read and written through SSOSettings.
        /// </summary>
        public enum eSSOKey {
            AuthenticateMode = 500, IdentityEncryption, TrustKeysFilePath, SSOKeyTimeout
        }

        /// <summary>
        /// Identifies the ajaxSettings entries, mapped by KeyToString(eAJAXKey) and reached through
        /// AJAXSettings.
        /// </summary>
        public enum eAJAXKey {
            AllowedDomains = 600, SessionTimeout, HelpUrl, DisableConcurrentUsers
        }

        /// <summary>
        /// The single shared instance. GetInstance creates it and replaces it when its appSettings
        /// part is missing or empty.
        /// </summary>
        private static AppSettings _settings;
        /// <summary>
        /// One lock object shared by GetInstance, Reload and the eKey getter. Monitor locks are
        /// reentrant, so the getter can call Reload while already holding this lock on the same
        /// thread.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Registry key read by GetSyvonixConfigPath as the last place to look for the config path,
        /// after the host folder and Web.config.
        /// </summary>
        public const string RegistryPath = @"Software\Sample Vendor\SyvonixVistaServer\Settings\";
        public const string RegistryKeySyvonixConfigPath = "SyvonixConfigPath";

        /// <summary>
        /// Written by Save(string) as the v attribute of the root element. LoadSettings treats a
        /// root that lacks this attribute as an old 1.0 file, so after one successful save the
        /// migration is not run again.
        /// </summary>
        private const string LastVersion = "1.1.7.0";
        private const string ManifestUrl = "http://www.vendor.example/SyvonixUpdater/SyvonixVistaManifest.xml";
        /// <summary>
        /// The ??LanguageId?? token has no dot, so it is not of the ??part.key?? form that
        /// Interpret replaces, and Interpret leaves it in the text.
        /// </summary>
        private const string HelpUrl = "http://www.vendor.example/SyvonixUpdater/SyvonixVistaHelp.htm?lg=??LanguageId??";
        private const string UrlHelpVista6 = "http://analysishelp.vendor.example/about_askiavista";
        /// <summary>
        /// App setting name looked up in Web.config by GetSyvonixConfigPath. It starts with a
        /// lower-case letter, unlike RegistryKeySyvonixConfigPath.
        /// </summary>
        public const string KeyAskiaconfigPath = "syvonixConfigPath";
        private const string AskiaconfigFilename = "Syvonix.config";
        /// <summary>
        /// Element and attribute names shared by parsing, ToXml and Save. Each entry is an element
        /// carrying an id attribute and a v attribute, and the root also carries v as its version.
        /// </summary>
        private const string XmlConfigNode = "configuration";
        private const string XmlSettingsNode = "appSettings";
        private const string XmlSSONode = "ssoSettings";
        private const string XmlAJAXNode = "ajaxSettings";
        private const string XmlAttVersion = "v";
        private const string XmlAttId = "id";
        private const string XmlAttValue = "v";

        #region Settings keys

        /// <summary>
        /// Stored key names inside the appSettings part. KeyToString maps the enum members onto
        /// them, and the same names appear in the file as id attributes.
        /// </summary>
        private const string KeyDbMain = "MainDatabase";
        private const string KeyDbReport = "ReportDatabase";
        private const string KeyDbUpdate = "UpdateDatabase";
        private const string KeyPathAskiavista = "SyvonixVistaPath";
        private const string KeyPathAskiactrl = "SyvonixCtrlPath";
        private const string KeyPathAskiaqes = "SyvonixQesPath";
        private const string KeyPathAskiabase = "SyvonixBasePath";
        private const string KeyPathInstallDir = "InstallDir";
        private const string KeyIsFreshInstall = "IsFreshInstall";
        private const string KeyUrlAskiavistaRoot = "LinkOfSyvonixVistaRoot";
        private const string KeyUrlAskiavistaConnection = "LinkOfSyvonixVista";
        private const string KeyUrlCompanySite = "LinkOfWebSite";
        private const string KeyUrlComment = "LinkForComment";
        private const string KeyUrlDownloadCenter = "LinkForDownloadCenter";
        private const string KeyUrlFaq = "LinkForFAQ";
        private const string KeyUrlHelp = "LinkForHelp";
        private const string KeyEmlSenderAdr = "EmlSenderAdr";
        private const string KeyEmlSenderName = "EmlSenderName";
        private const string KeyEmlSendAlertTo = "EmlToSendAlert";
        private const string KeyEmlActivationLinkTimeout = "EmlActivationLnkTimeOutInDay";
        private const string KeySmtpServer = "SmtpServer";
        private const string KeySmtpPort = "SmtpPort";
        private const string KeySmtpEnableSsl = "SmtpEnableSSL";
        private const string KeySmtpLogin = "SmtpLogin";
        private const string KeySmtpPassword = "SmtpPwd";
        private const string KeyAlertLicence = "AlertLicence";
        private const string KeyToolbar = "AppToolBar";
        private const string KeyManifestIsDownload = "ManifestAllowDwnd";
        private const string KeyManifestUrl = "ManifestUrl";
        private const string KeyAllowSupportAccount = "AllowSupportAccount";
        private const string KeyAutoStartAVS = "AutoStartAVS";
        private const string KeyAVSDependOfService = "AVSDependOfService";
        private const string KeyAutoStartAvtasks = "AutoStartAVTasksMgr";
        private const string KeyAutoStartAvmanager = "AutoStartAVManager";
        private const string KeyIsUnicode = "IsUnicodeEncoding";
        private const string KeyAllowKillJitDebugger = "AllowKillJITDebugger";
        private const string KeyChartEngine = "ChartEngine";
        private const string KeyIsAccessLocked = "IsAccessLocked";
        private const string KeyIsAvmRunning = "IsAVMRunning";
        private const string KeyIsCategory = "IsCategories";
        private const string KeyVerApp = "Version";
        private const string KeyVerAppDateLastModified = "DateLastModified";
        private const string KeyVerAppDateUpdate = "DateOfUpdate";
        private const string KeyVerDb = "DBVersion";
        private const string KeyVerDbDateLastModified = "DBDateLastModified";
        private const string KeyVerDbDateUpdate = "DBDateOfUpdate";
        private const string KeyVerDbGuid = "DBGuid";
        private const string KeySessionPresenceTimeout = "SessionPresenceTimeOutInSecond";
        private const string KeySessionActivityTimeout = "SessionActivityTimeOutInSecond";
        private const string KeySessionMaxLife = "SessionMaxLifeInMinute";
        private const string KeySessionMaxLoginAttempts = "SessionMaxLoginAttemptsBeforeLock";
        private const string KeySessionLockTimeout = "SessionLockTimeOutInMinute";
        private const string KeyPortfolioCacheTimeout = "PortfolioCacheTimeOutInMinute";
        private const string KeyPathXssAllowedElements = "XSSAllowedElements";
        private const string KeyEncryptionKey = "EncryptionKey";
        private const string KeySessionPort = "SessionPort";
        private const string KeyRemoteHost = "DefaultRemoteIp";
        private const string KeyLogsDeletionTimeout = "LogsDeletionTimeOutInDay";
        private const string KeyLogsBackupDirectory = "LogsBackupDirectory";

        private const string KeyUseActiveDirectory = "UseActiveDirectory";
        private const string KeyActiveDirectoryPath = "ActiveDirectoryPath";
        private const string KeyActiveDirectoryAuthenticationType = "ActiveDirectoryAuthType";

        private const string KeySSOAuthenticateMode = "AuthenticateMode";
        private const string KeySSOIdentityEncryption = "IdentityEncryptionKey";
        private const string KeySSOAllowIdentityFilePath = "AllowedIdentityFilePath";
        private const string KeySSOKeyTimeout = "SSOKeyTimeOutInMs";

        private const string KeyUseBrivaRix = "UseBrivaRix";

        private const string KeyAJAXKeyAllowDomains = "AllowedDomains";
        private const string KeyAJAXKeySessionTimeout = "SessionTimeout";
        private const string KeyAJAXKeyDisableConcurrentUsers = "DisableConcurrentUsers";
        private const string KeyAJAXKeyHelpUrl = "HelpURL";

        #endregion

        /// <summary>
        /// Outer list keyed by part name; each value is an inner HashList of setting id to value.
        /// Init empties it, and Add and the part getters create inner lists on demand.
        /// </summary>
        private readonly HashList
            _configuration = new HashList(); //Instance de la configuration de l'application

        /// <summary>
        /// Private, so callers obtain the object only through GetInstance. It loads everything at
        /// once, so a new instance is fully populated or has LastException set.
        /// </summary>
        private AppSettings() {
            LastException = null;

            Init();
        }

        /// <summary>
        /// Initialises this instance.
        /// </summary>
        public void Reload() {
            // Takes the same lock as GetInstance and the eKey getter, so a reload does not
            // interleave with reads made through those paths.
            lock (SyncRoot) {
                Init();
            }
        }

        /// <summary>
        /// Gets the full path of the Syvonix.config file.
        /// </summary>
        /// <returns>The full path of the Syvonix.config file.</returns>
        private string GetConfigFilePath() {
            // An empty result is recorded in LastException, and the caller decides what to do
            // next: Init falls back to defaults and Save() returns false.
            string path = GetSyvonixConfigPath();
            if (path.Length == 0) {
                LastException = new Exception("Could not find the path of the Syvonix.config");
            }
            return path;
        }

        /// <summary>
        /// Initialises the configuration.
        /// </summary>
        private void Init() {
            // Cleared first so that after a reload LastException only describes problems from this
            // load.
            LastException = null;
            // Every load starts from an empty configuration, so parts and keys from a previous
            // load or from Add calls do not survive a Reload unless the file or the defaults
            // supply them again.
            _configuration.Clear();

            // With no path, defaults are used and the exception set by GetConfigFilePath stays in
            // place. A path that does not exist also gives defaults, and its exception is set
            // after LoadDefaultSettings. Neither branch writes anything to disk.
            string path = GetConfigFilePath();
            if (path.Length == 0) {
                LoadDefaultSettings();
            }
            else if (!File.Exists(path)) {
                LoadDefaultSettings();
                LastException = new Exception("The config file was not found");
            }
            else LoadSettings(path);
        }

        /// <summary>
        /// Loads default settings.
        /// </summary>
        private void LoadDefaultSettings() {
            // Fills all three parts with built-in values when no config file is available. The
            // appSettings part is replaced by an empty list first so the defaults start from
            // nothing, and every Add after that targets appSettings.
            if (_configuration.ContainsKey(XmlSettingsNode)) {
                _configuration[XmlSettingsNode] = new HashList();
            }
            else {
                _configuration.Add(XmlSettingsNode, new HashList());
            }

            // The three database connection entries default to empty. LoadWithDatabase is not
            // called on the default path, so no version keys are added here.
            Add(KeyDbMain, string.Empty);
            Add(KeyDbReport, string.Empty);
            Add(KeyDbUpdate, string.Empty);
            Add(KeyPathAskiavista, @"C:\Inetpub\wwwroot\SyvonixVista\");
            Add(KeyPathAskiactrl, @"C:\Syvonix\SyvonixCtrl\");
            Add(KeyPathAskiabase, @"C:\Syvonix\SyvonixCtrl\");
            Add(KeyPathAskiaqes, @"C:\Syvonix\SyvonixQes\");
            Add(KeyPathInstallDir, @"C:\Syvonix\");
            Add(KeyPathXssAllowedElements, @"C:\Syvonix\SyvonixCtrl\XSSAllowedElements.xml");
            Add(KeyUrlAskiavistaRoot, "http://localhost/SyvonixVista/");
            Add(KeyUrlAskiavistaConnection, "http://localhost/SyvonixVista/Authentificate.aspx");
            Add(KeyUrlCompanySite, "http://www.vendor.example");
            Add(KeyUrlComment, string.Empty);
            Add(KeyUrlDownloadCenter, string.Empty);
            Add(KeyUrlFaq, string.Empty);
            // Holds the constant that contains ??LanguageId??, which Interpret leaves unchanged.
            Add(KeyUrlHelp, HelpUrl);
            Add(KeyEmlSenderAdr, "sender@provider.ext");
            Add(KeyEmlSenderName, "SyvonixVista");
            Add(KeyEmlSendAlertTo, string.Empty);
            Add(KeySmtpServer, "smtp.provider.ext");
            Add(KeySmtpPort, "25");
            Add(KeySmtpEnableSsl, "0");
            Add(KeySmtpLogin, string.Empty);
            Add(KeySmtpPassword, string.Empty);
            // Stored as one semicolon-separated string; this class does not split it.
            Add(KeyAlertLicence, "60;45;30;15;8;3;1;0");
            // Stored as given. Its ??VersionId?? token has no dot, so Interpret does not replace
            // it.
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
            // Numeric defaults are stored as int boxes rather than strings. Readers still get text
            // because every indexer calls ToString on the stored value.
            Add(KeySessionPresenceTimeout, 30);
            Add(KeySessionActivityTimeout, 900);
            Add(KeySessionMaxLife, 1440);
            Add(KeySessionMaxLoginAttempts, 5);
            Add(KeySessionLockTimeout, 10);
            Add(KeySessionPort, 952);
            Add(KeyPortfolioCacheTimeout, 5);
            Add(KeyEncryptionKey, "ENCRYPTION_KEY_PLACEHOLDER");
            Add(KeyRemoteHost, "127.0.0.1");
            Add(KeyLogsDeletionTimeout, 30);
            Add(KeyLogsBackupDirectory, string.Empty);
            Add(KeyIsFreshInstall, "0");
            Add(KeyUseBrivaRix, "1");
            Add(KeyUseActiveDirectory, "0");
            Add(KeyActiveDirectoryPath, "auto");
            Add(KeyActiveDirectoryAuthenticationType, "0");

            // The SSO part is reset and filled the same way as appSettings, using the
            // three-argument Add so the values land in ssoSettings.
            if (_configuration.ContainsKey(XmlSSONode)) {
                _configuration[XmlSSONode] = new HashList();
            }
            else {
                _configuration.Add(XmlSSONode, new HashList());
            }
            Add(XmlSSONode, KeySSOAuthenticateMode, "0");
            Add(XmlSSONode, KeySSOIdentityEncryption, "IDENTITY_ENCRYPTION_KEY_PLACEHOLDER");
            Add(XmlSSONode, KeySSOAllowIdentityFilePath, @"C:\Syvonix\SyvonixCtrl\SSOTrustKeys.config");
            Add(XmlSSONode, KeySSOKeyTimeout, "10000");

            // The AJAX part gets the same treatment. A session timeout of -1 and a flag of 0 are
            // stored as ints.
            if (_configuration.ContainsKey(XmlAJAXNode)) {
                _configuration[XmlAJAXNode] = new HashList();
            }
            else {
                _configuration.Add(XmlAJAXNode, new HashList());
            }
            Add(XmlAJAXNode, KeyAJAXKeyAllowDomains, "http://localhost");
            Add(XmlAJAXNode, KeyAJAXKeySessionTimeout, -1);
            Add(XmlAJAXNode, KeyAJAXKeyDisableConcurrentUsers, 0);
            Add(XmlAJAXNode, KeyAJAXKeyHelpUrl, UrlHelpVista6);
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        private void LoadSettings(string filePath) {
            // Parses the file into parts, adds version data from the database, migrates old files
            // and fills in missing keys. Any exception from these steps, including from Save
            // inside Update, ends up in LastException, and whatever was loaded before the failure
            // stays in memory.
            try {
                var doc = new XmlDocument();
                doc.Load(filePath);

                XmlNode mainSettings = null;

                // A document with no root element leaves the configuration empty because Init
                // already cleared it. Later, DefaultSettings cannot find appSettings, and
                // GetInstance then builds a new instance.
                if (doc.DocumentElement == null) {
                    LastException = new Exception("Invalid Syvonix.config file");
                    return;
                }

                // Every child element of the root becomes a part named after the element, so parts
                // other than appSettings, ssoSettings and ajaxSettings are kept and saved again.
                for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++) {
                    XmlNode curNode = doc.DocumentElement.ChildNodes[i];

                    //Find the node : appSettings (The list where are all theconfiguration of AskViste)
                    if (curNode.Name == XmlSettingsNode) {
                        // Remembers the appSettings element for UpdateV10. If the file has more
                        // than one appSettings element, the last one is the one kept.
                        mainSettings = doc.DocumentElement.ChildNodes[i];
                    }

                    // Only grandchildren that have both an id and a v attribute are stored;
                    // comment or text nodes have no attributes and are skipped. A repeated id in
                    // the same part overwrites the earlier value, because Add updates existing
                    // keys.
                    for (int j = 0; j < curNode.ChildNodes.Count; j++) {
                        if (curNode.ChildNodes[j].Attributes == null ||
                            curNode.ChildNodes[j].Attributes[XmlAttId] == null)
                            continue;
                        if (curNode.ChildNodes[j].Attributes == null || curNode.ChildNodes[j].Attributes["v"] == null)
                            continue;
                        // Add the settings to the syvonix configuration
                        if (curNode.ChildNodes[j].Attributes != null)
                            Add(curNode.Name, curNode.ChildNodes[j].Attributes[XmlAttId].Value, curNode.ChildNodes[j].Attributes["v"].Value);
                    }
                }

                // Makes sure appSettings exists before LoadWithDatabase and Update run. Otherwise
                // a database failure with no appSettings in the file would send DefaultSettings
                // into Reload, which would start Init again from inside this load.
                if (!_configuration.ContainsKey(XmlSettingsNode)) {
                    _configuration.Add(XmlSettingsNode, new HashList());
                }

                // Load db server settings
                LoadWithDatabase();

                // Set when the file needed the 1.0 migration, so Update saves even if it finds no
                // key missing.
                bool forceUpdate = false;

                // Vista 1.0 config
                if (doc.DocumentElement.Attributes["v"] == null) {
                    // Receives the remembered appSettings element; a file without one passes null
                    // here.
                    UpdateV10(mainSettings);
                    forceUpdate = true;
                }

                // Update config
                Update(forceUpdate);
            }
            catch (Exception ex) {
                // The exception is kept, not rethrown, so construction and Reload still return and
                // callers must check LastException.
                LastException = ex;
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        /// <param name="forceUpdate">if set to <c>true</c> [force update].</param>
        private void Update(bool forceUpdate) {
            // Adds each missing key with its default and removes one retired key. It saves the
            // file only when something changed or when forceUpdate came from the 1.0 migration, so
            // files that are already current are not rewritten.
            bool modified = forceUpdate;
            // The SyvonixCtrl path from the file, or the built-in folder, is the base for the
            // derived XSS and logs-backup paths, e.g. "C:\Syvonix\SyvonixCtrl\" +
            // "XSSAllowedElements.xml" gives "C:\Syvonix\SyvonixCtrl\XSSAllowedElements.xml".
            string syvonixCtrlPath = DefaultSettings.ContainsKey(KeyPathAskiactrl)
                ? DefaultSettings[KeyPathAskiactrl].ToString()
                : @"C:\Syvonix\SyvonixCtrl\";

            // Update individual settings in existing config
            if (!DefaultSettings.ContainsKey(KeySessionPresenceTimeout)) {
                // Each check only fills a key that is absent, so values already in the file are
                // never overwritten here.
                Add(KeySessionPresenceTimeout, 30);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeySessionActivityTimeout)) {
                Add(KeySessionActivityTimeout, 900);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeySessionMaxLife)) {
                Add(KeySessionMaxLife, 1440);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeySessionMaxLoginAttempts)) {
                Add(KeySessionMaxLoginAttempts, 5);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeySessionLockTimeout)) {
                Add(KeySessionLockTimeout, 10);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyPortfolioCacheTimeout)) {
                Add(KeyPortfolioCacheTimeout, 5);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyEmlActivationLinkTimeout)) {
                Add(KeyEmlActivationLinkTimeout, -1);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyAVSDependOfService)) {
                Add(KeyAVSDependOfService, 0);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyAllowKillJitDebugger)) {
                Add(KeyAllowKillJitDebugger, 0);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyManifestUrl)) {
                Add(KeyManifestUrl, ManifestUrl);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyManifestIsDownload)) {
                Add(KeyManifestIsDownload, 0);
            }
            if (!DefaultSettings.ContainsKey(KeyAllowSupportAccount)) {
                Add(KeyAllowSupportAccount, 0);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyIsAvmRunning)) {
                Add(KeyIsAvmRunning, 0);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyIsCategory)) {
                Add(KeyIsCategory, 0);
                modified = true;
            }
            // Drops the retired timeout key from memory and forces a save so the file loses it
            // too. IsDontSaveNode also filters it out on save.
            if (DefaultSettings.ContainsKey("SyvonixVistaCtrlTimeOutInMs")) {
                Remove("SyvonixVistaCtrlTimeOutInMs");
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeySmtpPort)) {
                Add(KeySmtpPort, 25);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeySmtpEnableSsl)) {
                Add(KeySmtpEnableSsl, 0);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyEncryptionKey)) {
                Add(KeyEncryptionKey, "ENCRYPTION_KEY_PLACEHOLDER");
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeySessionPort)) {
                Add(KeySessionPort, 952);
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyPathXssAllowedElements)) {
                Add(KeyPathXssAllowedElements, syvonixCtrlPath + @"XSSAllowedElements.xml");
                modified = true;
            }

            // From here, keys are added directly to the appSettings list rather than through Add.
            // That is the same list, and the ContainsKey guard ensures the key is not already
            // there.
            if (!DefaultSettings.ContainsKey(KeyRemoteHost)) {
                DefaultSettings.Add(KeyRemoteHost, "127.0.0.1");
                modified = true;
            }

            if (!DefaultSettings.ContainsKey(KeyLogsDeletionTimeout)) {
                DefaultSettings.Add(KeyLogsDeletionTimeout, 30);
                modified = true;
            }

            if (!DefaultSettings.ContainsKey(KeyLogsBackupDirectory)) {
                DefaultSettings.Add(KeyLogsBackupDirectory, syvonixCtrlPath + @"\LogsBackup\");
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyPathInstallDir)) {
                DefaultSettings.Add(KeyPathInstallDir, @"C:\Syvonix\");
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyIsFreshInstall)) {
                DefaultSettings.Add(KeyIsFreshInstall, "0");
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyUseBrivaRix)) {
                DefaultSettings.Add(KeyUseBrivaRix, "0");
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyUseActiveDirectory)) {
                DefaultSettings.Add(KeyUseActiveDirectory, "0");
                modified = true;
            }
            if (!DefaultSettings.ContainsKey(KeyActiveDirectoryPath)) {
                DefaultSettings.Add(KeyActiveDirectoryPath, "auto");
                modified = true;
            }

            if (!DefaultSettings.ContainsKey(KeyActiveDirectoryAuthenticationType)) {
                DefaultSettings.Add(KeyActiveDirectoryAuthenticationType, "0");
                modified = true;
            }

            if (!SSOSettings.ContainsKey(KeySSOAuthenticateMode)) {
                SSOSettings.Add(KeySSOAuthenticateMode, "0");
                modified = true;
            }
            if (!SSOSettings.ContainsKey(KeySSOIdentityEncryption)) {
                SSOSettings.Add(KeySSOIdentityEncryption, "IDENTITY_ENCRYPTION_KEY_PLACEHOLDER");
                modified = true;
            }
            if (!SSOSettings.ContainsKey(KeySSOAllowIdentityFilePath)) {
                // The trust-keys file path is built from the current SyvonixCtrl value followed by
                // the file name.
                SSOSettings.Add(KeySSOAllowIdentityFilePath, DefaultSettings[KeyPathAskiactrl]?.ToString() + "SSOTrustKeys.config");
                modified = true;
            }
            if (!SSOSettings.ContainsKey(KeySSOKeyTimeout)) {
                SSOSettings.Add(KeySSOKeyTimeout, "10000");
                modified = true;
            }

            if (!AJAXSettings.ContainsKey(KeyAJAXKeyAllowDomains)) {
                AJAXSettings.Add(KeyAJAXKeyAllowDomains, "http://localhost");
                modified = true;
            }
            if (!AJAXSettings.ContainsKey(KeyAJAXKeySessionTimeout)) {
                AJAXSettings.Add(KeyAJAXKeySessionTimeout, -1);
                modified = true;
            }
            if (!AJAXSettings.ContainsKey(KeyAJAXKeyDisableConcurrentUsers)) {
                AJAXSettings.Add(KeyAJAXKeyDisableConcurrentUsers, 0);
                modified = true;
            }
            if (!AJAXSettings.ContainsKey(KeyAJAXKeyHelpUrl)) {
                AJAXSettings.Add(KeyAJAXKeyHelpUrl, UrlHelpVista6);
                modified = true;
            }
            else {
                // A help address that exactly matches one particular earlier value is replaced
                // with UrlHelpVista6; any other stored value is kept.
                if (AJAXSettings[KeyAJAXKeyHelpUrl].ToString() == "http://help.vendor.example/welcome_to_the_assistant_vista") {
                    AJAXSettings[KeyAJAXKeyHelpUrl] = UrlHelpVista6;
                    modified = true;
                }
            }

            // Save config
            if (modified) {
                // Save() goes through GetConfigFilePath again and writes the current in-memory
                // parts, including the migrated and added keys.
                Save();
            }
        }

        /// <summary>
        /// SyvonixVista version 1.0.x
        /// </summary>
        /// <param name="xmlSettings">The XmlNode of appSettings</param>
        private void UpdateV10(XmlNode xmlSettings) {
            bool forceUpdate = false;

            // With no v attribute the first step sets forceUpdate, and because forceUpdate is
            // tested first in each later condition, the missing attribute's Value is never read.
            if (xmlSettings.Attributes != null && xmlSettings.Attributes["v"] == null) {
                forceUpdate = true;
                Add(KeyIsAccessLocked, "0");
            }

            // Each step overwrites the key with its default through Add, even if the file already
            // held a value for it.
            if (xmlSettings.Attributes != null && (forceUpdate || xmlSettings.Attributes["v"].Value == "1.0.0.1")) {
                forceUpdate = true;
                Add(KeyAutoStartAvmanager, "0");
            }

            if (xmlSettings.Attributes != null && (forceUpdate || xmlSettings.Attributes["v"].Value == "1.0.0.2")) {
                forceUpdate = true;
                Add(KeyAllowKillJitDebugger, "0");
            }

            if (xmlSettings.Attributes != null && (forceUpdate || xmlSettings.Attributes["v"].Value == "1.0.0.3")) {
                forceUpdate = true;
                Add(KeyChartEngine, "0");
            }

            // The last step does not set forceUpdate, because no step follows it.
            if (xmlSettings.Attributes != null && (forceUpdate || xmlSettings.Attributes["v"].Value == "1.0.0.4")) {
                Add(KeyEmlSendAlertTo, string.Empty);
            }
        }

        /// <summary>
        /// Loads with database.
        /// </summary>
        private void LoadWithDatabase() {
            // Queries
            Query qry = QueryFactory.GetQuery(this[XmlSettingsNode, KeyDbMain]);

            // Looks up the row for this machine in the server table. Single quotes in the machine
            // name are doubled so the name stays inside the SQL string literal.
            string sqlString = "SELECT * FROM AV_Servers where ServerName='" +
                               MachineInfo.GetName().Replace("'", "''") + "'";

            // The query object comes from QueryFactory using the MainDatabase setting.
            // this[string, string] returns an empty string when that setting is absent.
            IDataReader dr = qry.GetReader(sqlString);

            // When no reader is returned, the query's error is copied and the method stops before
            // adding any version keys, so those keys stay absent and the eKey getter returns null
            // for them.
            if (dr == null) {
                LastException = qry.LastException;
                return;
            }

            // Only the first row is read. Its values are stored as they come from the reader, not
            // as strings.
            if (dr.Read()) {
                Add(KeyVerApp, dr[Schemas.Table.Servers.Version]);
                Add(KeyVerAppDateLastModified, dr[Schemas.Table.Servers.DateLastModified]);
                Add(KeyVerAppDateUpdate, dr[Schemas.Table.Servers.DateUpdate]);
            }
            else {
                Add(KeyVerApp, "0.0.0.0");
                Add(KeyVerAppDateLastModified, 0);
                Add(KeyVerAppDateUpdate, 0);
            }

            // The first reader is closed before the same query object opens the second one.
            dr.Close();

            // Reads the database version from the first row of the version table, in the same way
            // as the server row.
            sqlString = "SELECT * FROM AV_DatabaseVersion";
            dr = qry.GetReader(sqlString);

            if (dr == null) {
                LastException = qry.LastException;
                return;
            }

            if (dr.Read()) {
                Add(KeyVerDb, dr[Schemas.Table.DatabaseVersion.Version]);
                Add(KeyVerDbDateLastModified, dr[Schemas.Table.DatabaseVersion.DateLastModified]);
                Add(KeyVerDbDateUpdate, dr[Schemas.Table.DatabaseVersion.DateUpdate]);

                // Reading the GUID column is wrapped on its own, so if only that read throws, the
                // GUID is stored as an empty string and the other version keys are kept.
                try {
                    Add(KeyVerDbGuid, dr[Schemas.Table.DatabaseVersion.GUID]);
                }
                catch {
                    Add(KeyVerDbGuid, "");
                }
            }
            else {
                // An empty version table gives the same fallbacks as a missing server row, with an
                // empty GUID.
                Add(KeyVerDb, "0.0.0.0");
                Add(KeyVerDbDateLastModified, 0);
                Add(KeyVerDbDateUpdate, 0);
                Add(KeyVerDbGuid, "");
            }

            dr.Close();
        }

        #region "Add & Remove"

        /// <summary>
        /// Add the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        private void Add(string id, object value) {
            // Shorthand for writing into the appSettings part.
            Add(XmlSettingsNode, id, value);
        }

        /// <summary>
        /// Add the specified configuration part.
        /// </summary>
        /// <param name="configurationPart">The configuration part.</param>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        private void Add(string configurationPart, string id, object value) {
            // Creates the part on first use, so callers can write into a part that neither the
            // file nor the defaults defined.
            if (!_configuration.ContainsKey(configurationPart)) {
                _configuration.Add(configurationPart, new HashList());
            }

            // Insert-or-replace: an existing id gets the new value, and a new id is appended.
            if (((HashList)_configuration[configurationPart]).ContainsKey(id)) {
                ((HashList)_configuration[configurationPart])[id] = value;
            }
            else {
                ((HashList)_configuration[configurationPart]).Add(id, value);
            }
        }

        /// <summary>
        /// Remove the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        private void Remove(string id) {
            Remove(XmlSettingsNode, id);
        }

        /// <summary>
        /// Remove the specified configuration part.
        /// </summary>
        /// <param name="configurationPart">The configuration part.</param>
        /// <param name="id">The id.</param>
        private void Remove(string configurationPart, string id) {
            // Removing from a missing part or a missing id does nothing and does not throw.
            if (!_configuration.ContainsKey(configurationPart)) {
                return;
            }

            if (((HashList)_configuration[configurationPart]).ContainsKey(id)) {
                ((HashList)_configuration[configurationPart]).Remove(id);
            }
        }

        #endregion

        #region Identification for SyvonixVista config

        /// <summary>
        /// Gets the setting name of the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The setting name.
        /// </returns>
        private static string KeyToString(eKey key) {
            // Translates an enum member into its stored key name. The final empty string is
            // reached only for a value that is not a named member, such as (eKey)999.
            switch (key) {
                // Database
                case eKey.DbMain:
                    return KeyDbMain;
                case eKey.DbReport:
                    return KeyDbReport;
                case eKey.DbUpdate:
                    return KeyDbUpdate;
                // Path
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
                case eKey.UrlSyvonixVistaRoot:
                    return KeyUrlAskiavistaRoot;
                case eKey.PathInstallDir:
                    return KeyPathInstallDir;
                // URL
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
                // Email
                case eKey.EmlSenderAddress:
                    return KeyEmlSenderAdr;
                case eKey.EmlSenderName:
                    return KeyEmlSenderName;
                case eKey.EmlSendAlertTo:
                    return KeyEmlSendAlertTo;
                case eKey.EmlActivationLinkTimeOut:
                    return KeyEmlActivationLinkTimeout;
                // Smtp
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
                // Version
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
                case eKey.VerdbGUID:
                    return KeyVerDbGuid;
                // Other
                case eKey.AlertLicence:
                    return KeyAlertLicence;
                case eKey.ManifestAllowDownload:
                    return KeyManifestIsDownload;
                case eKey.ManifestUrl:
                    return KeyManifestUrl;
                case eKey.AllowSupportAccount:
                    return KeyAllowSupportAccount;
                case eKey.AutoStartAvManager:
                    return KeyAutoStartAvmanager;
                case eKey.AutoStartAVS:
                    return KeyAutoStartAVS;
                case eKey.AVSDependOfService:
                    return KeyAVSDependOfService;
                case eKey.AutoStartAvTasksMgr:
                    return KeyAutoStartAvtasks;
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

                // Session config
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
                    // Install
                case eKey.IsFreshInstall:
                    return KeyIsFreshInstall;
                // Others
                case eKey.UseBrivaRix:
                    return KeyUseBrivaRix;
                case eKey.UseActiveDirectory:
                    return KeyUseActiveDirectory;
                case eKey.ActiveDirectoryPath:
                    return KeyActiveDirectoryPath;
                case eKey.ActiveDirectoryAuthenticationType:
                    return KeyActiveDirectoryAuthenticationType;
            }
            // An empty name is not a stored key, so the eKey getter reloads once and then returns
            // null.
            return string.Empty;
        }

        #endregion

        #region Identification for SSO config

        /// <summary>
        /// Gets the setting name of the specified SSO key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The setting name.
        /// </returns>
        private static string KeyToString(eSSOKey key) {
            // Same translation for SSO keys; an unnamed value also gives an empty string.
            switch (key) {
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
        /// Gets the setting name of the specified AJAX key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The setting name.
        /// </returns>
        private static string KeyToString(eAJAXKey key) {
            // Same translation for AJAX keys.
            switch (key) {
                case eAJAXKey.AllowedDomains:
                    return KeyAJAXKeyAllowDomains;
                case eAJAXKey.SessionTimeout:
                    return KeyAJAXKeySessionTimeout;
                case eAJAXKey.DisableConcurrentUsers:
                    return KeyAJAXKeyDisableConcurrentUsers;
                case eAJAXKey.HelpUrl:
                    return KeyAJAXKeyHelpUrl;
            }
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Gets the settings associated to the tag appSettings of the Syvonix.config file.
        /// </summary>
        private HashList DefaultSettings {
            // Returns the appSettings part. If it is missing, it reloads once and then returns
            // null, with LastException set, when the part is still absent. Init and GetInstance
            // rely on that null.
            get {
                if (_configuration == null) {
                    Reload();
                }

                if (_configuration == null) {
                    LastException = new Exception("Cannot obtain the configuration node");
                    return null;
                }

                // When this getter is reached during Init itself, the reload here would start
                // another Init. LoadSettings adds appSettings beforehand so this path is not taken
                // during a load.
                if (!_configuration.ContainsKey(XmlSettingsNode)) {
                    Reload();
                }

                if (!_configuration.ContainsKey(XmlSettingsNode)) {
                    LastException = new Exception("Cannot obtain the appSettings node");
                    return null;
                }

                return (HashList)_configuration[XmlSettingsNode];
            }
        }

        /// <summary>
        /// Gets the SSO settings of SyvonixVista.Config
        /// </summary>
        private HashList SSOSettings {
            // Creates an empty SSO part when none exists, so this getter never returns null.
            get {
                if (!_configuration.ContainsKey(XmlSSONode)) {
                    _configuration.Add(XmlSSONode, new HashList());
                }
                return (HashList)_configuration[XmlSSONode];
            }
        }

        /// <summary>
        /// Gets the AJAX settings of SyvonixVista.Config
        /// </summary>
        private HashList AJAXSettings {
            // Creates an empty AJAX part when none exists, in the same way as SSOSettings.
            get {
                if (!_configuration.ContainsKey(XmlAJAXNode)) {
                    _configuration.Add(XmlAJAXNode, new HashList());
                }
                return (HashList)_configuration[XmlAJAXNode];
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.String"/> with the specified key.
        /// </summary>
        public string this[eKey key] {
            // Returns the value as text, or null when appSettings cannot be obtained or the key is
            // still absent after one reload.
            get {
                lock (SyncRoot) {
                    if (DefaultSettings == null) {
                        return null;
                    }

                    // A missing key triggers a full Reload from disk before giving up, so a key
                    // added to the file while the program runs is found here. The reload also
                    // throws away values set in memory but not yet saved.
                    if (!DefaultSettings.ContainsKey(KeyToString(key))) {
                        Reload();
                    }
                    HashList settings = DefaultSettings;
                    // The part is fetched again because the Reload above rebuilt the
                    // configuration.
                    if (settings == null || !settings.ContainsKey(KeyToString(key))) {
                        return null;
                    }
                    return settings[KeyToString(key)].ToString();
                }
            }
            // Changes only the in-memory value; the file changes only when Save is called.
            set
            {DefaultSettings[KeyToString(key)]=value;}
        }

        /// <summary>
        /// Gets or sets the <see cref="System.String"/> with the specified key.
        /// </summary>
        public string this[eSSOKey ssoKey] {
            // Returns the stored value's text; nothing here reloads or supplies a default.
            get { return SSOSettings[KeyToString(ssoKey)].ToString(); }
            set { SSOSettings[KeyToString(ssoKey)] = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.String"/> with the specified key.
        /// </summary>
        public string this[eAJAXKey ajaxKey] {
            // Same as the SSO indexer, but for the AJAX part.
            get { return AJAXSettings[KeyToString(ajaxKey)].ToString(); }
            set { AJAXSettings[KeyToString(ajaxKey)] = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.String"/> with the specified key, part.
        /// </summary>
        public string this[string configurationPart, string key] {
            // Unlike the eKey indexer, a missing part or key gives an empty string rather than
            // null, and nothing is reloaded.
            get {
                if (!_configuration.ContainsKey(configurationPart))
                    return string.Empty;
                var part = (HashList)_configuration[configurationPart];
                if (!part.ContainsKey(key))
                    return string.Empty;
                return part[key].ToString();
            }
            // Upserts through Add, creating the part when it does not exist.
            set { Add(configurationPart, key, value); }
        }

        #region Public fields define dependancy objects

        /// <summary>
        /// The most recent problem met by loading, database access or saving. Most methods record
        /// an error here instead of throwing, so callers must check it after GetInstance, Reload or
        /// a failed Save.
        /// </summary>
        public Exception LastException { get; private set; }

        #endregion

        /// <summary>
        /// Save the Syvonix.config file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns><c>true</c> if the file was saved; otherwise, <c>false</c>.</returns>
        public bool Save(string fileName) {
            // Concatenate configuRation 
            string addConf = "<" + XmlConfigNode + " v=\"" + LastVersion + "\">";
            // The root carries the LastVersion attribute, so a file written here is not treated as
            // a 1.0 file on the next load.
            addConf += ToXml();
            addConf += "</" + XmlConfigNode + ">";

            var axkXmlDoc = new XmlDocument();
            // The text is parsed again so that unwanted entries can be removed as XML nodes before
            // writing. Save(string) has no try block, so parse and write errors reach the caller.
            axkXmlDoc.LoadXml(addConf);
            // Construct xml document
            XmlNode root = axkXmlDoc.GetElementsByTagName(XmlSettingsNode).Item(0);

            // Only the first appSettings element is filtered; the other parts are written
            // unchanged.
            if (root == null) {
                LastException = new Exception("Error while reading the syvonix.config file");
                return false;
            }

            // Entries without attributes are skipped. The id attribute decides whether an entry is
            // dropped.
            for (int i = 0; i < root.ChildNodes.Count; i++) {
                if (root.ChildNodes[i].Attributes == null) continue;

                string attribut = root.ChildNodes[i].Attributes[XmlAttId].Value;

                if (IsDontSaveNode(attribut)) {
                    root.RemoveChild(root.ChildNodes[i]);
                    // RemoveChild shifts the following siblings down by one, so the index steps
                    // back to check the node that moved into this slot.
                    i--;
                }
            }
            // Save memory configuration in file
            axkXmlDoc.Save(fileName);
            return true;
        }

        /// <summary>
        /// Determines whether [is dont save node] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if [is dont save node] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsDontSaveNode(string key) {
            // Lists keys that are never written to the file. These are the database version
            // values, which LoadWithDatabase reads again on every load, and a few retired keys,
            // which are dropped from the file even though they may still be in memory.
            if (key == KeyVerApp)
                return true;
            if (key == KeyVerAppDateLastModified)
                return true;
            if (key == KeyVerAppDateUpdate)
                return true;
            if (key == KeyVerDb)
                return true;
            if (key == KeyVerDbDateLastModified)
                return true;
            if (key == KeyVerDbDateUpdate)
                return true;
            if (key == KeyVerDbGuid)
                return true;
            if (key == "ServerId")
                return true;
            if (key == "SyvonixVistaCtrlTimeOutInMs")
                return true;
            if (key == "LinkOfLiveUpdate")
                return true;
            if (key == "VerifyUpdate")
                return true;
            if (key == "VerifyUpdateTime")
                return true;
            return false;
        }

        /// <summary>
        /// Save the Syvonix.config file.
        /// </summary>
        /// <returns><c>true</c> if the file was saved; otherwise, <c>false</c>.</returns>
        public bool Save() {
            // Uses the same path lookup as loading; with no path it returns false and
            // LastException has already been set.
            string path = GetConfigFilePath();
            if (path.Length == 0)
                return false;

            if (!Save(path)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Convert the configuration into XML
        /// </summary>
        /// <returns>The configuration as XML.</returns>
        public string ToXml() {
            // Joins every part in the outer list's order, each serialised under its part name with
            // id and v as the attribute names.
            var result = new StringBuilder();

            for (int i = 0; i < _configuration.Count; i++) {
                // Get the current IniSection
                var temp = (HashList)_configuration[i];
                result.Append(temp.ToXml(_configuration.GetKey(i), "", XmlAttId, XmlAttValue));
            }
            return (result.ToString());
        }

        #region Interpret

        /// <summary>
        /// Interprets the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The text with the setting placeholders replaced.</returns>
        public string Interpret(string text) {
            // Replaces every ??part.key?? token with the stored value's text, part by part and key
            // by key. For example, with SmtpPort 25 in appSettings, "??appSettings.SmtpPort??"
            // becomes "25". Tokens without a part prefix stay as they are.
            string result = text;

            for (int i = 0; i < _configuration.Count; i++) {
                string configurationPart = _configuration.GetKey(i) + ".";

                var temp = (HashList)_configuration[i];

                for (int iPart = 0; iPart < temp.Count; iPart++) {
                    string key = configurationPart + temp.GetKey(iPart);
                    // Replacement values are written into the running result, so a value that
                    // itself contains a later ??part.key?? token is also replaced when that key's
                    // turn comes.
                    result = result.Replace("??" + key + "??", temp[iPart].ToString());
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Gets an instance of the <see cref="AppSettings"/> class.
        /// </summary>
        /// <returns>The shared instance.</returns>
        public static AppSettings GetInstance() {
            // The whole check-and-create runs under SyncRoot, so concurrent first calls build a
            // single instance.
            lock (SyncRoot) {
                if (_settings == null) {
                    _settings = new AppSettings();
                }
                else {
                    // If a reload or an update broke the config
                    HashList current = _settings.DefaultSettings;
                    // An instance whose appSettings part is missing or empty is replaced by a new,
                    // freshly loaded one. References that callers already hold still point to the
                    // old object.
                    if (current == null || current.Count == 0) {
                        _settings = new AppSettings();
                    }
                }

                return _settings;
            }
        }

        #region Config file creation and modification

        /// <summary>
        /// Gets the syvonix config path.
        /// </summary>
        public static string GetSyvonixConfigPath() {
            // Three places are checked in order: Syvonix.config in the host application folder,
            // when the file exists, then the syvonixConfigPath app setting when a Web.config is in
            // that folder, and then the registry value.
            if (VelsaTixApi.HostApplication != null) {
                // NOT ASP.NET
                string path = VelsaTixApi.HostApplication.Path + @"\" + AskiaconfigFilename;
                if (File.Exists(path)) {
                    return path;
                }
            }

            // ASP.NET
            if (VelsaTixApi.HostApplication != null) {
                // The Web.config branch returns the configured path without checking that it
                // exists; Init does that check.
                string webconfigPath = VelsaTixApi.HostApplication.Path + @"\" + "Web.config";
                if (File.Exists(webconfigPath)) {
                    string aspPath = string.Empty;
                    // ASP.NET
                    if (ConfigurationManager.AppSettings.HasKeys()) {
                        // Only the first value is used when the app setting has several.
                        string[] values = ConfigurationManager.AppSettings.GetValues(KeyAskiaconfigPath);
                        if (values != null) {
                            if (values.Length > 0) {
                                aspPath = values[0];
                            }
                        }

                    }
                    if (aspPath.Length > 0) {
                        return aspPath;
                    }
                }
            }

            // The registry value is returned when non-empty; otherwise an empty string tells
            // callers that no path was found.
            string regPath = DbRegistry.ReadKey(RegistryPath, RegistryKeySyvonixConfigPath);
            return regPath.Length > 0 ? regPath : string.Empty;
        }

        #endregion
    }
}
