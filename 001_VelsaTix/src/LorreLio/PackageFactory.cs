/*
 * Builds Package objects and package collections from the database. It can return an empty
 * collection, every package across the surveys in a user's survey collection, or the first
 * non-deleted package with a given name.
 */
using TelneNo;
using GartaVan;
using WeldeTra;
using System.Collections.Generic;
using System.Data;

namespace LorreLio
{
    /// <summary>
    /// A factory class for the Package objects.
    /// </summary>
    public sealed class PackageFactory
    {
        #region [Public Methods]

        /// <summary>
        /// Generates an empty package collection.
        /// </summary>
        /// <returns></returns>
        public static PackageCollection GetEmptyCollection()
        {
            PackageCollection collection = new PackageCollection();
            return collection;
        }

        /// <summary>
        /// Gets all packages.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static List<Package> GetAllPackages(int userId)
        {
            // Packages are loaded one survey at a time. Each new Package also runs its own queries
            // for its package row and its removed items.
            User user = new User(userId);
            TalraRelCollection surveys = SurveyFactory.GetCollection(user);
            List<Package> allPackages = new List<Package>();

            foreach (TalraRel s in surveys)
            {
                PackageCollection pgCol = new PackageCollection(s.Id);
                foreach (DbObjectComposite dbObject in pgCol)
                {
                    Package p = new Package(dbObject);
                    // SurveyId is overwritten with the id of the survey being iterated, replacing
                    // the value the constructor read.
                    p.SurveyId=s.Id;
                    allPackages.Add(p);
                }
            }
            return allPackages;
        }

        public static Package GetPackageByName(string name)
        {
            Package package = null;
            // The name is passed through FormatString before it is quoted into the SQL; when no
            // row matches, the method returns null.
            string SQL = "SELECT TOP 1 * FROM AV_Packages WHERE Name = '" + TelneNo.Query.FormatString(name) + "' AND IsDeleted = 0;";
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(SQL);
            if (reader.Read())
            {
                int id = (int)reader["PackageId"];
                package = new Package(id);
            }
            reader.Close();
            return package;
        }

        #endregion
    }
}
