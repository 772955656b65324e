/*
 * Exception with a fixed message stating that the password cannot be blank.
 */
using System;


namespace VelsaTix.Exceptions
{
    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException()
            : base("Invalid password, the password could not blank.")
        {
        }
    }
}
