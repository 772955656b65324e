using System;

namespace SyneTro
{
    /// <summary>
    /// Represents the method that will handle a message event of an ITask object.
    /// </summary>
    public delegate void TaskMessageEvent(ITask task, String message);
}
