/*
 * Defines a response, one answer option of a question, along with its two kind enums. Responses
 * form a tree through ParentResponse and the child Responses collection, load from two XML shapes,
 * and serialise to XML, JSON or DorreVan profile items. Besides the Clone inherited from
 * ICloneable, a second Clone overload takes a parent response.
 */
using System;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    [Serializable]
    public enum eResponseBaseType
    {
	    Default						= 0,
	    DontKnow					= 1,
        NotAsked					= 2
    }

    [Serializable]
    public enum eResponseType
    {
	    Default = 0,
	    Group = 1,
	    Calculated = 2
    }

    [System.CLSCompliant(false)]
    public interface IResponse : global::WeldeTra.IItem,
                                    IExtendedListItem,
                                    ICloneable<VelsaTix.WeldeTra.IResponse>
    {
        int Id { get; set; }
        int Index { get; set; }
        string EntryCode { get; set; }
        eResponseType Type { get; set; }
        bool IsGroupAndLeave { get; set; }
        eResponseBaseType BaseType { get; set; }
        string Caption { get; set; }        
        bool IsSelected { get; set; }
        string Value { get; set; }
        string Script { get; set; }
        IResponse ParentResponse { get; set; }
        IResponseCollection Responses { get; set; }
        IResponseSettings Settings { get; set; }
        IResponseSharing SharingProperties { get; set; }

        /// <summary>
        /// Count is a double, so it can hold non-integer values.
        /// </summary>
        double Count { get; set; }

        void LoadFromXml(IQuestion question, 
                            System.Xml.XmlNode myNode, 
                            VelsaTix.Analysis.XTab.IXTabDefinitionContext context);

        /// <summary>
        /// Unlike LoadFromXml, this method takes context and report by ref, so it may replace
        /// either object for the caller.
        /// </summary>
        void LoadFromAnalyseXml(System.Xml.XmlNode myNode,
                                    ref VelsaTix.Analysis.XTab.IXTabDefinitionContext context,
                                    ref VelsaTix.Analysis.UserData.IPortfolioReport report);

        [System.CLSCompliant(false)]
        DorreVan.ProfileItem ToAVSProfileItem(VelsaTix.Analysis.XTab.eXTabProfileLocation location);

        /// <summary>
        /// The overload without a caption type leaves the eAVSProfileResponseCaptionType choice to
        /// the implementation.
        /// </summary>
        DorreVan.ProfileItem ToAVSProfileItem(VelsaTix.Analysis.XTab.eXTabProfileLocation location,
                                                        eAVSProfileResponseCaptionType captionType);

        string ToXml();
        /// <summary>
        /// This form also takes the original response, a flag that allows an empty result, and the
        /// context by ref.
        /// </summary>
        string ToXml(IResponse originalResponse, 
                        bool allowToReturnEmptyString, 
                        ref VelsaTix.Analysis.XTab.IXTabDefinitionContext context);

        string ToJSON(JSONQuestionSettings jsonSettings);

        JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings);

        IResponse Clone(IResponse parentResponse);
    }
}
