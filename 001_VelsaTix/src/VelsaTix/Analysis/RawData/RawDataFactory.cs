/*
 * Builds per-interview raw-data listings for a survey. A definition holding the questions, title,
 * properties, waves, settings and tab style is created with defaults or loaded from XML. RawData
 * then fetches one page of interview rows through the context's SyvonixVistaCtrl and wraps them in
 * a RawDataResult. The result turns each row of the two-dimensional array into one item per
 * question through RawDataResultEnumerator, and hands that enumerator to a parser that renders
 * JSON, an HTML table inside JSON, or an export data table. Execute must run before Result is
 * read; it also computes the per-question column counts that every parser uses for layout, and
 * rewrites each closed question's response list. Page state is shared: advancing to the next page
 * writes the new index into the RawData settings before refetching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.Exceptions;
using VelsaTix.Layout;
using VelsaTix.Export;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;
using VelsaTix.Analysis.XTab;
using Converter = MelveZo.Converter;

namespace VelsaTix.Analysis.RawData
{
    /// <summary>
    /// Static entry point: the factory methods at the end create definitions, settings and raw-data
    /// runs, and every implementation is a private nested class reached only through its interface.
    /// </summary>
    public static class RawDataFactory
    {
        #region classes

        /// <summary>
        /// Definition of a raw-data listing. Both constructors start from defaults taken from the
        /// context's factories; the XML constructor then overwrites only the parts whose child
        /// nodes are present.
        /// </summary>
        private class RawDataDefinition : IRawDataDefinition
        {
            #region attributes

            /// <summary>
            /// InitFromXml and InitWaves return early when this is null, so a definition built
            /// without a context keeps whatever the constructor's factories produced.
            /// </summary>
            private readonly IContext _context;
            private const string XmlTitle = "Title";
            private const string XmlQuestions = "Questions";

            #endregion

            #region constructors


            /// <summary>
            /// Gives every member a default: properties, settings and questions from their
            /// factories, the default tab style, an empty title and the default waves.
            /// PortfolioItemName is left null.
            /// </summary>
            public RawDataDefinition(IContext context)
            {
                _context = context;
                Properties = ItemPropertiesFactory.ForProfileDefinition(_context);
                Settings = XTabSettingsFactory.GetSettings(_context);
                Questions = QuestionFactory.GetCollection(_context);
                TabStyle = TabStyleFactory.GetDefaultTabStyle();
                Title = string.Empty;
                InitWaves();
            }


            /// <summary>
            /// Chains to the default constructor first, so any child node missing from the XML
            /// leaves the matching default in place.
            /// </summary>
            public RawDataDefinition(IContext context, XmlNode xmlDefinition, IPortfolioItemLoadingOptions loadingOptions, IXTabDefinitionContext definitionContext)
                : this(context)
            {
                InitFromXml(xmlDefinition, loadingOptions, definitionContext);
            }

            #endregion

            #region methods

            /// <summary>
            /// Dispatches on the element name of each direct child, so the order of children does
            /// not matter, unknown names are skipped, and a repeated name overwrites the earlier
            /// value. The loading options are looked up by "XTabSettings" and "TabStyle" for the
            /// two components that accept them.
            /// </summary>
            private void InitFromXml(XmlNode xmlDefinition, IPortfolioItemLoadingOptions loadingOptions, IXTabDefinitionContext definitionContext)
            {
                //If we don't have a context, we cannot do anything
                if (_context == null || _context.SurveySettings == null)
                    return;

                // Only direct children are inspected; deeper nodes are handled by the component
                // factories.
                for (int index = 0; index < xmlDefinition.ChildNodes.Count; index++)
                {
                    XmlNode xmlDefinitionNode = xmlDefinition.ChildNodes[index];
                    switch (xmlDefinitionNode.Name)
                    {
                        case XmlTitle:
                            Title = xmlDefinitionNode.InnerText;
                            break;
                        case XmlQuestions:
                            //For the <Questions> pre Xtab v1.1.0 (ie No table) or Xtab >= v1.1.0
                            IQuestionCollection rawDataQuestionCollection = GetQuestionsFromXml(xmlDefinitionNode, definitionContext);
                            // A <Questions> node without a nested <Questions> child yields null,
                            // so the default question collection is kept instead of being replaced
                            // by nothing.
                            if (rawDataQuestionCollection != null)
                                Questions = rawDataQuestionCollection;
                            break;
                        case "LSWU":
                            Properties = ItemPropertiesFactory.FromXml(_context, xmlDefinitionNode, definitionContext);
                            break;
                        case "Template":
                            Settings =
                                XTabSettingsFactory.GetSettings(_context, xmlDefinitionNode, loadingOptions["XTabSettings"], definitionContext);
                            break;
                        case "Style":
                            TabStyle = TabStyleFactory.GetTabStyle(_context, xmlDefinitionNode, loadingOptions["TabStyle"]);
                            break;
                        case "Waves":
                            Waves = WaveFactory.GetCollection(_context, xmlDefinitionNode);
                            break;
                    }
                }
            }

            /// <summary>
            /// Searches only the immediate children of the given node for one named Questions and
            /// builds the collection from the first match; returns null when none is found.
            /// </summary>
            private IQuestionCollection GetQuestionsFromXml(XmlNode node, IXTabDefinitionContext definitionContext)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == XmlQuestions)
                    {
                        return QuestionFactory.GetCollection(_context, node.ChildNodes[i], definitionContext);
                    }
                }
                return null;
            }

            /// <summary>
            /// Called only from the constructor; when the context is null, Waves stays null.
            /// </summary>
            private void InitWaves()
            {
                if (_context == null)
                    return;

                //Set default Waves
                Waves = WaveFactory.GetCollection(_context);
            }

            #endregion

            #region IRawAnalysisDefinition Members

            public string PortfolioItemName { get; set; }

            public string Title { get; set; }

            public IItemProperties Properties { get; set; }

            public ITabStyle TabStyle { get; set; }

            public IWaveCollection Waves { get; set; }

            public IXTabSettings Settings { get; set; }

            public IQuestionCollection Questions { get; set; }

            /// <summary>
            /// Serializes the definition as a JSON object. Title, level and sub-population go
            /// through AppendIfDifferent against string.Empty, 0 and -1. Questions, waves and
            /// settings go through AddInJSONBuilder so that empty results are left out. The tab
            /// style contributes only its Id. An empty builder yields string.Empty instead of its
            /// text.
            /// </summary>
            public string ToJSON(JSONQuestionSettings questionSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();

                builder.AppendIfDifferent("title", Title, string.Empty);
                AddInJSONBuilder(builder, "questions", Questions.ToJSON(questionSettings));
                builder.AppendIfDifferent("level", Properties.LevelId, 0);
                builder.AppendIfDifferent("subPopulation", Properties.SubPopulationId, -1);
                if (TabStyle != null)
                    builder.Append("tabStyle", TabStyle.Id);

                // Waves are written with ExcludedWaveIds set, and only when at least one wave
                // exists.
                if (Waves != null && Waves.Count > 0)
                {
                    JSONWavesSettings waveSettings = new JSONWavesSettings()
                                                         {ExcludedWaveIds = true};
                    AddInJSONBuilder(builder, "excludedWaves", Waves.ToJSON(waveSettings));
                }
                
                AddInJSONBuilder(builder, "settings", Settings.ToJSONRawData());

                builder.CloseObject();
                return (builder.IsEmpty) ? string.Empty : builder.ToString();
            }

            /// <summary>
            /// Writes the definition as a &lt;RawDataDef&gt; element, the same name exposed as
            /// XmlDefinition. The title is passed through Converter.HTMLEncode and becomes an empty
            /// &lt;Title/&gt; element when it equals string.Empty. The questions likewise become
            /// &lt;Questions/&gt; when the collection is empty. The remaining components write
            /// their own XML in a fixed order. InitFromXml matches children by name, so that order
            /// is not needed when reading back.
            /// </summary>
            public string ToXml()
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("<RawDataDef>");
                builder.Append("<Title");
                if (Title == string.Empty)
                    builder.Append("/>");
                else
                {
                    builder.Append(">");
                    builder.Append(Converter.HTMLEncode(Title));
                    builder.Append("</Title>");
                }

                builder.Append("<Questions");
                if (Questions.Count == 0)
                    builder.Append("/>");
                else
                {
                    builder.Append(">");
                    builder.Append(Questions.ToXml());
                    builder.Append("</Questions>");
                }


                //Serialize global Properties for this Xtab
                builder.Append(Properties.ToXml());

                //Serialize waves for this Xtab
                builder.Append(Waves.ToXml());

                //Serialize xTab settings for this Xtab
                builder.Append((Settings as IXmlTransformable).ToXml());
                builder.Append(TabStyle.ToXml());

                builder.Append("</RawDataDef>");
                return builder.ToString();
            }

            /// <summary>
            /// Builds a new definition on the same context, cloning properties, questions and
            /// settings through their own Clone methods and copying the title and portfolio item
            /// name. The tab style is fetched again by its Id from TabStyleFactory rather than
            /// cloned.
            /// </summary>
            public IRawDataDefinition Clone()
            {
                RawDataDefinition result = new RawDataDefinition(_context)
                {
                    PortfolioItemName = PortfolioItemName,
                    Properties = Properties.Clone(),
                    Questions = Questions.Clone(),
                    Settings = Settings.Clone(),
                    Title = Title
                };

                //Overwrite default TabStyle when necessary
                if (TabStyle != null)
                    result.TabStyle = TabStyleFactory.GetTabStyle(_context, TabStyle.Id);

                //Delete default Waves
                result.Waves.Clear();

                //Recreate Waves
                foreach (IWave wave in Waves)
                {
                    // The default waves from the constructor were cleared just above, so the clone
                    // ends up with exactly the waves enumerated from this definition.
                    result.Waves.Add(wave);
                }

                return result;
            }

            #endregion

            #region Xml Parsing

            #region IJSONTransformable Members

            /// <summary>
            /// Parameterless form used by IJSONTransformable; it delegates to ToJSON with a fixed
            /// JSONQuestionSettings built from null, true, false and false.
            /// </summary>
            public string ToJSON()
            {
                return ToJSON(new JSONQuestionSettings(null, true, false, false));
            }

            /// <summary>
            /// Skips values that serialize to nothing: an empty string, an empty array "[]" or an
            /// empty object "{}". Anything else, such as "[1,2]", is appended under the key.
            /// </summary>
            private static void AddInJSONBuilder(JSONBuilder builder, string key, string value)
            {
                if (value != string.Empty && value != "[]" && value != "{}")
                {
                    builder.Append(key, value, false);
                }
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Paging and output options for one raw-data run. The defaults are the first page (index
        /// 0), 200 interviews per page, no lazy loading and JSON output.
        /// </summary>
        private class RawDataSettings : IRawDataSettings
        {
            public RawDataSettings()
            {
                PageIndex = 0;
                PageSize = 200;
                LazyLoading = false;
                OutputFornat = eInterviewsFormat.JSON;
            }

            public int PageIndex { get; set; }
            public int PageSize { get; set; }
            public bool LazyLoading { get; set; }
            public eInterviewsFormat OutputFornat { get; set; }
        }

        #region Raw data result

        /// <summary>
        /// Walks the rows of one fetched page. Row i of the array is one interview, and column j
        /// holds the raw value for question j of the definition. Current builds a fresh
        /// RawDataResultItemCollection on every read, so a row is parsed again each time Current is
        /// accessed.
        /// </summary>
        private class RawDataResultEnumerator : IEnumerator<RawDataResultItemCollection>
        {
            private readonly IContext _context;
            private readonly IRawDataDefinition _definition;
            /// <summary>
            /// Page data; Dispose sets it to null, after which MoveNext returns false.
            /// </summary>
            private object[,] _data;

            /// <summary>
            /// Zero-based position of the page's first interview in the whole result. It is added
            /// to the row index to give each row's overall interview index.
            /// </summary>
            private readonly int _initialInterviewIndex = 0;
            /// <summary>
            /// Upper bound of the first dimension, or -1 when no data was given; MoveNext treats -1
            /// as an empty page.
            /// </summary>
            private int _lastIndex = -1;
            private int _currentIndex = -1;

            public RawDataResultEnumerator(IContext context, IRawDataDefinition definition, int initialInterviewIndex, object[,] data)
            {
                _context = context;
                _definition = definition;

                _initialInterviewIndex = initialInterviewIndex;
                _data = data;

                // GetUpperBound(0) is the last row index: a page of 200 rows gives 199.
                if (data != null)
                    _lastIndex = data.GetUpperBound(0);
            }

            public void Dispose()
            {
                _data = null;
                _currentIndex = -1;
                _lastIndex = 0;
            }

            /// <summary>
            /// Advances one row. For a page of 200 rows the 200th call still returns true (index
            /// 199) and the 201st returns false. Without data it always returns false.
            /// </summary>
            public bool MoveNext()
            {
                if (_data == null || _lastIndex == -1)
                    return false;

                _currentIndex++;
                return (_currentIndex <= _lastIndex);
            }

            public void Reset()
            {
                _currentIndex = -1;
            }

            /// <summary>
            /// Throws EnumeratorCurrentOutOfRange before the first MoveNext or after Reset.
            /// </summary>
            public RawDataResultItemCollection Current
            {
                get
                {
                    if (_currentIndex == -1)
                    {
                        throw new EnumeratorCurrentOutOfRange();
                    }
                    // The overall interview index adds the page offset: on page 2 with a page size
                    // of 200 the offset is 400, so row 5 becomes interview 405.
                    return new RawDataResultItemCollection(_context, _definition, _currentIndex, (_currentIndex + _initialInterviewIndex), _data);
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }
        }

        /// <summary>
        /// One question's answer for one interview, parsed from the raw cell value according to the
        /// kind of question.
        /// </summary>
        private class RawDataResultItem
        {
            private readonly IContext _context;
            public RawDataResultItem(IContext context, IQuestion question, int questionIndex, object data, bool isLast = false)
            {
                _context = context;
                Question = question;
                QuestionIndex = questionIndex;
                IsLast = isLast;
                Init(data);
            }

            /// <summary>
            /// Closed questions take precedence over the type switch. For the other questions, only
            /// numeric, open and date-time types are parsed, and the remaining listed types produce
            /// no parsed value here.
            /// </summary>
            private void Init(object data)
            {
                if (Question.IsClosed())
                {
                    InitClosedResponse(data);
                }
                else
                {
                    switch (Question.Type)
                    {
                        //We ignore compute & virtual questions.
                        case eQuestionType.Multiple:
                        case eQuestionType.Calculated:
                        case eQuestionType.Single:
                        case eQuestionType.Probability:
                        case eQuestionType.MultipleScaled:
                        case eQuestionType.LoopMultiple:
                        case eQuestionType.LoopCalculated:
                        case eQuestionType.LoopSingle:
                            break;
                        case eQuestionType.Numeric:
                        case eQuestionType.NumericDiscrete:
                        case eQuestionType.NumericIntervals:
                        case eQuestionType.LoopNumeric:
                        case eQuestionType.LoopNumericDiscrete:
                        case eQuestionType.LoopNumericIntervals:
                        case eQuestionType.NumericVariable:
                            InitNumericResponse(data);
                            break;
                        case eQuestionType.Open:
                        case eQuestionType.LoopOpen:
                            InitOpenEndedResponse(data);
                            break;
                            
                        case eQuestionType.DateTime:
                        case eQuestionType.LoopDateTime:
                            InitDateTimeResponse(data);
                            break;
                            
                        default:
                            break;
                    }
                }
            }
            /// <summary>
            /// The cell holds semicolon-separated zero-based indexes into Question.Responses, which
            /// GetMaxResponsesPerQuestion has already replaced by the question's full response
            /// list. Each part must parse as an integer, because Convert.ToInt32 throws
            /// FormatException otherwise.
            /// </summary>
            private void InitClosedResponse(object data)
            {
                Type = RawDataItemType.Closed;
                ClosedResponses =
                    QuestionFactory.GetResponseCollection(_context);

                //Parse responses from the data string
                string[] strResponseIndexes = data.ToString().Split(';');

                // Indexes not below the response count are dropped. Example: with five responses,
                // "0;3;9" keeps responses 0 and 3 and skips 9.
                foreach (int responseIndex in
                        from strIndex in strResponseIndexes
                        select Convert.ToInt32(strIndex) into rIndex
                        where rIndex < Question.Responses.Count
                        select rIndex)
                {
                    ClosedResponses.Add(Question.Responses[responseIndex]);
                }
            }

            /// <summary>
            /// Parsed with the invariant culture, so the string "3.5" reads as 3.5 whatever the
            /// thread culture; the parsers compare this value against their replacement thresholds.
            /// </summary>
            private void InitNumericResponse(object data)
            {
                Type = RawDataItemType.Numeric;
                NumericResponse = Convert.ToDouble(data, CultureInfo.InvariantCulture);
            }

            private void InitOpenEndedResponse(object data)
            {
                Type = RawDataItemType.Open;
                OpenEndedResponse = data.ToString();
            }

            /// <summary>
            /// Keeps the raw number in NumericResponse for the parsers' threshold checks. Positive
            /// values are converted as an OLE Automation date; zero and negative values become
            /// DateTime.MinValue.
            /// </summary>
            private void InitDateTimeResponse(object data)
            {
                Type = RawDataItemType.DateTime;
                NumericResponse = Convert.ToDouble(data, CultureInfo.InvariantCulture);
                DateTimeResponse = ((NumericResponse > 0) ? DateTime.FromOADate(NumericResponse) : DateTime.MinValue);
            }

            /// <summary>
            /// Get question from portfolio.
            /// Not real context: It is a clone of the Interpreted definition
            /// </summary>
            public IQuestion Question { get; private set; }

            public int QuestionIndex { get; private set; }
            public bool IsLast { get; private set; }

            /// <summary>
            /// Returns the first non-empty text among Caption, ShortCaption, LongCaption and
            /// Shortcut, in that order. Both table renderers repeat the same chain for their
            /// headers.
            /// </summary>
            public string GetQuestionCaption()
            {
                string caption = Question.Caption;
                if (string.IsNullOrEmpty(caption))
                {
                    caption = Question.ShortCaption;
                    if (string.IsNullOrEmpty(caption))
                    {
                        caption = Question.LongCaption;
                    }
                    if (string.IsNullOrEmpty(caption))
                    {
                        caption = Question.Shortcut;
                    }
                }
                return caption;
            }

            public RawDataItemType Type { get; private set; }

            public IResponseCollection ClosedResponses { get; private set; }

            public string OpenEndedResponse { get; private set; }

            public double NumericResponse { get; private set; }

            public DateTime DateTimeResponse { get; private set; }
        }

        /// <summary>
        /// Result of one Execute. It holds the current page of data, the counts and the interpreted
        /// title, and it fetches further pages through the owning RawData. Each rendering method
        /// creates a parser over a new enumerator of the current page.
        /// </summary>
        private class RawDataResult : IRawDataResult
        {
            #region attributes

            private readonly IContext _context;

            private readonly IRawDataDefinition _definition;
            private readonly IRawDataSettings _settings;

            /// <summary>
            /// Replaced by GetNextEnumerator when the next page is fetched.
            /// </summary>
            private object[,] _data;

            private readonly ISubPopulation _subPopulation;
            private readonly ILoopLevel _level;

            /// <summary>
            /// Owner used to fetch later pages. Its Settings object is the one whose PageIndex
            /// GetNextEnumerator advances, and it is the same object read into _settings.
            /// </summary>
            private readonly RawData _rawData;

            #endregion

            #region constructors

            /// <summary>
            /// The sub-population and loop level are resolved here, before the title is
            /// interpreted, because Interpret reads both.
            /// </summary>
            public RawDataResult(IContext context, RawData rawData, IList<int> maxResponsesPerQuestion, int interviewCount, object[,] data)
            {
                _context = context;
                _rawData = rawData;

                _definition = rawData.Definition;
                _settings = rawData.Settings;

                MaxResponsesPerQuestion = maxResponsesPerQuestion;
                CurrentPageIndex = _settings.PageIndex;

                InterviewsCount = interviewCount;
                _data = data;

                //Load sub population by id defined in _definition
                _subPopulation = _definition.Properties.GetSubPopulation();

                //Load loop level by id defined in _definition
                ILoopLevelCollection loopLevels = LoopLevelFactory.GetCollection(_context);
                // A negative level id is treated as level 0, as in RawData.GetData. The first loop
                // level with that id is kept, and _level stays null when none matches.
                int levelId = _definition.Properties.LevelId;
                if (levelId < 0)
                    levelId = 0;

                foreach (ILoopLevel level in loopLevels.Where(level => level.Id == levelId))
                {
                    _level = level;
                    break;
                }

                // Title stays null when the definition title is empty; the parsers test it with
                // IsNullOrEmpty.
                if (!string.IsNullOrEmpty(_definition.Title))
                {
                    Title = Interpret(_definition.Title);
                }

                // Ceiling division: 450 interviews with a page size of 200 give 450 / 200 = 2 with
                // remainder 50, so PageCount is 3. With no interviews or a page size of 0 it stays
                // 0.
                if (InterviewsCount > 0 && _settings.PageSize > 0)
                {
                    PageCount = InterviewsCount / _settings.PageSize;
                    if ((InterviewsCount % _settings.PageSize) > 0)
                    {
                        PageCount += 1;
                    }
                }
            }

            #endregion

            #region methods

            /// <summary>
            /// Starts at the current page's first interview: page index 2 with page size 200 gives
            /// 400.
            /// </summary>
            private RawDataResultEnumerator GetEnumerator()
            {
                int initialInterviewIndex = CurrentPageIndex*_settings.PageSize;
                return new RawDataResultEnumerator(_context, _definition, initialInterviewIndex, _data);
            }

            /// <summary>
            /// Replaces case-insensitive placeholders in the title. ??sp?? becomes the
            /// sub-population name, and ??spd?? its description, or the name when the description
            /// is empty. ??l?? becomes the loop level caption and ??b?? the total interview count.
            /// Placeholders whose source is null are left unchanged. Example: "Base: ??B??" with
            /// 450 interviews becomes "Base: 450".
            /// </summary>
            private string Interpret(string text)
            {
                string result = text;

                // ??SP?? OR PopulationName => Sub population id in AllStats !!
                if (_subPopulation != null)
                {
                    // The ??sp?? pattern does not match ??spd??, because it needs "??" right after
                    // "sp", so running it first leaves ??spd?? intact for the next pattern.
                    var tmp = new Regex("\\?\\?sp\\?\\?", RegexOptions.IgnoreCase);
                    result = tmp.Replace(result, _subPopulation.Name);

                    tmp = new Regex("\\?\\?spd\\?\\?", RegexOptions.IgnoreCase);
                    result = tmp.Replace(result, !String.IsNullOrEmpty(_subPopulation.Description) ? _subPopulation.Description : _subPopulation.Name);
                }

                if (_level != null)
                {
                    var tmp = new Regex("\\?\\?l\\?\\?", RegexOptions.IgnoreCase);
                    result = tmp.Replace(result, _level.Caption);
                }

                // ??B?? OR Base => Interview Count
                {
                    var tmp = new Regex("\\?\\?b\\?\\?", RegexOptions.IgnoreCase);
                    result = tmp.Replace(result, InterviewsCount.ToString(CultureInfo.InvariantCulture));
                }

                return result;
            }

            /// <summary>
            /// Moves to the next page. It returns null once the last page has been served: with 3
            /// pages, the call made while on index 2 stops. Otherwise it stores the new index,
            /// refetches through RawData.GetData and returns an enumerator positioned before the
            /// first row of that page, or null when the fetch fails.
            /// </summary>
            public RawDataResultEnumerator GetNextEnumerator()
            {
                int pageIndex = CurrentPageIndex + 1;
                if (pageIndex >= PageCount)
                    return null;

                CurrentPageIndex = pageIndex;
                // GetData reads the page index from these settings, so this assignment must happen
                // before the fetch.
                _rawData.Settings.PageIndex = pageIndex;
                _data = _rawData.GetData();

                return (_data == null) ? null : GetEnumerator();
            }
            #endregion

            #region IRawAnalysisResult Members

            /// <summary>
            /// Picks the renderer from OutputFornat: HTML produces the table markup wrapped in
            /// JSON, and any other value gives the plain JSON listing.
            /// </summary>
            public string ToJSON()
            {
                if (_settings.OutputFornat == eInterviewsFormat.HTML)
                    return ResultToHTML();
                
                //Default formating
                return ResultToJSON();
            }
            #endregion

            public string Title { get; private set; }

            public int CurrentPageIndex { get; private set; }
            public int PageCount { get; private set; }

            public int InterviewsCount { get; private set; }

            /// <summary>
            /// One entry per definition question, in question order: the number of columns that
            /// question's responses need.
            /// </summary>
            public IList<int> MaxResponsesPerQuestion { get; private set; }

            public string ResultToJSON()
            {
                var parser = new RawDataResultParserToJSON(this, _definition, _settings, GetEnumerator());
                return parser.GetOutput().ToString();
            }

            public string ResultToHTML()
            {
                var parser = new RawDataResultParserToHtml(this, _definition, _settings, GetEnumerator());
                return parser.GetOutput().ToString();
            }

            /// <summary>
            /// The parser is passed to the table as its IExportDataStreamReader, so the rows come
            /// from its Read method. Read can pull in later pages, which advances CurrentPageIndex.
            /// </summary>
            public IExportDataTable ResultToDataTable(ExportSettings exportSettings, string pageName = "")
            {
                var parser = new RawDataResultParserToDataTable(this, _definition, exportSettings, _settings, GetEnumerator(), pageName);
                return (IExportDataTable)parser.GetOutput();
            }
        }

        /// <summary>
        /// The answers of one interview, one item per definition question in the same order. The
        /// last item is flagged IsLast so the HTML renderer can close the row border. Index is the
        /// row within the page, and InterviewIndex is the zero-based position in the whole result.
        /// </summary>
        private sealed class RawDataResultItemCollection : BasicListBase<RawDataResultItem>
        {
            public RawDataResultItemCollection(IContext context, IRawDataDefinition definition, int index, int interviewIndex, object[,] data)
            {
                InterviewIndex = interviewIndex;
                Index = index;
                for (int questionIndex = 0; questionIndex < definition.Questions.Count; questionIndex++)
                {
                    // The raw value for question j of this interview is column j of the row, so
                    // the array columns must follow the definition's question order.
                    Add(new RawDataResultItem(context, definition.Questions[questionIndex], questionIndex, data[index, questionIndex], (questionIndex == (definition.Questions.Count - 1))));
                }
            }

            public int Index { get; private set; }
            public int InterviewIndex { get; private set; }
        }

        /// <summary>
        /// Shared state for the three renderers. Each parser consumes the enumerator it is given,
        /// so a second GetOutput call on the same parser finds it already exhausted.
        /// </summary>
        private abstract class RawDataResultParserBase : IRawDataResultParser
        {
            protected readonly RawDataResult Result;
            protected readonly IRawDataDefinition Definition;
            protected readonly IRawDataSettings Settings;
            protected RawDataResultEnumerator Enumerator;
            protected string PageName;
            
            //Should be overwritten by inheritant classes
            public abstract object GetOutput();

            //Should be overwritten by inheritant classes
            protected abstract string GetInterviews();

            protected RawDataResultParserBase(RawDataResult result, IRawDataDefinition definition, IRawDataSettings settings, RawDataResultEnumerator enumerator, string pageName = "")
            {
                Result = result;
                Definition = definition;
                Settings = settings;
                Enumerator = enumerator;
                PageName = pageName;
            }

            /// <summary>
            /// Wraps the listing in a JSON object with total, totalPages, the title when present,
            /// and the interviews value that each subclass formats in GetInterviews.
            /// </summary>
            protected JSONBuilder GetJSONBuilder()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("total", Result.InterviewsCount);
                builder.Append("totalPages", Result.PageCount);
                if (!string.IsNullOrEmpty(Result.Title))
                {
                    builder.Append("title", Result.Title);
                }
                builder.Append("interviews", GetInterviews(), false);
                builder.CloseObject();
                return builder;
            }


        }

        /// <summary>
        /// Renders the listing as an export data table pulled row by row through Read. The rows
        /// come in a fixed order: the portfolio item name as title, a blank row, the interpreted
        /// result title, a blank row, the question header, then one row per interview across all
        /// remaining pages.
        /// </summary>
        private class RawDataResultParserToDataTable : RawDataResultParserBase, IExportDataStreamReader
        {
            private readonly IExportDataTable _output;
            private readonly ICSSBorder _defaultBorder;
            private readonly ExportSettings _exportSettings;

            /// <summary>
            /// Progress flags for Read; each section is emitted once, and the flags are never
            /// reset.
            /// </summary>
            private bool _hasReadTitle;
            private bool _hasReadTitleBreak;
            private bool _hasReadSubTitle;
            private bool _hasReadSubTitleBreak;
            private bool _hasReadTableHeader;

            /// <summary>
            /// Maps CSS text to a CSSSelector so identical formatting reuses one named style. Names
            /// are style0, style1 and so on, numbered by the cache size at insertion.
            /// </summary>
            private readonly Hashtable _stylesCache = new Hashtable();

            public RawDataResultParserToDataTable(RawDataResult result, IRawDataDefinition definition, ExportSettings exportSettings, IRawDataSettings settings, RawDataResultEnumerator enumerator, string pageName = "")
                : base(result, definition, settings, enumerator, pageName)
            {
                _exportSettings = exportSettings;
                string name = PageName;
                if (string.IsNullOrEmpty(name))
                {
                    // With NumerationStartAt 0 the table is named "Page 1".
                    name = string.Format("Page {0}", _exportSettings.NumerationStartAt + 1);
                }

                _output = ExportDataTableFactory.GetDataTable(name, this);
                _output.Title = result.Title;

                // One-pixel solid black border shared by header and data cells.
                _defaultBorder = new CSSBorder()
                                     {
                                         Size = 1,
                                         HexaColor = "#000000",
                                         Type = "solid"
                                     };
            }

            //Should be overwritten by inheritant classes
            public override object GetOutput()
            {
                return _output;
            }

            /// <summary>
            /// Returns one row per call, or null once everything has been read. Each step runs only
            /// when no earlier step produced a row, so the sections come out in order. Example:
            /// with no portfolio item name, ReadTitle returns null and also marks the title break
            /// as read, so the first call goes straight to the subtitle.
            /// </summary>
            public IExportDataRow Read()
            {
                IExportDataRow row = null;

                if (!_hasReadTitle)
                    row = ReadTitle();

                if (row == null && !_hasReadTitleBreak)
                {
                    row = GetEmptyRow();
                    _hasReadTitleBreak = true;
                }

                if (row == null && !_hasReadSubTitle)
                    row = ReadSubTitle();

                if (row == null && !_hasReadSubTitleBreak)
                {
                    row = GetEmptyRow();
                    _hasReadSubTitleBreak = true;
                }

                if (row == null && !_hasReadTableHeader)
                    row = ReadTableHeader();

                if (row == null && Enumerator.MoveNext())
                    row = ReadTableRow(Enumerator.Current);

                // When the current page has no more rows, the result fetches the next page; a null
                // enumerator from GetNextEnumerator ends the stream.
                if (row == null)
                {
                    Enumerator = Result.GetNextEnumerator();
                    if (Enumerator != null && Enumerator.MoveNext())
                        row = ReadTableRow(Enumerator.Current);
                }

                return row;
            }

            private IExportDataRow GetEmptyRow()
            {
                return _output.NewRow();
            }

            /// <summary>
            /// Marks the title as read before returning. With an empty portfolio item name it also
            /// marks the break as read, so no blank row follows a missing title.
            /// </summary>
            private IExportDataRow ReadTitle()
            {
                _hasReadTitle = true;

                if (string.IsNullOrEmpty(Definition.PortfolioItemName))
                {
                    _hasReadTitleBreak = true;
                    return null;
                }

                IExportDataRow row = _output.NewRow();
                IExportDataCell cell = ExportDataTableFactory.GetCell(Definition.PortfolioItemName);
                cell.CSSStyles.Name = "Title";
                cell.CSSStyles.Font.Size = 16;
                cell.CSSStyles.Font.IsBold = true;
                row.Add(cell);
                return row;
            }

            /// <summary>
            /// The interpreted title is passed through Converter.HTMLDecode for the table. An empty
            /// title is skipped together with its break row, as in ReadTitle.
            /// </summary>
            private IExportDataRow ReadSubTitle()
            {
                _hasReadSubTitle = true;
                if (string.IsNullOrEmpty(Result.Title))
                {
                    _hasReadSubTitleBreak = true;
                    return null;
                }

                IExportDataRow row = _output.NewRow();
                string title = Converter.HTMLDecode(Result.Title);
                IExportDataCell cell = ExportDataTableFactory.GetCell();
                cell.CSSStyles.Name = "SubTitle";
                cell.CSSStyles.Font.Size = 15;
                cell.CSSStyles.Font.IsBold = true;
                cell.Value = title;
                row.Add(cell);
                return row;
            }

            /// <summary>
            /// Writes one header cell per question spanning MaxResponsesPerQuestion columns, so
            /// closed multiple questions span as many columns as BuildTableCell later fills.
            /// </summary>
            private IExportDataRow ReadTableHeader()
            {
                _hasReadTableHeader = true;
                IExportDataRow row = _output.NewRow();

                for (int index = 0; index < Definition.Questions.Count; index++)
                {
                    IQuestion question = Definition.Questions[index];
                    string caption = question.Caption;
                    if (string.IsNullOrEmpty(caption))
                    {
                        caption = question.ShortCaption;
                        if (string.IsNullOrEmpty(caption))
                        {
                            caption = question.LongCaption;
                        }
                        if (string.IsNullOrEmpty(caption))
                        {
                            caption = question.Shortcut;
                        }

                        // Decoding applies only when a fallback caption was used; a non-empty
                        // Caption is written unchanged.
                        caption = Converter.HTMLDecode(caption);
                    }
                    
                    IExportDataCell cell = ExportDataTableFactory.GetCell(caption);
                    // Unlike the HTML header, the span here does not depend on ResponsesSeparator.
                    cell.Colspan = Result.MaxResponsesPerQuestion[index];
                    cell.CSSStyles.Name = "Header";
                    cell.CSSStyles.Borders.Top = _defaultBorder;
                    cell.CSSStyles.Borders.Left = _defaultBorder;
                    cell.CSSStyles.Borders.Right = _defaultBorder;
                    cell.CSSStyles.Borders.Bottom = _defaultBorder;
                    
                    // The question's formatting is merged in as a cached named selector; empty CSS
                    // text adds nothing.
                    string strStyle = question.Formatting.ToCSSStyle(false);
                    if (strStyle.Length > 0)
                    {
                        if (!_stylesCache.ContainsKey(strStyle))
                        {
                            string styleName = "style" + _stylesCache.Count.ToString();
                            _stylesCache.Add(strStyle, new CSSSelector(styleName, strStyle));
                        }
                        CSSSelector cssStyle = ((CSSSelector)_stylesCache[strStyle]);
                        cell.CSSStyles.Merge(cssStyle);
                    }

                    row.Add(cell);
                }
                return row;
            }

            /// <summary>
            /// One cell or group of cells per question, in the order of the interview's items.
            /// </summary>
            private IExportDataRow ReadTableRow(RawDataResultItemCollection interview)
            {
                IExportDataRow row = _output.NewRow();
                foreach (RawDataResultItem resultItem in interview)
                {
                    BuildTableCell(row, resultItem);
                }
                return row;
            }

            /// <summary>
            /// Appends this item's cells to the row. Closed answers give one cell per chosen
            /// response, then empty cells up to the question's maximum, so the columns line up with
            /// the header span. Answers of the other kinds always give a single cell.
            /// </summary>
            private void BuildTableCell(IExportDataRow row, RawDataResultItem item)
            {
                IMergeOptionsRawData options = Definition.Settings.MergeOptions.RawData;

                switch (item.Type)
                {
                    case RawDataItemType.Closed:
                        {
                            // When DisplayValue is Value, the response Index is shown and styled
                            // as a right-aligned number; otherwise the decoded caption is shown as
                            // text.
                            string styleName = (options.DisplayValue == eRawDataDisplayValue.Value) ? "DataNumber" : "DataText";

                            foreach (IResponse response in item.ClosedResponses)
                            {
                                IExportDataCell valueCell = CreateNewCell(styleName);
                                //Set cell value
                                if (options.DisplayValue == eRawDataDisplayValue.Value)
                                {
                                    valueCell.Value = response.Index;
                                }
                                else
                                {
                                    valueCell.Value = Converter.HTMLDecode(response.Caption);
                                }

                                string strStyle = response.Formatting.ToCSSStyle(false);
                                if (strStyle.Length > 0)
                                {
                                    if (!_stylesCache.ContainsKey(strStyle))
                                    {
                                        string newStyleName = "style" + _stylesCache.Count.ToString();
                                        _stylesCache.Add(strStyle, new CSSSelector(newStyleName, strStyle));
                                    }
                                    CSSSelector cssStyle = ((CSSSelector)_stylesCache[strStyle]);
                                    valueCell.CSSStyles.Merge(cssStyle);
                                }

                                row.Add(valueCell);
                            }

                            // Example: with a maximum of 4 and one chosen response, three empty
                            // cells are added after the value cell.
                            int maxResponsesPerQuestion = Result.MaxResponsesPerQuestion[item.QuestionIndex];
                            for (int rIndex = item.ClosedResponses.Count; rIndex < maxResponsesPerQuestion; rIndex++)
                            {
                                IExportDataCell emptyCell = CreateNewCell(styleName);
                                row.Add(emptyCell);
                            }

                            break;
                        }
                    case RawDataItemType.Numeric:
                        {
                            IExportDataCell valueCell = CreateNewCell("DataNumber");
                            // Values at or below -999999.99 take ReplaceNumericNABy, and values
                            // above that but at or below -888888.88 take ReplaceNumericDKBy. The
                            // -999999.99 test must come first, because those values also satisfy
                            // the second test.
                            if (item.NumericResponse <= -999999.99)
                            {
                                valueCell.Value = options.ReplaceNumericNABy;
                            }
                            else if (item.NumericResponse <= -888888.88)
                            {
                                valueCell.Value = options.ReplaceNumericDKBy;
                            }
                            else
                            {
                                valueCell.Value = item.NumericResponse;
                            }

                            row.Add(valueCell);
                            break;
                        }
                    // Uses the same thresholds as numeric answers. A regular value is stored as
                    // its raw OLE Automation number, with DateTimeFormat set as the cell format.
                    case RawDataItemType.DateTime:
                        {
                            IExportDataCell valueCell = CreateNewCell("DataDateTime");
                            if (item.NumericResponse <= -999999.99)
                            {
                                valueCell.Value = options.ReplaceDateTimeNABy;
                            }
                            else
                                if (item.NumericResponse <= -888888.88)
                                {
                                    valueCell.Value = options.ReplaceDateTimeDKBy;
                                }
                                else
                                {
                                    valueCell.Value = item.NumericResponse;
                                    valueCell.Format = options.DateTimeFormat;
                                }

                            row.Add(valueCell);
                            break;
                        }
                    // Open text is passed through Converter.HTMLDecode before export.
                    case RawDataItemType.Open:
                        {
                            IExportDataCell valueCell = CreateNewCell("DataText");
                            valueCell.Value = Converter.HTMLDecode(item.OpenEndedResponse);
                            row.Add(valueCell);
                            break;
                        }
                }
                
            }

            /// <summary>
            /// Every data cell starts with an empty string value and with left, right and bottom
            /// borders; no top border is set here. An empty style name leaves the style unnamed.
            /// </summary>
            private IExportDataCell CreateNewCell(string styleName)
            {
                IExportDataCell valueCell = ExportDataTableFactory.GetCell();
                valueCell.Value = string.Empty;
                if (styleName != string.Empty)
                {
                    valueCell.CSSStyles.Name = styleName;
                    // Only "DataNumber" cells are right-aligned.
                    if (styleName == "DataNumber")
                        valueCell.CSSStyles.Font.Align = (int)CSSFont.eHorizontalAlign.Right;
                }

                //Set cell border
                valueCell.CSSStyles.Borders.Left = _defaultBorder;
                valueCell.CSSStyles.Borders.Right = _defaultBorder;
                valueCell.CSSStyles.Borders.Bottom = _defaultBorder;
                return valueCell;
            }
            /// <summary>
            /// Returns an empty string: GetOutput here returns the table rather than the JSON
            /// wrapper, so no interview text is needed.
            /// </summary>
            protected override string GetInterviews()
            {
                return "";
            }
        }

        /// <summary>
        /// Renders the page as an HTML table, returned as a quoted, escaped string inside the JSON
        /// wrapper from GetJSONBuilder.
        /// </summary>
        private class RawDataResultParserToHtml : RawDataResultParserBase
        {
            public RawDataResultParserToHtml(RawDataResult result, IRawDataDefinition definition, IRawDataSettings settings, RawDataResultEnumerator enumerator, string pageName = "")
                : base(result, definition, settings, enumerator, pageName)
            {
            }

            //Should be overwritten by inheritant classes
            public override object GetOutput()
            {
                return GetJSONBuilder().ToString();
            }

            protected override string GetInterviews()
            {
                StringBuilder builder = new StringBuilder();

                // With lazy loading, the table shell and header are sent only with the first page,
                // and later pages return only their <tr> rows. Without lazy loading, every page is
                // a complete table.
                if (Result.CurrentPageIndex == 0 || !Settings.LazyLoading)
                {
                    string tabStyleClassName = Definition.TabStyle != null ? " " + Definition.TabStyle.RootClassName : "";
                    builder.AppendFormat("<table border=\"0\" class=\"{0}{1}\">", ClassName.Table, tabStyleClassName);
                    builder.Append(GetHTMLTableHeader());
                    builder.Append("<tbody>");
                }
                // Consumes the rest of the enumerator, so only rows of the current page are
                // included.
                while (Enumerator.MoveNext())
                {
                    builder.Append(GetHTMLTableRow(Enumerator.Current));
                }

                if (Result.CurrentPageIndex == 0 || !Settings.LazyLoading)
                {
                    builder.Append("</tbody>");
                    builder.Append("</table>");
                }
                // The markup is escaped with JSONBuilder.EscapeJavascript and quoted, so it can be
                // placed as a JSON string value.
                return "\"" + JSONBuilder.EscapeJavascript(builder.ToString()) + "\"";
            }

            /// <summary>
            /// Builds the optional caption from the interpreted title (markup passed through
            /// Converter.RemoveHTML), a colgroup, and a header row whose first cell sits above the
            /// interview numbers.
            /// </summary>
            private string GetHTMLTableHeader()
            {
                string caption = "";
                if (!string.IsNullOrEmpty(Result.Title))
                {
                    caption = "<caption><p>" + Converter.RemoveHTML(Result.Title, false) + "</p></caption>";
                }
                StringBuilder colgroup = new StringBuilder();
                colgroup.Append("<colgroup>");

                // The first col is for the interview number column; each question then adds one
                // col per column it spans.
                colgroup.AppendFormat("<col class=\"{0}\" />", ClassName.Colgroup.FirstCol);
                StringBuilder header = new StringBuilder();
                header.Append("<thead><tr>");
                header.AppendFormat("<th class=\"{0} {1} {2}\"><span>&nbsp;</span></th>", ClassName.FirstCell.Text, ClassName.FirstCell.BottomBorder, ClassName.FirstCell.RightBorder);

                for (int index = 0; index < Definition.Questions.Count; index++)
                {
                    IQuestion question = Definition.Questions[index];
                    string questionCaption = question.Caption;
                    if (string.IsNullOrEmpty(questionCaption))
                    {
                        questionCaption = question.ShortCaption;
                        if (string.IsNullOrEmpty(questionCaption))
                        {
                            questionCaption = question.LongCaption;
                        }
                        if (string.IsNullOrEmpty(questionCaption))
                        {
                            questionCaption = question.Shortcut;
                        }
                    }

                    questionCaption = Converter.RemoveHTML(questionCaption, false);

                    string attributes = "";
                    int colspan = 1;
                    // A question spans several columns only when responses are separated into
                    // columns and it can hold more than one response. With any other separator,
                    // every question takes one column.
                    if (Definition.Settings.MergeOptions.RawData.ResponsesSeparator == "column" && Result.MaxResponsesPerQuestion[index] > 1)
                    {
                        colspan = Result.MaxResponsesPerQuestion[index];
                    }

                    if (colspan > 1)
                    {
                        attributes = string.Format(" colspan=\"{0}\"", colspan);
                    }

                    string strStyle = question.Formatting.ToCSSStyle(false);
                    if (strStyle.Length > 0)
                        attributes = attributes + " style=\"" + strStyle + "\"";

                    // The last question header gets the closing right-border class.
                    var colQuestClassName = (index < (Definition.Questions.Count - 1)) ? ClassName.QuestionHeader.RightBorder : ClassName.QuestionHeader.LastRightBorder;
                    header.AppendFormat("<th class=\"{2} {3} {4}\"{1}><span>{0}</span></th>", questionCaption, attributes, ClassName.QuestionHeader.Text, ClassName.QuestionHeader.BottomBorder, colQuestClassName);
                    for (int colspanCount = 0; colspanCount < colspan; colspanCount++)
                    {
                        colgroup.AppendFormat("<col class=\"{0}\" />", ClassName.Colgroup.RegularCol);
                    }


                }
                colgroup.Append("</colgroup>");
                header.Append("</tr></thead>");

                return caption + colgroup + header;
            }

            /// <summary>
            /// Starts each row with a header cell showing the 1-based interview number, followed by
            /// one &lt;td&gt; per question.
            /// </summary>
            private string GetHTMLTableRow(RawDataResultItemCollection interview)
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("<tr>");

                int interviewIndex = interview.InterviewIndex + 1;
                // The bottom border closes the table on the last interview overall, or, without
                // lazy loading, on the last row of a full page: with page size 200 that is Index
                // 199.
                string rowBorderClassName = (interviewIndex == Result.InterviewsCount || (!Settings.LazyLoading && interview.Index == Settings.PageSize - 1)) ?
                                        ClassName.RowHeader.LastBottomBorder :
                                        ClassName.RowHeader.BottomBorder;

                // Odd/even striping follows the 1-based number, so the first interview is odd.
                string rowClassName = (interviewIndex % 2 == 0) ? ClassName.RowHeader.Even : ClassName.RowHeader.Odd;
                builder.AppendFormat("<th class=\"{1} {2} {3} {4}\"><span>{0}</span></th>",
                                    interviewIndex,
                                    ClassName.RowHeader.Text,
                                    rowBorderClassName,
                                    ClassName.RowHeader.RightBorder,
                                    rowClassName);

                foreach (RawDataResultItem responseCollection in interview)
                {
                    builder.Append(GetHTMLTableCells(interview, responseCollection));
                }
                builder.Append("</tr>");
                return builder.ToString();
            }

            /// <summary>
            /// Builds the &lt;td&gt; for one item; the class names computed first apply to the
            /// outer &lt;td&gt;. For closed answers, ResponsesSeparator "column" splits the
            /// responses into separate cells and "line" wraps each in a paragraph. Any other text
            /// joins them literally, so ", " gives "A, B".
            /// </summary>
            private string GetHTMLTableCells(RawDataResultItemCollection interview, RawDataResultItem item)
            {
                IMergeOptionsRawData options = Definition.Settings.MergeOptions.RawData;

                StringBuilder cells = new StringBuilder();
                int interviewIndex = interview.InterviewIndex + 1;

                string cellClassName = ClassName.DataCell.Text;
                string cellBorderClassName = ClassName.DataCell.RightBorder;
                string rowBorderClassName = ClassName.DataCell.BottomBorder;
                string rowClassName = (interviewIndex % 2 == 0) ? ClassName.DataCell.Even : ClassName.DataCell.Odd;

                if (item.IsLast)
                {
                    cellBorderClassName = ClassName.DataCell.LastRightBorder;
                }

                // Uses the same last-row rule as the row header, so the number cell and the data
                // cells of one row share their bottom border.
                if (interviewIndex == Result.InterviewsCount || (!Settings.LazyLoading && interview.Index == Settings.PageSize - 1))
                {
                    rowBorderClassName = ClassName.DataCell.LastBottomBorder;
                }

                string value;
                switch (item.Type)
                {
                    case RawDataItemType.Closed:
                        {
                            // True when DisplayValue is Caption, in which case each response shows
                            // its caption; otherwise it shows its Index.
                            bool displayValue = options.DisplayValue == eRawDataDisplayValue.Caption;
                            bool bRepeat = (options.ResponsesSeparator == "column");
                            bool bRow = (options.ResponsesSeparator == "line");

                            int max = Result.MaxResponsesPerQuestion[item.QuestionIndex];

                            string responseSeparator = "";
                            string responseTemplate = "<span{1}>{0}</span>";
                            string responseBorder = ClassName.DataCell.MultipleRightBorder;

                            // Response indexes are styled as numbers only when each stands alone
                            // in its cell or line: single-response questions, line separation or
                            // column separation.
                            if (options.DisplayValue == eRawDataDisplayValue.Value && (max == 1 | bRow | bRepeat))
                            {
                                cellClassName = ClassName.DataCell.Number;
                            }

                            // For column separation the separator itself closes the current <td>
                            // and opens the next, so the outer <td> format string ends up wrapping
                            // the whole run of cells.
                            if (bRepeat)
                            {
                                responseSeparator = string.Format("</td><td class=\"{0} {1} {2} {3}\">", cellClassName, rowBorderClassName, responseBorder, rowClassName);
                            }
                            else if (bRow)
                            {
                                // Each response becomes its own paragraph, and the separator stays
                                // empty.
                                responseTemplate = string.Format("<p>{0}</p>", responseTemplate);
                            }
                            else
                            {
                                // Any other separator text is inserted verbatim between responses.
                                responseSeparator = options.ResponsesSeparator;
                            }

                            for (int responsesIndex = 0; responsesIndex < item.ClosedResponses.Count; responsesIndex++)
                            {
                                // The cell opened before the last column takes the question's
                                // closing right border instead of the response border.
                                if (bRepeat && responsesIndex == max - 1)
                                {
                                    responseBorder = cellBorderClassName;
                                    responseSeparator = string.Format("</td><td class=\"{0} {1} {2} {3}\">", cellClassName, rowBorderClassName, responseBorder, rowClassName);
                                }

                                // No separator precedes the first response, because cells stays
                                // empty until then.
                                if (cells.Length > 0)
                                    cells.Append(responseSeparator);

                                IResponse response = item.ClosedResponses[responsesIndex];

                                string responseStyle = response.Formatting.ToCSSStyle(false);
                                if (!String.IsNullOrEmpty(responseStyle)) responseStyle = string.Format(" style=\"{0}\"", responseStyle);

                                string responseCaption = displayValue ? response.Caption : response.Index.ToString(CultureInfo.InvariantCulture);

                                responseCaption = Converter.RemoveHTML(responseCaption, false);
                                cells.AppendFormat(responseTemplate, responseCaption, responseStyle);
                            }

                            // Pads with non-breaking spaces up to the maximum. Example: with max 3
                            // and one response, the response is written, then a cell with the
                            // response border, then a last cell with the question border.
                            if (bRepeat && max > item.ClosedResponses.Count)
                            {
                                for (int responsesIndex = item.ClosedResponses.Count; responsesIndex < max; responsesIndex++)
                                {
                                    if (responsesIndex == max - 1)
                                    {
                                        responseBorder = cellBorderClassName;
                                        responseSeparator = string.Format("</td><td class=\"{0} {1} {2} {3}\">", cellClassName, rowBorderClassName, responseBorder, rowClassName);
                                    }

                                    if (cells.Length > 0)
                                        cells.Append(responseSeparator);

                                    cells.AppendFormat(responseTemplate, "&nbsp;", "");
                                }

                            }
                            // The outer <td> is the first of the split cells, so it takes the
                            // inner response border rather than the question border.
                            if (bRepeat && max > 1)
                            {
                                cellBorderClassName = ClassName.DataCell.MultipleRightBorder;
                            }

                            break;
                        }
                    case RawDataItemType.Numeric:
                        {
                            cellClassName = ClassName.DataCell.Number;
                            // Invariant formatting keeps a dot as the decimal separator. Values in
                            // the threshold ranges are then replaced by the configured texts
                            // before Converter.HTMLEncode.
                            value = item.NumericResponse.ToString(CultureInfo.InvariantCulture);
                            if (item.NumericResponse <= -999999.99)
                            {
                                value = options.ReplaceNumericNABy;
                            }
                            else if (item.NumericResponse <= -888888.88)
                            {
                                value = options.ReplaceNumericDKBy;
                            }

                            cells.AppendFormat("<span>{0}</span>", Converter.HTMLEncode(value));
                            break;
                        }
                    case RawDataItemType.DateTime:
                        {
                            cellClassName = ClassName.DataCell.Text;
                            // Formatted first with DateTimeFormat, then replaced by the configured
                            // text when NumericResponse falls in the threshold ranges.
                            value = item.DateTimeResponse.ToString(options.DateTimeFormat);
                            if (item.NumericResponse <= -999999.99)
                            {
                                value = options.ReplaceDateTimeNABy;
                            }
                            else if (item.NumericResponse <= -888888.88)
                            {
                                value = options.ReplaceDateTimeDKBy;
                            }

                            cells.AppendFormat("<span>{0}</span>", Converter.HTMLEncode(value));
                            break;
                        }
                    case RawDataItemType.Open:
                        {
                            cells.AppendFormat("<span>{0}</span>", Converter.HTMLEncode(item.OpenEndedResponse));
                            break;
                        }
                }

                return string.Format("<td class=\"{1} {2} {3} {4}\">{0}</td>", cells, cellClassName, rowBorderClassName, cellBorderClassName, rowClassName);

            }
        }

        /// <summary>
        /// Renders interviews as JSON. Each interview becomes a builder holding one object per
        /// question, with its shortcut, caption and responses.
        /// </summary>
        private class RawDataResultParserToJSON : RawDataResultParserBase
        {
            public RawDataResultParserToJSON(RawDataResult result, IRawDataDefinition definition, IRawDataSettings settings, RawDataResultEnumerator enumerator, string pageName = "")
                : base(result, definition, settings, enumerator, pageName)
            {
            }

            //Should be overwritten by inheritant classes
            public override object GetOutput()
            {
                return GetJSONBuilder().ToString();
            }

            /// <summary>
            /// Consumes the enumerator to the end of the current page; later pages are not fetched
            /// here.
            /// </summary>
            protected override string GetInterviews()
            {
                JSONBuilder interviewsBuilder = new JSONBuilder();
                //For json formatting, we need to gather all the interview in an array
                while (Enumerator.MoveNext())
                {
                    RawDataResultItemCollection interview = Enumerator.Current;
                    JSONBuilder interviewBuilder = new JSONBuilder();

                    foreach (RawDataResultItem item in interview)
                    {
                        JSONBuilder responseBuilder = new JSONBuilder();
                        responseBuilder.OpenObject();
                        responseBuilder.Append("shortcut", item.Question.Shortcut);
                        responseBuilder.Append("caption", item.GetQuestionCaption());
                        responseBuilder.Append("responses", GetResponsesBuilder(item));
                        responseBuilder.CloseObject();
                        interviewBuilder.Append(responseBuilder);
                    }

                    interviewsBuilder.Append(interviewBuilder.ToString());
                }
                return interviewsBuilder.ToString();
            }

            /// <summary>
            /// Closed answers give one object per chosen response with id, entryCode and name, and
            /// a closed answer with no chosen responses leaves the builder empty. Numeric answers
            /// use invariant text, date-times use Converter.ToISODate, and open text becomes a
            /// quoted, escaped string.
            /// </summary>
            private static JSONBuilder GetResponsesBuilder(RawDataResultItem item)
            {
                JSONBuilder resultsBuilder = new JSONBuilder();
                switch (item.Type)
                {
                    case RawDataItemType.Closed:
                        foreach (IResponse response in item.ClosedResponses)
                        {
                            JSONBuilder responseBuilder = new JSONBuilder();
                            responseBuilder.OpenObject();
                            responseBuilder.Append("id", response.Id);
                            responseBuilder.Append("entryCode", response.EntryCode);
                            responseBuilder.Append("name", response.Caption);
                            responseBuilder.CloseObject();
                            if (!responseBuilder.IsEmpty)
                            {
                                resultsBuilder.Append(responseBuilder);
                            }
                        }
                        break;
                    case RawDataItemType.Numeric:
                        resultsBuilder.Append(item.NumericResponse.ToString(CultureInfo.InvariantCulture));
                        break;
                    case RawDataItemType.DateTime:
                        resultsBuilder.Append("\"" + JSONBuilder.EscapeJavascript(Converter.ToISODate(item.DateTimeResponse)) + "\"");
                        break;
                    case RawDataItemType.Open:
                        resultsBuilder.Append("\"" + JSONBuilder.EscapeJavascript(item.OpenEndedResponse) + "\"");
                        break;
                }
                return resultsBuilder;
            }
        }

         /// <summary>
         /// One raw-data run: it checks the definition, fetches a page of interviews from the
         /// context's SyvonixVistaCtrl and, in Execute, builds the result.
         /// </summary>
         private class RawData : IRawData
        {
            #region attributes

            private readonly IContext _context;
            /// <summary>
            /// Total interview count returned by the last GetPagedDataEx call.
            /// </summary>
            private int _interviewCount;

            /// <summary>
            /// Built on first use and then reused, so later changes to the definition's questions
            /// are not picked up; the same holds for _sort.
            /// </summary>
            private int[] _questionIds;

            private const int AscendingSort = 1;
            private const int DescendingSort = 2;
            private const string Desc = "desc";
            private string _sort;

            #endregion

            #region constructors

            /// <summary>
            /// A page size of 0 is replaced by 200 in the given settings object itself, so the
            /// caller's settings see the change.
            /// </summary>
            public RawData(IContext context, IRawDataDefinition definition, IRawDataSettings rawDataSettings)
            {
                _context = context;
                Definition = definition;
                Settings = rawDataSettings;

                if (Settings.PageSize == 0)
                    Settings.PageSize = 200;
            }

            #endregion

            #region methods

            /// <summary>
            /// Question ids in definition order; this order fixes the column order of the fetched
            /// array.
            /// </summary>
            private int[] GetQuestionIds()
            {
                if (_questionIds != null)
                    return _questionIds;

                _questionIds = new int[Definition.Questions.Count];
                for (int questionIndex = 0; questionIndex < Definition.Questions.Count; questionIndex++)
                {
                    _questionIds[questionIndex] = Definition.Questions[questionIndex].Id;
                }

                return _questionIds;
            }

            /// <summary>
            /// Builds a sort expression from questions whose RawDataSort is AscendingSort or
            /// DescendingSort, in question order; any other value adds nothing. Example: question
            /// 12 ascending followed by question 7 descending gives "12,7 desc".
            /// </summary>
            private string GetSort()
            {
                if (_sort != null)
                    return _sort;

                _sort = "";
                foreach (IQuestion question in Definition.Questions)
                {
                    switch (question.Settings.RawDataSort)
                    {
                        case AscendingSort:
                            if (_sort.Length > 0)
                                _sort += ",";

                            _sort += question.Id.ToString();
                            break;
                        case DescendingSort:
                            if (_sort.Length > 0)
                                _sort += ",";
                            _sort = _sort + question.Id.ToString() + " " + Desc;
                            break;
                    }
                }
                return _sort;
            }

            /// <summary>
            /// Returns the current page as a two-dimensional array, or null with LastException set
            /// when the context or definition is incomplete or the fetch fails. Waves are set on
            /// the control before every fetch.
            /// </summary>
            public object[,] GetData()
            {
                //Defensive programming
                if (_context == null || _context.Survey == null || _context.SyvonixVistaCtrl == null)
                {
                    LastException = new IncompleteContextException("Could not get the interviews");
                    return null;
                }

                //Defensive programming
                if (Definition == null)
                {
                    LastException =
                        new InvalidRawDataDefinitionException("Raw data definition is null");

                    return null;
                }

                //Defensive programming
                if (Definition.Questions == null || Definition.Questions.Count == 0)
                {
                    LastException =
                        new InvalidRawDataDefinitionException("No question defined");

                    return null;
                }

                _context.SyvonixVistaCtrl.InitWaves(Definition.Waves);

                object questionIds = GetQuestionIds();
                string sort = GetSort();

                // Negative levels are sent as 0, the same clamp RawDataResult uses to find its
                // loop level.
                int levelId = Definition.Properties.LevelId;
                if (levelId < 0)
                    levelId = 0;

                try
                {
                    object interviewsData;

                    // Passes the question ids, the sub-population id, the level, the page size,
                    // the page index, the sort expression and 0. It returns the total interview
                    // count and puts the page's rows in interviewsData. Any exception from this
                    // call or from the cast below is caught and stored in LastException.
                    _interviewCount = _context.SyvonixVistaCtrl.GetPagedDataEx(questionIds,
                        Definition.Properties.GetSubPopulation().Id,
                        levelId,
                        Settings.PageSize,
                        Settings.PageIndex,
                        sort,
                        0,
                        out interviewsData);
                    //Converting the variable from the DLL to 2D Array of object.
                    object[,] result = (object[,])interviewsData;
                    return result;

                }
                catch (Exception e)
                {
                    LastException = e;
                    return null;
                }
            }


            #endregion

            #region IRawAnalysis interface members

            public IRawDataDefinition Definition { get; set; }

            public IRawDataSettings Settings { get; set; }

            public IRawDataResult Result { get; private set; }

            /// <summary>
            /// Marks the survey as used, fetches the current page, then computes the per-question
            /// column counts and builds the result. On failure it returns false, and Result keeps
            /// its previous value.
            /// </summary>
            public bool Execute()
            {
                _context.Survey.SetLastUsedToNow();
                object[,] data = GetData();
                if (data == null)
                    return false;

                // GetMaxResponsesPerQuestion runs before any row is enumerated, so every closed
                // index is resolved against the full response lists it installs.
                Result = new RawDataResult(_context, this, GetMaxResponsesPerQuestion(), _interviewCount, data);

                return true;
            }

            /// <summary>
            /// Counts the columns each question needs: 1 for non-closed questions and for closed
            /// questions of a non-multiple type, otherwise the full number of responses. As a side
            /// effect, each closed question's Responses is replaced by the full list loaded from
            /// the question.
            /// </summary>
            private List<int> GetMaxResponsesPerQuestion()
            {
                List<int> list = new List<int>();
                foreach (IQuestion question in Definition.Questions)
                {
                    //If not closed, respones count is always 1.
                    if (!question.IsClosed())
                        list.Add(1);
                    else
                    {
                        IResponseCollection allResponses = QuestionFactory.GetResponseCollection(_context);
                        //loadFromQuestion = true to ADD all responses.
                        //loadFromQuestion = false to SET all responses.
                        allResponses.LoadFromQuestion(question, true);

                        //make sure to update responses css styles from the .def file
                        if (question.Responses != null && question.Responses.Count > 0)
                        {
                            // Existing response objects are matched by UniqueIdentifier and put
                            // back in place of the loaded ones, so their formatting carries over.
                            for (int rIndex = 0; rIndex < allResponses.Count; rIndex++)
                            {
                                IResponse response = question.Responses.GetFromUniqueIdentifier(allResponses[rIndex].UniqueIdentifier);
                                if (response != null)
                                {
                                    allResponses[rIndex] = response;
                                }
                            }
                        }

                        // Must happen before any interview is enumerated, because closed cell
                        // indexes are resolved against question.Responses.
                        question.Responses = allResponses;

                        // Only the multiple types need one column per response; single closed
                        // questions hold at most one answer.
                        if (question.Type == eQuestionType.Multiple || question.Type == eQuestionType.MultipleScaled || question.Type == eQuestionType.LoopMultiple || question.Type == eQuestionType.LoopMultipleScaled)
                            list.Add(allResponses.Count);
                        else
                            list.Add(1);
                    }
                }
                return list;
            }

            #endregion

            #region IExceptionnable interface members

            public Exception LastException { get; private set; }

            #endregion
        }
        #endregion

        #endregion

        /// <summary>
        /// CSS class names written into the HTML table; each cell combines a text class, border
        /// classes and an odd/even class.
        /// </summary>
        public static class ClassName
        {
            public const string Table = "askiatable syvonix-rawdata";

            public static class Colgroup
            {
                public const string FirstCol = "table-rawdata-index";
                public const string RegularCol = "table-rawdata-value";
            }

            public static class DataCell
            {
                public const string Text = "text";
                public const string Number = "number";
                public const string RightBorder = "border-quest-col";
                public const string LastRightBorder = "border-last-col";
                public const string BottomBorder = "border-resp-row";
                public const string LastBottomBorder = "border-last-row";
                public const string MultipleRightBorder = "border-resp-col";
                public const string Odd = "resp-odd";
                public const string Even = "resp-even";
            }

            public static class FirstCell
            {
                public const string Text = "first-cell";
                public const string RightBorder = "border-inside-col";
                public const string BottomBorder = "border-inside-row";
            }

            public static class QuestionHeader
            {
                public const string Text = "quest-col";
                public const string RightBorder = "border-quest-col";
                public const string BottomBorder = "border-inside-row";
                public const string LastRightBorder = "border-last-col";
            }

            public static class RowHeader
            {
                public const string Text = "resp-row";
                public const string RightBorder = "border-inside-col";
                public const string BottomBorder = "border-resp-row";
                public const string LastBottomBorder = "border-last-row";
                public const string Odd = "resp-odd";
                public const string Even = "resp-even";
            }
        }

        /// <summary>
        /// Kind of parsed answer. Closed is the first member and therefore the enum's default
        /// value.
        /// </summary>
        private enum RawDataItemType
        {
            Closed,
            Numeric,
            Open,
            DateTime
        }



        /// <summary>
        /// Root element name, the same text that RawDataDefinition.ToXml writes.
        /// </summary>
        public const string XmlDefinition = "RawDataDef";

        #region constructor

        /// <summary>
        /// Definition with every member set to its default.
        /// </summary>
        public static IRawDataDefinition GetDefinition(IContext context)
        {
            return new RawDataDefinition(context);
        }

        /// <summary>
        /// Definition built from defaults and then overwritten by the children of the XML node.
        /// </summary>
        public static IRawDataDefinition GetDefinition(IContext context, XmlNode xmlDefinition, IPortfolioItemLoadingOptions loadingOptions, IXTabDefinitionContext definitionContext)
        {
            return new RawDataDefinition(context, xmlDefinition, loadingOptions, definitionContext);
        }

        /// <summary>
        /// Settings with their defaults; pass them to GetRawData and adjust PageIndex or PageSize
        /// as needed.
        /// </summary>
        public static IRawDataSettings GetRawDataSettings()
        {
            return new RawDataSettings();
        }

        /// <summary>
        /// Nothing is fetched until Execute is called on the returned object.
        /// </summary>
        public static IRawData GetRawData(IContext context, IRawDataDefinition definition, IRawDataSettings rawDataSettings)
        {
            return new RawData(context, definition, rawDataSettings);
        }

        #endregion

    }
}
