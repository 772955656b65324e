/*
 * An exception type that adds nothing to Exception; it carries a message and, optionally, the
 * exception that caused it.
 */
#region Using Directives

using System;

#endregion

namespace VelsaTix.Exceptions
{
    public class XTabException : Exception
    {
        public XTabException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passes the causing exception to the base class, which exposes it as InnerException.
        /// </summary>
        public XTabException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
