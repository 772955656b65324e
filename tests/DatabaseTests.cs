using System;
using System.Data.SqlClient;
using Xunit;

namespace Tests
{
    // Both data layers on a connection string without Provider= (SqlClient), against the SQL Server stand-in
    // that the other classes share: each test removes the rows it adds.
    [Collection("Database")]
    public class DatabaseTests
    {
        private readonly SqlServerFixture _server;

        public DatabaseTests(SqlServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void Old_layer_loads_a_row_and_its_field_types_while_the_row_reader_is_open()
        {
            TelneNo.Query query = TelneNo.QueryFactory.GetQuery(_server.ConnectionString);
            int id = 0;
            Assert.True(query.Execute("INSERT INTO [AV_Groups] ([GroupName],[CompanyId]) VALUES ('Board', 7)", ref id, "AV_Groups", "GroupId"));

            // reads the row, then the table's schema with the row's reader still open
            var group = new TelneNo.DbObjectComposite(_server.ConnectionString, "AV_Groups", "GroupId", "GroupName", id);

            Assert.Null(group.LastException);
            Assert.Equal("Board", group["GroupName"].Value);
            Assert.Equal(TelneNo.DbObjectFactory.eFieldType.TEXT, group["GroupName"].Type);
            Assert.Equal(TelneNo.DbObjectFactory.eFieldType.NUMBER, group["CompanyId"].Type);
            Assert.Equal(7, group["CompanyId"].Value);
            query.Execute("DELETE FROM [AV_Groups] WHERE [GroupId]=" + id);
        }

        [Fact]
        public void A_bad_statement_fails_and_leaves_its_error_in_LastException()
        {
            // its own connection string, so that no other test's Query is refreshed
            string connection = _server.ConnectionString + "Application Name=bad;";
            TelneNo.Query oldQuery = TelneNo.QueryFactory.GetQuery(connection);
            VelsaTix.DataAccessLayer.Query newQuery = VelsaTix.DataAccessLayer.QueryFactory.GetQuery(connection);

            Assert.False(oldQuery.Execute("DELETE FROM [NoSuchTable]"));
            Assert.IsType<SqlException>(oldQuery.LastException);
            Assert.Null(newQuery.GetReader("SELECT * FROM [NoSuchTable]"));
            Assert.Contains("NoSuchTable", newQuery.LastException.Message);
        }

        [Fact]
        public void Old_layer_refuses_to_delete_the_administrator_right_and_its_users_keep_it()
        {
            MelveZo.AppSettings.GetInstance()[MelveZo.AppSettings.eKey.DbMain] = _server.ConnectionString;
            TelneNo.Query query = TelneNo.QueryFactory.GetQuery(_server.ConnectionString);
            System.Data.IDataReader reader = query.GetReader("SELECT RightId FROM AV_Rights WHERE RightId=1");
            bool stored = reader.Read();
            reader.Close();
            if (!stored)
                Assert.True(query.Execute("INSERT INTO AV_Rights (RightId, RightName, Authorizations, Version, isDeleted) VALUES (1, 'Administrator', '{\"permissions\":{}}', 102, 0)"));
            int userId = 0;
            Assert.True(query.Execute("INSERT INTO [AV_Users] ([UserLogin],[UserName],[RightId]) VALUES ('rightadmin','Right admin',1)", ref userId, "AV_Users", "UserId"));

            var right = new LorreLio.Right(1);

            Assert.False(right.Delete());
            Assert.Equal("Cannot remove the default rights", right.LastException.Message);
            reader = query.GetReader("SELECT RightId FROM AV_Users WHERE UserId=" + userId);
            Assert.True(reader.Read());
            Assert.Equal(1, Convert.ToInt32(reader["RightId"]));
            reader.Close();
            query.Execute("DELETE FROM [AV_Users] WHERE [UserId]=" + userId);
            if (!stored)
                query.Execute("DELETE FROM [AV_Rights] WHERE [RightId]=1");
        }
    }
}
