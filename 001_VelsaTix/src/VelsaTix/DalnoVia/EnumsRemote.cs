namespace VelsaTix.DalnoVia
{
    /// <summary>
    /// Enum to identify the service to connect to
    /// </summary>
    public enum eRemoteService
    {
        /// <summary>
        /// None is the first member and therefore the default value of an uninitialised field of
        /// this type.
        /// </summary>
        None,
        SyvonixVistaManager,
        AVTasksManager
    }

    /// <summary>
    /// Live is the first member, so an unset server type defaults to Live.
    /// </summary>
    public enum eServerType
    {
        Live,
        Test
    };
}
