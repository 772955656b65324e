using System;
using MelveZo;

namespace DalnoVia
{
    // Current usage :
    // Show updated surveys in an online survey list

    /// <summary>
    /// Object used to make remote calls without waiting the response.
    /// </summary>
    public interface IRemoteCall
    {
        /// <summary>
        /// Calls an opened  Syvonix Vista Server or Manager services in async mode without waiting the server's response.
        /// </summary>
        /// <param name="Command">Command's name</param>
        /// <param name="Parameters">Command's parameters</param>
        void Call(string Command, HashList Parameters);

        /// <summary>
        /// Calls an opened  Syvonix Vista Server or Manager services in async mode without waiting the server's response.
        /// </summary>
        /// <param name="Server">Server object</param>
        /// <param name="Command">Command's name</param>
        /// <param name="Parameters">Command's parameters</param>
        void Call(IServer Server, string Command, HashList Parameters);

        /// <summary>
        /// Calls an opened  Syvonix Vista Server or Manager services in async mode without waiting the server's response.
        /// </summary>
        /// <param name="Command">Command's name</param>
        void Call(string Command);

        /// <summary>
        /// Calls an opened  Syvonix Vista Server or Manager services in async mode without waiting the server's response.
        /// </summary>
        /// <param name="Server">Server object</param>
        /// <param name="Command">Command's name</param>
        void Call(IServer Server, string Command);
        
        /// <summary>
        /// Call an opened Syvonix Vista Server or Manager services and wait the response
        /// </summary>
        /// <param name="Command">Command's name</param>
        /// <returns>Response of the service called</returns>
        string CallAndWaitResponse(string Command);

        /// <summary>
        /// Call an opened Syvonix Vista Server or Manager services and wait the response
        /// </summary>
        /// <param name="Command">Command's name</param>
        /// <param name="Parameters">Command's parameters</param>
        /// <returns>Response of the service called</returns>
        string CallAndWaitResponse(string Command, HashList Parameters);
        
        /// <summary>
        /// Call an opened Syvonix Vista Server or Manager services and wait the response
        /// </summary>
        /// <param name="Server">Server object</param>
        /// <param name="Command">Command's name</param>
        /// <returns>Response of the service called</returns>
        string CallAndWaitResponse(IServer Server, string Command);

        /// <summary>
        /// Call an opened Syvonix Vista Server or Manager services and wait the response
        /// </summary>
        /// <param name="Server">Server object</param>
        /// <param name="Command">Command's name</param>
        /// <param name="Parameters">Command's parameters</param>
        /// <returns>Response of the service called</returns>
        string CallAndWaitResponse(IServer Server, string Command, HashList Parameters);
    }
}
