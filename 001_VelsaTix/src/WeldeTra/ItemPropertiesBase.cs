using System;
using System.Linq;
using System.Text;
using DorreVan;
using System.Xml;
using Analysis.UserData;
using MelveZo;
using Analysis.XTab;
using WeldeTra;

namespace WeldeTra
{
    /// <summary>
    /// Base class that define 
    /// all properties for a sort rule item that load/save settings 
    /// not define in the sections [Advanced] and [AdvancedSort] of the .axt file.
    /// </summary>
    [Serializable]
    [System.CLSCompliant(false)]
    public abstract class ItemPropertiesBase : IItemProperties, MelveZo.ICloneable<IItemProperties>
    {
        /// <summary>
        /// Represent by default an id when an property no defined not assing a value.
        /// </summary>
        public const int DEFAULT_PROPERTY_VALUE = -10;
        private const string DefaultSeparator = ";";
        private const string XmlAttKey = "Key";

        /// <summary>
        /// Clone the current instance of ItemPropertiesBase.
        /// </summary>
        /// <returns>A new instance of ItemPropertiesBase with the same settings.</returns>
		public abstract IItemProperties Clone();

        /// <summary>
        /// Initialize a new instance of ItemPropertiesBase.
        /// </summary>
        protected ItemPropertiesBase()
        {
            // All four start at DEFAULT_PROPERTY_VALUE (-10), so a new instance is IsDefault and
            // ToXml returns an empty string until something is set.
            this.UniverseId = DEFAULT_PROPERTY_VALUE;
            this.WeightingId = DEFAULT_PROPERTY_VALUE;
            this.LevelId = DEFAULT_PROPERTY_VALUE;
            this.SubPopulationId = DEFAULT_PROPERTY_VALUE;
        }               
        
        /// <summary>
        /// Load settings from the XML node of the XML file. 
        /// The XML node should be: <LSWU/>.
        /// This load method is used for sort rules at items level.
        /// </summary>
        /// <param name="node">XML node with the necessaries data</param>
        /// <param name="context">The context of the XTab definition. 
        /// Useful for sub-population with type Dynamic.</param>
        protected void LoadXml(XmlNode node, IXTabDefinitionContext context)
        {
            // Any other node is ignored silently, and every property keeps its current value.
            if (node.Name != "LSWU")
                return;
            XmlAttributeCollection attributes = node.Attributes;
            if (attributes != null && attributes[XmlAttKey] != null)
            {                
                this.FromKey(attributes[XmlAttKey].Value);
                // The id actually stored is the one the context's sub-population reports, which
                // may differ from the id written in the key.
                if (context.ContainsSubPopulation(this.SubPopulationId))
                {
                    ISubPopulation subPop = context.GetSubPopulation(this.SubPopulationId);
                    if (subPop != null)
                        this.SubPopulationId = subPop.Id;
                }
                if(context.ContainsSubPopulation(this.UniverseId))
                {
                    ISubPopulation subPop = context.GetSubPopulation(this.UniverseId);
                    if (subPop != null)
                        this.UniverseId = subPop.Id;
                }
            }
        }

        /// <summary>
        /// Load settings from the XML node of the XML file. 
        /// The XML node should be: <LSWU/>.
        /// This load method is used for sort rules at items level.
        /// </summary>
        /// <param name="node">XML node with the necessaries data</param>
        /// <param name="context">The context of the XTab definition. 
        /// Useful for sub-population with type Dynamic.</param>
        /// <param name="isMain">Indicate if the current LSWU are the main LSWU.</param>
        /// <param name="report">Report in where all warnings are added to be shown to the user. Need to be passed by reference.</param>
        protected void LoadXml(XmlNode node, ref IXTabDefinitionContext context, bool isMain, ref IPortfolioReport report)
        {
            // For the main LSWU, every property is reset to the survey-setting values (0, -1, -1,
            // -2) first, so a missing child tag leaves that value rather than
            // DEFAULT_PROPERTY_VALUE. For other LSWU nodes, missing children keep their current
            // values.
            if(isMain)
                this.InitForSurveySettings();
            // A wrong tag name is only reported. The children are still read, and 'AdvancedSort'
            // is accepted as well as 'LSWU'.
            if (node.Name != "LSWU" && node.Name != "AdvancedSort")
            {
                report.Append("Invalid tag name.'LSWU' is expected");
            }

            foreach (XmlNode child in node)
            {
                if (child.Name == "Level")
                {
                    // Set to 0 before the lookup, so an empty, unknown or unmatched level ends up
                    // as 0 rather than keeping the previous id.
                    this.LevelId = 0;
                    if (child.InnerText != string.Empty)
                    {
                        TalraRel survey = GetSurvey("level", ref report);
                        if (survey != null)
                        {
                            string strLevelShortcut = child.InnerText;
                            IQuestion question = QuestionFactory.GetQuestionByShortcut(strLevelShortcut);                            
                            if (question == null)
                            {
                                report.Append("The level '" + strLevelShortcut + "' was not found");
                            }
                            else
                            {
                                // The level is matched by comparing the question's ShortCaption
                                // with the loop-level Caption in each survey language. The first
                                // match in the first language that has one wins.
                                bool found = false;
                                foreach (TalraRelLanguage language in survey.Languages)
                                {
                                    ILoopLevelCollection levels = LoopLevelFactory.GetCollection(survey.Id, language.Id);
                                    foreach (ILoopLevel level in levels)
                                    {
                                        if (question.ShortCaption == level.Caption)
                                        {
                                            this.LevelId = level.Id;
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (found)
                                        break;
                                }
                            }                            
                        }
                    }
                }
                else if (child.Name == "SubPopulation")
                {
                    // Stays -1 when the text is empty or the id is not in the context. An unknown
                    // id is reported.
                    SubPopulationId = -1; // by default Total respondents

                    if (child.InnerText != string.Empty)
                    {
                        int id = Converter.ToInt(child.InnerText);                            
                        if (context.ContainsSubPopulation(id))
                        {
                            ISubPopulation pop = context.GetSubPopulation(id);
                            if (pop != null)
                                SubPopulationId = pop.Id;
                            else
                            {
                                report.Append("Cannot found the definition of sub-population with the ID:"+id);
                            }
                        }
                        else
                        {
                            report.Append("Cannot found the definition of sub-population with the ID:" + id);
                        }
                    }
                }
                else if (child.Name == "Weighting")
                {
                     // A weighting name with no exact, case-sensitive match leaves -1 and adds
                     // nothing to the report.
                     this.WeightingId= -1; // None

                     if (child.InnerText != string.Empty)
                     {
                         TalraRel survey = GetSurvey("weighting", ref report);
                         if (survey != null)
                         {
                             string weightName = child.InnerText;
                             IWeightingCollection weightings = WeightingFactory.GetCollection(survey.Id);
                             foreach (IWeighting weif in weightings)
                             {
                                 if (weightName == weif.Name)
                                 {
                                     WeightingId = weif.Id;
                                     break;
                                 }
                             }
                         }
                     }                    
                }
                else if (child.Name == "Universe")
                {
                    // Unlike SubPopulation, a universe id missing from the context is kept as read
                    // and not reported. -2 is also looked up when the tag is empty.
                    this.UniverseId = -2; // None
                    if (child.InnerText != string.Empty)
                        this.UniverseId = Converter.ToInt(child.InnerText);
                    if (context.ContainsSubPopulation(this.UniverseId))
                    {
                        ISubPopulation subPopulation = context.GetSubPopulation(this.UniverseId);
                        if (subPopulation != null)
                            this.UniverseId = subPopulation.Id;                            
                    }
                }
            }
        }        

        /// <summary>
        /// Get the survey data. 
        /// </summary>        
        /// <param name="forItem">The nemonic of the item for that the survey is request: for example level or weighting.</param>
        /// <param name="report">Report in where all warnings are added to be shown to the user. Need to be passed by reference.</param>
        private static TalraRel GetSurvey(string forItem, ref IPortfolioReport report)
        {            
           // Returns null after adding a warning when there is no survey or it has no languages.
           // Callers then skip the lookup and keep the value they reset.
           TalraRel survey = MelveZo.AppContext.GetSurvey();
           if (survey == null)
           {
               report.Append("Cannot found the " + forItem + " because the survey was not defined");
               return null;
           }
           if (survey.Languages.Count == 0)
           {
               report.Append("Cannot found the " + forItem + " because the languages of survey were not found");
               return null;
           }
           return survey;
        }

        /// <summary>
        /// Set to null the load/save settings in the [Advanced] and [AdvancedSort] sections of the .axt file.
        /// </summary>
        protected void InitForSurveySettings()
        {
            // These values all differ from DEFAULT_PROPERTY_VALUE, so after this IsDefault is
            // false and ToXml emits a node.
            this.LevelId = 0;
            this.SubPopulationId = -1;
            this.WeightingId = -1;
            this.UniverseId = -2;
        }

        #region IItemProperties Members

        /// <summary>
        /// Get or set the sub-population id. The value could be -1: Total respondents.
        /// </summary>
        public int SubPopulationId
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the level id.
        /// </summary>
        public int LevelId
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the weighting id.
        /// </summary>
        public int WeightingId
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the universe id.
        /// </summary>
        public int UniverseId
        {
            get;
            set;
        }

        /// <summary>
        /// Indicate if all the properties in the class have the default value.
        /// </summary>
        public bool IsDefault()
        {
            // True only when all four are -10. The survey-setting values 0, -1, -1 and -2 count as
            // not default.
            if (this.LevelId != DEFAULT_PROPERTY_VALUE)
            {
                return false;
            }
            if (this.SubPopulationId != DEFAULT_PROPERTY_VALUE)
            {
                return false;
            }
            if (this.WeightingId != DEFAULT_PROPERTY_VALUE)
            {
                return false;
            }
            if (this.UniverseId != DEFAULT_PROPERTY_VALUE)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generate a unique key that per instance. 
        /// </summary>
        /// <returns>A string that represent the key.</returns>
        public string ToKey()
        {
            // The order is Level;SubPopulation;Weighting;Universe, which FromKey relies on. A new
            // instance gives "-10;-10;-10;-10", and survey settings give "0;-1;-1;-2".
            return this.LevelId + DefaultSeparator + this.SubPopulationId + DefaultSeparator + this.WeightingId + DefaultSeparator + this.UniverseId;
        }

        /// <summary>
        /// Convert this instance to LSWU of DorreVan.
        /// </summary>
        /// <returns>A new instance of LSWU with the same setting than this.</returns>
        public LSWU ToLSWURun()
        {
            LSWU result = new LSWUClass();
            result.lSubPopulationId = SubPopulationId;
            result.lUniverseId = UniverseId;
            result.lWeightingId = WeightingId;
            // LevelId goes into nLevel. The other ids map one-to-one to the l* fields.
            result.nLevel = LevelId;
            return result;
        }

        /// <summary>
        /// Initialize the instance with the settings make with the ToKey method.
        /// </summary>
        /// <param name="value">The setting.</param>
        public void FromKey(string value)
        {
            string[] settings = value.Split(DefaultSeparator.ToCharArray());
            // A key with fewer than three parts, including an empty string, leaves the instance
            // unchanged.
            if (settings.Length < 3)
                return;
            this.LevelId = Converter.ToInt(settings[0]);
            this.SubPopulationId = Converter.ToInt(settings[1]);
            this.WeightingId = Converter.ToInt(settings[2]);
            // A three-part key leaves UniverseId as it was.
            if (settings.Length > 3)
                this.UniverseId = Converter.ToInt(settings[3]);
        }

        /// <summary>
        /// Generate an <LSWU/> node with the settings of this instance.
        /// If settings are per provided at the survey settings the method return String.empty. Assume this instance is used at the item sort rules. 
        /// </summary>
        /// <returns>XML node with the settings.</returns>
        public string ToXml()
        {
            // The default context may receive sub-populations as a side effect of the call below.
            IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
            return ToXml(ref context);
        }

        /// <summary>
        /// Generate an <LSWU/> node with the settings of this instance.
        /// If settings are per provided at the survey settings the method return String.empty. Assume this instance is used at the item sort rules. 
        /// </summary>
        /// <param name="context">The context of the XTab definition. 
        /// Useful for sub-population with type Dynamic.</param>
        /// <returns>XML node with the settings.</returns>
        public string ToXml(ref IXTabDefinitionContext context)
        {
            bool hasDefaultSetting = true;
            StringBuilder node = new StringBuilder();
            node.Append("<LSWU");                                    
            // The key is always written into the node, but the node is discarded below when all
            // four properties are default.
            node.Append(" " + XmlAttKey + "=\"" + this.ToKey() + "\"");
            if(this.LevelId!= DEFAULT_PROPERTY_VALUE)            
                hasDefaultSetting = false;
            if (this.SubPopulationId != DEFAULT_PROPERTY_VALUE)            
            {
                // 0 and -1 (Total respondents) are not registered in the context.
                if (this.SubPopulationId != 0 && this.SubPopulationId != -1)
                {
                    if (!context.ContainsSubPopulation(this.SubPopulationId))
                    {
                        ISubPopulation pop = SubPopulationFactory.GetSubPopulation(this.SubPopulationId);
                        // Only sub-populations of the context's survey are added. Others still
                        // appear in the key but are not registered.
                        if (pop.SurveyId == context.SurveyId)
                        {
                            context.AddSubPopulation(pop);
                        }
                    }
                }
                hasDefaultSetting = false;
            }
            if (this.WeightingId != DEFAULT_PROPERTY_VALUE)
                hasDefaultSetting = false;
            if (this.UniverseId != DEFAULT_PROPERTY_VALUE)
            {
                // Only positive universe ids are registered, so -2 (None) and 0 are written in the
                // key only.
                if (this.UniverseId > 0)
                {
                    if (!context.ContainsSubPopulation(this.UniverseId))
                    {
                        ISubPopulation pop = SubPopulationFactory.GetSubPopulation(this.UniverseId);
                        if (pop.SurveyId == context.SurveyId)
                        {
                            context.AddSubPopulation(pop);
                        }
                    }
                }
                hasDefaultSetting = false;                
            }
            node.Append("/>");
            // Example: Level 3, SubPopulation 12, Weighting -1 and Universe -2 give <LSWU
            // Key="3;12;-1;-2"/>. With all four at -10, the result is an empty string.
            if (hasDefaultSetting)
                return string.Empty;
            return node.ToString();
        }

        #endregion
    }
}
