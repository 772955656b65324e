using System;

using DorreVan;

using MelveZo;

using WeldeTra;


namespace Analysis.XTab
{
    #region enumerations
    /// <summary>
    /// Used to index ICalculation. The main sub-calculation is always 0; Row and Column follow
    /// implicitly as 1 and 2.
    /// </summary>
    public enum eSubCalculationIndex
    {
        main = 0,
        Row,
        Column
    }
    #endregion

    /// <summary>
    /// interface applicable to a sub calculation object.
    /// </summary>
    [CLSCompliant(false)]
    public interface ISubCalculation : IXMLTransformable, ICloneable<ISubCalculation>
    {
        /// <summary>
        /// calculation code of the sub calculation.
        /// </summary>
        Int32 CalculationCode { get; set; }
        /// <summary>
        /// index representation of the sub calculation.
        /// </summary>
        eSubCalculationIndex Index { get; }
        /// <summary>
        /// list of item properties applicable to the sub calculation.
        /// </summary>
        IItemProperties Properties { get; set; }

        /// <summary>
        /// gets the AVS version of the sub calculation.
        /// </summary>
        SubCalculation ToAVSSubCalculation();
        /// <summary>
        /// gets the xml version of the sub calculation.
        /// </summary>
        /// <param name="Context">IXTabDefinition context.</param>
        String ToXml(ref IXTabDefinitionContext Context);
    }
}
