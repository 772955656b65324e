using TelneNo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorreLio
{
    /// <summary>
    /// A collection class for package allocation objects.
    /// </summary>
    public class PackageAllocationCollection : IList<PackageAllocation>, ICollection<PackageAllocation>, IEnumerable<PackageAllocation>, IEnumerable
    {
        private List<PackageAllocation> _alloc = new List<PackageAllocation>();

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public PackageAllocationCollection()
        {}

        /// <summary>
        /// Instantiate a collection for a given user and level which can be company, group or just user.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="level"></param>
        public PackageAllocationCollection(User user, string level)
        {
            string sql = "";
            switch (level)
            {
                case "company":
                    // The first branch lists group-wide rows (UserId <= 0) for the company's
                    // groups. The second lists user rows for the company's users. Both require
                    // PackageId > 0, and both expose the name as AllocatedName so the reader loop
                    // can read a single column.
                    sql = string.Format(
                            "SELECT GSP.*, G.{0} AS AllocatedName, P.{1}, S.{2} AS SurveyName" +
                                " FROM {3} AS GSP" +
                                " LEFT JOIN {4} AS G ON G.{5} = GSP.{6}" +
                                " LEFT JOIN {7} AS P ON GSP.{8} = P.{9}" +
                                " LEFT JOIN {10} AS S ON GSP.{11} = S.{12}" +
                                " WHERE G.{13} = {14} AND GSP.{15} <= 0 AND GSP.{16} > 0" +
                            " UNION ALL SELECT GSP.*, U.{17} AS AllocatedName, P.{18}, S.{19} AS SurveyName" + 
                                " FROM {20} AS GSP" +
                                " LEFT JOIN {21} AS U ON U.{22} = GSP.{23}" +
                                " LEFT JOIN {24} AS P ON GSP.{25} = P.{26}" +
                                " LEFT JOIN {27} AS S ON GSP.{28} = S.{29}" +
                                " WHERE U.{30} = {31} AND GSP.{32} > 0;",
                                "GroupName", "Name", "Name",
                                "AV_GroupSurveyPackages",
                                "AV_Groups", "GroupId", "GroupId",
                                "AV_Packages", "PackageId", "PackageId",
                                "AV_Surveys", "SurveyId", "SurveyId",
                                "CompanyId", user.CompanyId,
                                "UserId", "PackageId",
                                "UserName", "Name", "Name",
                                "AV_GroupSurveyPackages",
                                "AV_Users", "UserId", "UserId",
                                "AV_Packages", "PackageId", "PackageId",
                                "AV_Surveys", "SurveyId", "SurveyId",
                                "CompanyId", user.CompanyId,
                                "PackageId"
                            );
                    break;
                case "group":
                    // Lists only group-wide rows (UserId <= 0) that have a package and belong to
                    // the user's own group.
                    sql = string.Format(
                            "SELECT GSP.*, G.{0} AS AllocatedName, P.{1}, S.{2} AS SurveyName" +
                                " FROM {3} AS GSP" +
                                " LEFT JOIN {4} AS G ON G.{5} = GSP.{6}" +
                                " LEFT JOIN {7} AS P ON GSP.{8} = P.{9}" +
                                " LEFT JOIN {10} AS S ON GSP.{11} = S.{12}" +
                                " WHERE G.{13} = {14} AND GSP.{15} <= 0 AND GSP.{16} > 0;",
                                "GroupName", "Name", "Name",
                                "AV_GroupSurveyPackages",
                                "AV_Groups", "GroupId", "GroupId",
                                "AV_Packages", "PackageId", "PackageId",
                                "AV_Surveys", "SurveyId", "SurveyId",
                                "GroupId", user.GroupId,
                                "UserId", "PackageId"
                            );
                    break;
                case "user":
                    break;
            }

            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sql);
            while (reader.Read())
            {
                PackageAllocation pAlloc = new PackageAllocation();
                // These casts expect non-NULL integer columns, and a NULL value throws
                // InvalidCastException.
                pAlloc.PackageId = (int)reader["PackageId"];
                pAlloc.SurveyId = (int)reader["SurveyId"];
                pAlloc.SurveyName = reader["SurveyName"].ToString();
                pAlloc.PackageName = reader["Name"].ToString();
                pAlloc.GroupId = (int)reader["GroupId"];
                pAlloc.UserId = (int)reader["UserId"];

                // A UserId of 0 or less marks a group allocation, so AllocatedName holds the group name.
                // Any positive value is treated as a user row.
                if (pAlloc.UserId <= 0)
                {
                    pAlloc.GroupName = reader["AllocatedName"].ToString();
                    pAlloc.UserName = "";
                }
                else
                {
                    pAlloc.GroupName = "";
                    pAlloc.UserName = reader["AllocatedName"].ToString();
                }

                // Each row is a new instance and PackageAllocation does not override Equals, so
                // Add keeps every row.
                this.Add(pAlloc);
            }
            reader.Close();
        }

        /// <summary>
        /// Gets the package allocation instance located at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public PackageAllocation this[int index]
        {
            get { return this._alloc[index]; }
            set { this._alloc[index] = value; }
        }
        
        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        public int Count
        {
            get { return this._alloc.Count; }
        }

        /// <summary>
        /// Gets whether this collection is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Adds an item to this collection.
        /// </summary>
        /// <param name="item"></param>
        public void Add(PackageAllocation item)
        {
            // Items already present by Equals are skipped silently. Insert and the indexer do no
            // such check.
            if (!this._alloc.Contains(item))
            {
                this._alloc.Add(item);
            }
        }
        
        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            this._alloc.Clear();
        }
        
        /// <summary>
        /// Checks whether this collection contains the given item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(PackageAllocation item)
        {
            return this._alloc.Contains(item);
        }
        
        /// <summary>
        /// Copies the entire collection to the given array starting at the specified index.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(PackageAllocation[] array, int arrayIndex)
        {
            this._alloc.CopyTo(array, arrayIndex);
        }
        
        /// <summary>
        /// Gets an enumerator over this package allocation collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<PackageAllocation> GetEnumerator()
        {
            return this._alloc.GetEnumerator();
        }
        
        /// <summary>
        /// Gets the index of the specified allocation.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(PackageAllocation item)
        {
            return this._alloc.IndexOf(item);
        }
        
        /// <summary>
        /// Inserts an item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, PackageAllocation item)
        {
            this._alloc.Insert(index, item);
        }
        
        /// <summary>
        /// Removes an item from this collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(PackageAllocation item)
        {
            return this._alloc.Remove(item);
        }

        /// <summary>
        /// Removes an item at the given index
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            this._alloc.RemoveAt(index);
        }

        #region [IEnumerable]

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._alloc.GetEnumerator();
        }

        #endregion
    }
}
