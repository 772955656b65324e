/*
 * Creates item property objects whose XML element name is "LSWU". They can be built from defaults,
 * from a key string, or from XML together with a definition context and, optionally, a portfolio
 * report. Every creator returns a private subclass of ItemPropertiesBase, and that base class does
 * all the parsing.
 */
using System;
using System.Xml;
using Analysis.XTab;
using System.Data.Common;

namespace WeldeTra
{
	[System.CLSCompliant(false)]
	public sealed class ItemPropertiesFactory
	{
		public const string XML_NAME_ITEM_PROPERTIES = "LSWU";

		#region IItemProperties Creators
		public static IItemProperties GetDefault()
		{
			return new ItemProperties();
		} 
	

		/// <summary>
		/// Preset ids for profile definitions: level 0, sub-population -1, weighting -1, universe
		/// -2.
		/// </summary>
		public static IItemProperties ForProfileDefinition()
		{
			IItemProperties properties = new ItemProperties();
			properties.LevelId = 0;
			properties.SubPopulationId = -1;
			properties.WeightingId = -1;
			properties.UniverseId = -2;
			return properties;
		}		

		public static IItemProperties FromKey(string LSWU)
		{
			return new ItemProperties(LSWU);
		}

		public static IItemProperties FromXml(XmlNode node, IXTabDefinitionContext context)
		{
			return new ItemProperties(node, context);
		}

		/// <summary>
		/// Differs from the report overload of FromXml only in passing true as the isMain flag to
		/// LoadXml.
		/// </summary>
		public static IItemProperties FromXmlForProfileDef(XmlNode node,ref IXTabDefinitionContext context, ref Analysis.UserData.IPortfolioReport report)
		{
			return new ItemProperties(node, ref context, true, ref report);
		}

		public static IItemProperties FromXml(XmlNode node, ref IXTabDefinitionContext context, ref Analysis.UserData.IPortfolioReport report)
		{
			return new ItemProperties(node, ref context, false, ref report);
		}

		#endregion


		[Serializable]
		private class ItemProperties : ItemPropertiesBase
		{
			public ItemProperties()
			{}

			public ItemProperties(string LSWU)
			{
				this.FromKey(LSWU);
			}

			public ItemProperties(XmlNode node, IXTabDefinitionContext context)
			{
				this.LoadXml(node, context);
			}

            public ItemProperties(XmlNode node, ref IXTabDefinitionContext context, bool isMain, ref Analysis.UserData.IPortfolioReport report)
			{
                this.LoadXml(node, ref context, isMain, ref report);
			}

			/// <summary>
			/// Copies only the four ids: level, sub-population, universe and weighting.
			/// </summary>
			override public IItemProperties Clone()
			{
				return new ItemProperties()
				{
					LevelId = this.LevelId,
					SubPopulationId = this.SubPopulationId,
					UniverseId = this.UniverseId,
					WeightingId = this.WeightingId
				};
			}
		}
	}
}
