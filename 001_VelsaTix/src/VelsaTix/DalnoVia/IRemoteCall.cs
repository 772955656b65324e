/*
 * Sends a named command, with or without HashList parameters, either to an explicit IServer or
 * without one; Call overloads return nothing, while CallAndWaitResponse overloads return the
 * response string.
 */
using MelveZo;
using VelsaTix.MelveZo;

namespace VelsaTix.DalnoVia
{
    public interface IRemoteCall
    {
        void Call(string Command, HashList Parameters);
        void Call(IServer Server, string Command, HashList Parameters);
        void Call(string Command);
        void Call(IServer Server, string Command);
        string CallAndWaitResponse(string Command);
        string CallAndWaitResponse(string Command, HashList Parameters);
        string CallAndWaitResponse(IServer Server, string Command);
        string CallAndWaitResponse(IServer Server, string Command, HashList Parameters);
    }
}
