using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using MelveZo;
using LorreLio;

namespace TelneNo
{
	/// <summary> 
	/// Defines a collection of DbObject
	/// </summary>
	public abstract class DbObjectCollectionBase
	{
		#region enumerations
		public enum eLoadingType : int
		{
			/// <summary>
			/// Loading modes for a collection.
			/// </summary>
			All			= 0,
			User		= 1,
			Deleted		= 2
		};
		#endregion

		#region fields
		private Query			m_MyQuery;
		private HashList		m_Collection;
		private Exception		m_oException = null;
		#endregion

		#region properties
		private String			m_strTableName			= String.Empty;
		private String			m_strFieldId			= String.Empty;
		private String			m_strFieldName			= String.Empty;
		#endregion



		#region Constructors
		/// <summary>
		/// Defines a standard constructor
		/// Initializes the collection parameters
		/// </summary>
		protected void Init(String TableName, String FieldId, String FieldName)
		{
			// An empty connection string selects the default query connection.
			Init(String.Empty, TableName, FieldId, FieldName);
		}
		/// <summary>
		/// Defines a standard constructor
		/// Initializes the collection parameters
		/// </summary>
		protected void Init(String ConnectionString, String TableName, String FieldId, String FieldName)
		{
			this.m_strTableName		= TableName;
			this.m_strFieldId		= FieldId;
			this.m_strFieldName		= FieldName;
			if(ConnectionString == String.Empty) this.m_MyQuery	= QueryFactory.GetQuery();
			else this.m_MyQuery	= QueryFactory.GetQuery(ConnectionString);
			this.m_Collection		= new HashList();
		}




		/// <summary>
		/// Defines a standard constructor
		/// Load all the objects is the collection
		/// </summary>
		protected void Load()
		{
			String SQLQuery		= @"SELECT * FROM #OBJECT_TABLE_NAME# ORDER BY #OBJECT_FIELD_NAME#;";
			this.LoadCollection(SQLQuery);
		}
		/// <summary>
		/// Defines a standard constructor
		/// Load objects which are related to user
		/// </summary>
		protected void Load(Int32 UserId)
		{
			// The user's group and company are looked up first because the permission subquery
			// needs all three ids.
			String SubQuery		= "SELECT * FROM [AV_Users] WHERE [UserId]=" + UserId;
			IDataReader Reader	= this.m_MyQuery.GetReader(SubQuery);
			if (Reader == null)
			{
				// A null reader means the query failed; the query's own error is kept and the
				// collection stays as it was.
				this.m_oException = this.m_MyQuery.LastException;
				return;
			}
			if (Reader.Read() == false)
			{
				// An unknown user leaves the collection empty and records an error.
				Reader.Close();
				this.m_oException	= new Exception("Cannot find the information about the user [" + UserId + "]");
				return;
			}
			Int32 CompanyId		= Converter.ToInt(Reader["CompanyId"].ToString());
			Int32 GroupId		= Converter.ToInt(Reader["GroupId"].ToString());
			Reader.Close();

			SubQuery			= DbObjectCollectionBase.GetSQLSubString(this.m_strTableName, this.m_strFieldId, UserId, GroupId, CompanyId, String.Empty, String.Empty);
			String SQLQuery		= DbObjectCollectionBase.GetSQLString(this.m_strTableName, this.m_strFieldId, this.m_strFieldName, SubQuery);
			this.LoadCollection(SQLQuery);
		}
		/// <summary>
		/// Defines a standard constructor
		/// Load all the objects which are deleted (or not)
		/// </summary>
		protected void Load(Boolean IsDeleted)
		{
			String IsDeletedValue		= "=0";
			if(IsDeleted) IsDeletedValue	= "<>0";
			// The isDeleted field is compared as a number: zero means not deleted, anything else
			// means deleted.
			String SQLQuery		= @"SELECT * FROM #OBJECT_TABLE_NAME# WHERE #FIELD_ISDELETED#" + IsDeletedValue + " ORDER BY #OBJECT_FIELD_NAME#;";
			this.LoadCollection(SQLQuery);
		}
		/// <summary>
		/// Defines a standard constructor
		/// Loads the collection from a outer SQL query
		/// </summary>
		protected void Load(String SQLQuery)
		{
			this.LoadCollection(SQLQuery);
		}

		/// <summary>
		/// Gets a sql query according to the user's group and company for a given table
		/// </summary>
		/// <param name="TableName">specifies the name of the table, where to get the information</param>
		/// <param name="FieldName">specifies the field of the property, which is used to sort the table</param>
		/// <param name="MyUser">specifies the user, for which the information are needed</param>
		public static String GetSQLString(String TableName, String FieldId, String FieldName, User MyUser)
		{
			String SubQuery		= DbObjectCollectionBase.GetSQLSubString(TableName, FieldId, MyUser.Id, MyUser.GroupId, MyUser.CompanyId, String.Empty, String.Empty);
			return DbObjectCollectionBase.GetSQLString(TableName, FieldId, FieldName, SubQuery);
		}
		/// <summary>
		/// Gets a sql query according to the user's group and company for a given table
		/// </summary>
		/// <param name="TableName">specifies the name of the table, where to get the information</param>
		/// <param name="FieldName">specifies the field of the property, which is used to sort the table</param>
		/// <param name="MyUser">specifies the user, for which the information are needed</param>
		/// <param name="AdditionalFields">specifies additional field of the sql query</param>
		/// <param name="AdditionalCondition">specifies additional conditions to add in the sql query</param>
		public static String GetSQLString(String TableName, String FieldId, String FieldName, User MyUser, String AdditionalFields, String AdditionalCondition)
		{
			String SubQuery		= DbObjectCollectionBase.GetSQLSubString(TableName, FieldId, MyUser.Id, MyUser.GroupId, MyUser.CompanyId, AdditionalFields, AdditionalCondition);
			return DbObjectCollectionBase.GetSQLString(TableName, FieldId, FieldName, SubQuery);
		}
		/// <summary>
		/// Gets a sql query according to the group and company for a given table
		/// </summary>
		/// <param name="TableName">specifies the name of the table, where to get the information</param>
		/// <param name="FieldName">specifies the field of the property, which is used to sort the table</param>
		/// <param name="MyGroup">specifies the group, for which the information are needed</param>
		public static String GetSQLString(String TableName, String FieldId, String FieldName, Group MyGroup)
		{
			// A group passes user id 0, so no per-user clause is added and only group-, company-
			// and everyone-scoped rows match.
			String SubQuery		= DbObjectCollectionBase.GetSQLSubString(TableName, FieldId, 0, MyGroup.Id, MyGroup.CompanyId, String.Empty, String.Empty);
			return DbObjectCollectionBase.GetSQLString(TableName, FieldId, FieldName, SubQuery);
		}
		/// <summary>
		/// Gets a sql query according to the group and company for a given table
		/// </summary>
		/// <param name="TableName">specifies the name of the table, where to get the information</param>
		/// <param name="FieldName">specifies the field of the property, which is used to sort the table</param>
		/// <param name="MyGroup">specifies the group, for which the information are needed</param>
		/// <param name="AdditionalFields">specifies additional field of the sql query</param>
		/// <param name="AdditionalCondition">specifies additional conditions to add in the sql query</param>
		public static String GetSQLString(String TableName, String FieldId, String FieldName, Group MyGroup, String AdditionalFields, String AdditionalCondition)
		{
			String SubQuery		= DbObjectCollectionBase.GetSQLSubString(TableName, FieldId, 0, MyGroup.Id, MyGroup.CompanyId, AdditionalFields, AdditionalCondition);
			return DbObjectCollectionBase.GetSQLString(TableName, FieldId, FieldName, SubQuery);
		}

		/// <summary>
		/// Defines the SQL Query string to get the permitted items for a given user from database
		/// </summary>
		/// <param name="TableName">specifies the table name, for which you want a list of (for example: AV_TabStyles)</param>
		/// <param name="FieldId">specifies the name of the primary key in the database table (for example: TabStyleId)</param>
		/// <param name="FieldName">specifies field name for ordering the sql query (for example: TabStyleName)</param>
		/// <param name="SubQuery">specifies the sub query which selects the permitted ids</param>
		private static String GetSQLString(String TableName, String FieldId, String FieldName, String SubQuery)
		{
			// The subquery returns permitted ids; joining on it returns full rows sorted by the
			// name field.
			String SQLQuery		= @"SELECT #OBJECT_TABLE_NAME#.* FROM #OBJECT_TABLE_NAME# INNER JOIN " + 
									" (" + SubQuery + ") AS tblEntity ON #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# = tblEntity.#OBJECT_FIELD_ID#" +
									" ORDER BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_NAME#;";

			return DbObjectCollectionBase.FormatSQLQuery(SQLQuery, TableName, FieldId, FieldName);
		}

		private static String GetSQLSubString(String TableName, String FieldId, Int32 UserId, Int32 GroupId, Int32 CompanyId, String AdditionalFields, String AdditionalCondition)
		{
			String UserQuery = String.Empty;
			// User id 0 drops the user clause. With a user, any object the user owns is matched
			// whatever its ApplyTo value.
			if (UserId != 0)
			{
				UserQuery	= "(#USER_TABLE_NAME#.#FIELD_USER_ID#="+UserId+") OR ";
			}
									
			// The GROUP BY lists every column used in HAVING, so the filters can sit in HAVING and
			// each permitted id comes back once per user, group and company row.
			String SQLQuery		= @"SELECT #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID# " +
									"FROM #COMPANY_TABLE_NAME# INNER JOIN (#GROUP_TABLE_NAME# INNER JOIN (#OBJECT_TABLE_NAME# INNER JOIN #USER_TABLE_NAME# ON #OBJECT_TABLE_NAME#.#FIELD_USER_ID# = #USER_TABLE_NAME#.#FIELD_USER_ID#) ON #GROUP_TABLE_NAME#.#FIELD_GROUP_ID# = #USER_TABLE_NAME#.#FIELD_GROUP_ID#) ON #COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID# = #GROUP_TABLE_NAME#.#FIELD_COMPANY_ID# " +
									"GROUP BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_ID#, #OBJECT_TABLE_NAME#.#FIELD_APPLYTO#, #USER_TABLE_NAME#.#FIELD_USER_ID#, #GROUP_TABLE_NAME#.#FIELD_GROUP_ID#, #COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID#, #OBJECT_TABLE_NAME#.#FIELD_ISDELETED#, #USER_TABLE_NAME#.#FIELD_ISDELETED#, #GROUP_TABLE_NAME#.#FIELD_ISDELETED#, #USER_TABLE_NAME#.IsDisabled, #COMPANY_TABLE_NAME#.#FIELD_ISDELETED# " +
									AdditionalFields + " " +
									"HAVING (" + UserQuery +
									" (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=2 AND #GROUP_TABLE_NAME#.#FIELD_GROUP_ID#="+GroupId+") OR"+
									" (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=3 AND #COMPANY_TABLE_NAME#.#FIELD_COMPANY_ID#="+CompanyId+") OR (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=4)) " +
									AdditionalCondition + " " +
									"AND (#OBJECT_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #USER_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #GROUP_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #USER_TABLE_NAME#.IsDisabled=0 AND #COMPANY_TABLE_NAME#.#FIELD_ISDELETED#=0)";
			
			return SQLQuery;
		}


		/// <summary>
		/// Defines the SQL Query string to get the permitted items for a given user from database
		/// </summary>
		/// <param name="TableName">specifies the table name, for which you want a list of (for example: AV_TabStyles)</param>
		/// <param name="FieldName">specifies field name for ordering the sql query (for example: TabStyleName)</param>
		/// <param name="UserId">specifies the user id</param>
		/// <param name="GroupId">specifies the group id</param>
		/// <param name="CompanyId">specifies the company id</param>
		/// <param name="AdditionalCondition">specifies some additional condition</param>
		private static String OLDGetSQLString(String TableName, String FieldName, Int32 UserId, Int32 GroupId, Int32 CompanyId, String AdditionalCondition)
		{
			String SQLQuery		= @"SELECT #OBJECT_TABLE_NAME#.* FROM " + 
									" ((#OBJECT_TABLE_NAME# INNER JOIN #USER_TABLE_NAME# ON #OBJECT_TABLE_NAME#.#FIELD_USER_ID# = #USER_TABLE_NAME#.#FIELD_USER_ID#) INNER JOIN " +
									"#USER_TABLE_NAME# AS UsersOfGroup ON (#OBJECT_TABLE_NAME#.#FIELD_USER_ID# = UsersOfGroup.#FIELD_USER_ID#) AND (#USER_TABLE_NAME#.#FIELD_GROUP_ID# = UsersOfGroup.#FIELD_GROUP_ID#)) INNER JOIN " +
									"#USER_TABLE_NAME# AS UsersOfCompany ON (#OBJECT_TABLE_NAME#.#FIELD_USER_ID# = UsersOfCompany.#FIELD_USER_ID#) AND (#USER_TABLE_NAME#.#FIELD_COMPANY_ID# = UsersOfCompany.#FIELD_COMPANY_ID#) " +
									"WHERE ((#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=1 AND #USER_TABLE_NAME#.#FIELD_USER_ID#=" + UserId + ") OR (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=2 AND #USER_TABLE_NAME#.#FIELD_GROUP_ID#=" + GroupId + ") OR "+
									"(#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=3 AND #USER_TABLE_NAME#.#FIELD_COMPANY_ID#=" + CompanyId + ") OR (#OBJECT_TABLE_NAME#.#FIELD_APPLYTO#=4)) " +
									"AND (#OBJECT_TABLE_NAME#.#FIELD_ISDELETED#=0 AND #USER_TABLE_NAME#.#FIELD_ISDELETED#=0 AND UsersOfGroup.#FIELD_ISDELETED#=0 AND UsersOfCompany.#FIELD_ISDELETED#=0) " +
									AdditionalCondition + " ORDER BY #OBJECT_TABLE_NAME#.#OBJECT_FIELD_NAME#;";
			
			return DbObjectCollectionBase.FormatSQLQuery(SQLQuery, TableName, String.Empty, FieldName);
		}
		/// <summary>
		/// Formats a SQL query
		/// </summary>
		private static String FormatSQLQuery(String SQLQuery, String TableName, String FieldId, String FieldName)
		{
			String FormatedQuery	= SQLQuery;
			// Table and field names are put in square brackets, so the given names must not
			// contain brackets themselves.
			FormatedQuery			= FormatedQuery.Replace("#OBJECT_TABLE_NAME#", "[" + TableName + "]");
			FormatedQuery			= FormatedQuery.Replace("#OBJECT_FIELD_ID#", "[" + FieldId + "]");
			FormatedQuery			= FormatedQuery.Replace("#OBJECT_FIELD_NAME#", "[" + FieldName + "]");

			FormatedQuery			= FormatedQuery.Replace("#USER_TABLE_NAME#", "[AV_Users]");
			FormatedQuery			= FormatedQuery.Replace("#GROUP_TABLE_NAME#", "[AV_Groups]");
			FormatedQuery			= FormatedQuery.Replace("#COMPANY_TABLE_NAME#", "[AV_Companies]");

			FormatedQuery			= FormatedQuery.Replace("#FIELD_USER_ID#", "[UserId]");
			FormatedQuery			= FormatedQuery.Replace("#FIELD_GROUP_ID#", "[GroupId]");
			FormatedQuery			= FormatedQuery.Replace("#FIELD_COMPANY_ID#", "[CompanyId]");
			FormatedQuery			= FormatedQuery.Replace("#FIELD_APPLYTO#", "[ApplyTo]");
			FormatedQuery			= FormatedQuery.Replace("#FIELD_ISDELETED#", "[isDeleted]");

			return FormatedQuery;
		}



		/// <summary>
		/// Loads the collection from a SQL query
		/// </summary>
		private void LoadCollection(String SQLQuery)
		{
			DataTable SchemaTable	= this.m_MyQuery.GetSchemaTable(this.m_strTableName);
			// The query is formatted again here because Load passes raw placeholder queries;
			// already formatted text has no placeholders left, so this is harmless.
			IDataReader Reader		= m_MyQuery.GetReader(DbObjectCollectionBase.FormatSQLQuery(SQLQuery, this.m_strTableName, this.m_strFieldId, this.m_strFieldName));

			if (Reader == null)
			{
				this.m_oException = this.m_MyQuery.LastException;
				return;
			}

			// The list is replaced only after a successful query, so a failed load keeps the
			// earlier items.
			this.m_oException		= null;
			m_Collection			= new HashList();
			while (Reader.Read())
			{
				DbObjectComposite MyDbObject	= new DbObjectComposite(this.m_strTableName, this.m_strFieldId, this.m_strFieldName, SchemaTable, Reader);
				// Items are keyed by their id as text, which GetObjectById uses for lookup.
				m_Collection.Add(MyDbObject.Id.ToString(), MyDbObject);
			}
			Reader.Close();
		}
		#endregion




		/// <summary>
		/// Gets the Shared SQL Query string
		/// </summary>
		public static String GetSharedSqlString(String objectType, String tableName, String fieldId, String fieldName, LorreLio.User user, int surveyId, Boolean searchGlobally = false)
		{
			// The extra clause is added only when a survey is given, so surveyId 0 already means
			// global items only.
			String globalSearchSQL = searchGlobally && surveyId != 0 ? " OR SurveyId = 0" : "";

			// A row is returned if the user owns it in the survey, or if it is shared with
			// everyone (4), the company (3), the group (2) or the user (1).
			String SQLQuery = @"SELECT * FROM [##tableName##] 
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
                            ) AND [##tableName##].[IsDeleted] = 0
                        ORDER BY ##fieldName##;";

			SQLQuery = SQLQuery.Replace("##tableName##", tableName);
			SQLQuery = SQLQuery.Replace("##fieldId##", fieldId);
			SQLQuery = SQLQuery.Replace("##fieldName##", fieldName);
			// Values are placed in the text as they are; objectType goes inside quotes, so a quote
			// in it breaks the query.
			SQLQuery = SQLQuery.Replace("##objectType##", objectType);
			SQLQuery = SQLQuery.Replace("##userId##", user.Id.ToString(CultureInfo.InvariantCulture));
			SQLQuery = SQLQuery.Replace("##groupId##", user.GroupId.ToString(CultureInfo.InvariantCulture));
			SQLQuery = SQLQuery.Replace("##companyId##", user.CompanyId.ToString(CultureInfo.InvariantCulture));
			SQLQuery = SQLQuery.Replace("##surveyId##", surveyId.ToString(CultureInfo.InvariantCulture));
			SQLQuery = SQLQuery.Replace("##searchGlobally##", globalSearchSQL);

			return SQLQuery;
		}








		#region accessors 
		/// <summary>
		/// Gets or sets the list of user's items
		/// </summary>
		protected HashList List
		{
			get{return m_Collection;}
			set{m_Collection = value;}
		}
		/// <summary>
		/// Gets the error of the last failed load, or null if the last load succeeded
		/// </summary>
		public Exception LastException
		{
			get{return m_oException;}
		}
		#endregion

		#region methodes
		public object GetObjectById(Int32 Id)
		{
			// Returns null for an unknown id instead of throwing.
			if(m_Collection.ContainsKey(Id.ToString()) == false) return null;
			return m_Collection[Id.ToString()];
		}
		#endregion


		public int Count
		{
			get
			{
				return m_Collection.Count;
			}
		}
	}//End of class DbObjectCollectionBase
}
