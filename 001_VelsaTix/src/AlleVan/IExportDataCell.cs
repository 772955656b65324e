/*
 * Declares the pieces of an export grid. A cell carries its row and column position, its spans, a
 * value, a text-forcing flag, aggregated CSS styles, a Hashtable of free properties and an
 * optional hyperlink. A row holds cells by index and has its own index. Columns are created
 * through NewColumn. Both a column and the column collection expose an AutoFit flag.
 */
using System;
using System.Collections;

using EvnoTec;

namespace AlleVan
{
    #region IExportDataCell
    public interface IExportDataCell
    {
        int Colspan { get; set; }

        int ColumnIndex { get; set; }

        CSSSelectorsAgregator CSSStyles { get; set; }

        Hashtable Properties { get; set; }

        int RowIndex { get; set; }

        int Rowspan { get; set; }

        object Value { get; set; }

        bool ForceValueAsText { get; set; }

        IExportHyperLink Hyperlink { get; set; }
    }
    #endregion

    #region IExportDataColumn
    public interface IExportDataColumn
    {
        bool AutoFit { get; set; }

        int Index { get; set; }
    }
    #endregion

    #region IExportDataColumnCollection
    public interface IExportDataColumnCollection
    {
        bool AutoFit { get; set; }
        IExportDataColumn this[int Index] { get; set; }
        IExportDataColumn NewColumn();
        int Count { get; }
    }
    #endregion

    #region IExportDataRow
    public interface IExportDataRow
    {
        void Add(IExportDataCell DataCell);
        IExportDataCell this[int Index] { get; set; }
        int Count { get; }
        int Index { get; set; }
    }
    #endregion
}
