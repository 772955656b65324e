/*
 * Loads, looks up and saves language rows. LanguageCollection picks one of three SQL filters,
 * reads the rows and wraps each one in a Language object, in name order. Find searches the
 * translated set by numeric LCID or by two-letter code. Language reads and writes its fields
 * through the underlying DbObject. The thousand separator is stored in the database wrapped in
 * '#': Save wraps it and the loading constructors strip it. Saving a new language also writes the
 * row to the report database and copies the English UK translations to it, and removing a language
 * deletes its translation rows.
 */
using System;
using System.Collections.Generic;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using System.Data.SqlClient;
using System.Data;
using VelsaTix.Core;
using VelsaTix.Exceptions;
using MathUsefull = MelveZo.MathUsefull;
using Converter = MelveZo.Converter;


namespace VelsaTix.Core
{
	/// <summary>
	/// Holds the JSON key that Language.ToJSON uses for the two-letter code.
	/// </summary>
	public sealed class eJSONLanguage
	{
		#region Constants
		public const string ISOLetter = "isoLetter"; 
		#endregion
	}

	public sealed class LanguageFactory
	{
		#region Public Method

		public static ILanguageCollection GetLanguageCollection(IContext context)
		{
			// Returns only languages that are enabled, not deleted and marked as translated.
			return new LanguageCollection(context, LanguageCollection.eLoadMethod.OnlyTranslated);
		}


		public static ILanguageCollection GetEntireLanguageCollection(IContext context)
		{
			// Returns every language that is not deleted, including disabled and untranslated
			// ones.
			return new LanguageCollection(context, LanguageCollection.eLoadMethod.All);
		}

		/// <summary>
		/// Each call runs a fresh query over the translated languages and returns the first match
		/// in name order, or null if nothing matches.
		/// </summary>
		public static ILanguage Find(IContext context, string isoLetterOrLcid)
		{
			ILanguageCollection collection = new LanguageCollection(context, LanguageCollection.eLoadMethod.OnlyTranslated);
			// Non-numeric input leaves id at 0, so only the code comparison is meaningful. For
			// example, "1036" is compared with Id and "fr" with TwoISOLetter.
			int id = 0;

			if (MathUsefull.IsNumber(isoLetterOrLcid))
			{
				id = Converter.ToInt(isoLetterOrLcid);
			}
			foreach (ILanguage language in collection)
			{
                if (language.Id == id || language.TwoISOLetter == isoLetterOrLcid)
                {
                    return language;
                }
			}

			return null;
		}

		public static ILanguage GetLanguage(IContext context)
		{
			return new Language(context);
		}

		public static ILanguage GetLanguage(IContext context, int languageId)
		{
			return new Language(context, languageId);
		}

		public static ILanguage GetLanguage(IContext context, DbObjectComposite dbObject)
		{
			return new Language(context, dbObject);
		}

		#endregion

    #region Class Collection

    /// <summary>
    /// Each row is added through BasicListBase.Add, which does not check for duplicates.
    /// </summary>
    private sealed class LanguageCollection : BasicListBase<ILanguage>,
                                              ILanguageCollection
    {
      #region Enumerations
      /// <summary>
      /// Numbering starts at 1.
      /// </summary>
      public enum eLoadMethod
      {
        All = 1,
        OnlyEnable,
        OnlyTranslated
      }
      #endregion

      public LanguageCollection(IContext context, eLoadMethod loadMethod)
      {
        string sqlQuery = string.Empty;
        // The cases differ only in their filters. All drops deleted rows, OnlyEnable also drops
        // disabled rows, and OnlyTranslated also requires IsTranslated to be nonzero. Every case
        // sorts by name.
        switch (loadMethod)
        {
          case eLoadMethod.All:
            sqlQuery = "SELECT * FROM " + Table.Languages.TableName + " WHERE " +
                       Table.Languages.IsDeleted + "=0 order by " + Table.Languages.Name;
            break;
          case eLoadMethod.OnlyEnable:
            sqlQuery = "SELECT * FROM " + Table.Languages.TableName + " WHERE " +
                       Table.Languages.IsDisabled + "=0 AND " +
                       Table.Languages.IsDeleted + "=0 order by " + Table.Languages.Name;
            break;
          case eLoadMethod.OnlyTranslated:
            sqlQuery = "SELECT * FROM " + Table.Languages.TableName + " WHERE " +
                       Table.Languages.IsDisabled + "=0 AND " +
                       Table.Languages.IsDeleted + "=0 AND " +
                       Table.Languages.IsTranslated + "<>0 ORDER BY " + Table.Languages.Name;
            break;
        }
        Query query = QueryFactory.GetQuery();
        // Each row becomes its own DbObjectComposite, so the languages do not share row state. The
        // reader is closed only after the loop ends.
        IDataReader objReader = query.GetReader(sqlQuery);
        //loop all the languages
        while (objReader.Read())
        {
          //create a new languageSchema
          ILanguage language = new Language(context,
                                            new DbObjectComposite(context, Table.Languages, objReader));
          //add it into the Arraylist
          Add(language);
        }
        objReader.Close();
      }

			#region IJSONTransformable Members

			/// <summary>
			/// Appends each language's object in collection order, which is name order.
			/// </summary>
			public string ToJSON()
			{
				JSONBuilder builder = new JSONBuilder();
				foreach(ILanguage language in this)
				{
					builder.Append(language.ToJSON());
				}
				return builder.ToString();
			}

			#endregion
		}
		#endregion


		#region Class Language

		private class Language: DbObjectBase,
				ILanguage
		{
			#region Class constructors

			public Language(IContext context): base(context, Table.Languages)
			{
				Init();
			}

			public Language(IContext context, int languageId ): base(context, Table.Languages)
			{
				Init(languageId);
				// Removes the '#' wrapping that Save adds, so callers see the bare separator. For
				// example, a stored "#,#" becomes ",".
				MyDbObject[Table.Languages.ThousandSeparator].Value = MyDbObject[Table.Languages.ThousandSeparator].ValueAsString.Replace("#", String.Empty);
			}

			public Language(IContext context, DbObjectComposite dbObject): base(context, Table.Languages)
			{
				Init(dbObject);
				MyDbObject[Table.Languages.ThousandSeparator].Value = MyDbObject[Table.Languages.ThousandSeparator].ValueAsString.Replace("#", String.Empty);
			}
			#endregion

			#region Public Methods

			public string DecimalSymbol
			{
				get
				{
					return MyDbObject[Table.Languages.DecimalSymbol].ValueAsString;
				}
				set
				{
					MyDbObject[Table.Languages.DecimalSymbol].Value = value;
				}
			}

			public bool IsDisabled
			{
				get
				{
					return MyDbObject[Table.Languages.IsDisabled].ValueAsBool;
				}
				set
				{
					MyDbObject[Table.Languages.IsDisabled].Value = value;
				}
			}

			public bool IsRightToLeft
			{
				get
				{
					return MyDbObject[Table.Languages.IsRightToLeft].ValueAsBool;
				}
				set
				{
					MyDbObject[Table.Languages.IsRightToLeft].Value = value;
				}
			}

			/// <summary>
			/// The stored LCID becomes the row Id when a new language is inserted, and it is the
			/// target language when translations are copied.
			/// </summary>
			public void SetLcid(int lcid)
			{
				_m_NLcId = lcid;
			}

			public string ThousandSeparator
			{
				get { return MyDbObject[Table.Languages.ThousandSeparator].ValueAsString; }
				set { MyDbObject[Table.Languages.ThousandSeparator].Value = value; }
			}

			public string TwoISOLetter
			{
				get
				{
					return MyDbObject[Table.Languages.TwoISOLetter].ValueAsString;
				}
				set
				{
					MyDbObject[Table.Languages.TwoISOLetter].Value = value;
				}
			}

			public bool IsTranslated
			{
				get 
				{
					return MyDbObject[Table.Languages.IsTranslated].ValueAsBool;
				}

				set
				{
					MyDbObject[Table.Languages.IsTranslated].Value = value;
				}
			}


			
			#endregion
			private int _m_NLcId;

			#region Protected Methods
			/// <summary>
			/// Requires a context with a user. It stamps the Id, the creator and updater, and both
			/// timestamps as OLE Automation dates, then builds and runs one insert statement.
			/// </summary>
			private bool AddNewLanguage()
			{
				if (Context == null || Context.User == null)
				{
					SetException(new IncompleteContextException("Could not add new language"), true);
					return false;
				}
        
				//set the System.Table.Languages.ID
				MyDbObject[Table.Languages.Id].Value = _m_NLcId;
				//set the CreatedBy
				MyDbObject[Table.Languages.CreatedBy].Value = Context.User.Id;
				//set the CreatedAt
				MyDbObject[Table.Languages.CreatedAt].Value = DateTime.Now.ToOADate();
				//set the UpdatedBy
				MyDbObject[Table.Languages.UpdatedBy].Value = Context.User.Id;
				//set the UpdatedAt
				MyDbObject[Table.Languages.UpdatedAt].Value = DateTime.Now.ToOADate();
				//retrieve query to execute
				Query query = QueryFactory.GetQuery();
				// The field list comes from the table's schema, so the insert covers every column
				// and each column takes the object's current value.
				IDbFieldCollection dbFieldCollection = DbObjectFactory.GetDbFieldCollection(query.GetSchemaTable(Table.Languages.TableName));
				//loop each field collected
				for (int i = 0; i < dbFieldCollection.Count; i++)  //Go Over Every Changed Database Value On The Current Object 			
					dbFieldCollection[i].Value = MyDbObject[dbFieldCollection[i].Name].Value;
				//get the insert query
				string sqlQuery = Query.GetInsertQuery(Table.Languages.TableName, dbFieldCollection);
				//execute the create the row in the database of the current DbObject
				bool result = query.Execute(sqlQuery);

				if (result)
				{
					//see what is the report db
					AppSettings appSetting = AppSettings.GetInstance();
					//execute the query within the report instance
					Query queryReport = QueryFactory.GetQuery(appSetting[AppSettings.eKey.DbReport]);
					// The same insert is replayed on the report database. Its result does not
					// affect the return value.
					queryReport.Execute(sqlQuery);
					//copy the english table into the new table for i-lingos
					Translation trans = new Translation(_m_NLcId);
					// Seeds the new language with the translations of LCID 2057 (EnglishUK).
					trans.CopyFrom((int)eDefaultLanguage.EnglishUK);

					return true;
				}
				// Keeps the main query's failure so that callers can inspect it.
				SetException(query.LastException, false);
				return false;
			}
			#endregion
			/// <summary>
			/// A new row (Id 0) cannot be saved until SetLcid has supplied a nonzero LCID. An
			/// existing row always passes this check.
			/// </summary>
			protected override bool CanSave()
			{
				if (0 == MyDbObject.Id && 0 == _m_NLcId)
				{
					SetException(
						new CouldNotSaveException(this, "Please set the LCID first."),
						true);
					return false;
				}
				return true;
			}
      /// <summary>
      /// Wraps the separator before writing and then puts the bare value back whether or not the
      /// write succeeded, so the in-memory value never keeps the '#'. For example, "," is written
      /// as "#,#". An Id of 0 takes the insert path; otherwise the existing row is updated.
      /// </summary>
      public override bool Save()
      {
				if (!CanSave())
					return false;

				//protect the thousand separator
				string thousandSeparator = MyDbObject[Table.Languages.ThousandSeparator].ValueAsString;

				MyDbObject[Table.Languages.ThousandSeparator].Value = "#" + thousandSeparator + "#";

				bool result = false;

        //check if something to save
        if (0 == MyDbObject.Id)
				{
					result = AddNewLanguage();
				}
        else
				{
					result = MyDbObject.Save();

					if (!result)
					{
						SetException(MyDbObject.LastException, false);
					}
				}

				//restore the value in the database object itself
				MyDbObject[Table.Languages.ThousandSeparator].Value = thousandSeparator;

				return result;
      }

			/// <summary>
			/// Deletes this language's translation rows only after the base removal succeeds. The
			/// result of that delete does not change the return value.
			/// </summary>
			public override bool Remove()
			{
				if (base.Remove())
				{
					Query query = QueryFactory.GetQuery();
					string sqlQuery = "DELETE FROM " + Table.Translations.TableName + " WHERE " + Table.Translations.LanguageId + "=" + MyDbObject.Id;
					query.Execute(sqlQuery);
					return true;
				}
				return false;
			}

			#region IJSONTransformable Members

			/// <summary>
			/// Emits a single object with id, name and the ISO-letter key.
			/// </summary>
			public string ToJSON()
			{
				JSONBuilder builder = new JSONBuilder();
				builder.OpenObject();
				builder.Append("id", Id);
				builder.Append("name", Name);
				builder.Append(eJSONLanguage.ISOLetter, TwoISOLetter);
				builder.CloseObject();
				return builder.ToString();
			}

			#endregion
		}
		#endregion
		#region Enumerations

		/// <summary>
		/// The English Language LCID
		/// </summary>
		public enum eDefaultLanguage
		{
			/// <summary>
			/// 2057
			/// </summary>
			EnglishUK = 2057,
			/// <summary>
			/// 1036
			/// </summary>
			French = 1036
		}
		#endregion

	}
}
