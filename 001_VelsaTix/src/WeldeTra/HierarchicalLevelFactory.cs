using System;
using MelveZo;
using TelneNo;
using System.Data;
using System.Collections;

namespace WeldeTra
{
	/// <summary>
	/// Create the hierarchical levels.
	/// </summary>
	public sealed class HierarchicalLevelFactory
	{
		/// <summary>
		/// Holds the levels below a parent key as one flat, depth-first list, with each level
		/// followed by all of its descendants.
		/// </summary>
		private class HierarchicalLevelCollection : BasicListBase<IHierarchicalLevel>, IHierarchicalLevelCollection
		{
			private Query	m_MyQuery;
			public HierarchicalLevelCollection()
			{
				Init(string.Empty);
			}
			public HierarchicalLevelCollection(string ParentKey)
			{
				Init(ParentKey);
			}
			private void Init(string ParentKey)
			{
				TalraRel Mys = AppContext.GetSurvey();
				// Without a survey, or when the survey has no hierarchy file, the collection stays
				// empty and m_MyQuery stays null.
				if (Mys == null) return;

				if (!Mys.IsHierarchyFile()) return;

				// A single query object is reused for the whole recursive load.
				m_MyQuery = HierarchicalLevelFactory.GetQuery();
				LoadChild(ParentKey);
			}
			private void LoadChild(string LevelKey)
			{
				if (m_MyQuery == null) return;
				string strSQL = "SELECT * FROM [Level] WHERE [ParentLevelKey]='" + Query.FormatString(LevelKey) + "'";
				// An empty key selects root levels, whose parent key may be stored either as an
				// empty string or as NULL.
				if (LevelKey == string.Empty) strSQL += " OR [ParentLevelKey] Is Null";
				
				IDataReader Reader = m_MyQuery.GetReader(strSQL);
				if (Reader == null) return;

				// The rows are buffered and the reader is closed before recursing, so only one
				// reader is open on the query at a time.
				ArrayList MyList = new ArrayList();

				while (Reader.Read()) 
				{
					MyList.Add(new HierarchicalLevel(Reader));
				}
				Reader.Close();

				for (int n = 0; n < MyList.Count; n++)
				{
					IHierarchicalLevel Level = (IHierarchicalLevel)MyList[n];
					Add(Level);
					// The recursion has no depth limit or visited set, so a cycle in
					// ParentLevelKey would recurse without end.
					LoadChild(Level.Key);
				}
			}
		}

		/// <summary>
		/// A level is also the list of its items, and that list stays empty until LoadItems is
		/// called.
		/// </summary>
		private class HierarchicalLevel : BasicListBase<IHierarchicalItem>, IHierarchicalLevel
		{
			private string	m_strKey		= string.Empty;
			private string	m_strParentKey	= string.Empty;
			private string	m_strName		= string.Empty;
			private string	m_strQuestionShortcut = string.Empty;

			public HierarchicalLevel(IDataReader Reader)
			{
				// A NULL column becomes an empty string through ToString on DBNull.
				m_strKey			= Reader["LevelKey"].ToString();
				m_strName			= Reader["Name"].ToString();
				m_strParentKey		= Reader["ParentLevelKey"].ToString();
				m_strQuestionShortcut = Reader["QuestionShortcut"].ToString();
			}
			/// <summary>Gets the Level's key.</summary>
			public string Key
			{
				get { return m_strKey; }
			}
			/// <summary>Gets the parent Level's key.</summary>
			public string ParentKey
			{
				get { return m_strParentKey; }
			}
			/// <summary>Gets the Name of the level.</summary>
			public string Name
			{
				get { return m_strName; }
			}
			/// <summary>Gets the name of the question.</summary>
			public string QuestionShortcut
			{
				get { return m_strQuestionShortcut; }
			}
			/// <summary>Loads level items.</summary>
			public void LoadItems()
			{
				// Clearing first means a repeated call replaces the items instead of appending to
				// them.
				Clear();

				Query MyQuery = HierarchicalLevelFactory.GetQuery();
				if (MyQuery == null) return;

				string strSQL = "SELECT * FROM Hierarchy WHERE [LevelKey]='" + Query.FormatString(this.m_strKey) + "'";
				IDataReader Reader = MyQuery.GetReader(strSQL);
				if (Reader == null) return;

				while (Reader.Read()) 
				{
					Add(new HierarchicalItem(Reader));
				}
				Reader.Close();
			}
		}

		/// <summary>
		/// Every field comes from the Hierarchy table row, with NULL columns read as empty strings.
		/// </summary>
		private class HierarchicalItem : IHierarchicalItem
		{
			private string	m_strLevelLey	= string.Empty;
			private string	m_strKey		= string.Empty;
			private string	m_strParentKey	= string.Empty;
			private string	m_strName		= string.Empty;

			public HierarchicalItem(IDataReader Reader)
			{
				m_strLevelLey	= Reader["LevelKey"].ToString();
				m_strKey		= Reader["Key"].ToString();
				m_strParentKey	= Reader["ParentKey"].ToString();
				m_strName		= Reader["Name"].ToString();
			}
			/// <summary>Gets the key of the level.</summary>
			public string LevelKey
			{
				get { return m_strLevelLey; }
			}
			/// <summary>Gets the Code Atome.</summary>
			public string Key
			{
				get { return m_strKey; }
			}
			/// <summary>Gets the Code Atome parent.</summary>
			public string ParentKey
			{
				get { return m_strParentKey; }
			}
			/// <summary>Gets the Name of the atome.</summary>
			public string Name
			{
				get { return m_strName; }
			}
		}
		/// <summary>
		/// Templates are loaded once, in the constructor, sorted by name; without a hierarchy
		/// database the list is empty.
		/// </summary>
		private class HierarchicalRuleTemplateCollection : BasicListBase<IHierarchicalRuleTemplate>, IHierarchicalRuleTemplateCollection
		{
			public HierarchicalRuleTemplateCollection()
			{
				Query MyQuery = HierarchicalLevelFactory.GetQuery();
				if (MyQuery == null) return;

				string strSQL = "SELECT * FROM RulesTemplate ORDER BY [Name]";
				IDataReader Reader = MyQuery.GetReader(strSQL);
				if (Reader == null) return;

				while (Reader.Read()) 
				{
					Add(new HierarchicalRuleTemplate(Reader));
				}
				Reader.Close();
			}
		}

		private class HierarchicalRuleTemplate : IHierarchicalRuleTemplate
		{
			private string	m_strKey			= string.Empty;
			private string	m_strName			= string.Empty;
			private string	m_strDescription	= string.Empty;
			private string	m_strRule			= string.Empty;

			public HierarchicalRuleTemplate(IDataReader Reader)
			{
				m_strKey			= Reader["TemplateKey"].ToString();
				m_strName			= Reader["Name"].ToString();
				m_strDescription	= Reader["Description"].ToString();
				m_strRule			= Reader["Rules"].ToString();
			}
			/// <summary>Gets the Template's key.</summary>
			public string Key
			{
				get { return m_strKey; }
			}
			/// <summary>Gets the Template's name.</summary>
			public string Name
			{
				get { return m_strName; }
			}
			/// <summary>Gets the Description of the templates.</summary>
			public string Description
			{
				get { return m_strDescription; }
			}
			/// <summary>Gets the script of the template.</summary>
			public string Rule
			{
				get { return m_strRule; }
			}
		}


		/// <summary>Gets all Hierarchy levels starting from the root.</summary>
		/// <returns>Hierarchy level collection.</returns>
		static public IHierarchicalLevelCollection GetLevelCollection()
		{
			return new HierarchicalLevelCollection();
		}
		/// <summary>Gets all Hierarchy levels that depend on another level.</summary>
		/// <param name="ParentKey">The parent key</param>
		/// <returns>Hierarchy level collection.</returns>
		static public IHierarchicalLevelCollection GetLevelCollection(string ParentKey)
		{
			return new HierarchicalLevelCollection(ParentKey);
		}
		/// <summary>Gets a HierarchicalLevel based on its Key.</summary>
		/// <param name="LevelKey">Level key</param>
		/// <returns>Hierarchy level.</returns>
		static public IHierarchicalLevel GetLevel(string LevelKey)
		{
			string strSQL = "SELECT * FROM [Level] WHERE [LevelKey]='" + Query.FormatString(LevelKey) + "'";
			return GetLevelUsingSqlQuery(strSQL);
		}
		/// <summary>Gets a HierarchicalLevel based on its QuestionShortcut.</summary>
		/// <param name="QuestionShortcut">Question Shortcut.</param>
		/// <returns>HierarchicalLevel.</returns>
		static public IHierarchicalLevel GetLevelByQuestionShortcut(string QuestionShortcut)
		{
			string strSQL = "SELECT * FROM [Level] WHERE [QuestionShortcut]='" + Query.FormatString(QuestionShortcut) + "'";
			return GetLevelUsingSqlQuery(strSQL);
		}		
		/// <summary>Gets a HierarchicalLevel using a Sql Query.</summary>
		/// <param name="SQLQuery">Sql query</param>
		/// <returns>Hierarchy level.</returns>
		static private IHierarchicalLevel GetLevelUsingSqlQuery(string SQLQuery)
		{
			Query MyQuery = GetQuery();
			if (MyQuery == null) return null;

			IDataReader Reader = MyQuery.GetReader(SQLQuery);
			if (Reader == null) return null;
			IHierarchicalLevel Level = null;
			// Only the first matching row is used, and null is returned when no row matches or no
			// database is available.
			if (Reader.Read()) Level = new HierarchicalLevel(Reader);
			Reader.Close();
			return Level;
		}
		/// <summary>Gets the Hierarchy script for a specific user</summary>
		/// <param name="UserId">User identifier.</param>
		/// <returns>The filter expression of the user.</returns>
		static public string GetLevelScript(Int32 UserId)
		{
			string strSQL = "SELECT [Rules] FROM [UserRules] WHERE [UserId]=" + UserId;
            Query MyQuery = GetQuery();
			if (MyQuery==null) return string.Empty;
			
			IDataReader Reader = MyQuery.GetReader(strSQL);

			if (Reader == null) return string.Empty;
			

			string Script = string.Empty;
			// A user with no row gets an empty script.
			if (Reader.Read())
			{
				Script = Reader["Rules"].ToString();
			}
			Reader.Close();
			return Script;
		}
		/// <summary>Sets the Hierarchy script of a user.</summary>
		/// <param name="UserId">User identifier.</param>
		/// <param name="Script">Script of the user.</param>
		/// <returns>True if no error.</returns>
		static public bool SetLevelScript (Int32 UserId, string Script)
		{

			Query MyQuery = GetQuery();
			if (MyQuery == null) return false;

			// The old row is deleted before the new one is inserted, so each user keeps at most
			// one rule row. If the insert fails after the delete has succeeded, the user is left
			// with no row.
			string strSQL = "DELETE FROM [UserRules] WHERE [UserId]=" + UserId;
			if (!MyQuery.Execute(strSQL)) return false;

			strSQL = "INSERT INTO [UserRules] ([UserId],[Rules]) VALUES (" + UserId + ",'" + Query.FormatString(Script) + "')";
			return MyQuery.Execute(strSQL);			
		}
		/// <summary>Gets the query object from the database of the hierarchy file.</summary>
		/// <returns>Query interface.</returns>
		static public Query GetQuery()
		{
			// This returns null when no survey is loaded; every caller checks for that and falls
			// back to an empty or false result.
			TalraRel Mys = AppContext.GetSurvey();
			if (Mys == null) return null;
			
			string FileName = SurveyFactory.GetHierarchyFilePath(Mys);

			return QueryFactory.GetQuery("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + FileName + ";Persist Security Info=False;");
		}

		/// <summary>Gets all Hierarchy Rule Templates</summary>
		/// <returns>Hierarchy Rule Template collection</returns>
		static public IHierarchicalRuleTemplateCollection GetTemplateCollection()
		{
			return new HierarchicalRuleTemplateCollection();
		}
	}
}
