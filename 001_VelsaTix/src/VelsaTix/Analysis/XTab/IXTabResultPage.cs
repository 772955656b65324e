/*
 * Contracts for one tabulation result page and for the list of such pages. A page renders itself
 * as JSON, HTML or an export data table, and the list belongs to one IXTabDefinition.
 */
using VelsaTix.Core;
using VelsaTix.Export;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Analysis.XTab
{
    public interface IXTabResultPage
    {
        int Index { get; }
        string Title { get; }
        eXTabResultType Type { get; }
        string ResultToJSON();
        string ResultToHTML();
        IExportDataTable ResultToDataTable(ExportSettings exportSettings, string pageName = "");
        string ToJSON(JSONXTabSettings jsonSettings);
    }

    public interface IXTabResultPageCollection : IBasicList<IXTabResultPage>
    {
        IXTabDefinition Definition { get; }

        /// <summary>
        /// Converts the whole page list, where IXTabResultPage.ToJSON converts a single page.
        /// </summary>
        string ToJSON(JSONXTabSettings jsonSettings);
        IExportDataTableCollection ToDataTableCollection(ExportSettings exportSettings);
    }
}
