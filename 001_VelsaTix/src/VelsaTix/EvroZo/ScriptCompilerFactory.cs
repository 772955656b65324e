#region VelsaTix.EvroZo namespaces

using System;
using System.Collections;
using System.Data;
using MelveZo;
using VelsaTix.MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.WeldeTra;
using DorreVan;
using Converter=MelveZo.Converter;

#endregion

namespace VelsaTix.EvroZo
{
    //===============================================================================
    /// <summary>
    /// Provides several kind of Syvonix script compiler.
    /// </summary>
    /// <remarks>
    /// If a new kind of compiler is needed then add a new method here and incomplete the
    /// different script compilers.
    /// </remarks>
    //===============================================================================
    [CLSCompliant(false)]
    public sealed class ScriptCompilerFactory
    {
        //***********************************************************************
        /// <summary>
        /// Return the script compiler of <br />
        /// <c>(DefaultSyvonixScript)</c> <br />
        /// The script that the survey has the responsability to create since 
        /// Askiavista control does not provide method to add. Askiavista control will 
        /// only use and verify the script.
        /// </summary>
        /// <returns>Return Default Syvonix script compiler.</returns>
        //***********************************************************************
        public static IScriptCompiler GetDefaultSyvonixScriptCompiler()
        {
            // A compiler with QuestionId 0, so it verifies and counts without a self-reference
            // check.
            return new DefaultSyvonixScript();
        }

        //***********************************************************************
        /// <summary>
        /// Return the script compiler of <br />
        /// <c>(DefaultSyvonixScript)</c> <br />
        /// The script that the compiler must validate the constraint based on the 
        /// given questionId.
        /// </summary>
        /// <param name="questionId">Question identifier used to verify the
        /// constraint</param>
        /// <returns>Return Default Syvonix script compiler.</returns>
        //***********************************************************************
        public static IScriptCompiler GetDefaultSyvonixScriptCompiler(int questionId)
        {
            return new DefaultSyvonixScript(questionId);
        }

        //***********************************************************************
        /// <summary>
        /// Return the script compiler of <br />
        /// <c>(DefaultSyvonixScript)</c> <br />
        /// The script that the compiler must validate the constraint based on the 
        /// given questionId and verify if it returns a valid result.
        /// </summary>
        /// <param name="questionId">Question identifier used to verify the
        /// constraint</param>
        /// <param name="isCountResult">
        /// <b>True</b> when the script must validate the result of constraint,
        /// <br />
        /// <b>False</b> the script must only verify its syntax.
        /// </param>
        /// <returns>Return Default Syvonix script compiler.</returns>
        //***********************************************************************
        public static IScriptCompiler GetDefaultSyvonixScriptCompiler(int questionId, bool isCountResult)
        {
            // With isCountResult false the script is only verified and Result stays null.
            return new DefaultSyvonixScript(questionId, isCountResult);
        }

        //***********************************************************************
        /// <summary>
        /// <c>(ResponsesSyvonixScript)</c><br />
        /// The script that validates the constraint of a calculated responses.
        /// </summary>
        /// <returns>Return a Calculated response Syvonix script compiler.</returns>
        //***********************************************************************
        public static IScriptCompiler GetCalculatedResponseCompiler(int questionId)
        {
            return new ResponsesSyvonixScript(questionId);
        }


        //#####################################################################
        /// <summary>
        /// Provides the base class functionality of an Syvonix script compiler.
        /// </summary>
        /// <version>	6.1 	04-Jun-2009</version>
        //#####################################################################
        private abstract class CompilerBase : IScriptCompiler
        {
            protected int QuestionId;

            // a pointer to the instance of SyvonixVistaCtrl COM object
            protected Analyse AVSCtrl;

            /// <value>The script property</value>
            protected string Script = string.Empty;
            #region IScriptCompiler Members

            protected abstract bool CompileScript();

            protected void Init(int questionId) { 
                QuestionId = questionId;
            }

            public virtual bool Compile(string script)
            {
                Script = script;
                // The empty check runs before the control is obtained, so an empty script never
                // reaches the analysis component.
                if (!ValidateIsEmpty())
                    return false;
                if (!InitializeControl())
                    return false;

                // Each subclass does its own verification on the trimmed script only after the
                // control is available.
                return CompileScript();
            }
            public object Result { get; protected set; }

            public IScriptCompilerException LastException { get; protected set; }
            #endregion
            //********************************************************************
            /// <summary>
            /// Check if the script is empty. If it is, then it initializes the qualifier.
            /// </summary>
            /// <returns>Returns true, if the script is empty. Otherwise false</returns>
            //********************************************************************
            protected virtual bool ValidateIsEmpty()
            {
                // A cheap check on the raw text before trimming.
                if (Script == string.Empty)
                {
                    LastException = new ScriptCompilerException("The script is empty");
                    return false;
                }

                // Script is kept in trimmed form for the compile step. A script of only whitespace
                // becomes empty here and is rejected.
                Script = Script.Trim();

                if (String.IsNullOrEmpty(Script))
                {
                    LastException = new ScriptCompilerException("The script is empty");
                    return false;
                }
                return true;
            }

            //********************************************************************
            /// <summary>
            /// Initializes the SyvonixVistaCtrl control of the survey in the context.
            /// </summary>
            /// <returns>True if the control is available. Otherwise false</returns>
            //********************************************************************
            protected virtual bool InitializeControl()
            {
                TalraRel mySurvey = AppContext.GetSurvey();
                if (mySurvey == null)
                {
                    LastException = new ScriptCompilerException("The survey was not defined in the context");
                    return false;
                }

                // The control is obtained with the current user's settings for the survey in the
                // context. Without a survey in the context, no control can be obtained.
                TalraRelSettings mySurveySettings = SurveySettingsFactory.GetByUser(mySurvey.Id, AppContext.GetUser());
                AVSCtrl = AppContext.GetSyvonixVistaCtrl(mySurveySettings);

                // A missing control is reported through LastException instead of failing later on
                // a null reference.
                if (AVSCtrl == null) {
                    LastException = new ScriptCompilerException("Cannot initialize SyvonixVistaCtrl");
                    return false;
                }

                return true;
            }
        }

        //#####################################################################
        /// <summary>
        /// Provides completion to the build-in Exception class that will provide the
        /// Script Compiler completion.
        /// </summary>
        /// <version>	2.8.6 	10-Nov-2006</version>
        //#####################################################################
        private class ScriptCompilerException : Exception, IScriptCompilerException
        {
            private static Hashtable _errorMessages;

            private static Hashtable GetErrorMessages()
            {
                lock (LockMessages)
                {
                    // The message table is built once, on first use, under a lock so concurrent
                    // first calls do not build it twice.
                    return _errorMessages ?? (_errorMessages = new Hashtable {
                        { 0, "Script is empty" },
                        { 1, "Invalid numeric expression" },
                        { 2, "Unexpected character" },
                        { 3, "Missing parameter" },
                        { 4, "Unknown question" },
                        { 5, "Cannot use chapter" },
                        { 6, "Missing date marker" },
                        { 7, "Invalid date" },
                        { 8, "Missing time marker" },
                        { 9, "Invalid time" },
                        { 10, "Missing string marker" },
                        { 11, "Missing set marker" },
                        { 12, "Invalid set" },
                        { 13, "Unexpected character" },
                        { 101, "Syntax error: Operator" },
                        { 102, "Unexpected parenthesis" },
                        { 103, "Closing parenthesis missing" },
                        { 104, "Invalid expression" },
                        { 105, "Ambiguous syntax" },
                        { 106, "Syntax error: Value" },
                        { 107, "Unexpected bracket" },
                        { 108, "Missing closed bracket" },
                        { 109, "Value expected" },
                        { 110, "Number expected" },
                        { 111, "String expected" },
                        { 112, "Date expected" },
                        { 113, "Cannot add" },
                        { 114, "Cannot subtract" },
                        { 115, "Cannot intersect" },
                        { 116, "Cannot multiply" },
                        { 117, "Cannot divide" },
                        { 118, "Cannot apply modulo" },
                        { 119, "Cannot compare" },
                        { 120, "Cannot apply logic" },
                        { 121, "Index is not a number" },
                        { 122, "Index applies to sets" },
                        { 123, "More than 1 value" },
                        { 124, "Parameters missing" },
                        { 125, "Parameters are not of the same type" },
                        { 126, "Question type not allowed" },
                        { 127, "Unknown response" },
                        { 1001, "Calculated response not allowed" },
                        { 1002, "Invalid response" },
                        { 1003, "Questions not supported" }
                    });
                }
            }
            private readonly string _mStrMessage = string.Empty;

            //********************************************************************
            /// <summary>
            /// Constructor of the exception
            /// </summary>
            /// <param name="message">The message that describes the error.</param>
            //********************************************************************
            public ScriptCompilerException(string message)
            {
                // Exceptions built from a plain message carry no script text, and ErrorCode, Start
                // and Length stay 0.
                Script = string.Empty;
                _mStrMessage = message;
            }

            //********************************************************************
            /// <summary>
            /// Constructor of the exception
            /// </summary>
            /// <param name="code">Less than zero if an error. Zero, if all it is ok.</param>
            /// <param name="start">The index of where the error occured</param>
            /// <param name="length">The length of the error.</param>
            //********************************************************************
            public ScriptCompilerException(Int32 code, Int32 start, Int32 length)
            {
                Script = string.Empty;

                Hashtable errorMessages = GetErrorMessages();

                // Codes that are not in the table still get a message, for example code 42 gives
                // "Error code: 42".
                _mStrMessage = !errorMessages.ContainsKey(code) ? "Error code: " + code : errorMessages[code].ToString();


                Start = start;
                Length = length;
                ErrorCode = code;
            }

            //********************************************************************
            /// <summary>
            /// The ErrorCode property
            /// </summary>
            //********************************************************************
            public Int32 ErrorCode { get; private set; }

            //********************************************************************
            /// <summary>
            /// The ErrorIndex property
            /// </summary>
            //********************************************************************
            public Int32 Start { get; private set; }

            //********************************************************************
            /// <summary>
            /// The ErrorLength property
            /// </summary>
            //********************************************************************
            public Int32 Length { get; private set; }

            //********************************************************************
            /// <summary>
            /// The Script property
            /// </summary>
            //********************************************************************
            public string Script { get; private set; }

            /// <summary> Gets a message that describes the current exception. </summary>
            public override string Message
            {
                // The base Exception message is not used. Message always returns the text chosen
                // in the constructor.
                get { return _mStrMessage; }
            }

            private static readonly object LockMessages = new object();
        }


        //#####################################################################
        /// <summary>
        /// Provides ability to compile a Syvonix Script and return a result.
        /// </summary>
        /// <version>	2.8.6 	10-Nov-2006</version>
        //#####################################################################
        private class DefaultSyvonixScript : CompilerBase
        {
            /// <summary>
            /// Counting is on by default, so the constructors without isCountResult both verify and
            /// count.
            /// </summary>
            private readonly bool _mIsCountResult = true;

            /// <summary>
            /// Calculated variable ids already examined during the current self-reference check.
            /// </summary>
            private readonly Hashtable _mHtbVisitedIds = new Hashtable();

            //********************************************************************
            /// <summary>
            /// Default constructor
            /// </summary>
            //********************************************************************
            public DefaultSyvonixScript() { }


            //********************************************************************
            /// <summary>
            /// Constructor overload that verify the question constraint.
            /// </summary>
            /// <param name="questionId">Question constraint.</param>
            //********************************************************************
            public DefaultSyvonixScript(int questionId)
            {
                Init(questionId);
            }

            //********************************************************************
            /// <summary>
            /// Constructor overload that verify the question constraint with a
            /// count result verification.
            /// </summary>
            /// <param name="questionId">Question constraint.</param>
            /// <param name="isCountResult">
            /// True, count the result. False, only verify the script.
            /// </param>
            //********************************************************************
            public DefaultSyvonixScript(int questionId, bool isCountResult)
            {
                Init(questionId);
                _mIsCountResult = isCountResult;
            }

            //********************************************************************
            /// <summary>
            /// Executes the script.
            /// </summary>
            /// <returns>True if it has been done. Otherwise false</returns>
            //********************************************************************
            protected override bool CompileScript()
            {
                object nIndex, nCode, nEnd, nLength;

                AVSCtrl.VerifyScript(Script, out nIndex, out nCode, out nEnd, out nLength);

                int errorCode = (int)nCode;
                int errorIndex = (int)nEnd;
                int errorLength = (int)nLength;

                // Any non-zero code from VerifyScript is a syntax error. The script is neither
                // checked for self-reference nor counted.
                if (errorCode != 0)
                {
                    LastException = 
                        new ScriptCompilerException(errorCode,
                                                    errorIndex,
                                                    errorLength);
                    return false;
                }

                // QuestionId 0 means no question constraint, and the self-reference check is
                // skipped.
                if (QuestionId != 0)
                {
                    // Calculated variable references appear in scripts as "(-1|id". For example,
                    // QuestionId 12 gives "(-1|12". IsRedudancyError then looks for "(-1|12:" or
                    // "(-1|12)", so a reference to 123 does not match.
                    string pattern = "(-1|" + QuestionId;

                    _mHtbVisitedIds.Clear();
                    if (IsRedudancyError(Script, pattern))
                        return false;
                }

                // Counting only runs on a script that passed verification and the self-reference
                // check. A compiler built with isCountResult false only validates.
                if (_mIsCountResult) //return the result
                {
                    object nResult;
                    AVSCtrl.RunScriptCount(Script,
                                           out nIndex, out nCode, out nEnd, out nLength,
                                           out nResult);
                    // The count comes back as a COM object and is converted from its string form,
                    // so Result holds a double.
                    Result = Converter.ToDouble(nResult.ToString());
                }
                return true;
            }

            //********************************************************************
            /// <summary>
            /// Determines if the script is redundant based on the QuestionId
            /// constraint.
            /// </summary>
            /// <param name="script">The script to control.</param>
            /// <param name="pattern">The pattern to look for.</param>
            /// <returns>True if the script refers back to the question. Otherwise false</returns>
            //********************************************************************
            private bool IsRedudancyError(string script, string pattern)
            {
                // A direct reference to the question's own variable in the script is rejected
                // immediately.
                if (script.IndexOf(pattern + ":", StringComparison.Ordinal) != -1 || script.IndexOf(pattern + ")", StringComparison.Ordinal) != -1)
                {
                    LastException = new ScriptCompilerException("Cyclical redundancy error.");
                    return true;
                }

                // The check then goes through each calculated variable the script uses. Each one's
                // formula is tested for a direct reference to the question, and then searched in
                // the same way for the variables it uses. For example, if the script uses variable
                // 7 and the formula of 7 uses "(-1|12)", question 12 is rejected.
                Hashtable _mHtbCalculatedIds = GetCalculatedQuestionDefinition(script);

                foreach (Object key in _mHtbCalculatedIds.Keys)
                {
                    if (_mHtbVisitedIds.ContainsKey(key))
                        continue;
                    _mHtbVisitedIds.Add(key, key);

                    string def = _mHtbCalculatedIds[key].ToString();

                    if (def.IndexOf(pattern + ":", StringComparison.Ordinal) != -1 || def.IndexOf(pattern + ")", StringComparison.Ordinal) != -1)
                    {
                        LastException = new ScriptCompilerException("Cyclical redundancy error.");
                        return true;
                    }

                    // The recursion follows references to any depth, which also catches indirect
                    // loops such as 12 using 7 and 7 using 12.
                    if (IsRedudancyError(def, pattern))
                        return true;
                }
                return false;
            }

            //********************************************************************
            /// <summary>
            /// Get the ids in a string and returns a hastable with formula as a value.
            /// </summary>
            /// <param name="script">The script to look into.</param>
            /// <returns>A hastable of formulas.</returns>
            //********************************************************************
            private Hashtable GetCalculatedQuestionDefinition(string script)
            {
                Hashtable _mHtbFormulas = new Hashtable();

                Hashtable ids = GetCalculatedQuestionIds(script);

                // Builds a "VariableId=a OR VariableId=b" filter from the referenced ids.
                string sqlConcatIds = string.Empty;
                foreach (Object key in ids.Keys) {
                    if (sqlConcatIds != string.Empty)
                        sqlConcatIds += " OR ";
                    sqlConcatIds += "VariableId=" + key;
                }

                // If no "(-1|id" reference is found, no query runs and an empty table is returned,
                // which ends the recursion in IsRedudancyError.
                if (sqlConcatIds == string.Empty)
                    return _mHtbFormulas;

                string sqlStatement = "SELECT * " + 
                                      "FROM AV_Survey_Variables " +
                                      "WHERE (" + sqlConcatIds + ")";

                Query mySyvonixQuery = QueryFactory.GetQuery();
                IDataReader myDataReader = mySyvonixQuery.GetReader(sqlStatement);
                while (myDataReader.Read()) 
                {
                     Int32 varId = (Int32)myDataReader["VariableId"];

                     // Only the first row per variable id is kept.
                     if (!_mHtbFormulas.ContainsKey(varId))
                     {
                         Int32 type = Converter.ToInt(myDataReader["Type"].ToString());
                         // Type 0 variables store their formula in NumericScript. All other types
                         // store it in Responses, and that text is what gets searched for
                         // references.
                         string formula = (type == 0) ? 
                                myDataReader["NumericScript"].ToString() :
                                myDataReader["Responses"].ToString();

                         _mHtbFormulas.Add(varId, formula);
                     }
                }
                myDataReader.Close();

                return _mHtbFormulas;
            }

            //********************************************************************
            /// <summary>
            /// Extract from the script a sequence of (-1|id
            /// </summary>
            /// <param name="script">The script to looka for cocktail pattern.</param>
            /// <returns>An hastable that includes all ids group.</returns>
            //********************************************************************
            private Hashtable GetCalculatedQuestionIds(string script)
            {
                Hashtable calculatedId = new Hashtable();

                bool flag = true;
                int startIndex = 0, fromIndex;
                while (flag)
                {
                    // Searches for each "(-1|" marker from startIndex onward. The table is
                    // returned once no further marker is found.
                    fromIndex = script.IndexOf("(-1|", startIndex, StringComparison.Ordinal);
                    if (fromIndex == -1)
                        return calculatedId;
                    // Skips the four characters of "(-1|" so that fromIndex points at the first
                    // digit of the id.
                    fromIndex += 4;

                    string number = script.Substring(fromIndex, 1);
                    // Grows the candidate one character at a time while it still reads as a
                    // number. An id is recorded only when the next character is ':' or ')'. For
                    // example, "(-1|45:" records "45", not "4".
                    while (MathUsefull.IsNumber(number))
                    {
                        string nextBit = script.Substring(fromIndex + number.Length, 1);
                        if (nextBit == ":" || nextBit == ")")
                            if (!calculatedId.ContainsKey(number))  //1 may be presents times
                                calculatedId.Add(number, number);

                        number += nextBit;
                    }

                    // The search resumes after the id and its terminating character. When this
                    // runs past the end of the script, the scan ends.
                    startIndex = fromIndex + number.Length + 1;
                    if (startIndex >= script.Length)    //there is not more caractere in the script
                        flag = false;
                }

                return calculatedId;
            }
        }

        //#####################################################################
        /// <summary>
        /// Provides ability to compile/control a Syvonix Script and return a
        /// result.
        /// </summary>
        //#####################################################################
        private class ResponsesSyvonixScript : CompilerBase
        {
            public ResponsesSyvonixScript(int questionId)
            {
                Init(questionId);
            }

            //********************************************************************
            /// <summary>
            /// Executes the script.
            /// </summary>
            /// <returns>True if it has been done. Otherwise false</returns>
            //********************************************************************
            protected override bool CompileScript()
            {
                object nIndex;
                object nCode;
                object nEnd;
                
                //nLength not use here
                AVSCtrl.VerifyResponseScript(Script, QuestionId, out nCode, out nIndex, out nEnd);

                int errorCode = (int)nCode;
                int errorIndex = (int)nIndex;
                int errorLength = (int)nEnd;

                // Calculated response scripts are only verified. There is no count and no
                // self-reference check, and Result stays null.
                if (errorCode != 0)
                {
                    LastException = 
                        new ScriptCompilerException(errorCode,
                                                    errorIndex,
                                                    errorLength);
                    return false;
                }
                return true;
            }
        }
    }
}
