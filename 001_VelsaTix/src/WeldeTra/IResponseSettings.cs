using System;
using System.Xml;

using TelneNo;
using EvroZo;
using MelveZo;
using DalnoVia;
using LorreLio;

namespace WeldeTra
{
    /// <summary>
    /// Interface of the Settings (AJAX) object
    /// </summary>
    public interface IResponseSettings : ICloneable<IResponseSettings>
    {
        /// <summary>
        /// Value is stored as a string.
        /// </summary>
        string Value
        {
            get;
            set;
        }

        // Annotated
        // In the AJAX managed the allow sort flag is not in the settings but in the Response itsellf

        bool AllowSort
        {
            get;
            set;
        }

        /// <summary>
        /// Pushes this response to the end when sorting is applied.
        /// </summary>
        bool MoveToEnd
        {
            get;
            set;
        }

        // NonAnnotated settings

        bool ShowCount
        {
            get;
            set;
        }

        bool ShowPercentage
        {
            get;
            set;
        }

        bool ShowOther
        {
            get;
            set;
        }

        bool IsBreakAfter
        {
            get;
            set;
        }

        bool IsEmptyRowAfter
        {
            get;
            set;
        }

        /// <summary>
        /// Decides whether the total is included in the column significance.
        /// </summary>
        bool IsTotalInColSig
        {
            get;
            set;
        }

        bool AllowRanking
        {
            get;
            set;
        }

        /// <summary>
        /// Width and Height are doubles.
        /// </summary>
        double Width
        {
            get;
            set;
        }

        double Height
        {
            get;
            set;
        }

        /// <summary>
        /// SpecialValue is a plain int.
        /// </summary>
        int SpecialValue
        {
            get;
            set;
        }

        /// <summary>
        /// Min and Max set a range, and IsIncludeMin and IsIncludeMax decide whether each bound is
        /// inclusive. For example, Min 0 exclusive and Max 10 inclusive gives the range (0, 10].
        /// </summary>
        double Min
        {
            get;
            set;
        }

        bool IsIncludeMin
        {
            get;
            set;
        }

        double Max
        {
            get;
            set;
        }

        bool IsIncludeMax
        {
            get;
            set;
        }

        /// <summary>
        /// Flag that determines wether the percentage represented
        /// in the response is out of the survey sample or the
        /// parent response count sample.
        /// </summary>
        bool IsPercentageOnBase
        {
            get;
            set;
        }

        /// <summary>
        /// Flag that determines wheter a category or an open ended
        /// response should be aggregated like statistical calculation
        /// to appear in the statistical calculation report.
        /// </summary>
        bool IsAppearLikeStatCalc
        {
            get;
            set;
        }

        /// <summary>
        /// Test if the current settings are default
        /// </summary>
        bool IsDefault();

        /// <summary>
        /// Export this settings to Xml
        /// </summary>
        string ToXml();
    }
}
