/*
 * Defines the question model: the eQuestionType codes, a switch that picks which caption a profile
 * item shows, the JSON key names, and the IQuestion contract. A question has a key, a shortcut and
 * several captions, and may hold nested sub-questions, responses, a calculated question and
 * settings. It also inherits properties and formatting from IItem. It offers Refresh and
 * response-distribution setup, converts to a DorreVan ProfileQuestion for a given profile
 * location, and writes XML or JSON shaped by JSONQuestionSettings.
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
using DorreVan;
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;


using System.Windows.Forms;

using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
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
        DateTime = 8,
        Probability = 9,
        MultipleScaled = 10,
        /// <summary>
        /// Most loop types sit ten above their non-loop counterpart, e.g. Single 7 and LoopSingle
        /// 17, for Numeric through DateTime and for MultipleScaled; Chapter has no loop form, and
        /// 19 is LoopDateTimeOlderVersion rather than a loop Probability.
        /// </summary>
        LoopNumeric = 11,
        LoopNumericDiscrete = 12,
        LoopNumericIntervals = 13,
        LoopMultiple = 14,
        LoopOpen = 15,
        LoopCalculated = 16,
        LoopSingle = 17,
        LoopDateTime = 18,
        LoopDateTimeOlderVersion = 19,
        LoopMultipleScaled = 20,
        /// <summary>
        /// These two values are far outside 0–20, so a range test such as Type &gt;= LoopNumeric
        /// &amp;&amp; Type &lt;= LoopMultipleScaled never includes them.
        /// </summary>
        ClosedVariable = 999999,
        NumericVariable = 999998
    }

    /// <summary>
    /// Passed to GetXTabCaption, which defaults to Default, and to the captionType overloads of the
    /// response profile conversions.
    /// </summary>
    public enum eAVSProfileResponseCaptionType
    {
        Default = 0,
        EntryCode = 1,
        AJAXSpecific = 2
    }

    /// <summary>
    /// Constant names do not always match their values, e.g. RawDataSort is sortOnRawData, so
    /// search by value when tracing a key in JSON.
    /// </summary>
    public static class eJSONQuestion
    {
        public const string Key = "key";
        public const string Shortcut = "shortcut";
        public const string Caption = "caption";
        public const string Children = "children";
        public const string Sort = "sort";
        public const string RawDataSort = "sortOnRawData";
        public const string Statistic = "statistic";
        public const string Aggregation = "aggregation";
        public const string BreakAfter = "breakAfter";
    }

    public interface IQuestion : IItem, IExtendedListItem, ICloneable<IQuestion>, IExceptionnable, IJSONTransformableVerbosable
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
        /// <summary>
        /// A default argument value is compiled into each call site, so callers that omit
        /// captionType pass Default until they are rebuilt against a changed declaration; the same
        /// holds for skipResponses on Refresh.
        /// </summary>
        string GetXTabCaption(eAVSProfileResponseCaptionType captionType = eAVSProfileResponseCaptionType.Default);
        string QuestionsInLoop { get; set; }
        string RemoveInPackage { get; set; }
        IQuestionCollection SubQuestions { get; set; }
        IResponseCollection Responses { get; set; }
        ICalculatedQuestion CalculatedQuestion { get; set; }
        IQuestionSettings Settings { get; set; }

        /// <summary>
        /// The parent is linked by its key string, whereas IResponse links its parent by object
        /// reference.
        /// </summary>
        string ParentQuestionKey { get; set; }

        bool Refresh(bool skipResponses = false);
        bool InitResponsesDistribution();

        bool IsClosed();
        ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation location);
        ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation location, bool isAJAXSpecific);
        string ToXml();
        /// <summary>
        /// With ref, the implementation may replace the caller's context reference.
        /// </summary>
        string ToXml(ref IXTabDefinitionContext context);

        void SetUniqueIdentifier (string uniqueIdentifier);
        string ToJSON(JSONQuestionSettings jsonSettings);
        /// <summary>
        /// Returns the JSONBuilder itself rather than finished text, unlike ToJSON.
        /// </summary>
        JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings);

    }
}
