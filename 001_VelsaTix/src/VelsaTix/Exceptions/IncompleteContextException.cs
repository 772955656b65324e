/*
 * Exception that puts the caller's message first, followed by ". Incomplete context".
 */
using System;

namespace VelsaTix.Exceptions
{
    public class IncompleteContextException : Exception
    {
        public IncompleteContextException(string message) : base(string.Format("{0}. Incomplete context", message))
        {
        }
    }
}
