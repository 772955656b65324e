/*
 * Builds SQL text for an entity table described by an ITableSchemaEntity and loads the matching
 * rows into a keyed collection of DbObjectComposite objects. Queries are written with #TOKEN# or
 * ##token## placeholders that are swapped for bracketed table and column names just before use.
 * Instance Load overloads choose a query and hand it to LoadCollection, which replaces List with
 * the result. Static helpers return visibility-filtered query strings, and checksums that callers
 * can compare to see whether the visible rows or their update values have changed, without loading
 * the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using HashList = MelveZo.HashList;
using Converter = MelveZo.Converter;
using VelsaTix.Core;
using VelsaTix.User;
using VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.DataAccessLayer
{
    public abstract class DbObjectCollectionBase
    {
        /// <summary>
        /// Supplies the table and column names that FormatSQLQuery puts in place of the
        /// placeholders, and is passed to every loaded DbObjectComposite.
        /// </summary>
        private readonly ITableSchemaEntity _schemaEntity;
        /// <summary>
        /// Taken once in the constructor and reused by every instance load; the static checksum
        /// helpers ask QueryFactory for their own Query instead.
        /// </summary>
        private readonly Query _query;
        private readonly IContext _context;
        /// <summary>
        /// Must match the [checksum] alias in the checksum SQL below, since the readers look the
        /// result up by this name.
        /// </summary>
        private const string CheckSumFieldName = "checksum";

        public enum eLoadingType
        {
            All,
            User,
            Deleted
        }

        /// <summary>
        /// List starts as an empty HashList, so Count and GetObjectById work before any Load call.
        /// </summary>
        protected DbObjectCollectionBase(IContext context, ITableSchemaEntity schemaEntity)
        {
            _context = context;
            _schemaEntity = schemaEntity;
            _query = QueryFactory.GetQuery();
            List = new HashList();
        }

        protected void Load()
        {
            // Loads every row of the entity table, deleted or not, ordered by the schema's name
            // column.
            LoadCollection("SELECT * FROM #OBJECT_TABLE_NAME# ORDER BY #OBJECT_FIELD_NAME#;");
        }

        /// <summary>
        /// Loads the rows visible to one user, read from the Users table by its id; if the user row
        /// is missing, List is left as it was.
        /// </summary>
        protected void Load(int userId)
        {
            string sqlQuerySuplement = "SELECT * FROM [" + Table.Users.TableName + "] WHERE [" + Table.Users.Id + "]=" + userId;
            IDataReader oReader = _query.GetReader(sqlQuerySuplement);
            if (oReader == null) return;
            if (!oReader.Read())
            {
                oReader.Close();
                return;
            }

            // Company and group ids are read before the reader is closed, because the visibility
            // query needs them alongside the user id.
            int iCompanyId = Converter.ToInt(oReader[Table.Users.CompanyId].ToString());
            int iGroupId = Converter.ToInt(oReader[Table.Users.GroupId].ToString());
            oReader.Close();

            string sqlSubQuerry = GetSQLSubString(userId, iGroupId, iCompanyId, string.Empty, string.Empty);
            // GetSQLString already replaces the placeholders, and LoadCollection runs
            // FormatSQLQuery again on the result.
            string sqlQuery = GetSQLString(_schemaEntity, sqlSubQuerry);
            LoadCollection(sqlQuery);
            
        }

        protected void Load(bool isDeleted)
        {
            // isDeleted false keeps rows whose deleted flag is 0; true switches the test to <>0
            // and keeps only flagged rows.
            string sqlOperator = "=0";
            if (isDeleted) sqlOperator = "<>0";
            string sQLQuery = "SELECT * FROM #OBJECT_TABLE_NAME# WHERE #FIELD_ISDELETED#"
                              + sqlOperator + " ORDER BY #OBJECT_FIELD_NAME#;";

            LoadCollection(sQLQuery);
        }

        protected void Load(string sqlQuery)
        {
            LoadCollection(sqlQuery);
        }

        public static string GetSQLString(ITableSchemaEntity schemaEntity, IUser myUser)
        {
            string sqlSubString = GetSQLSubString(myUser.Id, myUser.GroupId, myUser.CompanyId, string.Empty, string.Empty);
            return GetSQLString(schemaEntity, sqlSubString);
        }

        public static string GetSQLString(ITableSchemaEntity schemaEntity, IUser myUser, string additionalFields, string additionalCondition)
        {
            string sqlSubString = GetSQLSubString(myUser.Id, myUser.GroupId, myUser.CompanyId, additionalFields, additionalCondition);
            return GetSQLString(schemaEntity, sqlSubString);
        }

        /// <summary>
        /// Passes 0 as the user id, so GetSQLSubString leaves out the user-match branch and only
        /// the group, company and ApplyTo=4 branches decide visibility.
        /// </summary>
        public static string GetSQLString(ITableSchemaEntity schemaEntity, IGroup myGroup)
        {
            string sqlSubString = GetSQLSubString(0, myGroup.Id, myGroup.CompanyId, string.Empty, string.Empty);
            return GetSQLString(schemaEntity, sqlSubString);
        }

        public static string GetSQLString(ITableSchemaEntity schemaEntity, IGroup myGroup, string additionalFields, string additionalCondition)
        {
            string sqlSubString = GetSQLSubString(0, myGroup.Id, myGroup.CompanyId, additionalFields, additionalCondition);
            return GetSQLString(schemaEntity, sqlSubString);
        }

        /// <summary>
        /// Joins the entity table to the id list from the subquery, so only full rows whose id
        /// passed the visibility test are returned, sorted by name.
        /// </summary>
        private static string GetSQLString(ITableSchemaEntity schemaEntity, string subQuery)
        {
            string sqlQuery = "SELECT #OBJECT_TABLE_NAME#.* FROM #OBJECT_TABLE_NAME# INNER JOIN " +
                 " (" + subQuery + ") AS tblEntity" +
                 " ON #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# = tblEntity.#OBJECT_FIELD_ID#" +
                 " ORDER BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_NAME#;";

            return FormatSQLQuery(sqlQuery, schemaEntity);
        }

        /// <summary>
        /// Returns "" when no Query, no reader or no row is available; otherwise returns the text
        /// form of the [checksum] column.
        /// </summary>
        public static string GetChecksum(ITableSchemaEntity schemaEntity, IContext context)
        {
            string sqlQuery = GetSQLStringCheckSum(schemaEntity, context.User);
            Query oQuery = QueryFactory.GetQuery();
            if (oQuery == null) return "";
            IDataReader oReader = oQuery.GetReader(sqlQuery);
            if (oReader == null) return "";
            string checksum = "";
            if (oReader.Read())
            {
                checksum = oReader[CheckSumFieldName].ToString();
            }
            oReader.Close();
            return checksum;
        }

        /// <summary>
        /// Joins the same visible-row subquery as GetSQLString, concatenates each row's id and
        /// str(UpdatedAt,16,10) followed by '~' into one string with FOR XML PATH(''), and hashes
        /// that string with BINARY_CHECKSUM. Adding or removing a row, or changing its update
        /// value, changes the string.
        /// </summary>
        private static string GetSQLStringCheckSum(ITableSchemaEntity schemaEntity, IUser user)
        {
            string sqlSubString = GetSQLSubString(user.Id, user.GroupId, user.CompanyId, string.Empty, string.Empty);
            string sqlQuery = "SELECT BINARY_CHECKSUM(" +
                              "(SELECT Concat(#OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID#, str(#OBJECT_TABLE_NAME#.[" +
                              schemaEntity.UpdatedAt + "], 16, 10)) + '~' AS [text()] " +
                              " FROM #OBJECT_TABLE_NAME# INNER JOIN " +
                              " (" + sqlSubString + ") AS tblEntity" +
                              " ON #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# = tblEntity.#OBJECT_FIELD_ID#" +
                              " ORDER BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_NAME#" +
                              "FOR XML PATH (''))) as [checksum]";

            return FormatSQLQuery(sqlQuery, schemaEntity);
        }

        /// <summary>
        /// Returns the id list of entity rows visible through their owning user's group and
        /// company, still holding placeholders for FormatSQLQuery. Example: userId 7, groupId 3,
        /// companyId 1 gives HAVING ((user id=7) OR (ApplyTo=2 AND group id=3) OR (ApplyTo=3 AND
        /// company id=1) OR (ApplyTo=4)), then additionalCondition, then AND all deleted flags 0
        /// and IsDisabled=0.
        /// </summary>
        private static string GetSQLSubString(int userId, int groupId, int companyId, string additionalFields, string additionalCondition)
        {
            string strUserCondition = string.Empty;
            // A userId of 0 drops the owner branch entirely instead of matching a user with id 0.
            if (userId != 0)
                strUserCondition = "(#USER_TABLE_NAME#.#FIELD_USER_ID#=" + userId + ") OR ";
            // additionalFields is appended directly after the last GROUP BY column, and
            // additionalCondition sits between the visibility group and the deleted-flag group.
            // When they are non-empty they must begin with a comma and a connective respectively
            // for the SQL to parse. Every column tested in HAVING is listed in GROUP BY.
            string sqlSubQuerry = "SELECT " +
                                  "#OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# " +
                                  "FROM #COMPANY_TABLE_NAME# " +
                                  "INNER JOIN (#GROUP_TABLE_NAME# " +
                                  "INNER JOIN " +
                                  "(#OBJECT_TABLE_NAME# " +
                                  "INNER JOIN " +
                                  "#USER_TABLE_NAME# ON #OBJECT_TABLE_NAME#.#FIELD_USER_ID# = #USER_TABLE_NAME#.#FIELD_USER_ID#) " +
                                  "ON #GROUP_TABLE_NAME#.#FIELD_GROUP_ID# = #USER_TABLE_NAME#.#FIELD_GROUP_ID#) " +
                                  "ON #COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID# = #GROUP_TABLE_NAME#.#FIELD_COMPANY_ID# " +
                                  "GROUP BY " +
                                  "#OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID#, " +
                                  "#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#, " +
                                  "#USER_TABLE_NAME#.#FIELD_USER_ID#, " +
                                  "#GROUP_TABLE_NAME#.#FIELD_GROUP_ID#, " +
                                  "#COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID#, " +
                                  "#OBJECT_TABLE_NAME#.#FIELD_ISDELETED#, " +
                                  "#USER_TABLE_NAME#.#FIELD_ISDELETED#, " +
                                  "#GROUP_TABLE_NAME#.#FIELD_ISDELETED#, " +
                                  "#USER_TABLE_NAME#.IsDisabled, " +
                                  "#COMPANY_TABLE_NAME#.#FIELD_ISDELETED# " +
                                  additionalFields +
                                  " HAVING (" + strUserCondition + " (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=2 AND " +
                                  "#GROUP_TABLE_NAME#.#FIELD_GROUP_ID#=" + groupId + ")" +
                                  " OR (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=3 AND " +
                                  "#COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID#=" + companyId + ") OR " +
                                  "(#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=4)) " +
                                  additionalCondition + " AND (#OBJECT_TABLE_NAME#.#FIELD_ISDELETED#=0 AND " +
                                  "#USER_TABLE_NAME#.#FIELD_ISDELETED#=0 " +
                                  "AND #GROUP_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #USER_TABLE_NAME#.IsDisabled=0 AND " +
                                  "#COMPANY_TABLE_NAME#.#FIELD_ISDELETED#=0)";

            return sqlSubQuerry;
        }

        /// <summary>
        /// Token names do not overlap, so the order of replacements does not matter.
        /// #FIELD_GROUP_ID# and #FIELD_COMPANY_ID# take the Users column names even on the group
        /// and company tables. #FIELD_ISDELETED# takes the entity schema's deleted-column name for
        /// every table.
        /// </summary>
        private static string FormatSQLQuery(string sqlQuery, ITableSchemaEntity schemaEntity)
        {
            string sql = sqlQuery;
            sql = sql.Replace("#OBJECT_TABLE_NAME#", "[" + schemaEntity.TableName + "]");
            sql = sql.Replace("#OBJECT_FIELD_ID#", "[" + schemaEntity.Id + "]");
            sql = sql.Replace("#OBJECT_FIELD_NAME#", "[" + schemaEntity.Name + "]");
            sql = sql.Replace("#USER_TABLE_NAME#", "[" + Table.Users.TableName + "]");
            sql = sql.Replace("#GROUP_TABLE_NAME#", "[" + Table.Groups.TableName + "]");
            sql = sql.Replace("#COMPANY_TABLE_NAME#", "[" + Table.Companies.TableName + "]");
            sql = sql.Replace("#FIELD_USER_ID#", "[" + Table.Users.Id + "]");
            sql = sql.Replace("#FIELD_GROUP_ID#", "[" + Table.Users.GroupId + "]");
            sql = sql.Replace("#FIELD_COMPANY_ID#", "[" + Table.Users.CompanyId + "]");
            sql = sql.Replace("#FIELD_APPLYTO#", "[ApplyTo]");
            sql = sql.Replace("#FIELD_ISDELETED#", "[" + schemaEntity.IsDeleted + "]");
            return sql;
        }

        /// <summary>
        /// If GetReader returns null, the method returns before List is replaced, so the earlier
        /// contents stay.
        /// </summary>
        private void LoadCollection(string sqlQuery)
        {
            IDataReader oReader = _query.GetReader(FormatSQLQuery(sqlQuery, _schemaEntity));
            if (oReader == null) return;

            // A new HashList is built on each successful load, so rows from a previous load never
            // mix with the new result.
            List = new HashList();

            while (oReader.Read())
            {
                DbObjectComposite entity = new DbObjectComposite(_context, _schemaEntity, oReader);
                // Entries are keyed by the invariant-culture text of the entity id, which is the
                // key form GetObjectById looks up.
                List.Add(entity.Id.ToString(CultureInfo.InvariantCulture), entity);
            }
            oReader.Close();
        }

        protected HashList List { get; set; }

        /// <summary>
        /// Returns null when no entry has that id; otherwise returns the stored entity as object.
        /// </summary>
        public object GetObjectById(int id)
        {
            return !List.ContainsKey(id.ToString(CultureInfo.InvariantCulture)) ? null : List[id.ToString(CultureInfo.InvariantCulture)];
        }

        public int Count { get { return List.Count; } }

        /// <summary>
        /// Returns rows the user owns in the given survey, plus rows shared through
        /// AV_Users_Sharing with ContactType 4, or with ContactType 3, 2 or 1 where ContactId
        /// equals the user's company, group or user id. AND binds tighter than OR, so the outer
        /// IsDeleted test applies to the sharing branch, while owned rows are filtered inside their
        /// own subquery.
        /// </summary>
        public static string GetSharedSqlString(ITableSchemaEntity schemaEntity, IUser user, int surveyId, bool searchGlobally = false, string fieldsSelection = "*", string orderByClause = " ORDER BY ##fieldName##")
        {
            // Example: surveyId 12 with searchGlobally true turns both survey tests into (SurveyId
            // = 12 OR SurveyId = 0). With surveyId 0 the extra clause is left out, because it
            // would repeat the first test.
            string withoutSurvey = (searchGlobally && surveyId != 0) ? " OR SurveyId = 0" : "";

            string sql = @"SELECT ##fieldsSelection## FROM [##tableName##] 
                            WHERE [##fieldId##] IN (
		                            SELECT [##fieldId##]
			                            FROM [##tableName##]
			                            WHERE [IsDeleted] = 0 AND UserId = ##userId## AND (SurveyId = ##surveyId## ##searchGlobally##)
                            ) OR ##fieldId## IN (
	                            SELECT ObjectId 
		                            FROM AV_Users_Sharing 
		                            WHERE ObjectType = '##objectType##'
			                            AND (SurveyId = ##surveyId## ##searchGlobally##)
                                        AND IsDeleted = 0
			                            AND ( 
				                            (ContactType = 4)
				                            OR 
				                            (ContactType = 3 AND ContactId = ##companyId##)
				                            OR 
				                            (ContactType = 2 AND ContactId = ##groupId##)
				                            OR 
				                            (ContactType = 1 AND ContactId = ##userId##)
			                            )
                            ) AND [##tableName##].[IsDeleted] = 0";

            // Appended before the replacements, so the ##fieldName## in the default ORDER BY is
            // filled in too; a caller-supplied clause can use the same placeholders.
            sql += orderByClause;

            sql = sql.Replace("##tableName##", schemaEntity.TableName);
            // fieldsSelection is substituted before the other tokens, so any ##fieldId## or
            // ##userId## placeholders it contains are expanded as well.
            sql = sql.Replace("##fieldsSelection##", fieldsSelection);
            sql = sql.Replace("##fieldId##",schemaEntity.Id);
            sql = sql.Replace("##fieldName##",schemaEntity.Name);
            sql = sql.Replace("##objectType##",schemaEntity.InternalEntityName);
            sql = sql.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##surveyId##", surveyId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##searchGlobally##", withoutSurvey);

            return sql;
        }

        /// <summary>
        /// Same visibility rules as the survey overload, except that owned rows are not filtered by
        /// survey at all and shared rows count only when their SurveyId is 0. The ORDER BY is fixed
        /// on the name column.
        /// </summary>
        public static string GetSharedSqlString(ITableSchemaEntity schemaEntity, IUser user)
        {
            string sql = @"SELECT * FROM [##tableName##] 
                            WHERE [##fieldId##] IN (
		                            SELECT [##fieldId##]
			                            FROM [##tableName##]
			                            WHERE [IsDeleted] = 0 AND UserId = ##userId##
                            ) OR ##fieldId## IN (
	                            SELECT ObjectId 
		                            FROM AV_Users_Sharing 
		                            WHERE ObjectType = '##objectType##'
			                            AND (SurveyId = 0)
                                        AND IsDeleted = 0
			                            AND ( 
				                            (ContactType = 4)
				                            OR 
				                            (ContactType = 3 AND ContactId = ##companyId##)
				                            OR 
				                            (ContactType = 2 AND ContactId = ##groupId##)
				                            OR 
				                            (ContactType = 1 AND ContactId = ##userId##)
			                            )
                            ) AND [##tableName##].[IsDeleted] = 0
                        ORDER BY ##fieldName##";

            sql = sql.Replace("##tableName##", schemaEntity.TableName);
            sql = sql.Replace("##fieldId##", schemaEntity.Id);
            sql = sql.Replace("##fieldName##", schemaEntity.Name);
            sql = sql.Replace("##objectType##", schemaEntity.InternalEntityName);
            sql = sql.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));

            return sql;
        }

        /// <summary>
        /// withoutSurvey true uses the user-only overload and ignores searchGlobally and
        /// context.Survey; otherwise context.Survey.Id selects the survey.
        /// </summary>
        public static string GetSharedCollectionCheckSum(ITableSchemaEntity schemaEntity, IContext context, bool withoutSurvey = false, bool searchGlobally = false)
        {
            if (withoutSurvey)
            {
                return GetSharedCollectionCheckSum(schemaEntity, context.User);
            }
            else
                return GetSharedCollectionCheckSum(schemaEntity, context.User, context.Survey.Id, searchGlobally);
        }

        /// <summary>
        /// Returns "" on a missing Query, reader or row, matching GetChecksum, so callers can
        /// compare results as plain strings.
        /// </summary>
        public static string GetSharedCollectionCheckSum(ITableSchemaEntity schemaEntity, IUser user, int surveyId, bool searchGlobally = false)
        {
            string sqlQuery = GetSharedSqlStringChecksum(schemaEntity, user, surveyId, searchGlobally);
            Query oQuery = QueryFactory.GetQuery();
            if (oQuery == null) return "";
            IDataReader oReader = oQuery.GetReader(sqlQuery);
            if (oReader == null) return "";
            string checksum = "";
            if (oReader.Read())
            {
                checksum = oReader[CheckSumFieldName].ToString();
            }
            oReader.Close();
            return checksum;
        }

        /// <summary>
        /// Hashes the rows chosen by GetSharedSqlString's survey form, using id plus
        /// str(UpdateDate,16,10) per row in UpdateDate descending order. The column named
        /// UpdateDate is read directly rather than through the schema.
        /// </summary>
        private static string GetSharedSqlStringChecksum(ITableSchemaEntity schemaEntity, IUser user, int surveyId, bool searchGlobally = false)
        {
            string withoutSurvey = (searchGlobally && surveyId != 0) ? " OR SurveyId = 0" : "";

            string sql = @"SELECT BINARY_CHECKSUM(
	            (SELECT CONCAT(##fieldId## , str(UpdateDate,16,10)) + '~' AS [text()] FROM [##tableName##] 
                    WHERE [##fieldId##] IN (
		                    SELECT [##fieldId##]
			                    FROM [##tableName##]
			                    WHERE [IsDeleted] = 0 AND UserId =  ##userId## AND (SurveyId = ##surveyId## ##searchGlobally## )
                    ) OR ##fieldId## IN (
	                    SELECT ObjectId 
		                    FROM AV_Users_Sharing 
		                    WHERE ObjectType = '##objectType##'
			                    AND (SurveyId = ##surveyId## ##searchGlobally## )
                                AND IsDeleted = 0
			                    AND ( 
				                    (ContactType = 4)
				                    OR 
				                    (ContactType = 3 AND ContactId = ##companyId##)
				                    OR 
				                    (ContactType = 2 AND ContactId = ##groupId##)
				                    OR 
				                    (ContactType = 1 AND ContactId =  ##userId##)
			                    )
                    ) AND [##tableName##].[IsDeleted] = 0
		            ORDER BY UpdateDate DESC
		            For XML PATH ('')
	            )) as [checksum];";

            sql = sql.Replace("##tableName##", schemaEntity.TableName);
            sql = sql.Replace("##fieldId##", schemaEntity.Id);
            sql = sql.Replace("##objectType##", schemaEntity.InternalEntityName);
            sql = sql.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##surveyId##", surveyId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##searchGlobally##", withoutSurvey);

            return sql;
        }

        /// <summary>
        /// Checksum form of the two-argument GetSharedSqlString: owned rows from any survey plus
        /// shared rows with SurveyId 0.
        /// </summary>
        public static string GetSharedCollectionCheckSum(ITableSchemaEntity schemaEntity, IUser user)
        {
            string sqlQuery = GetSharedSqlStringChecksum(schemaEntity, user);
            Query oQuery = QueryFactory.GetQuery();
            if (oQuery == null) return "";
            IDataReader oReader = oQuery.GetReader(sqlQuery);
            if (oReader == null) return "";
            string checksum = "";
            if (oReader.Read())
            {
                checksum = oReader[CheckSumFieldName].ToString();
            }
            oReader.Close();
            return checksum;
        }

        /// <summary>
        /// Uses the same row filter as the two-argument GetSharedSqlString and the same hashed text
        /// as GetSharedSqlStringChecksum. No survey placeholders remain to fill.
        /// </summary>
        private static string GetSharedSqlStringChecksum(ITableSchemaEntity schemaEntity, IUser user)
        {
           
            string sql = @"SELECT BINARY_CHECKSUM(
	            (SELECT CONCAT(##fieldId## , str(UpdateDate,16,10)) + '~' AS [text()] FROM [##tableName##] 
                    WHERE [##fieldId##] IN (
		                    SELECT [##fieldId##]
			                    FROM [##tableName##]
			                    WHERE [IsDeleted] = 0 AND UserId =  ##userId##
                    ) OR ##fieldId## IN (
	                    SELECT ObjectId 
		                    FROM AV_Users_Sharing 
		                    WHERE ObjectType = '##objectType##'
			                    AND SurveyId = 0
                                AND IsDeleted = 0
			                    AND ( 
				                    (ContactType = 4)
				                    OR 
				                    (ContactType = 3 AND ContactId = ##companyId##)
				                    OR 
				                    (ContactType = 2 AND ContactId = ##groupId##)
				                    OR 
				                    (ContactType = 1 AND ContactId =  ##userId##)
			                    )
                    ) AND [##tableName##].[IsDeleted] = 0
		            ORDER BY UpdateDate DESC
		            For XML PATH ('')
	            )) as [checksum];";

            sql = sql.Replace("##tableName##", schemaEntity.TableName);
            sql = sql.Replace("##fieldId##", schemaEntity.Id);
            sql = sql.Replace("##objectType##", schemaEntity.InternalEntityName);
            sql = sql.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sql = sql.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));

            return sql;
        }
    }
}
