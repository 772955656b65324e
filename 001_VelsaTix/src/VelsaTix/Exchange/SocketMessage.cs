/*
 * Envelope for remote socket messages: a definition list with sender identity, date and command
 * text, plus a parameter list. Both are HashList instances written to and read from one XML
 * document. A new instance holds the host application name, machine IP and machine name, with an
 * empty date and message. FromXml loads both lists and returns to that default state when parsing
 * fails or a definition key is missing.
 */
using VelsaTix.Core;
using HashList = MelveZo.HashList;


namespace VelsaTix.Exchange
{
    public class SocketMessage : ISocketMessage
    {
        #region Constants

        /// <summary>
        /// Written as the root version attribute but not checked when reading.
        /// </summary>
        private const string CURRENT_VERSION = "1.0";
        private const string XML_ROOT = "sockMessage";
        private const string XML_DEFINITION = "definition";
        private const string XML_PARAMS = "params";
        private const string XML_PARAM = "param";
        private const string XML_PROPERTY = "prop";
        private const string XML_ATT_VERSION = "version";
        private const string XML_ATT_NAME = "name";
        private const string XML_ATT_VALUE = "value";

        private const string PROP_GUID = "AppGuid";
        private const string PROP_SERVER_NAME = "ServName";
        private const string PROP_IP_ADDRESS = "IpAdr";
        private const string PROP_MESSAGE_DATE = "DtMess";
        private const string PROP_MESSAGE = "Mess";

        #endregion

        #region Private Fields

        HashList m_Definition = null;
        HashList m_Params = null;

        #endregion

        public SocketMessage()
        {
            Init();
        }

        private void Init()
        {
            m_Definition = new HashList();
            // The PROP_GUID entry stores the host application's Name, which ApplicationGUID then
            // returns.
            m_Definition.Add(PROP_GUID, VelsaTixApi.HostApplication.Name);
            m_Definition.Add(PROP_IP_ADDRESS, MachineInfo.GetIPAddress());
            m_Definition.Add(PROP_SERVER_NAME, MachineInfo.GetName());
            m_Definition.Add(PROP_MESSAGE_DATE, string.Empty);
            m_Definition.Add(PROP_MESSAGE, string.Empty);

            m_Params = new HashList();
        }

        #region ISocketMessage Membres

        public string ApplicationGUID
        {
            get { return m_Definition[PROP_GUID].ToString(); }
            set { m_Definition[PROP_GUID] = value; }
        }

        public string ServerName
        {
            get { return m_Definition[PROP_SERVER_NAME].ToString(); }
            set { m_Definition[PROP_SERVER_NAME] = value; }
        }

        public string IPAddress
        {
            get { return m_Definition[PROP_IP_ADDRESS].ToString(); }
            set { m_Definition[PROP_IP_ADDRESS] = value; }
        }

        public double DateOfMessage
        {
            // A double set through the setter is returned directly. Any other value, such as the
            // empty string set by Init, is parsed as text, and a failed parse gives 0.
            get
            {
                object value = m_Definition[PROP_MESSAGE_DATE];
                if (value is double) return (double)value;
                double result;
                double.TryParse(value == null ? null : value.ToString(), out result);
                return result;
            }
            set { m_Definition[PROP_MESSAGE_DATE] = value; }
        }

        public string Message
        {
            get { return m_Definition[PROP_MESSAGE].ToString(); }
            set { m_Definition[PROP_MESSAGE] = value; }
        }

        public HashList Parameters
        {
            get { return m_Params; }
            set { m_Params = value; }
        }

        public string ToXml()
        {
            // The root element is built by concatenation, while each list writes its own element,
            // definition first and then params.
            string xml = "<" + XML_ROOT + " version=\"" + CURRENT_VERSION + "\">";
            xml += m_Definition.ToXml(XML_DEFINITION, XML_PROPERTY, XML_ATT_NAME, XML_ATT_VALUE);
            xml += m_Params.ToXml(XML_PARAMS, XML_PARAM, XML_ATT_NAME, XML_ATT_VALUE);
            xml += "</" + XML_ROOT + ">";
            return xml;
        }

        public bool FromXml(string Xml)
        {
            if (!InitFromXml(Xml))
            {
                Init();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both lists must load and all five definition keys must be present. A single missing key
        /// fails the whole load even when parsing succeeded.
        /// </summary>
        private bool InitFromXml(string Xml)
        {
            if (!m_Definition.FromXml(Xml, XML_DEFINITION, XML_PROPERTY, XML_ATT_NAME, XML_ATT_VALUE)) return false;

            if (!m_Params.FromXml(Xml, XML_PARAMS, XML_PARAM, XML_ATT_NAME, XML_ATT_VALUE)) return false;
            if (!m_Definition.ContainsKey(PROP_GUID)) return false;
            if (!m_Definition.ContainsKey(PROP_IP_ADDRESS)) return false;
            if (!m_Definition.ContainsKey(PROP_SERVER_NAME)) return false;
            if (!m_Definition.ContainsKey(PROP_MESSAGE_DATE)) return false;
            if (!m_Definition.ContainsKey(PROP_MESSAGE)) return false;

            return true;
        }

        /// <summary>
        /// Rejects a message with any empty text field or a date of 0. A freshly constructed
        /// message fails, since its date parses to 0 and its message is empty.
        /// </summary>
        public static bool IsValid(ISocketMessage Message)
        {
            if (Message.ApplicationGUID == string.Empty) return false;
            if (Message.ServerName == string.Empty) return false;
            if (Message.IPAddress == string.Empty) return false;
            if (Message.DateOfMessage == 0) return false;
            if (Message.Message == string.Empty) return false;
            
            return true;
        }

        #endregion
    }
}
