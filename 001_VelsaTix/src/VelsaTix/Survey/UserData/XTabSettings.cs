/*
 * Declares XTab settings. Each pairs IMergeOptions with calculations for a survey, has a read-only
 * Version, and writes XML against a definition context or JSON, either whole or in parts. The file
 * also holds the version constant and the calculation and conditional-formatting enums.
 */
using System;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using DorreVan;

using VelsaTix.Analysis.XTab;
using VelsaTix.Survey.Scripting;

namespace VelsaTix.Survey.UserData
{
    public interface IXTabSettings : IDbObjectSharing, IExceptionnable, IXmlTransformable, ICloneable<IXTabSettings>
    {
        int Version { get; }
        IMergeOptions MergeOptions { get; set; }
        ICalculationCollection Calculations { get; set; }

        string ToXml(ref IXTabDefinitionContext definitionContext);

        int SurveyId { get; set; }

        string ToJSON(JSONXTabSettings jsonSettings);
        
        string ToJSONMergeOptions();
        string ToJSONRawData();
        string ToJSONCalculations(JSONCalculationSettings calculationSettings);
    }

    public interface IXTabSettingsCollection : IBasicList<IXTabSettings>
    {
        string ToJSON(JSONXTabSettings jsonSettings);
    }

    public static class XTabSettingsVersion
    {
        public const int Version535 = 535;
        /// <summary>
        /// Latest is a const equal to 535, so referencing assemblies copy the number and must be
        /// rebuilt when it changes.
        /// </summary>
        public const int Latest = Version535;
    }

    public enum eCalculationType
    {
        Flat,
        Cross,
    }

    public enum eCalculationCollectionType
    {
        Default,
        Totals,
        Sort,
    }

    public enum eCalculationDisplayType
    {
        Table,
        TableAndChart,
        Chart
    }

    public enum eConditionalFormattingExtentTo
    {
        ThisCalculation,
        AllCalculations,
        CaptionInRow,
        CaptionInCol,
        CaptionInRowAndCol,
        Row,
        Column,
        RowAndColumn
    }

    public enum eConditionalFormattingType
    {
        /// <summary>
        /// Values here are explicit, so reordering members keeps their numbers; the other enums in
        /// this file take their values from position.
        /// </summary>
        Between = 0,
        OutOf = 1,
        Equal = 2,
        Different = 3,
        Inferior = 4,
        Superior = 5,
        InferiorAndEqual = 6,
        SuperiorAndEqual = 7
    }

}
