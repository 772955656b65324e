using System;
using MelveZo;

namespace DranoRo
{
    /// <summary>
    /// This class is the again class for the chart. It's a interface for the user. 
    /// This class creates the correct instance of a chart in function of the type 
    /// of the chart (template).
    /// Chart will be generated into .hcw format or .svg format
    /// </summary>
    public abstract class ChartBuilder : IChartBuilder
    {
        #region Variables

        /// <summary>
        /// The last exception which has occured;
        /// </summary>
        protected Exception m_MyLastException = null;

        /// <summary>
        /// Default chart id;
        /// </summary>
        protected const string DEFAULT_CHART_ID = "Chart1";

        /// <summary>
        /// Default map id;
        /// </summary>
        protected const string DEFAULT_MAP_ID = "MapOfChart1";

        /// <summary>
        /// The name of the generated file.
        /// </summary>
        protected string m_strFileName = string.Empty;

        /// <summary>
        /// Map file
        /// </summary>
        protected string m_strMap = string.Empty;

        /// <summary>
        /// The temporary file path for chart generation
        /// </summary>
        private string m_strTemporaryFilePath = string.Empty;

        /// <summary>
        /// Height of the chart
        /// </summary>
        private int m_nChartHeight = 480;

        /// <summary>
        /// Width of the chart
        /// </summary>
        private int m_nChartWidth = 640;

        /// <summary>
        /// Template of the chart
        /// </summary>
        private IChartTemplate m_MyTemplate = ChartTemplateFactory.GetChartTemplate();

        /// <summary>
        /// Data of the chart
        /// </summary>
        private IChartData m_MyChartData = ChartDataFactory.GetChartData();

        #endregion Variables

        #region Properties

        /// <summary>
        /// The Exception instance raised during the process.
        /// return null for none a error occured;
        /// </summary>
        public Exception LastException
        {
            // Null until a failure is recorded. VerifyProperties and subclasses overwrite it, so
            // it holds only the latest error.
            get { return m_MyLastException; }
        }
        /// <summary>
        /// The name of the generated file after call CreateGraph method.
        /// </summary>
        public string FileName
        {
            // Empty until a subclass's CreateGraph sets it. ToHTML builds its src from this value.
            get { return m_strFileName; }
        }

        /// <summary>
        /// Get or set the height of the chart.
        /// The default value is 480.
        /// </summary>
        public int ChartHeight
        {
            // Also written into the width and height attributes of the Flash and SVG markup from
            // ToHTML.
            get { return m_nChartHeight; }
            set { m_nChartHeight = value; }
        }

        /// <summary>
        /// Get or set the width of the chart.
        /// The default value is 640.
        /// </summary>
        public int ChartWidth
        {
            get { return m_nChartWidth; }
            set { m_nChartWidth = value; }
        }

        /// <summary>
        /// Get or set the temporary directory path. It will be use to stock the generated chart and the temporary file.
        /// The default value is an empty string.
        /// </summary>
        public string TemporaryDirectoryPath
        {
            // VerifyProperties appends a trailing backslash, so after a check the getter may
            // return a different value than was set.
            get { return m_strTemporaryFilePath; }
            set { m_strTemporaryFilePath = value; }
        }

        /// <summary>
        /// Get or set instance of the template for the chart.
        /// </summary>
        public IChartTemplate Template
        {
            // Initialized from the factory. It may be set to null, which VerifyProperties reports
            // rather than throwing.
            get { return m_MyTemplate; }
            set { m_MyTemplate = value; }
        }

        /// <summary>
        /// Get or set the instance of the data for the chart.
        /// </summary>
        public IChartData Data
        {
            // Initialized from the factory. Interpret dereferences it, so it must not be null when
            // Interpret is called.
            get { return m_MyChartData; }
            set { m_MyChartData = value; }
        }

        /// <summary>
        /// Get the map string of the chart. This accounts to 
        /// interactive feature of the char (when clicked in web page).
        /// </summary>
        public string Map
        {
            // Filled by subclasses. The img tag in ToHTML refers to it by DEFAULT_MAP_ID through
            // usemap.
            get { return m_strMap; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// This function returns HTML code for the chart if
        /// the location in relation to the HTML server.
        /// </summary>
        /// <param name="UrlPathToDirectory">Chart's directory</param>
        /// <returns>Return HTML code string for the chart.
        /// but empty string if the chart is not yet to be generated.</returns>
        public string ToHTML(string UrlPathToDirectory)
        {
            // Ensures exactly one slash is present before the file name, for example "charts" plus
            // "a.png" gives "charts/a.png". An empty path is left as is, so the src is a bare file
            // name relative to the page.
            string strUrlPathToDirectory = UrlPathToDirectory;
            if (strUrlPathToDirectory != string.Empty && strUrlPathToDirectory.Substring(UrlPathToDirectory.Length - 1, 1) != "/")
            {
                strUrlPathToDirectory += "/";
            }

            // The format decides the markup. Flash and SVG use plugin embeds sized by ChartWidth
            // and ChartHeight, and every other format falls through to an img tag.
            if(m_MyTemplate.ImageFormat == eImageFormat.Flash)
            {
                return "<object width=\"" + ChartWidth + "\" height=\"" + ChartHeight + "\" classid=\"clsid:D27CDB6E-AE6D-11cf-96B8-444553540000\" codebase=\"http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,0,0\"><param name=\"movie\" value=\"" + strUrlPathToDirectory + FileName + "?d45c33fa-38d6-4201-85ad-9b4f25b65e51\"><embed src=\"" + strUrlPathToDirectory + FileName + "?d45c33fa-38d6-4201-85ad-9b4f25b65e51\" pluginspage=\"http://www.macromedia.com/go/getflashplayer\" width=\"" + ChartWidth + "\" height=\"" + ChartHeight + "\" type=\"application/x-shockwave-flash\"></embed></object>";
            }
            if(m_MyTemplate.ImageFormat == eImageFormat.Svg)
            {
                return "<embed src=\"" + strUrlPathToDirectory + FileName + "\" pluginspage=\"http://www.adobe.com/svg/viewer/install/\" width=\"" + ChartWidth + "\" height=\"" + ChartHeight + "\" TYPE=\"image/svg+xml\"></embed>";
            }
            
            // The img uses the fixed id and map name, so two charts on the same page would share
            // them.
            return "<img border=\"0\" id=\"" + DEFAULT_CHART_ID + "\" usemap=\"#" + DEFAULT_MAP_ID + "\" src=\"" + strUrlPathToDirectory + FileName + "\"/>";
        }

        /// <summary>
        /// Verify the charts properties/ Used in implemented classes of ChartBuilderS;
        /// </summary>
        /// <returns></returns>
        protected bool VerifyProperties()
        {
            // These checks run in order, and the first failure sets LastException and returns
            // false without touching the other properties.
            if(Data == null || Template ==null)
            {
                m_MyLastException = new Exception("The template or data of chart is not define. Please define this properties first.");
                return false;
            }
            
            // An empty path is rejected here, which also keeps the Substring below from running on
            // a zero-length string.
            if (TemporaryDirectoryPath == string.Empty)
            {
                m_MyLastException = new Exception("The temporary file path is not define.");
                return false;
            }

            // This normalizes the path to end in a backslash, for example "C:\\tmp" becomes
            // "C:\\tmp\\". It writes back through the property setter.
            if (TemporaryDirectoryPath.Substring(TemporaryDirectoryPath.Length - 1, 1) != "\\")
            {
                TemporaryDirectoryPath += "\\";
            }
            return true;
        }

        /// <summary>
        /// Interpret the text string;
        /// </summary>
        /// <param name="Text">The string to interpret</param>
        /// <returns>The interpreted string</returns>
        protected virtual string Interpret(string Text)
        {
            // Both break forms become newlines before tags are stripped, because RemoveHTML would
            // otherwise drop the line breaks. The uppercase "<BR>" form is not replaced.
            string strTemp = Text.Replace("<br>", System.Environment.NewLine);
            strTemp = strTemp.Replace("<br/>", System.Environment.NewLine);
            // Data.Interpret runs before HTML removal, so markup it produces is also stripped and
            // then entity-decoded.
            strTemp = Data.Interpret(strTemp);
            strTemp = Converter.RemoveHTML(strTemp);
            strTemp = Converter.HTMLDecode(strTemp);

            return strTemp;
        }

        /// <summary>
        /// Generate a chart. When it returns true, 
        /// you could access to FileName
        /// and Map properties;
        /// </summary>
        /// <returns>
        /// True for generation OK.
        /// False for an error occurs
        /// </returns>
        /// <seealso cref="FileName"/>
        /// <seealso cref="Map"/>
        public abstract bool CreateGraph();

        #endregion Methods
    }
}
