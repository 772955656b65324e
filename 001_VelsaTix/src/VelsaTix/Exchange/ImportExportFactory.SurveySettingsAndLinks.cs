/*
 * Imports survey-level configuration from an export package into the current survey. This covers
 * per-user/group survey settings, the survey record's properties, resources, portfolio link
 * themes, portfolio links and their four child tables, and default user sharing. Each method reads
 * serialized rows and remaps foreign-key ids from source to target through the finders in
 * EntitiesFinder.All, falling back or skipping when a mapping is absent, then writes through the
 * query layer. ImportPortfolioLinks fills _importedPortfolioLinksSourceId and queues cleanup
 * deletes, so it must run before the allowed, default, visible and resource link imports, which
 * only accept children of links recorded there.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.User;
using System.Web.Script.Serialization;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;
using dotless.Core;
using System.Web;

namespace VelsaTix.Exchange
{
	/// <summary>
	/// Factory that builds an Import Export process
	/// </summary>
	public static partial class ImportExportFactory
	{
		/// <summary>
		/// Default implementation of an import export process.
		/// </summary>
		private partial class ImportExport : IImportExport
		{
			/// <summary>
			/// Defines the import process
			/// </summary>
			private partial class ImportProcess : IExceptionnable
			{
                /// <summary>
                /// Import the survey settings of each user/group
                /// </summary>
                /// <returns></returns>
			    private bool ImportUserSurveySettings()
			    {
			        // Runs when the full survey-and-users import is on, or when survey settings
			        // are allowed by the options and the source export included them; otherwise it
			        // returns true so the caller treats the step as done.
			        if (!_options.ImportSurveyAndUsers && !(_options.SurveySettings.Allowed && _sourceExportOptions.SurveySettings))
			        {
			            return true;
			        }

			        // Supplies both the column names used for remapping and the table name for the
			        // delete and insert statements built below.
			        IGroupSurveyPackagesTable table = Table.GroupSurveyPackages;

			        _parentProcess.WriteMessage("Importing user/survey settings");
                    XmlNode rootNode = this.GetXmlNodeByEntity(ImportExport.ImportProcess.KeySurveySettings, "user/survey settings");
			        // A missing surveySettings section is a failure here, while an empty one (next
			        // check) is a normal no-op.
			        if (rootNode == null)
			        {
			            this.SetException("Could not find the root XML of the `surveySettings`");
			            return false;
			        }

			        if (rootNode.ChildNodes.Count == 0)
			        {
			            _parentProcess.WriteMessage("\tNo survey settings to import.");
			            return true;
			        }

                    // Every delete and insert is queued into this one transaction and executed
                    // after the loop, so a node that fails to deserialize returns false before
                    // anything is written.
                    QueryTransaction transaction = new QueryTransaction();
			        foreach (XmlNode node in rootNode.ChildNodes)
			        {
			            // A fresh schema-based field collection is built per node, so values never
			            // carry over from one settings row to the next.
			            IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);
			            if (!fields.DeserializeFromXml(node))
			            {
			                this.SetException("Could not deserialized fields of the user/survey settings \r\n" + node.OuterXml);
			                return false;
			            }

                        // All remapping and id overrides below are applied to this clone, and the
                        // clone is what gets inserted.
                        IDbFieldCollection clone = fields.Clone();

                        // Update individuals records field values 
                        this.UpdateSurveySettingsValue(clone, table.AllInterviewSubpopulationId, Table.SubPopulations);
                        // AllowedWeightings holds a semicolon-separated id list rather than a
                        // single id; UpdateSurveySettingsValue detects this field by name and
                        // remaps each entry.
                        this.UpdateSurveySettingsValue(clone, table.AllowedWeightings, Table.Weightings);
                        this.UpdateSurveySettingsValue(clone, table.ChartTemplateId, Table.ChartTemplates);
                        // The three default-question fields and the three filtered-question fields
                        // all resolve through the profile question finder.
                        this.UpdateSurveySettingsValue(clone, table.DefaultQuestionsInColumn, Table.ProfileQuestions);
                        this.UpdateSurveySettingsValue(clone, table.DefaultQuestionsInEdge, Table.ProfileQuestions);
                        this.UpdateSurveySettingsValue(clone, table.DefaultQuestionsInRow, Table.ProfileQuestions);
                        this.UpdateSurveySettingsValue(clone, table.FiltredQuestionsInCol, Table.ProfileQuestions);
                        this.UpdateSurveySettingsValue(clone, table.FiltredQuestionsInEdge, Table.ProfileQuestions);
                        this.UpdateSurveySettingsValue(clone, table.FiltredQuestionsInRow, Table.ProfileQuestions);
                        this.UpdateSurveySettingsValue(clone, table.PackageId, Table.SurveyPackages);
                        this.UpdateSurveySettingsValue(clone, table.SelectedSubpopulationId, Table.SubPopulations);
                        this.UpdateSurveySettingsValue(clone, table.SettingsId, Table.XTabSettings);
                        this.UpdateSurveySettingsValue(clone, table.TabStyleId, Table.TabStyles);
                        // UniverseId is remapped only when positive, so 0 or a negative value is
                        // kept exactly as exported; the other fields are passed to the finder
                        // regardless of value.
                        if(clone[table.UniverseId].ValueAsInt > 0)
                        {
                            this.UpdateSurveySettingsValue(clone, table.UniverseId, Table.SubPopulations);
                        }
                        this.UpdateSurveySettingsValue(clone, table.WeightingId, Table.Weightings);

                        // Groups the source cannot map fall back to the importing user's own
                        // group, e.g. source group 12 with no mapping is stored under
                        // _context.User.GroupId.
                        ImportProcess.EntitiesFinder groupFinder = ImportProcess.EntitiesFinder.All[Table.Groups.InternalEntityName];
                        int groupId = clone[table.GroupId].ValueAsInt;
                        int targetGroupId = groupFinder.GetTargetId(groupId) ?? _context.User.GroupId;

                        int userId = clone[table.UserId].ValueAsInt;
                        // A positive user id is translated to the target user; 0 or a negative
                        // value is kept as-is, so a group-wide setting with user 0 stays
                        // group-wide.
                        int targetUserId = userId > 0 ? this.GetTargetUserId(clone[table.UserId].ValueAsInt) : userId;

                        clone[table.GroupId].Value = (object)targetGroupId;
                        clone[table.UserId].Value = targetUserId;
                        // The survey id is always forced to the survey being imported into,
                        // whatever the export contained.
                        clone[table.SurveyId].Value = _context.Survey.Id;

                        // Delete existing setting
                        string deleteQuery = string.Format("DELETE FROM {0} WHERE {1}={2} AND {3}={4} AND {5}={6}", table.TableName,
                            table.UserId, targetUserId, table.GroupId, targetGroupId, table.SurveyId, _context.Survey.Id);
                        // The delete for the same user, group and survey is queued just before its
                        // insert, so re-importing replaces a setting instead of duplicating it; if
                        // two nodes resolve to the same triple, the later delete removes the
                        // earlier insert and the last one wins.
                        transaction.Add(deleteQuery);

                        // The insert is built from the whole remapped clone, so every schema field
                        // in it is written.
                        string query = Query.GetInsertQuery(table.TableName, clone);
                        transaction.Add(query);
			        }
			        
                    Query q = QueryFactory.GetQuery();
                    // The whole batch runs as one unit; on failure the message quotes
                    // transaction[1], which is always the first insert (index 0 is the first
                    // delete), whichever statement actually failed. The loop ran at least once, so
                    // index 1 exists.
                    if (!q.Execute(transaction))
                    {
                        string msg = q.LastException != null ? q.LastException.Message : "";
                        this.SetException("An error occurred during the importation of the user/survey settings\r\nSQL:\r\n" + transaction[1] + "\r\n" + msg);
                        return false;
                    }

                    return true;
			    }

			    /// <summary>
			    /// Rewrites record[fieldName] from a source id to a target id using the finder
			    /// registered under table's internal entity name; ids the finder cannot map keep
			    /// their source value. The lookup assumes a finder exists for that entity name.
			    /// </summary>
			    private void UpdateSurveySettingsValue(IDbFieldCollection record, string fieldName, ITableSchemaEntity table)
			    {
			        ImportProcess.EntitiesFinder finder = ImportProcess.EntitiesFinder.All[table.InternalEntityName];
                    
			        // The special case is chosen by comparing the field name with the
			        // AllowedWeightings column name, not by the table passed in.
			        if (fieldName == Table.GroupSurveyPackages.AllowedWeightings)
			        {
                        // Example: "3;;7" where 3 maps to 10 and 7 is unmapped becomes "10;7";
                        // empty entries are dropped and separators appear only between kept
                        // entries. Convert.ToInt32 throws on a non-numeric entry.
                        string[] weightingIds = record[fieldName].ValueAsString.Split(';');
                        string value = string.Empty;
                        foreach (string weightingStringId in weightingIds)
                        {
                            if (weightingStringId == string.Empty)
                                continue;

                            if (value != string.Empty)
                                value += ";";

                            value += (finder.GetTargetId(Convert.ToInt32(weightingStringId)) ?? Convert.ToInt32(weightingStringId)).ToString();
                        }
                        
                        record[fieldName].Value = value;
			        }
			        else
			        {
                        // Single-id fields: e.g. 5 mapped to 42 is stored as 42, while an unmapped
                        // 5 stays 5.
                        int rowId = record[fieldName].ValueAsInt;
                        
                        record[fieldName].Value = finder.GetTargetId(rowId) ?? rowId;
			        }
			    }

                /// <summary>
                /// Imports the record in the SURVEYS table
                /// </summary>
                /// <returns></returns>
			    public bool ImportSurveyProperties()
			    {
			        // Only the Survey option gates this step; unlike the other imports here it
			        // does not depend on ImportSurveyAndUsers.
			        if (!_options.Survey.Allowed)
			        {
			            return true;
			        }

			        TalraRelsTable table = Table.Surveys;
			        
			        _parentProcess.WriteMessage("Importing survey properties");
                    XmlNode rootNode = this.GetXmlNodeByEntity(ImportExport.ImportProcess.KeySurvey, "survey properties");
			        // A missing survey section returns false, but no exception text is set at this
			        // point.
			        if (rootNode == null)
			        {
			            return false;
			        }

			        if (rootNode.ChildNodes.Count == 0)
			        {
			            return true;
			        }

			        // Only the first child is read; any further survey nodes in the section are
			        // ignored.
			        XmlNode node = rootNode.ChildNodes[0];
			        IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);
			        if (!fields.DeserializeFromXml(node))
			        {
			            this.SetException("Could not deserialized fields of the user/survey settings \r\n" + node.OuterXml);
			            return false;
			        }

			        Query q = QueryFactory.GetQuery();

			        // The current target row is loaded first so that every column not copied below
			        // keeps its existing value in the update.
			        string selectQuery = "SELECT * FROM " + table.TableName + " WHERE " + table.Id + "=" + _context.Survey.Id.ToString();
			        IDataReader reader = q.GetReader(selectQuery);
			        if (reader == null)
			        {
			            string msg = q.LastException != null ? q.LastException.Message : "";
			            this.SetException("An error occurred during the importation of the survey properties\r\nSQL:\r\n" + selectQuery + "\r\n" + msg);
			            return false;
			        }

			        // No matching row for the current survey id is an error; the reader is closed
			        // before returning so the connection is not left open.
			        if (!reader.Read())
			        {
			            this.SetException("Could not found the target survey record\r\nSQL:\r\n" + selectQuery);
                        reader.Close();
			            return false;
			        }

			        // The field collection is built from the reader while it is positioned on the
			        // row, and only afterwards is the reader closed.
			        IDbFieldCollection currentSurveyFields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema, reader);
                    reader.Close();
			        
                    currentSurveyFields[table.Id].IsAutoIncrement = true; // Flag readonly field

			        // Only these listed columns are taken from the imported record; every other
			        // column, including Id, keeps the target survey's current value.
			        currentSurveyFields[table.CaptionInProfile].Value = fields[table.CaptionInProfile].Value;
			        currentSurveyFields[table.CaptionInTree].Value = fields[table.CaptionInTree].Value;
			       	currentSurveyFields[table.DefaultLanguageId].Value = fields[table.DefaultLanguageId].Value;
			        currentSurveyFields[table.Description].Value = fields[table.Description].Value;
			        currentSurveyFields[table.IsHierarchy].Value = fields[table.IsHierarchy].Value;
			        currentSurveyFields[table.IsInverted].Value = fields[table.IsInverted].Value;
			        currentSurveyFields[table.LastUsed].Value = fields[table.LastUsed].Value;
			        currentSurveyFields[table.SelectDKByDefault].Value = fields[table.SelectDKByDefault].Value;
			        currentSurveyFields[table.SelectNAByDefault].Value = fields[table.SelectNAByDefault].Value;
			        currentSurveyFields[table.ShowCompletedOnly].Value = fields[table.ShowCompletedOnly].Value;
					currentSurveyFields[table.ShowDK].Value = fields[table.ShowDK].Value;
					currentSurveyFields[table.ShowNA].Value = fields[table.ShowNA].Value;
			        currentSurveyFields[table.UpdatedAt].Value = fields[table.UpdatedAt].Value;
			        
			        // The WHERE clause limits the update to the current survey's row, which was
			        // shown to exist by the read above.
			        string updateQuery = Query.GetUpdateQuery(table.TableName, currentSurveyFields, " WHERE " + table.Id + "=" + _context.Survey.Id.ToString());
			        if (!q.Execute(updateQuery))
			        {
			            string msg = q.LastException != null ? q.LastException.Message : "";
			            this.SetException("An error occurred during the importation of the survey properties\r\nSQL:\r\n" + updateQuery + "\r\n" + msg);
			            return false;
			        }

                    return true;
			    }

			    #region PORTFOLIOS

                /// <summary>
                /// Imports the RESOURCES records
                /// </summary>
                /// <returns></returns>
			    private bool ImportResources()
                {
                    // Resources are imported only as part of the full survey-and-users import.
                    if (!this._options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    IResourcesTable table = Table.Resources;
                    EntitiesFinder entitiesFinder = EntitiesFinder.All[table.InternalEntityName];
                    // No per-record callback is given, so resource rows go through the generic
                    // rule alone. Their finder is later used by ImportPortfolioLinkResources to
                    // remap resource ids.
                    return this.ImportItems(entitiesFinder, this.GetImportSurveyAndUsersRule(true), true, null);
			    }

                /// <summary>
                /// Imports the PORTFOLIO_LINK_THEMES records
                /// </summary>
                /// <returns></returns>
			    private bool ImportPortfolioLinkThemes()
                {
                    if (!this._options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    IPortfolioLinksThemesTable table = Table.PortfolioLinksThemes;
                    EntitiesFinder entitiesFinder = EntitiesFinder.All[table.InternalEntityName];
                    // Themes must be imported before portfolio links, because the link callback
                    // looks up theme mappings in this entity's finder.
                    return this.ImportItems(entitiesFinder, this.GetImportSurveyAndUsersRule(true), true, null);
			    }

                /// <summary>
                /// Imports the PORTFOLIO_LINKS records
                /// </summary>
                /// <returns></returns>
			    private bool ImportPortfolioLinks()
                {
                    if (!this._options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    IPortfolioLinksTable table = Table.PortfolioLinks;
                    EntitiesFinder entitiesFinder = EntitiesFinder.All[table.InternalEntityName];
                    // This transaction collects only the child-table cleanup deletes queued by the
                    // callback; it is executed after ImportItems returns, not once per record.
                    QueryTransaction transaction = new QueryTransaction();
                    // The callback runs once per exported link. It receives newRecord, the row to
                    // be written, and source, the row as exported, and returns Skip to drop the
                    // link or Import to keep it.
                    bool result = this.ImportItems(entitiesFinder, this.GetImportSurveyAndUsersRule(true), true, (IDbFieldCollection newRecord, IDbFieldCollection source) =>
	                                               {
                                                       // Replace survey id 
                                                       newRecord[table.SurveyId].Value = this._context.Survey.Id;

                                                       // Replace portfolio id
                                                       EntitiesFinder portfoliosFinder = EntitiesFinder.All[Table.Portfolios.InternalEntityName];
                                                       // The portfolio id is read from the source row; a
                                                       // link whose portfolio has no target mapping is
                                                       // skipped entirely.
                                                       int portfolioId = source[table.PortfolioId].ValueAsInt;

                                                       int? targetPortfolioId = portfoliosFinder.GetTargetId(portfolioId);
                                                       if (targetPortfolioId == null)
                                                       {
                                                           return ImportAction.Skip;
                                                       }

                                                       newRecord[table.PortfolioId].Value = targetPortfolioId.Value;

                                                       // Replace default portfolio item id
                                                       EntitiesFinder portfolioItemsFinder = EntitiesFinder.All[Table.PortfolioItems.InternalEntityName];
                                                       int portfolioLinkDefaultId = source[table.DefaultPortfolioItemId].ValueAsInt;
                                                       // A positive default item id is looked up, while 0
                                                       // or a negative id becomes 0 directly. If the lookup
                                                       // fails, the fallback is the source id when
                                                       // newRecord already has a positive Id, else 0. For
                                                       // example, unmapped item 8 gives 8 when Id is 15 and
                                                       // 0 when Id is 0.
                                                       int? portfolioLinkDefaultTargetId = portfolioLinkDefaultId > 0 ? portfolioItemsFinder.GetTargetId(portfolioLinkDefaultId) : 0;
                                                       int defaultId = (newRecord[table.Id].ValueAsInt > 0) ? source[table.DefaultPortfolioItemId].ValueAsInt : 0;
                                                       portfolioLinkDefaultTargetId = portfolioLinkDefaultTargetId ?? defaultId;

                                                       newRecord[table.DefaultPortfolioItemId].Value = portfolioLinkDefaultTargetId.Value;

                                                       // Replace theme id
                                                       EntitiesFinder allEntitiesFinder = EntitiesFinder.All[Table.PortfolioLinksThemes.InternalEntityName];
                                                       int themeId = source[table.ThemeId].ValueAsInt;
                                                       // Theme fallback follows the same pattern but
                                                       // defaults to 1: an unmapped theme 4 stays 4 when
                                                       // newRecord has a positive Id and becomes 1
                                                       // otherwise.
                                                       int themeDefaultId = (newRecord[table.Id].ValueAsInt > 0) ? source[table.ThemeId].ValueAsInt : 1;
                                                       int targetThemeId = allEntitiesFinder.GetTargetId(themeId) ?? themeDefaultId;

                                                       newRecord[table.ThemeId].Value = targetThemeId;

                                                       // Delete all record in each linked tables based on portfolio link id
                                                       if (newRecord[table.Id].ValueAsInt > 0)
                                                       {
                                                           // For a link with a positive Id, all rows in the
                                                           // four child tables that point at it are queued for
                                                           // deletion, so the child imports that follow replace
                                                           // them instead of adding duplicates.
                                                           transaction.Add(string.Format("DELETE FROM {0} WHERE {1}={2}", Table.PortfolioLinksAllowedEntities.TableName,
                                                                                         Table.PortfolioLinksAllowedEntities.PortfolioLinkId, newRecord[table.Id].ValueAsInt));

                                                           transaction.Add(string.Format("DELETE FROM {0} WHERE {1}={2}", Table.PortfolioLinksDefaultEntities.TableName,
                                                                                         Table.PortfolioLinksDefaultEntities.PortfolioLinkId,
                                                                                         newRecord[table.Id].ValueAsInt));

                                                           transaction.Add(string.Format("DELETE FROM {0} WHERE {1}={2}", Table.PortfolioLinksVisibleEntities.TableName,
                                                                                         Table.PortfolioLinksVisibleEntities.PortfolioLinkId,
                                                                                         newRecord[table.Id].ValueAsInt));

                                                           transaction.Add(string.Format("DELETE FROM {0} WHERE {1}={2}", Table.PortfolioLinksResources.TableName,
                                                                                         Table.PortfolioLinksResources.PortfolioLinkId,
                                                                                         newRecord[table.Id].ValueAsInt));

                                                       }

                                                       // Store the link id in order to import event related record in linked tables
                                                       this._importedPortfolioLinksSourceId.Add(source[table.Id].ValueAsInt);

	                                                   // Reaching this point means the portfolio mapping
	                                                   // succeeded; unmapped default items and themes only
	                                                   // fall back and never cause a skip.
	                                                   return ImportAction.Import;
	                                               });
                    // If the generic import failed, the queued deletes are discarded and none of
                    // the child-table cleanup is executed.
                    if (!result)
                        return false;

                    // The cleanup is executed only when at least one link with a positive Id
                    // queued deletes.
                    if (transaction.Count > 0)
                    {
                        Query q = QueryFactory.GetQuery();
                        if (!q.Execute(transaction))
                        {
                            string msg = q.LastException != null ? q.LastException.Message : "";
                            this.SetException("An error occurred during the cleanup of the portfolio links\r\n" + msg);
                            return false;
                        }
                    }
                    
                    return true;
			    }

                /// <summary>
                /// Imports the PORTFOLIO_LINK_ALLOWED_ENTITIES records
                /// </summary>
                /// <returns></returns>
			    private bool ImportPortfolioLinkAllowedEntities()
			    {
			        if (!this._options.ImportSurveyAndUsers)
			        {
			            return true;
			        }

			        IPortfolioLinksAllowedEntities table = Table.PortfolioLinksAllowedEntities;
                    EntitiesFinder linkFinder = EntitiesFinder.All[Table.PortfolioLinks.InternalEntityName];

                    // Uses the overload that takes a label, the table and the package key, so the
                    // section is located by KeyPortfolioLinkAllowedEntities.
                    return this.ImportItems("portfolio link allowed entities", table, KeyPortfolioLinkAllowedEntities,
                                     (IDbFieldCollection newRecord, IDbFieldCollection source) =>
                                     {
                                         // Replace portfolio link id
                                         int portfolioLinkSourceId = source[table.PortfolioLinkId].ValueAsInt;
                                         // Only children of links accepted by ImportPortfolioLinks
                                         // in this run are kept; a link the finder knows about but
                                         // this run skipped still drops its children.
                                         if (!this._importedPortfolioLinksSourceId.Contains(portfolioLinkSourceId))
                                         {
                                             return ImportAction.Skip;
                                         }
                                         // Even a recorded link is skipped if its finder has no
                                         // target id for it.
                                         int? portfolioLinkTargetId = linkFinder.GetTargetId(portfolioLinkSourceId);
                                         if (portfolioLinkTargetId == null)
                                             return ImportAction.Skip;
                                         newRecord[table.PortfolioLinkId].Value = portfolioLinkTargetId;

                                         // Replace entity id
                                         string entityType = source[table.EntityType].ValueAsString;
                                         // The entity types rows, columns and edges all resolve
                                         // through the profile question finder.
                                         if (entityType == "rows" || entityType == "columns" || entityType == "edges")
                                         {
                                             entityType = Table.ProfileQuestions.InternalEntityName;
                                         }
                                         // An entity type with no registered finder leaves
                                         // EntityId untouched instead of skipping the row.
                                         if (EntitiesFinder.All.ContainsKey(entityType))
                                         {
                                             EntitiesFinder finder = EntitiesFinder.All[entityType];
                                             int oldEntityId = source[table.EntityId].ValueAsInt;
                                             // A non-positive entity id such as 0 is kept as-is,
                                             // while a positive id with no mapping causes the row
                                             // to be skipped.
                                             int? newEntityId = oldEntityId > 0 ? finder.GetTargetId(oldEntityId) : oldEntityId;
                                             if (newEntityId == null)
                                             {
                                                 return ImportAction.Skip;
                                             }
                                             newRecord[table.EntityId].Value = newEntityId.Value;
                                         }

                                         return ImportAction.Import;
                                     });
			    }

                /// <summary>
                /// Imports the PORTFOLIO_LINK_DEFAULT_ENTITIES records
                /// </summary>
                /// <returns></returns>
                private bool ImportPortfolioLinkDefaultEntities()
                {
                    if (!this._options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    IPortfolioLinksDefaultEntitiesTable table = Table.PortfolioLinksDefaultEntities;
                    EntitiesFinder linkFinder = EntitiesFinder.All[Table.PortfolioLinks.InternalEntityName];

                    // Applies the same link filter and entity-id remapping rules as the
                    // allowed-entities import, read from the default-entities section.
                    return this.ImportItems("portfolio link default entities", table, KeyPortfolioLinkDefaultEntities,
                                     (IDbFieldCollection newRecord, IDbFieldCollection source) =>
                                     {
                                         // Replace portfolio link id
                                         int portfolioLinkSourceId = source[table.PortfolioLinkId].ValueAsInt;
                                         if (!this._importedPortfolioLinksSourceId.Contains(portfolioLinkSourceId))
                                         {
                                             return ImportAction.Skip;
                                         }
                                         int? portfolioLinkTargetId = linkFinder.GetTargetId(portfolioLinkSourceId);
                                         if (portfolioLinkTargetId == null)
                                             return ImportAction.Skip;
                                         newRecord[table.PortfolioLinkId].Value = portfolioLinkTargetId;

                                         // Replace entity id
                                         string entityType = source[table.EntityType].ValueAsString;
                                         if (entityType == "rows" || entityType == "columns" || entityType == "edges")
                                         {
                                             entityType = Table.ProfileQuestions.InternalEntityName;
                                         }
                                         if (EntitiesFinder.All.ContainsKey(entityType))
                                         {
                                             EntitiesFinder finder = EntitiesFinder.All[entityType];
                                             int oldEntityId = source[table.EntityId].ValueAsInt;
                                             int? newEntityId = oldEntityId > 0 ? finder.GetTargetId(oldEntityId) : oldEntityId;
                                             if (newEntityId == null)
                                             {
                                                 return ImportAction.Skip;
                                             }
                                             newRecord[table.EntityId].Value = newEntityId.Value;
                                         }

                                         return ImportAction.Import;
                                     });
                }

                /// <summary>
                /// Imports the PORTFOLIO_LINK_VISIBLE_ENTITIES records
                /// </summary>
                /// <returns></returns>
                private bool ImportPortfolioLinkVisibleEntities()
                {
                    if (!this._options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    IPortfolioLinksVisibleEntitiesTable table = Table.PortfolioLinksVisibleEntities;
                    EntitiesFinder linkFinder = EntitiesFinder.All[Table.PortfolioLinks.InternalEntityName];

                    // Only the portfolio link id is remapped here; the rest of each row is left as
                    // the generic import produced it.
                    return this.ImportItems("portfolio link visible entities", table, KeyPortfolioLinkVisibleEntities,
                                     (IDbFieldCollection newRecord, IDbFieldCollection source) =>
                                     {
                                         // Replace portfolio link id
                                         int portfolioLinkSourceId = source[table.PortfolioLinkId].ValueAsInt;
                                         if (!this._importedPortfolioLinksSourceId.Contains(portfolioLinkSourceId))
                                         {
                                             return ImportAction.Skip;
                                         }
                                         int? portfolioLinkTargetId = linkFinder.GetTargetId(portfolioLinkSourceId);
                                         if (portfolioLinkTargetId == null)
                                             return ImportAction.Skip;
                                         newRecord[table.PortfolioLinkId].Value = portfolioLinkTargetId;
                                         // Visible-entity rows survive whenever their link was
                                         // imported in this run and maps to a target id.
                                         return ImportAction.Import;
                                     });
                }

                /// <summary>
                /// Imports the PORTFOLIO_LINK_RESOURCES records
                /// </summary>
                /// <returns></returns>
                private bool ImportPortfolioLinkResources()
                {
                    if (!this._options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    IPortfolioLinksResourcesTable table = Table.PortfolioLinksResources;
                    EntitiesFinder linkFinder = EntitiesFinder.All[Table.PortfolioLinks.InternalEntityName];
                    // The resource finder must already hold mappings from ImportResources, because
                    // unmapped resources cause their rows to be skipped below.
                    EntitiesFinder resourceFinder = EntitiesFinder.All[Table.Resources.InternalEntityName];

                    return this.ImportItems("portfolio link resources", table, KeyPortfolioLinkResources,
                                     (IDbFieldCollection newRecord, IDbFieldCollection source) =>
                                     {
                                         // Replace portfolio link id
                                         int portfolioLinkSourceId = source[table.PortfolioLinkId].ValueAsInt;
                                         if (!this._importedPortfolioLinksSourceId.Contains(portfolioLinkSourceId))
                                         {
                                             return ImportAction.Skip;
                                         }
                                         int? portfolioLinkTargetId = linkFinder.GetTargetId(portfolioLinkSourceId);
                                         if (portfolioLinkTargetId == null)
                                             return ImportAction.Skip;
                                         newRecord[table.PortfolioLinkId].Value = portfolioLinkTargetId;

                                         // Replace resource id
                                         int resourceSourceId = source[table.ResourceId].ValueAsInt;
                                         // Both the link and the resource must resolve to target
                                         // ids; missing either one drops the row.
                                         int? resourceTargetId = resourceFinder.GetTargetId(resourceSourceId);
                                         if (resourceTargetId == null)
                                             return ImportAction.Skip;
                                         newRecord[table.ResourceId].Value = resourceTargetId.Value;

                                         return ImportAction.Import;
                                     });
                }
		        #endregion

                /// <summary>
                /// Imports the USERS_DEFAULT_SHARING records
                /// </summary>
                /// <returns></returns>
                private bool ImportDefaultUsersSharing()
                {
                    if (!this._options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    IUsersDefaultSharingTable table = Table.UsersDefaultSharing;
                    // Holds keys for the sharing rows the current survey already has, formatted as
                    // "createdBy_contactType_contactId", e.g. "7_2_15".
                    List<string> existingDefaultSharings = new List<string>();

                    string query = string.Format("SELECT [{0}], [{1}], [{2}] FROM [{3}] WHERE [{4}] = {5}", table.CreatedBy,
                        table.ContactType, table.ContactId, table.TableName, table.SurveyId, _context.Survey.Id);
                    Query q = QueryFactory.GetQuery();
                    IDataReader dr = q.GetReader(query);
                    while (dr.Read())
                    {
                        // The key is built from the raw column values in the same field order used
                        // for the comparison inside the callback.
                        existingDefaultSharings.Add(string.Format("{0}_{1}_{2}", dr[table.CreatedBy], dr[table.ContactType], dr[table.ContactId]));
                    }
                    dr.Close();

                    // The three finders cover the contact types that need remapping; the All type
                    // keeps its id unchanged.
                    EntitiesFinder companyFinder = EntitiesFinder.All[Table.Companies.InternalEntityName];
                    EntitiesFinder groupFinder = EntitiesFinder.All[Table.Groups.InternalEntityName];
                    EntitiesFinder userFinder = EntitiesFinder.All[Table.Users.InternalEntityName];

                    return this.ImportItems("default users sharing", table, KeyUserDefaultSharing,
                                     (IDbFieldCollection newRecord, IDbFieldCollection source) =>
                                     {
                                         // Replace contact id
                                         int contactType = newRecord[table.ContactType].ValueAsInt;
                                         int sourceContactId = newRecord[table.ContactId].ValueAsInt;
                                         int? targetContactId = null;
                                         // All keeps the id as-is, Company, Group and User go
                                         // through their finders, and any other type value leaves
                                         // the target null, so the row is skipped.
                                         switch ((UserEntityType)contactType)
                                         {
                                             case UserEntityType.All:
                                                 targetContactId = sourceContactId;
                                                 break;
                                             case UserEntityType.Company:
                                                 targetContactId = companyFinder.GetTargetId(sourceContactId);
                                                 break;
                                             case UserEntityType.Group:
                                                 targetContactId = groupFinder.GetTargetId(sourceContactId);
                                                 break;
                                             case UserEntityType.User:
                                                 targetContactId = userFinder.GetTargetId(sourceContactId);
                                                 break;
                                         }
                                         if (targetContactId == null)
                                             return ImportAction.Skip;

                                         int sourceCreatedById = newRecord[table.CreatedBy].ValueAsInt;
                                         // Duplicate check: CreatedBy as it stands on the record
                                         // plus contact type and the remapped contact id, e.g.
                                         // creator 7, contact 3 mapped to 15 gives "7_{type}_15".
                                         // Keys of rows accepted in this run are not added to the
                                         // list, so the check only covers rows that existed before
                                         // the import.
                                         string defaultSharingKey = string.Format("{0}_{1}_{2}", sourceCreatedById, contactType, targetContactId);
                                         if (existingDefaultSharings.Contains(defaultSharingKey))
                                             return ImportAction.Skip;

                                         // Update targets ids 
                                         newRecord[table.ContactId].Value = targetContactId.Value;

                                         // Only ContactId is rewritten; CreatedBy and ContactType
                                         // are kept as they are on the record.
                                         return ImportAction.Import;
                                     });
                }
			}
		}
	}
}
