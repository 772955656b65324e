/*
 * Declares the managed view of a COM server interface through which the program drives survey
 * analysis. It covers loading, reloading and unloading surveys, listing questions, responses,
 * levels, waves, languages, sub-populations, weightings and profiles, running counts, statistics,
 * tables and scripts, and reading paged raw data. Each method and property accessor is marked
 * InternalCall, so the runtime forwards the call to the COM object and marshals the arguments.
 * Most parameters are typed object and cross as VARIANTs, with results coming back through out
 * parameters the caller must cast. Settings such as FilePath, DataDirectory, UserId, LanguageId
 * and SubPopulationID are properties held on the COM object between calls.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DorreVan
{
	/// <summary>
	/// The GUID must equal the interface ID the server exposes, because casting a COM object to
	/// this interface performs QueryInterface with it and throws InvalidCastException if the ID is
	/// refused. With no InterfaceType attribute the interface is treated as dual and called through
	/// its vtable, which follows IDispatch's slots in declaration order. Moving, inserting or
	/// removing a member, or an accessor, shifts every later slot and sends calls to the wrong
	/// server method.
	/// </summary>
	[GuidAttribute("0A8AB94D-3850-4769-97AC-BB7A3D47B4A2")]
	[ComImport]
	public interface IAnalyse
	{
		/// <summary>
		/// The short is the server's return value. Because PreserveSig is not set, a failing
		/// HRESULT never reaches the caller as a number; the runtime raises it as a COMException
		/// instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		short Init();

		/// <summary>
		/// The getter and setter share DispId 2 but take separate vtable slots, getter first, so
		/// the pair must keep this order.
		/// </summary>
		[DispId(2)]
		string FilePath
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			// The managed string is copied into a new BSTR for the call, and a null string crosses
			// as a null BSTR.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The VARIANT type of each object argument follows the boxed runtime type. A boxed int
		/// arrives as a 4-byte integer variant and a boxed short as a 2-byte one, so the server can
		/// see the difference. A null reference arrives as an empty VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		short CreateXMLBranch([In][MarshalAs(UnmanagedType.Struct)] object nNode, [In][MarshalAs(UnmanagedType.Struct)] object nShowBranch, [In][MarshalAs(UnmanagedType.Struct)] object isResponse, [In][MarshalAs(UnmanagedType.BStr)] string strFilePath);

		/// <summary>
		/// Nothing goes in and four VARIANTs come out. Each arrives as object holding whatever type
		/// the server put in the VARIANT, so every one must be cast before use.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void GetQuestionList([MarshalAs(UnmanagedType.Struct)] out object nQuestionCount, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrIndents, [MarshalAs(UnmanagedType.Struct)] out object arrTypes);

		/// <summary>
		/// Takes one VARIANT selecting the question and returns four outputs, including a
		/// per-response arrCounts that the next method leaves out.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void GetResponseList([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [MarshalAs(UnmanagedType.Struct)] out object nResponseCount, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrCounts, [MarshalAs(UnmanagedType.Struct)] out object arrCodes);

		/// <summary>
		/// Same input as GetResponseList but without the arrCounts output, so a caller switching
		/// between the two must drop that argument and shift the later ones.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void GetResponseListWithoutCount([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [MarshalAs(UnmanagedType.Struct)] out object nResponseCount, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrCodes);

		[DispId(7)]
		string XMLPath
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Typed as short rather than object, so the value crosses as a plain 16-bit integer with
		/// no VARIANT wrapping.
		/// </summary>
		[DispId(8)]
		short UseCompletedDataOnly
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[param: In]
			set;
		}

		/// <summary>
		/// Only a getter is declared, so the property is read-only from managed code and occupies a
		/// single vtable slot.
		/// </summary>
		[DispId(9)]
		string LastError
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// A plain 16-bit value like UseCompletedDataOnly, with getter and setter sharing DispId
		/// 10.
		/// </summary>
		[DispId(10)]
		short CaptionType
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(10)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(10)]
			[param: In]
			set;
		}

		/// <summary>
		/// Has the same four-output shape as GetProfileList, a count followed by codes, names and
		/// creators.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		void GetSubPopulationList([MarshalAs(UnmanagedType.Struct)] out object Count, [MarshalAs(UnmanagedType.Struct)] out object arrCodes, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrCreatedBy);

		/// <summary>
		/// Returns three VARIANTs: a count, codes and names, one fewer than the sub-population
		/// list.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		void GetWeightingList([MarshalAs(UnmanagedType.Struct)] out object pnCount, [MarshalAs(UnmanagedType.Struct)] out object parrCodes, [MarshalAs(UnmanagedType.Struct)] out object parrNames);

		/// <summary>
		/// nLevel, nCodeChamp and nCodeRedressement sit just before the outputs here. They recur in
		/// that order in DoCrossCounts, DoCrossProfile, DoStats and DoTable, so callers can reuse
		/// the same boxed values across these methods.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		short DoFlatCounts([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [In][MarshalAs(UnmanagedType.Struct)] object nResponseCount, [In][MarshalAs(UnmanagedType.Struct)] object arrResponses, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [In][MarshalAs(UnmanagedType.Struct)] object nCodeChamp, [In][MarshalAs(UnmanagedType.Struct)] object nCodeRedressement, [MarshalAs(UnmanagedType.Struct)] out object arrResults, [MarshalAs(UnmanagedType.Struct)] out object arrBase);

		/// <summary>
		/// Pairs with GetQuestionFromKey: this maps a question argument to a key VARIANT, and the
		/// next method maps a key back to a question.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		void GetKeyFromQuestion([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [MarshalAs(UnmanagedType.Struct)] out object strKey);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(15)]
		void GetQuestionFromKey([In][MarshalAs(UnmanagedType.Struct)] object strKey, [MarshalAs(UnmanagedType.Struct)] out object nQuestion);

		/// <summary>
		/// Takes the DoFlatCounts question, response-count and response triple twice, once with the
		/// Lig suffix and once with the Col suffix, then the shared level and code arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(16)]
		short DoCrossCounts([In][MarshalAs(UnmanagedType.Struct)] object nQuestionLig, [In][MarshalAs(UnmanagedType.Struct)] object nResponseCountLig, [In][MarshalAs(UnmanagedType.Struct)] object arrResponsesLig, [In][MarshalAs(UnmanagedType.Struct)] object nQuestionCol, [In][MarshalAs(UnmanagedType.Struct)] object nResponseCountCol, [In][MarshalAs(UnmanagedType.Struct)] object arrResponsesCol, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [In][MarshalAs(UnmanagedType.Struct)] object nCodeChamp, [In][MarshalAs(UnmanagedType.Struct)] object nCodeRedressement, [MarshalAs(UnmanagedType.Struct)] out object arrResults, [MarshalAs(UnmanagedType.Struct)] out object arrBase);

		/// <summary>
		/// Takes line and column profiles instead of single questions and returns the table with
		/// its dimensions, spans and cell types as separate VARIANTs, which the caller must read
		/// together.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(17)]
		short DoCrossProfile([In][MarshalAs(UnmanagedType.Struct)] object arrProfileLig, [In][MarshalAs(UnmanagedType.Struct)] object arrProfileCol, [In][MarshalAs(UnmanagedType.Struct)] object arrCalculations, [In][MarshalAs(UnmanagedType.Struct)] object arrCalculationNames, [In][MarshalAs(UnmanagedType.Struct)] object nTotalType, [In][MarshalAs(UnmanagedType.Struct)] object nMergeType, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [In][MarshalAs(UnmanagedType.Struct)] object nCodeChamp, [In][MarshalAs(UnmanagedType.Struct)] object nCodeRedressement, [MarshalAs(UnmanagedType.Struct)] out object nLines, [MarshalAs(UnmanagedType.Struct)] out object nColumns, [MarshalAs(UnmanagedType.Struct)] out object arrTable, [MarshalAs(UnmanagedType.Struct)] out object arrLigSpan, [MarshalAs(UnmanagedType.Struct)] out object arrColSpan, [MarshalAs(UnmanagedType.Struct)] out object arrCellType);

		/// <summary>
		/// Seven VARIANT inputs control the search and the only output is arrQuestions. Flags such
		/// as isExactMatch go by the boxed type too, so a boxed bool and a boxed int arrive as
		/// different variant types.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(18)]
		void FindString([In][MarshalAs(UnmanagedType.Struct)] object strString, [In][MarshalAs(UnmanagedType.Struct)] object nWhere, [In][MarshalAs(UnmanagedType.Struct)] object isExactMatch, [In][MarshalAs(UnmanagedType.Struct)] object isCaseSensitive, [In][MarshalAs(UnmanagedType.Struct)] object nIn, [In][MarshalAs(UnmanagedType.Struct)] object nQuestionClass, [In][MarshalAs(UnmanagedType.Struct)] object nVersion, [MarshalAs(UnmanagedType.Struct)] out object arrQuestions);

		/// <summary>
		/// The SubPopulation is passed as an interface pointer and the int result comes back as the
		/// method's return value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(19)]
		int SaveSubPopulation([In][MarshalAs(UnmanagedType.Interface)] SubPopulation iPop);

		/// <summary>
		/// On return iiPop holds a runtime-callable wrapper for the object the server hands back,
		/// alongside the short status.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(20)]
		short ReadSubPopulation([In][MarshalAs(UnmanagedType.Struct)] object nCode, [MarshalAs(UnmanagedType.Interface)] out SubPopulation iiPop);

		[DispId(21)]
		int UserId
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(21)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(21)]
			[param: In]
			set;
		}

		/// <summary>
		/// Unlike GetKeyFromQuestion, the caption comes back directly as a BSTR converted to a
		/// managed string, not through an out VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(22)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetQuestionCaption([In][MarshalAs(UnmanagedType.Struct)] object nQuestion);

		[DispId(23)]
		string DataDirectory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(23)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(23)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Typed as int, so it crosses as a 32-bit integer; IsShowNA has the same shape.
		/// </summary>
		[DispId(24)]
		int IsShowNR
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(24)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(24)]
			[param: In]
			set;
		}

		[DispId(25)]
		int IsShowNA
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(25)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(25)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(26)]
		short DeleteSubPopulation([In][MarshalAs(UnmanagedType.Struct)] object nCode);

		/// <summary>
		/// Has the same trailing level and code arguments as DoFlatCounts but returns a single
		/// arrResults and no base.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(27)]
		short DoStats([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [In][MarshalAs(UnmanagedType.Struct)] object nCodeChamp, [In][MarshalAs(UnmanagedType.Struct)] object nCodeRedressement, [MarshalAs(UnmanagedType.Struct)] out object arrResults);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(28)]
		void GetMRUQuestions([MarshalAs(UnmanagedType.Struct)] out object arrQuestions);

		/// <summary>
		/// Takes one question VARIANT and returns caption, indent and type, the per-question
		/// counterpart of the outputs of GetQuestionList.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(29)]
		short GetQuestionInformation([In][MarshalAs(UnmanagedType.Struct)] object varQuestion, [MarshalAs(UnmanagedType.Struct)] out object varCaption, [MarshalAs(UnmanagedType.Struct)] out object varIndent, [MarshalAs(UnmanagedType.Struct)] out object varType);

		[DispId(30)]
		int PackageId
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(30)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(30)]
			[param: In]
			set;
		}

		/// <summary>
		/// Returns the same caption, indent and type triple as GetQuestionList, for the package
		/// given in nPackageId.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(31)]
		void GetPackageContent([In][MarshalAs(UnmanagedType.Struct)] object nPackageId, [MarshalAs(UnmanagedType.Struct)] out object arrQuestionList, [MarshalAs(UnmanagedType.Struct)] out object arrCaptions, [MarshalAs(UnmanagedType.Struct)] out object arrIndents, [MarshalAs(UnmanagedType.Struct)] out object arrTypes);

		/// <summary>
		/// Reports the result type, an error code and an error start and length for the script;
		/// nothing is returned by value, so failures in the script itself show only in these
		/// outputs.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(32)]
		void VerifyScript([In][MarshalAs(UnmanagedType.Struct)] object strScript, [MarshalAs(UnmanagedType.Struct)] out object nResultType, [MarshalAs(UnmanagedType.Struct)] out object nErrorCode, [MarshalAs(UnmanagedType.Struct)] out object nErrorStart, [MarshalAs(UnmanagedType.Struct)] out object nErrorLength);

		/// <summary>
		/// Has the same inputs and error outputs as VerifyScript plus arrResult; RunScriptCount has
		/// this same signature under a different DispId.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(33)]
		void RunScript([In][MarshalAs(UnmanagedType.Struct)] object strScript, [MarshalAs(UnmanagedType.Struct)] out object nResultType, [MarshalAs(UnmanagedType.Struct)] out object nErrorCode, [MarshalAs(UnmanagedType.Struct)] out object nErrorStart, [MarshalAs(UnmanagedType.Struct)] out object nErrorLength, [MarshalAs(UnmanagedType.Struct)] out object arrResult);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(34)]
		void GetQuestionClassList([MarshalAs(UnmanagedType.Struct)] out object nCount, [MarshalAs(UnmanagedType.Struct)] out object arrIds, [MarshalAs(UnmanagedType.Struct)] out object arrNames);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(35)]
		void GetVersionList([MarshalAs(UnmanagedType.Struct)] out object nCount, [MarshalAs(UnmanagedType.Struct)] out object arrIds, [MarshalAs(UnmanagedType.Struct)] out object arrLongCaptions, [MarshalAs(UnmanagedType.Struct)] out object arrShortCaptions);

		/// <summary>
		/// Extends DoCrossProfile with arrProfileEdge and nBrushingCalculation inputs and an
		/// arrBrushingTable output. The out list here is longer by one, so arguments cannot be
		/// passed positionally between the two.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(36)]
		short DoTable([In][MarshalAs(UnmanagedType.Struct)] object arrProfileLig, [In][MarshalAs(UnmanagedType.Struct)] object arrProfileCol, [In][MarshalAs(UnmanagedType.Struct)] object arrProfileEdge, [In][MarshalAs(UnmanagedType.Struct)] object arrCalculations, [In][MarshalAs(UnmanagedType.Struct)] object arrCalculationNames, [In][MarshalAs(UnmanagedType.Struct)] object nBrushingCalculation, [In][MarshalAs(UnmanagedType.Struct)] object nTotalType, [In][MarshalAs(UnmanagedType.Struct)] object nMergeType, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [In][MarshalAs(UnmanagedType.Struct)] object nCodeChamp, [In][MarshalAs(UnmanagedType.Struct)] object nCodeRedressement, [MarshalAs(UnmanagedType.Struct)] out object nLines, [MarshalAs(UnmanagedType.Struct)] out object nColumns, [MarshalAs(UnmanagedType.Struct)] out object arrTable, [MarshalAs(UnmanagedType.Struct)] out object arrBrushingTable, [MarshalAs(UnmanagedType.Struct)] out object arrLigSpan, [MarshalAs(UnmanagedType.Struct)] out object arrColSpan, [MarshalAs(UnmanagedType.Struct)] out object arrCellType);

		/// <summary>
		/// Returns an int from the server, unlike the short status of ReadProfile and
		/// DeleteProfile.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(37)]
		int SaveProfile([In][MarshalAs(UnmanagedType.Struct)] object nId, [In][MarshalAs(UnmanagedType.Struct)] object strName, [In][MarshalAs(UnmanagedType.Struct)] object arrProfile, [In][MarshalAs(UnmanagedType.Struct)] object nApplyTo);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(38)]
		void GetProfileList([MarshalAs(UnmanagedType.Struct)] out object Count, [MarshalAs(UnmanagedType.Struct)] out object arrCodes, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrCreatedBy);

		/// <summary>
		/// Returns name, profile, apply-to and user id through outputs, mirroring the inputs of
		/// SaveProfile plus nUserId.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(39)]
		short ReadProfile([In][MarshalAs(UnmanagedType.Struct)] object nCode, [MarshalAs(UnmanagedType.Struct)] out object strName, [MarshalAs(UnmanagedType.Struct)] out object arrProfile, [MarshalAs(UnmanagedType.Struct)] out object nApplyTo, [MarshalAs(UnmanagedType.Struct)] out object nUserId);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(40)]
		short DeleteProfile([In][MarshalAs(UnmanagedType.Struct)] object nCode);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(41)]
		void GetDevelopedQuestions([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [In][MarshalAs(UnmanagedType.Struct)] object nTargetLevel, [MarshalAs(UnmanagedType.Struct)] out object arrQuestions);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(42)]
		short ReloadAllSurveys();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(43)]
		short ReloadCurrentSurvey();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(44)]
		short ReloadUserInformation();

		[DispId(45)]
		string IPAddress
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(45)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(45)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Takes its whole definition as one CrossTabDef interface pointer and returns all tables
		/// in a single VARIANT; DoTablesFromXML takes the same kind of request as a BSTR instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(46)]
		short DoTables([In][MarshalAs(UnmanagedType.Interface)] CrossTabDef iDef, [MarshalAs(UnmanagedType.Struct)] out object arrTables);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(47)]
		void GetLevelList([MarshalAs(UnmanagedType.Struct)] out object nLevelCount, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrIndents);

		/// <summary>
		/// Returns the level as a plain int rather than through an out VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(48)]
		int GetQuestionLevel([In][MarshalAs(UnmanagedType.Struct)] object nQuestion);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(49)]
		void GetCalculatedQuestionList([MarshalAs(UnmanagedType.Struct)] out object nCount, [MarshalAs(UnmanagedType.Struct)] out object arrCodes, [MarshalAs(UnmanagedType.Struct)] out object arrIndices, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrCreatedBy);

		/// <summary>
		/// Uses the same save, read and delete pattern as the sub-population and profile members,
		/// here with a CalculatedQuestion interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(50)]
		int SaveCalculatedQuestion([In][MarshalAs(UnmanagedType.Interface)] CalculatedQuestion iQuestion);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(51)]
		short ReadCalculatedQuestion([In][MarshalAs(UnmanagedType.Struct)] object nCode, [MarshalAs(UnmanagedType.Interface)] out CalculatedQuestion iiQuestion);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(52)]
		short DeleteCalculatedQuestion([In][MarshalAs(UnmanagedType.Struct)] object nCode);

		/// <summary>
		/// Returns an int; CreateTemporarySubPopulationEx adds an lBaseSubPopulations VARIANT after
		/// the same SubPopulation argument.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(53)]
		int CreateTemporarySubPopulation([In][MarshalAs(UnmanagedType.Interface)] SubPopulation iPop);

		/// <summary>
		/// The survey id is a plain int, not a VARIANT, so boxing rules do not apply here.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(54)]
		short LoadNewSurvey([In] int nSurveyId);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(55)]
		short GetOpenResponses([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [MarshalAs(UnmanagedType.Struct)] out object ResponseCount, [MarshalAs(UnmanagedType.Struct)] out object arrResponses);

		/// <summary>
		/// Reports the result size as separate line and column outputs, where GetNumericResponses
		/// reports lines only.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(56)]
		short GetClosedResponses([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [MarshalAs(UnmanagedType.Struct)] out object pnLines, [MarshalAs(UnmanagedType.Struct)] out object pnColumns, [MarshalAs(UnmanagedType.Struct)] out object arrResponses);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(57)]
		short GetNumericResponses([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [MarshalAs(UnmanagedType.Struct)] out object pnLines, [MarshalAs(UnmanagedType.Struct)] out object arrResponses);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(58)]
		void RunScriptCount([In][MarshalAs(UnmanagedType.Struct)] object strScript, [MarshalAs(UnmanagedType.Struct)] out object nResultType, [MarshalAs(UnmanagedType.Struct)] out object nErrorCode, [MarshalAs(UnmanagedType.Struct)] out object nErrorStart, [MarshalAs(UnmanagedType.Struct)] out object nErrorLength, [MarshalAs(UnmanagedType.Struct)] out object arrResult);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(59)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetQuestionShortcut([In][MarshalAs(UnmanagedType.Struct)] object nQuestion);

		/// <summary>
		/// Read and written as a plain 32-bit integer; the unit is not stated in the interface.
		/// </summary>
		[DispId(60)]
		int TimeOutDuration
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(60)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(60)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61)]
		void VerifyResponseScript([In][MarshalAs(UnmanagedType.Struct)] object strScript, [In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [MarshalAs(UnmanagedType.Struct)] out object nErrorCode, [MarshalAs(UnmanagedType.Struct)] out object nErrorStart, [MarshalAs(UnmanagedType.Struct)] out object nErrorLength);

		/// <summary>
		/// Returns seven parallel VARIANTs, a count followed by six per-wave lists, which must be
		/// indexed together.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(62)]
		void GetWaveList([MarshalAs(UnmanagedType.Struct)] out object nCount, [MarshalAs(UnmanagedType.Struct)] out object arrIds, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrStarts, [MarshalAs(UnmanagedType.Struct)] out object arrEnds, [MarshalAs(UnmanagedType.Struct)] out object arrMidpoints, [MarshalAs(UnmanagedType.Struct)] out object arrInterviews);

		[DispId(63)]
		string Waves
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(63)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(63)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The three outputs are out strings marshalled as BSTR, so they arrive as managed strings
		/// with no cast needed.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(64)]
		short GetQuestionCaptions([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [MarshalAs(UnmanagedType.BStr)] out string strShorcut, [MarshalAs(UnmanagedType.BStr)] out string strLongCaption, [MarshalAs(UnmanagedType.BStr)] out string strShortCaption);

		[DispId(65)]
		int LanguageId
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(65)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(65)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(66)]
		void GetLanguageList([MarshalAs(UnmanagedType.Struct)] out object nCount, [MarshalAs(UnmanagedType.Struct)] out object arrIds, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrAbbs);

		/// <summary>
		/// Level, population and weighting ids go in as VARIANTs, and pvarWeights is the only data
		/// output besides the short status.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(67)]
		short GetWeights([In][MarshalAs(UnmanagedType.Struct)] object varLevel, [In][MarshalAs(UnmanagedType.Struct)] object varPopulationId, [In][MarshalAs(UnmanagedType.Struct)] object varWeightingId, [MarshalAs(UnmanagedType.Struct)] out object pvarWeights);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(68)]
		short GetQuestionModalities([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [MarshalAs(UnmanagedType.Struct)] out object arrModalities);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(69)]
		short DoTablesFromXML([In][MarshalAs(UnmanagedType.BStr)] string strXML, [MarshalAs(UnmanagedType.Struct)] out object arrTables);

		[DispId(70)]
		int ServerPort
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(70)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(70)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(71)]
		short UnloadSurvey([In] int lSurveyID);

		/// <summary>
		/// Both reload methods take the survey id as a plain int first, then the object to reload
		/// as an interface pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(72)]
		short ReloadSubPopulation([In] int lSurveyID, [In][MarshalAs(UnmanagedType.Interface)] SubPopulation iPop);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(73)]
		short ReloadCalculatedQuestion([In] int lSurveyID, [In][MarshalAs(UnmanagedType.Interface)] CalculatedQuestion iQuestion);

		/// <summary>
		/// The ProfileQuestion goes in and nothing comes out except the short, so any result must
		/// come back through that object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(74)]
		short GetQuestionIntervals([In][MarshalAs(UnmanagedType.Interface)] ProfileQuestion iQuestion, [In] short nIntervalCount);

		/// <summary>
		/// Page size and index go in as VARIANTs. TotalCount and ResponseCount come back
		/// separately, so a caller can tell the full total from the number in the current page.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(75)]
		short GetPagedOpenResponses([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [In][MarshalAs(UnmanagedType.Struct)] object nLevel, [In][MarshalAs(UnmanagedType.Struct)] object nSubPopulationID, [In][MarshalAs(UnmanagedType.Struct)] object nPageSize, [In][MarshalAs(UnmanagedType.Struct)] object nPageIndex, [MarshalAs(UnmanagedType.Struct)] out object TotalCount, [MarshalAs(UnmanagedType.Struct)] out object ResponseCount, [MarshalAs(UnmanagedType.Struct)] out object arrResponses);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(76)]
		int GetLevelID([In][MarshalAs(UnmanagedType.Struct)] object nLevel);

		/// <summary>
		/// Unlike the paged response methods, the sub-population, level and page arguments here are
		/// plain ints, and the int result is the method's return value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(77)]
		int GetPagedData([In][MarshalAs(UnmanagedType.Struct)] object arrQuestions, [In] int lSubPopulationId, [In] int nLevel, [In] int lPageSize, [In] int lPageIndex, [MarshalAs(UnmanagedType.Struct)] out object arrData);

		/// <summary>
		/// Extends GetPagedData with an order-by BSTR and an lOptions int placed before arrData.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(78)]
		int GetPagedDataEx([In][MarshalAs(UnmanagedType.Struct)] object arrQuestions, [In] int lSubPopulationId, [In] int nLevel, [In] int lPageSize, [In] int lPageIndex, [In][MarshalAs(UnmanagedType.BStr)] string strOrderBy, [In] int lOptions, [MarshalAs(UnmanagedType.Struct)] out object arrData);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(79)]
		int InvertSurvey([In][MarshalAs(UnmanagedType.Struct)] object nInversionType);

		/// <summary>
		/// The single argument is a by-value VARIANT; by-value parameters cross into the call only,
		/// so the server cannot change the caller's value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(80)]
		int GetInversionDone([MarshalAs(UnmanagedType.Struct)] object nInversionID);

		/// <summary>
		/// The Survey is passed in rather than returned, so the caller supplies the instance the
		/// server works with.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(81)]
		short GetSurveyInformation([In] int nSurveyId, [In][MarshalAs(UnmanagedType.Interface)] Survey pSurvey);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(82)]
		short ReloadSurveyData([In] int nSurveyId);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(83)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetKeyFromShortcut([In][MarshalAs(UnmanagedType.Struct)] object nQuestion);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(84)]
		int CreateTemporarySubPopulationEx([In][MarshalAs(UnmanagedType.Interface)] SubPopulation iPop, [In][MarshalAs(UnmanagedType.Struct)] object lBaseSubPopulations);

		/// <summary>
		/// Has the VerifyScript outputs but adds a plain int nCalcCount between the script and the
		/// outputs.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(85)]
		void VerifyArithmeticScript([In][MarshalAs(UnmanagedType.Struct)] object strScript, [In] int nCalcCount, [MarshalAs(UnmanagedType.Struct)] out object nResultType, [MarshalAs(UnmanagedType.Struct)] out object nErrorCode, [MarshalAs(UnmanagedType.Struct)] out object nErrorStart, [MarshalAs(UnmanagedType.Struct)] out object nErrorLength);

		[DispId(86)]
		int PortfolioQueryID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(86)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(86)]
			[param: In]
			set;
		}

		[DispId(87)]
		string Scenarios
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(87)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(87)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(88)]
		void GetVisibleQuestionList([MarshalAs(UnmanagedType.Struct)] out object nQuestionCount, [MarshalAs(UnmanagedType.Struct)] out object arrIndexes, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrIndents, [MarshalAs(UnmanagedType.Struct)] out object arrTypes);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(89)]
		void GetVisibleResponseList([In][MarshalAs(UnmanagedType.Struct)] object nQuestion, [MarshalAs(UnmanagedType.Struct)] out object nResponseCount, [MarshalAs(UnmanagedType.Struct)] out object arrIndexes, [MarshalAs(UnmanagedType.Struct)] out object arrNames, [MarshalAs(UnmanagedType.Struct)] out object arrCodes);

		/// <summary>
		/// Takes and returns plain ints, with no VARIANT wrapping on either side.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(90)]
		int IsQuestionVisibleByUser(int nQuestion);

		/// <summary>
		/// Has the VerifyScript outputs with an extra strType VARIANT before them.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(91)]
		void VerifyScriptByType([In][MarshalAs(UnmanagedType.Struct)] object strScript, [In][MarshalAs(UnmanagedType.Struct)] object strType, [MarshalAs(UnmanagedType.Struct)] out object nResultType, [MarshalAs(UnmanagedType.Struct)] out object nErrorCode, [MarshalAs(UnmanagedType.Struct)] out object nErrorStart, [MarshalAs(UnmanagedType.Struct)] out object nErrorLength);

		[DispId(92)]
		int SubPopulationID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(92)]
			get;

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(92)]
			[param: In]
			set;
		}

		/// <summary>
		/// Takes the question as a plain int and a Question interface pointer supplied by the
		/// caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(93)]
		short GetQuestion([In] int nQuestion, [In][MarshalAs(UnmanagedType.Interface)] Question pQuestion);

		/// <summary>
		/// Returns a count followed by parallel ids, captions and descriptions, the same pattern as
		/// the other list methods.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(94)]
		void GetTagList([MarshalAs(UnmanagedType.Struct)] out object nCount, [MarshalAs(UnmanagedType.Struct)] out object arrIds, [MarshalAs(UnmanagedType.Struct)] out object arrCaptions, [MarshalAs(UnmanagedType.Struct)] out object arrDescriptions);
	}
}
