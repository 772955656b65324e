/*
 * Creates survey package objects from the AV_Packages table, along with the question keys each
 * package hides, which are stored in AV_Package_RemovedItems. The static methods return private
 * classes behind the TalraRelPackage interfaces. One is a collection of a survey's non-deleted
 * packages. Another is a single package, either new or loaded by id. The last is a set of removed
 * keys read per package id. A package built from an id or a database row loads its removed keys at
 * once. It decides whether a question is hidden by walking the survey's parent-key chain. When
 * saved, it rewrites its removed keys after the base row is saved.
 */
using System;
using System.Collections.Generic;
using System.Collections;using MelveZo;
using TelneNo;
using System.Data;

namespace WeldeTra
{
    public sealed class SurveyPackageFactory
    {
        [CLSCompliant(false)]
        public static TalraRelPackageCollection GetCollection(int SurveyId)
        {
            // The query runs inside the collection's constructor, so the database is read at this
            // call.
            return new SurveyPackageCollection(SurveyId);
        }

        [CLSCompliant(false)]
        public static TalraRelPackage GetPackage()
        {
            return new SurveyPackage();
        }

        [CLSCompliant(false)]
        public static TalraRelPackage GetPackage(int PackageId)
        {
            return new SurveyPackage(PackageId);
        }

        private class SurveyPackageCollection : BasicListBase<TalraRelPackage>, TalraRelPackageCollection
        {
            private Exception m_MyLastException = null;

            public SurveyPackageCollection(int SurveyId)
            {
                string strSql = "SELECT * FROM AV_Packages WHERE SurveyId=" + SurveyId + " AND isDeleted=0 ORDER BY Name";
                Query qry = QueryFactory.GetQuery();
                // The schema is read once and shared by the composite built for each row.
                DataTable schema = qry.GetSchemaTable("AV_Packages");
                IDataReader drLists = qry.GetReader(strSql);
                while (drLists.Read())
                {
                    // Each package built from a row also runs its own query to load its removed
                    // keys, so one extra query runs per package.
                    Add(new SurveyPackage(new DbObjectComposite("AV_Packages", "PackageId", "Name", schema, drLists)));
                }
                drLists.Close();
            }

            #region ICollectionBase Members

            public Exception LastException
            {
                get
                {
                    return m_MyLastException;
                }
            }

            #endregion
        }

        private class SurveyPackage : DbObjectBase, TalraRelPackage
        {
            /// <summary>
            /// A new package starts with an empty key set; the constructors that know an Id replace
            /// it with the stored set.
            /// </summary>
            TalraRelPackageRemovedKeys m_arrKeys = new SurveyPackageRemovedKeys();
            /// <summary>
            /// Cached map from a question key to its parent key, fetched lazily from the survey.
            /// </summary>
            IDictionary<string, string> m_ParentKeys;

            public SurveyPackage()
            {
                Init("AV_Packages", "PackageId", "Name");
            }

            public SurveyPackage(int PackageId)
            {
                Init("AV_Packages", "PackageId", "Name", PackageId);
                // The keys are loaded after Init because Id is only known once the row is loaded.
                m_arrKeys = new SurveyPackageRemovedKeys(Id);                
            }

            public SurveyPackage(DbObjectComposite DBObject)
            {
                Init(DBObject);
                m_arrKeys = new SurveyPackageRemovedKeys(Id); 
            }

            #region TalraRelPackage Members

            private Hashtable m_ParentKeysTable = new Hashtable();

            public Hashtable ParentKeys
            {
                get { return m_ParentKeysTable; }
                set { m_ParentKeysTable = value; }
            }

            public int SurveyId
            {
                get
                {
                    return m_MyDbObject["SurveyId"].ValueAsInt;
                }
                set
                {
                    m_MyDbObject["SurveyId"].Value = value;
                }
            }

            public TalraRelPackageRemovedKeys RemoveItems
            {
                get
                {
                    return m_arrKeys;
                }
                set
                {
                    m_arrKeys = value;
                }
            }

            public bool IsQuestionHidden(string Key)
            {
                // A key that is removed directly answers true before the parent map is fetched.
                if (m_arrKeys.ContainsKey(Key)) return true;
                if (m_ParentKeys == null)
                {
                    // If the fetch returns null the field stays null, so the next call fetches
                    // again.
                    m_ParentKeys = SurveyFactory.GetParentKeys(SurveyId);
                }

                if (m_ParentKeys == null) return false;
                string strKey = Key;
                // Walks upward until the parent is empty. Example: with parents {"q3"->"s1",
                // "s1"->""} and removed {"s1"}, "q3" is not removed, moves to "s1", which is
                // removed, so the result is true. A key missing from the map gives false.
                while (strKey != string.Empty)
                {
                    if (m_arrKeys.ContainsKey(strKey)) return true;
                    if (m_ParentKeys.ContainsKey(strKey))
                    {
                        strKey = m_ParentKeys[strKey];
                    }
                    else return false;
                }
                return false;
            }

            protected override bool CanSave()
            {
                // The duplicate check is scoped to this package's survey.
                if (IsRiskOfDuplicate(SurveyId)) return false;
                return base.CanSave();
            }

            public override bool Save()
            {
                // The base row is saved first so that a new package has its Id before rows keyed
                // by it are written.
                if (!base.Save()) return false;
                Query qry = QueryFactory.GetQuery();

                // Removed items are replaced as a whole: every stored row is deleted, then the
                // current set is inserted, all in one transaction.
                string strSql = "DELETE FROM AV_Package_RemovedItems WHERE PackageId=" + Id;
                QueryTransaction qryTrans = new QueryTransaction();
                qryTrans.Add(strSql);
                IEnumerator ie;
                ie = m_arrKeys.GetEnumerator();
                while (ie.MoveNext())
                {
                    string strItem = (string)ie.Current;
                    // Single quotes are doubled so the key fits inside the SQL string literal.
                    if (strItem != null) strItem = strItem.Replace("'", "''");
                    qryTrans.Add(string.Format("INSERT INTO AV_Package_RemovedItems (PackageId,RemovedItem) VALUES ({0},'{1}')", Id, strItem));
                }

                // On failure the query's exception is kept for the caller and false is returned.
                if (!qry.Execute(qryTrans))
                {
                    m_MyLastException = qry.LastException;
                    return false;
                }
                return true;
            }

            #endregion
        }

        private class SurveyPackageRemovedKeys : TalraRelPackageRemovedKeys
        {
            /// <summary>
            /// Used as a set: keys are the removed question keys and every value is true.
            /// </summary>
            private Hashtable m_arrList = new Hashtable();

            public SurveyPackageRemovedKeys()
            {
            }

            public SurveyPackageRemovedKeys(int PackageId)
            {
                string strSql = "SELECT * FROM AV_Package_RemovedItems WHERE PackageId=" + PackageId;
                Query qry = QueryFactory.GetQuery();
                IDataReader drLists = qry.GetReader(strSql);
                while (drLists.Read())
                {
                    Add(drLists["RemovedItem"].ToString());
                }
                drLists.Close();
            }

            #region TalraRelPackageRemovedKeys Members

            public void Add(string RemovableKey)
            {
                // Duplicates are ignored because Hashtable.Add throws on an existing key.
                if (m_arrList.ContainsKey(RemovableKey)) return;
                m_arrList.Add(RemovableKey, true);
            }

            public bool ContainsKey(string Key)
            {
                return m_arrList.ContainsKey(Key);
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator GetEnumerator()
            {
                // Yields only the keys, in Hashtable order, which is not insertion order.
                return m_arrList.Keys.GetEnumerator();
            }

            #endregion

            public void Clear()
            {
                m_arrList.Clear();
            }
        }
    }
}
