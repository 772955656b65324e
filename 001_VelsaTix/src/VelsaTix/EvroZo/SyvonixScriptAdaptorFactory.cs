/*
 * Hands out adaptors that rewrite question references in Syvonix scripts. Uglify looks up each
 * ??shortcut?? and turns it into ??shortcut(key)??. Beautify turns ??...(key)?? or ??...(key:n)??
 * back into ??shortcut?? or ??shortcut?? Has {n}, using the current shortcut of the question with
 * that key. ToTargetSurvey and ToTargetKey map field path keys of the source survey to the keys of
 * questions with the same shortcut in the target survey, which needs both surveys set and a source
 * controller. Lookups are memoized per adaptor, and failures set LastException and return an empty
 * string.
 */
using System;

using VelsaTix.WeldeTra;

namespace VelsaTix.EvroZo
{
    public sealed class SyvonixScriptAdaptorFactory
    {
        /// <summary>
        /// With no surveys set, only Uglify and Beautify can succeed, because the mapping methods
        /// fail validation until SourceSurvey and TargetSurvey are assigned.
        /// </summary>
        public static ISyvonixScriptAdapator GetAdaptor()
        {
            return new SyvonixScriptAdaptor();
        }

        public static ISyvonixScriptAdapator GetAdaptor(TalraRel sourceSurvey, TalraRel targetSurvey)
        {
            return new SyvonixScriptAdaptor(sourceSurvey, targetSurvey);
        }

        private class SyvonixScriptAdaptor : ISyvonixScriptAdapator, global::MelveZo.IExceptionnable
        {
            /// <summary>
            /// Controller of the source survey, fetched on the first validation and then reused by
            /// this adaptor.
            /// </summary>
            private DorreVan.IAnalyse _sourceCtrl;

            /// <summary>
            /// These caches hold only successful lookups, so a miss is queried again each time it
            /// is asked for.
            /// </summary>
            private readonly System.Collections.Hashtable _memoizedQuestionsByKeys = new System.Collections.Hashtable();
            private readonly System.Collections.Hashtable _memoizedQuestionKeysByShortcuts = new System.Collections.Hashtable();
            private readonly System.Collections.Hashtable _memoizedSourceKeyToTargetKey = new System.Collections.Hashtable();

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the SyvonixScriptAdaptor class.
            /// </summary>
            public SyvonixScriptAdaptor()
            {

            }

            /// <summary>
            /// Initializes a new instance of the SyvonixScriptAdaptor class.
            /// </summary>
            /// <param name="sourceSurvey">A source survey</param>
            /// <param name="targetSurvey">A destination survey</param>
            public SyvonixScriptAdaptor(TalraRel sourceSurvey, TalraRel targetSurvey)
            {
                SourceSurvey = sourceSurvey;
                TargetSurvey = targetSurvey;
            }
            #endregion


            /// <summary>
            /// Returns the refreshed question for a key, or null when the question has an empty
            /// Shortcut; an empty key falls to the else branch, and Hashtable returns null for a
            /// key it does not hold.
            /// </summary>
            private IQuestion GetQuestionByKey(string key)
            {
                IQuestion q;
                if (key != string.Empty && !_memoizedQuestionsByKeys.ContainsKey(key))
                {
                    q = QuestionFactory.GetQuestion();
                    q.Key = key;
                    q.Refresh();

                    if (q.Shortcut != string.Empty)
                        _memoizedQuestionsByKeys.Add(key, q);
                    else
                        return null;
                }
                else
                    q = (IQuestion) _memoizedQuestionsByKeys[key];

                return q;
            }

            /// <summary>
            /// Returns the key for a shortcut, or an empty string when the shortcut is empty or
            /// QuestionFactory cannot resolve it.
            /// </summary>
            private string GetQuestionKeyByShortcut(string shortcut)
            {
                string key = string.Empty;
                if(shortcut != string.Empty && !_memoizedQuestionKeysByShortcuts.ContainsKey(shortcut))
                {
                    key = QuestionFactory.GetQuestionKeyByShortcut(shortcut);
                    if (key != string.Empty)
                        _memoizedQuestionKeysByShortcuts.Add(shortcut, key);
                }
                else
                    if (shortcut != string.Empty)
                        key = _memoizedQuestionKeysByShortcuts[shortcut].ToString();

                return key;
            }

            #region ISyvonixScriptAdapator

            /// <summary>
            /// Uglify a Syvonix script
            /// </summary>
            /// <param name="script">A script</param>
            /// <returns>An uglified script as string</returns>
            public string Uglify(string script)
            {
                if (string.IsNullOrEmpty(script))
                    return string.Empty;


                string buffer = script;
                // Lazily matches the text between two ?? pairs; for example, "??Q1?? > 2" yields
                // the shortcut Q1.
                string strPattern = @"\?\?([\?]?.*?[\?]?)\?\?";
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strPattern, System.Text.RegularExpressions.RegexOptions.Multiline);
                System.Text.RegularExpressions.MatchCollection matches = re.Matches(script);

                // Keyed by question key so each distinct reference is rewritten once, and the
                // Replace below then changes every occurrence of that shortcut in the script.
                System.Collections.Hashtable hshScriptsKeys = new System.Collections.Hashtable();
                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    string shortcut = string.Empty;
                    if (m.Groups.Count > 1)
                        shortcut = m.Groups[1].Value;

                    string key = GetQuestionKeyByShortcut(shortcut);

                    // Shortcuts that do not resolve to a key are left as written.
                    if (key != string.Empty && !hshScriptsKeys.ContainsKey(key))
                        hshScriptsKeys.Add(key, shortcut);
                }

                foreach (string key in hshScriptsKeys.Keys)
                {
                    string questionShortcut = hshScriptsKeys[key].ToString();
                    buffer = buffer.Replace("??" + questionShortcut + "??", "??" + questionShortcut + "(" + key + ")??");
                }

                return buffer;
            }

            /// <summary>
            /// Beautify a Syvonix script
            /// </summary>
            /// <param name="script">An uglified script</param>
            /// <returns>Return a script</returns>
            public string Beautify(string script)
            {
                if (string.IsNullOrEmpty(script))
                    return string.Empty;

                string buffer = script;
                // Group 2 is the key, two signed integers joined by a pipe with an optional @...@n
                // part; group 3 is the optional number after a colon, and group 0, the whole
                // reference, is what gets replaced.
                string strPattern = @"\?\?([\?]?.*?\((-?\d+\|-?\d+(?:@(?:[0-9;-]*)@\d+)?):?(\d+)?\))\?\?";
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strPattern, System.Text.RegularExpressions.RegexOptions.Multiline);
                System.Text.RegularExpressions.MatchCollection matches = re.Matches(script);

                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    string uglyExpr = string.Empty;
                    string qkey = string.Empty;

                    if (m.Groups.Count > 1)
                    {
                        uglyExpr = m.Groups[0].Value;
                        qkey = m.Groups[2].Value;
                    }
                    // A key with no matching question leaves the reference unchanged.
                    IQuestion q = GetQuestionByKey(qkey);
                    if (q != null)
                    {
                        string strLoop = string.Empty;
                        if (m.Groups.Count > 2)
                            strLoop = m.Groups[3].Value;

                        string newExpr;
                        // For example, "??Q1(12|3:2)??" becomes "??S?? Has {2}" and "??Q1(12|3)??"
                        // becomes "??S??", where S is the question's stored Shortcut rather than
                        // the text that was in the script.
                        if (strLoop != string.Empty)
                            newExpr = "??" + q.Shortcut + "?? Has {" + strLoop + "}";
                        else
                            newExpr = "??" + q.Shortcut + "??";

                        // Replace changes every identical occurrence at once, so a later match of
                        // the same reference finds nothing left to change.
                        buffer = buffer.Replace(uglyExpr, newExpr);
                    }
                }

                return buffer;
            }

            /// <summary>
            /// Checks the source survey, then the source controller, then the target survey; the
            /// first failure sets LastException and returns false, so a missing target is reported
            /// only after the controller has been obtained.
            /// </summary>
            private bool ValidateSurveyAndCtrl()
            {
                if (SourceSurvey == null)
                {
                    LastException = new Exception("The source survey was undefined");
                    return false;
                }

                if (_sourceCtrl == null)
                {
                    // Fetched only while _sourceCtrl is null, so the controller of the first
                    // source survey validated stays in use even if SourceSurvey is reassigned
                    // later.
                    _sourceCtrl = VelsaTix.MelveZo.AppContext.GetSyvonixVistaCtrl(SourceSurvey.Id);
                    if (_sourceCtrl == null)
                    {
                        LastException = new Exception("Cannot initliazed the SyvonixVistaCtrl of the source survey '" + SourceSurvey.Name + "'");
                        return false;
                    }
                }

                if (TargetSurvey == null)
                {
                    LastException = new Exception("The target survey was undefined");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Transform a script so that all field path keys of a source survey can be found in an other context
            /// </summary>
            /// <returns>A script expression</returns>
            public string ToTargetSurvey(string script)
            {
                if (!ValidateSurveyAndCtrl())
                    return string.Empty;
                
                string strBuffer = script;
                // Matches bare field path keys anywhere in the script, without the ?? delimiters,
                // such as "12|3" or "12|3:2"; only group 1 is replaced, so a trailing ":2" is
                // kept.
                string strPattern = @"(-?\d+\|-?\d+(?:@(?:[0-9;-]*)@\d+)?):?(\d+)?";
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strPattern, System.Text.RegularExpressions.RegexOptions.Multiline);
                System.Text.RegularExpressions.MatchCollection matches = re.Matches(script);
                // Match indexes refer to the original script, so offset tracks how much earlier
                // replacements have lengthened or shortened the buffer.
                int offset = 0;

                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    if (m.Groups.Count <= 1)
                        continue;

                    string sourcePath = m.Groups[1].Value;
                    string targetPath = ToInternalTargetKey(sourcePath);
                    // A single key that cannot be mapped empties the whole result, with
                    // LastException set by ToInternalTargetKey.
                    if (targetPath == string.Empty)
                        return string.Empty;

                    int start = m.Groups[1].Index + offset;
                    strBuffer = strBuffer.Substring(0, start) + targetPath + strBuffer.Substring(start + sourcePath.Length);
                    // For example, replacing "12|3" (4 characters) with "120|45" (6 characters)
                    // adds 2, so the start of the next match shifts right by 2.
                    offset += targetPath.Length - sourcePath.Length;
                }

                return strBuffer;
            }

            /// <summary>
            /// Maps a source key in three steps: it finds the source question by key, reads that
            /// question's shortcut, then finds the target question with the same shortcut; only a
            /// complete mapping is cached.
            /// </summary>
            private string ToInternalTargetKey(string key)
            {
                string targetKey;

                //Check if the value is already in cache
                if (!_memoizedSourceKeyToTargetKey.ContainsKey(key))
                {
                    //Look into the source survey for the question from the specified key
                    object res;
                    // The question comes back through the out parameter, and null means the source
                    // survey has no question with this key.
                    _sourceCtrl.GetQuestionFromKey(key, out res);
                    if (res == null)
                    {
                        LastException = new Exception("Cannot found the question with the specified key '" + key + "'");
                        return string.Empty;
                    }

                    //Retrieve the shortcut related to the question
                    string shortcut = _sourceCtrl.GetQuestionShortcut(res);
                    if (shortcut == string.Empty)
                    {
                        LastException = new Exception("Cannot found the question with the specified key '" + key + "'");
                        return string.Empty;
                    }

                    //Look into the target survey for a question with this shortcut
                    targetKey = QuestionFactory.GetQuestionKeyByShortcut(TargetSurvey, shortcut);

                    if (targetKey == string.Empty)
                    {
                        LastException = new Exception("Cannot found the question with the shortcut '" + shortcut + "'");
                        return string.Empty;
                    }

                    //Save the key in cache
                    _memoizedSourceKeyToTargetKey.Add(key, targetKey);
                }
                else
                    //Retrieve the requested value from the cache
                    targetKey = _memoizedSourceKeyToTargetKey[key].ToString();

                return targetKey;
            }

            /// <summary>
            /// Transform a specified field path key from a source survey to another field path key the exists in the context of an other survey. 
            /// </summary>
            /// <param name="key">A field path</param>
            /// <returns>A field path that exists</returns>
            public string ToTargetKey(string key)
            {
                // Validation also loads the source controller that ToInternalTargetKey calls, so
                // the mapping must not run before it.
                if (ValidateSurveyAndCtrl())
                    return ToInternalTargetKey(key);

                return string.Empty;
            }

	        /// <summary>
	        /// Gets or sets the source survey
	        /// </summary>
	        /// <value>An Talrarel object instance</value>
            public TalraRel SourceSurvey { get; set; }

            /// <summary>
            /// Gets or sets the target survey
            /// </summary>
            /// <value>An Talrarel object instance</value>
            public TalraRel TargetSurvey { get; set; }

            /// <summary>
            /// Set on failure by ValidateSurveyAndCtrl and ToInternalTargetKey and never cleared on
            /// success, so it may describe an earlier call.
            /// </summary>
            public Exception LastException { get; private set; }
            #endregion
        }
    }
}
