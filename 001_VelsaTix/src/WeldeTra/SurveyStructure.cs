/*
 * Builds and caches a survey's question structure by walking the analysis engine's flat question
 * list, in which each question's indent marks its depth. VerifyDictionaries and
 * GetJSONQuestionnaire both read that list and walk it recursively, through BuildDictionaries or
 * FillCollection. Each walk produces a shortcut-to-key table and a child-key-to-parent-key table,
 * which SaveDictionaries stores as JSON in DbCache under fixed keys. GetJSONQuestionnaire also
 * serialises a question tree and caches it under a key that includes the user's settings hash.
 * GenerateXml wraps VerifyDictionaries for one survey id, records any failure in LastException and
 * then raises OnDone.
 */
namespace WeldeTra {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Net.Sockets;
	using System.Security;
	using global::MelveZo;
	using TelvoVik;
	using DalnoVia;
	using DorreVan;
	
	/// <summary>
	/// Holds one survey id for a GenerateXml run; every other member is a static helper that reads
	/// no instance state.
	/// </summary>
	[CLSCompliant(false)]
	public sealed class SurveyStructure {
		
		#region Generation of one survey's structure (tasks)
		
		/// <summary>
		/// Signature of OnDone; handlers get the instance so they can read SurveyId and
		/// LastException.
		/// </summary>
		public delegate void Done(SurveyStructure sender);
		
		/// <summary>
		/// Raised at the end of GenerateXml, whether it succeeded or not (see LastException).
		/// </summary>
		public event Done OnDone;
		
		public SurveyStructure(int surveyId) {
			SurveyId = surveyId;
		}
		
		public int SurveyId { get; private set; }
		
		/// <summary>
		/// Null after a successful GenerateXml.
		/// </summary>
		public Exception LastException { get; private set; }
		
		/// <summary>
		/// Builds the survey's shortcut and parent dictionaries from the analysis engine and saves
		/// them in the cache (kept while the cache is newer than the survey's load). Runs on the
		/// caller's thread, so a ThreadStart can take it.
		/// </summary>
		public void GenerateXml() {
			// Cleared first so a reused instance does not report an earlier run's failure.
			LastException = null;
			try {
				TalraRel survey = SurveyFactory.GetSurvey(SurveyId);
				if (survey == null) {
					// A missing survey and a false result from VerifyDictionaries are stored as
					// exceptions rather than thrown, so the OnDone call below is still reached.
					LastException = new Exception("Cannot find the survey with id '" + SurveyId + "'");
				} else if (!VerifyDictionaries(survey)) {
					LastException = new Exception("Cannot generate the structure of the survey with id '" + SurveyId + "'");
				}
			} catch (Exception ex) {
				LastException = ex;
			}
			// A handler that throws propagates out of GenerateXml, since this call sits outside
			// the try.
			if (OnDone != null) {
				OnDone(this);
			}
		}
		
		#endregion
		

		#region Optimized methods -> Static Dictionaries
		
		public const string ShortcutDictionaryKey = "shortcuts-dictionary";
		public const string ParentDictionaryKey = "parents-dictionary";
		/// <summary>
		/// With settings the name gets a suffix from the settings hash, so "survey-structure"
		/// becomes "survey-structure-" followed by that hash and each settings combination is
		/// cached separately; without settings the name is returned unchanged.
		/// </summary>
		public static string GetCacheKey(string what, TalraRelSettings surveySettings = null) {
			if (surveySettings != null) {
				return what + "-" + surveySettings.GetCacheHash();
			}
			return what;
		}
		

		#endregion
		
		public const string JSONQuestionsDictionaryKey = "survey-structure";
		
		// Cache is not proposed to improve performance, but to install the survey structure again exiting survey
		// such as the CMS
		public static bool VerifyDictionaries(TalraRel survey) {
			// Both keys are built without settings, so these dictionaries are shared by all users
			// and languages of a survey; the survey id is attached when they are saved.
			string cacheKeyDictionary = SurveyStructure.GetCacheKey(SurveyStructure.ShortcutDictionaryKey);
			string cacheKeyParentDictionary = SurveyStructure.GetCacheKey(SurveyStructure.ParentDictionaryKey);
			
			// The engine is skipped only when both entries are still fresh; if either has expired,
			// both are rebuilt.
			if (!DbCache.IsExpired(cacheKeyDictionary, survey) && !DbCache.IsExpired(cacheKeyParentDictionary, survey)) {
				return true;
			}
			
			AppContext.OpenSurvey(survey.Id);
			Analyse avsCtrl = AppContext.GetSyvonixVistaCtrl(survey.Id);
			if (avsCtrl == null) {
				LogEvent.AddEvent(LogEvent.eType.Errors, "Cannot initialize the SyvonixVistaCtrl", "Cannot initialize the SyvonixVistaCtrl", "WeldeTra.SurveyStructure.GetQuestionsBranch()");
				return false;
			}
			
			object pVarKeys, pIndents, pVarShortcuts, pTypes;
			
			try {
				avsCtrl.GetQuestionList(out pVarKeys, out pTypes, out pIndents, out pVarShortcuts);
			} catch (Exception ex) {
				LogEvent.AddEvent(ex, LogEvent.eType.Errors, "Cannot obtain questions");
				return false;
			}
			
			// The first output carries the number of questions, and the indents arrive as an
			// object array with one entry per question index; only these two are used here.
			int nNumQuestions = (int)pVarKeys;
			object[] aIndents = (object[]) pIndents;
			
			if( nNumQuestions == 0 ) {
				LogEvent.AddEvent(LogEvent.eType.Errors, "No question found", "No question found", "WeldeTra.SurveyStructure.VerifyDictionaries()");
				return false;
			}
			Hashtable shortcutDictionnary = new Hashtable();
			Hashtable parentDictionary = new Hashtable();
			// -1 starts the walk at index 0 with no parent key, so top-level questions get no
			// parent entry; the returned index is ignored and whatever was collected before a
			// failed engine call is still saved.
			BuildDictionaries(avsCtrl, shortcutDictionnary, parentDictionary, -1, string.Empty, nNumQuestions, aIndents);
			SaveDictionaries(survey.Id, shortcutDictionnary, parentDictionary);
			
			return true;
		}
		
		/// <summary>
		/// Walks consecutive sibling questions that share the indent of the first one, starting
		/// right after parentQuestionId, and recurses into each deeper run. It returns the index of
		/// the last question it consumed, or questionCount at the end of the list, so the caller's
		/// increment lands on the next unread question. Example with indents [0,1,1,0]: the root
		/// call handles 0, the nested call handles 1 and 2 and returns 2 on seeing indent 0 at
		/// index 3, and the root then handles 3 and returns 4.
		/// </summary>
		private static int BuildDictionaries(Analyse avsCtrl, Hashtable shortcutDictionnary, Hashtable parentDictionary, int parentQuestionId, string parentQuestionKey, int questionCount, IList<object> indents) {
			int i = parentQuestionId == -1 ? 0 : (parentQuestionId + 1);
			if (i >= questionCount) {
				LogEvent.AddEvent(LogEvent.eType.Errors, "Question index out of range", "Question index out of range", "WeldeTra.SurveyStructure.FillCollection()");
				return i;
			}
			int nCurrentIndet = (int)indents[i];
			while(i < questionCount && (int)indents[i] == nCurrentIndet) {
				// Get the key of question
				object varQuestionKey;
				try {
					avsCtrl.GetKeyFromQuestion(i, out varQuestionKey);
				} catch (Exception ex) {
					LogEvent.AddEvent(ex, LogEvent.eType.Errors, "Cannot obtain question from key");
					// On any failing engine call the current index is returned and this branch
					// stops there.
					return i;
				}
				string key = varQuestionKey.ToString();
				
				// Get the shortcut for current question
				string shortcut;
				try {
					shortcut = avsCtrl.GetQuestionShortcut(i);
				} catch (Exception ex) {
					LogEvent.AddEvent(ex, LogEvent.eType.Errors, "Cannot retrieve the shortcut");
					return i;
				}
				if (string.IsNullOrEmpty(shortcut)) {
					LogEvent.AddEvent(new Exception("Shortcut is empty"), LogEvent.eType.Errors, "Cannot retrieve the shortcut");
					return i;
				}
				
				// If two questions share a shortcut, the first one met in list order keeps it.
				if (!shortcutDictionnary.ContainsKey(shortcut)) {
					shortcutDictionnary.Add(shortcut, key);
				}
				
				// The main difference with the original function
				if (!string.IsNullOrEmpty(parentQuestionKey) && !parentDictionary.ContainsKey(key)) {
					// Each child key maps to its direct parent's key, and the first parent
					// recorded wins.
					parentDictionary.Add(key, parentQuestionKey);
				}
				
				// Retrieve sub questions
				// Assuming the next question has a greater indent to retrieve sub questions
				int nIndexNextQuestion = i + 1;
				if (nIndexNextQuestion < questionCount && (int)indents[nIndexNextQuestion] > (int)indents[i]) {
					// The nested call returns the index of the branch's last descendant, so the
					// increment below moves past the whole sub-branch.
					i = BuildDictionaries(avsCtrl, shortcutDictionnary, parentDictionary, i, key, questionCount, indents);
				}
				
				i++;
				// Break the loop if we reached the last question
				if (i >= questionCount) {
					return i;
				}
				
				// The next question has a lower indent, that means there is no question for this branch
				if ((int)indents[i] < nCurrentIndet) {
					// Returning i - 1 hands back the last question of this branch; a higher indent
					// at i would instead end the loop through its condition.
					return i - 1;
				}
			}
			
			return i;
		}
		
		/// <summary>
		/// A null shortcut table stops before anything is saved, while a null parent table still
		/// lets the shortcuts be stored; each table is encoded as JSON and written under the
		/// settings-free keys for surveyId.
		/// </summary>
		private static void SaveDictionaries(int surveyId, Hashtable shortcutDictionary, Hashtable parentDictionary) {
			if (shortcutDictionary == null) {
				return;
			}
			
			// Save the shortcuts dictionary
			string shortcutCacheKey = SurveyStructure.GetCacheKey(SurveyStructure.ShortcutDictionaryKey);
			string jsonShortcutDicitonary = JSON.JsonEncode(shortcutDictionary);
			if (!string.IsNullOrEmpty(jsonShortcutDicitonary)) {
				DbCache.Save(shortcutCacheKey, jsonShortcutDicitonary, surveyId);
			}
			
			if (parentDictionary == null) {
				return;
			}
			
			// Save the parent dictionary
			string parentCacheKey = SurveyStructure.GetCacheKey(SurveyStructure.ParentDictionaryKey);
			string jsonParentDictionary = JSON.JsonEncode(parentDictionary);
			if (!string.IsNullOrEmpty(jsonParentDictionary)) {
				DbCache.Save(parentCacheKey, jsonParentDictionary, surveyId);
			}
		}
		
		public static string GetJSONQuestionnaire(TalraRel survey, int languageId, JSONQuestionSettings jsonSettings) {
			
			TalraRelSettings settings = SurveySettingsFactory.GetByUser(survey.Id, AppContext.GetUser());
			if (languageId > 0) {
				// A positive languageId overrides the user's stored language before the hash is
				// taken, so each language gets its own cache entry.
				settings.LanguageId = languageId;
			}
			
			string cacheKey = SurveyStructure.GetCacheKey(SurveyStructure.JSONQuestionsDictionaryKey, settings);
			string jsonQuestionnaire;
			
			if (!DbCache.IsExpired(cacheKey, survey)) {
				jsonQuestionnaire = DbCache.Retrieve(cacheKey, survey.Id);
				// An empty cached value is treated as a miss and the questionnaire is rebuilt.
				if (jsonQuestionnaire != "") {
					return jsonQuestionnaire;
				}
			}
			
			AppContext.OpenSurvey(survey.Id);
			
			TalraRelPackage package = null;
			// Clearing ParentKeys lets FillCollection rebuild the package's parent table from
			// scratch during this walk.
			if (settings.PackageId > 0) {
				package = SurveyPackageFactory.GetPackage(settings.PackageId);
				package.ParentKeys.Clear();				
			}
			
			Hashtable shortcutDictionary = new Hashtable();
			IQuestionCollection questions = GetQuestionsBranch(survey.Id, -1, true, settings, package, shortcutDictionary);
			
			// Without a package there is no parent table, so SaveDictionaries stores only the
			// shortcuts.
			Hashtable parentDictionaryHt = package == null ? null : package.ParentKeys;
			SaveDictionaries(survey.Id, shortcutDictionary, parentDictionaryHt);
			
			jsonQuestionnaire = questions.ToJSON(jsonSettings);
			
			// Cache json questionnaire
			DbCache.Save(cacheKey, jsonQuestionnaire, survey.Id);
			return jsonQuestionnaire;
		}
		
		/// <summary>
		/// Returns an empty collection when the engine is unavailable, the list cannot be read or
		/// it holds no questions; otherwise the branch FillCollection builds below
		/// parentQuestionId.
		/// </summary>
		private static IQuestionCollection GetQuestionsBranch(int surveyId, int parentQuestionId, bool recursive, TalraRelSettings settings, TalraRelPackage package, Hashtable shortcutDictionary) {
			IQuestionCollection collection = QuestionFactory.GetCollection();
			
			Analyse avsCtrl = AppContext.GetSyvonixVistaCtrl(surveyId, settings.LanguageId);
			if (avsCtrl == null) {
				LogEvent.AddEvent(LogEvent.eType.Errors, "Cannot initialize the SyvonixVistaCtrl", "Cannot initialize the SyvonixVistaCtrl", "WeldeTra.SurveyStructure.GetQuestionsBranch()");
				return collection;
			}
			
			object pVarKeys, pIndents, pVarShortcuts, pTypes;
			
			try {
				avsCtrl.GetQuestionList(out pVarKeys, out pVarShortcuts, out pIndents, out pTypes);
			} catch (Exception ex) {
				LogEvent.AddEvent(ex, LogEvent.eType.Errors, "Cannot obtain questions");
				return collection;
			}
			
			int nNumQuestions = (int)pVarKeys;
			object[] aIndents = (object[]) pIndents;
			// The types array gives each question's type code by index, read alongside the
			// indents.
			object[] aTypes = (object[]) pTypes;
			
			if( nNumQuestions == 0 ) {
				LogEvent.AddEvent(LogEvent.eType.Errors, "No question found", "No question found", "WeldeTra.SurveyStructure.GetQuestionsBranch()");
				return collection;
			}
			FillCollection(collection, shortcutDictionary, avsCtrl, package, parentQuestionId, string.Empty, recursive, nNumQuestions, aIndents, aTypes);
			
			return collection;
		}
		/// <summary>
		/// Same sibling walk and return rule as BuildDictionaries, but it also builds an IQuestion
		/// per index, fills the shortcut table and the package's parent keys, and can stop at a
		/// single level.
		/// </summary>
		private static int FillCollection(IQuestionCollection collection, Hashtable shortcutDictionnary, IAnalyse avsCtrl, TalraRelPackage package, int parentQuestionId, string parentQuestionKey, bool recursive, int questionCount, IList<object> indents, IList<object> types) {
			int i = parentQuestionId == -1 ? 0 : (parentQuestionId + 1);
			if (i >= questionCount) {
				LogEvent.AddEvent(LogEvent.eType.Errors, "Question index out of range", "Question index out of range", "WeldeTra.SurveyStructure.FillCollection()");
				return i;
			}
			int nCurrentIndet = (int)indents[i];
			int nMinQuestionLevel = 0;
			while(i < questionCount && (int)indents[i] == nCurrentIndet) {
				IQuestion question = QuestionFactory.GetQuestion();
				
				question.Id = i;
				question.Indent = (int)indents[i];
				
				object varQuestionKey;
				try {
					avsCtrl.GetKeyFromQuestion(i, out varQuestionKey);
				} catch (Exception ex) {
					LogEvent.AddEvent(ex, LogEvent.eType.Errors, "Cannot obtain question from key");
					return i;
				}
				question.Key = varQuestionKey.ToString();
				
				try {
					question.Level = avsCtrl.GetQuestionLevel(i);
				} catch (Exception ex) {
					LogEvent.AddEvent(ex, LogEvent.eType.Errors, "Cannot obtain level of question");
					return i;
				}
				
				// Retrieve Captions
				string shortcut, shortCaption, longCaption;
				try {
					avsCtrl.GetQuestionCaptions(i, out shortcut, out longCaption, out shortCaption);
				} catch (Exception ex) {
					LogEvent.AddEvent(ex, LogEvent.eType.Errors, "Cannot obtain captions of question");
					return i;
				}
				// When the short caption is empty the long caption is used in its place.
				if (shortCaption == string.Empty) {
					shortCaption = longCaption;
				}
				question.Shortcut = shortcut;
				question.ShortCaption = shortCaption;
				question.LongCaption = longCaption;
				// The engine's type code is cast directly to eQuestionType.
				question.Type = (eQuestionType)(int)types[i];
				
				if (!shortcutDictionnary.ContainsKey(question.Shortcut)) {
					shortcutDictionnary.Add(question.Shortcut, question.Key);
				}
				// Parent keys go into the package only, so without a package no parent table is
				// built.
				if (!string.IsNullOrEmpty(parentQuestionKey) && package != null && !package.ParentKeys.ContainsKey(question.Key)) {
					package.ParentKeys.Add(question.Key, parentQuestionKey);
				}
				
				// Retrieve sub questions
				// Assuming the next question has a greater indent to retrieve sub questions
				int nIndexNextQuestion = i + 1;
				if (nIndexNextQuestion < questionCount && (int)indents[nIndexNextQuestion] > (int)indents[i]) {
					if (!recursive) {
						// Without recursion a single empty placeholder stands in for the children,
						// and the loop skips every following question deeper than this level; with
						// indents [0,1,2,0] and i at 0 it stops at 3, so i becomes 2 and the
						// increment below resumes at 3.
						question.SubQuestions.Add(QuestionFactory.GetQuestion());
						for (; (nIndexNextQuestion < questionCount && (int)indents[nIndexNextQuestion] > nCurrentIndet); nIndexNextQuestion++) {}
						i = nIndexNextQuestion - 1;
					} else {
						i = FillCollection(question.SubQuestions, shortcutDictionnary, avsCtrl, package, i, question.Key, true, questionCount, indents, types);
					}
				}

				// Retain the min question level of the package questions
				if (nMinQuestionLevel == 0) {
					nMinQuestionLevel = question.Level;
				}
				
				// Check if the question is hidden by the package else add the quesiton to the collection
				// The package can hide a question when its verbatim answers are excluded
				if (package == null || !package.IsQuestionHidden(question.Key) ) {
					// A hidden question's sub-branch has already been walked, so its descendants'
					// shortcuts and parent keys are recorded even though it is left out of the
					// collection.
					collection.Add(question);
				}
			    
				i++;
				// Break the loop if we reached the last question
				if (i >= questionCount) {
					return i;
				}
				
				// The next question has a lower indent, that means there is no question for this branch
				if ((int)indents[i] < nCurrentIndet) {
					return i - 1;
				}
			}
			
			return i;
		}
		/// <summary>
		/// Swaps separator characters in turn: "a|b:c#d" becomes "a~b=c--d".
		/// </summary>
		public static string FormatKey(string key) {
			string r = key.Replace("|", "~");
			r = r.Replace(":", "=");
			r = r.Replace("#", "--");
			return r;
		}
	}
}
