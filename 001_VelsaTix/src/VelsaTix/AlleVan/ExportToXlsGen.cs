/*
 * Writes tables to Excel workbooks through the xlsgen COM engine. In file mode there is one
 * workbook per output path, and every write is repeated on each workbook. In stream mode a single
 * workbook lives in HGlobal-backed ILockBytes memory, and Close copies its bytes to the stream.
 * Callers add tables with AddSheet, which writes styles, values, pictures, hyperlinks, merges,
 * charts and column autofit to each workbook. Close must come last: once it has run, AddSheet
 * fails and sets LastException. Numbers are parsed with the decimal and thousands symbols of the
 * current translation's language, and styles and picture paths are cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using System.Xml;
using MelveZo;
using AlleVan;
using EvroZo;
using VelsaTix.MelveZo;
using EvnoTec;
using xlsgen;
using Translation=MelveZo.Translation;

namespace VelsaTix.AlleVan
{
    [ComVisible(false), System.CLSCompliant(false)]
    public class ExportToXlsGen : IExport
    {
        #region Local constant & vars & struct

        private const string ErrorFileWasClosed = "The Excel file was closed";
        /// <summary>
        /// GetSheetName cuts names to this length and shortens them again when it appends a
        /// duplicate counter.
        /// </summary>
        private const int MaxNameLength = 30;
        /// <summary>
        /// The constructors set this to true and Close sets it to false. It makes Close run once
        /// and makes AddSheet fail after closing.
        /// </summary>
        private bool _mIsOpen;
        /// <summary>
        /// Maps each issued sheet name to how many times that name was requested, so that repeats
        /// get a numeric suffix.
        /// </summary>
        private readonly Hashtable _mSheetNames = new Hashtable();
        /// <summary>
        /// Holds one workbook per output path in Outputs order, or a single in-memory workbook.
        /// </summary>
        private readonly XlsBooks _mArrXlsBook = new XlsBooks();
        /// <summary>
        /// Stays "." and "," unless a language is found for the current translation.
        /// </summary>
        private string _mStrDecimalSymbol = ".";
        private string _mStrThousandSeparator = ",";
        /// <summary>
        /// Set to true only by the stream constructor. Close uses it to decide whether to copy the
        /// memory store to _stream.
        /// </summary>
        private readonly bool _inMemory;
        private readonly ILockBytes _lockbytes;
        private readonly System.IO.Stream _stream;

        /// <summary>
        /// With a zero handle it allocates new global memory. Passing true for fDeleteOnRelease
        /// frees that memory when the ILockBytes is released.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CreateILockBytesOnHGlobal(System.IntPtr hGlobal, bool fDeleteOnRelease, out ILockBytes ppLockbytes);

        /// <summary>
        /// COM interop declaration of ILockBytes. The method order has to match the COM vtable
        /// order, because calls go by slot position.
        /// </summary>
        [Guid("0000000a-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            int ReadAt([In] UInt64 olOffset, [In] System.IntPtr pv, [In] uint cb, out uint pcbRead);
            int WriteAt([In] UInt64 ulOffset, [In] System.IntPtr pv, [In] uint cb, out uint pcbWritten);
            int Flush();
            int SetSize([In] UInt64 cb);
            int LockRegion([In] UInt64 libOffset, [In] UInt64 cb, [In] int dwLockType);
            int UnlockRegion([In] UInt64 libOffset, [In] UInt64 cb, [In] int dwLockType);
            int Stat([MarshalAs(UnmanagedType.Struct)] out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, [In] int grfStatFlag);
        }


        private class XlsBooks : BasicListBase<IXlsWorkbook>
        {
        }

        private class XlsSheet : BasicListBase<IXlsWorksheet>
        {
        }

        private class PathOuputs : BasicListBase<string>
        {
        } 

        /// <summary>
        /// Describes how a cell value should be number-formatted. GetKey separates style cache
        /// entries, and GetXlsFormat gives the style's format string.
        /// </summary>
        private struct FormatOptions
        {
            private readonly bool _mIsNumber;
            private readonly bool _mIsPercentage;
            private readonly int _mNDecimalCount;

            public FormatOptions(object value, string decimalSymbol)
            {
                _mIsNumber = MathUsefull.IsNumber(value);
                _mIsPercentage = false;
                _mNDecimalCount = 0;
                // Non-numbers keep zero decimals and no percentage, so they all share the key
                // "False_False_0".
                if (!_mIsNumber) return;
                _mNDecimalCount = MathUsefull.GetDecimalCount(value, decimalSymbol);
                _mIsPercentage = MathUsefull.IsPercentage(value);
            }

            /// <summary>
            /// For example, a percentage value with two decimals gives "True_True_2".
            /// </summary>
            public string GetKey()
            {
                return _mIsNumber.ToString() + "_" + _mIsPercentage.ToString() + "_" +
                       _mNDecimalCount.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// For example, a plain number with 2 decimals gives "#,##0.00", a percentage with 1
            /// decimal gives "0.0%", and a non-number gives an empty format.
            /// </summary>
            public string GetXlsFormat()
            {
                if (!_mIsNumber)
                    return string.Empty;
                string strNumberFormat = "#,##0";
                if (_mIsPercentage)
                    strNumberFormat = "0";
                if (_mNDecimalCount > 0)
                {
                    strNumberFormat += ".";
                    for (int i = 0; i < _mNDecimalCount; i++)
                        strNumberFormat += "0";
                }
                if (_mIsPercentage)
                    strNumberFormat += "%";
                return strNumberFormat;
            }
        }

        #endregion

        /// <summary>
        /// Stream mode builds one in-memory Excel 2007 workbook. Outputs stays empty here, and the
        /// bytes reach the stream only when Close runs.
        /// </summary>
        public ExportToXlsGen(System.IO.Stream stream)
        {
            Outputs = new PathOuputs();
            Translation trans = AppContext.GetTranslation();
            if (trans != null)
            {
                ILanguage language = LanguageFactory.GetLanguage(trans.LanguageId);
                if (language != null)
                {
                    _mStrDecimalSymbol = language.DecimalSymbol;
                    _mStrThousandSeparator = language.ThousandSeparator;
                }
            }
            const string CLSID = "089D25AC-7618-4FEF-9BB1-6FDDF1FD3B3A";
            // Creates the COM engine registered under the CLSID above through late binding and
            // casts it to the xlsgen engine interface.
            _mXlsEngine =
                (CoXlsEngine) (Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(CLSID))));
            Outputs.Clear();
            _mArrXlsBook.Clear();
            _lockbytes = null;
            CreateILockBytesOnHGlobal(System.IntPtr.Zero, true, out _lockbytes);
            // The workbook is stored in _lockbytes instead of a file, and Close later reads it
            // back from there.
            _mArrXlsBook.Add(_mXlsEngine.NewInMemory(_lockbytes, enumExcelTargetVersion.excelversion_2007));
            _mArrXlsBook[0].Theme = enumWorkbookTheme.workbooktheme_classic;
            _stream = stream;
            _mIsOpen = true;
            _inMemory = true;
        }

        public ExportToXlsGen(string outputFilePath)
        {
            Outputs = new PathOuputs();
            Init(new[] {outputFilePath});
        }

        public ExportToXlsGen(IEnumerable<string> outputsFilePath)
        {
            Outputs = new PathOuputs();
            Init(outputsFilePath);
        }

        /// <summary>
        /// Loads the language's number symbols, creates the engine, and adds one workbook per path.
        /// Outputs and _mArrXlsBook therefore line up by index.
        /// </summary>
        private void Init(IEnumerable<string> outputsFilePath)
        {
            Translation trans = AppContext.GetTranslation();
            if (trans != null)
            {
                ILanguage language = LanguageFactory.GetLanguage(trans.LanguageId);
                if (language != null)
                {
                    _mStrDecimalSymbol = language.DecimalSymbol;
                    _mStrThousandSeparator = language.ThousandSeparator;
                }
            }
            const string CLSID = "089D25AC-7618-4FEF-9BB1-6FDDF1FD3B3A";
            _mXlsEngine =
                (CoXlsEngine) (Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(CLSID))));
            Outputs.Clear();
            _mArrXlsBook.Clear();
            foreach (string outputFilePath in outputsFilePath)
            {
                Outputs.Add(outputFilePath);
                _mArrXlsBook.Add(_mXlsEngine.New(outputFilePath));
            }                
            _mIsOpen = true;
        }

        

        private CoXlsEngine _mXlsEngine;
        /// <summary>
        /// Closes every workbook first, so that in stream mode the memory store is read only after
        /// the workbook is done with it. Calls after the first one return at once.
        /// </summary>
        public void Close()
        {
            if (!_mIsOpen) return;
            IEnumerator<IXlsWorkbook> books = _mArrXlsBook.GetEnumerator();
            while(books.MoveNext())
                books.Current.Close();

            if (_inMemory)
            {
                System.Runtime.InteropServices.ComTypes.STATSTG statstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
                // Stat fills cbSize, which sizes the array the whole workbook is copied into.
                _lockbytes.Stat(out statstg, 0);
                ulong position = 0;
                IntPtr buf = Marshal.AllocHGlobal(8192);
                uint numread;
                var target = new byte[statstg.cbSize];
                // Reads in 8 KB chunks until ReadAt returns a non-zero HRESULT or reads 0 bytes. A
                // 20000-byte store is read as 8192, 8192 and 3616 bytes, then 0.
                while ((_lockbytes.ReadAt(position, buf, 8192, out numread) == 0) && (numread > 0))
                {
                    // position is both the offset into the memory store and the write offset into
                    // target, so the chunks land in order.
                    Marshal.Copy(buf, target, (int) position, (int) numread);
                    position += numread;
                }

                 // Closing the BinaryWriter also closes the underlying stream, so the caller
                 // receives a finished and closed stream.
                 var writer = new BinaryWriter(_stream);
                 writer.Write(target);
                 writer.Close();
                 _stream.Close();
                 Marshal.FreeHGlobal(buf);
                 Marshal.ReleaseComObject(_mXlsEngine);
            }

            _mIsOpen = false;
        }

        /// <summary>
        /// Returns the first path. In stream mode Outputs is empty.
        /// </summary>
        public string Output { get { return Outputs[0]; } }
        public IBasicList<string> Outputs
        {
            get;
            private set;
        }

        public Exception LastException { get; private set; }

        /// <summary>
        /// Returns false and sets LastException once closed. Otherwise it adds a sheet with the
        /// same name to each workbook. It writes every cell (style, value, merge), then the charts,
        /// then the column autofit settings.
        /// </summary>
        public bool AddSheet(IExportDataTable dataTable)
        {
            if (!_mIsOpen)
            {
                LastException = new Exception(ErrorFileWasClosed);
                return false;
            }
            // Holds one worksheet per workbook, in workbook order. The helpers below share the
            // single enumerator over this list, and each resets it before use.
            IBasicList<IXlsWorksheet> masterSheets = new XlsSheet();
            string sheetName = GetSheetName(dataTable.Name);
            foreach (IXlsWorkbook book in _mArrXlsBook)
                masterSheets.Add(book.AddWorksheet(sheetName));
            // Cached styles come from a worksheet's NewStyle and are keyed by sheet index, so a
            // new sheet needs fresh ones.
            _mMyStylesCache.Clear();

            IEnumerator<IXlsWorksheet> sheets = masterSheets.GetEnumerator();
            for (int indexRow = 0; indexRow < dataTable.Count; indexRow++)
            {
                IExportDataRow dataRow = dataTable[indexRow];
                for (int indexCell = 0; indexCell < dataRow.Count; indexCell++)
                {
                    IExportDataCell dataCell = dataRow[indexCell];
                    ApplyStyle(sheets, dataCell);
                    SetData(sheets, dataCell);
                    if(dataCell.Colspan > 1 || dataCell.Rowspan > 1)
                    {
                        // Row and column indexes are 0-based and become 1-based here, with an
                        // inclusive end. RowIndex 2, ColumnIndex 0, Rowspan 2 and Colspan 3 merge
                        // rows 3–4 and columns 1–3. The range text is built once from the first
                        // sheet and reused on each sheet.
                        string range = masterSheets[0].get_AreaToRangeR1C1(dataCell.RowIndex + 1,
                                                                       dataCell.ColumnIndex + 1,
                                                                       dataCell.RowIndex + dataCell.Rowspan,
                                                                       dataCell.ColumnIndex + dataCell.Colspan);
                        // SetData has left the enumerator at its end, so it has to be rewound
                        // before merging.
                        sheets.Reset();
                        while(sheets.MoveNext())
                        {
                            IXlsRange r = sheets.Current.NewRange(range);
                            r.NewMergedCells();
                        }
                    }
                }
            }
            for (int indexChart = 0; indexChart < dataTable.Charts.Count; indexChart++)
                {
                    sheets.Reset();
                    while (sheets.MoveNext())
                    {
                        AddChart(sheets.Current, dataTable.Charts[indexChart]);
                    }
                }
            // The R1C1 range covers row 1 of the column only and selects that whole column. The
            // boolean AutoFit is converted to the int the library expects.
            for(int indexColumn = 0; indexColumn < dataTable.Columns.Count; indexColumn++)
            {
                sheets.Reset();
                while(sheets.MoveNext())
                {
                    string range = sheets.Current.get_AreaToRangeR1C1(1,
                                                                    dataTable.Columns[indexColumn].Index + 1,
                                                                    1,
                                                                    dataTable.Columns[indexColumn].Index + 1);
                    sheets.Current.get_Columns(range).AutoFit = Converter.ToInt(dataTable.Columns[indexColumn].AutoFit);
                }
            }
            return true;
        }

        /// <summary>
        /// Keyed by sheet index, CSS style name and FormatOptions key, so each combination gets one
        /// style object per sheet, which is then reused.
        /// </summary>
        private readonly Hashtable _mMyStylesCache = new Hashtable();
        private readonly AppSettings _mMySettings = AppSettings.GetInstance();


        /// <summary>
        /// The picture-path cache is otherwise never cleared and lasts across sheets, unlike the
        /// style cache.
        /// </summary>
        public void ResetCache()
        {
            _mMyStylesCache.Clear();
            _mMyGetPicturePathCache.Clear();
        }

        /// <summary>
        /// Every character in the list below becomes a space, and the name is cut to 30 characters.
        /// A repeated name gets " n" appended. "Sales/Q1" gives "Sales Q1", and a second request
        /// gives "Sales Q1 2". For a 30-character name, the second request cuts it to 28 characters
        /// and then adds " 2".
        /// </summary>
        private string GetSheetName(string sheetName)
        {
            string workSheetName = sheetName;
            for (int i = 0; i < @"'""~[]{}()&#*:?|+><.\/".Length; i++)
            {
                workSheetName = workSheetName.Replace(@"'""~[]{}()&#*:?|+><.\/"[i].ToString(CultureInfo.InvariantCulture), @" ");
            }

            if (workSheetName.Length >= MaxNameLength)
                workSheetName = workSheetName.Substring(0, MaxNameLength);
            if (_mSheetNames.ContainsKey(workSheetName))
            {
                int i = Converter.ToInt(_mSheetNames[workSheetName].ToString());
                i++;
                _mSheetNames[workSheetName] = i;
                string buildRight = " " + i.ToString(CultureInfo.InvariantCulture);
                if (workSheetName.Length == MaxNameLength)
                    workSheetName = workSheetName.Substring(0, MaxNameLength - buildRight.Length);
                workSheetName += buildRight;
            }
            // Suffixed names are registered too, so a later table whose name equals such a name
            // gets its own suffix.
            if (!_mSheetNames.ContainsKey(workSheetName))
                _mSheetNames.Add(workSheetName, 1);
            return workSheetName;
        }

        /// <summary>
        /// Numbers not forced to text are written as floats to each sheet. If any float write
        /// throws, the cell is rewritten as text on every sheet. A hyperlink with a non-empty
        /// target is then added to each sheet at the same cell.
        /// </summary>
        private void SetData(IEnumerator<IXlsWorksheet> sheets, IExportDataCell cell)
        {
            sheets.Reset();
            if (MathUsefull.IsNumber(cell.Value) && !cell.ForceValueAsText)
            {
                try
                {
                    while(sheets.MoveNext())
                        sheets.Current.set_Float(cell.RowIndex + 1, cell.ColumnIndex + 1, GetXlsNumber(cell.Value));
                }
                catch(Exception)
                {
                    SetLabel(sheets, cell);
                }
            } 
            else
                SetLabel(sheets, cell);

            if(cell.Hyperlink.Target == string.Empty)
                return;
            sheets.Reset();
            while(sheets.MoveNext())
            {
                IXlsHyperlink link = sheets.Current.NewHyperlink();
                link.RenderAsHyperlink = 1;
                // The target row and cell indexes are 0-based like the cell's, hence the +1 on
                // both.
                link.CellAnchor(cell.Hyperlink.Target, cell.Hyperlink.TargetRowIndex + 1, cell.Hyperlink.TargetCellIndex + 1);
                try
                {
                    // A failure to set the caption is ignored, and the label below is still set.
                    link.Caption = cell.Value.ToString();
                }
                catch(Exception) { }
                link.Label = cell.Value.ToString();
                sheets.Current.set_Hyperlink(cell.RowIndex + 1, cell.ColumnIndex + 1, link);
            }
        }

        /// <summary>
        /// If the value holds an acceptable img tag, a picture is anchored at the cell's top-left
        /// on each sheet. Otherwise the text is written, and it is also set as the HTML label when
        /// it contains markup.
        /// </summary>
        private void SetLabel(IEnumerator<IXlsWorksheet> sheets, IExportDataCell cell)
        {
            sheets.Reset();
            string picturePath = GetPicturePath(cell.Value);
            if(picturePath == string.Empty)
            {
                while(sheets.MoveNext())
                {
                    sheets.Current[cell.RowIndex + 1, cell.ColumnIndex + 1] = cell.Value.ToString();
                    if(ContainsHtml(cell.Value.ToString()))
                        sheets.Current.get_Cell(cell.RowIndex + 1, cell.ColumnIndex + 1).HtmlLabel = cell.Value.ToString();
                }
                return;
            }
            while(sheets.MoveNext())
            {
                IXlsPicture picture = sheets.Current.Pictures.Add(picturePath);
                picture.LeftColumn = cell.ColumnIndex + 1;
                picture.TopCell = cell.RowIndex + 1;
            }
        }

        /// <summary>
        /// Strips every non-greedy &lt;...&gt; match. The result is true only if something was
        /// removed and some non-blank text is left. "&lt;b&gt;Total&lt;/b&gt;" gives true,
        /// "&lt;br&gt;" gives false because nothing remains, and "plain" gives false because
        /// nothing was removed.
        /// </summary>
        private static bool ContainsHtml(string text)
        {
            Regex exp = new Regex(@"<.+?>");
            string textTest = exp.Replace(text, string.Empty);
            if (textTest.Trim() == string.Empty) return false;
            return textTest != text;
        }

        /// <summary>
        /// Turns language-formatted text into a double. With thousands "." and decimal ",", the
        /// text "1.234,5" becomes "1234,5", then "1234.5", then 1234.5.
        /// </summary>
        private double GetXlsNumber(object value)
        {
            string text = value.ToString();
            // The thousands separator is stripped whenever it differs from the decimal symbol.
            if (!string.IsNullOrEmpty(_mStrThousandSeparator) && _mStrThousandSeparator != _mStrDecimalSymbol)
                text = text.Replace(_mStrThousandSeparator, string.Empty);
            if (_mStrDecimalSymbol != ".")
                text = text.Replace(_mStrDecimalSymbol, ".");
            double number = Converter.ToDouble(text);
            // Percentages are divided by 100, so a value parsed as 12.5 is stored as 0.125, which
            // the "%" format from FormatOptions shows as 12.5%.
            if (MathUsefull.IsPercentage(text))
                number /= 100.0;
            return number;
        }

        /// <summary>
        /// Keyed by the cell value object, with Hashtable equality, so equal strings share one
        /// entry. Rejections are cached as empty strings.
        /// </summary>
        private readonly Hashtable _mMyGetPicturePathCache = new Hashtable();

        /// <summary>
        /// Lowercases the text and takes the first &lt;img ...&gt; tag. It parses the tag as XML
        /// and reads src. It then drops "../" and the configured URL root, turns "/" into "\", and
        /// prefixes the base folder. The result is accepted only if it stays inside that folder,
        /// exists and has a listed extension. For example, &lt;IMG src="../images/logo.png"&gt;
        /// gives base + "images\logo.png".
        /// </summary>
        private string GetPicturePath(object value)
        {
            if (_mMyGetPicturePathCache.ContainsKey(value))
                return _mMyGetPicturePathCache[value].ToString();

            string text = value.ToString().ToLower();
            if (text == string.Empty)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            int idx = text.IndexOf("<img", StringComparison.Ordinal);
            if (idx == -1)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            int idxEnd = text.IndexOf(">", idx, StringComparison.Ordinal);
            if (idxEnd == -1)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            string xmlText = text.Substring(idx, idxEnd - idx + 1).Trim();
            // The substring ends at the first ">", so this changes only that final character. It
            // makes an HTML-style open tag a self-closed XML element that LoadXml can parse.
            if (xmlText.IndexOf("/>", StringComparison.Ordinal) == -1)
                xmlText = xmlText.Replace(">", "/>");

            XmlDocument doc = new XmlDocument();
            try
            {
                // Unquoted attributes or other HTML-only syntax make LoadXml throw, and the value
                // is then treated as having no picture.
                doc.LoadXml(xmlText);
            }
            catch
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }

            if (doc.DocumentElement != null && doc.DocumentElement.Attributes["src"] == null)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            if (doc.DocumentElement == null)
                return string.Empty;
            string strFilePath = doc.DocumentElement.Attributes["src"].Value;
            strFilePath = strFilePath.Replace(@"../", string.Empty);
            strFilePath = strFilePath.Replace(_mMySettings[AppSettings.eKey.UrlSyvonixVistaRoot].ToLower(), string.Empty);
            strFilePath = strFilePath.Replace(@"/", @"\");
            string strBaseFolder = _mMySettings[AppSettings.eKey.PathSyvonixVista];
            string strRelativePath = strFilePath;
            strFilePath = strBaseFolder + strFilePath;
            if (!IsInsideFolder(strFilePath, strRelativePath, strBaseFolder) || !File.Exists(strFilePath))
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            FileInfo file = new FileInfo(strFilePath);
            string strExtension = file.Extension.Replace(@".", string.Empty);
            // The extension must occur as text inside this comma-separated list. "png" passes and
            // "gif" fails.
            if (("jpg,jpeg,png,wmf,emf,dib").IndexOf(strExtension, StringComparison.Ordinal) == -1)
            {
                _mMyGetPicturePathCache.Add(value, string.Empty);
                return string.Empty;
            }
            _mMyGetPicturePathCache.Add(value, strFilePath);
            return strFilePath;
        }

        /// <summary>
        /// Rejects any path segment made only of two or more dots, such as "..". It then requires
        /// the full file path to start with the full base folder path, ignoring case. An empty base
        /// folder means the current directory, and any exception from GetFullPath gives false.
        /// </summary>
        private static bool IsInsideFolder(string filePath, string relativePath, string baseFolder)
        {
            foreach (string part in relativePath.Split('\\'))
            {
                string segment = part.Trim();
                if (segment.Length > 1 && segment.Trim('.').Length == 0)
                    return false;
            }
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                string full = Path.GetFullPath(filePath);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs through the sheets with a running index, so each workbook's sheet gets its own
        /// style object. With sheet index 0, CSS name "header" and a text value, the key is
        /// "0_header_False_False_0".
        /// </summary>
        private void ApplyStyle(IEnumerator<IXlsWorksheet> sheets, IExportDataCell cell)
        {
            sheets.Reset();
            int sheetIndex = 0;
            while(sheets.MoveNext())
            {
                FormatOptions format = new FormatOptions(cell.Value, _mStrDecimalSymbol);
                string currentKey = sheetIndex + "_" + cell.CSSStyles.Name + "_" + format.GetKey();
                IXlsStyle th;
                if(_mMyStylesCache.ContainsKey(currentKey))
                    th = (IXlsStyle)_mMyStylesCache[currentKey];
                else
                {
                    th = GetNewMainStyle(sheets.Current, cell, format);
                    _mMyStylesCache.Add(currentKey, th);
                }
                // The style is applied before SetData writes the value, and AddSheet keeps that
                // order.
                th.Apply();
                sheetIndex++;
            }
        }

        /// <summary>
        /// The number format is always set. A cell with no CSS style name gets only that format.
        /// Otherwise it gets the font, colours, alignment and four borders from its CSS styles.
        /// </summary>
        private IXlsStyle GetNewMainStyle(IXlsWorksheet sheet, IExportDataCell cell, FormatOptions format)
        {
            IXlsStyle nomalstyle = sheet.NewStyle();
            nomalstyle.Format = format.GetXlsFormat();
            if (cell.CSSStyles.Name == string.Empty)
                return nomalstyle;
            if (cell.CSSStyles.Font.FontName != string.Empty)
                nomalstyle.Font.Name = cell.CSSStyles.Font.FontName;
            nomalstyle.Font.Bold = Converter.ToInt(cell.CSSStyles.Font.isBold);
            nomalstyle.Font.Italic = Converter.ToInt(cell.CSSStyles.Font.isItalic);
            int size = (int)Math.Round(Converter.PixelToPoint(cell.CSSStyles.Font.Size));
            // Point sizes below 10 after rounding are raised to 10.
            if (size < 10) size = 10;
            nomalstyle.Font.Size = size;
            nomalstyle.Font.Underlined = (enumUnderline)(cell.CSSStyles.Font.isUnderline ? 1 : 0);
            // An empty foreground colour falls back to black.
            nomalstyle.Font.Color = Converter.HexToInt(cell.CSSStyles.Font.HexaForeColor == string.Empty
                                                           ? "#000000"
                                                           : cell.CSSStyles.Font.HexaForeColor);
            // A background color is only set when one is given.
            if (cell.CSSStyles.Font.HexaBackColor != string.Empty)
                nomalstyle.Pattern.BackgroundColor = Converter.HexToInt(cell.CSSStyles.Font.HexaBackColor);
            // Only Bottom and Top are mapped. Every other vertical value becomes the library's
            // normal alignment.
            switch ((CSSFont.eVerticalAlign)cell.CSSStyles.Font.VerticalAlign)
            {
                case CSSFont.eVerticalAlign.Bottom:
                    nomalstyle.Alignment.Vertical = enumVerticalAlignment.valign_bottom;
                    break;
                case CSSFont.eVerticalAlign.Top:
                    nomalstyle.Alignment.Vertical = enumVerticalAlignment.valign_top;
                    break;
                default:
                    nomalstyle.Alignment.Vertical = enumVerticalAlignment.valign_normal;
                    break;
            }
            switch ((CSSFont.eHorizontalAlign)cell.CSSStyles.Font.Align)
            {
                case CSSFont.eHorizontalAlign.Left:
                    nomalstyle.Alignment.Horizontal = enumHorizontalAlignment.halign_left;
                    break;
                case CSSFont.eHorizontalAlign.Center:
                    nomalstyle.Alignment.Horizontal = enumHorizontalAlignment.halign_center;
                    break;
                case CSSFont.eHorizontalAlign.Right:
                    nomalstyle.Alignment.Horizontal = enumHorizontalAlignment.halign_right;
                    break;
                default:
                    nomalstyle.Alignment.Horizontal = enumHorizontalAlignment.halign_normal;
                    break;
            }
            SetBorderStyle(nomalstyle.Borders.Bottom, cell.CSSStyles.Borders.Bottom);
            SetBorderStyle(nomalstyle.Borders.Right, cell.CSSStyles.Borders.Right);
            SetBorderStyle(nomalstyle.Borders.Left, cell.CSSStyles.Borders.Left);
            SetBorderStyle(nomalstyle.Borders.Top, cell.CSSStyles.Borders.Top);

            return nomalstyle;
        }

        /// <summary>
        /// Maps a CSS border to an Excel style. Solid: size 1–2 gives thin, 3–4 medium, 5 and up
        /// thick. Dotted: up to 2 gives dotted, 3 thin dash-dotted, 4 and up medium dashed. Unknown
        /// types become thin. An empty colour becomes black.
        /// </summary>
        private void SetBorderStyle(IXlsBorder xlsBorder, ICSSBorder cellBorder)
        {
            switch (cellBorder.Type)
            {
                case @"none":
                    xlsBorder.Style = enumBorderStyle.border_none;
                    break;
                case @"solid":
                    if (cellBorder.Size <= 2)
                        xlsBorder.Style = enumBorderStyle.border_thin;
                    else if (cellBorder.Size <= 4)
                        xlsBorder.Style = enumBorderStyle.border_medium;
                    else
                        xlsBorder.Style = enumBorderStyle.border_thick;
                    break;
                case @"dotted":
                    if (cellBorder.Size <= 2)
                        xlsBorder.Style = enumBorderStyle.border_dotted;
                    else if (cellBorder.Size < 4)
                        xlsBorder.Style = enumBorderStyle.border_thindashdotted;
                    else
                        xlsBorder.Style = enumBorderStyle.border_mediumdashed;
                    break;
                default:
                    xlsBorder.Style = enumBorderStyle.border_thin;
                    break;
            }
            xlsBorder.Color = Converter.HexToInt(cellBorder.HexaColor == string.Empty
                                                     ? "#000000"
                                                     : cellBorder.HexaColor);
        }
        
        /// <summary>
        /// Places a 2D bar chart over the chart's cell area, which is 1-based with an inclusive end
        /// like merged cells. Its data range takes the Begin/End indexes as inclusive 0-based
        /// values, so BeginDataRow 0 and EndDataRow 4 give rows 1–5.
        /// </summary>
        private void AddChart(IXlsWorksheet sheet, IExportChart chart)
        {
            IXlsChart xlschart  = sheet.NewChart(enumChartType.charttype_bar2D, chart.RowIndex + 1, chart.ColumnIndex + 1, chart.RowIndex + chart.Rowspan, chart.ColumnIndex + chart.Colspan);
            string range = sheet.get_AreaToRangeR1C1(chart.BeginDataRow + 1, 
                                                 chart.BeginDataColumn + 1,
                                                 chart.EndDataRow + 1, 
                                                 chart.EndDataColumn + 1);
            xlschart.DataSource.Range = range;
        }
    }
}
