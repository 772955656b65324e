/*
 * Defines the response model: the response type codes, the base-type codes for don't-know and
 * not-asked, and the IResponse contract. A response has an id, an index, an entry code, a caption,
 * original and current values and a script. It also holds a settable ParentResponse, child
 * Responses, settings, a response context and a double Count. It loads from question XML or
 * analysis XML, converts to a DorreVan ProfileItem, XML or JSON, and can be cloned with a parent
 * passed in.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;
using System.Xml;
using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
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
    public enum eResponseType
    {
        Default = 0,
        Group = 1,
        Calculated = 2
    }

    [Serializable]
    public enum eResponseBaseType
    {
        Default = 0,
        DontKnow = 1,
        NotAsked = 2
    }

    public interface IResponse : IItem, IExtendedListItem, ICloneable<IResponse>, IExceptionnable, IJSONTransformableVerbosable
    {
        int Id { get; set; }
        int Index { get; set; }
        string EntryCode { get; set; }
        eResponseType Type { get; set; }
        bool IsGroupAllResponses { get; set; }
        bool IsGroupAndLeave { get; set; }
        eResponseBaseType BaseType { get; set; }
        string Caption { get; set; }
        bool IsSelected { get; set; }
        string OriginalValue { get; set; }
        string Value { get; set; }
        string Script { get; set; }

        /// <summary>
        /// The parent link and the child collection are separate settable properties, so the tree
        /// is navigable both upward and downward.
        /// </summary>
        IResponse ParentResponse { get; set; }
        IResponseCollection Responses { get; set; }
        IResponseSettings Settings { get; set; }
        IResponseContext ResponseContext { get; set; }
        void LoadFromXml(IQuestion question, XmlNode myNode, IXTabDefinitionContext context);
        /// <summary>
        /// Context and report are both passed by ref, so the implementation can replace either
        /// reference seen by the caller.
        /// </summary>
        void LoadFromAnalyseXml(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report);
        ProfileItem ToAVSProfileItem(eXTabProfileLocation location);
        ProfileItem ToAVSProfileItem(eXTabProfileLocation location, eAVSProfileResponseCaptionType captionType);
        string ToXml();
        /// <summary>
        /// This overload also takes an original response to compare with and a flag whose name
        /// allows an empty-string result, besides a ref context.
        /// </summary>
        string ToXml(IResponse originalResponse, bool allowToReturnEmptyString, ref IXTabDefinitionContext context);
        /// <summary>
        /// Count is a double, so it can hold non-integer values.
        /// </summary>
        double Count { get; set; }

        string ToJSON(JSONQuestionSettings jsonSettings);
        JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings);

        /// <summary>
        /// Declared beside the parameterless Clone from ICloneable of IResponse; this one takes a
        /// parent response, matching IResponseCollection.Clone(IResponse).
        /// </summary>
        IResponse Clone(IResponse parentResponse);
    }
}
