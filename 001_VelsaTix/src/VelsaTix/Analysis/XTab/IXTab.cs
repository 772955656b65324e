using System;
using VelsaTix.Core;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Analysis.XTab
{
    /// <summary>
    /// Unlike the other analyses, errors surface through LastException here, without
    /// IExceptionnable.
    /// </summary>
    public interface IXTab
    {
        IXTabDefinition         Definition { get; set; }
        IXTabResultPageCollection Pages { get; }

        /// <summary>
        /// Returns false on failure; read LastException to learn why.
        /// </summary>
        bool                    Execute();
        Exception               LastException { get; }
    }
}
