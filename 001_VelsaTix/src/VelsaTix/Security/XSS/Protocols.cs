/*
 * Lists URL scheme names as lowercase string constants with no trailing colon or slashes.
 */
namespace VelsaTix.Security.XSS
{
    public static class Protocols
    {
        public const string Http = "http";
        public const string Https = "https";
        public const string Ftp = "ftp";
        public const string News = "news";
        public const string Nntp = "nntp";
        public const string Telnet = "telnet";
        public const string Gopher = "gopher";
        public const string Mailto = "mailto";
    }
}
