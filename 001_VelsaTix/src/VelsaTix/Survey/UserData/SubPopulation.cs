/*
 * Declares subpopulations and their helpers. An ISubPopulation holds a description and a script
 * for a survey, renders as script, as an object array or as a SubPopulation, and is copied with a
 * script adaptor and a report. An ISubPopulationsAggregator is itself a list of subpopulations,
 * with Aggregate returning a Boolean and a SubPopulation property beside it. GUI definitions hold
 * indexed conditions joined by three logic values, and each renders to script.
 */
using System;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Survey.Scripting;
using VelsaTix.User;
using DorreVan;

namespace VelsaTix.Survey.UserData
{
    public interface ISubPopulation : IDbObjectSharing, IExceptionnable, IXmlTransformable, IJSONTransformableVerbosable
    {
        int SurveyId { get; set; }
        string Description { get; set; }
        string Script { get; set; }

        string ToScript();

        /// <summary>
        /// Two Save overloads: one chooses an eSubPopulationSaveMethod, and the other records an
        /// owning IUser.
        /// </summary>
        Boolean Save(eSubPopulationSaveMethod method);
        Boolean Save(IUser owner);

        Boolean AggregateWith(ISubPopulationsAggregator aggregator);

        ISubPopulation CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report);

        object[] ToBooleanInterviews();
        string ToJSON(ISyvonixScriptAdapator adaptor);

        SubPopulation ToAVSSubPopulation();
    }

    public interface ISubPopulationCollection : IBasicList<ISubPopulation>, IXmlTransformable, IJSONTransformableVerbosable
    {
        string ToJSON(ISyvonixScriptAdapator adaptor);
    }

    public interface ISubPopulationsAggregator : IBasicList<ISubPopulation>, IExceptionnable
    {
        Boolean Aggregate();
        ISubPopulation SubPopulation { get; }
    }

    public interface ISubPopulationGUIDefinition : IXmlTransformable
    {
        ISubPopulationGUICondition this[int index] { get; }
        eSubPopulationLogic Logic12 { get; }
        eSubPopulationLogic Logic14 { get; }
        eSubPopulationLogic Logic34 { get; }
        string ToScript();
    }

    public interface ISubPopulationGUICondition : IXmlTransformable
    {
        int QuestionId { get; }
        int ConditionType { get; }
        string GetEntryCodesSelection();
        string ToScript();
    }

    public interface ISubCalculation : IXmlTransformable, ICloneable<ISubCalculation>
    {
        int CalculationCode { get; set; }
        eSubCalculationIndex Index { get; } 
        IItemProperties Properties { get; set; }

        // Interop with SyvonixControl
        SubCalculation ToAVSSubCalculation();

        /// <summary>
        /// The context is passed by ref, so the implementation may replace the caller's reference
        /// as well as read it.
        /// </summary>
        string ToXml(ref VelsaTix.Analysis.XTab.IXTabDefinitionContext definitionContext);

    }
}
