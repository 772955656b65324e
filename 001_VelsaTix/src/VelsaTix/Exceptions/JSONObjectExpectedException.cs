/*
 * Exception naming a key whose value must be a JSON object.
 */
using System;

namespace VelsaTix.Exceptions
{
    public class JSONObjectExpectedException : Exception
    {

        public JSONObjectExpectedException(string keyName) : base(string.Format("The {0} in must be a JSON object", keyName))
        {
        }
    }
}
