// Stand-in for the xlsgen Excel engine, an outside COM server that this code only drives.
// Mono can't activate COM, so the engine is a managed class here, compiled into VelsaTix.dll
// beside the project's own interfaces in src/xlsgen.
using System.Runtime.InteropServices;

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

	/// <summary>The engine: creates a workbook in a file or in memory, or opens one.</summary>
	public class CoXlsEngine
	{
		public IXlsWorkbook New(string filename)
		{
			return null;
		}

		public IXlsWorkbook NewInMemory(object pLockBytes, enumExcelTargetVersion version)
		{
			return null;
		}

		public IXlsWorkbook Open(string filename, string tmpfilename)
		{
			return null;
		}
	}
}
