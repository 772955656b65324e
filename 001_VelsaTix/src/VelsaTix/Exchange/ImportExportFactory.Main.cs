/*
 * Exports the current survey's data to a zip bundle and imports such a bundle into the context's
 * survey. Export first builds one XML string per ticked entity, each root carrying the source
 * survey id and database GUID, and only then writes them as zip entries. Import loads every file
 * entry into a name-keyed XmlDocument and hands them to ImportProcess, which runs its steps in a
 * fixed order and stops at the first failure. Each step looks up an importation map, kept per
 * database GUID, source survey and target survey, to skip, override or re-insert rows imported
 * before. It also fills per-entity source-to-target id maps that later steps use to rewrite
 * references such as LSWU keys and calculated question keys. Failures set LastException and raise
 * OnError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Survey;

namespace VelsaTix.Exchange
{
    /// <summary>
    /// Main part of the bundle (.avbundle) export and import: a zip holding one XML entry per
    /// exported entity (entry name = key + ".xml", root element = key, one iDbFieldCollection a
    /// row), plus the export options entry that the import reads first.
    /// </summary>
    public static partial class ImportExportFactory
    {
        /// <summary>
        /// Each entity key is both the zip entry name (key plus ".xml") and that entry's root
        /// element name; the import finds entries by the name without extension, ignoring case.
        /// </summary>
        private const string KeyExportOptions = "exportOptions";
        private const string KeySurveyAndUsers = "surveyAndUsers";
        private const string KeyCalculatedQuestions = "calculatedQuestions";
        private const string KeyChartTemplates = "chartTemplates";
        private const string KeyPackages = "packages";
        private const string KeyPortfolios = "portfolios";
        private const string KeyProfileQuestions = "profileQuestions";
        private const string KeyScheduledTasks = "scheduledTasks";
        private const string KeySubPopulations = "subPopulations";
        private const string KeySurveySettings = "surveySettings";
        private const string KeyTabStyles = "tabStyles";
        private const string KeyWeightings = "weightings";
        private const string KeyXTabSettings = "xTabSettings";
        private const string KeyUsers = "users";
        private const string KeyGroups = "groups";
        private const string KeyCompanies = "companies";
        private const string KeyRights = "rights";
        private const string KeyContacts = "contacts";
        private const string KeyResources = "resources";
        private const string KeyPortfolioItems = "portfolioItems";
        private const string KeyPortfolioLinks = "portfolioLinks";
        private const string KeyPortfolioLinkThemes = "portfolioLinkThemes";
        private const string KeyPortfolioLinkAllowedEntities = "portfolioLinkAllowedEntities";
        private const string KeyPortfolioLinkDefaultEntities = "portfolioLinkDefaultEntities";
        private const string KeyPortfolioLinkVisibleEntities = "portfolioLinkVisibleEntities";
        private const string KeyPortfolioLinkResources = "portfolioLinkResources";
        private const string KeyUserSharing = "usersSharing";
        private const string KeyUserDefaultSharing = "usersDefaultSharing";
        /// <summary>
        /// Wraps a parent row's child rows inside the parent's serialized collection; the import
        /// passes this child element to the step's belonging-records handler.
        /// </summary>
        private const string KeyBelongingRecords = "belongingRecords";
        /// <summary>
        /// Attribute names written on each entity root by ExportTable; the import takes both values
        /// from the first root it meets that has the source survey id attribute.
        /// </summary>
        private const string KeySourceSurveyId = "sourceSurveyId";
        private const string KeyDatabaseGuid = "databaseGuid";

        /// <summary>
        /// Each call builds a new instance bound to the given context; nothing is shared between
        /// instances.
        /// </summary>
        public static IImportExport GetImportExport(IContext context)
        {
            return new ImportExport(context);
        }

        public static IExportOptions GetExportOptions()
        {
            return new ExportOptions();
        }

        public static IImportOptions GetImportOptions()
        {
            return new ImportOptions();
        }

        private partial class ImportExport
        {
            /// <summary>
            /// Supplies the survey and the user for both directions; Export and Import return a
            /// failure when it or its survey is null.
            /// </summary>
            private readonly IContext _context;

            public ImportExport(IContext context)
            {
                _context = context;
            }

            /// <summary>
            /// Set by Fail, or copied from the import process when a failed import left an
            /// exception there.
            /// </summary>
            public Exception LastException { get; private set; }

            /// <summary>
            /// Raised synchronously on the calling thread; with no handler attached the message is
            /// simply dropped.
            /// </summary>
            public event ImportExportMessageEvent OnMessage;
            public event ImportExportMessageEvent OnError;
            public event ImportExportMessageEvent OnWarning;

            private void WriteMessage(string message)
            {
                if (OnMessage != null)
                    OnMessage(this, message);
            }

            private void WriteError(string message)
            {
                if (OnError != null)
                    OnError(this, message);
            }

            private void WriteWarning(string message)
            {
                if (OnWarning != null)
                    OnWarning(this, message);
            }

            /// <summary>
            /// Records the message as LastException, raises OnError and returns false, so callers
            /// can end with "return Fail(...)".
            /// </summary>
            private bool Fail(string message)
            {
                LastException = new Exception(message);
                WriteError(message);
                return false;
            }

            /// <summary>
            /// Writes the survey's rows of each ticked entity into the bundle.
            /// </summary>
            public bool Export(Stream outputStream, IExportOptions options)
            {
                // An invalid options object reports its own LastException message; when it has
                // none, the text "No export options" is used even though options were given.
                if (options == null || !options.ValidateOptions())
                    return Fail(options != null && options.LastException != null ? options.LastException.Message : "No export options");
                if (_context == null || _context.Survey == null)
                    return Fail("No survey selected");

                // The owner value matched by the survey-scoped entities below.
                int surveyId = _context.Survey.Id;
                // Entry order is kept into the zip, with the export options first.
                var entries = new List<KeyValuePair<string, string>>();
                // The export options go in unconditionally, since Import refuses a bundle without
                // them.
                entries.Add(new KeyValuePair<string, string>(KeyExportOptions, options.ToXml()));
                // the survey's own properties, which the import's "Survey" rule reads
                entries.Add(ExportTable(ImportProcess.KeySurvey, Table.Surveys, "SurveyId", surveyId));

                if (options.CalculatedQuestions) entries.Add(ExportTable(KeyCalculatedQuestions, Table.CalculatedQuestions, "SurveyId", surveyId));
                if (options.SubPopulations) entries.Add(ExportTable(KeySubPopulations, Table.SubPopulations, "SurveyId", surveyId));
                if (options.Weightings) entries.Add(ExportTable(KeyWeightings, Table.Weightings, "SurveyId", surveyId));
                if (options.ProfileQuestions) entries.Add(ExportTable(KeyProfileQuestions, Table.ProfileQuestions, "SurveyId", surveyId));
                // Packages carry their removed items as belonging rows, found through each package
                // row's id.
                if (options.Packages) entries.Add(ExportTable(KeyPackages, Table.SurveyPackages, "SurveyId", surveyId, Table.SurveyPackages, Table.SurveyPackageRemovedItems, Table.SurveyPackageRemovedItems.PackageId));
                if (options.ScheduledTasks) entries.Add(ExportTable(KeyScheduledTasks, Table.Tasks, "SurveyId", surveyId));
                // Survey settings are the survey's rows of the GroupSurveyPackages table.
                if (options.SurveySettings) entries.Add(ExportTable(KeySurveySettings, Table.GroupSurveyPackages, "SurveyId", surveyId));
                // Portfolios carry their items as belonging rows, found through each portfolio
                // row's id.
                if (options.Portfolios) entries.Add(ExportTable(KeyPortfolios, Table.Portfolios, "SurveyId", surveyId, Table.Portfolios, Table.PortfolioItems, Table.PortfolioItems.PortfolioId));
                // table styles and chart templates belong to users, not surveys: those of the exporting user
                if (options.TabStyles) entries.Add(ExportTable(KeyTabStyles, Table.TabStyles, "UserId", _context.User.Id));
                if (options.ChartTemplates) entries.Add(ExportTable(KeyChartTemplates, Table.ChartTemplates, "UserId", _context.User.Id));
                if (options.XTabSettings) entries.Add(ExportTable(KeyXTabSettings, Table.XTabSettings, "SurveyId", surveyId));

                // ExportTable yields a null value after a failed read (Fail has already run), so
                // the export stops here before the zip is opened and the output stream stays
                // untouched.
                foreach (var entry in entries)
                    if (entry.Value == null)
                        return false;

                using (var zip = new ZipOutputStream(outputStream))
                {
                    // Disposing the zip must not close the caller's stream; the caller owns it.
                    zip.IsStreamOwner = false;
                    foreach (var entry in entries)
                    {
                        WriteMessage("Exporting " + entry.Key);
                        // Each entry is written as UTF-8; a key of "weightings" becomes the entry
                        // "weightings.xml".
                        byte[] data = Encoding.UTF8.GetBytes(entry.Value);
                        zip.PutNextEntry(new ZipEntry(entry.Key + ".xml"));
                        zip.Write(data, 0, data.Length);
                        zip.CloseEntry();
                    }
                    // Finish writes the zip central directory; without it the bundle cannot be
                    // read back.
                    zip.Finish();
                }
                return true;
            }

            /// <summary>
            /// Overload for an entity with no belonging table.
            /// </summary>
            private KeyValuePair<string, string> ExportTable(string key, ITableSchemaBase table, string ownerField, int ownerId)
            {
                return ExportTable(key, table, ownerField, ownerId, null, null, null);
            }

            /// <summary>
            /// One entity: its root element holds one iDbFieldCollection a row whose owner field
            /// (the survey, or the user) is the given id; the rows of a belonging table (package
            /// removed items, portfolio items) go inside their parent's collection.
            /// </summary>
            private KeyValuePair<string, string> ExportTable(string key, ITableSchemaBase table, string ownerField, int ownerId,
                ITableSchemaEntity belongingParent, ITableSchemaBase belongingTable, string belongingParentField)
            {
                // Only the GUID is escaped; the key is a constant and the survey id is a number.
                var xml = new StringBuilder();
                xml.Append("<" + key + " " + KeySourceSurveyId + "=\"" + _context.Survey.Id + "\" " + KeyDatabaseGuid + "=\"" +
                    SecurityElementEscape(SourceDatabaseGuid()) + "\">\r\n");
                // The table and field names are joined into the SQL, and only the owner id goes in
                // as a parameter.
                var rows = ReadRows(table, "SELECT * FROM " + table.TableName + " WHERE " + ownerField + "=@OwnerId", "@OwnerId", ownerId);
                // A null value tells Export that a read failed; Fail has already recorded why.
                if (rows == null)
                    return new KeyValuePair<string, string>(key, null);
                foreach (IDbFieldCollection row in rows)
                {
                    string belongings = "";
                    if (belongingTable != null)
                    {
                        // One query per parent row, keyed by the value of the parent's id field.
                        var children = ReadRows(belongingTable, "SELECT * FROM " + belongingTable.TableName + " WHERE " + belongingParentField + "=@ParentId",
                            "@ParentId", row[belongingParent.Id].ValueAsInt);
                        if (children == null)
                            return new KeyValuePair<string, string>(key, null);
                        var belongingXml = new StringBuilder("<" + KeyBelongingRecords + ">");
                        foreach (IDbFieldCollection child in children)
                            belongingXml.Append(child.SerializeToXml());
                        // A parent with no children still gets an empty wrapper element; without a
                        // belonging table the row gets an empty string.
                        belongings = belongingXml.Append("</" + KeyBelongingRecords + ">").ToString();
                    }
                    // Each row's collection is followed by a line break, giving one row per line
                    // inside the root.
                    xml.Append(row.SerializeToXml(belongings)).Append("\r\n");
                }
                xml.Append("</" + key + ">");
                return new KeyValuePair<string, string>(key, xml.ToString());
            }

            /// <summary>
            /// Runs a single-parameter query and turns every row into a field collection of the
            /// table's schema. Returns null after Fail when the reader can't be opened, and an
            /// empty list when no row matches.
            /// </summary>
            private List<IDbFieldCollection> ReadRows(ITableSchemaBase table, string sql, string parameterName, int value)
            {
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(sql, new Hashtable { { parameterName, value } });
                if (reader == null)
                {
                    Fail("Could not read " + table.TableName + ": " + (query.LastException != null ? query.LastException.Message : ""));
                    return null;
                }
                var rows = new List<IDbFieldCollection>();
                try
                {
                    // All rows are read into memory before the reader closes; the finally closes
                    // it even when building a collection throws.
                    while (reader.Read())
                        rows.Add(DbObjectFactory.GetDbFieldCollection(table.InternalSchema, reader));
                }
                finally
                {
                    reader.Close();
                }
                return rows;
            }

            /// <summary>
            /// The database's GUID (AV_DatabaseVersion), empty when the settings hold none.
            /// </summary>
            private static string SourceDatabaseGuid()
            {
                // A NullReferenceException while reading the setting gives an empty GUID instead
                // of failing the export.
                try
                {
                    return AppSettings.GetInstance()[AppSettings.eKey.VerdbGUID] ?? "";
                }
                catch (NullReferenceException)
                {
                    return "";
                }
            }

            private static string SecurityElementEscape(string value)
            {
                // Makes the value fit in an XML attribute; null becomes an empty string.
                return System.Security.SecurityElement.Escape(value ?? "");
            }

            /// <summary>
            /// Reads the bundle's entries, then runs the import steps into the context's survey.
            /// </summary>
            public bool Import(Stream inputStream, IImportOptions options)
            {
                // Validation mirrors Export: the options' own message when there is one, a fixed
                // text otherwise.
                if (options == null || !options.ValidateOptions())
                    return Fail(options != null && options.LastException != null ? options.LastException.Message : "No import options");
                if (_context == null || _context.Survey == null)
                    return Fail("No survey selected");

                // Case-insensitive, so "Users.xml" and "users.xml" both answer to the key "users".
                var entries = new Dictionary<string, XmlDocument>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // Any error while reading the zip or parsing an entry's XML fails the whole
                    // import before anything is written.
                    using (var zip = new ZipInputStream(inputStream))
                    {
                        // Disposing the zip reader must leave the caller's stream open.
                        zip.IsStreamOwner = false;
                        ZipEntry entry;
                        while ((entry = zip.GetNextEntry()) != null)
                        {
                            // Directory entries carry no XML and are skipped.
                            if (!entry.IsFile) continue;
                            var doc = new XmlDocument();
                            // ZipInputStream reads only the current entry's data, so Load stops at
                            // the end of this entry.
                            doc.Load(zip);
                            // Folder paths are dropped ("data/users.xml" gives "users"); a later
                            // entry with the same name replaces an earlier one.
                            entries[Path.GetFileNameWithoutExtension(entry.Name)] = doc;
                        }
                    }
                }
                catch (Exception e)
                {
                    return Fail("The file is not a valid bundle: " + e.Message);
                }

                // Checked here because the ImportProcess constructor reads this entry directly.
                if (!entries.ContainsKey(KeyExportOptions))
                    return Fail("The bundle holds no export options");

                // The process raises its messages and errors through this instance's events.
                var process = new ImportProcess(this, _context, options, entries);
                bool result = process.Run();
                // The process's exception, when it has one, replaces any exception already held
                // here.
                if (!result && process.LastException != null)
                    LastException = process.LastException;
                return result;
            }

            private partial class ImportProcess
            {
                /// <summary>
                /// Also used by Export as the key of the survey's own properties.
                /// </summary>
                internal const string KeySurvey = "survey";
                internal const string KeySurveySettings = ImportExportFactory.KeySurveySettings;

                /// <summary>
                /// The owning ImportExport, whose WriteMessage reports progress.
                /// </summary>
                private readonly ImportExport _parentProcess;
                private readonly IContext _context;
                private readonly IImportOptions _options;
                /// <summary>
                /// The options the bundle was exported with, read back from its export options
                /// entry.
                /// </summary>
                private readonly IExportOptions _sourceExportOptions;
                private readonly Dictionary<string, XmlDocument> _entries;
                /// <summary>
                /// Zero when no entity root carries the attribute or its value is not an integer.
                /// </summary>
                private readonly int _sourceSurveyId;
                /// <summary>
                /// Empty when no entity root carries the attributes.
                /// </summary>
                private readonly string _sourceDatabaseGuid = "";
                private readonly IImportationMap _importationMap;
                private readonly List<int> _importedPortfolioLinksSourceId = new List<int>();
                /// <summary>
                /// Zero when the target survey has no data source.
                /// </summary>
                private readonly int _currentCategoryId;

                public ImportProcess(ImportExport parent, IContext context, IImportOptions options, Dictionary<string, XmlDocument> entries)
                {
                    _parentProcess = parent;
                    _context = context;
                    _options = options;
                    _entries = entries;
                    // The Import method has already checked that this entry exists.
                    _sourceExportOptions = new ExportOptions(entries[KeyExportOptions].DocumentElement);
                    // Entries written by ExportTable all carry the same two attributes, so the
                    // first root that has them is enough.
                    foreach (XmlDocument doc in entries.Values)
                    {
                        XmlElement root = doc.DocumentElement;
                        if (root == null || !root.HasAttribute(KeySourceSurveyId)) continue;
                        // TryParse leaves zero in the field when the value is not an integer.
                        int.TryParse(root.GetAttribute(KeySourceSurveyId), out _sourceSurveyId);
                        // GetAttribute returns an empty string when the GUID attribute is absent.
                        _sourceDatabaseGuid = root.GetAttribute(KeyDatabaseGuid);
                        break;
                    }
                    // the target survey's category (its first data source), which imported weightings and script keys take
                    TalraRelDataSource category = context.Survey.DataSource;
                    _currentCategoryId = category != null ? category.Id : 0;
                    // The map is scoped by the source GUID, the source survey and the target
                    // survey, so imports from other sources are not seen as earlier imports.
                    _importationMap = new ImportationMap(_sourceDatabaseGuid, _sourceSurveyId, context.Survey.Id);
                    // EntitiesFinder.All is static, so its per-entity id maps outlive a single
                    // import; clearing them keeps ids from an earlier import out of this one.
                    EntitiesFinder.Init(_importationMap);
                    foreach (EntitiesFinder finder in EntitiesFinder.All.Values)
                        finder.Map.Clear();
                }

                /// <summary>
                /// The steps in the order their cross references need.
                /// </summary>
                public bool Run()
                {
                    // The && chain short-circuits, so the first step that returns false ends the
                    // import and no later step runs. A step can only translate a source id that an
                    // earlier step has put into its finder's map, so moving a step can leave
                    // references pointing at source ids. For example, GetTargetUserId relies on
                    // ImportUsers having run before it.
                    return ImportSurveyProperties() && ImportRights() && ImportCompanies() && ImportGroups() && ImportUsers()
                        && ImportUsersContacts() && ImportUserSurveySettings() && ImportCalculatedQuestions() && ImportSubPopulations()
                        && ImportWeightings() && ImportProfilesQuestions() && ImportPackages() && ImportTasks() && ImportTabStyles()
                        && ImportChartTemplates() && ImportXTabSettings() && ImportPortfolios() && ImportPortfolioItems()
                        && ImportResources() && ImportPortfolioLinkThemes() && ImportPortfolioLinks() && ImportPortfolioLinkAllowedEntities()
                        && ImportPortfolioLinkDefaultEntities() && ImportPortfolioLinkVisibleEntities() && ImportPortfolioLinkResources()
                        && ImportUsersSharing() && ImportDefaultUsersSharing();
                }

                /// <summary>
                /// Returns the root of the named entry; a missing entry or an empty document
                /// records an exception and returns null, which ImportItems turns into a failed
                /// step.
                /// </summary>
                private XmlNode GetXmlNodeByEntity(string keyFile, string friendlyName)
                {
                    XmlDocument doc;
                    if (!_entries.TryGetValue(keyFile, out doc) || doc.DocumentElement == null)
                    {
                        SetException("The bundle holds no " + friendlyName);
                        return null;
                    }
                    return doc.DocumentElement;
                }

                private XmlNode GetXmlNodeByEntity(EntitiesFinder finder)
                {
                    return GetXmlNodeByEntity(finder.KeyFile, finder.FriendlyName);
                }

                /// <summary>
                /// Users come with the bundle only when survey and users are imported; otherwise every
                /// row belongs to the importing user.
                /// </summary>
                private int GetTargetUserId(int sourceUserId)
                {
                    // Zero means no user and stays zero.
                    if (sourceUserId == 0)
                        return 0;
                    // Example: with survey and users imported, source user 12 mapped to 40 gives
                    // 40; an unmapped source user 13, or any user without that option, gives the
                    // importing user's id.
                    if (_options.ImportSurveyAndUsers)
                    {
                        int? target = EntitiesFinder.All[Table.Users.InternalEntityName].GetTargetId(sourceUserId);
                        if (target.HasValue)
                            return target.Value;
                    }
                    return _context.User.Id;
                }

                /// <summary>
                /// The rule is allowed when survey and users are imported or the caller allows it;
                /// it overrides existing rows when OverrideSurveyData is set and skips them
                /// otherwise.
                /// </summary>
                private IImportOptionsRule GetImportSurveyAndUsersRule(bool allowed)
                {
                    return new ImportOptionsRule(_options.ImportSurveyAndUsers || allowed)
                    {
                        Mode = _options.OverrideSurveyData ? ImportMode.Override : ImportMode.Skip
                    };
                }

                /// <summary>
                /// A script (or a question key) of the source survey is pointed at the target survey:
                /// its category and calculated question keys alike.
                /// </summary>
                private string AdaptSyvonixScript(string script)
                {
                    // The category pass runs first and leaves negative categories untouched, so
                    // the calculated-question keys (category -1) are still intact for the second
                    // pass.
                    return UpdateCalculatedQuestionInScript(UpdateCategoryInScript(script));
                }

                /// <summary>
                /// Question keys as the script adaptor reads them ("category|question", then an optional
                /// "@...@n" or ":n"); calculated questions have the category -1.
                /// </summary>
                private static readonly Regex QuestionKey = new Regex(@"(?<![\w|-])(-?\d+)\|(-?\d+)");

                /// <summary>
                /// The LSWU keys of a definition ("level;sub-population;weighting;universe", as
                /// ItemProperties writes them) are pointed at the sub-populations and weightings
                /// imported into the target survey; ids with no counterpart stay.
                /// </summary>
                private string AdaptLSWU(string value)
                {
                    // Only the first Key in each LSWU tag is rewritten; the level is kept, and the
                    // text after the four numbers is left as is. Example: Key="2;15;7;-1" with
                    // sub-population 15 mapped to 31 and nothing else mapped gives "2;31;7;-1".
                    return Regex.Replace(value, "(<LSWU\\b[^>]*\\bKey=\")(-?\\d+);(-?\\d+);(-?\\d+);(-?\\d+)", match =>
                        match.Groups[1].Value + match.Groups[2].Value
                        + ";" + GetTargetId(Table.SubPopulations, match.Groups[3].Value)
                        + ";" + GetTargetId(Table.Weightings, match.Groups[4].Value)
                        + ";" + GetTargetId(Table.SubPopulations, match.Groups[5].Value));
                }

                private static int GetTargetId(ITableSchemaEntity table, string sourceId)
                {
                    // The text comes from a regex digit group, so only a value beyond the int
                    // range can make Parse throw (an OverflowException).
                    int id = int.Parse(sourceId);
                    // When the finder has no target id for the source id, the source id is kept.
                    return EntitiesFinder.All[table.InternalEntityName].GetTargetId(id) ?? id;
                }

                private string AdaptPortfolioItem(string definition)
                {
                    // The LSWU keys are adapted first, then the question keys of the same text.
                    return AdaptSyvonixScript(AdaptLSWU(definition));
                }

                /// <summary>
                /// The keys of questions of a category name the target survey's category instead.
                /// </summary>
                private string UpdateCategoryInScript(string script)
                {
                    // Example with target category 5: "3|12" becomes "5|12", while "-1|4" is
                    // unchanged. With no data source the category becomes 0.
                    return QuestionKey.Replace(script, match => match.Groups[1].Value.StartsWith("-")
                        ? match.Value : _currentCategoryId + "|" + match.Groups[2].Value);
                }

                /// <summary>
                /// The keys of calculated questions name those imported into the target survey; ids
                /// with no counterpart stay.
                /// </summary>
                private string UpdateCalculatedQuestionInScript(string script)
                {
                    // Only category exactly "-1" is touched. Example: "-1|4" with calculated
                    // question 4 mapped to 9 becomes "-1|9", and "-2|4" stays.
                    return QuestionKey.Replace(script, match => match.Groups[1].Value != "-1"
                        ? match.Value : "-1|" + GetTargetId(Table.CalculatedQuestions, match.Groups[2].Value));
                }

                /// <summary>
                /// Both the source and the current user id are the importing user's id; the source
                /// survey and GUID come from the bundle.
                /// </summary>
                private IImportationMapItem CreateNewMapItem(string entityType, int sourceEntityId, int currentEntityId)
                {
                    return new ImportationMapItem
                    {
                        DatabaseGuid = _sourceDatabaseGuid,
                        SourceSurveyId = _sourceSurveyId,
                        CurrentSurveyId = _context.Survey.Id,
                        SourceUserId = _context.User.Id,
                        CurrentUserId = _context.User.Id,
                        EntityType = entityType,
                        SourceEntityId = sourceEntityId,
                        CurrentEntityId = currentEntityId
                    };
                }

                /// <summary>
                /// Returns true unless the step failed; an empty result, for example from a
                /// disallowed rule, counts as success.
                /// </summary>
                private bool ImportItems(EntitiesFinder finder, IImportOptionsRuleBase rule, bool sourceExported)
                {
                    return ImportItems(finder, rule, sourceExported, null);
                }

                private bool ImportItems(EntitiesFinder finder, IImportOptionsRuleBase rule, bool sourceExported,
                    Func<IDbFieldCollection, IDbFieldCollection, ImportAction> callback)
                {
                    // By default a new row and an overriding row both start as a clone of the
                    // deserialized fields.
                    return ImportItems(finder, rule, sourceExported,
                        fields => fields.Clone(), (fields, item) => fields.Clone(), null, callback) != null;
                }

                private IList<IDbFieldCollection> ImportItems(EntitiesFinder finder, IImportOptionsRuleBase rule, bool sourceExported,
                    CreateNewRecord createNew, UpdateExistingRecord updateExisting, ManageBelongingRecords manageBelongings)
                {
                    return ImportItems(finder, rule, sourceExported, createNew, updateExisting, manageBelongings, null);
                }

                /// <summary>
                /// Imports the rows of one entity: a row already imported (importation map) is skipped,
                /// overridden or duplicated as the rule says; a new one is inserted, mapped and, outside
                /// a survey-and-users import, shared with the chosen permissions. Returns the rows
                /// written, or null on failure.
                /// </summary>
                private IList<IDbFieldCollection> ImportItems(EntitiesFinder finder, IImportOptionsRuleBase rule, bool sourceExported,
                    CreateNewRecord createNew, UpdateExistingRecord updateExisting, ManageBelongingRecords manageBelongings,
                    Func<IDbFieldCollection, IDbFieldCollection, ImportAction> callback)
                {
                    // A disallowed rule or an entity the source didn't export gives an empty list,
                    // which counts as success so the Run chain goes on.
                    var written = new List<IDbFieldCollection>();
                    if (!rule.Allowed || !sourceExported)
                        return written;

                    _parentProcess.WriteMessage("Importing " + finder.FriendlyName);
                    // A missing entry at this point, with the rule allowed and the source
                    // exported, fails the step.
                    XmlNode root = GetXmlNodeByEntity(finder);
                    if (root == null)
                        return null;

                    ITableSchemaEntity table = finder.Table;
                    IImportOptionsRule modeRule = rule as IImportOptionsRule;
                    // A rule that carries no mode is treated as Skip.
                    ImportMode mode = modeRule != null ? modeRule.Mode : ImportMode.Skip;
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        // Only element children are rows; whitespace and comments are skipped.
                        if (node.NodeType != XmlNodeType.Element) continue;
                        var fields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);
                        if (!fields.DeserializeFromXml(node))
                        {
                            SetException("Could not deserialized fields of the " + finder.FriendlyName + "\r\n" + node.OuterXml);
                            return null;
                        }
                        // The id the row had in the source database, the key for both the
                        // importation map and the finder map.
                        int sourceId = fields[table.Id].ValueAsInt;
                        IList<IImportationMapItem> existing = _importationMap.Find(table.InternalEntityName, sourceId);
                        // When several earlier imports match, the first one returned is used.
                        IImportationMapItem existingItem = existing != null && existing.Count > 0 ? existing[0] : null;
                        // A skipped row still records its earlier target id in the finder map, so
                        // later steps can resolve references to it.
                        if (existingItem != null && mode == ImportMode.Skip)
                        {
                            if (!finder.Map.ContainsKey(sourceId))
                                finder.Map.Add(sourceId, existingItem.CurrentEntityId);
                            continue;
                        }

                        IDbFieldCollection record;
                        // Override updates the earlier target row. Any other case inserts a new
                        // row, including an already imported row under a mode that is neither Skip
                        // nor Override.
                        if (existingItem != null && mode == ImportMode.Override)
                            record = OverrideItem(finder, fields, existing, updateExisting, callback);
                        else
                            record = ImportNewItem(finder, fields, createNew, callback);
                        // A null record without the stop flag is a row skipped by a callback or by
                        // updateExisting; the step goes on with the next row.
                        if (record == null)
                        {
                            if (_stopped) return null;
                            continue;
                        }

                        // The handler gets the written record and the row's belongingRecords child
                        // element, which is null when the row has none.
                        if (manageBelongings != null)
                            manageBelongings(record, node[KeyBelongingRecords]);
                        written.Add(record);
                    }
                    return written;
                }

                /// <summary>
                /// Set by Stop or by a callback's Stop; ImportItems reads it to tell a halted step
                /// from a skipped row.
                /// </summary>
                private bool _stopped;

                /// <summary>
                /// A failed write stops the step, as a callback's Stop does.
                /// </summary>
                private IDbFieldCollection Stop(string message)
                {
                    SetException(message);
                    _stopped = true;
                    return null;
                }

                /// <summary>
                /// Overload with no callback, so every row is accepted.
                /// </summary>
                private IDbFieldCollection ImportNewItem(EntitiesFinder finder, IDbFieldCollection fields, CreateNewRecord createNew)
                {
                    return ImportNewItem(finder, fields, createNew, null);
                }

                /// <summary>
                /// Inserts a row as a new item of the target survey, maps it and, outside a
                /// survey-and-users import, shares it with the chosen permissions. Null when the
                /// callback skips or stops it, or when the insert or the sharing fails.
                /// </summary>
                private IDbFieldCollection ImportNewItem(EntitiesFinder finder, IDbFieldCollection fields, CreateNewRecord createNew,
                    Func<IDbFieldCollection, IDbFieldCollection, ImportAction> callback)
                {
                    ITableSchemaEntity table = finder.Table;
                    int sourceId = fields[table.Id].ValueAsInt;
                    // The id is read before createNew runs, since the id field is reset next.
                    IDbFieldCollection record = createNew(fields);
                    // The source id is cleared and marked auto-increment so the insert lets the
                    // database assign a new id.
                    record[table.Id].Value = 0;
                    record[table.Id].IsAutoIncrement = true;
                    // Only a non-zero SurveyId is moved to the target survey; a row whose SurveyId
                    // is 0 keeps 0.
                    if (record.ContainsField("SurveyId") && record["SurveyId"].ValueAsInt != 0)
                        record["SurveyId"].Value = _context.Survey.Id;
                    // A user field is remapped only if createNew left it equal to the source
                    // value. Example: a source UserId of 12 that is still 12 goes through
                    // GetTargetUserId, while a value createNew changed is kept.
                    foreach (string userField in new[] { "UserId", "CreatedBy", "UpdatedBy" })
                        if (record.ContainsField(userField) && record[userField].ValueAsInt == fields[userField].ValueAsInt)
                            record[userField].Value = GetTargetUserId(fields[userField].ValueAsInt);

                    // The callback sees the final record before the insert: Skip drops the row
                    // quietly, and Stop also sets the stop flag.
                    if (!Accept(callback, record, fields))
                        return null;

                    Query query = QueryFactory.GetQuery();
                    string sql = Query.GetInsertQuery(table.TableName, record);
                    // The Execute overload returns the new id through targetId; a value still at
                    // -1 counts as a failed insert.
                    int targetId = -1;
                    if (!query.Execute(sql, ref targetId, table.TableName, table.Id) || targetId == -1)
                        return Stop("An error occurred during the importation of the " + finder.FriendlyName + "\r\nSQL:\r\n" + sql + "\r\n" + ErrorOf(query));
                    record[table.Id].Value = targetId;
                    IImportationMapItem mapItem = CreateNewMapItem(table.InternalEntityName, sourceId, targetId);
                    // The map row is written to the database right away, so a later Find during
                    // this import sees it.
                    query.Execute(mapItem.GetSqlQueryToSave(), mapItem.GetSqlParametersToSave());
                    // Sharing happens only when survey and users are not imported.
                    if (!_options.ImportSurveyAndUsers && !ShareImportedItem(query, table.InternalEntityName, targetId))
                        return Stop("An error occurred during the sharing of the " + finder.FriendlyName + " (Target id:" + targetId + ")\r\n" + ErrorOf(query));
                    // The first mapping for a source id is kept if a later row repeats that id.
                    if (!finder.Map.ContainsKey(sourceId))
                        finder.Map.Add(sourceId, targetId);
                    _parentProcess.WriteMessage(string.Format("Create a new {0} (Source id:{1}, Target id:{2})", finder.FriendlyName, sourceId, targetId));
                    return record;
                }

                /// <summary>
                /// Overload with no callback, so every updated row is accepted.
                /// </summary>
                private IDbFieldCollection OverrideItem(EntitiesFinder finder, IDbFieldCollection fields, IList<IImportationMapItem> existingItems,
                    UpdateExistingRecord updateExisting)
                {
                    return OverrideItem(finder, fields, existingItems, updateExisting, null);
                }

                /// <summary>
                /// Overwrites the item that an earlier import of the same row created.
                /// </summary>
                private IDbFieldCollection OverrideItem(EntitiesFinder finder, IDbFieldCollection fields, IList<IImportationMapItem> existingItems,
                    UpdateExistingRecord updateExisting, Func<IDbFieldCollection, IDbFieldCollection, ImportAction> callback)
                {
                    ITableSchemaEntity table = finder.Table;
                    int sourceId = fields[table.Id].ValueAsInt;
                    IImportationMapItem item = existingItems[0];
                    // updateExisting gets the earlier map item so it can build the update; a null
                    // result skips the row without stopping the step.
                    IDbFieldCollection record = updateExisting(fields, item);
                    if (record == null)
                        return null;
                    // Unlike an insert, the user fields are not remapped here.
                    if (record.ContainsField("SurveyId") && record["SurveyId"].ValueAsInt != 0)
                        record["SurveyId"].Value = _context.Survey.Id;
                    if (!Accept(callback, record, fields))
                        return null;

                    Query query = QueryFactory.GetQuery();
                    // The earlier target row is matched by the id the map recorded for it.
                    string sql = Query.GetUpdateQuery(table.TableName, record, " WHERE " + table.Id + "=@Id");
                    if (!query.Execute(sql, new Hashtable { { "@Id", item.CurrentEntityId } }))
                        return Stop("An error occurred during the importation of the " + finder.FriendlyName + "\r\nSQL:\r\n" + sql + "\r\n" + ErrorOf(query));
                    // Records the earlier target id so later steps can translate references to
                    // this row.
                    if (!finder.Map.ContainsKey(sourceId))
                        finder.Map.Add(sourceId, item.CurrentEntityId);
                    _parentProcess.WriteMessage(string.Format("Override the existing {0} (Source id:{1}, Target id:{2})", finder.FriendlyName, sourceId, item.CurrentEntityId));
                    return record;
                }

                /// <summary>
                /// Empty when the query recorded no exception.
                /// </summary>
                private static string ErrorOf(Query query)
                {
                    return query.LastException != null ? query.LastException.Message : "";
                }

                /// <summary>
                /// With no callback a row is imported. Only Import returns true, and Stop also sets
                /// the stop flag.
                /// </summary>
                private bool Accept(Func<IDbFieldCollection, IDbFieldCollection, ImportAction> callback, IDbFieldCollection record, IDbFieldCollection fields)
                {
                    var action = callback != null ? callback(record, fields) : ImportAction.Import;
                    if (action == ImportAction.Stop)
                        _stopped = true;
                    return action == ImportAction.Import;
                }

                /// <summary>
                /// Shares an imported item with all the users of the survey, with the sharing and
                /// resharing permissions chosen for the import.
                /// </summary>
                private bool ShareImportedItem(Query query, string entityType, int itemId)
                {
                    // A single sharing row with contact type All and contact id 0, tied to the
                    // target survey and not marked deleted.
                    IUsersSharingTable table = Table.UsersSharing;
                    string sql = "INSERT INTO " + table.TableName + " (" + table.ObjectType + ", " + table.ObjectId + ", " + table.ContactType + ", " +
                        table.ContactId + ", " + table.Permission + ", " + table.ResharingPermission + ", " + table.SurveyId + ", IsDeleted) " +
                        "VALUES (@ObjectType, @ObjectId, @ContactType, 0, @Permission, @Resharing, @SurveyId, 0)";
                    // The object type is the entity name, and the object id is the new target id.
                    return query.Execute(sql, new Hashtable
                    {
                        { "@ObjectType", entityType }, { "@ObjectId", itemId }, { "@ContactType", (int)User.UserEntityType.All },
                        { "@Permission", _options.SharingPermission }, { "@Resharing", _options.ResharingPermission },
                        { "@SurveyId", _context.Survey.Id }
                    });
                }
            }
        }

        #region Importation map

        /// <summary>
        /// One recorded import of a source entity into a target entity; Id is filled only for rows
        /// read back from the table.
        /// </summary>
        private class ImportationMapItem : IImportationMapItem
        {
            public int Id { get; set; }
            public string DatabaseGuid { get; set; }
            public int SourceSurveyId { get; set; }
            public int SourceUserId { get; set; }
            public int CurrentSurveyId { get; set; }
            public int CurrentUserId { get; set; }
            public string EntityType { get; set; }
            public int SourceEntityId { get; set; }
            public int CurrentEntityId { get; set; }

            /// <summary>
            /// Id is not inserted and is left to the database.
            /// </summary>
            public string GetSqlQueryToSave()
            {
                IImportationMapTable table = Table.ImportationMap;
                return "INSERT INTO " + table.TableName + " (" + table.DatabaseGuid + ", " + table.SourceSurveyId + ", " + table.CurrentSurveyId + ", " +
                    table.SourceUserId + ", " + table.CurrentUserId + ", " + table.EntityType + ", " + table.SourceEntityId + ", " + table.CurrentEntityId +
                    ") VALUES (@DatabaseGuid, @SourceSurveyId, @CurrentSurveyId, @SourceUserId, @CurrentUserId, @EntityType, @SourceEntityId, @CurrentEntityId)";
            }

            /// <summary>
            /// Parameter names match those of GetSqlQueryToSave one for one.
            /// </summary>
            public Hashtable GetSqlParametersToSave()
            {
                return new Hashtable
                {
                    { "@DatabaseGuid", DatabaseGuid }, { "@SourceSurveyId", SourceSurveyId }, { "@CurrentSurveyId", CurrentSurveyId },
                    { "@SourceUserId", SourceUserId }, { "@CurrentUserId", CurrentUserId }, { "@EntityType", EntityType },
                    { "@SourceEntityId", SourceEntityId }, { "@CurrentEntityId", CurrentEntityId }
                };
            }
        }

        /// <summary>
        /// What was imported from one source survey into one target survey (AV_ImportationMap).
        /// </summary>
        private class ImportationMap : IImportationMap
        {
            private readonly string _databaseGuid;
            private readonly int _sourceSurveyId;
            private readonly int _currentSurveyId;
            /// <summary>
            /// Items added in memory but not saved yet; Find returns them alongside the stored
            /// rows.
            /// </summary>
            private readonly List<IImportationMapItem> _added = new List<IImportationMapItem>();

            public ImportationMap(string databaseGuid, int sourceSurveyId, int currentSurveyId)
            {
                _databaseGuid = databaseGuid;
                _sourceSurveyId = sourceSurveyId;
                _currentSurveyId = currentSurveyId;
            }

            public Exception LastException { get; private set; }

            /// <summary>
            /// Returns the stored rows that match the GUID, both surveys, the entity type and the
            /// source id, followed by the matching pending items. If the read fails it records the
            /// exception and returns an empty list, so the caller sees the row as never imported.
            /// </summary>
            public IList<IImportationMapItem> Find(string entityType, int sourceEntityId)
            {
                IImportationMapTable table = Table.ImportationMap;
                var items = new List<IImportationMapItem>();
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader("SELECT * FROM " + table.TableName + " WHERE " + table.DatabaseGuid + "=@Guid AND " +
                    table.SourceSurveyId + "=@SourceSurveyId AND " + table.CurrentSurveyId + "=@CurrentSurveyId AND " + table.EntityType +
                    "=@EntityType AND " + table.SourceEntityId + "=@SourceEntityId",
                    new Hashtable { { "@Guid", _databaseGuid }, { "@SourceSurveyId", _sourceSurveyId }, { "@CurrentSurveyId", _currentSurveyId },
                        { "@EntityType", entityType }, { "@SourceEntityId", sourceEntityId } });
                if (reader == null)
                {
                    LastException = query.LastException;
                    return items;
                }
                while (reader.Read())
                {
                    items.Add(new ImportationMapItem
                    {
                        Id = Convert.ToInt32(reader[table.Id]),
                        DatabaseGuid = _databaseGuid,
                        SourceSurveyId = _sourceSurveyId,
                        CurrentSurveyId = _currentSurveyId,
                        SourceUserId = ToInt(reader[table.SourceUserId]),
                        CurrentUserId = ToInt(reader[table.CurrentUserId]),
                        EntityType = entityType,
                        SourceEntityId = sourceEntityId,
                        CurrentEntityId = ToInt(reader[table.CurrentEntityId])
                    });
                }
                reader.Close();
                foreach (IImportationMapItem item in _added)
                    if (item.EntityType == entityType && item.SourceEntityId == sourceEntityId)
                        items.Add(item);
                return items;
            }

            private static int ToInt(object value)
            {
                // Null and DBNull both read as 0.
                return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
            }

            public void Add(IImportationMapItem item)
            {
                _added.Add(item);
            }

            /// <summary>
            /// Writes the pending items in order and clears them only when all succeed; after a
            /// failure the whole pending list stays, the items already written included.
            /// </summary>
            public bool Save()
            {
                Query query = QueryFactory.GetQuery();
                foreach (IImportationMapItem item in _added)
                    if (!query.Execute(item.GetSqlQueryToSave(), item.GetSqlParametersToSave()))
                    {
                        LastException = query.LastException;
                        return false;
                    }
                _added.Clear();
                return true;
            }

            /// <summary>
            /// Matches only the source and target survey ids, so rows of every database GUID go,
            /// while pending items in memory stay.
            /// </summary>
            public bool Delete()
            {
                IImportationMapTable table = Table.ImportationMap;
                Query query = QueryFactory.GetQuery();
                bool result = query.Execute("DELETE FROM " + table.TableName + " WHERE " + table.SourceSurveyId + "=@SourceSurveyId AND " +
                    table.CurrentSurveyId + "=@CurrentSurveyId", new Hashtable { { "@SourceSurveyId", _sourceSurveyId }, { "@CurrentSurveyId", _currentSurveyId } });
                if (!result) LastException = query.LastException;
                return result;
            }
        }

        #endregion
    }
}
