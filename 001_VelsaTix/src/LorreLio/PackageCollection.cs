using TelneNo;
using WeldeTra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorreLio
{
    /// <summary>
    /// A collection of package objects
    /// </summary>
    public class PackageCollection : DbObjectCollectionBase, IEnumerable, IEnumerable<Package>
    {
        /// <summary>
        /// Creates an empty package collection
        /// </summary>
        protected internal PackageCollection()
        {
            Init();
        }

        /// <summary>
        /// Creates a package collection for a specified survey.
        /// </summary>
        /// <param name="surveyId"></param>
        protected internal PackageCollection(int surveyId)
        {
            Init(surveyId);
        }

        /// <summary>
        /// Sets up the table, id and name columns. Without a survey id the collection stays empty
        /// and nothing is read from the database.
        /// </summary>
        private void Init(int? surveyId = null)
        {
            Init("AV_Packages", "PackageId", "Name");
            if (surveyId != null)
            {
                // Deleted packages are left out.
                string SQL = "SELECT * FROM [AV_Packages] WHERE [SurveyId]=" + surveyId + " AND isDeleted=0;";
                Load(SQL);
            }
        }

        /// <summary>
        /// Gets the package at the given index
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public new Package this[int Index]
        {
            get { return (Package)List[Index]; }
            set { List[Index] = value; }
        }

        /// <summary>
        /// Adds a package to this collection.
        /// </summary>
        /// <param name="item"></param>
        public void Add(Package item)
        {
            // Items are keyed by the count at the moment of adding, so the first three items get
            // the keys "0", "1" and "2".
            List.Add(List.Count.ToString(), item);
        }

        /// <summary>
        /// Clears the items of this collection.
        /// </summary>
        public void Clear()
        {
            List.Clear();
        }

        /// <summary>
        /// Checks whether this collection contains the given item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(Package item)
        {
            for (int i = 0; i < List.Count; i++)
            {
                // Matches by reference, not by package id, so a separately loaded copy of the same
                // package is not found.
                if (List[i] == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes an item from this collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(Package item)
        {
            string sKey = null;
            for (int i = 0; i < List.Count; i++)
            {
                // The scan goes on after a match, so if one instance was added twice, the key of
                // its last occurrence is the one removed.
                if (List[i] == item)
                {
                    sKey = List.GetKey(i);
                }
            }
            if (sKey == null)
            {
                return false;
            }

            List.Remove(sKey);
            return true;
        }

        /// <summary>
        /// Gets an enumerator over this collection
        /// </summary>
        /// <returns></returns>
        public new IEnumerator GetEnumerator()
        {
            for (int i = 0; i < List.Count; i++)
            {
                yield return List[i];
            }

        }

        public IEnumerator GetEnumerator<Package>()
        {
            for (int i = 0; i < List.Count; i++)
            {
                yield return (Package)List[i];
            }
        }

        #region [IEnumerable]

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Each stored item is cast to Package, so anything else placed in the underlying list
        /// makes typed enumeration throw.
        /// </summary>
        IEnumerator<Package> IEnumerable<Package>.GetEnumerator()
        {
            for (int i = 0; i < List.Count; i++)
            {
                yield return (Package)List[i];
            }
        }

        #endregion
    }
}
