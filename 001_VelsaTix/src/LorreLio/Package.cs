using TelneNo;
using GartaVan;
using System.Linq;
using System.Data;
using WeldeTra;

namespace LorreLio
{
    /// <summary>
    /// A database object representing a package.
    /// </summary>
    public class Package : DbObjectBase
    {
        /// <summary>
        /// Starts empty so that a new package has no removed items until they are loaded or
        /// assigned.
        /// </summary>
        private PackageRemovedKeys m_arrKeys = new PackageRemovedKeys();
        
        #region [Constructors]

        /// <summary>
        /// Create an empty package.
        /// </summary>
        public Package()
        {
            Init("AV_Packages", "PackageId", "Name");
        }
        
        /// <summary>
        /// Creates a package by using its database Id.
        /// </summary>
        /// <param name="packageId"></param>
        public Package(int packageId)
        {
            Init("AV_Packages", "PackageId", "Name", packageId);
            Load(packageId);
            // Removed items are read after Load, using this package's Id.
            m_arrKeys = new PackageRemovedKeys(this.Id);
        }

        /// <summary>
        /// Creates a package by Database object.
        /// </summary>
        /// <param name="DBObject"></param>
        public Package(DbObjectComposite DBObject)
        {
            Init(DBObject);
            Load(DBObject.Id);
            m_arrKeys = new PackageRemovedKeys(this.Id);
        }

        /// <summary>
        /// Loads the parameters for the given package.
        /// </summary>
        /// <param name="packageId"></param>
        private void Load(int packageId)
        {
            string SQL = "SELECT TOP 1 * FROM AV_Packages WHERE PackageId =  " + string.Format("{0}", packageId) + ";";
            TelneNo.Query query = TelneNo.QueryFactory.GetQuery();

            IDataReader reader = query.GetReader(SQL);
            // If no row matches, SurveyId keeps its current value.
            if (reader.Read())
            {
                this.SurveyId = (int)reader["SurveyId"];
            }
            reader.Close();
        }
        #endregion

        /// <summary>
        /// Gets or sets the Survey unique identifier for this package.
        /// </summary>
        public int SurveyId { get; set; }
        
        /// <summary>
        /// Gets or sets the collection of removed keys from this package.
        /// </summary>
        public PackageRemovedKeys RemovedItems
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

        /// <summary>
        /// Saves the package.
        /// </summary>
        /// <returns></returns>
        public override bool Save()
        {
            //name not available;
            if (IsRiskOfDuplicate())
            {
                // A name clash within the same survey stops the save before anything is written,
                // and the reason is kept as the last exception.
                m_MyLastException = new PackageValidationException("Invalid package: The package name is already used by another package of the same survey.");
                return false;
            }

            // The base save runs first, because the statements below use this.Id.
            if (!base.Save())
            {
                return false;
            }

            // Update the survey Id
            string sql = string.Format("UPDATE {0} SET {1} = {2} WHERE {3} = {4};", "AV_Packages", "SurveyId", this.SurveyId, "PackageId", this.Id);
            TelneNo.Query query = TelneNo.QueryFactory.GetQuery();
            // SurveyId is written by a separate statement after the base save.
            query.Execute(sql);

            // Clear old removed keys
            sql = string.Format("DELETE FROM {0} WHERE {1} = {2};", "AV_Package_RemovedItems", "PackageId", this.Id);
            // Removed items are replaced as a whole: every old row for the package is deleted, and
            // then the current set is inserted again.
            query.Execute(sql);

            // Add removed keys
            foreach (object key in RemovedItems)
            {
                string[] responses = RemovedItems.GetExcludedResponses(key.ToString());
                if (responses.Length > 0)
                {
                    // Empty response codes are dropped before joining. For example, ["1", "", "3"]
                    // is stored as "1;3".
                    sql = string.Format("INSERT INTO {0} (PackageId, RemovedItem, ItemResponses) VALUES ({1}, '{2}', '{3}');",
                        "AV_Package_RemovedItems",
                        this.Id,
                        TelneNo.Query.FormatString(key.ToString()),
                        TelneNo.Query.FormatString(string.Join(";", responses.Where(x => !string.IsNullOrEmpty(x))))
                    );
                    query.Execute(sql);
                }
                else
                {
                    // A key with no responses is stored without ItemResponses, and the loader
                    // reads that back as a whole-question exclusion.
                    sql = string.Format("INSERT INTO {0} (PackageId, RemovedItem) VALUES ({1}, '{2}');", "AV_Package_RemovedItems", this.Id, TelneNo.Query.FormatString(key.ToString()));
                    query.Execute(sql);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Checks whether the unique key is not already in use by another package of the same survey.
        /// </summary>
        /// <returns></returns>
        protected override bool IsRiskOfDuplicate()
        {
            // Construct the where clause
            string sqlWhere = "SELECT TOP 1 * FROM AV_Packages " +
                                "WHERE " + string.Format("{0} = {1} ", "SurveyId", SurveyId) +
                                    "AND " + string.Format("{0} <> {1} ", "PackageId", Id) +
                                    "AND Name = '" + TelneNo.Query.FormatString(Name) + "' AND isDeleted = 0;";

            // The package's own row is excluded, so saving again with an unchanged name is not
            // treated as a duplicate.
            return IsRiskOfDuplicate(sqlWhere);
        }
    }
}
