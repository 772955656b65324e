// Stand-in for the dotless LESS compiler (see Less.cs): the parser, which reads a LESS source into a
// tree of rulesets. Strings, url(...) and parentheses are kept whole; /* */ and // comments are dropped.
using System.Text;
using dotless.Core.Parser.Tree;

namespace dotless.Core.Parser
{
    public class Parser
    {
        private string _input;
        private int _pos;

        /// <summary>
        /// Reads the source into its root ruleset. Throws ParserException on an unbalanced brace,
        /// a declaration with no ":" or an empty selector.
        /// </summary>
        public Ruleset Parse(string input, string fileName)
        {
            _input = input ?? string.Empty;
            _pos = 0;
            var root = new Ruleset(new string[0]);
            ParseBlock(root);
            if (_pos < _input.Length)
                throw new ParserException("Unexpected '}' at " + _pos);
            return root;
        }

        private void ParseBlock(Ruleset block)
        {
            var text = new StringBuilder();
            while (_pos < _input.Length)
            {
                char c = _input[_pos];
                if (c == '/' && Peek(1) == '*')
                {
                    int end = _input.IndexOf("*/", _pos + 2, System.StringComparison.Ordinal);
                    if (end < 0) throw new ParserException("Unclosed comment");
                    _pos = end + 2;
                }
                else if (c == '/' && Peek(1) == '/')
                {
                    int end = _input.IndexOf('\n', _pos);
                    _pos = end < 0 ? _input.Length : end;
                }
                else if (c == '"' || c == '\'')
                {
                    // A string ends at the next quote of the same kind, and a backslash escape is
                    // not honoured. The dotless parser reads an escaped quote as part of the
                    // string.
                    int end = _input.IndexOf(c, _pos + 1);
                    if (end < 0) throw new ParserException("Unclosed string");
                    text.Append(_input, _pos, end + 1 - _pos);
                    _pos = end + 1;
                }
                else if (c == '(')
                {
                    // Parentheses are not nested here: the kept text runs to the first ')'. The
                    // dotless parser reads nested parentheses as one expression.
                    int end = _input.IndexOf(')', _pos);
                    if (end < 0) throw new ParserException("Unclosed parenthesis");
                    text.Append(_input, _pos, end + 1 - _pos);
                    _pos = end + 1;
                }
                else if (c == '{')
                {
                    _pos++;
                    var selectors = text.ToString().Split(',');
                    foreach (var s in selectors)
                        if (s.Trim().Length == 0) throw new ParserException("Empty selector before '{'");
                    var child = new Ruleset(selectors);
                    ParseBlock(child);
                    if (_pos >= _input.Length) throw new ParserException("Missing '}'");
                    _pos++;
                    block.Rules.Add(child);
                    text.Length = 0;
                }
                else if (c == ';' || c == '}')
                {
                    AddDeclaration(block, text.ToString());
                    text.Length = 0;
                    if (c == '}') return;
                    _pos++;
                }
                else
                {
                    text.Append(c);
                    _pos++;
                }
            }
            AddDeclaration(block, text.ToString());
        }

        private static void AddDeclaration(Ruleset block, string declaration)
        {
            declaration = declaration.Trim();
            if (declaration.Length == 0) return;
            int colon = declaration.IndexOf(':');
            // Text that ends in ';' and has no colon throws here, such as a mixin call or @import
            // "file";. The dotless compiler compiles both.
            if (colon <= 0) throw new ParserException("Invalid declaration: " + declaration);
            string name = declaration.Substring(0, colon).Trim();
            string value = declaration.Substring(colon + 1).Trim();
            if (name.StartsWith("@"))
                block.Variables[name.Substring(1)] = value;
            else
                block.Declarations.Add(new[] { name, value });
        }

        private char Peek(int offset)
        {
            return _pos + offset < _input.Length ? _input[_pos + offset] : '\0';
        }
    }
}
