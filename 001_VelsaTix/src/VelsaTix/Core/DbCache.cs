/*
 * Stores string values in a database cache table, keyed by a text key plus a survey id and a user
 * id, with 0 used when a value is not scoped to either. Save turns the timeout into an expiration
 * as an OLE Automation date or one of two marker values, stores the value as UTF-8 bytes in
 * Base64, and inserts or updates according to IsExist. IsExpired and Retrieve read rows back under
 * the same key cleaning, and the remaining methods delete by key, survey, user or all three. Each
 * method gets its own Query from QueryFactory.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using VelsaTix.DataAccessLayer;
using VelsaTix.Security.Cryptography;
using VelsaTix.Survey;
using Schemas = VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.Core
{
    public sealed class DbCache
    {
        /// <summary>
        /// Passed as timeoutInMinutes to Save, where each is mapped to its stored marker value
        /// instead of a real date.
        /// </summary>
        public const int Infinity = -1;
        public const int ExpireWithSurveyReload = -2;
        /// <summary>
        /// As OA dates both markers lie centuries ahead, so the IsExpired date filter always keeps
        /// such rows.
        /// </summary>
        private const double InfinityValue = 999999.99;
        private const double ExpireWithSurveyReloadValue = 888888.88;

        /// <summary>
        /// Keys of 50 characters or more are replaced by the MD5 engine's output; shorter keys, and
        /// keys for which the engine returns empty, pass through unchanged. Every lookup and write
        /// calls this, so stored and queried keys match.
        /// </summary>
        private static string CleanKey(string key)
        {
            string cleanKey = key;

            if (cleanKey.Length >= 50)
            {
                CryptographyEngine engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Md5);

                string encryptedKey = engine.Encrypt(cleanKey);

                if (!string.IsNullOrEmpty(encryptedKey))
                {
                    cleanKey = encryptedKey;
                }
            }

            return cleanKey;
        }

        public static bool IsExist(string key, int surveyId = 0, int userId = 0)
        {
            Query query = QueryFactory.GetQuery();

            string sql = "SELECT [" + Schemas.Table.Cache.Key + "] FROM " + Schemas.Table.Cache.TableName +
                         " WHERE [" + Schemas.Table.Cache.Key + "]='" + Query.FormatString(CleanKey(key)) + "'" +
                         " AND [" + Schemas.Table.Cache.SurveyId + "]=" + surveyId +
                         " AND [" + Schemas.Table.Cache.CreatedBy + "]=" + userId;

            // A null reader is treated as not found.
            IDataReader reader = query.GetReader(sql);
            if (reader == null)
                return false;

            bool found = reader.Read();
            reader.Close();

            return found;
        }

        public static bool IsExpired(IContext context, string key, bool useSurvey = false, bool useUser = false)
        {
            double now = DateTime.Now.ToOADate();
            int surveyId = (useSurvey && context.Survey != null) ? context.Survey.Id : 0;
            int userId = (useUser && context.User != null) ? context.User.Id : 0;

            Query query = QueryFactory.GetQuery();

            string sql = "SELECT [" + Schemas.Table.Cache.Expiration + "],[" + Schemas.Table.Cache.UpdatedAt + "] FROM " + Schemas.Table.Cache.TableName +
                         " WHERE [" + Schemas.Table.Cache.Key + "]='" + Query.FormatString(CleanKey(key)) + "'" +
                         " AND [" + Schemas.Table.Cache.SurveyId + "]=" + surveyId +
                         " AND [" + Schemas.Table.Cache.CreatedBy + "]=" + userId +
                         " AND [" + Schemas.Table.Cache.Expiration + "] > " + now.ToString(CultureInfo.InvariantCulture).Replace(",", ".");

            IDataReader reader = query.GetReader(sql);
            // With no reader the entry is reported as expired, so callers rebuild it.
            if (reader == null)
                return true;

            bool found = reader.Read();

            double expiration = 0;
            double updatedAt = 0;
            if (found)
            {
                expiration = (double)reader[Schemas.Table.Cache.Expiration];
                updatedAt = (double)reader[Schemas.Table.Cache.UpdatedAt];
            }
            reader.Close();

            // For the survey-reload marker the row also counts as expired when the survey was
            // loaded after the row's UpdatedAt. Example: UpdatedAt 45000.2 and LoadSurveyTime
            // 45000.3 gives expired.
            if (found && context != null && context.Survey != null && expiration == ExpireWithSurveyReloadValue)
            {
                TalraRelState surveyState = SurveyFactory.GetSurveyState(context);
                double compareWith = surveyState.LoadSurveyTime.ToOADate();

                if (compareWith > updatedAt)
                {
                    return true;
                }
            }

            return !found;
        }

        public static string Retrieve(string key, int surveyId = 0, int userId = 0)
        {
            Query query = QueryFactory.GetQuery();

            // When several rows match, the one with the highest expiration wins, so marker rows
            // rank above dated ones.
            string sql = "SELECT  TOP(1) [" + Schemas.Table.Cache.Value + "] FROM " + Schemas.Table.Cache.TableName +
                         " WHERE [" + Schemas.Table.Cache.Key + "]='" + Query.FormatString(CleanKey(key)) + "'" +
                         " AND [" + Schemas.Table.Cache.SurveyId + "]=" + surveyId +
                         " AND [" + Schemas.Table.Cache.CreatedBy + "]=" + userId + " ORDER BY [" + Schemas.Table.Cache.Expiration + "] DESC";

            IDataReader reader = query.GetReader(sql);
            if (reader == null)
                return "";

            string value = "";
            if (reader.Read())
            {
                value = reader[Schemas.Table.Cache.Value].ToString();
            }
            reader.Close();

            // When no row is read, the empty string decodes to an empty string.
            value = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value));

            return value;
        }

        public static bool Save(string key, string value, int surveyId = 0, int userId = 0, int timeoutInMinutes = Infinity)
        {
            // Example: a timeout of 30 at OA date 45000.0 stores 45000.0 plus 30/1440, about
            // 45000.0208.
            double expiration;
            switch (timeoutInMinutes)
            {
                case Infinity:
                    expiration = InfinityValue;
                    break;
                case ExpireWithSurveyReload:
                    expiration = ExpireWithSurveyReloadValue;
                    break;
                default:
                    expiration = DateTime.Now.AddMinutes(timeoutInMinutes).ToOADate();
                    break;
            }

            Query query = QueryFactory.GetQuery();
            Hashtable schemaTable = query.GetSchemaTable(Schemas.Table.Cache.TableName);

            // Without a schema for the cache table nothing is written and false is returned.
            if (schemaTable == null)
                return false;

            IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(schemaTable);
            fields[Schemas.Table.Cache.Key].Value = CleanKey(key);
            fields[Schemas.Table.Cache.Value].Value = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
            fields[Schemas.Table.Cache.Expiration].Value = expiration;
            fields[Schemas.Table.Cache.SurveyId].Value = surveyId;
            fields[Schemas.Table.Cache.CreatedBy].Value = userId;
            fields[Schemas.Table.Cache.UpdatedAt].Value = DateTime.Now.ToOADate();

            // A separate existence query on the same key, survey and user picks insert or update,
            // and the update's WHERE clause limits it to that same scope.
            string sql = !IsExist(key, surveyId, userId) ? Query.GetInsertQuery(Schemas.Table.Cache.TableName, fields) :
                                                   Query.GetUpdateQuery(Schemas.Table.Cache.TableName, fields, " WHERE [" + Schemas.Table.Cache.Key + "]='" + Query.FormatString(CleanKey(key)) + "'"
                                                                                                         + " AND [" + Schemas.Table.Cache.SurveyId + "]=" + surveyId
                                                                                                         + " AND [" + Schemas.Table.Cache.CreatedBy + "]=" + userId);

            return query.Execute(sql);
        }

        public static void Remove(string key, int surveyId = 0, int userId = 0)
        {
            string sql = "DELETE FROM " + Schemas.Table.Cache.TableName +
                         " WHERE [" + Schemas.Table.Cache.Key + "]='" + Query.FormatString(CleanKey(key)) + "'" +
                         " AND [" + Schemas.Table.Cache.SurveyId + "]=" + surveyId +
                         " AND [" + Schemas.Table.Cache.CreatedBy + "]=" + userId;

            Query query = QueryFactory.GetQuery();
            query.Execute(sql);
        }

        /// <summary>
        /// Deletes every row for the survey regardless of key or user.
        /// </summary>
        public static void ClearForSurvey(int surveyId)
        {
            string sql = "DELETE FROM " + Schemas.Table.Cache.TableName +
                         " WHERE " + Schemas.Table.Cache.SurveyId + "=" + surveyId;

            Query query = QueryFactory.GetQuery();
            query.Execute(sql);
        }

        /// <summary>
        /// Deletes every row created by the user, across all keys and surveys.
        /// </summary>
        public static void ClearForUser(int userId)
        {
            string sql = "DELETE FROM " + Schemas.Table.Cache.TableName +
                         " WHERE " + Schemas.Table.Cache.CreatedBy + "=" + userId;

            Query query = QueryFactory.GetQuery();
            query.Execute(sql);
        }

        /// <summary>
        /// Deletes the key in every survey and user scope.
        /// </summary>
        public static void ClearByKey(string key)
        {
            string sql = "DELETE FROM " + Schemas.Table.Cache.TableName +
                         " WHERE [" + Schemas.Table.Cache.Key + "]='" + Query.FormatString(CleanKey(key)) + "'";

            Query query = QueryFactory.GetQuery();
            query.Execute(sql);
        }
    }
}
