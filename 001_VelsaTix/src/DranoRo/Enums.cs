namespace DranoRo
{
  #region Annotation enums
  /// <summary>
  /// Not all annotatiosn have the same properties set, hence why we have multiple styles available
  /// </summary>
  public enum eAnnotationStyle
  {
    /// <summary>
    /// The numbers are stored values; each style uses a different set of annotation properties.
    /// </summary>
    Text = 0,
    Balloon = 1,
    Arrow = 2
  }
  #endregion

  public enum eTextPosition
  {
    /// <summary>
    /// Center is 0, so it is the default position, and TopLeft and BottomRight sit either side of
    /// it.
    /// </summary>
    TopLeft = 1,
    Center = 0,
    BottomRight = 2
  }

  #region DataLabel
  /// <summary>
  /// Data value to be shown
  /// </summary>
  public enum eAnnotationDataType
  {
    /// <summary>
    /// ColumnsAndValues is 3, which equals Columns (1) combined with Values (2).
    /// </summary>
    None = 0,
    Columns = 1,
    Values = 2,
    ColumnsAndValues = 3
  }

  /// <summary>
  /// Additional to the Data Value being shown, additional information is 
  /// displayed. The percentage is for all the data laels in the same series group
  /// </summary>
  public enum eToolTipDataType
  {
    /// <summary>
    /// Percent is computed over all the data labels in the same series group.
    /// </summary>
    None = 0,
    Value = 1,
    Percent = 2
  }
  #endregion

}
