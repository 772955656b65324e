/*
 * Caches one configuration per address and port pair and turns it into an IPEndPoint on demand. A
 * port-only lookup first reads the DefaultRemoteHost setting, falling back to the loopback address
 * when it is null or empty. The endpoint is resolved on first request, by parsing or by a DNS
 * lookup that prefers an IPv4 address, and then kept.
 */
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;

using VelsaTix.Core;


namespace VelsaTix.Exchange
{
    /// <summary>
    /// Class containing socket configuration
    /// </summary>
    public class SocketConfiguration
    {
        #region Constants

        private const string LOCAL_IP = "127.0.0.1";
        private const int DEFAULT_COMMUNICATION_PORT = 0;
        public const int BYTES_LENGTH = 128000;
        public const int MINIMUM_MESSAGE_LENGTH = 6;

        #endregion

        private string m_strIpAddress = LOCAL_IP;
        private int m_nPort = DEFAULT_COMMUNICATION_PORT;
        
        private IPEndPoint m_MyIPEndPoint = null;

        #region private static fields

        private static Mutex _mutex = new Mutex();
        private static Hashtable s_arrConfig = new Hashtable();
        private static string s_DefaultIp = string.Empty;

        #endregion

        public static SocketConfiguration GetInstance(int Port)
        {
            // The default host is read once and kept in a static field, so later changes to the
            // setting are not seen.
            if (s_DefaultIp == string.Empty)
            {
                AppSettings appSettings = AppSettings.GetInstance();
                string strDefaultIp = appSettings[AppSettings.eKey.DefaultRemoteHost];
                if (string.IsNullOrEmpty(strDefaultIp))
                {
                    s_DefaultIp = LOCAL_IP;
                }
                else
                {
                    s_DefaultIp = strDefaultIp;
                }
            }

            return GetInstance(s_DefaultIp, Port);
        }

        public static SocketConfiguration GetInstance(string IPString, int Port)
        {
            // The mutex serializes the check and the add, so two threads cannot both insert the
            // same key.
            _mutex.WaitOne();

            string strKey = IPString + "~" + Port.ToString();

            if (!s_arrConfig.ContainsKey(strKey))
            {
                s_arrConfig.Add(strKey, new SocketConfiguration(IPString, Port));
            }

            _mutex.ReleaseMutex();

            return (SocketConfiguration)s_arrConfig[strKey];
        }

        private SocketConfiguration(string IPString, int Port)
        {
            m_strIpAddress = IPString;
            m_nPort = Port;
        }

        public IPEndPoint GetIpEndPoint()
        {
            if (m_MyIPEndPoint == null)
            {
                // If IP address is invalid, replace it by host

                IPAddress tryParse = null;
                // Text that does not parse as an IP is treated as a host name. The first DNS
                // address is used unless it fails the dotted-quad pattern; in that case the first
                // matching address replaces it, and if none matches the first address is kept.
                if (!IPAddress.TryParse(m_strIpAddress, out tryParse))
                {
                    IPHostEntry myHost = Dns.GetHostEntry(m_strIpAddress);
                    tryParse = myHost.AddressList[0];

                    Regex regEx = new Regex(@"[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+");
                    if (!regEx.IsMatch(tryParse.ToString()))
                    {
                        // which ip address is IP v4?

                        foreach (IPAddress AdrList in myHost.AddressList)
                        {
                            if (regEx.IsMatch(AdrList.ToString()))
                            {
                                tryParse = AdrList;
                                break;
                            }
                        }
                    }
                }

                m_MyIPEndPoint = new IPEndPoint(tryParse, m_nPort);
            }

            return m_MyIPEndPoint;
        }
    }
}
