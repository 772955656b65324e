/*
 * A chart data source: a DataSet, caption lists for rows and columns, a cross-tab test, string
 * lookups of a cell's value, properties and href by row and column index, and text interpretation.
 */
using System.Data;
using System.Collections;

using MelveZo;
using VelsaTix.MelveZo;

namespace VelsaTix.DranoRo
{
    public interface IChartData : IExceptionnable
    {
        DataSet Data { get; }
        bool IsCrossTab();
        ArrayList CaptionsInRow { get; }
        ArrayList CaptionsInCol { get; }
        string GetData(int RowIndex, int ColIndex);
        string GetDataProperties(int RowIndex, int ColIndex);
        string GetHrefProperty(int RowIndex, int ColIndex);
        string Interpret(string Text);
    }

}
