/*
 * A list of responses that fills itself from a question or from XML and carries sharing
 * properties. It converts to DorreVan profile items or to JSON, and it can be cloned under a given
 * parent response.
 */
using System;
using System.Xml;
using VelsaTix.Analysis.XTab;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    [System.CLSCompliant(false)]
    public interface IResponseCollection : IExtendedList<IResponse, IResponseCollection>, ICloneable<IResponseCollection>
    {
        bool LoadFromQuestion(IQuestion question, bool entireList);

        void LoadFromXml(System.Xml.XmlNode xmlResponses, 
                            string excludedItems, 
                            bool isDifferentStructure, 
                            VelsaTix.Analysis.XTab.IXTabDefinitionContext context);

        void LoadFromAnalyseXml(System.Xml.XmlNode xmlResponses,
                                    string excludedItems,
                                    bool isDifferentStructure,
                                    ref VelsaTix.Analysis.XTab.IXTabDefinitionContext context,
                                    ref VelsaTix.Analysis.UserData.IPortfolioReport report);

        /// <summary>
        /// This overload has the four-argument overload's parameters plus a parentResponse. Both
        /// overloads take context by value, unlike LoadFromAnalyseXml, which takes it by ref along
        /// with report.
        /// </summary>
        void LoadFromXml(XmlNode xmlResponses, 
                            string excludedItems, 
                            bool isDifferentStructure, 
                            IResponse parentResponse, 
                            VelsaTix.Analysis.XTab.IXTabDefinitionContext context);

        IResponseSharing SharingProperties { get; set; }

        [System.CLSCompliant(false)]
        DorreVan.ProfileItems ToAVSProfileItems(eXTabProfileLocation location);

        DorreVan.ProfileItems ToAVSProfileItems(VelsaTix.Analysis.XTab.eXTabProfileLocation location,
                                                        eAVSProfileResponseCaptionType captionType);

        /// <summary>
        /// Mirrors IResponse.Clone(IResponse) by taking the parent for the copied list.
        /// </summary>
        IResponseCollection Clone(IResponse parentResponse);

        [System.CLSCompliant(false)]
        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
