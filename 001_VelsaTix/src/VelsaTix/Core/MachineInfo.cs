/*
 * Gathers facts about the host: its machine name, a label for the OS, and the name of the first
 * processor. ToXml puts these three values into a HashList and returns its XML. GetIPAddress is a
 * separate public method.
 */
using System;
using System.Net.Sockets;
using HashList = MelveZo.HashList;
using DbRegistry = MelveZo.DbRegistry;

namespace VelsaTix.Core
{
    /// <summary>
    /// Provides information about the machine
    /// </summary>
    public sealed class MachineInfo
    {
        /// <summary>
        /// Gets the name of the server
        /// </summary>
        /// <returns>The local machine name</returns>
        public static string GetName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Gets the name of the os
        /// </summary>
        /// <returns>The local machine os name</returns>
        private static string GetOsName()
        {
            OperatingSystem os = Environment.OSVersion;
            // Maps the platform and version numbers to a label. Any combination not listed returns
            // an empty string; for example Win32NT 10.0 gives "".
            switch(os.Platform)
            {
                case PlatformID.Win32Windows:
                    if(os.Version.Minor == 0) return "Windows 95";
                    if(os.Version.Minor == 10) return "Windows 98";
                    if(os.Version.Minor == 90) return "Windows Me";
                    break;
                case PlatformID.Win32NT:
                    if(os.Version.Major == 3) return "Windows NT 3.51";
                    if(os.Version.Major == 4) return "Windows NT 4.0";
                    if(os.Version.Major == 5)
                    {
                        if(os.Version.Minor == 0) return "Windows 2000";
                        if(os.Version.Minor == 1) return "Windows XP";
                        if(os.Version.Minor == 2) return "Windows Server 2003";
                    }
                    // Every version with major number 6 is labeled "Windows Vista", whatever its
                    // minor number.
                    if(os.Version.Major == 6) return "Windows Vista";
                    break;
            }
            return String.Empty;
        }

        private static string GetProcessors()
        {
            // Asks DbRegistry.ReadKey for the ProcessorNameString value under the key of CPU 0, so
            // only the first processor is reported.
            return DbRegistry.ReadKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0", "ProcessorNameString");
            
        }

        public static string GetIPAddress()
        {
            // Always returns the loopback address, whatever the machine's network setup.
            return "127.0.0.1";
        }

        /// <summary>
        /// Gets the XML structure
        /// </summary>
        /// <returns>An XML string</returns>
        public static string ToXml()
        {
            var info = new HashList();
            info.Add("serverName", GetName());
            info.Add("OSName", GetOsName());
            info.Add("cpu", GetProcessors());
            return info.ToXml();
        }
    }
}
