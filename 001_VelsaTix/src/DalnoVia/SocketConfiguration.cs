/*
 * Keeps one shared SocketConfiguration per host and port pair and turns it into an IPEndPoint on
 * first use. GetInstance(Port) takes its host from the DefaultRemoteHost application setting,
 * using the loopback address when that setting is empty, then passes it to
 * GetInstance(IPString,Port). GetIpEndPoint parses or DNS-resolves the host and stores the result.
 */
namespace DalnoVia
{
	using System.Collections;
	using System.Net.Sockets;
	using System.Net;
	using System.Threading;

	/// <summary>
	/// Socket configuration 
	/// </summary>
	public class SocketConfiguration
	{
		private const string LOCAL_IP = "127.0.0.1";
		private const int DEFAULT_COMMUNICATION_PORT = 0;
		public const int BYTES_LENGTH = 128000;
		public const int MINIMUM_MESSAGE_LENGTH = 6;

		#region attributes

		private int m_nPort;
		private string m_strIpAddress = LOCAL_IP;
		private IPEndPoint m_MyIPEndPoint;

		//static configurations
		private static Mutex _mutex = new Mutex();
		private static Hashtable s_arrConfig = new Hashtable();
		private static string s_DefaultIp = string.Empty;
		#endregion attributes

		#region Factory functions

		public static SocketConfiguration GetInstance(int Port)
		{
			// The setting is read on every call while s_DefaultIp is empty; a null setting leaves
			// it empty, so that call keys on an empty host.
			if(s_DefaultIp == string.Empty)
			{
				MelveZo.AppSettings oSettings = MelveZo.AppSettings.GetInstance();
				string Host = oSettings[MelveZo.AppSettings.eKey.DefaultRemoteHost];
				if(Host == string.Empty)
				{
					s_DefaultIp = LOCAL_IP;
				}
				else if(Host != null)
				{
					s_DefaultIp = Host;
				}
			}
			return GetInstance(s_DefaultIp,Port);
		}

		public static SocketConfiguration GetInstance(string IPString,int Port)
		{
			_mutex.WaitOne();
			string Key = IPString + "~" + Port.ToString();
			if(s_arrConfig.ContainsKey(Key) == false)
			{
				s_arrConfig.Add(Key,new SocketConfiguration(IPString,Port));
			}
			_mutex.ReleaseMutex();
			
			SocketConfiguration oSocketConfig = (SocketConfiguration)s_arrConfig[Key];
			return (oSocketConfig);
		}
		#endregion Factory functions

		#region Constructor
		private SocketConfiguration(string IPString,int Port)
		{
			this.m_strIpAddress = IPString;
			this.m_nPort = Port;
		}
		#endregion Constructor
		/// <summary>
		/// Gets the IP end point.
		/// </summary>
		public IPEndPoint GetIpEndPoint()
		{
			if(m_MyIPEndPoint == null)
			{
				IPAddress MyIPAddress = null;
				if(!IPAddress.TryParse(m_strIpAddress,out MyIPAddress))
				{
					IPHostEntry MyIPHostEntry = Dns.GetHostEntry(m_strIpAddress);
					MyIPAddress = MyIPHostEntry.AddressList[0];

					// The pattern matches a dotted four-number address, so an IPv6 first entry is
					// swapped for the first IPv4 entry found, if the list has one.
					System.Text.RegularExpressions.Regex oregionIP = new System.Text.RegularExpressions.Regex("[0-9]+\\.[0-9]+\\.[0-9]+\\.[0-9]+");
					if(oregionIP.IsMatch(MyIPAddress.ToString()) == false)
					{
						foreach(IPAddress oAddress in MyIPHostEntry.AddressList)
						{
							if(oregionIP.IsMatch(oAddress.ToString()))
							{
								MyIPAddress = oAddress;
								break;
							}
						}
					}
				}

				// Built only on the first call, so DNS is resolved once per instance and later
				// calls reuse this endpoint.
				m_MyIPEndPoint = new IPEndPoint(MyIPAddress,m_nPort);
			}
			return m_MyIPEndPoint;
		}
	}
}
