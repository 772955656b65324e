using System;

namespace DranoRo
{
    /// <summary>The chart builder interface</summary>
    /// <remarks>The chart builder's role is to build the chart</remarks>
    public interface IChartBuilder
    {
        /// <summary>
        /// Get the last exception that was raised during the process
        /// </summary>
        Exception LastException
        {
            get;
        }
        /// <summary>
        /// Get the path to the chart built
        /// </summary>
        string FileName
        {
            // Path of the image file produced by CreateGraph.
            get;
        }
        /// <summary>
        /// Get the HTML map
        /// </summary>
        string Map
        {
            // HTML image map produced by CreateGraph.
            get;
        }
        /// <summary>
        /// Gets or sets the width of the chart
        /// </summary>
        int ChartWidth
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the height of the chart
        /// </summary>
        int ChartHeight
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the path to the temporary directory where to store the chart
        /// </summary>
        string TemporaryDirectoryPath
        {
            // Folder where CreateGraph writes the image.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the Chart template
        /// </summary>
        IChartTemplate Template
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the data
        /// </summary>
        IChartData Data
        {
            get;
            set;
        }
        /// <summary>
        /// Create the chart
        /// </summary>
        /// <returns>True on success, False when it fails</returns>
        bool CreateGraph();
        /// <summary>
        /// Gets the HTML representation of the map
        /// </summary>
        /// <param name="UrlPathToDirectory">Url path to the directory to use in the HTML hyperlink</param>
        /// <returns>The HTML representation of the map</returns>
        string ToHTML(string UrlPathToDirectory);
    }
}
