// Stand-in for the xlsgen Excel engine, an outside COM server: workbooks, sheets, styles,
// hyperlinks, merged cells, pictures and charts over NPOI. Rows and columns are 1-based, as the
// engine numbers them; ranges are written R1C1:R2C2.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.UserModel.Charts;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace xlsgen
{
	internal class NpoiWorkbook : IXlsXmlWorkbook
	{
		internal readonly IWorkbook Book;
		private readonly Action<byte[]> _output;
		private readonly List<NpoiWorksheet> _sheets = new List<NpoiWorksheet>();

		public NpoiWorkbook(IWorkbook book, Action<byte[]> output)
		{
			Book = book;
			_output = output;
			for (int i = 0; i < book.NumberOfSheets; i++) _sheets.Add(new NpoiWorksheet(this, book.GetSheetAt(i)));
		}

		public IXlsWorksheet AddWorksheet(string Name)
		{
			var sheet = new NpoiWorksheet(this, Book.CreateSheet(Name));
			_sheets.Add(sheet);
			return sheet;
		}

		/// <summary>Writes the workbook out (a new one), then lets it go.</summary>
		public void Close()
		{
			if (_output == null) return;
			foreach (NpoiWorksheet sheet in _sheets) sheet.Finish();
			var content = new MemoryStream();
			Book.Write(content);
			_output(content.ToArray());
		}

		public IXlsWorksheet this[string Name]
		{
			get { return _sheets.FirstOrDefault(s => s.Sheet.SheetName == Name); }
		}

		public enumWorkbookTheme Theme { get; set; }

		/// <summary>A colour 0xRRGGBB as the book's format takes it.</summary>
		internal void SetColor(int rgb, Action<short> indexed, Action<XSSFColor> full)
		{
			var bytes = new[] { (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb };
			var hssf = Book as HSSFWorkbook;
			if (hssf != null)
				indexed(hssf.GetCustomPalette().FindSimilarColor(bytes[0], bytes[1], bytes[2]).Indexed);
			else
				full(new XSSFColor(bytes));
		}
	}

	internal class NpoiWorksheet : IXlsWorksheet
	{
		private readonly NpoiWorkbook _book;
		internal readonly ISheet Sheet;
		internal ICellStyle Current;
		internal readonly List<int> AutoFitColumns = new List<int>();
		private readonly NpoiPictures _pictures;
		private readonly List<NpoiChart> _charts = new List<NpoiChart>();

		public NpoiWorksheet(NpoiWorkbook book, ISheet sheet)
		{
			_book = book;
			Sheet = sheet;
			_pictures = new NpoiPictures(this);
		}

		internal IWorkbook Book { get { return _book.Book; } }

		internal NpoiWorkbook Workbook { get { return _book; } }

		/// <summary>The cell at a 1-based place, made if missing; it takes the applied style.</summary>
		internal ICell Cell(int row, int col, bool write)
		{
			IRow r = Sheet.GetRow(row - 1) ?? Sheet.CreateRow(row - 1);
			ICell cell = r.GetCell(col - 1) ?? r.CreateCell(col - 1);
			if (write && Current != null) cell.CellStyle = Current;
			return cell;
		}

		public string this[int row, int col]
		{
			get
			{
				IRow r = Sheet.GetRow(row - 1);
				ICell cell = r == null ? null : r.GetCell(col - 1);
				return cell == null ? string.Empty : new DataFormatter().FormatCellValue(cell);
			}
			set { Cell(row, col, true).SetCellValue(value); }
		}

		public void set_Float(int row, int col, double f)
		{
			Cell(row, col, true).SetCellValue(f);
		}

		public double get_Float(int row, int col)
		{
			return Cell(row, col, false).NumericCellValue;
		}

		public IXlsStyle NewStyle() { return new NpoiStyle(this); }

		public IXlsHyperlink NewHyperlink() { return new NpoiHyperlink(); }

		public void set_Hyperlink(int row, int col, IXlsHyperlink p2)
		{
			var link = (NpoiHyperlink)p2;
			IHyperlink target = Book.GetCreationHelper().CreateHyperlink(HyperlinkType.Document);
			target.Address = "'" + link.Sheet + "'!" + new CellReference(link.Row - 1, link.Col - 1).FormatAsString();
			target.Label = link.Label;
			ICell cell = Cell(row, col, false);
			if (!string.IsNullOrEmpty(link.Caption)) cell.SetCellValue(link.Caption);
			cell.Hyperlink = target;
		}

		public IXlsRange NewRange(string cellrange) { return new NpoiRange(this, cellrange); }

		public IXlsWorksheetColumns get_Columns(string Range) { return new NpoiColumns(this, Area(Range)); }

		public string get_AreaToRangeR1C1(int row1, int col1, int row2, int col2)
		{
			return string.Format("R{0}C{1}:R{2}C{3}", row1, col1, row2, col2);
		}

		public IXlsChart NewChart(enumChartType Type, int row1, int col1, int row2, int col2)
		{
			// The chart type argument is not used: every chart is drawn as bars, and only in .xlsx
			// books. The xlsgen engine draws the type it is given.
			var chart = new NpoiChart(new CellRangeAddress(row1 - 1, row2 - 1, col1 - 1, col2 - 1));
			_charts.Add(chart);
			return chart;
		}

		public IXlsPictures Pictures { get { return _pictures; } }

		public IXlsCell get_Cell(int row, int col) { return new NpoiCell(Cell(row, col, false)); }

		/// <summary>The 0-based area of an R1C1:R2C2 range.</summary>
		internal static CellRangeAddress Area(string range)
		{
			Match m = Regex.Match(range, @"^R(\d+)C(\d+)(?::R(\d+)C(\d+))?$");
			if (!m.Success) throw new ArgumentException("Not an R1C1 range: " + range);
			int row1 = int.Parse(m.Groups[1].Value), col1 = int.Parse(m.Groups[2].Value);
			int row2 = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : row1;
			int col2 = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : col1;
			return new CellRangeAddress(row1 - 1, row2 - 1, col1 - 1, col2 - 1);
		}

		/// <summary>What waits for the whole sheet: column widths, pictures and charts.</summary>
		internal void Finish()
		{
			foreach (int col in AutoFitColumns.Distinct())
			{
				int width = 0;
				for (int r = Sheet.FirstRowNum; r <= Sheet.LastRowNum; r++)
				{
					IRow row = Sheet.GetRow(r);
					ICell cell = row == null ? null : row.GetCell(col);
					if (cell != null) width = Math.Max(width, new DataFormatter().FormatCellValue(cell).Length);
				}
				Sheet.SetColumnWidth(col, Math.Min(255, width + 2) * 256);
			}
			_pictures.Draw();
			foreach (NpoiChart chart in _charts) chart.Draw(Sheet);
		}
	}

	internal class NpoiStyle : IXlsStyle
	{
		private readonly NpoiWorksheet _sheet;
		private ICellStyle _style;
		private readonly NpoiAlignment _alignment = new NpoiAlignment();
		private readonly NpoiFont _font = new NpoiFont();
		private readonly NpoiBorders _borders = new NpoiBorders();
		private readonly NpoiPattern _pattern = new NpoiPattern();

		public NpoiStyle(NpoiWorksheet sheet) { _sheet = sheet; }

		public string Format { get; set; }
		public IXlsAlignment Alignment { get { return _alignment; } }
		public IXlsFont Font { get { return _font; } }
		public IXlsBorders Borders { get { return _borders; } }
		public IXlsPattern Pattern { get { return _pattern; } }

		/// <summary>Makes this the style of the cells written next on the sheet.</summary>
		public void Apply()
		{
			if (_style == null) _style = Build();
			_sheet.Current = _style;
		}

		private ICellStyle Build()
		{
			IWorkbook book = _sheet.Book;
			ICellStyle style = book.CreateCellStyle();
			if (!string.IsNullOrEmpty(Format)) style.DataFormat = book.CreateDataFormat().GetFormat(Format);
			style.Alignment = _alignment.Horizontal == enumHorizontalAlignment.halign_left ? HorizontalAlignment.Left
				: _alignment.Horizontal == enumHorizontalAlignment.halign_center ? HorizontalAlignment.Center
				: _alignment.Horizontal == enumHorizontalAlignment.halign_right ? HorizontalAlignment.Right : HorizontalAlignment.General;
			style.VerticalAlignment = _alignment.Vertical == enumVerticalAlignment.valign_top ? VerticalAlignment.Top
				: _alignment.Vertical == enumVerticalAlignment.valign_bottom ? VerticalAlignment.Bottom : VerticalAlignment.Center;
			IFont font = book.CreateFont();
			if (!string.IsNullOrEmpty(_font.Name)) font.FontName = _font.Name;
			if (_font.Size > 0) font.FontHeightInPoints = _font.Size;
			font.IsBold = _font.Bold != 0;
			font.IsItalic = _font.Italic != 0;
			font.Underline = _font.Underlined == enumUnderline.fontunderline_none ? FontUnderlineType.None : FontUnderlineType.Single;
			Workbook.SetColor(_font.Color, i => font.Color = i, c => ((XSSFFont)font).SetColor(c));
			style.SetFont(font);
			// The code hands black for "no background": only another colour fills the cell.
			if ((_pattern.BackgroundColor & 0xFFFFFF) != 0)
			{
				style.FillPattern = FillPattern.SolidForeground;
				Workbook.SetColor(_pattern.BackgroundColor, i => style.FillForegroundColor = i, c => ((XSSFCellStyle)style).SetFillForegroundColor(c));
			}
			style.BorderTop = Border(_borders.TopBorder.Style);
			style.BorderBottom = Border(_borders.BottomBorder.Style);
			style.BorderLeft = Border(_borders.LeftBorder.Style);
			style.BorderRight = Border(_borders.RightBorder.Style);
			Workbook.SetColor(_borders.TopBorder.Color, i => style.TopBorderColor = i, c => ((XSSFCellStyle)style).SetTopBorderColor(c));
			Workbook.SetColor(_borders.BottomBorder.Color, i => style.BottomBorderColor = i, c => ((XSSFCellStyle)style).SetBottomBorderColor(c));
			Workbook.SetColor(_borders.LeftBorder.Color, i => style.LeftBorderColor = i, c => ((XSSFCellStyle)style).SetLeftBorderColor(c));
			Workbook.SetColor(_borders.RightBorder.Color, i => style.RightBorderColor = i, c => ((XSSFCellStyle)style).SetRightBorderColor(c));
			return style;
		}

		private NpoiWorkbook Workbook { get { return _sheet.Workbook; } }

		private static BorderStyle Border(enumBorderStyle style)
		{
			switch (style)
			{
				case enumBorderStyle.border_none: return BorderStyle.None;
				case enumBorderStyle.border_medium: return BorderStyle.Medium;
				case enumBorderStyle.border_dashed: return BorderStyle.Dashed;
				case enumBorderStyle.border_dotted: return BorderStyle.Dotted;
				case enumBorderStyle.border_thick: return BorderStyle.Thick;
				case enumBorderStyle.border_doubles: return BorderStyle.Double;
				case enumBorderStyle.border_hair: return BorderStyle.Hair;
				case enumBorderStyle.border_mediumdashed: return BorderStyle.MediumDashed;
				case enumBorderStyle.border_thindashdotted: return BorderStyle.DashDot;
				default: return BorderStyle.Thin;
			}
		}
	}

	internal class NpoiAlignment : IXlsAlignment
	{
		public enumHorizontalAlignment Horizontal { get; set; }
		public enumVerticalAlignment Vertical { get; set; }
	}

	internal class NpoiFont : IXlsFont
	{
		public string Name { get; set; }
		public double Size { get; set; }
		public int Bold { get; set; }
		public int Italic { get; set; }
		public enumUnderline Underlined { get; set; }
		public int Color { get; set; }
	}

	internal class NpoiBorder : IXlsBorder
	{
		public enumBorderStyle Style { get; set; }
		public int Color { get; set; }
	}

	internal class NpoiBorders : IXlsBorders
	{
		internal readonly NpoiBorder TopBorder = new NpoiBorder(), BottomBorder = new NpoiBorder(), LeftBorder = new NpoiBorder(), RightBorder = new NpoiBorder();
		public IXlsBorder Top { get { return TopBorder; } }
		public IXlsBorder Bottom { get { return BottomBorder; } }
		public IXlsBorder Left { get { return LeftBorder; } }
		public IXlsBorder Right { get { return RightBorder; } }
	}

	internal class NpoiPattern : IXlsPattern
	{
		public int BackgroundColor { get; set; }
	}

	internal class NpoiHyperlink : IXlsHyperlink
	{
		internal string Sheet;
		internal int Row, Col;
		public string Label { get; set; }
		public void CellAnchor(string sheetname, int row, int col)
		{
			Sheet = sheetname;
			Row = row;
			Col = col;
		}
		public int RenderAsHyperlink { get; set; }
		public string Caption { get; set; }
	}

	internal class NpoiRange : IXlsRange
	{
		private readonly NpoiWorksheet _sheet;
		private readonly string _range;

		public NpoiRange(NpoiWorksheet sheet, string range)
		{
			_sheet = sheet;
			_range = range;
		}

		public IXlsMergedCells NewMergedCells()
		{
			_sheet.Sheet.AddMergedRegion(NpoiWorksheet.Area(_range));
			// This gives null, where the xlsgen engine hands back the merged-cells object of the
			// range.
			return null;
		}
	}

	internal class NpoiColumns : IXlsWorksheetColumns
	{
		private readonly NpoiWorksheet _sheet;
		private readonly CellRangeAddress _area;
		private int _autoFit;

		public NpoiColumns(NpoiWorksheet sheet, CellRangeAddress area)
		{
			_sheet = sheet;
			_area = area;
		}

		/// <summary>Columns set to fit take the width of their longest text when the book is written.</summary>
		public int AutoFit
		{
			get { return _autoFit; }
			set
			{
				_autoFit = value;
				for (int c = _area.FirstColumn; c <= _area.LastColumn; c++)
					if (value != 0) _sheet.AutoFitColumns.Add(c);
					else _sheet.AutoFitColumns.Remove(c);
			}
		}
	}

	internal class NpoiCell : IXlsCell
	{
		private readonly ICell _cell;

		public NpoiCell(ICell cell) { _cell = cell; }

		/// <summary>An HTML label is shown as its text: line breaks kept, tags dropped.</summary>
		public string HtmlLabel
		{
			get { return _cell.StringCellValue; }
			set
			{
				string text = Regex.Replace(value ?? string.Empty, @"<br\s*/?>|</p>\s*<p>", "\n", RegexOptions.IgnoreCase);
				_cell.SetCellValue(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)));
			}
		}
	}

	internal class NpoiPicture : IXlsPicture
	{
		internal string File;
		public int LeftColumn { get; set; }
		public int TopCell { get; set; }
	}

	internal class NpoiPictures : IXlsPictures
	{
		private readonly NpoiWorksheet _sheet;
		private readonly List<NpoiPicture> _pictures = new List<NpoiPicture>();

		public NpoiPictures(NpoiWorksheet sheet) { _sheet = sheet; }

		public IXlsPicture Add(string filename)
		{
			var picture = new NpoiPicture { File = filename, LeftColumn = 1, TopCell = 1 };
			_pictures.Add(picture);
			return picture;
		}

		/// <summary>Puts each picture at its cell, at its own size.</summary>
		internal void Draw()
		{
			if (_pictures.Count == 0) return;
			IDrawing drawing = _sheet.Sheet.CreateDrawingPatriarch();
			foreach (NpoiPicture picture in _pictures)
			{
				string extension = Path.GetExtension(picture.File).ToLowerInvariant();
				PictureType type = extension == ".png" ? PictureType.PNG : extension == ".emf" ? PictureType.EMF
					: extension == ".wmf" ? PictureType.WMF : extension == ".dib" ? PictureType.DIB : PictureType.JPEG;
				int index = _sheet.Book.AddPicture(File.ReadAllBytes(picture.File), type);
				IClientAnchor anchor = _sheet.Book.GetCreationHelper().CreateClientAnchor();
				anchor.Col1 = picture.LeftColumn - 1;
				anchor.Row1 = picture.TopCell - 1;
				anchor.Col2 = picture.LeftColumn;
				anchor.Row2 = picture.TopCell;
				IPicture drawn = drawing.CreatePicture(anchor, index);
				try
				{
					drawn.Resize();
				}
				catch (Exception)
				{
					// Without the image's size the picture keeps its one cell.
				}
			}
		}
	}

	internal class NpoiChartDataSource : IXlsChartDataSource
	{
		public string Range { get; set; }
	}

	internal class NpoiChart : IXlsChart
	{
		private readonly CellRangeAddress _place;
		private readonly NpoiChartDataSource _source = new NpoiChartDataSource();

		public NpoiChart(CellRangeAddress place) { _place = place; }

		public IXlsChartDataSource DataSource { get { return _source; } }

		/// <summary>
		/// A bar chart of the data range: its first column holds the categories, each other column
		/// a series whose first cell is the name (only .xlsx books draw charts).
		/// </summary>
		internal void Draw(ISheet sheet)
		{
			if (string.IsNullOrEmpty(_source.Range) || !(sheet is XSSFSheet)) return;
			CellRangeAddress data = NpoiWorksheet.Area(_source.Range);
			IDrawing drawing = sheet.CreateDrawingPatriarch();
			IClientAnchor anchor = drawing.CreateAnchor(0, 0, 0, 0, _place.FirstColumn, _place.FirstRow, _place.LastColumn + 1, _place.LastRow + 1);
			IChart chart = drawing.CreateChart(anchor);
			chart.GetOrCreateLegend().Position = LegendPosition.Right;
			IBarChartData<string, double> bars = chart.ChartDataFactory.CreateBarChartData<string, double>();
			IChartAxis categories = chart.ChartAxisFactory.CreateCategoryAxis(AxisPosition.Bottom);
			IValueAxis values = chart.ChartAxisFactory.CreateValueAxis(AxisPosition.Left);
			IChartDataSource<string> names = DataSources.FromStringCellRange(sheet, new CellRangeAddress(data.FirstRow + 1, data.LastRow, data.FirstColumn, data.FirstColumn));
			for (int c = data.FirstColumn + 1; c <= data.LastColumn; c++)
			{
				IBarChartSeries<string, double> series = bars.AddSeries(names, DataSources.FromNumericCellRange(sheet, new CellRangeAddress(data.FirstRow + 1, data.LastRow, c, c)));
				series.SetTitle(new CellReference(data.FirstRow, c));
			}
			chart.Plot(bars, categories, values);
		}
	}
}
