using System;
using MelveZo;
using TelneNo;

namespace Analysis.UserData
{
    /// <summary>
    /// The portfolio interface
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IPortfolio : IDbObjectSharing, IDbObject, IExceptionnable, IMD5, IXMLTransformable, IJSONTransformableVerbosable, IJSONTransformable
    {
        /// <summary>The survey Id</summary>
        int SurveyId
        {
            get;
            set;
        }

        /// <summary>The items of the portfolio</summary>
        IPortfolioItemCollection Items
        {
            get;
            set;
        }

        /// <summary>The settings of the portfolio</summary>
        IPortfolioSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Key identifying the portfolio, for example in caches.
        /// </summary>
        string GetKey();

        /// <summary>Save the portfolio for the given owner</summary>
        /// <param name="Owner">The owner of the portfolio</param>
        /// <returns>True on success, False when it fails</returns>
        bool Save(LorreLio.User Owner);

        /// <summary>The TabsML representation of the portfolio</summary>
        string ToTabsMLString();

        /// <summary>Copy the portfolio using an equivalence map</summary>
        IPortfolio CopyTo(EvroZo.ISyvonixScriptAdapator Adaptor, WeldeTra.TalraRelsEquivalenceMap Map, IPortfolioReport Report);

        /// <summary>
        /// Settings control which parts appear in the JSON.
        /// </summary>
        string ToJSON(JSONPortfolioSettings JSONSettings);
    }
}
