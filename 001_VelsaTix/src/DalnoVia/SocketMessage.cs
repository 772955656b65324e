using System;
using MelveZo;
using System.Xml;

namespace DalnoVia
{
	/// <summary>
	/// Use to represent a Socket message
	/// </summary>
	public class SocketMessage : ISocketMessage
	{
		#region Constants

		//---XML values
		private const string CURRENT_VERSION		= "1.0";
		private const string XML_ROOT				= "sockMessage";
		private const string XML_DEFINITION			= "definition";
		private const string XML_PARAMS				= "params";
		private const string XML_PARAM				= "param";
		private const string XML_PROPERTY			= "prop";
		private const string XML_ATT_VERSION		= "version";
		private const string XML_ATT_NAME			= "name";
		private const string XML_ATT_VALUE			= "value";
		//---Internals properties
		private const string PROP_GUID				= "AppGuid";
		private const string PROP_SERVER_NAME		= "ServName";
		private const string PROP_IP_ADDRESS		= "IpAdr";
		private const string PROP_MESSAGE_DATE		= "DtMess";
		private const string PROP_MESSAGE			= "Mess";

		#endregion

		#region Variables

		private HashList		m_Definition = null;
		private HashList		m_Params = null;

		#endregion
		
		#region Constructor

		/// <summary>
		/// Create a new message.
		/// </summary>
		public SocketMessage()
		{
			Init();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Rebuilds both lists from scratch. FromXml relies on this to drop anything a failed parse
		/// left half-loaded.
		/// </summary>
		private void Init()
		{
			m_Definition = new HashList();

			// The five definition keys added here are the ones InitFromXml later requires, so a
			// key added or renamed here must be added or renamed there too.
			m_Definition.Add(PROP_GUID			, MelveZo.AppContext.ApplicationPath);
			m_Definition.Add(PROP_IP_ADDRESS	, MachineInfo.GetIPAddress());
			m_Definition.Add(PROP_SERVER_NAME	, MachineInfo.GetName());
			// Date and message start empty, so a new message fails IsValid until both are set.
			m_Definition.Add(PROP_MESSAGE_DATE	, string.Empty);
			m_Definition.Add(PROP_MESSAGE		, string.Empty);
			m_Params = new HashList();
		}

		#endregion
		#region ISocketMessage Members

		/// <summary>
		/// Get or set the Application Guid
		/// </summary>
		public string ApplicationGUID
		{
			get
			{ 
				return m_Definition[PROP_GUID].ToString();
			}
			set
			{
				m_Definition[PROP_GUID] = value;
			}
		}
		
		/// <summary>
		/// Get or set the Server name
		/// </summary>
		public string ServerName
		{
			get
			{
				return m_Definition[PROP_SERVER_NAME].ToString();
			}
			set
			{
				m_Definition[PROP_SERVER_NAME] = value;
			}
		}
		
		/// <summary>
		/// Get or set the IP Address of server
		/// </summary>
		public string IPAddress
		{
			get
			{
				return m_Definition[PROP_IP_ADDRESS].ToString();
			}
			set
			{
				m_Definition[PROP_IP_ADDRESS] = value;
			}
		}
		
		/// <summary>
		/// Get or set the date of sending
		/// </summary>
		public double DateOfMessage
		{
			get
			{
				object objDate = m_Definition[PROP_MESSAGE_DATE];
				if (objDate is double)
					return (double)objDate;
				double dblDate;
				return double.TryParse(Convert.ToString(objDate), out dblDate) ? dblDate : 0;
			}
			set
			{
				m_Definition[PROP_MESSAGE_DATE] = value;
			}
		}
		
		/// <summary>
		/// Get or set the message
		/// </summary>
		public string Message
		{
			get
			{
				return m_Definition[PROP_MESSAGE].ToString();
			}
			set
			{
				m_Definition[PROP_MESSAGE] = value;
			}
		}
		
		/// <summary>
		/// Get or set a list of parameters
		/// </summary>
		public HashList Parameters
		{
			get
			{
				return m_Params;
			}
			set
			{
				m_Params = value;
			}
		}

		/// <summary>
		/// Get the message to Xml
		/// </summary>
		/// <returns></returns>
		public string	ToXml()
		{
			// The version attribute is written only here; FromXml below never reads it, so any
			// version is accepted on input.
			string strSockMessage = "<" + XML_ROOT + " "+XML_ATT_VERSION+"=\"" + CURRENT_VERSION + "\">";
			
			//---Add the definition informations
			strSockMessage += m_Definition.ToXml(XML_DEFINITION, XML_PROPERTY, XML_ATT_NAME, XML_ATT_VALUE);

			//---Add the parmters informations
			strSockMessage += m_Params.ToXml(XML_PARAMS, XML_PARAM, XML_ATT_NAME, XML_ATT_VALUE);
			strSockMessage += "</"+XML_ROOT+">";

			return strSockMessage;
		}

		/// <summary>
		/// Initialize the message from Xml
		/// </summary>
		/// <param name="Xml"></param>
		/// <returns></returns>
		public bool FromXml(string Xml)
		{
			// On any parse failure the message goes back to a fresh local state rather than
			// keeping part of the incoming data.
			if (!InitFromXml(Xml))
			{
				Init();
				return false;
			}
			return true;
		}

		#endregion

		#region Private methods

		private bool InitFromXml(string Xml)
		{

			// Definition is read before params, and either failure stops the parse before the key
			// checks run.
			if (!m_Definition.FromXml(Xml, XML_DEFINITION, XML_PROPERTY, XML_ATT_NAME, XML_ATT_VALUE))
				return false;

			if (!m_Params.FromXml(Xml, XML_PARAMS, XML_PARAM, XML_ATT_NAME, XML_ATT_VALUE))
				return false;


			// All five definition keys must be present for the message to be accepted, even if
			// their values are empty.
			if(!m_Definition.ContainsKey(PROP_GUID))
				return false;

			if(!m_Definition.ContainsKey(PROP_IP_ADDRESS))
				return false;

			if(!m_Definition.ContainsKey(PROP_SERVER_NAME))
				return false;

			if(!m_Definition.ContainsKey(PROP_MESSAGE_DATE))
				return false;

			if(!m_Definition.ContainsKey(PROP_MESSAGE))
				return false;

			return true;
		}
		
		/// <summary>
		/// Return true if the Interface is valid.
		/// If the Interface isn't valid you should not try to send this message
		/// </summary>
		/// <param name="Message"></param>
		/// <returns></returns>
		public static bool IsValid(ISocketMessage Message)
		{
			//---Test if the message is correct
			if (Message.ApplicationGUID == string.Empty)
				return false;

			if (Message.ServerName == string.Empty)
				return false;

			if (Message.IPAddress == string.Empty)
				return false;

			// A date of zero counts as "not set", so a message must carry a non-zero date to be
			// sent.
			if (Message.DateOfMessage == 0)
				return false;

			if (Message.Message == string.Empty)
				return false;

			return true;
		}
		#endregion
		
	}

}
