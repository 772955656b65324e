/*
 * Tests the tasks manager's program starter, its remote call and listener path, and the raw socket
 * listener. The real processes, loopback sockets and database rows all come from the shared SQL
 * Server fixture. Each test starts its listeners or processes inside try and releases them in
 * finally, so a failed assertion leaves no port bound and no program running. The survey structure
 * test also deletes the server rows it inserted.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    // The "start a program" task of the tasks manager (SyneTro.Process): waiting for the program,
    // and the watchdog that kills a program that stays idle when it may not sleep; the remote calls
    // between the services (DalnoVia.RemoteFactory): what a caller sends to the tasks manager's
    // listener arrives there with its command and parameters, and a survey structure call reaches only
    // the mirrors that have the web site.
    public class ServicesTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// xUnit creates one fixture for the whole class and passes it to every test, so rows one
        /// test leaves in the database would be seen by the next.
        /// </summary>
        private readonly SqlServerFixture _db;

        public ServicesTests(SqlServerFixture db)
        {
            _db = db;
        }

        [Fact]
        public void Start_with_wait_returns_once_the_program_has_ended()
        {
            // Start runs on a pool task so that a Start that never returns shows up as the 15 s
            // Wait timing out, instead of hanging the test run.
            var program = new SyneTro.Process { FilePath = "/bin/sleep", Parameters = "1", IsWait = true };
            var start = Task.Run(() => program.Start());

            Assert.True(start.Wait(15000), "Start still waits after the program ended");
            Assert.True(start.Result);
            Assert.Equal(SyneTro.eProcessState.Stopped, program.State);
        }

        [Fact]
        public void An_idle_program_is_killed_and_a_busy_one_is_left_running()
        {
            // sleep 30 uses no CPU, so with TimeOutOfSleeping at 1500 ms the watchdog should kill
            // it long before the program ends by itself.
            var idle = new SyneTro.Process { FilePath = "/bin/sleep", Parameters = "30", IsWait = true, IsAllowToSleep = false, TimeOutOfSleeping = 1500 };
            var watch = Stopwatch.StartNew();
            Assert.True(idle.Start());
            Assert.Equal(SyneTro.eProcessState.Stopped, idle.State);
            // A natural end would take 30 s, so finishing under 15 s can only mean the program was
            // killed.
            Assert.True(watch.ElapsedMilliseconds < 15000);

            // busy for longer than the sleeping timeout; Start gives the thread back after TimeOut
            var busy = new SyneTro.Process { FilePath = "/bin/sh", Parameters = "-c \"while :; do :; done\"", IsWait = true, TimeOut = 3000, IsAllowToSleep = false, TimeOutOfSleeping = 1500 };
            // The shell loop never ends by itself, so Stop in finally is the only thing that ends
            // it.
            try
            {
                Assert.True(busy.Start());
                Assert.Equal(SyneTro.eProcessState.Running, busy.State);
                // CPU use above zero shows that the loop was really busy, which is the case the
                // watchdog leaves running.
                Assert.True(busy.GetCpuUsage() > 0);
            }
            finally
            {
                busy.Stop();
            }
        }

        [Fact]
        public void A_call_arrives_at_the_listener_with_its_parameters()
        {
            // a server row (AV_Servers) of this machine, as the tasks manager reads it
            var row = new TelneNo.DbObjectComposite(_db.ConnectionString, "AV_Servers", "ServerId", "ServerName");
            // The server comes from a row object, and its address and port are then overridden so
            // the listener binds on loopback at a port no other test uses.
            DalnoVia.IServer server = DalnoVia.ServerFactory.GetServer(row);
            server.IPAddress = "127.0.0.1";
            int port = SiteServer.FreePort();
            server.AVTasksManager.Port = port;

            string message = null;
            MelveZo.HashList parameters = null;
            var arrived = new System.Threading.ManualResetEvent(false);
            DalnoVia.IRemoteListener listener = DalnoVia.RemoteFactory.GetRemoteListener(DalnoVia.eRemoteService.AVTasksManager, server);
            // The handler runs on the listener's thread and writes message and parameters before
            // it signals. The test thread reads them only after WaitOne returns.
            listener.OnReceipt += (socket, m, p) => { message = m; parameters = p; arrived.Set(); };
            Assert.True(listener.Start(), listener.LastException == null ? "" : listener.LastException.Message);
            try
            {
                // started again, it closes its listening socket and listens anew
                Assert.True(listener.Start(), listener.LastException == null ? "" : listener.LastException.Message);
                var sent = new MelveZo.HashList();
                sent.Add(DalnoVia.RemoteTasksCommand.PARAM_TASK_ID, "12");
                DalnoVia.RemoteFactory.GetRemoteCall(DalnoVia.eRemoteService.AVTasksManager)
                    .Call(server, DalnoVia.RemoteTasksCommand.START_TASK, sent);

                Assert.True(arrived.WaitOne(10000), "nothing arrived");
                // The START_TASK command arrives as the text "StartTask" and PARAM_TASK_ID arrives
                // as the key "taskId".
                Assert.Equal("StartTask", message);
                Assert.Equal("12", parameters["taskId"].ToString());
            }
            finally
            {
                listener.Stop();
            }

            // stopped, it takes no more calls
            System.Threading.Thread.Sleep(500);
            // A connect to the stopped port is refused and throws SocketException. The 500 ms
            // pause before it lets the listener close its socket.
            Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient().Connect("127.0.0.1", port));
        }

        [Fact]
        public void A_survey_structure_call_reaches_only_the_mirrors_with_the_web_site()
        {
            // Pointing DbMain at the fixture makes GetCurrentServer and the call read the
            // fixture's AV_Servers table.
            MelveZo.AppSettings.GetInstance()[MelveZo.AppSettings.eKey.DbMain] = _db.ConnectionString;
            TelneNo.Query query = TelneNo.QueryFactory.GetQuery(_db.ConnectionString);
            const string row = "INSERT INTO AV_Servers (ServerName, IpAddress, AVTasksManagerPort, AVTasksManagerMode, SyvonixVistaWebSiteMode, ServerReferenceId) VALUES ";
            // this machine's row is the current server, which gets the call first
            bool added = DalnoVia.ServerFactory.GetCurrentServer() == null;
            // added records whether this test created the machine's row, so finally deletes that
            // row only in that case.
            if (added)
                Assert.True(query.Execute(row + "('" + MelveZo.MachineInfo.GetName() + "', '127.0.0.1', 18300, 1, 1, 0)"));
            int current = DalnoVia.ServerFactory.GetCurrentServer().Id;

            // its mirrors: two in a row without the web site, then one with it
            var reached = new System.Collections.Generic.List<int>();
            var last = new System.Threading.ManualResetEvent(false);
            var listeners = new System.Collections.Generic.List<DalnoVia.SocketListener>();
            try
            {
                // The three mirrors get SyvonixVistaWebSiteMode 0 at port 18301, 0 at 18302 and 1
                // at 18303. Each mirror's ServerReferenceId is the current server's Id.
                for (int port = 18301; port <= 18303; port++)
                {
                    Assert.True(query.Execute(row + "('services-mirror', '127.0.0.1', " + port + ", 1, " + (port == 18303 ? 1 : 0) + ", " + current + ")"));
                    // C# for loops share one loop variable, which ends at 18304. Each handler
                    // therefore needs its own copy to record the right port.
                    int mirror = port;
                    var listener = new DalnoVia.SocketListener("127.0.0.1", port);
                    // Handlers may run on different listener threads, so every access to reached
                    // is locked.
                    listener.OnDataArrival += (sender, socket) => { lock (reached) reached.Add(mirror); if (mirror == 18303) last.Set(); };
                    listener.Listen();
                    listeners.Add(listener);
                }

                // This Call takes no server, so choosing which servers receive it is left to the
                // call itself.
                DalnoVia.RemoteFactory.GetRemoteCall(DalnoVia.eRemoteService.AVTasksManager)
                    .Call(DalnoVia.RemoteTasksCommand.GENERATE_SURVEY_STRUCTURE, new MelveZo.HashList());

                Assert.True(last.WaitOne(10000), "the mirror with the web site got nothing");
                // The pause gives a late call to 18301 or 18302 time to arrive, so a list holding
                // only 18303 means the other two got nothing.
                System.Threading.Thread.Sleep(500);
                lock (reached)
                    Assert.Equal(new[] { 18303 }, reached);
            }
            finally
            {
                foreach (DalnoVia.SocketListener listener in listeners)
                    listener.StopListen();
                // Cleanup by name removes all three mirror rows at once.
                query.Execute("DELETE FROM AV_Servers WHERE ServerName='services-mirror'");
                if (added)
                    query.Execute("DELETE FROM AV_Servers WHERE ServerName='" + MelveZo.MachineInfo.GetName() + "'");
            }
        }

        [Fact]
        public void A_listener_on_a_port_in_use_does_not_start_and_says_why()
        {
            var row = new TelneNo.DbObjectComposite(_db.ConnectionString, "AV_Servers", "ServerId", "ServerName");
            DalnoVia.IServer server = DalnoVia.ServerFactory.GetServer(row);
            server.IPAddress = "127.0.0.1";
            // Port 0 lets the system pick a free port, and taken keeps it bound so the listener's
            // bind on that port fails.
            var taken = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                server.AVTasksManager.Port = ((System.Net.IPEndPoint)taken.LocalEndpoint).Port;
                DalnoVia.IRemoteListener listener = DalnoVia.RemoteFactory.GetRemoteListener(DalnoVia.eRemoteService.AVTasksManager, server);

                Assert.False(listener.Start());
                Assert.IsType<System.Net.Sockets.SocketException>(listener.LastException);
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void A_message_that_arrives_in_two_parts_reaches_the_listener_whole()
        {
            int port = SiteServer.FreePort();
            string message = null;
            var arrived = new System.Threading.ManualResetEvent(false);
            var listener = new DalnoVia.SocketListener("127.0.0.1", port);
            listener.OnDataArrival += (sender, socket) => { message = socket.Message; arrived.Set(); };
            listener.Listen();
            try
            {
                // the length header and the start of the text, then the rest, as TCP may deliver a long message
                string text = new string('x', 3000) + "StartEmailing";
                // The header is the text length as six zero-padded digits. Here the length is
                // 3013, giving "003013" and 3019 bytes in all. The first write carries the header
                // and 994 characters, and the second carries the remaining 2019 bytes.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(string.Format("{0,6:000000}", text.Length) + text);
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    // NoDelay sends the first part at once instead of holding it to merge with the
                    // second.
                    client.NoDelay = true;
                    client.Connect("127.0.0.1", port);
                    client.GetStream().Write(bytes, 0, 1000);
                    System.Threading.Thread.Sleep(500);
                    client.GetStream().Write(bytes, 1000, bytes.Length - 1000);
                    // The wait stays inside using so the connection is still open while the
                    // listener reads the whole message.
                    Assert.True(arrived.WaitOne(10000), "nothing arrived");
                }
                Assert.Equal(text, message);
            }
            finally
            {
                listener.StopListen();
            }
        }
    }
}
