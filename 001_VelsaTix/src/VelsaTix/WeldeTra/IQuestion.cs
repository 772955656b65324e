/*
 * Defines a question node and the enum of question kinds. A question is both a list item and a
 * clonable tree node: SubQuestions nests further questions, Responses holds its answer options,
 * and CalculatedQuestion and Settings attach further parts. It serialises to XML, to JSON directly
 * or through a JSONBuilder, and to DorreVan profile questions.
 */
using System;
using VelsaTix.Analysis.XTab;
using MelveZo;
using VelsaTix.EvroZo;

namespace VelsaTix.WeldeTra
{
    /// <summary>
    /// Each loop kind equals its plain kind plus 10, for example Single 7 and LoopSingle 17, or
    /// MultipleScaled 10 and LoopMultipleScaled 20. Chapter 0 and Probability 9 have no loop form,
    /// and 8, 18 and 19 are unused.
    /// </summary>
    [Serializable]
    public enum eQuestionType
    {
	    Chapter = 0,
	    Numeric = 1,
	    NumericDiscrete = 2,
	    NumericIntervals = 3,
	    Multiple = 4,
	    Open = 5,
	    Calculated = 6,
	    Single = 7,
	    Probability = 9,
	    MultipleScaled = 10,
	    LoopNumeric =  11,
	    LoopNumericDiscrete = 12,
	    LoopNumericIntervals = 13,
	    LoopMultiple = 14,
	    LoopOpen = 15,
	    LoopCalculated  = 16,
	    LoopSingle = 17,	    
	    LoopMultipleScaled = 20,
	    ClosedVariable = 999999,
	    NumericVariable = 999998
    }

    /// <summary>
    /// global:: makes WeldeTra.IItem resolve from the root namespace rather than to
    /// VelsaTix.WeldeTra.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IQuestion : global::WeldeTra.IItem,
                                    IExtendedListItem,
                                    ICloneable<VelsaTix.WeldeTra.IQuestion>
    {
        int Id { get; set; }
        int Indent { get; set; }
        string Key { get; set; }
        eQuestionType Type { get; set; }
        int Level { get; set; }
        string Shortcut { get; set; }
        string Caption { get; set; }
        string ShortCaption { get; set; }
        string LongCaption { get; set; }
        string QuestionsInLoop { get; set; }
        string RemoveInPackage { get; set; }
        
        [System.CLSCompliant(false)]
        IQuestionCollection SubQuestions { get; set; }
        [System.CLSCompliant(false)]
        IResponseCollection Responses { get; set; }
        [System.CLSCompliant(false)]
        ICalculatedQuestion CalculatedQuestion { get; set; }
        [System.CLSCompliant(false)]
        IQuestionSettings Settings { get; set; }
        
        bool Refresh ();
        bool InitResponsesDistribution ();
        bool IsClosed();

        [System.CLSCompliant(false)]
        DorreVan.ProfileQuestion ToAVSProfileQuestion (eXTabProfileLocation location);

        [System.CLSCompliant(false)]
        DorreVan.ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation location, 
                                                                bool isAJAXSpecific);

        string ToXml();
        /// <summary>
        /// context is passed by ref, so the call may replace the caller's context object with a
        /// different one.
        /// </summary>
        string ToXml(ref VelsaTix.Analysis.XTab.IXTabDefinitionContext context);

        void SetUniqueIdentifier(string uniqueIdentifier);

        string ToJSON(JSONQuestionSettings jsonSettings);

        JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings);
    }
}
