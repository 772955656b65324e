using System;

namespace Analysis.UserData
{
    /// <summary>
    /// Item stored in the portfolio cache
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ICachePortfolioItem
    {
        /// <summary>The Id of the item</summary>
        int Id
        {
            get;
            set;
        }

        /// <summary>The name of the item</summary>
        string Name
        {
            get;
            set;
        }

        /// <summary>The hash code of the item</summary>
        string HashCode
        {
            // Stored as a string and compared by WasChange to detect changes to the item.
            get;
            set;
        }

        /// <summary>The expiration date of the item</summary>
        double ExpirationDate
        {
            // OLE Automation style double, which IsExpire tests.
            get;
            set;
        }

        /// <summary>Check if the item has expired</summary>
        bool IsExpire();

        /// <summary>Check if the item was changed</summary>
        bool WasChange();

        /// <summary>The crosstab results of the item</summary>
        Analysis.XTab.IXTabResults Results
        {
            get;
            set;
        }

        /// <summary>Get an XML representation of the item</summary>
        string ToXml();
    }
}
