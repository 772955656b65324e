using System;
using System.Collections.Generic;
using System.Data.OleDb;
using TelneNo;

namespace MelveZo
{
	/// <summary>
	/// Summary description for Language.
	/// </summary>
	public class Language : DbObjectBase
	{
		private Int32 m_nLCId = 0;

		//***************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		public Language() : base()
		{
			Init("AV_Language", "LanguageId", "LanguageCaption");
		}

		//***************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		public Language(Int32 LanguageId)
		{
			Init("AV_Language", "LanguageId", "LanguageCaption", LanguageId);
		}

		//***************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		public Language(DbObjectComposite DBObject)
		{
			Init(DBObject);
		}

        //*************************************************************************************
        /// <summary>
        /// to get/set the decimal separator for this language
        /// </summary>
        public String DecimalSymbol
        {
            get { return m_MyDbObject["DecimalSymbol"].ValueAsString;}
            set { m_MyDbObject["DecimalSymbol"].Value = value; }
        }

		//*************************************************************************************
		/// <summary>
		/// to get/set the thousand separator for this language
		/// </summary>
		public String ThousandSeparator
		{
			get 
			{
                return m_MyDbObject["ThousandsSeparator"].ValueAsString.Replace("#", String.Empty);
			}

            set { m_MyDbObject["ThousandsSeparator"].Value = value; }
		}

        //*************************************************************************************
        /// <summary>
        /// to get/set if the language is written right to left
        /// </summary>
        public Boolean IsRightToLeft
        {
            get { return m_MyDbObject["IsRightToLeft"].ValueAsBool; }
            set { m_MyDbObject["IsRightToLeft"].Value = value; }
        }

		//*************************************************************************************
		/// <summary>
		/// to get/set if the language is disabled for this language
		/// </summary>
		public Boolean IsDisabled
		{
			get { return m_MyDbObject["IsDisabled"].ValueAsBool; }
            set { m_MyDbObject["IsDisabled"].Value = value; }
		}

		//*************************************************************************************
		/// <summary>
		/// Set the LCID
		/// </summary>
		public void SetLCID(Int32 LCID)
		{
			m_nLCId = LCID;
		}

		//*************************************************************************************
		/// <summary>
		/// Add a non auto increment language caption
		/// </summary>
		private Boolean AddNewLanguage() 
		{
			// The locale code becomes the primary key, so two languages with the same LCID cannot
			// both be inserted.
			m_MyDbObject["LanguageId"].Value = m_nLCId;

			m_MyDbObject["UserId"].Value = AppContext.GetUserId();
			m_MyDbObject["CreationDate"].Value = DateTime.Now.ToOADate();
			m_MyDbObject["UpdatedBy"].Value = AppContext.GetUserId();
			m_MyDbObject["UpdateDate"].Value = DateTime.Now.ToOADate();

            TelneNo.Query _query = QueryFactory.GetQuery();

            // Fields are taken from the live schema of AV_Language, so every column of the table
            // must exist in m_MyDbObject by name.
            IDbFieldCollection _fields = DbObjectFactory.GetDbFieldCollection(_query.GetSchemaTable("AV_Language"));
            for (Int32 i = 0; i < _fields.Count; i++)
            {
                _fields[i].Value = m_MyDbObject[_fields[i].Name].Value;
            }

            String _sQuery = Query.GetInsertQuery("AV_Language", _fields);
            Boolean _bResult = _query.Execute(_sQuery);

            if (_bResult)
            {
                AppSettings appSettings = AppSettings.GetInstance();

                // The same insert is replayed on the report database; its result is not checked,
                // so the main insert can succeed while the copy fails.
                TelneNo.Query _queryDest = QueryFactory.GetQuery(appSettings[AppSettings.eKey.DBReport]);
                _queryDest.Execute(_sQuery);

                //FORCE the translation to copy the translation from Standart language (English UK)
                Translation _trans = new Translation(m_nLCId);
                // New languages start with a copy of the English UK translations (LCID 2057).
                _trans.CopyFrom((Int32)eDefaultLanguage.EnglishUK);

                return true;
            }
            else
            {
                // On failure nothing is copied and no translations are made.
                m_MyLastException = _query.LastException;
                return false;
            }
		}

		//***************************************************************************
		/// <summary>
		/// Check if we can do save
		/// </summary>
		protected override Boolean CanSave()
		{
			// A new language needs a LCID set through SetLCID before saving, since it becomes the
			// key.
			if (m_MyDbObject.Id == 0 && m_nLCId == 0) 
			{
				// We can't save a new language because we don't have a valid LanguageId
				m_MyLastException = new System.Exception("Cannot add new language. Please set the LCID first (remember that the languageId is not an auto increment field");
				return false;
			}
			return true;
		}

		//***************************************************************************
		/// <summary>
		/// Save the language
		/// </summary>
		public override Boolean Save()
		{
			if (!CanSave())
				return false;

			// Format the ThousandsSeparator
			String _sRaw = m_MyDbObject["ThousandsSeparator"].ValueAsString;
			// The separator is stored wrapped in '#', so a space or an empty value survives in the
			// database; a space is kept as "# #". The getter strips the '#' back out.
			m_MyDbObject["ThousandsSeparator"].Value = "#" + _sRaw + "#";		

			Boolean _bResult = false;
			// Id 0 means the row is not yet stored; LanguageId is not auto-increment, so a new row
			// is inserted by hand under the LCID.
			if (m_MyDbObject.Id == 0)
			{
				_bResult = AddNewLanguage();
			}
			else
			{
				_bResult = m_MyDbObject.Save();
				if (!_bResult)
				{
					m_MyLastException = m_MyDbObject.LastException;
				}
			}
			// restore the ThousandsSeparator
			m_MyDbObject["ThousandsSeparator"].Value = _sRaw;
			return _bResult;
		}

		/// <summary>
		/// this function removes the Language and its translations
		/// </summary>
		public override Boolean Remove()
		{
			if (base.Remove())
			{
				TelneNo.Query _query = QueryFactory.GetQuery();
				// Translations are deleted only after the language row is removed; the result of
				// this delete is ignored and true is still returned.
				String		_sQuery = "DELETE FROM AV_Translation WHERE LanguageId=" + m_MyDbObject.Id;
				_query.Execute(_sQuery);

				return true;
			}
			return false; 
		}

        public enum eDefaultLanguage
        {
            EnglishUK = 2057,
            French = 1036,
		};
	}
}
