using System;

using DorreVan;

using MelveZo;



namespace Analysis.XTab
{
    /// <summary>
    /// interface applicable to a CalculationCollection object.
    /// </summary>
    [CLSCompliant(false)]
    public interface ICalculationCollection : IExtendedList<ICalculation, ICalculationCollection>,
        IBasicList<ICalculation>, ICollectionBase, IXMLTransformable, ICloneable<ICalculationCollection>
    {
        /// <summary>
        /// indicates whether extra signigicatn column is in the collection.
        /// </summary>
        Boolean HasColSig();
        /// <summary>
        /// gets the AVS Calculations version of the collection.
        /// </summary>
        Calculations ToAVSCalculations(eCalculationType type);
        /// <summary>
        /// gets the AVS chart calculations version of the collection.
        /// </summary>
        Calculations ToAVSChartCalculation(eCalculationType type);
        /// <summary>
        /// gets the XML version of the collection.
        /// </summary>
        /// <param name="context">IXTabDefintion context.</param>
        /// <returns>XML version of the collection.</returns>
        String ToXml(ref IXTabDefinitionContext context);

        /// <summary>
        /// Serializes every calculation in the collection according to the given JSON settings.
        /// </summary>
        string ToJSON(JSONCalculationSettings jsonSettings);
    }

    public interface ICalculationTransformer : IObjectCollectionTransformer<ICalculation, ICalculationCollection>
    {
    }
}
