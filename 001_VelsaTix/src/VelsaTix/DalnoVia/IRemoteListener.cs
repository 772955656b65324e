/*
 * A listener that is started and stopped, and raises OnReceipt with the socket, the message text
 * and its parameters.
 */
using MelveZo;

namespace VelsaTix.DalnoVia
{
    public delegate void ReceptionEventHandler(SocketObject s, string Message, HashList Parameters);

    public interface IRemoteListener
    {
        event ReceptionEventHandler OnReceipt;
        void Start();
        void Stop();
    }
}
