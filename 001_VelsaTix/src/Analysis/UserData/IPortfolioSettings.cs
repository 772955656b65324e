using System;
using MelveZo;

namespace Analysis.UserData
{
    /// <summary>
    /// The portfolio settings interface
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IPortfolioSettings : IExceptionnable, IXMLTransformable
    {
        /// <summary>The export options</summary>
        Analysis.XTab.IMergeOptionsExport ExportOptions
        {
            // Export options applied when the portfolio is exported.
            get;
            set;
        }
    }
}
