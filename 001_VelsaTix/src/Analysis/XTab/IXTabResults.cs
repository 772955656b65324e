using System;

using MelveZo;
using TelneNo;
using AlleVan;
using WeldeTra;
using LorreLio;

namespace Analysis.XTab
{
    /// <summary>
    /// Collection of Crosstab Results
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IXTabResults : IBasicList<IXTabResultPage>, ICollectionBase, IExceptionnable
    {
        /// <summary>
        /// The name of the result
        /// </summary>
        string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Get/set the filename
        /// </summary>
        string FileName
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the input key used to store the results
        /// </summary>
        string InputKey
        {
            // Key under which the computed results are stored, used by the controller's Generate
            // and Export.
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the output key used to store generated outputs
        /// </summary>
        string OutputKey
        {
            // Key for generated outputs. Each page may carry its own OutputKey.
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the crosstab definition used to generated the results
        /// </summary>
        IXTabDefinition Definition
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/sets the portfolio item object for the current result page
        /// </summary>
        Analysis.UserData.IPortfolioItem PortfolioItem
        {
            get;
            set;
        }
        /// <summary>
        /// The TabsML representation of the results
        /// </summary>
        string ToTabsMLString();

        /// <summary>
        /// Settings control which parts appear in the JSON.
        /// </summary>
        string ToJSON(JSONXTabSettings JSONSettings);

        ExportDataTableCollection ToExportDataTables();

        /// <summary>
        /// skipSummary and startIndex narrow which pages are exported.
        /// </summary>
        ExportDataTableCollection ToExportDataTables(bool skipSummary, int startIndex);
    }
}
