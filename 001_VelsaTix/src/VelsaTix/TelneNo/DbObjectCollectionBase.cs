/*
 * Builds SQL Server query text for object tables and loads their rows into a keyed list for
 * derived collections. A subclass calls Init to record the table, id column, name column and query
 * source, then calls one Load overload. Each Load hands a template with #...# placeholders to
 * LoadCollection, where FormatSQLQuery swaps the placeholders for bracketed names and each row
 * becomes a DbObjectComposite keyed by its id text. The static GetSQLString builders limit rows to
 * those a user, group or company can see through the ApplyTo column, and the GetSharedSqlString
 * builders add rows listed in AV_Users_Sharing. The checksum methods run a matching query that
 * folds each visible row's id and UpdateDate into one BINARY_CHECKSUM value and return it as a
 * string, or an empty string when nothing could be read.
 */
using System;
using System.Data;
using System.Globalization;
using LorreLio;

using VelsaTix.LorreLio;
using MelveZo;

namespace VelsaTix.TelneNo
{
    /// <summary>
    /// Base class for an object collection.
    /// !!! Use with <code> Init() and Load() methods</code>
    /// </summary>
    public abstract class DbObjectCollectionBase
    {
        /// <summary>
        /// Column alias given to the BINARY_CHECKSUM result in every checksum query below; the
        /// readers fetch the value by this name, so the alias in the SQL text and this constant
        /// must stay equal.
        /// </summary>
        private const string CheckSumFieldName = "checksum";
        #region private fields
        /// <summary>
        /// Query source chosen by Init and used by every instance Load overload and by
        /// LoadCollection; it stays null until Init runs, so calling a Load first ends in a
        /// NullReferenceException. The static methods do not use it and take a fresh default query
        /// from QueryFactory instead.
        /// </summary>
        private Query _mMyQuery;
        #endregion
        #region constructor
        /// <summary>
        /// Connect to the default database
        /// </summary>
        /// <param name="tableName">Object's table name</param>
        /// <param name="fieldId">Object's primary key (Id)</param>
        /// <param name="fieldName">Object's name</param>
        protected void Init(string tableName, string fieldId, string fieldName) { Init(string.Empty, tableName, fieldId, fieldName); }

        /// <summary>
        /// Connect to a specific database
        /// </summary>
        /// <param name="connectionString">connection string to the specific database</param>
        /// <param name="tableName">Object's table name</param>
        /// <param name="fieldId">Object's primary key (Id)</param>
        /// <param name="fieldName">Object's name</param>
        protected void Init(string connectionString, string tableName, string fieldId, string fieldName)
        {
            // The three names are kept so LoadCollection can fill the object placeholders and
            // build each DbObjectComposite; FormatSQLQuery wraps them in square brackets, so they
            // are passed as bare names such as AV_Rights.
            _mStrTableName = tableName;
            _mStrFieldId = fieldId;
            _mStrFieldName = fieldName;
            // Only a value equal to string.Empty selects the factory's default query; any other
            // value, including whitespace or null, is passed on as a specific connection string.
            _mMyQuery = (connectionString == string.Empty) ? QueryFactory.GetQuery() : QueryFactory.GetQuery(connectionString);
            // Starting with an empty list lets Count and GetObjectById work even if no Load
            // succeeds, since LoadCollection only replaces the list once it has a reader.
            List = new HashList();
        }

        #endregion

        #region load Data

        /// <summary>
        /// Load all object's data
        /// </summary>
        protected void Load()
        {
            // No isDeleted filter here, so deleted and live rows alike are loaded, ordered by the
            // name column; the placeholders are resolved later in LoadCollection.
            String sqlQuery = "SELECT * FROM #OBJECT_TABLE_NAME# ORDER BY #OBJECT_FIELD_NAME#;";
            LoadCollection(sqlQuery);
        }


        /// <summary>
        /// Load all object's data correspondind to a user
        /// </summary>
        /// <param name="userId">User's Id</param>
        protected void Load(int userId)
        {
            // Looks up the user's row only to learn its CompanyId and GroupId, which the
            // visibility subquery needs alongside the user id.
            String sqlQuery = "SELECT * FROM [AV_Users] WHERE [UserId]=" + userId;
            IDataReader myReader = _mMyQuery.GetReader(sqlQuery);
            // If no reader can be had or the user id matches no row, the method returns with List
            // untouched, leaving whatever Init or an earlier load put there.
            if (myReader == null)
                return;
            if (!myReader.Read())
            {
                myReader.Close();
                return;
            }
            // Both values are read as text and converted with Converter.ToInt while the reader is
            // still open; the Close below must come after both reads.
            int companyId = Converter.ToInt(myReader["CompanyId"].ToString());
            int groupId = Converter.ToInt(myReader["GroupId"].ToString());

            myReader.Close();
            // Empty extra fields and condition keep the subquery to the plain visibility rule:
            // rows the user owns, rows whose ApplyTo scope matches the user's group or company,
            // and rows that apply to everyone.
            string subQuery = GetSQLSubString(userId, groupId, companyId, string.Empty, string.Empty);
            // GetSQLString already replaces every placeholder it emits, so the second
            // FormatSQLQuery pass inside LoadCollection finds none left and leaves the text as it
            // is.
            sqlQuery = GetSQLString(_mStrTableName, _mStrFieldId, _mStrFieldName, subQuery);
            this.LoadCollection(sqlQuery);

        }


        /// <summary>
        /// Load all object's data regarding whether it is deleted or not
        /// </summary>
        /// <param name="isDeleted">deleted = true, otherwise false</param>
        protected void Load(bool isDeleted)
        {
            // isDeleted false gives WHERE [isDeleted]=0 and true gives WHERE [isDeleted]<>0, so
            // any non-zero flag counts as deleted.
            string strCondition = "=0";
            if (isDeleted)
                strCondition = "<>0";
            String sqlQuery = "SELECT * FROM #OBJECT_TABLE_NAME# WHERE #FIELD_ISDELETED#" + strCondition + " ORDER BY #OBJECT_FIELD_NAME#;";
            LoadCollection(sqlQuery);
        }

        /// <summary>
        /// Load the object collection using a specific sql query 
        /// </summary>
        /// <param name="sqlQuery">Simple Sql Query (fields and table name only, do not use JOIN)</param>
        protected void Load(string sqlQuery)
        {
            // The text may use the placeholders listed in FormatSQLQuery, such as
            // #OBJECT_TABLE_NAME#, since LoadCollection resolves them before running it.
            LoadCollection(sqlQuery);
        }


        #endregion

        #region GetSqlString for referential integrity
        /// <summary>
        /// Get SQL Query including users from their group and company
        /// </summary>
        public static string GetSQLString(string tableName, string fieldId, string fieldName, User myUser)
        {
            // The user's own id is passed, so rows the user owns are included besides the group,
            // company and global ones.
            string subQuery = GetSQLSubString(myUser.Id, myUser.GroupId, myUser.CompanyId, string.Empty, string.Empty);
            return GetSQLString(tableName, fieldId, fieldName, subQuery);

        }

        /// <summary>
        /// Get SQL Query including users from their group and company
        /// </summary>
        public static string GetSQLString(string tableName, string fieldId, string fieldName, User myUser, string additionalFields, string additionalCondition)
        {
            // additionalFields lands at the end of the GROUP BY list and additionalCondition right
            // after the closing parenthesis of the ApplyTo test, so each must read as a valid
            // continuation at that point, such as a leading comma or a leading AND.
            string subQuery = GetSQLSubString(myUser.Id, myUser.GroupId, myUser.CompanyId, additionalFields, additionalCondition);
            return GetSQLString(tableName, fieldId, fieldName, subQuery);
        }

        /// <summary>
        /// Get SQL Query including users from that group and that company
        /// </summary>
        public static string GetSQLString(string tableName, string fieldId, string fieldName, Group myGroup)
        {
            // A user id of 0 drops the owner clause, so only rows applied to this group (ApplyTo
            // 2), its company (ApplyTo 3) or everyone (ApplyTo 4) are selected.
            string subQuery = GetSQLSubString(0, myGroup.Id, myGroup.CompanyId, string.Empty, string.Empty);
            return GetSQLString(tableName, fieldId, fieldName, subQuery);

        }

        /// <summary>
        /// Get SQL Query including users from that group and that company
        /// </summary>
        public static string GetSQLString(string tableName, string fieldId, string fieldName, Group myGroup, string additionalFields, string additionalCondition)
        {
            // Same as the group overload above, with the extra GROUP BY fields and HAVING
            // condition spliced in as described for the user version.
            string subQuery = GetSQLSubString(0, myGroup.Id, myGroup.CompanyId, additionalFields, additionalCondition);
            return GetSQLString(tableName, fieldId, fieldName, subQuery);
        }



        /// <summary>
        /// Wraps the id-only subquery as a derived table named tblEntity and inner-joins it back to
        /// the object table, so full rows come back only for ids the subquery lets through, ordered
        /// by the name column.
        /// </summary>
        private static string GetSQLString(string tableName, string fieldId, string fieldName, string subQuery)
        {
            string sqlQuery =
              "SELECT #OBJECT_TABLE_NAME#.* "
            + "FROM #OBJECT_TABLE_NAME# INNER JOIN " +
            " (" + subQuery + ") AS tblEntity ON #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# = tblEntity.#OBJECT_FIELD_ID# "
            + "ORDER BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_NAME#;";
            return FormatSQLQuery(sqlQuery, tableName, fieldId, fieldName);
        }
        #endregion

        #region GetSqlString for referential integrity AND checksum
        /// <summary>
        /// Runs the checksum query for the context's table and user on the default query source.
        /// Returns an empty string when no query source or reader is available or the query yields
        /// no row, otherwise the single checksum value as text.
        /// </summary>
        public static string GetChecksum(DbObjectContext context)
        {
            string sqlQuery = GetSQLStringCheckSum(context);
            Query myQuery = QueryFactory.GetQuery();
	        if( myQuery == null ) { return ""; }
	    	IDataReader myReader = myQuery.GetReader(sqlQuery);
	    	if( myReader == null ) { return ""; }
	
	    	string checksum = "";
	    	// The query returns one aggregate row, so only the first row is read.
	    	if(myReader.Read())
	    	{
	    		checksum = myReader[CheckSumFieldName].ToString();
	    	}
	    	myReader.Close();
	    	
	        return checksum;
        }

        /// <summary>
        /// Unpacks the context so the checksum is built from the same table, id, name and user that
        /// a list query for that context would use.
        /// </summary>
        private static string GetSQLStringCheckSum(DbObjectContext context)
        {
            return GetSQLStringCheckSum(context.TableName, context.FieldId, context.FieldName, context.User);
        }
        private static string GetSQLStringCheckSum(string tableName, string fieldId, string fieldName, VelsaTix.LorreLio.User user)
        {
            string subQuery = GetSQLSubString(user.Id, user.GroupId, user.CompanyId, string.Empty, string.Empty);
            // FOR XML PATH('') concatenates, in name order, each visible row's id, its UpdateDate
            // rendered by str with width 16 and 10 decimals, and a '~' separator; for ids 12 and
            // 45 the text runs 12, date, ~, 45, date, ~. BINARY_CHECKSUM reduces that text to one
            // integer, so adding, removing or updating a visible row changes its input.
            string sqlQuery = "SELECT BINARY_CHECKSUM((SELECT Concat(#OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID#, str(#OBJECT_TABLE_NAME#.[UpdateDate], 16, 10)) + '~' AS [text()] "
            + " FROM #OBJECT_TABLE_NAME# INNER JOIN " +
            " (" + subQuery + ") AS tblEntity ON #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# = tblEntity.#OBJECT_FIELD_ID# "
            + "ORDER BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_NAME#FOR XML PATH (''))) as [checksum]";
            return FormatSQLQuery(sqlQuery, tableName, fieldId, fieldName);
        }
        #endregion

        #region SQl String private functions
        /// <summary>
        /// Returns the ids of objects visible under the ApplyTo scopes, with the object table
        /// joined to its owner in AV_Users, then to AV_Groups and AV_Companies. The GROUP BY lists
        /// every column the HAVING clause tests, which is what lets HAVING filter on them.
        /// </summary>
        private static string GetSQLSubString(int userId, int groupId, int companyId, string additionalFields, string additionalCondition)
        {

            string userFilter = string.Empty;
            // A zero user id means no owner test, as used by the group overloads; for userId 7 the
            // clause reads ([AV_Users].[UserId]=7) OR, and the trailing OR joins it to the ApplyTo
            // tests.
            if (userId != 0)
                userFilter = "(#USER_TABLE_NAME#.#FIELD_USER_ID#=" + userId + ") OR ";

            // With groupId 3 and companyId 1 a row passes if its owner is the given user, or
            // ApplyTo is 2 and the owner's group is 3, or ApplyTo is 3 and the owner's company is
            // 1, or ApplyTo is 4. In every case the object, owner, group and company must have
            // isDeleted 0 and the owner IsDisabled 0.
            string sqlQuery = "SELECT #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# "
                + "FROM #COMPANY_TABLE_NAME# INNER JOIN (#GROUP_TABLE_NAME# INNER JOIN (#OBJECT_TABLE_NAME# "
                + "INNER JOIN #USER_TABLE_NAME# ON #OBJECT_TABLE_NAME#.#FIELD_USER_ID# = #USER_TABLE_NAME#.#FIELD_USER_ID#) "
                + "ON #GROUP_TABLE_NAME#.#FIELD_GROUP_ID# = #USER_TABLE_NAME#.#FIELD_GROUP_ID#) "
                + "ON #COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID# = #GROUP_TABLE_NAME#.#FIELD_COMPANY_ID# "
                + "GROUP BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID#, #OBJECT_TABLE_NAME#.#FIELD_APPLYTO#, #USER_TABLE_NAME#.#FIELD_USER_ID#, #GROUP_TABLE_NAME#.#FIELD_GROUP_ID#, #COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID#, #OBJECT_TABLE_NAME#.#FIELD_ISDELETED#, #USER_TABLE_NAME#.#FIELD_ISDELETED#, #GROUP_TABLE_NAME#.#FIELD_ISDELETED#, #USER_TABLE_NAME#.IsDisabled, #COMPANY_TABLE_NAME#.#FIELD_ISDELETED# "
                + additionalFields +
                " HAVING (" + userFilter + " "
                + "(#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=2 AND #GROUP_TABLE_NAME#.#FIELD_GROUP_ID#=" + groupId + ") "
                + "OR (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=3 AND #COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID#=" + companyId + ") "
                + "OR (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=4)) " + additionalCondition +
                " AND (#OBJECT_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #USER_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #GROUP_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #USER_TABLE_NAME#.IsDisabled=0 AND #COMPANY_TABLE_NAME#.#FIELD_ISDELETED#=0)";
            return sqlQuery;

        }

        /// <summary>
        /// Plain text replacement of each placeholder by a bracketed name: the three object names
        /// come from the arguments, while the user, group and company tables and their id, ApplyTo
        /// and isDeleted columns are fixed. Matching is case-sensitive, and a placeholder not in
        /// this list stays in the text unchanged.
        /// </summary>
        private static string FormatSQLQuery(string sqlQuery, string tableName, string fieldId, string fieldName)
        {
            string finalQuery = sqlQuery;
            finalQuery = finalQuery.Replace("#OBJECT_TABLE_NAME#", "[" + tableName + "]");
            finalQuery = finalQuery.Replace("#OBJECT_FIELD_ID#", "[" + fieldId + "]");
            finalQuery = finalQuery.Replace("#OBJECT_FIELD_NAME#", "[" + fieldName + "]");
            finalQuery = finalQuery.Replace("#USER_TABLE_NAME#", "[AV_Users]");
            finalQuery = finalQuery.Replace("#GROUP_TABLE_NAME#", "[AV_Groups]");
            finalQuery = finalQuery.Replace("#COMPANY_TABLE_NAME#", "[AV_Companies]");
            finalQuery = finalQuery.Replace("#FIELD_USER_ID#", "[UserId]");
            finalQuery = finalQuery.Replace("#FIELD_GROUP_ID#", "[GroupId]");
            finalQuery = finalQuery.Replace("#FIELD_COMPANY_ID#", "[CompanyId]");
            finalQuery = finalQuery.Replace("#FIELD_APPLYTO#", "[ApplyTo]");
            finalQuery = finalQuery.Replace("#FIELD_ISDELETED#", "[isDeleted]");
            return finalQuery;
        }

        #endregion

        #region Load Collection
        /// <summary>
        /// private method to load data into the respective list 
        /// </summary>
        /// <param name="sqlQuery">String Sql query specific to db (fields from tables) </param>
        private void LoadCollection(String sqlQuery)
        {
            // The schema is fetched before the reader is opened and is handed to every
            // DbObjectComposite built from the rows.
            DataTable mySchema = _mMyQuery.GetSchemaTable(_mStrTableName);
            IDataReader myReader = _mMyQuery.GetReader(FormatSQLQuery(sqlQuery, _mStrTableName, _mStrFieldId, _mStrFieldName));

            // A null reader leaves the previous List in place rather than clearing it.
            if (myReader == null)
                return;
            // A fresh list is made only once rows can be read, so each successful load replaces
            // earlier contents instead of adding to them.
            List = new HashList();
            while (myReader.Read())
            {
                DbObjectComposite myObject = new DbObjectComposite(_mStrTableName, _mStrFieldId, _mStrFieldName, mySchema, myReader);

                // Keys are the id as invariant-culture text, so 42 becomes "42"; GetObjectById
                // builds its lookup key the same way, and the two must stay in step.
                List.Add(myObject.Id.ToString(CultureInfo.InvariantCulture), myObject);
            }
            myReader.Close();
        }

        #endregion
        #region User Shared Object
        /// <summary>
        /// Selects rows the user owns for the given survey, plus rows whose ids AV_Users_Sharing
        /// lists for this object type and survey and shares with everyone (ContactType 4), the
        /// user's company (3), the user's group (2) or the user alone (1). Names are replaced as
        /// given: the template brackets the table name and some id uses, but not fieldName in ORDER
        /// BY.
        /// </summary>
        public static string GetSharedSqlString(string objectType, string tableName, string fieldId, string fieldName,
                                                VelsaTix.LorreLio.User user, int surveyId, bool searchGlobally = false)
        {
            const string sqlTemplate = "SELECT * FROM [##tableName##] " +
                                       "WHERE [##fieldId##] IN (\r\n\t\t                            " +
                                       "SELECT [##fieldId##]\r\n\t\t\t                            " +
                                       "FROM [##tableName##]\r\n\t\t\t                            " +
                                       "WHERE [IsDeleted] = 0 AND UserId = ##userId## " +
                                       "AND (SurveyId = ##surveyId## ##searchGlobally##) \r\n                            " +
                                       ") OR ##fieldId## IN (\r\n\t                            " +
                                       "SELECT ObjectId \r\n\t\t                            " +
                                       "FROM AV_Users_Sharing " +
                                       "WHERE ObjectType = '##objectType##'\r\n\t\t\t                            " +
                                       "AND (SurveyId = ##surveyId## ##searchGlobally##) " +
                                       "\r\n                                        AND IsDeleted = 0\r\n\t\t\t    " +
                                       "        AND ( \r\n\t\t\t\t                            (ContactType = 4)\r\n\t" +
                                       "\t\t\t                            OR \r\n\t\t\t\t                           " +
                                       " (ContactType = 3 AND ContactId = ##companyId##)\r\n\t\t\t\t           " +
                                       "                 OR \r\n\t\t\t\t                            (ContactType " +
                                       "= 2 AND ContactId = ##groupId##)\r\n\t\t\t\t                            " +
                                       "OR \r\n\t\t\t\t                            (ContactType = 1 AND ContactId = ##userId##)\r\n\t\t\t                            )\r\n                            ) AND [##tableName##].[IsDeleted] = 0\r\n" +
                                       "                        ORDER BY ##fieldName##;";
            // searchGlobally widens the survey test to survey 0 as well, so surveyId 5 gives
            // (SurveyId = 5  OR SurveyId = 0); with surveyId 0 the test already matches survey 0,
            // so nothing is added.
            string searchGloballySurveyIdCondition = "";
            if (searchGlobally && surveyId != 0)
                searchGloballySurveyIdCondition = " OR SurveyId = 0";
            string sqlQuery = sqlTemplate.Replace("##tableName##", tableName);
            sqlQuery = sqlQuery.Replace("##fieldId##", fieldId);
            sqlQuery = sqlQuery.Replace("##fieldName##", fieldName);
            // A null object type becomes empty, and single quotes are doubled so the value stays
            // inside its SQL string literal, so a'b becomes a''b.
            sqlQuery = sqlQuery.Replace("##objectType##", (objectType ?? string.Empty).Replace("'", "''"));
            // Numbers are formatted with the invariant culture so the SQL text does not depend on
            // the current thread's culture.
            sqlQuery = sqlQuery.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##surveyId##", surveyId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##searchGlobally##", searchGloballySurveyIdCondition);
            return sqlQuery;
        }

        /// <summary>
        /// Survey-free variant: owned rows are matched on UserId alone with no survey test, while
        /// shared rows must have SurveyId 0.
        /// </summary>
        public static string GetSharedSqlString(string objectType, string tableName, string fieldId,
                                     string fieldName, VelsaTix.LorreLio.User user)
        {
            // Because AND binds tighter than OR, the trailing [IsDeleted] = 0 attaches to the
            // sharing branch; the owned branch checks IsDeleted inside its own subquery.
            const string sqlTemplate = "SELECT * FROM [##tableName##] " +
                                       "WHERE [##fieldId##] IN (\r\n\t\t                            " +
                                       "SELECT [##fieldId##]\r\n\t\t\t                            " +
                                       "FROM [##tableName##]\r\n\t\t\t                            " +
                                       "WHERE [IsDeleted] = 0 AND UserId = ##userId##" +
                                       "\r\n                            " +
                                       ") OR ##fieldId## IN (\r\n\t                            " +
                                       "SELECT ObjectId \r\n\t\t                            " +
                                       "FROM AV_Users_Sharing " +
                                       "WHERE ObjectType = '##objectType##'\r\n\t\t\t                            " +
                                       "AND (SurveyId = 0) " +
                                       "\r\n                                        AND IsDeleted = 0\r\n\t\t\t    " +
                                       "        AND ( \r\n\t\t\t\t                            (ContactType = 4)\r\n\t" +
                                       "\t\t\t                            OR \r\n\t\t\t\t                           " +
                                       " (ContactType = 3 AND ContactId = ##companyId##)\r\n\t\t\t\t           " +
                                       "                 OR \r\n\t\t\t\t                            (ContactType " +
                                       "= 2 AND ContactId = ##groupId##)\r\n\t\t\t\t                            " +
                                       "OR \r\n\t\t\t\t                            (ContactType = 1 AND ContactId = ##userId##)\r\n\t\t\t                            )\r\n                            ) AND [##tableName##].[IsDeleted] = 0\r\n" +
                                       "                        ORDER BY ##fieldName##;";
            string sqlQuery = sqlTemplate.Replace("##tableName##", tableName);
            sqlQuery = sqlQuery.Replace("##fieldId##", fieldId);
            sqlQuery = sqlQuery.Replace("##fieldName##", fieldName);
            sqlQuery = sqlQuery.Replace("##objectType##", (objectType ?? string.Empty).Replace("'", "''"));
            sqlQuery = sqlQuery.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));
            return sqlQuery;
        }

        #endregion
        #region User Shared Object AND Checksum

        /// <summary>
        /// WithoutSurveyField selects the survey-free queries; otherwise the context's survey id
        /// and SearchGlobally flag are passed on.
        /// </summary>
        public static string GetSharedCollectionCheckSum(DbObjectContext context)
        {
            if (context.WithoutSurveyField)
                return GetSharedCollectionCheckSum(context.ObjectType, context.TableName, context.FieldId,
                                                   context.FieldName, context.User);
            return GetSharedCollectionCheckSum(context.ObjectType, context.TableName, context.FieldId,
                                               context.FieldName, context.User, context.SurveyId,
                                               context.SearchGlobally);
        }

        public static string GetSharedCollectionCheckSum(string objectType, string tableName, string fieldId,
                                                 string fieldName, VelsaTix.LorreLio.User user,
                                                 int surveyId, bool searchGlobally = false)
        {
            // Same read pattern as GetChecksum: an empty string when there is no query source, no
            // reader or no row, otherwise the checksum text. This checksum query orders by
            // UpdateDate descending rather than by name.
            string sqlQuery = GetSharedSqlStringChecksum(objectType, tableName, fieldId, user, surveyId, searchGlobally);
            Query myQuery = QueryFactory.GetQuery();
            if (myQuery == null) { return ""; }
            IDataReader myReader = myQuery.GetReader(sqlQuery);
            if (myReader == null) { return ""; }

            string checksum = "";
            if (myReader.Read())
            {
                checksum = myReader[CheckSumFieldName].ToString();
            }
            myReader.Close();

            return checksum;
        }
        /// <summary>
        /// Same row selection as the survey overload of GetSharedSqlString, but each row
        /// contributes its id, its UpdateDate text and '~' to a FOR XML PATH('') concatenation,
        /// newest update first, which BINARY_CHECKSUM turns into one value aliased checksum.
        /// </summary>
        private static string GetSharedSqlStringChecksum(string objectType, string tableName, string fieldId,
                                                VelsaTix.LorreLio.User user, int surveyId, bool searchGlobally = false)
        {
            const string sqlTemplate = "SELECT BINARY_CHECKSUM(\r\n\t            (" +
                                       "SELECT CONCAT(##fieldId## , str(UpdateDate,16,10)) + '~' AS [text()] FROM [##tableName##] " +
                                       "\r\n                    WHERE [##fieldId##] IN (\r\n\t\t                    SELECT " +
                                       "[##fieldId##]\r\n\t\t\t                    FROM [##tableName##]\r\n\t\t\t    " +
                                       "                WHERE [IsDeleted] = 0 AND UserId =  ##userId## AND (SurveyId = " +
                                       "##surveyId## ##searchGlobally## )\r\n    " +
                                       "                ) OR ##fieldId## IN (\r\n\t                    SELECT ObjectId " +
                                       "\r\n\t\t                    FROM AV_Users_Sharing \r\n\t\t               " +
                                       "     WHERE ObjectType = '##objectType##'\r\n\t\t\t        " +
                                       "            AND (SurveyId = ##surveyId## ##searchGlobally## )" +
                                       "\r\n                                AND IsDeleted = 0\r\n\t\t\t  " +
                                       "          AND ( \r\n\t\t\t\t                    (ContactType = 4)\r\n\t" +
                                       "\t\t                    OR \r\n\t\t\t\t                    " +
                                       "(ContactType = 3 AND ContactId = ##companyId##)\r\n\t\t\t\t    " +
                                       "                OR \r\n\t\t\t\t                    (ContactType = 2 AND " +
                                       "ContactId = ##groupId##)\r\n\t\t\t\t                    OR" +
                                       " \r\n\t\t\t\t                    (ContactType = 1 AND ContactId =  ##userId##)" +
                                       "\r\n\t\t\t                    )\r\n                    ) AND [##tableName##].[IsDeleted] = 0" +
                                       "\r\n\t\t            ORDER BY UpdateDate DESC\r\n\t\t            For XML PATH ('')\r\n\t            )) as [checksum];";
            // Same widening as in GetSharedSqlString, so for the same arguments the checksum
            // covers the same set of rows that the list query returns.
            string searchGloballySurveyIdCondition = "";
            if (searchGlobally && surveyId != 0)
                searchGloballySurveyIdCondition = " OR SurveyId = 0";
            string sqlQuery = sqlTemplate.Replace("##tableName##", tableName);
            sqlQuery = sqlQuery.Replace("##fieldId##", fieldId);
            sqlQuery = sqlQuery.Replace("##objectType##", (objectType ?? string.Empty).Replace("'", "''"));
            sqlQuery = sqlQuery.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##surveyId##", surveyId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##searchGlobally##", searchGloballySurveyIdCondition);
            return sqlQuery;
        }

        public static string GetSharedCollectionCheckSum(string objectType, string tableName, string fieldId,
                                                 string fieldName, VelsaTix.LorreLio.User user)
        {
            // No survey id is passed, so the survey-free template below is used.
            string sqlQuery = GetSharedSqlStringChecksum(objectType, tableName, fieldId, user);
            Query myQuery = QueryFactory.GetQuery();
            if (myQuery == null) { return ""; }
            IDataReader myReader = myQuery.GetReader(sqlQuery);
            if (myReader == null) { return ""; }

            string checksum = "";
            if (myReader.Read())
            {
                checksum = myReader[CheckSumFieldName].ToString();
            }
            myReader.Close();

            return checksum;
        }

        private static string GetSharedSqlStringChecksum(string objectType, string tableName, string fieldId,
                                               VelsaTix.LorreLio.User user)
        {
            // Matches the survey-free GetSharedSqlString selection: owned rows with no survey test
            // and shared rows with SurveyId 0, ordered by UpdateDate descending before the
            // checksum is taken.
            const string sqlTemplate = "SELECT BINARY_CHECKSUM(\r\n\t            " +
                                       "(SELECT CONCAT(##fieldId## , str(UpdateDate,16,10)) + '~' AS [text()] FROM [##tableName##] \r\n  " +
                                       "                  WHERE [##fieldId##] IN (\r\n\t\t                    SELECT [##fieldId##]\r\n\t\t\t     " +
                                       "               FROM [##tableName##]\r\n\t\t\t                    WHERE [IsDeleted] = 0 AND UserId =  ##userId## \r\n    " +
                                       "                ) OR ##fieldId## IN (\r\n\t                    SELECT ObjectId \r\n\t\t                    FROM AV_Users_Sharing " +
                                       "\r\n\t\t                    WHERE ObjectType = '##objectType##'\r\n\t\t\t           " +
                                       "         AND SurveyId = 0\r\n                                AND IsDeleted = 0\r\n\t\t\t           " +
                                       "         AND ( \r\n\t\t\t\t                    (ContactType = 4)\r\n\t\t\t\t          " +
                                       "          OR \r\n\t\t\t\t                    (ContactType = 3 AND ContactId = ##companyId##)\r\n\t" +
                                       "\t\t                    OR \r\n\t\t\t\t                    (ContactType = 2 AND ContactId = ##groupId##)" +
                                       "\r\n\t\t\t\t                    OR \r\n\t\t\t\t                    (ContactType = 1 AND ContactId =  ##userId##)" +
                                       "\r\n\t\t\t                    )\r\n                    ) AND [##tableName##].[IsDeleted] = 0\r\n\t\t            " +
                                       "ORDER BY UpdateDate DESC\r\n\t\t            For XML PATH ('')\r\n\t            )) as [checksum];";
            string sqlQuery = sqlTemplate.Replace("##tableName##", tableName);
            sqlQuery = sqlQuery.Replace("##fieldId##", fieldId);
            sqlQuery = sqlQuery.Replace("##objectType##", (objectType ?? string.Empty).Replace("'", "''"));
            sqlQuery = sqlQuery.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
            sqlQuery = sqlQuery.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));
            return sqlQuery;
        }

        #endregion
        #region public properties
        /// <summary>
		/// the list (object) to be accessed from the class that inherit this class
		/// </summary>
		protected HashList List { get; set; }
        #endregion
        #region PUBlic METHODS
		/// <summary>
		/// get one object by its Id
		/// </summary>
        /// <param name="id">Integer used to retrieve the respective object</param>
        public object GetObjectById(int id)
		{
            // The key is built exactly as LoadCollection stores it; an id not in the list returns
            // null rather than throwing.
            if (List.ContainsKey(id.ToString(CultureInfo.InvariantCulture)))
				return List[id.ToString(CultureInfo.InvariantCulture)];
			return null;			
		}

        /// <summary>
		/// get the total number of elements in the list
		/// </summary>
		public int Count { get { return List.Count; } }
        #endregion
        #region Fields members

        // member data
        string _mStrTableName = string.Empty;
        /// <summary>
        /// Set together by Init; they stay empty until Init runs, and LoadCollection and Load(int)
        /// read them.
        /// </summary>
        string _mStrFieldId = string.Empty;
        string _mStrFieldName = string.Empty;

        #endregion

        #region Public Types

        /// <summary>
        /// Values after All follow implicitly, so User is 1 and Deleted is 2.
        /// </summary>
        public enum eLoadingType
        {
            All = 0,
            User,
            Deleted,
        }

        #endregion

    }
}
