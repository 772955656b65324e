/*
 * Imports exported survey and user data from XML into the target database, and rewrites source
 * identifiers so that rows point at target users, companies, groups, rights and the current
 * survey. The string-keyed ImportItems reads one entity's XML nodes, remaps user and survey
 * columns, and asks an optional callback to Import, Skip or Stop each row. It then writes all the
 * inserts in one transaction. The per-entity methods call either that method or the ImportItems
 * overloads that take an EntitiesFinder. The callbacks resolve foreign keys through
 * EntitiesFinder.All[...].GetTargetId, so companies, groups and rights need target ids before the
 * groups, users and contacts that reference them are imported. Shared state includes _options,
 * _sourceExportOptions, _context.Survey.Id, _sourceSurveyId, _currentCategoryId and
 * _importationMap, and failures are recorded through SetException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using VelsaTix.Core;
using System.Data;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.User;
using VelsaTix.Survey;

namespace VelsaTix.Exchange
{
    public static partial class ImportExportFactory
    {
        partial class ImportExport : IImportExport, IExceptionnable
        {
            partial class ImportProcess : IExceptionnable
            {
                /// <summary>
                /// Reads every child node under the export root found by keyFile and friendlyName,
                /// and turns each one into an insert on table.TableName. It returns false if the
                /// root is missing, if a node fails to deserialize, if the callback answers Stop,
                /// or if the final transaction fails. It returns true when the root has no children
                /// or when the batch succeeds. The callback receives the remapped target fields
                /// first and the untouched source fields second.
                /// </summary>
                bool ImportItems(string friendlyName, ITableSchemaBase table, string keyFile, Func<IDbFieldCollection, IDbFieldCollection, ImportAction> callback = null )
                {
                    // The progress message is written before the XML lookup, so it appears even
                    // when the entity turns out to be absent.
                    _parentProcess.WriteMessage("Importing " + friendlyName);
                    // A null root makes the import of this entity fail with false, and this method
                    // records no exception of its own for that case.
                    var exportRoot = GetXmlNodeByEntity(keyFile, friendlyName);
                    if (exportRoot == null)
                        return false;

                    // An export with no rows counts as success, and no query object is created.
                    if (exportRoot.ChildNodes.Count == 0)
                        return true;

                    // Inserts are only queued here. A return of false from inside the loop, on a
                    // deserialize failure or a Stop, drops the transaction, so no rows of this
                    // entity are written from that call.
                    var queryTransaction = new QueryTransaction();
                    foreach (XmlNode node in exportRoot.ChildNodes)
                    {
                        // Each node gets a new collection built from the table schema, so the
                        // schema decides which fields DeserializeFromXml can fill.
                        var newFields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);
                        if (!newFields.DeserializeFromXml(node))
                        {
                            // The raw node XML is put into the message so that the row that failed
                            // can be identified.
                            SetException("Could not deserialized fields of the " + friendlyName + "\r\n" + node.OuterXml);
                            return false;
                        }
                            
                        // The clone keeps newFields holding the exported values while targetFields
                        // is rewritten. For example, a source UserId of 7 stays 7 in newFields,
                        // and targetFields receives GetTargetUserId(7). Callbacks read original
                        // ids from the second argument for this reason.
                        var targetFields = newFields.Clone();

                        // These three column names are remapped only when the table has them.
                        // Tables without any of them skip this step.
                        string[] usersFields = { "UserId", "UpdatedBy", "DeletedBy" };
                        foreach (string userfield in usersFields)
                        {
                            if (!targetFields.ContainsField(userfield))
                                continue;

                            // The source id is read from targetFields before it is overwritten on
                            // the next line, so each field is mapped exactly once.
                            int sourceUserId = targetFields[userfield].ValueAsInt;
                            targetFields[userfield].Value = GetTargetUserId(sourceUserId);
                        }

                        // Any SurveyId column is forced to the survey being imported into,
                        // whatever value the export held.
                        if( targetFields.ContainsField("SurveyId") )
                        {
                            targetFields["SurveyId"].Value = _context.Survey.Id;
                        }

                        // With no callback, every deserialized row is imported. A callback edits
                        // targetFields in place, so its changes reach the insert built below.
                        var actionResult = callback != null ? callback(targetFields, newFields) : ImportAction.Import;
                        if (actionResult == ImportAction.Skip)
                            continue;

                        if (actionResult == ImportAction.Stop)
                            return false;

                        // The insert is built from targetFields after both the generic remapping
                        // and the callback edits have been applied.
                        queryTransaction.Add(Query.GetInsertQuery(table.TableName, targetFields));
                    }

                    var query = QueryFactory.GetQuery();
                    // The batch runs only after every node has passed the checks. A failed
                    // transaction is reported and returns false.
                    if (!query.Execute(queryTransaction))
                    {
                        // LastException may be null, and then the message ends with an empty
                        // detail string.
                        string exceptionMessage = query.LastException != null ? query.LastException.Message : "";
                        SetException("An error occurred during the importation of the " + friendlyName + "\r\n" + exceptionMessage);
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// When ImportSurveyAndUsers is off, this returns true without reading the export,
                /// so a disabled step counts as success for the caller.
                /// </summary>
                bool ImportRights()
                {
                    if (!_options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    // The finder is looked up by InternalEntityName. The users callback later asks
                    // this same rights finder for target ids, so rights have to be imported before
                    // users.
                    EntitiesFinder table = EntitiesFinder.All[Table.Rights.InternalEntityName];
                    // This passes the finder, the rule from GetImportSurveyAndUsersRule(false) and
                    // true to the ImportItems overload that takes an EntitiesFinder, with no
                    // callback.
                    return ImportItems(table, GetImportSurveyAndUsersRule(false), true);
                }

                /// <summary>
                /// Companies follow the same option gate as rights. Both the groups callback and
                /// the users callback resolve CompanyId through the companies finder, so this step
                /// has to run before them.
                /// </summary>
                bool ImportCompanies()
                {
                    if (!_options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    EntitiesFinder table = EntitiesFinder.All[Table.Companies.InternalEntityName];
                    return ImportItems(table, GetImportSurveyAndUsersRule(false), true);
                }

                /// <summary>
                /// Groups are imported through the EntitiesFinder overload with a callback. The
                /// callback remaps CompanyId, adjusts DefaultSurvey and sets DefaultTabStyle before
                /// each row is accepted.
                /// </summary>
                bool ImportGroups()
                {
                    if (!_options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    EntitiesFinder table = EntitiesFinder.All[Table.Groups.InternalEntityName];
                    return ImportItems(table, GetImportSurveyAndUsersRule(false), true, delegate(IDbFieldCollection newRecord, IDbFieldCollection source)
                                                                                            {
                                                                                                // CompanyId is read from newRecord. The generic user
                                                                                                // and survey remapping never touches that column, so
                                                                                                // it still holds the source company id here.
                                                                                                var companies = EntitiesFinder.All[Table.Companies.InternalEntityName];
                                                                                                int companyId = newRecord[Table.Groups.CompanyId].ValueAsInt;

                                                                                                int? targetCompanyId = companies.GetTargetId(companyId);
                                                                                                // A company with no target id ends the callback with
                                                                                                // Stop. The message carries both the source company
                                                                                                // id and the source group id, which is taken from
                                                                                                // the untouched source fields.
                                                                                                if (!targetCompanyId.HasValue)
                                                                                                {
                                                                                                    int groupId = source[Table.Groups.Id].ValueAsInt;
                                                                                                    SetException(string.Format("Could not find the target company (source ID = {0}) associated with the group with source ID = {1}", companyId, groupId));
                                                                                                    return  ImportAction.Stop;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // The nullable value is known to be set at this
                                                                                                    // point, so the stored CompanyId is the target
                                                                                                    // company id.
                                                                                                    newRecord[Table.Groups.CompanyId].Value = targetCompanyId;
                                                                                                }

                                                                                                int  sourceGroupSurveyId = newRecord[Table.Groups.DefaultSurvey].ValueAsInt;
                                                                                                
                                                                                                // The default of 0 is what remains for any source
                                                                                                // default survey other than _sourceSurveyId.
                                                                                                int groupSurveyId = 0;
                                                                                                if (sourceGroupSurveyId == _sourceSurveyId)
                                                                                                {
                                                                                                    groupSurveyId = _context.Survey.Id;
                                                                                                }

                                                                                                // A default survey pointing at another survey is
                                                                                                // cleared to 0. A matching source survey becomes the
                                                                                                // target survey. For example, with source survey 12
                                                                                                // and target survey 40, a group whose DefaultSurvey
                                                                                                // is 12 holds 40 after this step.
                                                                                                if(sourceGroupSurveyId != 0 &&  newRecord[Table.Groups.Id].ValueAsInt != 0)
                                                                                                {
                                                                                                    // This runs only when both the source DefaultSurvey
                                                                                                    // and the record's Id are non-zero. A DefaultSurvey
                                                                                                    // of 0 stays 0, and a record whose Id is 0 keeps the
                                                                                                    // exported DefaultSurvey unchanged.
                                                                                                    newRecord[Table.Groups.DefaultSurvey].Value = groupSurveyId;
                                                                                                }

                                                                                                if(newRecord[Table.Groups.Id].ValueAsInt != 0)
                                                                                                {
                                                                                                    // Every record with a non-zero Id has
                                                                                                    // DefaultTabStyle overwritten with 1, whatever the
                                                                                                    // export held. A record whose Id is 0 keeps its
                                                                                                    // exported value.
                                                                                                    newRecord[Table.Groups.DefaultTabStyle].Value = 1;   
                                                                                                }

                                                                                                return ImportAction.Import;
                                                                                            });
                }

                /// <summary>
                /// Users resolve three foreign keys in a fixed order: company, group, then right.
                /// The first one without a target id stops the row with an exception that names the
                /// source user id. Companies, groups and rights therefore need to be imported
                /// first.
                /// </summary>
                bool ImportUsers()
                {
                    if (!_options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    EntitiesFinder table = EntitiesFinder.All[Table.Users.InternalEntityName];
                    return ImportItems(table, GetImportSurveyAndUsersRule(false), true, delegate(IDbFieldCollection newRecord, IDbFieldCollection source)
                                                                                            {
                                                                                                // The id comes from the source fields and is used
                                                                                                // only in the error messages below.
                                                                                                int id = source[Table.Users.Id].ValueAsInt;

                                                                                                var companies = EntitiesFinder.All[Table.Companies.InternalEntityName];
                                                                                                int companyId = newRecord[Table.Users.CompanyId].ValueAsInt;

                                                                                                int? targetCompanyId = companies.GetTargetId(companyId);
                                                                                                if (!targetCompanyId.HasValue)
                                                                                                {
                                                                                                    SetException(string.Format("Could not find the target company (source ID = {0}) associated with the user with source ID = {1}", companyId, id));
                                                                                                    return ImportAction.Stop;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    newRecord[Table.Users.CompanyId].Value = targetCompanyId;
                                                                                                }

                                                                                                var groups = EntitiesFinder.All[Table.Groups.InternalEntityName];
                                                                                                // GroupId is read from newRecord and replaced with
                                                                                                // the target group id. A source group that was never
                                                                                                // mapped yields null and stops the import.
                                                                                                int groupId = newRecord[Table.Users.GroupId].ValueAsInt;

                                                                                                int? targetGroupId = groups.GetTargetId(groupId);
                                                                                                if (!targetGroupId.HasValue)
                                                                                                {
                                                                                                    SetException(string.Format("Could not find the target group (source ID = {0}) associated with the user with source ID = {1}", groupId, id));
                                                                                                    return ImportAction.Stop;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    newRecord[Table.Users.GroupId].Value = targetGroupId;
                                                                                                }

                                                                                                var rights = EntitiesFinder.All[Table.Rights.InternalEntityName];
                                                                                                int rightId = newRecord[Table.Users.RightId].ValueAsInt;

                                                                                                // Rights are resolved the same way. A missing
                                                                                                // mapping stops the row with a message naming the
                                                                                                // source right id and the source user id.
                                                                                                int? targettRightId = rights.GetTargetId(rightId);
                                                                                                if (!targettRightId.HasValue)
                                                                                                {
                                                                                                    SetException(string.Format("Could not find the target right (source ID = {0}) associated with the user with source ID = {1}", rightId, id));
                                                                                                    return ImportAction.Stop;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    newRecord[Table.Users.RightId].Value = targettRightId;
                                                                                                }

                                                                                                // LastSurveyId is always rewritten. With source
                                                                                                // survey 12 and target survey 40, a value of 12
                                                                                                // becomes 40, while any other value, for example 5,
                                                                                                // becomes 0.
                                                                                                int userLastSurveyId = newRecord[Table.Users.LastSurveyId].ValueAsInt;
                                                                                                int lastSurveyId = 0;
                                                                                                if (userLastSurveyId == _sourceSurveyId)
                                                                                                {
                                                                                                    lastSurveyId = _context.Survey.Id;
                                                                                                }
                                                                                                newRecord[Table.Users.LastSurveyId].Value = lastSurveyId;

                                                                                                // DefaultSurvey follows the same rule as
                                                                                                // LastSurveyId. Only the exported survey maps to the
                                                                                                // current one, and every other value is cleared to
                                                                                                // 0.
                                                                                                int userDefaultSurveyId = newRecord[Table.Users.DefaultSurvey].ValueAsInt;
                                                                                                int defaultSurveyId = 0;
                                                                                                if (userDefaultSurveyId == _sourceSurveyId)
                                                                                                {
                                                                                                    defaultSurveyId = _context.Survey.Id;
                                                                                                }
                                                                                                newRecord[Table.Users.DefaultSurvey].Value = defaultSurveyId;

                                                                                                return ImportAction.Import;
                                                                                            });
                }

                /// <summary>
                /// Contacts are imported only with ImportSurveyAndUsers. The method first loads
                /// every existing contact row of the target table as a text key. It then imports
                /// the exported contacts and skips any whose references cannot be resolved or whose
                /// resulting key already exists.
                /// </summary>
                bool ImportUsersContacts()
                {
                    if (!_options.ImportSurveyAndUsers)
                    {
                        return true;
                    }

                    // KeyContacts is passed below as both the friendly name and the key, so a
                    // second "Importing ..." message follows this one.
                    _parentProcess.WriteMessage("Importing users contacts");

                    var table = Table.UsersContacts;
                    // Each key has the form group_user_type_contact and matches the key the
                    // callback builds from target ids.
                    var existingMapping = new List<string>();
                    {
                        // The whole table is read with no filter, so rows from every survey and
                        // group take part in the duplicate check.
                        string query = "SELECT * FROM [" + table.TableName + "]";

                        var dbQuery = QueryFactory.GetQuery();
                        IDataReader reader = dbQuery.GetReader(query);
                        while(reader.Read())
                        {
                            // The reader values are formatted through their string forms. A DBNull
                            // column formats as an empty string, so that key segment is empty.
                            existingMapping.Add(string.Format("{0}_{1}_{2}_{3}", reader[table.GroupId], reader[table.UserId], reader[table.ContactType], reader[table.ContactId]));
                        }
                        // The reader is closed before ImportItems opens its own query for the
                        // batch insert.
                        reader.Close();
                    }

                    // Unlike the group and user callbacks, this one never stops. Any unresolvable
                    // reference or duplicate makes it return Skip, and the remaining contacts
                    // still run.
                    return ImportItems(KeyContacts, table, KeyContacts, delegate(IDbFieldCollection newRecord, IDbFieldCollection source)
                                                                                            {
                                                                                                var groups = EntitiesFinder.All[Table.Groups.InternalEntityName];
                                                                                                // Ids are read from the source fields so the
                                                                                                // callback sees the exported values. ImportItems has
                                                                                                // already passed any field named UserId through
                                                                                                // GetTargetUserId on newRecord.
                                                                                                int groupId = source[table.GroupId].ValueAsInt;

                                                                                                // Only positive ids are looked up. An id of 0 or
                                                                                                // below is kept as it is, so a GroupId of 0 yields 0
                                                                                                // and the row continues.
                                                                                                int? targetGroupId = groupId > 0 ? groups.GetTargetId(groupId) : groupId;
                                                                                                if (!targetGroupId.HasValue)
                                                                                                    return ImportAction.Skip;

                                                                                                var users = EntitiesFinder.All[Table.Users.InternalEntityName];
                                                                                                int userId = source[table.UserId].ValueAsInt;

                                                                                                // UserId uses the same rule as GroupId: a positive
                                                                                                // id must map to a target user or the contact is
                                                                                                // skipped, and non-positive ids pass through.
                                                                                                int? targetUserId = userId > 0 ? users.GetTargetId(userId) : userId;
                                                                                                if (!targetUserId.HasValue)
                                                                                                    return ImportAction.Skip;

                                                                                                var companies = EntitiesFinder.All[Table.Companies.InternalEntityName];
                                                                                                int contactType = source[table.ContactType].ValueAsInt;
                                                                                                int contactId = source[table.ContactId].ValueAsInt;
                                                                                                int? targetContactId = null;
                                                                                                // The contact type decides which finder translates
                                                                                                // ContactId. All keeps ContactId as it is, while
                                                                                                // Company, Group and User look it up. Any other type
                                                                                                // leaves null, and the row is skipped.
                                                                                                switch ((UserEntityType)contactType)
                                                                                                {
                                                                                                    case UserEntityType.All:
                                                                                                        targetContactId = contactId;
                                                                                                        break;
                                                                                                    case UserEntityType.Company:
                                                                                                        targetContactId = companies.GetTargetId(contactId);
                                                                                                        break;
                                                                                                    case UserEntityType.Group:
                                                                                                        targetContactId = groups.GetTargetId(contactId);
                                                                                                        break;
                                                                                                    case UserEntityType.User:
                                                                                                        targetContactId = users.GetTargetId(contactId);
                                                                                                        break;
                                                                                                }
                                                                                                if (!targetContactId.HasValue)
                                                                                                    return ImportAction.Skip;

                                                                                                // The key uses target ids and the raw contact type.
                                                                                                // For example, group 3 mapped to 8, user 5 mapped to
                                                                                                // 9 and a contact mapped to 14 give 8_9_<type>_14,
                                                                                                // and a matching existing row causes a skip.
                                                                                                string key = string.Format("{0}_{1}_{2}_{3}", targetGroupId, targetUserId, contactType, targetContactId);
                                                                                                if( existingMapping.Contains(key) )
                                                                                                    return ImportAction.Skip;

                                                                                                // The three ids are written only after every lookup
                                                                                                // has succeeded and the duplicate check has passed.
                                                                                                // ContactType keeps its exported value.
                                                                                                newRecord[table.GroupId].Value = targetGroupId.Value;
                                                                                                newRecord[table.UserId].Value = targetUserId.Value;
                                                                                                newRecord[table.ContactId].Value = targetContactId.Value;

                                                                                                return ImportAction.Import;
                                                                                            });
                }
                /// <summary>
                /// Calculated questions are imported in two passes. The ImportItems overload that
                /// takes create and update callbacks returns the imported items, or null on
                /// failure. A second transaction then rewrites the Responses and Script of each
                /// returned item through UpdateCalculatedQuestionInScript, once all of them have
                /// been imported.
                /// </summary>
                bool ImportCalculatedQuestions()
                {
                    EntitiesFinder table = EntitiesFinder.All[Table.CalculatedQuestions.InternalEntityName];
                    var newItems = ImportItems(table, _options.CalculatedQuestions, _sourceExportOptions.CalculatedQuestions, CreateNewCalculatedQuestion, UpdateExistingCalculatedQuestion, null);
                    // Null signals failure. An empty result instead leads to an empty transaction
                    // being executed.
                    if (newItems == null)
                        return false;

                    var queryTransaction = new QueryTransaction();
                    var cqtTable = Table.CalculatedQuestions;
                    foreach (IDbFieldCollection item in newItems)
                    {
                        // The UPDATE targets the row whose Id is held in the returned item, and it
                        // reads the item's current Responses and Script.
                        int id = item[cqtTable.Id].ValueAsInt;
                        string responses = UpdateCalculatedQuestionInScript(item[cqtTable.Responses].ValueAsString);
                        string script = UpdateCalculatedQuestionInScript(item[cqtTable.Script].ValueAsString);

                        // Both text values are passed through Query.FormatString before being
                        // placed inside single quotes, while the Id is written as a plain number.
                        string query = "UPDATE " + cqtTable.TableName + " SET [" + cqtTable.Responses +"]='" + Query.FormatString(responses) + "', [" + cqtTable.Script+ "]='" + Query.FormatString(script) + "' WHERE " + cqtTable.Id + "=" + id;
                        queryTransaction.Add(query);
                    }

                    var dbQuery = QueryFactory.GetQuery();
                    // All updates run as one transaction. A failure records the database message
                    // and returns false, but the rows from the first pass stay in place.
                    if (!dbQuery.Execute(queryTransaction))
                    {
                        string exceptionMessage = dbQuery.LastException != null ? dbQuery.LastException.Message : "";
                        SetException("An error occurred during the update of the calculated questions\r\n" + exceptionMessage);
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Builds the row for a calculated question that has no mapping yet. Setting Id to
                /// 0 and marking it auto-increment leaves the database to assign the id. The user
                /// columns are remapped and the survey is forced to the target. Responses and
                /// Script are taken from the original fields and passed through
                /// UpdateCategoryInScript.
                /// </summary>
                IDbFieldCollection CreateNewCalculatedQuestion(IDbFieldCollection fields)
                {
                    var table = Table.CalculatedQuestions;
                    var newFields = fields.Clone();
                    newFields[table.Id].Value = 0;
                    newFields[table.Id].IsAutoIncrement = true;
                    newFields[table.CreatedBy].Value = GetTargetUserId(newFields[table.CreatedBy].ValueAsInt );
                    newFields[table.UpdatedBy].Value = GetTargetUserId(newFields[table.UpdatedBy].ValueAsInt);
                    newFields[table.DeletedBy].Value = GetTargetUserId(newFields[table.DeletedBy].ValueAsInt);
                    newFields[table.Responses].Value = UpdateCategoryInScript(fields[table.Responses].ValueAsString);
                    newFields[table.Script].Value = UpdateCategoryInScript(fields[table.Script].ValueAsString);
                    newFields[table.SurveyId].Value = _context.Survey.Id;
                    return newFields;
                }

                /// <summary>
                /// Builds the row for a calculated question that already has a mapping. It reuses
                /// the mapped item's CurrentEntityId and puts its CurrentUserId into both CreatedBy
                /// and UpdatedBy. DeletedBy keeps the exported value copied by Clone.
                /// </summary>
                IDbFieldCollection UpdateExistingCalculatedQuestion(IDbFieldCollection fields, IImportationMapItem item)
                {
                    var table = Table.CalculatedQuestions;
                    var newFields = fields.Clone();
                    newFields[table.Id].Value = item.CurrentEntityId;
                    newFields[table.Id].IsAutoIncrement = true;
                    newFields[table.CreatedBy].Value = item.CurrentUserId;
                    newFields[table.UpdatedBy].Value = item.CurrentUserId;
                    newFields[table.SurveyId].Value = _context.Survey.Id;

                    newFields[table.Responses].Value = UpdateCategoryInScript(fields[table.Responses].ValueAsString);
                    newFields[table.Script].Value = UpdateCategoryInScript(fields[table.Script].ValueAsString);
                    return newFields;
                }

                /// <summary>
                /// Sub-populations succeed when the EntitiesFinder overload returns a non-null
                /// result. No follow-up pass is made, unlike calculated questions.
                /// </summary>
                bool ImportSubPopulations()
                {
                    EntitiesFinder table = EntitiesFinder.All[Table.SubPopulations.InternalEntityName];
                    return ImportItems(table, _options.SubPopulations, _sourceExportOptions.SubPopulations, CreateNewSubPopulation, UpdateExistingSubPopulation, null) != null;
                }

                /// <summary>
                /// Same pattern as calculated questions. The script and the numbered question
                /// fields are adapted to target identifiers through AdaptSyvonixScript.
                /// </summary>
                IDbFieldCollection CreateNewSubPopulation(IDbFieldCollection fields)
                {
                    var table = Table.SubPopulations;
                    var newFields = fields.Clone();
                    newFields[table.Id].Value = 0;
                    newFields[table.Id].IsAutoIncrement = true;
                    newFields[table.CreatedBy].Value = GetTargetUserId(newFields[table.CreatedBy].ValueAsInt);
                    newFields[table.UpdatedBy].Value = GetTargetUserId(newFields[table.UpdatedBy].ValueAsInt );
                    newFields[table.DeletedBy].Value = GetTargetUserId(newFields[table.DeletedBy].ValueAsInt );
                    newFields[table.SurveyId].Value = _context.Survey.Id;

                    newFields[table.Script].Value = AdaptSyvonixScript(fields[table.Script].ValueAsString);
                    // The loop runs for i = 1 to 4, formatting table.Questionid with each index to
                    // name four question fields. Each one is adapted from the original fields.
                    for(int i = 1;i < 5; ++i)
                    {
                        string questionField =string.Format( table.Questionid, i);
                        newFields[questionField].Value = AdaptSyvonixScript(fields[questionField ].ValueAsString);
                    }

                    return newFields;
                }

                /// <summary>
                /// Updates an existing sub-population with the mapped target id and the mapped user
                /// for CreatedBy and UpdatedBy. DeletedBy is left as exported, and the script and
                /// the four question fields are adapted as on creation.
                /// </summary>
                IDbFieldCollection UpdateExistingSubPopulation(IDbFieldCollection fields, IImportationMapItem item)
                {
                    var table = Table.SubPopulations;
                    var newFields = fields.Clone();
                    newFields[table.Id].Value = item.CurrentEntityId;
                    newFields[table.Id].IsAutoIncrement = true;
                    newFields[table.CreatedBy].Value = item.CurrentUserId;
                    newFields[table.UpdatedBy].Value = item.CurrentUserId;
                    newFields[table.SurveyId].Value = _context.Survey.Id;
                    
                    newFields[table.Script].Value = AdaptSyvonixScript(fields[table.Script].ValueAsString);
                    for (int i = 1; i < 5; ++i)
                    {
                        string questionField =string.Format( table.Questionid, i);
                        newFields[questionField].Value = AdaptSyvonixScript(fields[questionField].ValueAsString);
                    }

                    return newFields;
                }

                /// <summary>
                /// Weightings are imported when ImportSurveyAndUsers is set, or when weightings are
                /// allowed and the source exported them. For example, with the first option off,
                /// Allowed true and the source flag false, the method returns true without work.
                /// Each row is inserted or updated on its own rather than in one batch.
                /// </summary>
                bool ImportWeightings()
                {
                    if( !_options.ImportSurveyAndUsers && ( !_options.Weightings.Allowed || !_sourceExportOptions.Weightings ) )
                    {
                        return true;
                    }

                    _parentProcess.WriteMessage("Importing weightings");
                    var table = Table.Weightings;
                    // KeyWeightings serves as both the lookup key and the entity name.
                    var exportRoot = GetXmlNodeByEntity(KeyWeightings, KeyWeightings);
                    if (exportRoot == null)
                        return false;

                    if (exportRoot.ChildNodes.Count == 0)
                        return true;

                    foreach (XmlNode node in exportRoot.ChildNodes)
                    {
                        var fields = DbObjectFactory.GetDbFieldCollection(table.InternalSchema);
                        // A row that cannot be deserialized records an exception and the loop
                        // moves on. Later rows are still imported, and the method still ends with
                        // true.
                        if (!fields.DeserializeFromXml(node))
                        {
                            SetException("Could not deserialized fields of the weighting\r\n" + node.OuterXml);
                            continue;
                        }

                        // The importation map is searched by entity name and source weighting id
                        // to find earlier imports of the same weighting.
                        IList<IImportationMapItem> existingItems = _importationMap.Find(table.InternalEntityName, fields[table.Id].ValueAsInt);
                        if (existingItems != null && existingItems.Count > 0)
                        {
                            // An existing weighting is left untouched only when survey and users
                            // are being imported and OverrideSurveyData is off. In every other
                            // case it is overwritten.
                            if (_options.ImportSurveyAndUsers && !_options.OverrideSurveyData)
                                continue;

                            OverrideWeighting(fields, existingItems);
                        }
                        else
                        {
                            ImportNewWeighting(fields);
                        }
                            
                    }
                    // After the loop the result is always true. Failures of single rows are
                    // visible only through SetException.
                    return true;
                }

                /// <summary>
                /// Inserts one weighting with a database-assigned id and fetches that id through
                /// Execute. It then records the source-to-target pair both in the in-memory finder
                /// Map and as a saved importation map item. On failure it records the SQL and the
                /// database message.
                /// </summary>
                void ImportNewWeighting(IDbFieldCollection fields)
                {
                    var table = Table.Weightings;
                    var newFields = fields.Clone();
                    newFields[table.Id].Value = 0;
                    newFields[table.Id].IsAutoIncrement = true;
                    // User columns are mapped from the original fields, which still match
                    // newFields at this point because only Id has changed.
                    newFields[table.CreatedBy].Value = GetTargetUserId(fields[table.CreatedBy].ValueAsInt );
                    newFields[table.UpdatedBy].Value = GetTargetUserId(fields[table.UpdatedBy].ValueAsInt );
                    newFields[table.DeletedBy].Value = GetTargetUserId(fields[table.DeletedBy].ValueAsInt );
                    newFields[table.SurveyId].Value = _context.Survey.Id;
                    // The category comes from _currentCategoryId, so it has to be set before
                    // weightings are imported.
                    newFields[table.CategoryId].Value = _currentCategoryId;

                    string query = Query.GetInsertQuery(table.TableName, newFields);
                    Query dbQuery = QueryFactory.GetQuery();
                    // The id starts at -1. A successful Execute that leaves it at -1 is treated
                    // like a failure.
                    int id = -1;
                    if (dbQuery.Execute(query, ref id, table.TableName, table.Id) && id != -1)
                    {
                        var weightingWay = EntitiesFinder.All[table.InternalEntityName];
                        // The in-memory map lets later lookups through this finder resolve the
                        // source weighting id to the new target id.
                        weightingWay.Map.Add(fields[table.Id].ValueAsInt, id);

                        IImportationMapItem item = CreateNewMapItem(table.InternalEntityName, fields[table.Id].ValueAsInt, id);
                        // The map item is also saved to the database through its own query and
                        // parameters, so the pairing remains available to later imports.
                        dbQuery.Execute(item.GetSqlQueryToSave(), item.GetSqlParametersToSave());
                        
                        _parentProcess.WriteMessage(string.Format( "Create a new weighting (Source id:{0}, name: `{1}`)", fields[table.Id].ValueAsInt, fields[table.Name].ValueAsString ) );    
                    }
                    else
                    {
                        string exceptionMessage = dbQuery.LastException != null ? dbQuery.LastException.Message : "";
                        SetException("An error occurred during the importation of the weighting\r\nSQL:\r\n" + query + "\r\n" + exceptionMessage);
                    }
                }

                /// <summary>
                /// Overwrites an already mapped weighting. It prefers the map item owned by the
                /// current user and otherwise takes the first one, so existingItems must not be
                /// empty, which the caller guarantees.
                /// </summary>
                void OverrideWeighting(IDbFieldCollection fields, IList<IImportationMapItem> existingItems)
                {
                    var table = Table.Weightings;
                    var item = existingItems.FirstOrDefault( existingItem => existingItem.CurrentUserId == _context.User.Id ) ?? existingItems[0];
                    var newFields = fields.Clone();
                    newFields[table.Id].Value = item.CurrentEntityId;
                    newFields[table.Id].IsAutoIncrement = true;
                    // CreatedBy and UpdatedBy both take the chosen item's CurrentUserId, while
                    // DeletedBy keeps the exported value.
                    newFields[table.CreatedBy].Value = item.CurrentUserId;
                    newFields[table.UpdatedBy].Value = item.CurrentUserId;
                    newFields[table.SurveyId].Value = _context.Survey.Id;
                    newFields[table.CategoryId].Value = _currentCategoryId;

                    // The WHERE clause uses the Id just set to item.CurrentEntityId, so the row
                    // that was imported before is the one updated.
                    string query = Query.GetUpdateQuery(table.TableName, newFields, " WHERE " + table.Id + "=" + newFields[table.Id].ValueAsInt);
                    Query dbQuery = QueryFactory.GetQuery();
                    if (dbQuery.Execute(query))
                    {
                        var weightingWay = EntitiesFinder.All[table.InternalEntityName];
                        // The finder Map gets the pair only when the source id is not yet present,
                        // so a weighting already mapped during this run is not added again.
                        if (!weightingWay.Map.ContainsKey(fields[table.Id].ValueAsInt))
                        {
                            weightingWay.Map.Add(fields[table.Id].ValueAsInt, item.CurrentEntityId);
                        }

                        _parentProcess.WriteMessage(string.Format("Override the existing weighting (Source id:{0}, Target id:{1}, name: `{2}`)", fields[table.Id].ValueAsInt, item.CurrentEntityId, fields[table.Name].ValueAsString));
                    }
                    else
                    {
                        string exceptionMessage = dbQuery.LastException != null ? dbQuery.LastException.Message : "";
                        SetException("An error occcured during the imporatation of the weighting\r\nSQL:\r\n" + query + "\r\n" + exceptionMessage);
                    }
                }

                /// <summary>
                /// Tab styles go through the EntitiesFinder overload with only the target option
                /// and the source export flag, and its boolean result is returned directly.
                /// </summary>
                bool ImportTabStyles()
                {
                    EntitiesFinder table = EntitiesFinder.All[Table.TabStyles.InternalEntityName];
                    return ImportItems(table, _options.TabStyles, _sourceExportOptions.TabStyles);
                }

                /// <summary>
                /// Chart templates follow the same pattern as tab styles.
                /// </summary>
                bool ImportChartTemplates()
                {
                    EntitiesFinder table = EntitiesFinder.All[Table.ChartTemplates.InternalEntityName];
                    return ImportItems(table, _options.ChartTemplates, _sourceExportOptions.ChartTemplates);
                }

                /// <summary>
                /// Packages pass create, update and removed-item callbacks, and they succeed when
                /// the overload returns a non-null result.
                /// </summary>
                bool ImportPackages()
                {
                    EntitiesFinder table = EntitiesFinder.All[Table.SurveyPackages.InternalEntityName];
                    return ImportItems(table, _options.Packages, _sourceExportOptions.Packages, CreateNewPackage, UpdateExistingPackage, ManageBelongingPackageRemovedItems) != null;
                }
            }
        }
    }
}
