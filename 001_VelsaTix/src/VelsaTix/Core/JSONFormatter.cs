/*
 * Converts JSON text between an indented, multi-line layout and a compact one by scanning the
 * input one character at a time. Each public static call creates a fresh internal formatter, so
 * its quote flags, previous-character memory and nesting stack start empty every time and never
 * carry into another call. While scanning, the formatter tracks whether it is inside a single- or
 * double-quoted string, and leaves braces, brackets, colons, commas and whitespace in strings
 * untouched. Outside strings, Beautify adds line breaks, indentation and spaced colons, while
 * Uglify removes whitespace.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelsaTix.Core
{
    public sealed class JSONFormatter
    {
        public static string Beautify(string input) { return new JSONInternalFormatter().BeautifyJSON(input); }
        public static string Uglify(string input) { return new JSONInternalFormatter().UglifyJSON(input); }

        private class JSONInternalFormatter
        {
            /// <summary>
            /// Holds the last character scanned, so a quote can be checked for a preceding
            /// backslash.
            /// </summary>
            private char _prevChar = '\0';
            private bool _inDoubleString;
            private bool _inSingleString;
            /// <summary>
            /// The stack depth sets the indentation level in Beautify; its top tells a comma
            /// whether it sits inside an array or an object.
            /// </summary>
            private readonly Stack<JsonContextType> _context = new Stack<JsonContextType>();
            private const string Space = " ";
            private const int DefaultIndent = 0;
            private const string Indent = "    ";
            private const string NewLine = "\r\n";

            private enum JsonContextType
            {
                Object,
                Array,
            }

            /// <summary>
            /// Appends Indent once per level; for example, two levels give eight spaces.
            /// DefaultIndent is zero, so no extra offset is added.
            /// </summary>
            private static void BuildIndents(int indents, StringBuilder output)
            {
                indents = indents + DefaultIndent;
                for (; indents > 0; indents--)
                    output.Append(Indent);
            }

            private bool InString() { return _inDoubleString || _inSingleString; }

            /// <summary>
            /// For example, {"a":1,"b":[1,2]} becomes a brace on its own line, then the lines "a" :
            /// 1, and "b" : [1,2] each indented four spaces, then a closing brace at column zero.
            /// The comma line also carries four trailing spaces before its line break.
            /// </summary>
            public string BeautifyJSON(string input)
            {
                // Twice the input length is only an initial capacity; the builder still grows if
                // the indented text is longer.
                var output = new StringBuilder(input.Length * 2);
                foreach(var chars in input)
                {
                    switch (chars)
                    {
                            // '{' can be the beginning of an object
                        case '{':
                            if (!InString())
                            {
                                output.Append(chars);
                                _context.Push(JsonContextType.Object);
                                output.Append(NewLine);
                                // The push has already raised the count, so content after an
                                // opening brace starts one level deeper than the brace.
                                BuildIndents(_context.Count, output);
                            }
                            else
                                output.Append(chars);
                            break;

                            // '}' can be the end of an object
                        case '}':
                            if (!InString())
                            {
                                output.Append(NewLine);
                                // Popping before indenting puts the closing brace at the same
                                // level as the line that opened the object.
                                _context.Pop();
                                BuildIndents(_context.Count, output);
                                output.Append(chars);
                            }
                            else
                                output.Append(chars);
                            break;

                            // '[' can be the beginning of an array
                        case '[':
                            output.Append(chars);
                            if (!InString())
                            {
                                // Arrays get no line break, so their elements stay on one line.
                                // The push is still needed so that commas inside the array see
                                // Array on top of the stack.
                                _context.Push(JsonContextType.Array);
                            }
                            break;

                            // ']' can be the end of an array
                        case ']':
                            output.Append(chars);
                            if (!InString())
                            {
                                _context.Pop();
                            }
                            break;

                            // If we find a ',', we append a new line and line
                            // initial identation only if not within a string
                        case ',':
                            output.Append(chars);
                            // Only commas directly inside an object end the line. Indentation is
                            // written both before and after the line break, so the next member
                            // starts at the current depth.
                            if (!InString() && _context.Peek() != JsonContextType.Array)
                            {
                                BuildIndents(_context.Count, output);
                                output.Append(NewLine);
                                BuildIndents(_context.Count, output);
                            }
                            break;

                            // String start (or end) in single quoting
                        case '\'':	// Single quote
                            // A quote preceded by a backslash is treated as escaped and does not
                            // toggle the string state; a backslash that is itself escaped does
                            // not escape the quote.
                            if (!_inDoubleString && _prevChar != '\\')
                            {
                                _inSingleString = !_inSingleString;
                            }
                            output.Append(chars);
                            break;

                            // Key / value separator
                        case ':':
                            if (!InString())
                            {
                                // Outside strings, a colon always comes out as " : ", whatever
                                // spacing surrounded it in the input.
                                output.Append(Space);	// Add a space around each : only if it's not in a string
                                output.Append(chars);
                                output.Append(Space);
                            }
                            else
                                output.Append(chars);
                            break;

                            // String start (or end) in double quoting
                        case '\"':			// Double Quote
                            if (!_inSingleString && _prevChar != '\\')
                            {
                                _inDoubleString = !_inDoubleString;
                            }
                            output.Append(chars);
                            break;

                            // Space can be ignored and added by the builder when needed
                        case ' ':
                            // Only the space character is dropped outside strings. Tabs, carriage
                            // returns and line feeds fall to the default case and are copied as
                            // they are.
                            if (InString())
                            {
                                output.Append(chars);
                            }
                            break;

                        default:
                            output.Append(chars);
                            break;
                    }

                    // A second backslash in a row resets the memory to '\0'. As a result, in "a\\"
                    // the closing quote sees no backslash before it and still ends the string.
                    _prevChar = (chars == '\\' && _prevChar == '\\') ? '\0' : chars;
                }

                return output.ToString();
            }

            public string UglifyJSON(string input)
            {
                // Every byte order mark is removed before scanning, including any that appear
                // inside string values.
                input = input.Replace("\uFEFF", "");

                // Uglify never adds characters, so the output is never longer than the input and
                // no capacity hint is given.
                var output = new StringBuilder();
                foreach(var chars in input)
                {
                    switch (chars)
                    {
                            // '{' can be the beginning of an object
                        case '{':
                            if (!InString())
                            {
                                output.Append(chars);
                                // Uglify never reads the stack's contents. The pushes and pops
                                // here only mirror the structure, as they do in Beautify.
                                _context.Push(JsonContextType.Object);
                            }
                            else
                                output.Append(chars);
                            break;

                            // '}' can be the end of an object
                        case '}':
                            if (!InString())
                            {
                                _context.Pop();
                                output.Append(chars);
                            }
                            else
                                output.Append(chars);
                            break;

                            // '[' can be the beginning of an array
                        case '[':
                            output.Append(chars);
                            if (!InString())
                            {
                                _context.Push(JsonContextType.Array);
                            }
                            break;

                            // ']' can be the end of an array
                        case ']':
                            output.Append(chars);
                            if (!InString())
                            {
                                _context.Pop();
                            }
                            break;

                            // String start (or end) in single quoting
                        case '\'':	// Single quote
                            if (!_inDoubleString && _prevChar != '\\')
                            {
                                _inSingleString = !_inSingleString;
                            }
                            output.Append(chars);
                            break;

                            // String start (or end) in double quoting
                        case '\"':			// Double Quote
                            if (!_inSingleString && _prevChar != '\\')
                            {
                                _inDoubleString = !_inDoubleString;
                            }
                            output.Append(chars);
                            break;

                            // Space can be ignored
                        case '\r':
                        case '\n':
                        case '\t':
                        case ' ':
                            // All four whitespace characters are dropped outside strings. For
                            // example, { "a b" : 1 } followed by a line break becomes {"a b":1}.
                            if (InString())
                            {
                                output.Append(chars);
                            }
                            break;

                        default:
                            output.Append(chars);
                            break;
                    }

                    // This uses the same backslash-pair rule as Beautify, so escaped quotes are
                    // recognised in the same way in both directions.
                    _prevChar = (chars == '\\' && _prevChar == '\\') ? '\0' : chars;
                }

                return output.ToString();
            }
        }
    }
}
