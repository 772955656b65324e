/*
 * Exception for a failed password set, carrying the caller's message unchanged.
 */
using System;


namespace VelsaTix.Exceptions
{
    public class CouldNotSetPasswordException : Exception
    {
        public CouldNotSetPasswordException(string message)
            : base(message)
        {
        }
    }
}
