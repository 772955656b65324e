namespace VelsaTix.Exchange
{
  /// <summary>
  /// Remote services that can be installed. None (0) means no service is installed.
  /// </summary>
  public enum eRemoteService
  {
    /// <summary>
    /// No installed service
    /// </summary>
    None = 0,

    /// <summary>
    /// Ave Manager
    /// </summary>
    SyvonixVistaManager = 1,

    /// <summary>
    /// Ave Task Manager
    /// </summary>
    AVTasksManager = 2
  }
}
