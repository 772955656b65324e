// Stand-in for the analysis engine, an outside COM server (DorreVan) that this code only drives.
// Mono can't activate COM, so the engine's coclass is a managed class here, compiled into
// VelsaTix.dll beside the project's own interfaces in src/DorreVan.
using System;
using System.Collections.Generic;
using System.Linq;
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
		private string _path;
		private SurveyData _data;
		private readonly SurveyData _none = new SurveyData();
		private int _inversions;

		/// <summary>The error code of a script: the engine's script language is not rebuilt here.</summary>
		private const int ScriptsNotRun = 1;

		/// <summary>The open survey; an engine with none has an empty one.</summary>
		private SurveyData Data { get { return _data ?? _none; } }

		private SurveyQuestion Question(object nQuestion) { return Data.Question(nQuestion); }

		private short Fail(string error)
		{
			LastError = error;
			return -1;
		}

		private static T Copy<T>(T item) where T : new()
		{
			var copy = new T();
			EngineObject.Copy(item, copy);
			return copy;
		}

		/// <summary>Opens the survey named by FilePath ("__init__" opens none).</summary>
		public short Init()
		{
			_data = null;
			if (string.IsNullOrEmpty(FilePath) || FilePath == "__init__") return 0;
			string path = SurveyData.Find(FilePath, DataDirectory);
			if (path == null) return Fail("No data file for the survey " + FilePath);
			try
			{
				_path = path;
				_data = SurveyData.Load(path, false);
				return 0;
			}
			catch (Exception e)
			{
				return Fail(e.Message);
			}
		}

		public string FilePath { get; set; }

		public short CreateXMLBranch(object nNode, object nShowBranch, object isResponse, string strFilePath) { return 0; }

		public void GetQuestionList(out object nQuestionCount, out object arrNames, out object arrIndents, out object arrTypes)
		{
			object indexes;
			GetVisibleQuestionList(out nQuestionCount, out indexes, out arrNames, out arrIndents, out arrTypes);
		}

		public void GetResponseList(object nQuestion, out object nResponseCount, out object arrNames, out object arrCounts, out object arrCodes)
		{
			SurveyQuestion q = Question(nQuestion);
			int[] counts = q == null ? new int[0] : Data.Counts(q);
			GetResponseListWithoutCount(nQuestion, out nResponseCount, out arrNames, out arrCodes);
			arrCounts = counts.Cast<object>().ToArray();
		}

		public void GetResponseListWithoutCount(object nQuestion, out object nResponseCount, out object arrNames, out object arrCodes)
		{
			object indexes;
			GetVisibleResponseList(nQuestion, out nResponseCount, out indexes, out arrNames, out arrCodes);
		}

		public string XMLPath { get; set; }

		public short UseCompletedDataOnly { get; set; }

		public string LastError { get; private set; }

		public short CaptionType { get; set; }

		public void GetSubPopulationList(out object Count, out object arrCodes, out object arrNames, out object arrCreatedBy)
		{
			List<SubPopulation> list = Data.SubPopulations.Values.Where(p => p.lId > 0).ToList();
			Count = list.Count;
			arrCodes = list.Select(p => (object)p.lId).ToArray();
			arrNames = list.Select(p => (object)p.strName).ToArray();
			arrCreatedBy = list.Select(p => (object)p.lOwnerId).ToArray();
		}

		public void GetWeightingList(out object pnCount, out object parrCodes, out object parrNames) { pnCount = null; parrCodes = null; parrNames = null; }

		public short DoFlatCounts(object nQuestion, object nResponseCount, object arrResponses, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults, out object arrBase) { arrResults = null; arrBase = null; return 0; }

		public void GetKeyFromQuestion(object nQuestion, out object strKey)
		{
			SurveyQuestion q = Question(nQuestion);
			strKey = q == null ? null : q.Shortcut;
		}

		public void GetQuestionFromKey(object strKey, out object nQuestion)
		{
			SurveyQuestion q = Data.QuestionByShortcut(Convert.ToString(strKey));
			nQuestion = q == null ? null : (object)q.Index;
		}

		public short DoCrossCounts(object nQuestionLig, object nResponseCountLig, object arrResponsesLig, object nQuestionCol, object nResponseCountCol, object arrResponsesCol, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults, out object arrBase) { arrResults = null; arrBase = null; return 0; }

		public short DoCrossProfile(object arrProfileLig, object arrProfileCol, object arrCalculations, object arrCalculationNames, object nTotalType, object nMergeType, object nLevel, object nCodeChamp, object nCodeRedressement, out object nLines, out object nColumns, out object arrTable, out object arrLigSpan, out object arrColSpan, out object arrCellType) { nLines = null; nColumns = null; arrTable = null; arrLigSpan = null; arrColSpan = null; arrCellType = null; return 0; }

		/// <summary>Questions whose shortcut or caption holds the text (or is it, for an exact match).</summary>
		public void FindString(object strString, object nWhere, object isExactMatch, object isCaseSensitive, object nIn, object nQuestionClass, object nVersion, out object arrQuestions)
		{
			string text = Convert.ToString(strString);
			StringComparison comparison = Convert.ToInt32(isCaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			Func<string, bool> matches = s => Convert.ToInt32(isExactMatch) != 0 ? string.Equals(s, text, comparison) : (s ?? string.Empty).IndexOf(text, comparison) >= 0;
			object[] found = Data.Questions.Where(q => matches(q.Shortcut) || matches(q.Caption)).Select(q => (object)q.Index).ToArray();
			arrQuestions = found.Length == 0 ? null : found;
		}

		public int SaveSubPopulation(SubPopulation iPop)
		{
			lock (Data)
			{
				if (iPop.lId == 0) iPop.lId = Data.SubPopulations.Keys.Concat(new[] { 0 }).Max() + 1;
				Data.SubPopulations[iPop.lId] = Copy(iPop);
				return iPop.lId;
			}
		}

		public short ReadSubPopulation(object nCode, out SubPopulation iiPop)
		{
			SubPopulation pop;
			iiPop = Data.SubPopulations.TryGetValue(Convert.ToInt32(nCode), out pop) ? Copy(pop) : null;
			return iiPop == null ? Fail("No sub-population " + nCode) : (short)0;
		}

		public int UserId { get; set; }

		public string GetQuestionCaption(object nQuestion)
		{
			SurveyQuestion q = Question(nQuestion);
			return q == null ? string.Empty : q.Caption;
		}

		public string DataDirectory { get; set; }

		public int IsShowNR { get; set; }

		public int IsShowNA { get; set; }

		/// <summary>Says so on the trace (MONO_TRACE_LISTENER=Console.Out shows it), for another process to see.</summary>
		public short DeleteSubPopulation(object nCode)
		{
			System.Diagnostics.Trace.WriteLine("DorreVan stand-in: DeleteSubPopulation " + nCode);
			lock (Data) return Data.SubPopulations.Remove(Convert.ToInt32(nCode)) ? (short)0 : Fail("No sub-population " + nCode);
		}

		public short DoStats(object nQuestion, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults) { arrResults = null; return 0; }

		public void GetMRUQuestions(out object arrQuestions) { arrQuestions = null; }

		/// <summary>The response count, 0 (no list box) and the type of a question.</summary>
		public short GetQuestionInformation(object varQuestion, out object varCaption, out object varIndent, out object varType)
		{
			SurveyQuestion q = Question(varQuestion);
			varCaption = q == null ? null : (object)q.Responses.Count;
			varIndent = q == null ? null : (object)0;
			varType = q == null ? null : (object)q.Type;
			return q == null ? Fail("No question " + varQuestion) : (short)0;
		}

		public int PackageId { get; set; }

		public void GetPackageContent(object nPackageId, out object arrQuestionList, out object arrCaptions, out object arrIndents, out object arrTypes) { arrQuestionList = null; arrCaptions = null; arrIndents = null; arrTypes = null; }

		public void VerifyScript(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength)
		{
			LastError = "The analysis stand-in runs no scripts";
			nResultType = 0;
			nErrorCode = ScriptsNotRun;
			nErrorStart = 0;
			nErrorLength = 0;
		}

		public void RunScript(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength, out object arrResult)
		{
			LastError = "The analysis stand-in runs no scripts";
			nResultType = 0;
			nErrorCode = ScriptsNotRun;
			nErrorStart = 0;
			nErrorLength = 0;
			arrResult = null;
		}

		public void GetQuestionClassList(out object nCount, out object arrIds, out object arrNames) { nCount = null; arrIds = null; arrNames = null; }

		public void GetVersionList(out object nCount, out object arrIds, out object arrLongCaptions, out object arrShortCaptions) { nCount = null; arrIds = null; arrLongCaptions = null; arrShortCaptions = null; }

		public short DoTable(object arrProfileLig, object arrProfileCol, object arrProfileEdge, object arrCalculations, object arrCalculationNames, object nBrushingCalculation, object nTotalType, object nMergeType, object nLevel, object nCodeChamp, object nCodeRedressement, out object nLines, out object nColumns, out object arrTable, out object arrBrushingTable, out object arrLigSpan, out object arrColSpan, out object arrCellType) { nLines = null; nColumns = null; arrTable = null; arrBrushingTable = null; arrLigSpan = null; arrColSpan = null; arrCellType = null; return 0; }

		public int SaveProfile(object nId, object strName, object arrProfile, object nApplyTo) { return 0; }

		public void GetProfileList(out object Count, out object arrCodes, out object arrNames, out object arrCreatedBy) { Count = null; arrCodes = null; arrNames = null; arrCreatedBy = null; }

		public short ReadProfile(object nCode, out object strName, out object arrProfile, out object nApplyTo, out object nUserId) { strName = null; arrProfile = null; nApplyTo = null; nUserId = null; return 0; }

		public short DeleteProfile(object nCode) { return 0; }

		public void GetDevelopedQuestions(object nQuestion, object nTargetLevel, out object arrQuestions) { arrQuestions = null; }

		public short ReloadAllSurveys() { return ReloadCurrentSurvey(); }

		public short ReloadCurrentSurvey()
		{
			if (_path != null) _data = SurveyData.Load(_path, true);
			return 0;
		}

		public short ReloadUserInformation() { return 0; }

		public string IPAddress { get; set; }

		public short DoTables(CrossTabDef iDef, out object arrTables)
		{
			string error;
			List<CrossTab> tables = CrossTabEngine.Run(Data, iDef, out error);
			arrTables = tables == null ? null : tables.Cast<object>().ToArray();
			return tables == null ? Fail(error) : (short)0;
		}

		/// <summary>One level: the interviews.</summary>
		public void GetLevelList(out object nLevelCount, out object arrNames, out object arrIndents)
		{
			nLevelCount = 1;
			arrNames = new object[] { string.Empty };
			arrIndents = new object[] { 0 };
		}

		public int GetQuestionLevel(object nQuestion) { return 0; }

		public void GetCalculatedQuestionList(out object nCount, out object arrCodes, out object arrIndices, out object arrNames, out object arrCreatedBy)
		{
			List<CalculatedQuestion> list = Data.CalculatedQuestions.Values.ToList();
			nCount = list.Count;
			arrCodes = list.Select(q => (object)q.lId).ToArray();
			arrIndices = list.Select(q => (object)(Data.Questions.Count + list.IndexOf(q))).ToArray();
			arrNames = list.Select(q => (object)q.strShortcut).ToArray();
			arrCreatedBy = list.Select(q => (object)q.lOwnerId).ToArray();
		}

		public int SaveCalculatedQuestion(CalculatedQuestion iQuestion)
		{
			lock (Data)
			{
				if (iQuestion.lId == 0) iQuestion.lId = Data.CalculatedQuestions.Keys.Concat(new[] { 0 }).Max() + 1;
				CalculatedQuestion copy = Copy(iQuestion);
				copy.Responses.AddRange(iQuestion.Responses);
				Data.CalculatedQuestions[iQuestion.lId] = copy;
				return iQuestion.lId;
			}
		}

		public short ReadCalculatedQuestion(object nCode, out CalculatedQuestion iiQuestion)
		{
			CalculatedQuestion question;
			if (!Data.CalculatedQuestions.TryGetValue(Convert.ToInt32(nCode), out question))
			{
				iiQuestion = null;
				return Fail("No calculated question " + nCode);
			}
			iiQuestion = Copy(question);
			iiQuestion.Responses.AddRange(question.Responses);
			return 0;
		}

		public short DeleteCalculatedQuestion(object nCode)
		{
			lock (Data) return Data.CalculatedQuestions.Remove(Convert.ToInt32(nCode)) ? (short)0 : Fail("No calculated question " + nCode);
		}

		/// <summary>Keeps a sub-population under a temporary id (below -10000).</summary>
		public int CreateTemporarySubPopulation(SubPopulation iPop)
		{
			lock (Data)
			{
				SubPopulation pop = Copy(iPop);
				pop.lId = --Data.LastTemporaryId;
				Data.SubPopulations[pop.lId] = pop;
				return pop.lId;
			}
		}

		public short LoadNewSurvey(int nSurveyId) { return ReloadCurrentSurvey(); }

		public short GetOpenResponses(object nQuestion, object nLevel, out object ResponseCount, out object arrResponses) { ResponseCount = null; arrResponses = null; return 0; }

		public short GetClosedResponses(object nQuestion, object nLevel, out object pnLines, out object pnColumns, out object arrResponses) { pnLines = null; pnColumns = null; arrResponses = null; return 0; }

		public short GetNumericResponses(object nQuestion, object nLevel, out object pnLines, out object arrResponses) { pnLines = null; arrResponses = null; return 0; }

		public void RunScriptCount(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength, out object arrResult)
		{
			LastError = "The analysis stand-in runs no scripts";
			nResultType = 0;
			nErrorCode = ScriptsNotRun;
			nErrorStart = 0;
			nErrorLength = 0;
			arrResult = null;
		}

		public string GetQuestionShortcut(object nQuestion)
		{
			SurveyQuestion q = Question(nQuestion);
			return q == null ? string.Empty : q.Shortcut;
		}

		public int TimeOutDuration { get; set; }

		public void VerifyResponseScript(object strScript, object nQuestion, out object nErrorCode, out object nErrorStart, out object nErrorLength)
		{
			LastError = "The analysis stand-in runs no scripts";
			nErrorCode = ScriptsNotRun;
			nErrorStart = 0;
			nErrorLength = 0;
		}

		public void GetWaveList(out object nCount, out object arrIds, out object arrNames, out object arrStarts, out object arrEnds, out object arrMidpoints, out object arrInterviews) { nCount = null; arrIds = null; arrNames = null; arrStarts = null; arrEnds = null; arrMidpoints = null; arrInterviews = null; }

		public string Waves { get; set; }

		public short GetQuestionCaptions(object nQuestion, out string strShorcut, out string strLongCaption, out string strShortCaption)
		{
			SurveyQuestion q = Question(nQuestion);
			strShorcut = q == null ? string.Empty : q.Shortcut;
			strLongCaption = q == null ? string.Empty : q.Caption;
			strShortCaption = q == null ? string.Empty : q.ShortCaption;
			return q == null ? Fail("No question " + nQuestion) : (short)0;
		}

		public int LanguageId { get; set; }

		/// <summary>The data file has no languages of its own.</summary>
		public void GetLanguageList(out object nCount, out object arrIds, out object arrNames, out object arrAbbs)
		{
			nCount = 0;
			arrIds = new object[0];
			arrNames = new object[0];
			arrAbbs = new object[0];
		}

		public short GetWeights(object varLevel, object varPopulationId, object varWeightingId, out object pvarWeights) { pvarWeights = null; return 0; }

		/// <summary>
		/// The responses of a question, each valued by its code when that is a number, then the
		/// engine's "not asked" response (id -2), which takes the interviews without an answer.
		/// </summary>
		public short GetQuestionModalities(object nQuestion, out object arrModalities)
		{
			SurveyQuestion q = Question(nQuestion);
			if (q == null)
			{
				arrModalities = null;
				return Fail("No question " + nQuestion);
			}
			var modalities = q.Responses.Select((r, i) => new ModalityClass
			{
				lId = i + 1,
				lIndex = i + 1,
				dFactor = SurveyQuestion.Number(r[0]) ?? i + 1,
				strEntryCode = r[0],
				strDefaultCaption = r[1]
			}).ToList();
			if (q.IsClosed)
				modalities.Add(new ModalityClass { lId = SurveyQuestion.NotAsked, lIndex = modalities.Count + 1, nBaseType = 2, dFactor = -999999.99, strEntryCode = string.Empty, strDefaultCaption = "Not asked" });
			arrModalities = modalities.Cast<object>().ToArray();
			return 0;
		}

		public short DoTablesFromXML(string strXML, out object arrTables) { arrTables = null; return 0; }

		public int ServerPort { get; set; }

		public short UnloadSurvey(int lSurveyID)
		{
			_data = null;
			return 0;
		}

		public short ReloadSubPopulation(int lSurveyID, SubPopulation iPop)
		{
			SaveSubPopulation(iPop);
			return 0;
		}

		public short ReloadCalculatedQuestion(int lSurveyID, CalculatedQuestion iQuestion)
		{
			SaveCalculatedQuestion(iQuestion);
			return 0;
		}

		public short GetQuestionIntervals(ProfileQuestion iQuestion, short nIntervalCount) { return 0; }

		public short GetPagedOpenResponses(object nQuestion, object nLevel, object nSubPopulationID, object nPageSize, object nPageIndex, out object TotalCount, out object ResponseCount, out object arrResponses) { TotalCount = null; ResponseCount = null; arrResponses = null; return 0; }

		public int GetLevelID(object nLevel) { return 0; }

		public int GetPagedData(object arrQuestions, int lSubPopulationId, int nLevel, int lPageSize, int lPageIndex, out object arrData)
		{
			return GetPagedDataEx(arrQuestions, lSubPopulationId, nLevel, lPageSize, lPageIndex, string.Empty, 0, out arrData);
		}

		/// <summary>
		/// One page of interviews (rows) by the given questions (columns); returns the interview
		/// count. A closed answer is the 0-based places of its responses joined by ';' (the "not
		/// asked" response when there is none), a date its OLE Automation number, a missing number
		/// the engine's "not asked" value.
		/// </summary>
		public int GetPagedDataEx(object arrQuestions, int lSubPopulationId, int nLevel, int lPageSize, int lPageIndex, string strOrderBy, int lOptions, out object arrData)
		{
			List<SurveyQuestion> questions = ((System.Collections.IEnumerable)arrQuestions).Cast<object>().Select(Question).ToList();
			List<Dictionary<string, string>> page = Data.Interviews.Skip(lPageSize * lPageIndex).Take(lPageSize > 0 ? lPageSize : Data.Interviews.Count).ToList();
			var data = new object[page.Count, questions.Count];
			for (int r = 0; r < page.Count; r++)
				for (int c = 0; c < questions.Count; c++)
					data[r, c] = questions[c] == null ? null : questions[c].RawValue(SurveyData.Answer(page[r], questions[c]));
			arrData = data;
			return Data.Interviews.Count;
		}

		/// <summary>The data file needs no inversion: it is read again, and the inversion is done at once.</summary>
		public int InvertSurvey(object nInversionType)
		{
			if (_path == null) return Fail("No survey is open");
			ReloadCurrentSurvey();
			return ++_inversions;
		}

		/// <summary>101: inverted and reloaded.</summary>
		public int GetInversionDone(object nInversionID)
		{
			return Convert.ToInt32(nInversionID) > 0 && Convert.ToInt32(nInversionID) <= _inversions ? 101 : Fail("No inversion " + nInversionID);
		}

		public short GetSurveyInformation(int nSurveyId, Survey pSurvey)
		{
			if (_data == null) return Fail("No survey is open");
			pSurvey.nState = 2;
			pSurvey.isInverted = 1;
			pSurvey.lQuestionCount = _data.Questions.Count;
			pSurvey.lInterviewCount = _data.Interviews.Count;
			pSurvey.lCalculatedCount = _data.CalculatedQuestions.Count;
			pSurvey.timLoadData = _data.LoadTime;
			pSurvey.timLoadSurvey = _data.LoadTime;
			return 0;
		}

		public short ReloadSurveyData(int nSurveyId) { return ReloadCurrentSurvey(); }

		public string GetKeyFromShortcut(object nQuestion)
		{
			SurveyQuestion q = Data.QuestionByShortcut(Convert.ToString(nQuestion));
			return q == null ? string.Empty : q.Shortcut;
		}

		public int CreateTemporarySubPopulationEx(SubPopulation iPop, object lBaseSubPopulations) { return CreateTemporarySubPopulation(iPop); }

		public void VerifyArithmeticScript(object strScript, int nCalcCount, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength)
		{
			LastError = "The analysis stand-in runs no scripts";
			nResultType = 0;
			nErrorCode = ScriptsNotRun;
			nErrorStart = 0;
			nErrorLength = 0;
		}

		public int PortfolioQueryID { get; set; }

		public string Scenarios { get; set; }

		public void GetVisibleQuestionList(out object nQuestionCount, out object arrIndexes, out object arrNames, out object arrIndents, out object arrTypes)
		{
			List<SurveyQuestion> questions = Data.Questions;
			nQuestionCount = questions.Count;
			arrIndexes = questions.Select(q => (object)q.Index).ToArray();
			arrNames = questions.Select(q => (object)q.Caption).ToArray();
			arrIndents = questions.Select(q => (object)q.Indent).ToArray();
			arrTypes = questions.Select(q => (object)q.Type).ToArray();
		}

		public void GetVisibleResponseList(object nQuestion, out object nResponseCount, out object arrIndexes, out object arrNames, out object arrCodes)
		{
			SurveyQuestion q = Question(nQuestion);
			List<string[]> responses = q == null ? new List<string[]>() : q.Responses;
			nResponseCount = responses.Count;
			arrIndexes = responses.Select((r, i) => (object)(i + 1)).ToArray();
			arrNames = responses.Select(r => (object)r[1]).ToArray();
			arrCodes = responses.Select(r => (object)r[0]).ToArray();
		}

		public int IsQuestionVisibleByUser(int nQuestion) { return Question(nQuestion) == null ? 0 : 1; }

		public void VerifyScriptByType(object strScript, object strType, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength)
		{
			LastError = "The analysis stand-in runs no scripts";
			nResultType = 0;
			nErrorCode = ScriptsNotRun;
			nErrorStart = 0;
			nErrorLength = 0;
		}

		public int SubPopulationID { get; set; }

		public short GetQuestion(int nQuestion, Question pQuestion) { return 0; }

		public void GetTagList(out object nCount, out object arrIds, out object arrCaptions, out object arrDescriptions) { nCount = null; arrIds = null; arrCaptions = null; arrDescriptions = null; }
	}
}
