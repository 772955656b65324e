/*
 * Declares managed views of COM interfaces for spreadsheet alignment, borders, cells, charts,
 * fonts, hyperlinks, fill patterns, pictures and ranges. Each is marked ComImport with a Guid, so
 * the runtime binds it to the COM interface with that IID, and the GUIDs must stay as they are.
 * Object results from the getters, Add and NewMergedCells are marshaled as interface pointers and
 * strings cross as BSTRs. DispId gives each member its id for late-bound calls; with no
 * InterfaceType set the interfaces are dual, so early-bound calls use vtable slots taken from
 * declaration order and members must not be reordered.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace xlsgen
{
	[ComImport]
	[Guid("B0D3786B-B121-416F-B045-F7BAED8DFB0C")]
	public interface IXlsAlignment
	{
		/// <summary>
		/// Alignment values are enum types, which cross the boundary as their numeric values.
		/// </summary>
		[DispId(1)]
		enumHorizontalAlignment Horizontal
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			set;
		}

		[DispId(2)]
		enumVerticalAlignment Vertical
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			set;
		}
	}

	[ComImport]
	[Guid("BD5AF0EB-2956-4BA5-92F7-502888E24C00")]
	public interface IXlsBorder
	{
		/// <summary>
		/// Style and Color of a single border edge; Color is a plain int.
		/// </summary>
		[DispId(1)]
		enumBorderStyle Style
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			set;
		}

		[DispId(2)]
		int Color
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			set;
		}
	}

	[ComImport]
	[Guid("E8FD0D89-D2CE-4C67-A349-52966D12FAE1")]
	public interface IXlsBorders
	{
		/// <summary>
		/// The four edges are get-only, so a border is changed through the returned IXlsBorder
		/// rather than by assigning one.
		/// </summary>
		[DispId(1)]
		IXlsBorder Top
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(2)]
		IXlsBorder Bottom
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(3)]
		IXlsBorder Left
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(4)]
		IXlsBorder Right
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[ComImport]
	[Guid("0A5F2C63-824B-41F4-A5C8-E774173C4B56")]
	public interface IXlsCell
	{
		/// <summary>
		/// HtmlLabel crosses as a BSTR in both directions.
		/// </summary>
		[DispId(1)]
		string HtmlLabel
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[ComImport]
	[Guid("14915FE7-8C95-4FB9-A9D0-35BCAD678D76")]
	public interface IXlsChart
	{
		/// <summary>
		/// DataSource is get-only; its Range is set on the returned IXlsChartDataSource.
		/// </summary>
		[DispId(1)]
		IXlsChartDataSource DataSource
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[ComImport]
	[Guid("AD89A693-0764-4475-A754-7D068EA724E5")]
	public interface IXlsChartDataSource
	{
		[DispId(1)]
		string Range
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[ComImport]
	[Guid("0BF52767-03BD-48CB-A948-DD9C63137D68")]
	public interface IXlsFont
	{
		[DispId(1)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(2)]
		double Size
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			set;
		}

		/// <summary>
		/// Bold and Italic are typed as int, not bool, and pass to the COM side unchanged.
		/// </summary>
		[DispId(3)]
		int Bold
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In]
			set;
		}

		[DispId(4)]
		int Italic
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[param: In]
			set;
		}

		[DispId(5)]
		enumUnderline Underlined
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			[param: In]
			set;
		}

		/// <summary>
		/// DispIds jump from 5 to 8 here; for late-bound calls the id each member carries counts,
		/// not its position.
		/// </summary>
		[DispId(8)]
		int Color
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[param: In]
			set;
		}
	}

	[ComImport]
	[Guid("52AF25A8-95DF-4B0E-94A0-B1E3B49887EA")]
	public interface IXlsHyperlink
	{
		/// <summary>
		/// Label is set-only, unlike Caption below, which can also be read.
		/// </summary>
		[DispId(1)]
		string Label
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Takes a sheet name as a BSTR and row and column as ints, all marked In.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void CellAnchor([In][MarshalAs(UnmanagedType.BStr)] string sheetname, [In] int row, [In] int col);

		/// <summary>
		/// Set-only int with no getter.
		/// </summary>
		[DispId(6)]
		int RenderAsHyperlink
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			set;
		}

		[DispId(8)]
		string Caption
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[ComImport]
	[Guid("80377292-BA2E-4FD9-9F0B-68EF77265F38")]
	public interface IXlsPattern
	{
		/// <summary>
		/// BackgroundColor is a read-write int, like the Color properties of IXlsBorder and
		/// IXlsFont.
		/// </summary>
		[DispId(1)]
		int BackgroundColor
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			set;
		}
	}

	[ComImport]
	[Guid("160F005C-627C-46BD-849B-2F0847EA2D6E")]
	public interface IXlsPicture
	{
		/// <summary>
		/// LeftColumn and TopCell are set-only, so a picture's position can't be read back through
		/// this interface.
		/// </summary>
		[DispId(1)]
		int LeftColumn
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			set;
		}

		[DispId(3)]
		int TopCell
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			set;
		}
	}

	[ComImport]
	[Guid("22EAFF34-C5A6-41BA-B2C2-E3565B876E45")]
	public interface IXlsPictures
	{
		/// <summary>
		/// Takes a file name as a BSTR and returns an IXlsPicture whose setters then position it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXlsPicture Add([In][MarshalAs(UnmanagedType.BStr)] string filename);
	}

	[ComImport]
	[Guid("7AF26C86-ECAE-42D9-A528-18EAC6AF382D")]
	public interface IXlsRange
	{
		/// <summary>
		/// Takes no arguments and returns an IXlsMergedCells interface pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXlsMergedCells NewMergedCells();
	}
}
