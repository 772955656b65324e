/*
 * Per-question display options with IsDefault and ToXml, the same pair that IResponseSettings
 * offers.
 */
using System;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface IQuestionSettings : ICloneable<IQuestionSettings>
    {
        int Sort { get; set; }        
        bool AllowStatisticCalculation { get; set; }        
        int Aggregation { get; set; }        
        bool IsBreakAfter { get; set; }
        string ResponseFormat { get; set; }

        bool IsDefault();

        string ToXml();
    }
}
