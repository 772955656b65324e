// Stand-in for the analysis engine, an outside COM server (DorreVan): the value objects that the
// code fills and hands to the engine, or reads back from it, as plain managed classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace DorreVan
{
	/// <summary>Copies the settable properties of one engine object onto another (CopyObject).</summary>
	internal static class EngineObject
	{
		internal static void Copy(object from, object to)
		{
			if (from == null) return;
			foreach (PropertyInfo p in to.GetType().GetProperties())
				if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
					p.SetValue(to, p.GetValue(from, null), null);
		}
	}

	/// <summary>
	/// Base of the engine's collections, indexed from 1 as the engine does. An index past the end
	/// adds empty items up to it: a calculation's sub-calculation slots are filled through it.
	/// </summary>
	public class EngineCollection<T> : IEnumerable where T : class, new()
	{
		internal readonly List<T> List = new List<T>();

		public void Add(T item) { List.Add(item); }

		public int Count { get { return List.Count; } }

		public T this[int index] { get { while (List.Count < index) List.Add(new T()); return List[index - 1]; } }

		public IEnumerator GetEnumerator() { return List.GetEnumerator(); }

		protected void CopyFrom(EngineCollection<T> other)
		{
			List.Clear();
			if (other != null) List.AddRange(other.List);
		}
	}

	public class LSWU
	{
		public int lSubPopulationId { get; set; }
		public int lUniverseId { get; set; }
		public int lWeightingId { get; set; }
		public int nLevel { get; set; }
		public void CopyObject(LSWU iLswu) { EngineObject.Copy(iLswu, this); }
	}

	/// <summary>The engine's coclass of an LSWU, under the name the interop gives it.</summary>
	public class LSWUClass : LSWU
	{
	}

	public class Formatting
	{
		public int isBold { get; set; }
		public int isItalic { get; set; }
		public int isUnderline { get; set; }
		public int nForeColor { get; set; }
		public int nBackColor { get; set; }
		public void CopyObject(Formatting iFormat) { EngineObject.Copy(iFormat, this); }
	}

	/// <summary>Number format of a calculation.</summary>
	public class NumberFormattingClass : _NumberFormatting
	{
		public NumberFormattingClass() { isUseDefault = 1; }
		public short nDigits { get; set; }
		public int isParenthesis { get; set; }
		public int isPercentage { get; set; }
		public int isBlankForZero { get; set; }
		public string strBlank { get; set; }
		public int isBlankForSmall { get; set; }
		public string strSmallBlank { get; set; }
		public double dSmallThreshold { get; set; }
		public int isUseDefault { get; set; }
	}

	public class ModalityClass : IModality
	{
		public int lId { get; set; }
		public double dFactor { get; set; }
		public string strEntryCode { get; set; }
		public string strDefaultCaption { get; set; }
		public string GetCaption(int lLanguageID) { return strDefaultCaption; }
		public short nBaseType { get; set; }
		public int lIndex { get; set; }
	}

	public class SubPopulation : _SubPopulation
	{
		public int lId { get; set; }
		public string strName { get; set; }
		public short nApplyTo { get; set; }
		public int lOwnerId { get; set; }
		public short nType { get; set; }
		public string strScript { get; set; }
		public string strDescription { get; set; }
		public short nLogic12 { get; set; }
		public short nLogic14 { get; set; }
		public short nLogic34 { get; set; }
		public int nQuestion1 { get; set; }
		public int nQuestion2 { get; set; }
		public int nQuestion3 { get; set; }
		public int nQuestion4 { get; set; }
		public short nSelectionType1 { get; set; }
		public short nSelectionType2 { get; set; }
		public short nSelectionType3 { get; set; }
		public short nSelectionType4 { get; set; }
		public string strSelection1 { get; set; }
		public string strSelection2 { get; set; }
		public string strSelection3 { get; set; }
		public string strSelection4 { get; set; }
	}

	public class CalculatedQuestion
	{
		internal readonly List<string[]> Responses = new List<string[]>();

		public int lId { get; set; }
		public int lOwnerId { get; set; }
		public short nApplyTo { get; set; }
		public short nCalculatedType { get; set; }
		public int nLevel { get; set; }
		public string strShortcut { get; set; }
		public string strLongCaption { get; set; }
		public string strNumericScript { get; set; }
		public void AddResponse(string strCaption, string strScript) { Responses.Add(new[] { strCaption, strScript }); }
		public void DeleteAllResponses() { Responses.Clear(); }
	}

	/// <summary>Survey state that the engine fills in GetSurveyInformation.</summary>
	public class Survey : _Survey
	{
		public int lQuestionCount { get; internal set; }
		public int lInterviewCount { get; internal set; }
		public DateTime timLoadData { get; internal set; }
		public short isInverted { get; internal set; }
		public short nState { get; internal set; }
		public DateTime timLoadSurvey { get; internal set; }
		public short isInverting { get; internal set; }
		public int lInversionProgression { get; internal set; }
		public int lCalculatedCount { get; internal set; }
	}

	/// <summary>Question that the engine fills in GetQuestion.</summary>
	public class Question
	{
	}

	public class ProfileItem
	{
		public ProfileItem() { Items = new ProfileItems(); Formatting = new Formatting(); lswuRun = new LSWU(); }
		public int lResponseId { get; set; }
		public double dCoefficient { get; set; }
		public short nType { get; set; }
		public string strCaption { get; set; }
		public string strScript { get; set; }
		public int isVisible { get; set; }
		public int isAllowSort { get; set; }
		public ProfileItems Items { get; set; }
		public Formatting Formatting { get; set; }
		public LSWU lswuRun { get; set; }
	}

	public class ProfileItems : EngineCollection<ProfileItem>
	{
		public void CopyObject(ProfileItems iItems) { CopyFrom(iItems); }
	}

	public class ProfileQuestion
	{
		public ProfileQuestion() { Items = new ProfileItems(); Formatting = new Formatting(); lswuRun = new LSWU(); }
		public int nQuestion { get; set; }
		public string strCaption { get; set; }
		public int isCustomCaption { get; set; }
		public short nSortOptions { get; set; }
		public short nAllowStatCalc { get; set; }
		public short nNumericAggregation { get; set; }
		public int isBreakTableAfter { get; set; }
		public ProfileItems Items { get; set; }
		public Formatting Formatting { get; set; }
		public LSWU lswuRun { get; set; }
	}

	public class ProfileQuestions : EngineCollection<ProfileQuestion>, _ProfileQuestions
	{
		public void CopyObject(ProfileQuestions iQuestions) { CopyFrom(iQuestions); }
	}

	public class ProfileAdvancedSort
	{
		public ProfileAdvancedSort() { lwuRun = new LSWU(); }
		public int nCalcCode { get; set; }
		public int nQuestion { get; set; }
		public int nResponse { get; set; }
		public int isAscending { get; set; }
		public string strScript { get; set; }
		public LSWU lwuRun { get; set; }
	}

	public class ProfileAdvancedSortResponse : ProfileAdvancedSort
	{
		public string strBaseScript { get; set; }
		public void CopyObject(ProfileAdvancedSortResponse iSort) { EngineObject.Copy(iSort, this); }
	}

	public class Profile
	{
		public Profile() { Questions = new ProfileQuestions(); AdvancedSort = new ProfileAdvancedSort(); AdvancedSortResponse = new ProfileAdvancedSortResponse(); }
		public ProfileQuestions Questions { get; set; }
		public ProfileAdvancedSort AdvancedSort { get; set; }
		public ProfileAdvancedSortResponse AdvancedSortResponse { get; set; }
		public void CopyObject(Profile iProfile) { EngineObject.Copy(iProfile, this); }
	}

	public class SubCalculation : _SubCalculation
	{
		public SubCalculation() { lswuRun = new LSWU(); }
		public int nCalcCode { get; set; }
		public LSWU lswuRun { get; set; }
		public void CopyObject(SubCalculation iSub) { EngineObject.Copy(iSub, this); }
	}

	/// <summary>The three sub-calculations of a calculation (main, row, column), indexed from 1.</summary>
	public class SubCalculations : EngineCollection<SubCalculation>
	{
		public void CopyObject(SubCalculations iSubs) { CopyFrom(iSubs); }
	}

	public class ConditionalFormatting
	{
		public ConditionalFormatting() { Formatting = new Formatting(); }
		public short nIf { get; set; }
		public short nExtent { get; set; }
		public int isCrossTab { get; set; }
		public int isTotalRow { get; set; }
		public int isTotalColumn { get; set; }
		public double dValue1 { get; set; }
		public double dValue2 { get; set; }
		public Formatting Formatting { get; set; }
	}

	public class ConditionalFormattings : EngineCollection<ConditionalFormatting>
	{
		public void CopyObject(ConditionalFormattings iFormats) { CopyFrom(iFormats); }
	}

	public class Calculation
	{
		public Calculation() { Subs = new SubCalculations(); ConditionalFormattings = new ConditionalFormattings(); Formatting = new NumberFormattingClass(); }
		public string strCaption { get; set; }
		public string strScript { get; set; }
		public string strBaseScript { get; set; }
		public string strAdvancedOptions { get; set; }
		public int isCrossTab { get; set; }
		public int isTotalRow { get; set; }
		public int isTotalColumn { get; set; }
		public int isTotalImplicit { get; set; }
		public int isHidden { get; set; }
		public int isRunTotalInSubLevel { get; set; }
		public int isRankingActive { get; set; }
		public int isRankingAscending { get; set; }
		public short nRankingType { get; set; }
		public short nRankingSignificantDigits { get; set; }
		public SubCalculations Subs { get; set; }
		public ConditionalFormattings ConditionalFormattings { get; set; }
		public _NumberFormatting Formatting { get; set; }
	}

	public class Calculations : EngineCollection<Calculation>
	{
		public void CopyObject(Calculations iCalcs) { CopyFrom(iCalcs); }
	}

	public class MergeOptions
	{
		internal readonly object[,] NumberFormats = new object[3, 9];

		public double dColumnThreshold { get; set; }
		public double dEdgeThreshold { get; set; }
		public double dRowThreshold { get; set; }
		public int isApplyHeightChangeOnLastRow { get; set; }
		public int isBreakAccordingToLayout { get; set; }
		public int isBreakIntoIndependentTables { get; set; }
		public int isBreakRowFirst { get; set; }
		public int isBreakRowFirstForChart { get; set; }
		public int isColsSameWidth { get; set; }
		public int isCopyTotalColumnInBreak { get; set; }
		public int isCopyTotalRowInBreak { get; set; }
		public int isEdgeTotalOrderLetter { get; set; }
		public int isEmptyRowAfterQuestion { get; set; }
		public int isEmptyRowAfterResponse { get; set; }
		public int isEmptyRowPerQuestion { get; set; }
		public int isGroupSuperposableInRow { get; set; }
		public int isNestEdges { get; set; }
		public int isOneChartPerQuestionInCol { get; set; }
		public int isOneChartPerQuestionInRow { get; set; }
		public int isOneTabPerQuestionInColumn { get; set; }
		public int isOneTabPerQuestionInEdge { get; set; }
		public int isOneTabPerQuestionInRow { get; set; }
		public int isOneTabPerResponseInEdge { get; set; }
		public int isOverrideSubPopulations { get; set; }
		public int isRemoveEmptyColumns { get; set; }
		public int isRemoveEmptyEdges { get; set; }
		public int isRemoveEmptyRows { get; set; }
		public int isRowsSameHeight { get; set; }
		public int isShowCalcCaption { get; set; }
		public int isShowColumnOrderLetter { get; set; }
		public int isShowQuestionCaptionColumn { get; set; }
		public int isShowQuestionCaptionEdge { get; set; }
		public int isShowQuestionCaptionRow { get; set; }
		public int isShowResponseCaptionRow { get; set; }
		public int isShowRowOrderLetter { get; set; }
		public int isShowStatCalcCaption { get; set; }
		public int isShowTitle { get; set; }
		public int isSuperposeResponses { get; set; }
		public int isSuppressionPerEdge { get; set; }
		public int isTotalColumn { get; set; }
		public int isTotalColumnBefore { get; set; }
		public int isTotalEdge { get; set; }
		public int isTotalEdgeBefore { get; set; }
		public int isTotalOrderLetter { get; set; }
		public int isTotalQuestion { get; set; }
		public int isTotalQuestionBefore { get; set; }
		public int isTotalRow { get; set; }
		public int isTotalRowBefore { get; set; }
		public int isTranspose { get; set; }
		public int isTransposeChart { get; set; }
		public int isUse3WaySuppression { get; set; }
		public int isUseUnweightedForSort { get; set; }
		public int isUseUnweightedForSuppression { get; set; }
		public int nBottomMargin { get; set; }
		public int nCellHeight { get; set; }
		public int nCellHeightMax { get; set; }
		public int nCellWidth { get; set; }
		public int nCellWidthMax { get; set; }
		public short nColumnSortType { get; set; }
		public short nEdgeSortType { get; set; }
		public int nFooterHeight { get; set; }
		public int nHeaderHeight { get; set; }
		public int nLeftMargin { get; set; }
		public short nMergeType { get; set; }
		public short nQuestionCaptionType { get; set; }
		public int nRightMargin { get; set; }
		public short nRowSortType { get; set; }
		public short nSuperpositionTitleQuestionCaptionType { get; set; }
		public int nTitleAlignment { get; set; }
		public int nTitleCellHeight { get; set; }
		public int nTitleCellHeightMax { get; set; }
		public int nTitleCellWidth { get; set; }
		public int nTitleCellWidthMax { get; set; }
		public short nTitleQuestionCaptionType { get; set; }
		public int nTitleTop { get; set; }
		public int nTopMargin { get; set; }
		public string strCenterFooter { get; set; }
		public string strCenterHeader { get; set; }
		public string strCleanupScript { get; set; }
		public string strDecimalSeparator { get; set; }
		public string strLeftFooter { get; set; }
		public string strLeftHeader { get; set; }
		public string strRightFooter { get; set; }
		public string strRightHeader { get; set; }
		public string strThousandSeparator { get; set; }
		public string strTopLeftCell { get; set; }
		public string strTotalCaptionColumn { get; set; }
		public string strTotalCaptionEdge { get; set; }
		public string strTotalCaptionQuestion { get; set; }
		public string strTotalCaptionRow { get; set; }
		public void CopyObject(MergeOptions iOptions) { EngineObject.Copy(iOptions, this); if (iOptions != null) Array.Copy(iOptions.NumberFormats, NumberFormats, NumberFormats.Length); }
		public void SetFormatThousandByThree(short nKind, int isOn) { NumberFormats[nKind, 0] = isOn; }
		public void SetFormatDigits(short nKind, short nDigits) { NumberFormats[nKind, 1] = nDigits; }
		public void SetFormatPercentage(short nKind, int isOn) { NumberFormats[nKind, 2] = isOn; }
		public void SetFormatParenthesis(short nKind, int isOn) { NumberFormats[nKind, 3] = isOn; }
		public void SetFormatBlankZero(short nKind, int isOn) { NumberFormats[nKind, 4] = isOn; }
		public void SetFormatBlankString(short nKind, string strBlank) { NumberFormats[nKind, 5] = strBlank; }
		public void SetFormatBlankSmall(short nKind, int isOn) { NumberFormats[nKind, 6] = isOn; }
		public void SetFormatSmallThreshold(short nKind, double dThreshold) { NumberFormats[nKind, 7] = dThreshold; }
		public void SetFormatBlankSmallString(short nKind, string strBlank) { NumberFormats[nKind, 8] = strBlank; }
	}

	public class CrossTabDef
	{
		public CrossTabDef()
		{
			Rows = new Profile(); Columns = new Profile(); Edges = new Profile();
			Calculations = new Calculations(); ChartCalculations = new Calculations();
			MergeOptions = new MergeOptions(); lswuDefault = new LSWU();
		}
		public Profile Rows { get; set; }
		public Profile Columns { get; set; }
		public Profile Edges { get; set; }
		public Calculations Calculations { get; set; }
		public Calculations ChartCalculations { get; set; }
		public MergeOptions MergeOptions { get; set; }
		public LSWU lswuDefault { get; set; }
		public string strTitle { get; set; }
		public string strAllInterviews { get; set; }
		public string strNoWeighting { get; set; }
		public string strUniverse { get; set; }
	}

	/// <summary>One cell of a computed table: a caption or a value.</summary>
	public class CrossTabCell
	{
		internal bool Caption;
		internal string ClassName;
		public string strCaption { get; set; }
		public double dValue { get; set; }
		public int IsCaption() { return Caption ? 1 : 0; }
	}

	/// <summary>One computed table, as DoTables returns it.</summary>
	public class CrossTab
	{
		public int Rows { get; internal set; }
		public int Cols { get; internal set; }
		public int isChart { get; internal set; }
		public string strTitle { get; internal set; }
		public string strLeftHeader { get; internal set; }
		public string strCenterHeader { get; internal set; }
		public string strRightHeader { get; internal set; }
		public string strLeftFooter { get; internal set; }
		public string strCenterFooter { get; internal set; }
		public string strRightFooter { get; internal set; }
		internal readonly List<List<CrossTabCell>> Cells = new List<List<CrossTabCell>>();
		internal string RowQuestions;
		internal string ColumnQuestions;
		public void GetCell(int nRow, int nCol, out CrossTabCell iCell) { iCell = Cells[nRow][nCol]; }
		public string ToXML2(CrossTabDef iDef) { return CrossTabEngine.ToXml(this, iDef.MergeOptions); }

		/// <summary>Writes the table's XML to a file.</summary>
		public int CreateXML2(string strInputXml, MergeOptions iOptions, out string strError)
		{
			strError = string.Empty;
			try
			{
				System.IO.File.WriteAllText(strInputXml, CrossTabEngine.ToXml(this, iOptions));
				return 0;
			}
			catch (Exception e)
			{
				strError = e.Message;
				return -1;
			}
		}
	}
}
