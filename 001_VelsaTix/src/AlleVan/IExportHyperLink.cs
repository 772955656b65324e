/*
 * Describes an export link: a target string, an external flag, and a target row and cell index.
 */
namespace AlleVan
{
    #region IExportHyperLink
    public interface IExportHyperLink
    {
        string Target{get;set;}
        bool IsExternal{get;set;}
        int TargetRowIndex{get;set;}
        int TargetCellIndex{get;set;}
    }
    #endregion
}
