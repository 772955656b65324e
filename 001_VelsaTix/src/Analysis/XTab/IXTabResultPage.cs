using System;

using MelveZo;
using TelneNo;
using WeldeTra;
using AlleVan;


namespace Analysis.XTab
{
    /// <summary>
    /// Collection of Crosstab Results
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IXTabResultPage : IBasicList<IXTabResultPage>, ICollectionBase
    {
        /// <summary>
        /// The TabsML representation of the results
        /// </summary>
        string TabsMLString
        {
            // TabsML of this page only.
            get;
        }

        /// <summary>
        /// Get/Set the XML output for the result page.
        /// The value is stored in the object in order to be used afterwards when the result need to be generated again
        /// </summary>
        string OutputXmlPath
        {
            get;
            set;
        }
        /// <summary>
        /// Get/Set the HTML output for the result page.
        /// The value is stored in the object in order to be used afterwards when the result need to be generated again
        /// </summary>
        string OutputHtmlPath
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the binary output, it can be the full path of an image
        /// </summary>
        string OutputBinPath
        {
            get;
            set;
        }
        /// <summary>
        /// Output key is different from the original OutputKey of IXTabResults since it is used to generated content for a specific result page
        /// </summary>
        string OutputKey
        {
            // Distinct from IXTabResults.OutputKey, because it names files generated for this page
            // alone.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the type of results (table, chart or other)
        /// </summary>
        eXTabResultType Type
        {
            // Determines whether the page is rendered as a table or a chart.
            get;
            set;
        }
        /// <summary>
        /// Context is where to put the variables that are used for a result and 
        /// that are not stored in TabsML results or in IXTabDefinition object.
        /// </summary>
        IXTabResultContext Context
        {
            get;
            set;
        }
        /// <summary>
        /// Takes its values from IXTabResults
        /// </summary>
        IXTabDefinition Definition
        {
            // Read-only. It mirrors the parent IXTabResults.
            get;
        }
        /// <summary>
        /// Gets/sets the portfolio item object for the current result page
        /// </summary>
        Analysis.UserData.IPortfolioItem PortfolioItem
        {
            get;
            set;
        }
        /// <summary>Get the last exception that had occured</summary>
        Exception LastException
        {
            get;
        }

        /// <summary>
        /// Generate output(s) for the current result page
        /// </summary>
        /// <returns>True on success, False for any failure</returns>
        bool GenerateOutputs();

        /// <summary>
        /// Generate the output(s) with an URLPathToDirectory
        /// </summary>
        /// <param name="RelativeUrlPath">Path to the the local directory to store the files</param>
        /// <returns>True on success, False for any failure</returns>
        bool GenerateOutputs(string RelativeUrlPath);

        /// <summary>
        /// Get the HTML for AJAX
        /// </summary>
        string GetHtmlAJAXOutput();

        /// <summary>
        /// Get the HTML for AJAX
        /// </summary>
        string GetHtmlAJAXOutput(JSONXTabSettings JSONSettings);

        /// <summary>
        /// Get the JSON for AJAX
        /// </summary>
        string GetJSONOutput(JSONXTabSettings JSONSettings);

        /// <summary>
        /// Get the JSON for AJAX
        /// </summary>
        string GetJSONOutput();

        /// <summary>
        /// Settings control which parts appear in the JSON.
        /// </summary>
        string ToJSON(JSONXTabSettings JSONSettings);

        IExportDataTable ToExportDataTable();

        /// <summary>
        /// StartIndex selects where the export begins.
        /// </summary>
        IExportDataTable ToExportDataTable(int StartIndex);
    }
}
