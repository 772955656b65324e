// Stand-in for the analysis engine, an outside COM server (DorreVan) that this code only drives.
// Mono can't activate COM, so the engine's coclass is a managed class here, compiled into
// VelsaTix.dll beside the project's own interfaces in src/DorreVan.
using System.Runtime.InteropServices;

namespace DorreVan
{
	/// <summary>The engine's coclass interface: what callers name and create with new.</summary>
	[ComImport, Guid("0A8AB94D-3850-4769-97AC-BB7A3D47B4A2"), CoClass(typeof(AnalyseClass))]
	public interface Analyse : IAnalyse
	{
	}

	/// <summary>The engine object behind Analyse.</summary>
	public class AnalyseClass : Analyse
	{
		public short Init() { return 0; }
		public string FilePath { get; set; }
		public short CreateXMLBranch(object nNode, object nShowBranch, object isResponse, string strFilePath) { return 0; }
		public void GetQuestionList(out object nQuestionCount, out object arrNames, out object arrIndents, out object arrTypes) { nQuestionCount = null; arrNames = null; arrIndents = null; arrTypes = null; }
		public void GetResponseList(object nQuestion, out object nResponseCount, out object arrNames, out object arrCounts, out object arrCodes) { nResponseCount = null; arrNames = null; arrCounts = null; arrCodes = null; }
		public void GetResponseListWithoutCount(object nQuestion, out object nResponseCount, out object arrNames, out object arrCodes) { nResponseCount = null; arrNames = null; arrCodes = null; }
		public string XMLPath { get; set; }
		public short UseCompletedDataOnly { get; set; }
		public string LastError { get; private set; }
		public short CaptionType { get; set; }
		public void GetSubPopulationList(out object Count, out object arrCodes, out object arrNames, out object arrCreatedBy) { Count = null; arrCodes = null; arrNames = null; arrCreatedBy = null; }
		public void GetWeightingList(out object pnCount, out object parrCodes, out object parrNames) { pnCount = null; parrCodes = null; parrNames = null; }
		public short DoFlatCounts(object nQuestion, object nResponseCount, object arrResponses, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults, out object arrBase) { arrResults = null; arrBase = null; return 0; }
		public void GetKeyFromQuestion(object nQuestion, out object strKey) { strKey = null; }
		public void GetQuestionFromKey(object strKey, out object nQuestion) { nQuestion = null; }
		public short DoCrossCounts(object nQuestionLig, object nResponseCountLig, object arrResponsesLig, object nQuestionCol, object nResponseCountCol, object arrResponsesCol, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults, out object arrBase) { arrResults = null; arrBase = null; return 0; }
		public short DoCrossProfile(object arrProfileLig, object arrProfileCol, object arrCalculations, object arrCalculationNames, object nTotalType, object nMergeType, object nLevel, object nCodeChamp, object nCodeRedressement, out object nLines, out object nColumns, out object arrTable, out object arrLigSpan, out object arrColSpan, out object arrCellType) { nLines = null; nColumns = null; arrTable = null; arrLigSpan = null; arrColSpan = null; arrCellType = null; return 0; }
		public void FindString(object strString, object nWhere, object isExactMatch, object isCaseSensitive, object nIn, object nQuestionClass, object nVersion, out object arrQuestions) { arrQuestions = null; }
		public int SaveSubPopulation(SubPopulation iPop) { return 0; }
		public short ReadSubPopulation(object nCode, out SubPopulation iiPop) { iiPop = null; return 0; }
		public int UserId { get; set; }
		public string GetQuestionCaption(object nQuestion) { return string.Empty; }
		public string DataDirectory { get; set; }
		public int IsShowNR { get; set; }
		public int IsShowNA { get; set; }
		public short DeleteSubPopulation(object nCode) { return 0; }
		public short DoStats(object nQuestion, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults) { arrResults = null; return 0; }
		public void GetMRUQuestions(out object arrQuestions) { arrQuestions = null; }
		public short GetQuestionInformation(object varQuestion, out object varCaption, out object varIndent, out object varType) { varCaption = null; varIndent = null; varType = null; return 0; }
		public int PackageId { get; set; }
		public void GetPackageContent(object nPackageId, out object arrQuestionList, out object arrCaptions, out object arrIndents, out object arrTypes) { arrQuestionList = null; arrCaptions = null; arrIndents = null; arrTypes = null; }
		public void VerifyScript(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength) { nResultType = null; nErrorCode = null; nErrorStart = null; nErrorLength = null; }
		public void RunScript(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength, out object arrResult) { nResultType = null; nErrorCode = null; nErrorStart = null; nErrorLength = null; arrResult = null; }
		public void GetQuestionClassList(out object nCount, out object arrIds, out object arrNames) { nCount = null; arrIds = null; arrNames = null; }
		public void GetVersionList(out object nCount, out object arrIds, out object arrLongCaptions, out object arrShortCaptions) { nCount = null; arrIds = null; arrLongCaptions = null; arrShortCaptions = null; }
		public short DoTable(object arrProfileLig, object arrProfileCol, object arrProfileEdge, object arrCalculations, object arrCalculationNames, object nBrushingCalculation, object nTotalType, object nMergeType, object nLevel, object nCodeChamp, object nCodeRedressement, out object nLines, out object nColumns, out object arrTable, out object arrBrushingTable, out object arrLigSpan, out object arrColSpan, out object arrCellType) { nLines = null; nColumns = null; arrTable = null; arrBrushingTable = null; arrLigSpan = null; arrColSpan = null; arrCellType = null; return 0; }
		public int SaveProfile(object nId, object strName, object arrProfile, object nApplyTo) { return 0; }
		public void GetProfileList(out object Count, out object arrCodes, out object arrNames, out object arrCreatedBy) { Count = null; arrCodes = null; arrNames = null; arrCreatedBy = null; }
		public short ReadProfile(object nCode, out object strName, out object arrProfile, out object nApplyTo, out object nUserId) { strName = null; arrProfile = null; nApplyTo = null; nUserId = null; return 0; }
		public short DeleteProfile(object nCode) { return 0; }
		public void GetDevelopedQuestions(object nQuestion, object nTargetLevel, out object arrQuestions) { arrQuestions = null; }
		public short ReloadAllSurveys() { return 0; }
		public short ReloadCurrentSurvey() { return 0; }
		public short ReloadUserInformation() { return 0; }
		public string IPAddress { get; set; }
		public short DoTables(CrossTabDef iDef, out object arrTables) { arrTables = null; return 0; }
		public void GetLevelList(out object nLevelCount, out object arrNames, out object arrIndents) { nLevelCount = null; arrNames = null; arrIndents = null; }
		public int GetQuestionLevel(object nQuestion) { return 0; }
		public void GetCalculatedQuestionList(out object nCount, out object arrCodes, out object arrIndices, out object arrNames, out object arrCreatedBy) { nCount = null; arrCodes = null; arrIndices = null; arrNames = null; arrCreatedBy = null; }
		public int SaveCalculatedQuestion(CalculatedQuestion iQuestion) { return 0; }
		public short ReadCalculatedQuestion(object nCode, out CalculatedQuestion iiQuestion) { iiQuestion = null; return 0; }
		public short DeleteCalculatedQuestion(object nCode) { return 0; }
		public int CreateTemporarySubPopulation(SubPopulation iPop) { return 0; }
		public short LoadNewSurvey(int nSurveyId) { return 0; }
		public short GetOpenResponses(object nQuestion, object nLevel, out object ResponseCount, out object arrResponses) { ResponseCount = null; arrResponses = null; return 0; }
		public short GetClosedResponses(object nQuestion, object nLevel, out object pnLines, out object pnColumns, out object arrResponses) { pnLines = null; pnColumns = null; arrResponses = null; return 0; }
		public short GetNumericResponses(object nQuestion, object nLevel, out object pnLines, out object arrResponses) { pnLines = null; arrResponses = null; return 0; }
		public void RunScriptCount(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength, out object arrResult) { nResultType = null; nErrorCode = null; nErrorStart = null; nErrorLength = null; arrResult = null; }
		public string GetQuestionShortcut(object nQuestion) { return string.Empty; }
		public int TimeOutDuration { get; set; }
		public void VerifyResponseScript(object strScript, object nQuestion, out object nErrorCode, out object nErrorStart, out object nErrorLength) { nErrorCode = null; nErrorStart = null; nErrorLength = null; }
		public void GetWaveList(out object nCount, out object arrIds, out object arrNames, out object arrStarts, out object arrEnds, out object arrMidpoints, out object arrInterviews) { nCount = null; arrIds = null; arrNames = null; arrStarts = null; arrEnds = null; arrMidpoints = null; arrInterviews = null; }
		public string Waves { get; set; }
		public short GetQuestionCaptions(object nQuestion, out string strShorcut, out string strLongCaption, out string strShortCaption) { strShorcut = null; strLongCaption = null; strShortCaption = null; return 0; }
		public int LanguageId { get; set; }
		public void GetLanguageList(out object nCount, out object arrIds, out object arrNames, out object arrAbbs) { nCount = null; arrIds = null; arrNames = null; arrAbbs = null; }
		public short GetWeights(object varLevel, object varPopulationId, object varWeightingId, out object pvarWeights) { pvarWeights = null; return 0; }
		public short GetQuestionModalities(object nQuestion, out object arrModalities) { arrModalities = null; return 0; }
		public short DoTablesFromXML(string strXML, out object arrTables) { arrTables = null; return 0; }
		public int ServerPort { get; set; }
		public short UnloadSurvey(int lSurveyID) { return 0; }
		public short ReloadSubPopulation(int lSurveyID, SubPopulation iPop) { return 0; }
		public short ReloadCalculatedQuestion(int lSurveyID, CalculatedQuestion iQuestion) { return 0; }
		public short GetQuestionIntervals(ProfileQuestion iQuestion, short nIntervalCount) { return 0; }
		public short GetPagedOpenResponses(object nQuestion, object nLevel, object nSubPopulationID, object nPageSize, object nPageIndex, out object TotalCount, out object ResponseCount, out object arrResponses) { TotalCount = null; ResponseCount = null; arrResponses = null; return 0; }
		public int GetLevelID(object nLevel) { return 0; }
		public int GetPagedData(object arrQuestions, int lSubPopulationId, int nLevel, int lPageSize, int lPageIndex, out object arrData) { arrData = null; return 0; }
		public int GetPagedDataEx(object arrQuestions, int lSubPopulationId, int nLevel, int lPageSize, int lPageIndex, string strOrderBy, int lOptions, out object arrData) { arrData = null; return 0; }
		public int InvertSurvey(object nInversionType) { return 0; }
		public int GetInversionDone(object nInversionID) { return 0; }
		public short GetSurveyInformation(int nSurveyId, Survey pSurvey) { return 0; }
		public short ReloadSurveyData(int nSurveyId) { return 0; }
		public string GetKeyFromShortcut(object nQuestion) { return string.Empty; }
		public int CreateTemporarySubPopulationEx(SubPopulation iPop, object lBaseSubPopulations) { return 0; }
		public void VerifyArithmeticScript(object strScript, int nCalcCount, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength) { nResultType = null; nErrorCode = null; nErrorStart = null; nErrorLength = null; }
		public int PortfolioQueryID { get; set; }
		public string Scenarios { get; set; }
		public void GetVisibleQuestionList(out object nQuestionCount, out object arrIndexes, out object arrNames, out object arrIndents, out object arrTypes) { nQuestionCount = null; arrIndexes = null; arrNames = null; arrIndents = null; arrTypes = null; }
		public void GetVisibleResponseList(object nQuestion, out object nResponseCount, out object arrIndexes, out object arrNames, out object arrCodes) { nResponseCount = null; arrIndexes = null; arrNames = null; arrCodes = null; }
		public int IsQuestionVisibleByUser(int nQuestion) { return 0; }
		public void VerifyScriptByType(object strScript, object strType, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength) { nResultType = null; nErrorCode = null; nErrorStart = null; nErrorLength = null; }
		public int SubPopulationID { get; set; }
		public short GetQuestion(int nQuestion, Question pQuestion) { return 0; }
		public void GetTagList(out object nCount, out object arrIds, out object arrCaptions, out object arrDescriptions) { nCount = null; arrIds = null; arrCaptions = null; arrDescriptions = null; }
	}
}
