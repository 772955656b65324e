/*
 * A list of IPortfolioItem entries that can be converted to XML and JSON.
 */
using System;
using MelveZo;

namespace Analysis.UserData
{
    /// <summary>
    /// Collection of portfolio items
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IPortfolioItemCollection : IBasicList<IPortfolioItem>, ICollectionBase, IXMLTransformable, IJSONTransformable
    {
        /// <summary>
        /// This overload takes JSONPortfolioSettings for building the JSON form.
        /// </summary>
        string ToJSON(JSONPortfolioSettings JSONSettings);
    }
}
