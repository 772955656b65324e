/*
 * Holds lowercase HTML element names as compile-time string constants for the XSS namespace, in
 * two groups: markup elements and table elements. Because they are const, each value is copied
 * into any assembly that references it when that assembly is compiled, so changing one takes
 * effect in a caller only after the caller is rebuilt.
 */
using System;

namespace VelsaTix.Security.XSS
{
    public static class HtmlTags
    {
        //Markup elements
        public const string Header1 = "h1";
        public const string Header2 = "h2";
        public const string Header3 = "h3";
        public const string Header4 = "h4";
        public const string Header5 = "h5";
        public const string Header6 = "h6";
        public const string Blockquote = "blockquote";
        public const string Preformatting = "pre";
        public const string Code = "code";
        /// <summary>
        /// Every value is lowercase, so an ordinal comparison against tag names read from markup
        /// matches only lowercase input unless the caller normalizes case first.
        /// </summary>
        public const string Bold = "b";
        public const string Strong = "strong";
        public const string Italic = "i";
        public const string Emphasis = "em";
        public const string Underline = "u";
        public const string Anchor = "a";
        public const string Paragraph = "p";
        public const string BreakLine = "br";
        public const string Image = "img";
        public const string Div = "div";
        public const string Span = "span";
        public const string Strike = "strike";
        public const string Sub = "sub";
        public const string Sup = "sup";
        public const string Font = "font";
        public const string Del = "del";
        public const string Hr = "hr";
        public const string Ul = "ul";
        public const string Ol = "ol";
        public const string Li = "li";

        //Table elements
        public const string Table = "table";
        public const string Thead = "thead";
        public const string Tbody = "tbody";
        public const string Tfoot = "tfoot";
        public const string Tr = "tr";
        public const string Td = "td";
        public const string Th = "th";
        public const string Caption = "caption";
        public const string Colgroup = "colgroup";
        public const string Col = "col";
    }
}
