/*
 * Portfolio settings that carry the export merge options and can be rendered as XML.
 */
using System;

using MelveZo;

using Analysis.XTab;

namespace VelsaTix.Analysis.UserData
{
    [System.CLSCompliant(false)]
    public interface IPortfolioSettings : IExceptionnable, IXMLTransformable
    {
        IMergeOptionsExport ExportOptions { get; set; }
    }
}
