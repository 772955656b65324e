/*
 * Creates item formatting objects that extend a CSS font and read and write a compact "Format" XML
 * element. The factory methods return a private implementation. It reads bold, italic and
 * underline flags plus fore and back colors from attributes. It writes back only the values that
 * differ from plain black-on-white text, and can convert itself to a DorreVan Formatting structure
 * or compare itself with a fresh CSSFont.
 */
using System;
using System.Xml;
using System.Text;
using MelveZo;
using EvnoTec;
using DorreVan;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Formatting = DorreVan.Formatting;

namespace WeldeTra
{
    [CLSCompliant(false)]
    public sealed class ItemFormattingFactory
    {
        /// <summary>
        /// Used both as the element name that ToXml writes and as the only name LoadXml accepts.
        /// </summary>
        public const string XML_NAME_FORMAT = "Format";

        #region IItemFormatting Creators

        /// <summary>
        /// Values come from the parameterless CSSFont construction.
        /// </summary>
        public static IItemFormatting GetDefault()
        {
            return new ItemFormatting();
        }

        public static IItemFormatting FromXml(XmlNode MyNode)
        {
            return new ItemFormatting(MyNode);
        }

        #endregion

        [Serializable]
        private class ItemFormatting : CSSFont, IItemFormatting
        {
            private const string XML_ATT_BOLD = "B";
            private const string XML_ATT_ITALIC = "I";
            private const string XML_ATT_UNDERLINE = "UL";
            private const string XML_ATT_FORE_COLOR = "FC";
            private const string XML_ATT_BACK_COLOR = "BC";

            public ItemFormatting()
            {}

            public ItemFormatting(XmlNode MyNode)
            {
                this.LoadXml(MyNode);
            }

            
            /// <summary>
            /// Ignores nodes with another name. Absent attributes leave the inherited values
            /// unchanged. Colors are stored as decimal integers and converted to hex strings for
            /// the font.
            /// </summary>
            private void LoadXml(XmlNode MyNode)
            {
                if (MyNode.Name != ItemFormattingFactory.XML_NAME_FORMAT)
                    return;
                
                XmlAttributeCollection attributes = MyNode.Attributes;                
                if (attributes[XML_ATT_BOLD] != null)
                    this.isBold = attributes[XML_ATT_BOLD].Value.ToBoolean();
                if (attributes[XML_ATT_ITALIC] != null)
                    this.isItalic = attributes[XML_ATT_ITALIC].Value.ToBoolean();
                if (attributes[XML_ATT_UNDERLINE] != null)
                    this.isUnderline = attributes[XML_ATT_UNDERLINE].Value.ToBoolean();
                if (attributes[XML_ATT_FORE_COLOR] != null)
                    this.HexaForeColor = attributes[XML_ATT_FORE_COLOR].Value.ToInt().IntToHex();
                if (attributes[XML_ATT_BACK_COLOR] != null)
                    this.HexaBackColor = attributes[XML_ATT_BACK_COLOR].Value.ToInt().IntToHex();
            }

            /// <summary>
            /// Compares the nine font properties against a newly built CSSFont, which gives the
            /// default values.
            /// </summary>
            public bool IsDefault()
            {
                IFont font = new CSSFont();

                if (font.Align != this.Align)
                    return false;
                if (font.FontName != this.FontName)
                    return false;
                if (font.HexaBackColor != this.HexaBackColor)
                    return false;
                if (font.HexaForeColor != this.HexaForeColor)
                    return false;
                if (font.isBold != this.isBold)
                    return false;
                if (font.isItalic != this.isItalic)
                    return false;
                if (font.isUnderline != this.isUnderline)
                    return false;
                if (font.Size != this.Size)
                    return false;
                if (font.VerticalAlign != this.VerticalAlign)
                    return false;
                return true;
            }

            /// <summary>
            /// Converts the booleans to 1 or 0. A color is copied only when it differs from
            /// "#000000" (fore) or "#ffffff" (back); otherwise the Formatting keeps its own value.
            /// </summary>
            public Formatting ToAVSFormatting()
            {
                Formatting avsFormatting = new Formatting();
                avsFormatting.isBold = (this.isBold ? 1 : 0);
                avsFormatting.isItalic = (this.isItalic ? 1 : 0);
                avsFormatting.isUnderline = (this.isUnderline ? 1 : 0);
                if (this.HexaForeColor != "#000000")
                    avsFormatting.nForeColor = (int)this.HexaForeColor.HexToUInt();
                if (this.HexaBackColor != "#ffffff")
                    avsFormatting.nBackColor = (int)this.HexaBackColor.HexToUInt();
                return avsFormatting;
            }

            /// <summary>
            /// Writes an attribute only for a set flag or a color other than black fore or white
            /// back. Example: bold text on the default colors gives &lt;Format B="1"/&gt;. If no
            /// attribute is written, returns an empty string instead of an empty element.
            /// </summary>
            public string ToXml()
            {
                bool isEmpty = true;
                StringBuilder xmlBuilder = new StringBuilder();
                xmlBuilder.Append("<" + ItemFormattingFactory.XML_NAME_FORMAT);
                if (this.isBold)
                {
                    xmlBuilder.Append(" " + XML_ATT_BOLD + "=\"1\"");
                    isEmpty = false;
                }
                if (this.isItalic)
                {
                    xmlBuilder.Append(" " + XML_ATT_ITALIC + "=\"1\"");
                    isEmpty = false;
                }
                if (this.isUnderline)
                {
                    xmlBuilder.Append(" " + XML_ATT_UNDERLINE + "=\"1\"");
                    isEmpty = false;
                }
                if (this.HexaForeColor != "#000000")
                {
                    // Writes the color as the unsigned decimal of the hex string, which LoadXml
                    // reads back through ToInt and IntToHex.
                    xmlBuilder.Append(" " + XML_ATT_FORE_COLOR + "=\"" + this.HexaForeColor.HexToUInt() + "\"");
                    isEmpty = false;
                }
                if (this.HexaBackColor != "#ffffff")
                {
                    xmlBuilder.Append(" " + XML_ATT_BACK_COLOR + "=\"" + this.HexaBackColor.HexToUInt() + "\"");
                    isEmpty = false;
                }
                xmlBuilder.Append("/>");

                if (isEmpty)
                    return string.Empty;
                return xmlBuilder.ToString();
            }

            /// <summary>
            /// Copies the same nine properties that IsDefault compares.
            /// </summary>
            public IItemFormatting Clone()
            {
                return new ItemFormatting()
                {
                    Align = this.Align,
                    FontName = this.FontName,
                    HexaBackColor = this.HexaBackColor,
                    HexaForeColor = this.HexaForeColor,
                    isBold = this.isBold,
                    isItalic = this.isItalic,
                    isUnderline = this.isUnderline,
                    Size = this.Size,
                    VerticalAlign = this.VerticalAlign
                };
            }
        }
    }
}
