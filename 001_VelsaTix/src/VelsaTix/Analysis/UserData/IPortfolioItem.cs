/*
 * Declares a copy report that gathers messages and titles under a file path, and a portfolio item.
 * The item is a stored, cloneable object that holds an XTab definition, loading options, and its
 * portfolio and survey ids. It renders as XML, JSON or a TabsML string, and can be copied into a
 * target portfolio.
 */
using System;

using MelveZo;

using VelsaTix.TelneNo;
using AlleVan;
using EvroZo;
using VelsaTix.EvroZo;
using VelsaTix.WeldeTra;

namespace VelsaTix.Analysis.UserData
{
    public interface IPortfolioReport
    {
        string FilePath { get; }
        void Append(string Message);
        void AppendTitle(string Message);
    }

    [System.CLSCompliant(false)]
    public interface IPortfolioItem : IDbObject, IExceptionnable, IMD5, IXMLTransformable, IJSONTransformable, ICloneable<IPortfolioItem>
	{
		string GetKey();
        /// <summary>
        /// This overload adds an XTab definition context to the parameterless Save inherited from
        /// IDbObject.
        /// </summary>
        bool Save(VelsaTix.Analysis.XTab.IXTabDefinitionContext context);
		Analysis.XTab.IXTabDefinition Definition { get; set; }
		string GetXmlDefinition();
		IPortfolioItemLoadingOptions LoadingOptions { set; get; }
        int PortfolioId { set; get; }
        int SurveyId { get; set; }
        /// <summary>
        /// Order is read-only here, so ChangeOrder is the only declared way to move an item, and it
        /// reports whether it succeeded.
        /// </summary>
        int Order { get; }
        bool ChangeOrder(int order);
        string ToTabsMlString();
        string ToJSON(JSONPortfolioSettings jsonSettings);

        /// <summary>
        /// Copy the container and its content to the the given portfolio
        /// </summary>
        IPortfolioItem CopyTo(int targetPortfolioId, ISyvonixScriptAdapator adaptor, TalraRelsEquivalenceMap map, IPortfolioReport report);
	}
}
