using System;
using System.Collections;
using System.IO;
using Xunit;
using VelreNix.Cryptography;

namespace Tests
{
    // The JSON codec that the rights, the survey structure and the packages are stored with.
    public class JsonTests
    {
        [Fact]
        public void Decoded_text_encodes_back_to_the_same_values()
        {
            object decoded = MelveZo.JSON.JsonDecode("{\"name\":\"a \\\"b\\\"\\n\\u00e9\",\"ids\":[1,2.5,-3e2],\"on\":true,\"none\":null,\"sub\":{}}");
            Hashtable table = Assert.IsType<Hashtable>(decoded);
            Assert.Equal("a \"b\"\n\u00e9", table["name"]);
            Assert.Equal(new ArrayList { 1.0, 2.5, -300.0 }, (ArrayList)table["ids"]);
            Assert.Equal(true, table["on"]);
            Assert.Null(table["none"]);
            Assert.Empty((Hashtable)table["sub"]);

            Hashtable again = (Hashtable)MelveZo.JSON.JsonDecode(MelveZo.JSON.JsonEncode(table));
            Assert.Equal(table["name"], again["name"]);
            Assert.Equal((ArrayList)table["ids"], (ArrayList)again["ids"]);
            Assert.Equal(-1, MelveZo.JSON.GetLastErrorIndex());
        }

        [Fact]
        public void Text_that_is_not_json_gives_null_and_where_it_stopped()
        {
            Assert.Null(MelveZo.JSON.JsonDecode("{\"a\":1,}"));
            Assert.Equal(7, MelveZo.JSON.GetLastErrorIndex());
            Assert.Contains("1,}", MelveZo.JSON.GetLastErrorSnippet());
        }
    }

    // The symmetric ciphers that keep the stored values: what one encrypts, the same key reads back.
    public class CryptographyTests
    {
        [Theory]
        [InlineData(CryptographyEngine.AlgorithmType.Twofish)]
        [InlineData(CryptographyEngine.AlgorithmType.BlowFish)]
        [InlineData(CryptographyEngine.AlgorithmType.AES)]
        public void A_value_encrypted_with_a_key_is_read_back_with_it_only(CryptographyEngine.AlgorithmType algorithm)
        {
            var engine = new CryptographyEngine(algorithm);
            string secret = "Server=127.0.0.1;Password=s3cr3t; a value longer than one block";
            string crypted = engine.Encrypt(secret, "the key");
            Assert.NotEqual(string.Empty, crypted);
            Assert.DoesNotContain("s3cr3t", crypted);
            Assert.Equal(secret, new CryptographyEngine(algorithm).Decrypt(crypted, "the key"));
            Assert.NotEqual(secret, new CryptographyEngine(algorithm).Decrypt(crypted, "another key"));
        }
    }

    // Start-up of AVCleaner and AVTasksManager: the context is loaded, then the settings are read
    // from Syvonix.config. The test host has no program file to find it beside, so it runs the
    // start-up in a fresh domain whose own config names the file by its syvonixConfigPath key,
    // as a web host's does.
    public class SettingsTests
    {
        [Fact]
        public void Settings_are_read_back_from_Syvonix_config()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FoundationTests" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "Syvonix.config",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration v=\"1.1.7.0\">\n  <appSettings>\n" +
                "    <add id=\"MainDatabase\" v=\"\" />\n" +
                "    <add id=\"SyvonixVistaPath\" v=\"" + folder + "\" />\n" +
                "    <add id=\"SyvonixCtrlPath\" v=\"" + folder + "\" />\n" +
                "    <add id=\"SmtpPort\" v=\"2626\" />\n" +
                "    <add id=\"LogsDeletionTimeOutInDay\" v=\"12\" />\n  </appSettings>\n</configuration>\n");
            File.WriteAllText(folder + "host.config",
                "<configuration><appSettings><add key=\"syvonixConfigPath\" value=\"" + folder + "Syvonix.config\" /></appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("settings", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = folder + "host.config"
            });
            try
            {
                var start = (StartUp)domain.CreateInstanceAndUnwrap(typeof(StartUp).Assembly.FullName, typeof(StartUp).FullName);
                string[] read = start.LoadSettings();

                Assert.Equal(folder, read[0]);
                // the spellings that the older callers and AVCleaner use
                Assert.Equal("2626", read[1]);
                Assert.Equal("12", read[2]);
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(folder, true);
            }
        }

        public class StartUp : MarshalByRefObject
        {
            public string[] LoadSettings()
            {
                MelveZo.AppContext.LoadDefaultContext("FoundationTests", true);
                MelveZo.AppSettings settings = MelveZo.AppSettings.GetInstance();
                return new[]
                {
                    settings[MelveZo.AppSettings.eKey.PathSyvonixVista],
                    settings[MelveZo.AppSettings.eKey.SMTPPort],
                    settings[MelveZo.AppSettings.eKey.BackupLogsJobDays]
                };
            }
        }
    }
}
