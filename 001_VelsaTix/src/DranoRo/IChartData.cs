using System.Data;
using System.Collections;
using MelveZo;

namespace DranoRo
{
    /// <summary>
    /// Chart data interface
    /// </summary>
    public interface IChartData:IExceptionnable
    {
        /// <summary>Get the data structure that contain the result of a crosstab</summary>
        DataSet Data
        {
            get;
        }
        /// <summary>Used the check if the current set of data is a crosstab</summary>
        /// <returns>True if it's a crosstab definition. False for single profile where the type is either Open, Numeric, Category or Mulitpunch</returns>
        bool IsCrossTab();
        /// <summary>
        /// Get all the captions of the rows
        /// </summary>
        ArrayList CaptionsInRow
        {
            get;
        }
        /// <summary>
        /// Get all the captions of the columns
        /// </summary>
        ArrayList CaptionsInCol
        {
            get;
        }

        /// <summary>Get data by column and/or row index</summary>
        /// <param name="RowIndex">the row index</param>
        /// <param name="ColIndex">the column index</param>
        /// <returns>A fomated string regarding the property assigned to the result</returns>
        string GetData(int RowIndex, int ColIndex);

        /// <summary>Get data properties by column and/or row index</summary>
        /// <param name="RowIndex">the row index</param>
        /// <param name="ColIndex">the column index</param>
        /// <returns>A xml represnetaion of the properties assigned to a cell</returns>
        string GetDataProperties(int RowIndex, int ColIndex);
        /// <summary>Get the HREF property by column and/or row index</summary>
        /// <param name="RowIndex">the row index</param>
        /// <param name="ColIndex">the column index</param>
        /// <returns>A hyperlink if found, else an emptry string</returns>
        /// <vremark>The HTML deals with the way to display a hyperlink</vremark>
        string GetHrefProperty(int RowIndex, int ColIndex);
        /// <summary>
        /// Parse a complex definition PERCENTAGE(xy) or ROW(xy) or COL(xy) AVERAGE(x/y)
        /// </summary>
        /// <param name="Text">The text to parse</param>
        /// <returns>The formatted text</returns>
        string Interpret(string Text);
    }
}
