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
    /// Turns one result page into output; the type of the returned object depends on the
    /// implementation.
    /// </summary>
    public interface IXTabPageResultParser
    {
        object                  GetOutput();
        Exception               LastException { get; }
    }

}
