namespace VelsaTix.Exchange
{
  using Core;
  using HashList = global::MelveZo.HashList;

  /// <summary>
  /// Sends a command, with optional parameters, to a server; overloads without a server use a
  /// default target. Call does not wait for a reply. CallAndWaitResponse blocks until the remote
  /// reply string comes back.
  /// </summary>
  public interface IRemoteCall
  {
    /// <summary>
    /// Remotes the call.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="parameters">The parameters.</param>
    void Call(string command, HashList parameters);

    /// <summary>
    /// Remotes the call.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="command">The command.</param>
    /// <param name="parameters">The parameters.</param>
    void Call(IServer server, string command, HashList parameters);

    /// <summary>
    /// Remotes the call.
    /// </summary>
    /// <param name="command">The command.</param>
    void Call(string command);

    /// <summary>
    /// Remotes the call.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="command">The command.</param>
    void Call(IServer server, string command);

    /// <summary>
    /// Remotes the call and waits response.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <returns></returns>
    string CallAndWaitResponse(string command);
    
    /// <summary>
    /// Remotes the call and waits the response.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    string CallAndWaitResponse(string command, HashList parameters);

    /// <summary>
    /// Remotes the call and waits the response.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="command">The command.</param>
    /// <returns></returns>
    string CallAndWaitResponse(IServer server, string command);

    /// <summary>
    /// Remotes the call and waits the response.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="command">The command.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    string CallAndWaitResponse(IServer server, string command, HashList parameters);
  }
}
