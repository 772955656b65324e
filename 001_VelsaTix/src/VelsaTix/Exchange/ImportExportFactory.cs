/*
 * Turns records exported from one survey into rows for the survey in the current import context.
 * It covers user packages, cross-tab settings, profile questions, portfolios with their items, and
 * scheduled tasks. The Create* callbacks give a record a fresh auto-increment id, remap its user
 * columns through GetTargetUserId and point it at the current survey. The UpdateExisting*
 * callbacks instead reuse the target id and user from an importation map entry. Most entity types
 * go through ImportItems with such a pair of callbacks, while portfolio items and tasks have their
 * own loops. Tasks are saved first and have their task-to-task links rewritten in a second pass.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.Exchange
{
    #region ImportExportFactory

    public static partial class ImportExportFactory
    {
        private partial class ImportExport : IImportExport, IExceptionnable
        {
            #region Import process object

            private partial class ImportProcess : IExceptionnable
            {
                #region Specific imports

                #region Import user packages

                // user packages
                private IDbFieldCollection CreateNewPackage(IDbFieldCollection fields)
                {
                    // Creation rule for a package that has no earlier import. It works on a clone,
                    // so the deserialized source fields stay as read.
                    TalraRelPackagesTable surveyPackages = Table.SurveyPackages;

                    IDbFieldCollection updatedFields = fields.Clone();

                    // An Id of 0 together with IsAutoIncrement lets the database assign the new
                    // key, so the source id never reaches the target table.
                    updatedFields[surveyPackages.Id].Value = 0;
                    updatedFields[surveyPackages.Id].IsAutoIncrement = true;

                    // Each user column is passed through GetTargetUserId, so a user id from the
                    // source database becomes the matching id in the target. CreatedBy, UpdatedBy
                    // and DeletedBy each get the same treatment.
                    updatedFields[surveyPackages.CreatedBy].Value = GetTargetUserId(
                        updatedFields[surveyPackages.CreatedBy].ValueAsInt);

                    updatedFields[surveyPackages.UpdatedBy].Value = GetTargetUserId(
                        updatedFields[surveyPackages.UpdatedBy].ValueAsInt);

                    updatedFields[surveyPackages.DeletedBy].Value =
                        GetTargetUserId(updatedFields[surveyPackages.DeletedBy].ValueAsInt);

                    // Every imported package is bound to the survey being imported into, whatever
                    // survey it belonged to in the source.
                    updatedFields[surveyPackages.SurveyId].Value = _context.Survey.Id;

                    return updatedFields;
                }

                /// <summary>
                /// Rule for a package already imported before. The map item supplies the id of the
                /// existing target row and the user recorded for that earlier import.
                /// </summary>
                private IDbFieldCollection UpdateExistingPackage(IDbFieldCollection fields, IImportationMapItem item)
                {
                    TalraRelPackagesTable surveyPackages = Table.SurveyPackages;
                    IDbFieldCollection updatedFields = fields.Clone();

                    // Reusing CurrentEntityId makes the record address the row created by the
                    // earlier import rather than a new one.
                    updatedFields[surveyPackages.Id].Value = item.CurrentEntityId;
                    updatedFields[surveyPackages.Id].IsAutoIncrement = true;

                    // CreatedBy and UpdatedBy both take the user stored on the map item, not a
                    // user mapped from the source record.
                    updatedFields[surveyPackages.CreatedBy].Value = item.CurrentUserId;

                    updatedFields[surveyPackages.UpdatedBy].Value  = item.CurrentUserId;

                    updatedFields[surveyPackages.SurveyId].Value = _context.Survey.Id;

                    return updatedFields;
                }

                /// <summary>
                /// Replaces every removed-item row of one package with the children of
                /// belongingRecords. A null node or one with no children returns at once and leaves
                /// the existing rows as they are.
                /// </summary>
                private void ManageBelongingPackageRemovedItems(IDbFieldCollection updatedRecord, XmlNode belongingRecords)
                {
                    if (belongingRecords == null || belongingRecords.ChildNodes.Count == 0) 
                        return;

                    TalraRelPackageRemovedItemsTable table = Table.SurveyPackageRemovedItems;
                    // The package id comes from the updated record, not from the source XML, so
                    // the removed items attach to the package on the target side.
                    int parentId = updatedRecord[Table.SurveyPackages.Id].ValueAsInt;

                    // The DELETE is queued ahead of the inserts, so the rows of a re-imported
                    // package are replaced rather than added to the old ones.
                    QueryTransaction queryT = new QueryTransaction();
                    queryT.Add("DELETE FROM " + table.TableName +
                        " WHERE " + table.PackageId + "=" + parentId.ToString());

                    foreach (XmlNode rec in belongingRecords.ChildNodes)
                    {
                        IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);

                        // A child that fails to deserialize is reported through SetException and
                        // skipped. The remaining children are still queued.
                        if (!fields.DeserializeFromXml(rec))
                        {
                            SetException("Could not deserialized fields of the package removed item\r\n" + rec.OuterXml);
                            continue;
                        }

                        IDbFieldCollection updatedFields = fields.Clone();
                        updatedFields[table.PackageId].Value = parentId;
                        // ItemKey is rewritten with UpdateCategoryInScript. The value read is the
                        // original source text, not the cloned field.
                        updatedFields[table.ItemKey].Value = UpdateCategoryInScript(fields[table.ItemKey].ValueAsString);

                        queryT.Add(Query.GetInsertQuery(table.TableName, updatedFields));
                    }

                    Query query = QueryFactory.GetQuery();
                    // All queued statements go out in a single Execute call. When it returns false
                    // the message of LastException is appended, or nothing if LastException is
                    // null.
                    if (!query.Execute(queryT))
                    {
                        string strException = query.LastException != null ? query.LastException.Message : "";
                        SetException(
                            "An error occcured during the imporatation of the package removed items\r\n" +
                            strException);
                    }

                    return;
                }

                #endregion

                #region Import survey routings

                #region Import XTab settings

                /// <summary>
                /// Returns true only when ImportItems returns a non-null result. No
                /// belonging-records delegate is passed, so cross-tab settings have no sub-records.
                /// </summary>
                private bool ImportXTabSettings()
                {
                    EntitiesFinder itemTypeFinder = EntitiesFinder.All[Table.XTabSettings.InternalEntityName];

                    return ImportItems(itemTypeFinder, _options.XTabSettings, _sourceExportOptions.XTabSettings,
                        CreateNewXTabSettings, UpdateExistingXTabSettings, null) != null;
                }

                #region Rules on survey XtabSettings

                /// <summary>
                /// Creation rule for cross-tab settings. It works like the package rule, plus a
                /// conditional survey binding and a rewrite of the calculation script.
                /// </summary>
                private IDbFieldCollection CreateNewXTabSettings(IDbFieldCollection fields)
                {
                    IXTabSettingsTable table = Table.XTabSettings;
                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[table.Id].Value = 0;
                    updatedFields[table.Id].IsAutoIncrement = true;

                    updatedFields[table.CreatedBy].Value = GetTargetUserId(
                        updatedFields[table.CreatedBy].ValueAsInt);

                    updatedFields[table.UpdatedBy].Value = GetTargetUserId(
                        updatedFields[table.UpdatedBy].ValueAsInt);

                    updatedFields[table.DeletedBy].Value = GetTargetUserId(
                        updatedFields[table.DeletedBy].ValueAsInt);

                    // The survey is rebound only when the source value is non-zero, so settings
                    // not tied to a survey stay unbound. For example, a source SurveyId of 0 stays
                    // 0, while 17 becomes the current survey's id.
                    if (fields[table.SurveyId].ValueAsInt != 0)
                        updatedFields[table.SurveyId].Value = _context.Survey.Id;

                    // localise categories in the script
                    updatedFields[table.Calculations].Value = AdaptLSWU(fields[table.Calculations].ValueAsString);

                    return updatedFields;
                }

                /// <summary>
                /// Update rule for cross-tab settings. It takes the target id and user from the map
                /// item and applies the same conditional survey binding and script rewrite as the
                /// creation rule.
                /// </summary>
                private IDbFieldCollection UpdateExistingXTabSettings(IDbFieldCollection fields, IImportationMapItem item)
                {
                    IXTabSettingsTable table = Table.XTabSettings;
                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[table.Id].Value = item.CurrentEntityId;
                    updatedFields[table.Id].IsAutoIncrement = true;

                    updatedFields[table.CreatedBy].Value = item.CurrentUserId;

                    updatedFields[table.UpdatedBy].Value = item.CurrentUserId;

                    if (fields[table.SurveyId].ValueAsInt != 0)
                        updatedFields[table.SurveyId].Value = _context.Survey.Id;

                    // localise categories in the script
                    updatedFields[table.Calculations].Value = AdaptLSWU(fields[table.Calculations].ValueAsString);

                    return updatedFields;
                }

                #endregion

                #endregion

                #region Import profiles questions

                /// <summary>
                /// Imports profile questions through ImportItems with no belonging records. It
                /// returns true when ImportItems gives a non-null result.
                /// </summary>
                private bool ImportProfilesQuestions()
                {
                    EntitiesFinder itemTypeFinder = EntitiesFinder.All[Table.ProfileQuestions.InternalEntityName];

                    return ImportItems(itemTypeFinder, _options.ProfileQuestions, _sourceExportOptions.ProfileQuestions,
                        CreateNewProfileQuestion, UpdateExistingProfileQuestion, null) != null;
                }

                #region Rules on survey profile questions
                
                /// <summary>
                /// Creation rule for a profile question: a new auto-increment id, remapped user
                /// columns, the current survey, and an adapted definition script.
                /// </summary>
                private IDbFieldCollection CreateNewProfileQuestion(IDbFieldCollection fields)
                {
                    IProfileQuestionsTable table = Table.ProfileQuestions;
                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[table.Id].Value = 0;
                    updatedFields[table.Id].IsAutoIncrement = true;

                    // Unlike the package rule, the user ids are read from the untouched source
                    // fields. Both give the same value, because the clone starts equal to them.
                    updatedFields[table.CreatedBy].Value = GetTargetUserId(fields[table.CreatedBy].ValueAsInt);

                    updatedFields[table.UpdatedBy].Value = GetTargetUserId(fields[table.UpdatedBy].ValueAsInt);

                    updatedFields[table.DeletedBy].Value = GetTargetUserId(fields[table.DeletedBy].ValueAsInt);

                    updatedFields[table.SurveyId].Value = _context.Survey.Id;

                    // AdaptLSWU runs first and its output then goes through AdaptSyvonixScript.
                    // The definition is built from the original source text, not from the cloned
                    // field.
                    updatedFields[table.Definition].Value  = AdaptSyvonixScript(AdaptLSWU(fields[table.Definition].ValueAsString));

                    return updatedFields;
                }

                /// <summary>
                /// Update rule for a profile question. It targets the mapped row and runs the same
                /// two-step definition rewrite as the creation rule.
                /// </summary>
                private IDbFieldCollection UpdateExistingProfileQuestion(IDbFieldCollection fields, IImportationMapItem item)
                {
                    IProfileQuestionsTable table = Table.ProfileQuestions;
                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[Table.ProfileQuestions.Id].Value = item.CurrentEntityId;
                    updatedFields[Table.ProfileQuestions.Id].IsAutoIncrement = true;

                    updatedFields[table.CreatedBy].Value = item.CurrentUserId;

                    updatedFields[table.UpdatedBy].Value = item.CurrentUserId;

                    updatedFields[table.SurveyId].Value = _context.Survey.Id;

                    // Same order as on creation: AdaptLSWU first, then AdaptSyvonixScript.
                    updatedFields[table.Definition].Value = AdaptSyvonixScript(AdaptLSWU(fields[table.Definition].ValueAsString));

                    return updatedFields;
                }

                #endregion

                #endregion

                #region Import portfolios

                /// <summary>
                /// Special import for Portfolios, since it has a sub items (portfolio items).
                /// That sub elements override base class behaviour, so that it can import sub items reccords
                /// </summary>
                /// <returns></returns>
                private bool ImportPortfolios()
                {
                    // The delegate stays null in survey-and-users mode, so portfolios are saved
                    // without their items. The parameterless ImportPortfolioItems imports the
                    // items in that mode instead.
                    ManageBelongingRecords manageBelongingRecordsDelegate = null;

                    // when importing answers, the partfolio must exists
                    if (!_options.ImportSurveyAndUsers)
                    {
                        // In any other mode, each portfolio's items are imported right after that
                        // portfolio through this belonging-records delegate.
                        manageBelongingRecordsDelegate = ImportPortfolioItems;
                    }

                    EntitiesFinder itemTypeFinder = EntitiesFinder.All[Table.Portfolios.InternalEntityName];

                    // The portfolio rule and the source export flag decide whether anything is
                    // imported. The result is true unless ImportItems returns null.
                    return ImportItems(itemTypeFinder, _options.Portfolios, _sourceExportOptions.Portfolios,
                        CreateNewPortfolio, UpdateExistingPortfolio, manageBelongingRecordsDelegate) != null;
                }


                #region Custom rules on portfolios

                /// <summary>
                /// Creation rule for a portfolio: a new auto-increment id, user columns mapped
                /// through GetTargetUserId, and the current survey.
                /// </summary>
                private IDbFieldCollection CreateNewPortfolio(IDbFieldCollection fields)
                {
                    IPortfoliosTable portfolios = Table.Portfolios;
                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[portfolios.Id].Value = 0;
                    updatedFields[portfolios.Id].IsAutoIncrement = true;

                    updatedFields[portfolios.CreatedBy].Value =  GetTargetUserId(fields[portfolios.CreatedBy].ValueAsInt);

                    updatedFields[portfolios.UpdatedBy].Value = GetTargetUserId(fields[portfolios.UpdatedBy].ValueAsInt);
                    
                    updatedFields[portfolios.DeletedBy].Value = GetTargetUserId(fields[portfolios.DeletedBy].ValueAsInt);

                    updatedFields[portfolios.SurveyId].Value = _context.Survey.Id;

                    return updatedFields;
                }

                /// <summary>
                /// Update rule for a portfolio. It points at the mapped row and takes CreatedBy and
                /// UpdatedBy from the map item's user.
                /// </summary>
                private IDbFieldCollection UpdateExistingPortfolio(IDbFieldCollection fields, IImportationMapItem item)
                {
                    IPortfoliosTable portfolios = Table.Portfolios;
                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[portfolios.Id].Value = item.CurrentEntityId;
                    updatedFields[portfolios.Id].IsAutoIncrement = true;

                    updatedFields[portfolios.CreatedBy].Value = item.CurrentUserId;

                    updatedFields[portfolios.UpdatedBy].Value = item.CurrentUserId;

                    updatedFields[portfolios.SurveyId].Value = _context.Survey.Id;
                    
                    return updatedFields;
                }

                #endregion


                #region Import Portfolio items

                // for portfolios
                private void ImportPortfolioItems(IDbFieldCollection updatedRecord, XmlNode rootXml)
                {
                    // Portfolio items have no rule of their own. The mode of the portfolio rule
                    // also decides what happens to each item.
                    IImportOptionsRule options = _options.Portfolios;
                    IPortfolioItemsTable table = Table.PortfolioItems;

                    // The parent id is read from the portfolio record after its own create or
                    // update rule, so every item is linked to the target portfolio.
                    int currentPortfolioId = updatedRecord[Table.Portfolios.Id].ValueAsInt;

                    // This progress message is written before the null and empty checks, so it
                    // appears even when the portfolio has no items.
                    _parentProcess.WriteMessage("Importing portfolio item");

                    if (rootXml == null)
                        return;

                    if (rootXml.ChildNodes.Count == 0)
                        return;

                    // Each child is deserialized and looked up in the importation map by its
                    // source id. An item found there follows the mode, and an item not found is
                    // inserted as new.
                    foreach (XmlNode item in rootXml.ChildNodes)
                    {
                        IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);

                        if (!fields.DeserializeFromXml(item))
                        {
                            SetException("Could not deserialized fields of the portfolio item\r\n" + item.OuterXml);
                        }
                        else
                        {
                            // [surveyId, sourceEntityId, targetEntityId, targetUserId, creationDateTime]
                            IList<IImportationMapItem> existingItems = _importationMap.Find(table.InternalEntityName, fields[table.Id].ValueAsInt);

                            // item exist, we have to select an action
                            if (existingItems != null && existingItems.Count > 0)
                            {
                                // The switch has no default branch. A mode other than these three
                                // does nothing for an item that was already imported.
                                switch (options.Mode)
                                {
                                    // do nothing
                                    case ImportMode.Skip:
                                        // Skip changes nothing in the database and only logs the
                                        // target id that the item already has.
                                        SkipPortfolioItem("portfolio item", fields, existingItems);
                                        break;

                                    // always import, select new ids
                                    case ImportMode.Duplicate:
                                        // Duplicate inserts another row, exactly as for a first
                                        // import, and adds a further map entry.
                                        DuplicatePortfolioItem("portfolio item", fields, currentPortfolioId);
                                        break;

                                    // check for existing records (select an id, check for record state -delete or undelete)
                                    case ImportMode.Override:
                                        // Override rewrites the already imported row in place with
                                        // the source values.
                                        OverridePortfolioItem("portfolio item", fields, currentPortfolioId, existingItems);
                                        break;
                                }
                            }
                            else
                            {
                                // first time we found that portfolio item, import it first
                                ImportNewPortfolioItem("portfolio item", fields, currentPortfolioId);
                            }
                        }
                    } 
                }

                /// <summary>
                /// Import a new portfolio item
                /// </summary>
                /// <param name="friendlyName"></param>
                /// <param name="fields"></param>
                /// <param name="currentPortfolioId"></param>
                private void ImportNewPortfolioItem(string friendlyName, IDbFieldCollection fields, int currentPortfolioId)
                {
                    // Inserts one item as a new row and records its source-to-target id pair in
                    // the importation map.
                    IPortfolioItemsTable table = Table.PortfolioItems;

                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[table.Id].Value = 0;
                    updatedFields[table.Id].IsAutoIncrement = true;

                    // CreatedBy and UpdatedBy are set to the importing user, not to a user mapped
                    // from the source record as the portfolio rule does.
                    updatedFields[table.CreatedBy].Value = _context.User.Id;
                    updatedFields[table.UpdatedBy].Value = _context.User.Id;

                    updatedFields[table.SurveyId].Value = _context.Survey.Id;

                    updatedFields[table.PortfolioId].Value = currentPortfolioId;

                    // The definition is rebuilt with AdaptPortfolioItem from the original source
                    // text.
                    updatedFields[table.Definition].Value = AdaptPortfolioItem(fields[table.Definition].ValueAsString);

                    string sqlQuery = Query.GetInsertQuery(table.TableName, updatedFields);
                    Query query = QueryFactory.GetQuery();

                    // -1 marks "no id returned". Execute fills id with the new key, so a success
                    // that leaves id at -1 is still treated as a failure.
                    int id = -1;
                    if (!query.Execute(sqlQuery, ref id, table.TableName, table.Id) || id == -1)
                    {
                        string strException = query.LastException != null ? query.LastException.Message : "";
                        SetException(
                            "An error occcured during the imporatation of the " + friendlyName + "\r\n" +
                            "SQL:\r\n" +
                            sqlQuery + "\r\n" +
                            strException);
                    }
                    else
                    {
                        // The new key is stored back into updatedFields, so the record now holds
                        // the target id.
                        updatedFields[table.Id].Value = id;

                        // update import map
                        IImportationMapItem mapItem = CreateNewMapItem(table.InternalEntityName, fields[table.Id].ValueAsInt, id);
                        // Saving this map entry lets a later import find the item by its source
                        // id. The result of this Execute is not checked.
                        query.Execute(mapItem.GetSqlQueryToSave(), mapItem.GetSqlParametersToSave());

                        _parentProcess.WriteMessage(string.Format("Create a new {0} (Source id:{1}, name: `{2}`)",
                            friendlyName, fields[table.Id].ValueAsInt, fields[table.Name].ValueAsString));

                    }
                }

                /// <summary>
                /// Skip that previous importation
                /// </summary>
                /// <param name="friendlyName"></param>
                /// <param name="fields"></param>
                /// <param name="existingItems"></param>
                private void SkipPortfolioItem(string friendlyName, IDbFieldCollection fields, IList<IImportationMapItem> existingItems)
                {
                    // select a item for the current user id
                    IImportationMapItem currentItem = existingItems.FirstOrDefault(existingItem => (existingItem.CurrentUserId == _context.User.Id))
                        ?? existingItems[0];

                    // The map entry is the one whose CurrentUserId matches the importing user, or
                    // the first entry if none does. It is used only to show the target id in the
                    // log line.
                    _parentProcess.WriteMessage(string.Format("Skip the existing {0}  (Source id:{1}, Target id:{2}, name: `{3}`)",
                      friendlyName, fields[Table.PortfolioItems.Id].ValueAsInt, currentItem.CurrentEntityId, fields[Table.PortfolioItems.Name].ValueAsString));

                }

                /// <summary>
                /// Override excisting item with given fields
                /// </summary>
                /// <param name="friendlyName"></param>
                /// <param name="fields"></param>
                /// <param name="existingItems"></param>
                private void OverridePortfolioItem(
                    string friendlyName, IDbFieldCollection fields,  int currentPortfolioId, IList<IImportationMapItem> existingItems)
                {
                    // Updates the target row of an item that was imported before. The row is
                    // chosen the same way as in SkipPortfolioItem.
                    IPortfolioItemsTable itemsTable = Table.PortfolioItems;

                    // select a item for the current user id
                    IImportationMapItem currentItem = existingItems.FirstOrDefault(existingItem => (existingItem.CurrentUserId == _context.User.Id))
                        ?? existingItems[0];

                    // The clone keeps the source values. Only the id, user, survey, portfolio and
                    // definition columns are replaced below.
                    IDbFieldCollection updatedFields = fields.Clone(); 

                    // re init id
                    updatedFields[itemsTable.Id].Value = currentItem.CurrentEntityId;
                    updatedFields[itemsTable.Id].IsAutoIncrement = true;

                    // Both user columns take the user stored on the chosen map entry.
                    updatedFields[itemsTable.CreatedBy].Value = currentItem.CurrentUserId;
                    updatedFields[itemsTable.UpdatedBy].Value = currentItem.CurrentUserId;

                    updatedFields[itemsTable.SurveyId].Value = _context.Survey.Id;
                    // The item is re-parented to the portfolio being imported now, even if the
                    // earlier import placed it under another one.
                    updatedFields[itemsTable.PortfolioId].Value = currentPortfolioId;

                    updatedFields[itemsTable.Definition].Value = AdaptPortfolioItem(fields[itemsTable.Definition].ValueAsString);

                    // The UPDATE is limited to the single row whose Id is the mapped target id.
                    string sqlQuery = Query.GetUpdateQuery(itemsTable.TableName, updatedFields,
                        " WHERE " + itemsTable.Id + "=" + updatedFields[itemsTable.Id].ValueAsInt.ToString());
                    Query query = QueryFactory.GetQuery();

                    // On failure, the SQL text and the message of LastException, if any, are
                    // recorded through SetException. No map entry is written in either case.
                    if (!query.Execute(sqlQuery))
                    {
                        string strException = query.LastException != null ? query.LastException.Message : "";

                        SetException(
                            "An error occcured during the imporatation of the " + friendlyName + "\r\n" +
                            "SQL:\r\n" +
                            sqlQuery + "\r\n" +
                            strException);
                    }

                    else
                    {
                        _parentProcess.WriteMessage(string.Format("Override the existing {0} (Source id:{1}, Target id:{2}, name: `{3}`)",
                           friendlyName, fields[itemsTable.Id].ValueAsInt, currentItem.CurrentEntityId, fields[itemsTable.Name].ValueAsString));
                    }
                }

                /// <summary>
                /// Import a duplicated item (always a new one)
                /// </summary>
                /// <param name="friendlyName"></param>
                /// <param name="fields"></param>
                private void DuplicatePortfolioItem(string friendlyName, IDbFieldCollection fields, int currentPortfolioId)
                {
                    // Duplication reuses the new-item path unchanged, so each duplicate gets its
                    // own new id and map entry.
                    ImportNewPortfolioItem(friendlyName, fields, currentPortfolioId);
                }

                #endregion

                /// <summary>
                /// Separate portfolio item pass for survey-and-users mode, when portfolios were
                /// imported without their items.
                /// </summary>
                private bool ImportPortfolioItems()
                {
                    // Outside that mode the items were already handled per portfolio, so returning
                    // true avoids importing them a second time.
                    if (!_options.ImportSurveyAndUsers)
                    {
                        // answers needs a portfolio item parent
                        return true;
                    }

                    IPortfolioItemsTable table = Table.PortfolioItems;
                    EntitiesFinder itemTypeFinder = EntitiesFinder.All[table.InternalEntityName];
                    // The portfolio finder turns a source portfolio id into a target id. This pass
                    // depends on it already knowing the target id of each parent portfolio.
                    EntitiesFinder portfolioFinder = EntitiesFinder.All[Table.Portfolios.InternalEntityName];

                    // true is passed as the source export flag, so the source's portfolio item
                    // setting is not consulted. The lambda adjusts each record and returns whether
                    // to import or skip it.
                    return ImportItems(itemTypeFinder, GetImportSurveyAndUsersRule(true), true,
                        (newRecord, source) =>
                        {
                            int sourcePorfolioId = newRecord[table.PortfolioId].ValueAsInt;
                            int? targetPorfolioId = portfolioFinder.GetTargetId(sourcePorfolioId);

                            // An item whose parent has no target id is skipped with a warning, not
                            // an exception, so the rest of the import goes on.
                            if (!targetPorfolioId.HasValue)
                            {
                                int sourceId = source[table.Id].ValueAsInt;

                                SetWarning(string.Format(
                                    "Could not find the target portfolio (source ID = {0}) of the portfolio item with source ID = {1}",
                                    sourcePorfolioId, sourceId
                                    ));

                                return ImportAction.Skip;
                            }

                            newRecord[table.SurveyId].ValueAsInt = _context.Survey.Id;
                            // The source portfolio id is replaced with its target. For example, if
                            // the finder maps portfolio 12 to 340, the item is saved with
                            // PortfolioId 340.
                            newRecord[table.PortfolioId].ValueAsInt = targetPorfolioId.Value;
                            // The definition is adapted from the untouched source record, not from
                            // newRecord.
                            newRecord[table.Definition].Value = AdaptPortfolioItem(source[table.Definition].ValueAsString);

                            return ImportAction.Import;
                        }) != null;
                }

                #endregion

                #endregion

                #region Tasks
                
                /// <summary>
                /// Import the scheduled tasks
                /// </summary>
                /// <returns></returns>
                private bool ImportTasks()
                {
                    // Tasks are imported in two passes. Each task is first saved through
                    // OverrideItem or ImportNewItem, then the success and fail links of the saved
                    // records are translated and written back in one transaction.
                    ITasksTable table = Table.Tasks;

                    EntitiesFinder finder = EntitiesFinder.All[table.InternalEntityName];

                    // Survey-and-users mode uses the rule from GetImportSurveyAndUsersRule(false)
                    // and treats the source as having exported tasks.
                    IImportOptionsRuleBase options = (_options.ImportSurveyAndUsers) ? 
                        GetImportSurveyAndUsersRule(false) : _options.ScheduledTasks;

                    bool isSourceTaskExportOn = _sourceExportOptions.ScheduledTasks || 
                        (_options.ImportSurveyAndUsers) ;

                    // Collects the target-side records saved in the first pass, for the link
                    // rewrite in the second.
                    List<IDbFieldCollection> importdFields = new List<IDbFieldCollection>();

                    // A disallowed rule or a source without exported tasks counts as success with
                    // nothing done.
                    if (!options.Allowed || !isSourceTaskExportOn)
                        return true;


                    _parentProcess.WriteMessage("Importing " + finder.FriendlyName);

                    XmlNode rootXml = GetXmlNodeByEntity(finder);

                    // A missing XML section counts as failure, while a present but empty section
                    // counts as success.
                    if (rootXml == null)
                        return false;

                    if (rootXml.ChildNodes.Count == 0)
                        return true;
                                
                    foreach (XmlNode item in rootXml.ChildNodes)
                    {
                        IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);

                        if (!fields.DeserializeFromXml(item))
                        {
                            SetException("Could not deserialized fields of the " + finder.FriendlyName + "\r\n" + item.OuterXml);
                            continue;
                        }

                        // [surveyId, sourceEntityId, targetEntityId, targetUserId, creationDateTime]
                        IList<IImportationMapItem> existingItems = _importationMap.Find(table.InternalEntityName, fields[table.Id].ValueAsInt);

                        bool existingItemsFound = existingItems != null && existingItems.Count > 0;

                        // In survey-and-users mode, tasks imported before are neither changed nor
                        // relinked.
                        if (existingItemsFound && _options.ImportSurveyAndUsers)
                                continue;

                        // The presence of a map entry picks the update rule over the creation
                        // rule. A null result means the save failed.
                        IDbFieldCollection fieldsRecords = (existingItemsFound) ?
                            OverrideItem(finder, fields, existingItems, UpdateExistingTask) :
                            ImportNewItem(finder, fields, CreateNewTask);

                        // Only records that were saved take part in the link rewrite, so a failed
                        // task keeps no links from this import.
                        if (fieldsRecords != null)
                        {
                            importdFields.Add(fieldsRecords);
                        }
                    }

                    // Links are rewritten only after every task has been processed, so a link to a
                    // task that appears later in the XML can still be translated if the finder
                    // knows its target id by then.
                    QueryTransaction queryT = new QueryTransaction();
                    foreach (IDbFieldCollection record in importdFields)
                    {
                        int sourceId = record[table.SuccessTaskId].ValueAsInt;
                        // A source id the finder cannot translate is kept as it is. For example,
                        // with 8 mapped to 52, SuccessTaskId 8 becomes 52, while an unmapped 0
                        // stays 0.
                        record[table.SuccessTaskId].Value = finder.GetTargetId(sourceId) ?? sourceId;

                        sourceId = record[table.FailTaskId].ValueAsInt;
                        record[table.FailTaskId].Value = finder.GetTargetId(sourceId) ?? sourceId;

                        // The whole record is written back, keyed by its target Id, with the
                        // translated links in it.
                        string query = Query.GetUpdateQuery(table.TableName, record,
                            " WHERE " + table.Id + "=" + record[table.Id].ValueAsInt.ToString());

                        queryT.Add(query);
                    }

                    Query query0 = QueryFactory.GetQuery();
                    // A failed transaction is reported with the message of LastException, if any,
                    // and makes the whole task import return false.
                    if (!query0.Execute(queryT))
                    {
                        string strException = query0.LastException != null ? query0.LastException.Message : "";
                        SetException(
                            "An error occcured during the update of the " + finder.FriendlyName + " links\r\n" +
                            strException);
                        return false;
                    }
                    return true;
                }

                #region Custom rules on tasks

                /// <summary>
                /// Creation rule for a task: a new auto-increment id, user columns mapped through
                /// GetTargetUserId, and a conditional survey binding.
                /// </summary>
                private IDbFieldCollection CreateNewTask(IDbFieldCollection fields)
                {
                    ITasksTable table = Table.Tasks;

                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[table.Id].Value = 0;
                    updatedFields[table.Id].IsAutoIncrement = true;

                    updatedFields[table.CreatedBy].Value = GetTargetUserId(fields[table.CreatedBy].ValueAsInt);

                    updatedFields[table.UpdatedBy].Value =GetTargetUserId(fields[table.UpdatedBy].ValueAsInt);

                    updatedFields[table.DeletedBy].Value = GetTargetUserId(fields[table.DeletedBy].ValueAsInt);

                    // A task with SurveyId 0 is not tied to a survey and stays at 0. Any other
                    // value becomes the current survey's id, so 17 becomes _context.Survey.Id.
                    updatedFields[table.SurveyId].Value = (updatedFields[table.SurveyId].ValueAsInt == 0) ? 0 : _context.Survey.Id;

                    return updatedFields;
                }

                /// <summary>
                /// Update rule for a task. It targets the mapped row, takes both user columns from
                /// the map item and applies the same zero-keeping survey rule.
                /// </summary>
                private IDbFieldCollection UpdateExistingTask(IDbFieldCollection fields, IImportationMapItem item)
                {
                    ITasksTable table = Table.Tasks;

                    IDbFieldCollection updatedFields = fields.Clone();

                    updatedFields[table.Id].Value = item.CurrentEntityId;
                    updatedFields[table.Id].IsAutoIncrement = true;

                    updatedFields[table.CreatedBy].Value = item.CurrentUserId;
                    updatedFields[table.UpdatedBy].Value = item.CurrentUserId;

                    updatedFields[table.SurveyId].Value = (updatedFields[table.SurveyId].ValueAsInt == 0) ? 0 : _context.Survey.Id;

                    return updatedFields;
                }

                #endregion

                #endregion

                #endregion
            }
            #endregion
        }
    }

    #endregion


}
