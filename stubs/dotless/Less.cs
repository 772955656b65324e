// Stand-in for the dotless LESS compiler, which no package registry serves here: a small working
// replacement with only the members that VelsaTix calls (Less.Parse, DotlessConfiguration.MinifyOutput).
// It compiles the LESS subset that the tab styles use: nested rules, "&", comma lists, @variables,
// comments; see Parser.cs and Ruleset.cs.
using System;
using dotless.Core.configuration;
using dotless.Core.Parser.Infrastructure;

namespace dotless.Core
{
    /// <summary>
    /// Turns a LESS source into CSS. A source that does not parse gives an empty string.
    /// </summary>
    public static class Less
    {
        public static string Parse(string less, DotlessConfiguration config)
        {
            try
            {
                var tree = new Parser.Parser().Parse(less, null);
                return tree.ToCSS(new Env { Compress = config != null && config.MinifyOutput });
            }
            catch (ParserException)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// The error raised on a source that is not valid LESS.
    /// </summary>
    public class ParserException : Exception
    {
        public ParserException(string message) : base(message) { }
    }
}

namespace dotless.Core.configuration
{
    public class DotlessConfiguration
    {
        /// <summary>
        /// True gives compact CSS ("a b{c:d}"), false readable CSS.
        /// </summary>
        public bool MinifyOutput { get; set; }
    }
}

namespace dotless.Core.Parser.Infrastructure
{
    /// <summary>
    /// Output settings of Ruleset.ToCSS.
    /// </summary>
    public class Env
    {
        public bool Compress { get; set; }
    }
}
