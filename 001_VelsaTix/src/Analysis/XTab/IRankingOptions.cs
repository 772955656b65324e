using System;

using MelveZo;

namespace Analysis.XTab
{
    #region enum
    /// <summary>
    /// The numeric values are part of the contract and must not be renumbered.
    /// </summary>
    public enum eRankingOrientation
    {
        Vertical = 0,
        Horizontal = 1
    }
    #endregion

    /// <summary>
    /// interface applicable to the Ranking options of the xtab.
    /// </summary>
	public interface IRankingOptions : IXMLTransformable, ICloneable<IRankingOptions>, IJSONTransformable
    {
        /// <summary>
        /// indicates whether the ranking is activated or not.
        /// </summary>
        Boolean IsActivate { get; set; }
        /// <summary>
        /// ranking orientation.
        /// </summary>
        eRankingOrientation Orientation { get; set; }
        /// <summary>
        /// representation of significant digit.
        /// </summary>
        Int32 SignificantDigit { get; set; }
        /// <summary>
        /// indicates whether the sigificant is ascending or not.
        /// </summary>
        Boolean IsAscending { get; set; }
	}
}
