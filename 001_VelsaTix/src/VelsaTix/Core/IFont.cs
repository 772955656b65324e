/*
 * Font and colour settings, with colours as hexadecimal strings and alignments as integers, that
 * can be rendered as a CSS style string.
 */
namespace VelsaTix.Core
{
    public interface IFont
    {
        string FontName { get; set; }

        bool IsItalic { get; set; }

        bool IsBold { get; set; }

        bool IsUnderline { get; set; }

        int Size { get; set; }
        
        string HexaForeColor { get; set; }
        
        string HexaBackColor { get; set; }
        
        int Align { get; set; }
        
        int VerticalAlign { get; set; }

        string ToCSSStyle(bool complete = false);
    }
}
