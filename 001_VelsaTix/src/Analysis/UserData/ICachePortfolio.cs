using System;
using MelveZo;

namespace Analysis.UserData
{
    /// <summary>
    /// Cache of portfolio items
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ICachePortfolio : IExceptionnable
    {
        /// <summary>Add an item in the cache</summary>
        /// <param name="Item">The item to add</param>
        void Add(ICachePortfolioItem Item);

        /// <summary>Get/Set the item at the given index</summary>
        ICachePortfolioItem this[int Index]
        {
            // Items are addressed by position. Use IndexOf to find an item's position from its Id.
            get;
            set;
        }

        /// <summary>Get the index of the item with the given Id</summary>
        /// <param name="ItemId">The Id of the item</param>
        /// <returns>The index of the item</returns>
        int IndexOf(int ItemId);

        /// <summary>Total of items in the cache</summary>
        int Count
        {
            get;
        }

        /// <summary>Get an XML representation of the cache</summary>
        string ToXml();

        /// <summary>Get/Set if the cache can be removed</summary>
        bool IsRemovable
        {
            // Marks whether the whole cache may be discarded.
            get;
            set;
        }
    }
}
