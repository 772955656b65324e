/*
 * Holds one row linking a package and survey to either a group or a user, with display names taken
 * from the joined group, user, package and survey tables. The four-id constructor picks a WHERE
 * clause based on which of package id and survey id are positive. It reads the first matching row
 * and falls back to an all-default object when reading fails, which IsEmpty then reports. Save
 * looks up an existing row by group, user and survey. If one exists it updates that row's package;
 * otherwise it passes the same four ids to a default settings object and saves that.
 */
using TelneNo;
using WeldeTra;
using System;
using System.Data;

namespace LorreLio
{
    /// <summary>
    /// A class representing the link between a package and user or group.
    /// </summary>
    public class PackageAllocation
    {
        /// <summary>
        /// Creates an empty package allocation.
        /// </summary>
        public PackageAllocation()
        { }

        /// <summary>
        /// Creates a package allocation by retrieving data with a combination of group Id, User Id, package Id and survey Id.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="userId"></param>
        /// <param name="packageId"></param>
        /// <param name="surveyId"></param>
        public PackageAllocation(int groupId, int userId, int packageId, int surveyId)
        {
            string sql = "";
            // At least one of package id and survey id must be positive; group id and user id are
            // always matched exactly, including when they are zero.
            if (packageId <= 0 && surveyId <= 0)
            {
                throw new ArgumentException("Package id and Survey id cannot be both indeterminate.");
            }
            else if (packageId > 0 && surveyId <= 0)
            {
                // Package id alone: for example groupId 4, userId 0, packageId 9 and surveyId 0
                // match rows with GroupId 4, UserId 0 and PackageId 9 in any survey.
                sql = string.Format(
                        "SELECT GSP.*, G.{0}, U.{1}, P.{2}, S.{3} AS SurveyName" +
                        " FROM {4} AS GSP" +
                        " LEFT JOIN {5} AS G ON G.{6} = GSP.{7}" +
                        " LEFT JOIN {8} AS U ON U.{9} = GSP.{10}" +
                        " LEFT JOIN {11} AS P ON P.{12} = GSP.{13}" +
                        " LEFT JOIN {14} AS S ON GSP.{15} = S.{16}" +
                        " WHERE GSP.{17} = {18} AND GSP.{19} = {20} AND GSP.{21} = {22}",
                        "GroupName", "UserName", "Name", "Name",
                        "AV_GroupSurveyPackages",
                        "AV_Groups", "GroupId", "GroupId",
                        "AV_Users", "UserId", "UserId",
                        "AV_Packages", "PackageId", "PackageId",
                        "AV_Surveys", "SurveyId", "SurveyId",
                        "GroupId", groupId,
                        "UserId", userId,
                        "PackageId", packageId
                        );
            }
            else if (packageId <= 0 && surveyId > 0)
            {
                // Survey id alone: the same joins are used, but the filter is on SurveyId instead
                // of PackageId.
                sql = string.Format(
                        "SELECT GSP.*, G.{0}, U.{1}, P.{2}, S.{3} AS SurveyName" +
                            " FROM {4} AS GSP" +
                            " LEFT JOIN {5} AS G ON G.{6} = GSP.{7}" +
                            " LEFT JOIN {8} AS U ON U.{9} = GSP.{10}" +
                            " LEFT JOIN {11} AS P ON P.{12} = GSP.{13}" +
                            " LEFT JOIN {14} AS S ON GSP.{15} = S.{16}" +
                            " WHERE GSP.{17} = {18} AND GSP.{19} = {20} AND GSP.{21} = {22}",
                            "GroupName", "UserName", "Name", "Name",
                            "AV_GroupSurveyPackages",
                            "AV_Groups", "GroupId", "GroupId",
                            "AV_Users", "UserId", "UserId",
                            "AV_Packages", "PackageId", "PackageId",
                            "AV_Surveys", "SurveyId", "SurveyId",
                            "GroupId", groupId,
                            "UserId", userId,
                            "SurveyId", surveyId
                            );
            }
            else
            {
                // Both ids are positive, so both must match, which adds a fourth condition filled
                // by placeholders 23 and 24.
                sql = string.Format(
                        "SELECT GSP.*, G.{0}, U.{1}, P.{2}, S.{3} AS SurveyName" +
                        " FROM {4} AS GSP" +
                        " LEFT JOIN {5} AS G ON G.{6} = GSP.{7}" +
                        " LEFT JOIN {8} AS U ON U.{9} = GSP.{10}" +
                        " LEFT JOIN {11} AS P ON P.{12} = GSP.{13}" +
                        " LEFT JOIN {14} AS S ON GSP.{15} = S.{16}" +
                        " WHERE GSP.{17} = {18} AND GSP.{19} = {20} " +
                            "AND GSP.{21} = {22} AND GSP.{23} = {24}",
                            "GroupName", "UserName", "Name", "Name",
                            "AV_GroupSurveyPackages",
                            "AV_Groups", "GroupId", "GroupId",
                            "AV_Users", "UserId", "UserId",
                            "AV_Packages", "PackageId", "PackageId",
                            "AV_Surveys", "SurveyId", "SurveyId",
                            "GroupId", groupId,
                            "UserId", userId,
                            "PackageId", packageId,
                            "SurveyId", surveyId
                            );
            }

            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sql);
            // The return value of Read is not checked; when no row matched, the column reads below
            // throw and control moves to the catch block.
            reader.Read();

            try
            {
                // The int casts throw if a column holds DBNull, which also leads to the catch
                // block.
                this.PackageId = (int)reader["PackageId"];
                this.SurveyId = (int)reader["SurveyId"];
                this.SurveyName = reader["SurveyName"].ToString();
                // Name is the package name from the P join; the survey's name comes through the
                // SurveyName alias.
                this.PackageName = reader["Name"].ToString();
                this.GroupId = (int)reader["GroupId"];
                this.UserId = (int)reader["UserId"];

                // UserId 0 marks a group allocation, so only the group name is kept; any other
                // value keeps only the user name.
                if (this.UserId == 0)
                {
                    this.GroupName = reader["GroupName"].ToString();
                    this.UserName = "";
                }
                else
                {
                    this.GroupName = "";
                    this.UserName = reader["UserName"].ToString();
                }
            }
            catch
            {
                // Any read failure resets every property to zero or empty instead of passing the
                // exception on, which makes IsEmpty() return true.
                this.PackageId = 0;
                this.SurveyId = 0;
                this.SurveyName = "";
                this.PackageName = "";
                this.GroupId = 0;
                this.UserId = 0;
                this.GroupName = "";
                this.UserName = "";
            }
            finally
            {
                // Runs on both the success and the failure path, so the reader is always closed.
                reader.Close();
            }
        }

        public string SurveyName { get; set; } = "";

        public string PackageName { get; set; } = "";

        public string GroupName { get; set; } = "";

        public string UserName { get; set; } = "";

        public int PackageId { get; set; }

        public int SurveyId { get; set; }

        public int GroupId { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Checks whether this package allocation contains any property.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // SurveyId must be exactly 0, while the other ids only need to be 0 or negative;
            // SurveyName is not part of the check.
            return (this.PackageId <= 0 && this.SurveyId == 0 && string.IsNullOrEmpty(this.PackageName)
                && this.GroupId <= 0 && string.IsNullOrEmpty(this.GroupName)
                && this.UserId <= 0 && string.IsNullOrEmpty(this.UserName));
        }

        /// <summary>
        /// Saves this package allocation to the database.
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // The existence check matches group, user and survey but not package, so it finds a
            // row for that triple whatever package the row currently holds.
            string sqlSelect = string.Format(
                "SELECT TOP 1 * FROM {0} " +
                "WHERE {1} = {2} AND {3} = {4} AND {5} = {6};",
                "AV_GroupSurveyPackages", "GroupId", this.GroupId, "UserId", this.UserId, "SurveyId", this.SurveyId);

            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sqlSelect);
            // The reader is closed right after the existence flag is read, before any further
            // statement runs on the query.
            bool exists = reader.Read();
            reader.Close();

            //update
            if (exists) 
            {
                // The statement sets PackageId and also sets SurveyId to the value it is filtered
                // on, so in effect only the package changes; the result of query.Execute is
                // returned.
                string sql = string.Format(
                    "UPDATE {0} SET " +
                    "{1} = {2}, " +
                    "{3} = {4} " +
                "WHERE {5} = {6} AND {7} = {8} AND {9} = {10};",
                "AV_GroupSurveyPackages", "PackageId", this.PackageId, "SurveyId", this.SurveyId,
                "GroupId", this.GroupId, "UserId", this.UserId, "SurveyId", this.SurveyId);

                return query.Execute(sql);
            }
            else
            {
                // When no row exists, the default settings object receives the survey, group, user
                // and package ids, and the result of its Save is returned.
                TalraRelSettings newSetting = SurveySettingsFactory.GetDefault();
                newSetting.SurveyId = SurveyId;
                newSetting.GroupId = GroupId;
                newSetting.UserId = UserId;
                newSetting.PackageId = PackageId;
                return newSetting.Save();   
            }
        }
    }
}
