using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelveZo;
using EvroZo;
using AlleVan;

namespace Analysis.XTab
{
	/// <summary>
	/// This class is used to control the Xtab results and provides methods to access them. It also proposes some formatted outputs.
	/// </summary>
	public class XTabResultController : IXTabResultController, IExceptionnable
	{
		private const string PAGE_NAME = "Page {0}";
		private IXTabResultsCollection m_arrResults = XTabFactory.GetResultsCollection();
		private IXTabResultContext m_MyKeywordContext;
		private Hashtable m_KeyToIndex = new Hashtable();
		private IInterpreter m_MyInterpreter;
		private IExport m_MyExporter;
		private IExportDataTable m_MyTable = null;
		private IExportDataRow m_MyFooter = null;
		private Exception m_MyLastException=null;

		#region Constructors

		/// <summary>
		/// Create a new instance of XTabResultController for exporting a single results. This constructor creates a copy of the <see cref="IXTabResults" /> based on the input key. For best performance, use the XTabResultController(IXTabResults) constructor.
		/// </summary>
		/// <param name="InputKey">The input key used to generate the results to export.</param>
		public XTabResultController(string InputKey)
		{
			m_arrResults.Add(XTabFactory.GetResults(InputKey));
			m_KeyToIndex.Add(InputKey, 0);
			Init();
		}

		/// <summary>
		/// Create a new instance of XTabResultController for exporting several results. This constructor creates a copy of the IXTabResults based on the InputKeys. For best performance, use the XTabResultController(IXTabResultsCollection) constructor.
		/// </summary>
		/// <param name="InputKeys">The input keys used to generate the results to export.</param>
		public XTabResultController(string[] InputKeys)
		{
			int Index=0;
			for(int i=0; i<InputKeys.Length; i++)
			{
				// Duplicate keys are skipped; Index counts only added results so it stays aligned
				// with the collection.
				if(!m_KeyToIndex.ContainsKey(InputKeys[i]))
				{
					m_arrResults.Add(XTabFactory.GetResults(InputKeys[i]));
					m_KeyToIndex.Add(InputKeys[i], Index++);
				}
			}
			Init();
		}

		/// <summary>
		/// Create a new instance of XTabResultController for exporting several results.
		/// </summary>
		/// <param name="Results">The results collection to export.</param>
		[CLSCompliant(false)]
		public XTabResultController(IXTabResultsCollection Results)
		{
			int Index=0;
			for(int i=0; i<Results.Count; i++)
			{
				// Results with an input key already seen are skipped to keep keys unique.
				if(!m_KeyToIndex.ContainsKey(Results[i].InputKey))
				{
					m_arrResults.Add(Results[i]);
					m_KeyToIndex.Add(Results[i].InputKey, Index++);
				}
			}
			Init();
		}

		/// <summary>
		/// Create a new instance of XTabResultController for exporting a single results.
		/// </summary>
		/// <param name="Results">The result to export.</param>
		[CLSCompliant(false)]
		public XTabResultController(IXTabResults Results)
		{
			m_arrResults.Add(Results);
			m_KeyToIndex.Add(Results.InputKey, 0);
			Init();
		}

		private void Init()
		{
			// With no results the context and interpreter stay null, so summary sheets cannot be
			// built.
			if(m_arrResults.Count>0)
			{
				IXTabResults oResults = m_arrResults[0];
				m_MyKeywordContext = XTabFactory.GetResultContext();
				m_MyKeywordContext.Survey = AppContext.GetSurvey();
				m_MyKeywordContext.User = AppContext.GetUser();
				m_MyInterpreter = KeywordsInterpreterFactory.GetXTabResultInterpreter();
			}
		}
		#endregion

		#region IXTabResultController Members

		/// <summary>
		/// Exports one results collection (all the pages or only one) into an xls file.
		/// </summary>
		/// <param name="Results">The result to export.</param>
		/// <param name="PageIndex">The 0-based index of the result (page to export). Use -1 to export all pages into one file.</param>
		/// <param name="Options">The options for merging the result to export.</param>
		/// <returns>Returns the path of the exported xls file. Returns an empty string if there is an error.</returns>
		private string Export(IXTabResults Results, int PageIndex, IMergeOptionsExport Options)
		{
			// Pages must be generated to disk before AddSheet can load them.
			if(!Generate(Results, PageIndex)) return string.Empty;
			string sFilePath = GetFileName(Results, PageIndex, ".xls");
			m_MyExporter = new ExportToXlsGen(sFilePath);
			if(PageIndex==-1)
			{
				// The summary sheet is added first so it becomes the first tab of the file.
				if(Options.IsSummaryPage && Options.IsOneTabPerSheet && Results.Count>1)
				{
					this.AddSummarySheet(Results, Options);
				}
				for(int i=0; i<Results.Count; i++)
				{
					string sPageName = (Options.IsSummaryPage && Options.IsOneTabPerSheet && Results.Count>1) ? string.Format(PAGE_NAME, i+1) : string.Empty;
					if(!AddSheet(Results, i, sPageName, Options))
					{
						m_MyExporter.Close();
						return string.Empty;
					}
				}
				// Flushes the merged table when tabs were merged onto one sheet.
				if(!CloseSheet())
				{
					m_MyExporter.Close();
					return string.Empty;
				}
			}
			else
			{
				// A single page is always written to its own sheet, and this changes the caller's
				// options object.
				Options.IsOneTabPerSheet = true;
				if(!AddSheet(Results, PageIndex, string.Empty, Options))
				{
					m_MyExporter.Close();
					return string.Empty;
				}
			}
			m_MyExporter.Close();
			return sFilePath;
		}

		/// <summary>
		/// Exports all the results, in a single document or one document per result, and compresses them.
		/// </summary>
		/// <param name="Options">The options for merging the results to export.</param>
		/// <param name="OutputFileName">The name of the output file.</param>
		/// <returns>Returns the path of the zipped file. Returns an empty string if there is an error.</returns>
		private string ExportAll(IMergeOptionsExport Options, string OutputFileName)
		{
			IEnumerator<IXTabResults> EnumResults = m_arrResults.GetEnumerator();
			Zipper oZipper = new Zipper(GetFileName(OutputFileName, ".zip"));
			if(Options.IsSingleDocument)
			{
				while(EnumResults.MoveNext())
				{
					if(!Generate(EnumResults.Current, -1)) return string.Empty;
				}
				// Generation consumed the enumerator, so it is rewound before the pages are read
				// back.
				EnumResults.Reset();
				string sFilePath = GetFileName(OutputFileName, ".xls");
				m_MyExporter = new ExportToXlsGen(sFilePath);
				if(Options.IsSummaryPage)
				{
					// A summary is only useful with more than one sheet: several results, or one
					// result with several pages.
					if(m_arrResults.Count>1 || (m_arrResults.Count==1 && m_arrResults[0].Count>1))
					{
						AddSummarySheet(EnumResults, Options);
						// The summary also walks the enumerator to its end, so it is rewound
						// again.
						EnumResults.Reset();
					}
				}
				int PageNumber=0;
				while(EnumResults.MoveNext())
				{
					// The cache is reset once per result, before its pages are added or merged.
					m_MyExporter.ResetCache();
					for(int i=0; i<EnumResults.Current.Count; i++)
					{
						// Page names must match the names given to the sheets here, since summary
						// hyperlinks target them by name.
						string sPageName = string.Format(PAGE_NAME, PageNumber+1);
						if(!AddSheet(EnumResults.Current, i, sPageName, Options))
						{
							m_MyExporter.Close();
							return string.Empty;
						}
						// With one tab per sheet every page gets its own number; otherwise a whole
						// result shares one merged sheet and one number.
						if(Options.IsOneTabPerSheet) PageNumber++;
					}
					if(!Options.IsOneTabPerSheet) PageNumber++;
					// Each result's merged sheet is flushed here; CloseSheet returns true without
					// work when nothing was merged.
					if(!CloseSheet())
					{
						m_MyExporter.Close();
						return string.Empty;
					}
				}
				m_MyExporter.Close();
				oZipper.AddFile(sFilePath);
			}
			else
			{
				while(EnumResults.MoveNext())
				{
					string sFilePath = Export(EnumResults.Current, -1, Options);
					if(sFilePath==string.Empty) return string.Empty;
					oZipper.AddFile(sFilePath);
				}
			}
			if(!oZipper.Zip())
			{
				m_MyLastException = new Exception("Cannot compress the file(s)");
				return string.Empty;
			}
			return oZipper.ZipPath;
		}

		/// <summary>
		/// Builds a temporary file name based on the name of the results.
		/// </summary>
		private string GetFileName(IXTabResults Results, string Extension)
		{
			string sFilePath = AppContext.GetTempFile(Extension);
			if(Results.Name!=string.Empty)
			{
				sFilePath = AppContext.GetTempDirectory() + "\\" + FileIO.CleanFileName(Results.Name) + Extension;
			}
			// Names built from a result name can repeat, so any earlier file is deleted first.
			if(File.Exists(sFilePath)) File.Delete(sFilePath);
			return sFilePath;
		}

		/// <summary>
		/// Builds a temporary file name based on the name of the results and the title of the page.
		/// </summary>
		private string GetFileName(IXTabResults Results, int PageIndex, string Extension)
		{
			if(PageIndex==-1) return GetFileName(Results, Extension);
			string sFilePath = AppContext.GetTempFile(Extension);
			string sResultName = string.Empty;
			// Used when the page has no title; note the index here is 0-based.
			string sPageTitle = "Page " + PageIndex;
			if(Results.Name!=string.Empty) sResultName = Results.Name;
			if(Results[PageIndex].Context.Title!=string.Empty) sPageTitle = Results[PageIndex].Context.Title;
			if(sResultName!=string.Empty || sPageTitle!=string.Empty)
			{
				string sName = string.Empty;
				if(sResultName!=string.Empty) sName = FileIO.CleanFileName(sResultName);
				if(sPageTitle!=string.Empty)
				{
					// Result name and page title are joined with "~", e.g. "Sales~Region".
					if(sName!=string.Empty) sName += "~";
					sName += FileIO.CleanFileName(sPageTitle);
				}
				sFilePath = AppContext.GetTempDirectory() + "\\" + FileIO.CleanFileName(sName) + Extension;
			}
			if(File.Exists(sFilePath)) File.Delete(sFilePath);
			return sFilePath;
		}

		/// <summary>
		/// Builds a temporary file name based on the output file name.
		/// </summary>
		private string GetFileName(string OutputFileName, string Extension)
		{
			string sFilePath = AppContext.GetTempFile(Extension);
			if(OutputFileName!=string.Empty)
			{
				sFilePath = AppContext.GetTempDirectory() + "\\" + FileIO.CleanFileName(OutputFileName) + Extension;
			}
			if(File.Exists(sFilePath)) File.Delete(sFilePath);
			return sFilePath;
		}

		/// <summary>
		/// Adds a summary sheet which lists the pages of the results.
		/// </summary>
		private void AddSummarySheet(IXTabResults Results, IMergeOptionsExport Options)
		{
			// Lets the header and footer keywords report the page count.
			m_MyKeywordContext.PagesCount = Results.Count;
			IExportDataTable oSheet = AddSummaryHeader(Options.SummaryHeader);
			for(int i=0; i<Results.Count; i++)
			{
				string sPageName = string.Format(PAGE_NAME, i+1);
				string sPageTitle = FormatPageTitle(Results[i].Context.Title, i+1, Options);
				AddSummaryRow(oSheet, sPageName, sPageTitle);
			}
			AddSummaryFooter(Options.SummaryFooter, oSheet);
			m_MyExporter.AddSheet(oSheet);
		}

		/// <summary>
		/// Adds a summary sheet which lists the results (and their pages).
		/// </summary>
		private void AddSummarySheet(IEnumerator<IXTabResults> EnumResults, IMergeOptionsExport Options)
		{
			IExportDataTable oSheet = null;
			int ResultIndex=0;
			int PageNumber=0;
			while(EnumResults.MoveNext())
			{
				// The sheet is created on the first result, so with no results oSheet stays null
				// for the footer.
				if(oSheet==null) oSheet = AddSummaryHeader(Options.SummaryHeader);
				if(Options.IsOneTabPerSheet)
				{
					// This row holds only the result title; its pages are listed under it with
					// running page numbers.
					IExportDataRow oRow = oSheet.NewRow();
					string sResultTitle = FormatResultTitle(EnumResults.Current.Name, ResultIndex+1, Options);
					IExportDataCell oCell = new ExportDataCell(sResultTitle);
					oCell.CSSStyles.Name = "ResultTitle";
					oCell.CSSStyles.Font.Size = 10;
					oCell.CSSStyles.Font.isBold = true;
					oRow.Add(oCell);
					for(int i=0; i<EnumResults.Current.Count; i++)
					{
						string sPageName = string.Format(PAGE_NAME, PageNumber+1);
						string sPageTitle = FormatPageTitle(EnumResults.Current[i].Context.Title, i+1, Options);
						AddSummaryRow(oSheet, sPageName, sPageTitle);
						PageNumber++;
					}
				}
				else
				{
					string sPageName = string.Format(PAGE_NAME, ResultIndex+1);
					string sResultTitle = FormatResultTitle(EnumResults.Current.Name, ResultIndex+1, Options);
					AddSummaryRow(oSheet, sPageName, sResultTitle);
				}
				ResultIndex++;
			}
			AddSummaryFooter(Options.SummaryFooter, oSheet);
			m_MyExporter.AddSheet(oSheet);
		}

		/// <summary>
		/// Creates the summary sheet with its header.
		/// </summary>
		private IExportDataTable AddSummaryHeader(IMergeOptionsHeader Header)
		{
			Translation oTranslation = AppContext.GetTranslation();
			string sTitle = oTranslation["lblExportSummary"];
			IExportDataTable oSheet = new ExportDataTable(sTitle);
			oSheet.Columns.AutoFit = true;
			IExportDataRow oHeaderRow = oSheet.NewRow();
			// Left, center and right sit in columns 0, 3 and 6, with empty cells between.
			string[] arrHeader = new string[] {Header.Left, string.Empty, string.Empty, Header.Center, string.Empty, string.Empty, Header.Right};
			for(int i=0; i<arrHeader.Length; i++)
			{
				// Each header text is run through the keyword interpreter so keywords are replaced
				// in the output.
				m_MyKeywordContext.Input = arrHeader[i];
				IContext oContext = m_MyInterpreter.Interpret(m_MyKeywordContext);
				oHeaderRow.Add(new ExportDataCell(oContext.Output.ToString()));
			}
			for(int i=0; i<2; i++)
			{
				oSheet.NewRow();
			}
			IExportDataRow oTitleRow = oSheet.NewRow();
			IExportDataCell oCell = new ExportDataCell(sTitle);
			oCell.CSSStyles.Name = "SummaryClassName";
			oCell.CSSStyles.Font.Size = 10;
			oCell.CSSStyles.Font.isBold = true;
			oTitleRow.Add(oCell);
			oSheet.NewRow();
			return oSheet;
		}

		/// <summary>
		/// Adds a row in the summary sheet with links to the page.
		/// </summary>
		private void AddSummaryRow(IExportDataTable Sheet, string PageName, string PageTitle)
		{
			IExportDataRow oRow = Sheet.NewRow();
			IExportDataCell oTitleCell = new ExportDataCell(PageTitle);
			oTitleCell.Hyperlink.Target = PageName;
			oRow.Add(oTitleCell);
			IExportDataCell oNameCell = new ExportDataCell(PageName);
			oNameCell.Hyperlink.Target = PageName;
			oRow.Add(oNameCell);
		}

		/// <summary>
		/// Adds the footer of the summary sheet.
		/// </summary>
		private void AddSummaryFooter(IMergeOptionsHeader Footer, IExportDataTable Sheet)
		{
			for(int i=0; i<2; i++)
			{
				Sheet.NewRow();
			}
			IExportDataRow oFooterRow = Sheet.NewRow();
			string[] arrFooter = new string[] {Footer.Left, string.Empty, string.Empty, Footer.Center, string.Empty, string.Empty, Footer.Right};
			for(int i=0; i<arrFooter.Length; i++)
			{
				m_MyKeywordContext.Input = arrFooter[i];
				IContext oContext = m_MyInterpreter.Interpret(m_MyKeywordContext);
				oFooterRow.Add(new ExportDataCell(oContext.Output.ToString()));
			}
		}

		/// <summary>
		/// Loads the generated page from the disk and adds it to the exporter (or merges it into the current table).
		/// </summary>
		private bool AddSheet(IXTabResults Results, int PageIndex, string PageName, IMergeOptionsExport Options)
		{
			// Must match the path where generation writes each page: the output key folder, then
			// "key~index.bin".
			string sDirectory = AppContext.GetTempDirectory() + Results.OutputKey + "\\";
			string sFilePath = sDirectory + string.Format("{0}~{1}", Results.OutputKey, PageIndex) + ".bin";
			IExportDataTable oTable = ExportDataTable.LoadFromDisk(sFilePath);
			if(oTable==null)
			{
				m_MyLastException = new Exception("Cannot deserialize the ExportDataTable");
				return false;
			}
			if(PageName!=string.Empty) oTable.Name = PageName;
			if(Options.ImageType==eMergeOptionsExportImage.Static)
			{
				for(int i=0; i<oTable.Charts.Count; i++)
				{
					// With static images, charts that have an image file are written as pictures.
					if(oTable.Charts[i].ImageFilePath!=string.Empty) oTable.Charts[i].IsImageFile = true;
				}
			}
			if(!Options.IsOneTabPerSheet)
			{
				MergeTable(Results, oTable, Options);
				return true;
			}
			if(m_MyExporter.AddSheet(oTable)) return true;
			m_MyLastException = m_MyExporter.LastException;
			return false;
		}

		/// <summary>
		/// Merges the table into the current table (the footer is kept for the end).
		/// </summary>
		private void MergeTable(IXTabResults Results, IExportDataTable Table, IMergeOptionsExport Options)
		{
			// The first three rows of every table after the first are skipped, only the first
			// table keeps its header rows.
			int StartRow = 3;
			if(m_MyTable==null)
			{
				m_MyTable = new ExportDataTable(Table.Name);
				// The last row of the first table is kept as the footer of the whole merged sheet
				// and appended once by CloseSheet.
				m_MyFooter = Table[Table.Count-1];
				StartRow = 0;
			}
			// The last row of each table is its footer and is never copied; only the first table's
			// footer is used.
			for(int i=StartRow; i<Table.Count-1; i++)
			{
				// The chart is assumed to sit at row 5 of the source table; its data rows are
				// shifted by the rows already merged minus those 5, so with 40 merged rows a chart
				// reading rows 7 to 12 reads rows 42 to 47.
				if(i==5 && Table.Charts.Count>0)
				{
					IExportChart oChart = Table.Charts[0];
					oChart.RowIndex = m_MyTable.Count;
					oChart.BeginDataRow += m_MyTable.Count-5;
					oChart.EndDataRow += m_MyTable.Count-5;
					m_MyTable.Charts.Add(oChart);
				}
				IExportDataRow oSourceRow = Table[i];
				IExportDataRow oRow = m_MyTable.NewRow();
				for(int j=0; j<oSourceRow.Count; j++)
				{
					oRow.Add(oSourceRow[j]);
				}
			}
		}

		/// <summary>
		/// Adds the footer to the merged table and adds it to the exporter.
		/// </summary>
		private bool CloseSheet()
		{
			// Nothing was merged, so there is nothing to add.
			if(m_MyTable==null) return true;
			if(m_MyFooter!=null)
			{
				IExportDataRow oRow = m_MyTable.NewRow();
				for(int i=0; i<m_MyFooter.Count; i++)
				{
					oRow.Add(m_MyFooter[i]);
				}
			}
			if(!m_MyExporter.AddSheet(m_MyTable))
			{
				// The merge state is cleared on failure too, so a later export starts a new table.
				m_MyTable = null;
				m_MyFooter = null;
				m_MyLastException = m_MyExporter.LastException;
				return false;
			}
			m_MyTable = null;
			m_MyFooter = null;
			return true;
		}

		private string FormatResultTitle(string Text, int ResultIndex, IMergeOptionsExport Options)
		{
			string sPrefix = GetPrefix(Options.SummaryNumeralResult, ResultIndex);
			if(sPrefix!=string.Empty) sPrefix += " ";
			return sPrefix + Text;
		}

		private string FormatPageTitle(string Text, int PageIndex, IMergeOptionsExport Options)
		{
			string sPrefix = string.Empty;
			sPrefix = GetPrefix(Options.SummaryNumeralPage, PageIndex);
			if(sPrefix!=string.Empty) sPrefix += " ";
			return sPrefix + Text;
		}

		/// <summary>
		/// Returns the numbering prefix (roman, alphabetic or numeric) followed by the separator of the format.
		/// </summary>
		private string GetPrefix(string PrefixFormat, int Index)
		{
			if(PrefixFormat==string.Empty) return string.Empty;
			// The first character chooses the style ("i"/"I" roman, "a"/"A" alphabetic, a digit
			// numeric), its case sets the case; the second, if present, is the separator, so "I."
			// with 4 gives "IV.".
			char cFormat = PrefixFormat[0];
			string sPrefix = string.Empty;
			if(cFormat.ToString().ToLower()=="i")
			{
				sPrefix = Converter.ToRomanNumber(Index);
				if(char.IsUpper(cFormat)) sPrefix = sPrefix.ToUpper();
				else sPrefix = sPrefix.ToLower();
			}
			else if(cFormat.ToString().ToLower()=="a")
			{
				sPrefix = Converter.ToAlphabet(Index);
				if(char.IsUpper(cFormat)) sPrefix = sPrefix.ToUpper();
				else sPrefix = sPrefix.ToLower();
			}
			else if(char.IsNumber(cFormat))
			{
				sPrefix = Index.ToString();
			}
			else
			{
				// Any other format gives no prefix, not even a separator.
				return string.Empty;
			}
			if(PrefixFormat.Length>1)
			{
				char cSeparator = PrefixFormat[1];
				sPrefix += cSeparator.ToString();
			}
			return sPrefix;
		}

		private bool Generate(IXTabResults Results, int PageIndex)
		{
			if(PageIndex==-1)
			{
				for(int i=0; i<Results.Count; i++)
				{
					if(!Results[i].GenerateOutputs())
					{
						m_MyLastException = Results[i].LastException;
						return false;
					}
				}
			}
			else if(!Results[PageIndex].GenerateOutputs())
			{
				m_MyLastException = Results[PageIndex].LastException;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Exports the results of the input key (all the pages or only one).
		/// </summary>
		/// <returns>Returns the path of the zipped file. Returns an empty string if there is an error.</returns>
		public string Export(string InputKey, int PageIndex, IMergeOptionsExport Options, string OutputFileName)
		{
			if(!m_KeyToIndex.ContainsKey(InputKey))
			{
				m_MyLastException = new Exception("Cannot found the input key into the collection of results");
				return string.Empty;
			}
			int Index = (int)m_KeyToIndex[InputKey];
			string sFilePath = Export(m_arrResults[Index], PageIndex, Options);
			if(sFilePath==string.Empty) return string.Empty;
			// The zip takes the xls path with ".xls" replaced, e.g. "Report.xls" becomes
			// "Report.zip".
			Zipper oZipper = new Zipper(sFilePath.Replace(".xls", ".zip"), sFilePath);
			if(!oZipper.Zip())
			{
				m_MyLastException = new Exception("Cannot compress the file");
				return string.Empty;
			}
			return oZipper.ZipPath;
		}

		/// <summary>
		/// Exports the results (all the pages or only one).
		/// </summary>
		/// <returns>Returns the path of the zipped file. Returns an empty string if there is an error.</returns>
		public string Export(int PageIndex, IMergeOptionsExport Options, string OutputFileName)
		{
			// A single page, or a single result, is zipped as one file; otherwise every result
			// goes through ExportAll.
			if(PageIndex!=-1 || m_arrResults.Count==1)
			{
				string sFilePath = Export(m_arrResults[0], PageIndex, Options);
				if(sFilePath==string.Empty) return string.Empty;
				Zipper oZipper = new Zipper(sFilePath.Replace(".xls", ".zip"), sFilePath);
				if(!oZipper.Zip())
				{
					m_MyLastException = new Exception("Cannot compress the file");
					return string.Empty;
				}
				return oZipper.ZipPath;
			}
			return ExportAll(Options, OutputFileName);
		}

		/// <summary>
		/// Generates the outputs of the results of the input key.
		/// </summary>
		public bool Generate(string InputKey, int PageIndex)
		{
			if(!m_KeyToIndex.ContainsKey(InputKey))
			{
				m_MyLastException = new Exception("Cannot found the input key into the collection of results");
				return false;
			}
			int Index = (int)m_KeyToIndex[InputKey];
			return Generate(m_arrResults[Index], PageIndex);
		}

		/// <summary>
		/// Generates the outputs of the first results.
		/// </summary>
		public bool Generate(int PageIndex)
		{
			// Uses the first result, so at least one result must exist.
			return Generate(m_arrResults[0], PageIndex);
		}

		/// <summary>
		/// Gets the last exception.
		/// </summary>
		public Exception LastException
		{
			get { return m_MyLastException; }
		}
		#endregion
	}
}
