namespace SyneTro
{
    /// <summary>
    /// Represents the common methods of a listener.
    /// </summary>
    /// <remarks>
    /// Generaly, a listener uses a XML file to collaborate with the monitor, to retrieves its state.
    /// <br/>
    /// A listener is always monitored by one and only one monitor.
    /// </remarks>
    public interface IProcessListener : IProcess
    {
        /// <summary>
        /// With auto start, the listener is started without an explicit Start call.
        /// </summary>
        bool IsAutoStart { get; set; }
        bool IsAttachedOnExisting { get; set; }
        bool Restart();
        /// <summary>
        /// Returns the listener state as XML for the monitor to read.
        /// </summary>
        string GetXmlState();
    }
}
