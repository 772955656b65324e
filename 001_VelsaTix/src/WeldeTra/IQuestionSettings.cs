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
    public interface IQuestionSettings : ICloneable<IQuestionSettings>
    {
        /// <summary>
        /// Sort holds the sort setting used for this question.
        /// </summary>
        int Sort
        {
            get;
            set;
        }

        /// <summary>
        /// Switches statistic calculation on or off for this question.
        /// </summary>
        bool AllowStatisticCalculation
        {
            get;
            set;
        }

        /// <summary>
        /// Aggregation type. Possible values :
        ///  - 1 : Minimum
        ///  - 2 : Maximum
        ///  - 4 : Mean 
        ///  - 8 : Sum 
        /// </summary>
        /// <value>Aggregation type</value>
        int Aggregation
        {
            // The values are powers of two, so they can be combined. For example, Minimum | Mean
            // gives 5.
            get;
            set;
        }

        /// <summary>
        /// Flag if break after this question
        /// </summary>
        bool IsBreakAfter
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the format used to display responses.
        /// </summary>
        string ResponseFormat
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
