/*
 * Exception for malformed JSON with three message forms: fixed text, text plus detail, or detail
 * followed by the last error index and a code snippet on separate lines. In the third form the
 * detail follows the period with no space.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class InvalidJSONFormatException : Exception
    {
        public InvalidJSONFormatException() : base("Invalid JSON format")
        {
            
        }
        public InvalidJSONFormatException(string message):base(string.Format("Invalid JSON format. {0}",
                                                                           message))
        {
        }

        public InvalidJSONFormatException(string message, int lastErrorIndex, string lastErrorSnippet) : base(
            string.Format("Invalid JSON format.{0}\r\nLast index: {1}\r\nCode:\r\n{2}.", message,
                          lastErrorIndex, lastErrorSnippet))
        {
        }
    }
}
