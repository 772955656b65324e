/*
 * Exception for an invalid XTab definition, with the caller's message passed unchanged.
 */
using System;


namespace VelsaTix.Exceptions
{
    public class InvalidXTabDefinitionException : Exception
    {
        public InvalidXTabDefinitionException(string message)
            : base(message)
        {
        }
    }
}
