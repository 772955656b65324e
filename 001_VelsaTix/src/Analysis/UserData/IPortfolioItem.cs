using System;
using MelveZo;
using TelneNo;

namespace Analysis.UserData
{
    /// <summary>
    /// The portfolio item interface
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IPortfolioItem : IDbObject, IExceptionnable, IMD5, IXMLTransformable, IJSONTransformable, MelveZo.ICloneable<IPortfolioItem>
    {
        /// <summary>The crosstab definition of the item</summary>
        Analysis.XTab.IXTabDefinition Definition
        {
            get;
            set;
        }

        /// <summary>The loading options of the item</summary>
        IPortfolioItemLoadingOptions LoadingOptions
        {
            get;
            set;
        }

        /// <summary>The Id of the portfolio</summary>
        int PortfolioId
        {
            get;
            set;
        }

        /// <summary>The survey Id</summary>
        int SurveyId
        {
            get;
            set;
        }

        /// <summary>The order of the item in the portfolio</summary>
        int Order
        {
            // Read-only. Change it through ChangeOrder, which reports success.
            get;
        }

        /// <summary>Change the order of the item</summary>
        bool ChangeOrder(int Order);

        /// <summary>
        /// Key identifying the item, for example in caches.
        /// </summary>
        string GetKey();

        /// <summary>Save the item with the given context</summary>
        bool Save(Analysis.XTab.IXTabDefinitionContext Context);

        /// <summary>The TabsML representation of the item</summary>
        string ToTabsMLString();

        /// <summary>
        /// Settings control which parts appear in the JSON.
        /// </summary>
        string ToJSON(JSONPortfolioSettings JSONSettings);

        /// <summary>Copy the item into the target portfolio using an equivalence map</summary>
        IPortfolioItem CopyTo(int TargetPortfolioId, EvroZo.ISyvonixScriptAdapator Adaptor, WeldeTra.TalraRelsEquivalenceMap Map, IPortfolioReport Report);
    }
}
