/*
 * Builds a tabular view of cross-tab results for charts from a stream of XML nodes.
 * ChartDataBuilder is a small state machine driven in the order Open, Append for each node, Close:
 * "def" sections collect column and row captions, "data" sections turn cells grouped by row id
 * into rows, and header, footer and title nodes are written into the shared result context.
 * ChartData then takes over the builder's DataSet and caption lists through Init, and reads cells
 * back, the href property and keyword-interpreted text. Load errors are recorded in LastException
 * rather than thrown.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

using VelsaTix.Core;
using MathUsefull = MelveZo.MathUsefull;
using VelsaTix.Survey;
using VelsaTix.Survey.Scripting;
using VelsaTix.Analysis.XTab;
using VelsaTix.Survey.UserData;

namespace VelsaTix.Layout
{
    /// <summary>
    /// Names for the property XML read by GetHrefProperty: children of the root carry a name and a
    /// value attribute, and the one named "href" holds the link.
    /// </summary>
    public class eXmlDataDef
    {
        public const string NAME_PROPERTY = "prop";
        public const string NAME_LINK = "href";

        public const string ATT_NAME = "name";
        public const string ATT_VALUE = "value";

        public const string NAME_ROOT = "root";
    }

    public abstract class ChartDataBase : IChartData, IExceptionnable
    {
        public const string DATA_SET_NAME = "ChartData";
        public const string DATA_TABLE_NAME = "Chart";
        public const string DATA_TABLE_PROPERTIES = "Properties";
        public const string COLUMN_RESPONSE_IN_ROW = "CaptionX";
        public const string COLUMN_VALUE = "Value";

        #region Declarations
        protected readonly IContext Context;
        private DataSet m_MyData = new DataSet(DATA_SET_NAME);
        private DataTable m_MyDataTable = null;
        private IInterpreter m_MyInterpreter = null;
        private IXTabResultEvroZoContext _mMyEvroZoContext = null;
        private ArrayList m_arrCaptionInCol = new ArrayList();
        private ArrayList m_arrCaptionInRow = new ArrayList();
        private Exception m_MyLastException = null;
        #endregion Declarations

        protected ChartDataBase(IContext context)
        {
            this.Context = context;
        }

        protected void Init(ChartDataBase Builder) {
            this.m_arrCaptionInCol = Builder.m_arrCaptionInCol;
            this.m_arrCaptionInRow = Builder.m_arrCaptionInRow;
            this.m_MyData = Builder.m_MyData;
            this._mMyEvroZoContext = Builder._mMyEvroZoContext;
        }

        #region IChartData Members

        public DataSet Data {
            get { return m_MyData; }
        }

        /// <summary>
        /// True only when neither captions list has exactly one entry; for example 3 column
        /// captions and 1 row caption make a simple series, not a cross tab.
        /// </summary>
        public bool IsCrossTab() {
            return (this.m_arrCaptionInCol.Count != 1 && this.m_arrCaptionInRow.Count != 1);
        }

        public ArrayList CaptionsInRow {
            get { return m_arrCaptionInRow; }
        }

        public ArrayList CaptionsInCol {
            get { return m_arrCaptionInCol; }
        }

        public string GetData(int RowIndex, int ColIndex) {
            // Column 0 of each row holds the row caption, so data column n is stored at index n +
            // 1.
            return (string)Data.Tables[DATA_TABLE_NAME].Rows[RowIndex][ColIndex + 1];
        }

        /// <summary>
        /// Returns an empty string when the "Properties" table is not in the DataSet; otherwise
        /// uses the same n + 1 column offset as GetData.
        /// </summary>
        public string GetDataProperties(int RowIndex, int ColIndex) {
            if (Data.Tables[DATA_TABLE_PROPERTIES] == null)
                return string.Empty;
            else if (Data.Tables[DATA_TABLE_PROPERTIES].Rows[RowIndex] == null)
                return string.Empty;
            else if (Data.Tables[DATA_TABLE_PROPERTIES].Rows[RowIndex][ColIndex + 1] == null)
                return string.Empty;
            else
                return Data.Tables[DATA_TABLE_PROPERTIES].Rows[RowIndex][ColIndex + 1].ToString();
        }

        public string GetHrefProperty(int RowIndex, int ColIndex) {
            string strProp = GetDataProperties(RowIndex, ColIndex);
            if (strProp == string.Empty)
                return string.Empty;

            System.Xml.XmlDocument xmldoc = new XmlDocument();
            // With no resolver, loading the property XML does not fetch external DTDs or entities.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(strProp);
            for (int propNb = 0; propNb < xmldoc.DocumentElement.ChildNodes.Count; propNb++) {
                System.Xml.XmlNode prop = xmldoc.DocumentElement.ChildNodes[propNb];
                // The first child whose name attribute is "href" wins; when none matches, an empty
                // string is returned.
                if (prop.Attributes[eXmlDataDef.ATT_NAME].Value == eXmlDataDef.NAME_LINK) {
                    return prop.Attributes[eXmlDataDef.ATT_VALUE].Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Without a result context the text is returned unchanged. The interpreter is created on
        /// first use and reused; the input is written into the shared context, so each call
        /// replaces the context's previous input.
        /// </summary>
        public string Interpret(string Text) {
            if (this._mMyEvroZoContext == null)
                return Text;

            if (m_MyInterpreter == null) {
                m_MyInterpreter = KeywordsInterpreterFactory.GetXTabResultInterpreter(this.Context);
            }

            this._mMyEvroZoContext.Input = Text;
            IEvroZoContextBase mEvroZoContext = m_MyInterpreter.Interpret(this._mMyEvroZoContext);

            return mEvroZoContext.Output.ToString();
        }

        public Exception LastException {
            get { return m_MyLastException; }
        }
        #endregion IChartData Members

        #region Protected Methods
        /// <summary>
        /// The builder sets this before parsing; Init passes it on so that Interpret works on the
        /// loaded object.
        /// </summary>
        protected IXTabResultEvroZoContext evroZoContext {
            get { return this._mMyEvroZoContext; }
            set { this._mMyEvroZoContext = value; }
        }

        protected void OpenDataTable() {
            this.OpenDataTable(DATA_TABLE_NAME);
        }

        private void OpenDataTable(string DataTableName) {
            m_MyDataTable = new DataTable(DataTableName);
        }

        /// <summary>
        /// A leading "CaptionX" entry is skipped because the row-caption column is always added
        /// first. Data columns are named after the loop index, so with the builder's list
        /// ["CaptionX","Men","Women"] the table gets columns CaptionX, "1", "2" and CaptionsInCol
        /// gets Men and Women.
        /// </summary>
        protected void AddColumnsHeader(ArrayList Columns) {
            int i = 0;
            this.m_MyDataTable.Columns.Add(COLUMN_RESPONSE_IN_ROW);

            if (Columns[0].ToString() == COLUMN_RESPONSE_IN_ROW) {
                i = 1;
            }

            for (; i < Columns.Count; i++) {
                this.m_arrCaptionInCol.Add(Columns[i].ToString());
                this.m_MyDataTable.Columns.Add(i.ToString());
            }
        }

        /// <summary>
        /// The whole list, caption included, becomes the row, which places data at index + 1 as
        /// GetData expects.
        /// </summary>
        protected void AddRow(ArrayList Row) {
            m_arrCaptionInRow.Add(Row[0].ToString());
            m_MyDataTable.Rows.Add(Row.ToArray());
        }

        /// <summary>
        /// Adds the table built since OpenDataTable to the DataSet and drops the working reference,
        /// so rows added after this need a new OpenDataTable.
        /// </summary>
        protected void CloseDataTable() {
            m_MyData.Tables.Add(m_MyDataTable);
            this.m_MyDataTable = null;
        }

        /// <summary>
        /// Errors are recorded here instead of thrown; callers check LastException.
        /// </summary>
        protected void SetException(Exception ex) {
            this.m_MyLastException = ex;
        }
        #endregion Protected Methods
    }

    public sealed class ChartDataFactory {
        #region ChartData
        private class ChartData : ChartDataBase                {
            #region Constructors
            public ChartData(IContext context) : base(context) { }
            /// <summary>
            /// Instanciate an object of class ChartData using the Xml file generated 
            /// by the object "XTabResult", which contains the result of an 
            /// executed cross tab analysis.
            /// </summary>
            /// <param name="FileName">File path of the Xml file to read.</param>
            public ChartData(IContext context, string FileName, IXTabResultEvroZoContext evroZoContext)
                : base(context) {
                LoadXml(FileName, evroZoContext);
            }

            public ChartData(IContext context, ChartDataBase Builder)
                : base(context) {
                this.Init(Builder);
            }
            #endregion Constructors

            /// <summary>
            /// On a missing file or parser the object stays empty and the reason is kept in
            /// LastException. Otherwise every parser node goes through a fresh builder, which is
            /// then closed before Init shares its DataSet and caption lists with this object.
            /// </summary>
            private void LoadXml(string FileName, IXTabResultEvroZoContext evroZoContext) {
                if (!File.Exists(FileName)) {
                    SetException(new Exception(
                        string.Format("The file \'{0}\' doesn't exist.", FileName)));
                    return;
                }

                IXmlParser MyParser = XmlParserFactory.CreateFromFile(FileName);
                if (MyParser == null) {
                    SetException(new Exception("Cannot obtain the parser"));
                    return;
                }

                IChartDataBuilder Builder = new ChartDataFactory.ChartDataBuilder(this.Context, evroZoContext);
                Builder.Open();
                while (MyParser.MoveNext()) {
                    Builder.Append(MyParser.Current);
                }
                Builder.Close();
                this.Init((ChartDataBase)Builder);
            }
        }
        #endregion ChartData

        #region ChartDataBuilder
        private class ChartDataBuilder : ChartDataBase, IChartDataBuilder                {
            bool m_IsWritingChartDef = false;
            bool m_IsWritingChartData = false;
            private ArrayList m_arrColumnsHeader = null;
            private Hashtable m_MyRowHeader = null;
            private int m_nLastRowId = 0;
            private ArrayList m_arrRow = null;

            public ChartDataBuilder(IContext context, IXTabResultEvroZoContext evroZoContext)
                : base(context) {
                this.evroZoContext = evroZoContext;
            }

            #region IChartDataBuilder Members

            public void Open() {
                this.OpenDataTable();
            }

            /// <summary>
            /// Nodes are matched by name first, so the start and end nodes of "def" and "data" both
            /// reach their handlers, which switch modes by node type. Only nodes with none of the
            /// listed names are sent to the active section handler.
            /// </summary>
            public void Append(IXmlNode node) {
                if (node.Name == "h") {
                    this.evroZoContext.Headers.Headers.Left = node.Attributes["l"].Value;
                    this.evroZoContext.Headers.Headers.Center = node.Attributes["c"].Value;
                    this.evroZoContext.Headers.Headers.Right = node.Attributes["r"].Value;
                }
                else if (node.Name == "f") {
                    this.evroZoContext.Headers.Footers.Left = node.Attributes["l"].Value;
                    this.evroZoContext.Headers.Footers.Center = node.Attributes["c"].Value;
                    this.evroZoContext.Headers.Footers.Right = node.Attributes["r"].Value;
                }
                else if (node.Name == "t") {
                    this.evroZoContext.Title = node.Attributes["c"].Value;
                }
                else if (node.Name == "qRow") {
                    this.evroZoContext.CaptionOfQuestion.Row = node.Attributes["c"].Value;
                }
                else if (node.Name == "qCol") {
                    this.evroZoContext.CaptionOfQuestion.Column = node.Attributes["c"].Value;
                }
                else if (node.Name == "def") {
                    this.SetDefinition(node);
                }
                else if (node.Name == "data") {
                    SetData(node);
                }
                else if (m_IsWritingChartDef) {
                    this.SetInnerDefinition(node);
                }
                else if (m_IsWritingChartData) {
                    SetInnerData(node);
                }
            }

            public void Close() {
                this.CloseDataTable();
            }
            #endregion IChartDataBuilder Members

            #region Private Methods
            /// <summary>
            /// This method sets the description of the columns of the dataset.
            /// </summary>
            /// <param name="Node">Current node of the parser.</param>
            private void SetDefinition(IXmlNode Node) {
                // A new definition starts the column list with the caption column and clears the
                // row-caption map; the columns go into the table only when the section ends.
                if (Node.Type == eXmlNodeType.Element) {
                    this.m_IsWritingChartDef = true;
                    m_arrColumnsHeader = new ArrayList();
                    m_arrColumnsHeader.Add(COLUMN_RESPONSE_IN_ROW);
                    this.m_MyRowHeader = new Hashtable();
                }
                else if (Node.Type == eXmlNodeType.EndElement) {
                    AddColumnsHeader(m_arrColumnsHeader);
                    this.m_IsWritingChartDef = false;
                }
            }

            /// <summary>
            /// This method sets the left header of the columns and the rows.
            /// </summary>
            /// <param name="Node">Current node of the parser.</param>
            private void SetInnerDefinition(IXmlNode Node) {
                if (Node.Name == "c") {
                    // Column captions are kept in document order, which fixes the column order of
                    // the table.
                    m_arrColumnsHeader.Add(Node.Attributes["c"].Value);
                }
                else if (Node.Name == "r") {
                    int nId = Converter.ToInt(Node.Attributes["id"].Value);
                    string strCaption = Node.Attributes["c"].Value;
                    // For a repeated row id the first caption is kept.
                    if (m_MyRowHeader.ContainsKey(nId) == false) {
                        m_MyRowHeader.Add(nId, strCaption);
                    }
                }
            }

            private void SetData(IXmlNode Node) {
                // m_nLastRowId is reset, but the first cell always starts a row because m_arrRow
                // is still null at that point.
                if (Node.Type == eXmlNodeType.Element) {
                    m_IsWritingChartData = true;
                    m_nLastRowId = 0;
                }
                else if (Node.Type == eXmlNodeType.EndElement) {
                    // The last row is written here since only a change of row id writes the
                    // others.
                    if (m_arrRow != null)
                        AddRow(m_arrRow);
                    m_arrRow = null;
                    m_IsWritingChartData = false;
                }
            }

            /// <summary>
            /// Cells are grouped by consecutive equal "r" values: r = 1, 1, 2 gives [caption1, v,
            /// v] and [caption2, v], while a later return to 1 starts a separate row. A row id with
            /// no caption from the definition gets an empty caption.
            /// </summary>
            private void SetInnerData(IXmlNode Node) {
                if (Node.Name != "c")
                    return;

                int nRowID = Converter.ToInt(Node.Attributes["r"].Value);

                if (m_arrRow == null || nRowID != m_nLastRowId) {
                    if (m_arrRow != null) AddRow(m_arrRow);
                    m_arrRow = new ArrayList();
                    if (m_MyRowHeader.ContainsKey(nRowID)) {
                        m_arrRow.Add(m_MyRowHeader[nRowID].ToString());
                    }
                    else {
                        m_arrRow.Add(string.Empty);
                    }
                }

                string strData = Node.Attributes["v"].Value;
                // Only numeric values with a calcId are formatted, with the count, percentage or
                // other format chosen from calcId; any other value is kept as read.
                if (MathUsefull.IsNumber(strData)) {
                    if (Node.Attributes.Contains("calcId")) {
                        int calcId = Converter.ToInt(Node.Attributes["calcId"].Value);
                        if (CalculationFactory.IsCount(calcId)) {
                            strData = this.evroZoContext.NumberFormattings.Count.Format(strData);
                        }
                        else if (CalculationFactory.IsPercentage(calcId)) {
                            strData = this.evroZoContext.NumberFormattings.Percentage.Format(strData);
                        }
                        else {
                            strData = this.evroZoContext.NumberFormattings.Other.Format(strData);
                        }
                    }
                }

                m_arrRow.Add(strData);

                m_nLastRowId = nRowID;
            }

            #endregion Private Methods
        }
        #endregion ChartDataBuilder

        #region Factories Methods
        /// <summary>
        /// The XML file is read at once; check LastException for load errors.
        /// </summary>
        public static IChartData FromXmlFile(IContext context, string fileName, IXTabResultEvroZoContext evroZoContext) {
            IChartData objChartDataInstance = new ChartData(context, fileName, evroZoContext);
            return objChartDataInstance;
        }

        /// <summary>
        /// The returned object shares the builder's DataSet and caption lists rather than copying
        /// them.
        /// </summary>
        public static IChartData FromDataBuilder(IContext context, ChartDataBase builder) {
            IChartData objChartDataInstance = new ChartData(context, builder);
            return objChartDataInstance;
        }

        /// <summary>
        /// The returned object derives from ChartDataBase, so after Open, Append and Close it can
        /// be passed to FromDataBuilder.
        /// </summary>
        public static IChartDataBuilder GetChartDataBuilder(IContext context, IXTabResultEvroZoContext evroZoContext) {
            IChartDataBuilder objChartDataInstance = new ChartDataBuilder(context, evroZoContext);
            return objChartDataInstance;
        }

        /// <summary>
        /// Returns an object with an empty DataSet and no result context, so Interpret returns text
        /// unchanged.
        /// </summary>
        public static IChartData GetChartData(IContext context) {
            IChartData objChartDataInstance = new ChartData(context);
            return objChartDataInstance;
        }
        #endregion Factories Methods
    }
}
