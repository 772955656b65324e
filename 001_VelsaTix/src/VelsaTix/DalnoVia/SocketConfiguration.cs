using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;

using MelveZo;
using VelsaTix.MelveZo;

namespace VelsaTix.DalnoVia
{
	/// <summary>
	/// One instance is cached for each host and port pair for the life of the process. The address
	/// is resolved on the first GetIpEndPoint call.
	/// </summary>
	public class SocketConfiguration
	{
		//======================================================================
		#region static members
		//======================================================================
		private const string LOCAL_IP = "127.0.0.1";
		private const int DEFAULT_COMMUNICATION_PORT = 0;
		private static Mutex _mutex = new Mutex();

		//======================================================================
		/// <summary>
		/// byte length of the message buffer
		/// </summary>
		//======================================================================
		public const int BYTES_LENGTH = 128000;
		public const int MINIMUM_MESSAGE_LENGTH = 6;

		/// <summary>
		/// keep track of all the SocketConfiguration instantiated
		/// </summary>
		private static Hashtable s_arrConfig= new Hashtable();

		private static string s_DefaultIp = string.Empty;	// the name of host passed in the .config file

		//======================================================================
		/// <summary>
		/// A configuration class managing the communication connection
		/// </summary>
		/// <param name="Port">the port of the communication</param>
		/// <returns></returns>
		//======================================================================
		public static SocketConfiguration GetInstance(int Port)
		{
			// The default host is read from settings once and then cached, so later changes to the
			// setting are not seen. An empty DefaultRemoteHost falls back to 127.0.0.1.
			if (s_DefaultIp == string.Empty)
			{
				AppSettings appSetting = AppSettings.GetInstance();
				string hostName = appSetting[AppSettings.eKey.DefaultRemoteHost];

				if (hostName == string.Empty)
				{
					s_DefaultIp = LOCAL_IP;
				}
				else
				{
					s_DefaultIp = hostName;
				}
			}
			return GetInstance(s_DefaultIp, Port);
		}

		//======================================================================
		/// <summary>
		/// A configuration class managing the communication connection
		/// </summary>
		/// <param name="IPString">The IP or the host name</param>
		/// <param name="Port">the port of the communication</param>
		/// <returns></returns>
		//======================================================================
		public static SocketConfiguration GetInstance(string IPString, int Port)
		{
			// Holds the mutex around the check and add, so two threads cannot both add the same
			// key. Hashtable.Add would throw in that case.
			_mutex.WaitOne();
			string hashKey = IPString + "~" + Port;
			if (s_arrConfig.ContainsKey(hashKey)==false)
			{
				s_arrConfig.Add(hashKey, new SocketConfiguration(IPString, Port));
			}
			_mutex.ReleaseMutex();
			return (SocketConfiguration)s_arrConfig[hashKey];
		}

		#endregion static members

		//======================================================================
		#region instance members
		//======================================================================
		private string m_strIpAddress = LOCAL_IP;
		private int m_nPort;
		private IPEndPoint m_MyIPEndPoint;


		//======================================================================
		/// <summary>
		/// A configuration class managing the communication connection
		/// </summary>
		/// <param name="IPString">The IP or the host name</param>
		/// <param name="Port">the port of the communication</param>
		//======================================================================
		private SocketConfiguration(string IPString, int Port)
		{
			m_strIpAddress = IPString;
			m_nPort = Port;
		}

		//======================================================================
		/// <summary>
		/// create an ip
		/// </summary>
		/// <returns></returns>
		//======================================================================
		public IPEndPoint GetIpEndPoint()
		{
			// The endpoint is built once and cached, and the DNS result is never looked up again.
			if (m_MyIPEndPoint == null)
			{
				IPAddress IP = null;

				//------------------------------------------------------
				// not an ip, so is that a hostname ?
				//------------------------------------------------------
				if (!IPAddress.TryParse(m_strIpAddress, out IP))
				{
					//------------------------------------------------------
					// Get the right ip
					//------------------------------------------------------
					IPHostEntry lstIP = Dns.GetHostEntry(m_strIpAddress);
					// Starts with the first resolved address. If that is not a dotted four-number
					// address, the first address that is one is used instead. If none is, the
					// first address stays.
					IP = lstIP.AddressList[0];

					Regex IpPattern = new Regex("[0-9]+\\.[0-9]+\\.[0-9]+\\.[0-9]+"); 
					if (!IpPattern.IsMatch(IP.ToString()))
					{
						foreach (IPAddress ipAddr in lstIP.AddressList)
						{
							if (IpPattern.IsMatch(ipAddr.ToString()))
							{
								IP = ipAddr;
								break;
							}
						}
					}
				}

				m_MyIPEndPoint = new IPEndPoint(IP, m_nPort);
			}
			return m_MyIPEndPoint;
		}

		#endregion instance members
	}
}
