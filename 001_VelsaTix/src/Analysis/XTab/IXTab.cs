using System;

namespace Analysis.XTab
{
    /// <summary>
    /// A crosstab: set Definition, call Execute, then read Results.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IXTab
    {
        /// <summary>The crosstab definition</summary>
        IXTabDefinition Definition
        {
            get;
            set;
        }
        /// <summary>
        /// Filled by Execute.
        /// </summary>
        IXTabResults Results
        {
            get;
        }
        /// <summary>Get the last exception that had occured</summary>
        Exception LastException
        {
            get;
        }
        /// <summary>
        /// Returns false on failure. Details are in LastException.
        /// </summary>
        bool Execute();
    }
}
