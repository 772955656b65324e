/*
 * Holds the import and export option objects and, inside the import process, a registry of finders
 * that turn source record ids into ids in the destination context. EntitiesFinder.Init fills one
 * static dictionary keyed by table entity name and points every finder at the current importation
 * map. GetTargetId answers from a per-finder cache first and falls back to that map.
 * ImportUsersSharing uses these finders to rewrite the object and contact ids of each sharing
 * record, skipping any it cannot map. ExportOptions and ImportOptions check which kinds of items
 * were chosen, and ExportOptions also reads and writes itself as an exportOptions XML element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Survey;
using VelsaTix.User;

namespace VelsaTix.Exchange
{
    public static partial class ImportExportFactory
    {
        #region class ImportExport

        // keep internal to allow polymorphism. The public object is IImportExport
        private partial class ImportExport : IImportExport
        {
            #region class ImportProcess

            private partial class ImportProcess : IExceptionnable
            {
                #region class EntitiesFinder

                /// <summary>
                /// Links one kind of importable entity (its table, display name and key) to a cache
                /// of source-to-target id pairs, so that later records can point at entities that
                /// were already imported or mapped.
                /// </summary>
                private class EntitiesFinder
                {
                    // all entities that we must search in the destination context
                    public static readonly IDictionary<string, EntitiesFinder> All = new Dictionary<string, EntitiesFinder>();

                    /// <summary>
                    /// Shared by every finder and replaced on each Init call, so GetTargetId always
                    /// searches the map of the import in progress.
                    /// </summary>
                    private static IImportationMap _currentImportationMap;

                    /// <summary>
                    /// Dictionary.Add throws on a duplicate key, so each table passed here must
                    /// have a distinct InternalEntityName.
                    /// </summary>
                    private static void Add(string friendlyName, string keyFile, ITableSchemaEntity table)
                    {
                        All.Add(table.InternalEntityName, new EntitiesFinder(friendlyName, keyFile, table));
                    }

                    public static void Init(IImportationMap importationMap)
                    {                        
                        _currentImportationMap = importationMap;
                        // The map is set before this check, so it is refreshed on every call, but
                        // the registry is built only on the first call; the finders and their Map
                        // caches are then kept for later calls.
                        if (All.Count > 0) return;

                        // Entries are keyed by the table's InternalEntityName, and
                        // ImportUsersSharing looks up a record's ObjectType string against these
                        // keys, so sharings can only be remapped for the kinds listed here.
                        Add("package", KeyPackages, DataAccessLayer.Schemas.Table.SurveyPackages);
                        Add("schedule task", KeyScheduledTasks, DataAccessLayer.Schemas.Table.Tasks);
                        Add("user", KeyUsers, DataAccessLayer.Schemas.Table.Users);
                        Add("group", KeyGroups, DataAccessLayer.Schemas.Table.Groups);
                        Add("company", KeyCompanies, DataAccessLayer.Schemas.Table.Companies);
                        Add("right", KeyRights, DataAccessLayer.Schemas.Table.Rights);
                        Add("table style", KeyTabStyles, DataAccessLayer.Schemas.Table.TabStyles);
                        Add("chart templates", KeyChartTemplates, DataAccessLayer.Schemas.Table.ChartTemplates);
                        Add("portfolio link theme", KeyPortfolioLinkThemes, DataAccessLayer.Schemas.Table.PortfolioLinksThemes);
                        Add("resource", KeyResources, DataAccessLayer.Schemas.Table.Resources);
                        Add("cross-tab settings", KeyXTabSettings, DataAccessLayer.Schemas.Table.XTabSettings);
                        Add("calculated question", KeyCalculatedQuestions, DataAccessLayer.Schemas.Table.CalculatedQuestions);
                        Add("sub-population", KeySubPopulations, DataAccessLayer.Schemas.Table.SubPopulations);
                        Add("weighting", KeyWeightings, DataAccessLayer.Schemas.Table.Weightings);
                        Add("profile of questions", KeyProfileQuestions, DataAccessLayer.Schemas.Table.ProfileQuestions);
                        Add("portfolio", KeyPortfolios, DataAccessLayer.Schemas.Table.Portfolios);
                        Add("portfolio item", KeyPortfolioItems, DataAccessLayer.Schemas.Table.PortfolioItems);
                        Add("portfolio link", KeyPortfolioLinks, DataAccessLayer.Schemas.Table.PortfolioLinks);
                        Add("sharing", KeyUserSharing, DataAccessLayer.Schemas.Table.UsersSharing);
                    }

                    public EntitiesFinder(string friendlyName, string keyFile, ITableSchemaEntity table)
                    {
                        FriendlyName = friendlyName;
                        KeyFile = keyFile;
                        Table = table;
                    }


                    public string FriendlyName
                    {
                        get;
                    }

                    public string KeyFile
                    {
                        get;
                    }
                    public ITableSchemaEntity Table
                    {
                        get;
                    }

                    // the hashtable provides a way to keep track of the source and target id
                    public Hashtable Map { get; } = new Hashtable();


                    /// <summary>
                    /// Returns the destination id for a source id, or null when neither the cache
                    /// nor the importation map knows it. Example: source 12 is not cached and the
                    /// map returns items with CurrentEntityId 40 and 41; the result is 40 and 12→40
                    /// is cached, so the next call for 12 returns 40 without searching the map.
                    /// </summary>
                    public int? GetTargetId(int sourceItemId)
                    {
                        // first search in the local map
                        if (Map.ContainsKey(sourceItemId)) return (int)Map[sourceItemId];

                        // not found? search in the importation map
                        IList<IImportationMapItem> items = _currentImportationMap.Find(Table.InternalEntityName, sourceItemId);
                        // A miss is not cached, so a later call for the same id searches the
                        // importation map again and can succeed once a mapping exists.
                        if (items == null || items.Count <= 0) return null;

                        // add only the first
                        int res = items[0].CurrentEntityId;
                        // Hashtable.Add throws on an existing key, which cannot occur because the
                        // ContainsKey check above returned early; the stored value is an int,
                        // matching the unboxing cast on the cache hit.
                        Map.Add(sourceItemId, res);

                        return res;
                    }
                }
                #endregion

                #region Imports methods (Cf. the other partial for the complementary methods)

                /// <summary>
                /// Set by SetException when an import step fails; reading it before any failure
                /// gives null.
                /// </summary>
                public Exception LastException { get; private set; }

                // !!! import the users sharing BEFORE importing the entities !!!
                private bool ImportUsersSharing()
                {
                    // should we import the users sharing ?
                    if (_options.ImportSurveyAndUsers == false)  return true;

                    // The indexer throws KeyNotFoundException when EntitiesFinder.Init has not
                    // run, so Init must be called before this method.
                    IUsersSharingTable table = Table.UsersSharing;
                    EntitiesFinder finder = EntitiesFinder.All[table.InternalEntityName];

                    // The lambda runs once per source sharing record and returns Import after
                    // rewriting the record's survey, object and contact ids, or Skip with a logged
                    // message when any of them cannot be mapped.
                    return ImportItems(finder, GetImportSurveyAndUsersRule(true), true, 
                        (newRecord, source) =>
                        {
                            // A survey id of 0 passes through unchanged; any other value must
                            // equal the source survey id. Example: with source survey 7, a record
                            // for 7 is rewritten to the destination survey id, a record for 9 is
                            // skipped, and a record for 0 keeps 0.
                            var surveyId = newRecord[table.SurveyId].ValueAsInt;

                            // skip the users sharing that don't belong to the survey
                            if ((surveyId != 0) && (surveyId != _sourceSurveyId))
                            {
                                _parentProcess.WriteMessage($"Skip the user sharing {newRecord[table.Id]} because the survey id doesn't match ({surveyId} != {_sourceSurveyId})");
                                return ImportAction.Skip;
                            }
                            // update the survey id (excluding survey sharings only)                            
                            if (surveyId != 0) newRecord[table.SurveyId].Value = _context.Survey.Id;

                            // replace the xobject id
                            var objectType = newRecord[table.ObjectType].ValueAsString;
                            // Without this check, the indexer on the next line would throw for an
                            // object type that has no registered finder.
                            if (!EntitiesFinder.All.ContainsKey(objectType))
                            {
                                _parentProcess.WriteMessage($"Skip the user sharing {newRecord[table.Id]} because the object type is unknown ({objectType})");
                                return ImportAction.Skip;
                            }
                            var objectTypeFinder = EntitiesFinder.All[objectType];
                            var objectId = newRecord[table.ObjectId].ValueAsInt;
                            // The target id comes from this finder's cache or the importation map,
                            // so the shared object must already be imported or mapped for the
                            // sharing to survive.
                            int? objectTargetId = objectTypeFinder.GetTargetId(objectId);
                            if (!objectTargetId.HasValue)
                            {
                                _parentProcess.WriteMessage($"Skip the user sharing {newRecord[table.Id]} because the target object is not found ({objectId}");
                                return ImportAction.Skip;
                            }
                            newRecord[table.ObjectId].Value = objectTargetId;

                            // replace the contact id
                            UserEntityType contactType = (UserEntityType)newRecord[table.ContactType].ValueAsInt;
                            int contactId = newRecord[table.ContactId].ValueAsInt;
                            int? contactTargetId = null;
                            // Company, Group and User ids go through the matching finder. All
                            // keeps the stored id. Any other value leaves the target null, so the
                            // record is skipped below.
                            switch (contactType)
                            {
                                case UserEntityType.All:
                                    // A sharing addressed to everyone needs no translation, so its
                                    // contact id is copied as it stands.
                                    contactTargetId = contactId;                                    
                                    break;
                                case UserEntityType.Company:
                                    var companiesFinder = EntitiesFinder.All[Table.Companies.InternalEntityName];
                                    contactTargetId = companiesFinder.GetTargetId(contactId);
                                    break;
                                case UserEntityType.Group:
                                    var groupsFinder = EntitiesFinder.All[Table.Groups.InternalEntityName];
                                    contactTargetId = groupsFinder.GetTargetId(contactId);
                                    break;
                                case UserEntityType.User:
                                    var userFinder = EntitiesFinder.All[Table.Users.InternalEntityName];
                                    contactTargetId = userFinder.GetTargetId(contactId);
                                    break;
                            }
                            // Reached both when a finder had no mapping and when the contact type
                            // matched no case above.
                            if (!contactTargetId.HasValue)
                            {
                                _parentProcess.WriteMessage($"Skip the user sharing {newRecord[table.Id]} because the target contact was not found ({contactId})");
                                return ImportAction.Skip;
                            }
                            newRecord[table.ContactId].Value = contactTargetId.Value;


                            return ImportAction.Import;
                        });
                }

                /// <summary>
                /// Keeps the failure on LastException for the caller and also reports it through
                /// the parent process's error output.
                /// </summary>
                private void SetException(string message)
                {
                    LastException = new Exception(message);
                    _parentProcess.WriteError(message);
                }

                /// <summary>
                /// Only reports the message; unlike SetException, it leaves LastException
                /// unchanged.
                /// </summary>
                private void SetWarning(string message)
                {
                    _parentProcess.WriteWarning(message);
                }
                #endregion

                /// <summary>
                /// Result a per-record callback returns to ImportItems; the sharing callback above
                /// returns only Import or Skip.
                /// </summary>
                private enum ImportAction { Import, Skip, Stop }

                /// <summary>
                /// Callback that takes a record's fields and returns the field set to insert as a
                /// new record.
                /// </summary>
                private delegate IDbFieldCollection CreateNewRecord(IDbFieldCollection fields);

                /// <summary>
                /// Callback that takes a record's fields together with the importation-map item it
                /// matched and returns the fields to write to that existing record.
                /// </summary>
                private delegate IDbFieldCollection UpdateExistingRecord(IDbFieldCollection fields, IImportationMapItem item);

                /// <summary>
                /// Callback that receives a just-written record along with the XML node holding its
                /// dependent records.
                /// </summary>
                private delegate void ManageBelongingRecords(IDbFieldCollection updatedRecord, XmlNode belongingRecords);
            }
            #endregion
        }
        #endregion
        
        #region class ExportOptions

        /// <summary>
        /// Selects which item kinds go into an export; every flag starts false.
        /// </summary>
        private class ExportOptions : IExportOptions
        {
            public ExportOptions()
            {
            }

            /// <summary>
            /// If the node is null, has another name, or has no attributes, the object keeps all
            /// flags false. Otherwise each flag is read from its attribute, and the
            /// XmlAttributeCollection indexer yields null for any attribute that is absent.
            /// </summary>
            public ExportOptions(XmlNode xmlNode)
            {
                if ((xmlNode == null) || (xmlNode.Name != KeyExportOptions) || (xmlNode.Attributes == null)) return;
                
                XmlAttributeCollection attributes = xmlNode.Attributes;
                ExportSurveyAndUsers = Converter.GetXmlValue(ExportSurveyAndUsers, attributes[KeySurveyAndUsers]);
                CalculatedQuestions = Converter.GetXmlValue(CalculatedQuestions, attributes[KeyCalculatedQuestions]);
                ChartTemplates = Converter.GetXmlValue(ChartTemplates, attributes[KeyChartTemplates]);
                Packages = Converter.GetXmlValue(Packages, attributes[KeyPackages]);
                Portfolios = Converter.GetXmlValue(Portfolios, attributes[KeyPortfolios]);
                ProfileQuestions = Converter.GetXmlValue(ProfileQuestions, attributes[KeyProfileQuestions]);
                ScheduledTasks = Converter.GetXmlValue(ScheduledTasks, attributes[KeyScheduledTasks]);
                SubPopulations = Converter.GetXmlValue(SubPopulations, attributes[KeySubPopulations]);
                SurveySettings = Converter.GetXmlValue(SurveySettings, attributes[KeySurveySettings]);
                TabStyles = Converter.GetXmlValue(TabStyles, attributes[KeyTabStyles]);
                Weightings = Converter.GetXmlValue(Weightings, attributes[KeyWeightings]);
                XTabSettings = Converter.GetXmlValue(XTabSettings, attributes[KeyXTabSettings]);
            }

            public Exception LastException { get; protected set; }

            public bool Portfolios { get; set; }
            public bool ProfileQuestions { get; set; }
            public bool SubPopulations { get; set; }
            public bool CalculatedQuestions { get; set; }
            public bool Weightings { get; set; }
            public bool Packages { get; set; }
            public bool ScheduledTasks { get; set; }
            public bool TabStyles { get; set; }
            public bool ChartTemplates { get; set; }
            public bool XTabSettings { get; set; }
            public bool SurveySettings { get; set; }

            public bool ExportSurveyAndUsers { get; set; }

            /// <summary>
            /// Survey-and-users export needs no further checks; otherwise at least one flag must be
            /// set, and table styles, chart templates and cross-tab settings also require
            /// Portfolios. Example: TabStyles true with Portfolios false fails with the second
            /// message.
            /// </summary>
            public bool ValidateOptions()
            {
                if (ExportSurveyAndUsers)
                    return true;

                bool selectOneRule = Portfolios || ProfileQuestions || SubPopulations || SurveySettings || CalculatedQuestions
                                     || Packages || Weightings || ScheduledTasks || TabStyles || ChartTemplates || XTabSettings;
                if (!selectOneRule)
                {
                    LastException = new Exception("Please select at least one item to export.");
                    return false;
                }
                bool tsOrCt = TabStyles || ChartTemplates || XTabSettings;
                if (!Portfolios && tsOrCt)
                {
                    LastException = new Exception("Table styles, chart templates and cross-tab settings could only be exported with portfolios");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Survey-and-users mode writes only that attribute. Otherwise every item flag is
            /// written as 1 or 0 and surveyAndUsers is left out, so reading the result back yields
            /// ExportSurveyAndUsers false.
            /// </summary>
            public string ToXml()
            {
                if (ExportSurveyAndUsers)
                {
                    return "<exportOptions surveyAndUsers=\"1\" />";
                }

                return
                    "<exportOptions calculatedQuestions=\"" + (CalculatedQuestions ? 1 : 0) + "\" chartTemplates=\"" + (ChartTemplates ? 1 : 0) +
                    "\" packages =\"" + (Packages ? 1 : 0) + "\" portfolios=\"" + (Portfolios ? 1 : 0) +
                    "\" profileQuestions=\"" + (ProfileQuestions ? 1 : 0) + "\" scheduledTasks=\"" + (ScheduledTasks ? 1 : 0) +
                    "\" subPopulations=\"" + (SubPopulations ? 1 : 0) + "\" surveySettings=\"" + (SurveySettings ? 1 : 0) +
                    "\" tabStyles=\"" + (TabStyles ? 1 : 0) + "\" weightings=\"" + (Weightings ? 1 : 0) +
                    "\" xTabSettings=\"" + (XTabSettings ? 1 : 0) + "\" />";
            }
        }
        #endregion

        #region ImportOptions

        /// <summary>
        /// Per-item import rules plus the survey-and-users and override switches, both fixed at
        /// construction.
        /// </summary>
        private class ImportOptions : IImportOptions
        {

            /// <summary>
            /// Every rule's Allowed flag starts equal to importSurveyAndUsers. Rules of type
            /// ImportOptionsRule also start in Skip mode, while Survey, SurveySettings, Weightings
            /// and ScheduledTasks are base rules with no mode.
            /// </summary>
            public ImportOptions(bool importSurveyAndUsers = false, bool overrideSurveyData = false)
            {
                ImportSurveyAndUsers = importSurveyAndUsers;
                OverrideSurveyData = overrideSurveyData;

                Survey = new ImportOptionsRuleBase(importSurveyAndUsers);
                Portfolios = new ImportOptionsRule(importSurveyAndUsers);
                ProfileQuestions = new ImportOptionsRule(importSurveyAndUsers);
                SubPopulations = new ImportOptionsRule(importSurveyAndUsers);
                SurveySettings = new ImportOptionsRuleBase(importSurveyAndUsers);
                CalculatedQuestions = new ImportOptionsRule(importSurveyAndUsers);
                Packages = new ImportOptionsRule(importSurveyAndUsers);
                Weightings = new ImportOptionsRuleBase(importSurveyAndUsers);
                ScheduledTasks = new ImportOptionsRuleBase(importSurveyAndUsers);
                TabStyles = new ImportOptionsRule(importSurveyAndUsers);
                ChartTemplates = new ImportOptionsRule(importSurveyAndUsers);
                XTabSettings = new ImportOptionsRule(importSurveyAndUsers);

                // Default sharing permissions: sharing set to 1 and resharing set to 0.
                SharingPermission = 1;
                ResharingPermission = 0;

                // Override applies only to rules that carry a Mode, so the four base rules never
                // switch to override.
                if (!overrideSurveyData) return;

                Portfolios.Mode = ImportMode.Override;
                ProfileQuestions.Mode = ImportMode.Override;
                SubPopulations.Mode = ImportMode.Override;
                CalculatedQuestions.Mode = ImportMode.Override;
                Packages.Mode = ImportMode.Override;
                TabStyles.Mode = ImportMode.Override;
                ChartTemplates.Mode = ImportMode.Override;
                XTabSettings.Mode = ImportMode.Override;
            }

            public Exception LastException { get; private set; }
            public bool ImportSurveyAndUsers { get; }
            public bool OverrideSurveyData { get; }
            public IImportOptionsRuleBase Survey { get; set; }
            public IImportOptionsRule Portfolios { get; set; }
            public IImportOptionsRule ProfileQuestions { get; set; }
            public IImportOptionsRule SubPopulations { get; set; }
            public IImportOptionsRule CalculatedQuestions { get; set; }
            public IImportOptionsRuleBase Weightings { get; set; }
            public IImportOptionsRule Packages { get; set; }
            public IImportOptionsRuleBase ScheduledTasks { get; set; }
            public IImportOptionsRule TabStyles { get; set; }
            public IImportOptionsRule ChartTemplates { get; set; }
            public IImportOptionsRule XTabSettings { get; set; }
            public IImportOptionsRuleBase SurveySettings { get; set; }

            public int SharingPermission { get; set; }
            public int ResharingPermission { get; set; }
            
            /// <summary>
            /// Survey-and-users import is valid without further checks; otherwise at least one rule
            /// must be allowed, and a failure is recorded in LastException.
            /// </summary>
            public bool ValidateOptions()
            {
                if (ImportSurveyAndUsers)
                    return true;

                bool selectOneRule = Survey.Allowed || Portfolios.Allowed || ProfileQuestions.Allowed || SubPopulations.Allowed || SurveySettings.Allowed || CalculatedQuestions.Allowed
                                     || Packages.Allowed || Weightings.Allowed || ScheduledTasks.Allowed || TabStyles.Allowed || ChartTemplates.Allowed || XTabSettings.Allowed;
                if (!selectOneRule)
                {
                    LastException = new Exception("Please select at least one item to import.");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Rule that only states whether an item kind may be imported.
        /// </summary>
        private class ImportOptionsRuleBase : IImportOptionsRuleBase
        {
            public ImportOptionsRuleBase(bool importSurveyAndUsers = false)
            {
                Allowed = importSurveyAndUsers;
            }
            public bool Allowed { get; set; }
        }

        /// <summary>
        /// Adds an import mode to the rule, set to Skip unless the caller or the override switch
        /// changes it.
        /// </summary>
        private class ImportOptionsRule : ImportOptionsRuleBase, IImportOptionsRule
        {
            public ImportOptionsRule(bool importSurveyAndUsers = false) : base(importSurveyAndUsers) 
            {
                Mode = ImportMode.Skip;
            }

            public ImportMode Mode { get; set; }
        }
        
        #endregion
    }
}
