/*
 * Declares delegates for socket data arrival, which carries a SocketObject, and for socket errors,
 * which carry an Exception.
 */
using System;
using System.Net.Sockets;

using VelsaTix.MelveZo;
using MelveZo;

namespace VelsaTix.DalnoVia
{
	public delegate void SocketDataArrival(object sender, SocketObject s);
	public delegate void SocketErrorHandler(object sender, Exception e);
}
