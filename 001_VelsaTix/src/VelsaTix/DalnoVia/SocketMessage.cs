/*
 * Holds one socket message as two name/value lists and converts it to and from XML. The definition
 * list has five fixed properties. Init fills them with the application path, this machine's IP
 * address and name, and an empty date and message text. The parameter list starts empty. ToXml
 * writes both lists inside one root element. FromXml reads both lists back from the same string
 * and restores the defaults on any failure. IsValid checks a message's five properties from
 * outside.
 */
using System;
using MelveZo;
using VelsaTix.MelveZo;

namespace VelsaTix.DalnoVia
{
    /// <summary>
    /// Socket message
    /// </summary>
    public class SocketMessage : ISocketMessage
    {
        private const string CURRENT_VERSION = "1.0";

        #region XML BUILDING CONSTANTES
        private const string XML_ROOT = "sockMessage";

        private const string XML_DEFINITION = "definition";
        private const string XML_PARAMS = "params";
        private const string XML_PARAM = "param";

        private const string XML_PROPERTY = "prop";

        private const string XML_ATT_VERSION = "version";
        private const string XML_ATT_NAME = "name";
        private const string XML_ATT_VALUE = "value";
        #endregion

        #region XML NAME OF PROPERTIES
        private const string PROP_GUID = "AppGuid";
        private const string PROP_SERVER_NAME = "ServName";
        private const string PROP_IP_ADDRESS = "IpAdr";
        private const string PROP_MESSAGE_DATE = "DtMess";
        private const string PROP_MESSAGE = "Mess";
        #endregion XML NAME OF PROPERTIES

        /// <summary>
        /// The five fixed properties, keyed by the PROP_ constants; the accessors below read and
        /// write this list.
        /// </summary>
        private HashList m_Definition;
        /// <summary>
        /// Free-form name/value pairs, written under the params element.
        /// </summary>
        private HashList m_Params;

        public SocketMessage()
        { Init(); }
        /// <summary>
        /// Creates new list instances, so a list taken earlier from Parameters keeps pointing at
        /// the old one after a reset.
        /// </summary>
        private void Init()
        {
            m_Definition = new HashList();
            m_Definition.Add(PROP_GUID, AppContext.ApplicationPath);
            m_Definition.Add(PROP_IP_ADDRESS, MachineInfo.GetIPAddress());
            m_Definition.Add(PROP_SERVER_NAME, MachineInfo.GetName());
            // An empty string, not a number, so DateOfMessage reads 0 until a date is set.
            m_Definition.Add(PROP_MESSAGE_DATE, string.Empty);
            m_Definition.Add(PROP_MESSAGE, string.Empty);

            m_Params = new HashList();
        }

        public string ApplicationGUID { get { return m_Definition[PROP_GUID].ToString(); } set { m_Definition[PROP_GUID] = value; } }
        public string ServerName { get { return m_Definition[PROP_SERVER_NAME].ToString(); } set { m_Definition[PROP_SERVER_NAME] = value; } }
        public string IPAddress { get { return m_Definition[PROP_IP_ADDRESS].ToString(); } set { m_Definition[PROP_IP_ADDRESS] = value; } }
        /// <summary>
        /// Returns 0 when no date has been set or the stored text cannot be read as a number.
        /// </summary>
        public double DateOfMessage { get { object o = m_Definition[PROP_MESSAGE_DATE]; if (o is double) return (double)o; double d; return double.TryParse(Convert.ToString(o), out d) ? d : 0; } set { m_Definition[PROP_MESSAGE_DATE] = value; } }
        public string Message { get { return m_Definition[PROP_MESSAGE].ToString(); } set { m_Definition[PROP_MESSAGE] = value; } }
        public HashList Parameters { get { return m_Params; } set { m_Params = value; } }

        /// <summary>
        /// Convert the message to XML
        /// </summary>
        public string ToXml()
        {
            // The literal root name and version match XML_ROOT and CURRENT_VERSION.
            string sOut = "<sockMessage version=\"1.0\">";
            sOut += m_Definition.ToXml(XML_DEFINITION, XML_PROPERTY, XML_ATT_NAME, XML_ATT_VALUE);
            sOut += m_Params.ToXml(XML_PARAMS, XML_PARAM, XML_ATT_NAME, XML_ATT_VALUE);
            sOut += "</sockMessage>";
            return sOut;
        }
        /// <summary>
        /// Object from XML
        /// </summary>
        /// <param name="Xml">Xml</param>
        public bool FromXml(string Xml)
        {
            // A failed load can leave one list half filled, so Init restores both lists to their
            // defaults before false is returned.
            if (InitFromXml(Xml) == false)
            {
                Init();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Loads the definition list before the parameter list and stops at the first failure. The
        /// loaded definition must still hold all five keys, or the message is rejected.
        /// </summary>
        private bool InitFromXml(string Xml)
        {
            if (m_Definition.FromXml(Xml, XML_DEFINITION, XML_PROPERTY, XML_ATT_NAME, XML_ATT_VALUE) == false) return false;
            if (m_Params.FromXml(Xml, XML_PARAMS, XML_PARAM, XML_ATT_NAME, XML_ATT_VALUE) == false) return false;
            if (m_Definition.ContainsKey(PROP_GUID) == false) return false;
            if (m_Definition.ContainsKey(PROP_IP_ADDRESS) == false) return false;
            if (m_Definition.ContainsKey(PROP_SERVER_NAME) == false) return false;
            if (m_Definition.ContainsKey(PROP_MESSAGE_DATE) == false) return false;
            if (m_Definition.ContainsKey(PROP_MESSAGE) == false) return false;

            return true;
        }

        /// <summary>
        /// Message Validator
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
    }
}
