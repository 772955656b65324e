/*
 * Per-response display and calculation options. The settings are clonable, expose IsDefault, and
 * serialise with ToXml.
 */
using System;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface IResponseSettings : ICloneable<IResponseSettings>
    {
        string Value { get; set; }
        bool AllowSort { get; set; }
        bool MoveToEnd { get; set; }
        bool ShowCount { get; set; }
        bool ShowPercentage { get; set; }
        bool ShowOther { get; set; }
        bool IsBreakAfter { get; set; }
        bool IsEmptyRowAfter { get; set; }
        bool IsTotalInColSig { get; set; }
        bool AllowRanking { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        int SpecialValue { get; set; }
        /// <summary>
        /// Min and Max each have their own IsInclude flag, which is set independently of the
        /// bound's value.
        /// </summary>
        double Min { get; set; }
        bool IsIncludeMin { get; set; }
        double Max { get; set; }
        bool IsIncludeMax { get; set; }
        bool IsPercentageOnBase { get; set; }
        bool IsAppearLikeStatCalc { get; set; }        

        bool IsDefault();

        string ToXml();
    }
}
