/*
 * Declares the contracts for cross-tab results and settings. A result context extends the user,
 * survey and task context with a current page and page count, a title, header and number-format
 * merge options, and question captions. A results object is a list of pages tied to a definition
 * and a portfolio item, and converts to TabsML, to JSON or to export data tables. A results
 * collection belongs to a portfolio and also converts to export data tables. Settings are stored,
 * shareable and cloneable, and carry merge options, calculations and a survey id.
 */
using System;
using System.Runtime.InteropServices;

using MelveZo;

using EvroZo;
using VelsaTix.EvroZo;
using VelsaTix.TelneNo;
using VelsaTix.LorreLio;
using VelsaTix.WeldeTra;
using VelsaTix.Analysis.UserData;

using Analysis.XTab;

namespace VelsaTix.Analysis.XTab
{
	[ComVisible(false)]
	public interface IXTabResultContext : ISyvonixVistaContext
	{
		int CurrentPage {get;set;}
		int PagesCount {get;set;}
		string Title {get;set;}
        IMergeOptionsHeaders Headers { set; get; }
        IMergeOptionsNumberFormattings NumberFormattings { set; get; }
        IRowColEdge<string> CaptionOfQuestion { set; get; }
	}

    [System.CLSCompliant(false)]
    public interface IXTabResults : IBasicList<IXTabResultPage>, IExceptionnable
    {
        string Name { set;get;}
        string FileName { get;set;}
        string InputKey { get;set;}
        string OutputKey { get;set;}
        IXTabDefinition Definition { set; get;}
        IPortfolioItem PortfolioItem { set; get; }
        string ToTabsMLString();
        string ToJSON(JSONXTabSettings jsonSettings);
        AlleVan.ExportDataTableCollection ToExportDataTables();
        /// <summary>
        /// This overload takes a skip-summary flag and a start index, neither of which the
        /// parameterless overload accepts.
        /// </summary>
        AlleVan.ExportDataTableCollection ToExportDataTables(bool skipSummary, int startIndex);
    }

    [System.CLSCompliant(false)]
    public interface IXTabResultsCollection : IBasicList<IXTabResults>, IExceptionnable
    {
        AlleVan.ExportDataTableCollection ToExportDataTables();
        IPortfolio Portfolio { set; get; }
    }

    [System.CLSCompliant(false)]
    public interface IXTabSettings : IDbObjectSharing, IExceptionnable, IMD5, IXMLTransformable, ICloneable<IXTabSettings>, IJSONTransformableVerbosable
    {
	    IMergeOptions MergeOptions { set; get; }
        ICalculationCollection Calculations { set; get; }
        /// <summary>
        /// Context is passed by ref, so an implementation may replace the caller's context object
        /// while writing the XML.
        /// </summary>
        string ToXml(ref IXTabDefinitionContext Context);
        int SurveyId{set;get;}
    }
}
