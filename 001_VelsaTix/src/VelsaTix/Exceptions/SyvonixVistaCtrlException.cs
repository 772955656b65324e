/*
 * Exception for an integer error code from SyvonixVistaCtrl. The code is only embedded in the
 * message text, optionally after a caller message and a period, and is not kept as a property.
 */
using System;

using VelsaTix.DataAccessLayer;


namespace VelsaTix.Exceptions
{
    public class SyvonixVistaCtrlException : Exception
    {
        public SyvonixVistaCtrlException(int errorCode)
            : base(string.Format("SyvonixVistaCtrl return the following error code: {0}", errorCode))
        {
        }

        public SyvonixVistaCtrlException(int errorCode, string message)
            : base(string.Format("{1}. SyvonixVistaCtrl return the following error code: {0}", errorCode, message))
        {
        }
    }
}
