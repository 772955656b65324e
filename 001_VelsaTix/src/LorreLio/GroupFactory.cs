using TelneNo;
using System.Data;

namespace LorreLio
{
    /// <summary>
    /// A factory class for creating Group instances.
    /// </summary>
    public static class GroupFactory
    {
        /// <summary>
        /// Returns a Group object by the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Group GetGroupByName(string name)
        {
            Group group = null;
            // Only groups not flagged as deleted are matched, and if several live groups share the
            // name, TOP 1 returns just one of them.
            string SQL = "SELECT TOP 1 * FROM AV_Groups WHERE GroupName = '" + TelneNo.Query.FormatString(name) + "' AND IsDeleted = 0;";
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(SQL);
            // No matching row leaves the result null, so callers must check it before use.
            if (reader.Read())
            {
                int id = (int)reader["GroupId"];
                group = new Group(id);
            }
            reader.Close();
            return group;
        }
    }
}
