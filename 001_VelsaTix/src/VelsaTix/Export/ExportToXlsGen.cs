/*
 * Writes export data tables into xlsgen workbooks, either one workbook per output file path or a
 * single workbook kept in a memory buffer and copied to a caller's stream when Close runs. Each
 * AddSheet call adds a same-named worksheet to every workbook, then repeats each step on all of
 * them through one shared sheet enumerator: style, value or picture, hyperlink, merge, charts and
 * column auto-fit. Styles are cached per sheet and workbook index, picture lookups per cell value
 * until ResetCache. Calls go construct, AddSheet any number of times, then Close; after Close,
 * AddSheet fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using VelsaTix.Core;
using MathUsefull = MelveZo.MathUsefull;
using VelsaTix.Export;
using VelsaTix.Layout;
using VelsaTix.Survey.UserData;
using xlsgen;

namespace VelsaTix.Export
{
    [ComVisible(false)]
    public class ExportToXlsGen : IExport
    {
        private const string ErrorFileWasClosed = "The Excel file was closed";
        /// <summary>
        /// GetSheetName cuts names to this length and fits duplicate suffixes inside it.
        /// </summary>
        private const int MaxNameLength = 30;

        private bool _mIsOpen;
        /// <summary>
        /// Maps each sheet name handed out so far to how many times its base name has been
        /// requested, used to build unique suffixes.
        /// </summary>
        private readonly Hashtable _mSheetNames = new Hashtable();

        private readonly XlsBooks _mArrXlsBook = new XlsBooks(); // Une WorkBook par fichier d’export !!!

        /// <summary>
        /// Defaults used when no user language is found; the constructors replace them with the
        /// language's symbols.
        /// </summary>
        private string _mStrDecimalSymbol = ".";
        private string _mStrThousandSeparator = ",";

        /// <summary>
        /// Maps "workbook index_CSS style name_format key" to a style created on the current sheet;
        /// cleared at every AddSheet because each style is made from one worksheet.
        /// </summary>
        private readonly Hashtable _mMyStylesCache = new Hashtable();

        /// <summary>
        /// Maps a cell value to the picture file path found for it, or to an empty string when it
        /// holds no usable picture; kept across sheets until ResetCache.
        /// </summary>
        private readonly Hashtable _mMyGetPicturePathCache = new Hashtable();

        private readonly AppSettings _mMySettings = AppSettings.GetInstance();

        private readonly bool _inMemory;
        private readonly MemoryStream _buffer;
        private readonly Stream _stream;
        private CoXlsEngine _mXlsEngine;
        private readonly IContext _context;

        /// <summary>
        /// Number format choice for one cell, from its value and calculation code; cells with equal
        /// keys share one cached style.
        /// </summary>
        private struct FormatOptions
        {
            private readonly bool _isNumber;
            private readonly bool _isPercentage;
            private readonly int _decimalCount;
            private readonly string _customFormat;

            public FormatOptions(IExportDataCell cell, string decimalSymbol)
            {
                _isNumber = MathUsefull.IsNumber(cell.Value);
                _isPercentage = (_isNumber && MathUsefull.IsPercentage(cell.Value)) || (cell.CalculationCode.HasValue && CalculationFactory.IsPercentage(cell.CalculationCode.Value));
                _decimalCount = _isNumber ? MathUsefull.GetDecimalCount(cell.Value, decimalSymbol) : 0;
                // A calculated value with more than 8 decimals, such as 0.333333333333, is shown
                // with 2 decimals instead.
                if (cell.CalculationCode.HasValue && _decimalCount > 8)
                {
                    _decimalCount = 2;
                }
                _customFormat = cell.Format;
            }

            public string GetKey()
            {
                // Without a custom format the key joins the three flags, so a two-decimal number
                // that is not a percentage gives "True_False_2"; a custom format string is its own
                // key.
                return string.IsNullOrWhiteSpace(_customFormat)
                           ? "" + _isNumber + "_" + _isPercentage + "_" + _decimalCount.ToString(CultureInfo.InvariantCulture)
                           : _customFormat;
            }

            public string GetXlsFormat()
            {
                if (!string.IsNullOrWhiteSpace(_customFormat))
                {
                    return _customFormat;
                }
                if (!_isNumber)
                {
                    return string.Empty;
                }
                // Traced examples: a plain number with 2 decimals gives "#,##0.00", a percentage
                // with 1 decimal gives "0.0%", and an integer gives "#,##0"; non-numeric cells get
                // an empty format.
                String mask = "#,##0";
                if (_isPercentage) mask = "0";
                if (_decimalCount > 0)
                {
                    mask = mask + ".";
                    for (var i = 0; i < _decimalCount; i++)
                    {
                        mask = mask + "0";
                    }
                }
                if (_isPercentage) mask = mask + "%";
                return mask;
            }
        }

        private class PathOuputs : BasicListBase<string>
        {
        }
        /// <summary>
        /// Chemin des fichiers en sortie
        /// </summary>
        public IBasicList<string> Outputs { get; private set; }

        private class XlsBooks : BasicListBase<IXlsWorkbook>
        {
        }

        private class XlsSheet : BasicListBase<IXlsWorksheet>
        {
        }

        /// <summary>
        /// In-memory mode. The workbook is written into a memory buffer, and its bytes reach the
        /// stream only when Close runs. Outputs stays empty, so Output cannot be used
        /// here.
        /// </summary>
        public ExportToXlsGen(IContext context, Stream stream)
        {
            _context = context;
            Outputs = new PathOuputs();

            if (_context != null && _context.User != null)
            {
                ILanguage l = LanguageFactory.GetLanguage(_context, _context.User.LanguageId);
                if (l != null)
                {
                    _mStrDecimalSymbol = l.DecimalSymbol;
                    _mStrThousandSeparator = l.ThousandSeparator;
                }
            }

            _mXlsEngine = new CoXlsEngine();
            Outputs.Clear();
            _mArrXlsBook.Clear();

            _buffer = new MemoryStream();

            // The in-memory workbook targets the Excel 2007 format and is the only entry in the
            // workbook list, so every loop over workbooks touches it alone.
            _mArrXlsBook.Add(_mXlsEngine.NewInMemory(_buffer, enumExcelTargetVersion.excelversion_2007));
            _mArrXlsBook[0].Theme = enumWorkbookTheme.workbooktheme_classic;

            _stream = stream;
            
            _mIsOpen = true;
            _inMemory = true;
        }

        public ExportToXlsGen(IContext context, string outputFilePath)
        {
            _context = context;
            Outputs = new PathOuputs();
            Init(new List<string>{outputFilePath});
        }

        public ExportToXlsGen(IContext context, IEnumerable<string> outputsFilePath)
        {
            _context = context;
            Outputs = new PathOuputs();
            Init(outputsFilePath);
        }
    
        /// <summary>
        /// Reads the user language's number symbols, then creates one workbook per path in the same
        /// order as Outputs, so Output returns the first workbook's path.
        /// </summary>
        private void Init(IEnumerable<string> outputsFilePath)
        {
            if (_context != null && _context.User != null)
            {
                ILanguage l = LanguageFactory.GetLanguage(_context, _context.User.LanguageId);
                if (l != null)
                {
                    _mStrDecimalSymbol = l.DecimalSymbol;
                    _mStrThousandSeparator = l.ThousandSeparator;
                }
            }
            _mXlsEngine = new CoXlsEngine();
            Outputs.Clear();
            _mArrXlsBook.Clear();
            foreach (string outputFilePath in outputsFilePath)
            {
                Outputs.Add(outputFilePath);
                _mArrXlsBook.Add(_mXlsEngine.New(outputFilePath));
            }
            _mIsOpen = true;
        }

        /// <summary>
        /// Must be called to finish the export. Calling it again does nothing. In stream mode the
        /// workbooks must be closed first so their content is fully written to the memory buffer
        /// before it is read back.
        /// </summary>
        public void Close()
        {
            if (!_mIsOpen) return;

            // Closing each workbook flushes its content, to its file or to the memory buffer.
            IEnumerator<IXlsWorkbook> enumBooks = _mArrXlsBook.GetEnumerator();
            while (enumBooks.MoveNext())
            {
                enumBooks.Current.Close();
            }

            if (_inMemory)
            {
                // The whole buffer is written to the caller's stream in one piece and the stream
                // is then closed, so the caller cannot keep writing to it after Close.
                Byte[] excelData = _buffer.ToArray();
                BinaryWriter output = new BinaryWriter(_stream);
                output.Write(excelData);
                output.Close();
                _stream.Close();
            }

            // From here on AddSheet returns false with LastException set.
            _mIsOpen = false;
        }

        public string Output
        {
            get
            {
                return Outputs[0];
            }
        }

        public Exception LastException { get; private set; }


        /// <summary>
        /// Returns false without touching the workbooks when Close has already run; otherwise
        /// returns true once every row, chart and column setting is written.
        /// </summary>
        public bool AddSheet(IExportDataTable dataTable)
        {
            if (!_mIsOpen)
            {
                LastException = new Exception(ErrorFileWasClosed);
                return false;
            }
            IBasicList<IXlsWorksheet> arrSheet = new XlsSheet();
            // The sanitized name is computed once so every workbook gets the same sheet name.
            string name = GetSheetName(dataTable.Name);
            foreach (IXlsWorkbook book in _mArrXlsBook)
            {
                arrSheet.Add(book.AddWorksheet(name));
            }
            // Cached styles were created on the previous sheets, so the cache is emptied before
            // this one is written.
            _mMyStylesCache.Clear();
            // This one enumerator is shared by every helper below, and each resets it before
            // walking the sheets.
            IEnumerator<IXlsWorksheet> enumSheets = arrSheet.GetEnumerator();
            foreach (IExportDataRow row in dataTable)
            {
                for (int column = 0; column < row.Count; column++)
                {
                    IExportDataCell cell = row[column];
                    // For each workbook in turn, the style is applied before the value is written.
                    ApplyStyle(enumSheets, cell);
                    SetData(enumSheets, cell);
                    if (cell.Colspan > 1 || cell.Rowspan > 1)
                    {
                        // Cell indexes are zero-based and xlsgen's are one-based: a cell at row 2,
                        // column 1 with Colspan 3 and Rowspan 1 gives the area from row 3, column
                        // 2 to row 3, column 4. The range string comes from the first sheet and is
                        // reused for all.
                        string range = arrSheet[0].get_AreaToRangeR1C1(cell.RowIndex + 1, cell.ColumnIndex + 1, cell.RowIndex + cell.Rowspan, cell.ColumnIndex + cell.Colspan);
                        enumSheets.Reset();
                        while (enumSheets.MoveNext())
                        {
                            IXlsRange rng = enumSheets.Current.NewRange(range);
                            rng.NewMergedCells();
                        }
                    }
                }
            }
            for (int chartCounter = 0; chartCounter < dataTable.Charts.Count; chartCounter++)
            {
                enumSheets.Reset();
                while (enumSheets.MoveNext())
                {
                    AddChart(enumSheets.Current, dataTable.Charts[chartCounter]);
                }
            }

            for (int column = 0; column < dataTable.Columns.Count; column++)
			{
                enumSheets.Reset();
			    while (enumSheets.MoveNext())
			    {
			        // The auto-fit flag is set on the whole column through a one-cell area in row
			        // 1 at the column's Index.
			        IXlsWsFormat tmp = enumSheets.Current.get_Columns(enumSheets.Current.get_AreaToRangeR1C1(1, dataTable.Columns[column].Index + 1, 1, dataTable.Columns[column].Index + 1));
			        tmp.AutoFit = Converter.ToInt(dataTable.Columns[column].AutoFit);
			    }
			
			}


            return true;
        }

        /// <summary>
        /// Clears both caches; otherwise the picture cache lasts for the whole export.
        /// </summary>
        public void ResetCache()
        {
            _mMyStylesCache.Clear();
            _mMyGetPicturePathCache.Clear();
        }

        /// <summary>
        /// Makes a sheet name unique within this export: each listed special character becomes a
        /// space, names are cut to MaxNameLength, and a repeated name gets " 2", " 3" and so on.
        /// The second "Results" becomes "Results 2", and a repeated 30-character name keeps its
        /// first 28 characters followed by " 2".
        /// </summary>
        private string GetSheetName(string sheetName)
        {
            string name = sheetName;
            for (int i = 0; i < "'\"~[]{}()&#*:?|+><.\\/".Length; i++)
            {
                name = name.Replace("'\"~[]{}()&#*:?|+><.\\/"[i].ToString(CultureInfo.InvariantCulture), " ");
            }
            if (name.Length >= MaxNameLength)
            {
                name = name.Substring(0, MaxNameLength);
            }
            if (_mSheetNames.ContainsKey(name))
            {
                int counter = Converter.ToInt(_mSheetNames[name].ToString());
                counter++;
                _mSheetNames[name] = counter;
                string counterStr = " " + counter.ToString(CultureInfo.InvariantCulture);
                if (name.Length == MaxNameLength)
                {
                    name = name.Substring(0, (MaxNameLength - counterStr.Length));
                }
                name += counterStr;
            }
            // The suffixed name is recorded too, so a later request for that exact name also gets
            // a suffix, for example "Results 2 2".
            if (!_mSheetNames.ContainsKey(name))
            {
                _mSheetNames.Add(name, 1);
            }
            return name;
        }

        /// <summary>
        /// Numeric cells not forced to text are written as floats; if writing a float throws, the
        /// cell is written as a label instead. A non-empty hyperlink target then adds a link on
        /// every sheet, anchored at the target's row and cell made one-based.
        /// </summary>
        private void SetData(IEnumerator<IXlsWorksheet> sheets, IExportDataCell cell)
        {
            sheets.Reset();
            if (MathUsefull.IsNumber(cell.Value) && !cell.ForceValueAsText)
            {
                try
                {
                    while (sheets.MoveNext())
                    {
                        sheets.Current.set_Float(cell.RowIndex + 1, cell.ColumnIndex + 1, GetXlsNumber(cell));
                    }
                }
                catch
                {
                    SetLabel(sheets, cell);
                }
            }
            else
            {
                SetLabel(sheets, cell);
            }
            if (cell.Hyperlink.Target == string.Empty)
                return;

            sheets.Reset();
            while (sheets.MoveNext())
            {
                IXlsHyperlink hyperlink = sheets.Current.NewHyperlink();
                hyperlink.RenderAsHyperlink = 1;
                hyperlink.CellAnchor(cell.Hyperlink.Target, cell.Hyperlink.TargetRowIndex + 1, cell.Hyperlink.TargetCellIndex + 1);
                // A failure to set the caption is ignored so the label and link are still written.
                try { hyperlink.Caption = cell.Value.ToString(); }
                catch (Exception) { }
                hyperlink.Label = cell.Value.ToString();
                sheets.Current.set_Hyperlink(cell.RowIndex + 1, cell.ColumnIndex + 1, hyperlink);
            }
        }

        /// <summary>
        /// When the value holds an image tag resolving to a usable file, the picture is placed with
        /// its top-left at the cell and no text is written; otherwise the text is written, with
        /// paragraph breaks turned into "&lt;br&gt;".
        /// </summary>
        private void SetLabel(IEnumerator<IXlsWorksheet> sheets, IExportDataCell cell)
        {
            sheets.Reset();
            string path = GetPicturePath(cell.Value);
            if (path == string.Empty)
            {
                while (sheets.MoveNext())
                {
                    string retVal = cell.Value.ToString();
                    if (retVal.Contains("</p><p>"))
                    {
                        retVal = retVal.Replace("</p><p>", "<br>");
                    }
                    sheets.Current[cell.RowIndex + 1, cell.ColumnIndex + 1] = retVal;
                    // Text holding markup is also set as the cell's HtmlLabel.
                    if (ContainsHtml(retVal))
                    {
                        sheets.Current.get_Cell(cell.RowIndex + 1, cell.ColumnIndex + 1).HtmlLabel = retVal;
                    }
                }
            }
            else
            {
                while (sheets.MoveNext())
                {
                    IXlsPicture picture = sheets.Current.Pictures.Add(path);
                    picture.LeftColumn = cell.ColumnIndex + 1;
                    picture.TopCell = cell.RowIndex + 1;
                }
            }
        }

        /// <summary>
        /// Treats text as HTML only if removing every "&lt;...&gt;" sequence changes it and leaves
        /// more than whitespace: "&lt;b&gt;12&lt;/b&gt;" gives true, while "&lt;br&gt;" alone and
        /// "12" give false.
        /// </summary>
        private static bool ContainsHtml(string text)
        {
            Regex cleaned = new Regex("<.+?>");
            string purcentage = cleaned.Replace(text, string.Empty);
            if (purcentage.Trim() == string.Empty)
            {
                return false;
            }
            return (purcentage != text);
        }

        /// <summary>
        /// A double is used as it is; any other value is cleaned and parsed with the invariant
        /// culture. Percentages, by value or by calculation code, are divided by 100, so 45 becomes
        /// 0.45 and shows as 45% under the "0%" mask.
        /// </summary>
        private double GetXlsNumber(IExportDataCell cell)
        {
            string value = cell.Value.ToString();
            string value_cleaned = Converter.CleanStringForNumberFormatting(value);
            double retVal = cell.Value is double? (double)cell.Value: Convert.ToDouble(value_cleaned, CultureInfo.InvariantCulture);
            if (MathUsefull.IsPercentage(value) || (cell.CalculationCode.HasValue && CalculationFactory.IsPercentage(cell.CalculationCode.Value)))
            {
                retVal /= 100;
            }
            return retVal;
        }

        /// <summary>
        /// Finds the src of the first img tag in the lowercased value and maps it to a file under
        /// the PathSyvonixVista folder. Every outcome, empty ones included, is cached by value,
        /// except when parsing yields no root element.
        /// </summary>
        private string GetPicturePath(object value)
        {
            if (_mMyGetPicturePathCache.ContainsKey(value))
            {
                return _mMyGetPicturePathCache[value].ToString();
            }
            string picture = value.ToString().ToLower();
            if (picture == string.Empty)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            int start = picture.IndexOf("<img", StringComparison.Ordinal);
            if (start == -1)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            int end = picture.IndexOf(">", start, StringComparison.Ordinal);
            if (end == -1)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            picture = picture.Substring(start, end - start + 1).Trim();
            // A tag such as "<img src='a.png'>" becomes "<img src='a.png'/>" so it parses as XML.
            if (picture.IndexOf("/>", StringComparison.Ordinal) == -1)
            {
                picture = picture.Replace(">", "/>");
            }
            XmlDocument mydoc = new XmlDocument();
            // With no resolver set, parsing loads no external resource.
            mydoc.XmlResolver = null;
            try
            {
                mydoc.LoadXml(picture);
            }
            catch
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            if (mydoc.DocumentElement != null && mydoc.DocumentElement.Attributes["src"] == null)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            if (mydoc.DocumentElement == null) { return string.Empty; }
            picture = mydoc.DocumentElement.Attributes["src"].Value;
            // ../../../img/  ==> img
            picture = picture.Replace("../", string.Empty);
            // /SyvonixVistaRoot/img ==> img
            picture = picture.Replace(_mMySettings[AppSettings.eKey.UrlSyvonixVistaRoot].ToLower(), string.Empty);
            // /img ==> \img
            picture = picture.Replace("/", @"\");
            // \img ==> abc:\SyvonixVista\CSP\test105\img
            picture = _mMySettings[AppSettings.eKey.PathSyvonixVista] + picture;
            // The source is mapped from the web root to the folder set in PathSyvonixVista, and it
            // must exist on disk.
            if (!File.Exists(picture))
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            FileInfo picInfo = new FileInfo(picture);
            string picExtension = picInfo.Extension.Replace(".", string.Empty);
            // The extension is looked up as a substring of this list, ordinal and in lower case,
            // since the whole value was lowercased earlier.
            if ("jpg,jpeg,png,wmf,emf,dib".IndexOf(picExtension, StringComparison.Ordinal) == -1)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            _mMyGetPicturePathCache.Add(value, picture);
            return picture;
        }

        /// <summary>
        /// The workbook index is part of the cache key, so a style made on one workbook's sheet is
        /// never reused on another; "1_header_True_False_2" is the second workbook's style.
        /// </summary>
        private void ApplyStyle(IEnumerator<IXlsWorksheet> sheets, IExportDataCell cell)
        {
            sheets.Reset();
            int counter = 0;
            while (sheets.MoveNext())
            {
                FormatOptions format = new FormatOptions(cell, _mStrDecimalSymbol);
                string key = counter + "_" + cell.CSSStyles.Name + "_" + format.GetKey();
                IXlsStyle mainStyle;
                if (_mMyStylesCache.ContainsKey(key))
                {
                    mainStyle = (IXlsStyle)_mMyStylesCache[key];
                }
                else
                {
                    mainStyle = GetNewMainStyle(sheets.Current, cell, format);
                    _mMyStylesCache.Add(key, mainStyle);
                }
                mainStyle.Apply();
                counter++;
            }
        }

        /// <summary>
        /// Every style gets the number format; when the cell has no CSS style name, that format is
        /// all it gets.
        /// </summary>
        private IXlsStyle GetNewMainStyle(IXlsWorksheet sheet, IExportDataCell cell, FormatOptions format)
        {
            IXlsStyle mainStyle = sheet.NewStyle();
            mainStyle.Format = format.GetXlsFormat();
            if (cell.CSSStyles.Name == string.Empty) return mainStyle;

            if (cell.CSSStyles.Font.FontName != String.Empty)
            {
                mainStyle.Font.Name = cell.CSSStyles.Font.FontName;
            }
            mainStyle.Font.Bold = Converter.ToInt(cell.CSSStyles.Font.IsBold);
            mainStyle.Font.Italic = Converter.ToInt(cell.CSSStyles.Font.IsItalic);
            // Pixel sizes are converted to points and rounded, and anything below 10 points is
            // raised to 10.
            int fontSize = (int)Math.Round(Converter.PixelToPoint(cell.CSSStyles.Font.Size));
            if (fontSize < 10) fontSize = 10;
            mainStyle.Font.Size = fontSize;
            mainStyle.Font.Underlined = (enumUnderline)(cell.CSSStyles.Font.IsUnderline ? 1 : 0);
            // The foreground defaults to black when no color is given; the background is set only
            // when a color is given.
            mainStyle.Font.Color = Converter.HexToInt(cell.CSSStyles.Font.HexaForeColor != string.Empty ? cell.CSSStyles.Font.HexaForeColor : "#000000");
            if (cell.CSSStyles.Font.HexaBackColor != string.Empty)
            {
                mainStyle.Pattern.BackgroundColor = Converter.HexToInt(cell.CSSStyles.Font.HexaBackColor);
            }

            // Alignment values outside the listed cases fall back to the normal alignment.
            switch ((CSSFont.eVerticalAlign)cell.CSSStyles.Font.VerticalAlign)
            {
                case CSSFont.eVerticalAlign.Bottom:
                    mainStyle.Alignment.Vertical = enumVerticalAlignment.valign_bottom;
                    break;
                case CSSFont.eVerticalAlign.Top:
                    mainStyle.Alignment.Vertical = enumVerticalAlignment.valign_top;
                    break;
                default:
                    mainStyle.Alignment.Vertical = enumVerticalAlignment.valign_normal;
                    break;
            }
            switch ((CSSFont.eHorizontalAlign)cell.CSSStyles.Font.Align)
            {
                case CSSFont.eHorizontalAlign.Left:
                    mainStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_left;
                    break;
                case CSSFont.eHorizontalAlign.Center:
                    mainStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_center;
                    break;
                case CSSFont.eHorizontalAlign.Right:
                    mainStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_right;
                    break;
                default:
                    mainStyle.Alignment.Horizontal = enumHorizontalAlignment.halign_normal;
                    break;
            }
            SetBorderStyle(mainStyle.Borders.Bottom, cell.CSSStyles.Borders.Bottom);
            SetBorderStyle(mainStyle.Borders.Right, cell.CSSStyles.Borders.Right);
            SetBorderStyle(mainStyle.Borders.Left, cell.CSSStyles.Borders.Left);
            SetBorderStyle(mainStyle.Borders.Top, cell.CSSStyles.Borders.Top);
            return mainStyle;
        }

        /// <summary>
        /// Maps a CSS border to an Excel one: "solid" is thin up to size 2, medium up to 4 and
        /// thick above; "dotted" is dotted up to 2, thin dash-dotted below 4 and medium dashed from
        /// 4; "none" removes the border and any other type is thin. The color defaults to black.
        /// </summary>
        private void SetBorderStyle(IXlsBorder xlsBorder, ICSSBorder cellBorder)
        {
            switch (cellBorder.Type)
            {
                case "none":
                    xlsBorder.Style = enumBorderStyle.border_none;
                    break;
                case "solid":
                    if (cellBorder.Size <= 2)
                    {
                        xlsBorder.Style = enumBorderStyle.border_thin;
                    }
                    else
                    {
                        xlsBorder.Style = cellBorder.Size <= 4 ? enumBorderStyle.border_medium : enumBorderStyle.border_thick;
                    }
                    break;
                case "dotted":
                    if (cellBorder.Size <= 2)
                    {
                        xlsBorder.Style = enumBorderStyle.border_dotted;
                    }
                    else
                    {
                        xlsBorder.Style = cellBorder.Size < 4 ? enumBorderStyle.border_thindashdotted : enumBorderStyle.border_mediumdashed;
                    }
                    break;
                default:
                    xlsBorder.Style = enumBorderStyle.border_thin;
                    break;
            }
            xlsBorder.Color = Converter.HexToInt(cellBorder.HexaColor == string.Empty ? "#000000" : cellBorder.HexaColor);
        }

        /// <summary>
        /// Places a 2D bar chart over the chart's cell area and points it at the data block. The
        /// area ends at RowIndex + Rowspan, so a chart at row 10 with Rowspan 15 covers one-based
        /// rows 11 to 25, while the data's begin and end indexes are both inclusive and each gets +
        /// 1.
        /// </summary>
        private void AddChart(IXlsWorksheet sheet, IExportChart chart)
        {
            IXlsChart mychart = sheet.NewChart(enumChartType.charttype_bar2D,
                                  chart.RowIndex + 1,
                                  chart.ColumnIndex + 1,
                                  chart.RowIndex + chart.Rowspan,
                                  chart.ColumnIndex + chart.Colspan);
            string dataSource = sheet.get_AreaToRangeR1C1(chart.BeginDataRow + 1,
                                                          chart.BeginDataColumn + 1,
                                                          chart.EndDataRow + 1,
                                                          chart.EndDataColumn + 1);
            mychart.DataSource.Range = dataSource;
        }
    }
}
