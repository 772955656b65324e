/*
 * Creates language objects from rows of the AV_Language table, and lists of them. A collection
 * runs one query, chosen by its load method, in its constructor and wraps each row in a Language
 * through a DbObjectComposite built on the table's schema. Find loads the translated list and
 * matches either a numeric LCID or a two-letter ISO code. A Language holds its thousands separator
 * without the '#' marks it carries in the table and adds them back only while saving. A new
 * language needs an id from SetLCID; it is inserted into the main and report databases and gets a
 * copy of the English UK translations.
 */
using System;
using System.Data;
using System.Web;

namespace MelveZo
{
	public sealed class LanguageFactory
	{
		public LanguageFactory(){}

		public static ILanguageCollection GetLanguageCollection()
		{
			return new LanguageCollection(LanguageCollection.eLoadMethod.OnlyTranslated);
		}
		public static ILanguageCollection GetEntireLanguageCollection()
		{
			return new LanguageCollection(LanguageCollection.eLoadMethod.All);
		}
		/// <summary>
		/// Non-numeric input leaves nId at 0, so "fr" is matched by ISO code alone, while "1036" is
		/// also compared against each Id. The first match in caption order wins, and null is
		/// returned when nothing matches.
		/// </summary>
		public static ILanguage Find(string isoLetterOrLcid)
		{
			ILanguageCollection col = new LanguageCollection(LanguageCollection.eLoadMethod.OnlyTranslated);
			int nId = 0;
			if (MathUsefull.IsNumber(isoLetterOrLcid))
				nId = Converter.ToInt(isoLetterOrLcid);
			foreach(ILanguage oLanguage in col)
				if (oLanguage.Id == nId || oLanguage.TwoISOLetter == isoLetterOrLcid)
					return oLanguage;
			return null;
		}
		public static ILanguage GetLanguage()
		{
			return new Language();
		}
		public static ILanguage GetLanguage(int LanguageId)
		{
			return new Language(LanguageId);
		}
		public static ILanguage GetLanguage(TelneNo.DbObjectComposite DBObject)
		{
			return new Language(DBObject);
		}

		/// <summary>
		/// EnglishUK is the language whose translations AddNewLanguage copies to a newly inserted
		/// language.
		/// </summary>
		public enum eDefaultLanguage
		{
			EnglishUK = 2057,
			French = 1036
		}

		#region Nested Classes
		private sealed class LanguageCollection : BasicListBase<ILanguage>, ILanguageCollection
		{
			public enum eLoadMethod
			{
				All = 1,
				OnlyEnable = 2,
				OnlyTranslated = 3
			}
			public LanguageCollection(eLoadMethod LoadMethod) : base()
			{
				string strQuery = string.Empty;
				// All keeps disabled languages, OnlyEnable drops them, and OnlyTranslated also
				// requires IsTranslated to be non-zero; deleted rows are excluded in each case.
				switch(LoadMethod)
				{
					case eLoadMethod.All:
						strQuery = @"SELECT * FROM AV_Language WHERE isDeleted=0 order by LanguageCaption";
						break;
					case eLoadMethod.OnlyEnable:
						strQuery = @"SELECT * FROM AV_Language WHERE IsDisabled=0 AND isDeleted=0 order by LanguageCaption";
						break;
					case eLoadMethod.OnlyTranslated:
						strQuery = @"SELECT * FROM AV_Language WHERE IsDisabled=0 AND isDeleted=0 AND IsTranslated<>0 ORDER BY LanguageCaption";
						break;
				}
				TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
				// The schema is read once and shared by every row's DbObjectComposite, so each
				// Language gets the table's field definitions.
				System.Data.DataTable SchemaTable = oQuery.GetSchemaTable("AV_Language");
				IDataReader rd = oQuery.GetReader(strQuery);
				while(rd.Read())
				{
					Language oLanguage = new Language(new TelneNo.DbObjectComposite("AV_Language", "LanguageId", "LanguageCaption", SchemaTable, rd));
					this.Add(oLanguage);
				}
				rd.Close();
			}
			
			public string ToJSON()
			{
				JSONBuilder json = new JSONBuilder();
				// Each language appends its own object of id, name and ISO letter to the shared
				// builder.
				foreach (ILanguage lang in this)
				{
					json.Append(lang.ToJSON());
				}
				return json.ToString();
			}
		}
		private class Language : TelneNo.DbObjectBase, ILanguage
		{
			private int m_nLCId = 0;
			public Language() : base()
			{
				Init("AV_Language","LanguageId","LanguageCaption");
			}
			public Language(int LanguageId) : base()
			{
				Init("AV_Language","LanguageId","LanguageCaption",LanguageId);
				// After loading, the '#' marks stored around the separator are removed; for
				// example, a stored "#,#" becomes ",". Save puts the marks back for the write.
				MyDbObject["ThousandsSeparator"].Value = MyDbObject["ThousandsSeparator"].ValueAsString.Replace("#",string.Empty);
			}
			public Language(TelneNo.DbObjectComposite DbObject) : base()
			{
				Init(DbObject);
				MyDbObject["ThousandsSeparator"].Value = MyDbObject["ThousandsSeparator"].ValueAsString.Replace("#",string.Empty);
			}

			#region Public Properties
			public string DecimalSymbol
			{
				get {return MyDbObject["DecimalSymbol"].ValueAsString;}
				set {MyDbObject["DecimalSymbol"].Value = value;}
			}
			public bool IsDisabled
			{
				get {return MyDbObject["IsDisabled"].ValueAsBool;}
				set {MyDbObject["IsDisabled"].Value = value;}
			}
			public bool IsRightToLeft
			{
				get {return MyDbObject["IsRightToLeft"].ValueAsBool;}
				set {MyDbObject["IsRightToLeft"].Value = value;}
			}
			public void SetLCID(int LCID)
			{
				m_nLCId = LCID;
			}
			public string ThousandSeparator
			{
				get {return MyDbObject["ThousandsSeparator"].ValueAsString;}
				set {MyDbObject["ThousandsSeparator"].Value = value;}
			}
			public string TwoISOLetter
			{
				get {return MyDbObject["TwoIsoLetter"].ValueAsString;}
				set {MyDbObject["TwoIsoLetter"].Value = value;}
			}
			public bool IsTranslated
			{
				get { return MyDbObject["IsTranslated"].ValueAsBool; }
				set { MyDbObject["IsTranslated"].Value = value; }
			}
			#endregion

			#region Private Methods
			/// <summary>
			/// Runs only for a record with Id 0. Because LanguageId isn't generated by the
			/// database, the LCID given to SetLCID becomes the key. Creator and updater ids and
			/// dates are set, with the dates stored as OLE Automation values.
			/// </summary>
			private bool AddNewLanguage()
			{
				MyDbObject["LanguageId"].Value = m_nLCId;
				MyDbObject["UserId"].Value = AppContext.GetUserId();
				MyDbObject["CreationDate"].Value = System.DateTime.Now.ToOADate();
				MyDbObject["UpdatedBy"].Value = AppContext.GetUserId();
				MyDbObject["UpdateDate"].Value = System.DateTime.Now.ToOADate();

				TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
				// The field list comes from the table schema, so the insert covers every
				// AV_Language column, each filled by name from this object's fields.
				TelneNo.IDbFieldCollection Fields = TelneNo.DbObjectFactory.GetDbFieldCollection(oQuery.GetSchemaTable("AV_Language"));
				for(int nFieldIndex=0;nFieldIndex<Fields.Count;nFieldIndex++)
					Fields[nFieldIndex].Value = MyDbObject[Fields[nFieldIndex].Name].Value;

				string strSQLInsert = TelneNo.Query.GetInsertQuery("AV_Language",Fields);
				bool bResult = oQuery.Execute(strSQLInsert);
				// On success, the same insert is repeated against the report database named by the
				// DbReport setting, then the English UK translations are copied to the new
				// language id. On failure, only the main query's exception is kept.
				if (bResult)
				{
					AppSettings mySettings = AppSettings.GetInstance();
					TelneNo.Query oReportQuery = TelneNo.QueryFactory.GetQuery(mySettings[AppSettings.eKey.DbReport]);
					oReportQuery.Execute(strSQLInsert);
					Translation myTranslation = new Translation(m_nLCId);
					myTranslation.CopyFrom((int)eDefaultLanguage.EnglishUK);
					return true;
				}
				else
				{
					this.MyLastException = oQuery.LastException;
					return false;
				}
			}
			protected override bool CanSave()
			{
				// A new record (Id 0) with no LCID is refused with an explanatory exception;
				// existing records pass.
				if (MyDbObject.Id == 0 && m_nLCId == 0)
				{
					this.MyLastException = new Exception("Cannot add new language. Please set the LCID first (remember that the languageId is not an auto increment field");
					return false;
				}
				return true;
			}
			#endregion
			#region Overridden Methods
			public override bool Save()
			{
				if (!CanSave())
					return false;
				// The separator is wrapped only for the write and restored afterwards whatever the
				// result, so the object keeps its bare value: "," is saved as "#,#" and then reset
				// to ",".
				string strThousandsSeparator = MyDbObject["ThousandsSeparator"].ValueAsString;
				MyDbObject["ThousandsSeparator"].Value = "#" + strThousandsSeparator + "#";
				bool bResult = false;
				if(MyDbObject.Id == 0)
					bResult = AddNewLanguage();
				else
				{
					bResult = MyDbObject.Save();
					if (!bResult)
						this.MyLastException = MyDbObject.LastException;
				}
				MyDbObject["ThousandsSeparator"].Value = strThousandsSeparator;
				return bResult;
			}
			public override bool Remove()
			{
				// The language's translation rows are deleted only after the base removal reports
				// success.
				if (base.Remove())
				{
					TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
					string strDelete = "DELETE FROM AV_Translation WHERE LanguageId=" + MyDbObject.Id;
					oQuery.Execute(strDelete);
					return true;
				}
				return false;
			}
			#endregion

			// Json Implementation
			public string ToJSON()
			{
				// Builds one object with id, name and isoLetter; the collection's ToJSON appends
				// one of these per language.
				JSONBuilder json = new JSONBuilder();
				json.OpenObject();
				json.Append("id", this.Id);
				json.Append("name", this.Name);
				json.Append("isoLetter", this.TwoISOLetter);
				json.CloseObject();
				return json.ToString();
			}
		}
		#endregion
	}
}
