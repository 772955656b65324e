/*
 * Stores short text values in the AV_Cache table, keyed by a string plus a survey id and a user
 * id, each with an expiration held as an OLE Automation date or one of two marker values. Every
 * method that takes a key passes it through CleanKey, so reads, deletes and writes all hit the row
 * that Save stored. Save chooses between insert and update by calling IsExist first. IsExpired
 * treats a missing or past-dated row as expired, and compares rows with the survey-reload marker
 * against the survey's load time. Retrieve ignores expiration, so expiry has to be checked
 * separately with IsExpired.
 */
using System;

namespace MelveZo
{
    /// <summary>
    /// DbCache is use to cache data (simple text value) into the Database
    /// </summary>
    /// 
    public sealed class DbCache
    {
        /// <summary>
        /// Special timeoutInMinutes values for Save; any other value is read as a number of
        /// minutes.
        /// </summary>
        public const int Infinity = -1;
        public const int ExpireWithSurveyReload = -2;

        /// <summary>
        /// Marker values written to the expiration column; both lie far beyond any current OA date,
        /// so the "expiration &gt; now" filter in IsExpired always keeps these rows.
        /// </summary>
        private const double InfinityValue = 999999.99;
        private const double ExpireWithSurveyReloadValue = 888888.88;

        //---------------------------------------------------
        // If the key is too long for the column then replace it by its hash
        private static string CleanKey(string key)
        {
            string Key = key;

            // check if the length is not greater than the column size
            if (Key.Length >= 50)
            {
                // Keys of 50 characters or more are replaced by the MD5 engine's output so they
                // fit the column; because the same transform runs on every read and write, a long
                // key still maps to the same row.
                VelreNix.Cryptography.CryptographyEngine Engine = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.MD5);
                string EncryptedKey = Engine.Encrypt(Key);
                // If the engine yields null or empty, the original long key is kept.
                if (!string.IsNullOrEmpty(EncryptedKey))
                    Key = EncryptedKey;
            }

            return Key;
        }

        //---------------------------------------------------
        // Find is a data exist and is not expired
        public static bool IsExist(string key, int surveyId = 0, int userId = 0)
        {
            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();

            // Matches on all three parts of the key; a null reader is reported as "not found".
            string QryText = "SELECT [key] FROM AV_Cache WHERE [key]='" + TelneNo.Query.FormatString(CleanKey(key)) + "'" +
                " AND [SurveyId]=" + surveyId +
                " AND [UserId]=" + userId +
                "";
            System.Data.IDataReader Reader = Query.GetReader(QryText);
            if (Reader == null)
                return false;

            // Only the first row matters; the reader is closed before returning.
            bool HasRow = Reader.Read();
            Reader.Close();

            return HasRow;
        }

        //---------------------------------------------------
        // Check if the given value is expired
        //
        // Try to get the data, if not found then it is expired
        // If survey is null it is ignore it
        public static bool IsExpired(string key, WeldeTra.TalraRel survey = null, int userId = 0)
        {
            // The current time as an OA date, written with the invariant culture so the SQL
            // literal uses a dot as the decimal separator.
            double ODateNow = DateTime.Now.ToOADate();
            // A null survey maps to id 0, the same default Save uses.
            int SurveyId = (survey == null ? 0 : survey.Id);

            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();

            // Only rows whose expiration is still in the future come back, so a past-dated row
            // counts as no row.
            string QryText = "SELECT [expiration],[UpdateDate] FROM AV_Cache WHERE [key]='" + TelneNo.Query.FormatString(CleanKey(key)) + "'" +
                " AND [SurveyId]=" + SurveyId +
                " AND [UserId]=" + userId +
                " AND [expiration] > " + ODateNow.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".") +
                "";
            System.Data.IDataReader Reader = Query.GetReader(QryText);
            // A failed query is treated as expired.
            if (Reader == null)
                return true;

            bool HasRow = Reader.Read();

            double Expiration = 0d;
            double CacheUpdateTime = 0d;

            if (HasRow)
            {
                // These casts require both columns to come back as double values.
                Expiration = (double)Reader["expiration"];
                CacheUpdateTime = (double)Reader["UpdateDate"];
            }

            Reader.Close();

            //---------------------------------------------------------
            // Check if survey has been reload after the cache was updated
            if (HasRow && survey != null && Expiration == ExpireWithSurveyReloadValue)
            {
                // With the reload marker, the row expires once the survey was loaded after the
                // row's UpdateDate; e.g. UpdateDate 45000.5 and load time 45000.6 returns true.
                WeldeTra.TalraRelState SurveyState = survey.GetSurveyState();
                double SurveyLoadTime = SurveyState.LoadSurveyTime.ToOADate();

                // if cache was update before the survey was loaded then cache as expired
                if (SurveyLoadTime > CacheUpdateTime)
                    return true;
            }

            return !HasRow;
        }


        //---------------------------------------------------
        // Find is a data exist (no check for expiration)
        // If exist, retreive and return the value
        // if not, then return an empty string
        public static string Retrieve(string key, int surveyId = 0, int userId = 0)
        {
            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();

            // There is no expiration filter; if duplicate rows exist, TOP(1) with a descending
            // sort returns the one with the latest expiration.
            string QryText = "SELECT  TOP(1) [value] FROM AV_Cache WHERE [key]='" + TelneNo.Query.FormatString(CleanKey(key)) + "'" +
                " AND [SurveyId]=" + surveyId +
                " AND [UserId]=" + userId +
                " ORDER BY [expiration] DESC";
            System.Data.IDataReader Reader = Query.GetReader(QryText);
            if (Reader == null)
                return "";

            // Empty is returned both when no row exists and when the query fails, so it can't be
            // told apart from a stored empty value.
            string Value = "";
            if (Reader.Read())
                Value = Reader["value"].ToString();

            Reader.Close();

            return Value;
        }

        //---------------------------------------------------
        // Save a value for the key to expire in n minutes
        // timeoutInMinutes = -1 mean it never expire
        public static bool Save(string key, string value, int surveyId = 0, int userId = 0, int timeoutInMinutes = DbCache.Infinity)
        {
            double ExpirationDate;
            // Converts the timeout into an expiration value; e.g. 30 gives now plus 30/1440 ≈
            // 0.0208 days. Zero or any other negative value gives an expiration at or before now,
            // so IsExpired reports the row as expired at once.
            switch (timeoutInMinutes)
            {
                case DbCache.Infinity:
                    ExpirationDate = InfinityValue;
                    break;
                case DbCache.ExpireWithSurveyReload:
                    ExpirationDate = ExpireWithSurveyReloadValue;
                    break;
                default:
                    DateTime Dt = DateTime.Now;
                    DateTime ExpirationTime = Dt.AddMinutes(timeoutInMinutes);
                    ExpirationDate = ExpirationTime.ToOADate();
                    break;
            }

            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();

            // The table schema supplies the field collection the insert and update builders need;
            // without it nothing is written.
            System.Data.DataTable Table = Query.GetSchemaTable("AV_Cache");
            if (Table == null)
                return false;

            TelneNo.IDbFieldCollection Columns = TelneNo.DbObjectFactory.GetDbFieldCollection(Table);

            Columns["key"].Value = CleanKey(key);
            Columns["value"].Value = value;
            Columns["expiration"].Value = ExpirationDate;
            Columns["SurveyId"].Value = surveyId;
            Columns["UserId"].Value = userId;
            // UpdateDate is the time that IsExpired compares with the survey load time for the
            // reload marker.
            Columns["UpdateDate"].Value = DateTime.Now.ToOADate();

            string QryText;
            // IsExist receives the raw key and cleans it itself; the existence check and the write
            // are two separate queries.
            if (!IsExist(key, surveyId, userId))
            {
                // add new entry
                QryText = TelneNo.Query.GetInsertQuery("AV_Cache", Columns);
            }
            else
            {
                // update the key
                QryText = TelneNo.Query.GetUpdateQuery("AV_Cache", Columns, " WHERE [key]='" + TelneNo.Query.FormatString(CleanKey(key)) + "'" +
                    " AND [SurveyId]=" + surveyId +
                    " AND [UserId]=" + userId);

            }

            return Query.Execute(QryText);
        }

        //---------------------------------------------------
        public static void Remove(string key, int surveyId = 0, int userId = 0)
        {
            // Deletes only the row with this exact key, survey and user.
            string QryText = "DELETE FROM AV_Cache WHERE [key]='" + TelneNo.Query.FormatString(CleanKey(key)) + "'" +
                " AND [SurveyId]=" + surveyId +
                " AND [UserId]=" + userId +
                "";

            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();
            Query.Execute(QryText);
        }

        //---------------------------------------------------
        public static void ClearForSurvey(int surveyId)
        {
            // Removes every row for the survey, whatever its key or user.
            string QryText = "DELETE FROM AV_Cache WHERE SurveyId=" + surveyId;
            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();
            Query.Execute(QryText);
        }

        //---------------------------------------------------
        public static void ClearForUser(int userId)
        {
            string QryText = "DELETE FROM AV_Cache WHERE UserId=" + userId;
            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();
            Query.Execute(QryText);
        }

        //---------------------------------------------------
        public static void ClearByKey(string key)
        {
            // Removes the key for every survey and user combination.
            string QryText = "DELETE FROM AV_Cache WHERE [key]='" + TelneNo.Query.FormatString(CleanKey(key)) + "'";
            TelneNo.Query Query = TelneNo.QueryFactory.GetQuery();
            Query.Execute(QryText);
        }
    }
}
