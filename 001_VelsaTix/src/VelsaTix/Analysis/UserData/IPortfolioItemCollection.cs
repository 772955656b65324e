/*
 * A list of portfolio items that renders as XML and as JSON, with or without JSON portfolio
 * settings.
 */
using System;

using MelveZo;

using VelsaTix.TelneNo;
using EvroZo;
using VelsaTix.EvroZo;
using VelsaTix.WeldeTra;

namespace VelsaTix.Analysis.UserData
{
    [System.CLSCompliant(false)]
    public interface IPortfolioItemCollection : IBasicList<IPortfolioItem>, IXMLTransformable, IJSONTransformable
	{
        string ToJSON(JSONPortfolioSettings jsonSettings);
    }
}
