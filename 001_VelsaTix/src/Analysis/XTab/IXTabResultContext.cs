using System.Runtime.InteropServices;
using EvroZo;

namespace Analysis.XTab
{
    /// <summary>
    /// Crosstab Results Context interface
    /// </summary>
    /// <remark>
    /// IXTabResultContext extends the ISyvonixVistaContext, it adds additionnal property that only apply to crosstabulation
    /// </remark>
    [ComVisible(false)]
    public interface IXTabResultContext : ISyvonixVistaContext
    {
        /// <summary>
        /// Current page number
        /// </summary>
        int CurrentPage
        {
            // Current page, out of PagesCount.
            get;
            set;
        }
        /// <summary>
        /// Total number of page in the list of IXTabResults
        /// </summary>
        int PagesCount
        {
            get;
            set;
        }
        /// <summary>
        /// The title
        /// </summary>
        string Title
        {
            get;
            set;
        }
        /// <summary>
        /// The header option that can be overrided by assigning a custom value
        /// </summary>
        IMergeOptionsHeaders Headers
        {
            // Custom values override the definition's header options for this result.
            get;
            set;
        }
        /// <summary>
        /// The number format option that can be overrided by assigning a custom value
        /// </summary>
        IMergeOptionsNumberFormattings NumberFormattings
        {
            // Custom values override the definition's number format options.
            get;
            set;
        }
        
        /// <summary>
        /// Question captions, kept separately for rows, columns and edges.
        /// </summary>
        IRowColEdge<string> CaptionOfQuestion
        {
            get;
            set;
        }
    }
}
