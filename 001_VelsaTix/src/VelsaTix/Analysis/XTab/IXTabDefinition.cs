/*
 * Declares the contract for a cross-tab definition and for the context used while it is
 * serialized. A definition places question collections in rows, columns and edge, and carries
 * waves, settings, style and a chart template. It can be turned into XML, JSON or a
 * DorreVan.CrossTabDef. The context collects sub-populations by id and exposes the survey and user
 * ids.
 */
using System;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.Layout;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Analysis.XTab
{
    public interface IXTabDefinition 
        : IExceptionnable, IXmlTransformable, ICloneable<IXTabDefinition>, IJSONTransformable
    {
        string                  PortfolioItemName { get; set; }
        string                  Title { get; set; }

        IItemProperties         Properties { get; set; }
        ITabStyle               TabStyle { get; set; }
        IChartTemplate          ChartTemplate { get; set; }

        IWaveCollection         Waves { get; set; }

        IQuestionCollection     QuestionsInRow { get; set; }
        IQuestionCollection     QuestionsInColumn { get; set; }
        IQuestionCollection     QuestionsInEdge { get; set; }

        IXTabSettings           Settings { get; set; }

        bool                    IsAjaxSpecific { get; set; }

        DorreVan.CrossTabDef ToAVSCrossTabDef();
        DorreVan.CrossTabDef AVSCrossTabDef { get; }
        
        /// <summary>
        /// The context is passed by ref, so an implementation may replace the caller's context
        /// object, not only add sub-populations to it.
        /// </summary>
        string                  ToXml(ref IXTabDefinitionContext definitionContext);
        string                  ToJSON(JSONQuestionSettings questionSettings); 
    }

    public interface IXTabDefinitionContext : IXmlTransformable
    {
        void                            AddSubPopulation(ISubPopulation subPopulation);
        bool                            ContainsSubPopulation(int subPopulationId);
        /// <summary>
        /// The two LoadSubPopulations overloads read sub-populations from an XML node, one steered
        /// by a loading type and one by a report passed by ref.
        /// </summary>
        void                            LoadSubPopulations(XmlNode xmlRoot, ePortfolioItemLoadingType loadingType);
        void                            LoadSubPopulations(XmlNode xmlRoot, ref IPortfolioReport report);
        bool                            MatchSubPopulationByName { get; set; }
        void                            DeleteTemporarySubPopulations();
        int                             SurveyId { get; }
        int                             UserId { get; }
        ISubPopulation                  GetSubPopulation(int subPopulationId);
        IXTabSettings                   CurrentXTabSettings { get; set; }
    }
}
