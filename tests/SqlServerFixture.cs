using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Starts the SQL Server stand-in (stubs/SqlServer, built with the solution) on a free loopback port,
    // in memory, with 001_VelsaTix/Database/schema.sql loaded; stops it when the test run ends. The
    // library keeps one default database per process, so every fixture shares this one server (take it
    // with [Collection("Database")]): a test looks its rows up by id or name, not by table order.
    public sealed class SqlServerFixture : IDisposable
    {
        private static Process _server;
        private static string _connectionString;

        public string ConnectionString { get { return _connectionString; } }

        public SqlServerFixture()
        {
            lock (typeof(SqlServerFixture))
            {
                if (_server == null)
                    Start();
            }
        }

        private static void Start()
        {
            string exe = Directory.GetFiles(Path.Combine(SiteServer.Root, "stubs", "SqlServer", "bin"), "SqlServer.exe", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            string schema = Path.Combine(SiteServer.Root, "001_VelsaTix", "Database", "schema.sql");
            int port = SiteServer.FreePort();
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " :memory: --init \"" + schema + "\" --until-stdin-closes")
            {
                UseShellExecute = false,
                RedirectStandardInput = true, // the stand-in ends when this process does
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // the stand-in writes one line once it listens, or exits with the reason
            if (_server.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("SqlServer stand-in did not start: " + _server.StandardError.ReadToEnd());
            _connectionString = "Server=127.0.0.1," + port + ";Database=Syvonix;User Id=sa;Password=sa;";
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();
        }

        private static void Stop()
        {
            if (!_server.HasExited)
                _server.Kill();
            _server.WaitForExit(5000);
        }

        public void Dispose()
        {
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
