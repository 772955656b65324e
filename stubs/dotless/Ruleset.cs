// Stand-in for the dotless LESS compiler (see Less.cs): the tree and its CSS output. Nested rules are
// flattened into full selectors ("a { b {} }" gives "a b", "&" stands for the parent), @variables are
// replaced by their value from the nearest enclosing block.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using dotless.Core.Parser.Infrastructure;
using dotless.Core.Parser.Infrastructure.Nodes;

namespace dotless.Core.Parser.Infrastructure.Nodes
{
    public abstract class Node
    {
        public abstract string ToCSS(Env env);
    }
}

namespace dotless.Core.Parser.Tree
{
    public class Ruleset : Node
    {
        private static readonly Regex Spaces = new Regex(@"\s+");
        private static readonly Regex Variable = new Regex(@"@([\w-]+)");

        public Ruleset(IEnumerable<string> selectors)
        {
            Selectors = selectors.Select(s => Spaces.Replace(s, " ").Trim()).ToList();
            Declarations = new List<string[]>();
            Variables = new Dictionary<string, string>();
            Rules = new List<Ruleset>();
        }

        /// <summary>The selectors of this block as written (none for the root).</summary>
        public IList<string> Selectors { get; private set; }

        /// <summary>Name and value pairs, in their order.</summary>
        public IList<string[]> Declarations { get; private set; }

        public IDictionary<string, string> Variables { get; private set; }

        public IList<Ruleset> Rules { get; private set; }

        public override string ToCSS(Env env)
        {
            var css = new StringBuilder();
            Write(css, env ?? new Env(), new List<string>(), new List<Ruleset>());
            return css.ToString();
        }

        private void Write(StringBuilder css, Env env, IList<string> parentPaths, IList<Ruleset> scopes)
        {
            scopes = new List<Ruleset>(scopes) { this };
            IList<string> paths = Selectors.Count == 0 ? parentPaths : Combine(parentPaths);

            if (Declarations.Count > 0 && paths.Count > 0)
            {
                css.Append(string.Join(env.Compress ? "," : ",\n", paths));
                css.Append(env.Compress ? "{" : " {\n");
                var values = Declarations.Select(d => d[0] + (env.Compress ? ":" : ": ") + Spaces.Replace(Resolve(d[1], scopes, 0), " "));
                css.Append(env.Compress ? string.Join(";", values) : string.Concat(values.Select(v => "  " + v + ";\n")));
                css.Append(env.Compress ? "}" : "}\n");
            }
            foreach (var rule in Rules)
                rule.Write(css, env, paths, scopes);
        }

        private IList<string> Combine(IList<string> parentPaths)
        {
            if (parentPaths.Count == 0)
                return Selectors.Select(s => s.Replace("&", "").Trim()).ToList();
            var paths = new List<string>();
            foreach (var parent in parentPaths)
                foreach (var selector in Selectors)
                    paths.Add(selector.Contains("&") ? selector.Replace("&", parent) : parent + " " + selector);
            return paths;
        }

        private static string Resolve(string value, IList<Ruleset> scopes, int depth)
        {
            if (depth > 20) throw new ParserException("Recursive variable in " + value);
            // Every @name in a value is replaced, inside quoted strings too, and the @{name} form
            // is left as written. LESS leaves @name inside quotes as text and uses @{name} to put
            // a variable into a string.
            return Variable.Replace(value, m =>
            {
                for (int i = scopes.Count - 1; i >= 0; i--)
                {
                    string found;
                    if (scopes[i].Variables.TryGetValue(m.Groups[1].Value, out found))
                        return Resolve(found, scopes, depth + 1);
                }
                throw new ParserException("Variable @" + m.Groups[1].Value + " is undefined");
            });
        }
    }
}
