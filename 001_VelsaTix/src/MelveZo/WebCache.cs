/*
 * Keeps a per-user cache for a web application in two places: a Hashtable stored in the ASP.NET
 * session and a serialized file on disk. A boolean flag picks one of two independent tiers,
 * temporary or permanent, each with its own session hashtable and its own file directory. Writes
 * and removals update both places. Reads try the session first, then fall back to the file, and
 * copy any file hit back into the session. Every path depends on HttpContext.Current having a
 * session.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Web;
using System.Web.Caching;

namespace MelveZo
{
    public sealed class WebCache
    {
        #region Attributes

        private const string SESSION_KEY_PERMANENT_CACHE = "_syvonix_permanent_cache_";
        private const string SESSION_KEY_TEMPORARY_CACHE = "_syvonix_temporary_cache_";
        private const string DIRECTORY_PERMANENT_CACHE = "UserResources\\Cache\\";
        private const string FILE_CACHE_FORMAT = "cache{0}~{1}~1.0.bin";

        #endregion

        public static void SetValue(string Key, object Value)
        {
            SetValue(Key, Value, false);
        }
        /// <summary>
        /// The session is written before the file, so if serialization throws, the session already
        /// holds the new value while the file keeps the old one or is missing.
        /// </summary>
        public static void SetValue(string Key, object Value, bool IsPermanent)
        {
            SaveSessionCache(Key, Value, IsPermanent);
            SaveHDDCache(Key, Value, IsPermanent);
        }

        public static object GetValue(string Key)
        {
            return GetValue(Key, false);
        }
        /// <summary>
        /// A null from the session counts as a miss and sends the read to disk. A value found on
        /// disk is put back into the session so that later reads in the same session skip the file.
        /// </summary>
        public static object GetValue(string Key, bool IsPermanent)
        {
            object _objValue = GetSessionCache(Key, IsPermanent);
            if (_objValue != null)
                return _objValue;

            _objValue = GetHDDCache(Key, IsPermanent);
            if (_objValue == null)
                return null;

            SaveSessionCache(Key, _objValue, IsPermanent);
            return _objValue;
        }

        public static void RemoveValue(string Key)
        {
            RemoveValue(Key, false);
        }
        public static void RemoveValue(string Key, bool IsPermanent)
        {
            RemoveSessionCache(Key, IsPermanent);
            RemoveHDDCache(Key, IsPermanent);
        }

        /// <summary>
        /// Holds one lazily created instance shared by the static methods. The file format is
        /// whatever SerializerBase produces.
        /// </summary>
        private class CacheSerializer : SerializerBase<object>
        {
            #region Attribute

            private static ISerializer<object> m_MySerialize;

            #endregion

            #region Constructors

            private CacheSerializer()
            {
            }

            #endregion

            #region Methods

            private static ISerializer<object> GetInstance()
            {
                if (m_MySerialize == null)
                    m_MySerialize = new CacheSerializer();

                return m_MySerialize;
            }

            public static object GetFromFile(string FileName)
            {
                // A missing file returns null, which GetValue treats as a cache miss rather than
                // an error.
                if (!File.Exists(FileName))
                    return null;

                ISerializer<object> mySerialize = GetInstance();
                return mySerialize.Deserialize(FileName);
            }
            public static void SetToFile(string FileName, object Value)
            {
                ISerializer<object> mySerialize = GetInstance();
                mySerialize.Serialize(Value, FileName);
            }

            #endregion
        }

        #region Session Cache

        /// <summary>
        /// Because each tier has its own hashtable under a fixed session key, the same Key can hold
        /// different values in the temporary and permanent tiers.
        /// </summary>
        private static object GetSessionCache(string Key, bool IsPermanent)
        {
            string _sessionKey = GetSessionKey(IsPermanent);

            Hashtable _hashCache = null;
            if (HttpContext.Current.Session[_sessionKey] != null)
                _hashCache = (Hashtable)HttpContext.Current.Session[_sessionKey];

            if (_hashCache == null)
                return null;
            if (!_hashCache.ContainsKey(Key))
                return null;

            return _hashCache[Key];
        }
        private static void SaveSessionCache(string Key, object Value, bool IsPermanent)
        {
            string _sessionKey = GetSessionKey(IsPermanent);
            
            Hashtable _hashCache = null;
            if (HttpContext.Current.Session[_sessionKey] != null)
                _hashCache = (Hashtable)HttpContext.Current.Session[_sessionKey];

            if (_hashCache == null)
                _hashCache = new Hashtable();

            if (_hashCache.ContainsKey(Key))
                _hashCache[Key] = Value;
            else
                _hashCache.Add(Key, Value);

            // After each change, the hashtable is stored back into the session explicitly by
            // removing and re-adding it under the same key, instead of relying on the in-place
            // change alone.
            HttpContext.Current.Session.Remove(_sessionKey);
            HttpContext.Current.Session.Add(_sessionKey, _hashCache);
        }
        private static void RemoveSessionCache(string Key, bool IsPermanent)
        {
            string _sessionKey = GetSessionKey(IsPermanent);

            // If the tier has no hashtable or no entry for Key, this returns early. RemoveValue
            // still goes on to delete the file.
            if (HttpContext.Current.Session[_sessionKey] == null)
                return;

            Hashtable _hashCache = (Hashtable)HttpContext.Current.Session[_sessionKey];
            if (!_hashCache.ContainsKey(Key))
                return;

            _hashCache.Remove(Key);
            HttpContext.Current.Session.Remove(_sessionKey);
            HttpContext.Current.Session.Add(_sessionKey, _hashCache);
        }

        #endregion
        #region HDD Cache

        private static object GetHDDCache(string Key, bool IsPermanent)
        {
            return CacheSerializer.GetFromFile(GetFilePath(Key, IsPermanent));
        }
        private static void SaveHDDCache(string Key, object Value, bool IsPermanent)
        {
            // Only the permanent directory is created on demand. The temporary directory returned
            // by AppContext is used as it is.
            if (IsPermanent)
                VerifyPermanentCacheDirectory();

            string _filePath = GetFilePath(Key, IsPermanent);
            CacheSerializer.SetToFile(_filePath, Value);
        }
        private static void RemoveHDDCache(string Key, bool IsPermanent)
        {
            if (IsPermanent)
                VerifyPermanentCacheDirectory();

            string _filePath = GetFilePath(Key, IsPermanent);
            if (!File.Exists(_filePath))
            {
                return;
            }

            // A failed delete is ignored, so RemoveValue returns normally while the file may
            // remain and be reloaded by a later GetValue.
            try
            {
                File.Delete(_filePath);
            }
            catch
            {}
        }

        #endregion

        private static string GetSessionKey(bool IsPermanent)
        {
            if (!IsPermanent)
                return SESSION_KEY_TEMPORARY_CACHE;

            return SESSION_KEY_PERMANENT_CACHE;
        }

        private static void VerifyPermanentCacheDirectory()
        {
            AppSettings _appSetting = AppSettings.GetInstance();
            // The configured base path is joined by plain concatenation, so it must end with a
            // separator for the cache directory to land inside it. GetFilePath builds the
            // permanent directory the same way.
            string _directory = _appSetting[AppSettings.eKey.PathSyvonixVista] + DIRECTORY_PERMANENT_CACHE;

            if (!Directory.Exists(_directory))
            {
                Directory.CreateDirectory(_directory);
            }
        }
        private static string GetFilePath(string Key, bool IsPermanent)
        {
            AppSettings _appSetting = AppSettings.GetInstance();
            string _directory = IsPermanent ?
                _appSetting[AppSettings.eKey.PathSyvonixVista] + DIRECTORY_PERMANENT_CACHE : AppContext.GetTempDirectory();

            // With user id 42 and key "menu", the file name is "cache42~menu~1.0.bin" inside the
            // chosen directory. The user id keeps different users' files apart. The key goes into
            // the name unchanged, so it must consist only of characters that are valid in file
            // names.
            return _directory + string.Format(FILE_CACHE_FORMAT, AppContext.GetUserId(), Key);
        }
    }
}
