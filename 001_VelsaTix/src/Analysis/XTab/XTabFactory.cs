/*
 * Builds, runs and renders survey cross-tabs. A definition filled from XML, a saved file or the
 * HTTP request and WebCache is converted by XTab.Execute into the engine's CrossTabDef and run
 * with DoTables. XTabResults then has each XTabResultPage write its table's engine XML under a
 * random input key, and records all pages in an index file so GetResults(key) can rebuild them
 * later. On demand a page feeds its XML files to XTabResultTranslator, which rewrites parsed nodes
 * into short-named nodes and broadcasts them, with a shared result context, to builders for XML,
 * HTML, JSON or export tables. Builders must be added before the translator's Execute.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using Analysis.UserData;
using MelveZo;
using TelvoVik;
using VelreNix;
using VelreNix.XSS;
using RequestCleaner = VelsaTix.Security.XSS.RequestCleaner;
using EvnoTec;
using WeldeTra;
using DranoRo;
using AlleVan;
using EvroZo;
using DorreVan;

namespace Analysis.XTab
{
    /// <summary>
    /// A factory class for cross-tab.
    /// </summary>
    public sealed class XTabFactory
    {
        /// <summary>Format of definition files, index(data row) and index(data column)</summary>
        public const string DEFINITION_FILE_FORMAT = "xDef~{0}.bin";
        /// <summary>Format of the pages trio</summary>
        public const string RESULT_PAGE_FORMAT = "{0}~{1}";
        /// <summary>Format of result pages in xml format</summary>
        public const string XML_RESULT_PAGE_FORMAT = "result{0}~{1}.xml";
        /// <summary>Format of index page</summary>
        public const string INDEX_PAGE_FORMAT = "index{0}.xml";
        /// <summary>Root node of a cross-tab definition</summary>
        public const string XML_DEFINITION = "CrossTabDef";

        /// <summary>Used to pass the survey id in a HTTP request</summary>
        public const string PARAM_SURVEY_ID = "sry";
        /// <summary>Used to change the title of the cross-tab</summary>
        public const string PARAM_TITLE = "t";
        /// <summary>Used to change the Style</summary>
        public const string PARAM_TAB_STYLE = "st";
        /// <summary>Used to change the merge options</summary>
        public const string PARAM_SETTINGS = "set";
        /// <summary>Used to change the list of sub populations run</summary>
        public const string PARAM_LSWU = "LSWU";
        /// <summary>Used to change the list of waves run</summary>
        public const string PARAM_WAVES = "wvs";
        /// <summary>Used to change the chart template</summary>
        public const string PARAM_CHART = "ch";

        /// <summary>We want the title column to 200px </summary>
        private const int TABLE_TITLE_CELLS_WIDTH = 200;
        /// <summary>We want the data columns to 100px </summary>
        private const int TABLE_DEFAULT_CELLS_WIDTH = 100;
        /// <summary>Text of the page name displayed in the result</summary>
        private const string PAGE_NAME = "Page {0}";

        /// <summary>
        /// Returns the instance of cross-tab object
        /// </summary>
        /// <param name="Definition">The definition of cross-tab</param>
        /// <returns>A instance of IXTab</returns>
        [CLSCompliant(false)]
        public static IXTab GetXTab(IXTabDefinition Definition)
        {
            // Only wraps the definition; nothing runs until Execute. The wrapper starts with an
            // empty XTabResults and a null LastException, so callers can read both before
            // executing.
            return new XTabFactory.XTab(Definition);
        }

        /// <summary>
        /// Return the instance of the default cross-tab definition
        /// </summary>
        [CLSCompliant(false)]
        public static IXTabDefinition GetDefinition()
        {
            // The constructor reads the current survey's user settings to seed the weighting and
            // the wave collection. With no survey in AppContext it records a LastException instead
            // and leaves Waves null.
            return new XTabFactory.XTabDefinition();
        }

        /// <summary>
        /// Instance of cross-tab definition from xml string
        /// </summary>
        /// <param name="node">Xml root node of definition</param>
        /// <param name="loadingOptions">Options to load portfolio item. </param>
        /// <param name="context">The context of definition</param>
        /// <returns>Instance of cross-tab definition</returns>
        [CLSCompliant(false)]
        public static IXTabDefinition GetDefinition(XmlNode node, IPortfolioItemLoadingOptions loadingOptions, IXTabDefinitionContext context)
        {
            // Child elements of the CrossTabDef root are read one by one. Names this overload does
            // not know are skipped silently, and a missing Waves element falls back to the user's
            // survey waves.
            return new XTabFactory.XTabDefinition(node, loadingOptions, context);
        }

        /// <summary>
        /// Instance of cross-tab definition from xml string
        /// </summary>
        /// <param name="node">Xml root node of definition</param>
        /// <param name="loadingOptions">Options to load portfolio item. </param>
        /// <param name="context">The context of definition</param>
        /// <param name="report">The report of execution </param>
        /// <returns>Instance of cross-tab definition</returns>
        [CLSCompliant(false)]
        public static IXTabDefinition GetDefinition(XmlNode node, IPortfolioItemLoadingOptions loadingOptions, ref IXTabDefinitionContext context, ref IPortfolioReport report)
        {
            // This overload also reads per-axis AdvancedSort blocks and appends a line to report
            // for each child element it does not support. It has no Waves, Style or ChartTemplate
            // case, so waves always come from the user's survey settings, the style stays the
            // default id 1 and no chart template is set.
            return new XTabFactory.XTabDefinition(node, loadingOptions, ref context, ref report);
        }

        /// <summary>
        /// Instance of default cross-tab definition context.
        /// The scope was set to independent, which mean the definition in the 
        /// context was the result of application running
        /// </summary>
        /// <returns>Instance of cross-tab definition context</returns>
        public static IXTabDefinitionContext GetDefaultDefinitionContext()
        {
            // Survey id 0; the user id stays 0 and ApplyTo stays 1 from the field defaults.
            // GetDefinitionFromFile and the parameterless ToXml both use a context built here.
            return new XTabFactory.XTabDefinitionContext(0);
        }

        /// <summary>
        /// Instance of cross-tab definition context.
        /// The scope was set to independent, which mean the definition in the 
        /// context was the result of application running
        /// </summary>
        /// <param name="SurveyId">The id of the survey in which the definition will run</param>
        /// <returns>Instance of cross-tab definition context</returns>
        public static IXTabDefinitionContext GetDefinitionContext(int SurveyId)
        {
            return new XTabFactory.XTabDefinitionContext(SurveyId);
        }

        /// <summary>
        /// Instance of cross-tab definition context.
        /// The scope was in the database. You can run the definition in other 
        /// "real running applications" by yourself.
        /// If you want to run the definition loaded from database you must load all
        /// sub populations what was referenced in it with the same context who loaded the
        /// definition
        /// </summary>
        /// <param name="SurveyId">The definition in the context was loaded from this survey</param>
        /// <param name="UserId">The user id who has loaded the definition</param>
        /// <param name="ApplyTo">Indicate where the definition should be apply</param>
        /// <returns>Instance of cross-tab definition context</returns>
        public static IXTabDefinitionContext GetDefinitionContext(int SurveyId, int UserId, int ApplyTo)
        {
            // Unlike the one-argument overload, this records the loading user and the target, both
            // kept only as plain values on the context.
            return new XTabFactory.XTabDefinitionContext(SurveyId, UserId, ApplyTo);
        }

        /// <summary>
        /// Return the instance of the default cross-tab result context.
        /// This object was used to translate the cross-tab result to
        /// HTML and other format (*.xml, *.bin)
        /// </summary>
        public static IXTabResultContext GetResultContext()
        {
            // Each call returns a new context with page 0, zero pages, an empty title and fresh
            // headers and number formattings, so pages never share a context unless a caller
            // assigns one.
            return new XTabFactory.XTabResultContext();
        }

        /// <summary>
        /// Return the instance of cross-tab definition from cache stocked in 
        /// HTTP request
        /// </summary>
        /// <returns>Instance of cross-tab definition</returns>
        [CLSCompliant(false)]
        public static IXTabDefinition GetDefinitionFromWebCache()
        {
            // With no current HTTP context there is no request to read, so the method returns null
            // rather than a half-filled definition.
            if(HttpContext.Current == null)
                return null;

            HttpRequest request = HttpContext.Current.Request;
            // The new definition already carries the user's weighting and waves; the lines below
            // overwrite parts of it from the request and the cache.
            IXTabDefinition def = new XTabFactory.XTabDefinition();
            // The title from the query or form value is passed through RequestCleaner before it is
            // stored.
            def.Title = RequestCleaner.Clean(request[PARAM_TITLE]);
            // The three question axes are not in the request. They are read from WebCache under
            // fixed keys, which the page that fills the cache must use.
            def.QuestionsInRow = (IQuestionCollection)WebCache.GetValue("TvwRow");
            def.QuestionsInColumn = (IQuestionCollection)WebCache.GetValue("TvwCol");
            def.QuestionsInEdge = (IQuestionCollection)WebCache.GetValue("TvwEdge");
            // The LSWU parameter is a key string that the properties object decodes itself;
            // Properties.ToKey writes the same form into the index file.
            def.Properties.FromKey(request[PARAM_LSWU]);
            IMergeOptions options = (IMergeOptions)WebCache.GetValue("MergeOptions");
            ICalculationCollection calculations = (ICalculationCollection)WebCache.GetValue("Calculations");
            // Settings combine the numeric settings id from the request with merge options and
            // calculations taken from WebCache.
            def.Settings = XTabSettingsFactory.GetSettings(Converter.ToInt(request[PARAM_SETTINGS]), options, calculations);
            // Wave ids from the request replace the default wave collection built from the user's
            // settings.
            def.Waves.FromIds(request[PARAM_WAVES]);
            def.TabStyle = TabStyleFactory.GetTabStyle(Converter.ToInt(request[PARAM_TAB_STYLE]));
			// A chart template is attached only for a positive id. A value of 0 leaves
			// ChartTemplate null, which later keeps chart calculations out of ToAVSCrossTabDef.
			int chartId = Converter.ToInt(request[PARAM_CHART]);
			if (chartId > 0)
			{
				def.ChartTemplate = ChartTemplateFactory.GetChartTemplate(chartId);
			}
            return def;
        }

        /// <summary>
        /// Save the definition in the specific file(format UTF-8)
        /// </summary>
        /// <param name="Definition">The definition to write in the file</param>
        /// <param name="FileName">Name of output file</param>
        [CLSCompliant(false)]
        public static void SaveDefinition(IXTabDefinition Definition, string FileName)
        {
            // The file is overwritten (append is false) and written as UTF-8. If the definition
            // cannot serialise one of its question axes, ToXml returns an empty string and an
            // empty file is written.
            StreamWriter writer = new StreamWriter(FileName, false, Encoding.UTF8);
            writer.Write(((IXMLTransformable)Definition).ToXml());
            writer.Close();
        }

        /// <summary>
        /// Instance of definition from a file
        /// </summary>
        /// <param name="FileName">Name of input file</param>
        /// <returns>An Instance of ICrossTabDefinition</returns>
        [CLSCompliant(false)]
        public static IXTabDefinition GetDefinitionFromFile(string FileName)
        {
            // The whole file is read into memory with StreamReader's default encoding detection
            // before parsing.
            StreamReader reader = new StreamReader(FileName);
            string xmlDefinition = reader.ReadToEnd();
            reader.Close();
            XmlDocument xmlDocument = new XmlDocument();
            // Clearing XmlResolver stops the document from fetching external DTDs or entities
            // while it loads.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlDefinition);
            // The root element is parsed with default loading options and a fresh default context,
            // so the survey id in that context is 0.
            return new XTabDefinition(xmlDocument.DocumentElement, 
                                        PortfolioFactory.GetPortfolioItemLoadingOptions(),
                                        GetDefaultDefinitionContext());
        }

        /// <summary>
        /// Instance of cross-tab results collection
        /// </summary>
        [CLSCompliant(false)]
        public static IXTabResultsCollection GetResultsCollection()
        {
            // Starts empty. Callers add the results of several cross-tabs, and ToExportDataTables
            // exports them together.
            return new XTabFactory.XTabResultsCollection();
        }

        /// <summary>
        /// Instance of cross-tab results
        /// </summary>
        [CLSCompliant(false)]
        public static IXTabResults GetResults(string InputKey)
        {
            // Rebuilds the page list of an earlier run from the index file named by InputKey in
            // the temp directory; it does not run the engine.
            return new XTabFactory.XTabResults(InputKey);
        }

        /// <summary>
        /// Replaces each flat JSON object literal embedded in Text with the value of its Caption
        /// key. For example, Age by {"Caption":"Gender","Shortcut":"q2"} becomes Age by Gender.
        /// Literals that do not decode to a Hashtable, or that have no Caption, are left as they
        /// are, and text without literals is returned unchanged. Result page titles and export
        /// captions are passed through here.
        /// </summary>
        public static string ReplaceJSONByJSONCaption(string Text)
        {
            // The pattern matches a brace pair holding one or more "key": value pairs, where the
            // value is a quoted string, digits, true or false, each pair optionally followed by a
            // comma. The lazy .*? keeps one match from running across two literals. Nested objects
            // and arrays do not match, so such literals stay in the text.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("({(?:\\s*\".*?\"\\s*:\\s*(?:\".*?\"|\\d+(?:\\.d+)?|true|false),?)+})");
            System.Text.RegularExpressions.MatchCollection c = r.Matches(Text);
            // jsonList maps every literal already resolved to its caption, so a literal repeated
            // in the text is decoded only once.
            Hashtable jsonList = new Hashtable();
            string output = Text;
            foreach (System.Text.RegularExpressions.Match m in c)
            {
                string json = m.Groups[1].Value;
                // Only literals not yet resolved are decoded. A literal that failed before is
                // tried again, because failures are not recorded.
                if (!jsonList.ContainsKey(json))
                {
                    object o = JSON.JsonDecode(json);
                    // Only a JSON object decodes to a Hashtable; a null result from JsonDecode or
                    // any other type is skipped.
                    if (o != null && o.GetType().Name == "Hashtable")
                    {
                        Hashtable jsonTable = (Hashtable)o;
                        if (jsonTable.ContainsKey("Caption"))
                        {
                            jsonList.Add(json, jsonTable["Caption"].ToString());
                        }
                    }
                }
                // String.Replace swaps every occurrence in the running output at once. When the
                // same literal is matched again later, the replace finds nothing and changes
                // nothing.
                if (jsonList.ContainsKey(json))
					output = output.Replace(json, jsonList[json].ToString());
            }
            return output;
        }

        /// <summary>
        /// Class of cross-tab implement IXTab interface
        /// </summary>
        private class XTab : IXTab
        {
            /// <summary>
            /// Results starts as an empty XTabResults built without keys or files, so reading
            /// Results before a successful Execute gives an empty list.
            /// </summary>
            public XTab(IXTabDefinition definition)
            {
                this.LastException = null;
                this.Definition = definition;
                this.Results = new XTabResults();
            }

            public IXTabDefinition Definition
            {
				get;
                set;
            }

            public IXTabResults Results
            {
				get;
                private set;
            }
			
            public System.Exception LastException
            {
				get;
                private set;
            }

            /// <summary>
            /// Returns false with LastException set on every failure path checked in DoCrossTab. An
            /// exception from the engine call itself is caught and stored there too.
            /// </summary>
            public bool Execute()
            {
                return this.DoCrossTab();
            }

            /// <summary>
            /// Runs the cross-tab in a fixed order: survey check, definition check, engine set-up
            /// with the definition's waves, AJAX width overrides, conversion to CrossTabDef,
            /// DoTables, then wrapping the tables in XTabResults. Each failed check stores its
            /// reason in LastException and returns false. Only the DoTables call is inside a try.
            /// </summary>
            private bool DoCrossTab()
            {
                TalraRel survey = AppContext.GetSurvey();
                if (survey == null)
                {
                    this.LastException = new Exception("Cannot find the survey in the context");
                    return false;
                }

                if (!this.IsAvailableDefinition())
                    return false;

                // The survey's last-used time is updated only once the definition is known to be
                // runnable.
                survey.SetLastUsedToNow();

                // Settings are loaded for the current user and their WaveIds are overwritten with
                // the definition's waves, so the engine controller is requested for exactly the
                // waves this cross-tab needs.
                TalraRelSettings surveySettings = SurveySettingsFactory.GetByUser(survey.Id, AppContext.GetUser());
                surveySettings.WaveIds = this.Definition.Waves.ToIds();
                Analyse avs = AppContext.GetSyvonixVistaCtrl(surveySettings);
				// The engine may not have been opened with the waves or the language of this definition:
				// open it again with a forced initialisation
                if ((avs.Waves == string.Empty && this.Definition.Waves.ToIds() != string.Empty) || avs.LanguageId != surveySettings.LanguageId)
				{
					// The second argument forces the controller to be opened again with the
					// settings above. This happens only when the first controller has no waves
					// although the definition asks for some, or when its language differs from the
					// user's setting.
					avs = AppContext.GetSyvonixVistaCtrl(surveySettings, true);
					// If the reopened controller still has no waves, the mismatch is only logged
					// as a warning and the run continues with that controller.
					if (avs.Waves == string.Empty && this.Definition.Waves.ToIds() != string.Empty)
					{
						LogEvent.AddEvent(LogEvent.eType.Warnings, "Waves issues coming back", "Waves index in AVS: " + avs.Waves + "\r\nExpected ids: " + Definition.Waves.ToIds(), "XTab.DoCrossTab()");
					}
				}
                // For AJAX output the title column is pinned to 200px and data columns to 100px by
                // giving min and max the same value. These writes go into the definition's own
                // settings, so they remain after the run.
                if (this.Definition.IsAjaxSpecific)
                {
                    this.Definition.Settings.MergeOptions.Sizes.TitleCells.WidthMin = XTabFactory.TABLE_TITLE_CELLS_WIDTH;
                    this.Definition.Settings.MergeOptions.Sizes.TitleCells.WidthMax = XTabFactory.TABLE_TITLE_CELLS_WIDTH;
                    this.Definition.Settings.MergeOptions.Sizes.DefaultCells.WidthMin = XTabFactory.TABLE_DEFAULT_CELLS_WIDTH;
                    this.Definition.Settings.MergeOptions.Sizes.DefaultCells.WidthMax = XTabFactory.TABLE_DEFAULT_CELLS_WIDTH;
                }

                object firstResult;
                short result;
                // The conversion sits outside the try below, so an exception thrown while building
                // the CrossTabDef is not stored in LastException and reaches the caller.
                CrossTabDef def = Definition.ToAVSCrossTabDef();
                try
                {
                    // DoTables returns a status code, 0 for success, and hands back the produced
                    // tables through firstResult. XTabResults later casts that object to an array
                    // of CrossTab.
                    result = avs.DoTables(def, out firstResult);
                }
                catch (Exception avsException)
                {
                    this.LastException = avsException;
                    return false;
                }

                if (result != 0)
                {
                    this.LastException = new Exception("Cannot execute the cross-tab. The error code is " + result);
                    return false;
                }

                // A zero status with no result object is still treated as a failure.
                if (firstResult == null)
                {
                    this.LastException = new Exception("The results object from SyvonixVistaCtrl is null");
                    return false;
                }
                // Building XTabResults writes one engine XML file per table and an index file into
                // the temp directory, keyed by the new Results.InputKey.
                Results = new XTabResults(firstResult, Definition);
                return true;
            }

            /// <summary>
            /// A definition is runnable when it is not null and at least one of rows, columns or
            /// edges holds a question. All three collections must be non-null; the field
            /// initialisers ensure this unless a caller assigns null.
            /// </summary>
            private bool IsAvailableDefinition()
            {
                if (this.Definition == null)
                {
                    this.LastException = new Exception("The definition is null");
                    return false;
                }

                if (this.Definition.QuestionsInRow.Count == 0 &&
                    this.Definition.QuestionsInColumn.Count == 0 &&
                    this.Definition.QuestionsInEdge.Count == 0)
                {
                    this.LastException = new Exception("No question defines");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Class of cross-tab definition, implement IXTabDefinition, IXMLTransformable, IExceptionnable and ICloneable
        /// </summary>
        [Serializable]
        private class XTabDefinition :
            IXTabDefinition,
            IExceptionnable,
            IXMLTransformable,
            ICloneable<IXTabDefinition>
        {
            #region Constants

            /// <summary>Xml tag. Node of title</summary>
            private const string XML_TITLE = "Title";
            /// <summary>Xml tag. Node of rows</summary>
            private const string XML_ROWS = "Rows";
            /// <summary>Xml tag. Node of columns</summary>
            private const string XML_COLUMNS = "Columns";
            /// <summary>Xml tag. Node of edges</summary>
            private const string XML_EDGES = "Edges";
            #endregion

            #region Constructors

            /// <summary>
            /// Init runs before InitWaves. Both read the current survey and user from AppContext,
            /// so without a survey the definition gets no user weighting and null Waves, and the
            /// reason is left in LastException.
            /// </summary>
            public XTabDefinition()
            {
                this.Init();
                this.InitWaves();
            }

            /// <summary>
            /// Init applies the user's weighting to the default properties first. An LSWU element
            /// in the XML then replaces the whole properties object, weighting included. Waves fall
            /// back to the user's survey settings only when the XML had no Waves element.
            /// </summary>
            public XTabDefinition(XmlNode node,
                                    IPortfolioItemLoadingOptions loadingOptions,
                                    IXTabDefinitionContext context)
            {
                this.Init();
                this.FromXml(node, loadingOptions, context);
                if (this.m_Waves == null)
                    this.InitWaves();
            }

            /// <summary>
            /// Same order as above, but this FromXml never sets waves, so InitWaves always runs
            /// here.
            /// </summary>
            public XTabDefinition(XmlNode node,
                                    IPortfolioItemLoadingOptions loadingOptions,
                                    ref IXTabDefinitionContext context,
                                    ref IPortfolioReport report)
            {
                this.Init();
                this.FromXml(node, loadingOptions, ref context, ref report);
                if (this.m_Waves == null)
                    this.InitWaves();
            }
            #endregion

            #region Methods

            /// <summary>
            /// Copies the user's weighting id into the default properties when it is positive; 0 or
            /// less keeps the properties' own default. Without a survey it only records
            /// LastException.
            /// </summary>
            private void Init()
            {
                //apply the weighting
                TalraRel survey = AppContext.GetSurvey();
                if (survey == null)
                {
                    this.m_MyLastException = new Exception("Cannot find the survey in the context");
                    return;
                }
                TalraRelSettings surveySettings = SurveySettingsFactory.GetByUser(survey.Id, AppContext.GetUser());
                if (surveySettings.WeightingId > 0)
                    this.m_MyProperties.WeightingId = surveySettings.WeightingId;
            }

            /// <summary>
            /// Builds the wave collection from the user's survey settings.
            /// GetDefinitionFromWebCache and the XML loader may later replace this collection.
            /// </summary>
            private void InitWaves()
            {
                TalraRel survey = AppContext.GetSurvey();
                if (survey == null)
                {
                    this.m_MyLastException = new Exception("Cannot find the survey in the context");
                    return;
                }
                TalraRelSettings surveySettings = SurveySettingsFactory.GetByUser(survey.Id, AppContext.GetUser());
                m_Waves = WaveFactory.GetCollection(surveySettings);
            }

            /// <summary>
            /// Reads each direct child of the CrossTabDef element by name; when a name occurs
            /// twice, the later element wins. survey.Id is read directly, so a survey must be
            /// present in AppContext. The survey settings are fetched up front for the Waves case.
            /// </summary>
            private void FromXml(XmlNode xmlDefinition, IPortfolioItemLoadingOptions loadingOptions, IXTabDefinitionContext context)
            {
                TalraRel survey = AppContext.GetSurvey();
                TalraRelSettings surveySettings = SurveySettingsFactory.GetByUser(survey.Id, AppContext.GetUser());
                IQuestionCollection questions = null;
                for (int i = 0; i < xmlDefinition.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlDefinition.ChildNodes[i];
                    switch ((node.Name))
                    {
                        case XML_TITLE :
                            this.m_strTitle = node.InnerText;
                            break;
                        case XML_ROWS :
                            // An axis element without a Questions child gives null and keeps the
                            // previous collection, which for a new definition is the empty
                            // default.
                            questions = GetQuestionsFromXml(node, context);
                            if (questions == null)
                                break;
                            this.m_QInRow = questions;
                            break;
                        case XML_COLUMNS :
                            questions = GetQuestionsFromXml(node, context);
                            if (questions == null)
                                break;
                            this.m_QInCol = questions;
                            break;
                        case XML_EDGES :
                            questions = GetQuestionsFromXml(node, context);
                            if (questions == null)
                                break;
                            this.m_QInEdge = questions;
                            break;
                        case PARAM_LSWU :
                            // The properties parsed here replace the object Init adjusted, so the
                            // user's default weighting survives only if the XML carries it.
                            this.m_MyProperties = ItemPropertiesFactory.FromXml(node, context);
                            break;
                        case "Template" :
                            // loadingOptions is indexed by item kind, which lets the caller choose
                            // per kind how referenced settings, styles and chart templates are
                            // loaded.
                            this.m_Settings = XTabSettingsFactory.GetSettings(node, loadingOptions["XTabSettings"], context);
                            break;
                        case "Style" :
                            this.m_TabStyle = TabStyleFactory.GetTabStyle(node, loadingOptions["TabStyle"]);
                            break;
                        case "ChartTemplate" :
                            this.m_ChartTemplate = ChartTemplateFactory.GetChartTemplate(node, loadingOptions["ChartTemplate"]);
                            break;
                        case "Waves" :
                            this.m_Waves = WaveFactory.GetCollection(surveySettings, node);
                            break;
                    }
                }
            }

            /// <summary>
            /// Report-driven variant: it parses rows, columns and edges together with their
            /// AdvancedSort blocks, plus the title, LSWU properties and the settings template. It
            /// appends a message to report for every other child element.
            /// </summary>
            private void FromXml(XmlNode xmlDefinition, IPortfolioItemLoadingOptions loadingOptions, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                TalraRel survey = AppContext.GetSurvey();
                TalraRelSettings surveySettings = SurveySettingsFactory.GetByUser(survey.Id, AppContext.GetUser());
                // A blank advanced-sort set is created up front so each axis can fill its own part
                // during the loop; it is attached to the settings only after the loop.
                IMergeOptionsAdvancedSorts advancedSorts = (IMergeOptionsAdvancedSorts)VelsaTix.Survey.UserData.MergeOptionsFactory.GetAdvancedSorts(null);
                for (int i = 0; i < xmlDefinition.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlDefinition.ChildNodes[i];
                    switch ((node.Name))
                    {
                        case XML_TITLE:
                            this.m_strTitle = node.InnerText;
                            break;
                        case XML_ROWS:
                            // A property cannot be passed by ref, so the axis sort goes through a
                            // local and is written back after parsing.
                            IMergeOptionsAdvancedSort rowsAdvSort = advancedSorts.Row;
                            IQuestionCollection row = GetQuestionsFromXml(node, ref rowsAdvSort, ref context, ref report);
                            advancedSorts.Row = rowsAdvSort;
                            if (row == null)
                                break;
                            this.m_QInRow = row;
                            break;
                        case XML_COLUMNS:
                            IMergeOptionsAdvancedSort colsAdvSort = advancedSorts.Column;
                            IQuestionCollection column = GetQuestionsFromXml(node, ref colsAdvSort, ref context, ref report);
                            advancedSorts.Column = colsAdvSort;
                            if (column == null)
                                break;
                            this.m_QInCol = column;
                            break;
                        case XML_EDGES:
                            IMergeOptionsAdvancedSort edgesAdvSort = advancedSorts.Edge;
                            IQuestionCollection edge = GetQuestionsFromXml(node, ref edgesAdvSort, ref context, ref report);
                            advancedSorts.Edge = edgesAdvSort;
                            if (edge == null)
                                break;
                            this.m_QInEdge = edge;
                            break;
                        case PARAM_LSWU:
                            this.m_MyProperties = ItemPropertiesFactory.FromXmlForProfileDef(node, ref context, ref report);
                            break;
                        case "Template":
                            this.m_Settings = XTabSettingsFactory.GetSettings(node, loadingOptions["XTabSettings"], ref context, ref report);
                            break;
                        // Style, ChartTemplate and Waves elements also land here, so definitions
                        // loaded this way keep the default style and have no chart template.
                        default:
                            report.Append("The node '" + node.Name + "' under 'CrossTabDef' is not supported");
                            break;
                    }
                }
                // Runs after the loop, so the sorts end up on whatever settings exist at the end:
                // those from a Template element anywhere in the list, or the defaults. Any
                // advanced sorts that came with that template are overwritten.
                m_Settings.MergeOptions.AdvancedSorts = advancedSorts;
            }

            /// <summary>
            /// Returns the collection built from the first Questions child, or null when there is
            /// none so that the caller keeps its current collection.
            /// </summary>
            private static IQuestionCollection GetQuestionsFromXml(XmlNode node, IXTabDefinitionContext context)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if(node.ChildNodes[i].Name == "Questions")
                        return QuestionFactory.GetCollection(node.ChildNodes[i], context);
                }
                return null;
            }

            /// <summary>
            /// Besides the questions, this fills the caller's advanced sort from an AdvancedSort
            /// child. CalcCode, Response and Asc are taken only when their text is numeric, Script
            /// only when it is not empty, and Shortcut always, even when empty. The sort is filled
            /// even when there is no Questions child, in which case null is returned.
            /// </summary>
            private static IQuestionCollection GetQuestionsFromXml(XmlNode node,ref IMergeOptionsAdvancedSort advancedSort, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                IQuestionCollection collection = null;
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    switch ((node.ChildNodes[i].Name))
                    {
                        case "Questions":
                            collection = QuestionFactory.GetCollection(node.ChildNodes[i], ref context, ref report);
                            break;
                        case "AdvancedSort" :
                            XmlNode sortNode = node.ChildNodes[i];
                            for (int j = 0; j < sortNode.ChildNodes.Count; j++)
                            {
                                XmlNode child = sortNode.ChildNodes[j];
                                switch (child.Name)
                                {
                                    // A non-numeric or empty code leaves the previous calculation
                                    // code in place.
                                    case "CalcCode" :
                                        if(!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
                                            advancedSort.CalculationCode = Converter.ToInt(child.InnerText);
                                        break;
                                    case "Script":
                                        if (!string.IsNullOrEmpty(child.InnerText))
                                            advancedSort.Script = child.InnerText;
                                        break;
                                    case "Shortcut":
                                        advancedSort.QuestionShortcut = child.InnerText;
                                        break;
                                    case "Response":
                                        if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
                                            advancedSort.ResponseIndex = Converter.ToInt(child.InnerText);
                                        break;
                                    // Asc needs numeric text, so a value such as true is ignored;
                                    // the number is then turned into a bool by
                                    // Converter.ToBoolean.
                                    case "Asc":
                                        if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
                                            advancedSort.Ascending = Converter.ToBoolean(child.InnerText);
                                        break;
                                }
                            }
                            // Properties are read from the AdvancedSort element itself and replace
                            // the sort's properties.
                            advancedSort.Properties = ItemPropertiesFactory.FromXml(sortNode, ref context, ref report);
                            break;
                    }
                }
                return collection;
            }
            #endregion

            #region Fields

            /// <summary>Definition of the title in the cross-tab</summary>
            private string m_strTitle = string.Empty;

            /// <summary>Indicate if the cross-tab was specific for AJAX</summary>
            private bool m_isAJAXSpecific;

			/// <summary>
			/// Null means no chart: ToAVSCrossTabDef then skips chart calculations and ToXml writes
			/// no chart element.
			/// </summary>
			private IChartTemplate m_ChartTemplate;
            /// <summary>
            /// Style id 1 is the default used when no style is loaded or requested.
            /// </summary>
            private ITabStyle m_TabStyle = TabStyleFactory.GetTabStyle(1);
            /// <summary>
            /// Profile-definition properties; Init may set their weighting id.
            /// </summary>
            private IItemProperties m_MyProperties = ItemPropertiesFactory.ForProfileDefinition();
            /// <summary>
            /// The three axes start as empty collections, not null, which IsAvailableDefinition and
            /// ToAVSCrossTabDef rely on when they read Count.
            /// </summary>
            private IQuestionCollection m_QInRow = QuestionFactory.GetCollection();
            private IQuestionCollection m_QInCol = QuestionFactory.GetCollection();
            private IQuestionCollection m_QInEdge = QuestionFactory.GetCollection();
            private IXTabSettings m_Settings = XTabSettingsFactory.GetSettings();
            /// <summary>
            /// Stays null until InitWaves or a Waves element sets it; ToXml and Clone use it
            /// directly.
            /// </summary>
            private IWaveCollection m_Waves;
            /// <summary>
            /// Set by Init, InitWaves and GetXmlProfileDef, and exposed through LastException.
            /// </summary>
            private Exception m_MyLastException;
            #endregion

            #region Properties

            public string Title
            {
                get
                {
                    return this.m_strTitle;
                }
                set
                {
                    this.m_strTitle = value;
                }
            }

            public bool IsAjaxSpecific
            {
                get
                {
                    return this.m_isAJAXSpecific;
                }
                set
                {
                    this.m_isAJAXSpecific = value;
                }
            }

            public ITabStyle TabStyle
            {
                get
                {
                    return this.m_TabStyle;
                }
                set
                {
                    this.m_TabStyle = value;
                }
            }

            public IChartTemplate ChartTemplate
            {
                get
                {
                    return this.m_ChartTemplate;
                }
                set
                {
                    this.m_ChartTemplate = value;
                }
            }

            public IWaveCollection Waves
            {
                get
                {
                    return this.m_Waves;
                }
                set
                {
                    this.m_Waves = value;
                }
            }

            public IQuestionCollection QuestionsInRow
            {
                get
                {
                    return this.m_QInRow;
                }
                set
                {
                    this.m_QInRow = value;
                }
            }

            public IQuestionCollection QuestionsInColumn
            {
                get
                {
                    return this.m_QInCol;
                }
                set
                {
                    this.m_QInCol = value;
                }
            }

            public IQuestionCollection QuestionsInEdge
            {
                get
                {
                    return this.m_QInEdge;
                }
                set
                {
                    this.m_QInEdge = value;
                }
            }

            public IXTabSettings Settings
            {
                get
                {
                    return this.m_Settings;
                }
                set
                {
                    this.m_Settings = value;
                }
            }

            /// <summary>
            /// Converts the definition into the engine's CrossTabDef. The calculation type is Cross
            /// only when both rows and columns hold questions; 2 row questions with 0 column
            /// questions give Flat. Calculations, and chart calculations when a chart template is
            /// set, are built for that type. Each non-empty axis becomes a profile with its
            /// advanced sort, and the LSWU properties are sent only when they differ from the
            /// default. Merge options are converted last.
            /// </summary>
            public CrossTabDef ToAVSCrossTabDef()
            {
                CrossTabDef def = new CrossTabDef();
                Translation translation = AppContext.GetTranslation();
                // Caption texts for the all-interviews base and the no-weighting case, in the
                // user's language.
                def.strAllInterviews = translation["txtAllInterviews"];
                def.strNoWeighting = translation["txtWeightingDefault"];
                eCalculationType calculationType = eCalculationType.Flat;
                if (m_QInRow.Count > 0 && m_QInCol.Count > 0)
                    calculationType = eCalculationType.Cross;

                //Set the calculations
                def.Calculations.CopyObject(m_Settings.Calculations.ToAVSCalculations(calculationType));
				if (ChartTemplate != null)
					def.ChartCalculations.CopyObject(m_Settings.Calculations.ToAVSChartCalculation(calculationType));

                //Set the profiles
                if (m_QInRow.Count > 0)
                {
                    // The profile carries the row advanced sort. After CopyObject, its sort fields
                    // are copied one by one into def.Rows.AdvancedSort; columns and edges below
                    // repeat the same steps.
                    Profile profileRow = m_QInRow.ToAVSProfile(eXTabProfileLocation.Rows, m_Settings.MergeOptions.AdvancedSorts.Row, this.m_isAJAXSpecific);
                    def.Rows.CopyObject(profileRow);
                    def.Rows.AdvancedSort.isAscending = profileRow.AdvancedSort.isAscending;
                    def.Rows.AdvancedSort.lwuRun = profileRow.AdvancedSort.lwuRun;
                    def.Rows.AdvancedSort.nCalcCode = profileRow.AdvancedSort.nCalcCode;
                    def.Rows.AdvancedSort.nQuestion = profileRow.AdvancedSort.nQuestion;
                    def.Rows.AdvancedSort.nResponse = profileRow.AdvancedSort.nResponse;
                    def.Rows.AdvancedSort.strScript = profileRow.AdvancedSort.strScript;

                }
                if (m_QInCol.Count > 0)
                {
                    Profile profileCol = m_QInCol.ToAVSProfile(eXTabProfileLocation.Columns, m_Settings.MergeOptions.AdvancedSorts.Column, this.m_isAJAXSpecific);
                    def.Columns.CopyObject(profileCol);
                    def.Columns.AdvancedSort.isAscending = profileCol.AdvancedSort.isAscending;
                    def.Columns.AdvancedSort.lwuRun = profileCol.AdvancedSort.lwuRun;
                    def.Columns.AdvancedSort.nCalcCode = profileCol.AdvancedSort.nCalcCode;
                    def.Columns.AdvancedSort.nQuestion = profileCol.AdvancedSort.nQuestion;
                    def.Columns.AdvancedSort.nResponse = profileCol.AdvancedSort.nResponse;
                    def.Columns.AdvancedSort.strScript = profileCol.AdvancedSort.strScript;
                }
                if (m_QInEdge.Count > 0)
                {
                    Profile profileEdge = m_QInEdge.ToAVSProfile(eXTabProfileLocation.Edges, m_Settings.MergeOptions.AdvancedSorts.Edge, this.m_isAJAXSpecific);
                    def.Edges.CopyObject(profileEdge);
                    def.Edges.AdvancedSort.isAscending = profileEdge.AdvancedSort.isAscending;
                    def.Edges.AdvancedSort.lwuRun = profileEdge.AdvancedSort.lwuRun;
                    def.Edges.AdvancedSort.nCalcCode = profileEdge.AdvancedSort.nCalcCode;
                    def.Edges.AdvancedSort.nQuestion = profileEdge.AdvancedSort.nQuestion;
                    def.Edges.AdvancedSort.nResponse = profileEdge.AdvancedSort.nResponse;
                    def.Edges.AdvancedSort.strScript = profileEdge.AdvancedSort.strScript;
                }
                //Set the title
                def.strTitle = this.m_strTitle;

                //Set the default LSWU
                if (!this.m_MyProperties.IsDefault())
                    def.lswuDefault.CopyObject(m_MyProperties.ToLSWURun());

				// When column significance is used, the column-order letter flags are switched on
				// before the merge options are converted below. They are written into the
				// definition's own settings and stay on afterwards. The edge-total letter is set
				// only when there are edge questions.
				if (m_Settings.Calculations.HasColSig())
				{
					m_Settings.MergeOptions.Captions.ShowColumnOrderLetterForSig = true;
					m_Settings.MergeOptions.Captions.ShowColumnOrderLetterInTotal = true;
					if (m_QInEdge.Count > 0)
						m_Settings.MergeOptions.Captions.ShowColumnOrderLetterInEdgeTotal = true;
				}

                //Set merge options
                def.MergeOptions.CopyObject(m_Settings.MergeOptions.ToAVSMergeOptions());
                return def;
            }

            public IItemProperties Properties
            {
                get 
                {
                    return m_MyProperties; 
                }
                set 
                { 
                    m_MyProperties = value; 
                }
            }

            /// <summary>
            /// Serialises the definition as a CrossTabDef element. The title comes first, as a
            /// self-closing tag when empty and otherwise as HTML-encoded text. Rows, columns and
            /// edges follow, then properties, waves, settings, style and an optional chart
            /// template. If any axis fails to serialise, the whole result is an empty string and
            /// LastException says why. m_Waves must already be set.
            /// </summary>
            public string ToXml(ref IXTabDefinitionContext Context)
            {
                //cross-tab and its title
                StringBuilder outputXml = new StringBuilder();
                outputXml.Append("<" + XML_DEFINITION + ">");
                outputXml.Append("<" + XML_TITLE);
                if (this.m_strTitle == string.Empty)
                {
                    outputXml.Append("/>");
                }
                else
                {
                    outputXml.Append(">");
                    outputXml.Append(Converter.HTMLEncode(this.m_strTitle));
                    outputXml.Append("</" + XML_TITLE + ">");
                }
                //profiles in rows
                string rowsOut = this.GetXmlProfileDef(XML_ROWS, this.m_QInRow, ref Context);
                // An empty string from GetXmlProfileDef means failure, not an empty axis; an empty
                // axis comes back as a self-closing tag such as <Columns/>.
                if (rowsOut == string.Empty)
                    return string.Empty;
                outputXml.Append(rowsOut);
                //profiles in colums
                string colsOut = this.GetXmlProfileDef(XML_COLUMNS, this.m_QInCol, ref Context);
                if (colsOut == string.Empty)
                    return string.Empty;
                outputXml.Append(colsOut);
                //profiles in edges
                string edgesOut = this.GetXmlProfileDef(XML_EDGES, this.m_QInEdge, ref Context);
                if (edgesOut == string.Empty)
                    return string.Empty;
                outputXml.Append(edgesOut);
                // Global properties
                outputXml.Append(this.m_MyProperties.ToXml(ref Context));
                //Waves
                outputXml.Append(m_Waves.ToXml());
                //Settings
                outputXml.Append(m_Settings.ToXml(ref Context));
                //Style
                outputXml.Append(m_TabStyle.ToXml());
				//Chart Style
				if (m_ChartTemplate != null)
					outputXml.Append(m_ChartTemplate.ToXml());
                //root node
                outputXml.Append("</" + XML_DEFINITION + ">");
                return outputXml.ToString();
            }

			/// <summary>
			/// Uses a fresh default context; callers that need a survey-specific context call the
			/// ref overload.
			/// </summary>
			public string ToXml()
			{
				IXTabDefinitionContext context = GetDefaultDefinitionContext();
				return ToXml(ref context);
			}

            /// <summary>
            /// Writes one axis: &lt;Rows/&gt; for an empty collection, otherwise
            /// &lt;Rows&gt;questions&lt;/Rows&gt;. When the questions serialise to an empty string,
            /// the collection's own LastException is kept, or a generic one naming the tag, and an
            /// empty string is returned so that ToXml can stop.
            /// </summary>
            private string GetXmlProfileDef(string tagName, IQuestionCollection questions, ref IXTabDefinitionContext context)
            {
                StringBuilder outputXml = new StringBuilder();
                outputXml.Append("<" + tagName);
                if (questions.Count == 0)
                {
                    outputXml.Append("/>");
                }
                else
                {
                    outputXml.Append(">");
                    string output = questions.ToXml(ref context);
                    if (output == string.Empty)
                    {
                        this.m_MyLastException = questions.LastException ??
                        new Exception("Cannot transform the collection of questions (" + tagName + ") to xml string");
                        return string.Empty;
                    }
                    outputXml.Append(output);
                    outputXml.Append("</" + tagName + ">");
                }
                return outputXml.ToString();
            }

            public Exception LastException
            {
                get
                {
                    return this.m_MyLastException;
                }
            }

            /// <summary>
            /// Builds a copy through the default constructor, which reads the current survey and
            /// user again, then replaces its parts. Properties, axes and settings are copied
            /// through their own Clone. The chart template and tab style are reloaded from their
            /// factories by id. The wave objects are added into the new collection, so they are
            /// shared with the source, not cloned.
            /// </summary>
            public IXTabDefinition Clone()
            {
                XTabFactory.XTabDefinition definition = new XTabFactory.XTabDefinition();
                definition.m_MyProperties = this.m_MyProperties.Clone();
                definition.m_QInRow = this.m_QInRow.Clone();
                definition.m_QInCol = this.m_QInCol.Clone();
                definition.m_QInEdge = this.m_QInEdge.Clone();
                definition.m_Settings = this.m_Settings.Clone();
                if (this.m_ChartTemplate != null)
                    definition.m_ChartTemplate = ChartTemplateFactory.GetChartTemplate(this.m_ChartTemplate.Id);
                if (this.m_TabStyle != null)
                    definition.m_TabStyle = TabStyleFactory.GetTabStyle(this.m_TabStyle.Id);
                // The new definition already holds the user's default waves from InitWaves. They
                // are cleared so that only the source's waves remain.
                definition.m_Waves.Clear();
                foreach (IWave wave in this.m_Waves)
                {
                    definition.m_Waves.Add(wave);
                }
                definition.m_isAJAXSpecific = this.m_isAJAXSpecific;
                definition.m_strTitle = this.m_strTitle;
                return definition;
            }
            #endregion
        }

        /// <summary>
        /// Holds the survey, user and target that a definition belongs to, plus the sub-populations
        /// loaded alongside it. Sub-populations are stored under their index from the XML ID
        /// attribute. A map from each sub-population's own Id to that index lets lookups work with
        /// either number.
        /// </summary>
        private class XTabDefinitionContext :
            IXTabDefinitionContext,
            IXMLTransformable
        {
            #region Fields

            /// <summary>Indicate from which survey was the current definition</summary>
            private int m_nSurveyId = 0;

            /// <summary>Userid with which the definition was loaded</summary>
            private int m_nUserId = 0;

            /// <summary>Indicate where the definition should be applied</summary>
            private int m_nApplyTo = 1;

            /// <summary>Collection of sub population information (key is the open-ended index in AVS register)</summary>
            private Hashtable m_arrSubPopulation = new Hashtable();

            /// <summary>Collection to determined the real index(open-ended index in AVS register) of a sub population</summary>
            private Hashtable m_arrSubPopulationMap = new Hashtable();

            private bool m_matchSubPopByName = true;
            #endregion

            #region Constructors

            public XTabDefinitionContext(int SurveyId)
            {
                this.m_nSurveyId = SurveyId;
            }

            public XTabDefinitionContext(int SurveyId, int UserId, int ApplyTo)
            {
                this.m_nSurveyId = SurveyId;
                this.m_nUserId = UserId;
                this.m_nApplyTo = ApplyTo;
            }
            #endregion

            #region Mehods

            /// <summary>
            /// Stores the sub-population under its own Id. Nothing is added when that Id is already
            /// a stored index or a mapped Id.
            /// </summary>
            public void AddSubPopulation(ISubPopulation SubPopulation)
            {
                if (this.ContainsSubPopulation(SubPopulation.Id))
                    return;
                m_arrSubPopulation.Add(SubPopulation.Id, SubPopulation);
            }

            /// <summary>
            /// Looks up by index first and then through the Id-to-index map. For example, XML
            /// &lt;SubPopulation ID="7"&gt; whose loaded Id is 42 is stored at 7 with 42 mapped to
            /// 7, so both GetSubPopulation(7) and GetSubPopulation(42) return it. An unknown id
            /// gives null.
            /// </summary>
            public ISubPopulation GetSubPopulation(int SubPopulationId)
            {
                if (!this.ContainsSubPopulation(SubPopulationId))
                    return null;
                if (m_arrSubPopulation.ContainsKey(SubPopulationId))
                    return (ISubPopulation)m_arrSubPopulation[SubPopulationId];
                int index = (int)m_arrSubPopulationMap[SubPopulationId];
                return (ISubPopulation)m_arrSubPopulation[index];
            }

            public bool ContainsSubPopulation(int SubPopulationId)
            {
                return (m_arrSubPopulation.ContainsKey(SubPopulationId) ||
                        m_arrSubPopulationMap.ContainsKey(SubPopulationId));
            }

            /// <summary>
            /// Loads every SubPopulation child of XmlRoot for this context's survey; other elements
            /// are skipped, and so is any element the factory returns null for.
            /// </summary>
            public void LoadSubPopulations(XmlNode XmlRoot, ePortfolioItemLoadingType LoadingType)
            {
                for (int i = 0; i < XmlRoot.ChildNodes.Count; i++)
                {
                    XmlNode node = XmlRoot.ChildNodes[i];
                    if (node.Name != "SubPopulation")
                        continue;

                    ISubPopulation subPopulation = SubPopulationFactory.GetSubPopulation(m_nSurveyId, node, LoadingType);
                    if (subPopulation == null)
                        continue;
                    // 0 is passed as the fallback for the ID attribute. Index 0 and an index
                    // already stored are skipped, so the first element with a given ID wins.
                    int index = Converter.GetXmlValue(0,node.Attributes["ID"]);
                    if (index == 0 || m_arrSubPopulation.ContainsKey(index))
                        continue;
                    this.m_arrSubPopulation.Add(index, subPopulation);
                    // When two indexes hold sub-populations with the same Id, the map keeps the
                    // first index.
                    if (!m_arrSubPopulationMap.ContainsKey(subPopulation.Id))
                    {
                        this.m_arrSubPopulationMap.Add(subPopulation.Id, index);
                    }
                }
            }

            /// <summary>
            /// Same rules as the overload above, but the factory receives this context and the
            /// report, so loading problems can be reported.
            /// </summary>
            public void LoadSubPopulations(XmlNode XmlRoot, ref IPortfolioReport Report)
            {
                for (int i = 0; i < XmlRoot.ChildNodes.Count; i++)
                {
                    XmlNode node = XmlRoot.ChildNodes[i];
                    if (node.Name != "SubPopulation")
                        continue;

                    ISubPopulation subPopulation = null;
                    subPopulation = SubPopulationFactory.GetSubPopulation(node, this, Report);

                    if (subPopulation == null)
                        continue;
                    int index = Converter.GetXmlValue(0, node.Attributes["ID"]);
                    if (index == 0 || m_arrSubPopulation.ContainsKey(index))
                        continue;
                    this.m_arrSubPopulation.Add(index, subPopulation);
                    if (!m_arrSubPopulationMap.ContainsKey(subPopulation.Id))
                    {
                        this.m_arrSubPopulationMap.Add(subPopulation.Id, index);
                    }
                }
            }

            #endregion

            #region Properties

            public bool MatchSubPopulationByName
            {
                get
                {
                    return this.m_matchSubPopByName;
                }
                set
                {
                    this.m_matchSubPopByName = value;
                }
            }

            public int SurveyId
            {
                get
                {
                    return this.m_nSurveyId;
                }
                set
                {
                    this.m_nSurveyId = value;
                }
            }

            public int UserId
            {
                get
                {
                    return this.m_nUserId;
                }
                set
                {
                    this.m_nUserId = value;
                }
            }

            public int ApplyTo
            {
                get
                {
                    return this.m_nApplyTo;
                }
                set
                {
                    this.m_nApplyTo = value;
                }
            }

            /// <summary>
            /// Writes only the stored sub-populations; survey, user and target are not serialised.
            /// With none stored, the result is an empty string. Hashtable key order is not defined,
            /// so the order of sub-populations in the output can vary.
            /// </summary>
            public string ToXml()
            {
                StringBuilder outputXml = new StringBuilder();
                // Sub populations
                if (this.m_arrSubPopulation.Count != 0)
                {
                    ISubPopulationCollection Subpopulations = SubPopulationFactory.GetCollection();
                    foreach (int key in this.m_arrSubPopulation.Keys)
                    {
                        Subpopulations.Add((ISubPopulation)m_arrSubPopulation[key]);
                    }
                    outputXml.Append(Subpopulations.ToXml());
                }
                return outputXml.ToString();
            }
            #endregion
        }

        /// <summary>
        /// Declares no members; serialisation of definitions comes entirely from SerializerBase.
        /// </summary>
        private class XTabDefinitionSerializer : SerializerBase<IXTabDefinition>
        {
        }

        /// <summary>
        /// Collection of cross-tab results
        /// </summary>
        private class XTabResultsCollection :
            BasicListBase<IXTabResults>,
            IXTabResultsCollection
        {
            /// <summary>Constructor of collection</summary>
            public XTabResultsCollection()
            {
            }

            /// <summary>
            /// Last exception when collection processing
            /// </summary>
            public System.Exception LastException
            {
                get
                {
                    return this._lastException;
                }
            }

            /// <summary>Portfolio object which all results of collection was relationed</summary>
            public IPortfolio Portfolio
            {
                get
                {
                    return _portfolio;
                }
                set
                {
                    _portfolio = value;
                }
            }

            #region Variables

            private IPortfolio _portfolio = null;
            private System.Exception _lastException = null;

            #endregion

            /// <summary>
            /// Builds the summary sheet for several cross-tabs. It holds an optional portfolio name
            /// and a Summary heading. Then, for each result, it holds the portfolio item name and
            /// one row per top-level page with the page title and a Page N cell, both linked to the
            /// sheet of that name. Page numbers run on across results, matching the sheet names
            /// that ToExportDataTables gives.
            /// </summary>
            private IExportDataTable GetSummarySheet()
            {
                Translation resources = AppContext.GetTranslation();
                string summaryTxt = resources["lblExportSummary"];
                IExportDataTable result = new ExportDataTable(summaryTxt);
                result.Columns.AutoFit = true;

                //The portfolio name
                if (_portfolio != null)
                {
                    IExportDataRow row1 = result.NewRow();
                    IExportDataCell cell1 = new ExportDataCell(_portfolio.Name);
                    cell1.CSSStyles.Name = "PortfolioName";
                    cell1.CSSStyles.Font.Size = 19;
                    cell1.CSSStyles.Font.isBold = true;
                    row1.Add(cell1);

                    // A NewRow left empty acts as a spacer row in the sheet.
                    result.NewRow();
                }

                //The summary
                IExportDataRow row2 = result.NewRow();
                IExportDataCell cell2 = new ExportDataCell(summaryTxt);
                cell2.CSSStyles.Name = "Summary";
                cell2.CSSStyles.Font.Size = 16;
                cell2.CSSStyles.Font.isBold = true;
                row2.Add(cell2);

                result.NewRow();
				// pageIndex counts the top-level pages of earlier results. With 3 pages in the
				// first result and 2 in the second, the second result's pages are named Page 4 and
				// Page 5.
				int pageIndex = 0;
                foreach (IXTabResults results in this)
                {
                    IPortfolioItem portfolioItem = results.PortfolioItem;
                    IXTabDefinition definition = results.Definition;
                    IMergeOptionsExport options = definition.Settings.MergeOptions.Export;

					//The portfolio item name
					if (portfolioItem != null)
					{
						IExportDataRow row3 = result.NewRow();
						IExportDataCell cell3 = new ExportDataCell(portfolioItem.Name);
						cell3.CSSStyles.Name = "PortfolioItemName";
						cell3.CSSStyles.Font.Size = 15;
						cell3.CSSStyles.Font.isBold = true;
						row3.Add(cell3);
					}

                    // Only top-level pages are listed; sub-pages merged into a page have no row of
                    // their own.
                    foreach(IXTabResultPage page in results)
                    {
                        IXTabResultContext context = page.Context;
                        IExportDataRow row = result.NewRow();
                        int index = pageIndex + context.CurrentPage;
                        string pageName = string.Format(XTabFactory.PAGE_NAME, index);

                        IExportDataCell cellTitle = new ExportDataCell(context.Title);
                        cellTitle.Hyperlink.Target = pageName;
                        row.Add(cellTitle);

                        IExportDataCell cellEmpty = new ExportDataCell(pageName);
                        cellEmpty.Hyperlink.Target = pageName;
                        row.Add(cellEmpty);
                    }

                    result.NewRow();
					pageIndex += results.Count;
                }
                return result;
            }

            public ExportDataTableCollection ToExportDataTables()
            {
                ExportDataTableCollection result = new ExportDataTableCollection();
                // A single result with a single page is exported without a summary sheet; anything
                // more gets a summary first.
                bool oneFileOnly = this.Count == 1 && this[0].Count == 1;
                if(!oneFileOnly)
                {
                    result.Add(this.GetSummarySheet());
                }

				int index = 0;
				foreach (IXTabResults results in this)
				{
					// Each result skips its own summary and gets the running page offset, so its
					// sheet names continue the numbering used by the summary hyperlinks.
					result.Add(results.ToExportDataTables(true, index));
					index += results.Count;
				}
                return result;
            }
        }

        /// <summary>
        /// Class of cross-tab results
        /// </summary>
        private class XTabResults :
            BasicListBase<IXTabResultPage>,
            IXTabResults
        {
            #region Constants

            /// <summary>Version of the index file which stocks all information of results pages</summary>
            private const string INDEX_XML_VERSION = "1.1.0";
            #endregion

            /// <summary>
            /// Empty results with no keys; no files are written.
            /// </summary>
            public XTabResults()
            { }

            /// <summary>
            /// Starts from a default definition. LoadResults then updates it with the tab style,
            /// chart template, merge options, headers and footers saved in the index file. Failures
            /// are recorded in LastException and leave the list empty.
            /// </summary>
            public XTabResults(string InputKey)
            {
                this.m_strInputKey = InputKey;
                this.m_MyXTabDef = XTabFactory.GetDefinition();
                this.LoadResults();
            }

            /// <summary>
            /// Wraps the tables from DoTables. Keys are generated first because every page writes
            /// its XML file under the input key while it is constructed. The index file is written
            /// last, once all pages exist.
            /// </summary>
            public XTabResults(object AVSResults, IXTabDefinition Definition)
            {
                this.GenerateKeys();
                this.m_MyXTabDef = Definition;
                // results[0] is read before any length check, so the engine must return at least
                // one table. The headers and footers of that table are the ones saved in the index
                // file.
                object[] results = (object[])AVSResults;
                // Merge options are converted once and the same object is handed to every page.
                MergeOptions avsMergeOptions = this.m_MyXTabDef.Settings.MergeOptions.ToAVSMergeOptions();
                CrossTab beginResult = (CrossTab)results[0];
                this.m_MyFirstResultHeader.Left = beginResult.strLeftHeader;
                this.m_MyFirstResultHeader.Center = beginResult.strCenterHeader;
                this.m_MyFirstResultHeader.Right = beginResult.strRightHeader;
                this.m_MyFirstResultFooter.Left = beginResult.strLeftFooter;
                this.m_MyFirstResultFooter.Center = beginResult.strCenterFooter;
                this.m_MyFirstResultFooter.Right = beginResult.strRightFooter;

                // Pages stay separate for AJAX output or when the one-page option is off.
                // Otherwise the first table becomes the single top-level page and the rest are
                // added as its sub-pages. For example, 4 tables with the option on give 1 page
                // holding 3 sub-pages, and each still has its own index from 0 to 3 and its own
                // XML file.
                if (m_MyXTabDef.IsAjaxSpecific || !m_MyXTabDef.Settings.MergeOptions.Breaks.OnePageForEveryThing)
                {
                    for (int i = 0; i < results.Length; i++)
                    {
                        this.Add(new XTabResultPage((CrossTab)results[i],
                                                    avsMergeOptions,
                                                    m_MyXTabDef,
                                                    i,
                                                    results.Length,
                                                    this.m_strInputKey,
                                                    this.m_strOutputKey));
                    }
                }
                else if (results.Length > 0)
                {
                    IXTabResultPage mainPage = new XTabResultPage((CrossTab)results[0],
                                                                avsMergeOptions,
                                                                m_MyXTabDef,
                                                                0,
                                                                results.Length,
                                                                this.m_strInputKey,
                                                                this.m_strOutputKey);
                    for (int i = 1; i < results.Length; i++)
                    {
                        mainPage.Add(new XTabResultPage((CrossTab)results[i],
                                                    avsMergeOptions,
                                                    m_MyXTabDef,
                                                    i,
                                                    results.Length,
                                                    this.m_strInputKey,
                                                    this.m_strOutputKey));
                    }
                    this.Add(mainPage);
                }
                // Written after all pages exist, so each page's id, type and title can be listed.
                this.WriteIndexFile();
            }

            /// <summary>Load the result from a index file</summary>
            private void LoadResults()
            {
                // Reads index{key}.xml from the temp directory. A missing file leaves the list
                // empty with LastException set. The st, chartId and oKey attributes are read
                // directly, so each must be present.
                this.Clear();
                string pathToIndex = AppContext.GetTempDirectory() + string.Format(XTabFactory.INDEX_PAGE_FORMAT, this.m_strInputKey);

                if (!System.IO.File.Exists(pathToIndex))
                {
                    this.m_MyLastException = new Exception("Index file was not found");
                    return;
                }

                XmlDocument indexDocument = new XmlDocument();
                // External DTDs and entities are not fetched while the index loads.
                indexDocument.XmlResolver = null;
                indexDocument.Load(pathToIndex);
                XmlNode indexRoot = indexDocument.DocumentElement;

                int tabStyleId = Converter.ToInt(indexRoot.Attributes["st"].Value);
                this.m_MyXTabDef.TabStyle = TabStyleFactory.GetTabStyle(tabStyleId);

                // GenerateRootNode writes -1 when there is no chart, so only a positive id
                // attaches a template.
                int chartTemplateId = Converter.ToInt(indexRoot.Attributes["chartId"].Value);
                if (chartTemplateId > 0)
                {
                    this.m_MyXTabDef.ChartTemplate = ChartTemplateFactory.GetChartTemplate(chartTemplateId);
                }

                // The output key names the directory that holds this run's generated xml, htm and
                // bin files.
                this.m_strOutputKey = indexRoot.Attributes["oKey"].Value;

                // The merge options saved in the index replace the default definition's. Without
                // them, the headers below are set on the default merge options.
                XmlNodeList merges = indexDocument.DocumentElement.GetElementsByTagName("MergeOptions");
                if (merges.Count > 0)
                {
                    m_MyXTabDef.Settings.MergeOptions = (IMergeOptions)VelsaTix.Survey.UserData.MergeOptionsFactory.GetMergeOptions(null, merges[0], VelsaTix.Analysis.XTab.XTabFactory.GetDefinitionContext(null));
                }

                // The h and f elements hold the header and footer texts written from the first
                // table of the run.
                XmlNode first = indexDocument.GetElementsByTagName("h")[0];
                m_MyXTabDef.Settings.MergeOptions.Headers.Headers = this.GetHeaders(first);

                XmlNode last = indexDocument.GetElementsByTagName("f")[0];
                m_MyXTabDef.Settings.MergeOptions.Headers.Footers = this.GetHeaders(last);

                // The page index is left as a literal {0} placeholder for GetPageFromXml to fill.
                // With input key 1234567 the pattern is result1234567~{0}.xml, and page 2 becomes
                // result1234567~2.xml.
                string pathResultPage = AppContext.GetTempDirectory() + string.Format(XTabFactory.XML_RESULT_PAGE_FORMAT, this.m_strInputKey, "{0}");

                XmlNode tabList = indexDocument.GetElementsByTagName("tabList")[0];
                for (int i = 0; i < tabList.ChildNodes.Count; i++)
                {
                    XmlNode node = tabList.ChildNodes[i];
                    // The page count given to each page is the number of tabs plus this tab's
                    // sub-tabs. One tab with 3 sub-tabs gives 4, matching the 4 tables of that
                    // run; 5 tabs without sub-tabs give 5.
                    int total = tabList.ChildNodes.Count + node.ChildNodes.Count;
                    IXTabResultPage tab = this.GetPageFromXml(node, total, pathResultPage);
                    if (node.ChildNodes.Count > 0)
                    {
                        for (int j = 0; j < node.ChildNodes.Count; j++)
                        {
                            tab.Add(this.GetPageFromXml(node.ChildNodes[j], total, pathResultPage));
                        }
                    }
                    this.Add(tab);
                }
            }

            /// <summary>
            /// Read the info of a page in XML file
            /// </summary>
            private IXTabResultPage GetPageFromXml(XmlNode Node, int Count, string InputPathFormat)
            {
                // The id attribute is the zero-based page index, t is the result type as a number
                // and c is the title; a missing title becomes Page index+1.
                int index = Converter.ToInt(Node.Attributes["id"].Value);
                eXTabResultType type = (eXTabResultType)Converter.ToInt(Node.Attributes["t"].Value);
                string title = Converter.GetXmlValue(string.Format(XTabFactory.PAGE_NAME, index + 1), Node.Attributes["c"]);
                string inputPath = string.Format(InputPathFormat, index);
                XTabResultPage page = new XTabResultPage(inputPath, index, Count, type, title, this.m_strOutputKey, this.m_MyXTabDef);
                return page;
            }

            /// <summary>
            /// Get enable header in a node
            /// </summary>
            private IMergeOptionsHeader GetHeaders(XmlNode Node)
            {
                // Missing l, c or r attributes become empty strings. The node name, h or f, is
                // passed on as the header kind.
                string left = string.Empty;
                if (Node.Attributes["l"] != null)
                    left = Node.Attributes["l"].Value;
                string center = string.Empty;
                if (Node.Attributes["c"] != null)
                    center = Node.Attributes["c"].Value;
                string right = string.Empty;
                if (Node.Attributes["r"] != null)
                    right = Node.Attributes["r"].Value;
                return (IMergeOptionsHeader)VelsaTix.Survey.UserData.MergeOptionsFactory.GetHeader(Node.Name, left, center, right);
            }

            /// <summary>Generate keys(input and output) of result</summary>
            private void GenerateKeys()
            {
                // Picks an unused 7-digit input key, drawing again while an index file with that
                // key exists. It then picks an unused 5-digit output key, drawing again while a
                // directory with that name exists. The output directory is created at once, which
                // reserves that key for this run.
                System.Security.Cryptography.RandomNumberGenerator r = new System.Security.Cryptography.RNGCryptoServiceProvider();
                string tempDir = AppContext.GetTempDirectory();
                this.m_strInputKey = NextKey(r, 1000000, 9999999).ToString();
                string fileName = tempDir + string.Format(XTabFactory.INDEX_PAGE_FORMAT, this.m_strInputKey);
                while (System.IO.File.Exists(fileName))
                {
                    this.m_strInputKey = NextKey(r, 1000000, 9999999).ToString();
                    fileName = tempDir + string.Format(XTabFactory.INDEX_PAGE_FORMAT, this.m_strInputKey);
                }

                this.m_strOutputKey = NextKey(r, 10000, 99999).ToString();
                string dirName = tempDir + this.m_strOutputKey;
                while (System.IO.Directory.Exists(dirName))
                {
                    this.m_strOutputKey = NextKey(r, 10000, 99999).ToString();
                    dirName = tempDir + this.m_strOutputKey;
                }
                System.IO.Directory.CreateDirectory(dirName);
            }

            /// <summary>Returns a random integer in [minValue, maxValue)</summary>
            private static int NextKey(System.Security.Cryptography.RandomNumberGenerator rng, int minValue, int maxValue)
            {
                // Returns a uniform integer in [minValue, maxValue) by rejection sampling: 32-bit
                // values at or above limit are drawn again, so every residue of value % range is
                // equally likely. For 1000000 and 9999999, range is 8999999, uint.MaxValue % range
                // is 1967772, and limit is 4292999523, exactly 477 full ranges. The largest
                // possible key is 9999998. maxValue must exceed minValue.
                byte[] buffer = new byte[4];
                uint range = (uint)(maxValue - minValue);
                uint limit = uint.MaxValue - (uint.MaxValue % range);
                uint value;
                do
                {
                    rng.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                } while (value >= limit);
                return (int)(minValue + value % range);
            }

            /// <summary>Write the index file</summary>
            private void WriteIndexFile()
            {
                // Writes the index file. It holds a root element with run attributes, the merge
                // options, and a tabList with one tab per top-level page and nested subTab
                // elements for merged pages. The h and f header and footer elements follow, closed
                // by </index>. Ids are CurrentPage - 1, so zero-based. The file is UTF-8 and
                // replaces any earlier file with the same key.
                StringBuilder index = new StringBuilder();
                index.Append(this.GenerateRootNode());
                index.Append(m_MyXTabDef.Settings.MergeOptions.ToXml());
                index.Append("<tabList>");

                //Write the cross-tabs informations (index, id, type and title)
                IEnumerator<IXTabResultPage> enums = this.GetEnumerator();
                while (enums.MoveNext())
                {
                    // A page without sub-pages is written as a self-closing tab. Titles are
                    // HTML-encoded so they fit inside an attribute.
                    if (enums.Current.Count == 0)
                    {
                        index.AppendFormat("<tab id=\"{0}\" t=\"{1}\" c=\"{2}\"/>",
                            enums.Current.Context.CurrentPage - 1,
                            (int)enums.Current.Type,
                            Converter.HTMLEncode(enums.Current.Context.Title));
                    }
                    else
                    {
                        index.AppendFormat("<tab id=\"{0}\" t=\"{1}\" c=\"{2}\">",
                            enums.Current.Context.CurrentPage - 1,
                            (int)enums.Current.Type,
                            Converter.HTMLEncode(enums.Current.Context.Title));

                        foreach(IXTabResultPage page in enums.Current)
                        {
                            index.AppendFormat("<subTab id=\"{0}\" t=\"{1}\" c=\"{2}\"/>",
                            page.Context.CurrentPage - 1,
                            (int)page.Type,
                            Converter.HTMLEncode(page.Context.Title));
                        }

                        index.Append("</tab>");
                    }
                }

                index.Append("</tabList>");
				// header
				index.AppendFormat("<{0} l=\"{1}\" c=\"{2}\" r=\"{3}\"/>",
					"h",
					Converter.HTMLEncode(m_MyFirstResultHeader.Left),
					Converter.HTMLEncode(m_MyFirstResultHeader.Center),
					Converter.HTMLEncode(m_MyFirstResultHeader.Right));
				// footer
				index.AppendFormat("<{0} l=\"{1}\" c=\"{2}\" r=\"{3}\"/>",
					"f",
					Converter.HTMLEncode(m_MyFirstResultFooter.Left),
					Converter.HTMLEncode(m_MyFirstResultFooter.Center),
					Converter.HTMLEncode(m_MyFirstResultFooter.Right));

                index.Append("</index>");

                // The path must match the one LoadResults builds from the same key.
                string pathToIndex = AppContext.GetTempDirectory() + string.Format(XTabFactory.INDEX_PAGE_FORMAT, this.m_strInputKey);
                System.IO.StreamWriter writer = new System.IO.StreamWriter(pathToIndex, false, Encoding.UTF8);
                writer.Write(index.ToString());
                writer.Close();
            }

            /// <summary>Generate the root node of index xml file</summary>
            private string GenerateRootNode()
            {
                // The attributes are: st, the tab style id; t, the title; lswu, the properties
                // key; setId, the settings id; chartId, -1 when there is no chart; sryId, 0
                // without a survey; oKey, the output key; and v, the index format version.
                // LoadResults reads back st, chartId and oKey.
                IXmlNode rootNode = new XmlParserNode();
                rootNode.Name = "index";
                rootNode.IsSingleTag = false;
                rootNode.Type = eXmlNodeType.Element;
                rootNode.Attributes.Add(new XmlParserAttribute(XTabFactory.PARAM_TAB_STYLE, this.Definition.TabStyle.Id.ToString()));
                rootNode.Attributes.Add(new XmlParserAttribute("t", this.Definition.Title));
                rootNode.Attributes.Add(new XmlParserAttribute("lswu", this.Definition.Properties.ToKey()));
                rootNode.Attributes.Add(new XmlParserAttribute("setId", this.Definition.Settings.Id.ToString()));
                string templateId = "-1";
                if (this.Definition.ChartTemplate != null)
                    templateId = this.Definition.ChartTemplate.Id.ToString();
                string surveyId = "0";
                TalraRel survey = AppContext.GetSurvey();
                if (survey != null)
                    surveyId = survey.Id.ToString();
                rootNode.Attributes.Add(new XmlParserAttribute("chartId", templateId));
                rootNode.Attributes.Add(new XmlParserAttribute("sryId", surveyId));
                rootNode.Attributes.Add(new XmlParserAttribute("oKey", this.m_strOutputKey));
                rootNode.Attributes.Add(new XmlParserAttribute("v", XTabResults.INDEX_XML_VERSION));
                return rootNode.ToXml();
            }

            #region Methods

            /// <summary>
            /// Transformn the result to an TabsML format
            /// </summary>
            public string ToTabsMLString()
            {
                // Concatenates each top-level page's TabsMLString in page order.
                StringBuilder tabsml = new StringBuilder();
                foreach (IXTabResultPage page in this)
                {
                    tabsml.Append(page.TabsMLString);
                }
                return tabsml.ToString();
            }

            /// <summary>
            /// Appends each top-level page's JSON object, built by XTabResultPage.ToJSON, in page
            /// order.
            /// </summary>
            public string ToJSON(JSONXTabSettings JSONSettings)
            {
                JSONBuilder json = new JSONBuilder();
                foreach (IXTabResultPage page in this)
                {
                    json.Append(page.ToJSON(JSONSettings));
                }
                return json.ToString();
            }
            /// <summary>
            /// Summary for a single cross-tab: one row per top-level page with its title and a Page
            /// N cell linked to the sheet of that name, numbered by CurrentPage with no offset.
            /// </summary>
            private IExportDataTable GetSummarySheet()
            {
                Translation resources = AppContext.GetTranslation();
                string summaryTxt = resources["lblExportSummary"];
                IExportDataTable result = new ExportDataTable(summaryTxt);
                result.Columns.AutoFit = true;

                //The summary
                IExportDataRow row2 = result.NewRow();
                IExportDataCell cell2 = new ExportDataCell(summaryTxt);
                cell2.CSSStyles.Name = "Summary";
                cell2.CSSStyles.Font.Size = 16;
                cell2.CSSStyles.Font.isBold = true;
                row2.Add(cell2);
                result.NewRow();

                IMergeOptionsExport options = this.m_MyXTabDef.Settings.MergeOptions.Export;
                foreach (IXTabResultPage page in this)
                {
                    IXTabResultContext context = page.Context;
                    IExportDataRow row = result.NewRow();
                    string pageName = string.Format(XTabFactory.PAGE_NAME, context.CurrentPage);
                    IExportDataCell cellTitle = new ExportDataCell(context.Title);
                    cellTitle.Hyperlink.Target = pageName;
                    row.Add(cellTitle);
                    IExportDataCell cellEmpty = new ExportDataCell(pageName);
                    cellEmpty.Hyperlink.Target = pageName;
                    row.Add(cellEmpty);                    
                }
                return result;
            }

            /// <summary>
            /// Standalone export: includes a summary sheet when there is more than one page, and
            /// starts the page numbering with no offset.
            /// </summary>
            public ExportDataTableCollection ToExportDataTables()
            {
                return this.ToExportDataTables(false, 0);
            }

            /// <summary>
            /// skipSummary is true when called from XTabResultsCollection, which writes its own
            /// summary. A page without a portfolio item takes this result's item, so the export
            /// builder can print its name. A page whose export fails gives null and is left out,
            /// with the reason in that page's LastException.
            /// </summary>
            public ExportDataTableCollection ToExportDataTables(bool skipSummary, int startIndex)
            {
                ExportDataTableCollection result = new ExportDataTableCollection();
                IMergeOptionsExport options = this.m_MyXTabDef.Settings.MergeOptions.Export;
                if (!skipSummary && this.Count > 1)
                {
                    result.Add(this.GetSummarySheet());
                }

                foreach (IXTabResultPage page in this)
                {
                    if (_portfolioItem != null && page.PortfolioItem == null)
                        page.PortfolioItem = _portfolioItem;
                    IExportDataTable toAdd = page.ToExportDataTable(startIndex);
                    if (toAdd != null)
                    {
                        result.Add(toAdd);
                    }
                }
                return result;
            }
			#endregion

			#region Fields

            private IXTabDefinition m_MyXTabDef;
            private IPortfolioItem _portfolioItem = null;
            private Exception m_MyLastException = null;
            /// <summary>Name of cross-tab result</summary>
            private string m_strName = string.Empty;
            /// <summary>Index input file name</summary>
            private string m_strFileName = string.Empty;
            /// <summary>
            /// Input key: names index{key}.xml and result{key}~n.xml in the temp directory.
            /// </summary>
            private string m_strInputKey = string.Empty;
            /// <summary>
            /// Output key: names the per-run output directory and the files inside it.
            /// </summary>
            private string m_strOutputKey = string.Empty;
            /// <summary>
            /// Header and footer texts of the first table, saved into the index file.
            /// </summary>
            private IMergeOptionsHeader m_MyFirstResultHeader = (IMergeOptionsHeader)VelsaTix.Survey.UserData.MergeOptionsFactory.GetHeader("Export");
            private IMergeOptionsHeader m_MyFirstResultFooter = (IMergeOptionsHeader)VelsaTix.Survey.UserData.MergeOptionsFactory.GetHeader("Footer");
			#endregion

			#region Properties

            /// <summary>Name of table</summary>
            public string Name
            {
                get
                {
                    return this.m_strName;
                }
                set
                {
                    this.m_strName = value;
                }
            }

            /// <summary>Path of index file</summary>
            public string FileName
            {
                get
                {
                    return this.m_strFileName;
                }
                set
                {
                    this.m_strFileName = value;
                }
            }

            public string InputKey
            {
                get
                {
                    return this.m_strInputKey;
                }
                set
                {
                    this.m_strInputKey = value;
                }
            }

            public string OutputKey
            {
                get
                {
                    return this.m_strOutputKey;
                }
                set
                {
                    this.m_strOutputKey = value;
                }
            }

            /// <summary>Definition of all cross-tabs</summary>
            public IXTabDefinition Definition
            {
                get
                {
                    return this.m_MyXTabDef;
                }
                set
                {
                    this.m_MyXTabDef = value;
                }
            }

            public Exception LastException
            {
                get
                {
                    return m_MyLastException;
                }
            }

            /// <summary>
            /// Name of portfolio item, if result item was come from portfolio item
            /// </summary>
            public IPortfolioItem PortfolioItem
            {
                get
                {
                    return _portfolioItem;
                }
                set
                {
                    _portfolioItem = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Class of cross-tab result page:
        ///     One xml file,
        ///     One html file,
        ///     One binary file
        /// </summary>
        private class XTabResultPage :
            BasicListBase<IXTabResultPage>,
            IXTabResultPage
        {
            #region Constants
            /// <summary>default path to relative url</summary>
            private const string DEFAULT_RELATIVE_URL_PATH = @"../../../../../";
            #endregion

            #region Fields

            /// <summary>Type of cross-tab result</summary>
            private eXTabResultType m_nType;
            /// <summary>Context of cross-tab result page</summary>
            private IXTabResultContext _Context;
            /// <summary>
            /// Set by XTabResults.ToExportDataTables when missing; the export builder puts its name
            /// at the head of the sheet.
            /// </summary>
            private IPortfolioItem _portfolioItem = null;
            /// <summary>Result of SyvonixVistaCtrl</summary>
            private CrossTab m_MyAVSResult;
            /// <summary>Merge options of SyvonixVistaCtrl's results object</summary>
            private MergeOptions m_MyAVSMergeOptions;
            /// <summary>Definition of cross-tab result, which this page is a part</summary>
			private IXTabDefinition _XTabDef;
            /// <summary>Indique if output files were generated</summary>
            private bool m_IsOuputGenerated = false;
            /// <summary>
            /// Path of the engine XML for this page. It is deleted after TranslateResult succeeds.
            /// </summary>
            private string m_strInputXml = string.Empty;
            /// <summary>Output directory where output files should be generate</summary>
            private string m_strOutputDirectory = string.Empty;
            /// <summary>Path of output xml file</summary>
            private string m_strOutputXml = string.Empty;
            /// <summary>Path of output html file</summary>
            private string m_strOutputHtml = string.Empty;
            /// <summary>Path of output binary file</summary>
            private string m_strOutputBin = string.Empty;
            /// <summary>
            /// Set only by the constructor that takes engine results; the constructor from the
            /// index file leaves it empty.
            /// </summary>
            private string m_strInputKey = string.Empty;
            private string m_strOutputKey = string.Empty;
            /// <summary>
            /// Prefix that replaces ../../../ in HTML texts; GenerateOutputs(string) can change it.
            /// </summary>
            private string m_strRelativeUrlPath = XTabFactory.XTabResultPage.DEFAULT_RELATIVE_URL_PATH;
            /// <summary>Exception last</summary>
            private Exception _lastException;
            private string m_strTabsML = string.Empty;
            #endregion

            /// <summary>
            /// Page from a new engine run. The context gets the user, survey, 1-based page number,
            /// page count, the title with JSON literals replaced, and the table's header and footer
            /// texts. The engine XML is written at once to result{inputKey}~{index}.xml. Output
            /// paths are not set yet; they are filled in when outputs are first requested.
            /// </summary>
            public XTabResultPage(CrossTab AVSResult, MergeOptions MergeOption, IXTabDefinition Definition, int PageIndex, int PageCount, string InputKey, string OutputKey)
            {
                this.m_strInputKey = InputKey;
                this.m_strOutputKey = OutputKey;
                this._Context = XTabFactory.GetResultContext();
                this._Context.User = AppContext.GetUser();
                this._Context.Survey = AppContext.GetSurvey();
                this._Context.CurrentPage = PageIndex + 1;
                this._Context.PagesCount = PageCount;
                this._Context.Title = ReplaceJSONByJSONCaption(AVSResult.strTitle);
                this._Context.Headers.Headers.Left = AVSResult.strLeftHeader;
                this._Context.Headers.Headers.Center = AVSResult.strCenterHeader;
                this._Context.Headers.Headers.Right = AVSResult.strRightHeader;
                this._Context.Headers.Footers.Left = AVSResult.strLeftFooter;
                this._Context.Headers.Footers.Center = AVSResult.strCenterFooter;
                this._Context.Headers.Footers.Right = AVSResult.strRightFooter;
                this._Context.NumberFormattings = Definition.Settings.MergeOptions.NumberFormattings;
                // The page is a chart when the engine flags isChart, otherwise a table.
                this.m_nType = eXTabResultType.Table;
                if (Converter.ToBoolean(AVSResult.isChart))
                    this.m_nType = eXTabResultType.Chart;
                this.m_MyAVSResult = AVSResult;
                this.m_MyAVSMergeOptions = MergeOption;
                this._XTabDef = Definition;
                this.m_strInputXml = AppContext.GetTempDirectory() + string.Format(XTabFactory.XML_RESULT_PAGE_FORMAT, this.m_strInputKey, this._Context.CurrentPage - 1);
                // A failure here is only recorded in LastException; the constructor does not
                // report it otherwise.
                this.GenerateXmlFile();
            }

            /// <summary>
            /// Page rebuilt from the index file: the engine XML already exists at InputXmlPath,
            /// there is no engine result, and the output paths are computed immediately.
            /// </summary>
            public XTabResultPage(string InputXmlPath, int PageIndex, int PageCount, eXTabResultType PageType, string Title, string OutputKey, IXTabDefinition Definition)
            {
                this._Context = XTabFactory.GetResultContext();
                this._Context.User = AppContext.GetUser();
                this._Context.Survey = AppContext.GetSurvey();
                this._Context.CurrentPage = PageIndex + 1;
                this._Context.PagesCount = PageCount;
                this._Context.Title = ReplaceJSONByJSONCaption(Title);
                this._Context.NumberFormattings = Definition.Settings.MergeOptions.NumberFormattings;
                this.m_nType = PageType;
                this.m_strOutputKey = OutputKey;
                this.m_strInputXml = InputXmlPath;
                this._XTabDef = Definition;
                InitOutputPaths();
            }

            /// <summary>
            /// Provide major path of outout paths
            /// </summary>
            private void InitOutputPaths()
            {
                // Outputs go into a directory named after the output key. With output key 54321
                // and CurrentPage 3, the files are 54321\54321~2.xml, .htm and .bin under the temp
                // directory.
                this.m_strOutputDirectory = AppContext.GetTempDirectory() + this.m_strOutputKey + @"\";
                string fileName = this.m_strOutputDirectory + string.Format(XTabFactory.RESULT_PAGE_FORMAT, this.m_strOutputKey, _Context.CurrentPage - 1);
                this.m_strOutputXml = fileName + ".xml";
                this.m_strOutputHtml = fileName + ".htm";
                this.m_strOutputBin = fileName + ".bin";
            }

            #region Properties

            /// <summary>Context of cross-tab result page</summary>
            public IXTabResultContext Context
            {
                get
                {
                    return this._Context;
                }
                set
                {
                    this._Context = value;
                }
            }

            public IXTabDefinition Definition
            {
                get
                {
                    return this._XTabDef;
                }
            }

            /// <summary>
            /// Name of portfolio item, if result item was come from portfolio item
            /// </summary>
            public IPortfolioItem PortfolioItem
            {
                get
                {
                    return _portfolioItem;
                }
                set
                {
                    _portfolioItem = value;
                }
            }

            /// <summary>Type of cross-tab result page</summary>
            public eXTabResultType Type
            {
                get
                {
                    return this.m_nType;
                }
                set
                {
                    this.m_nType = value;
                }
            }

            /// <summary>Path of output xml file</summary>
            public string OutputXmlPath
            {
                get
                {
                    return this.m_strOutputXml;
                }
                set
                {
                    this.m_strOutputXml = value;
                }
            }

            /// <summary>Path to of output html file</summary>
            public string OutputHtmlPath
            {
                get
                {
                    return this.m_strOutputHtml;
                }
                set
                {
                    this.m_strOutputHtml = value;
                }
            }

            /// <summary>Path to of output binary file</summary>
            public string OutputBinPath
            {
                get
                {
                    return this.m_strOutputBin;
                }
                set
                {
                    this.m_strOutputBin = value;
                }
            }

            public string OutputKey
            {
                get
                {
                    return this.m_strOutputKey;
                }
                set
                {
                    this.m_strOutputKey = value;
                }
            }

            /// <summary>Exception last</summary>
            public Exception LastException
            {
                get
                {
                    return this._lastException;
                }
            }
            #endregion

            #region Methods

            /// <summary>
            /// Genetares a xml file
            /// </summary>
            private bool GenerateXmlFile()
            {
                // Asks the engine result to write its XML with the page's merge options. Needs
                // both an engine result and merge options; an empty input path is replaced by a
                // new temp file. A non-zero code is a failure, reported with the engine's error
                // text when there is one.
                if (this.m_MyAVSResult == null)
                {
                    this._lastException = new Exception("The cross-tab result was not defined");
                    return false;
                }

                if (this.m_MyAVSMergeOptions == null)
                {
                    this._lastException = new Exception("The merge options was not defined");
                    return false;
                }

                string errorString = string.Empty;

				if (this.m_strInputXml == string.Empty)
					this.m_strInputXml = AppContext.GetTempFile(".xml");

				int avsResult = this.m_MyAVSResult.CreateXML2(this.m_strInputXml, this.m_MyAVSMergeOptions, out errorString);

                if (avsResult != 0)
                {
                    if (errorString != string.Empty)
                        this._lastException = new Exception(errorString);
                    else
                        this._lastException = new Exception("Cannot create the xml of result. The error code is " + avsResult);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Translate cross-tab result to another format(xml,binary and html)
            /// </summary>
            private bool TranslateResult()
            {
                // Runs the three file builders in one pass over the input: XML to OutputXmlPath,
                // HTML to OutputHtmlPath, and an export table saved to OutputBinPath. With the
                // one-page option on, this page's file is followed by each sub-page's file, so all
                // tables end up in one output. The input XML is deleted after success, and a
                // failed delete is ignored.
                XTabResultPage.IXTabResultTranslator translationController = null;
                if (!this._XTabDef.Settings.MergeOptions.Breaks.OnePageForEveryThing)
                {
                    translationController = new XTabResultPage.XTabResultTranslator(this.m_strInputXml, this._Context, this._XTabDef);
                }
                else
                {
                    ArrayList filesToTranslate = new ArrayList();
                    filesToTranslate.Add(this.m_strInputXml);
                    IEnumerator<IXTabResultPage> subPages = this.GetEnumerator();
                    while (subPages.MoveNext())
                    {
                        XTabResultPage subPage = (XTabResultPage)subPages.Current;
                        filesToTranslate.Add(subPage.m_strInputXml);
                    }
                    translationController = new XTabResultPage.XTabResultTranslator(filesToTranslate, this._Context, this._XTabDef);
                }
				// Styles are reloaded when they are not loaded, because the HTML and table
				// builders read TabStyle.Styles in their constructors.
				if (_XTabDef.TabStyle.Styles == null)
					_XTabDef.TabStyle.ReloadStyles();

                translationController.AddBuilder(new XTabResultPage.XTabResultXmlBuilder(this.m_strOutputXml,_XTabDef));
                translationController.AddBuilder(new XTabResultPage.XTabResultHtmlBuilder(this.m_strOutputHtml, this.m_strInputKey, _XTabDef, m_strRelativeUrlPath));
                // The export sheet is named Page N after this page's 1-based number.
                translationController.AddBuilder(new XTabResultPage.XTabResultDataTableBuilder(this.m_strOutputBin, string.Format(XTabFactory.PAGE_NAME,this._Context.CurrentPage),this._XTabDef));
				if (!translationController.Execute())
                {
                    this._lastException = translationController.LastException;
                    return false;
                }

                try
                {
                    System.IO.File.Delete(this.m_strInputXml);
                }
                catch
                { }
                return true;
            }

            /// <summary>
            /// Generate all output files of current result (xml result version, binary file and html page)
            /// </summary>
            public bool GenerateOutputs()
            {
                return this.GenerateOutputs(this.m_strRelativeUrlPath);
            }

            /// <summary>
            /// Generate all output files of current result (xml result version, binary file and html page)
            /// </summary>
            /// <param name="RelativeUrlPath">Relative url path to the application root</param>
            public bool GenerateOutputs(string RelativeUrlPath)
            {
                // Returns true at once when outputs were produced before or all three output files
                // already exist. Otherwise there are three cases. With no input path but an engine
                // result, the XML is written and translated. With an existing input file, it is
                // translated. With a path whose file is missing but an engine result, only the XML
                // is rewritten and true is returned; the flag stays unset, so the next call
                // translates. In any other case the result is false.
                if (this.m_IsOuputGenerated)
                    return true;
                

                if (System.IO.File.Exists(this.m_strOutputXml) &&
                    System.IO.File.Exists(this.m_strOutputHtml) &&
                    System.IO.File.Exists(this.m_strOutputBin))
                {
                    return true;
                }

                // The relative path is stored before TranslateResult creates the HTML builder,
                // which reads it.
                this.m_strRelativeUrlPath = RelativeUrlPath;

                // Pages built from engine results reach here without output paths, so the paths
                // are computed now.
                if (this.m_strOutputXml == string.Empty || this.m_strOutputDirectory == string.Empty)
                {
                    this.InitOutputPaths();
                }

                if (!System.IO.Directory.Exists(this.m_strOutputDirectory))
                {
                    System.IO.Directory.CreateDirectory(this.m_strOutputDirectory);
                }
                bool result = false;
                if (this.m_strInputXml == string.Empty && this.m_MyAVSResult != null)
                {
                    if (!this.GenerateXmlFile())
                        return false;
                    result = this.TranslateResult();
                }
                else if (this.m_strInputXml != string.Empty && System.IO.File.Exists(this.m_strInputXml))
                {
                    result = this.TranslateResult();
                }
                else if (this.m_strInputXml != string.Empty && this.m_MyAVSResult != null)
                {
                    return this.GenerateXmlFile();
                }
                this.m_IsOuputGenerated = result;
                return result;
            }

            /// <summary>
            /// Prepares a translator with no builders for one of the string or export outputs. It
            /// makes sure the output paths and directory exist, generates missing engine XML, and
            /// chooses the input files as TranslateResult does. Returns null only when generating
            /// the XML fails.
            /// </summary>
            private XTabResultPage.IXTabResultTranslator GetXTabResultTranslator()
            {
                if (this.m_strOutputXml == string.Empty || this.m_strOutputDirectory == string.Empty)
                {
                    this.InitOutputPaths();
                }

                if (!System.IO.Directory.Exists(this.m_strOutputDirectory))
                {
                    System.IO.Directory.CreateDirectory(this.m_strOutputDirectory);
                }
                //Generates the xml result version
                if (this.m_strInputXml == string.Empty && this.m_MyAVSResult != null && !this.GenerateXmlFile())
                        return null;

                XTabResultPage.IXTabResultTranslator translationController = null;
                if (!this._XTabDef.Settings.MergeOptions.Breaks.OnePageForEveryThing)
                {
                    translationController = new XTabResultPage.XTabResultTranslator(this.m_strInputXml, this._Context, this._XTabDef);
                }
                else
                {
                    ArrayList filesToTranslate = new ArrayList();
                    filesToTranslate.Add(this.m_strInputXml);
                    IEnumerator<IXTabResultPage> subPages = this.GetEnumerator();
                    while (subPages.MoveNext())
                    {
                        XTabResultPage subPage = (XTabResultPage)subPages.Current;
                        filesToTranslate.Add(subPage.m_strInputXml);
                    }
                    translationController = new XTabResultPage.XTabResultTranslator(filesToTranslate, this._Context, this._XTabDef);
                }
                // Styles are reloaded only for tab styles of version 210 or lower.
                if (_XTabDef.TabStyle.Styles == null && _XTabDef.TabStyle.Version <= 210)
                	_XTabDef.TabStyle.ReloadStyles();

                return translationController;
            }

            public string GetHtmlAJAXOutput()
            {
                return GetHtmlAJAXOutput(new JSONXTabSettings("html", "html", 0, 0, false, false));
            }

            /// <summary>
            /// Produces HTML as a string for AJAX callers. A style version of 300 or above, or
            /// UseCSSLess, selects the Vista6 builder; older styles get the AJAX builder. The
            /// result is the first builder's string, and that is the only builder added here.
            /// </summary>
            public string GetHtmlAJAXOutput(JSONXTabSettings JSONSettings)
            {
                XTabResultPage.IXTabResultTranslator translationController = this.GetXTabResultTranslator();
                if (translationController == null)
                    return string.Empty;

                if (_XTabDef.TabStyle.Styles == null && _XTabDef.TabStyle.Version <= 210)
                	_XTabDef.TabStyle.ReloadStyles();

                translationController.JSONSettings = JSONSettings;
                if (_XTabDef.TabStyle.Version >= 300 || JSONSettings.UseCSSLess)
                {
                    translationController.AddBuilder(new XTabResultPage.XTabResultHtmlVista6Builder(this.m_strOutputHtml, this.m_strInputKey, this._XTabDef, JSONSettings));
                }
                else
                {
                    translationController.AddBuilder(new XTabResultPage.XTabResultHtmlAJAXBuilder(this.m_strOutputHtml, this.m_strInputKey, this._XTabDef, JSONSettings));
                }
                // On failure the translator's exception is kept and an empty string is returned.
                if (!translationController.Execute())
                {
                    this._lastException = translationController.LastException;
                    return string.Empty;
                }
                return translationController.GetAJAXOutput();
            }

            public string GetJSONOutput()
            {
                return GetJSONOutput(new JSONXTabSettings("json", "json", 0, 0, false, false));
            }

            /// <summary>
            /// Same preparation as the HTML output, but the JSON builder collects titles, table
            /// rows and chart series, and encodes them when the translator closes it.
            /// </summary>
            public string GetJSONOutput(JSONXTabSettings JSONSettings)
            {
                XTabResultPage.IXTabResultTranslator translationController = GetXTabResultTranslator();
                if (translationController == null)
                    return string.Empty;
                translationController.AddBuilder(new XTabResultPage.XTabResultJSONBuilder(this._XTabDef));
                if (!translationController.Execute())
                {
                    this._lastException = translationController.LastException;
                    return string.Empty;
                }
                return translationController.GetAJAXOutput();
            }

            public IExportDataTable ToExportDataTable()
            {
                return this.ToExportDataTable(0);
            }

            /// <summary>
            /// The sheet title adds StartIndex to the page number, so pages of several results get
            /// distinct names: CurrentPage 2 with StartIndex 3 gives Page 5. Returns null when
            /// preparing or running the translator fails.
            /// </summary>
            public IExportDataTable ToExportDataTable(int StartIndex)
            {
                IXTabResultTranslator translationController = this.GetXTabResultTranslator();
                if (translationController == null)
                    return null;
				string title = string.Format(PAGE_NAME, _Context.CurrentPage + StartIndex);
                translationController.AddBuilder(new XTabResultPage.XTabResultDataTableVista6Builder(title, this._XTabDef, this._portfolioItem));

                if (!translationController.Execute())
                {
                    this._lastException = translationController.LastException;
                    return null;
                }
                return translationController.ExportDataTable;
            }

            public string TabsMLString
            {
                get
                {
                    return this.m_strTabsML;
                }
            }

            /// <summary>
            /// Describes the page as a JSON object with a zero-based id, a name and a type. The
            /// rendered output is added only when Verbose is set. It is JSON when the format for
            /// this page type is json or when a chart uses the JAVASCRIPT chart engine, otherwise
            /// AJAX HTML.
            /// </summary>
            public string ToJSON(JSONXTabSettings JSONSettings)
            {
                JSONBuilder json = new JSONBuilder();
                json.OpenObject();
                json.Append("id", (Context.CurrentPage - 1).ToString());
                json.Append("name", Context.Title);
                json.Append("type", Type == eXTabResultType.Table ? "table" : "chart");
                bool isLastValue = true;
                string format = Type == eXTabResultType.Table ? JSONSettings.TableFormat : JSONSettings.ChartFormat;
                if (JSONSettings.Verbose)
                {
                    string output = string.Empty;
                    if (format == "json" || (Type == eXTabResultType.Chart && Definition.ChartTemplate != null && Definition.ChartTemplate.ChartEngine == eChartEngine.JAVASCRIPT))
                    {
                        output = GetJSONOutput(JSONSettings);
                        isLastValue = false;
                    }
                    else
                        output = GetHtmlAJAXOutput(JSONSettings);
                    // The last argument is false after JSON output and true after HTML output.
                    json.Append("output", output, isLastValue);
                }
                json.CloseObject();
                return json.ToString();
            }
            #endregion

            #region XTabResultTranslator

            /// <summary>
            /// This controller allow to read the xml result version and write the result in
            /// many output with many builder
            /// </summary>
            private class XTabResultTranslator :
                XTabResultPage.IXTabResultTranslator,
                IExceptionnable,
                XTabResultPage.IXTabResultOutputBuilder
            {
                #region Fields

                /// <summary>Context of building the cross-tab result page</summary>
                private IXTabResultContext m_MyContext;
                private IXTabDefinition m_MyXTabDef;
                private Exception m_MyLastException;
                /// <summary>Xml parser of input file</summary>
                private IXmlParser m_MyParser;
                /// <summary>
                /// Builders receive every event in the order they were added; the first one also
                /// supplies GetOutputAsString.
                /// </summary>
                private MelveZo.IBasicList<XTabResultPage.IXTabResultOutputBuilder> m_arrBuilder = new BuilderCollection();
                /// <summary>
                /// One enumerator is reset and reused for every broadcast. AddBuilder clears it and
                /// Execute creates it, so builders must be added before Execute.
                /// </summary>
                private IEnumerator<XTabResultPage.IXTabResultOutputBuilder> m_MyBuilderEnum;
                /// <summary>
                /// Input XML paths: the first is read as a full page, any others as sub-pages.
                /// </summary>
                private ArrayList m_arrInputFile = new ArrayList();
                /// <summary>
                /// Set only for AJAX HTML; it lets UseCSSLess select the Vista6 class names in
                /// GetReduceClassName.
                /// </summary>
                private JSONXTabSettings _jsonSettings;

                /// <summary>Interpreter interprete special case of expression</summary>
                private IInterpreter m_MyInterpreter = KeywordsInterpreterFactory.GetXTabResultInterpreter();
                #endregion

                #region Constructors

                public XTabResultTranslator(string InputPath, IXTabResultContext Context, IXTabDefinition XTabDef)
                {
                    this.m_arrInputFile.Add(InputPath);
                    this.m_MyContext = Context;
                    this.m_MyXTabDef = XTabDef;
                }

                public XTabResultTranslator(ArrayList InputPaths, IXTabResultContext Context, IXTabDefinition XTabDef)
                {
                    this.m_arrInputFile = InputPaths;
                    this.m_MyContext = Context;
                    this.m_MyXTabDef = XTabDef;
                }
                #endregion

                #region Methods

                /// <summary>
                /// Expands keywords in header, footer and title texts by putting the text into the
                /// shared context as Input and reading the interpreter's Output.
                /// </summary>
                private string Interpret(string Text)
                {
                    m_MyContext.Input = Text;
                    IContext context = m_MyInterpreter.Interpret(m_MyContext);
                    return context.Output.ToString();
                }

                /// <summary>
                /// Read and write and build the sections in header
                /// </summary>
                private void CreateHeaderSections()
                {
                    // Reads from the start of the file up to the footer, turning TITLE, HEADER and
                    // FOOTER elements into t, h and f nodes for the builders. Every builder is
                    // then given the translator's context and told to build its header sections,
                    // so titles and headers are known before any body node arrives.
                    while (this.m_MyParser.MoveNext())
                    {
                        IXmlNode node = this.m_MyParser.Current;

                        // Also stops at the end of a FOOTER element, so the body scan starts after
                        // the footer in either case.
                        if (node.Type == eXmlNodeType.EndElement && node.Name == "FOOTER")
                            break;

                        if (node.Type != eXmlNodeType.Element)
                            continue;

                        if (node.Name == "TITLE")
                            this.CreateTitle();
                        else if (node.Name == "HEADER")
                            this.CreateHeaderFooter(true);
                        else if (node.Name == "FOOTER")
                        {
                            this.CreateHeaderFooter(false);
                            break;
                        }
                    }
                    this.m_MyBuilderEnum.Reset();
                    while (this.m_MyBuilderEnum.MoveNext())
                    {
                        this.m_MyBuilderEnum.Current.Context = this.m_MyContext;
                    }
                    this.BuildHeaderSections();
                }

                /// <summary>
                /// For sub-page files only the title is read, and it goes out through SetTitle.
                /// With IsSubPage set, each builder writes it at once. Scanning stops at the first
                /// TITLE or at the end of the FOOTER.
                /// </summary>
                private void CreateSubPageTitle()
                {
                    while (this.m_MyParser.MoveNext())
                    {
                        IXmlNode node = this.m_MyParser.Current;

                        if (node.Type == eXmlNodeType.EndElement && node.Name == "FOOTER")
                            return;

                        if (node.Type == eXmlNodeType.Element)
                        {
                            switch (node.Name)
                            {
                                case "TITLE":
                                    this.CreateTitle();
                                    return;
                            }
                        }
                    }
                }

                /// <summary>
                /// Read and write and build a title node
                /// </summary>
                private void CreateTitle()
                {
                    // Builds the t node. al is the ALIGN attribute or 0; isV is 0 only when
                    // VISIBLE is 0, and -1 otherwise; c is the text content after keyword
                    // interpretation and JSON caption replacement. A self-closing TITLE gives an
                    // empty caption.
                    string align = "0";
                    string visible = "-1";
                    string titleStr = string.Empty;
                    IXmlNode currNode = this.m_MyParser.Current;
                    if (currNode.Attributes.Contains("ALIGN"))
                        align = currNode.Attributes["ALIGN"].Value;
                    if (currNode.Attributes.Contains("VISIBLE") &&
                        currNode.Attributes["VISIBLE"].Value == "0")
                    {
                        visible = "0";
                    }
                    // For an open TITLE the next parser node is read, and it counts as the caption
                    // only if it is text.
                    if (!currNode.IsSingleTag)
                    {
                        this.m_MyParser.MoveNext();
                        IXmlNode child = this.m_MyParser.Current;
                        if (child.Type == eXmlNodeType.Text)
                            titleStr = child.Value;
                    }
                    IXmlNode titleNode = new XmlParserNode();
                    titleNode.Name = "t";
                    titleNode.IsSingleTag = true;
                    titleNode.Attributes.Add(new XmlParserAttribute("al", align));
                    titleNode.Attributes.Add(new XmlParserAttribute("isV", visible));
                    titleNode.Attributes.Add(new XmlParserAttribute("c", ReplaceJSONByJSONCaption(Interpret(titleStr))));
                    this.SetTitle(titleNode);
                }

                /// <summary>Read and write and build a header or a footer node</summary>
                private void CreateHeaderFooter(bool IsHeader)
                {
                    // Collects the text of LEFT, CENTER and RIGHT children until the closing
                    // HEADER or FOOTER, then sends an h or f node with l, c and r after keyword
                    // interpretation. Missing parts are empty strings.
                    string anchor = IsHeader ? "HEADER" : "FOOTER";
                    string left = string.Empty;
                    string center = string.Empty;
                    string right = string.Empty;
                    while (this.m_MyParser.MoveNext())
                    {
                        IXmlNode currNode = this.m_MyParser.Current;
                        if (currNode.Type == eXmlNodeType.EndElement && currNode.Name == anchor)
                            break;

                        // Only non-self-closing child elements are read, and their first inner
                        // node must be text to count.
                        if (currNode.Type == eXmlNodeType.Element && !currNode.IsSingleTag)
                        {
                            this.m_MyParser.MoveNext();
                            IXmlNode child = this.m_MyParser.Current;
                            string str = string.Empty;

                            if (child.Type == eXmlNodeType.Text)
                                str = child.Value;

                            if (currNode.Name == "LEFT")
                                left = str;
                            if (currNode.Name == "CENTER")
                                center = str;
                            if (currNode.Name == "RIGHT")
                                right = str;
                        }
                    }
                    string externAnchor = IsHeader ? "h" : "f";
                    IXmlNode newNode = new XmlParserNode();
                    newNode.Name = externAnchor;
                    newNode.IsSingleTag = true;
                    newNode.Attributes.Add(new XmlParserAttribute("l", Interpret(left)));
                    newNode.Attributes.Add(new XmlParserAttribute("c", Interpret(center)));
                    newNode.Attributes.Add(new XmlParserAttribute("r", Interpret(right)));
                    if (IsHeader)
                        this.SetHeader(newNode);
                    else
                        this.SetFooter(newNode);
                }

                /// <summary>
                /// Read and write and build the body section
                /// </summary>
                private void CreateBodySection()
                {
                    // Reads the rest of the file, dispatching rows, question captions, and chart
                    // definition and data blocks. Each handler reads on until its own closing tag,
                    // so the loop resumes after the block.
                    while (this.m_MyParser.MoveNext())
                    {
                        IXmlNode node = this.m_MyParser.Current;
                        if (node.Type != eXmlNodeType.Element)
                            continue;

                        switch (node.Name)
                        {
                            case "ROW":
                                this.CreateRow();
                                break;
                            case "ROWQUESTION":
                                this.CreateCaptionOfQuestion("qRow");
                                break;
                            case "COLUMNQUESTION":
                                this.CreateCaptionOfQuestion("qCol");
                                break;
                            case "DEFINITION":
                                this.CreateChartDefinition();
                                break;
                            case "DATA":
                                this.CreateChartData();
                                break;
                        }
                    }
                }

                /// <summary>
                /// read and write and build a row node
                /// </summary>
                private void CreateRow()
                {
                    // A ROW with HEIGHT becomes an r node with that height. A ROW without HEIGHT
                    // gets id 1, which the builders treat as the column-width row. The opening r
                    // node, its cells and a closing r node are broadcast in that order.
                    IXmlNode currNode = this.m_MyParser.Current;
                    string height = "0";
                    string id = string.Empty;
                    if (currNode.Attributes.Contains("HEIGHT"))
                    {
                        height = currNode.Attributes["HEIGHT"].Value;
                    }
                    else
                    {
                        id = "1";
                    }

                    IXmlNode row = new XmlParserNode();
                    row.Name = "r";
                    row.IsSingleTag = false;
                    row.Attributes.Add(new XmlParserAttribute("h", height));
                    if (id != string.Empty)
                        row.Attributes.Add(new XmlParserAttribute("id", id));
                    this.BuildNode(row);
                    while (this.m_MyParser.MoveNext())
                    {
                        IXmlNode node = this.m_MyParser.Current;
                        if (node.Type == eXmlNodeType.EndElement && node.Name == "ROW")
                            break;
                        // Any CELL node that is not an end tag is handled, including self-closing
                        // ones.
                        if (node.Type != eXmlNodeType.EndElement && node.Name == "CELL")
                            this.CreateCell();
                    }

                    IXmlNode closeRow = new XmlParserNode();
                    closeRow.Name = "r";
                    closeRow.Type = eXmlNodeType.EndElement;
                    this.BuildNode(closeRow);
                }

                /// <summary>
                /// Read and write and build a cell node
                /// </summary>
                private void CreateCell()
                {
                    // There are three kinds of CELL. One with ISSHOW is dropped. One without COLID
                    // becomes a width cell carrying only id and w, used in the column-width row.
                    // Any other becomes a data cell with caption, reduced class names, spans,
                    // style, width, and row and column indexes.
                    IXmlNode node = this.m_MyParser.Current;

                    if (node.Attributes.Contains("ISSHOW"))
                        return;
                    if (!node.Attributes.Contains("COLID"))
                    {
                        string idXmlCell = string.Empty;
                        if (node.Attributes.Contains("ID"))
                            idXmlCell = node.Attributes["ID"].Value;
                        string widthXmlCell = string.Empty;
                        if (node.Attributes.Contains("WIDTH"))
                            widthXmlCell = node.Attributes["WIDTH"].Value;
                        IXmlNode cell = new XmlParserNode();
                        cell.Name = "c";
                        cell.IsSingleTag = true;
                        cell.Attributes.Add(new XmlParserAttribute("id", idXmlCell));
                        cell.Attributes.Add(new XmlParserAttribute("w", widthXmlCell));
                        this.BuildNode(cell);
                        return;
                    }

                    string rowId = string.Empty;
                    if (node.Attributes.Contains("ROWID"))
                        rowId = node.Attributes["ROWID"].Value;
                    string colId = string.Empty;
                    if (node.Attributes.Contains("COLID"))
                        colId = node.Attributes["COLID"].Value;

                    string cellCaption = string.Empty;
                    if (node.Attributes.Contains("CAPTION"))
                        cellCaption = node.Attributes["CAPTION"].Value;
                    string brdBottom = string.Empty;
                    if (node.Attributes.Contains("BDRCLASSBOTTOM"))
                        brdBottom = this.GetReduceClassName(node.Attributes["BDRCLASSBOTTOM"].Value);
                    string brdRight = string.Empty;
                    if (node.Attributes.Contains("BDRCLASSRIGHT"))
                        brdRight = this.GetReduceClassName(node.Attributes["BDRCLASSRIGHT"].Value);
                    string cellClass = string.Empty;
                    if (node.Attributes.Contains("CLASSNAME"))
                        cellClass = this.GetReduceClassName(node.Attributes["CLASSNAME"].Value);
                    string cellColSpan = string.Empty;
                    // A span of 1 is left out, so only real spans reach the builders: COLSPAN 1
                    // gives no cs, and COLSPAN 3 gives cs="3".
                    if (node.Attributes.Contains("COLSPAN") && node.Attributes["COLSPAN"].Value != "1")
                        cellColSpan = node.Attributes["COLSPAN"].Value;
                    string cellRowSpan = string.Empty;
                    if (node.Attributes.Contains("ROWSPAN") && node.Attributes["ROWSPAN"].Value != "1")
                        cellRowSpan = node.Attributes["ROWSPAN"].Value;
                    string width = string.Empty;
                    if (node.Attributes.Contains("WIDTH"))
                        width = node.Attributes["WIDTH"].Value;
                    string styleId = string.Empty;
                    if (node.Attributes.Contains("STYLE"))
                        styleId = node.Attributes["STYLE"].Value;

                    // brB, brR and cl are always present on data cells, even when empty, because
                    // the HTML builders read them without checking.
                    IXmlNode cell1 = new XmlParserNode();
                    cell1.Name = "c";
                    cell1.IsSingleTag = true;
                    cell1.Attributes.Add(new XmlParserAttribute("c", cellCaption));
                    if (cellColSpan != string.Empty)
                        cell1.Attributes.Add(new XmlParserAttribute("cs", cellColSpan));
                    if (cellRowSpan != string.Empty)
                        cell1.Attributes.Add(new XmlParserAttribute("rs", cellRowSpan));
                    cell1.Attributes.Add(new XmlParserAttribute("brB", brdBottom));
                    cell1.Attributes.Add(new XmlParserAttribute("brR", brdRight));
                    cell1.Attributes.Add(new XmlParserAttribute("cl", cellClass));
                    if (styleId != string.Empty)
                        cell1.Attributes.Add(new XmlParserAttribute(XTabFactory.PARAM_TAB_STYLE, styleId));
                    if (width != string.Empty)
                        cell1.Attributes.Add(new XmlParserAttribute("w", width));
                    if (rowId != string.Empty)
                        cell1.Attributes.Add(new XmlParserAttribute("rowIdx", rowId));
                    if (colId != string.Empty)
                        cell1.Attributes.Add(new XmlParserAttribute("colIdx", colId));
                    this.BuildNode(cell1);
                }

                /// <summary>
                /// A ROWQUESTION or COLUMNQUESTION becomes a single qRow or qCol node, whose
                /// caption is the last text read before the first end tag. A self-closing element
                /// produces nothing.
                /// </summary>
                private void CreateCaptionOfQuestion(string NodeCaption)
                {
                    if (this.m_MyParser.Current.IsSingleTag)
                        return;
                    IXmlNode newNode = new XmlParserNode();
                    newNode.Name = NodeCaption;
                    newNode.Type = eXmlNodeType.Element;
                    newNode.IsSingleTag = true;
                    string caption = string.Empty;
                    eXmlNodeType type = this.m_MyParser.Current.Type;
                    while (type != eXmlNodeType.EndElement)
                    {
                        this.m_MyParser.MoveNext();
                        if (this.m_MyParser.Current.Type == eXmlNodeType.Text)
                            caption = this.m_MyParser.Current.Value;
                        type = this.m_MyParser.Current.Type;
                    }
                    newNode.Attributes.Add(new XmlParserAttribute("c", caption));
                    this.BuildNode(newNode);
                }

                /// <summary>
                /// Wraps the chart axes in opening and closing def nodes. COL becomes c and ROW
                /// becomes r, each with id and caption; other elements are skipped.
                /// </summary>
                private void CreateChartDefinition()
                {
                    IXmlNode defNode =  new XmlParserNode();
                    defNode.Name = "def";
                    defNode.Type = eXmlNodeType.Element;
                    defNode.IsSingleTag = false;
                    this.BuildNode(defNode);
                    while (this.m_MyParser.MoveNext())
                    {
                        IXmlNode node = this.m_MyParser.Current;
                        if (node.Type == eXmlNodeType.EndElement && node.Name == "DEFINITION")
                            break;
                        if (node.Type == eXmlNodeType.EndElement)
                            continue;

                        string newName = string.Empty;
                        if (node.Name == "COL")
                            newName = "c";
                        if (node.Name == "ROW")
                            newName = "r";

                        if (newName == string.Empty)
                            continue;

                        IXmlNode closeAxe = new XmlParserNode();
                        closeAxe.Name = newName;
                        closeAxe.Type = eXmlNodeType.Element;
                        closeAxe.IsSingleTag = true;

                        string id = string.Empty;
                        if (node.Attributes.Contains("ID"))
                            id = node.Attributes["ID"].Value;
                        closeAxe.Attributes.Add(new MelveZo.XmlParserAttribute("id", id));

                        string caption = string.Empty;
                        if (node.Attributes.Contains("CAPTION"))
                            caption = node.Attributes["CAPTION"].Value;
                        closeAxe.Attributes.Add(new XmlParserAttribute("c", caption));
                        this.BuildNode(closeAxe);
                    }

                    IXmlNode closeDef = new XmlParserNode();
                    closeDef.Name = "def";
                    closeDef.IsSingleTag = false;
                    closeDef.Type = eXmlNodeType.EndElement;
                    this.BuildNode(closeDef);
                }

                /// <summary>
                /// Wraps chart values in data nodes. Each CELL becomes c with r (row), c (column),
                /// v (value) and calcId from CLASSIDX; missing attributes become empty strings.
                /// </summary>
                private void CreateChartData()
                {
                    IXmlNode defNode = new XmlParserNode();
                    defNode.Name = "data";
                    defNode.IsSingleTag = false;
                    defNode.Type = eXmlNodeType.Element;
                    this.BuildNode(defNode);

                    while (this.m_MyParser.MoveNext())
                    {
                        IXmlNode node = this.m_MyParser.Current;
                        if (node.Type == eXmlNodeType.EndElement && node.Name == "DATA")
                            break;
                        if (node.Type == eXmlNodeType.EndElement)
                            continue;
                        if (node.Name != "CELL")
                            continue;
                        IXmlNode newNode = new XmlParserNode();
                        newNode.Name = "c";
                        newNode.IsSingleTag = true;
                        newNode.Type = eXmlNodeType.Element;
                        string row = string.Empty;
                        if (node.Attributes.Contains("ROW"))
                            row = node.Attributes["ROW"].Value;
                        newNode.Attributes.Add(new XmlParserAttribute("r", row));

                        string col = string.Empty;
                        if (node.Attributes.Contains("COL"))
                            col = node.Attributes["COL"].Value;
                        newNode.Attributes.Add(new XmlParserAttribute("c", col));

                        string value = string.Empty;
                        if (node.Attributes.Contains("VALUE"))
                            value = node.Attributes["VALUE"].Value;
                        newNode.Attributes.Add(new XmlParserAttribute("v", value));

                        string calcId = string.Empty;
                        if (node.Attributes.Contains("CLASSIDX"))
                            calcId = node.Attributes["CLASSIDX"].Value;
                        newNode.Attributes.Add(new XmlParserAttribute("calcId", calcId));
                        this.BuildNode(newNode);
                    }

                    IXmlNode closeData = new XmlParserNode();
                    closeData.Name = "data";
                    closeData.IsSingleTag = false;
                    closeData.Type = eXmlNodeType.EndElement;
                    this.BuildNode(closeData);
                }

                /// <summary>
                /// Maps an engine class name, in long or short form and any case, to the name the
                /// stylesheet uses. Vista6 names are used when the tab style version is 300 or
                /// more, or when UseCSSLess is set for AJAX output; otherwise short mixed-case
                /// names are used. For example, BrdOutsideBottomHorzIn becomes border-last-row or
                /// bOutX. Unknown names pass through unchanged.
                /// </summary>
                private string GetReduceClassName(string ClassName)
                {
                    bool isVista6Style = this.m_MyXTabDef.TabStyle.Version >= 300;
                    if (!isVista6Style && _jsonSettings != null)
                    {
                        isVista6Style = _jsonSettings.UseCSSLess;
                    }
                    if (isVista6Style)
                    {
                        string className = ClassName.ToLower();
                        switch (className)
                        {
                            case "brdtable":
                            case "btbl":
                                return "border-table";

                            case "brdnonehorz":
                            case "bnonex":
                                return "no-horiz-border";

                            case "brdnonevert":
                            case "bnoney":
                                return "no-vert-border";

                            case "brdcalculationhorz":
                            case "bcalcx":
                                return "border-calc-row";

                            case "brdcalculationvert":
                            case "bcalcy":
                                return "border-calc-col";

                            case "brdresponsehorz":
                            case "brspx":
                                return "border-resp-row";

                            case "brdresponsevert":
                            case "brspy":
                                return "border-resp-col";

                            case "brdedgevert":
                            case "brspz":
                                return "border-resp-edge";

                            case "brdquestionhorz":
                            case "bqnx":
                            case "bqnz":
                                return "border-quest-row";

                            case "brdquestionvert":
                            case "bqny":
                                return "border-quest-col";

                            case "brdcaptionhorz":
                            case "bcapx":
                                return "border-caption-row";

                            case "brdcaptionvert":
                            case "bcapy":
                                return "border-caption-col";

                            case "brdinsidehorz":
                            case "brdinsidehorzin":
                            case "brdinsidehorzout":
                            case "binx":
                                return "border-inside-row";

                            case "brdinsidevert":
                            case "brdinsidevertin":
                            case "brdinsidevertout":
                            case "biny":
                                return "border-inside-col";

                            case "brdoutsidevert":
                            case "brdoutsiderightvertin":
                            case "brdoutsiderightvertout":
                            case "bouty":
                                return "border-last-col";

                            case "brdoutsidehorz":
                            case "brdoutsidebottomhorzin":
                            case "brdoutsidebottomhorzout":
                            case "boutx":
                                return "border-last-row";

                            case "title":
                                return "first-cell";

                            case "calculationcaptioninrow":
                            case "calcx":
                                return "calc-row";

                            case "calculationcaptionincol":
                            case "calcy":
                                return "calc-col";

                            case "questioncaptioninrow":
                            case "qnx":
                                return "quest-row";

                            case "questioncaptionincol":
                            case "qny":
                                return "quest-col";

                            case "questioncaptioninedge":
                            case "qnz":
                                return "quest-edge";

                            case "responsecaptioninrow":
                            case "rspx":
                                return "resp-row";

                            case "responsecaptionincol":
                            case "rspy":
                                return "resp-col";

                            case "responsecaptioninedge":
                            case "rspz":
                                return "resp-edge";

                            case "totalcaptioninrow":
                            case "totx":
                                return "total-row";

                            case "totalcaptionincol":
                            case "toty":
                                return "total-col";

                            case "totalcaptioninedge":
                            case "totz":
                                return "total-edge";

                            case "totalcaptioninquestion":
                            case "totq":
                                return "total-quest";

                            case "result":
                            case "nbr":
                                return "number";

                            case "responseorderincol":
                            case "rspordery":
                                return "resp-order-col";

                            default:
                                return ClassName;
                        }
                    }
                    else
                    {
                        switch (ClassName.ToLower())
                        {
                            case "brdtable":
                            case "btbl":
                                return "bTbl";

                            case "brdnonehorz":
                            case "bnonex":
                                return "bNoneX";

                            case "brdnonevert":
                            case "bnoney":
                                return "bNoneY";

                            case "brdcalculationhorz":
                            case "bcalcx":
                                return "bCalcX";

                            case "brdcalculationvert":
                            case "bcalcy":
                                return "bCalcY";

                            case "brdresponsehorz":
                            case "brspx":
                                return "bRspX";

                            case "brdresponsevert":
                            case "brspy":
                                return "bRspY";

                            case "brdedgevert":
                            case "brspz":
                                return "bRspZ";

                            case "brdquestionvert":
                            case "bqny":
                                return "bQnY";

                            case "brdquestionhorz":
                            case "bqnz":
                                return "bQnX";

                            case "brdcaptionvert":
                            case "bcapy":
                                return "bCapY";

                            case "brdcaptionhorz":
                            case "bcapx":
                                return "bCapX";

                            case "brdinsidevert":
                            case "brdinsidevertin":
                            case "brdinsidevertout":
                            case "biny":
                                return "bInY";

                            case "brdinsidehorz":
                            case "brdinsidehorzin":
                            case "brdinsidehorzout":
                            case "binx":
                                return "bInX";

                            case "brdoutsidevert":
                            case "brdoutsiderightvertin":
                            case "brdoutsiderightvertout":
                            case "bouty":
                                return "bOutY";

                            case "brdoutsidehorz":
                            case "brdoutsidebottomhorzin":
                            case "brdoutsidebottomhorzout":
                            case "boutx":
                                return "bOutX";

                            case "title":
                                return "title";

                            case "calculationcaptioninrow":
                            case "calcx":
                                return "calcX";

                            case "calculationcaptionincol":
                            case "calcy":
                                return "calcY";

                            case "questioncaptioninrow":
                            case "qnx":
                                return "QnX";

                            case "questioncaptionincol":
                            case "qny":
                                return "QnY";

                            case "questioncaptioninedge":
                            case "qnz":
                                return "QnZ";

                            case "responsecaptioninrow":
                            case "rspx":
                                return "rspX";

                            case "responsecaptionincol":
                            case "rspy":
                                return "rspY";

                            case "responsecaptioninedge":
                            case "rspz":
                                return "rspZ";

                            case "totalcaptioninrow":
                            case "totx":
                                return "totX";

                            case "totalcaptionincol":
                            case "toty":
                                return "totY";

                            case "totalcaptioninedge":
                            case "totz":
                                return "totZ";

                            case "totalcaptioninquestion":
                            case "totq":
                                return "totQ";

                            case "result":
                            case "nbr":
                                return "nbr";

                            case "responseorderincol":
                            case "rspordery":
                                return "rspOrderY";

                            default :
                                return ClassName;
                        }
                    }
                }
                #endregion

                #region Properties

                public IXTabResultContext Context
                {
                    get
                    {
                        return this.m_MyContext;
                    }
                    set
                    {
                        this.m_MyContext = value;
                    }
                }
                #endregion

                #region Implement XTabResultPage.IXTabResultOutputBuilder

                /// <summary>
                /// Stores the resolved title in the shared context before handing the node to each
                /// builder.
                /// </summary>
                public void SetTitle(IXmlNode TitleNode)
                {
                    this.m_MyContext.Title = TitleNode.Attributes["c"].Value;
                    this.m_MyBuilderEnum.Reset();
                    while (this.m_MyBuilderEnum.MoveNext())
                    {
                        this.m_MyBuilderEnum.Current.SetTitle(TitleNode);
                    }
                }

				/// <summary>
				/// The header texts go into the context, where later keyword interpretation and the
				/// builders can read them, and the node goes to every builder.
				/// </summary>
				public void SetHeader(IXmlNode HeaderNode)
				{
					m_MyContext.Headers.Headers.Left = HeaderNode.Attributes["l"].Value;
					m_MyContext.Headers.Headers.Center = HeaderNode.Attributes["c"].Value;
					m_MyContext.Headers.Headers.Right = HeaderNode.Attributes["r"].Value;
					m_MyBuilderEnum.Reset();
					while (m_MyBuilderEnum.MoveNext())
					{
						m_MyBuilderEnum.Current.SetHeader(HeaderNode);
					}
				}

				public void SetFooter(IXmlNode FooterNode)
				{
					m_MyContext.Headers.Footers.Left = FooterNode.Attributes["l"].Value;
					m_MyContext.Headers.Footers.Center = FooterNode.Attributes["c"].Value;
					m_MyContext.Headers.Footers.Right = FooterNode.Attributes["r"].Value;
					m_MyBuilderEnum.Reset();
					while (m_MyBuilderEnum.MoveNext())
					{
						m_MyBuilderEnum.Current.SetFooter(FooterNode);
					}
				}

                /// <summary>
                /// Every builder builds its header sections from the title, header and footer it
                /// has just been given.
                /// </summary>
                public void BuildHeaderSections()
                {
                    this.m_MyBuilderEnum.Reset();
                    while (this.m_MyBuilderEnum.MoveNext())
                    {
                        this.m_MyBuilderEnum.Current.BuildHeaderSections();
                    }
                }

                public void BuildNode(IXmlNode Node)
                {
                    this.m_MyBuilderEnum.Reset();
                    while (this.m_MyBuilderEnum.MoveNext())
                    {
                        this.m_MyBuilderEnum.Current.BuildNode(Node);
                    }
                }

                /// <summary>
                /// Reading returns the first builder's flag, or false when there are no builders.
                /// Setting it reaches every builder, which makes later titles be written at once.
                /// </summary>
                public bool IsSubPage
                {
                    get
                    {
                        return m_arrBuilder.Count > 0 && m_arrBuilder[0].IsSubPage;
                    }
                    set
                    {
                        this.m_MyBuilderEnum.Reset();
                        while (this.m_MyBuilderEnum.MoveNext())
                        {
                            this.m_MyBuilderEnum.Current.IsSubPage = value;
                        }
                    }
                }

                public void EndOfPage()
                {
                    this.m_MyBuilderEnum.Reset();
                    while (this.m_MyBuilderEnum.MoveNext())
                    {
                        this.m_MyBuilderEnum.Current.EndOfPage();
                    }
                }
				
                public void Close()
                {
                    this.m_MyBuilderEnum.Reset();
                    while (this.m_MyBuilderEnum.MoveNext())
                    {
                        this.m_MyBuilderEnum.Current.Close();
                    }
                }

				/// <summary>
				/// The first builder holding an export table wins; only the data table builders set
				/// one.
				/// </summary>
				public IExportDataTable ExportDataTable
				{
					get
					{
						foreach (XTabResultPage.IXTabResultOutputBuilder builder in m_arrBuilder)
						{
							if (builder.ExportDataTable != null)
								return builder.ExportDataTable;
						}
						return null;
					}
				}
                #endregion

                #region Implement XTabResultPage.IXTabResultTranslator

                /// <summary>
                /// Gives the builder the shared context and drops the enumerator, so Execute builds
                /// a fresh one that includes this builder.
                /// </summary>
                public void AddBuilder(XTabResultPage.IXTabResultOutputBuilder Builder)
                {
                    Builder.Context = this.m_MyContext;
                    this.m_arrBuilder.Add(Builder);
                    m_MyBuilderEnum = null;
                }

                /// <summary>
                /// Drives the builders over every input file. The first file gets header sections,
                /// body and end of page. Each further file is a sub-page with its title, body and
                /// end of page. Close is called once at the end. Returns false only when there is
                /// no input file.
                /// </summary>
                public bool Execute()
                {
                    if (this.m_arrInputFile.Count == 0)
                    {
                        this.m_MyLastException = new Exception("No input file(s) setted");
                        return false;
                    }
                    this.m_MyParser = XmlParserFactory.CreateFromFile(this.m_arrInputFile[0].ToString());
                    // The builders' enumerator is created only here, after all AddBuilder calls.
                    this.m_MyBuilderEnum = this.m_arrBuilder.GetEnumerator();

                    this.CreateHeaderSections();
                    this.CreateBodySection();
                    this.EndOfPage();

                    // IsSubPage is switched on before the second file, so the builders write each
                    // sub-page title as soon as it is read.
                    if (this.m_arrInputFile.Count > 1)
                    {
                        this.IsSubPage = true;
                        for (int i = 1; i < m_arrInputFile.Count; i++)
                        {
                            this.m_MyParser = XmlParserFactory.CreateFromFile(this.m_arrInputFile[i].ToString());
                            this.CreateSubPageTitle();
                            this.CreateBodySection();
                            this.EndOfPage();
                        }
                    }

                    this.Close();
                    return true;
                }

                /// <summary>
                /// Only the first builder's string is returned, so string outputs add a single
                /// builder.
                /// </summary>
                public string GetOutputAsString()
                {
                    if (this.m_arrBuilder.Count == 0)
                        return string.Empty;
                    return m_arrBuilder[0].GetOutputAsString();
                }

                public string GetAJAXOutput()
                {
                    return GetOutputAsString();
                }

                #endregion

                public JSONXTabSettings JSONSettings
                {
                    get
                    {
                        return _jsonSettings;
                    }
                    set
                    {
                        _jsonSettings = value;
                    }
                }

                public Exception LastException
                {
                    get
                    {
                        return this.m_MyLastException;
                    }
                }

                private class BuilderCollection :
                    BasicListBase<XTabResultPage.IXTabResultOutputBuilder>
                {
					public BuilderCollection() { }
                }
            }

            #endregion

            #region XTabResultOuputBuilder

            /// <summary>
            /// Base class of all XTabResultOutputBuilder
            /// </summary>
            private abstract class XTabResultOuputBuilder :
                XTabResultPage.IXTabResultOutputBuilder
            {
                #region Constants

                /// <summary>Css class use for border of table</summary>
                public const string CLASS_BORDER_OF_TABLE = "BTBL";
                /// <summary>Css class use for border of outside of bottom cell</summary>
                public const string CLASS_BORDER_OUT_BOTTOM = "BOUTX";
                /// <summary>Css class use for border of outside of right cell</summary>
                public const string CLASS_BORDER_OUT_RIGHT = "BOUTY";
                /// <summary>
                /// The same names are appended as literal text to cell style names by
                /// XTabResultDataTableBuilder for the table's left and top borders.
                /// </summary>
                public const string CLASS_BORDER_LEFT = "BLEFT";
                public const string CLASS_BORDER_TOP = "BTOP";
                #endregion

                /// <summary>
                /// Text pieces are buffered and written to the stream in batches of 1000 calls to
                /// WriteInFile.
                /// </summary>
                private const int MAX_CACHE_ENTRIES = 1000;

                #region Fields

                private System.Text.StringBuilder m_MyStreamCache = new System.Text.StringBuilder();
                private System.IO.StreamWriter m_MyStreamWriter;
                /// <summary>Context for building output</summary>
                private IXTabResultContext m_MyContext = XTabFactory.GetResultContext();
                private MelveZo.IXmlNode m_TitleNode;
                private bool m_isSubPage = false;
                private MelveZo.IXmlNode m_HeaderNode;
                private MelveZo.IXmlNode m_FooterNode;
                private ICSSParser m_StyleSheet;
                /// <summary>
                /// True until a row containing a data cell has ended; EndOfPage resets it for the
                /// next table.
                /// </summary>
                protected bool m_IsFirstRow = true;

                private IInterpreter m_MyInterpreter = KeywordsInterpreterFactory.GetXTabResultInterpreter();
                /// <summary>Border of table</summary>
                private ICSSBorder m_BorderOfTable;
                /// <summary>Output file where builder will write</summary>
                private string m_strOutputPath = string.Empty;
                /// <summary>
                /// Set by each subclass constructor and read directly by most methods.
                /// </summary>
                private IXTabDefinition m_XTabDef = null;
                /// <summary>
                /// These two flags are on between the opening and closing def or data nodes;
                /// BuildNode uses them to route nodes to the chart code.
                /// </summary>
                private bool m_IsWritingChartDef = false;
                private bool m_IsWritingChartData = false;
                /// <summary>
                /// Created when a def block opens and closed at the end of the data block, after
                /// which the chart is built from it.
                /// </summary>
                private IChartDataBuilder m_MyChartDataBuilder;

                /// <summary>
                /// Only the data table builders assign it; the translator exposes the first
                /// non-null one.
                /// </summary>
                protected IExportDataTable _exportDataTable = null;

                /// <summary>
                /// Number of pieces buffered since the last flush.
                /// </summary>
                private int m_nStreamCacheCount;
                #endregion

                /// <summary>Construct all sections of header (header, footer, title)</summary>
                public abstract void BuildHeaderSections();

                /// <summary>Construct a node</summary>
                public abstract void BuildNode(IXmlNode Node);

                /// <summary>Call when close</summary>
                public abstract void Close();

                #region Properties

                public IXTabResultContext Context
                {
                    get
                    {
                        return this.m_MyContext;
                    }
                    set
                    {
                        this.m_MyContext = value;
                    }
                }

                public bool IsSubPage
                {
                    get
                    {
                        return this.m_isSubPage;
                    }
                    set
                    {
                        this.m_isSubPage = value;
                    }
                }

                /// <summary>
                /// Sub-page titles are written as they arrive, because BuildHeaderSections runs
                /// only once, for the first file.
                /// </summary>
                public void SetTitle(IXmlNode TitleNode)
                {
                    this.m_TitleNode = TitleNode;
                    if (this.m_isSubPage)
                        this.WriteSubPageTitle();
                }

				public void SetHeader(IXmlNode HeaderNode)
				{
					m_HeaderNode = HeaderNode;
				}

				public void SetFooter(IXmlNode FooterNode)
				{
					m_FooterNode = FooterNode;
				}

				/// <summary>
				/// Resets IsFirstRow so the next table gets its top border again.
				/// </summary>
				public virtual void EndOfPage()
				{
					this.IsFirstRow = true;
				}

                /// <summary>
                /// Builders that write files return an empty string; builders that collect strings
                /// override this.
                /// </summary>
                public virtual string GetOutputAsString()
                {
                    return string.Empty;
                }

				public IExportDataTable ExportDataTable
				{
					get
					{
						return _exportDataTable;
					}
				}
                #endregion

                #region Methods

                /// <summary>
                /// Empty text is returned without calling the interpreter.
                /// </summary>
                protected string Interpret(string Text)
                {
                    if (Text == string.Empty)
                        return Text;
                    m_MyContext.Input = Text;
                    IContext context = m_MyInterpreter.Interpret(m_MyContext);
                    return context.Output.ToString();
                }

                /// <summary>Open a stream to an output</summary>
                protected void OpenStream(Encoding encoding)
                {
                    // Overwrites any existing file at OutputFilePath, which must be set first.
                    m_MyStreamWriter = new System.IO.StreamWriter(OutputFilePath, false, encoding);
                }

				/// <summary>
				/// Appends to the buffer, first flushing it when 1000 pieces are waiting. With 2500
				/// calls the buffer is flushed on the 1001st and 2001st calls, and the last 500
				/// pieces are written by CloseStream.
				/// </summary>
				protected virtual void WriteInFile(string Text)
				{
					if (m_nStreamCacheCount >= MAX_CACHE_ENTRIES)
					{
						m_MyStreamWriter.Write(m_MyStreamCache.ToString());
						m_MyStreamCache = new System.Text.StringBuilder();
						m_nStreamCacheCount = 0;
					}
					m_MyStreamCache.Append(Text);
					m_nStreamCacheCount++;
				}

				/// <summary>Close the stream</summary>
				protected void CloseStream()
				{
					// Writes whatever is still buffered before closing; OpenStream must have been
					// called.
					m_MyStreamWriter.Write(m_MyStreamCache.ToString());
					m_MyStreamWriter.Close();
				}

                protected IXmlNode TitleNode
                {
                    get
                    {
                        return this.m_TitleNode;
                    }
                }

                protected IXmlNode HeaderNode
                {
                    get
                    {
                        return m_HeaderNode;
                    }
                }

                protected IXmlNode FooterNode
                {
                    get
                    {
                        return m_FooterNode;
                    }
                }

                protected ICSSParser StyleSheet
                {
                    get
                    {
                        return this.m_StyleSheet;
                    }
                    set
                    {
                        // Setting the stylesheet also takes the BTBL selector's borders as
                        // BorderOfTable when the sheet contains it; otherwise BorderOfTable is
                        // unchanged.
                        this.m_StyleSheet = value;
                        if (this.m_StyleSheet.Contains(CLASS_BORDER_OF_TABLE))
                            this.m_BorderOfTable = m_StyleSheet[CLASS_BORDER_OF_TABLE].Borders;
                    }
                }

                protected IXTabDefinition XTabDef
                {
                    get
                    {
                        return this.m_XTabDef;
                    }
                    set
                    {
                        this.m_XTabDef = value;
                    }
                }

                protected ICSSBorder BorderOfTable
                {
                    get
                    {
                        return this.m_BorderOfTable;
                    }
                    set
                    {
                        this.m_BorderOfTable = value;
                    }
                }

                protected string OutputFilePath
                {
                    get
                    {
                        return this.m_strOutputPath;
                    }
                    set
                    {
                        this.m_strOutputPath = value;
                    }
                }

                protected bool IsFirstRow
                {
                    get
                    {
                        return this.m_IsFirstRow;
                    }
                    set
                    {
                        this.m_IsFirstRow = value;
                    }
                }

                /// <summary>
                /// Check if the node is last column
                /// </summary>
                protected bool IsLastColumn(IXmlNode Node)
                {
                    // A cell is in the last column when its right-border class, upper-cased,
                    // equals BOUTY.
                    if (!Node.Attributes.Contains("brR"))
                        return false;
                    string brdRight = Node.Attributes["brR"].Value.ToUpper();
                    return (brdRight == CLASS_BORDER_OUT_RIGHT);
                }

                /// <summary>
                /// Check if the node is last row
                /// </summary>
                protected bool IsLastRow(IXmlNode Node)
                {
                    // A cell is in the last row when its bottom-border class, upper-cased, equals
                    // BOUTX.
                    if (!Node.Attributes.Contains("brB"))
                        return false;
                    string brdBottom = Node.Attributes["brB"].Value.ToUpper();
                    return (brdBottom == CLASS_BORDER_OUT_BOTTOM);
                }

                protected bool IsWritingChartDefinition
                {
                    get
                    {
                        return this.m_IsWritingChartDef;
                    }
                    set
                    {
                        this.m_IsWritingChartDef = value;
                    }
                }

                protected bool IsWritingChartData
                {
                    get
                    {
                        return this.m_IsWritingChartData;
                    }
                    set
                    {
                        this.m_IsWritingChartData = value;
                    }
                }

                /// <summary>
                /// True anywhere between the opening def node and the closing data node.
                /// </summary>
                protected bool IsWritingChart
                {
                    get
                    {
                        return this.m_IsWritingChartData || this.m_IsWritingChartDef;
                    }
                }

                /// <summary>
                /// Only the DUNDAS engine gets a builder; every other engine gives null. The chart
                /// starts at 650 by 450 pixels. With more than 10 categories (row captions times
                /// column captions) on a non-custom template, bar charts gain 16px of height and
                /// column charts 10px of width per category. For 4 row and 3 column captions, a bar
                /// chart becomes 450 + 12*16 = 642 pixels high.
                /// </summary>
                protected virtual IChartBuilder GetChartBuilder()
                {
					IChartBuilder result = null;
                    IChartTemplate template = m_XTabDef.ChartTemplate;
                    switch (template.ChartEngine)
                    {
                        case eChartEngine.NEVRON:
                            return null;
                        case eChartEngine.DUNDAS:
							result = new ChartToDundas();
                            break;
                        default:
                            return null;
                    }
                    // The data comes from the chart data builder filled by SetChartDefinition,
                    // SetChartNode and SetChartData.
                    result.Data = ChartDataFactory.FromDataBuilder((ChartDataBase)m_MyChartDataBuilder);
                    result.Template = template;
                    result.TemporaryDirectoryPath = this.GetTempDirectory();
                    result.ChartHeight = 450;
                    result.ChartWidth = 650;
					int nbChartCategories = result.Data.CaptionsInRow.Count * result.Data.CaptionsInCol.Count;
					if (nbChartCategories > 10 && result.Template.TemplateType != eTemplateType.Custom)
					{
						if (result.Template.Definition.ChartType == eChartType.Bar)
						{
							result.ChartHeight += nbChartCategories * 16;
						}
						else if (result.Template.Definition.ChartType == eChartType.Column)
						{
							result.ChartWidth += nbChartCategories * 10;
						}
					}
                    return result;
                }

                /// <summary>
                /// Directory of the output file with a trailing backslash; chart images and CSS are
                /// written beside the output.
                /// </summary>
                protected string GetTempDirectory()
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(this.OutputFilePath);
                    return fileInfo.Directory.FullName + @"\";
                }

                /// <summary>
                /// An opening def node starts a new chart data builder, and the closing one ends
                /// the definition state. Both, like every node in the block, are appended to the
                /// builder with JSON captions reduced to their Caption.
                /// </summary>
                protected virtual void SetChartDefinition(IXmlNode Node)
                {
                    if (Node.Type == eXmlNodeType.Element)
                    {
                        m_MyChartDataBuilder = ChartDataFactory.GetChartDataBuilder(m_MyContext);
                        m_MyChartDataBuilder.Open();
                        this.IsWritingChartDefinition = true;
                    }
					else if (Node.Type == eXmlNodeType.EndElement)
						this.IsWritingChartDefinition = false;
                    if (Node.Attributes.Contains("c"))
                        Node.Attributes["c"].Value = ParseJSONValue(Node.Attributes["c"].Value);
                    m_MyChartDataBuilder.Append(Node);
                }

                /// <summary>
                /// The closing data node ends the block, closes the data builder and inserts the
                /// chart built from it, so the chart appears where its data block ends.
                /// </summary>
                protected virtual void SetChartData(IXmlNode Node)
                {
                    if (Node.Attributes.Contains("c"))
                        Node.Attributes["c"].Value = ParseJSONValue(Node.Attributes["c"].Value);
                    m_MyChartDataBuilder.Append(Node);
                    if(Node.Type == eXmlNodeType.Element)
                    {
                        this.IsWritingChartData = true;
                        return;
                    }

                    if (Node.Type == eXmlNodeType.EndElement)
                    {
                        this.IsWritingChartData = false;
                        m_MyChartDataBuilder.Close();
                        this.InsertChart(this.GetChartBuilder());
                    }
                }

                /// <summary>
                /// Nodes inside def or data blocks go to the chart data builder with their caption
                /// reduced.
                /// </summary>
                protected virtual void SetChartNode(IXmlNode Node)
                {
                    if (Node.Attributes.Contains("c"))
                        Node.Attributes["c"].Value = ParseJSONValue(Node.Attributes["c"].Value);
                    m_MyChartDataBuilder.Append(Node);
                }

                /// <summary>
                /// Insert a chart
                /// </summary>
                protected virtual void InsertChart(IChartBuilder ChartBuilder)
                { 
                    
                }

                /// <summary>Writes the page title</summary>
                protected virtual void WriteSubPageTitle()
                {

                }


                #region JSON captions

                /// <summary>
                /// Decodes a JSON object caption only for AJAX-specific definitions; any other
                /// value or definition gives null.
                /// </summary>
                protected System.Collections.Hashtable ParseJSON(string Value)
                {
                    string val = Value;
                    if (this.XTabDef.IsAjaxSpecific && val != string.Empty)
                    {
                            object o = JSON.JsonDecode(val);
                            if (o != null && o.GetType().Name == "Hashtable")
                            {
                                return (Hashtable)o;
                            }

                    }
                    return null;
                }
                /// <summary>
                /// Returns the Caption of a JSON object caption for AJAX-specific definitions.
                /// Otherwise, or when decoding fails, the value is returned unchanged.
                /// </summary>
                protected string ParseJSONValue(string Value)
                {
                    string val = Value;
                    if (this.XTabDef.IsAjaxSpecific && val != string.Empty)
                    {
                        try
                        {
                            object o = JSON.JsonDecode(val);
                            if (o != null && o.GetType().Name == "Hashtable")
                            {
                                Hashtable jsonTable = (Hashtable)o;
                                if (jsonTable.ContainsKey("Caption"))
                                {
                                    val = jsonTable["Caption"].ToString();
                                }
                            }
                        }
                        catch
                        { }

                    }
                    return val;
                }


                #endregion

                #endregion
            }
            #endregion

            #region XTabResultXmlBuilder

            /// <summary>
            /// Xml builder
            /// transform cross-tab result to an xml file
            /// </summary>
            private class XTabResultXmlBuilder :
                XTabResultPage.XTabResultOuputBuilder
            {
                #region Constructors

                /// <summary>
                /// The file is created in the constructor, so it exists as soon as the builder is
                /// made, even if Execute never runs.
                /// </summary>
                public XTabResultXmlBuilder(string FileName, IXTabDefinition Definition)
                {
					this.XTabDef = Definition;
                    this.OutputFilePath = FileName;
                    this.OpenStream(Encoding.UTF8);
                }
                #endregion

                #region Override XTabResultOuputBuilder
                /// <summary>
                /// Writes the opening RESULT element, the title when titles are visible, and then
                /// the h and f nodes.
                /// </summary>
                public override void BuildHeaderSections()
                {
                    this.WriteInFile("<RESULT v=\"1.0.1\">");
                    this.WriteSubPageTitle();
                    this.WriteInFile(HeaderNode.ToXml());
                    this.WriteInFile(FooterNode.ToXml());
                }

                /// <summary>
                /// Every body node is written as is, so the output keeps the translator's short
                /// node names.
                /// </summary>
                public override void BuildNode(IXmlNode Node)
                {
                    this.WriteInFile(Node.ToXml());
                }

                protected override void WriteSubPageTitle()
                {
                    if (!this.XTabDef.Settings.MergeOptions.Sizes.Title.Visible)
                        return;
                    this.WriteInFile(TitleNode.ToXml());
                }

                public override void EndOfPage()
                {
                    base.EndOfPage();
                }

                /// <summary>
                /// Closes the RESULT element and flushes the stream.
                /// </summary>
                public override void Close()
                {
                    this.WriteInFile("</RESULT>");
                    this.CloseStream();
                }
                #endregion
            }
            #endregion

            #region XTabResultHtmlBuilder

            /// <summary>
            /// Html builder
            /// Transform cross-tab result to a HTML file
            /// </summary>
            private class XTabResultHtmlBuilder :
                XTabResultPage.XTabResultOuputBuilder
            {
                #region Constants
                /// <summary>
                /// One CSS file per output key, so pages sharing an output directory share one
                /// stylesheet.
                /// </summary>
                private const string CSS_FILENAME = "style{0}.css";
                #endregion

                #region Fields

                /// <summary>
                /// Sum of the column widths in the current table, used to size the table when the
                /// column-width row ends.
                /// </summary>
                protected int m_nTableWidth;
                /// <summary>
                /// Rows still covered by a first-column rowspan; while it is above 0, a new row
                /// does not start at the first column.
                /// </summary>
                private int m_nRowSpanCount;
                /// <summary>
                /// True until the first data cell of a row is written; drives the left table border
                /// and rowspan tracking.
                /// </summary>
                private bool m_isFirstColumn = false;
                /// <summary>
                /// Set once a data cell is written, so the column-width row alone does not end
                /// IsFirstRow.
                /// </summary>
                protected bool m_isCellWritten = false;
                /// <summary>
                /// True inside the column-width row (r with id 1), whose cells only build the width
                /// template.
                /// </summary>
                private bool m_isColGroup = false;

                protected string m_strRelativeUrlPath = string.Empty;
                protected string m_strOutputKey = string.Empty;
                protected string m_strCSSDef = string.Empty;
                protected string m_strCSSName = string.Empty;
                /// <summary>
                /// Opening table markup with a #WIDTH# placeholder, followed by the spacer row
                /// cells; written when the column-width row ends.
                /// </summary>
                protected string m_strFirstRow = string.Empty;
                #endregion

                #region Constructors

                /// <summary>
                /// Used by the AJAX subclass, which sets its own fields.
                /// </summary>
                protected XTabResultHtmlBuilder()
                { }

                /// <summary>
                /// Opens the HTML file at once and takes the CSS text and the parsed stylesheet
                /// from the tab style.
                /// </summary>
                public XTabResultHtmlBuilder(string FileName, string OutputKey, IXTabDefinition Definition, string RelativeUrlPath)
                {
                    this.OutputFilePath = FileName;
                    this.OpenStream(Encoding.UTF8);
                    this.m_strOutputKey = OutputKey;
                    this.XTabDef = Definition;
					this.m_strCSSDef = this.XTabDef.TabStyle.Definition;
					this.StyleSheet = this.XTabDef.TabStyle.Styles;
                    this.m_strRelativeUrlPath = RelativeUrlPath;
                }
                #endregion

                #region Override XTabResultOuputBuilder

                /// <summary>
                /// Writes the page head: CSS link, cell padding, drill-down scripts and themes for
                /// hierarchy surveys, and a loadPage script that gives the parent frame this page's
                /// zero-based index and output key. The header, blank rows and title follow in a
                /// header table. The data table itself is opened when the column-width row closes.
                /// </summary>
                public override void BuildHeaderSections()
                {
                    // Generates the *.css file
                    this.GeneratesCSS();
                    bool hasDrillDown = false;
                    System.Text.StringBuilder themesAdd = new System.Text.StringBuilder();
                    if (Context.Survey.IsHierarchyFile())
                    {
                        IDrillDownThemeColllection themes = DrillDownFactory.GetThemeCollection();
                        IEnumerator<IDrillDownTheme> enums = themes.GetEnumerator();
                        while (enums.MoveNext())
                        {
                            // Single quotes are escaped because the values go inside single-quoted
                            // JavaScript strings.
                            themesAdd.AppendFormat("drillDownHandler.add('{0}','{1}','{2}','{3}');", 
                                enums.Current.Key.Replace("'", "\\'"),
                                enums.Current.Name.Replace("'", "\\'"),
                                enums.Current.Description.Replace("'", "\\'"),
                                enums.Current.IconUrl.Replace("'", "\\'"));
                            hasDrillDown = true;
                        }
                    }
                    this.WriteInFile(@"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//FR"">");
                    this.WriteInFile(@"<HTML>");
                    this.WriteInFile(@"<HEAD>");
                    this.WriteInFile("<" + "LINK REL=\"stylesheet\" HREF=\"" + this.m_strCSSName + "\"" + "/" + ">");
                    this.WriteInFile("<style>");
                    this.WriteInFile("TD { padding:2px; padding-top:1px; padding-bottom:1px; }");
                    this.WriteInFile("</style>");
                    if (hasDrillDown)
                    {
                        string[] scripts = new string[]{
							"DrillDown.js",
							"UseFull.js",
							"AskAjax.js",
							"StringBuilder.js",
							"CoverFlowSelection.js"
						};
                        // Script and CSS paths go through CorrectUrlPath so they resolve from the
                        // output directory.
                        foreach(string s in scripts)
                        {
							WriteInFile(MelveZo.WebAppHelper.GetInstance().ScriptTag(CorrectUrlPath("../../../Scripts/" + s)));
                        }
                        string[] cssFiles = new string[]{
							"CoverFlowSelection.css"
						};
                        foreach (string s in cssFiles)
                        {
                            WriteInFile(MelveZo.WebAppHelper.GetInstance().LinkTag(CorrectUrlPath("../../../Styles/Css/" + s)));
                        }
                    }
                        
                    this.WriteInFile("<script type=\"text/javascript\" language=\"javascript\">");
                    this.WriteInFile("function loadPage(){");
                    // Errors from the parent call are swallowed inside the script, so a page
                    // opened outside its frame still loads.
                    this.WriteInFile("try { window.parent.setCurrentPage(" + (this.Context.CurrentPage - 1) + ",\"" + this.m_strOutputKey + "\",window);}catch(ex){/*Nothing*/}");
                    if (hasDrillDown)
                        this.WriteInFile("drillDownHandler.writeThemes();");
                    this.WriteInFile("}");
                    if(hasDrillDown)
                        this.WriteInFile(themesAdd.ToString());
                    this.WriteInFile("</script>");

                    this.WriteInFile("</HEAD>");
                    WriteInFile("<BODY onload =\"loadPage();\">");
                    WriteInFile(@"<TABLE border=""0"" cellspacing=""0"" cellpadding=""0"" width=""100%"" id=""tblHeader"">");
                    //Write the Header
                    WriteHeaderFooter(true);
                    //Write the Title
                    WriteTitle();
                    if (themesAdd.Length > 0)
                    {
                        WriteInFile("<TR><TD colspan=\"3\" id=\"drillThemeContainer\">&nbsp;</TD></TR>");
                    }
                    WriteInFile(@"</TABLE>");
                    WriteInFile(@"<DIV style=""height:15px""></DIV>");
                    //Change the first row for the columns group
                    this.m_strFirstRow = @"<TABLE border=""0"" cellspacing=""0"" cellpadding=""0"" style=""width:#WIDTH#;table-layout:fixed"">";
                    // Table borders restart for the data table.
                    this.IsFirstRow = true;
                }

                /// <summary>
                /// qRow and qCol only store the question captions in the context. Other nodes go to
                /// the table or chart code, depending on whether a chart block is open.
                /// </summary>
                public override void BuildNode(IXmlNode Node)
                {
                    if (Node.Name == "qRow")
                    {
                        this.Context.CaptionOfQuestion.Row = Node.Attributes["c"].Value;
                        return;
                    }
                    if (Node.Name == "qCol")
                    {
                        this.Context.CaptionOfQuestion.Column = Node.Attributes["c"].Value;
                        return;
                    }
                    if (!this.IsWritingChart)
                    {
                        BuildTableNode(Node);
                        return;
                    }
                    BuildChartNode(Node);
                }

                /// <summary>
                /// Outside a chart, def and data nodes open the chart blocks.
                /// </summary>
                private void BuildTableNode(IXmlNode Node)
                {
                    if (Node.Name == "r")
                    {
                        WriteRow(Node);
                        return;
                    }
                    if (Node.Name == "c")
                    {
                        WriteCell(Node);
                        return;
                    }
                    if (Node.Name == "def")
                    {
                        this.SetChartDefinition(Node);
                        return;
                    }
                    if (Node.Name == "data")
                    {
                        this.SetChartData(Node);
                        return;
                    }
                }

                private void BuildChartNode(IXmlNode Node)
                {
                    if (Node.Name == "def")
                    {
                        this.SetChartDefinition(Node);
                        return;
                    }
                    if (Node.Name == "data")
                    {
                        this.SetChartData(Node);
                        return;
                    }
                    this.SetChartNode(Node);
                }

                /// <summary>
                /// Writes a sub-page title as a padded div when titles are visible and the title is
                /// not empty.
                /// </summary>
                protected override void WriteSubPageTitle()
                {
                    if (!this.XTabDef.Settings.MergeOptions.Sizes.Title.Visible)
                        return;
                    string title = TitleNode.Attributes["c"].Value;
                    if (title == string.Empty)
                        return;
                    title = CorrectUrlPath(title);
                    this.WriteInFile(@"<DIV style=""padding-bottom:10px;"">" + title + "</DIV>");
                }

                /// <summary>
                /// Closes the current table, adds spacing and resets width tracking for the next
                /// table.
                /// </summary>
                public override void EndOfPage()
                {
                    base.EndOfPage();
                    this.m_isCellWritten = false;
                    this.m_nTableWidth = 0;
                    this.WriteInFile("</TABLE>");
                    WriteInFile(@"<DIV style=""height:15px""></DIV>");
                }

                /// <summary>
                /// Writes the footer table, then closes the document and the stream.
                /// </summary>
                public override void Close()
                {
                    this.WriteInFile(@"<TABLE border=""0"" cellspacing=""0"" cellpadding=""0"" id=""tblFooter"" width=""100%"">");
                    this.WriteHeaderFooter(false);
                    this.WriteInFile("</TABLE>");
                    this.WriteInFile("</BODY>");
                    this.WriteInFile("</HTML>");
                    this.CloseStream();
                }

                #endregion

                #region Methods

                /// <summary>Generates the CSS file</summary>
                protected void GeneratesCSS()
                {
                    // The CSS file is written only once per output key; later pages reuse it.
                    this.m_strCSSName = string.Format(CSS_FILENAME, m_strOutputKey);
                    string path = this.GetTempDirectory() + this.m_strCSSName;
                    
                    if (System.IO.File.Exists(path))
                        return;

                    System.IO.StreamWriter writer = new System.IO.StreamWriter(path, false);
                    writer.Write(this.m_strCSSDef);
                    writer.Close();
                }

                /// <summary>Writes a header or a footer</summary>
                protected void WriteHeaderFooter(bool IsHeader)
                {
                    // Empty left and center texts become &nbsp; so the cells keep their size; the
                    // right text is written as is.
                    IXmlNode currHeader = IsHeader ? this.HeaderNode : this.FooterNode;
                    string left = currHeader.Attributes["l"].Value;
                    if (left == string.Empty)
                        left = "&nbsp;";
                    string center = currHeader.Attributes["c"].Value;
                    if (center == string.Empty)
                        center = "&nbsp;";
                    string right = currHeader.Attributes["r"].Value;
                    this.WriteInFile("<TR>");
                    this.WriteInFile("<TD>" + CorrectUrlPath(left) + "</TD>");
                    this.WriteInFile("<TD align=\"center\">" + CorrectUrlPath(center) + "</TD>");
                    this.WriteInFile("<TD align=\"right\">" + CorrectUrlPath(right) + "</TD>");
                    this.WriteInFile("</TR>");
                }

                /// <summary>Replaces the relative url path in a text</summary>
                protected string CorrectUrlPath(string Text)
                {
                    // Replaces every ../../../ with the relative path. With the default
                    // ../../../../../, the text ../../../Images/a.png becomes
                    // ../../../../../Images/a.png.
                    string output = Text;
                    output = output.Replace("../../../", this.m_strRelativeUrlPath);
                    return output;
                }

                /// <summary>Writes the title</summary>
                protected void WriteTitle()
                {
                    // Two blank rows come before the title, even when the title is hidden.
                    WriteInFile("<TR><TD colspan=\"3\">&nbsp;</TD></TR>");
                    WriteInFile("<TR><TD colspan=\"3\">&nbsp;</TD></TR>");
                    if (!this.XTabDef.Settings.MergeOptions.Sizes.Title.Visible)
                        return;
                    string title = TitleNode.Attributes["c"].Value;
                    if (title == string.Empty)
                        title = "&nbsp;";
                    title = CorrectUrlPath(title);
                    this.WriteInFile("<TR>");
                    int align = 0;
                    if (TitleNode.Attributes.Contains("al"))
                        align = Converter.ToInt(TitleNode.Attributes["al"].Value);

                    // Alignment 0 spans all three columns, 1 leaves the first column empty, and
                    // any other value puts the title in the right column.
                    if (align == 0)
                        this.WriteInFile("<TD colspan=\"3\">" + title + "</TD>");
                    else if (align == 1)
                    {
                        WriteInFile("<TD>&nbsp;</TD>");
                        WriteInFile("<TD colspan=\"2\">" + title + "</TD>");
                    }
                    else
                    {
                        WriteInFile("<TD colspan=\"2\">&nbsp;</TD>");
                        WriteInFile("<TD>" + title + "</TD>");
                    }
                    this.WriteInFile("</TR>");
                }

                /// <summary>Writes a row</summary>
                private void WriteRow(IXmlNode Node)
                {
                    // On an opening r node, the column-width row (id 1) starts the width template
                    // instead of writing a row. Any other row writes a TR, and the rowspan counter
                    // decides whether it starts at the first column. With a first-column rowspan
                    // of 3, the next two rows bring the counter to 2 and 1 and do not start there;
                    // the third reaches 0 and does.
                    if (Node.Type == eXmlNodeType.Element)
                    {
                        if (Node.Attributes.Contains("id") &&
                            Converter.ToInt(Node.Attributes["id"].Value) == 1)
                        {
                            this.m_strFirstRow += "<TR style=\"height:2px\">";
                            this.m_isColGroup = true;
                            return;
                        }

                        this.WriteInFile("<TR>");
                        if (this.m_nRowSpanCount > 0)
                        {
                            this.m_nRowSpanCount--;
                        }
                        if (this.m_nRowSpanCount == 0)
                        {
                            this.m_isFirstColumn = true;
                            return;
                        }
                    }
                    else
                    {
                        // Closing the column-width row writes the table opening with the summed
                        // width, or 100% when no width was added, followed by the spacer row.
                        if (m_isColGroup)
                        {
                            string width = this.m_nTableWidth == 0 ? "100%" : this.m_nTableWidth.ToString() + "px";
                            this.WriteInFile(this.m_strFirstRow.Replace("#WIDTH#", width));
                        }

                        this.WriteInFile("</TR>");
                        // IsFirstRow ends only after a row that held a data cell.
                        if (this.m_isCellWritten)
                        {
                            this.IsFirstRow = false;
                        }
                        this.m_isColGroup = false;
                    }
                }

                /// <summary>Writes a cell</summary>
                private void WriteCell(IXmlNode Node)
                {
                    // In the column-width row, each cell adds its w value, or the minimum default
                    // cell width, to the table width, and adds a 1pt-high spacer cell of that
                    // width to the template.
                    if (m_isColGroup)
                    {
                        int Width = this.XTabDef.Settings.MergeOptions.Sizes.DefaultCells.WidthMin;
                        if (Node.Attributes.Contains("w"))
                            Width = Converter.ToInt(Node.Attributes["w"].Value);
                        this.m_nTableWidth += Width;
                        string widthProp = " style=\"width:" + Width.ToString() + "px;font-size:1pt;\"";
                        string colCell = @"<TD" + widthProp + @">&nbsp;</TD>";
                        this.m_strFirstRow += colCell;
                        return;
                    }
                    //data cells
                    if (!Node.Attributes.Contains("c"))
                        return;

                    // Data cells need a c attribute; width-only cells outside the column-width row
                    // are ignored.
                    this.m_isCellWritten = true;

                    string caption = string.Empty;
                    caption = ParseJSONValue(Node.Attributes["c"].Value);
                    if (caption == string.Empty)
                        caption = "&nbsp;";
                    // The class list is cl, brB and brR; the class attribute is left out when all
                    // three are empty.
                    string cls = string.Empty;
                    cls = Node.Attributes["cl"].Value;
                    cls = cls + " " + Node.Attributes["brB"].Value;
                    cls = cls + " " + Node.Attributes["brR"].Value;
                    if (cls.Trim() != string.Empty)
                        cls = @" class=""" + cls + @"""";
                    string attColSpan = string.Empty;
                    if (Node.Attributes.Contains("cs"))
                    {
                        attColSpan = @" colspan=""" + Node.Attributes["cs"].Value + @"""";
                    }
                    string attRowSpan = string.Empty;
                    if (Node.Attributes.Contains("rs"))
                    {
                        attRowSpan = @" rowspan=""" + Node.Attributes["rs"].Value + @"""";
                        // A rowspan in the first column starts the counter used by WriteRow.
                        if (this.m_isFirstColumn)
                        {
                            this.m_nRowSpanCount = Converter.ToInt(Node.Attributes["rs"].Value);
                        }
                    }
                    string attTabStyle = string.Empty;
                    if (Node.Attributes.Contains(XTabFactory.PARAM_TAB_STYLE))
                        attTabStyle = Node.Attributes[XTabFactory.PARAM_TAB_STYLE].Value + ";";
                    //border of table
                    if (this.BorderOfTable != null)
                    {
                        // When the stylesheet defines BTBL, its border is added inline on the
                        // outer edges: left for the first column, top for the first row, and
                        // bottom and right for cells carrying the last-row and last-column
                        // classes.
                        if (this.m_isFirstColumn)
                            attTabStyle = attTabStyle + "BORDER-LEFT:" + this.BorderOfTable.GetDefinition() + ";";
                        if (this.IsFirstRow)
                            attTabStyle = attTabStyle + "BORDER-TOP:" + this.BorderOfTable.GetDefinition() + ";";
                        if (this.IsLastRow(Node))
                            attTabStyle = attTabStyle + "BORDER-BOTTOM:" + this.BorderOfTable.GetDefinition() + ";";
                        if (this.IsLastColumn(Node))
                            attTabStyle = attTabStyle + "BORDER-RIGHT:" + this.BorderOfTable.GetDefinition() + ";";
                    }
                    if (attTabStyle != string.Empty)
                    {
                        attTabStyle = @" style=""" + attTabStyle + @"""";
                    }
                    // Builds <TD colspan rowspan class style>caption</TD>; captions with a JSON
                    // Caption are reduced for AJAX-specific definitions.
                    string cell = @"<TD" + attColSpan + attRowSpan + cls + attTabStyle + ">" + caption + "</TD>";
                    this.WriteInFile(cell);
                    this.m_isFirstColumn = false;
                }
                #endregion

                #region Override XTabResultHtmlBuilder

                /// <summary>
                /// Writes the chart HTML, or the error text so the page shows why no chart appears.
                /// </summary>
                protected override void InsertChart(IChartBuilder ChartBuilder)
                {
                    if (ChartBuilder == null)
                    {
                        this.WriteInFile("No chart builder");
                        return;
                    }
                    if (ChartBuilder.CreateGraph())
                    {
                        this.WriteInFile(ChartBuilder.ToHTML(string.Empty));
                    }
                    else if (ChartBuilder.LastException != null)
                        this.WriteInFile(ChartBuilder.LastException.Message);
                    else
                        this.WriteInFile("Unknown error");
                }
                #endregion
            }
            #endregion

            #region XTabResultDataTableBuilder

            /// <summary>
            /// Binary file builder
            /// Transform cross-tab result to a binary file
            /// </summary>
            private class XTabResultDataTableBuilder :
                XTabResultPage.XTabResultOuputBuilder
            {
                #region Constants

                /// <summary>
                /// A chart covers 7 columns and 20 rows of the sheet.
                /// </summary>
                private const int CHART_COLSPAN = 7;
                private const int CHART_ROWSPAN = 20;
                #endregion

                #region Fields

                /// <summary>
                /// Row receiving data cells; null outside a data row, including after a width-only
                /// cell.
                /// </summary>
                private IExportDataRow m_lastRow;
                /// <summary>
                /// Row holding the chart's column captions; chart data rows are placed relative to
                /// its index.
                /// </summary>
                private IExportDataRow m_MyChartHeaderRow;
                private IExportChart m_MyChart;
                /// <summary>Black border context</summary>
                private ICSSBorder m_MyBlackBorder;
                /// <summary>
                /// Maps inline style text to a named selector, so equal styles share one selector.
                /// </summary>
                private Hashtable m_MyStyleCache = new Hashtable();
                #endregion

                #region Constructors

                /// <summary>
                /// Saves the table to FileName on Close.
                /// </summary>
                public XTabResultDataTableBuilder(string FileName, string Name, IXTabDefinition Definition)
                {
					_exportDataTable = new ExportDataTable(Name);
                    this.OutputFilePath = FileName;
                    this.XTabDef = Definition;
					this.StyleSheet = XTabDef.TabStyle.Styles;
                }

                /// <summary>
                /// Keeps the table in memory only.
                /// </summary>
                public XTabResultDataTableBuilder(string Name, IXTabDefinition Definition)
                {
					_exportDataTable = new ExportDataTable(Name);
                    this.OutputFilePath = string.Empty;
                    this.XTabDef = Definition;
					this.StyleSheet = XTabDef.TabStyle.Styles;
                }
                #endregion

                #region Override XTabResultOuputBuilder

                /// <summary>
                /// Header row, two empty rows and the title row; borders restart for the first
                /// table.
                /// </summary>
                public override void BuildHeaderSections()
                {
                    this.WriteHeaderFooter(true);
                    this.AddEmptyRows(2);
                    this.WriteTitle();
                    this.IsFirstRow = true;
                }

                public override void BuildNode(IXmlNode Node)
                {
                    if (!this.IsWritingChart)
                    {
                        BuildTableNode(Node);
                        return;
                    }
                    BuildChartNode(Node);
                }

                private void BuildTableNode(IXmlNode Node)
                {
                    if (Node.Name == "r")
                    {
                        WriteRow(Node);
                        return;
                    }
                    if (Node.Name == "c")
                    {
                        WriteCell(Node);
                        return;
                    }
                    // A def or data node arriving outside a chart is an opening one, so the sheet
                    // layout is set up before the shared chart handling runs.
                    if (Node.Name == "def")
                    {
                        OpenChartDefinition(Node);
                        this.SetChartDefinition(Node);
                        return;
                    }
                    if (Node.Name == "data")
                    {
                        OpenChartData(Node);
                        this.SetChartData(Node);
                        return;
                    }
                }

                /// <summary>
                /// Inside a chart, a def or data node is the closing one, so the sheet block is
                /// closed first. Other nodes are written as axis captions or as values, depending
                /// on the open block.
                /// </summary>
                private void BuildChartNode(IXmlNode Node)
                {
                    if (Node.Name == "def")
                    {
                        CloseChartDefinition();
                        this.SetChartDefinition(Node);
                        return;
                    }
                    if (Node.Name == "data")
                    {
                        CloseChartData();
                        this.SetChartData(Node);
                        return;
                    }
                    if (this.IsWritingChartDefinition)
                    {
                        WriteChartDefinitionNode(Node);
                        this.SetChartNode(Node);
                        return;
                    }
                    if (this.IsWritingChartData)
                    {
                        WriteChartDataNode(Node);
                        this.SetChartNode(Node);
                        return;
                    }
                }

                /// <summary>
                /// Sub-page title followed by one empty row.
                /// </summary>
                protected override void WriteSubPageTitle()
                {
                    this.WriteTitle();
                    this.AddEmptyRows(1);
                }

                /// <summary>
                /// One empty row between tables.
                /// </summary>
                public override void EndOfPage()
                {
                    base.EndOfPage();
                    this.AddEmptyRows(1);
                }

                /// <summary>
                /// Footer row, then the table is saved to disk when an output path was given.
                /// </summary>
                public override void Close()
                {
                    this.WriteHeaderFooter(false);
                    if (this.OutputFilePath != string.Empty)
                    {
						AlleVan.ExportDataTable.SaveToDisk(_exportDataTable, this.OutputFilePath);
                    }
                }
                #endregion

                #region Methods

                /// <summary>
                /// Writes a 7-cell row from the attributes l, dmy, dmy, c, dmy, dmy and r. A
                /// missing attribute gives an empty cell, so the center text lands in column 3 and
                /// the right text in column 6.
                /// </summary>
                private void WriteHeaderFooter(bool IsHeader)
                {
                    MelveZo.IXmlNode currHeader = IsHeader ? HeaderNode : FooterNode;
                    IExportDataRow row = this._exportDataTable.NewRow();
                    string[] attributes = new string[]{ "l", "dmy", "dmy", "c", "dmy", "dmy", "r" };
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        string val = string.Empty;
                        if (currHeader.Attributes.Contains(attributes[i]))
                        {
                            val = currHeader.Attributes[attributes[i]].Value;
                        }
                        IExportDataCell cell = new ExportDataCell();
                        cell.Value = val;
                        row.Add(cell);
                    }
                }

                /// <summary>
                /// Skipped when titles are hidden. Alignment a marks the first a*2 columns of the
                /// title row as used before the title cell is added, so alignment 1 marks columns 0
                /// and 1.
                /// </summary>
                private void WriteTitle()
                {
                    if (!this.XTabDef.Settings.MergeOptions.Sizes.Title.Visible)
                        return;
                    IExportDataRow titleRow = this._exportDataTable.NewRow();

                    int align = 0;
                    if (TitleNode.Attributes.Contains("al"))
                        align = Converter.ToInt(TitleNode.Attributes["al"].Value);

                    int index = 0;
                    for(int i = align * 2; index < i; index++)
                    {
                        this._exportDataTable.SetAsUsed(titleRow.Index, index);
                    }
                    string title = string.Empty;
                    if (TitleNode.Attributes.Contains("c"))
                        title = TitleNode.Attributes["c"].Value;
                    IExportDataCell cell = new ExportDataCell();
                    cell.Value = title;
                    titleRow.Add(cell);
                }

                /// <summary>Writes a row</summary>
                private void WriteRow(IXmlNode Node)
                {
                    // Each opening r node starts a new sheet row; the first-row flag ends once a
                    // previous row exists.
                    if (Node.Type == eXmlNodeType.Element)
                    {
                        if(this.m_lastRow != null)
                        {
                            this.IsFirstRow = false;
                        }
                        this.m_lastRow = this._exportDataTable.NewRow();
                    }
                }

                /// <summary>Writes a cell</summary>
                private void WriteCell(IXmlNode Node)
                {
                    if (this.m_lastRow == null)
                        return;

                    // A cell without c is a width-only cell. The row is abandoned and the
                    // first-row flag is restored, so the column-width row stays empty and the next
                    // data row gets the top border.
                    if (!Node.Attributes.Contains("c"))
                    {
                        this.m_lastRow = null;
                        this.IsFirstRow = true;
                        return;
                    }

                    this.m_lastRow.Add(this.ToDataCell(Node));
                    // A cell landing in column 0 gets the table border on its left, and cells of
                    // the first row get it on top.
                    if (this.m_lastRow[this.m_lastRow.Count - 1].ColumnIndex == 0 && this.BorderOfTable != null)
                    {
                        this.m_lastRow[this.m_lastRow.Count - 1].CSSStyles.Name += " BLEFT";
                        this.m_lastRow[this.m_lastRow.Count - 1].CSSStyles.Borders.Left = this.BorderOfTable;
                    }
                    if (this.IsFirstRow && this.BorderOfTable != null)
                    {
                        this.m_lastRow[this.m_lastRow.Count - 1].CSSStyles.Name += " BTOP";
                        this.m_lastRow[this.m_lastRow.Count - 1].CSSStyles.Borders.Top = this.BorderOfTable;
                    }
                }

                /// <summary>
                /// Starts a chart block. It adds a spacer row and anchors the chart at the row
                /// count just after it, over 7 by 20 cells. 21 empty rows leave room for the chart,
                /// then a header row starts with an empty bordered corner cell.
                /// </summary>
                private void OpenChartDefinition(IXmlNode Node)
                {
                    this.IsWritingChartDefinition = true;
					_exportDataTable.NewRow();
                    this.m_MyChart = new ExportChart();
                    this.m_MyChart.IsImageFile = false;
                    this.m_MyChart.Template = this.XTabDef.ChartTemplate;
                    m_MyChart.RowIndex = _exportDataTable.Count;
                    m_MyChart.ColumnIndex = 0;
                    m_MyChart.Colspan = CHART_COLSPAN;
                    m_MyChart.Rowspan = CHART_ROWSPAN;
                    this.AddEmptyRows(21);
					m_MyChartHeaderRow = _exportDataTable.NewRow();
                    IExportDataCell cell = new ExportDataCell(string.Empty);
                    cell.CSSStyles.Name = "TopLeft";
                    cell.CSSStyles.Borders.Left = (ICSSBorder)this.GetDefaultBorder();
                    cell.CSSStyles.Borders.Top = (ICSSBorder)this.GetDefaultBorder();
                    cell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
                    cell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();
                    m_MyChartHeaderRow.Add(cell);
                }

                /// <summary>
                /// A c node adds a column caption to the header row; an r node starts a new row
                /// whose first cell is the row caption.
                /// </summary>
                private void WriteChartDefinitionNode(IXmlNode Node)
                {
                    if (Node.Name == "c")
                    {
                        IExportDataCell newCell = new ExportDataCell();
                        newCell.Value = Node.Attributes["c"].Value;
                        newCell.CSSStyles.Name = "Top";
                        newCell.CSSStyles.Borders.Top = (ICSSBorder)this.GetDefaultBorder();
                        newCell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
                        newCell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();
                        this.m_MyChartHeaderRow.Add(newCell);
                    }
                    if (Node.Name == "r")
                    {
                        IExportDataRow newRow = this._exportDataTable.NewRow();
                        IExportDataCell newCell = new ExportDataCell();
                        newCell.Value = Node.Attributes["c"].Value;
                        newCell.CSSStyles.Name = "Left";
                        newCell.CSSStyles.Borders.Left = (ICSSBorder)this.GetDefaultBorder();
                        newCell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
                        newCell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();
                        newRow.Add(newCell);
                    }
                }

                /// <summary>
                /// The chart's data range runs from the header row to the last row written, and
                /// from column 0 to the last header cell.
                /// </summary>
                private void CloseChartDefinition()
                {
                    this.m_MyChart.BeginDataRow = this.m_MyChartHeaderRow.Index;
                    this.m_MyChart.BeginDataColumn = 0;
                    this.m_MyChart.EndDataColumn = this.m_MyChartHeaderRow.Count - 1;
                    this.m_MyChart.EndDataRow = this._exportDataTable.Count - 1;
                    this._exportDataTable.Charts.Add(this.m_MyChart);
                    this.IsWritingChartDefinition = false;
                }

                private void OpenChartData(IXmlNode Node)
                {
                    this.IsWritingChartData = true;
                }

                /// <summary>
                /// Values go into the row at the header row's index plus r; with the header at
                /// index 30, r=2 goes to row 32.
                /// </summary>
                private void WriteChartDataNode(IXmlNode Node)
                {
                    IExportDataCell newCell = new ExportDataCell();
                    newCell.Value = Node.Attributes["v"].Value;
                    newCell.CSSStyles.Name = "Default";
                    newCell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
                    newCell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();

                    int row = Converter.ToInt(Node.Attributes["r"].Value);
                    this._exportDataTable[row + m_MyChartHeaderRow.Index].Add(newCell);
                }

                private void CloseChartData()
                {
                    this.IsWritingChartData = false;
                }
                #endregion

                #region Override XTabResultHtmlBuilder

                /// <summary>
                /// Renders the chart as PNG for the sheet and then restores the template's own
                /// format, whether or not rendering succeeded.
                /// </summary>
                protected override void InsertChart(IChartBuilder ChartBuilder)
                {
                    if (ChartBuilder == null)
                        return;
                    eImageFormat format = ChartBuilder.Template.ImageFormat;
                    ChartBuilder.Template.ImageFormat = eImageFormat.Png;
                    if (ChartBuilder.CreateGraph())
                    {
                        string filePath = ChartBuilder.TemporaryDirectoryPath + ChartBuilder.FileName;
                        this.m_MyChart.ImageFilePath = filePath;
                    }
                    ChartBuilder.Template.ImageFormat = format;
                }
                #endregion

                #region CSS Style

                /// <summary>Get the basic (1px width and black) border</summary>
                private ICSSBorder GetDefaultBorder()
                {
                    // One 1px solid black border object is created and then shared by every cell
                    // that uses it.
                    if (this.m_MyBlackBorder != null)
                        return this.m_MyBlackBorder;

                    this.m_MyBlackBorder = new CSSBorder();
                    m_MyBlackBorder.Size = 1;
                    m_MyBlackBorder.HexaColor = "#000000";
                    m_MyBlackBorder.Type = "solid";
                    return m_MyBlackBorder;
                }
                #endregion

                #region Datatable

                /// <summary>Add empty rows in bindary file</summary>
                private void AddEmptyRows(int NumberOfRow)
                {
                    for (int i = 0; i < NumberOfRow; i++)
                    {
						this._exportDataTable.NewRow();
                    }
                }

                /// <summary>Transform the xml node presents a cell to a cell object</summary>
                private IExportDataCell ToDataCell(IXmlNode Node)
                {
                    // Merges the cell's style in this order: class selector, bottom-border and
                    // right-border selectors (upper-cased names), the table border on the last row
                    // and column, then the inline style.
                    IExportDataCell cell = new ExportDataCell();
                    cell.Value = string.Empty;
                    //Cell's value
                    if (Node.Attributes.Contains("c"))
                        cell.Value = Node.Attributes["c"].Value;
                    if (Node.Attributes.Contains("cs"))
                        cell.Colspan = Converter.ToInt(Node.Attributes["cs"].Value);
                    if (Node.Attributes.Contains("rs"))
                        cell.Rowspan = Converter.ToInt(Node.Attributes["rs"].Value);

                    //Merges all style of the cell
                    // - first, the style of page style(y-axes-cell, default-cell...)
                    CSSSelectorsAgregator style = new CSSSelectorsAgregator();
                    if (Node.Attributes.Contains("cl"))
                    {
                        string clName = Node.Attributes["cl"].Value;
                        if (this.StyleSheet.Contains(clName))
                            style.Merge(this.StyleSheet[clName]);
                    }
                    // - second, the style of the border bottom and border right
                    if (Node.Attributes.Contains("brB"))
                    {
                        string brBottom = Node.Attributes["brB"].Value.ToUpper();
                        if (StyleSheet.Contains(brBottom))
                            style.Merge(StyleSheet[brBottom]);
                    }
                    if (Node.Attributes.Contains("brR"))
                    {
                        string brRight = Node.Attributes["brR"].Value.ToUpper();
                        if (StyleSheet.Contains(brRight))
                            style.Merge(StyleSheet[brRight]);
                    }
                    // The last row and the last column get the border of table
                    if (this.IsLastRow(Node) && this.BorderOfTable != null)
                    {
                        style.Borders.Bottom = this.BorderOfTable;
                    }
                    if (this.IsLastColumn(Node) && this.BorderOfTable != null)
                    {
                        style.Borders.Right = this.BorderOfTable;
                    }
                    // - third, it's the style of the cell itself
                    if (Node.Attributes.Contains(XTabFactory.PARAM_TAB_STYLE))
                    {
                        string cssStyle = Node.Attributes[XTabFactory.PARAM_TAB_STYLE].Value;
                        string name;
                        if (!this.m_MyStyleCache.ContainsKey(cssStyle))
                        {
                            // Each distinct inline style gets the next name: style0, style1 and so
                            // on.
                            name = "style" + (this.m_MyStyleCache.Count);
                            this.m_MyStyleCache.Add(cssStyle, new CSSSelector(name, cssStyle));
                        }
                        ICSSSelector styleSelector = (ICSSSelector)this.m_MyStyleCache[cssStyle];
                        style.Merge(styleSelector);
                    }
                    cell.CSSStyles = style;
                    return cell;
                }
                #endregion
            }
            #endregion

			#region XTabResultHtmlAJAXBuilder

			/// <summary>
			/// Html builder
			/// Transform cross-tab result to a HTML file
			/// </summary>
			private class XTabResultHtmlAJAXBuilder :
				XTabResultPage.XTabResultHtmlBuilder
			{
				/// <summary>
				/// Chart size requested by the caller; 0 keeps the size chosen by the base
				/// GetChartBuilder.
				/// </summary>
				private int _nChartWidth;
				private int _nChartHeight;
				#region Fields

				/// <summary>
				/// All HTML is collected here and returned by GetOutputAsString.
				/// </summary>
				private StringBuilder _output = new StringBuilder();

				#endregion

				#region Constructors

				/// <summary>
				/// Calls the protected base constructor and then sets the same fields as the file
				/// HTML builder, except the relative url path; with that left empty, CorrectUrlPath
				/// removes ../../../ prefixes.
				/// </summary>
				public XTabResultHtmlAJAXBuilder(string FileName, string OutputKey, IXTabDefinition Definition, JSONXTabSettings JSONSettings)
                    : base()
				{
					this.OutputFilePath = FileName;
					this.OpenStream(Encoding.UTF8);
					this.m_strOutputKey = OutputKey;
					this.XTabDef = Definition;
					this.m_strCSSDef = this.XTabDef.TabStyle.Definition;
					this.StyleSheet = this.XTabDef.TabStyle.Styles;
					_nChartWidth = JSONSettings.Width;
					_nChartHeight = JSONSettings.Height;
				}
				#endregion

				#region Override XTabResultHtmlBuilder

				protected override IChartBuilder GetChartBuilder()
				{
					IChartBuilder result = base.GetChartBuilder();
					if (result == null)
						return null;
					if (_nChartWidth != 0)
						result.ChartWidth = _nChartWidth;
					if (_nChartHeight != 0)
						result.ChartHeight = _nChartHeight;
					return result;
				}
				#endregion

				#region Override XTabResultOuputBuilder

				/// <summary>
				/// No HTML head or script is written. The header table with title appears only when
				/// some header text exists; otherwise a title div is written when the title is not
				/// empty. The data table opens later with the askiatable class and no width.
				/// </summary>
				public override void BuildHeaderSections()
				{
					// Generates the *.css file
					this.GeneratesCSS();

					if (HeaderNode.Attributes["l"].Value != string.Empty ||
							HeaderNode.Attributes["c"].Value != string.Empty ||
							HeaderNode.Attributes["r"].Value != string.Empty)
					{
						// Display only if a header is enabled
						WriteInFile(@"<TABLE border=""0"" cellspacing=""0"" cellpadding=""0"" width=""100%"" id=""tblHeader"">");
						//Write the Header
						WriteHeaderFooter(true);
						//Write the Title
						WriteTitle();
						WriteInFile(@"</TABLE>");
						WriteInFile(@"<DIV style=""height:15px""></DIV>");
					}
					else if (TitleNode.Attributes["c"].Value != string.Empty)
					{
						WriteInFile(@"<DIV class=""title"">" + TitleNode.Attributes["c"].Value + @"</DIV>");
					}
					this.m_strFirstRow =
						@"<TABLE border=""0"" cellspacing=""0"" cellpadding=""0"" style=""table-layout:fixed"" class=""askiatable"">";
					this.IsFirstRow = true;
				}

				/// <summary>
				/// Closes the table without the spacer div that the file builder adds.
				/// </summary>
				public override void EndOfPage()
				{
					this.IsFirstRow = true;
					this.m_isCellWritten = false;
					this.m_nTableWidth = 0;
					this.WriteInFile("</TABLE>");
				}

				/// <summary>
				/// Writes the footer table only when a footer text exists, then closes the stream
				/// opened in the constructor.
				/// </summary>
				public override void Close()
				{
					if (FooterNode.Attributes["l"].Value != string.Empty ||
					FooterNode.Attributes["c"].Value != string.Empty ||
					FooterNode.Attributes["r"].Value != string.Empty)
					{
						WriteInFile(@"<DIV style=""height:15px""></DIV>");
						WriteInFile(@"<TABLE border=""0"" cellspacing=""0"" cellpadding=""0"" id=""tblFooter"" width=""100%"">");
						this.WriteHeaderFooter(false);
						this.WriteInFile("</TABLE>");
					}
					this.CloseStream();
				}

				/// <summary>
				/// Text goes to the string buffer instead of the file stream.
				/// </summary>
				protected override void WriteInFile(string Text)
				{
					this._output.Append(Text);
				}

				public override string GetOutputAsString()
				{
					return this._output.ToString();
				}
				#endregion

				#region Override XTabResultHtmlBuilder

				/// <summary>
				/// Chart images are referenced by URL: the configured application root plus the
				/// temp directory as a URL path.
				/// </summary>
				protected override void InsertChart(IChartBuilder ChartBuilder)
				{
					if (ChartBuilder == null)
					{
						this.WriteInFile("No chart builder");
						return;
					}
					if (ChartBuilder.CreateGraph())
					{
						MelveZo.AppSettings settings = MelveZo.AppSettings.GetInstance();
						string path = settings[MelveZo.AppSettings.eKey.URLSyvonixVistaRoot];
						path = path + MelveZo.AppContext.GetPathAsUrl(ChartBuilder.TemporaryDirectoryPath);
						this.WriteInFile(ChartBuilder.ToHTML(path));
					}
					else if (ChartBuilder.LastException != null)
						this.WriteInFile(ChartBuilder.LastException.Message);
					else
						this.WriteInFile("Unknown error");
				}
				#endregion
			}
			#endregion

			#region XTabResultHtmlVista6Builder

			/// <summary>
			/// Writes a cross-tab as one HTML table with colgroup, thead, tbody and tfoot, using th
			/// for header-like cells and class names for row parity and for column and row indexes;
			/// the result is collected into a string.
			/// </summary>
			private class XTabResultHtmlVista6Builder :
				XTabResultPage.XTabResultOuputBuilder
			{
				private int _nChartWidth;
				private int _nChartHeight;
				#region Fields

				private int m_nRowSpanCount;
				private bool m_isFirstColumn = false;
				protected bool m_isCellWritten = false;
				private bool m_isColGroup = false;
				/// <summary>
				/// True from the end of the column-width row until the first-column cell of the
				/// first response row.
				/// </summary>
				private bool m_isTHead = false;
				/// <summary>
				/// True once a first-column total-row cell has moved the rows into tfoot.
				/// </summary>
				private bool m_isTFoot = false;
				/// <summary>
				/// Opening a row is deferred to the first data cell, so a section switch can be
				/// written before the &lt;tr&gt;.
				/// </summary>
				private bool m_shouldOpenTR = false;
				/// <summary>
				/// Toggled by each resp-row cell to alternate resp-odd and resp-even.
				/// </summary>
				private bool m_isOddResponse = false;

				/// <summary>
				/// Stays empty in this class, so CorrectUrlPath removes ../../../ prefixes.
				/// </summary>
				protected string m_strRelativeUrlPath = string.Empty;
				private StringBuilder _output = new StringBuilder();
				protected string m_strOutputKey = string.Empty;
				/// <summary>
				/// Column indexes, as strings, that belong to total columns; cells in them are
				/// written as th.
				/// </summary>
				private Hashtable m_TotalColumnColIdx = new Hashtable();

				#endregion

				#region Constructors

				/// <summary>
				/// Takes the chart size from the settings. No stylesheet is loaded, so
				/// BorderOfTable stays null and no inline table borders are written.
				/// </summary>
				public XTabResultHtmlVista6Builder(string FileName, string OutputKey, IXTabDefinition Definition, JSONXTabSettings JSONSettings)
				{
					this.OutputFilePath = FileName;
					this.OpenStream(Encoding.UTF8);
					this.m_strOutputKey = OutputKey;
					this.XTabDef = Definition;
					_nChartWidth = JSONSettings.Width;
					_nChartHeight = JSONSettings.Height;
				}
				#endregion

				#region Override XTabResultOuputBuilder

				/// <summary>
				/// Generates the style files, opens the table with the askiatable class plus the
				/// style's clean name, and writes a caption when the title is not empty. It also
				/// runs for each sub-page title, giving each sub-page its own table.
				/// </summary>
				public override void BuildHeaderSections()
				{
					// Generates the *.css file
					this.GeneratesCSS();
					string className = this.XTabDef.TabStyle.GetCleanName();
					if (className != string.Empty)
						className = " " + className;
					this.WriteInFile(@"<table border=""0"" cellspacing=""0"" cellpadding=""0"" class=""askiatable" + className + @""">");

					if (TitleNode.Attributes["c"].Value != string.Empty)
					{
						string title = TitleNode.Attributes["c"].Value;
						title = this.CorrectUrlPath(title);
						this.WriteInFile(@"<caption><p>" + title + "</p></caption>");
					}
					this.IsFirstRow = true;
				}

				/// <summary>
				/// Closes tfoot if the rows moved there, otherwise tbody, and then the table.
				/// </summary>
				public override void EndOfPage()
				{
					this.IsFirstRow = true;
					this.m_isCellWritten = false;
					if (this.m_isTFoot)
					{
						this.WriteInFile("</tfoot>");
					}
					else
					{
						this.WriteInFile("</tbody>");
					}
					
					this.WriteInFile("</table>");
					this.m_isTFoot = false;
				}

				public override void Close()
				{
					this.CloseStream();
				}

				public override void BuildNode(IXmlNode Node)
				{
					if (Node.Name == "qRow")
					{
						this.Context.CaptionOfQuestion.Row = Node.Attributes["c"].Value;
						return;
					}
					if (Node.Name == "qCol")
					{
						this.Context.CaptionOfQuestion.Column = Node.Attributes["c"].Value;
						return;
					}
					if (!this.IsWritingChart)
					{
						BuildTableNode(Node);
						return;
					}
					BuildChartNode(Node);
				}

				private void BuildTableNode(IXmlNode Node)
				{
					if (Node.Name == "r")
					{
						WriteRow(Node);
						return;
					}
					if (Node.Name == "c")
					{
						WriteCell(Node);
						return;
					}
					if (Node.Name == "def")
					{
						this.SetChartDefinition(Node);
						return;
					}
					if (Node.Name == "data")
					{
						this.SetChartData(Node);
						return;
					}
				}

				private void BuildChartNode(IXmlNode Node)
				{
					if (Node.Name == "def")
					{
						this.SetChartDefinition(Node);
						return;
					}
					if (Node.Name == "data")
					{
						this.SetChartData(Node);
						return;
					}
					this.SetChartNode(Node);
				}

				/// <summary>
				/// A sub-page starts a new table with its own caption.
				/// </summary>
				protected override void WriteSubPageTitle()
				{
					this.BuildHeaderSections();
				}

				protected override void WriteInFile(string Text)
				{
					this._output.Append(Text);
				}

				public override string GetOutputAsString()
				{
					return _output.ToString();
				}
				#endregion

				#region Methods

				/// <summary>Generates the CSS file</summary>
				protected void GeneratesCSS()
				{
					// Style files are generated only when the tab style has a directory.
					if (this.XTabDef.TabStyle.DirectoryPath == string.Empty)
						return;
					this.XTabDef.TabStyle.Generate();
				}

				/// <summary>Replaces the relative url path in a text</summary>
				protected string CorrectUrlPath(string Text)
				{
					string output = Text;
					output = output.Replace("../../../", this.m_strRelativeUrlPath);
					return output;
				}

				/// <summary>Writes a row</summary>
				private void WriteRow(IXmlNode Node)
				{
					// The column-width row opens colgroup. Other rows only mark that a tr is due
					// and update the rowspan counter as the file HTML builder does.
					if (Node.Type == eXmlNodeType.Element)
					{
						if (Node.Attributes.Contains("id") &&
							Converter.ToInt(Node.Attributes["id"].Value) == 1)
						{
							this.WriteInFile("<colgroup>");
							this.m_isColGroup = true;
							return;
						}

						m_shouldOpenTR = true;
						if (this.m_nRowSpanCount > 0)
						{
							this.m_nRowSpanCount--;
						}
						if (this.m_nRowSpanCount == 0)
						{
							this.m_isFirstColumn = true;
							return;
						}
					}
					else
					{
						// Ending the column-width row closes colgroup and opens thead, so the rows
						// that follow are header rows until a response row appears.
						if (m_isColGroup)
						{
							this.WriteInFile("</colgroup>");
							this.m_isColGroup = false;
							this.WriteInFile("<thead>");
							this.m_isTHead = true;
						}
						else
						{
							this.WriteInFile("</tr>");
						}
						if (this.m_isCellWritten)
						{
							this.IsFirstRow = false;
						}
						
					}
				}

				/// <summary>Writes a cell</summary>
				private void WriteCell(IXmlNode Node)
				{
					// Width cells become col elements: width 200 gets table-column-title and any
					// other width gets table-column-value. Without w the width is taken as 100.
					if (m_isColGroup)
					{
						int width = TABLE_DEFAULT_CELLS_WIDTH;
						if (Node.Attributes.Contains("w"))
							width = Converter.ToInt(Node.Attributes["w"].Value);

						string className = " class=\"" + (width == TABLE_TITLE_CELLS_WIDTH ? "table-column-title" : "table-column-value") + "\"";
						this.WriteInFile("<col" + className + " />");
						return;
					}
					//data cells
					if (!Node.Attributes.Contains("c"))
						return;

					this.m_isCellWritten = true;
					// Before the first cell of a row, sections may switch. In thead, a
					// first-column cell whose class is quest- or resp- with row, col or edge
					// closes thead and opens tbody. In tbody, a first-column total-row cell closes
					// tbody and opens tfoot. The tr is written after that.
					if (this.m_shouldOpenTR)
					{
						if (this.m_isFirstColumn)
						{
							if (this.m_isTHead)
							{
								System.Text.RegularExpressions.Regex classRow = new System.Text.RegularExpressions.Regex(@"^(quest-|resp-)(row|col|edge)$");
								if (classRow.IsMatch(Node.Attributes["cl"].Value))
								{
									this.WriteInFile("</thead>");
									this.WriteInFile("<tbody>");
									this.m_isTHead = false;
								}
							}
							else
							{
								if (Node.Attributes["cl"].Value == "total-row")
								{
									this.WriteInFile("</tbody>");
									this.WriteInFile("<tfoot>");
									this.m_isTFoot = true;
								}
							}
						}
						this.WriteInFile("<tr>");
						this.m_shouldOpenTR = false;
					}
					
					string caption = string.Empty;
					caption = ParseJSONValue(Node.Attributes["c"].Value);

					if (caption == string.Empty)
						caption = "&nbsp;";
					string attColSpan = string.Empty;
					if (Node.Attributes.Contains("cs"))
					{
						attColSpan = @" colspan=""" + Node.Attributes["cs"].Value + @"""";
					}
					string attRowSpan = string.Empty;
					if (Node.Attributes.Contains("rs"))
					{
						attRowSpan = @" rowspan=""" + Node.Attributes["rs"].Value + @"""";
						if (this.m_isFirstColumn)
						{
							this.m_nRowSpanCount = Converter.ToInt(Node.Attributes["rs"].Value);
						}
					}
					string attTabStyle = string.Empty;
					if (Node.Attributes.Contains(XTabFactory.PARAM_TAB_STYLE))
						attTabStyle = Node.Attributes[XTabFactory.PARAM_TAB_STYLE].Value + ";";
					//border of table
					if (this.BorderOfTable != null)
					{
						if (this.m_isFirstColumn)
							attTabStyle = attTabStyle + "BORDER-LEFT:" + this.BorderOfTable.GetDefinition() + ";";
						if (this.IsFirstRow)
							attTabStyle = attTabStyle + "BORDER-TOP:" + this.BorderOfTable.GetDefinition() + ";";
						if (this.IsLastRow(Node))
							attTabStyle = attTabStyle + "BORDER-BOTTOM:" + this.BorderOfTable.GetDefinition() + ";";
						if (this.IsLastColumn(Node))
							attTabStyle = attTabStyle + "BORDER-RIGHT:" + this.BorderOfTable.GetDefinition() + ";";
					}
					if (attTabStyle != string.Empty)
					{
						attTabStyle = @" style=""" + attTabStyle + @"""";
					}
					int intAttColSpan, intAttColStart, intAttColEnd;
					// The first total-col cell seen for a column index records that index and,
					// with a numeric colspan, every index it covers. For colIdx 4 and cs 2,
					// indexes 4 and 5 are recorded.
					if (Node.Attributes["cl"].Value == "total-col" && Node.Attributes.Contains("colIdx") && !this.m_TotalColumnColIdx.ContainsKey(Node.Attributes["colIdx"].Value))
					{
						this.m_TotalColumnColIdx.Add(Node.Attributes["colIdx"].Value, true);
						if (Node.Attributes.Contains("cs") && MathUsefull.IsNumber(Node.Attributes["cs"].Value) && MathUsefull.IsNumber(Node.Attributes["colIdx"].Value))
						{
							intAttColSpan = Converter.ToInt(Node.Attributes["cs"].Value);
							intAttColStart = Converter.ToInt(Node.Attributes["colIdx"].Value);
							intAttColEnd = intAttColStart + intAttColSpan;
							for ( ; intAttColStart < intAttColEnd; intAttColStart++)
							{
								if (!this.m_TotalColumnColIdx.ContainsKey(intAttColStart.ToString(System.Globalization.CultureInfo.InvariantCulture)))
								{
									this.m_TotalColumnColIdx.Add(intAttColStart.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
								}
							}
						}
					}
					// Parity flips on each resp-row cell, so consecutive response rows alternate.
					if (Node.Attributes["cl"].Value == "resp-row")
					{
						this.m_isOddResponse = !this.m_isOddResponse;
					}
					string cls = string.Empty;
					cls = Node.Attributes["cl"].Value;
					cls = cls + " " + Node.Attributes["brB"].Value;
					cls = cls + " " + Node.Attributes["brR"].Value;
					// The pattern matches classes that start with resp-row or end with number;
					// such cells in tbody get the current parity class.
					System.Text.RegularExpressions.Regex classResponse = new System.Text.RegularExpressions.Regex(@"^resp\-row|number$");
					if(!this.m_isTHead && !this.m_isTFoot && classResponse.IsMatch(Node.Attributes["cl"].Value))
					{
						cls += (this.m_isOddResponse ? " resp-odd" : " resp-even");
					}
					// Cells without a colspan get col-index-N. Cells without a rowspan and with a
					// numeric rowIdx get row-index-(rowIdx-1), so rowIdx 3 gives row-index-2.
					if (attColSpan.Length == 0 && Node.Attributes.Contains("colIdx"))
					{
						cls = cls  + " col-index-" + Node.Attributes["colIdx"].Value;
					}
					if (attRowSpan.Length == 0 && Node.Attributes.Contains("rowIdx") && MathUsefull.IsNumber(Node.Attributes["rowIdx"].Value))
					{
						cls = cls + " row-index-" + (Converter.ToInt(Node.Attributes["rowIdx"].Value) - 1).ToString();
					}
					if (cls.Trim() != string.Empty)
						cls = @" class=""" + cls + @"""";
					// Every cell in thead or tfoot is a th. In tbody a cell is a th when its class
					// is quest-row, resp-row, calc-row or total-col, or when it sits in a recorded
					// total column.
					bool isHeaderCell = this.m_isTHead || this.m_isTFoot;
					if (!isHeaderCell)
					{
						System.Text.RegularExpressions.Regex classHeader = new System.Text.RegularExpressions.Regex(@"^((quest-|resp-|calc-)(row))|(total-col)$");
						isHeaderCell = classHeader.IsMatch(Node.Attributes["cl"].Value);
						if (!isHeaderCell && Node.Attributes.Contains("colIdx"))
						{
							isHeaderCell = this.m_TotalColumnColIdx.ContainsKey(Node.Attributes["colIdx"].Value);
						}
					}
					string tagName = isHeaderCell ? "th" : "td";
					// Captions are wrapped in a span inside the th or td.
					string cell = "<" + tagName + attColSpan + attRowSpan + cls + attTabStyle + "><span>" + caption + "</span></" + tagName + ">";
					this.WriteInFile(cell);
					this.m_isFirstColumn = false;
				}
				#endregion

				#region Buider

				protected override void InsertChart(IChartBuilder ChartBuilder)
				{
					if (ChartBuilder == null)
					{
						this.WriteInFile("No chart builder");
						return;
					}
					if (ChartBuilder.CreateGraph())
					{
						MelveZo.AppSettings settings = MelveZo.AppSettings.GetInstance();
						string path = settings[MelveZo.AppSettings.eKey.URLSyvonixVistaRoot];
						path = path + MelveZo.AppContext.GetPathAsUrl(ChartBuilder.TemporaryDirectoryPath);
						this.WriteInFile(ChartBuilder.ToHTML(path));
					}
					else if (ChartBuilder.LastException != null)
						this.WriteInFile(ChartBuilder.LastException.Message);
					else
						this.WriteInFile("Unknown error");
				}
				#endregion
			}
			#endregion

            #region XTabResultJSONBuilder
            /// <summary>
            /// Collects the page as data instead of markup: titles, table rows of cell objects and,
            /// for charts, categories and series. All of it is encoded as one JSON array on Close.
            /// </summary>
            private class XTabResultJSONBuilder :
                XTabResultPage.XTabResultOuputBuilder
            {
                #region Fields
                /// <summary>
                /// Cells of the row being read; added to _data when the row closes.
                /// </summary>
                private ArrayList _currentRow;
                /// <summary>
                /// All data rows; stays null when the page has no table rows, and then no data key
                /// is written.
                /// </summary>
                private ArrayList _data;
                private int m_nRowSpanCount;
                private bool m_isFirstColumn = false;
                private bool m_isCellWritten = false;
                private bool m_isColGroup = false;
                /// <summary>
                /// Number of cells in the column-width row, written as columnsCount.
                /// </summary>
                private int m_nColumnsCount = 0;

                /// <summary>
                /// Chart categories built from the column captions of the def block.
                /// </summary>
                private ArrayList _categories;
                /// <summary>
                /// Finished series, each with a name, optional metadata and its values.
                /// </summary>
                private ArrayList _series;

                /// <summary>
                /// Values of the series being read; consecutive data cells with the same r belong
                /// to one series.
                /// </summary>
                private ArrayList _currentSerieData;
                private int _currentSerieId;
                /// <summary>
                /// Row captions of the def block keyed by row id; series names are looked up here.
                /// </summary>
                private Hashtable _seriesName;

                /// <summary>
                /// Holds the main, rows and columns titles.
                /// </summary>
                private Hashtable _titles = new Hashtable();
                
                #endregion

                private string _output = string.Empty;
                #region Constructors

                public XTabResultJSONBuilder(IXTabDefinition definition)
                {
                    XTabDef = definition;
                }

                #endregion

                #region Implement XTabResultOutputBuilder

                /// <summary>
                /// Stores the main title. Add is used, so the key must not exist yet.
                /// </summary>
                public override void BuildHeaderSections()
                {
                    string title = TitleNode.Attributes["c"].Value;
                    _titles.Add("main", title);
                    this.IsFirstRow = true;
                }

                public override void BuildNode(IXmlNode Node)
                {
                    // Question captions become the rows and columns titles, reduced to their
                    // Caption.
                    if (Node.Name == "qRow")
                    {
                        _titles["rows"] = ParseJSONValue(Node.Attributes["c"].Value);
                        return;
                    }
                    if (Node.Name == "qCol")
                    {
                        _titles["columns"] = ParseJSONValue(Node.Attributes["c"].Value);
                        return;
                    }
                    if (!this.IsWritingChart)
                    {
                        BuildTableNode(Node);
                        return;
                    }
                    BuildChartNode(Node);
                }

                private void BuildTableNode(IXmlNode Node)
                {
                    if (Node.Name == "r")
                    {
                        WriteRow(Node);
                        return;
                    }
                    if (Node.Name == "c")
                    {
                        WriteCell(Node);
                        return;
                    }
                    if (Node.Name == "def")
                    {
                        this.SetChartDefinition(Node);
                        return;
                    }
                    if (Node.Name == "data")
                    {
                        this.SetChartData(Node);
                        return;
                    }
                }

                private void BuildChartNode(IXmlNode Node)
                {
                    if (Node.Name == "def")
                    {
                        this.SetChartDefinition(Node);
                        return;
                    }
                    if (Node.Name == "data")
                    {
                        this.SetChartData(Node);
                        return;
                    }
                    this.SetChartNode(Node);
                }

                public override void EndOfPage()
                {
                    base.EndOfPage();
                    this.m_isCellWritten = false;
                }

                /// <summary>
                /// Builds a table with titles, with data and columnsCount when rows exist, and with
                /// categories and series when both exist, then encodes it inside a one-element
                /// array.
                /// </summary>
                public override void Close()
                {
                    Hashtable result = new Hashtable();
                    result.Add("titles", _titles);
                    if (_data != null)
                    {
                        result.Add("data", _data);
                        result.Add("columnsCount", m_nColumnsCount);
                    }
                    if (_categories != null && _series != null)
                    {
                        result.Add("categories", _categories);
                        result.Add("series", _series);
                    }
                    ArrayList results = new ArrayList();
                    results.Add(result);
                    _output = JSON.JsonEncode(results);
                }

                public override string GetOutputAsString()
                {
                    return _output;
                }
                #endregion

                #region Methods

                /// <summary>Writes a row</summary>
                private void WriteRow(IXmlNode Node)
                {
                    // The column-width row only sets the flag. Other rows start a new cell list,
                    // with the rowspan counter handled as in the HTML builders.
                    if (Node.Type == eXmlNodeType.Element)
                    {
                        if (Node.Attributes.Contains("id") &&
                            Converter.ToInt(Node.Attributes["id"].Value) == 1)
                        {
                            this.m_isColGroup = true;
                            return;
                        }

                        this._currentRow = new ArrayList();
                        if (this.m_nRowSpanCount > 0)
                        {
                            this.m_nRowSpanCount--;
                        }
                        if (this.m_nRowSpanCount == 0)
                        {
                            this.m_isFirstColumn = true;
                            return;
                        }
                    }
                    else
                    {
                        // Only real rows are stored; the column-width row adds nothing to data.
                        if (!m_isColGroup)
                        {
                            if (_data == null)
                                _data = new ArrayList();
                            _data.Add(_currentRow);
                            _currentRow = null;
                        }

                        if (this.m_isCellWritten)
                        {
                            this.IsFirstRow = false;
                        }
                        this.m_isColGroup = false;
                    }
                }

                /// <summary>Writes a cell</summary>
                private void WriteCell(IXmlNode Node)
                {
                    // Counts width cells to get the column count.
                    if (m_isColGroup)
                    {
                        m_nColumnsCount++;
                        return;
                    }
                    //data cells
                    if (!Node.Attributes.Contains("c"))
                        return;

                    this.m_isCellWritten = true;
                    Hashtable cell = new Hashtable();
                    // A caption that MathUsefull.IsNumber accepts and that is not a percentage
                    // becomes a number. Anything else stays text, and a JSON caption supplies its
                    // Caption plus shortcut, entryCode and responseIndex when present.
                    if (!MathUsefull.IsNumber(Node.Attributes["c"].Value) || MathUsefull.IsPercentage(Node.Attributes["c"].Value))
                    {
                        string caption = Node.Attributes["c"].Value;
                        Hashtable table = ParseJSON(caption);
                        if (table != null)
                        {
                            if (table.ContainsKey("Caption"))
                                caption = table["Caption"].ToString();
                            if (table.ContainsKey("Shortcut"))
                                cell.Add("shortcut", table["Shortcut"].ToString());
                            if (table.ContainsKey("EntryCode"))
                                cell.Add("entryCode", table["EntryCode"].ToString());
                            if (table.ContainsKey("ResponseIndex"))
                                cell.Add("responseIndex", Converter.ToInt(table["ResponseIndex"].ToString()));
                        }
                        cell.Add("text", caption);
                    }
                    else
                    {
                        cell.Add("text", Converter.ToDouble(Node.Attributes["c"].Value));
                    }
                    if (Node.Attributes.Contains("cs"))
                    {
                        cell.Add("colspan", Converter.ToInt(Node.Attributes["cs"].Value));
                    }
                    if (Node.Attributes.Contains("rs"))
                    {
                        cell.Add("rowspan", Converter.ToInt(Node.Attributes["rs"].Value));
                        // A first-column rowspan starts the counter that WriteRow reads.
                        if (this.m_isFirstColumn)
                        {
                            this.m_nRowSpanCount = (int)cell["rowspan"];
                        }
                    }
                    this.m_isFirstColumn = false;
                    _currentRow.Add(cell);
                }

                /// <summary>Open the axe definition block</summary>
                protected override void SetChartDefinition(IXmlNode Node)
                {
					// Replaces the base version, so no chart data builder is used; an opening def
					// node starts a new category list.
					if (Node.Type == eXmlNodeType.Element)
					{
						_categories = new ArrayList();
						IsWritingChartDefinition = true;
					}
					else if (Node.Type == eXmlNodeType.EndElement)
					{
						IsWritingChartDefinition = false;
					}
                }

                /// <summary>Open the serie block</summary>
                protected override void SetChartData(IXmlNode Node)
                {
                    // An opening data node starts a new series list, and the closing one adds the
                    // series still being read.
                    if (Node.Type == eXmlNodeType.Element)
                    {
                        _series = new ArrayList();
                        this.IsWritingChartData = true;
                        return;
                    }
                    if (Node.Type == eXmlNodeType.EndElement)
                    {
                        this.IsWritingChartData = false;
                        AddCurrentSerie();
                    }
                }

                protected override void SetChartNode(IXmlNode Node)
                {
                    if (this.IsWritingChartDefinition)
                    {
                        SetChartDefinitionNode(Node);
                        return;
                    }
                    if (this.IsWritingChartData)
                    {
                        SetChartDataNode(Node);
                        return;
                    }
                }

                /// <summary>
                /// Builds a series from the current id and values. The name is the row caption
                /// stored for that id, reduced to its Caption with its metadata copied; the id must
                /// exist in _seriesName.
                /// </summary>
                private void AddCurrentSerie()
                {
                    Hashtable serieTable = new Hashtable();
                    string currentSerieHeader = _seriesName[_currentSerieId].ToString();
                    Hashtable header = ParseJSON(currentSerieHeader);
                    if (header != null)
                    {
                        if (header.ContainsKey("Caption"))
                            currentSerieHeader = header["Caption"].ToString();
                        if (header.ContainsKey("Shortcut"))
                            serieTable.Add("shortcut", header["Shortcut"].ToString());
                        if (header.ContainsKey("EntryCode"))
                            serieTable.Add("entryCode", header["EntryCode"].ToString());
                        if (header.ContainsKey("ResponseIndex"))
                            serieTable.Add("responseIndex", Converter.ToInt(header["ResponseIndex"].ToString()));
                    }
                    serieTable.Add("name", currentSerieHeader);
                    serieTable.Add("data", _currentSerieData);
                    if (_series == null)
                        _series = new ArrayList();
                    _series.Add(serieTable);
                }

                /// <summary>
                /// c nodes add a category, with a name plus metadata when the caption is JSON. r
                /// nodes record a series name under their numeric id, which must not repeat.
                /// </summary>
                private void SetChartDefinitionNode(IXmlNode Node)
                {
                    if (Node.Name == "c")
                    {
                        if (_categories == null)
                            _categories = new ArrayList();
                        string caption = Node.Attributes["c"].Value;
                        Hashtable category = ParseJSON(caption);
                        Hashtable cat = new Hashtable();
                        string name = caption;
                        if (category != null)
                        {
                            if (category.ContainsKey("Caption"))
                                name = category["Caption"].ToString();
                            cat.Add("name", name);
                            if (category.ContainsKey("Shortcut"))
                                cat.Add("shortcut", category["Shortcut"].ToString());
                            if (category.ContainsKey("EntryCode"))
                                cat.Add("entryCode", category["EntryCode"].ToString());
                            if (category.ContainsKey("ResponseIndex"))
                                cat.Add("responseIndex", Converter.ToInt(category["ResponseIndex"].ToString()));
                        }
                        else
                        {
                            cat.Add("name", name);
                        }
                        _categories.Add(cat);
                        return;
                    }
                    if (Node.Name == "r")
                    {
                        int id = Converter.ToInt(Node.Attributes["id"].Value);
                        string caption = Node.Attributes["c"].Value;
                        if (_seriesName == null)
                            _seriesName = new Hashtable();
                        _seriesName.Add(id, caption);
                    }
                }

                /// <summary>
                /// Groups values by their r attribute: when r changes, the previous series is added
                /// and a new one starts. Values with r equal to 1, 1, 2, 2 give series 1 with two
                /// values, and series 2 is added at the closing data node. Numeric values are
                /// stored as numbers.
                /// </summary>
                private void SetChartDataNode(IXmlNode Node)
                {
                    if (Node.Name != "c")
                        return;
                    int currentSerieId = Converter.ToInt(Node.Attributes["r"].Value);
                    if (_currentSerieData == null)
                    {
                        _currentSerieData = new ArrayList();
                        _currentSerieId = currentSerieId;
                    }
                    if (_currentSerieId != currentSerieId)
                    {
                        AddCurrentSerie();
                        _currentSerieData = new ArrayList();
                        _currentSerieId = currentSerieId;
                    }                    
                    string value = Node.Attributes["v"].Value;
                    if (MathUsefull.IsNumber(value))
                        _currentSerieData.Add(Converter.ToDouble(value));
                    else _currentSerieData.Add(value);
                }
                #endregion
            }
            #endregion

			#region XTabResultDataTableVista6Builder

			/// <summary>
			/// Export table builder
			/// Transform cross-tab result to an export data table
			/// </summary>
			private class XTabResultDataTableVista6Builder :
				XTabResultPage.XTabResultOuputBuilder
			{
				#region Constants

				/// <summary>
				/// Same 7-column by 20-row chart area as the other table builder.
				/// </summary>
				private const int CHART_COLSPAN = 7;
				private const int CHART_ROWSPAN = 20;
				#endregion

				#region Fields

				private IExportDataRow m_lastRow;
				private IExportDataRow m_MyChartHeaderRow;
				private IExportChart m_MyChart;
				/// <summary>Black border context</summary>
				private ICSSBorder m_MyBlackBorder;
				private Hashtable m_MyStyleCache = new Hashtable();
				/// <summary>
				/// When set, its name heads the sheet.
				/// </summary>
				private Analysis.UserData.IPortfolioItem _portfolioItem = null;
				#endregion

				#region Constructors

				public XTabResultDataTableVista6Builder(string name, IXTabDefinition definition)
				{
					Init(name, definition);
				}

				public XTabResultDataTableVista6Builder(string name, IXTabDefinition definition, Analysis.UserData.IPortfolioItem portfolioItem)
				{
					Init(name, definition);
					_portfolioItem = portfolioItem;
				}

				/// <summary>
				/// Shared by both constructors: an in-memory table and a 2px solid table border. No
				/// stylesheet is used.
				/// </summary>
				private void Init(string name, IXTabDefinition definition)
				{
					this._exportDataTable = new ExportDataTable(name);
					this.OutputFilePath = string.Empty;
					this.XTabDef = definition;
					this.BorderOfTable = new CSSBorder();
					this.BorderOfTable.Size = 2;
					this.BorderOfTable.Type = "solid";
				}
				#endregion

				#region Override XTabResultHtmlBuilder

				/// <summary>
				/// Writes the portfolio item name in bold followed by an empty row when an item is
				/// set, then the title.
				/// </summary>
				public override void BuildHeaderSections()
				{
					if(_portfolioItem != null)
					{
						IExportDataRow titleRow = this._exportDataTable.NewRow();
						IExportDataCell cellTitle = new ExportDataCell(_portfolioItem.Name);
						cellTitle.CSSStyles.Name = "Title";
						cellTitle.CSSStyles.Font.Size = 16;
						cellTitle.CSSStyles.Font.isBold = true;
						titleRow.Add(cellTitle);
						this.AddEmptyRows(1);
					}
					this.WriteTitle();
					this.IsFirstRow = true;
				}

				public override void BuildNode(IXmlNode Node)
				{
					if (!this.IsWritingChart)
					{
						BuildTableNode(Node);
						return;
					}
					BuildChartNode(Node);
				}

				private void BuildTableNode(IXmlNode Node)
				{
					if (Node.Name == "r")
					{
						WriteRow(Node);
						return;
					}
					if (Node.Name == "c")
					{
						WriteCell(Node);
						return;
					}
					if (Node.Name == "def")
					{
						OpenChartDefinition(Node);
						this.SetChartDefinition(Node);
						return;
					}
					if (Node.Name == "data")
					{
						OpenChartData(Node);
						this.SetChartData(Node);
						return;
					}
				}

				private void BuildChartNode(IXmlNode Node)
				{
					if (Node.Name == "def")
					{
						CloseChartDefinition();
						this.SetChartDefinition(Node);
						return;
					}
					if (Node.Name == "data")
					{
						CloseChartData();
						this.SetChartData(Node);
						return;
					}
					if (this.IsWritingChartDefinition)
					{
						WriteChartDefinitionNode(Node);
						this.SetChartNode(Node);
						return;
					}
					if (this.IsWritingChartData)
					{
						WriteChartDataNode(Node);
						this.SetChartNode(Node);
						return;
					}
				}

				protected override void WriteSubPageTitle()
				{
					this.WriteTitle();
					this.AddEmptyRows(1);
				}

				public override void EndOfPage()
				{
					base.EndOfPage();
					this.AddEmptyRows(1);
				}

				/// <summary>
				/// Nothing to save; the table stays available through ExportDataTable.
				/// </summary>
				public override void Close()
				{
				}
				#endregion

				#region CSS Style

				/// <summary>Get the basic (1px width and black) border</summary>
				private ICSSBorder GetDefaultBorder()
				{
					if (this.m_MyBlackBorder != null)
						return this.m_MyBlackBorder;

					this.m_MyBlackBorder = new CSSBorder();
					m_MyBlackBorder.Size = 1;
					m_MyBlackBorder.HexaColor = "#000000";
					m_MyBlackBorder.Type = "solid";
					return m_MyBlackBorder;
				}
				#endregion

				#region Methods

				/// <summary>
				/// The title text is reduced to JSON captions and styled as a bold SubTitle.
				/// </summary>
				private void WriteTitle()
				{
					if (!this.XTabDef.Settings.MergeOptions.Sizes.Title.Visible)
						return;
					IExportDataRow titleRow = this._exportDataTable.NewRow();

					string title = string.Empty;
					if (TitleNode.Attributes.Contains("c"))
					{
						title = TitleNode.Attributes["c"].Value;
						title = XTabFactory.ReplaceJSONByJSONCaption(title);
					}
					IExportDataCell cell = new ExportDataCell();
					cell.CSSStyles.Name = "SubTitle";
					cell.CSSStyles.Font.Size = 15;
					cell.CSSStyles.Font.isBold = true;
					cell.Value = title;
					titleRow.Add(cell);
				}

				/// <summary>Writes a row</summary>
				private void WriteRow(IXmlNode Node)
				{
					if (Node.Type == eXmlNodeType.Element)
					{
						if (this.m_lastRow != null)
						{
							this.IsFirstRow = false;
						}
						this.m_lastRow = this._exportDataTable.NewRow();
					}
				}

				/// <summary>Writes a cell</summary>
				private void WriteCell(IXmlNode Node)
				{
					if (this.m_lastRow == null)
						return;

					// Width-only cells abandon the row, as in the other table builder.
					if (!Node.Attributes.Contains("c"))
					{
						this.m_lastRow = null;
						this.IsFirstRow = true;
						return;
					}
					this.m_lastRow.Add(this.ToDataCell(Node));
				}

				/// <summary>Transform the xml node presents a cell to a cell object</summary>
				private IExportDataCell ToDataCell(IXmlNode Node)
				{
					// Numeric captions get the right-aligned DataNumber style, and others get
					// DataText. Every cell gets 1px black left, right and bottom borders;
					// first-row cells also get a top border and FirstRow added to their style
					// name.
					IExportDataCell cell = new ExportDataCell();
					cell.Value = string.Empty;
					//Cell's value
					string val = Node.Attributes["c"].Value;
					if (Node.Attributes.Contains("c"))
					{
						val = XTabFactory.ReplaceJSONByJSONCaption(val);
						cell.Value = val;
					}

					if (MathUsefull.IsNumber(val))
					{
						cell.CSSStyles.Name = "DataNumber";
						cell.CSSStyles.Font.Align = (int)CSSFont.eHorizontalAlign.Right;
					}
					else
					{
						cell.CSSStyles.Name = "DataText";
					}
					if (Node.Attributes.Contains("cs"))
						cell.Colspan = Converter.ToInt(Node.Attributes["cs"].Value);
					if (Node.Attributes.Contains("rs"))
						cell.Rowspan = Converter.ToInt(Node.Attributes["rs"].Value);

					// - Second, a custom CSS style of the cell
					if (Node.Attributes.Contains(XTabFactory.PARAM_TAB_STYLE))
					{
						// Equal inline styles share one cached selector, named style0, style1 and
						// so on.
						string cssStyle = Node.Attributes[XTabFactory.PARAM_TAB_STYLE].Value;
						string sStyleName;
						if (!this.m_MyStyleCache.ContainsKey(cssStyle))
						{
							sStyleName = "style" + (this.m_MyStyleCache.Count);
							this.m_MyStyleCache.Add(cssStyle, new CSSSelector(sStyleName, cssStyle));
						}
						ICSSSelector styleSelector = (ICSSSelector)this.m_MyStyleCache[cssStyle];
						cell.CSSStyles.Merge(styleSelector);
					}

					if (this.m_IsFirstRow)
					{
						cell.CSSStyles.Name += " FirstRow";
						cell.CSSStyles.Borders.Top = (ICSSBorder)this.GetDefaultBorder();
					}
					cell.CSSStyles.Borders.Left = (ICSSBorder)this.GetDefaultBorder();
					cell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
					cell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();
					return cell;
				}
				#endregion

				#region Datatable

				/// <summary>Add empty rows in bindary file</summary>
				private void AddEmptyRows(int NumberOfRow)
				{
					for (int i = 0; i < NumberOfRow; i++)
					{
						this._exportDataTable.NewRow();
					}
				}

				/// <summary>
				/// Lays out the chart block as XTabResultDataTableBuilder does: spacer row, chart
				/// anchor, 21 reserved rows and a header row with a corner cell.
				/// </summary>
				private void OpenChartDefinition(IXmlNode Node)
				{
					this.IsWritingChartDefinition = true;
					this._exportDataTable.NewRow();
					this.m_MyChart = new ExportChart();
					this.m_MyChart.IsImageFile = false;
					this.m_MyChart.Template = this.XTabDef.ChartTemplate;
					m_MyChart.RowIndex = _exportDataTable.Count;
					m_MyChart.ColumnIndex = 0;
					m_MyChart.Colspan = CHART_COLSPAN;
					m_MyChart.Rowspan = CHART_ROWSPAN;
					this.AddEmptyRows(21);
					m_MyChartHeaderRow = _exportDataTable.NewRow();
					IExportDataCell cell = new ExportDataCell(string.Empty);
					cell.CSSStyles.Name = "TopLeft";
					cell.CSSStyles.Borders.Left = (ICSSBorder)this.GetDefaultBorder();
					cell.CSSStyles.Borders.Top = (ICSSBorder)this.GetDefaultBorder();
					cell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
					cell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();
					m_MyChartHeaderRow.Add(cell);
				}

				/// <summary>
				/// Axis captions are reduced to their Caption and forced to text, so numeric
				/// captions are not read as numbers.
				/// </summary>
				private void WriteChartDefinitionNode(IXmlNode Node)
				{
					string val = string.Empty;
					if (Node.Name == "c")
					{
						IExportDataCell newCell = new ExportDataCell();
						val = Node.Attributes["c"].Value;
						val = XTabFactory.ReplaceJSONByJSONCaption(val);
						newCell.Value = val;
						newCell.ForceValueAsText = true;
						newCell.CSSStyles.Name = "Top";
						newCell.CSSStyles.Borders.Top = (ICSSBorder)this.GetDefaultBorder();
						newCell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
						newCell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();
						this.m_MyChartHeaderRow.Add(newCell);
					}
					if (Node.Name == "r")
					{
						IExportDataRow newRow = this._exportDataTable.NewRow();
						IExportDataCell newCell = new ExportDataCell();
						val = Node.Attributes["c"].Value;
						val = XTabFactory.ReplaceJSONByJSONCaption(val);
						newCell.Value = val;
						newCell.ForceValueAsText = true;
						newCell.CSSStyles.Name = "Left";
						newCell.CSSStyles.Borders.Left = (ICSSBorder)this.GetDefaultBorder();
						newCell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
						newCell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();
						newRow.Add(newCell);
					}
				}

				private void CloseChartDefinition()
				{
					this.m_MyChart.BeginDataRow = this.m_MyChartHeaderRow.Index;
					this.m_MyChart.BeginDataColumn = 0;
					this.m_MyChart.EndDataColumn = this.m_MyChartHeaderRow.Count - 1;
					this.m_MyChart.EndDataRow = this._exportDataTable.Count - 1;
					this._exportDataTable.Charts.Add(this.m_MyChart);
					this.IsWritingChartDefinition = false;
				}

				private void OpenChartData(IXmlNode Node)
				{
					this.IsWritingChartData = true;
				}

				/// <summary>
				/// Value cells go into the row at the header row's index plus r.
				/// </summary>
				private void WriteChartDataNode(IXmlNode Node)
				{
					IExportDataCell newCell = new ExportDataCell();
					newCell.Value = Node.Attributes["v"].Value;
					newCell.CSSStyles.Name = "Default";
					newCell.CSSStyles.Borders.Right = (ICSSBorder)this.GetDefaultBorder();
					newCell.CSSStyles.Borders.Bottom = (ICSSBorder)this.GetDefaultBorder();

					int row = Converter.ToInt(Node.Attributes["r"].Value);
					this._exportDataTable[row + m_MyChartHeaderRow.Index].Add(newCell);
				}

				private void CloseChartData()
				{
					this.IsWritingChartData = false;
				}
				#endregion

				#region Override XTabResultHtmlBuilder

				protected override void InsertChart(IChartBuilder ChartBuilder)
				{
					//Chart images are not inserted in this export
				}
				#endregion
			}
			#endregion

            #region IXTabResultOutputBuilder
            /// <summary>
            /// Interface to output's builder (HTML, datatable...)
            /// </summary>
            private interface IXTabResultOutputBuilder
            {
                /// <summary>Context of building the cross-tab result page</summary>
                IXTabResultContext Context
                {
                    get;
                    set;
                }

                bool IsSubPage
                {
                    get;
                    set;
                }

                /// <summary>
                /// Stores the title; a builder in sub-page mode also writes it straight away.
                /// </summary>
                void SetTitle(IXmlNode TitleNode);

				void SetHeader(IXmlNode HeaderNode);

				void SetFooter(IXmlNode FooterNode);

                /// <summary>Construct all sections of header (header, footer, title)</summary>
                void BuildHeaderSections();

                /// <summary>Construct the a node</summary>
                void BuildNode(IXmlNode Node);

                /// <summary>Call when enter the end of page</summary>
                void EndOfPage();

                /// <summary>Call when close</summary>
                void Close();

                /// <summary>
                /// String result for builders that collect text; file builders return an empty
                /// string.
                /// </summary>
                string GetOutputAsString();

				IExportDataTable ExportDataTable
				{
					get;
				}
            }
            #endregion

            #region IXTabResultTranslator
            /// <summary>
            /// Interface to translator's controller
            /// </summary>
            private interface IXTabResultTranslator : IExceptionnable
            {
                /// <summary>Add a builder</summary>
                void AddBuilder(XTabResultPage.IXTabResultOutputBuilder Builder);

                /// <summary>
                /// Runs the translation over the input files; false when there is none.
                /// </summary>
                bool Execute();
                JSONXTabSettings JSONSettings
                {
                    get;
                    set;
                }
                string GetAJAXOutput();

				IExportDataTable ExportDataTable
				{
					get;
				}
            }
            #endregion
        }

        /// <summary>
        /// Class of cross-tab result page context
        /// </summary>
        private class XTabResultContext :
            SyvonixVistaContext,
            IXTabResultContext
        {
			#region Variables
            /// <summary>
            /// 1-based page number; page files and ids use CurrentPage - 1.
            /// </summary>
            private int m_nCurrentPage = 0;
            private int m_nPagesCount = 0;
            /// <summary>
            /// Header and footer texts; the translator overwrites them with the parsed values.
            /// </summary>
            private IMergeOptionsHeaders m_MyHeaders = (IMergeOptionsHeaders)VelsaTix.Survey.UserData.MergeOptionsFactory.GetHeaders();
            private string m_strTitle = string.Empty;
            /// <summary>
            /// Captions of the row and column questions, filled from qRow and qCol nodes by the
            /// HTML builders.
            /// </summary>
            private IRowColEdge<string> m_MyQuestionCaptions = new XTabResultContext.CaptionOfQuestionClass();
            private IMergeOptionsNumberFormattings m_MyNumberFormattings = (IMergeOptionsNumberFormattings)VelsaTix.Survey.UserData.MergeOptionsFactory.GetNumberFormattings();
            #endregion

            public XTabResultContext()
            { }

			#region Properties

            /// <summary>Current page in context of building output of a cross-tab result page </summary>
            public int CurrentPage
            {
                get
                {
                    return this.m_nCurrentPage;
                }
                set
                {
                    this.m_nCurrentPage = value;
                }
            }

            /// <summary>Pages count in context of building output of a cross-tab result page</summary>
            public int PagesCount
            {
                get
                {
                    return this.m_nPagesCount;
                }
                set
                {
                    this.m_nPagesCount = value;
                }
            }

            /// <summary>Title in context of building output of a cross-tab result page </summary>
            public string Title
            {
                get
                {
                    return this.m_strTitle;
                }
                set
                {
                    this.m_strTitle = value;
                }
            }

            /// <summary>Headers context of building output of a cross-tabresult page</summary>
            public IMergeOptionsHeaders Headers
            {
                get
                {
                    return this.m_MyHeaders;
                }
                set
                {
                    this.m_MyHeaders = value;
                }
            }

            /// <summary>Number formattings context of building output of a cross-tabresult page</summary>
            public IMergeOptionsNumberFormattings NumberFormattings
            {
                get
                {
                    return this.m_MyNumberFormattings;
                }
                set
                {
                    this.m_MyNumberFormattings = value;
                }
            }

            /// <summary>Questions' captions</summary>
            public IRowColEdge<string> CaptionOfQuestion
            {
                get
                {
                    return this.m_MyQuestionCaptions;
                }
                set
                {
                    this.m_MyQuestionCaptions = value;
                }
            }

            #endregion
            private class CaptionOfQuestionClass :
				RowColEdge<string>
            {
				public CaptionOfQuestionClass() { }
            }
        }
    }
}
