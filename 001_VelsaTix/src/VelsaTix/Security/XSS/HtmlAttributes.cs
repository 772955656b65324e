namespace VelsaTix.Security.XSS
{
  /// <summary>
  /// Contains list of HTML attributes which can be validated to see if any malicious scripts have been injected into them
  /// </summary>
  public static class HtmlAttributes
  {
    #region "Fields"

    /// <summary>
    /// The title
    /// </summary>
    public const string Title = "title";

    /// <summary>
    /// The alt
    /// </summary>
    public const string Alternative = "alt";

    /// <summary>
    /// The href
    /// </summary>
    public const string Href = "href";

    /// <summary>
    /// The source
    /// </summary>
    public const string Source = "src";

    /// <summary>
    /// The align
    /// </summary>
    public const string Alignment = "align";

    /// <summary>
    /// The valign
    /// </summary>
    public const string VerticalAlignment = "valign";

    /// <summary>
    /// The width
    /// </summary>
    public const string Width = "width";

    /// <summary>
    /// The height
    /// </summary>
    public const string Height = "height";

    /// <summary>
    /// The classname
    /// </summary>
    public const string Classname = "class";

    /// <summary>
    /// The style
    /// </summary>
    public const string Style = "style";

    /// <summary>
    /// The color
    /// </summary>
    public const string Color = "color";

    /// <summary>
    /// The name
    /// </summary>
    public const string Name = "name";

    /// <summary>
    /// The size
    /// </summary>
    public const string Size = "size";

    /// <summary>
    /// The orientation
    /// </summary>
    public const string Orientation = "orientation";

    /// <summary>
    /// The indent
    /// </summary>
    public const string Indent = "indent";

    /// <summary>
    /// The wrap
    /// </summary>
    public const string Wrap = "wrap";

    /// <summary>
    /// The shrinktofit
    /// </summary>
    public const string ShrinkToFit = "shrinktofit";

    /// <summary>
    /// The format
    /// </summary>
    public const string Format = "format";

    /// <summary>
    /// The auto fit
    /// </summary>
    public const string AutoFit = "autofit";

    /// <summary>
    /// The locked
    /// </summary>
    public const string Locked = "locked";

    /// <summary>
    /// The hidden
    /// </summary>
    public const string Hidden = "hidden";

    /// <summary>
    /// The underline
    /// </summary>
    public const string Underline = "underline";

    /// <summary>
    /// The cellspacing
    /// </summary>
    public const string Cellspacing = "cellspacing";

    /// <summary>
    /// The cellpadding
    /// </summary>
    public const string Cellpadding = "cellpadding";

    /// <summary>
    /// The border
    /// </summary>
    public const string Border = "border";

    /// <summary>
    /// The colspan
    /// </summary>
    public const string Colspan = "colspan";

    /// <summary>
    /// The rowspan
    /// </summary>
    public const string Rowspan = "rowspan";

    /// <summary>
    /// The  target
    /// </summary>
    public const string Target = "target";
    #endregion
  }
}
