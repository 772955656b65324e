/*
 * Holds a role's permission tree: named sections of nested right items, loaded from an XML
 * definition string in the record's Definition column and saved back to it, plus a JSON
 * authorizations string derived from that tree. The id and record constructors call Init, then
 * InitRightItems to build the sections, then UpdateAuthorization to fill Authorizations if it is
 * empty. InitRightItems builds the sections from the stored XML, or from a built-in default tree
 * when that is empty. RightItemCollection maps item names to RightItem objects, and each RightItem
 * holds its visibility, level, unit limit and its own sub-collection, so the tree can nest to any
 * depth. Before saving, CanSave forces fixed values on the two built-in right ids, writes the tree
 * into Definition with ToXml and calls UpdateAuthorization again.
 */
using System;
using System.Xml;
using System.Text;

using MelveZo;
using TelneNo;

namespace LorreLio
{
	//----------------------------------------------------------------------------

	public class Right : DbObjectBase
	{
		//----------------------------------------------------------------------------
		public enum eLevel
		{
			/// <summary>
			/// Stored as its integer in each item's level attribute. UpdateAuthorization treats any
			/// value other than None on a visible item as granting a permission, and CanSave gives
			/// the admin right All on every analyse and administration item.
			/// </summary>
			None = 0,
			User = 1,
			Group = 2,
			Company = 3,
			All = 4,
		}

		//----------------------------------------------------------------------------
		private const Int32 DEFAULT_RIGHT_ADMIN_ID	= 1;
		/// <summary>
		/// This id and the admin id above are the two built-in rights: CanDelete refuses to delete
		/// either, CanSave rewrites their items, and Delete moves the users of a deleted right onto
		/// this user right.
		/// </summary>
		private const Int32 DEFAULT_RIGHT_USER_ID	= 2;
        /// <summary>
        /// Root element and version attribute written by ToXml. InitRightItems checks neither the
        /// name nor the version when reading; it only walks the children of whatever the document
        /// element is.
        /// </summary>
        private const String XML_NAME_ROOT = "root";
        private const String XML_ATT_VERSION = "v";
        private const String XML_CURRENT_VERSION = "1.0";

        /// <summary>
        /// Names of the three built-in sections. They key m_arrRightSections and become element
        /// names in ToXml, and AddSection and RemoveSection refuse them.
        /// </summary>
        private const String XML_NAME_AUTHENTICATION = "authentication";
        private const String XML_NAME_ANALYSE = "analyse";
        private const String XML_NAME_ADMINISTRATION = "administration";

		//----------------------------------------------------------------------------
        private HashList m_arrRightSections = new HashList();

		//----------------------------------------------------------------------------
		public Right()
		{
            // The parameterless constructor stops after building the item tree and does not call
            // UpdateAuthorization.
            Init("AV_Rights", "RightId", "RightName");

			InitRightItems();
		}

		//----------------------------------------------------------------------------
		public Right(Int32 RightId)
		{
			// Loads the record with this id, then builds the item tree from its Definition. The
			// tree has to exist before UpdateAuthorization runs, because that method reads Analyse
			// items.
			Init("AV_Rights", "RightId", "RightName", RightId);

			InitRightItems();

			UpdateAuthorization();
		}

		//----------------------------------------------------------------------------
		public Right(DbObjectComposite DBObject)
		{
			// Same sequence as the id constructor, starting from an already loaded record.
			Init(DBObject);

			InitRightItems();

			UpdateAuthorization();
		}

		//----------------------------------------------------------------------------
		private void InitRightItems()
		{
			// Clearing first lets the Definition setter call this again and rebuild the tree from
			// scratch instead of merging into the old one.
			m_arrRightSections.Clear();
            // A stored definition replaces the defaults completely, and sections or items it lacks
            // are not added back from InitDefaultRightItems. Later lookups such as
            // Analyse[eRightAnalyse.SETTINGS] therefore depend on those entries being in the XML.
            if (MyDbObject["Definition"].ValueAsString != String.Empty)
			{
				XmlDocument XMLDef = new XmlDocument();
                XMLDef.LoadXml(MyDbObject["Definition"].ValueAsString);

				// Each child of the root element becomes one section keyed by its element name, so
				// <root><analyse>...</analyse></root> yields the section "analyse", whose children
				// become its items.
				for (Int32 nSection = 0 ; nSection < XMLDef.DocumentElement.ChildNodes.Count ; nSection++)
				{
					XmlNode XmlSection = XMLDef.DocumentElement.ChildNodes[nSection];
					m_arrRightSections.Add(XmlSection.Name, new RightItemCollection(XmlSection));
				}
			}
			else
			{
                InitDefaultRightItems();
			}
		}

		//----------------------------------------------------------------------------
        private void InitDefaultRightItems()
        {
            // Every default item is made with the name-only constructor, so it starts hidden, at
            // level None, with zero max units. Only CanSave for the built-in ids, the Visible and
            // Level setters, or a saved definition change that.
            m_arrRightSections.Add(XML_NAME_AUTHENTICATION, new RightItemCollection());
            ((RightItemCollection)m_arrRightSections[XML_NAME_AUTHENTICATION]).Add(new RightItem(eRightAuthentication.PASSWORD_EXPIRATION));
            ((RightItemCollection)m_arrRightSections[XML_NAME_AUTHENTICATION]).Add(new RightItem(eRightAuthentication.PASSWORD_QUALITY));
            ((RightItemCollection)m_arrRightSections[XML_NAME_AUTHENTICATION]).Add(new RightItem(eRightAuthentication.DISABLE_EULA_ON_ACTIVATION));
            ((RightItemCollection)m_arrRightSections[XML_NAME_AUTHENTICATION]).Add(new RightItem(eRightAuthentication.AUTO_RECONNECT_SESSION));

            // Four analyse items get sub-items, added through the collection's name indexer after
            // the parent: Portfolio (one), Universe (six), Settings (eight) and CustomCalculations
            // (four). Each parent has to be added before that indexer can find it.
            m_arrRightSections.Add(XML_NAME_ANALYSE, new RightItemCollection());
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.ANALYSE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.COLUMNS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.EDGES));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.MYVIEW));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.PROFILES));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.CALCULATED_QUESTION));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.CALCULATED_RESPONSE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.SEARCH));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.PORTFOLIO));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.PORTFOLIO].Add(new RightItem(eRightPortfolio.LINK));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.TAB_STYLE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.SUBPOPULATION));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.UNIVERSE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.UNIVERSE].Add(new RightItem(eRightUniverse.ALL_INTERVIEW));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.UNIVERSE].Add(new RightItem(eRightUniverse.SELECTED_RESPONSES));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.UNIVERSE].Add(new RightItem(eRightUniverse.QUESTION_BASE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.UNIVERSE].Add(new RightItem(eRightUniverse.ANSWERING_BASE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.UNIVERSE].Add(new RightItem(eRightUniverse.SELECTED_SUBPOPULATION));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.UNIVERSE].Add(new RightItem(eRightUniverse.ANOTHER_SUBPOPULATION));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.WEIGHTING));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.LEVEL));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.WAVES));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.SETTINGS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_TOTAL));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_SORTING));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_BREAKS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_SIZE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_NUMBERFORMAT));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_HEADERFOOTER));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_EXPORT));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.SETTINGS].Add(new RightItem(eRightProfileSettings.TAB_CHART));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.CHART));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.CUSTOM_CALCULATIONS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.CUSTOM_CALCULATIONS].Add(new RightItem(eRightCalculations.RANKING));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.CUSTOM_CALCULATIONS].Add(new RightItem(eRightCalculations.CONDITIONAL_FORMATTING));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.CUSTOM_CALCULATIONS].Add(new RightItem(eRightCalculations.ADVANCED_OPTIONS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE])[eRightAnalyse.CUSTOM_CALCULATIONS].Add(new RightItem(eRightCalculations.SCRIPT));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.SCHEDULED_TASKS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]).Add(new RightItem(eRightAnalyse.OPEN_RESPONSES));

            // Administration items are flat, with no sub-items. For the built-in user right,
            // CanSave hides the Administration item explicitly.
            m_arrRightSections.Add(XML_NAME_ADMINISTRATION, new RightItemCollection());
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.ADMINISTRATION));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.USERS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.SENDEMAIL));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.IO_USERS_LIST));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.CONNECT_AS_USER));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.SURVEYS_OF_GROUP));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.SURVEYS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.REPORT));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.STATISTICS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.EVENT_VIEWER));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.SERVERS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.SERVICES));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.SESSIONS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.DATABASES));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.STORAGE_LINK));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.LANGUAGES));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.EMAILS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.SCHEDULED_TASKS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.PLUGINS));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.LICENCE));
            ((RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]).Add(new RightItem(eRightAdmin.RECYCLE_BIN));
            
        }

		//----------------------------------------------------------------------------
		private void UpdateAuthorization()
		{
			// Fills Authorizations only when it is empty. A stored value, including one written by
			// an earlier call, is returned unchanged, so once it is set, later changes to the tree
			// do not reach it through this method.
			if (MyDbObject["Authorizations"].ValueAsString != String.Empty)
                return;

            // These lookups expect the Analyse section to hold these items. The default tree does;
            // a stored definition must include them.
            RightItem SectionSettings = Analyse[eRightAnalyse.SETTINGS];
            RightItem SectionCalculations = Analyse[eRightAnalyse.CUSTOM_CALCULATIONS];
            RightItem SectionSubPopulation = Analyse[eRightAnalyse.SUBPOPULATION];

			// The JSON is built as text: every key and value ends in a comma except the last one
			// in each object, so adding a key means keeping that comma pattern intact.
			StringBuilder strAuthorization = new StringBuilder();

			strAuthorization.Append("{");
			strAuthorization.Append("\"crosstab\":true,");
			strAuthorization.Append("\"rawdata\":true,");
			strAuthorization.Append("\"rows\":true,");
			// Boolean.ToString gives "True" or "False", and lowercasing turns them into the JSON
			// literals true and false. For example, a visible ProfileColumns item writes
			// "columns":true,.
			strAuthorization.AppendFormat("\"columns\":{0},", Analyse[eRightAnalyse.COLUMNS].Visible.ToString().ToLowerInvariant());
            strAuthorization.AppendFormat("\"edges\":{0},", Analyse[eRightAnalyse.EDGES].Visible.ToString().ToLowerInvariant());
			
			//PROPERTIES						
			if(!SectionSettings.Visible)
				strAuthorization.Append("\"properties\":false,");
			else
			{
                // When Settings is hidden, the whole properties entry is the literal false;
                // otherwise it is an object. There, rows is true when the Total or Sorting tab is
                // visible, and columns and edges also need the matching ProfileColumns or
                // ProfileEdges item. Example: Total visible, Sorting hidden, ProfileColumns
                // visible and ProfileEdges hidden give rows true, columns true and edges false.
                bool bIsTotalOrSortingVisible = SectionSettings[eRightProfileSettings.TAB_TOTAL].Visible || SectionSettings[eRightProfileSettings.TAB_SORTING].Visible;
                bool bIsColumnsVisible = Analyse[eRightAnalyse.COLUMNS].Visible ? bIsTotalOrSortingVisible : false;
                bool bIsEdgesVisible = Analyse[eRightAnalyse.EDGES].Visible ? bIsTotalOrSortingVisible : false;

				strAuthorization.Append("\"properties\":{");
				strAuthorization.Append("\"general\":true,");
				// These flags copy the visibility of the matching Analyse items directly, without
				// looking at their levels or sub-items.
				strAuthorization.AppendFormat("\"subPopulations\":{0},", SectionSubPopulation.Visible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"levels\":{0},", Analyse[eRightAnalyse.LEVEL].Visible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"weightings\":{0},", Analyse[eRightAnalyse.WEIGHTING].Visible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"universes\":{0},", Analyse[eRightAnalyse.UNIVERSE].Visible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"waves\":{0},", Analyse[eRightAnalyse.WAVES].Visible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"tabStyles\":{0},", Analyse[eRightAnalyse.TAB_STYLE].Visible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"chartTemplates\":{0},", Analyse[eRightAnalyse.CHART].Visible.ToString().ToLowerInvariant());

                // A hidden CustomCalculations item turns calculations into false. Otherwise
                // numberFormatting comes from the Settings tab, while the other three flags come
                // from the CustomCalculations sub-items.
                if (!SectionCalculations.Visible)
                    strAuthorization.Append("\"calculations\":false,");
                else
                {
                    strAuthorization.Append("\"calculations\":{");
                    strAuthorization.Append("\"totalRows\":true,");
                    strAuthorization.Append("\"totalColumns\":true,");
                    strAuthorization.AppendFormat("\"numberFormatting\":{0},", SectionSettings[eRightProfileSettings.TAB_NUMBERFORMAT].Visible.ToString().ToLowerInvariant());
                    strAuthorization.AppendFormat("\"conditionalFormatting\":{0},", SectionCalculations[eRightCalculations.CONDITIONAL_FORMATTING].Visible.ToString().ToLowerInvariant());
                    strAuthorization.AppendFormat("\"ranking\":{0},", SectionCalculations[eRightCalculations.RANKING].Visible.ToString().ToLowerInvariant());
                    // Last key of the calculations object, so it has no trailing comma; the
                    // closing brace after it supplies the comma that separates calculations from
                    // rows.
                    strAuthorization.AppendFormat("\"advancedOptions\":{0}", SectionCalculations[eRightCalculations.ADVANCED_OPTIONS].Visible.ToString().ToLowerInvariant());
                    strAuthorization.Append("},");
                }

                // These rows, columns and edges keys belong to the properties object and are
                // separate from the top-level columns and edges written earlier.
                strAuthorization.AppendFormat("\"rows\":{0},", bIsTotalOrSortingVisible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"columns\":{0},", bIsColumnsVisible.ToString().ToLowerInvariant());
                strAuthorization.AppendFormat("\"edges\":{0},", bIsEdgesVisible.ToString().ToLowerInvariant());

				strAuthorization.Append("\"questions\":true,");
				// Last key before the properties object closes, hence no comma here.
				strAuthorization.Append("\"responses\":true");
				strAuthorization.Append("},");
			}

			//PERMISSIONS
			strAuthorization.Append("\"permissions\":{");
			
			// Each permission is 2 when the item is visible and its level is not None, otherwise
			// 0. Both checks matter because an item read from XML can be hidden yet keep a level.
			// Example: Settings visible at level Group gives "xTabSettings":2, while a hidden
			// Settings gives 0.
			Int32 nXTabSettingRight = (SectionSettings.Visible && (SectionSettings.Level != Right.eLevel.None)) ? 2 : 0;
			strAuthorization.AppendFormat("\"xTabSettings\":{0},", nXTabSettingRight);
			
			Int32 nSubPopulationRight = (SectionSubPopulation.Visible && (SectionSubPopulation.Level != Right.eLevel.None)) ? 2 : 0;
			strAuthorization.AppendFormat("\"subPopulations\":{0},", nSubPopulationRight);
			
			RightItem SectionQuestion = Analyse[eRightAnalyse.CALCULATED_QUESTION];
			Int32 nCalculatedQuestionRight = (SectionQuestion.Visible && (SectionQuestion.Level != Right.eLevel.None)) ? 2 : 0;
			strAuthorization.AppendFormat("\"calculatedQuestions\":{0},", nCalculatedQuestionRight);
			
			RightItem SectionProfile = Analyse[eRightAnalyse.PROFILES];
			Int32 nProfilesRight = (SectionProfile.Visible && (SectionProfile.Level != Right.eLevel.None)) ? 2 : 0;
			strAuthorization.AppendFormat("\"profiles\":{0},", nProfilesRight);
			
			RightItem SectionPortfolio = Analyse[eRightAnalyse.PORTFOLIO];
            Int32 nPortfoliosRight = (SectionPortfolio.Visible && (SectionPortfolio.Level != Right.eLevel.None)) ? 2 : 0;
			strAuthorization.AppendFormat("\"portfolios\":{0},", nPortfoliosRight);
			
			RightItem SectionTabStyles = Analyse[eRightAnalyse.TAB_STYLE];
            Int32 nTabStylesRight = (SectionTabStyles.Visible && (SectionTabStyles.Level != Right.eLevel.None)) ? 2 : 0;
			strAuthorization.AppendFormat("\"tabStyles\":{0},", nTabStylesRight);
			
			RightItem SectionChartTemplates = Analyse[eRightAnalyse.CHART];
            Int32 nChartTemplatesRight = (SectionChartTemplates.Visible && (SectionChartTemplates.Level != Right.eLevel.None)) ? 2 : 0;
			// Last permission, written without a comma before the permissions object closes.
			strAuthorization.AppendFormat("\"chartTemplates\":{0}", nChartTemplatesRight);
			
			strAuthorization.Append("}");

			//ENDING
			strAuthorization.Append("}");

			// Only sets the column value on MyDbObject; this method does not save the record
			// itself.
			MyDbObject["Authorizations"].Value = strAuthorization.ToString();
		}

		//----------------------------------------------------------------------------
		public String Description
		{
			get { return MyDbObject["Description"].ValueAsString; }
			set { MyDbObject["Description"].Value = value; }
		}

		//----------------------------------------------------------------------------
		public String Definition
		{
			get { return MyDbObject["Definition"].ValueAsString; }
			set 
			{ 
				// Setting the definition text re-parses it at once, so section and item objects
				// handed out earlier are no longer held by this Right. Authorizations is not
				// recomputed here. If the text is not well-formed XML, LoadXml throws after the
				// new value has already been stored in the column.
				MyDbObject["Definition"].Value = value;
				InitRightItems();
			}
		}

		//----------------------------------------------------------------------------
		public String Authorizations
		{
			// Raw access to the JSON text. Setting a non-empty value stops UpdateAuthorization
			// from regenerating it.
			get { return MyDbObject["Authorizations"].ValueAsString; }
			set { MyDbObject["Authorizations"].Value = value; }
		}
	
		//----------------------------------------------------------------------------
		public RightItemCollection Authentication
		{
			// Casts the stored section; the setter replaces the section object under its built-in
			// key.
			get { return (RightItemCollection)m_arrRightSections[XML_NAME_AUTHENTICATION]; }
			set { m_arrRightSections[XML_NAME_AUTHENTICATION] = value; }
		}

		//----------------------------------------------------------------------------
		public RightItemCollection Analyse
		{
			get { return (RightItemCollection)m_arrRightSections[XML_NAME_ANALYSE]; }
			set { m_arrRightSections[XML_NAME_ANALYSE] = value; }
		}

		//----------------------------------------------------------------------------
		public RightItemCollection Administration
		{
			get { return (RightItemCollection)m_arrRightSections[XML_NAME_ADMINISTRATION]; }
			set { m_arrRightSections[XML_NAME_ADMINISTRATION] = value; }
		}

		//----------------------------------------------------------------------------
		public RightItemCollection this[String Key]
		{
			// Unlike the named section properties, this returns null for an unknown key. The
			// setter adds a new section or replaces an existing one, including the built-in
			// sections that AddSection and RemoveSection protect.
			get 
			{ 
				if (!m_arrRightSections.ContainsKey(Key))
					return null;
				return (RightItemCollection)m_arrRightSections[Key]; 
			}
			set 
			{ 
				if (!m_arrRightSections.ContainsKey(Key))
					m_arrRightSections.Add(Key, value);
				else
					m_arrRightSections[Key] = value; 
			}
		}
	
		//----------------------------------------------------------------------------
		public void AddSection(String SectionName)
		{
			// This method cannot add or replace the three built-in sections, and it leaves an
			// existing name as it is, so a repeated call does nothing and keeps the current items.
			// Names are compared with ordinal, case-sensitive equality, so "Analyse" does not
			// match the built-in "analyse".
			if (SectionName == XML_NAME_AUTHENTICATION)
				return;

			if (SectionName == XML_NAME_ADMINISTRATION)
				return;

			if (SectionName == XML_NAME_ANALYSE)
				return;

			if (m_arrRightSections.ContainsKey(SectionName))
				return;

			m_arrRightSections.Add(SectionName, new RightItemCollection());
		}

		//----------------------------------------------------------------------------
		public void RemoveSection(String SectionName)
		{
			// Built-in sections are kept so that the Authentication, Analyse and Administration
			// properties and UpdateAuthorization still find them; any other name is passed to
			// HashList.Remove.
			if (SectionName == XML_NAME_AUTHENTICATION)
				return;

			if (SectionName == XML_NAME_ADMINISTRATION)
				return;

			if (SectionName == XML_NAME_ANALYSE)
				return;

			m_arrRightSections.Remove(SectionName);
		}

		//----------------------------------------------------------------------------
		public String ToXml()
		{
            // Produces <root v="1.0"> with one element per section, named by its key and holding
            // that section's item XML: the same shape InitRightItems reads back. Section names and
            // item ids are inserted as they are, so they must already be valid XML names and
            // attribute text.
            String xmlValue = "<" + XML_NAME_ROOT + " " + XML_ATT_VERSION + "=\"" + XML_CURRENT_VERSION + "\">";
			for (Int32 nSection = 0 ; nSection < m_arrRightSections.Count ; nSection++)
			{
				xmlValue += "<"+m_arrRightSections.GetKey(nSection)+">";
				// Sections are read by position, pairing GetKey with the HashList's int indexer.
				xmlValue += ((RightItemCollection)m_arrRightSections[nSection]).ToXml();
				xmlValue += "</"+m_arrRightSections.GetKey(nSection)+">";
			}
            xmlValue += "</" + XML_NAME_ROOT + ">";
			return xmlValue;
		}

		//----------------------------------------------------------------------------
		protected override Boolean CanSave()
		{
			// Before each save, the built-in admin right gets every analyse and administration
			// item, and all their sub-items, set visible at level All, whatever was edited. The
			// authentication section is not touched.
			if (Id == DEFAULT_RIGHT_ADMIN_ID)
			{
				for (Int32 nItem = 0 ; nItem < Analyse.Count ; nItem++)
					SetAllRightItemsTo(Analyse[nItem], true, eLevel.All);
				for (Int32 nItem = 0 ; nItem < Administration.Count ; nItem++)
					SetAllRightItemsTo(Administration[nItem], true, eLevel.All);
			}

			// The built-in user right always loses every administration item, each set hidden at
			// level None.
			if (Id == DEFAULT_RIGHT_USER_ID)
			{
				Administration[eRightAdmin.ADMINISTRATION].Visible = false;
				for (Int32 nItem = 0 ; nItem < Administration.Count ; nItem++)
					SetAllRightItemsTo(Administration[nItem], false, eLevel.None);				
			}

			// The tree is written into Definition before UpdateAuthorization runs, and the method
			// always allows the save.
			MyDbObject["Definition"].Value = this.ToXml();
			UpdateAuthorization();
			
			return true;
		}

		//----------------------------------------------------------------------------
		private void SetAllRightItemsTo(RightItem Item, Boolean Visible, Right.eLevel Level)
		{
			// Visible is set before Level because setting Visible to false resets Level to None;
			// in this order the Level argument is the value that remains. The recursion then walks
			// every sub-item down the whole subtree.
			Item.Visible = Visible;
			Item.Level = Level;

			for (Int32 nSubItem=0 ; nSubItem < Item.Count; nSubItem++)
				SetAllRightItemsTo(Item[nSubItem], Visible, Level);
		}

		//----------------------------------------------------------------------------
		public override Boolean Delete()
		{
			// Deleting a built-in right is refused before anything is changed.
			if (!CanDelete())
				return false;

			// Users holding this right are moved to the built-in user right first, so no user row
			// keeps a RightId that is about to be deleted.
			String strReassignRights = "UPDATE AV_Users SET RightId="+DEFAULT_RIGHT_USER_ID+" WHERE RightId="+Id;

			Query ReassignRightsQuery = QueryFactory.GetQuery();
			// If the update fails, the right is not deleted: the method sets MyLastException and
			// returns false.
			if (!ReassignRightsQuery.Execute(strReassignRights))
			{
				MyLastException = new Exception("Cannot set the default right to the users");
				return false;
			}

			return base.Delete();
		}
		
		//----------------------------------------------------------------------------
		protected override Boolean CanDelete()
		{
			// The admin and user rights are the fallbacks used by CanSave and Delete, so they
			// cannot be removed.
			if (Id == DEFAULT_RIGHT_ADMIN_ID || Id == DEFAULT_RIGHT_USER_ID)
			{
				MyLastException = new Exception("Cannot remove the default rights");
				return false;
			}

			return true;
		}
	}

	//----------------------------------------------------------------------------

	public class RightItemCollection
	{
		//----------------------------------------------------------------------------
		private HashList m_Items;

		//----------------------------------------------------------------------------
		public RightItemCollection()
		{
			// Items are keyed by their Name, and the HashList also gives the positional access
			// that ToXml and the int indexer use.
			m_Items = new HashList();
		}
		
//----------------------------------------------------------------------------
		public RightItemCollection(XmlNode XmlItems)
		{
			m_Items = new HashList();
			// Each child node of the given element becomes one RightItem. This constructor is used
			// both for a section element and for an item element that has children.
			for (Int32 nItem=0 ; nItem < XmlItems.ChildNodes.Count ; nItem++)
				Add(new RightItem(XmlItems.ChildNodes[nItem]));
		}

		//----------------------------------------------------------------------------
		public RightItem this[Int32 Index]
		{
			get { return (RightItem)m_Items[Index]; }
			set { m_Items[Index] = value; }
		}
		
//----------------------------------------------------------------------------
		public RightItem this[String Name]
		{
			// Looks up an item by name, which is its id attribute; the default tree uses the
			// eRight constants as these names.
			get { return (RightItem)m_Items[Name]; }
			set { m_Items[Name] = value; }
		}
		
//----------------------------------------------------------------------------
		public Boolean Contains(String Name)
		{
			return m_Items.ContainsKey(Name);
		}
		
//----------------------------------------------------------------------------
		public Int32 Count
		{
			get { return m_Items.Count; }
		}
		
//----------------------------------------------------------------------------
		public void Add(RightItem Item)
		{
			// A second item with the same name replaces the first instead of adding another entry,
			// so when the XML repeats an id, the later element wins.
			if (!m_Items.ContainsKey(Item.Name))
				m_Items.Add(Item.Name, Item);
			else
				m_Items[Item.Name] = Item;
		}

		//----------------------------------------------------------------------------
		public void RemoveAt(Int32 Index)
		{
			m_Items.RemoveAt(Index);
		}
		
//----------------------------------------------------------------------------
		public void Remove(String ItemName)
		{
			m_Items.Remove(ItemName);
		}

		//----------------------------------------------------------------------------
		public String ToXml()
		{
			// Joins each item's XML in positional order with no wrapper element; Right.ToXml puts
			// the section element around it.
			String strXml = String.Empty;
			for (Int32 iIndex = 0 ; iIndex < Count ; iIndex++)
				strXml += this[iIndex].ToXml();
			return strXml;
		}
	}

	//----------------------------------------------------------------------------

	public class RightItem
	{
		//----------------------------------------------------------------------------
		private const String XML_NAME_ITEM = "item";
		/// <summary>
		/// Attribute names of the item element: ToXml writes all four, and the XML constructor
		/// reads each one when it is present.
		/// </summary>
		private const String XML_ATT_ID = "id";
		private const String XML_ATT_VISIBLE = "isVisible";
		private const String XML_ATT_LEVEL = "level";
		private const String XML_ATT_MAXUNITS = "maxUnits";

		//----------------------------------------------------------------------------
		private String			m_strName		= String.Empty;
		/// <summary>
		/// Items built by name keep these defaults: hidden, level None (0) and zero max units.
		/// </summary>
		private Boolean			m_isVisible;
		private Right.eLevel	m_nLevel;
		private Int32			m_nMaxUnits;
		/// <summary>
		/// Sub-items; null only for an item built from XML without an id attribute.
		/// </summary>
		private RightItemCollection m_SubItems;		

		//----------------------------------------------------------------------------
		public RightItem(String Name)
		{
			m_strName = Name;
			m_SubItems = new RightItemCollection();
		}

		//----------------------------------------------------------------------------
		public RightItem(XmlNode XmlItem)
		{
			// An element without an id returns here with an empty name, default values and no
			// sub-collection, and only Count guards against that null. All such items are keyed
			// under the empty name in their collection, each one replacing the previous.
			if (XmlItem.Attributes[XML_ATT_ID] == null)
				return;

			m_strName = XmlItem.Attributes[XML_ATT_ID].Value;

			if (XmlItem.Attributes[XML_ATT_VISIBLE] != null)
				m_isVisible = Converter.ToBoolean(XmlItem.Attributes[XML_ATT_VISIBLE].Value);

			// The number is cast to eLevel without a range check, so a value such as 7 is kept as
			// an unnamed level. Missing attributes keep their defaults.
			if (XmlItem.Attributes[XML_ATT_LEVEL] != null)
				m_nLevel = (Right.eLevel)Converter.ToInt(XmlItem.Attributes[XML_ATT_LEVEL].Value);

			if (XmlItem.Attributes[XML_ATT_MAXUNITS] != null)
				m_nMaxUnits = Converter.ToInt(XmlItem.Attributes[XML_ATT_MAXUNITS].Value);

			// Child elements become nested sub-items through the collection's XML constructor,
			// which calls back into this constructor for each child.
			if (XmlItem.HasChildNodes)
				m_SubItems = new RightItemCollection(XmlItem);
			else
				m_SubItems = new RightItemCollection();
		}
		
		//----------------------------------------------------------------------------
		public String Name
		{
			get { return m_strName; }
		}
		
//----------------------------------------------------------------------------
		public Boolean Visible
		{
			get { return m_isVisible; }
			set 
			{ 
				// Hiding an item also resets its level to None and its max units to 0, and hides
				// every sub-item, which clears theirs in turn; a hidden subtree therefore carries
				// no level anywhere. Showing an item changes only that item, and its sub-items
				// stay as they were.
				m_isVisible = value; 

				if (!value)
				{
					m_nLevel = Right.eLevel.None;
					m_nMaxUnits = 0;
					for (Int32 nSubItem=0 ; nSubItem < Count ; nSubItem++)
						m_SubItems[nSubItem].Visible = false;
				}
			}
		}
		
//----------------------------------------------------------------------------
		public Right.eLevel Level
		{
			get { return m_nLevel; }
			set { m_nLevel = value; }
		}
		
//----------------------------------------------------------------------------
		public Int32 MaxUnits
		{
			// Apart from ToXml and the Visible setter that zeroes it, nothing here reads this
			// value.
			get { return m_nMaxUnits; }
			set { m_nMaxUnits = value; }
		}
		
//----------------------------------------------------------------------------
		public RightItem this[Int32 Index]
		{
			get { return m_SubItems[Index]; }
			set { m_SubItems[Index] = value; }
		}
		
//----------------------------------------------------------------------------
		public RightItem this[String Name]
		{
			get { return m_SubItems[Name]; }
			set { m_SubItems[Name] = value; }
		}
		
//----------------------------------------------------------------------------
		public Boolean Contains(String Name)
		{
			return m_SubItems.Contains(Name);
		}
		
//----------------------------------------------------------------------------
		public Int32 Count
		{
			get
			{
				// Covers the id-less XML case above; items built by name always have a collection.
				if (m_SubItems == null)
					return 0;
				
				return m_SubItems.Count; 
			}
		}

		//----------------------------------------------------------------------------
		public String ToXml()
		{
			// Example: a visible Search item at level All gives <item id="Search" isVisible="1"
			// level="4" maxUnits="0"/>. An item with sub-items gets an open tag, its children's
			// XML and a closing </item> instead.
			String strXml = "<"+XML_NAME_ITEM+" "+XML_ATT_ID+"=\""+m_strName+"\" "+XML_ATT_VISIBLE+"=\""+(m_isVisible ? 1 : 0)+"\" "+XML_ATT_LEVEL+"=\""+(Int32)m_nLevel+"\" "+XML_ATT_MAXUNITS+"=\""+m_nMaxUnits+"\"";
			if (Count == 0)
				strXml += "/>";
			else
			{
				strXml += ">";
				strXml += m_SubItems.ToXml();
				strXml += "</"+XML_NAME_ITEM+">";
			}
			return strXml;
		}

		//----------------------------------------------------------------------------
		public void Add(RightItem Item)
		{
			// Delegates to the sub-collection, so an existing sub-item with the same name is
			// replaced.
			m_SubItems.Add(Item);
		}
	}

    //----------------------------------------------------------------------------

    public sealed class eRightAuthentication
    {
        /// <summary>
        /// Names of the default authentication items. These strings are the item ids stored in the
        /// definition XML, so after renaming one, lookups no longer find items saved under the old
        /// id.
        /// </summary>
        public const String PASSWORD_EXPIRATION = "PasswordExpiration";
        public const String PASSWORD_QUALITY = "PasswordQuality";
        public const String DISABLE_EULA_ON_ACTIVATION = "DisableEulaOnActivation";
        public const String AUTO_RECONNECT_SESSION = "AutoReconnectSession";
    }

    //----------------------------------------------------------------------------

    public sealed class eRightAnalyse
    {
        /// <summary>
        /// Item ids in the analyse section. COLUMNS and EDGES map to ProfileColumns and
        /// ProfileEdges, which UpdateAuthorization reads for the columns and edges flags.
        /// </summary>
        public const String ANALYSE = "Analyse";
        public const String MYVIEW = "MyView";
        public const String PROFILES = "Profiles";
        public const String CALCULATED_QUESTION = "CalculatedQuestion";
        public const String CALCULATED_RESPONSE = "CalculatedResponse";
        public const String SEARCH = "Search";
        public const String PORTFOLIO = "Portfolio";
        public const String TAB_STYLE = "TabStyle";
        public const String SUBPOPULATION = "SubPopulation";
        public const String UNIVERSE = "Universe";
        public const String WEIGHTING = "Weighting";
        public const String LEVEL = "Level";
        public const String WAVES = "Waves";
        public const String SETTINGS = "Settings";
        public const String CHART = "Chart";
        public const String CUSTOM_CALCULATIONS = "CustomCalculations";
        public const String SCHEDULED_TASKS = "ScheduledTasks";
        public const String COLUMNS = "ProfileColumns";
        public const String EDGES = "ProfileEdges";
        public const String OPEN_RESPONSES = "OpenResponses";
    }

    //----------------------------------------------------------------------------

    public sealed class eRightAdmin
    {
        /// <summary>
        /// Item ids in the administration section; SCHEDULED_TASKS uses a different string from the
        /// analyse item with the same constant name.
        /// </summary>
        public const String ADMINISTRATION = "Administration";
        public const String USERS = "Users";
        public const String SENDEMAIL = "SendEmail";
        public const String IO_USERS_LIST = "IOUsersList";
        public const String CONNECT_AS_USER = "ConnectAsUser";
        public const String SURVEYS_OF_GROUP = "SurveysOfGroup";
        public const String SURVEYS = "Surveys";
        public const String REPORT = "Report";
        public const String STATISTICS = "Stats";
        public const String EVENT_VIEWER = "EventViewer";
        public const String SERVERS = "Servers";
        public const String SERVICES = "Services";
        public const String SESSIONS = "Sessions";
        public const String DATABASES = "Databases";
        public const String STORAGE_LINK = "StorageLnk";
        public const String LANGUAGES = "Languages";
        public const String EMAILS = "Emails";
        public const String SCHEDULED_TASKS = "AdminScheduledTasks";
        public const String PLUGINS = "PlugIns";
        public const String LICENCE = "Licence";
        public const String RECYCLE_BIN = "RecycleBin";
    }

    //----------------------------------------------------------------------------

    public sealed class eRightPortfolio
    {
        /// <summary>
        /// Id of the only default sub-item under Portfolio.
        /// </summary>
        public const String LINK = "PortfolioLink";
    }

    //----------------------------------------------------------------------------

    public sealed class eRightUniverse
    {
        /// <summary>
        /// Ids of the six default sub-items under Universe.
        /// </summary>
        public const String ALL_INTERVIEW = "UniverseAllInterview";
        public const String SELECTED_RESPONSES = "UniverseSelResponses";
        public const String QUESTION_BASE = "UniverseQuestionBase";
        public const String ANSWERING_BASE = "UniverseAnsweringBase";
        public const String SELECTED_SUBPOPULATION = "UniverseSelSubPop";
        public const String ANOTHER_SUBPOPULATION = "UniverseAnotherSubPop";
    }

    //----------------------------------------------------------------------------

    public sealed class eRightProfileSettings
    {
        /// <summary>
        /// Ids of the eight default sub-items under Settings; Total, Sorting and NumberFormat feed
        /// UpdateAuthorization.
        /// </summary>
        public const String TAB_TOTAL = "SettingsTotal";
        public const String TAB_SORTING = "SettingsSorting";
        public const String TAB_BREAKS = "SettingsBreaks";
        public const String TAB_SIZE = "SettingsSize";
        public const String TAB_HEADERFOOTER = "SettingsHeaderFooter";
        public const String TAB_NUMBERFORMAT = "SettingsNumberFormat";
        public const String TAB_EXPORT = "SettingsExport";
        public const String TAB_CHART = "SettingsChart";
    }

    //----------------------------------------------------------------------------

    public sealed class eRightCalculations
    {
        /// <summary>
        /// Ids of the four default sub-items under CustomCalculations; all except Script feed the
        /// calculations object in UpdateAuthorization.
        /// </summary>
        public const String RANKING = "Ranking";
        public const String CONDITIONAL_FORMATTING = "ConditionalFormatting";
        public const String ADVANCED_OPTIONS = "CalcAdvancedOptions";
        public const String SCRIPT = "CalcScript";
    }
}
