/*
 * Declares the integer codes that classify survey questions, calculated questions, response bases,
 * response kinds and profile response captions.
 */
using System;

namespace WeldeTra
{
    [Serializable]
    public enum eQuestionType : int{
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
        LoopNumeric = 11, 
        LoopNumericDiscrete = 12, 
        LoopNumericIntervals = 13, 
        LoopMultiple = 14, 
        LoopOpen = 15,
        LoopCalculated = 16,
        LoopSingle = 17, 
        LoopMultipleScaled = 20, 
        ClosedVariable = 999999, 
        NumericVariable = 999998
    }

    [Serializable]
    public enum eCalculatedQuestionType : int{
        Numeric = 0, 
        Closed, 
        Probability
    }

    [Serializable]
    public enum eResponseBaseType : int {
        Default = 0, 
        DontKnow = 1, 
        NotAsked = 2
    }

    [Serializable]
    public enum eResponseType : int{
        Default = 0, 
        Group, 
        Calculated
    }

    public enum eAVSProfileResponseCaptionType : int
    {
        Default = 0,
        EntryCode,
        AJAXSpecific
    }
}
