using TelneNo;
using System.Data;

namespace LorreLio
{
    /// <summary>
    /// A factory class for creating user instances.
    /// </summary>
    public static class UserFactory
    {
        /// <summary>
        /// Returns a User object by the given user name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static User GetUserByName(string name)
        {
            User user = null;
            // Only users not flagged as deleted are matched, and when names repeat, TOP 1 returns
            // just one of them.
            string SQL = "SELECT TOP 1 * FROM AV_Users WHERE UserName = '" + TelneNo.Query.FormatString(name) + "' AND IsDeleted = 0;";
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(SQL);
            if (reader.Read())
            {
                int id = (int)reader["UserId"];
                user = new User(id);
            }
            reader.Close();
            // Null when no live user has the given name.
            return user;
        }
    }
}
