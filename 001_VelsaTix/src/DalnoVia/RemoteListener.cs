using System.Linq;
using MelveZo;

namespace DalnoVia
{
    /// <summary>
    /// SyvonixVista ReceptionEventHandler
    /// </summary>
    /// <param name="s"></param>
    /// <param name="Message"></param>
    /// <param name="Parameters"></param>
    public delegate void ReceptionEventHandler(SocketObject s, string Message, HashList Parameters);

    /// <summary>
    /// An SyvonixVista service from the same network sent a message to this service
    /// </summary>
    public interface IRemoteListener
    {
        /// <summary>
        /// Displatch on the specified delegate the Socket message
        /// </summary>
        event ReceptionEventHandler OnReceipt;

        /// <summary>
        /// Start the service which is listening the network to receive message from
        /// other SyvonixVista services
        /// </summary>
        /// <returns>false when the socket could not be opened (see LastException)</returns>
        bool Start();

        /// <summary>
        /// Stop the service
        /// </summary>
        void Stop();

        /// <summary>
        /// Why the last Start failed
        /// </summary>
        System.Exception LastException
        {
            get;
        }
    }
}
