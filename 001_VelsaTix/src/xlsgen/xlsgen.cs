/*
 * These are COM interop declarations for the xlsgen library: workbook, worksheet, style and column
 * interfaces, plus the enums their members take. The runtime turns each call into a COM call. BStr
 * marks strings passed as COM BSTRs, and Interface marks returned COM interface pointers, which
 * the runtime wraps as the declared interface. Enum arguments cross as their integer values, so
 * those values must match what the library expects.
 */
namespace xlsgen
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The runtime matches this interface to the library's type by this Guid. The Guid and DispIds
    /// must stay as the COM library defines them, or calls fail at run time.
    /// </summary>
    [Guid("6A3E0242-0A6C-40CA-9136-356955976376")]
    [ComImport]
    public interface IXlsStyle
    {
        /// <summary>
        /// The getter and setter share DispId 1 because together they form one read/write COM
        /// property.
        /// </summary>
        [DispId(1)]
        string Format
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Alignment, Font, Borders and Pattern have no setter, so a style's parts are changed
        /// through the returned objects and not replaced.
        /// </summary>
        [DispId(2)]
        IXlsAlignment Alignment
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(3)]
        IXlsFont Font
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(4)]
        IXlsBorders Borders
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(5)]
        IXlsPattern Pattern
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void Apply();
    }

    [Guid("12B7B224-C026-4EB6-BA94-C49B916F7740")]
    [ComImport]
    public interface IXlsWorkbook
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXlsWorksheet AddWorksheet([In, MarshalAs(UnmanagedType.BStr)] string Name);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void Close();
        /// <summary>
        /// IndexerName sets only the metadata name of the indexer, so C# callers still write
        /// workbook[name], as XlsWorkbook does.
        /// </summary>
        [IndexerName("WorksheetByName"), DispId(5)]
        IXlsWorksheet this[[In, MarshalAs(UnmanagedType.BStr)] string Name]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Theme crosses as the enumWorkbookTheme integer: classic is 0 and modern is 1.
        /// </summary>
        [DispId(0x26)]
        enumWorkbookTheme Theme
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x26)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x26)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Values run implicitly from 0, so border_thin is 1 and border_slantedmediumdashdotted is 13.
    /// Inserting or reordering members shifts every value after that point.
    /// </summary>
    public enum enumBorderStyle
    {
        border_none,
        border_thin,
        border_medium,
        border_dashed,
        border_dotted,
        border_thick,
        border_doubles,
        border_hair,
        border_mediumdashed,
        border_thindashdotted,
        border_mediumdashdotted,
        border_thindashdotdotted,
        border_mediumdashdotdotted,
        border_slantedmediumdashdotted
    }

    /// <summary>
    /// charttype_bar2D is 0 and charttype_histogram is 32, and NewChart passes these integers
    /// unchanged.
    /// </summary>
    public enum enumChartType
    {
        charttype_bar2D,
        charttype_bar3D,
        charttype_barXYZ,
        charttype_line2D,
        charttype_line2Dmarkers,
        charttype_lineXYZ,
        charttype_pie2D,
        charttype_pie2Dwithpiebuddy,
        charttype_pie2Dwithbarbuddy,
        charttype_pie3D,
        charttype_scatter,
        charttype_scatterlines,
        charttype_scattersplines,
        charttype_area2D,
        charttype_areaXYZ,
        charttype_doughnut,
        charttype_radar,
        charttype_radarfilled,
        charttype_surface,
        charttype_contour,
        charttype_bubble2D,
        charttype_bubble3D,
        charttype_stockHighLowClose,
        charttype_stockOpenHighLowClose,
        charttype_stockVolumeHighLowClose,
        charttype_stockVolumeOpenHighLowClose,
        charttype_cylinder3D,
        charttype_cylinderXYZ,
        charttype_cone3D,
        charttype_coneXYZ,
        charttype_pyramid3D,
        charttype_pyramidXYZ,
        charttype_histogram
    }

    public enum enumExcelTargetVersion
    {
        excelversion_97,
        excelversion_2000,
        excelversion_XP,
        excelversion_2003,
        excelversion_2007,
        excelversion_PDF,
        /// <summary>
        /// Implicit values run from excelversion_97 = 0 to excelversion_PDF = 5, and
        /// excelversion_2010 = 4 equals excelversion_2007. A switch therefore cannot list both as
        /// separate cases.
        /// </summary>
        excelversion_2010 = 4,
        excelversion_XPS = 6
    }

    /// <summary>
    /// halign_normal is 0 and halign_centerselection is 6.
    /// </summary>
    public enum enumHorizontalAlignment
    {
        halign_normal,
        halign_left,
        halign_center,
        halign_right,
        halign_fill,
        halign_justify,
        halign_centerselection
    }

    public enum enumUnderline
    {
        fontunderline_none,
        fontunderline_simple,
        fontunderline_double,
        fontunderline_accounting,
        fontunderline_doubleaccounting
    }

    public enum enumVerticalAlignment
    {
        /// <summary>
        /// valign_normal and valign_center are both 1, so they compare equal, and ToString on 1 may
        /// return either name.
        /// </summary>
        valign_normal = 1,
        valign_top = 0,
        valign_center = 1,
        valign_bottom = 2,
        valign_justify = 3
    }

    public enum enumWorkbookTheme
    {
        workbooktheme_classic,
        workbooktheme_modern
    }

    [Guid("B150D9DA-1F10-4850-9ABB-76D9954796EE")]
    [ComImport]
    public interface IXlsWorksheet
    {
        /// <summary>
        /// The Label indexer reads and writes one cell's text by row and column. Its getter and
        /// setter share DispId 1.
        /// </summary>
        [IndexerName("Label"), DispId(1)]
        string this[[In] int row, [In] int col]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// C# cannot declare a named property that takes parameters, so the COM Float property
        /// appears as two methods sharing DispId 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3), SpecialName]
        void set_Float([In] int row, [In] int col, [In] double f);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3), SpecialName]
        double get_Float([In] int row, [In] int col);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXlsStyle NewStyle();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXlsHyperlink NewHyperlink();
        /// <summary>
        /// Only a setter is declared, so a hyperlink built with NewHyperlink can be attached to a
        /// cell here but not read back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12), SpecialName]
        void set_Hyperlink([In] int row, [In] int col, [In, MarshalAs(UnmanagedType.Interface)] IXlsHyperlink p2);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXlsRange NewRange([In, MarshalAs(UnmanagedType.BStr)] string cellrange);
        /// <summary>
        /// Like Float, Columns and AreaToRangeR1C1 are COM property getters with parameters,
        /// declared as plain methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2a), SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXlsWorksheetColumns get_Columns([In, MarshalAs(UnmanagedType.BStr)] string Range);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2e), SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_AreaToRangeR1C1([In] int row1, [In] int col1, [In] int row2, [In] int col2);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x36)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXlsChart NewChart([In] enumChartType Type, [In] int row1, [In] int col1, [In] int row2, [In] int col2);
        /// <summary>
        /// DispId 60 is decimal, the same value as 0x3c.
        /// </summary>
        [DispId(60)]
        IXlsPictures Pictures
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(60)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// get_Cell returns a separate cell object for one row and column.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x4d), SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXlsCell get_Cell([In] int row, [In] int col);
    }

    /// <summary>
    /// Deriving from IXlsWsFormat gives the column wrapper the members declared there as well.
    /// </summary>
    [Guid("CEA990B2-A9DC-4181-8692-511C0771C2FD")]
    [ComImport]
    public interface IXlsWorksheetColumns : IXlsWsFormat
    {
        /// <summary>
        /// AutoFit is a read/write int property and uses the same get/set pattern as the other
        /// properties.
        /// </summary>
        [DispId(2)]
        int AutoFit
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
            [param: In]
            set;
        }
    }
}
