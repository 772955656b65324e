using System;
using MelveZo;

namespace DranoRo
{
    #region FillEffects related enums
    /// <summary>
    /// Type of the current fillEffect
    /// </summary>
    public enum eFillEffectType
    {
        /// <summary>
        /// The numeric values are part of the contract, so a renumbered member would read a
        /// different effect back from stored data.
        /// </summary>
        Color = 0,
        Gradient = 1,
        Image = 2,
        Pattern = 3,
        /// <summary>
        /// AdvancedGradient is the type that uses AdvancedGradientId. The other gradient settings
        /// go with Gradient.
        /// </summary>
        AdvancedGradient = 4
    }

    /// <summary>
    /// Style of the gradient
    /// </summary>
    public enum eGradientStyle
    {
        /// <summary>
        /// Stored as integers, so a new style must take a new number and leave the existing ones as
        /// they are.
        /// </summary>
        Horizontal = 0,
        Vertical = 1,
        DiagonalUp = 2,
        DiagonalDown = 3,
        FromCorner = 4,
        FromCenter = 5
    }

    /// <summary>
    /// Variant which determines at which position the gradient begins
    /// </summary>
    public enum eGradientVariant
    {
        /// <summary>
        /// Variant1 to Variant4 map to 0 to 3, which is an offset of one from the number in the
        /// name.
        /// </summary>
        Variant1 = 0,
        Variant2 = 1,
        Variant3 = 2,
        Variant4 = 3
    }
    #endregion

    /// <summary>
    /// Fill Effect defines all properties relating to colors and their decorations and image backgrounds
    /// </summary>
    public interface IChartFillEffect : IXMLTransformable
    {
        /// <summary>
        /// Type of the fill effect
        /// </summary>
        eFillEffectType Type
        {
            set;
            get;
        }

        /// <summary>
        /// Color of the fill effect in hexadecimal (6 chars)
        /// </summary>
        string HexaColor
        {
            set;
            get;
        }

        /// <summary>
        /// Starting color of the fill effect in hexadecimal (6 chars)
        /// </summary>
        string HexaColorBegin
        {
            set;
            get;
        }

        /// <summary>
        /// Ending color of the fill effect in hexadecimal (6 chars)
        /// </summary>
        string HexaColorEnd
        {
            set;
            get;
        }

        /// <summary>
        /// Style of the gradient
        /// </summary>
        eGradientStyle GradientStyle
        {
            set;
            get;
        }

        /// <summary>
        /// Variant which determines at which position the gradient begins
        /// </summary>
        eGradientVariant GradientVariant
        {
            set;
            get;
        }

        /// <summary>
        /// Id of the advanced gradient that defines the kind of gradient
        /// </summary>
        int AdvancedGradientId
        {
            set;
            get;
        }

        /// <summary>
        /// Transparency in percent
        /// </summary>
        int Transparency
        {
            // Expressed in percent, so the expected range is 0 to 100.
            set;
            get;
        }

        /// <summary>
        /// Border properties
        /// </summary>
        IChartLine Border
        {
            set;
            get;
        }
    }

    /// <summary>
    /// The fill effects of a chart template, one a series, in their order
    /// </summary>
    public interface IChartFillEffectCollection : IBasicList<IChartFillEffect>, IXMLTransformable
    {
    }
}
