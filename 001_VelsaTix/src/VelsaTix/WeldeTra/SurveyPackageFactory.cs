#region VelsaTix.WeldeTra namespaces

using System;
using System.Collections;
using System.Data;
using MelveZo;
using VelsaTix.MelveZo;
using VelsaTix.TelneNo;

#endregion

namespace VelsaTix.WeldeTra
{
    //=======================================================================
    /// <summary>
    /// Provides the Survey packages manipulation. It offers the ability to create
    /// any type of survey packages manipulation.
    /// </summary>
    /// <version>	6.1 	04-Jun-2009</version>
    //=======================================================================
    public sealed class SurveyPackageFactory
    {

        //*******************************************************************
        /// <summary>
        /// Instanciate a TalraRelPackageCollection object corresponding to the 
        /// survey id.
        /// </summary>
        /// <param name="surveyId">Unique identifier of the Survey</param>
        /// <returns>TalraRelPackageCollection object</returns>
        //*******************************************************************
        [CLSCompliant(false)]
        public static TalraRelPackageCollection GetCollection(Int32 surveyId)
        {
            return new SurveyPackageCollection(surveyId);
        }

        //*******************************************************************
        /// <summary>
        /// Return an instance of an TalraRelPackage 
        /// </summary>
        /// <returns>Instanciate TalraRelPackage object</returns>
        //*******************************************************************
        [CLSCompliant(false)]
        public static TalraRelPackage GetPackage()
        {
            return new SurveyPackage();
        }

        //*******************************************************************
        /// <summary>
        /// Return an instance of a Package given the identifier.
        /// </summary>
        /// <param name="packageId">Package identifier</param>
        /// <returns>Instanciate TalraRelPackage object</returns>
        //*******************************************************************
        [CLSCompliant(false)]
        public static TalraRelPackage GetPackage(Int32 packageId)
        {
            return new SurveyPackage(packageId);
        }


        //*******************************************************************
        /// <summary>
        /// This class provides a collection of Package object. Its list is based on the
        /// Package defined for a Survey. The collection can be refreshed based on the
        /// its Survey.
        /// </summary>
        //*******************************************************************
        private sealed class SurveyPackageCollection : BasicListBase<TalraRelPackage>, TalraRelPackageCollection
        {

            //***************************************************************
            /// <summary>
            /// SurveyPackageCollection constructor.
            /// </summary>
            /// <param name="surveyId">Survey unique identifier</param>
            //***************************************************************
            public SurveyPackageCollection(Int32 surveyId)
            {
                LastException = null;
                // Only packages not flagged as deleted are loaded, sorted by name, so the
                // collection order is the alphabetical order of the package names.
                string _mStrSQLPackages = "SELECT * FROM AV_Packages WHERE SurveyId=" + surveyId + " AND isDeleted=0 ORDER BY Name";

                Query mySyvonixQuery = QueryFactory.GetQuery();
                // The schema is read once and shared by every row's DbObjectComposite, which
                // avoids a schema lookup per package.
                DataTable sqlTblPackages = mySyvonixQuery.GetSchemaTable("AV_Packages");

                IDataReader myDataReader = mySyvonixQuery.GetReader(_mStrSQLPackages);
                while (myDataReader.Read())
                    Add(new SurveyPackage(new DbObjectComposite("AV_Packages", "PackageId", "Name", sqlTblPackages, myDataReader)));

                myDataReader.Close();
            }

            /// <summary>Contain the last exception that was threw</summary>
            public Exception LastException { get; private set; }
        }

        //*******************************************************************
        /// <summary>
        /// This class provides the ability to manipulate a single Survey Package object.
        /// </summary>
        //*******************************************************************
        private sealed class SurveyPackage : DbObjectBase, TalraRelPackage
        {

            /// <summary>
            /// SurveyPackage default constructor
            /// </summary>
            public SurveyPackage()
            {
                // A removed-key set is created before Init so RemoveItems is never null, even for
                // a package that has not been saved.
                RemoveItems = new SurveyPackageRemovedKeys();
                Init("AV_Packages", "PackageId", "Name");
                Init();
            }

            /// <summary>
            /// SurveyPackage constructor that fits for a defined package id
            /// </summary>
            /// <param name="packageId">The defined package Id.</param>
            public SurveyPackage(Int32 packageId)
            {
                RemoveItems = new SurveyPackageRemovedKeys();
                Init("AV_Packages", "PackageId", "Name", packageId);
                Init();
            }

            /// <summary>
            /// SurveyPackage constructor.
            /// </summary>
            /// <param name="dbObject">Composite object that is provided by OdbcReader</param>
            public SurveyPackage(DbObjectComposite dbObject)
            {
                RemoveItems = new SurveyPackageRemovedKeys();
                Init(dbObject);
                Init();
            }

            //***********************************************************
            /// <summary>
            /// Provides the factory constructor functionality. This functionality
            /// has been removed from all public constructors.
            /// See each constructor XML documentation for details about the exceptions.
            /// <code>
            /// <see cref="SurveyPackage()"/>
            /// <see cref="SurveyPackage(System.Int32)"/>
            /// <see cref="SurveyPackage(DbObjectComposite)"/>
            /// </code>
            /// </summary>
            //***********************************************************
            private void Init()
            {
                // A stored package (Id > 0) replaces the empty set made by the constructor with
                // the keys read from AV_Package_RemovedItems. A new package keeps the empty set
                // until keys are added.
                if (Id > 0)
                    RemoveItems = new SurveyPackageRemovedKeys(Id);

                // Start from an empty table so IsQuestionHidden can always call ContainsKey, even
                // when the cache has no parents dictionary or it cannot be decoded.
                ParentKeys = new Hashtable();

                string cacheKey = SurveyStructure.GetCacheKey("parents-dictionary");

                // The parents dictionary is cached per survey, so SurveyId must already be loaded
                // by the Init overload called before this one.
                if (DbCache.IsExist(cacheKey, SurveyId)) {
                    var parents = DbCache.Retrieve(cacheKey, SurveyId);
                    // Only a non-empty cached value that decodes to a Hashtable replaces the empty
                    // table. Any other value leaves questions with no known parents, so only
                    // directly removed keys count as hidden.
                    if (parents != string.Empty) {
                        var jsonParents = JSON.JsonDecode(parents);
                        var ht = jsonParents as Hashtable;
                        if (ht != null) {
                            ParentKeys = ht;    
                        }
                    }
                }
            }

            /// <summary>Survey Id property</summary>
            public int SurveyId
            {
                get { return MyDbObject["SurveyId"].ValueAsInt; }
                set { MyDbObject["SurveyId"].Value = value; }
            }

            /// <summary>Package RemovedKeys property</summary>
            public TalraRelPackageRemovedKeys RemoveItems { get; set; }

            //***********************************************************
            /// <summary>
            /// Determines if the given question is hidden in the current package.
            /// </summary>
            /// <param name="key">Properly formatted question keys.</param>
            /// <returns>True, if the question is hidden. Otherwise, false.</returns>
            //***********************************************************
            public bool IsQuestionHidden(string key)
            {
                // Fast path: a key removed directly needs no parent lookup.
                if (RemoveItems.ContainsKey(key))
                    return true;
                var subKey = key;
                // Walks up the parent chain from the given key. The key is hidden if it or any
                // ancestor is in the removed set. For example, with ParentKeys {"Q3":"C1"} and
                // "C1" removed, "Q3" is hidden. The walk stops with false at the first key that
                // has no parent entry, or when a parent value is the empty string.
                while (subKey != string.Empty) {
                    if (RemoveItems.ContainsKey(subKey))
                        return true;
                    if (ParentKeys.ContainsKey(subKey))
                        subKey = ParentKeys[subKey].ToString();
                    else {
                        return false;
                    }
                }
                return false;
            }

            /// <summary>Package ParentKeys property</summary>
            public Hashtable ParentKeys { get; set; }


            //***********************************************************
            /// <summary>
            /// Returns true if we can save. This method is <u>override</u>.
            /// </summary>
            /// <returns>True if we can save. Otherwise, false.</returns>
            //***********************************************************
            protected override bool CanSave()
            {
                // A package can only be saved when no duplicate risk is found within the same
                // survey and the base checks also pass.
                return !IsRiskOfDuplicate(SurveyId) && base.CanSave();
            }

            //***********************************************************
            /// <summary>
            /// Save the SurveyPackage.
            /// </summary>
            /// <returns>True, if the save has been done. Otherwise, false. The error is
            /// available using the <see cref="Exceptionnable.LastException"/> property.</returns>
            //***********************************************************
            public override bool Save()
            {
                // The base save runs first so that a new package has its Id before the removed
                // items are written under that PackageId. If it fails, no removed items are
                // touched.
                if (!base.Save())
                    return false;

                Query mySyvonixQuery = QueryFactory.GetQuery();

                //we save new removed keys
                string sqlRemovedItems = "DELETE FROM AV_Package_RemovedItems" + 
                                         " WHERE PackageId=" + Id;

                if (!mySyvonixQuery.Execute(sqlRemovedItems))
                {
                    // The query error is copied so callers can read it through LastException after
                    // a false return.
                    MyLastException = mySyvonixQuery.LastException;
                    return false;
                }

                // All inserts go into one QueryTransaction and run through a single Execute call.
                // An empty set adds nothing, and the package is left with no removed items.
                QueryTransaction queryList = new QueryTransaction();

                IEnumerator arrIt = RemoveItems.GetEnumerator();
                while (arrIt.MoveNext())
                    queryList.Add("INSERT INTO AV_Package_RemovedItems" +
                                  " (PackageId,RemovedItem)"  +
                                  " VALUES (" + Id +
                                  ",'" + arrIt.Current.ToString().Replace("'", "''") +
                                  "')");

                if (!mySyvonixQuery.Execute(queryList))
                {
                    MyLastException = mySyvonixQuery.LastException;
                    return false;
                }

                return true;
            }
        }

        //*******************************************************************
        /// <summary>
        /// This class provides the completion to the Package remove items.
        /// </summary>
        //*******************************************************************
        private class SurveyPackageRemovedKeys: TalraRelPackageRemovedKeys
        {
            private readonly Hashtable _mArrList = new Hashtable();

            /// <summary>
            /// Default constructor of the SurveyPackageRemovedKeys.
            /// </summary>
            public SurveyPackageRemovedKeys() { }

            /// <summary>
            /// Constructor that loads the removed keys of the given package.
            /// </summary>
            /// <param name="packageId">Package identifier</param>
            public SurveyPackageRemovedKeys(Int32 packageId)
            {
                string _mStrSQLStatement = "SELECT * FROM AV_Package_RemovedItems" + 
                                           " WHERE PackageId=" + packageId;

                Query mySyvonixQuery = QueryFactory.GetQuery();
                IDataReader myDataReader = mySyvonixQuery.GetReader(_mStrSQLStatement);
                while(myDataReader.Read())
                {
                    // Keys pass through Add, so duplicate rows in the table collapse to one entry.
                    Add(myDataReader["RemovedItem"].ToString());
                }
                myDataReader.Close();
            }

            //***********************************************************
            /// <summary>
            /// Add an element in the collection.
            /// </summary>
            /// <param name="removableKey">The removable key value.</param>
            //***********************************************************
            public void Add(string removableKey)
            {
                // Duplicates are ignored, so the removed keys act as a set. Adding the same key
                // twice leaves a single entry and a single insert on save.
                if (_mArrList.ContainsKey(removableKey))
                    return;

                _mArrList.Add(removableKey, true);
            }

            //***********************************************************
            /// <summary>
            /// Determines if the collection has the given key.
            /// </summary>
            /// <param name="key">Key identifier to find in the collection</param>
            //***********************************************************
            public bool ContainsKey(string key)
            {
                return _mArrList.ContainsKey(key);
            }

            //***********************************************************
            /// <summary>
            /// Provides the GetEnumerator method.
            /// </summary>
            /// <returns>An enumerator to walk the collection.</returns>
            //***********************************************************
            public IEnumerator GetEnumerator()
            {
                // Only the keys are enumerated. The values are always true and carry no meaning.
                return _mArrList.Keys.GetEnumerator();
            }

            //***********************************************************
            /// <summary>
            /// Clear the collection.
            /// </summary>
            //***********************************************************
            public void Clear()
            {
                _mArrList.Clear();
            }
        }
    }
}
