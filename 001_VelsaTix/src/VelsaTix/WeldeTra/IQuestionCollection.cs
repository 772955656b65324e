/*
 * A list of questions that passes IQuestionCollection itself as the second type argument of
 * IExtendedList. It can be cloned as a whole and converted to a DorreVan profile, to XML or to
 * JSON.
 */
using System;
using VelsaTix.Analysis.XTab;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    [System.CLSCompliant(false)]
    public interface IQuestionCollection : 
                                        IExtendedList<IQuestion, IQuestionCollection>, 
                                        ICloneable<IQuestionCollection>
    {
        /// <summary>
        /// global:: stops Analysis from resolving to VelsaTix.Analysis inside this namespace.
        /// </summary>
        DorreVan.Profile ToAVSProfile (
                                                eXTabProfileLocation location,                                                 
                                                global::Analysis.XTab.IMergeOptionsAdvancedSort advancedSort);        

        [System.CLSCompliant(false)]
        DorreVan.Profile ToAVSProfile(
                                                eXTabProfileLocation location,
                                                global::Analysis.XTab.IMergeOptionsAdvancedSort advancedSort,
                                                bool isAjaxSpecific);

        string ToXml();
        string ToXml (ref VelsaTix.Analysis.XTab.IXTabDefinitionContext context);

        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
