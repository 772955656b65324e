using System;

using MelveZo;



namespace Analysis.XTab
{
    /// <summary>
    /// interface applicable to the number formating object
    /// </summary>
	public interface INumberFormatting : IXMLTransformable, ICloneable<INumberFormatting>, IJSONTransformable
    {
        /// <summary>
        /// digit of the formatting.
        /// </summary>
        Int32 Digits { get; set; }
        /// <summary>
        /// indicates whether the percentage sign is displayed or not.
        /// </summary>
        Boolean PercentageSign { get; set; }
        /// <summary>
        /// indicates whether the parenthesis are displayed or not.
        /// </summary>
        Boolean Parenthesis { get; set; }
        /// <summary>
        /// indicates whether zero replacement is enabled or not.
        /// </summary>
        Boolean EnableZeroReplacement { get; set; }
        /// <summary>
        /// string value or the name for the replacement for zero value.
        /// </summary>
        String ReplaceZeroBy { get; set; }
        /// <summary>
        /// indicates whether small values replacement is enabled or not.
        /// </summary>
        Boolean EnableSmallReplacement { get; set; }
        /// <summary>
        /// value for the treshold.
        /// </summary>
        Double SmallThreshold { get; set; }
        /// <summary>
        /// string value or the name for the replacement for small values.
        /// </summary>
        String ReplaceSmallBy { get; set; }
	}
}
