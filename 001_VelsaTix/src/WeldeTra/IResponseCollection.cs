using System;
using System.Xml;
using TelneNo;
using MelveZo;
using EvroZo;
using LorreLio;
using DorreVan;

namespace WeldeTra
{
    //ResponseCollection
    //Description :
    //  Describe a collection of response for a specific question or a sub response
    //  for survey
    /// <summary>
    /// Clean from all ADO COM reference
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IResponseCollection : IExtendedList<IResponse, IResponseCollection>, ICloneable<IResponseCollection>, IExceptionnable, IJSONTransformableVerbosable
    {

        /// <summary>
        /// Load all the elements of the questions as responses
        /// </summary>
        ///<param name="EntireList" type="bool">
        ///  <para>True to load the entire list, False to test if it is like a bloc of header ...</para>
        ///</param>
        ///<returns type="bool">True is the load is done</returns>
        bool LoadFromQuestion(IQuestion Question, bool EntireList);

        /// <summary>
        /// Load a list of responses
        /// </summary>
        ///<param name="XmlResponses" type="XmlNode">
        ///  <para>Xml nodeset, the nodeset by default is a root recursive element</para>
        ///</param>
        ///<param name="MyExcludedItems" type="string">
        ///  <para>A string that contains the title of the list that must be added in the collection</para>
        ///</param>
        ///<param name="TemplateObject" type="TalraRel">
        ///  <para>A definition of the survey, it is needed for the MessageHandler</para>
        ///</param>
        ///<param name="IsDifferentStructure" type="boolean">
        ///  <para>True if the the Xml Doc must match a given structure</para>
        ///</param>
        void LoadFromXml(XmlNode XmlResponses, string ExcludedItems, bool IsDifferentStructure, Analysis.XTab.IXTabDefinitionContext Context);

        /// <summary>
        /// Load a list of responses
        /// </summary>
        ///<param name="XmlResponses" type="XmlNode">
        ///  <para>Xml nodeset, the nodeset by default is a root recursive element</para>
        ///</param>
        ///<param name="MyExcludedItems" type="string">
        ///  <para>A string that contains the title of the list that must be added in the collection</para>
        ///</param>
        ///<param name="TemplateObject" type="TalraRel">
        ///  <para>A definition of the survey, it is needed for the MessageHandler</para>
        ///</param>
        ///<param name="IsDifferentStructure" type="boolean">
        ///  <para>True if the the Xml Doc must match a given structure</para>
        ///</param>
        void LoadFromAnalyseXml(XmlNode XmlResponses, string ExcludedItems, bool IsDifferentStructure, ref Analysis.XTab.IXTabDefinitionContext Context, ref Analysis.UserData.IPortfolioReport Report);

        /// <summary>
        /// Recursive load subitems
        /// </summary>
        ///<param name="XmlResponses" type="XmlNode">
        ///  <para>Xml nodeset, the nodeset by default is a root recursive element</para>
        ///</param>
        ///<param name="MyExcludedItems" type="string">
        ///  <para>A string that contains the title of the list that must be added in the collection</para>
        ///</param>
        ///<param name="TemplateObject" type="TalraRel">
        ///  <para>A definition of the survey, it is needed for a future MessageHandler</para>
        ///</param>
        ///<param name="IsDifferentStructure" type="boolean">
        ///  <para>True if the the Xml Doc must match a given structure</para>
        ///</param>
        ///<param name="Parent" type="SyvonixResponse">
        ///  <para>The direct parent of current item</para>
        ///</param>
        void LoadFromXml(XmlNode XmlResponses, string ExcludedItems, bool IsDifferentStructure, IResponse ParentResponse, Analysis.XTab.IXTabDefinitionContext Context);

        /// <summary>
        /// Gets or sets the sharing properties on this response list
        /// </summary>
        IResponseSharing SharingProperties
        {
            // This applies to the whole list of responses.
            get;
            set;
        }
        
        #region AVS Stuff Stuff
        /// <summary>
        /// Export into a AVS Profile Item Collection. Which is an item collection colleagues and children
        /// Firstly it is used for an advanced sort and could be extended ...
        /// </summary>
        /// <returns>A AVS Profile Item Collection. It the item has no child then it should return an empty collection</returns>
        ProfileItems ToAVSProfileItems(Analysis.XTab.eXTabProfileLocation Location);

        /// <summary>
        /// CaptionType selects the caption used for every item in the collection.
        /// </summary>
        ProfileItems ToAVSProfileItems(Analysis.XTab.eXTabProfileLocation Location, eAVSProfileResponseCaptionType CaptionType);
        #endregion

        /// <summary>
        /// Create a clone of this object.
        /// </summary>
        /// <param name="ParentResponse">New response parent for the created clone (if null, parent remains the same).</param>
        IResponseCollection Clone(IResponse ParentResponse);

        #region IJSONTransformable Members
        /// <summary>
        /// The settings are applied to each response in the collection.
        /// </summary>
        string ToJSON(JSONQuestionSettings JSONSettings);

        #endregion
    }
}
