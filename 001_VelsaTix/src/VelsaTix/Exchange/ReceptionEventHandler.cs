namespace VelsaTix.Exchange
{
    using Core;
    using HashList = global::MelveZo.HashList;

    /// <summary>
    /// Event of reception of a string on AVSock
    /// </summary>
    /// <param name="s">Socket</param>
    /// <param name="Message">Message received</param>
    /// <param name="Parameters">Parameters received</param>
    public delegate void ReceptionEventHandler(SocketObject s, string Message, HashList Parameters);
}
