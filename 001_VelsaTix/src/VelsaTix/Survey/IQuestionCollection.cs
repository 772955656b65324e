/*
 * Declares an ordered collection of questions. It combines the extended and basic list contracts
 * with cloning, exception tracking and verbose JSON. The whole set converts to a DorreVan Profile
 * for a profile location and advanced sort options, and to XML or JSON.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;

using DorreVan;
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;

using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;

using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    public interface IQuestionCollection : IExtendedList<IQuestion, IQuestionCollection>, IBasicList<IQuestion>, ICollectionBase, ICloneable<IQuestionCollection>, IExceptionnable, IJSONTransformableVerbosable
    {
        Profile ToAVSProfile(eXTabProfileLocation location, IMergeOptionsAdvancedSort advancedSort);
        /// <summary>
        /// Adds an explicit AJAX-specific flag, spelled isAjaxSpecific here but isAJAXSpecific on
        /// IQuestion.
        /// </summary>
        Profile ToAVSProfile(eXTabProfileLocation location, IMergeOptionsAdvancedSort advancedSort, bool isAjaxSpecific);
        string ToXml();
        string ToXml(ref IXTabDefinitionContext context);
        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
