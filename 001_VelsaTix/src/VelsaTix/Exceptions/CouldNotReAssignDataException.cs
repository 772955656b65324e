/*
 * Exception for failed data re-assignment. One constructor appends a plain message; the other
 * appends an inner exception's message on a new line and keeps that exception as InnerException.
 */
using System;

namespace VelsaTix.Exceptions
{
    public class CouldNotReassignDataException : Exception
    {
        public CouldNotReassignDataException(string message) : base(string.Format("Could not re-assign data. {0}", message))
        {
        }

        public CouldNotReassignDataException(Exception innerException) : base(
            string.Format("Could not re-assign data.\r\n{0}", innerException.Message), innerException)
        {
        }
    }
}
