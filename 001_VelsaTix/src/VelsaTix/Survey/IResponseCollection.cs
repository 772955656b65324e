/*
 * Declares a response list that can be filled from a response context, from a question, or from
 * XML in two forms, question XML and analysis XML. It converts back to DorreVan ProfileItems,
 * optionally with a chosen caption type, and to JSON. The XML loaders take a string of excluded
 * items and a flag for a different structure, and one overload also takes a parent response.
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
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;
using DorreVan;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    public interface IResponseCollection : IExtendedList<IResponse, IResponseCollection>, IBasicList<IResponse>, ICollectionBase, ICloneable<IResponseCollection>, IExceptionnable, IJSONTransformableVerbosable
    {
        bool LoadFromResponseContext(IResponseContext responseContext);
        bool LoadFromQuestion(IQuestion question, bool entireList);
        void LoadFromXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, IXTabDefinitionContext context);
        /// <summary>
        /// The ref parameters let the implementation replace the caller's context and report
        /// references.
        /// </summary>
        void LoadFromAnalyseXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, ref IXTabDefinitionContext context, ref IPortfolioReport report);
        void LoadFromXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, IResponse parentResponse, IXTabDefinitionContext context);
        IResponseContext ResponseContext { get; set; }
        ProfileItems ToAVSProfileItems(eXTabProfileLocation location);
        ProfileItems ToAVSProfileItems(eXTabProfileLocation location, eAVSProfileResponseCaptionType captionType);
        /// <summary>
        /// Takes a parent response, the same pattern as IResponse.Clone(IResponse).
        /// </summary>
        IResponseCollection Clone(IResponse parentResponse);
        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
