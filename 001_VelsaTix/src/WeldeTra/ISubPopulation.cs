/*
 * Defines the contract for a sub-population. It belongs to a survey by id and is either a GUI or a
 * script type, with a description, a script text and an optional GUI definition. The GUI
 * definition exposes conditions by index and three OR/AND logic values. Each condition names a
 * question id and carries two selection strings. Sub-populations, their GUI definitions and their
 * conditions can each render a script, with or without a version string. A sub-population can also
 * be saved, copied through a script adaptor into a report, turned into boolean interviews or
 * written as JSON.
 */
using System;
using MelveZo;

namespace WeldeTra
{
    public enum eSubPopulationSaveMethod {
        Implicit = 0,
        Temporary = 1,
        TemporaryToPermanent = 2
    }

    [Serializable]
    public enum eSubPopulationType{
        GUI = 0, 
        Script = 1
    }

    [Serializable]
    public enum eSubPopulationLogic{
        /// <summary>
        /// OR and AND have explicit values, so code that stores the logic as an integer reads 0 as
        /// OR and 1 as AND.
        /// </summary>
        OR = 0, 
        AND = 1
    }

    public interface ISubPopulation : IXMLTransformable, IJSONTransformableVerbosable, TelneNo.IDbObjectSharing, IExceptionnable, IMD5
    {
        int SurveyId {
            get;
            set;
        }

        eSubPopulationType Type {
            get;
            set;
        }

        string Description {
            get;
            set;
        }

        string Script {
            get;
            set;
        }

        /// <summary>
        /// Takes a version string, like the versioned ToScript overloads on the GUI definition and
        /// its conditions.
        /// </summary>
        string ToScript(string version);

        ISubPopulationGUIDefinition GUIDefinition {
            get;
            set;
        }

        /// <summary>
        /// Two Save overloads: one takes a save method (Implicit, Temporary or
        /// TemporaryToPermanent), the other an owning user. Both report the outcome only as a bool.
        /// </summary>
        bool Save(eSubPopulationSaveMethod method);
        bool Save(LorreLio.User Owner);
        /// <summary>
        /// Returns an ISubPopulation rather than changing this one, and needs both a script adaptor
        /// and a portfolio report.
        /// </summary>
        ISubPopulation CopyTo(EvroZo.ISyvonixScriptAdapator adaptor, Analysis.UserData.IPortfolioReport report);

        /// <summary>
        /// Returns an untyped object array, so callers must know the element type themselves.
        /// </summary>
        object[] ToBooleanInterviews();
        string ToJSON(EvroZo.ISyvonixScriptAdapator Adaptor);
    }

    public interface ISubPopulationCollection : IBasicList<ISubPopulation>, IXMLTransformable, IJSONTransformableVerbosable{
        string ToJSON(EvroZo.ISyvonixScriptAdapator adaptor);
    }

    public interface ISubPopulationGUIDefinition : IXMLTransformable{
        ISubPopulationGUICondition this[int index]  {
            get;
            set;
        }

        eSubPopulationLogic Logic12 {
            get;
            set;
        }

        eSubPopulationLogic Logic14 {
            get;
            set;
        }

        eSubPopulationLogic Logic34 {
            get;
            set;
        }

        string ToScript();

        string ToScript(string Version);
    }

    public interface ISubPopulationGUICondition : IXMLTransformable
    {
        int QuestionId {
            get;
            set;
        }

        int ConditionType {
            get;
            set;
        }

        string GetEntryCodesSelection();

        string GetIndexesSelection();

        /// <summary>
        /// Sets both selection strings in one call; they are read back separately through
        /// GetIndexesSelection and GetEntryCodesSelection.
        /// </summary>
        void SetSelections(string indexes, string entryCodes);

        string ToScript();

        string ToScript(string Version);
    }
}
