/*
 * Hands out script compilers that check Syvonix scripts before they are used. Every compiler
 * follows the same path through Compile: reject an empty script, require a context with a
 * SyvonixVistaCtrl, then run the subclass's CompileScript, which asks SyvonixVistaCtrl to verify
 * the text. On failure the error is kept in LastException and by default also sent to the log
 * event. The default and calculation compilers also follow references to other calculated
 * questions or calculations, depth first, and report a cyclical reference when the chain leads
 * back to the item being compiled.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Exceptions;
using VelsaTix.Survey.UserData;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;
using Schemas = VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.Survey.Scripting
{
    #region ScriptCompilerFactory

    public static class ScriptCompilerFactory
    {
        #region Factory functions

        /// <summary>
        /// Each call returns a new compiler, so the visited-id tables and LastException are never
        /// shared between callers. Without a question id, QuestionId stays 0 and the question cycle
        /// check is skipped.
        /// </summary>
        public static IScriptCompiler GetDefaultSyvonixScriptCompiler(IContext context)
        {
            return new DefaultSyvonixScript(context);
        }

        public static IScriptCompiler GetDefaultSyvonixScriptCompiler(IContext context, int questionId)
        {
            return new DefaultSyvonixScript(context, questionId);
        }

        public static IScriptCompiler GetDefaultSyvonixScriptCompiler(IContext context, int questionId, bool isCountResult)
        {
            return new DefaultSyvonixScript(context, questionId, isCountResult);
        }

        public static IScriptCompiler GetCalculationCompiler(IContext context, ICalculationCollection collection, int targetCalculationIndex)
        {
            return new CalculationScript(context, collection, targetCalculationIndex);
        }

        public static IScriptCompiler GetCalculatedResponseCompiler(IContext context, int questionId)
        {
            return new ResponsesSyvonixScript(context, questionId);
        }

        public static IScriptCompiler GetCleanupScriptCompiler(IContext context)
        {
            return new CleanupScript(context);
        }

        #endregion

        /// <summary>
        /// Passed to VerifyScriptByType to choose which kind of script the control verifies.
        /// </summary>
        private enum ScriptType
        {
            CalculationArithmetics = 1,
            CleanupScript = 2
        }

        /// <summary>
        /// Holds the per-compile state: Script is replaced by each Compile call, and LastException
        /// keeps the last error set through SetException.
        /// </summary>
        private abstract class CompilerBase : IScriptCompiler
        {
            #region Protected Variables
            /// <summary>
            /// Stays 0 unless Init is called; DefaultSyvonixScript treats 0 as no target question
            /// and skips its cycle check.
            /// </summary>
            protected int QuestionId;
            protected readonly IContext Context;
            protected string Script = string.Empty;
            #endregion

            #region Protected Init

            protected CompilerBase(IContext context)
            {
                Context = context;
            }

            protected void Init(int questionId)
            {
                this.QuestionId = questionId;
            }
            #endregion

            #region Protected Functions

            /// <summary>
            /// Stores the error and, unless triggerEvent is false, raises a log event with the
            /// context and message. Passing false lets a caller copy an error that an inner
            /// compiler has already logged without logging it twice.
            /// </summary>
            protected void SetException(ISyvonixScriptCompilerException exception, bool triggerEvent = true)
            {
                LastException = exception;
                if (triggerEvent)
                    VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(Context, (Exception)exception, exception.Message, "", EventLogEntryType.Error));
            }

            /// <summary>
            /// Method to compile a script
            /// </summary>
            /// <param name="script">Script to compile</param>
            /// <returns>True if compilation succeed else false</returns>
            public virtual bool Compile(string script)
            {
                Script = script;
                // The order matters. ValidateIsEmpty trims Script before CompileScript sees it,
                // and ValidateContext ensures SyvonixVistaCtrl is non-null before any subclass
                // calls it. The first failing step short-circuits the rest.
                return ValidateIsEmpty() && ValidateContext() && CompileScript();
            }

            #endregion

            #region Protected Abstract

            /// <summary>
            /// Called only after Script has been trimmed and the context checked; an implementation
            /// must call SetException before returning false so that LastException explains the
            /// failure.
            /// </summary>
            protected abstract bool CompileScript();

            #endregion

            #region IScriptCompiler Members

            /// <summary>
            /// Result of a count
            /// </summary>
			public object Result { get; protected set; }

            /// <summary>
            /// Set only through SetException, so callers can read it after Compile returns false.
            /// </summary>
            public ISyvonixScriptCompilerException LastException { get; private set; }

            #endregion

            #region Protected Validation

            /// <summary>
            /// Catches both "" and whitespace-only input; for example "   " passes the first test,
            /// is trimmed to "", and is rejected by the second test.
            /// </summary>
            protected virtual bool ValidateIsEmpty()
            {
                if (Script == string.Empty)
                {
                    SetException(new SyvonixScriptEmptyException());
                    return false;
                }
                Script = Script.Trim();
                if (string.IsNullOrEmpty(Script))
                {
                    SetException(new SyvonixScriptEmptyException());
                    return false;
                }
                return true;
            }

            /// <summary>
            /// A null context and a context without a SyvonixVistaCtrl are reported with the same
            /// exception type.
            /// </summary>
            protected virtual bool ValidateContext()
            {
                if (Context == null || Context.SyvonixVistaCtrl == null)
                {
                    SetException(new SyvonixScriptCompilerException(new NullSyvonixVistaCtrlException()));
                    return false;
                }
                return true;
            }

            #endregion

        }

        /// <summary>
        /// Verifies a general Syvonix script, checks that it does not reference its own question
        /// through chains of calculated questions, and optionally runs it to get a count.
        /// </summary>
        private class DefaultSyvonixScript : CompilerBase
        {
            /// <summary>
            /// Defaults to true, so both shorter constructors also run the count after a successful
            /// verification.
            /// </summary>
            private readonly bool _mIsCountResult = true;
            /// <summary>
            /// Holds the calculated question ids already followed during one cycle check; it is
            /// cleared before each check.
            /// </summary>
            private readonly Hashtable _visitedIds = new Hashtable();

            public DefaultSyvonixScript(IContext context)
                : base(context)
            {
            }

            public DefaultSyvonixScript(IContext context, int questionId)
                : base(context)
            {
                Init(questionId);
            }

            public DefaultSyvonixScript(IContext context, int questionId, bool isCountResult)
                : base(context)
            {
                Init(questionId);
                _mIsCountResult = isCountResult;
            }

            protected override bool CompileScript()
            {
                object outString, outCodeError, outLineError, outCharError;
                // The control returns its results as boxed objects; the casts below expect each
                // error value to be an int, with code 0 meaning the script verified.
                this.Context.SyvonixVistaCtrl.VerifyScript(Script, out outString, out outCodeError, out outLineError, out outCharError);

                var codeError = (int)outCodeError;
                var lineError = (int)outLineError;
                var charError = (int)outCharError;

                if (codeError != 0)
                {
                    SetException(new SyvonixScriptCompilerException(codeError, lineError, charError));
                    return false;
                }

                if (QuestionId != 0)
                {
                    // A reference looks like "(-1|id" followed by ':' or ')'. For QuestionId 42
                    // the pattern "(-1|42" matches "(-1|42)" and "(-1|42:" in IsRedudancyError,
                    // but not "(-1|421)", because the following character is checked.
                    var pattern = "(-1|" + QuestionId + "";
                    _visitedIds.Clear();
                    if (IsRedudancyError(Script, pattern))
                    {
                        return false;
                    }
                }

                if (_mIsCountResult)
                {
                    object outAnswer;
                    // Runs the same verified script, and its answer is converted through its
                    // string form into the double stored in Result.
                    this.Context.SyvonixVistaCtrl.RunScriptCount(Script, out outString, out outCodeError, out outLineError, out outCharError, out outAnswer);
                    this.Result = Converter.ToDouble(outAnswer.ToString());
                }

                return true;
            }

            /// <summary>
            /// First looks for the pattern in the script itself. It then loads the stored
            /// definitions of every calculated question the script references, checks each one for
            /// the pattern, and recurses into it. Because _visitedIds is shared across the
            /// recursion, each question is loaded at most once per check, so a loop that does not
            /// pass through QuestionId still ends.
            /// </summary>
            private bool IsRedudancyError(string script, string pattern)
            {
                if ((script.IndexOf(pattern + ":", StringComparison.Ordinal) != -1) || (script.IndexOf(pattern + ")", StringComparison.Ordinal) != -1))
                {
                    SetException(new SyvonixScriptCyclicalReferenceException());
                    return true;
                }

                var calcQuestions = GetCalculatedQuestionDefinition(script);
                foreach (var calcQuestion in calcQuestions.Keys)
                {
                    // A calculated question already followed is not followed again, so a loop
                    // that does not pass through QuestionId ends.
                    if (_visitedIds.ContainsKey(calcQuestion))
                        continue;
                    _visitedIds.Add(calcQuestion, true);
                    var calcQuestionScript = calcQuestions[calcQuestion].ToString();
                    if ((calcQuestionScript.IndexOf(pattern + ":", StringComparison.Ordinal) != -1) || (calcQuestionScript.IndexOf(pattern + ")", StringComparison.Ordinal) != -1))
                    {
                        SetException(new SyvonixScriptCyclicalReferenceException());
                        return true;
                    }
                    // already a cyclical reference?
                    if (IsRedudancyError(calcQuestionScript, pattern))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Maps each referenced calculated question id to its definition text: the Script
            /// column when Type is 0, otherwise the Responses column. When the script has no "(-1|"
            /// references it returns an empty table without querying the database, and a repeated
            /// id in the results keeps its first row.
            /// </summary>
            private static Hashtable GetCalculatedQuestionDefinition(string script)
            {
                var res = new Hashtable();
                var calcQuestions = GetCalculatedQuestionIds(script);

                var queries = string.Empty;
                foreach (var questionId in calcQuestions.Keys)
                {
                    if (queries != string.Empty)
                        queries += " OR ";

                    // Ids from GetCalculatedQuestionIds are joined with OR, so ids 5 and 7 give
                    // "Id=5 OR Id=7" using the schema's Id column name.
                    queries += Schemas.Table.CalculatedQuestions.Id + "=" + questionId;
                }
                if (queries == string.Empty) return res;

                var query = "SELECT * FROM " + Schemas.Table.CalculatedQuestions.TableName + " WHERE (" + queries + ")";
                var dbQuery = QueryFactory.GetQuery();
                var reader = dbQuery.GetReader(query);
                while (reader.Read())
                {
                    var questionId = (int)reader[Schemas.Table.CalculatedQuestions.Id];
                    if (res.ContainsKey(questionId))
                    {
                        continue;
                    }
                    var calculationType = Converter.ToInt(reader[Schemas.Table.CalculatedQuestions.Type].ToString());
                    res.Add(questionId, calculationType == 0 ? reader[Schemas.Table.CalculatedQuestions.Script].ToString() : reader[Schemas.Table.CalculatedQuestions.Responses].ToString());
                }
                reader.Close();
                return res;
            }

            /// <summary>
            /// Scans for each "(-1|" prefix and grows a candidate one character at a time while
            /// MathUsefull.IsNumber accepts it. The candidate is recorded whenever the next
            /// character is ':' or ')'. Keys are the number strings, each stored once.
            /// </summary>
            private static Hashtable GetCalculatedQuestionIds(string script)
            {
                var retVal = new Hashtable();
                var loop = true;
                var pos = 0;
                while (loop)
                {
                    var startPos = script.IndexOf("(-1|", pos, StringComparison.Ordinal);
                    if (startPos == -1) return retVal;

                    startPos = startPos + 4;

                    string num = script.Substring(startPos, 1);
                    while (MathUsefull.IsNumber(num))
                    {
                        string isLastChar = script.Substring(startPos + num.Length, 1);
                        if (isLastChar == ":" || isLastChar == ")")
                        {
                            if (!retVal.ContainsKey(num))
                            {
                                retVal.Add(num, num);
                            }
                        }
                        num = num + isLastChar;
                    }

                    // Resumes scanning just past the scanned candidate; once that passes the end
                    // of the script, the loop stops.
                    pos = startPos + num.Length + 1;
                    if (pos >= script.Length) loop = false;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Only verifies the text as a cleanup script; it has no reference or cycle checks.
        /// </summary>
        private class CleanupScript : CompilerBase
        {
            public CleanupScript(IContext context)
                : base(context)
            {
            }

            protected override bool CompileScript()
            {
                object outString, outErrCode, outErrLine, outErrChar;
                this.Context.SyvonixVistaCtrl.VerifyScriptByType(Script, ScriptType.CleanupScript, out outString, out outErrCode, out outErrLine, out outErrChar);

                var errCode = (int)outErrCode;
                var errLine = (int)outErrLine;
                var errChar = (int)outErrChar;

                // A zero error code means the script verified; any other code is reported with its
                // line and character positions.
                if (errCode == 0) return true;
                SetException(new SyvonixScriptCompilerException(errCode, errLine, errChar));
                return false;

            }
        }

        /// <summary>
        /// Checks the script of one calculation in a collection, selected by zero-based index.
        /// Regular scripts are handed to DefaultSyvonixScript, and other scripts are verified as
        /// arithmetic and checked for Calc(n) cycles.
        /// </summary>
        private class CalculationScript : CompilerBase
        {
            /// <summary>
            /// Reported when an arithmetic calculation script contains an embedded question
            /// reference.
            /// </summary>
            private const int QuestionNotSupportedCode = 1003;

            readonly ICalculationCollection _collection;
            readonly int _targetCalculationIndex;
            /// <summary>
            /// Zero-based indexes of calculations already followed during one cycle check.
            /// </summary>
            readonly Hashtable _visitedIndexes = new Hashtable();

            public CalculationScript(IContext context, ICalculationCollection collection, int targetCalculationIndex)
                : base(context)
            {
                _collection = collection;
                _targetCalculationIndex = targetCalculationIndex;
            }

            protected override bool CompileScript()
            {
                // A null or empty collection and a bad index are reported before the indexer is
                // used, so an empty collection cannot reach _collection[_targetCalculationIndex].
                if (_collection == null || _collection.Count == 0)
                {
                    SetException(new SyvonixScriptCompilerException("No calculations defined"));
                    return false;
                }

                if (_targetCalculationIndex < 0 || _targetCalculationIndex >= _collection.Count)
                {
                    SetException(new SyvonixScriptCompilerException("Calculation index out of range"));
                    return false;
                }

                var calculation = _collection[_targetCalculationIndex];
                // The code of the Main sub-calculation decides whether a script is allowed and
                // which path checks it.
                var calcCode = calculation[eSubCalculationIndex.Main].CalculationCode;

                if (!CalculationFactory.HasScript(calcCode))
                {
                    SetException(new SyvonixScriptCompilerException("Script are not allowed for this type of calculation"));
                    return false;
                }

                if (CalculationFactory.HasRegularScript(calcCode))
                {
                    // Built without a question id, so only verification and the count run here; no
                    // question cycle check takes place. Its error is copied with triggerEvent
                    // false, because the inner compiler has already logged it.
                    var defaultSyvonixScript = new DefaultSyvonixScript(Context);
                    if (defaultSyvonixScript.Compile(Script))
                    {
                        return true;
                    }

                    SetException(defaultSyvonixScript.LastException, false);
                    return false;

                }
                
                // Others scripts types

                if (HasQuestions())
                    return false;

                // Reached only for non-regular scripts with no embedded question; they are
                // verified as arithmetic before references are followed.
                object outString, outErrCode, outErrLine, outErrChar;
                Context.SyvonixVistaCtrl.VerifyScriptByType(Script, ScriptType.CalculationArithmetics, out outString, out outErrCode, out outErrLine, out outErrChar);

                var errCode = (int)outErrCode;
                var errLine = (int)outErrLine;
                var errChar = (int)outErrChar;

                if (errCode != 0)
                {
                    SetException(new SyvonixScriptCompilerException(errCode, errLine, errChar));
                    return false;
                }

                // Calc numbering is one-based, so target index 2 gives the pattern "Calc(3)". This
                // match is case-insensitive but exact, while the regex in IsRedudancyError also
                // accepts inner spaces and catches forms like "Calc( 3 )" through the index
                // comparison.
                var pattern = String.Format("Calc({0})", _targetCalculationIndex + 1);
                _visitedIndexes.Clear();
                if (IsRedudancyError(Script, pattern))
                {
                    return false;
                }

                return true;
            }

            private bool HasQuestions()
            {
                // Matches text between "??" markers that contains a parenthesised pair of integers
                // separated by '|', with an optional "@...@n" part and an optional ":n" suffix.
                var regex = new Regex(@"\?\?([\?]?.*?\((-?\d+\|-?\d+(?:@(?:[0-9;-]*)@\d+)?):?(\d+)?\))\?\?", RegexOptions.Multiline);
                Match match = regex.Match(Script);
                
                // No match means no question embeded
                if (!match.Success) return false;

                // To many groups, means that questions are embeded
                SetException(new SyvonixScriptCompilerException(QuestionNotSupportedCode, match.Index, match.Length));
                return true;
            }

            /// <summary>
            /// Checks the script for the target pattern, then follows every Calc(n) it references.
            /// A reference that is out of range or equal to the target stops the check, and the
            /// rest are followed depth first through their own scripts.
            /// </summary>
            private bool IsRedudancyError(string script, string pattern)
            {
                if (script.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    SetException(new SyvonixScriptCyclicalReferenceException());
                    return true;
                }

                // Whitespace is allowed inside the parentheses, and numbers become zero-based, so
                // "calc( 2 )" yields index 1.
                var regex = new Regex(@"Calc\(\s*([0-9]+)\s*\)", RegexOptions.IgnoreCase);
                var matchs = regex.Matches(script);
                var calculationsIndexes = matchs.Cast<Match>()
                                                .Select(match => Convert.ToInt32(match.Groups[1].Value) - 1)
                                                .ToList();

                foreach (int calcIndex in calculationsIndexes)
                {
                    // Calc(0) becomes -1 and lands here, as does any number greater than the
                    // collection count.
                    if (calcIndex < 0 || calcIndex >= _collection.Count)
                    {
                        SetException(new SyvonixScriptCompilerException("Invalid calculation index: Calc(" + (calcIndex + 1) + ")"));
                        return true;
                    }

                    if (calcIndex == _targetCalculationIndex)
                    {
                        SetException(new SyvonixScriptCyclicalReferenceException());
                        return true;
                    }

                    // A calculation already followed is not followed again, so a loop that does
                    // not pass through the target ends.
                    if (_visitedIndexes.ContainsKey(calcIndex))
                        continue;
                    _visitedIndexes.Add(calcIndex, true);

                    var calculation = _collection[calcIndex];

                    // A calculation without script text cannot reference others, so it is marked
                    // visited and skipped.
                    if (string.IsNullOrWhiteSpace(calculation.Script))
                        continue;

                    var calcScript = calculation.Script;

                    if ((calcScript.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) != -1))
                    {
                        SetException(new SyvonixScriptCyclicalReferenceException());
                        return true;
                    }
                    // already a cyclical reference?
                    if (IsRedudancyError(calcScript, pattern))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Verifies a calculated-responses script for one question. The question id goes to the
        /// control, and no local cycle check is done.
        /// </summary>
        private class ResponsesSyvonixScript : CompilerBase
        {
            public ResponsesSyvonixScript(IContext context, int questionId)
                : base(context)
            {
                Init(questionId);
            }

            protected override bool CompileScript()
            {
                object outCodeError, outLineError, outCharError;
                Context.SyvonixVistaCtrl.VerifyResponseScript(Script, QuestionId, out outCodeError, out outLineError, out outCharError);
                var codeError = (int)outCodeError;
                var lineError = (int)outLineError;
                var charError = (int)outCharError;

                // Code 0 means the responses script verified; any other code is stored with its
                // line and character positions.
                if (codeError == 0) return true;
                SetException(new SyvonixScriptCompilerException(codeError, lineError, charError));
                return false;
            }
        }
    }

    #endregion
}
