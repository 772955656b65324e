/*
 * Exception for an invalid raw data definition, where the caller supplies the whole message.
 */
using System;


namespace VelsaTix.Exceptions
{
    public class InvalidRawDataDefinitionException : Exception
    {
        public InvalidRawDataDefinitionException(string message)
            : base(message)
        {
        }
    }
}
