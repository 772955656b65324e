using System;

using MelveZo;
using TelneNo;

namespace Analysis.XTab
{
    /// <summary>
    /// The cross tab definition settings interface
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IXTabSettings : IDbObjectSharing, MelveZo.ICloneable<IXTabSettings>, IJSONTransformableVerbosable
    {
        /// <summary>Get/set the crosstab definition's merge options</summary>
        IMergeOptions MergeOptions
        {
            // Merge options shape the layout and formatting of the output.
            get;
            set;
        }
        /// <summary>Get/set the crosstab definition's calculations</summary>
        ICalculationCollection Calculations
        {
            get;
            set;
        }
        /// <summary>
        /// Get an XML representation of the crosstab definition's settings
        /// </summary>
        /// <param name="Context">
        /// Contain the list of subpopulation(s) used in the crosstab definition
        /// </param>
        /// <returns>
        /// The XML representation of the current crosstab definition's settings
        /// </returns>
        string ToXml(ref IXTabDefinitionContext Context);

        /// <summary>The survey Id</summary>
        int SurveyId
        {
            // Survey that the settings belong to.
            get;
            set;
        }
    }
}
