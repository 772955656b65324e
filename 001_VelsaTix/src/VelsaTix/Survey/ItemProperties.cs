/*
 * Holds an item's level, sub-population, weighting and universe ids and converts them to and from
 * a "level;subpop;weighting;universe" key, an LSWU XML element and an LSWU run structure. Every id
 * starts at DefaultPropertyValue, which means unset. The sub-population is a list whose first
 * entry is exposed as SubPopulationId. GetSubPopulation resolves that list, aggregating it when it
 * holds several ids, and caches the result until the list changes. Loading from XML can remap ids
 * through an IXTabDefinitionContext, and ToXml can add sub-populations to that context.
 * ItemPropertiesFactory is the public way to build the private ItemProperties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.Survey.UserData;
using DorreVan;
using Converter = MelveZo.Converter;
using ISubPopulation = VelsaTix.Survey.UserData.ISubPopulation;

namespace VelsaTix.Survey
{
  [Serializable]
  public abstract class ItemPropertiesBase : IItemProperties, ICloneable<IItemProperties>
  {
    /// <summary>
    /// Marker for an id that has not been set; IsDefault, ToXml and AddSubPopulation all treat -10
    /// as unset.
    /// </summary>
    public const int DefaultPropertyValue = -10;
    private const string DefaultSeparator = ";";
    private const string XmlAttKey = "Key";      
    protected readonly IContext Context;
    /// <summary>
    /// Cache for GetSubPopulation; it is cleared whenever the sub-population list changes through
    /// SubPopulationId or AddSubPopulation.
    /// </summary>
    private ISubPopulation _subPopulation;
    public abstract IItemProperties Clone();
    /// <summary>
    /// Entry 0 is SubPopulationId. Any further entries come from AddSubPopulation and make
    /// GetSubPopulation aggregate.
    /// </summary>
    protected IList<int> SubPopulationIds = new List<int>();
    
    protected ItemPropertiesBase(IContext context)
    {
      Context = context;
      UniverseId = DefaultPropertyValue;
      WeightingId = DefaultPropertyValue;
      LevelId = DefaultPropertyValue;      
      // Going through the setter puts -10 into the empty list, so SubPopulationIds always has an
      // entry 0 after construction and the getter can index it.
      SubPopulationId = DefaultPropertyValue;
    }
    
    protected void LoadXml(System.Xml.XmlNode node, IXTabDefinitionContext definitionContext)
    {
      // Only an "LSWU" element with a Key attribute is read; anything else leaves all four ids at
      // -10.
      if (node.Name != "LSWU")
        return;

      XmlAttributeCollection attCollection = node.Attributes;
      if (attCollection == null || attCollection[XmlAttKey] == null) return;
      // The key sets all four ids. FromKey leaves them at -10 if the key has fewer than four
      // parts.
      FromKey(attCollection[XmlAttKey].Value);      

      // An id that the definition context knows is replaced by the Id of the definition it holds,
      // so the item points at the context's copy. The universe id is remapped the same way below.
      if(definitionContext.ContainsSubPopulation(SubPopulationId))
      {
        ISubPopulation definition = definitionContext.GetSubPopulation(SubPopulationId);
        if(definition != null)SubPopulationId = definition.Id;
      }

      if (definitionContext.ContainsSubPopulation(UniverseId))
      {
        ISubPopulation definition = definitionContext.GetSubPopulation(UniverseId);
        if (definition != null) UniverseId = definition.Id;  
      }   
    }

    /// <summary>
    /// Reads child elements instead of a key. Problems are added to the report and parsing goes on.
    /// The definition context and report are passed by ref but are not reassigned here.
    /// </summary>
    protected void LoadXml(System.Xml.XmlNode node, ref IXTabDefinitionContext definitionContext, bool isMain, ref IPortfolioReport report)
    {
      // For a main definition the ids start at the survey-setting values (level 0, sub-population
      // -1, weighting -1, universe -2), so children that are missing keep those values instead of
      // -10.
      if (isMain)
      {
        InitForSurveySettings();
      }

      // A wrong tag is only reported; the children are still read.
      if ((node.Name != "LSWU") && (node.Name != "AdvancedSort"))
      {
        report.Append("Invalid tag name.'LSWU' is expected");
      }
     
      foreach (XmlNode child in node)
      {
        if (child.Name == "Level")
        {
          // Level falls back to 0 when the text is empty, when there is no context or survey, or
          // when no match is found.
          LevelId = 0;
          if (child.InnerText != string.Empty)
          {
            if (Context == null || Context.Survey == null)
              continue;

            string shortCut = child.InnerText;
            // The text is a question shortcut. The level is found by matching the question's
            // ShortCaption to a loop level's Caption, and the first match wins.
            IQuestion question = QuestionFactory.GetQuestionByShortcut(Context, shortCut);
            if (question == null)
            {
              report.Append("The level '" + shortCut + "' was not found");
              continue;
            }
            
            if (Context != null && Context.Survey != null)
            {
              var levels = LoopLevelFactory.GetCollection(Context);
              foreach (ILoopLevel level in levels)
              {
                if (question.ShortCaption != level.Caption)
                  continue;
                //found it:
                LevelId = level.Id;
                break;
              }
            }
          }
        }
        else if (child.Name == "SubPopulation")
        {
          // Sub-population falls back to -1 when the text is empty or the id is not in the
          // definition context.
          SubPopulationId = -1;
          if (child.InnerText != string.Empty)
          {
            // The id is kept only if the definition context holds it; it then takes the Id of that
            // stored definition.
            int id = Converter.ToInt(child.InnerText);
            if (definitionContext.ContainsSubPopulation(id))
            {
              ISubPopulation def = definitionContext.GetSubPopulation(id);
              if (def != null)
                {
                  SubPopulationId = def.Id;
                }
                else
                { 
                    report.Append("Cannot found the definition of sub-population with the ID:" + id.ToString());
                }
            }
            else
            {
            report.Append("Cannot found the definition of sub-population with the ID:" + id.ToString());
            }
          }
        }
        else if (child.Name == "Weighting")
        {
          // Weighting falls back to -1. A non-empty name is matched against the weighting names,
          // and the first match supplies the id.
          WeightingId = -1;
          if (child.InnerText != string.Empty)
          {
            if (Context == null || Context.Survey == null)
              continue;

            string weightingName = child.InnerText;
            IWeightingCollection weightings = WeightingFactory.GetCollection(Context);
            foreach (IWeighting weighting in weightings)
            {
              if (weighting.Name != weightingName)
                continue;

              WeightingId = weighting.Id;
              break;
            }
          }
        }
        else if (child.Name == "Universe")
        {
          // Universe falls back to -2 for empty text. The remap check below runs even in that case
          // and only changes the id if the context holds it.
          UniverseId = -2;

          if (child.InnerText != string.Empty)
          {
            UniverseId = Converter.ToInt(child.InnerText);              
          }

          if (definitionContext.ContainsSubPopulation(UniverseId))
          {
            ISubPopulation definition = definitionContext.GetSubPopulation(UniverseId);
            if (definition != null) UniverseId = definition.Id;
          }          
        }
      }
    }

    /// <summary>
    /// Same values as ItemPropertiesFactory.ForProfileDefinition.
    /// </summary>
    protected void InitForSurveySettings()
    {
      LevelId = 0;
      SubPopulationId = -1;
      WeightingId = -1;
      UniverseId = -2;
    }

    /// <summary>
    /// The getter reads entry 0, which the constructor guarantees. The setter replaces only entry 0
    /// and leaves ids added by AddSubPopulation in place.
    /// </summary>
    public int SubPopulationId
    {
      get 
      { 
        return SubPopulationIds[0];
      }
      set
      {
        _subPopulation = null;
        if (SubPopulationIds.Count == 0)
        {
          SubPopulationIds.Add(value);
        }
        else
        {
          SubPopulationIds[0] = value;
        }

      }
    }    
    public int LevelId { get; set; }
    public int WeightingId { get; set; }
    public int UniverseId { get; set; }
    
    /// <summary>
    /// Ignores -1, the unset marker and duplicates. For example, starting from [5], adding 7 gives
    /// [5, 7], and adding 7 or -1 again changes nothing.
    /// </summary>
    public void AddSubPopulation(int id)
    {
      if (id == (-1)) return;
      if (id == DefaultPropertyValue) return;
      if (SubPopulationIds.Contains(id)) return;

      _subPopulation = null;
      SubPopulationIds.Add(id);
    }

    /// <summary>
    /// True only when all four ids are -10 and no extra sub-population has been added.
    /// </summary>
    public bool IsDefault()
    {
      if (LevelId != DefaultPropertyValue)
        return false;

      if (SubPopulationId != DefaultPropertyValue || SubPopulationIds.Count > 1)
        return false;

      if (WeightingId != DefaultPropertyValue)
        return false;

      if (UniverseId != DefaultPropertyValue)
        return false;      

      return true;
    }
    
    /// <summary>
    /// Uses the cache when it is set. Otherwise an aggregator is built over every id in the list.
    /// </summary>
    public ISubPopulation GetSubPopulation()
    {
      if (_subPopulation != null)
        return _subPopulation;

      ISubPopulationsAggregator aggregator = SubPopulationFactory.GetAggregator(Context, SubPopulationIds);
      // If aggregation fails, only the first id is looked up on its own.
      if (!aggregator.Aggregate())
      {                
        _subPopulation = SubPopulationFactory.GetSubPopulation(Context, SubPopulationIds[0]);
      }

      // Resolution order: the single lookup, then the aggregator's result, then all interviews as
      // the last fallback. The result is cached until the list changes.
      _subPopulation = _subPopulation ?? aggregator.SubPopulation ?? SubPopulationFactory.GetAllInterviews(Context);
      
      return _subPopulation;
    }
    
    /// <summary>
    /// Produces "level;subpop;weighting;universe". For example, level 0, sub-population -10 alone,
    /// weighting 201 and universe 0 give "0;-10;201;0".
    /// </summary>
    public string ToKey()
    {
      int subPopId = SubPopulationId;
      // A set or multiple sub-population is written as the Id of the resolved sub-population,
      // which may be the aggregated one, and not as the raw first id.
      if (subPopId != DefaultPropertyValue || SubPopulationIds.Count > 1)
      {
        ISubPopulation subPopulation = GetSubPopulation();
        subPopId = subPopulation.Id;
      }
      return LevelId + DefaultSeparator + subPopId.ToString() + DefaultSeparator + WeightingId + DefaultSeparator + UniverseId;      
    }

    /// <summary>
    /// Resolves the sub-population id the same way as ToKey and copies the four ids into an LSWU
    /// structure.
    /// </summary>
    public LSWU ToLSWURun()
    {
        int subPopId = SubPopulationId;
        if (subPopId != DefaultPropertyValue || SubPopulationIds.Count>1)
        {
            ISubPopulation subPopulation = GetSubPopulation();
            subPopId = subPopulation.Id;
        }
        var lswu =  new LSWU { lSubPopulationId = subPopId,
                                    lUniverseId = UniverseId,
                                    lWeightingId = WeightingId,
                                    nLevel = LevelId};
        return lswu;
    }


    /// <summary>
    /// Parses a ToKey-style string, for example "0;0;201;0" sets level 0, sub-population 0,
    /// weighting 201 and universe 0. Parts after the fourth are ignored.
    /// </summary>
    public void FromKey(string value)
    {
      //security if the value is not a correct PropCodeTable
      string[] splitValue = value.Split(';');
      // A key with fewer than four parts changes nothing.
      if (splitValue.Length < 4)
        return;

      // e.g. "0;0;201;0"
      LevelId = Converter.ToInt(splitValue[0]);
      // Only entry 0 of the sub-population list is replaced.
      SubPopulationId = Converter.ToInt(splitValue[1]);
      WeightingId = Converter.ToInt(splitValue[2]);
      UniverseId = Converter.ToInt(splitValue[3]);
    }
    
    /// <summary>
    /// Builds a definition context from this item's context and delegates; any sub-populations
    /// registered in it are not returned to the caller.
    /// </summary>
    public string ToXml()
    {
      IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(Context);
      return ToXml(ref definitionContext);
    }

    /// <summary>
    /// The Key attribute always carries all four ids. The element is returned only when at least
    /// one of LevelId, SubPopulationId, WeightingId or UniverseId is not -10. Otherwise the result
    /// is an empty string.
    /// </summary>
    public string ToXml(ref IXTabDefinitionContext definitionContext)
    {
      bool isDefault = true;

      var myNode = new StringBuilder();
      myNode.Append("<LSWU");

      // ToKey can call GetSubPopulation, which fills the cache.
      myNode.Append(" Key=\"" + ToKey() + "\"");
      //the level
      if (LevelId != DefaultPropertyValue)
      {
        isDefault = false;
      }
      //the sub-population
      if (SubPopulationId != DefaultPropertyValue)
      {
        // Ids 0 and -1 are never registered. Any other set sub-population that the definition
        // context lacks is looked up and added when it belongs to the same survey.
        if(SubPopulationId != 0 && SubPopulationId != (-1))
        {
          if(!definitionContext.ContainsSubPopulation(SubPopulationId))
          {
            ISubPopulation def = SubPopulationFactory.GetSubPopulation(Context, SubPopulationId);
            if (def.SurveyId == definitionContext.SurveyId)
            {
              definitionContext.AddSubPopulation(def);
            }
          }
        }
        isDefault = false;        
      }
      //the weighting
      if (WeightingId != DefaultPropertyValue)
      {
        isDefault = false;
      }
      //the universe
      if (UniverseId != DefaultPropertyValue)
      {
        // A universe is registered only for positive ids, under the same survey check.
        if(UniverseId > 0)
        {
          if(!definitionContext.ContainsSubPopulation(UniverseId))
          {
            ISubPopulation def = SubPopulationFactory.GetSubPopulation(Context, UniverseId);
            if (def.SurveyId == definitionContext.SurveyId)
            {
              definitionContext.AddSubPopulation(def);
            }
          }
        }
        isDefault = false;
      }

      myNode.Append("/>");
      if (isDefault) return string.Empty;
      return myNode.ToString();
    }
  }

    /// <summary>
    /// Creates IItemProperties instances.
    /// </summary>
    public static class ItemPropertiesFactory
    {
        public const string XmlNameItemProperties = "LSWU";

        /// <summary>
        /// Gets the instance with default properties (All interviews)
        /// </summary>
        /// <param name="context">The current context of the application</param>
        /// <returns>An item properties</returns>
        public static IItemProperties GetDefault(IContext context)
        {
            return new ItemProperties(context);
        }

        /// <summary>
        /// Starts from the survey-setting values instead of -10, the same as a main LoadXml.
        /// </summary>
        public static IItemProperties ForProfileDefinition(IContext context)
        {
            IItemProperties result = new ItemProperties(context);
            result.LevelId = 0;
            result.SubPopulationId = -1;
            result.WeightingId = -1;
            result.UniverseId = -2;
            return result;
        }

        /// <summary>
        /// Gets an instance based on a lswu key (e.g. "0;0;201;0")
        /// </summary>
        /// <param name="context">The current context</param>
        /// <param name="lswu">The key to parse</param>
        /// <returns>A new instance of IItemProperties</returns>
        public static IItemProperties FromKey(IContext context, string lswu)
        {
            return new ItemProperties(context, lswu);
        }

        /// <summary>
        /// Gets an instance based on xml item definition
        /// </summary>
        /// <param name="context">The current context of the application</param>
        /// <param name="node">The xml node to parse</param>
        /// <returns>A new instance of IItemProperties</returns>
        public static IItemProperties FromXml(IContext context, System.Xml.XmlNode node, IXTabDefinitionContext definitionContext)
        {
            return new ItemProperties(context, node, definitionContext);
        }

        /// <summary>
        /// Gets an instance based on xml item definition
        /// </summary>
        /// <param name="context">The current context of the application</param>
        /// <param name="node">The xml node to parse</param>
        /// <param name="report">The portfolio report when converting the question</param>
        /// <returns>A new instance of IItemProperties</returns>
        public static IItemProperties FromXmlForProfileDef(IContext context, System.Xml.XmlNode node, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
        {
            // isMain is true, so any child that is absent keeps the profile-definition values.
            return new ItemProperties(context, node,ref definitionContext, true, ref report);
        }

    /// <summary>
    /// Gets an instance based on xml item definition
    /// </summary>
    /// <param name="context">The current context of the application</param>
    /// <param name="node">The xml node to parse</param>
    /// <param name="report">The portfolio report when converting the question</param>
    /// <returns>A new instance of IItemProperties</returns>
    public static IItemProperties FromXml(IContext context, System.Xml.XmlNode node, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
        {
            // isMain is false, so any child that is absent keeps -10.
            return new ItemProperties(context, node, ref definitionContext, false, ref report);
        }

        #region Inner Class ItemProperties
        [Serializable]
        private class ItemProperties : ItemPropertiesBase
        {
            public ItemProperties(IContext context)
                : base(context)
            {
            }

            /// <summary>
            /// A malformed key leaves all ids at -10; see FromKey.
            /// </summary>
            public ItemProperties(IContext context, string lswu) : base(context)
            {
                //e.g. "0;0;201;0"
                FromKey(lswu);
            }

            public ItemProperties(IContext context, System.Xml.XmlNode node, IXTabDefinitionContext definitionContext)
                : base(context)
            {
                LoadXml(node, definitionContext);
            }

            public ItemProperties(IContext context, System.Xml.XmlNode node, ref IXTabDefinitionContext definitionContext, bool isMain, ref IPortfolioReport report)
                : base(context)
            {
                LoadXml(node, ref definitionContext, isMain, ref report);
            }

            /// <summary>
            /// Copies the ids into a new instance. The cache is not copied, so the clone resolves
            /// its sub-population again when it is first needed.
            /// </summary>
            public override IItemProperties Clone()
            {
                var newLSWU = new ItemProperties(Context) {
                                                    LevelId = LevelId,
                                                    UniverseId = UniverseId,
                                                    WeightingId = WeightingId
                                                    };
                // The new instance's constructor has already put -10 at entry 0; clearing first
                // keeps the copied list identical to the source.
                newLSWU.SubPopulationIds.Clear();
                foreach (var subPopId in SubPopulationIds)
                {
                    newLSWU.SubPopulationIds.Add(subPopId);
                }

                return newLSWU;
            }
        }
        #endregion
    }
}
