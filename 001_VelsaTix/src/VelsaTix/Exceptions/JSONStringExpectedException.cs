/*
 * Exception naming a key whose value must be a JSON string.
 */
using System;

namespace VelsaTix.Exceptions
{
    public class JSONStringExpectedException : Exception
    {
        public JSONStringExpectedException(string keyName):base(string.Format("The {0} in must be a JSON string", keyName))
        {
        }
    }
}
