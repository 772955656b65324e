/*
 * Declares managed COM interop interfaces. Every call on them is forwarded by the .NET runtime to
 * an unmanaged object through a runtime callable wrapper. Strings cross as BSTR and object
 * arguments cross as COM interface pointers. No member has a managed body, since every accessor
 * and method is marked InternalCall. The Guid on each interface is the interface id asked for when
 * a COM object is cast to it. No InterfaceType is given, so each interface is dual: declaration
 * order fixes vtable slots and DispId fixes late-bound dispatch ids. The interfaces hold no state;
 * all values live in the COM objects.
 */
namespace DorreVan
{
  using System;
  using System.Collections;
  using System.Diagnostics.CodeAnalysis;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;

    /// <summary>
    /// The Guid must equal the IID of the unmanaged interface, or casting a COM object to this type
    /// throws InvalidCastException.
    /// </summary>
    [ComImport, Guid("40EF4EAA-6500-4680-B6A0-DDE3FBC8D1A4")]
    public interface IModality
    {
        /// <summary>
        /// Keep members in this order: as a dual interface, each accessor takes the next vtable
        /// slot, so inserting or moving a member shifts every later call onto the wrong native
        /// function.
        /// </summary>
        [DispId(1)]
        int lId { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(2)]
        double dFactor { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        /// <summary>
        /// With BStr marshaling on both accessors, the getter's returned BSTR becomes a managed
        /// string and the setter's string is sent as a BSTR.
        /// </summary>
        [DispId(3)]
        string strEntryCode { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(4)]
        string strDefaultCaption { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Dispatch ids need not be contiguous (5 sits among the properties, and 6 and 8 are unused
        /// here), but each must match the id the COM type exposes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCaption([In] int lLanguageID);
        /// <summary>
        /// Declared as short, a 16-bit COM integer; widening it to int would change the native
        /// signature the vtable slot expects.
        /// </summary>
        [DispId(7)]
        short nBaseType { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(9)]
        int lIndex { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    /// <summary>
    /// The is-prefixed members are plain int values rather than bool, so the number set here is
    /// passed to the COM object unchanged.
    /// </summary>
    [ComImport, Guid("548C3DB5-D46D-4AD4-B808-63266DCF055F")]
    public interface _NumberFormatting
    {
        [DispId(1)]
        short nDigits { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(2)]
        int isParenthesis { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(3)]
        int isPercentage { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(5)]
        int isBlankForZero { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(6)]
        string strBlank { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(7)]
        int isBlankForSmall { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(8)]
        string strSmallBlank { [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(9)]
        double dSmallThreshold { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(13)]
        int isUseDefault { [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    /// <summary>
    /// Because it extends IEnumerable, a foreach over this collection gets its enumerator from the
    /// COM object through the interop layer.
    /// </summary>
    [DefaultMember("Item"), ComImport, Guid("EA505EB5-9897-4DA9-8DB7-26272E959088")]
    public interface _ProfileQuestions : IEnumerable
    {
        /// <summary>
        /// The question is passed as a COM interface pointer, per UnmanagedType.Interface.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] ProfileQuestion pVal);
    }

    [Guid("8D446042-E1AD-4D6F-B068-F8F9FE771F05"), ComImport]
    public interface _SubCalculation
    {
        [DispId(1)]
        int nCalcCode { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        /// <summary>
        /// lswuRun crosses as an interface pointer in both directions, and the getter hands back a
        /// wrapper around the COM object.
        /// </summary>
        [DispId(2)]
        LSWU lswuRun { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void CopyObject([In, MarshalAs(UnmanagedType.Interface)] SubCalculation iSub);
    }

    [Guid("EDC7638F-B301-48BB-87C5-86DCF28DECF6"), ComImport]
    public interface _SubPopulation
    {
        [DispId(1)]
        int lId { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(2)]
        string strName { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(3)]
        short nApplyTo { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(4)]
        int lOwnerId { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(5)]
        short nType { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(6)]
        string strScript { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(7)]
        string strDescription { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Only getters are declared, so these values can be read but never set through this interface;
    /// the marshaler converts the DateTime members from COM DATE values.
    /// </summary>
    [Guid("B77642AA-43EB-41F3-BC16-8C7F4D3F15EC"), ComImport]
    public interface _Survey
    {
        [DispId(1)]
        int lQuestionCount { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(2)]
        int lInterviewCount { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(3)]
        DateTime timLoadData { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(4)]
        short isInverted { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(5)]
        short nState { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(7)]
        DateTime timLoadSurvey { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(9)]
        short isInverting { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(10)]
        int lInversionProgression { [DispId(10), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(11)]
        int lCalculatedCount { [DispId(11), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
