#region

using System;

#endregion

namespace VelsaTix.Exchange
{
  /// <param name="sender">The sender.</param>
  /// <param name="s">The s.</param>
  public delegate void SocketDataArrival(object sender, SocketObject s);


  /// <param name="sender">The sender.</param>
  /// <param name="e">The <see cref="System.Exception"/> instance containing the event data.</param>
  public delegate void SocketErrorHandler(object sender, Exception e);
}
