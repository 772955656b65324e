/*
 * Converts survey calculations to and from XML, with a converter chosen by format version. The
 * current-format converter only writes: GetXml on a collection wraps one compact self-closing
 * element per calculation in a root element, and both of its read methods throw
 * NotSupportedException. The version 52 converter only reads. Its constructor first loads a map
 * from calculation id to translation key out of the database. GetCollection then walks a CList
 * node, and GetObject fills each calculation from attributes and child nodes, using that map for
 * the name when the node carried none. A wrong node name is reported by returning null and setting
 * LastException, not by throwing.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
using System.Text;

using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Survey;
using static MelveZo.ConverterExtensions;

namespace VelsaTix.Survey.UserData
{
	public static class CalculationTransformerFactory
	{
		#region Enumerations

		/// <summary>
		/// Format versions of calculation XML. LastVersion is an alias of Version53, so comparing
		/// with either value selects the same converter.
		/// </summary>
		public enum eCalculationTransformerVersion
		{
			Version52	= 52,
			Version53	= 53,
            LastVersion = Version53,
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns the current-format converter, the same one GetTransformer returns for
		/// LastVersion. It needs no context because that converter only writes XML.
		/// </summary>
		public static ICalculationTransformer GetTransformer()
		{
			return new CalculationTransformer();
		}

        /// <summary>
        /// Version53 (equal to LastVersion) yields the write-only current converter, and Version52
        /// yields the read-only legacy converter built with the given context. Any other value,
        /// such as an integer 51 cast to the enum, yields null, so callers must check the result.
        /// Asking for Version52 runs a database query at once, inside the legacy converter's
        /// constructor.
        /// </summary>
        public static ICalculationTransformer GetTransformer(IContext context, eCalculationTransformerVersion version)
		{
            if (version == eCalculationTransformerVersion.LastVersion)
            {
                return new CalculationTransformer();
            }
			else if (version == eCalculationTransformerVersion.Version52)
			{
				return new CalculationTransformerFrom52(context);
			}

			return null;
		}

		#endregion

		#region Class CalculationTransformer : ICalculationTransformer

		private class CalculationTransformer : ICalculationTransformer
		{
			#region Constants

			/// <summary>
			/// Changing any of these short names changes the XML that GetXml produces.
			/// </summary>
			private const string	XML_NAME_ROOT									= "r";
			private const string	XML_NAME_ITEM									= "c";
			private const string	XML_ATT_KEY										= "k";	
			private const string	XML_ATT_TYPE									= "t";
			private const string	XML_ATT_NAME									= "n";
			private const string	XML_ATT_IS_CHECKED								= "isC";
			private const string	XML_ATT_DISPLAY									= "dsp";
			private const string	XML_ATT_USE_FOR_RANKING							= "rk";
			private const string	XML_ATT_CONDITIONNAL_FORMATTING					= "cf";

			#endregion

			#region IObjectCollectionTransformer<Calculation,CalculationCollection> Members

			public ICalculationCollection GetCollection(XmlNode node)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Concatenates each calculation's element, in enumeration order, inside the root
			/// element. An empty collection gives just the opening and closing root tags.
			/// </summary>
			public string GetXml(ICalculationCollection objects)
			{
				StringBuilder strBuild = new StringBuilder();

				strBuild.Append("<" + XML_NAME_ROOT + ">");
				foreach (ICalculation calc in objects)
				{
					strBuild.Append(GetXml(calc));
				}
				strBuild.Append("</" + XML_NAME_ROOT + ">");

				return strBuild.ToString();
			}

			#endregion

			#region IObjectTransformer<Calculation> Members

			public ICalculation GetObject(XmlNode node)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Builds one self-closing element per calculation. Enum values (calculation type,
			/// display) are written as their integer codes and flags as "1" or "0". The cf
			/// attribute only records whether any conditional formatting exists (Count &gt; 0).
			/// Sub-calculations, script and advanced options are not written. Example: a selected
			/// calculation with ranking off and two formattings gives isC="1", rk="0" and cf="1".
			/// </summary>
			public string GetXml(ICalculation Object)
			{
				IXmlNode strBuildItem = new XmlParserNode();

				strBuildItem.Name			= XML_NAME_ITEM;
				strBuildItem.Type			= eXmlNodeType.Element;
				strBuildItem.IsSingleTag	= true;
				strBuildItem.Attributes.Add(new XmlParserAttribute(XML_ATT_KEY	, Object.UniqueIdentifier));
				strBuildItem.Attributes.Add(new XmlParserAttribute(XML_ATT_TYPE	, ((int)Object.GetCalculationType()).ToString()));
				strBuildItem.Attributes.Add(new XmlParserAttribute(XML_ATT_NAME	, Object.GetDisplayName()));
				strBuildItem.Attributes.Add(new XmlParserAttribute(XML_ATT_IS_CHECKED, ((Object.IsSelected) ? "1" : "0")));
				strBuildItem.Attributes.Add(new XmlParserAttribute(XML_ATT_DISPLAY, ((int)Object.Display).ToString()));
				strBuildItem.Attributes.Add(new XmlParserAttribute(XML_ATT_USE_FOR_RANKING, ((Object.RankingOptions.IsActivate) ? "1" : "0")));
				strBuildItem.Attributes.Add(new XmlParserAttribute(XML_ATT_CONDITIONNAL_FORMATTING, ((Object.ConditionalFormattings.Count > 0) ? "1" : "0")));

				return strBuildItem.ToXml();
			}
			
			#endregion

			#region IExceptionnable Members

			public Exception LastException
			{
				get { return m_MyLastException; }
			}

			private Exception m_MyLastException = null;
			#endregion
		}
		#endregion

		#region Class CalculationTransformaFrom52 : ICalculationTransformer

		private class CalculationTransformerFrom52 : ICalculationTransformer
		{
			#region Properties

			private readonly IContext _context;
			#endregion

			#region Constants

			private const string XML_NAME_CALCULATION_LIST		= "CList";
			private const string XML_NAME_CALCULATION			= "CALC";
			private const string XML_NAME_LANGUAGE				= "ILg";

			private const string XML_ATT_ID						= "id";
			private const string XML_ATT_CAPTION				= "c";
			private const string XML_ATT_IS_CHECKED				= "isC";
			private const string XML_ATT_IS_CROSS_TAB			= "isCTab";
			private const string XML_ATT_IS_TOTAL_ROW			= "isCTR"; 
			private const string XML_ATT_IS_TOTAL_COL			= "isCTC"; 
			private const string XML_ATT_IS_TOTAL_IMPLICIT		= "isTImp";
			private const string XML_ATT_IS_HIDDEN				= "hid";
			/// <summary>
			/// Each Ct attribute holds a sub-calculation code and its LSWU partner holds a
			/// properties key. Suffix 1 fills the Main sub-calculation, 2 fills Row and 3 fills
			/// Column.
			/// </summary>
			private const string XML_ATT_CALC_CROSS				= "Ct1";
			private const string XML_ATT_LSWU_CROSS				= "LSWU1";
			private const string XML_ATT_CALC_ROW				= "Ct2";
			private const string XML_ATT_LSWU_ROW				= "LSWU2";
			private const string XML_ATT_CALC_COL				= "Ct3";
			private const string XML_ATT_LSWU_COL				= "LSWU3";
			private const string XML_ATT_TYPE					= "t";
			private const string XML_ATT_LANGUAGE_IDS			= "lgIds";
			private const string XML_ATT_VERSION				= "v";
			private const string XML_ATT_IS_CHART				= "isChart";
			private const string XML_ATT_IS_RANKING				= "isRank";
			private const string XML_ATT_RANKING_ORIENTATION	= "rO";
			private const string XML_ATT_RANKING_SIGNIFICANT_DIGIT = "rSD";
			private const string XML_ATT_RANKING_ASCENDING		= "rAsc";

			private const string XML_NAME_ADVANCED_OPTIONS_ROOT		= "aOs";
			private const string XML_NAME_ADVANCED_OPTIONS			= "aO";
			private const string XML_ATT_ADVANCED_OPTIONS_ID		= "id";
			private const string XML_ATT_ADVANCED_OPTIONS_VALUE		= "v";

			private const string XML_NAME_SCRIPT					= "scr";

			//Conditionnal Formatting

			private const string XML_NAME_CONDITIONAL_FORMATTING_ROOT	= "cfs";
			private const string XML_NAME_CONDITIONAL_FORMATTING		= "cf";
			private const string XML_ATT_CONDITION_TYPE					= "t";
			private const string XML_ATT_EXTENT							= "e";
			private const string XML_ATT_VALUE_A						= "vA";
			private const string XML_ATT_VALUE_B						= "vB";
			private const string XML_ATT_IS_BOLD						= "isB";
			private const string XML_ATT_IS_ITALIC						= "isI";
			private const string XML_ATT_IS_UNDERLINE					= "isU";
			private const string XML_ATT_FONT_COLOR						= "fC";
			private const string XML_ATT_BACK_COLOR						= "bC";

			#endregion
			#region Constructor

			/// <summary>
			/// Loads the caption fallback map once per converter. For each CalculationId returned,
			/// the first TranslationKey read is kept and later rows with the same id are skipped,
			/// since Hashtable.Add throws on a duplicate key. Keys and values are the raw objects
			/// from the reader. The reader is closed after the loop, so GetObject needs no open
			/// connection.
			/// </summary>
			public CalculationTransformerFrom52(IContext context)
			{
				_context = context;
                m_MyCaptions = new Hashtable();
                string		strSQLQuery	= @"SELECT AV_Calculations.CalculationId, AV_Translation.TranslationKey
                                FROM AV_Calculations INNER JOIN AV_Translation ON AV_Calculations.TranslationKey = AV_Translation.TranslationKey
                                GROUP BY AV_Calculations.CalculationId, AV_Translation.TranslationKey;";
                 Query myQuery = QueryFactory.GetQuery();
                 IDataReader calcCaption = myQuery.GetReader(strSQLQuery);
                 while (calcCaption.Read())
                 {
                     if (!m_MyCaptions.ContainsKey(calcCaption["CalculationId"]))
                         m_MyCaptions.Add(calcCaption["CalculationId"], calcCaption["TranslationKey"]);
                 }
                 calcCaption.Close();
			}
			#endregion
			#region IObjectCollectionTransformer<Calculation,CalculationCollection> Members

			/// <summary>
			/// Requires a CList node; otherwise it records an exception in LastException and
			/// returns null. Every child node, in document order, goes through GetObject, and its
			/// result is added to a collection created from the stored context.
			/// </summary>
			public ICalculationCollection GetCollection(XmlNode node)
			{
				if (node.Name != XML_NAME_CALCULATION_LIST)
				{
					m_MyLastException = new Exception("Incorrect node name");
					return null;
				}

				ICalculationCollection calcs = CalculationFactory.GetCollection(_context);

				for(int i=0; i < node.ChildNodes.Count; i++)
				{
					calcs.Add(GetObject(node.ChildNodes[i]));
				}

				return calcs;
			}

			public string GetXml(ICalculationCollection objects)
			{
				throw new NotSupportedException();
			}

			#endregion

			#region IObjectTransformer<Calculation> Members

			/// <summary>
			/// Requires a CALC node; otherwise it records LastException and returns null. Every
			/// attribute is optional, and an absent one leaves whatever value the factory-made
			/// calculation already had.
			/// </summary>
			public ICalculation GetObject(XmlNode node)
			{
				if (node.Name != XML_NAME_CALCULATION)
				{
					m_MyLastException = new Exception("Incorrect node name");
					return null;
				}

				XmlAttributeCollection atts = node.Attributes;
				int calcId = 0;
				if(atts[XML_ATT_ID] != null)
				{
					calcId = atts[XML_ATT_ID].Value.ToInt();
				}
				ICalculation calc = CalculationFactory.GetCalculation(_context);

				if(atts[XML_ATT_CAPTION] != null)
				{	
					calc.Name = atts[XML_ATT_CAPTION].Value;
				}

				// The main sub-calculation code must be set here, before the name fallback at the
				// end of this method, because that fallback looks the code up in the caption map.
				if(atts[XML_ATT_CALC_CROSS] != null)
				{	
					calc[eSubCalculationIndex.Main].CalculationCode = atts[XML_ATT_CALC_CROSS].Value.ToInt();
				}
				if(atts[XML_ATT_LSWU_CROSS] != null)
				{	
					calc[eSubCalculationIndex.Main].Properties.FromKey(atts[XML_ATT_LSWU_CROSS].Value);
				}
				if(atts[XML_ATT_CALC_ROW] != null)
				{	
					calc[eSubCalculationIndex.Row].CalculationCode = atts[XML_ATT_CALC_ROW].Value.ToInt();
				}
				if(atts[XML_ATT_LSWU_ROW] != null)
				{	
					calc[eSubCalculationIndex.Row].Properties.FromKey(atts[XML_ATT_LSWU_ROW].Value);
				}
				if(atts[XML_ATT_CALC_COL] != null)
				{	
					calc[eSubCalculationIndex.Column].CalculationCode = atts[XML_ATT_CALC_COL].Value.ToInt();
				}
				if(atts[XML_ATT_LSWU_COL] != null)
				{	
					calc[eSubCalculationIndex.Column].Properties.FromKey(atts[XML_ATT_LSWU_COL].Value);
				}

				if(atts[XML_ATT_IS_CHECKED] != null)
				{	
					calc.IsSelected = atts[XML_ATT_IS_CHECKED].Value.ToBoolean();
				}
				// isChart can only switch the display to TableAndChart. A false or absent value
				// leaves the display as created.
				if(atts[XML_ATT_IS_CHART] != null)
				{	
					if (atts[XML_ATT_IS_CHART].Value.ToBoolean())
						calc.Display = eCalculationDisplayType.TableAndChart;
				}
				if(atts[XML_ATT_IS_CROSS_TAB] != null)
				{
					calc.IsCrossTab = atts[XML_ATT_IS_CROSS_TAB].Value.ToBoolean();
				}
				if(atts[XML_ATT_IS_TOTAL_IMPLICIT] != null)
				{
					calc.IsTotalImplicit = atts[XML_ATT_IS_TOTAL_IMPLICIT].Value.ToBoolean();
				}
				if(atts[XML_ATT_IS_TOTAL_ROW] != null)
				{
					calc.IsRow = atts[XML_ATT_IS_TOTAL_ROW].Value.ToBoolean();
				}
				if(atts[XML_ATT_IS_TOTAL_COL] != null)
				{
					calc.IsColumn = atts[XML_ATT_IS_TOTAL_COL].Value.ToBoolean();
				}
				if(atts[XML_ATT_IS_HIDDEN] != null)
				{
					calc.IsHidden = atts[XML_ATT_IS_HIDDEN].Value.ToBoolean();
				}

				// The known child elements are scr (script text), cfs (conditional formattings)
				// and aOs (advanced options); any other child is ignored. If a known child appears
				// twice, the later one replaces the earlier.
				for(int i =0; i < node.ChildNodes.Count; i++)
				{
					if(node.ChildNodes[i].Name == XML_NAME_SCRIPT)
					{
						calc.Script = node.ChildNodes[i].InnerText;
					}
					else if (node.ChildNodes[i].Name == XML_NAME_CONDITIONAL_FORMATTING_ROOT)
					{
						calc.ConditionalFormattings = GetConditionalFormattingCollection(node.ChildNodes[i]);
					}
					else if (node.ChildNodes[i].Name == XML_NAME_ADVANCED_OPTIONS_ROOT)
					{
						calc.AdvancedOptions = GetAdvancedOptions(node.ChildNodes[i]);
					}
				}

				//if not initiatlized (multi-read)
				if (calc.Name == string.Empty)
				{
					if (m_MyCaptions != null)
					{
                        if (m_MyCaptions.ContainsKey(calc[eSubCalculationIndex.Main].CalculationCode))
						{
                            calc.Name = m_MyCaptions[calc[eSubCalculationIndex.Main].CalculationCode].ToString();
						}
					}
				}
				return calc;
			}

			/// <summary>
			/// Builds the collection from cf children only, in document order, and skips any other
			/// child.
			/// </summary>
			private IConditionalFormattingCollection GetConditionalFormattingCollection(XmlNode Node)
			{
				IConditionalFormattingCollection oConditionalCol = CalculationFactory.GetConditionalFormattingCollection();

				for (int i = 0; i < Node.ChildNodes.Count; i++)
				{
					if (Node.ChildNodes[i].Name != XML_NAME_CONDITIONAL_FORMATTING)
						continue;

					oConditionalCol.Add( GetConditionalFormatting(Node.ChildNodes[i]));
				}

				return oConditionalCol;
			}

			/// <summary>
			/// Condition type and extent are read as integers and cast straight to their enums.
			/// Values A and B are parsed as doubles, and the two colors are kept as the raw
			/// attribute strings.
			/// </summary>
			private IConditionalFormatting GetConditionalFormatting(XmlNode Node)
			{
				IConditionalFormatting oCondFormatting = CalculationFactory.GetConditionalFormatting();
				XmlAttributeCollection atts = Node.Attributes;
				
				if(atts[XML_ATT_CONDITION_TYPE] != null)
				{
					oCondFormatting.ConditionType = (eConditionalFormattingType)atts[XML_ATT_CONDITION_TYPE].Value.ToInt();
				}
				if(atts[XML_ATT_EXTENT] != null)
				{
					oCondFormatting.ExtentTo = (eConditionalFormattingExtentTo)atts[XML_ATT_EXTENT].Value.ToInt();
				}
				if(atts[XML_ATT_VALUE_A] != null)
				{
					oCondFormatting.ValueA = atts[XML_ATT_VALUE_A].Value.ToDouble();
				}
				if(atts[XML_ATT_VALUE_B] != null)
				{
					oCondFormatting.ValueB = atts[XML_ATT_VALUE_B].Value.ToDouble();
				}
				if(atts[XML_ATT_IS_BOLD] != null)
				{
					oCondFormatting.Formatting.IsBold = atts[XML_ATT_IS_BOLD].Value.ToBoolean();
				}
				if(atts[XML_ATT_IS_ITALIC] != null)
				{
					oCondFormatting.Formatting.IsItalic = atts[XML_ATT_IS_ITALIC].Value.ToBoolean();
				}
				if(atts[XML_ATT_IS_UNDERLINE] != null)
				{
					oCondFormatting.Formatting.IsUnderline = atts[XML_ATT_IS_UNDERLINE].Value.ToBoolean();
				}
				if(atts[XML_ATT_FONT_COLOR] != null)
				{
					oCondFormatting.Formatting.HexaForeColor = atts[XML_ATT_FONT_COLOR].Value;
				}
				if(atts[XML_ATT_BACK_COLOR] != null)
				{
					oCondFormatting.Formatting.HexaBackColor = atts[XML_ATT_BACK_COLOR].Value;
				}

				return oCondFormatting;
			}

			/// <summary>
			/// Collects aO children into an id-to-value table of strings, skipping entries that
			/// lack either attribute. For a repeated id the first one wins: aO id="x" v="1"
			/// followed by aO id="x" v="2" leaves x mapped to "1".
			/// </summary>
			private Hashtable GetAdvancedOptions(XmlNode Node)
			{
				Hashtable oAdvancedOptions = new Hashtable();

				for (int i = 0; i < Node.ChildNodes.Count; i++)
				{
					if (Node.ChildNodes[i].Name != XML_NAME_ADVANCED_OPTIONS)
						continue;

					XmlAttributeCollection atts = Node.ChildNodes[i].Attributes;
					if (atts[XML_ATT_ADVANCED_OPTIONS_ID] == null || atts[XML_ATT_ADVANCED_OPTIONS_VALUE] == null)
						continue;

					string id = atts[XML_ATT_ADVANCED_OPTIONS_ID].Value;
					string value = atts[XML_ATT_ADVANCED_OPTIONS_VALUE].Value;

					if (oAdvancedOptions.ContainsKey(id))
						continue;

					oAdvancedOptions.Add(id, value);
				}

				return oAdvancedOptions;
			}

			public string GetXml(ICalculation Object)
			{
				throw new NotSupportedException();
			}

			#endregion

			#region IExceptionnable Members

			public Exception LastException
			{
				get { return m_MyLastException; }
			}

			private Exception m_MyLastException = null;
			/// <summary>
			/// Caption fallback map from calculation id to translation key. The constructor fills
			/// it, and GetObject only reads it.
			/// </summary>
			private Hashtable m_MyCaptions = null;
			#endregion
		}
		#endregion
	}
}
