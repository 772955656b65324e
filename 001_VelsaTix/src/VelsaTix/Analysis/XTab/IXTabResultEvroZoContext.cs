/*
 * Contract for a read-write context that extends IEvroZoContext with paging state, a title, merge
 * options for headers and number formats, and an IRowColEdge<string> of question captions.
 */
using System.Runtime.InteropServices;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;
using VelsaTix.Core;
using VelsaTix.Survey.Scripting;

namespace VelsaTix.Analysis.XTab
{
    [ComVisible(false)]
    public interface IXTabResultEvroZoContext : IEvroZoContext
    {
        int CurrentPage { get; set; }
        int PagesCount { get; set; }
        string Title { get; set; }
        
        IMergeOptionsHeaders Headers { get; set; }
        IMergeOptionsNumberFormattings NumberFormattings { get; set; }
        IRowColEdge<string> CaptionOfQuestion { get; set; }
    }
}
