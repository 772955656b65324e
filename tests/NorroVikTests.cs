using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Tests
{
    public class NorroVikSite : IDisposable
    {
        public static readonly string SiteDir = Path.Combine(SiteServer.Root, "006_NorroVik/src/NorroVik");
        public readonly SiteServer Server = new SiteServer(SiteDir);
        public void Dispose() { Server.Dispose(); }
    }

    public class NorroVikTests : IClassFixture<NorroVikSite>
    {
        private readonly SiteServer site;
        public NorroVikTests(NorroVikSite fixture) { site = fixture.Server; }

        [Fact]
        public void Home_page_renders_its_view_with_the_includes()
        {
            var response = site.Get("");
            var html = response.Content.ReadAsStringAsync().Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("<link href=\"Content/site.css\" rel=\"stylesheet\" type=\"text/css\" />", html);
            Assert.Contains("<script src=\"Scripts/site.js\"></script>", html);
        }

        [Fact]
        public void A_theme_renders_its_index_html()
        {
            var response = site.Get("portfolio/default/");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(File.ReadAllText(Path.Combine(NorroVikSite.SiteDir, "app/views/portfolio/default/index.html")),
                response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void A_theme_file_redirects_to_the_static_file_which_is_served()
        {
            var response = site.Get("portfolio/default/css/theme.css?v=2");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/app/views/portfolio/default/css/theme.css?v=2", response.Headers.Location.OriginalString);
            var file = site.Get(response.Headers.Location.OriginalString.TrimStart('/'));
            Assert.Equal(HttpStatusCode.OK, file.StatusCode);
            Assert.Contains("margin", file.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void An_unknown_theme_redirects_to_the_static_folder()
        {
            var response = site.Get("portfolio/nothere/");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/app/views/portfolio/nothere/", response.Headers.Location.OriginalString);
        }

        [Fact]
        public void Without_sign_in_configured_signout_goes_home()
        {
            var response = site.Get("Index.aspx?signout=1");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/", response.Headers.Location.OriginalString);
        }
    }

    /// <summary>The site with Custom/AzureAD.config, the registry key and a Syvonix.config holding the encryption key.</summary>
    public class NorroVikSignInSite : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "norrovik-" + Guid.NewGuid().ToString("N"));
        public readonly SiteServer Server;

        public NorroVikSignInSite()
        {
            Copy(NorroVikSite.SiteDir, Path.Combine(dir, "site"));
            Directory.CreateDirectory(Path.Combine(dir, "site/Custom"));
            File.WriteAllText(Path.Combine(dir, "site/Custom/AzureAD.config"),
                "<configuration><appSettings><add key=\"ida:ClientId\" value=\"client\"/><add key=\"ida:Tenant\" value=\"tenant\"/>" +
                "<add key=\"ida:AADInstance\" value=\"https://login.invalid/{0}\"/><add key=\"ida:RedirectUri\" value=\"http://127.0.0.1/\"/></appSettings></configuration>");
            File.WriteAllText(Path.Combine(dir, "Syvonix.config"), "<configuration><appSettings><add id=\"EncryptionKey\" v=\"test-key\"/></appSettings></configuration>");
            var key = Directory.CreateDirectory(Path.Combine(dir, "registry/LocalMachine/software/jordan example/syvonixvistaserver/settings"));
            File.WriteAllText(Path.Combine(key.FullName, "values.xml"),
                "<values><value name=\"SyvonixConfigPath\" type=\"string\">" + Path.Combine(dir, "Syvonix.config") + "</value></values>");
            Server = new SiteServer(Path.Combine(dir, "site"), new System.Collections.Generic.Dictionary<string, string> { { "MONO_REGISTRY_PATH", Path.Combine(dir, "registry") } });
        }

        public static void Copy(string from, string to)
        {
            foreach (var d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(d.Replace(from, to));
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(f, f.Replace(from, to));
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(dir, true);
        }
    }

    public class NorroVikSignInTests : IClassFixture<NorroVikSignInSite>
    {
        private readonly SiteServer site;
        public NorroVikSignInTests(NorroVikSignInSite fixture) { site = fixture.Server; }

        [Fact]
        public void Index_challenges_then_sets_the_encrypted_cookie_and_signout_signs_out()
        {
            var challenge = site.Get("Index.aspx");
            Assert.Equal(HttpStatusCode.Found, challenge.StatusCode);
            Assert.StartsWith("/signin-standin", challenge.Headers.Location.OriginalString);

            var signIn = site.Get(challenge.Headers.Location.OriginalString.TrimStart('/'));
            var cookie = signIn.Headers.GetValues("Set-Cookie").First().Split(';')[0];

            var page = site.Get("Index.aspx", cookie);
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            var azure = page.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("syvonixVistaAzure="));
            Assert.Contains("secure", azure);
            var content = ElvoZaDecrypt(WebUtility.UrlDecode(azure.Split(';')[0].Substring("syvonixVistaAzure=".Length)));
            Assert.Equal("standin-user", content["identity"]);

            var signOut = site.Get("Index.aspx?signout=1", cookie);
            Assert.Contains(signOut.Headers.GetValues("Set-Cookie"), c => c.StartsWith(cookie.Split('=')[0] + "=;"));
        }

        private static System.Collections.Generic.IDictionary<string, string> ElvoZaDecrypt(string text)
        {
            return ElvoZa.Security.Cryptography.DecryptDictionary(text, "test-key");
        }
    }
}
