namespace VelsaTix.Exchange
{
  using System;
  using Core;
  using HashList = global::MelveZo.HashList;

  /// <summary>
  /// Template interface to describe a message received on a socket.
  /// </summary>
  public interface ISocketMessage
  {
    /// <summary>
    /// Gets or sets the application GUID.
    /// </summary>
    /// <value>The application GUID.</value>
    string ApplicationGUID { get; set; }

    /// <summary>
    /// Gets or sets the name of the server.
    /// </summary>
    /// <value>The name of the server.</value>
    string ServerName { get; set; }

    /// <summary>
    /// Gets or sets the target (format: IPv6*:Port)
    /// </summary>
    /// <value>The target.</value>
    string IPAddress { get; set; }

    /// <summary>
    /// Gets or sets the date of message.
    /// </summary>
    /// <value>The date of message.</value>
    double DateOfMessage { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>The message.</value>
    string Message { get; set; }

    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    /// <value>The parameters.</value>
    HashList Parameters { get; set; }

    /// <summary>
    /// Gets Xml string for this instance message. Useful to send a packet. Message is serialized using UTF8.
    /// </summary>
    /// <returns></returns>
    String ToXml();

    /// <summary>
    /// Loads a message from specified Xml string. Message is deserialized using UTF8.
    /// </summary>
    /// <param name="Xml">The XML.</param>
    /// <returns></returns>
    bool FromXml(String Xml);
  }
}
