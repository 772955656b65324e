/*
 * Declares per-question settings: sort and raw-data sort codes, aggregation, a statistic
 * permission, a break-after flag and a response format string. It also has a default check, XML
 * output, and a copy method through ICloneable of its own type.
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
    public interface IQuestionSettings : ICloneable<IQuestionSettings>
    {
        int Sort { get; set; }
        int RawDataSort { get; set; }
        bool AllowStatisticCalculation { get; set; }
        int Aggregation { get; set; }
        bool IsBreakAfter { get; set; }
        string ResponseFormat { get; set; }

        bool IsDefault();
        string ToXml();
    }
}
