/*
 * Declares per-response settings: sorting and move-to-end flags, count, percentage and other
 * display switches, and break and empty-row layout. It also covers significance and ranking
 * switches, width and height, a special value, and a numeric range whose ends each carry an
 * include flag. It clones, reports whether it holds defaults, and writes XML.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;

using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;
using VelsaTix.Exceptions;
using VelsaTix.Security;

namespace VelsaTix.Survey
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
        /// Min and Max each pair with an include flag; with Min 1, IsIncludeMin false, Max 5 and
        /// IsIncludeMax true, the flags mark 1 as excluded and 5 as included.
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
