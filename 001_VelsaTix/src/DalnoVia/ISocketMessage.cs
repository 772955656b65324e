using MelveZo;
using System.Xml;

namespace DalnoVia
{
    /// <summary>
    /// A message exchanged between services. ToXml and FromXml must round-trip every member listed
    /// here.
    /// </summary>
    public interface ISocketMessage
    {

    #region Members

        /// <summary>
        /// Unique identifier of the application
        /// </summary>
        /// <value>GUID</value>
        string ApplicationGUID
        {
            // Identifies the sending application and, together with ServerName and IPAddress, the
            // source host.
            get;
            set;
        }

        /// <summary>
        /// Name of the Machine
        /// </summary>
        /// <value>GUID</value>
        string ServerName
        {
            get;
            set;
        }


        /// <summary>
        /// IP Address of the host
        /// </summary>
        /// <value>192.168.0.100 ...</value>
        string IPAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Date of the message
        /// </summary>
        /// <value>01/01/2005</value>
        double DateOfMessage
        {
            // Stored as a double, the same as the other dates in this code, not as DateTime.
            get;
            set;
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <value>Something to say</value>
        string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Extra parameters for the messager
        /// </summary>
        /// <value>P1=SyvonixManager;P2=192.168.0.100 ...</value>
        HashList Parameters
        {
            // Extra key/value pairs that travel with the message, in the form P1=...;P2=....
            get;
            set;
        }

    #endregion

    #region Methods
        /// <summary>
        /// Gets the Xml corresponding to this object
        /// </summary>
        /// <returns></returns>
        string ToXml();

        /// <summary>
        /// Fill this object with the Xml.
        /// </summary>
        /// <param name="Xml">Xml must contain a ISocketMessage node</param>
        /// <returns>False if Xml doesn't contain a ISocketMessage node with its attributes</returns>
        bool FromXml(string Xml);

    #endregion
    }

}
