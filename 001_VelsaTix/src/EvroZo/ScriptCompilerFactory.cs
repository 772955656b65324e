/*
 * Creates and runs compilers for three kinds of script behind IScriptCompiler, chosen by the
 * static factory methods. Each call to Compile runs the CompilerBase steps in order: check the
 * script is not blank, get the analysis control from MelveZo.AppContext, then run the subclass's
 * CompileScript. Failures are returned as false, with the reason kept in LastException rather than
 * thrown, and a success may leave a value in Result. DefaultSyvonixScript verifies a survey
 * script, follows calculated-question references through AV_Survey_Variables to reject a script
 * that leads back to its own question, and can run a count. HierarchicalRulesCompiler parses a
 * bracketed rule language, expands templates from RulesTemplate, and resolves level rules against
 * the Hierarchy table into a HierarchicalLevelFilter.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace EvroZo
{
	#region ScriptCompilerFactory

    /// <summary>
    /// Every factory method builds a new compiler instance, so per-compile state such as visited
    /// questions or open templates is never shared between callers.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class ScriptCompilerFactory
	{
        /// <summary>
        /// QuestionId stays 0 here, which turns off the self-reference check, while counting stays
        /// on by default.
        /// </summary>
        public static IScriptCompiler GetDefaultSyvonixScriptCompiler()
        {
            DefaultSyvonixScript MyScript = new DefaultSyvonixScript();

            return MyScript;
        }

        /// <summary>
        /// A non-zero QuestionId turns on the self-reference check; counting stays on, so a
        /// successful compile stores the count in Result.
        /// </summary>
        public static IScriptCompiler GetDefaultSyvonixScriptCompiler(int QuestionId)
        {
            DefaultSyvonixScript MyScript = new DefaultSyvonixScript(QuestionId);

            return MyScript;
        }

        /// <summary>
        /// With IsCountResult false, RunScriptCount is skipped and Result stays null after a
        /// successful compile.
        /// </summary>
        public static IScriptCompiler GetDefaultSyvonixScriptCompiler(int QuestionId, bool IsCountResult)
        {
            DefaultSyvonixScript MyScript = new DefaultSyvonixScript(QuestionId, IsCountResult);

            return MyScript;
        }

        /// <summary>
        /// Verifies a response script for the given question; no count is run, so Result is never
        /// set by this compiler.
        /// </summary>
        public static IScriptCompiler GetCalculatedResponseCompiler(int QuestionId)
        {
            ResponsesSyvonixScript MyScript = new ResponsesSyvonixScript(QuestionId);

            return MyScript;
        }

        /// <summary>
        /// LevelKey names the reference level whose filter becomes Result; if no level in the
        /// database has that key, Compile fails with "Unknown reference level".
        /// </summary>
        public static IScriptCompiler GetHierarchicalLevelCompiler(string LevelKey)
        {
            HierarchicalRulesCompiler MyScript = new HierarchicalRulesCompiler(LevelKey);

            return MyScript;
        }

		#region CompilerBase Class

		/// <summary>
		/// Shared base that fixes the call order for every compiler: store the script, reject a
		/// blank one, build the control, then run CompileScript. Each step returns false and sets
		/// MyException to stop the chain.
		/// </summary>
		private abstract class CompilerBase : IScriptCompiler
		{
			/// <summary>
			/// Stays 0 unless Init is called; DefaultSyvonixScript treats 0 as having no question
			/// of its own.
			/// </summary>
			protected int QuestionId;
            /// <summary>
            /// Set only by a subclass on success and never cleared by Compile, so after a failed
            /// compile it still holds the value from an earlier success on the same instance.
            /// </summary>
            protected object oResult;
            /// <summary>
            /// Like oResult, this is not reset at the start of Compile; it is overwritten only when
            /// a step fails.
            /// </summary>
            protected IScriptCompilerException MyException;
            /// <summary>
            /// Rebuilt by InitializeControl on every Compile call before CompileScript runs, so it
            /// reflects the survey and user in the current context.
            /// </summary>
            protected DorreVan.Analyse AVSCtrl;

			protected string Script = string.Empty;

            /// <summary>
            /// Called only after ValidateIsEmpty and InitializeControl have both returned true, so
            /// Script has been trimmed and AVSCtrl is set unless a subclass overrides those steps.
            /// </summary>
            protected abstract bool CompileScript();

            protected void Init(int QuestionId)
            {
                this.QuestionId = QuestionId;
            }

            /// <summary>
            /// Script is stored before validation because ValidateIsEmpty writes the trimmed text
            /// back into it. The control is built only for a non-blank script, and CompileScript
            /// runs last, so it can rely on both.
            /// </summary>
            public virtual bool Compile(string Script)
			{
                this.Script = Script;
                if (! ValidateIsEmpty())
                    return false;

                if (! InitializeControl())
                    return false;

				return CompileScript();
			}

            public object Result
            {
                get { return oResult; }
            }
            public IScriptCompilerException LastException
			{
				get { return MyException; }
			}


            #region Protected Methods

            /// <summary>
            /// Rejects the exact empty string first, then trims and checks again, so a script of
            /// only whitespace such as "   " trims to "" and fails with the same message.
            /// </summary>
            protected virtual bool ValidateIsEmpty()
            {
                if (Script == string.Empty)
                {
                    MyException = new ScriptCompilerException("The script is empty");
                    return false;
                }

                // The trimmed text replaces Script, so positions reported later by the verifier
                // count from the first non-blank character.
                Script = Script.Trim();

                if (string.IsNullOrEmpty(Script))
                {
                    MyException = new ScriptCompilerException("The script is empty");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Needs a survey in the application context. Settings are looked up by that survey's
            /// Id and the current user, and the control is built from those settings; a missing
            /// survey or a null control each fail with their own message.
            /// </summary>
            protected virtual bool InitializeControl()
            {
                WeldeTra.TalraRel MySurvey = MelveZo.AppContext.GetSurvey();

                if (MySurvey == null)
                {
                    MyException = new ScriptCompilerException("The survey was not defined in the context");
                    return false;
                }

                WeldeTra.TalraRelSettings MySettings = WeldeTra.SurveySettingsFactory.GetByUser(MySurvey.Id, MelveZo.AppContext.GetUser());


                AVSCtrl = MelveZo.AppContext.GetSyvonixVistaCtrl(MySettings);

                if (AVSCtrl == null)
                {
                    MyException = new ScriptCompilerException("Cannot initialize SyvonixVistaCtrl");
                    return false;
                }

                return true;
            }

            #endregion
		}

		#endregion

        /// <summary>
        /// Error type used as IScriptCompilerException. Message is overridden to return
        /// m_strMessage, so the base Exception message is never shown. Start and Length mark a span
        /// in the script and stay 0 when only a message is given; Script stays empty unless
        /// HierarchicalRulesException fills it.
        /// </summary>
        private class ScriptCompilerException : Exception, IScriptCompilerException
        {
            protected int m_nStart;
            protected int m_nLength;
            protected string m_strMessage = string.Empty;
            protected string m_strScript = string.Empty;

            /// <summary>
            /// Used only by HierarchicalRulesException, whose constructors set the protected fields
            /// directly.
            /// </summary>
            protected ScriptCompilerException()
            {
            }
            public ScriptCompilerException(string Message)
            {
                m_strMessage = Message;
            }
            /// <summary>
            /// The message is looked up in the translation table under "errScript" followed by the
            /// code, so code 5 reads the entry "errScript5". Start and Length are kept as reported
            /// by the verifier.
            /// </summary>
            public ScriptCompilerException(int Code, int Start, int Length)
            {
                MelveZo.Translation MyTranslation = MelveZo.AppContext.GetTranslation();

                m_strMessage = MyTranslation["errScript" + Code.ToString()];

                m_nStart = Start;
                m_nLength = Length;
            }

            public int Start
            {
                get { return m_nStart; }
            }

            public int Length
            {
                get { return m_nLength; }
            }

            public string Script
            {
                get { return m_strScript; }
            }
            public override string Message
            {
                get { return m_strMessage;}
            }
        }

        /// <summary>
        /// Verifies a survey script with the analysis control, optionally rejects scripts that
        /// reach their own question through calculated-question definitions, and optionally counts
        /// matching responses into Result.
        /// </summary>
        private class DefaultSyvonixScript : CompilerBase
		{
            /// <summary>
            /// Defaults to true, so the one- and zero-argument constructors both count.
            /// </summary>
            private bool m_isCountResult = true;
            /// <summary>
            /// Holds the definition ids already expanded during one self-reference check; it stops
            /// the same definition being expanded twice and ends loops among definitions.
            /// </summary>
            private Hashtable m_VisitedQuestions = new Hashtable();

            public DefaultSyvonixScript()
            {}

            public DefaultSyvonixScript(int QuestionId)
            {
                Init(QuestionId);
            }

            public DefaultSyvonixScript(int QuestionId, bool IsCountResult)
            {
                Init(QuestionId);

                m_isCountResult = IsCountResult;
            }

            protected override bool CompileScript()
            {
                object pErrCode;
                object pErrorNumberExpected;
                object pStart;
                object pLength;

                object MyResponseId = null;
                // The out values come back as objects, and the casts below assume each one holds a
                // boxed int.
                AVSCtrl.VerifyScript(Script, out pErrCode, out pErrorNumberExpected, out pStart, out pLength);

                int pErrorNumberExpectedValue = (int)pErrorNumberExpected;
                int pStartValue = (int)pStart;
                int pLengthValue = (int)pLength;

                // Validity here is decided by pErrorNumberExpected; a non-zero value becomes the
                // translated message with the reported span.
                if (pErrorNumberExpectedValue != 0)
                {//  The script is invalid, there's nothing to do !
                    MyException = new ScriptCompilerException(pErrorNumberExpectedValue, pStartValue, pLengthValue);

                    return false;
                }


                if (QuestionId != 0)
                {//   Verify that no redundancy error is found


                    // For QuestionId 42 the pattern is "(-1|42", and IsRedudancyError looks for it
                    // followed by ':' or ')', so "(-1|42)" matches while "(-1|421)" does not.
                    string MyWord = "(-1|" + QuestionId;

                    // Cleared before each top-level check so that ids visited by an earlier
                    // Compile on the same instance are expanded again.
                    m_VisitedQuestions.Clear();
                    if( IsRedudancyError(Script, MyWord) )
                    {
                        return false;
                    }

                }



                if (m_isCountResult)
                {
                    AVSCtrl.RunScriptCount(Script, out pErrCode, out pErrorNumberExpected, out pStart, out pLength, out MyResponseId);

                    oResult = MelveZo.Converter.ToDouble(MyResponseId.ToString());
                }

                return true;
            }


            /// <summary>
            /// Depth-first search for Pattern: first in the given text, then in each
            /// calculated-question definition it references, then in theirs. Example: question 42's
            /// script references 7, definition 7 references 9, and definition 9 contains "(-1|42)",
            /// so the search ends with true. m_VisitedQuestions is shared across the recursion, so
            /// each definition is read at most once per check.
            /// </summary>
            private bool IsRedudancyError(string Script, string Pattern)
            {
                // A direct reference to the question in the text being checked is an error before
                // any definition is loaded.
                if ((Script.IndexOf(Pattern + ":") != -1) || (Script.IndexOf(Pattern + ")") != -1) )
                {
                    MyException = new ScriptCompilerException("Cyclical redundancy error.");

                    return true;
                }

                // Loads every definition referenced by this text in one query; an empty table
                // skips the loop and returns false.
                Hashtable MyCalculatedQuestionDefinition = this.GetCalculatedQuestionDefinition(Script);

                string MyScript;
                foreach( object KeyObject in MyCalculatedQuestionDefinition.Keys )
                {
                    // Keys here are the int VariableId values read from the database, which is
                    // what the visited table is keyed on.
                    if (m_VisitedQuestions.ContainsKey(KeyObject))
                        continue;
                    m_VisitedQuestions.Add(KeyObject, true);

                    MyScript = MyCalculatedQuestionDefinition[KeyObject].ToString();

                    if ((MyScript.IndexOf(Pattern + ":") != -1) || (MyScript.IndexOf(Pattern + ")") != -1))
                    {
                        MyException = new ScriptCompilerException("Cyclical redundancy error.");

                        return true;
                    }
                    else
                    {
                        // The recursion follows each referenced definition in turn. Only a
                        // reference to Pattern ends it with true; any other reference not yet
                        // visited is expanded further.
                        if( IsRedudancyError(MyScript, Pattern) )
                            return true;
                    }
                }

                return false;
            }


            /// <summary>
            /// Turns the ids found in Script into one query such as "VariableId=12 OR
            /// VariableId=30" and maps each VariableId to its definition text. A Type of 0 maps to
            /// the NumericScript column and any other Type to the Responses column.
            /// </summary>
            private System.Collections.Hashtable GetCalculatedQuestionDefinition(string Script)
            {
                System.Collections.Hashtable MyDefinition = new System.Collections.Hashtable();
                System.Collections.Hashtable MyIds = GetCalculatedQuestionIds(Script);

                string MyList = string.Empty;
                foreach (object Item in MyIds.Keys)
                {
                    if (MyList != string.Empty)
                        MyList += " OR ";

                    MyList += "VariableId=" + Item.ToString();
                }

                // No referenced ids means no query is sent and an empty table is returned.
                if (MyList == string.Empty)
                    return MyDefinition;

                string MyQuery = "SELECT * FROM AV_Survey_Variables WHERE (" + MyList + ")";
                TelneNo.Query MyConnection = TelneNo.QueryFactory.GetQuery();
                IDataReader MyResultSet = MyConnection.GetReader(MyQuery);

                int Id;
                int Type;

                while (MyResultSet.Read())
                {
                    // The cast expects VariableId to come back as a boxed int; the table's keys
                    // are therefore ints even though the ids were collected as strings.
                    Id = (int)MyResultSet["VariableId"];

                    // If a VariableId appears in more than one row, the first row read is kept.
                    if (!MyDefinition.ContainsKey(Id))
                    {
                        Type = MelveZo.Converter.ToInt(MyResultSet["Type"].ToString());

                        if (Type == 0) //NUMERIC
                        {
                            MyDefinition.Add(Id, MyResultSet["NumericScript"].ToString());
                        }
                        else
                        {
                            MyDefinition.Add(Id, MyResultSet["Responses"].ToString());
                        }
                    }
                }

                // The reader is closed only after all rows are read; an exception thrown inside
                // the loop leaves this line unreached.
                MyResultSet.Close();

                return MyDefinition;
            }

            /// <summary>
            /// Collects the ids that follow each "(-1|" marker. Text after the marker is grown one
            /// character at a time while MelveZo.MathUsefull.IsNumber accepts it. A candidate
            /// is recorded only when the next character is ':' or ')'. For "(-1|12)" the candidates
            /// are "1" and then "12", and only "12" is followed by ')', so only "12" is kept. Keys
            /// are strings, and each is stored once.
            /// </summary>
            private System.Collections.Hashtable GetCalculatedQuestionIds(string Script)
            {
                System.Collections.Hashtable MyIds = new System.Collections.Hashtable();
                bool isOk = true;
                int Index = 0;
                int Position;
                string MyScript;
                string MyChar;
                while (isOk)
                {
                    // Searches from Index, which moves past each marker already handled, so every
                    // "(-1|" in the script is visited once in order.
                    Position = Script.IndexOf("(-1|", Index);

                    if (Position == -1)
                        return MyIds;

                    // Skips the four characters of "(-1|" so candidate text starts at the first
                    // character after the marker.
                    Position += 4;

                    MyScript = Script.Substring(Position, 1);

                    while (MelveZo.MathUsefull.IsNumber(MyScript))
                    {
                        // Reads the character that follows the current candidate; a candidate is
                        // recorded only when this character is ':' or ')'.
                        MyChar = Script.Substring(Position + MyScript.Length, 1);

                        if (MyChar == ":" || MyChar == ")")
                        {
                            if (!MyIds.ContainsKey(MyScript))
                                MyIds.Add(MyScript, MyScript);
                        }

                        // The next character is appended even when it is ':' or ')', so the loop
                        // stops on the first growth that IsNumber rejects, leaving that character
                        // at the end of MyScript.
                        MyScript += MyChar;
                    }

                    // Resumes one character past the grown text. For "(-1|12)" at Position P, the
                    // grown text is "12)" and the next search starts at P+4+3+1.
                    Index = Position + MyScript.Length + 1;

                    if (Index >= Script.Length)
                        isOk = false;
                }

                return MyIds;
            }

        }

        /// <summary>
        /// Verifies a response script for QuestionId through VerifyResponseScript, with no
        /// self-reference check and no count.
        /// </summary>
        private class ResponsesSyvonixScript : CompilerBase
        {
            public ResponsesSyvonixScript(int QuestionId)
            {
                Init(QuestionId);
            }

            protected override bool CompileScript()
            {
                object pErrCode;
                object pStart;
                object pLength;
                AVSCtrl.VerifyResponseScript(Script, QuestionId, out pErrCode, out pStart, out pLength);

                int pErrCodeValue = (int)pErrCode;
                int pStartValue = (int)pStart;
                int pLengthValue = (int)pLength;

                // Here the error code itself decides validity, and a non-zero code is turned into
                // the translated message with the reported span.
                if (pErrCodeValue != 0)
                {//  The script is invalid, there's nothing to do !
                    MyException = new ScriptCompilerException(pErrCodeValue, pStartValue, pLengthValue);

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Compiles hierarchical level rules in four stages: parse, expand templates, load levels
        /// and match them to the script's level rules, then build the filter for m_strLevelKey,
        /// which becomes Result.
        /// </summary>
        private class HierarchicalRulesCompiler : CompilerBase
        {
            /// <summary>
            /// Query object from HierarchicalLevelFactory used for every SQL statement this
            /// compiler sends (templates and hierarchy items).
            /// </summary>
            private TelneNo.Query m_MyQuery;
            private string m_strLevelKey = string.Empty;
            /// <summary>
            /// Level key to IHierarchicalLevel for every level in the database; rebuilt by
            /// InitializeLevels on each compile.
            /// </summary>
            private Hashtable m_arrLevel = new Hashtable();
            /// <summary>
            /// Level key to the top-level LEVEL rule the script gives for it; levels without an
            /// entry are treated as "key{~All~}" by GetFilter and GetKeywordChild.
            /// </summary>
            private Hashtable m_arrItemByLevel = new Hashtable();
            /// <summary>
            /// Keys of templates whose expansion is in progress, compared without case, so "North"
            /// and "NORTH" count as the same template when checking self-inclusion.
            /// </summary>
            private Hashtable m_arrOpenTemplates = new Hashtable(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Shared keyword registry also used by the parser, so its LastException reflects the
            /// most recent check by any user.
            /// </summary>
            private HierarchicalRulesKeywords m_MyKeywords = HierarchicalRulesKeywords.GetInstance();

            public HierarchicalRulesCompiler(string LevelKey)
            {
                m_strLevelKey = LevelKey;
                m_MyQuery = WeldeTra.HierarchicalLevelFactory.GetQuery();
            }

            #region Overridables

            /// <summary>
            /// Always passes, so an empty script compiles. It parses to no rules, the reference
            /// level falls back to ~All~, and every key at that level is visible. The script is not
            /// trimmed; the parser skips spaces and line breaks itself.
            /// </summary>
            protected override bool ValidateIsEmpty()
            {
                return true;
            }

            /// <summary>
            /// Levels must be loaded after parsing because InitializeLevels checks each level name
            /// in the tree; the filter needs both the levels and the per-level rules.
            /// </summary>
            protected override bool CompileScript()
            {
                HierarchicalRulesParser SyntaxTree = GetSyntaxTree(Script);
                if (SyntaxTree == null)
                    return false;

                if (!InitializeLevels(SyntaxTree))
                    return false;

                IScriptCompilerHierarchicaLevelFilter MyFilter = GetFilter();
                if (MyFilter == null)
                    return false;

                // The filter is stored only when every stage succeeded.
                this.oResult = MyFilter;
                return true;
            }

            #endregion

            #region Syntax Tree Management

            /// <summary>
            /// A parse failure copies the parser's exception, which carries the position and script
            /// text; a successful parse then goes through template expansion.
            /// </summary>
            private HierarchicalRulesParser GetSyntaxTree(string Script)
            {
                HierarchicalRulesParser MySyntaxTree = new HierarchicalRulesParser(Script);

                if (!MySyntaxTree.Parse())
                {
                    MyException = MySyntaxTree.LastException;

                    return null;
                }

                return GetSyntaxTreeWithTemplates(MySyntaxTree);
            }

            /// <summary>
            /// Returns the same tree when no template was seen. Otherwise it builds a new tree over
            /// the same script text, copying each top-level item and putting the expanded template
            /// tree in place of each top-level ~Template item. Only top-level items are examined
            /// here.
            /// </summary>
            private HierarchicalRulesParser GetSyntaxTreeWithTemplates(HierarchicalRulesParser SyntaxTree)
            {
                if (!SyntaxTree.HasTemplate)
                {
                    return SyntaxTree;
                }

                HierarchicalRulesParser NewSyntaxTree = new HierarchicalRulesParser(SyntaxTree.Script);

                IEnumerator<HierarchicalRuleItem> MyEnumerator = SyntaxTree.GetEnumerator();

                while (MyEnumerator.MoveNext())
                {
                    if (MyEnumerator.Current.Type == HierarchicalRuleItem.eWordType.METHOD
                        && MyEnumerator.Current.Word == HierarchicalRulesKeywords.KW_TEMPLATE)
                    { //--> This is a syntax template
                        HierarchicalRulesParser MyTemplateTree = GetTemplateTree(MyEnumerator.Current);
                        if (MyTemplateTree == null)
                            return null;

                        NewSyntaxTree.Add(MyTemplateTree);

                    }
                    else
                    {
                        NewSyntaxTree.Add(MyEnumerator.Current);
                    }
                }

                return NewSyntaxTree;
            }

            /// <summary>
            /// Resolves one ~Template call: the first argument is the template key, its Rules text
            /// is read from RulesTemplate, the remaining arguments fill its placeholders, and the
            /// result is parsed and expanded in turn.
            /// </summary>
            private HierarchicalRulesParser GetTemplateTree(HierarchicalRuleItem TemplateRule)
            {
                if (TemplateRule.Count == 0)
                {
                    MyException = new HierarchicalRulesException("Missing key of template", TemplateRule);
                    
                    return null;
                }

                // A key written as a keyword, as in ~Template(~All~), is typed KEYWORD rather than
                // STRING and is rejected here.
                if (TemplateRule[0].Type != HierarchicalRuleItem.eWordType.STRING)
                {
                    MyException = new HierarchicalRulesException("Cannot use '" + TemplateRule[0].Word + "' as the key of template", TemplateRule[0]);

                    return null;
                }

                string Key = TemplateRule[0].Word;
                if (Key == string.Empty)
                {
                    MyException = new HierarchicalRulesException("Cannot found the key of template", TemplateRule);

                    return null;
                }

                // The key is already being expanded further up the chain. Example: A includes B
                // and B includes A; expanding A's copy of B meets A again and fails with "The
                // template 'A' calls itself".
                if (m_arrOpenTemplates.ContainsKey(Key))
                {
                    MyException = new HierarchicalRulesException("The template '" + Key + "' calls itself", TemplateRule);

                    return null;
                }

                // The key goes through TelneNo.Query.FormatString before it is embedded in the SQL
                // text.
                string MySQL = "SELECT Rules FROM RulesTemplate WHERE TemplateKey='" + TelneNo.Query.FormatString(Key) + "'";

                IDataReader MyResultSet = (IDataReader)m_MyQuery.GetReader(MySQL);

                // A null reader is taken as a failed query, and the query object's LastException
                // supplies the message.
                if (MyResultSet == null)
                {
                    MyException = new HierarchicalRulesException(m_MyQuery.LastException.Message);

                    return null;
                }

                string Script = string.Empty;

                if (MyResultSet.Read())
                {
                    Script = MyResultSet["Rules"].ToString();
                }

                // A second row means the key is not unique, which fails even though the first row
                // was read.
                if (MyResultSet.Read())
                {
                    MyException = new HierarchicalRulesException("Duplicate template key ('" + Key + "')");
                    MyResultSet.Close();

                    return null;
                }
                MyResultSet.Close();

                // A missing row and a row with empty Rules both end here with the same message.
                if (Script == string.Empty)
                {
                    MyException = new HierarchicalRulesException("The template '" + Key + "' seems to be empty or doesn't exist");

                    return null;
                }

                // Argument i replaces the placeholder "#(i-1)#". For ~Template(Std,North,South),
                // "#0#" becomes "North" and "#1#" becomes "South". A nested argument is written
                // back in script form by HierarchicalRuleItem.ToString, so ~Exc[a;b] is inserted
                // as "~Exc[a;b]". Placeholders without a matching argument are left as they are.
                if (TemplateRule.Count > 1)
                {
                    for (int i = 1; i < TemplateRule.Count; i++)
                    {
                        Script = Script.Replace("#" + (i - 1).ToString() + "#", TemplateRule[i].ToString());
                    }
                }

                HierarchicalRulesParser MySyntaxTree = new HierarchicalRulesParser(Script);

                if (!MySyntaxTree.Parse())
                {
                    MyException = MySyntaxTree.LastException;

                    return null;
                }

                // The key is marked open only while its own body is expanded and unmarked in the
                // finally block, so the same template may appear twice side by side; only nesting
                // it inside itself is rejected.
                m_arrOpenTemplates.Add(Key, true);
                try
                {
                    return GetSyntaxTreeWithTemplates(MySyntaxTree);
                }
                finally
                {
                    m_arrOpenTemplates.Remove(Key);
                }
            }

            /// <summary>
            /// Loads every level into m_arrLevel, failing when there are none or when two share a
            /// key, then matches the script's level rules against them.
            /// </summary>
            private bool InitializeLevels(HierarchicalRulesParser SyntaxTree)
            {
                m_arrLevel.Clear();

                WeldeTra.IHierarchicalLevelCollection MyLevels = WeldeTra.HierarchicalLevelFactory.GetLevelCollection();

                if (MyLevels.Count == 0)
                {
                    MyException = new ScriptCompilerException("No level found or cannot load the database");

                    return false;
                }

                IEnumerator<WeldeTra.IHierarchicalLevel> MyEnumerator = MyLevels.GetEnumerator();

                while (MyEnumerator.MoveNext())
                {
                    if (m_arrLevel.ContainsKey(MyEnumerator.Current.Key))
                    {
                        MyException = new ScriptCompilerException("Duplicate level key ('" + MyEnumerator.Current.Key + "') in database");

                        return false;
                    }
                    m_arrLevel.Add(MyEnumerator.Current.Key, MyEnumerator.Current);
                }

                return InitializeItemsByLevel(SyntaxTree);
            }

            /// <summary>
            /// The reference level must exist. Each top-level LEVEL rule must name a known level
            /// and appear at most once, so "Region{a};Region{b}" fails with "Duplicate level
            /// definition". Other top-level items are ignored here.
            /// </summary>
            private bool InitializeItemsByLevel(HierarchicalRulesParser SyntaxTree)
            {
                if (!m_arrLevel.ContainsKey(m_strLevelKey))
                {
                    MyException = new HierarchicalRulesException("Unknown reference level");

                    return false;
                }

                m_arrItemByLevel = new Hashtable();

                IEnumerator<HierarchicalRuleItem> MyEnumerator = SyntaxTree.GetEnumerator();
                while (MyEnumerator.MoveNext())
                {
                    if (MyEnumerator.Current.Type == HierarchicalRuleItem.eWordType.LEVEL)
                    {
                        if (!m_arrLevel.ContainsKey(MyEnumerator.Current.Word))
                        {
                            MyException = new HierarchicalRulesException("Unknown level", MyEnumerator.Current);

                            return false;
                        }

                        if (m_arrItemByLevel.ContainsKey(MyEnumerator.Current.Word))
                        {
                            MyException = new HierarchicalRulesException("Duplicate level definition", MyEnumerator.Current);

                            return false;
                        }

                        m_arrItemByLevel.Add(MyEnumerator.Current.Word, MyEnumerator.Current);
                    }
                }

                return true;
            }
            #endregion


            /// <summary>
            /// Uses the script's rule for the reference level, or builds "key{~All~}" when the
            /// script has none, and turns it into a filter.
            /// </summary>
            private HierarchicalLevelFilter GetFilter()
            {
                HierarchicalRuleItem CurrentItem = null;

                if (m_arrItemByLevel.ContainsKey(m_strLevelKey))
                {
                    CurrentItem = (HierarchicalRuleItem)m_arrItemByLevel[m_strLevelKey];
                }
                else
                {
                    CurrentItem = new HierarchicalRuleItem(m_strLevelKey, HierarchicalRuleItem.eWordType.LEVEL);
                    CurrentItem.Add(new HierarchicalRuleItem("~All~", HierarchicalRuleItem.eWordType.KEYWORD));
                }

                HierarchicalLevelFilter MyFilter = GetLevelFilter(CurrentItem);

                if (MyFilter == null)
                {
                    // A more specific error set further down is kept; the generic message is used
                    // only when none was recorded.
                    if(MyException == null)
                        MyException = new ScriptCompilerException("Cannot obtain the filter of current level");

                    return null;
                }

                return MyFilter;
            }


            /// <summary>
            /// Folds each child of a level rule into one filter. A plain word is an explicit
            /// selection, an ~Exc array adds removals, and any other item is resolved to keys that
            /// are added as selections. Example: Region{North;~Exc[South]} selects North and
            /// removes South. ~All~ resolves to an empty list, adds nothing, and so leaves the
            /// filter non-explicit.
            /// </summary>
            private HierarchicalLevelFilter GetLevelFilter(HierarchicalRuleItem LevelRule)
            {
                string MyLevel = LevelRule.Word;
                IEnumerator<HierarchicalRuleItem> MyEnumerator = LevelRule.GetEnumerator();

                HierarchicalLevelFilter MyFilter = new HierarchicalLevelFilter();

                while (MyEnumerator.MoveNext())
                {
                    if (MyEnumerator.Current.Type == HierarchicalRuleItem.eWordType.STRING)
                    {   //---> Selection
                        MyFilter.AddItem(MyEnumerator.Current.Word, false);
                    }
                    else
                    {
                        bool isRemove = false;
                        if(MyEnumerator.Current.Type == HierarchicalRuleItem.eWordType.ARRAY
                            && MyEnumerator.Current.Word == HierarchicalRulesKeywords.KW_EXCEPT)
                        { //---> Removed items
                            isRemove = true;
                        }

                        // Resolving a rule can query the database and recurse into other levels'
                        // rules through ~Child~ and ~Parent~.
                        ArrayList MyList = GetResults(MyLevel, MyEnumerator.Current);

                        if (MyList == null)
                        {
                            if(MyException == null)
                                MyException = new ScriptCompilerException("Cannot obtain the results of rule");

                            return null;
                        }

                        MyFilter.AddItem(MyList, isRemove);
                    }
                }

                return MyFilter;
            }

            #region Results Management

            /// <summary>
            /// Dispatches on the item type to the keyword, array or method handler; each returns a
            /// list of hierarchy keys or null with MyException set. STRING and LEVEL items reaching
            /// this point are reported as non-managed.
            /// </summary>
            private ArrayList GetResults(string CurrentLevel, HierarchicalRuleItem ItemRule)
            {
                if (ItemRule.Type == HierarchicalRuleItem.eWordType.KEYWORD)
                {
                    return GetKeywordResults(CurrentLevel, ItemRule);
                }
                else if (ItemRule.Type == HierarchicalRuleItem.eWordType.ARRAY)
                {
                    return GetArrayResults(CurrentLevel, ItemRule);
                }
                else if (ItemRule.Type == HierarchicalRuleItem.eWordType.METHOD)
                {
                    return GetMethodResults(CurrentLevel, ItemRule);
                }
                else
                {
                    MyException = new ScriptCompilerException("Non-managed type (" + ItemRule.Type.ToString() + ")");

                    return null;
                }
            }

            /// <summary>
            /// Only ~ChildOf is handled; any other method name reaching this point, such as a
            /// ~Template that was not expanded, fails as not implemented.
            /// </summary>
            private ArrayList GetMethodResults(string CurrentLevel, HierarchicalRuleItem MethodRule)
            {
                if (MethodRule.Word == HierarchicalRulesKeywords.KW_CHILD_OF)
                {
                    return GetMethodChildOf(CurrentLevel, MethodRule);
                }
                else
                {
                    MyException = new HierarchicalRulesException("Treatment of method " + MethodRule.Word + " was not implemented", MethodRule);
                
                    return null;
                }
            }

            /// <summary>
            /// Resolves ~ChildOf(Target, keys...) to the keys at CurrentLevel that descend from the
            /// given keys at the Target level. It walks parents from CurrentLevel up to Target,
            /// stacking the levels passed, then maps the key list one level down per popped level.
            /// </summary>
            private ArrayList GetMethodChildOf(string CurrentLevel, HierarchicalRuleItem MethodRule)
            {
                if (MethodRule.Count == 0)
                {
                    MyException = new HierarchicalRulesException("The " + HierarchicalRulesKeywords.KW_CHILD_OF + " method cannot have a non-argument", MethodRule);

                    return null;
                }

                // The first argument names the ancestor level; it must be a known level, but
                // whether it is really an ancestor is found only by the walk below.
                string TargetLevel = MethodRule[0].Word;
                if (!m_arrLevel.ContainsKey(TargetLevel))
                {
                    MyException = new HierarchicalRulesException("The target level '" + TargetLevel + "' was not found", MethodRule[0]);

                    return null;
                }

                WeldeTra.IHierarchicalLevel MyLevel = (WeldeTra.IHierarchicalLevel)m_arrLevel[CurrentLevel];

                // A level whose ParentKey is not a known level has no path upward, so no target
                // can be reached from it.
                if (!m_arrLevel.ContainsKey(MyLevel.ParentKey))
                {
                    MyException = new HierarchicalRulesException("Unreachable target level cannot be reached ('" + CurrentLevel + "')", MethodRule);

                    return null;
                }

                // Example with Country above Region above City: for CurrentLevel City and
                // ~ChildOf(Country,FR), City is pushed, then Region; the walk stops on reaching
                // Country without pushing it. Region pops first, then City.
                Stack<WeldeTra.IHierarchicalLevel> MyOrdering = new Stack<WeldeTra.IHierarchicalLevel>();

                MyOrdering.Push(MyLevel);
                WeldeTra.IHierarchicalLevel MyParentLevel = (WeldeTra.IHierarchicalLevel)m_arrLevel[MyLevel.ParentKey];
                if (MyParentLevel.Key != TargetLevel)
                {
                    MyOrdering.Push(MyParentLevel);

                    // Each step must find the next parent among the known levels; running off the
                    // top of the hierarchy without meeting TargetLevel fails with the unreachable
                    // message.
                    while (MyParentLevel.Key != TargetLevel)
                    {
                        if (!m_arrLevel.ContainsKey(MyParentLevel.ParentKey))
                        {
                            MyException = new HierarchicalRulesException("Unreachable target level cannot be reached ('" + CurrentLevel + "')", MethodRule);

                            return null;
                        }
                        MyParentLevel = (WeldeTra.IHierarchicalLevel)m_arrLevel[MyParentLevel.ParentKey];

                        if (MyParentLevel.Key != TargetLevel)
                            MyOrdering.Push(MyParentLevel);
                    }
                }


                ArrayList MyArray = new ArrayList();
                
                // Arguments after the first are the starting keys. A keyword method such as a
                // nested ~ChildOf is resolved with the same CurrentLevel and its keys are
                // appended; other keywords such as ~All~ are rejected, and plain words are taken
                // as keys.
                for(int i = 1; i < MethodRule.Count; i++)
                {
                   if( m_MyKeywords.IsKeyword(MethodRule[i].Word) )
                   {
                       if(MethodRule[i].Type == HierarchicalRuleItem.eWordType.METHOD)
                       {
                           ArrayList SubMethodArray = GetResults(CurrentLevel, MethodRule[i]);
                           if(SubMethodArray == null)
                               return null;

                           MyArray.AddRange(SubMethodArray);
                       }
                       else
                       {
                           MyException = new HierarchicalRulesException("Incorrect parameter. The "
                               + HierarchicalRulesKeywords.KW_CHILD_OF + "() method cannot accept keyword as parameters"
                               , MethodRule[i]);
                           
                           return null;
                       }
                   }
                   else
                   {
                        MyArray.Add(MethodRule[i].Word);
                   }
                }

                ArrayList Results = MyArray;
                WeldeTra.IHierarchicalLevel MyItem;
                // Popping goes from the level just below the target down to CurrentLevel, so each
                // step turns parent keys into the keys of their children; any empty list stays
                // empty without a query.
                while (MyOrdering.Count > 0)
                {
                    MyItem = MyOrdering.Pop();

                    ArrayList NewResults = GetChildsOfItem(MyItem.Key, Results);

                    if (NewResults == null)
                        return null;

                    Results = NewResults;
                }

                return Results;
            }

            /// <summary>
            /// Only ~Exc is handled. Its plain words are taken as keys, and nested items such as
            /// ~Child~ are resolved and appended, so ~Exc[A;~Child~] yields A plus the keys from
            /// ~Child~.
            /// </summary>
            private ArrayList GetArrayResults(string CurrentLevel, HierarchicalRuleItem ArrayRule)
            {
                ArrayList MyArray = new ArrayList();
                if (ArrayRule.Word == HierarchicalRulesKeywords.KW_EXCEPT)
                {
                    IEnumerator<HierarchicalRuleItem> MyEnumerator = ArrayRule.GetEnumerator();
                    while (MyEnumerator.MoveNext())
                    {
                        if (MyEnumerator.Current.Type == HierarchicalRuleItem.eWordType.STRING)
                        {
                            MyArray.Add(MyEnumerator.Current.Word);
                        }
                        else
                        {
                            ArrayList NonRemoves = GetResults(CurrentLevel, MyEnumerator.Current);
                            if (NonRemoves == null)
                                return null;

                            MyArray.AddRange(NonRemoves);
                        }
                    }
                    return MyArray;
                }
                else
                {
                    MyException = new HierarchicalRulesException("Treatment of array " + ArrayRule.Word + " was not implemented", ArrayRule);
                
                    return null;
                }
            }

            /// <summary>
            /// ~All~ gives an empty list, which leaves the filter non-explicit so that every key
            /// not removed stays visible; ~Child~ and ~Parent~ resolve through the neighbouring
            /// level's rule.
            /// </summary>
            private ArrayList GetKeywordResults(string CurrentLevel, HierarchicalRuleItem KeywordRule)
            {
                if (KeywordRule.Word == HierarchicalRulesKeywords.KW_ALL)
                {
                    return new ArrayList();
                }
                else if (KeywordRule.Word == HierarchicalRulesKeywords.KW_CHILDREN)
                {
                    return GetKeywordChild(CurrentLevel, KeywordRule);
                }
                else if (KeywordRule.Word == HierarchicalRulesKeywords.KW_PARENT)
                {
                    return GetKeywordParent(CurrentLevel, KeywordRule);
                }
                else
                {
                    MyException = new HierarchicalRulesException("Treatment of keyword " + KeywordRule.Word + " was not implemented", KeywordRule);

                    return null;
                }
            }

            /// <summary>
            /// Resolves ~Child~ to the keys at CurrentLevel that have at least one selected child.
            /// It takes the child level's rule (or "key{~All~}"), computes that level's selected
            /// keys, and maps them to their ParentKey values. Duplicate parents in the result are
            /// collapsed later by the filter's Hashtable.
            /// </summary>
            private ArrayList GetKeywordChild(string CurrentLevel, HierarchicalRuleItem KeywordRule)
            {
                HierarchicalRuleItem Child = null;

                foreach (object o in m_arrLevel.Keys)
                {
                    WeldeTra.IHierarchicalLevel MyLevel = (WeldeTra.IHierarchicalLevel)m_arrLevel[o];

                    if (MyLevel.ParentKey == CurrentLevel)
                    {
                        if (m_arrItemByLevel.ContainsKey(MyLevel.Key))
                        {
                            Child = (HierarchicalRuleItem)m_arrItemByLevel[MyLevel.Key];
                        }
                        else
                        {
                            Child = new HierarchicalRuleItem(MyLevel.Key, HierarchicalRuleItem.eWordType.LEVEL);
                            Child.Add(new HierarchicalRuleItem("~All~", HierarchicalRuleItem.eWordType.KEYWORD));
                        }
                    }
                }

                // No level has CurrentLevel as its parent, so the bottom level of the hierarchy
                // cannot use ~Child~.
                if (Child == null)
                {
                    MyException = new HierarchicalRulesException("Cannot found the child of level " + CurrentLevel, KeywordRule);

                    return null;
                }

                // A child rule that itself uses ~Parent~ would resolve back into this level
                // without end, so it is refused before any recursion.
                for (int i = 0; i < Child.Count; i++)
                {
                    if (Child[i].Word == HierarchicalRulesKeywords.KW_PARENT)
                    {
                        MyException = new HierarchicalRulesException("Redundancy error, the parent cannot inherit the child because the child already inherit parent.", KeywordRule);

                        return null;
                    }
                }

                // The child's rule may use ~Child~ again, which continues the resolution further
                // down the hierarchy.
                HierarchicalLevelFilter MyFilter = GetLevelFilter(Child);

                if (MyFilter == null)
                    return null;


                ArrayList RootResults = GetSelections(Child.Word, MyFilter);

                if (RootResults == null)
                    return null;

                return GetParentOfItem(Child.Word, RootResults);

            }

            /// <summary>
            /// Resolves ~Parent~ to the keys at CurrentLevel whose parent is selected by the parent
            /// level's rule. A parent level without a rule gets a bare item with no children, whose
            /// empty filter shows every parent key.
            /// </summary>
            private ArrayList GetKeywordParent(string CurrentLevel, HierarchicalRuleItem KeywordRule)
            {
                HierarchicalRuleItem Parent = null;

                WeldeTra.IHierarchicalLevel MyLevel = (WeldeTra.IHierarchicalLevel)m_arrLevel[CurrentLevel];
                // An empty ParentKey or one not among the known levels means CurrentLevel is the
                // top of the hierarchy here.
                if (MyLevel.ParentKey == string.Empty || !m_arrLevel.ContainsKey(MyLevel.ParentKey))
                {
                    MyException = new HierarchicalRulesException("Cannot found the parent of " + MyLevel.Key, KeywordRule);

                    return null;
                }

                if (m_arrItemByLevel.ContainsKey(MyLevel.ParentKey))
                {
                    Parent = (HierarchicalRuleItem)m_arrItemByLevel[MyLevel.ParentKey];
                }
                else
                {
                    Parent = new HierarchicalRuleItem(MyLevel.ParentKey, HierarchicalRuleItem.eWordType.LEVEL);
                }

                // A parent rule using ~Child~ would come back down into this level, so the pair is
                // refused before recursing.
                for (int i = 0; i < Parent.Count; i++)
                {
                    if (Parent[i].Word == HierarchicalRulesKeywords.KW_CHILDREN)
                    {
                        MyException = new HierarchicalRulesException("Redundancy error, the child cannot inherit the parent because the parent already inherit child.", KeywordRule);

                        return null;
                    }
                }

                HierarchicalLevelFilter MyFilter = GetLevelFilter(Parent);

                if (MyFilter == null)
                    return null;

                ArrayList RootResults = GetSelections(Parent.Word, MyFilter);
                if (RootResults == null)
                    return null;

                // The selected parent keys are turned into their children at CurrentLevel.
                return GetChildsOfItem(CurrentLevel, RootResults);
            }

            /// <summary>
            /// An explicit selection is answered from the filter alone, as selected minus removed,
            /// without a query. Otherwise every key at the level is read and kept unless removed; a
            /// filter removing South at Region yields every Region key except South.
            /// </summary>
            private ArrayList GetSelections(string CurrentLevel, HierarchicalLevelFilter Filter)
            {
                if (Filter.IsExplicitSelection)
                    return Filter.GetSelections();

                ArrayList RootSelection = new ArrayList();

                // Identifiers are bracketed and the level key goes through FormatString before
                // being embedded in the SQL text.
                string MySQL = "SELECT [Key] FROM [Hierarchy] WHERE [LevelKey]='" + TelneNo.Query.FormatString(CurrentLevel) + "'";
                IDataReader MyResultSet = (IDataReader)m_MyQuery.GetReader(MySQL);

                if (MyResultSet == null)
                {
                    MyException = new ScriptCompilerException( m_MyQuery.LastException.Message );

                    return null;
                }

                // Only the first column is read, and each key is compared and stored in string
                // form.
                while (MyResultSet.Read())
                {
                    if (Filter.IsVisibleItem(MyResultSet[0].ToString()))
                    {
                        RootSelection.Add(MyResultSet[0].ToString());
                    }
                }
                MyResultSet.Close();

                return RootSelection;
            }

            /// <summary>
            /// Wraps one key in a list so the single- and multi-key cases share one query builder.
            /// </summary>
            private ArrayList GetChildsOfItem(string CurrentLevel, string Key)
            {
                ArrayList Parents = new ArrayList();
                Parents.Add(Key);

                return GetChildsOfItem(CurrentLevel, Parents);
            }

            /// <summary>
            /// An empty key list returns an empty list at once, which also keeps an empty "()"
            /// condition out of the SQL. Keys FR and DE at level Region give "([ParentKey]='FR' OR
            /// [ParentKey]='DE') AND [LevelKey]='Region'".
            /// </summary>
            private ArrayList GetChildsOfItem(string CurrentLevel, ArrayList Keys)
            {
                if (Keys.Count == 0)
                {
                    return new ArrayList();
                }

                string MyRule = string.Empty;
                for (int i = 0; i < Keys.Count; i++)
                {
                    if (MyRule != string.Empty)
                        MyRule += " OR ";
                    MyRule += "[ParentKey]='" + TelneNo.Query.FormatString(Keys[i].ToString()) + "'";
                }

                string MySQL = "SELECT [Key] FROM [Hierarchy] WHERE (" + MyRule + ") AND [LevelKey]='" + TelneNo.Query.FormatString(CurrentLevel) + "'";
                return this.GetItemsFromDatabase(MySQL);
            }

            /// <summary>
            /// Wraps one key in a list for the multi-key overload.
            /// </summary>
            private ArrayList GetParentOfItem(string CurrentLevel, string Key)
            {
                ArrayList Childs = new ArrayList();
                Childs.Add(Key);

                return GetParentOfItem(CurrentLevel, Childs);
            }

            /// <summary>
            /// Mirror of GetChildsOfItem: returns the ParentKey of each listed key at the given
            /// level, one row per match, so the same parent can appear more than once.
            /// </summary>
            private ArrayList GetParentOfItem(string CurrentLevel, ArrayList Keys)
            {
                if (Keys.Count == 0)
                {
                    return new ArrayList();
                }

                string MyRule = string.Empty;
                for (int i = 0; i < Keys.Count; i++)
                {
                    if (MyRule != string.Empty)
                        MyRule += " OR ";
                    MyRule += "[Key]='" + TelneNo.Query.FormatString(Keys[i].ToString()) + "'";
                }

                string MySQL = "SELECT [ParentKey] FROM [Hierarchy] WHERE (" + MyRule + ") AND [LevelKey]='" + TelneNo.Query.FormatString(CurrentLevel) + "'";
                return this.GetItemsFromDatabase(MySQL);
            }

            /// <summary>
            /// Returns the first column of each row as the raw database value; callers turn values
            /// into strings where needed, as HierarchicalLevelFilter.AddItem does.
            /// </summary>
            private ArrayList GetItemsFromDatabase(string SQLQuery)
            {
                IDataReader MyResultSet = (IDataReader)m_MyQuery.GetReader(SQLQuery);

                // A null reader is treated as a failure only when the query object recorded an
                // exception.
                if (MyResultSet == null && m_MyQuery.LastException != null)
                {
                    MyException = new ScriptCompilerException(m_MyQuery.LastException.Message);

                    return null;
                }

                ArrayList Results = new ArrayList();
                while (MyResultSet.Read())
                {
                    Results.Add(MyResultSet[0]);
                }
                MyResultSet.Close();

                return Results;
            }

            #endregion

        }
        /// <summary>
        /// Single-pass character parser for the rule language: Name{item;item} for levels,
        /// ~Method(arg,arg) for methods, ~Exc[item;item] for arrays and ~Keyword~ for keywords. It
        /// keeps a stack of open markers and a parallel stack of open rule items; a closed item is
        /// attached to the enclosing open item or, at the outside, to the parser's own list, which
        /// is the top level of the tree.
        /// </summary>
        private class HierarchicalRulesParser:MelveZo.ExtendedListBase<HierarchicalRuleItem, HierarchicalRulesParser>
        {
            private string m_strScript = string.Empty;
            private HierarchicalRulesKeywords m_KeywordsValidator = HierarchicalRulesKeywords.GetInstance();

            private const char KEYWORD_MARKER = '~';
            public const char OPEN_LEVEL = '{';
            public const char CLOSE_LEVEL = '}';
            public const char OPEN_METHOD = '(';
            public const char CLOSE_METHOD = ')';
            public const char ARGUMENT_SEPARATOR = ',';
            public const char OPEN_ARRAY = '[';
            public const char CLOSE_ARRAY = ']';
            /// <summary>
            /// ';' separates items inside levels and arrays, while ',' is accepted only directly
            /// inside a method.
            /// </summary>
            public const char DEFAULT_SEPARATOR = ';';
            private const char SPACE = ' ';

            /// <summary>
            /// Opening characters not yet closed; it must be empty when the script ends, and a
            /// closer must match the character on top.
            /// </summary>
            private Stack<char> m_stkOpenMarker;
            /// <summary>
            /// Rule items opened by the markers above, pushed and popped together with them.
            /// </summary>
            private Stack<HierarchicalRuleItem> m_stkRules;

            /// <summary>
            /// The word being built with spaces dropped; m_nWordStart is the index where it began
            /// and is used for item positions and error spans.
            /// </summary>
            private string m_strWord = string.Empty;
            private int m_nWordStart;
            private int m_nIndex;

            /// <summary>
            /// True between the opening '~' of a keyword and whatever ends it.
            /// </summary>
            private bool m_isKeyWord;
            /// <summary>
            /// A single flag is enough because a '{' is refused while any marker is open, so levels
            /// never nest.
            /// </summary>
            private bool m_isLevelOpening;
            /// <summary>
            /// Set by "~Template(" and cleared only by the ')' that empties the marker stack, so
            /// nested brackets inside a template call keep it set.
            /// </summary>
            private bool m_isTemplateMethod;

            /// <summary>
            /// Set by a space that follows word text; the next non-space character in the same word
            /// is then an error, so "New York" fails while "NewYork " passes.
            /// </summary>
            private bool m_isLastCharAsSpace;

            private bool m_hasTemplate;

            /// <summary>
            /// Set by SetSyntaxError or by the final unclosed-marker check and read through
            /// LastException after Parse returns false.
            /// </summary>
            private IScriptCompilerException MyException;

            public HierarchicalRulesParser(string Script)
            {
                m_strScript = Script;
            }
            #region Public Methods

            /// <summary>
            /// Feeds each character to the dispatcher and stops at the first error, then checks
            /// that nothing is left open.
            /// </summary>
            public bool Parse()
            {
                m_stkOpenMarker = new Stack<char>();
                m_stkRules = new Stack<HierarchicalRuleItem>();

                int ScriptLenght = m_strScript.Length;
                while (m_nIndex < ScriptLenght)
                {
                    // The start is moved while the word is still empty, so leading spaces are
                    // skipped and the start lands on the first character of the word.
                    if (m_strWord == string.Empty)
                        m_nWordStart = m_nIndex;

                    char MyChar = m_strScript[m_nIndex];

                    if (!Parse(MyChar))
                    {
                        return false;
                    }

                    m_nIndex++;
                }

                // An unclosed marker or a leftover word both fail. A bare word at the outside, as
                // in "Region" or the trailing "b" of "A{x}b", is never attached to a rule and ends
                // here.
                if (m_stkOpenMarker.Count != 0 || m_strWord != string.Empty)
                {
                    MyException = new HierarchicalRulesException("Missing closing character", this, m_nWordStart, ScriptLenght - 1);

                    return false;
                }

                return true;
            }

            public bool HasTemplate
            {
                get { return m_hasTemplate; }
            }

            public string Script
            {
                get { return m_strScript; }
            }

            public IScriptCompilerException LastException
            {
                get { return MyException; }
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// The keyword marker is tested first so '~' never reaches word text; structural
            /// characters come next, and anything else is word text or a space.
            /// </summary>
            private bool Parse(char c)
            {
                if (IsKeywordMarker(c))
                {
                    return ParseKeywordMarker(c);
                }

                if (IsOpenMarker(c))
                {
                    return ParseOpenMarker(c);
                }

                if (IsCloseMarker(c))
                {
                    return ParseCloseMarker(c);
                }

                if (IsSeparatorMarker(c))
                {
                    return ParseSeparatorMarker(c);
                }

                return ParseCharacter(c);
            }

            /// <summary>
            /// Space, CR and LF are not added to the word. A space after word text arms
            /// m_isLastCharAsSpace; a space before any word text does not, so leading spaces are
            /// allowed.
            /// </summary>
            private bool ParseCharacter(char c)
            {
                bool MySpace = IsSpace(c);

                if (m_isLastCharAsSpace && !MySpace)
                {
                    SetSyntaxError("Invalid space(s)");

                    return false;
                }

                if (!MySpace)
                    m_strWord += c.ToString();

                m_isLastCharAsSpace = (MySpace && m_strWord != string.Empty);

                return true;
            }

            /// <summary>
            /// The first '~' of an empty word opens a keyword; the next '~' closes it. For "~All~",
            /// the first '~' sets m_isKeyWord and starts the word, "All" is appended, and the
            /// second '~' completes "~All~", which is checked as a KEYWORD and attached to the open
            /// rule. Open-ended names such as ~Exc and ~ChildOf are instead ended by '[' or '('.
            /// </summary>
            private bool ParseKeywordMarker(char c)
            {
                // A '~' inside word text, as in "ab~", is refused unless a keyword is already
                // open.
                if (!m_isKeyWord && m_strWord != string.Empty)
                {
                    SetSyntaxError("The keyword must begin by the '~' character");

                    return false;
                }
                else if (!m_isKeyWord && m_isLastCharAsSpace)
                {
                    SetSyntaxError("Invalid space(s)");
                    
                    return false;
                }

                m_isKeyWord = (m_strWord == string.Empty);
                m_strWord += c.ToString();

                if (!m_isKeyWord)
                {
                    // Closed keywords are allowed only inside a level body or a template call.
                    if(! (m_isLevelOpening || m_isTemplateMethod ) )
                    {
                        SetSyntaxError("No opening level or method");
                        
                        return false;
                    }

                    //---> Validate the type of keyword
                    if (!m_KeywordsValidator.IsCorrectKeyword(m_strWord, HierarchicalRuleItem.eWordType.KEYWORD))
                    {
                        SetSyntaxError(m_KeywordsValidator.LastException.Message);

                        return false;
                    }

                    AppendRule(HierarchicalRuleItem.eWordType.KEYWORD);
                }

                m_isLastCharAsSpace = false;

                return true;
            }

            /// <summary>
            /// Refuses '{' after a keyword name, '{' while anything is open, an opener with no name
            /// before it, and '[' outside a level or template. The name is then checked for its
            /// type: any non-keyword name may open a level, while a method or array must use a
            /// registered keyword of that type, so "Foo(" fails and "~ChildOf(" passes.
            /// </summary>
            private bool ParseOpenMarker(char c)
            {
                if (m_isKeyWord && c == OPEN_LEVEL)
                {
                    SetSyntaxError("The name of level cannot have a keyword marker");

                    return false;
                }
                else if (m_stkOpenMarker.Count > 0 && c == OPEN_LEVEL)
                {
                    SetSyntaxError("Missing closing character");

                    return false;
                }
                else if (m_strWord == string.Empty)
                {
                    SetSyntaxError("The level, method or array haven't name");

                    return false;
                }
                else if (!(m_isLevelOpening || m_isTemplateMethod) && c == OPEN_ARRAY)
                {
                    SetSyntaxError("No opening level or method");

                    return false;
                }


                if (c == OPEN_LEVEL)
                {
                    m_isLevelOpening = true;
                }
                // Template mode needs the exact name "~Template" before '('.
                if (c == OPEN_METHOD && m_strWord == HierarchicalRulesKeywords.KW_TEMPLATE)
                {
                    m_isTemplateMethod = true;
                }
                // Any opener seen in template mode, including the template's own '(', marks the
                // tree as having templates.
                if(m_isTemplateMethod)
                {
                    m_hasTemplate = true;
                }

                HierarchicalRuleItem.eWordType MyType = GetWordType(c);

                //---> Validate the type of keyword
                if (!m_KeywordsValidator.IsCorrectKeyword(m_strWord, MyType))
                {
                    SetSyntaxError(m_KeywordsValidator.LastException.Message);

                    return false;
                }

                // The current word becomes the name of the new rule item, and the word is reset
                // for the contents.
                m_stkOpenMarker.Push(c);
                OpenNewRule(MyType);

                return true;
            }

            /// <summary>
            /// Refuses a closer while a keyword is open (as in "~All]"), a closer with nothing
            /// open, and a closer that does not match the last opener (as in "{a)"). A pending word
            /// becomes the last STRING child before the rule is closed and attached to its parent.
            /// </summary>
            private bool ParseCloseMarker(char c)
            {
                if (m_isKeyWord)
                {
                    SetSyntaxError("Missing closing character");

                    return false;
                }

                if (m_stkOpenMarker.Count == 0)
                {
                    SetSyntaxError("Incorrect closing character");

                    return false;
                }

                char MyOpenMarker = m_stkOpenMarker.Pop();

                if (!IsAwaitedMarker(MyOpenMarker, c))
                {
                    SetSyntaxError("Incorrect closing character");

                    return false;
                }

                if (c == CLOSE_LEVEL)
                {
                    m_isLevelOpening = false;
                }
                // Only the ')' that empties the marker stack ends template mode, so in
                // "~Template(T,~Exc[a])" the ']' keeps it on and the final ')' turns it off.
                if (c == CLOSE_METHOD && m_stkOpenMarker.Count == 0 && m_isTemplateMethod)
                {
                    m_isTemplateMethod = false;
                }

                if (m_strWord != string.Empty)
                    AppendRule(HierarchicalRuleItem.eWordType.STRING);

                CloseRule();

                return true;
            }

            /// <summary>
            /// Separators need an open marker; directly inside a method only ',' is accepted, and
            /// elsewhere only ';'. A pending word becomes a STRING child, and an empty item such as
            /// in "a;;b" adds nothing.
            /// </summary>
            private bool ParseSeparatorMarker(char c)
            {
                if (m_stkOpenMarker.Count == 0)
                {
                    SetSyntaxError("Incorrect character");

                    return false;
                }

                char MyOpenMarker = m_stkOpenMarker.Peek();

                if (MyOpenMarker == OPEN_METHOD)
                {
                    if (c != ARGUMENT_SEPARATOR)
                    {
                        SetSyntaxError("Incorrect separator of arguments");

                        return false;
                    }
                }
                else if (c == ARGUMENT_SEPARATOR)
                {
                    SetSyntaxError("Incorrect character");

                    return false;
                }

                if (m_strWord != string.Empty)
                    AppendRule(HierarchicalRuleItem.eWordType.STRING);

                ResetWord();

                return true;
            }

            private void ResetWord()
            {
                m_strWord = string.Empty;
                m_isKeyWord = false;
                m_isLastCharAsSpace = false;
            }

            /// <summary>
            /// The item records the word, type, start index and this parser, which
            /// HierarchicalRulesException later uses to report the span and script text.
            /// </summary>
            private void OpenNewRule(HierarchicalRuleItem.eWordType Type)
            {
                m_stkRules.Push(new HierarchicalRuleItem(m_strWord, Type, m_nWordStart, this));

                ResetWord();
            }

            private void AppendRule(HierarchicalRuleItem.eWordType Type)
            {
                AppendRule(new HierarchicalRuleItem(m_strWord, Type, m_nWordStart, this));
            }

            /// <summary>
            /// Attaches to the innermost open rule, or to the parser's own list when nothing is
            /// open, which is how top-level items are collected.
            /// </summary>
            private void AppendRule(HierarchicalRuleItem Rule)
            {
                if (m_stkRules.Count > 0)
                {
                    HierarchicalRuleItem MyParent = m_stkRules.Peek();
                    MyParent.Add(Rule);
                }
                else
                {
                    this.Add(Rule);
                }

                ResetWord();
            }

            /// <summary>
            /// Pops the rule just closed and attaches it to the rule below it on the stack or to
            /// the top level.
            /// </summary>
            private void CloseRule()
            {
                HierarchicalRuleItem MyParent = m_stkRules.Pop();

                AppendRule(MyParent);
            }

            /// <summary>
            /// The span runs from the current word's start to the current index. For "ab cd", the
            /// error at 'c' has start 0 and length 3.
            /// </summary>
            private void SetSyntaxError(string Message)
            {
                MyException = new HierarchicalRulesException(Message, this, m_nWordStart, m_nIndex - m_nWordStart);
            }

            #endregion

            #region Private Booleans
            private bool IsAwaitedMarker(char LastOpenMarker, char CurrentCloseMarker)
            {
                if (LastOpenMarker == OPEN_LEVEL && CurrentCloseMarker != CLOSE_LEVEL)
                {
                    return false;
                }

                if (LastOpenMarker == OPEN_ARRAY && CurrentCloseMarker != CLOSE_ARRAY)
                {
                    return false;
                }

                if (LastOpenMarker == OPEN_METHOD && CurrentCloseMarker != CLOSE_METHOD)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Maps an opening character to the type of rule item it creates; '{' gives LEVEL, '['
            /// gives ARRAY and '(' gives METHOD.
            /// </summary>
            private HierarchicalRuleItem.eWordType GetWordType(char Marker)
            {
                if (Marker == OPEN_LEVEL)
                    return HierarchicalRuleItem.eWordType.LEVEL;

                if (Marker == CLOSE_LEVEL)
                    return HierarchicalRuleItem.eWordType.END_LEVEL;

                if (Marker == OPEN_ARRAY)
                    return HierarchicalRuleItem.eWordType.ARRAY;

                if (Marker == CLOSE_ARRAY)
                    return HierarchicalRuleItem.eWordType.END_ARRAY;

                if (Marker == OPEN_METHOD)
                    return HierarchicalRuleItem.eWordType.METHOD;

                if (Marker == CLOSE_METHOD)
                    return HierarchicalRuleItem.eWordType.END_METHOD;

                return HierarchicalRuleItem.eWordType.STRING;
            }

            private bool IsKeywordMarker(char c)
            {
                return (c == KEYWORD_MARKER);
            }

            private bool IsOpenMarker(char c)
            {
                return (c == OPEN_ARRAY || c == OPEN_LEVEL || c == OPEN_METHOD);
            }

            private bool IsSeparatorMarker(char c)
            {
                return (c == DEFAULT_SEPARATOR || c == ARGUMENT_SEPARATOR);
            }

            private bool IsCloseMarker(char c)
            {
                return (c == CLOSE_ARRAY || c == CLOSE_LEVEL || c == CLOSE_METHOD);
            }

            /// <summary>
            /// A tab is not counted as a space and so becomes part of the word.
            /// </summary>
            private bool IsSpace(char c)
            {
                if (c == SPACE)
                    return true;

                if (c == '\r' || c == '\n')
                {
                    //---> We ignore the line return
                    return true;
                }

                return false;
            }
            #endregion

        }
        /// <summary>
        /// Node of the rule tree: its children are held by the list base, and it records its word,
        /// type, start index and owning parser. Items built with the two-argument constructor have
        /// start index 0 and no parser, so errors about them carry no script text.
        /// </summary>
        private class HierarchicalRuleItem : MelveZo.BasicListBase<HierarchicalRuleItem>, MelveZo.IExtendedListItem
        {
            public enum eWordType { STRING, KEYWORD, ARRAY, END_ARRAY, METHOD, END_METHOD, LEVEL, END_LEVEL };

            private string m_strWord = string.Empty;
            private HierarchicalRulesParser m_MyParser;
            private HierarchicalRuleItem.eWordType m_nType;
            private int m_nStartIndex;

            public HierarchicalRuleItem(string Word, HierarchicalRuleItem.eWordType Type, int StartIndex, HierarchicalRulesParser ParentParser)
            {
                m_strWord = Word;
                m_nType = Type;
                m_nStartIndex = StartIndex;
                m_MyParser = ParentParser;
            }
            public HierarchicalRuleItem(string Word, HierarchicalRuleItem.eWordType Type)
            {
                m_strWord = Word;
                m_nType = Type;
            }

            public string Word
            {
                get { return m_strWord; }
            }

            public HierarchicalRuleItem.eWordType Type
            {
                get { return m_nType; }
            }

            public int StartIndex
            {
                get { return m_nStartIndex; }
            }

            public HierarchicalRulesParser ParentParser
            {
                get { return m_MyParser; }
            }


            /// <summary>
            /// Combines word, type name and start, e.g. "Region-LEVEL-0".
            /// </summary>
            public string UniqueIdentifier
            {
                get { return m_strWord + "-" + m_nType + "-" + m_nStartIndex; }
            }

            /// <summary>
            /// Rebuilds script text from the tree, which GetTemplateTree uses for placeholder
            /// values. Words and keywords print as they are; containers print their name, opener,
            /// children joined by ';' (',' for methods) and closer, e.g. "~Exc[a;b]" or
            /// "~ChildOf(Country,FR)".
            /// </summary>
            public override string ToString()
            {
                if (Type == HierarchicalRuleItem.eWordType.STRING || Type == HierarchicalRuleItem.eWordType.KEYWORD)
                {
                    return this.Word;
                }

                string OpenMarker = string.Empty;
                string CloseMarker = string.Empty;
                string Separator = ";";

                if (Type == HierarchicalRuleItem.eWordType.ARRAY)
                {
                    OpenMarker = HierarchicalRulesParser.OPEN_ARRAY.ToString();
                    CloseMarker = HierarchicalRulesParser.CLOSE_ARRAY.ToString();
                }
                else if (Type == HierarchicalRuleItem.eWordType.METHOD)
                {
                    OpenMarker = HierarchicalRulesParser.OPEN_METHOD.ToString();
                    CloseMarker = HierarchicalRulesParser.CLOSE_METHOD.ToString();
                    Separator = HierarchicalRulesParser.ARGUMENT_SEPARATOR.ToString();
                }
                else if (Type == HierarchicalRuleItem.eWordType.LEVEL)
                {
                    OpenMarker = HierarchicalRulesParser.OPEN_LEVEL.ToString();
                    CloseMarker = HierarchicalRulesParser.CLOSE_LEVEL.ToString();
                }

                string Script = this.Word;

                string Arguments = string.Empty;

                IEnumerator<HierarchicalRuleItem> MyEnumerator = this.GetEnumerator();
                while (MyEnumerator.MoveNext())
                {
                    if (Arguments != string.Empty)
                        Arguments += Separator;

                    Arguments += MyEnumerator.Current.ToString();
                }

                return Script + OpenMarker + Arguments + CloseMarker;

            }
        }
        /// <summary>
        /// Registry mapping each keyword to the item type it must appear as. One instance is
        /// created on first use by GetInstance and then shared, so its LastException holds the most
        /// recent failed check from any caller.
        /// </summary>
        private class HierarchicalRulesKeywords : MelveZo.IExceptionnable
        {
            public const string KW_ALL = "~All~";
            /// <summary>
            /// Array and method keywords have no closing '~' because the parser ends their names at
            /// '[' or '('.
            /// </summary>
            public const string KW_EXCEPT = "~Exc";
            public const string KW_PARENT = "~Parent~";
            public const string KW_CHILDREN = "~Child~";
            public const string KW_TEMPLATE = "~Template";
            public const string KW_CHILD_OF = "~ChildOf";

            private System.Exception m_LastException;
            private Hashtable m_Keywords = new Hashtable();

            private static HierarchicalRulesKeywords s_MyInstance;
            public static HierarchicalRulesKeywords GetInstance()
            {
                if (s_MyInstance == null)
                    s_MyInstance = new HierarchicalRulesKeywords();

                return s_MyInstance;
            }
            private HierarchicalRulesKeywords()
            {
                m_Keywords.Clear();

                m_Keywords.Add(KW_ALL, HierarchicalRuleItem.eWordType.KEYWORD);
                m_Keywords.Add(KW_EXCEPT, HierarchicalRuleItem.eWordType.ARRAY);
                m_Keywords.Add(KW_PARENT, HierarchicalRuleItem.eWordType.KEYWORD);
                m_Keywords.Add(KW_CHILDREN, HierarchicalRuleItem.eWordType.KEYWORD);
                m_Keywords.Add(KW_CHILD_OF, HierarchicalRuleItem.eWordType.METHOD);
                m_Keywords.Add(KW_TEMPLATE, HierarchicalRuleItem.eWordType.METHOD);
            }

            /// <summary>
            /// The word is trimmed before lookup, and the match is case-sensitive.
            /// </summary>
            public bool IsKeyword(string Word)
            {
                return m_Keywords.ContainsKey(Word.Trim());
            }

            /// <summary>
            /// A word that is not a keyword is accepted only as a level name; a keyword must be
            /// used as its registered type, so "~All~{" fails because ~All~ is registered as
            /// KEYWORD and not LEVEL.
            /// </summary>
            public bool IsCorrectKeyword(string Word, HierarchicalRuleItem.eWordType TestingType)
            {
                if (!IsKeyword(Word))
                {
                    if (TestingType == HierarchicalRuleItem.eWordType.LEVEL)
                        return true;
                    m_LastException = new System.Exception("Incorrect keyword ('" + Word + "')");

                    return false;
                }

                bool isCorrect = TestingType == GetKeywordType(Word);

                if (!isCorrect)
                {
                    m_LastException = new System.Exception("Incorrect keyword ('" + Word + "')");

                    return false;
                }

                return true;
            }

            /// <summary>
            /// A word that is not a keyword reports STRING.
            /// </summary>
            public HierarchicalRuleItem.eWordType GetKeywordType(string Word)
            {
                if (!IsKeyword(Word))
                    return HierarchicalRuleItem.eWordType.STRING;

                return (HierarchicalRuleItem.eWordType)m_Keywords[Word];
            }


            #region IExceptionnable Members

            public System.Exception LastException
            {
                get { return m_LastException; }
            }

            #endregion
        }

        /// <summary>
        /// Holds a set of selected keys and a set of removed keys. Removal always wins, and adding
        /// any selection turns the filter into an explicit one.
        /// </summary>
        private class HierarchicalLevelFilter:IScriptCompilerHierarchicaLevelFilter
        {
            private Hashtable m_arrRemovedItems = new Hashtable();
            private Hashtable m_arrSelectedItems = new Hashtable();
            private bool m_isExplicitSelection = false;

            public bool IsExplicitSelection
            {
                get { return m_isExplicitSelection; }
            }

            /// <summary>
            /// Each key is stored in string form, so raw database values and words compare the same
            /// way.
            /// </summary>
            public void AddItem(ArrayList Keys, bool IsRemovable)
            {
                for (int i = 0; i < Keys.Count; i++)
                {
                    AddItem(Keys[i].ToString(), IsRemovable);
                }
            }

            public void AddItem(string Key, bool IsRemovable)
            {
                if (IsRemovable)
                {
                    AddRemoveItem(Key);
                }
                else
                {
                    AddSelectedItem(Key);
                }
            }

            private void AddRemoveItem(string Key)
            {
                if (m_arrRemovedItems.ContainsKey(Key))
                    return;

                m_arrRemovedItems.Add(Key, true);
            }

            private void AddSelectedItem(string Key)
            {
                if (m_arrSelectedItems.ContainsKey(Key))
                    return;

                m_arrSelectedItems.Add(Key, true);

                m_isExplicitSelection = true;
            }

            /// <summary>
            /// Returns selected keys minus removed ones, in Hashtable enumeration order.
            /// </summary>
            public ArrayList GetSelections()
            {
                ArrayList Selections = new ArrayList();
                foreach (object o in m_arrSelectedItems.Keys)
                {
                    if (!m_arrRemovedItems.ContainsKey(o))
                        Selections.Add(o.ToString());
                }

                return Selections;
            }

            /// <summary>
            /// Without a selection, a key is visible unless removed; with one, it must be selected
            /// and not removed. For selected {A,B} and removed {B}: A is visible, while B and C are
            /// not.
            /// </summary>
            public bool IsVisibleItem(string Key)
            {
                if (!m_isExplicitSelection)
                    return ! m_arrRemovedItems.ContainsKey(Key);

                if (m_arrRemovedItems.ContainsKey(Key))
                    return false;

                return m_arrSelectedItems.ContainsKey(Key);
            }
        }

        /// <summary>
        /// Rule error that fills the inherited protected fields directly and, when a parser is
        /// known, copies its script so Start and Length can be read against it.
        /// </summary>
        private class HierarchicalRulesException : ScriptCompilerException
        {
            public HierarchicalRulesException(string Message)
            {
                m_strMessage = Message;
            }
            /// <summary>
            /// The span covers the item's word, so an item "Foo" starting at index 10 gives Start
            /// 10 and Length 3.
            /// </summary>
            public HierarchicalRulesException(string Message, HierarchicalRuleItem Item)
            {
                m_strMessage = Message;
                m_nStart = Item.StartIndex;
                m_nLength = Item.Word.Length;

                InitData(Item.ParentParser);
            }
            public HierarchicalRulesException(string Message, HierarchicalRulesParser ParentParser, int StartIndex, int Length)
            {
                m_strMessage = Message;
                m_nStart = StartIndex;
                m_nLength = Length;

                InitData(ParentParser);
            }

            /// <summary>
            /// Items built without a parser pass null here, and Script then stays empty.
            /// </summary>
            private void InitData(HierarchicalRulesParser ParentParser)
            {
                if (ParentParser == null)
                    return;

                m_strScript = ParentParser.Script;
            }
        }
		#endregion
	}
}
