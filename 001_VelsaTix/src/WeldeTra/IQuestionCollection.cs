using System;
using MelveZo;
using TelneNo;

namespace WeldeTra
{
    //QuestionCollection
    //Description :
    //  Describe a collection of questions for a specific survey
    /// <summary>
    /// Collection interface of the Question object
    /// </summary>
    /// <remarks>
    /// We can reorder all the components of a collection with its values or
    /// with its descendent. However, if we deletes all the components of a
    /// collection when might have weird things
    /// There are three level of read questions
    /// - the question which is open
    /// - the hierarchical level which has a good distictive values, a default value is also provided
    /// - the weight item that use to calculated the previous hierarchy, on the non-annotated survey only
    /// </remarks>
    [System.CLSCompliant(false)]
    public interface IQuestionCollection : IExtendedList<IQuestion, IQuestionCollection>, ICloneable<IQuestionCollection>, IExceptionnable, IJSONTransformableVerbosable
    {
        /// <summary>
        /// Builds a profile from the whole collection. advancedSort controls the order of the
        /// items.
        /// </summary>
        DorreVan.Profile ToAVSProfile(Analysis.XTab.eXTabProfileLocation location, Analysis.XTab.IMergeOptionsAdvancedSort advancedSort);
        /// <summary>
        /// isAjaxSpecific selects the AJAX variant, the same as for a single question.
        /// </summary>
        DorreVan.Profile ToAVSProfile(Analysis.XTab.eXTabProfileLocation location, Analysis.XTab.IMergeOptionsAdvancedSort advancedSort, bool isAjaxSpecific);
        string ToXml();
        /// <summary>
        /// context is passed by reference and may be updated while the collection is written.
        /// </summary>
        string ToXml(ref Analysis.XTab.IXTabDefinitionContext context);
        string ToJSON(JSONQuestionSettings JSONSettings);
    }
}
