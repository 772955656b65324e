namespace VelsaTix.Core
{
    /// <summary>
    /// Delegation method for dealing with an log object.
    /// </summary>
    public delegate void LogEventHandler(object sender, LogEventArgs args);
}
