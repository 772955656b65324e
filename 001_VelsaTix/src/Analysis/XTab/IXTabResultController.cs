/*
 * Controller for crosstab result pages: Export and Generate each have two overloads, one taking an
 * explicit InputKey and one without.
 */
namespace Analysis.XTab
{
    public interface IXTabResultController : MelveZo.IExceptionnable
    {
        string Export(string InputKey, int PageIndex, IMergeOptionsExport Options, string OutputFileName);

        string Export(int PageIndex, IMergeOptionsExport Options, string OutputFileName);

        bool Generate(int PageIndex);

        bool Generate(string InputKey, int PageIndex);
    }
}
