using System;

using WeldeTra;
using DranoRo;
using EvnoTec;
using MelveZo;
using AVSCTRLLib = DorreVan;

namespace Analysis.XTab
{
    /// <summary>The crosstab definition interface</summary>
    [System.CLSCompliant(false)]
    public interface IXTabDefinition : IExceptionnable, IXMLTransformable, ICloneable<IXTabDefinition>
    {
        /// <summary>The title of the crosstab definition</summary>
        string Title
        {
            // Caption of the crosstab, shown with its results.
            get;
            set;
        }
        /// <summary>Get/Set the Crosstabulation properties</summary>
        IItemProperties Properties
        {
            get;
            set;
        }
        /// <summary>The style of the result</summary>
        ITabStyle TabStyle
        {
            get;
            set;
        }
        /// <summary>The chart template of the result</summary>
        IChartTemplate ChartTemplate
        {
            get;
            set;
        }
        /// <summary>Get/Set the operator and values used in the sub population</summary>
        IWaveCollection Waves
        {
            // Waves act as the subpopulation filter of the crosstab.
            get;
            set;
        }
        /// <summary>The profile(s) used in rows level</summary>
        IQuestionCollection QuestionsInRow
        {
            get;
            set;
        }
        /// <summary>The profile(s) used in cols level</summary>
        IQuestionCollection QuestionsInColumn
        {
            get;
            set;
        }
        /// <summary>The profile(s) used in cord level</summary>
        IQuestionCollection QuestionsInEdge
        {
            // Edge questions form the third dimension next to rows and columns.
            get;
            set;
        }        
        /// <summary>Get/Set the cross tabulation settings</summary>
        IXTabSettings Settings
        {
            get;
            set;
        }
        /// <summary>Get/Set the flag to indicate that the crosstab will be used with Ajax controls</summary>
        bool IsAjaxSpecific
        {
            // Set when the results will be rendered by Ajax controls.
            get;
            set;
        }

        /// <summary>Create a SyvonixVistaCrl COM object with the current definition</summary>
        /// <returns>
        /// The pointer to the new SyvonixVistaCrl COM object
        /// </returns>
        AVSCTRLLib.CrossTabDef ToAVSCrossTabDef();
        /// <summary>
        /// Get an XML representation of the crosstab definition
        /// </summary>
        /// <param name="Context">
        /// Contain the list of subpopulation(s) used in the crosstab definition
        /// </param>
        /// <returns>
        /// The XML representation of the current crosstab definition
        /// </returns>
        string ToXml(ref IXTabDefinitionContext Context);
    }
}
