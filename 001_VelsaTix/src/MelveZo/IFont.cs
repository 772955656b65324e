/*
 * Text style settings: a font name, style flags, a size, hex foreground and background colors, and
 * integer alignment codes.
 */
namespace MelveZo
{
    public interface IFont
    {
        string FontName { get; set; }
        bool isItalic { get; set; }
        bool isBold { get; set; }
        bool isUnderline { get; set; }
        int Size { get; set; }
        string HexaForeColor { get; set; }
        string HexaBackColor { get; set; }
        int Align { get; set; }
        int VerticalAlign { get; set; }
    }
}
