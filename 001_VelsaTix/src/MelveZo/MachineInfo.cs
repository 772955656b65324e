/*
 * Gathers a few facts about the host machine: its name, a Windows release name derived from
 * Environment.OSVersion, and a processor description read through DbRegistry.ReadKey. ToXml puts
 * the name, OS and CPU entries into a HashList and returns that list's XML form. Every member is
 * static, so the class is used without an instance.
 */
using System;

namespace MelveZo
{
    public sealed class MachineInfo
    {
        const String DEFAULT_DRIVE_LETTER = "c";

        public static String GetName()
        {
            return Environment.MachineName;
        }

        private static String GetOSName()
        {
            OperatingSystem os = Environment.OSVersion;

            // The platform chooses which table applies: Win32Windows versions are told apart by
            // minor number, and Win32NT versions by major number (and, for major 5, by minor). For
            // example, major 5 minor 1 gives "Windows XP", and any major 6 gives "Windows Vista".
            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    if (os.Version.Minor == 0)
                    {
                        return "Windows 95";
                    }
                    else if (os.Version.Minor == 10)
                    {
                        return "Windows 98";
                    }
                    else if (os.Version.Minor == 90)
                    {
                        return "Windows Me";
                    }
                    break;
                case PlatformID.Win32NT:
                    if (os.Version.Major == 3)
                    {
                        return "Windows NT 3.51";
                    }
                    else if (os.Version.Major == 4)
                    {
                        return "Windows NT 4.0";
                    }
                    else if (os.Version.Major == 5)
                    {
                        if (os.Version.Minor == 0)
                        {
                            return "Windows 2000";
                        }
                        else if (os.Version.Minor == 1)
                        {
                            return "Windows XP";
                        }
                        else if (os.Version.Minor == 2)
                        {
                            return "Windows Server 2003";
                        }
                    }
                    else if (os.Version.Major == 6)
                    {
                        return "Windows Vista";
                    }
                    break;
                default:
                    return String.Empty;
            }

            // Version combinations not listed above leave the switch through a break and end here
            // with an empty string; platforms other than the two Windows ones return one in the
            // default case.
            return String.Empty;
        }

        private static String GetProcessors()
        {
            // Only the entry for processor index 0 is read, so the result names one processor and
            // says nothing about how many there are.
            return DbRegistry.ReadKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0", "ProcessorNameString");
        }

        public static String GetIPAddress()
        {
            return "127.0.0.1";
        }

        public static String ToXml()
        {
            HashList hash = new HashList();
            hash.Add("serverName", GetName());
            hash.Add("OSName", GetOSName());
            hash.Add("cpu", GetProcessors());
            return hash.ToXml();
        }
    }
}
