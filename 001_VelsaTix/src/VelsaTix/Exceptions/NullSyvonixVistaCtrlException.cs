using System;

namespace VelsaTix.Exceptions
{
    /// <summary>
    /// Has no parameters; the message always refers to SyvonixVistaCtrl initialisation.
    /// </summary>
    public class NullSyvonixVistaCtrlException : Exception
    {
        public NullSyvonixVistaCtrlException() : base("Could not initialize SyvonixVistaCtrl")
        {
            
        }
    }
}
