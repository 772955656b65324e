/*
 * Writes tables into Excel workbooks through the xlsgen engine. It can write to one or more file
 * paths, with one workbook per path, or to an in-memory buffer that Close copies into a caller's
 * stream. Each AddSheet call adds a sheet with the same name and content to every open workbook.
 * For each cell it applies a cached style, writes a number, text, HTML label or picture, and
 * merges spanned areas; it then adds charts and sets column autofit. Decimal and thousands symbols
 * come from the current translation's language. Close must be called to finish writing; after
 * that, AddSheet returns false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

using xlsgen;
using System.IO;
using System.Text.RegularExpressions;


namespace AlleVan
{
    [ComVisible(false)]
    [CLSCompliant(false)]
    public class ExportToXlsGen : IExport
    {
        /// <summary>
        /// In file mode this holds the output paths in the same order as m_arrXlsBook, so index i
        /// names the file of workbook i.
        /// </summary>
        private MelveZo.IBasicList<string> m_arrOutputsFile = new PathOuputs();
        /// <summary>
        /// Maps each sheet name already handed out to the number of times its base name was used.
        /// It lives for the whole exporter, so names stay unique across every AddSheet call.
        /// </summary>
        private System.Collections.Hashtable m_SheetNames = new System.Collections.Hashtable();
        /// <summary>
        /// Every workbook here receives identical sheets; the helpers loop over one worksheet per
        /// workbook.
        /// </summary>
        private XlsBooks m_arrXlsBook = new XlsBooks();
        private CoXlsEngine m_XlsEngine;
        private Exception m_MyLastException;
        /// <summary>
        /// These defaults apply only when no translation or language is found; otherwise the
        /// constructors replace them.
        /// </summary>
        private string m_strDecimalSymbol = ".";
        private string m_strThousandSeparator = ",";
        private const string ERROR_FILE_WAS_CLOSED = "The Excel file was closed";
        private const string DEFAULT_SHEETNAME = "Sheet";

        /// <summary>
        /// Keys combine sheet position, CSS style name and format key. AddSheet clears this at its
        /// start, because each style object belongs to the sheet that created it.
        /// </summary>
        private System.Collections.Hashtable m_MyStylesCache = new System.Collections.Hashtable();
        /// <summary>
        /// Keyed by the cell value object, and holds an empty string for values with no usable
        /// picture, so each value is parsed and checked on disk at most once until ResetCache.
        /// </summary>
        private System.Collections.Hashtable m_MyGetPicturePathCache = new System.Collections.Hashtable();

        private MelveZo.AppSettings m_MySettings = MelveZo.AppSettings.GetInstance();

        [StructLayout(LayoutKind.Sequential)]
        private struct FormatOptions
        {
            private bool m_IsNumber;
            private bool m_IsPercentage;
            private int m_nDecimalCount;

            /// <summary>
            /// Decimal count and percentage are worked out only for numeric values; text keeps 0
            /// and false.
            /// </summary>
            public FormatOptions(object Value, string DecimalSymbol)
            {
                this.m_IsNumber = MelveZo.MathUsefull.IsNumber(Value);
                this.m_IsPercentage = false;
                this.m_nDecimalCount = 0;

                if (this.m_IsNumber)
                {
                    this.m_nDecimalCount = MelveZo.MathUsefull.GetDecimalCount(Value, DecimalSymbol);
                    this.m_IsPercentage = MelveZo.MathUsefull.IsPercentage(Value);
                }
            }

            public bool IsNumber
            {
                get
                {
                    return m_IsNumber;
                }
                set
                {
                    m_IsNumber = value;
                }
            }

            public bool IsPercentage
            {
                get
                {
                    return m_IsPercentage;
                }
                set
                {
                    m_IsPercentage = value;
                }
            }

            public int DecimalCount
            {
                get
                {
                    return m_nDecimalCount;
                }
                set
                {
                    m_nDecimalCount = value;
                }
            }

            /// <summary>
            /// A number with two decimals that is not a percentage gives "True_False_2", which
            /// becomes part of the style cache key.
            /// </summary>
            public string GetKey()
            {
                return m_IsNumber.ToString() + "_" + m_IsPercentage.ToString() + "_" + m_nDecimalCount.ToString();
            }

            /// <summary>
            /// Two decimals, not a percentage, gives "#,##0.00". A percentage with one decimal
            /// gives "0.0%", without thousands grouping. Non-numbers get an empty format, so they
            /// keep the general format.
            /// </summary>
            public string GetXlsFormat()
            {
                if (!this.m_IsNumber)
                    return string.Empty;

                string strFormat = "#,##0";

                if (this.m_IsPercentage)
                    strFormat = "0";

                if (m_nDecimalCount > 0)
                {
                    strFormat += ".";
                    for (int i = 0; i < m_nDecimalCount; i++)
                    {
                        strFormat += "0";
                    }
                }

                if (this.m_IsPercentage)
                    strFormat += "%";

                return strFormat;
            }
        }

        /// <summary>
        /// True only for the stream constructor; it tells Close to copy _buffer into _stream.
        /// </summary>
        bool _inMemory = false;
        private System.IO.MemoryStream _buffer;
        private System.IO.Stream _stream;

        /// <summary>
        /// Stream mode creates one Excel 2007 workbook in a private memory buffer with the classic
        /// theme. No output path is recorded. The stream is written only when Close is called.
        /// </summary>
        public ExportToXlsGen(System.IO.Stream stream)
        {
            MelveZo.Translation mine = MelveZo.AppContext.GetTranslation();
            if (mine != null)
            {
                MelveZo.ILanguage objcommon = MelveZo.LanguageFactory.GetLanguage(mine.LanguageId);
                if (objcommon != null)
                {
                    m_strDecimalSymbol = objcommon.DecimalSymbol;
                    m_strThousandSeparator = objcommon.ThousandSeparator;
                }
            }
            
            m_XlsEngine = new CoXlsEngine();

            m_arrOutputsFile.Clear();
            m_arrXlsBook.Clear();
            _buffer = new System.IO.MemoryStream();
            m_arrXlsBook.Add(m_XlsEngine.NewInMemory(_buffer, enumExcelTargetVersion.excelversion_2007));
            m_arrXlsBook[0].Theme = enumWorkbookTheme.workbooktheme_classic;

            _stream = stream;
            m_isOpen = true;
            _inMemory = true;
        }

        /// <summary>
        /// A single path is wrapped in a one-element array, so it follows the same setup as several
        /// paths.
        /// </summary>
        public ExportToXlsGen(string OutputFilePath)
        {
        
            string[] value = new string[] { OutputFilePath };
            Init(value);
            
        }

        public ExportToXlsGen(string[] OutputsFilePath)
        {
            Init(OutputsFilePath);
        }

        /// <summary>
        /// Adds each path and its new workbook at the same index, which keeps the path and workbook
        /// lists parallel.
        /// </summary>
        private void Init(string[] OutputsFilePath)
        {
            MelveZo.Translation mine = MelveZo.AppContext.GetTranslation();
            if (mine != null)
            {
            MelveZo.ILanguage objcommon = MelveZo.LanguageFactory.GetLanguage(mine.LanguageId);
                if (objcommon != null)
                {
                    m_strDecimalSymbol = objcommon.DecimalSymbol;
                    m_strThousandSeparator = objcommon.ThousandSeparator;
                }
            }
            
            m_XlsEngine = new CoXlsEngine();

            m_arrOutputsFile.Clear();
            m_arrXlsBook.Clear();

            foreach (string ThisPath in OutputsFilePath)
            {
                m_arrOutputsFile.Add(ThisPath);

                m_arrXlsBook.Add(m_XlsEngine.New(ThisPath));
            }
            m_isOpen = true;
        }

        /// <summary>
        /// Each constructor sets this to true and Close sets it to false. AddSheet checks it before
        /// touching any workbook.
        /// </summary>
        bool m_isOpen = false;
        /// <summary>
        /// Calling Close a second time does nothing. In stream mode it copies the whole workbook
        /// out of the memory buffer into the stream and then closes the stream, so the caller must not
        /// use that stream afterwards.
        /// </summary>
        public void Close()
        {
            if (m_isOpen == false)
                return;

            // The workbooks must be closed first, so the engine has finished writing into the
            // memory buffer before it is read.
            IEnumerator<IXlsWorkbook> i = m_arrXlsBook.GetEnumerator();
            while (i.MoveNext())
                i.Current.Close();

            if (_inMemory)
            {
                byte[] destinationBytes = _buffer.ToArray();

                // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the
                // stream receives exactly the workbook file.
                System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(_stream);
                binWriter.Write(destinationBytes);
                binWriter.Close();
                _stream.Close();
            }

            m_isOpen = false;
        }

        public string Output
        {
            get
            {
                // Returns the first output path.
                return m_arrOutputsFile[0];
            }
        }

        public MelveZo.IBasicList<string> Outputs
        {
            get
            {
                return m_arrOutputsFile;
            }
        }

        public Exception LastException
        {
            get
            {
                return m_MyLastException;
            }
        }

        /// <summary>
        /// Typed list wrappers around BasicListBase for sheets, workbooks and paths.
        /// </summary>
        private class XlsSheet : MelveZo.BasicListBase<IXlsWorksheet>
        {
            public XlsSheet()
            {
            }
        }

        private class XlsBooks : MelveZo.BasicListBase<IXlsWorkbook>
        {
            public XlsBooks()
            {
            }
        }

        private class PathOuputs : MelveZo.BasicListBase<string>
        {
            public PathOuputs()
            {
            }
        }

        /// <summary>
        /// Returns false and stores LastException when the exporter is closed; otherwise it always
        /// returns true. Data rows and columns are 0-based, and every xlsgen call gets them plus
        /// one.
        /// </summary>
        public bool AddSheet(IExportDataTable DataTable)
        {
            if (m_isOpen == false)
            {
                m_MyLastException = new Exception(ERROR_FILE_WAS_CLOSED);
                return false;
            }

            MelveZo.IBasicList<IXlsWorksheet> arrSheets = new XlsSheet();
            // The name is computed once and shared by all workbooks, so the same sheet has the
            // same name in each file.
            string strSheetName = GetSheetName(DataTable.Name);

            int i = 0;
            for (i = 0; i < m_arrXlsBook.Count; i++)
            {
                arrSheets.Add(m_arrXlsBook[i].AddWorksheet(strSheetName));
            }

            #region Cells insert and format
            // Styles cached by an earlier call belong to that call's sheets, so they must not be
            // reused on the new ones.
            m_MyStylesCache.Clear();
            // This one enumerator is shared by ApplyStyle, SetData and the loops below. Each of
            // them calls Reset before it iterates.
            IEnumerator<IXlsWorksheet> iSheet = arrSheets.GetEnumerator();

            for (int Row = 0; Row < DataTable.Count; Row++)
            {
                IExportDataRow oRow = DataTable[Row];

                for (int Col = 0; Col < oRow.Count; Col++)
                {
                    IExportDataCell oCell = oRow[Col];

                    // The cell's style is applied before its value is written, for every sheet.
                    ApplyStyle(iSheet, oCell);
                    SetData(iSheet, oCell);

                    // A cell at RowIndex 2, ColumnIndex 1 with Rowspan 2 and Colspan 3 merges rows
                    // 3 to 4 and columns 2 to 4. The range text is built once from the first sheet
                    // and reused for all sheets, since they share one layout.
                    if ((oCell.Colspan > 1) || (oCell.Rowspan > 1))
                    {
                        string RangeA1 = arrSheets[0].get_AreaToRangeR1C1(
                            oCell.RowIndex + 1,
                            oCell.ColumnIndex + 1,
                            oCell.RowIndex + oCell.Rowspan,
                            oCell.ColumnIndex + oCell.Colspan
                            );

                        iSheet.Reset();
                        while (iSheet.MoveNext())
                        {
                            IXlsRange oRange = iSheet.Current.NewRange(RangeA1);
                            oRange.NewMergedCells();
                        }
                    }
                }
            }
            #endregion

            #region Chart
            // Each chart of the table is added to every sheet.
            for (int ChartIndex = 0; ChartIndex < DataTable.Charts.Count; ChartIndex++)
            {
                iSheet.Reset();

                while (iSheet.MoveNext())
                {
                    AddChart(iSheet.Current,DataTable.Charts[ChartIndex]);
                }
            }
            
            #endregion

            #region Column size
            for (int i_col = 0; i_col < DataTable.Columns.Count; i_col++)
            {
                iSheet.Reset();
                while (iSheet.MoveNext())
                {
                    // The range covers only row 1 of the column at Index + 1; get_Columns then
                    // gives the column whose AutoFit flag is set from the boolean as an integer.
                    string RangeA1 = iSheet.Current.get_AreaToRangeR1C1(
                            1,
                            DataTable.Columns[i_col].Index + 1,
                            1,
                            DataTable.Columns[i_col].Index + 1
                            );

                    iSheet.Current.get_Columns(RangeA1).AutoFit = MelveZo.Converter.ToInt(DataTable.Columns[i_col].AutoFit);
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Styles are cached by sheet position and style key within one AddSheet call. Pictures are
        /// cached by cell value. Call this when the cached styles no longer match the current
        /// sheets.
        /// </summary>
        public void ResetCache()
        {
            m_MyStylesCache.Clear();
            m_MyGetPicturePathCache.Clear();
        }

        /// <summary>
        /// Replaces each character from the forbidden set with a space, cuts the name to 30
        /// characters and makes it unique. The first "Sales" stays "Sales". A second "Sales" raises
        /// its counter to 2 and becomes "Sales 2". A duplicate 30-character name is cut to 28
        /// characters before " 2" is added, so it stays at 30.
        /// </summary>
        private string GetSheetName(string SheetName)
        {
            const int MAX_NAME_LENGTH = 30;

            string strCleanSheetName = SheetName;
            for (int i = 0; i < @"'""~[]{}()&#*:?|+><.\/".Length; i++)
            {
                strCleanSheetName = strCleanSheetName.Replace(@"'""~[]{}()&#*:?|+><.\/"[i].ToString(), " ");
            }

            if (strCleanSheetName.Length >= MAX_NAME_LENGTH)
            {
                strCleanSheetName = strCleanSheetName.Substring(0, MAX_NAME_LENGTH);
            }

            int nCounter;
            string strPostfix;

            if (m_SheetNames.ContainsKey(strCleanSheetName))
            {
                // The counter is stored boxed as an int and read back through its text form.
                nCounter = MelveZo.Converter.ToInt(m_SheetNames[strCleanSheetName].ToString());
                nCounter++;
                m_SheetNames[strCleanSheetName] = nCounter;
                strPostfix = " " + nCounter.ToString();

                if (strCleanSheetName.Length == MAX_NAME_LENGTH)
                {
                    strCleanSheetName = strCleanSheetName.Substring(0, MAX_NAME_LENGTH - strPostfix.Length);
                }
                strCleanSheetName = strCleanSheetName + strPostfix;
            }

            // The suffixed name is also recorded, so a later request for exactly that name is
            // treated as a duplicate of it.
            if (!m_SheetNames.ContainsKey(strCleanSheetName))
            {
                m_SheetNames.Add(strCleanSheetName, 1);
            }

            return strCleanSheetName;
        }

        /// <summary>
        /// Numbers not forced to text are written as floats on every sheet. If any set_Float
        /// throws, SetLabel rewrites the cell as text on all sheets, because it resets the
        /// enumerator. Everything else goes straight to SetLabel.
        /// </summary>
        private void SetData(IEnumerator<IXlsWorksheet> Sheets, IExportDataCell Cell)
        {
            Sheets.Reset();

            if ((MelveZo.MathUsefull.IsNumber(Cell.Value)) && (Cell.ForceValueAsText == false))
            {
                try
                {
                    while (Sheets.MoveNext())
                    {
                        Sheets.Current.set_Float(Cell.RowIndex + 1, Cell.ColumnIndex + 1, GetXlsNumber(Cell.Value));
                    }
                }
                catch
                {
                    SetLabel(Sheets, Cell);
                }
            }
            else
            {
                SetLabel(Sheets, Cell);
            }

            // A non-empty target makes the cell a link to the cell at TargetRowIndex + 1 and
            // TargetCellIndex + 1 on the named sheet. The link shows the cell's value text.
            if (Cell.Hyperlink.Target != string.Empty)
            {
                Sheets.Reset();
                while (Sheets.MoveNext())
                {
                    IXlsHyperlink hyperlink = Sheets.Current.NewHyperlink();
                    hyperlink.RenderAsHyperlink = 1;
                    // The sheet name is wrapped in single quotes because sheet names from
                    // GetSheetName can contain spaces.
                    hyperlink.CellAnchor("'" + Cell.Hyperlink.Target + "'", Cell.Hyperlink.TargetRowIndex + 1, Cell.Hyperlink.TargetCellIndex + 1);
                    try
                    {
                        hyperlink.Caption = Cell.Value.ToString();
                    }
                    catch
                    {
                    }
                    hyperlink.Label = Cell.Value.ToString();
                    Sheets.Current.set_Hyperlink(Cell.RowIndex + 1, Cell.ColumnIndex + 1, hyperlink);
                }
            }
        }

        /// <summary>
        /// If the value holds a usable image tag, only the picture is placed, with its top-left at
        /// the cell. Otherwise the text is written, and it is also set as an HTML label when it
        /// contains markup around visible text.
        /// </summary>
        private void SetLabel(IEnumerator<IXlsWorksheet>Sheets, IExportDataCell Cell)
        {
            Sheets.Reset();

            string Path = GetPicturePath(Cell.Value);

            if (Path == string.Empty)
            {
                while (Sheets.MoveNext())
                {
                    Sheets.Current[Cell.RowIndex + 1, Cell.ColumnIndex + 1] = Cell.Value.ToString();
                    if (this.ContainsHtml(Cell.Value.ToString()))
                    {
                        Sheets.Current.get_Cell(Cell.RowIndex + 1, Cell.ColumnIndex + 1).HtmlLabel = Cell.Value.ToString();
                    }
                }
                return;
            }

            while (Sheets.MoveNext())
            {
                IXlsPicture oPicture = Sheets.Current.Pictures.Add(Path);
                oPicture.LeftColumn = Cell.ColumnIndex + 1;
                oPicture.TopCell = Cell.RowIndex + 1;
            }
        }

        /// <summary>
        /// "&lt;b&gt;Hi&lt;/b&gt;" gives true. "Hi" gives false because nothing was removed.
        /// "&lt;img src='a.png'&gt;" gives false because only tags remain.
        /// </summary>
        private bool ContainsHtml(string Text)
        {
            Regex tagex = new Regex("<.+?>");
            string strTextWithoutTag = tagex.Replace(Text, string.Empty);
            if (strTextWithoutTag.Trim() == string.Empty)
                return false;

            return (strTextWithoutTag != Text);
        }

        /// <summary>
        /// Turns the localized text into a double. The thousands separator is removed. A decimal
        /// symbol other than "." is mapped to ".". A percentage value is divided
        /// by 100, so "12.5%" becomes 0.125 and then shows through the "%" format.
        /// </summary>
        private double GetXlsNumber(object Value)
        {
            string strValue = Value.ToString();

            // The thousands separator is removed before the decimal symbol is mapped. With "," as
            // the decimal symbol and "." as the separator, "1.234,5" becomes "1234,5" and then
            // "1234.5"; doing it in the other order would remove the decimal point.
            if (!string.IsNullOrEmpty(this.m_strThousandSeparator))
                strValue = strValue.Replace(this.m_strThousandSeparator, string.Empty);

            if (this.m_strDecimalSymbol != ".")
                strValue = strValue.Replace(this.m_strDecimalSymbol, ".");

            double dblValue = MelveZo.Converter.ToDouble(strValue);

            // The percentage test runs on the cleaned string, so a localized decimal symbol does
            // not affect it.
            if (MelveZo.MathUsefull.IsPercentage(strValue))
                dblValue = dblValue / 100;

            return dblValue;
        }

        /// <summary>
        /// Finds the first "&lt;img" tag in the lowercased value, parses it as XML and maps its src
        /// to a file under the configured path. The result is cached either way. A value of
        /// "&lt;IMG src='../img/a.png'&gt;" yields src "../img/a.png", then "img/a.png", then
        /// "img\a.png", prefixed with the configured path. The path is returned only if the file
        /// exists and its extension is in the allowed list.
        /// </summary>
        private string GetPicturePath(object value)
        {
            if (m_MyGetPicturePathCache.ContainsKey(value))
                return m_MyGetPicturePathCache[value].ToString();

            string strValue = value.ToString().ToLower();
            if (strValue == string.Empty)
            {
                m_MyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            int imgIndex = strValue.IndexOf("<img");
            if (imgIndex == -1)
            {
                m_MyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            int closeTag = strValue.IndexOf(">", imgIndex);
            if (closeTag == -1)
            {
                m_MyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            string imgTag = strValue.Substring(imgIndex, closeTag - imgIndex + 1).Trim();

            if (imgTag.IndexOf("/>") == -1)
            {
                // The tag was cut at its first ">", so the only ">" is the closing one. "<img
                // src='a.png'>" becomes "<img src='a.png'/>", which LoadXml accepts as a single
                // element.
                imgTag = imgTag.Replace(">", "/>");
            }

            XmlDocument imgDoc = new XmlDocument();
            // With no resolver, parsing never fetches external resources.
            imgDoc.XmlResolver = null;

            try
            {
                imgDoc.LoadXml(imgTag);
            }
            catch
            {
                m_MyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            if (imgDoc.DocumentElement.Attributes["src"] == null)
            {
                m_MyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            string imgPath = imgDoc.DocumentElement.Attributes["src"].Value;

            imgPath = imgPath.Replace("../", string.Empty);
            // The whole value was lowercased, so the configured root is lowercased too, or it
            // would not match.
            imgPath = imgPath.Replace(this.m_MySettings[MelveZo.AppSettings.eKey.URLSyvonixVistaRoot].ToLower(), string.Empty);
            imgPath = imgPath.Replace("/", "\\");

            imgPath = this.m_MySettings[MelveZo.AppSettings.eKey.PATHSyvonixVista] + imgPath;

            if (!File.Exists(imgPath))
            {
                m_MyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            FileInfo file = new FileInfo(imgPath);
            string strExtension = file.Extension.Replace(".", string.Empty);

            if ("jpg,jpeg,png,wmf,emf,dib".IndexOf(strExtension) == -1)
            {
                m_MyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            m_MyGetPicturePathCache.Add(value, imgPath);
            return imgPath;
        }

        /// <summary>
        /// Builds or reuses one style per sheet and applies it. The key starts with the sheet's
        /// position, for example "0_header_True_False_2". The position is needed because each style
        /// is created by its own sheet's NewStyle.
        /// </summary>
        private void ApplyStyle(IEnumerator<IXlsWorksheet>Sheets, IExportDataCell Cell)
        {
            Sheets.Reset();

            //styles are cached for each sheet
            int i = 0;
            while (Sheets.MoveNext())
            {
                FormatOptions oFormat = new FormatOptions(Cell.Value, m_strDecimalSymbol);
                string strKey = i + "_" + Cell.CSSStyles.Name + "_" + oFormat.GetKey();

                IXlsStyle oStyle = null;
                if (m_MyStylesCache.ContainsKey(strKey))
                {
                    oStyle = (IXlsStyle)m_MyStylesCache[strKey];
                }
                else
                {
                    oStyle = GetNewMainStyle(Sheets.Current, Cell, oFormat);
                    m_MyStylesCache.Add(strKey, oStyle);
                }
                oStyle.Apply();
                i++;
            }
        }

        /// <summary>
        /// The number format is always set. A cell with no CSS style name gets only that format.
        /// Otherwise the font, colors, alignment and four borders are copied from its CSS styles.
        /// </summary>
        private IXlsStyle GetNewMainStyle(IXlsWorksheet Sheet, IExportDataCell Cell, FormatOptions Format)
        {
            IXlsStyle newStyle = Sheet.NewStyle();

            newStyle.Format = Format.GetXlsFormat();

            if (Cell.CSSStyles.Name == string.Empty)
                return newStyle;

            if (Cell.CSSStyles.Font.FontName != string.Empty)
                newStyle.Font.Name = Cell.CSSStyles.Font.FontName;

            newStyle.Font.Bold = MelveZo.Converter.ToInt(Cell.CSSStyles.Font.isBold);
            newStyle.Font.Italic = MelveZo.Converter.ToInt(Cell.CSSStyles.Font.isItalic);

            int fontSize;
            // The pixel size is converted to points and rounded; any size below 10 points is
            // raised to 10.
            fontSize = (int)Math.Round(MelveZo.Converter.PixelToPoint(Cell.CSSStyles.Font.Size));
            if (fontSize < 10)
                fontSize = 10;
            newStyle.Font.Size = fontSize;

            newStyle.Font.Underlined = (enumUnderline)(Cell.CSSStyles.Font.isUnderline ? 1 : 0);

            // The font color defaults to black when none is given. The background is set only when
            // a background color exists.
            if (Cell.CSSStyles.Font.HexaForeColor != string.Empty)
            {
                newStyle.Font.Color = MelveZo.Converter.HexToInt(Cell.CSSStyles.Font.HexaForeColor);
            }
            else
            {
                newStyle.Font.Color = MelveZo.Converter.HexToInt("#000000");
            }

            if (Cell.CSSStyles.Font.HexaBackColor != string.Empty)
            {
                newStyle.Pattern.BackgroundColor = MelveZo.Converter.HexToInt(Cell.CSSStyles.Font.HexaBackColor);
            }

            // Alignments other than the listed ones map to the engine's normal alignment.
            switch ((EvnoTec.CSSFont.eVerticalAlign)Cell.CSSStyles.Font.VerticalAlign)
            {
                case EvnoTec.CSSFont.eVerticalAlign.Bottom:
                    newStyle.Alignment.Vertical = enumVerticalAlignment.valign_bottom;
                    break;
                case EvnoTec.CSSFont.eVerticalAlign.Top:
                    newStyle.Alignment.Vertical = enumVerticalAlignment.valign_top;
                    break;
                default:
                    newStyle.Alignment.Vertical = enumVerticalAlignment.valign_normal;
                    break;
            }

            switch ((EvnoTec.CSSFont.eHorizontalAlign)Cell.CSSStyles.Font.Align)
            {
                case EvnoTec.CSSFont.eHorizontalAlign.Left:
                    newStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_left;
                    break;
                case EvnoTec.CSSFont.eHorizontalAlign.Center:
                    newStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_center;
                    break;
                case EvnoTec.CSSFont.eHorizontalAlign.Right:
                    newStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_right;
                    break;
                default:
                    newStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_normal;
                    break;
            }

            SetBorderStyle(newStyle.Borders.Bottom, Cell.CSSStyles.Borders.Bottom);
            SetBorderStyle(newStyle.Borders.Right, Cell.CSSStyles.Borders.Right);
            SetBorderStyle(newStyle.Borders.Left, Cell.CSSStyles.Borders.Left);
            SetBorderStyle(newStyle.Borders.Top, Cell.CSSStyles.Borders.Top);

            return newStyle;
        }

        /// <summary>
        /// For solid borders, size 2 or less is thin, above 2 up to 4 is medium, and above 4 is
        /// thick. For dotted borders, size 2 or less is dotted, above 2 and below 4 is thin
        /// dash-dotted, and 4 or more is medium dashed. Any other type, including an empty one,
        /// becomes thin. The color defaults to black.
        /// </summary>
        private void SetBorderStyle(IXlsBorder XlsBorder, EvnoTec.ICSSBorder CellBorder)
        {
            switch (CellBorder.Type)
            {
                case "none":
                    XlsBorder.Style = enumBorderStyle.border_none;
                    break;
                case "solid":
                    if (CellBorder.Size <= 2)
                        XlsBorder.Style = enumBorderStyle.border_thin;
                    else
                    {
                        if (CellBorder.Size <= 4)
                            XlsBorder.Style = enumBorderStyle.border_medium;
                        else
                            XlsBorder.Style = enumBorderStyle.border_thick;
                    }
                    break;

                case "dotted":
                    if (CellBorder.Size <= 2)
                        XlsBorder.Style = enumBorderStyle.border_dotted;
                    else
                    {
                        if (CellBorder.Size < 4)
                            XlsBorder.Style = enumBorderStyle.border_thindashdotted;
                        else
                            XlsBorder.Style = enumBorderStyle.border_mediumdashed;
                    }
                    break;
                default:
                    XlsBorder.Style = enumBorderStyle.border_thin;
                    break;
            }

            if (CellBorder.HexaColor == string.Empty)
                XlsBorder.Color = MelveZo.Converter.HexToInt("#000000");
            else
                XlsBorder.Color = MelveZo.Converter.HexToInt(CellBorder.HexaColor);
        }
        /// <summary>
        /// Adds a 2D bar chart over the chart's cell area. A chart at RowIndex 5 with Rowspan 10
        /// spans rows 6 to 15. Its data range uses the Begin and End row and column indices, each
        /// plus one and inclusive.
        /// </summary>
        private void AddChart(IXlsWorksheet Sheet,IExportChart Chart)
        {
            IXlsChart objChart = Sheet.NewChart(
                enumChartType.charttype_bar2D, 
                Chart.RowIndex + 1,
                Chart.ColumnIndex + 1,
                Chart.RowIndex + Chart.Rowspan, 
                Chart.ColumnIndex + Chart.Colspan
                );

            string Range = Sheet.get_AreaToRangeR1C1(
                Chart.BeginDataRow + 1,
                Chart.BeginDataColumn +1,
                Chart.EndDataRow + 1,
                Chart.EndDataColumn + 1
            );

            objChart.DataSource.Range = Range;
        }
    }
}
