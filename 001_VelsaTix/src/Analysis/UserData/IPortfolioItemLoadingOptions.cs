using System;
using System.Collections.Generic;
using MelveZo;

namespace Analysis.UserData
{
    /// <summary>
    /// Loading options of a portfolio item
    /// </summary>
    public interface IPortfolioItemLoadingOptions : IEnumerable<KeyValuePair<string, ePortfolioItemLoadingType>>, MelveZo.IXMLTransformable, MelveZo.ICloneable<IPortfolioItemLoadingOptions>
    {
        /// <summary>Get/Set the loading type of the given element</summary>
        ePortfolioItemLoadingType this[string PortfolioItemLoadingTypeItem]
        {
            // Keyed by element name. Each element loads either Static or Dynamic.
            get;
            set;
        }

        /// <summary>Check if the given element has a loading type</summary>
        bool Contains(string PortfolioItemLoadingTypeItem);

        /// <summary>Update the loading type of the given element</summary>
        void Update(string Key, ePortfolioItemLoadingType Value);
    }
}
