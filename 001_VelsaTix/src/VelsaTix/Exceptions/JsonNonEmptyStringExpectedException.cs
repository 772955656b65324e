/*
 * Exception naming a key whose value must be a non-empty JSON string.
 */
using System;

namespace VelsaTix.Exceptions
{
    public class JSONNonEmptyStringExpectedException : Exception
    {
        public JSONNonEmptyStringExpectedException(string keyName):base(string.Format("The {0} in must be a non-empty JSON string", keyName))
        {
        }
    }
}
