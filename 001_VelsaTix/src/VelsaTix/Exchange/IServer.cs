namespace VelsaTix.Exchange
{
  using System;
  using System.Net;
  using Core;
  using DataAccessLayer;

  /// <summary>
  /// Server record. ServerReferenceId 0 means no mirroring; otherwise the server defers survey
  /// deletion to its reference server. GetMirroringServers returns an empty list when this server
  /// is not a reference. LastModification and LastUpgrade are stored as doubles, not as DateTime.
  /// SyvonixVistaServer, SyvonixVistaManager and AvTasksManager each hold a port, a loading mode
  /// and a timeout. DisableSurveyBrowsing switches survey browsing off.
  /// </summary>
  public interface IServer : IDbObject, IExceptionnable, IMd5
  {
    /// <summary>
    /// Gets the GUID (attribution key).
    /// </summary>
    /// <value>The GUID.</value>
    string GUID { get; }

    /// <summary>
    /// Gets or sets the server type (live or test).
    /// </summary>
    /// <value>The server type.</value>
    eServerType Type { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    string Description { get; set; }

    /// <summary>
    /// Gets or sets the target [ip address:port] AVSock
    /// </summary>
    /// <value>The target IP addess:port.</value>
    string IPAddress { get; set; }

    /// <summary>
    /// Gets or sets the URL.
    /// </summary>
    /// <value>The URL.</value>
    string Url { get; set; }

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>The version.</value>
    string Version { get; }

    /// <summary>
    /// Gets or sets the id to the reference server. If null (0) then no mirroring, otherwise manage sharing for surveys, 
    /// on deletion of a survey on the server, the sharing engine asks to the reference server to do the job.
    /// </summary>
    /// <value>The server reference id.</value>
    int ServerReferenceId { get; set; }

    /// <summary>
    /// Gets the ave socket host.
    /// </summary>
    /// <value>The ave socket host.</value>
    IServerComponent SyvonixVistaServer { get; set; }

    /// <summary>
    /// Gets the Ave Manager 
    /// </summary>
    /// <value>The ave manager.</value>
    IServerComponent SyvonixVistaManager { get; set; }

    /// <summary>
    /// Gets the Ave Task Manager.
    /// </summary>
    /// <value>The ave task manager.</value>
    IServerComponent AvTasksManager { get; set; }

    /// <summary>
    /// Gets or sets the ave website mode.
    /// </summary>
    /// <value>The ave web site mode.</value>
    eSyvonixVistaWebSiteMode SyvonixVistaWebSiteMode { get; set; }

    /// <summary>
    /// Gets the last modification datetime of the Server.
    /// </summary>
    /// <value>The last modification.</value>
    double LastModification { get; }

    /// <summary>
    /// Gets the last upgrade datetime of the Server.
    /// </summary>
    /// <value>The last upgrade.</value>
    double LastUpgrade { get; }

    /// <summary>
    /// Gets the list of mirrioring servers for this one. If not item, then the server is not the reference server.
    /// </summary>
    /// <returns></returns>
    IServerCollection GetMirroringServers();

    /// <summary>
    /// Gets the total of surveys linked to all the mirrorings.
    /// </summary>
    /// <returns></returns>
    int GetSurveysCount();

    /// <summary>
    /// Gets or sets a value indicating whether to disable survey browsing (in case of bug)
    /// </summary>
    bool DisableSurveyBrowsing { get; set; }
  }

  /// <summary>
  /// Timeout is in milliseconds, 10000 by default. The memory figures are read from the running
  /// component.
  /// </summary>
  public interface IServerComponent
  {
    /// <summary>
    /// Gets/Sets the port
    /// </summary>
    int Port { get; set; }

    /// <summary>
    /// Gets or sets the component loading mode.
    /// </summary>
    /// <value>The component loading mode.</value>
    eComponentLoadingMode LoadingMode { get; set; }

    /// <summary>
    /// Gets or sets the timeout (10000ms by default)
    /// </summary>
    int Timeout { get; set; }

    /// <summary>
    /// Gets the memory usage.
    /// </summary>
    /// <returns></returns>

    long GetMemoryUsage();

    /// <summary>
    /// Gets the peak memory usage.
    /// </summary>
    /// <returns></returns>
    long GetPeakMemoryUsage();
  }
}
