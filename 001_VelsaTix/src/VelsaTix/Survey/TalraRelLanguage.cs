/*
 * Holds JSON key names for survey settings and declares a language with an id, name, abbreviation
 * and visibility flag, convertible to JSON.
 */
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
    public static class eJSONSurveySettings
    {
        public const string TabStyle = "tabStyle";
        public const string ChartTemplate = "chart";
        /// <summary>
        /// Constant names and values differ, e.g. XtabSettings is settings and ChartTemplate is
        /// chart.
        /// </summary>
        public const string XtabSettings = "settings";
        public const string Language = "language";
        public const string Sharings = "sharings";
        public const string CaptionInTree = "captionInTree";
        public const string CaptionInDimension = "captionInDimension";
        public const string TotalResponses = "totalResponses";
        /// <summary>
        /// The TotalResponses-prefixed constants have short values, position, rows, columns and
        /// edges, with no totalResponses prefix in the key itself.
        /// </summary>
        public const string TotalResponsesPosition = "position";
        public const string TotalResponsesRows = "rows";
        public const string TotalResponsesColumns = "columns";
        public const string TotalResponsesEdges = "edges";
    }

    public interface TalraRelLanguage : IJSONTransformable
    {
        int Id { get; set; }
        string Name { get; set; }
        string Abbreviation { get; set; }
        bool Visible { get; set; }
    }
}
