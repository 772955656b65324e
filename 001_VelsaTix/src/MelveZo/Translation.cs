/*
 * Holds one language's translations from AV_Translation in a table keyed by TranslationKey, and
 * moves them to and from spreadsheets. The constructor loads the rows, keeping the first one seen
 * for each key, and the indexer and ContainsKey read that table. Export writes the language's
 * rows, optionally filtered by group and plug-in ids, to an xls workbook in the temp directory. It
 * adds a plug-in sheet when plug-ins are requested and returns the path of a zip of the workbook.
 * Import reads the "Translation" sheet back, compares each row with the loaded items, runs the
 * resulting updates and inserts in one transaction and reloads the application's translations, as
 * CopyFrom also does after duplicating another language's rows.
 */
using System;
using System.Web;
using System.Data;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

using xlsgen;


namespace MelveZo
{
	public class Translation
	{
		/// <summary>
		/// Wraps one translation row as a field collection so it can produce its own insert and
		/// update statements. The three constructors differ only in where the seven values come
		/// from.
		/// </summary>
		private struct TranslationItem
		{
			private TelneNo.IDbFieldCollection m_arrFields;

			public TranslationItem(IDataReader Record)
			{
				m_arrFields = TelneNo.DbObjectFactory.GetDbFieldCollection();
				string Key = Record["TranslationKey"].ToString();
				string Value = Record["TranslationCaption"].ToString();
				int GroupId = Converter.ToInt(Record["TranslationGroupId"].ToString());
				int LanguageId = Converter.ToInt(Record["LanguageId"].ToString());
				int PlugInId = Converter.ToInt(Record["PlugInId"].ToString());
				bool IsCustomized = Converter.ToBoolean(Record["IsCustomized"].ToString());
				int Version = Converter.ToInt(Record["TranslationVersion"].ToString());
				Init(Key, Value, LanguageId, GroupId, PlugInId, IsCustomized, Version);
			}
			public TranslationItem(string Key, string Value, int LanguageId, int GroupId, int PlugInId, bool IsCustomized, int Version)
			{
				m_arrFields = TelneNo.DbObjectFactory.GetDbFieldCollection();
				Init(Key, Value, LanguageId, GroupId, PlugInId, IsCustomized, Version);
			}
			/// <summary>
			/// Used for imported rows: the group is set to -1 and the item is marked customized. A
			/// Version of 0 falls back to the application version with its dots removed (for
			/// example, 3.1.4 becomes 314); any other value is kept.
			/// </summary>
			public TranslationItem(string Key, string Value, int LanguageId, int PlugInId, int Version)
			{
				m_arrFields = TelneNo.DbObjectFactory.GetDbFieldCollection();
				int appVersion = Converter.ToInt(AppContext.ApplicationVersion.ToString().Replace(".", string.Empty));
				if (Version != 0)
				{
					appVersion = Version;
				}
				Init(Key, Value, LanguageId, -1, PlugInId, true, appVersion);
			}

			/// <summary>
			/// Field names match the AV_Translation columns, so the collection can be passed
			/// straight to the query builders.
			/// </summary>
			private void Init(string Key, string Value, int LanguageId, int GroupId, int PlugInId, bool IsCustomized, int Version)
			{
				m_arrFields.Add(TelneNo.DbObjectFactory.GetDbField("TranslationKey",TelneNo.DbObjectFactory.eFieldType.TEXT,Key));
				m_arrFields.Add(TelneNo.DbObjectFactory.GetDbField("TranslationCaption",TelneNo.DbObjectFactory.eFieldType.TEXT,Value));
				m_arrFields.Add(TelneNo.DbObjectFactory.GetDbField("LanguageId",TelneNo.DbObjectFactory.eFieldType.NUMBER,LanguageId));
				m_arrFields.Add(TelneNo.DbObjectFactory.GetDbField("TranslationGroupId",TelneNo.DbObjectFactory.eFieldType.NUMBER,GroupId));
				m_arrFields.Add(TelneNo.DbObjectFactory.GetDbField("PlugInId",TelneNo.DbObjectFactory.eFieldType.NUMBER,PlugInId));
				m_arrFields.Add(TelneNo.DbObjectFactory.GetDbField("IsCustomized",TelneNo.DbObjectFactory.eFieldType.NUMBER,IsCustomized));
				m_arrFields.Add(TelneNo.DbObjectFactory.GetDbField("TranslationVersion",TelneNo.DbObjectFactory.eFieldType.NUMBER,Version));
			}
			public string Key
			{
				get	{return m_arrFields["TranslationKey"].ValueAsString;}
				set	{m_arrFields["TranslationKey"].Value = value;}
			}
			public string Value
			{
				get	{return m_arrFields["TranslationCaption"].ValueAsString;}
				set	{m_arrFields["TranslationCaption"].Value = value;}
			}
			public int LanguageId
			{
				get	{return m_arrFields["LanguageId"].ValueAsInt;}
				set	{m_arrFields["LanguageId"].Value = value;}
			}
			public int GroupId
			{
				get	{return m_arrFields["TranslationGroupId"].ValueAsInt;}
				set	{m_arrFields["TranslationGroupId"].Value = value;}
			}
			public int Version
			{
				get	{return m_arrFields["TranslationVersion"].ValueAsInt;}
				set	{m_arrFields["TranslationVersion"].Value = value;}
			}
			public int PlugInId
			{
				get	{return m_arrFields["PlugInId"].ValueAsInt;}
				set	{m_arrFields["PlugInId"].Value = value;}
			}
			public bool IsCustomized
			{
				get	{return m_arrFields["IsCustomized"].ValueAsBool;}
				set	{m_arrFields["IsCustomized"].Value = value;}
			}
			
			public string GetInsertQuery()
			{
				return TelneNo.Query.GetInsertQuery("AV_Translation",m_arrFields);
			}

			/// <summary>
			/// The row is located by key and language id. The key goes through FormatString before
			/// being placed in quotes, and the group field is flagged as auto-increment before the
			/// update text is built.
			/// </summary>
			public string GetUpdateQuery()
			{
				m_arrFields["TranslationGroupId"].IsAutoIncrement = true;
				string ModifiedKey = TelneNo.Query.FormatString(Key);
				string strCondition = @" WHERE TranslationKey='" + ModifiedKey + @"' AND LanguageId=" + LanguageId;
				return TelneNo.Query.GetUpdateQuery("AV_Translation",m_arrFields,strCondition);
			}

		}



		#region constants
		const string EXPORT_FILENAME = "Translation_{0}{1}";
		const string SHEET_MAIN = "Translation";
		const string SHEET_PLUGIN = "Plug-In";
		const string EXPORT_TITLE = "SyvonixVista Translation";
		const string EXPORT_PLUGIN_TITLE = "Plug-In list";
		const string EXPORT_VERSION = "2.0";
		const string EXPORT_HEADER_KEY = "Key";
		const string EXPORT_HEADER_VALUE = "Value";
		const string EXPORT_HEADER_PLUGIN_ID = "SessionId of Plug-In";
		const string EXPORT_HEADER_PLUGIN_NAME = "name of Plug-In";
		const string EXPORT_HEADER_VERSION = "Version";
		#endregion

		#region private members
		private Exception m_MyLastException;
		/// <summary>
		/// Replaced by the constructor's argument before Load runs.
		/// </summary>
		private int m_nLanguageId = (int)LanguageFactory.eDefaultLanguage.EnglishUK;
		/// <summary>
		/// Maps TranslationKey to TranslationItem for the language loaded by Load.
		/// </summary>
		private HashList m_arrItems = new HashList();
		#endregion

		#region public members
		public Translation(int LanguageId)
		{
			m_nLanguageId = LanguageId;
			Load();
		}
		public string this[string Key]
		{
			get
			{
				// A key that wasn't loaded yields an empty string rather than an exception.
				if (!m_arrItems.ContainsKey(Key))
					return string.Empty;
				return ((TranslationItem)m_arrItems[Key]).Value;
			}
		}
		public int LanguageId
		{
			get { return m_nLanguageId; }
		}
		public Exception LastException
		{
			get { return m_MyLastException; }
		}
		#endregion

		#region private methods
		/// <summary>
		/// Clears the table, then reads this language's rows. If no reader is returned,
		/// LastException is set and the table stays empty. When several rows share a key, the first
		/// one read is kept.
		/// </summary>
		private void Load()
		{
			m_arrItems.Clear();
			TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
			string strQuery = @"SELECT * FROM AV_Translation WHERE LanguageId=" + m_nLanguageId;
			IDataReader rd = oQuery.GetReader(strQuery);
			if (rd == null)
			{
				m_MyLastException = oQuery.LastException;
				return ;
			}
			while(rd.Read())
			{
				string Key = rd["TranslationKey"].ToString();
				if (!m_arrItems.ContainsKey(Key))
					m_arrItems.Add(Key,new TranslationItem(rd));
			}
			rd.Close();
			
		}

		#region Export

		/// <summary>
		/// With no plug-in ids, the export is filtered by group only and has no plug-in sheet.
		/// </summary>
		public string Export(ArrayList GroupIds)
		{
			return Export(GroupIds, new ArrayList());
		}

		public string Export(ArrayList GroupIds, ArrayList PlugIds)
		{
			// For example, language 1036 writes Translation_1036.xls and then Translation_1036.zip
			// in the temp directory. File.Delete does nothing when the file is absent, so an
			// earlier export is simply replaced.
			string strPathAndFilename = AppContext.GetTempDirectory() + String.Format(EXPORT_FILENAME, m_nLanguageId, ".xls");
			File.Delete(strPathAndFilename);

			AlleVan.ExportToXlsGen oExport = new AlleVan.ExportToXlsGen(strPathAndFilename);
			AlleVan.IExportDataTable oExportDataTable = this.GetExportDataMain(GroupIds, PlugIds);
			oExport.AddSheet(oExportDataTable);

			AlleVan.IExportDataTable oPlugExportDataTable = this.GetExportDataPlugIn(PlugIds);
			if (oPlugExportDataTable != null)
			{
				oExport.AddSheet(oPlugExportDataTable);
			}
			// Closing the export finishes the xls file before it is zipped.
			oExport.Close();

			#region zip the xls file

			string zipedFilename = AppContext.GetTempDirectory() + String.Format(EXPORT_FILENAME, m_nLanguageId, ".zip");
			File.Delete(zipedFilename);
			Zipper oZipper = new Zipper(zipedFilename,strPathAndFilename);
			oZipper.Zip();
			#endregion

			return zipedFilename;

		}

		/// <summary>
		/// Layout: the title and export version on the first row, an empty row, the header row,
		/// then one row per translation ordered by group and key. The version and every data cell
		/// are forced to text so the spreadsheet doesn't reinterpret the values.
		/// </summary>
		private AlleVan.IExportDataTable GetExportDataMain(ArrayList GroupIds, ArrayList PlugIds)
		{

			AlleVan.IExportDataTable oExportDataTable = new AlleVan.ExportDataTable(SHEET_MAIN);

			AlleVan.IExportDataRow oExportDataRow = oExportDataTable.NewRow();
			oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_TITLE));
			AlleVan.IExportDataCell exportDataCellVersion = new AlleVan.ExportDataCell(EXPORT_VERSION);
			exportDataCellVersion.ForceValueAsText = true;
			oExportDataRow.Add(exportDataCellVersion);
			
			oExportDataTable.NewRow();
			oExportDataRow = oExportDataTable.NewRow();
			oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_HEADER_KEY));
			oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_HEADER_VALUE));
			oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_HEADER_PLUGIN_ID));
			oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_HEADER_VERSION));

			string strSQLGroupCondition = string.Empty;
			// Each id goes through Converter.ToInt, so the condition holds only numbers; ids 1 and
			// 2 give "TranslationGroupId=1 OR TranslationGroupId=2".
			for (int i=0; i < GroupIds.Count; i++)
			{
				if(strSQLGroupCondition != string.Empty) strSQLGroupCondition += " OR ";
				strSQLGroupCondition += "TranslationGroupId=" + Converter.ToInt(GroupIds[i].ToString());
			}
			string strQuery = @"SELECT * FROM AV_Translation WHERE LanguageId=" + m_nLanguageId;
			if(strSQLGroupCondition != string.Empty)
			{
				strQuery = strQuery + " AND (" + strSQLGroupCondition + ")";
			}
			string strSQLPlugCondition = GetSQLConditionForPlugIn(PlugIds);
			// With both lists, a row is selected if it matches a group or a plug-in: groups 1 and
			// 2 with plug-in 5 give "LanguageId=1036 AND ((TranslationGroupId=1 OR
			// TranslationGroupId=2) OR  (PlugInId=5))". With plug-ins only, the query becomes "AND
			// (PlugInId=5)"; with neither list, every row of the language is exported.
			if(strSQLPlugCondition != string.Empty)
			{
				if(strSQLGroupCondition != string.Empty)
				{
					strQuery = @"SELECT * FROM AV_Translation WHERE LanguageId=" + m_nLanguageId + " AND ((" + strSQLGroupCondition + ") OR ";
				}
				else
				{
					strQuery += " AND ";
				}
				strQuery = strQuery + " (" + strSQLPlugCondition + ")" + (strSQLGroupCondition != string.Empty ? ")" : string.Empty);
			}
			strQuery += " ORDER BY TranslationGroupId,TranslationKey";

			TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
			IDataReader reader = oQuery.GetReader(strQuery);
			// If the query returns no reader, the sheet keeps only its title and header rows.
			if (reader != null)
			{
				while(reader.Read())
				{
					AlleVan.IExportDataRow oTranslationExportDataRow = oExportDataTable.NewRow();
					AlleVan.IExportDataCell keyExportDataCell = new AlleVan.ExportDataCell(reader["TranslationKey"].ToString());
					keyExportDataCell.ForceValueAsText = true;
					oTranslationExportDataRow.Add(keyExportDataCell);
					AlleVan.IExportDataCell valueExportDataCell = new AlleVan.ExportDataCell(reader["TranslationCaption"].ToString());
					valueExportDataCell.ForceValueAsText = true;
					oTranslationExportDataRow.Add(valueExportDataCell);
					AlleVan.IExportDataCell plugInExportDataCell = new AlleVan.ExportDataCell(reader["PlugInId"].ToString());
					plugInExportDataCell.ForceValueAsText = true;
					oTranslationExportDataRow.Add(plugInExportDataCell);
					AlleVan.IExportDataCell versionExportDataCell = new AlleVan.ExportDataCell(reader["TranslationVersion"].ToString());
					versionExportDataCell.ForceValueAsText = true;
					oTranslationExportDataRow.Add(versionExportDataCell);
			    }
			    reader.Close();
			}

			return oExportDataTable;
		}



		/// <summary>
		/// Returns null when no plug-in ids are given, when the query returns no reader, or when
		/// none of the ids exists in AV_PlugIns. Otherwise the sheet has a title row, an empty row,
		/// a header, a fixed row for plug-in id 0 and one row per plug-in found.
		/// </summary>
		private AlleVan.IExportDataTable GetExportDataPlugIn(ArrayList PlugIds)
		{
			if (PlugIds.Count == 0)
			{
				return null;
			}

			string strSQLPlugCondition = GetSQLConditionForPlugIn(PlugIds);
			// PlugIds is non-empty here, so the condition has at least one term.
			if(strSQLPlugCondition != string.Empty)
			{
				strSQLPlugCondition = " WHERE " + strSQLPlugCondition;
			}
			string strQuery = "SELECT PlugInId, name FROM AV_PlugIns " + strSQLPlugCondition + " order By PlugInId";

			TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
			IDataReader reader = oQuery.GetReader(strQuery);
			
			if (reader != null)
			{
				AlleVan.IExportDataTable oExportDataTable = new AlleVan.ExportDataTable(SHEET_PLUGIN);

				AlleVan.IExportDataRow oExportDataRow = oExportDataTable.NewRow();
				oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_PLUGIN_TITLE));
			
				oExportDataTable.NewRow();
				oExportDataRow = oExportDataTable.NewRow();
				oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_HEADER_PLUGIN_ID));
				oExportDataRow.Add(new AlleVan.ExportDataCell(EXPORT_HEADER_PLUGIN_NAME));


				// SyvonixVista - the plug in of SyvonixVista itself is id 0
				AlleVan.IExportDataRow oSyvonixVistItemExportDataRow = oExportDataTable.NewRow();
				AlleVan.IExportDataCell plugInIdRow = new AlleVan.ExportDataCell("0");
				plugInIdRow.ForceValueAsText = true;
				oSyvonixVistItemExportDataRow.Add(plugInIdRow);
				AlleVan.IExportDataCell plugNameExportDataCell = new AlleVan.ExportDataCell("SyvonixVista");
				plugNameExportDataCell.ForceValueAsText = true;
				oSyvonixVistItemExportDataRow.Add(plugNameExportDataCell);
				bool hasPlugInData = false;

				while(reader.Read())
				{
					AlleVan.IExportDataRow oPlugExportDataRow = oExportDataTable.NewRow();
					AlleVan.IExportDataCell plugInIdExportDataCell = new AlleVan.ExportDataCell(reader["PlugInId"].ToString());
					plugInIdExportDataCell.ForceValueAsText = true;
					oPlugExportDataRow.Add(plugInIdExportDataCell);
					AlleVan.IExportDataCell plugNameExportDataCell2 = new AlleVan.ExportDataCell(reader["name"].ToString());
					plugNameExportDataCell2.ForceValueAsText = true;
					oPlugExportDataRow.Add(plugNameExportDataCell2);
					hasPlugInData = true;
				}
				reader.Close();
				// The fixed id 0 row alone doesn't count as data, so the sheet is dropped when no
				// listed plug-in was found.
				if (!hasPlugInData)
					return null;
				return oExportDataTable;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// return SQL condition like [PlugInId=1 OR PlugInId=2]
		/// </summary>
		private string GetSQLConditionForPlugIn(ArrayList PlugIds)
		{
			// Ids go through Converter.ToInt. An empty list gives an empty string, which callers
			// treat as no filter.
			string strSQLPlugCondition = string.Empty;
			for (int i=0; i < PlugIds.Count; i++)
			{
				if(strSQLPlugCondition != string.Empty) strSQLPlugCondition += " OR ";
				strSQLPlugCondition += "PlugInId=" + Converter.ToInt(PlugIds[i].ToString());
			}
			return strSQLPlugCondition;
		}

		#endregion

		#region Import

		/// <summary>
		/// Returns false with LastException set when the workbook can't be opened, the
		/// "Translation" sheet is missing or the transaction fails. Returns true after reloading
		/// the application's translations.
		/// </summary>
		public bool Import(string ExcelFileName)
		{
			string strTemporaryFile = ExcelFileName.ToLower().Replace(".xls".ToLower(), "~dmy.xls");
			// Creates the xlsgen engine.
			CoXlsEngine oEngine = new CoXlsEngine();
			IXlsWorkbook oWorkbook = null;
			try
			{
				oWorkbook = oEngine.Open(ExcelFileName,strTemporaryFile);
			}
			catch (Exception ex)
			{
				m_MyLastException = ex;
				return false;
			}
			IXlsWorksheet oSheet = oWorkbook[SHEET_MAIN];
			if (oSheet == null)
			{
				m_MyLastException = new System.Exception("Cannot find the sheet 'Translation'");
				oWorkbook.Close();
				oEngine = null;
				return false;
			}
			// Ids of existing plug-ins; a new key is accepted only for a plug-in found here.
			Hashtable htbPlugIds = new Hashtable();
			TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
			string strQuery = "SELECT * FROM AV_PlugIns";
			IDataReader reader = oQuery.GetReader(strQuery);
			
			if (reader != null)
			{
				while(reader.Read())
				{
					htbPlugIds.Add(reader["PlugInId"], true);
				}
				reader.Close();
			}
			TelneNo.QueryTransaction oTransaction = new TelneNo.QueryTransaction();

			// The counter advances before each read, so the first row index passed to the sheet is
			// 3. The first empty cell in column A ends the loop, and rows holding the export title
			// or the "Key" header are skipped, so a sheet written by Export reads back.
			int nCurrentRow = 2;
			string strKey = "NonEmpty";
			while(strKey != string.Empty)
			{
				nCurrentRow++;
				strKey = oSheet[nCurrentRow,1];	// column A
				if (strKey == string.Empty)
					break;
				if (strKey == EXPORT_TITLE || strKey == EXPORT_HEADER_KEY)
					continue;
				string strValue = oSheet[nCurrentRow,2];	// column B
				string strPlugInId = oSheet[nCurrentRow,3];	// column C
				// A non-numeric plug-in id or version cell counts as 0, and a version of 0 makes
				// the item take the application version.
				int nPlugInId = 0;
				if(MathUsefull.IsNumber(strPlugInId))
				{
					nPlugInId = Converter.ToInt(strPlugInId);
				}
				string strVersion = oSheet[nCurrentRow,4];	// column D
				int nVersion = 0;
				if(MathUsefull.IsNumber(strVersion))
				{
					nVersion = Converter.ToInt(strVersion);
				}

				TranslationItem translationItem = new TranslationItem(strKey, strValue, m_nLanguageId, nPlugInId, nVersion);

				// A key already loaded is updated only when its plug-in id matches and its caption
				// differs. A new key is inserted only when its plug-in id is non-zero and found in
				// AV_PlugIns. For example, a new key under plug-in 0 is ignored, and a loaded key
				// under another plug-in id is left as it is.
				if(translationItem.PlugInId != 0 || m_arrItems.ContainsKey(translationItem.Key))
				{
					if(m_arrItems.ContainsKey(translationItem.Key))
					{
						TranslationItem oDBTranslationItem = (TranslationItem)m_arrItems[translationItem.Key];
						if(oDBTranslationItem.PlugInId == translationItem.PlugInId)
						{
							if(oDBTranslationItem.Value != translationItem.Value)
							{
								oTransaction.Add(translationItem.GetUpdateQuery());
							}
						}
					}
					else if(htbPlugIds.ContainsKey(translationItem.PlugInId))
					{
						oTransaction.Add(translationItem.GetInsertQuery());
					}
				}
			}
			oWorkbook.Close();
			oEngine = null;
			// All queued statements run together as one transaction; on failure the translations
			// aren't reloaded.
			if (!oQuery.Execute(oTransaction))
			{
				m_MyLastException = oQuery.LastException;
				return false;
			}

			AppContext.ReloadTranslations();
			return true;
		}
		#endregion

		/// <summary>
		/// Reads every row of the source language, builds its fields from the table schema,
		/// replaces LanguageId with this object's id and queues an insert. The inserts run in one
		/// transaction, and only success triggers a reload of the application's translations;
		/// failure is reported only through LastException.
		/// </summary>
		public void CopyFrom(int LanguageId)
		{
			TelneNo.Query oQuery = TelneNo.QueryFactory.GetQuery();
			DataTable SchemaTable = oQuery.GetSchemaTable("AV_Translation");
			TelneNo.QueryTransaction oTransaction = new TelneNo.QueryTransaction();

			string strQuery = @"SELECT * FROM AV_Translation WHERE LanguageId=" + LanguageId;
			IDataReader rd = oQuery.GetReader(strQuery);
			while(rd.Read())
			{
				TelneNo.IDbFieldCollection Fields = TelneNo.DbObjectFactory.GetDbFieldCollection(SchemaTable, rd);
				Fields["LanguageId"].Value = m_nLanguageId;
				oTransaction.Add(TelneNo.Query.GetInsertQuery("AV_Translation",Fields));
			}
			rd.Close();
			if (!oQuery.Execute(oTransaction))
			{
				m_MyLastException = oQuery.LastException;
				return ;
			}
			AppContext.ReloadTranslations();
		}

		/// <summary>
		/// Checks the table as filled by Load at construction.
		/// </summary>
		public bool ContainsKey(string Key)
		{
			return m_arrItems.ContainsKey(Key);
		}
		#endregion
	}
}
