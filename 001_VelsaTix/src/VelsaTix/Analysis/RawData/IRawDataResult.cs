using System.Collections.Generic;
using VelsaTix.Survey;
using VelsaTix.Export;
using VelsaTix.Core;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Analysis.RawData
{
    /// <summary>
    /// One page of interviews; CurrentPageIndex and PageCount come from the paging requested in
    /// IRawDataSettings.
    /// </summary>
    public interface IRawDataResult : IJSONTransformable
    {
        string                      Title { get; }

        int                         CurrentPageIndex { get; }
        int                         PageCount { get; }
        int                         InterviewsCount { get; }

        /// <summary>
        /// One entry per question giving its largest response count across interviews, which sets
        /// its column count.
        /// </summary>
        IList<int>                  MaxResponsesPerQuestion { get; }

        string                      ResultToJSON();
        string                      ResultToHTML();
        /// <summary>
        /// pageName defaults to an empty string when no name is given.
        /// </summary>
        IExportDataTable            ResultToDataTable(ExportSettings exportSettings, string pageName = "");
    }

    public interface IRawDataResultParser
    {
        object                      GetOutput();
    }
}
