using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>Serves a site folder through the repository's serve-site.sh (nginx + Mono FastCGI) on loopback.</summary>
    public sealed class SiteServer : IDisposable
    {
        /// <summary>The repository's root, above the test binaries (tests/bin/Debug/net472).</summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        private readonly Process process;
        public readonly HttpClient Client;

        /// <summary>A loopback port that nothing listens on now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public SiteServer(string siteDir, IDictionary<string, string> environment = null)
        {
            int port = FreePort();
            var info = new ProcessStartInfo("bash", $"\"{Path.Combine(Root, "serve-site.sh")}\" \"{siteDir}\" {port}") { UseShellExecute = false };
            if (environment != null)
                foreach (var variable in environment) info.EnvironmentVariables[variable.Key] = variable.Value;
            process = Process.Start(info);
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
            {
                BaseAddress = new Uri($"http://127.0.0.1:{port}/"),
                Timeout = TimeSpan.FromSeconds(60)
            };
            for (int i = 0; i < 120; i++)
            {
                try { if ((int)Client.GetAsync("").Result.StatusCode < 500) return; }
                catch (AggregateException) { }
                Thread.Sleep(500);
            }
            throw new TimeoutException("the site did not start: " + siteDir);
        }

        public HttpResponseMessage Get(string path, string cookie = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (cookie != null) request.Headers.Add("Cookie", cookie);
            return Client.SendAsync(request).Result;
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(10000);
        }
    }
}
