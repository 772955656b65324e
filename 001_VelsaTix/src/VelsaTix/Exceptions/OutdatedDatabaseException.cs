/*
 * Exception for an outdated database, with either a fixed message or one that appends the caller's
 * detail after a period.
 */
using System;

namespace VelsaTix.Exceptions
{
    public class OutdatedDatabaseException : Exception
    {
        public OutdatedDatabaseException() : base("The database seems outdated")
        {
            
        }
        public OutdatedDatabaseException(string message) : base(String.Format("The database seems outdated. {0}",message))
        {

        }
    }
}
