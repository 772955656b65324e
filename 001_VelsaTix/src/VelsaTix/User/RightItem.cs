/*
 * Models a tree of access rights: each RightItem holds a name, a visibility flag, a Right.Level
 * and a unit limit, plus a RightItemCollection of child items. An item is built either empty from
 * a name or from an XML item element. ToXml writes it back using the same attribute names that the
 * XML constructor reads. Hiding an item cascades through its whole subtree. The sealed classes
 * that follow only hold string constants naming individual rights, grouped by area.
 */
using System;
using System.Xml;
using Converter = MelveZo.Converter;
using VelsaTix.Core;

namespace VelsaTix.User
{
    public class RightItem
    {
        /// <summary>
        /// These names are read by the XML constructor, but ToXml writes them as literals, so
        /// renaming one here must be repeated in ToXml or written XML will not read back.
        /// </summary>
        private const string XML_NAME_ITEM = "item";

        private const string XML_ATT_ID = "id";
        private const string XML_ATT_VISIBLE = "isVisible";
        private const string XML_ATT_LEVEL = "level";
        private const string XML_ATT_MAXUNITS = "maxUnits";

        /// <summary>
        /// These defaults apply to an item built from a name and to any attribute missing from the
        /// XML: hidden, level None, zero units.
        /// </summary>
        private string m_strName = String.Empty;
        private bool m_isVisible = false;
        private Right.Level m_nLevel = Right.Level.None;
        private int m_nMaxUnits = 0;

        /// <summary>
        /// This stays null only when the XML constructor returns early because the id is missing;
        /// Count guards against that case.
        /// </summary>
        private RightItemCollection m_SubItems = null;

        /// <summary>
        /// Starts a hidden item with level None, no units and an empty child collection that Add
        /// can fill.
        /// </summary>
        public RightItem(string Name)
        {
            m_strName = Name;
            m_SubItems = new RightItemCollection();

        }
        public RightItem(XmlNode XmlItem)
        {
            // Without an id the item keeps an empty name and its defaults, and the child
            // collection is never created.
            if (XmlItem.Attributes[XML_ATT_ID] == null)
                return;


            m_strName = XmlItem.Attributes[XML_ATT_ID].Value;
            if (XmlItem.Attributes[XML_ATT_VISIBLE] != null)
            {

                m_isVisible = Converter.ToBoolean(XmlItem.Attributes[XML_ATT_VISIBLE].Value);


            }
            if (XmlItem.Attributes[XML_ATT_LEVEL] != null)
            {

                // The cast to the enum does not check the number against the defined levels, so
                // any integer read here is kept as it is.
                m_nLevel = (Right.Level)Converter.ToInt(XmlItem.Attributes[XML_ATT_LEVEL].Value);


            }
            if (XmlItem.Attributes[XML_ATT_MAXUNITS] != null)
            {

                m_nMaxUnits = Converter.ToInt(XmlItem.Attributes[XML_ATT_MAXUNITS].Value); ;


            }


            // HasChildNodes also counts text and whitespace nodes, so an element holding only
            // whitespace still goes through the collection's XML constructor.
            if (XmlItem.HasChildNodes)
            {
                m_SubItems = new RightItemCollection(XmlItem);
            }
            else
            {
                m_SubItems = new RightItemCollection();

            }


        }

        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        public bool Visible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                m_isVisible = value;
                // Only hiding has side effects. Showing an item again leaves its level, units and
                // children as they are, so those must be set separately.
                if(!value)
                {
                    // No visibility means no level at all 
                    m_nLevel = Right.Level.None;
                    m_nMaxUnits = 0;
                    // and no sub-object visibility
                    for (int c = 0; c < Count; c++)
                    {
                        // Each child's own setter runs, so the reset of level, units and
                        // visibility reaches every depth of the subtree, not just the direct
                        // children.
                        m_SubItems[c].Visible = false;
                    }
                }
            }
        }

        public Right.Level Level
        {
            get
            {
                return m_nLevel;
            }
            set
            {
                m_nLevel = value;
            }
        }
        public int MaxUnits
        {
            get
            {
                return m_nMaxUnits;
            }
            set
            {
                m_nMaxUnits = value;
            }
        }

        /// <summary>
        /// The indexers and Contains pass straight through to the child collection held by this
        /// item.
        /// </summary>
        public RightItem this[int Index]
        {
            get
            {
                return m_SubItems[Index];
            }
            set
            {
                m_SubItems[Index] = value;
            }
        }
        public RightItem this[string Name]
        {
            get
            {
                return m_SubItems[Name];
            }
            set
            {
                m_SubItems[Name] = value;
            }
        }
        public bool Contains(string Name)
        {
            return m_SubItems.Contains(Name);
        }

        public int Count
        {
            get
            {
                // This is null only after the XML constructor skipped an item that had no id.
                if (m_SubItems == null)
                    return 0;
                
                return m_SubItems.Count;
            }


        }
        public string ToXml()
        {
            // For example, a visible item named Users whose level has the numeric value 2, with 5
            // max units, starts as <item id="Users" isVisible="1" level="2" maxUnits="5". The
            // level is written as its number, matching how the constructor casts it back from an
            // integer.
            string strResult = "<item id=\"" + m_strName + "\"" +
                              " isVisible=\"" + (m_isVisible ? "1" : "0") + "\"" +
                              " level=\"" + ((int)m_nLevel).ToString() + "\"" +
                              " maxUnits=\"" + m_nMaxUnits.ToString() + "\"";

            // Count decides the form, which also covers a null child collection: an item with no
            // children ends as a self-closing element.
            if (this.Count == 0)
            {
                strResult += "/>";
            }
            else
            {
                strResult += ">";

                // The collection writes the children, which are placed between the opening and
                // closing item tags.
                strResult += m_SubItems.ToXml();

                strResult += "</item>";
            }


            return strResult;



        }

        public void Add(RightItem Item)
        {
            m_SubItems.Add(Item);
        }
    }

    /// <summary>
    /// Names of rights for the authentication area.
    /// </summary>
    public sealed class eRightAuthentication
    {
        public const string PASSWORD_EXPIRATION = "PasswordExpiration";
        public const string PASSWORD_QUALITY = "PasswordQuality";
        public const string DISABLE_EULA_ON_ACTIVATION = "DisableEulaOnActivation";
        public const string AUTO_RECONNECT_SESSION = "AutoReconnectSession";

    }

    /// <summary>
    /// Names of rights for the analysis area, including its views, profiles, calculations and
    /// settings.
    /// </summary>
    public sealed class eRightAnalyse
    {
        public const string ANALYSE = "Analyse";
        public const string MYVIEW = "MyView";
        public const string PROFILES = "Profiles";
        public const string CALCULATED_QUESTION = "CalculatedQuestion";
        public const string CALCULATED_RESPONSE = "CalculatedResponse";
        public const string SEARCH = "Search";
        public const string PORTFOLIO = "Portfolio";
        public const string TAB_STYLE = "TabStyle";
        public const string SUBPOPULATION = "SubPopulation";
        public const string UNIVERSE = "Universe";

        public const string WEIGHTING = "Weighting";
        public const string LEVEL = "Level";

        public const string WAVES = "Waves";
        public const string SETTINGS = "Settings";
        public const string CHART = "Chart";
        public const string CUSTOM_CALCULATIONS = "CustomCalculations";
        public const string SCHEDULED_TASKS = "ScheduledTasks";

        public const string COLUMNS = "ProfileColumns";
        public const string EDGES = "ProfileEdges";
        public const string OPEN_RESPONSES = "OpenResponses";
    }


    /// <summary>
    /// Names of rights for the administration area, grouped by the headings inside.
    /// </summary>
    public sealed class eRightAdmin
    {
        //GLOBAL EXECUTION VERSION RIGHT
        public const string ADMINISTRATION = "Administration";

        //USER MANAGEMENT RIGHTS
        public const string USERS = "Users";
        public const string SENDEMAIL = "SendEmail";
        public const string IO_USERS_LIST = "IOUsersList";

        // GENERAL SETTINGS
        public const string CONNECT_AS_USER = "ConnectAsUser";

        //USER GROUP ADMINISTRATION RIGHTS
        public const string SURVEYS_OF_GROUP = "SurveysOfGroup";

        //SURVEY ADMINISTRATION RIGHTS
        public const string SURVEYS = "Surveys";
        public const string REPORT = "Report";
        public const string STATISTICS = "Stats";
        public const string EVENT_VIEWER = "EventViewer";
        public const string RECYCLE_BIN = "RecycleBin";

        //SYSTEM MANAGEMENT RIGHTS
        public const string SERVERS = "Servers";
        public const string SERVICES = "Services";
        public const string SESSIONS = "Sessions";
        public const string DATABASES = "Databases";
        public const string STORAGE_LINK = "StorageLnk";
        public const string LANGUAGES = "Languages";
        public const string EMAILS = "Emails";
        /// <summary>
        /// The value differs from eRightAnalyse.SCHEDULED_TASKS, "AdminScheduledTasks" against
        /// "ScheduledTasks", so the two rights stay distinct even though the constant names match.
        /// </summary>
        public const string SCHEDULED_TASKS = "AdminScheduledTasks";
        public const string PLUGINS = "PlugIns";
        public const string LICENCE = "Licence";




    }

    /// <summary>
    /// The single name for the portfolio link right.
    /// </summary>
    public sealed class eRightPortfolio
    {
        public const string LINK = "PortfolioLink";


    }

    public sealed class eRightUniverse
    {


        /// <summary>
        /// These values carry a "Universe" prefix, which sets them apart from
        /// eRightAnalyse.UNIVERSE, just as the profile settings below carry "Settings" and differ
        /// from eRightAnalyse.SETTINGS.
        /// </summary>
        public const string ALL_INTERVIEW = "UniverseAllInterview";
        public const string SELECTED_RESPONSES = "UniverseSelResponses";
        public const string QUESTION_BASE = "UniverseQuestionBase";
        public const string ANSWERING_BASE = "UniverseAnsweringBase";
        public const string SELECTED_SUBPOPULATION = "UniverseSelSubPop";
        public const string ANOTHER_SUBPOPULATION = "UniverseAnotherSubPop";

    }

    public sealed class eRightProfileSettings
    {
        public const string TAB_TOTAL = "SettingsTotal";
        public const string TAB_SORTING = "SettingsSorting";
        public const string TAB_BREAKS = "SettingsBreaks";
        public const string TAB_SIZE = "SettingsSize";
        public const string TAB_HEADERFOOTER = "SettingsHeaderFooter";
        public const string TAB_NUMBERFORMAT = "SettingsNumberFormat";
        public const string TAB_EXPORT = "SettingsExport";
        public const string TAB_CHART = "SettingsChart";

    }

    /// <summary>
    /// Names of calculation rights. Only two carry the "Calc" prefix, while Ranking and
    /// ConditionalFormatting are plain.
    /// </summary>
    public sealed class eRightCalculations
    {
        public const string RANKING = "Ranking";
        public const string CONDITIONAL_FORMATTING = "ConditionalFormatting";
        public const string ADVANCED_OPTIONS = "CalcAdvancedOptions";
        public const string SCRIPT = "CalcScript";

    }
}
