/*
 * Declares a portfolio and the loading options of its items. A portfolio is a shareable stored
 * object tied to a survey. It holds an item collection and settings, and can be rendered as XML,
 * as JSON with or without verbose output or JSON settings, and as a TabsML string. It can be saved
 * with an owning User, and CopyTo produces a copy of it.
 */
using System;

using MelveZo;

using VelsaTix.TelneNo;
using VelsaTix.EvroZo;
using VelsaTix.WeldeTra;
using VelsaTix.LorreLio;

namespace VelsaTix.Analysis.UserData
{
    public enum ePortfolioItemLoadingType { Static, Dynamic }

    /// <summary>
    /// An enumerable of string keys paired with a static or dynamic loading type, cloneable and
    /// XML-renderable, with an indexer, Contains and Update by key.
    /// </summary>
    public interface IPortfolioItemLoadingOptions : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, ePortfolioItemLoadingType>>, IXMLTransformable, ICloneable<IPortfolioItemLoadingOptions>
    {
        ePortfolioItemLoadingType this[string PortfolioItemLoadingTypeItem] { set; get; }
        bool Contains(string PortfolioItemLoadingTypeItem);
        void Update(string Key, ePortfolioItemLoadingType Value);
    }

    [System.CLSCompliant(false)]
    public interface IPortfolio : IDbObjectSharing, IExceptionnable, IMD5, IXMLTransformable, IJSONTransformableVerbosable
    {
		string GetKey();

        int SurveyId { get; set; }

        IPortfolioItemCollection Items { get; set; }

		IPortfolioSettings Settings { get; set; }

		bool Save(User owner);

        string ToTabsMlString();

        /// <summary>
        /// A copy needs an adaptor, a TalraRelsEquivalenceMap, and a report that takes messages
        /// through Append and AppendTitle.
        /// </summary>
        IPortfolio CopyTo(ISyvonixScriptAdapator adaptor, TalraRelsEquivalenceMap map, IPortfolioReport report);

        string ToJSON(JSONPortfolioSettings jsonSettings);
	}

    public enum ePortfolioItemType { Chapter, CrossTab, Toc }
}
