/*
 * Exception for SyvonixScript errors that puts a "SyvonixScript error" line before every message.
 * It can wrap another exception, take free text, or take a numeric code with a start offset and
 * length. A code is first turned into text through a static lookup table, then chained to the text
 * constructor. Every constructor sets Script to an empty string, and only private setters exist.
 */
using System;
using System.Collections;

using VelsaTix.Core;


namespace VelsaTix.Exceptions
{
    public class SyvonixScriptCompilerException : Exception, ISyvonixScriptCompilerException
    {
        /// <summary>
        /// Maps error codes to message text. The keys are boxed ints, so the int code given to the
        /// code constructor matches them by value.
        /// </summary>
        private static readonly Hashtable ErrorMessages = new Hashtable
        {
            { 0, "Script is empty" },
            { 1, "Invalid numeric expression" },
            { 2, "Unexpected character" },
            { 3, "Missing parameter" },
            { 4, "Unknown question" },
            { 5, "Cannot use chapter" },
            { 6, "Missing date marker" },
            { 7, "Invalid date" },
            { 8, "Missing time marker" },
            { 9, "Invalid time" },
            { 10, "Missing string marker" },
            { 11, "Missing set marker" },
            { 12, "Invalid set" },
            { 13, "Unexpected character" },
            { 101, "Syntax error: Operator" },
            { 102, "Unexpected parenthesis" },
            { 103, "Closing parenthesis missing" },
            { 104, "Invalid expression" },
            { 105, "Ambiguous syntax" },
            { 106, "Syntax error: Value" },
            { 107, "Unexpected bracket" },
            { 108, "Missing closed bracket" },
            { 109, "Value expected" },
            { 110, "Number expected" },
            { 111, "String expected" },
            { 112, "Date expected" },
            { 113, "Cannot add" },
            { 114, "Cannot subtract" },
            { 115, "Cannot intersect" },
            { 116, "Cannot multiply" },
            { 117, "Cannot divide" },
            { 118, "Cannot apply modulo" },
            { 119, "Cannot compare" },
            { 120, "Cannot apply logic" },
            { 121, "Index is not a number" },
            { 122, "Index applies to sets" },
            { 123, "More than 1 value" },
            { 124, "Parameters missing" },
            { 125, "Parameters are not of the same type" },
            { 126, "Question type not allowed" },
            { 127, "Unknown response" },
            { 1001, "Calculated response not allowed" },
            { 1002, "Invalid response" },
            { 1003, "Questions not supported" }
        };

        public SyvonixScriptCompilerException(Exception innerException)
            : base(string.Format("SyvonixScript error\r\n{0}", innerException.Message), innerException)
        {
            Script = string.Empty;
        }

        public SyvonixScriptCompilerException(string message)
            : base(string.Format("SyvonixScript error\r\n{0}", message))
        {
            Script = string.Empty;
        }

        /// <summary>
        /// A code missing from the table yields "Error code: N". For example, code 500 produces
        /// "SyvonixScript error", a line break, then "Error code: 500".
        /// </summary>
        public SyvonixScriptCompilerException(int code, int start, int length)
            : this(ErrorMessages.ContainsKey(code) ? ErrorMessages[code].ToString() : string.Format("Error code: {0}", code))
        {
            Script = string.Empty;
            // Start and Length are stored as passed, without range checks. Only this constructor
            // sets them and ErrorCode, so the other constructors and the subclasses leave all
            // three at zero.
            Start = start;
            Length = length;
            ErrorCode = code;
        }

        public int ErrorCode { get; private set; }

        public int Start { get; private set; }

        public int Length { get; private set; }

        public string Script { get; private set; }
    }
}
