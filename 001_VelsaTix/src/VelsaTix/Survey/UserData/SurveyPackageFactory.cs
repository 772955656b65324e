/*
 * Creates, loads, saves and serializes survey packages, each of which lists question keys to hide
 * and, per question key, response codes to hide. Static factory methods return either a collection
 * or a single package; the collection reads the survey's non-deleted rows ordered by name and
 * wraps each row in a package. A package keeps its removed items in a SurveyPackageRemovedKeys
 * object, loaded from the removed-items table when its Id is positive, plus a parent-key table
 * decoded from cached JSON that IsQuestionHidden walks upward. Saving writes the package row, then
 * deletes and reinserts every removed-item row of that package.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using static VelsaTix.DataAccessLayer.Schemas.Table;
using VelsaTix.Exceptions;

namespace VelsaTix.Survey.UserData
{
    public sealed class SurveyPackageFactory
    {
        #region Constructor

        public SurveyPackageFactory() { }

        #endregion

        #region Static methods

        public static TalraRelPackageCollection GetCollection(IContext context)
        {
            return new SurveyPackageCollection(context);
        }

        public static TalraRelPackage GetPackage(IContext context)
        {
            return new SurveyPackage(context);
        }

        public static TalraRelPackage GetPackage(IContext context, int packageId)
        {
            return new SurveyPackage(context, packageId);
        }

        /// <summary>
        /// With all set, the query covers every package row of the survey, deleted ones included,
        /// ordered by Id, and reads context.Survey.Id directly, so the context must carry a survey.
        /// Otherwise the shared helper keeps only rows with IsDeleted = 0, still ordered by Id.
        /// </summary>
        public static string SerializeCollectionToXml(IContext context, bool all = false)
        {
            string sql = all
                    ? String.Format("SELECT * FROM {0} WHERE [{1}] = {2} ORDER BY {3}",
                                    SurveyPackages.TableName,
                                    SurveyPackages.SurveyId,
                                    context.Survey.Id,
                                    SurveyPackages.Id)
                    : GetSQLQueryForCollection(context, "*", " ORDER BY " + SurveyPackages.Id);
            Query query = QueryFactory.GetQuery();

            IDataReader reader = query.GetReader(sql);
            System.Text.StringBuilder strbResult = new StringBuilder();
            while (reader.Read())
            {
                IDbFieldCollection fieldCollection = DbObjectFactory.GetDbFieldCollection(SurveyPackages.InternalSchema, reader);
                // Each package row carries its removed items as a nested XML fragment, which costs
                // one extra query per package row while this reader stays open.
                string packageRemovedItems = SerializeRemovedItemsCollectionToXml(fieldCollection[SurveyPackages.Id].ValueAsInt);
                strbResult.AppendLine(fieldCollection.SerializeToXml(packageRemovedItems));
            }
            reader.Close();

            return strbResult.ToString();
        }

        /// <summary>
        /// Wraps every removed-item row of the package in one XML block; a package with no such
        /// rows still yields the opening and closing tags.
        /// </summary>
        private static string SerializeRemovedItemsCollectionToXml(int packageId)
        {
            string sql = "SELECT * FROM " + SurveyPackageRemovedItems.TableName + " WHERE " +
                         SurveyPackageRemovedItems.PackageId + "=" + packageId;
            Query query = QueryFactory.GetQuery();
            StringBuilder strbResult = new StringBuilder();
            strbResult.AppendLine("<pacakgeRemovedItems>");
            IDataReader reader = query.GetReader(sql);
            while (reader.Read())
            {
                IDbFieldCollection fieldCollection = DbObjectFactory.GetDbFieldCollection(SurveyPackageRemovedItems.InternalSchema, reader);
                strbResult.AppendLine(fieldCollection.SerializeToXml());
            }
            reader.Close();
            strbResult.AppendLine("</pacakgeRemovedItems>");
            return strbResult.ToString();
        }

        /// <summary>
        /// Returns an empty string when the context, user or survey is missing;
        /// SerializeCollectionToXml then passes that empty SQL straight to the reader.
        /// </summary>
        private static string GetSQLQueryForCollection(IContext context, string fieldsSelection = "*", string orderByClause = " ORDER BY ##fieldName##")
        {
            if (context == null || context.User == null || context.Survey == null)
                return "";

            // The placeholder is replaced with the Name column, so the default clause sorts by
            // name. A concrete clause such as the ORDER BY Id passed by SerializeCollectionToXml
            // holds no placeholder and passes through unchanged.
            string orderByClause2 = orderByClause.Replace("##fieldName##", SurveyPackages.Name);

            return "SELECT " + fieldsSelection + " FROM " + SurveyPackages.TableName + " WHERE " + SurveyPackages.SurveyId + "=" + context.Survey.Id + " AND " + SurveyPackages.IsDeleted + "=0" + orderByClause2;
        }

        #endregion

        #region BasicListBase of SurveyPackage

        /// <summary>
        /// Loads the survey's non-deleted packages at construction. On a context without user or
        /// survey it stays empty and records the reason in LastException instead of throwing.
        /// </summary>
        private sealed class SurveyPackageCollection : BasicListBase<TalraRelPackage>, TalraRelPackageCollection
        {
            #region Constructor

            public SurveyPackageCollection(IContext context)
            {
                LastException = null;
                if (context == null || context.User == null || context.Survey == null)
                {
                    LastException = new Exception("Context or survey is null");
                    return;
                }

                string sql = GetSQLQueryForCollection(context, "*", " ORDER BY ##fieldName##");
                Query query = QueryFactory.GetQuery();
                IDataReader dataReader = query.GetReader(sql);
                while (dataReader.Read())
                {
                    // Building a package from the current row runs its Initialize step, which
                    // issues a further removed-items query when the row's Id is positive, while
                    // this reader is still open.
                    Add(new SurveyPackage(context, new DbObjectComposite(context, SurveyPackages, dataReader)));
                }

                dataReader.Close();
            }

            #endregion
            #region Public properties

            public Exception LastException { get; private set; }

            #endregion
        }

        #endregion

        #region SurveyPackage

        /// <summary>
        /// A package row plus its hidden questions and responses. Each constructor creates an empty
        /// removed-items set, runs the matching Init overload, then Initialize, which replaces that
        /// set with one read from the database when Id is positive.
        /// </summary>
        private sealed class SurveyPackage : DbObjectBase, TalraRelPackage
        {
            public SurveyPackage(IContext context) : base(context, SurveyPackages)
            {
                RemoveItems = new SurveyPackageRemovedKeys();
                Init();
                Initialize();
            }

            public SurveyPackage(IContext context, int packageId) : base(context, SurveyPackages)
            {
                RemoveItems = new SurveyPackageRemovedKeys();
                Init(packageId);
                Initialize();
            }

            public SurveyPackage(IContext context, DbObjectComposite dbObject)
                : base(context, SurveyPackages)
            {
                RemoveItems = new SurveyPackageRemovedKeys();
                Init(dbObject);
                Initialize();
            }

            /// <summary>
            /// ParentKeys is reset to an empty table before any early return and is replaced only
            /// when the cache holds a non-empty entry that decodes to a Hashtable. After this step
            /// it is therefore non-null for IsQuestionHidden.
            /// </summary>
            private void Initialize()
            {
                if (Id > 0)
                {
                    RemoveItems = new SurveyPackageRemovedKeys(Id);
                }

                // Parent keys
                this.ParentKeys = new Hashtable();
                // The lookup uses SurveyId, which comes from the row loaded by Init, so Init must
                // run before Initialize.
                string questionParentDictionaryCacheKey = SurveyStructure.GetCacheKey("parents-dictionary");
                if (!DbCache.IsExist(questionParentDictionaryCacheKey, SurveyId, 0))
                    return;
                    
                var jsonQuestionParentDictionary = DbCache.Retrieve(questionParentDictionaryCacheKey, SurveyId, 0);
                if (string.Empty == jsonQuestionParentDictionary)
                    return;
                    
                // IsQuestionHidden reads the decoded table as child key to parent key. A decoded
                // value of any other shape is ignored, and the empty table stays.
                var parsedObject = VelsaTix.Core.JSON.JsonDecode(jsonQuestionParentDictionary);
                Hashtable parsedHashtable = parsedObject as Hashtable;
                if (parsedHashtable!=null)
                {
                    this.ParentKeys = parsedHashtable;
                }
                
            }

            #region TalraRelPackage Members

            public int SurveyId
            {
                get { return MyDbObject[SurveyPackages.SurveyId].ValueAsInt; }
                set { MyDbObject[SurveyPackages.SurveyId].Value = value; }
            }

            public TalraRelPackageRemovedKeys RemoveItems { get; set; }

            /// <summary>
            /// Only the per-question response list is consulted: a response counts as hidden when
            /// its question key has a list containing this entry code. A hidden question does not
            /// by itself make its responses report as hidden here.
            /// </summary>
            public bool IsResponseHidden(string key, string entryCode)
            {
                return RemoveItems.IsResponseExcluded(key, entryCode);
            }

            /// <summary>
            /// Climbs from the key through ParentKeys and returns true at the first key, the
            /// question or any ancestor, that is in the excluded-question list; it returns false
            /// once a key has no parent entry. Example: with ParentKeys {q3: q1, q1: g} and only g
            /// excluded, q3 is checked, then q1, then g, which returns true. An empty key returns
            /// false.
            /// </summary>
            public bool IsQuestionHidden(string key)
            {
                bool isExcluded = RemoveItems.IsQuestionExcluded(key);
                if (!isExcluded)
                {
                    string keyParent = key;
                    while (keyParent != String.Empty)
                    {
                        isExcluded = RemoveItems.IsQuestionExcluded(keyParent);
                        if (isExcluded)
                            return true;
                        
                        if (ParentKeys.ContainsKey(keyParent))
                            keyParent = ParentKeys[keyParent].ToString();
                        else
                            return false;
                    }
                }
                return isExcluded;
            }

            public Hashtable ParentKeys { get; set; }

            /// <summary>
            /// The &amp;&amp; stops at a duplicate risk for this survey, so the base checks run
            /// only when IsRiskOfDuplicate reports none.
            /// </summary>
            protected override bool CanSave()
            {
                return !IsRiskOfDuplicate(this.SurveyId) && base.CanSave();
            }

            /// <summary>
            /// Saves the package row through the base class first, then rewrites the removed items
            /// under the package Id: a delete of all existing item rows, followed by inserts of the
            /// current lists executed as one QueryTransaction. Each failure stores the query's
            /// exception and returns false.
            /// </summary>
            public override bool Save()
            {
                if (!base.Save()) return false;

                Query query = QueryFactory.GetQuery();


                //--------------------------------------
                // Remove removeX items
                //--------------------------------------
                string sqlRemove = "DELETE FROM " + SurveyPackageRemovedItems.TableName + " WHERE " + SurveyPackageRemovedItems.PackageId + "=" + Id;

                // Deleting before inserting keeps the stored rows equal to the in-memory lists;
                // without it, every save would add another copy of each item row.
                if (!query.Execute(sqlRemove))
                {
                    SetException(query.LastException, false);
                    return false;
                }

                QueryTransaction queryItems = new QueryTransaction();

                //--------------------------------------
                // RemoveQuestion
                //--------------------------------------
                string sqlInsertRemoveQuestion = "INSERT INTO " + SurveyPackageRemovedItems.TableName + " (" + SurveyPackageRemovedItems.PackageId + "," + SurveyPackageRemovedItems.ItemKey + ") VALUES ({0},'{1}')";
                // Each hidden question becomes one row that sets only the package id and item key.
                // The loading constructor reads a row with null or blank responses back as a
                // hidden question.
                IList<string> excludedQuestions = this.RemoveItems.GetExcludedQuestions();
                foreach (string excludedQuestionKey in excludedQuestions)
                {
                    // Single quotes are doubled so the key stays inside its SQL string literal; a
                    // null key is stored as an empty key.
                    queryItems.Add(string.Format(sqlInsertRemoveQuestion, Id, (excludedQuestionKey ?? string.Empty).Replace("'", "''")));
                }

                //--------------------------------------
                // RemoveResponse
                //--------------------------------------
                string sqlInsertRemoveResponses = "INSERT INTO " + SurveyPackageRemovedItems.TableName + " (" + SurveyPackageRemovedItems.PackageId + "," + SurveyPackageRemovedItems.ItemKey + "," + SurveyPackageRemovedItems.ItemResponses + ") VALUES ({0},'{1}','{2}')";
                IDictionary<string, IList<string>> excludedResponses = this.RemoveItems.GetExcludedResponses();
                foreach (KeyValuePair<string, IList<string>> excludedResponseKey in excludedResponses)
                {
                    // Response codes are stored as one semicolon-joined text, e.g. codes 2 and 5
                    // give "2;5", which AddResponses splits back on ';' when the package is
                    // loaded.
                    string concatResponses = string.Join(";", excludedResponseKey.Value);
                    queryItems.Add(string.Format(sqlInsertRemoveResponses, Id, excludedResponseKey.Key.Replace("'", "''"), concatResponses.Replace("'", "''")));
                }

                // All collected inserts are executed together as one QueryTransaction batch,
                // separately from the earlier delete.
                if (!query.Execute(queryItems))
                {
                    SetException(query.LastException, false);
                    return false;
                }
                return true;
            }

            #endregion
        }

        #endregion

        #region SurveyPackageRemovedKeys

        /// <summary>
        /// In-memory set of hidden question keys and, per question key, hidden response codes. The
        /// parameterless constructor starts empty; the other reads all removed-item rows of a
        /// package and files each row as a hidden question or as hidden responses.
        /// </summary>
        private class SurveyPackageRemovedKeys : TalraRelPackageRemovedKeys
        {
            readonly IList<string> _excludedQuestionKeys = new List<string>();
            readonly IDictionary<string, IList<string>> _excludedResponseKeys = new Dictionary<string, IList<string>>();

            public SurveyPackageRemovedKeys()
            {
                
            }

            public SurveyPackageRemovedKeys(int packageId)
            {
                string sql = string.Format("SELECT * FROM {0} WHERE {1}={2}", 
                           SurveyPackageRemovedItems.TableName, 
                           SurveyPackageRemovedItems.PackageId, 
                           packageId);
            
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(sql);
                while (reader.Read())
                {
                        // Example: a row with key Q2 and responses "1;4" hides responses 1 and 4
                        // of Q2, while a row with key Q3 and null or blank responses hides Q3
                        // itself.
                        string key = reader[SurveyPackageRemovedItems.ItemKey].ToString();
                        string responses = reader[SurveyPackageRemovedItems.ItemResponses] == DBNull.Value
                                               ? string.Empty
                                               : reader[SurveyPackageRemovedItems.ItemResponses].ToString();

                        if (string.IsNullOrWhiteSpace(responses))
                        {
                            // remove question
                            AddQuestion(key);
                        }
                        else
                        {
                            // remove responses
                            AddResponses(key, responses);
                        }
                    }
                
                reader.Close();    
            }

            /// <summary>
            /// Duplicates are ignored, so adding the same key twice keeps one entry, and Save
            /// writes one row for it.
            /// </summary>
            public void AddQuestion(string key)
            {
                if (!_excludedQuestionKeys.Contains(key))
                {
                    _excludedQuestionKeys.Add(key);
                }
            }

            /// <summary>
            /// A later call for the same key replaces the earlier list instead of merging, e.g.
            /// "1;2" then "3" leaves only 3. Split keeps empty parts, so "1;;2" yields 1, an empty
            /// code and 2.
            /// </summary>
            public void AddResponses(string key, string responses)
            {
                List<string> listResponses = responses != null ? responses.Split(';').ToList() : null;
                if (_excludedResponseKeys.ContainsKey(key))
                {
                    _excludedResponseKeys[key] = listResponses;
                }
                else
                {
                    _excludedResponseKeys.Add(key,listResponses);
                }
                
            }

            /// <summary>
            /// Returns the internal list itself, so a caller's changes alter this object's state
            /// and what Save writes.
            /// </summary>
            public IList<string> GetExcludedQuestions()
            {
                return _excludedQuestionKeys;
            }

            public IDictionary<string, IList<string>> GetExcludedResponses()
            {
                return _excludedResponseKeys;
            }

            public bool IsQuestionExcluded(string key)
            {
                return _excludedQuestionKeys.Contains(key);
            }

            /// <summary>
            /// Both lookups use exact, case-sensitive string matching, the default for a string
            /// List and Dictionary.
            /// </summary>
            public bool IsResponseExcluded(string key, string responseEntryCode)
            {
                if (_excludedResponseKeys.ContainsKey(key))
                {
                    return _excludedResponseKeys[key].Contains(responseEntryCode);
                }

                return false;
            }

            /// <summary>
            /// After Clear, the next Save of the owning package deletes all its stored removed
            /// items and inserts none.
            /// </summary>
            public void Clear()
            {
                _excludedQuestionKeys.Clear();
                _excludedResponseKeys.Clear();
            }
        }

        #endregion

    }
}
