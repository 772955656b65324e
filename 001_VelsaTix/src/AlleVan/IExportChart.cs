/*
 * Declares how a chart sits in an export: its cell position and span, the row and column range of
 * its data, an optional image file path, and its chart template.
 */
using MelveZo;

using VelsaTix.Analysis.XTab;
using DranoRo;

namespace AlleVan
{
    public interface IExportChart
    {
        int RowIndex { get; set; }
        int Rowspan { get; set; }
        int ColumnIndex { get; set; }
        int Colspan { get; set; }
        int BeginDataRow { get; set; }
        int EndDataRow { get; set; }
        int BeginDataColumn { get; set; }
        int EndDataColumn { get; set; }
        bool IsImageFile { get; set; }
        string ImageFilePath { get; set; }
        IChartTemplate Template { get; set; }
    }
}
