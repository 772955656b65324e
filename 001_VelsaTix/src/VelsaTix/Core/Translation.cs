/*
 * Loads and edits the text translations stored for one language id in the translations table.
 * Instances are cached per language by GetTranslation, and the constructor fills an in-memory map
 * from translation key to TranslationItem. The indexer and ContainsKey read that map. Import reads
 * rows from the "Translation" sheet of a spreadsheet and turns changed or new keys into update or
 * insert statements run in one transaction. CopyFrom copies every row of another language under
 * this instance's language id. Failures are not thrown; they are kept in LastException and
 * reported through a false return or an early return.
 */
using System;
using System.Collections;
using System.Data;
using VelsaTix.DataAccessLayer;
using System.IO;
using VelsaTix.Export;
using System.Data.OleDb;
using HashList = MelveZo.HashList;
using MathUsefull = MelveZo.MathUsefull;
using Converter = MelveZo.Converter;
using Schemas = VelsaTix.DataAccessLayer.Schemas;


namespace VelsaTix.Core
{
    public class Translation
    {

        /// <summary>
        /// Holds the last failure from Load, Import or CopyFrom; it is only ever assigned on
        /// failure paths and never reset, so a later success leaves an older exception in place.
        /// </summary>
        private Exception m_MyLastException;
        /// <summary>
        /// Process-wide cache of Translation instances keyed by language id, filled lazily by
        /// GetTranslation.
        /// </summary>
        static private readonly Hashtable _translations = new Hashtable();
        private int m_nLanguageId = 2057;
        /// <summary>
        /// Map from translation key to a boxed TranslationItem for this language, filled by Load;
        /// reading a value out with a cast yields a copy of the struct.
        /// </summary>
        private HashList m_arrItems = new HashList();
        private const string EXPORT_FILENAME = "Translation_{0}{1}";
        private const string SHEET_MAIN = "Translation";
        private const string SHEET_PLUGIN = "Plug-In";
        private const string EXPORT_TITLE = "SyvonixVista Translation";
        private const string EXPORT_PLUGIN_TITLE = "Plug-In list";
        private const string EXPORT_VERSION = "2.0";
        private const string EXPORT_HEADER_KEY = "Key";
        private const string EXPORT_HEADER_VALUE = "Value";
        private const string EXPORT_HEADER_PLUGIN_ID = "SessionId of Plug-In";
        private const string EXPORT_HEADER_PLUGIN_NAME = "name of Plug-In";
        private const string EXPORT_HEADER_VERSION = "Version";

        #region Statics

        /// <summary>
        /// The first call for a language id constructs the instance, which loads from the database
        /// at once; every later call returns that same cached instance without reloading it.
        /// </summary>
        public static Translation GetTranslation(int languageId)
        {
            if (!_translations.ContainsKey(languageId))
            {
                _translations.Add(languageId, new Translation(languageId));
            }
            return (Translation)_translations[languageId];
        }


        #endregion

        #region TranslationItem struct

        /// <summary>
        /// One row of the translations table, held as a database field collection so that the same
        /// fields serve both as property storage and as the input to the insert and update queries.
        /// </summary>
        private struct TranslationItem
        {
            /// <summary>
            /// Filled by Init in a fixed order: key, value, language id, group, plug-in id,
            /// customized flag, version.
            /// </summary>
            private IDbFieldCollection m_arrFields;

            /// <summary>
            /// Each column is read as a string and then converted, so numeric and boolean columns
            /// go through Converter rather than typed reader access.
            /// </summary>
            public TranslationItem(IDataReader Record)
            {
                m_arrFields = DbObjectFactory.GetDbFieldCollection();

                string Key = Record[Schemas.Table.Translations.Key].ToString();
                string Value = Record[Schemas.Table.Translations.Value].ToString();
                int GroupId = Converter.ToInt(Record[Schemas.Table.Translations.Group].ToString());
                int LanguageId = Converter.ToInt(Record[Schemas.Table.Translations.LanguageId].ToString());
                int PlugInId = Converter.ToInt(Record[Schemas.Table.Translations.PluginId].ToString());
                bool IsCustomized = Converter.ToBoolean(Record[Schemas.Table.Translations.IsCustomized].ToString());
                int Version = Converter.ToInt(Record[Schemas.Table.Translations.Version].ToString());

                Init(Key, Value, LanguageId, GroupId, PlugInId, IsCustomized, Version);
            }
            public TranslationItem(string Key, string Value, int LanguageId, int GroupId, int PlugInId, bool IsCustomized, int Version)
            {
                m_arrFields = DbObjectFactory.GetDbFieldCollection();
                Init(Key, Value, LanguageId, GroupId, PlugInId, IsCustomized, Version);
            }
            /// <summary>
            /// Used by Import for spreadsheet rows: the group is set to -1 and the item is always
            /// marked as customized.
            /// </summary>
            public TranslationItem(string Key, string Value, int LanguageId, int PlugInId, int Version)
            {
                m_arrFields = DbObjectFactory.GetDbFieldCollection();

                // The application version with its dots removed becomes the default version, e.g.
                // "2.1.3" gives "213" and then 213; a non-zero Version argument replaces it.
                int iVersion = Converter.ToInt(VelsaTixApi.Application.Version.ToString().Replace(".", string.Empty));
                if (Version != 0) iVersion = Version;

                Init(Key, Value, LanguageId, -1, PlugInId, true, iVersion);
            }

            /// <summary>
            /// Adds one field per column; the Number type is used for the boolean flag as well as
            /// for the integers.
            /// </summary>
            private void Init(string Key, string Value, int LanguageId, int GroupId, int PlugInId, bool IsCustomized, int Version)
            {
                m_arrFields.Add(DbObjectFactory.GetDbField(Schemas.Table.Translations.Key, DbObjectFactory.eFieldType.Text, Key));
                m_arrFields.Add(DbObjectFactory.GetDbField(Schemas.Table.Translations.Value, DbObjectFactory.eFieldType.Text, Value));
                m_arrFields.Add(DbObjectFactory.GetDbField(Schemas.Table.Translations.LanguageId, DbObjectFactory.eFieldType.Number, LanguageId));
                m_arrFields.Add(DbObjectFactory.GetDbField(Schemas.Table.Translations.Group, DbObjectFactory.eFieldType.Number, GroupId));
                m_arrFields.Add(DbObjectFactory.GetDbField(Schemas.Table.Translations.PluginId, DbObjectFactory.eFieldType.Number, PlugInId));
                m_arrFields.Add(DbObjectFactory.GetDbField(Schemas.Table.Translations.IsCustomized, DbObjectFactory.eFieldType.Number, IsCustomized));
                m_arrFields.Add(DbObjectFactory.GetDbField(Schemas.Table.Translations.Version, DbObjectFactory.eFieldType.Number, Version));
            }

            /// <summary>
            /// The setters write into the shared field collection, so a change made through a
            /// property is carried into the next GetInsertQuery or GetUpdateQuery.
            /// </summary>
            public string Key
            {
                get { return m_arrFields[Schemas.Table.Translations.Key].ValueAsString; }
                set { m_arrFields[Schemas.Table.Translations.Key].Value = value; }
            }
            public string Value
            {
                get { return m_arrFields[Schemas.Table.Translations.Value].ValueAsString; }
                set { m_arrFields[Schemas.Table.Translations.Value].Value = value; }
            }
            public int LanguageId
            {
                get { return m_arrFields[Schemas.Table.Translations.LanguageId].ValueAsInt; }
                set { m_arrFields[Schemas.Table.Translations.LanguageId].Value = value; }
            }
            public int GroupId
            {
                get { return m_arrFields[Schemas.Table.Translations.Group].ValueAsInt; }
                set { m_arrFields[Schemas.Table.Translations.Group].Value = value; }
            }
            public int Version
            {
                get { return m_arrFields[Schemas.Table.Translations.Version].ValueAsInt; }
                set { m_arrFields[Schemas.Table.Translations.Version].Value = value; }
            }
            public int PlugInId
            {
                get { return m_arrFields[Schemas.Table.Translations.PluginId].ValueAsInt; }
                set { m_arrFields[Schemas.Table.Translations.PluginId].Value = value; }
            }
            public bool IsCustomized
            {
                get { return m_arrFields[Schemas.Table.Translations.IsCustomized].ValueAsBool; }
                set { m_arrFields[Schemas.Table.Translations.IsCustomized].Value = value; }
            }

            /// <summary>
            /// The insert statement is built from all fields added in Init, including group and
            /// customized flag.
            /// </summary>
            public string GetInsertQuery()
            {
                return Query.GetInsertQuery(Schemas.Table.Translations.TableName, m_arrFields);
            }

            /// <summary>
            /// The group field is flagged on this item's field collection and stays flagged
            /// afterwards, so the change persists for that item.
            /// </summary>
            public string GetUpdateQuery()
            {
                //impossible to update autoincrement file
                m_arrFields[Schemas.Table.Translations.Group].IsAutoIncrement = true;
                string strKey = Query.FormatString(Key);
                // Rows are matched by key and language id together, so the same key under another
                // language is left untouched.
                string strWhere = " WHERE " + Schemas.Table.Translations.Key + "='" + strKey + "' AND " + Schemas.Table.Translations.LanguageId + "=" + LanguageId.ToString();

                return Query.GetUpdateQuery(Schemas.Table.Translations.TableName, m_arrFields, strWhere);

            }
        }
        #endregion
        #region properties

        /// <summary>
        /// Falls back to the key itself when no translation is loaded, e.g. this["Save"] returns
        /// "Save" if that key has no row.
        /// </summary>
        public string this[string Key]
        {
            get
            {
                if (!m_arrItems.ContainsKey(Key)) return Key;
                return ((TranslationItem)m_arrItems[Key]).Value;
            }
        }

        public int LanguageId { get { return m_nLanguageId; } }

        /// <summary>
        /// Callers check this after a method returns false or leaves its work undone, since those
        /// methods do not throw on database or file errors.
        /// </summary>
        public Exception LastException { get { return m_MyLastException; } }
        #endregion

        #region init

        /// <summary>
        /// The database read happens inside the constructor, so building an instance costs a query
        /// and leaves the map empty if that query fails.
        /// </summary>
        public Translation(int languageId)
        {
            m_nLanguageId = languageId;
            Load();
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Load the language from database
        /// </summary>
        private void Load()
        {
            // Clearing first means a failed read leaves no keys at all, and the indexer then
            // returns every key unchanged.
            m_arrItems.Clear();

            Query query = QueryFactory.GetQuery();
            string strQuery = "SELECT * FROM " + Schemas.Table.Translations.TableName + " WHERE " + Schemas.Table.Translations.LanguageId + "=" + m_nLanguageId.ToString();

            // A null reader marks a failed query; the query's own exception is kept and the map
            // stays empty.
            IDataReader reader = query.GetReader(strQuery);
            if (reader == null)
            {
                m_MyLastException = query.LastException;
                return;
            }
            while (reader.Read())
            {
                string key = reader[Schemas.Table.Translations.Key].ToString();
                // When the table holds several rows with one key for this language, the first row
                // read is kept and the rest are ignored.
                if (!m_arrItems.ContainsKey(key))
                {
                    m_arrItems.Add(key, new TranslationItem(reader));
                }
            }
            reader.Close();
        }


        public string Export(ArrayList GroupIds)
        {
            return Export(GroupIds, new ArrayList());
        }
        public string Export(ArrayList GroupIds, ArrayList PlugIds)
        {
            throw new NotImplementedException("Export language is now deprecated");
        }

        private IExportDataTable GetExportDataMain(ArrayList GroupIds, ArrayList PlugIds)
        {

            IExportDataTable table = ExportDataTableFactory.GetDataTable(SHEET_MAIN);

            IExportDataRow row;

            row = table.NewRow();
            row.Add(ExportDataTableFactory.GetCell(EXPORT_TITLE));

            IExportDataCell cellVersion = ExportDataTableFactory.GetCell(EXPORT_VERSION);
            cellVersion.ForceValueAsText = true;
            row.Add(cellVersion);


            //Add an empty line
            table.NewRow();

            row = table.NewRow();
            row.Add(ExportDataTableFactory.GetCell(EXPORT_HEADER_KEY));
            row.Add(ExportDataTableFactory.GetCell(EXPORT_HEADER_VALUE));

            row.Add(ExportDataTableFactory.GetCell(EXPORT_HEADER_PLUGIN_ID));
            row.Add(ExportDataTableFactory.GetCell(EXPORT_HEADER_VERSION));

            string strWhereGroup = string.Empty;
            for (int i = 0; i < GroupIds.Count; i++)
            {
                if (strWhereGroup != string.Empty) strWhereGroup += " OR ";
                strWhereGroup += Schemas.Table.Translations.Group + "=" + Converter.ToInt(GroupIds[i].ToString()).ToString();
            }

            string strQuery = "SELECT * FROM " + Schemas.Table.Translations.TableName + " WHERE " + Schemas.Table.Translations.LanguageId + "=" + m_nLanguageId.ToString();
            if (strWhereGroup != string.Empty)
            {
                strQuery += " AND (" + strWhereGroup + ")";
            }

            string strSQLCondition = GetSQLConditionForPlugIn(PlugIds);
            if (strSQLCondition != string.Empty)
            {
                if (strWhereGroup != string.Empty)
                {
                    strQuery = "SELECT * FROM " + Schemas.Table.Translations.TableName + " WHERE " + Schemas.Table.Translations.LanguageId + "=" + m_nLanguageId.ToString() + " AND ((" + strWhereGroup + ") OR ";
                }
                else
                {
                    strQuery += " AND ";
                }
                strQuery += " (" + strSQLCondition + ")" + (strWhereGroup != string.Empty ? ")" : string.Empty);
            }

            strQuery += " ORDER BY " + Schemas.Table.Translations.Group + "," + Schemas.Table.Translations.Key;


            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(strQuery);
            if (reader != null)
            {
                while (reader.Read())
                {
                    row = table.NewRow();

                    IExportDataCell cell = ExportDataTableFactory.GetCell(reader[Schemas.Table.Translations.Key].ToString());
                    cell.ForceValueAsText = true;
                    row.Add(cell);

                    cell = ExportDataTableFactory.GetCell(reader[Schemas.Table.Translations.Value].ToString());
                    cell.ForceValueAsText = true;
                    row.Add(cell);
                    cell = ExportDataTableFactory.GetCell(reader[Schemas.Table.Translations.PluginId].ToString());
                    cell.ForceValueAsText = true;
                    row.Add(cell);
                    cell = ExportDataTableFactory.GetCell(reader[Schemas.Table.Translations.Version].ToString());
                    cell.ForceValueAsText = true;
                    row.Add(cell);
                }
                reader.Close();
            }

            return table;
        }

        private IExportDataTable GetExportDataPlugIn(ArrayList PlugIds)
        {
            if (PlugIds.Count == 0) return null;
            string strWhere = GetSQLConditionForPlugIn(PlugIds);
            if (strWhere != string.Empty)
            {
                strWhere = " WHERE " + strWhere;
            }
            string strQuery = "SELECT PlugInId, name FROM AV_PlugIns " + strWhere + " order By PlugInId";

            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(strQuery);
            if (reader != null)
            {
                IExportDataTable table = ExportDataTableFactory.GetDataTable(SHEET_PLUGIN);

                IExportDataRow row;

                row = table.NewRow();
                row.Add(ExportDataTableFactory.GetCell(EXPORT_PLUGIN_TITLE));


                //Add an empty line
                table.NewRow();

                row = table.NewRow();
                row.Add(ExportDataTableFactory.GetCell(EXPORT_HEADER_PLUGIN_ID));
                row.Add(ExportDataTableFactory.GetCell(EXPORT_HEADER_PLUGIN_NAME));

                row = table.NewRow();
                IExportDataCell cell = ExportDataTableFactory.GetCell("0");
                cell.ForceValueAsText = true;
                row.Add(cell);
                cell = ExportDataTableFactory.GetCell("SyvonixVista");
                cell.ForceValueAsText = true;
                row.Add(cell);

                bool bReturn = false;

                while (reader.Read())
                {
                    row = table.NewRow();
                    cell = ExportDataTableFactory.GetCell(reader["PlugInId"].ToString());
                    cell.ForceValueAsText = true;
                    row.Add(cell);
                    cell = ExportDataTableFactory.GetCell(reader["name"].ToString());
                    cell.ForceValueAsText = true;
                    row.Add(cell);
                    bReturn = true;
                }
                reader.Close();
                if (!bReturn) return null;
                return table;
            }

            return null;
        }

        private string GetSQLConditionForPlugIn(ArrayList PlugIds)
        {
            string strWherePlugIn = string.Empty;
            for (int i = 0; i < PlugIds.Count; i++)
            {
                if (strWherePlugIn != string.Empty) strWherePlugIn += " OR ";
                strWherePlugIn += Schemas.Table.Translations.PluginId + "=" + Converter.ToInt(PlugIds[i].ToString()).ToString();
            }

            return strWherePlugIn;
        }

        /// <summary>
        /// Import keys from XLS File
        /// </summary>
        /// <param name="ExcelFileName"></param>
        /// <returns></returns>
        public bool Import(string ExcelFileName)
        {
            // fake dmy file.
            string dmyfilename = ExcelFileName.ToLower().Replace(".xls".ToLower(), "~dmy.xls");

            // The second path passed to Open is derived from the lowercased file name with ".xls"
            // swapped for "~dmy.xls", e.g. "Lang.XLS" becomes "lang~dmy.xls"; an error while
            // opening is stored and reported as false.
            xlsgen.CoXlsEngine engine = new xlsgen.CoXlsEngine();

            xlsgen.IXlsWorkbook workbook = null;
            try
            {
                workbook = engine.Open(ExcelFileName, dmyfilename);
            }
            catch (Exception Ex)
            {
                m_MyLastException = Ex;
                return false;
            }

            // The worksheet is looked up by the same name used for the main sheet; without it
            // nothing is imported.
            xlsgen.IXlsWorksheet sheet = workbook[SHEET_MAIN];

            if (sheet == null)
            {
                m_MyLastException = new Exception("Cannot find the sheet 'Translation'");
                workbook.Close();
                engine = null;
                return false;
            }
            // Set of known plug-in ids from the plug-ins table, used below to allow inserts only
            // for keys that belong to a registered plug-in.
            Hashtable existingPlugIn = new Hashtable();
            Query query = QueryFactory.GetQuery();
            string strQuery = "SELECT * FROM AV_PlugIns";
            IDataReader reader = query.GetReader(strQuery);
            if (reader != null)
            {
                while (reader.Read())
                {
                    existingPlugIn.Add(reader["PlugInId"], true);
                }
                reader.Close();
            }


            // All statements are collected here and run together once the sheet has been read, so
            // nothing is written while rows are still being read.
            QueryTransaction transaction = new QueryTransaction();

            // The counter is raised before each read, so the first row read is 3; reading stops at
            // the first row whose key cell in column 1 is empty.
            int i = 2;//start on third line
            string strKey = "NonEmpty";
            while (strKey != string.Empty)
            {
                i++;
                strKey = sheet[i, 1];
                if (strKey == string.Empty)
                {
                    break;
                }
                // Title and header rows are recognised by their first cell and left out; every
                // other row supplies value, plug-in id and version from columns 2 to 4.
                if (strKey == EXPORT_TITLE || strKey == EXPORT_HEADER_KEY)
                {
                }
                else
                {
                    string strValue = sheet[i, 2];
                    string strPlugInId = sheet[i, 3];
                    int iPlugInId = 0;
                    // A cell that is not a number leaves the plug-in id at 0; the version below
                    // follows the same rule, and a 0 version then falls back to the application
                    // version.
                    if (MathUsefull.IsNumber(strPlugInId))
                    {
                        iPlugInId = Converter.ToInt(strPlugInId);
                    }
                    string strVersion = sheet[i, 4];
                    int iVersion = 0;
                    if (MathUsefull.IsNumber(strVersion))
                    {
                        iVersion = Converter.ToInt(strVersion);
                    }

                    TranslationItem item = new TranslationItem(strKey, strValue, LanguageId, iPlugInId, iVersion);
                    // A row with plug-in id 0 may only change keys that already exist for this
                    // language; new keys with plug-in id 0 are dropped.
                    if (item.PlugInId == 0 && !m_arrItems.ContainsKey(item.Key))
                    {
                        continue;
                    }
                    if (m_arrItems.ContainsKey(item.Key))
                    {
                        TranslationItem itemExist = (TranslationItem)m_arrItems[item.Key];
                        // An existing key is only updated when the sheet gives the same plug-in id
                        // as the loaded row, so a row cannot move a key to another plug-in.
                        if (itemExist.PlugInId != item.PlugInId)
                        {
                            continue;
                        }
                        if (itemExist.Value == item.Value) //Nothing to update to update
                        {
                            continue;
                        }

                        // The value compared above comes from the map built at load time, and the
                        // map is not changed by Import itself.
                        transaction.Add(item.GetUpdateQuery());
                    }
                    else
                    {
                        // Reached only for keys not loaded and a non-zero plug-in id, because
                        // plug-in id 0 with an unknown key was skipped above; unknown plug-in ids
                        // are dropped.
                        if (!existingPlugIn.ContainsKey(item.PlugInId))
                        {
                            continue;
                        }
                        transaction.Add(item.GetInsertQuery());
                    }
                }
            }
            // The workbook is closed before the transaction runs, so a database failure does not
            // leave the file open.
            workbook.Close();

            // Returns true when the transaction runs, even when every row was skipped and it holds
            // no statements.
            if (!query.Execute(transaction))
            {
                m_MyLastException = query.LastException;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Copy a language from an existing one
        /// </summary>
        /// <param name="languageId"></param>
        public void CopyFrom(int languageId)
        {
            // The table schema lets each copied row be rebuilt as a full field collection from the
            // reader.
            Query query = QueryFactory.GetQuery();

            Hashtable schema = query.GetSchemaTable(Schemas.Table.Translations.TableName);

            QueryTransaction transaction = new QueryTransaction();

            // The source language is the argument; the target is this instance's language id.
            string strQuery = "SELECT * FROM " + Schemas.Table.Translations.TableName + " WHERE " + Schemas.Table.Translations.LanguageId + "=" + languageId.ToString();

            IDataReader reader = query.GetReader(strQuery);
            if (reader == null)
            {
                m_MyLastException = query.LastException;
                return;
            }
            while (reader.Read())
            {
                // The field collection carries every column of the source row, so group, plug-in
                // id, customized flag and version are copied unchanged.
                IDbFieldCollection values = DbObjectFactory.GetDbFieldCollection(schema, reader);
                // Only the language id is replaced, e.g. copying from 1036 into an instance for
                // 2057 inserts each row again with language id 2057.
                values[Schemas.Table.Translations.LanguageId].Value = m_nLanguageId;
                transaction.Add(Query.GetInsertQuery(Schemas.Table.Translations.TableName, values));
            }
            reader.Close();
            // All inserts run in one transaction; a failure is stored in LastException, since the
            // method has no return value.
            if (!query.Execute(transaction))
            {
                m_MyLastException = query.LastException;
            }
        }

        /// <summary>
        /// Returns true if the specified key exist in the translation
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public bool ContainsKey(string Key)
        {
            // Checks only the keys loaded by Load for this instance.
            return m_arrItems.ContainsKey(Key);
        }

        #endregion

    }
}
