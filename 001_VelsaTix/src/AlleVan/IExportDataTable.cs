/*
 * Declares a named export table that holds rows, columns and charts, and tracks which cells are
 * taken: SetAsUsed marks a row and column position, IsUsed queries one, and UpdateMaxColumns takes
 * a column index.
 */
using System;

using MelveZo;

namespace AlleVan
{
    #region IExportDataTable
    public interface IExportDataTable
    {
        string Name { get; set; }
        IExportChartCollection Charts { set; get;}
        IExportDataColumnCollection Columns { set; get; }
        IExportDataRow this[int Index] { set; get; }
        int Count { get; }
        IExportDataRow NewRow();
        void SetAsUsed(int RowIndex, int ColumnIndex);
        void UpdateMaxColumns(int ColumnIndex);
        bool IsUsed(int RowIndex, int ColumnIndex);
    }
    #endregion
}
