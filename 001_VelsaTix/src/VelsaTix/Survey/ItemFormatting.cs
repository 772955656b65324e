/*
 * Reads, writes, compares and copies an item's font formatting. ItemFormattingFactory is the only
 * way to get the private ItemFormatting, either with CSSFont defaults or loaded from a "Format"
 * XML element. ToXml writes only the bold, italic, underline and colour attributes that differ
 * from their unset values, so a plain format gives an empty string. LoadXml reads that same
 * attribute set back. Colours are kept as hex strings on the font but are stored in XML as
 * integers, so they are converted in both directions.
 */
using System;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.Layout;
using DorreVan;
using Converter = MelveZo.Converter;

namespace VelsaTix.Survey
{
  public sealed class ItemFormattingFactory 
  {
    /// <summary>
    /// Element name checked by LoadXml and written by ToXml; a node with any other name is ignored
    /// on load.
    /// </summary>
    public const string XmlNameFormat = "Format";

    public static IItemFormatting GetDefault()
    {
      return new ItemFormatting();
    }

    public static IItemFormatting FromXml(System.Xml.XmlNode myNode)
    {
      return new ItemFormatting(myNode);
    }

    #region Inner Class ItemFormatting
    [Serializable]
    private class ItemFormatting : CSSFont, IItemFormatting
    {
      /// <summary>
      /// Short attribute names used in both directions; LoadXml and ToXml must use the same five
      /// names for a value to survive a save and reload.
      /// </summary>
      private const string XmlAttBold = "B";
      private const string XmlAttItalic = "I";
      private const string XmlAttUnderline = "UL";
      private const string XmlAttForeColor = "FC";
      private const string XmlAttBackColor = "BC";
      
      public ItemFormatting() { }
      
      public ItemFormatting(System.Xml.XmlNode myNode)
      {
        LoadXml(myNode);
      }

      #region Xml loading
      private void LoadXml(System.Xml.XmlNode myNode)
      {
        // A node with a different name leaves every property at its CSSFont default rather than
        // failing.
        if (myNode.Name != XmlNameFormat)
          return;

        var attCollection = myNode.Attributes;
        if (attCollection == null) return;
        // Each attribute is optional, and one that is missing keeps the value set by the
        // constructor. The indexer is only reached after GetNamedItem has confirmed that the
        // attribute exists.
        if (attCollection.GetNamedItem(XmlAttBold) != null)
        {
          IsBold = Converter.ToBoolean(attCollection[XmlAttBold].Value);
        }
        if (attCollection.GetNamedItem(XmlAttItalic) != null)
        {
          IsItalic = Converter.ToBoolean(attCollection[XmlAttItalic].Value);
        }
        if (attCollection.GetNamedItem(XmlAttUnderline) != null)
        {
          IsUnderline = Converter.ToBoolean(attCollection[XmlAttUnderline].Value);
        }
        if (attCollection.GetNamedItem(XmlAttForeColor)!= null)
        {
          // The integer that ToXml wrote is turned back into the hex string form that
          // HexaForeColor holds; the back colour below is read the same way.
          HexaForeColor = Converter.IntToHex(Converter.ToInt(attCollection[XmlAttForeColor].Value));
        }
        if (attCollection.GetNamedItem(XmlAttBackColor) != null)
        {
          HexaBackColor = Converter.IntToHex(Converter.ToInt(attCollection[XmlAttBackColor].Value));
        }
      }
      #endregion
      
      #region Test
      /// <summary>
      /// Compares all nine font properties against a freshly built CSSFont, so it covers Align,
      /// FontName, Size and VerticalAlign, which ToXml never writes.
      /// </summary>
      public bool IsDefault()
      {
        IFont defaultFormatting = new CSSFont();
        if (defaultFormatting.Align != Align)
          return false;
        if (defaultFormatting.FontName != FontName)
          return false;
        if (defaultFormatting.HexaBackColor != HexaBackColor)
          return false;
        if (defaultFormatting.HexaForeColor != HexaForeColor)
          return false;
        if (defaultFormatting.IsBold != IsBold)
          return false;
        if (defaultFormatting.IsItalic != IsItalic)
          return false;
        if (defaultFormatting.IsUnderline != IsUnderline)
          return false;
        if (defaultFormatting.Size != Size)
          return false;
        if (defaultFormatting.VerticalAlign != VerticalAlign)
          return false;
        return true;
      }
      #endregion

      #region Misc
      public Formatting ToAVSFormatting()
      {
        // Booleans become 1 or 0 for the Formatting fields.
        var avsFormatting = new Formatting { isBold = IsBold ? 1 : 0, isItalic = IsItalic ? 1 : 0, isUnderline = IsUnderline ? 1 : 0 };
        var formatting = avsFormatting;
        // The colour is set only when it is not exactly "#000000", an ordinal string comparison;
        // otherwise nForeColor keeps the value the new Formatting starts with. The unsigned value
        // is cast to int.
        if (HexaForeColor != "#000000")
        {
          formatting.nForeColor = (int) Converter.HexToUInt(HexaForeColor);
        }
        // The back colour is skipped the same way for the exact string "#ffffff".
        if (HexaBackColor != "#ffffff")
        {
          formatting.nBackColor = (int) Converter.HexToUInt(HexaBackColor);
        }

        return formatting;
      }

      /// <summary>
      /// Builds the element by string concatenation, with each flag written as "1" only when it is
      /// true. isDefault tracks whether any attribute was added.
      /// </summary>
      public string ToXml()
      {
        var isDefault = true;
        var myNode = new System.Text.StringBuilder();
        myNode.Append("<" + XmlNameFormat);
        if (IsBold)
        {
          myNode.Append(" " + XmlAttBold + "=\"1\"");
          isDefault = false;
        }
        if (IsItalic)
        {
          myNode.Append(" " + XmlAttItalic + "=\"1\"");
          isDefault = false;
        }
        if (IsUnderline)
        {
          myNode.Append(" " + XmlAttUnderline + "=\"1\"");
          isDefault = false;
        }
        // The colour is written as the decimal text of HexToUInt, which is the form LoadXml parses
        // with ToInt.
        if (HexaForeColor != "#000000")
        {
          myNode.Append(" "+ XmlAttForeColor+ "=\"" + Converter.HexToUInt(HexaForeColor).ToString() + "\"");
          isDefault = false;
        }
        if (HexaBackColor != "#ffffff")
        {
          myNode.Append(" "+ XmlAttBackColor +"=\"" + Converter.HexToUInt(HexaBackColor).ToString() + "\"");
          isDefault = false;
        }

        myNode.Append("/>");
        // With no attributes written, the result is an empty string rather than a bare "<Format/>"
        // element.
        return isDefault ? string.Empty : myNode.ToString();
      }

      /// <summary>
      /// Copies the same nine properties that IsDefault compares, so a clone of a default format is
      /// also default.
      /// </summary>
      public IItemFormatting Clone()
      {
        var newFormatting = new ItemFormatting{
                                  Align = Align,
                                  FontName = FontName,
                                  HexaBackColor = HexaBackColor,
                                  HexaForeColor = HexaForeColor,
                                  IsBold = IsBold,
                                  IsItalic = IsItalic,
                                  IsUnderline = IsUnderline,
                                  Size = Size,
                                  VerticalAlign = VerticalAlign
                                  };
        return newFormatting;
      }
      #endregion
    }
    #endregion
  }
}
