namespace DalnoVia
{
    /// <summary>
    /// Define the Remote services which requiring to requests from the clients
    /// </summary>
    public enum eRemoteService
    {
        /// <summary>
        /// None is 0 and means no target service. The other members follow implicitly at 1 and 2.
        /// </summary>
        None,
        /// <summary>
        /// SyvonixVistaManager : Called by Syvonix Admin for monitoring and by the SyvonixVistaServers for any requests which in tended to clients.
        /// </summary>
        SyvonixVistaManager,
        /// <summary>
        /// Tasks Manager Services
        /// </summary>
        AVTasksManager
    }
}
