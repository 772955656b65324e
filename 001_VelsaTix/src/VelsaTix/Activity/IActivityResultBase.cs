using VelsaTix.Export;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Activity
{
    /// <summary>
    /// Common output forms shared by activity results: JSON, HTML or an export table.
    /// </summary>
    public interface IActivityResultBase
    {
        string                      Title { get; }

        string                      ResultToJSON();
        string                      ResultToHTML();
        IExportDataTable            ResultToDataTable();
    }
}
