namespace VelsaTix.Exchange
{
  /// <summary>
  /// Raises OnReceipt for each message received between Start and Stop. Attach the handler before
  /// calling Start so no message is missed.
  /// </summary>
  public interface IRemoteListener
  {
    /// <summary>
    /// Occurs when a message is received.
    /// </summary>
    event ReceptionEventHandler OnReceipt;

    /// <summary>
    /// Starts listening.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops listening.
    /// </summary>
    void Stop();
  }
}
