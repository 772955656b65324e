// Stand-in for the xlsgen Excel engine, an outside COM server that this code only drives.
// Mono can't activate COM, so the engine is a managed class here, compiled into VelsaTix.dll
// beside the project's own interfaces in src/xlsgen. The spreadsheets are written and read by
// NPOI: .xls files as Excel 97-2003, others (and in-memory books) as Excel 2007 .xlsx.
using System;
using System.IO;
using System.Runtime.InteropServices;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace xlsgen
{
	/// <summary>Merged cells of a range (NewMergedCells merges the range).</summary>
	[ComImport, Guid("A9B0D3C1-5E2F-4C7B-9C1A-3D5E7F9A1B2C")]
	public interface IXlsMergedCells
	{
	}

	/// <summary>Workbook opened from an XML spreadsheet; it is used as a plain workbook.</summary>
	[ComImport, Guid("B1C2D3E4-F5A6-4B7C-8D9E-0F1A2B3C4D5E")]
	public interface IXlsXmlWorkbook : IXlsWorkbook
	{
	}

	/// <summary>Format of a group of columns.</summary>
	[ComImport, Guid("C2D3E4F5-A6B7-4C8D-9E0F-1A2B3C4D5E6F")]
	public interface IXlsWsFormat
	{
		int AutoFit { get; set; }
	}

	/// <summary>The engine: creates a workbook in a file or in memory, or opens one.</summary>
	public class CoXlsEngine
	{
		/// <summary>A new workbook, written to the file when it is closed.</summary>
		public IXlsWorkbook New(string filename)
		{
			IWorkbook book = Path.GetExtension(filename).Equals(".xls", StringComparison.OrdinalIgnoreCase)
				? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
			return new NpoiWorkbook(book, content => File.WriteAllBytes(filename, content));
		}

		/// <summary>
		/// A new workbook, written when it is closed into the stream given in place of the COM
		/// ILockBytes (Mono has no ole32).
		/// </summary>
		public IXlsWorkbook NewInMemory(object pLockBytes, enumExcelTargetVersion version)
		{
			var stream = pLockBytes as Stream;
			if (stream == null) throw new ArgumentException("The in-memory workbook is written into a Stream", "pLockBytes");
			IWorkbook book = version == enumExcelTargetVersion.excelversion_2007 ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
			return new NpoiWorkbook(book, content => stream.Write(content, 0, content.Length));
		}

		/// <summary>Opens an existing workbook; tmpfilename is the engine's working copy.</summary>
		public IXlsWorkbook Open(string filename, string tmpfilename)
		{
			File.Copy(filename, tmpfilename, true);
			try
			{
				using (FileStream input = File.OpenRead(tmpfilename))
					return new NpoiWorkbook(WorkbookFactory.Create(input), null);
			}
			finally
			{
				File.Delete(tmpfilename);
			}
		}
	}
}
