using System;

namespace Analysis.XTab
{

  /// <summary>
  /// General XmlMap definitions for the ChannelMix entities.
  /// </summary>
  public abstract class XmlMap
  {
    #region Node/Attribute names ==========================================

    /// <summary>
    /// Name of the XML node that represents a table header.
    /// </summary>
    public const string HEADER = "h";


    /// <summary>
    /// Name of the XML node that represents a table footer.
    /// </summary>
    public const string FOOTER = "f";


    /// <summary>
    /// Name of the XML node that represents a table title.
    /// </summary>
    public const string TITLE = "t";


    /// <summary>
    /// Name of the XML node that represents a table row.
    /// </summary>
    public const string ROW = "r";


    /// <summary>
    /// Name of the XML node that represents a table column.
    /// </summary>
    public const string COLUMN = "c";


    /// <summary>
    /// Name of the XML node that represents the chart definition.
    /// </summary>
    public const string CHART_DEFINITION = "def";

    /// <summary>
    /// Name of the XML node that represents the chart data.
    /// </summary>
    public const string CHART_DATA = "data";


    /// <summary>
    /// Name of the node/attribute that represents the caption of the
    /// question on the rows in charts
    /// </summary>
    public const string CHART_CAPTION_OF_QUESTION_IN_ROW = "qRow";


    /// <summary>
    /// Name of the node/attribute that represents the caption of the
    /// question on the columns in charts
    /// </summary>
    public const string CHART_CAPTION_OF_QUESTION_IN_COLUMN = "qCol";
    /// <summary>
    /// Name of the node/attribute that represents a value in charts
    /// </summary>
    public const string CHART_VALUE = "v";




    /// <summary>
    /// Alignment value : left.
    /// </summary>
    public const string LEFT = "l";


    /// <summary>
    /// Alignment value : center.
    /// </summary>
    public const string CENTER = "c";


    /// <summary>
    /// Alignment value : right.
    /// </summary>
    public const string RIGHT = "r";


    /// <summary>
    /// Name of the attribute that represents the alignment of the cell
    /// content.
    /// </summary>
    public const string ALIGN = "al";


    /// <summary>
    /// Name of the attribute that represents the content of a cell.
    /// </summary>
    public const string VALUE = "c";


    /// <summary>
    /// Name of the attribute that represents the colspan of a cell.
    /// </summary>
    public const string COLSPAN = "cs";


    /// <summary>
    /// Name of the attribute that represents the rowspan of a cell.
    /// </summary>
    public const string ROWSPAN = "rs";


    /// <summary>
    /// Name of the attribute that defines the classname of a cell.
    /// </summary>
    public const string CLASSNAME_MAIN = "cl";


    /// <summary>
    /// Name of the attribute that defines if a cell has a bottom border.
    /// </summary>
    public const string CLASSNAME_BORDER_BOTTOM = "brB";


    /// <summary>
    /// Name of the attribute that defines if a cell has a border on the
    /// right side.
    /// </summary>
    public const string CLASSNAME_BORDER_RIGHT = "brR";


    /// <summary>
    /// Name of the attribute that defines the TabStyleId. With this id we were able to get
    /// the other properties of the current TabStyle attached to the table.
    /// </summary>
    public const string TAB_STYLE_ID = "st";
    /// <summary>
    /// Name of the attribute that defines the id of the chart template attached to the chart.
    /// </summary>
    public const string CHART_TEMPLATE_ID = "chartId";


    /// <summary>
    /// It is a string of 1 character representing a different type of page;
    /// </summary>
    public const string TYPE_OF_PAGE = "t";

    /// <summary>
    /// This node exists with the "page" and "subPage" nodes.
    /// </summary>
    public const string PAGE_LIST = "tabList";

    /// <summary>
    /// Name of the node/attribute that represents a portfolio page.
    /// </summary>
    public const string PAGE = "tab";

    /// <summary>
    /// Name of the node/attribute that represents a subpage in a portfolio page.
    /// </summary>
    public const string SUB_PAGE = "subTab";

    /// <summary>
    /// Attribute that defines whether a page is visible or not in the Nav.
    /// </summary>
    public const string VISIBLE = "isV";
    /// <summary>
    /// XML node/attribute name to define the height of the page in the waiting window in the PWebForm.aspx.
    /// </summary>
    public const string HEIGHT = "h";
    /// <summary>
    /// XML node/attribute name to define the width of the page in the waiting window in the PWebForm.aspx.
    /// </summary>
    public const string WIDTH = "w";
    /// <summary>
    /// This attribut defines which style sheet to apply to the page in the PWebForm.aspx.
    /// </summary>
    public const string STYLE = "st";
    /// <summary>
    /// Shares the value "v" with CHART_VALUE. The node it appears on decides which meaning applies.
    /// </summary>
    public const string VERSION = "v";

    /// <summary>
    /// Name of the XML node/attribute "id".
    /// </summary>
    public const string ID = "id";

    /// <summary>
    /// Name of the XML node/attribute "oKey".
    /// </summary>
    public const string OUTPUT_KEY = "oKey";
    /// <summary>
    /// Name of the XML node/attribute that defines the id of the survey.
    /// </summary>
    public const string SURVEY_ID = "sryId";
    /// <summary>
    /// Name of the XML pages root node.
    /// </summary>
    public const string INDEX_ROOT_NAME = "index";

    /// <summary>
    /// Name of the attribute that defines the language/survey settings of
    /// a page.
    /// </summary>
    public const string LSWU_PROPERTIES = "lswu";


    /// <summary>
    /// Name of the attribute that defines the xtabsettings(calculations and
    /// merge options) of page reloaded from persisted content.
    /// </summary>
    public const string SURVEY_SETTINGS_ID = "setId";

    /// <summary>
    /// The attribute name for a calculation id, next to SURVEY_SETTINGS_ID.
    /// </summary>
    public const string CALCULATION_ID = "calcId";

    /// <summary>
    /// Name of the attribute that defines the index of a row.
    /// </summary>
    public const string ROW_ID = "rowIdx";

    /// <summary>
    /// Name of the attribute that defines the index of a column.
    /// </summary>
    public const string COL_ID = "colIdx";

    #endregion



    #region constructors
    /// <summary>
    /// Disallow to create an instance of this class.
    /// </summary>
    protected XmlMap() { }
    #endregion
  }
}

namespace Analysis.XTab
{
    /// <summary>
    /// Represents the available Table Display Settings used by JSON
    /// </summary>
    public class JSONXTabSettings
    {
        /// <summary>
        /// The field defaults repeat the constructor defaults, so an instance has the same state
        /// whichever way it is created.
        /// </summary>
        private int _Width = 0;
        private int _Height = 0;
        private bool _Verbose = false;
        /// <summary>
        /// "html" matches eJSONPage.FORMAT_HTML. Any other string is stored unchecked.
        /// </summary>
        private string _TableFormat = "html";
        private string _ChartFormat = "html";
        private bool _useCSSLess = false;



        /// <summary>
        /// Every argument is optional, so new JSONXTabSettings() gives html for both formats, zero
        /// width and height, and both flags off.
        /// </summary>
        public JSONXTabSettings(
            string TableFormat = "html",
            string ChartFormat = "html",
            int Width = 0,
            int Height = 0,
            bool Verbose = false,
            bool UseCSSLess = false
        )
        {
            _TableFormat = TableFormat;
            _ChartFormat = ChartFormat;
            _Width = Width;
            _Height = Height;
            _Verbose = Verbose;
            _useCSSLess = UseCSSLess;
        }

        public string TableFormat
        {
            get
            {
                return _TableFormat;
            }
            set
            {
                _TableFormat = value;
            }
        }

        public string ChartFormat
        {
            get
            {
                return _ChartFormat;
            }
            set
            {
                _ChartFormat = value;
            }
        }

        /// <summary>
        /// Zero is the default. No range is enforced, so negative values are stored as given.
        /// </summary>
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                _Width = value;
            }
        }

        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                _Height = value;
            }
        }

        public bool Verbose
        {
            get
            {
                return _Verbose;
            }
            set
            {
                _Verbose = value;
            }
        }

        /// <summary>
        /// A plain flag with no check of its own. Its effect depends on the code that reads these
        /// settings.
        /// </summary>
        public bool UseCSSLess
        {
            get
            {
                return _useCSSLess;
            }
            set
            {
                _useCSSLess = value;
            }
        }

    }
}

namespace Analysis.XTab
{
    /// <summary>
    /// String keys for JSON page output. The format values pair with TableFormat and ChartFormat in
    /// JSONXTabSettings.
    /// </summary>
    public sealed class eJSONPage
    {
        public const string OUTPUT = "output";
        public const string FORMAT_JSON = "json";
        public const string FORMAT_HTML = "html";
    }
}
