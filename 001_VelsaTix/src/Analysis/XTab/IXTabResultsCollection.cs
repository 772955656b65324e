/*
 * A list of IXTabResults that can be exported as a single ExportDataTableCollection.
 */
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
    public interface IXTabResultsCollection : IBasicList<IXTabResults>, ICollectionBase, IExceptionnable
    {

        ExportDataTableCollection ToExportDataTables();

        /// <summary>
        /// Associated portfolio; it is settable, so it can be assigned after the collection is
        /// built.
        /// </summary>
        Analysis.UserData.IPortfolio Portfolio { get; set; }
    }
}
