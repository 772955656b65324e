using System;
using System.IO;
using Xunit;

namespace Tests
{
    // Start-up of AVCleaner and AVTasksManager: the context is loaded, then the settings are read
    // from Syvonix.config. The test host has no program file to find it beside, so it runs the
    // start-up in a fresh domain whose own config names the file by its syvonixConfigPath key,
    // as a web host's does.
    public class FoundationTests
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
