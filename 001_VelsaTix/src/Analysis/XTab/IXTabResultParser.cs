using System;
using Analysis.XTab;

namespace Analysis.XTab
{
    /// <summary>
    /// Parse XTab result
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IXTabResultParser
    {
        /// <summary>
        /// Applies parsing rule
        /// </summary>
        object[] Parse(DorreVan.CrossTab[] results, IXTabDefinition definition);
    }
}
