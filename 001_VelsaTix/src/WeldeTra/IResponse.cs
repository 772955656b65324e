using System;
using System.Xml;
using TelneNo;
using EvroZo;
using MelveZo;
using LorreLio;
using DorreVan;

namespace WeldeTra
{
     //Response
    //Description :
    //    Define a base item that can be a weight or a response for Analyse or not for annotated
    //    or not
    /// <summary>
    /// Clean from all ADO COM reference
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IResponse : IItem, IExtendedListItem, ICloneable<IResponse>, IExceptionnable, IJSONTransformableVerbosable
    {
        /// <summary>
        /// Index gives the position among the sibling responses, and EntryCode is the code that was
        /// entered.
        /// </summary>
        int Id
        {
            get;
            set;
        }

        int Index
        {
            get;
            set;
        }

        string EntryCode
        {
            get;
            set;
        }

        /// <summary>
        /// Type of the response
        /// </summary>
        eResponseType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Flag if the response is group and leave
        /// </summary>
        bool IsGroupAndLeave
        {
            // Applies to grouped responses.
            get;
            set;
        }


        /// <summary>
        /// Base type of the response
        /// </summary>
        eResponseBaseType BaseType
        {
            get;
            set;
        }

        /// <summary>
        /// Caption of the response
        /// </summary>
        string Caption
        {
            get;
            set;
        }

        /// <summary>
        /// Flag to specify if the current object is a Checked elem
        /// </summary>
        bool IsSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Value of the response
        /// </summary>
        string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Sript of the response
        /// </summary>
        string Script
        {
            get;
            set;
        }

        /// <summary>
        /// Parent question
        /// </summary>
        IResponse ParentResponse
        {
            // A nested response points to its parent here and holds its children in Responses.
            get;
            set;
        }

        /// <summary>
        /// Collection of subquestion of the current question
        /// </summary>
        IResponseCollection Responses
        {
            get;
            set;
        }

        /// <summary>
        /// Response's settings
        /// </summary>
        IResponseSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// When set, the response takes its properties from the question named in QuestionShortcut.
        /// </summary>
        IResponseSharing SharingProperties
        {
            get;
            set;
        }

    /// <summary>
    /// Validations count property
    /// </summary>
    double Count
    {
      // A double, so weighted counts can hold fractional values.
      set;
      get;
    }

    /// <summary>
    /// Load the current response from a Xml Node that contains
    /// all the sub thinges
    /// </summary>
    void LoadFromXml(IQuestion question, XmlNode MyNode, Analysis.XTab.IXTabDefinitionContext Context);

    /// <summary>
    /// Load the current response from a Xml Node that contains
    /// all the sub thinges
    /// </summary>
    void LoadFromAnalyseXml(XmlNode MyNode, ref Analysis.XTab.IXTabDefinitionContext Context, ref Analysis.UserData.IPortfolioReport Report);

        #region AVS Stuff Stuff
        /// <summary>
        /// Export into a AVS Profile Item Collection. Which is an item collection colleagues and children
        /// Firstly it is used for an advanced sort and could be extended ...
        /// </summary>
        /// <returns>A AVS Profile Item Collection. It the item has no child then it should return an empty collection</returns>
        ProfileItem ToAVSProfileItem(Analysis.XTab.eXTabProfileLocation Location);

        /// <summary>
        /// CaptionType selects which caption is used for the profile item.
        /// </summary>
        ProfileItem ToAVSProfileItem(Analysis.XTab.eXTabProfileLocation Location, eAVSProfileResponseCaptionType CaptionType);
        #endregion
      /// <summary>
      /// Without arguments, this writes the full XML of the response.
      /// </summary>
      string ToXml();

      /// <summary>
      /// When AllowToReturnEmptyString is true, the result may be empty, for example when nothing
      /// differs from OriginalResponse.
      /// </summary>
      string ToXml(IResponse OriginalResponse, bool AllowToReturnEmptyString, ref Analysis.XTab.IXTabDefinitionContext Context);

        #region IJSONTransformable Members
      /// <summary>
      /// The settings control what appears in the JSON.
      /// </summary>
      string ToJSON(JSONQuestionSettings JSONSettings);
      /// <summary>
      /// Returns the builder without finishing it, so callers can add to it.
      /// </summary>
      MelveZo.JSONBuilder GetJSONBuilder(JSONQuestionSettings JSONSettings);
        #endregion

      /// <summary>
      /// Creates a clone of this object
      /// </summary>
      /// <param name="ParentResponse">Clone's new parent (if null, clone's parent is the response's parent)</param>
      IResponse Clone(IResponse ParentResponse);
    }
}
