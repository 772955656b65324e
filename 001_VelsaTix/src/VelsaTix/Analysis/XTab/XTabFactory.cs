/*
 * Builds cross-tab definitions, runs them through the context's calculation control, and turns
 * each result page into HTML, JSON or export data tables. A definition holds the row, column and
 * edge question collections together with item properties, settings, style, chart template and
 * waves. It loads from and saves to a CrossTabDef XML element, writes JSON, and converts itself
 * into a CrossTabDef object, which it also caches for later use. XTab.Execute does that
 * conversion, calls DoTables, and wraps each returned CrossTab in a result page that renders on
 * demand. The three renderers share a base class that walks the result XML once, rewrites it into
 * short intermediate nodes, and passes them to subclass Write hooks in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.Exceptions;
using VelsaTix.Export;
using VelsaTix.Layout;
using VelsaTix.Survey;
using VelsaTix.Survey.Scripting;
using VelsaTix.Survey.UserData;
using DorreVan;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;

namespace VelsaTix.Analysis.XTab
{
    /// <summary>
    /// Factory
    ///     Cross-Tab definition
    /// </summary>
    public static class XTabFactory
    {
        #region [Constants]

        /// <summary>
        /// Name of the root element that ToXml opens and closes around a serialised definition.
        /// </summary>
        public const string XmlDefinition = "CrossTabDef";
        /// <summary>
        /// Widths that DoCrossTab forces on title and data cells. The HTML parser compares each
        /// column-definition cell's width with TableTitleCellsWidth to choose between the
        /// title-column class and the value-column class, so the two values must stay different.
        /// </summary>
        private const int TableTitleCellsWidth = 200;
        private const int TableDefaultCellsWidth = 100;

        #endregion

        #region [Definition]

        /// <summary>
        /// Mutable cross-tab definition. It has three question axes plus properties, settings,
        /// style, chart template and waves. It can load from XML in two flavours (plain, or with a
        /// report and merge-option sorts), write XML or JSON, clone itself, and convert to a
        /// CrossTabDef that it keeps in AVSCrossTabDef.
        /// </summary>
        [Serializable]
        private class XTabDefinition :
            IXTabDefinition
        {
            #region [Constants]

            /// <summary>
            /// Child element names shared by FromXml and ToXml. The other section tags (LSWU,
            /// Template, Style, ChartTemplate, Waves) appear as literal strings in the FromXml
            /// switches.
            /// </summary>
            private const string XmlTitle = "Title";
            private const string XmlRows = "Rows";
            private const string XmlColumns = "Columns";
            private const string XmlEdges = "Edges";

            #endregion

            #region [Private Variables]

            /// <summary>
            /// Context passed to every factory call. Several methods check it for null and then
            /// return early instead of throwing, which leaves the defaults in place.
            /// </summary>
            private readonly IContext _context;

            #endregion

            #region [Constructor]

            /// <summary>
            /// Constructor
            /// </summary>
            public XTabDefinition(IContext context)
            {
                // Every property gets a default before Init runs, so the definition has no null
                // axis, settings or style even when the context is missing.
                _context = context;

                Properties = ItemPropertiesFactory.ForProfileDefinition(_context);
                Settings = XTabSettingsFactory.GetSettings(_context);
                QuestionsInRow = QuestionFactory.GetCollection(_context);
                QuestionsInColumn = QuestionFactory.GetCollection(_context);
                QuestionsInEdge = QuestionFactory.GetCollection(_context);
                TabStyle = TabStyleFactory.GetDefaultTabStyle();
                Title = string.Empty;

                // Init copies the survey's default weighting if one is set, and InitWaves then
                // loads the context's waves. With a null context both steps do nothing and Waves
                // stays null.
                Init();
                InitWaves();
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public XTabDefinition(IContext context, XmlNode node,
                IPortfolioItemLoadingOptions loadingOptions,
                IXTabDefinitionContext definitionContext)
            {
                // The defaults are set first so that XML lacking a section, or a section without a
                // Questions child, leaves that part at its empty default rather than null.
                _context = context;

                Properties = ItemPropertiesFactory.ForProfileDefinition(_context);
                Settings = XTabSettingsFactory.GetSettings(_context);
                QuestionsInRow = QuestionFactory.GetCollection(_context);
                QuestionsInColumn = QuestionFactory.GetCollection(_context);
                QuestionsInEdge = QuestionFactory.GetCollection(_context);
                TabStyle = TabStyleFactory.GetDefaultTabStyle();
                Title = string.Empty;

                Init();
                // FromXml can set Waves from a Waves element. The context's default waves are
                // loaded only when no such element was read, or when FromXml returned early
                // because the context was incomplete.
                FromXml(node, loadingOptions, definitionContext);
                if (Waves == null)
                {
                    InitWaves();
                }
            }

            /// <summary>
            /// Report-aware loading. Unsupported elements are recorded in the report, and advanced
            /// sort settings found under Rows, Columns or Edges are gathered into the settings'
            /// merge options. The ref parameters let the called factories replace the context and
            /// report objects seen by the caller.
            /// </summary>
            public XTabDefinition(IContext context, XmlNode node,
                IPortfolioItemLoadingOptions loadingOptions,
                ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                _context = context;

                Properties = ItemPropertiesFactory.ForProfileDefinition(_context);
                Settings = XTabSettingsFactory.GetSettings(_context);
                QuestionsInRow = QuestionFactory.GetCollection(_context);
                QuestionsInColumn = QuestionFactory.GetCollection(_context);
                QuestionsInEdge = QuestionFactory.GetCollection(_context);
                TabStyle = TabStyleFactory.GetDefaultTabStyle();
                Title = string.Empty;

                Init();
                // This FromXml overload has no Waves case, so Waves is still null afterwards and
                // the check below loads the context's default waves whenever a context exists.
                FromXml(node, loadingOptions, ref definitionContext, ref report);
                if (Waves == null)
                {
                    InitWaves();
                }
            }

            #endregion

            #region [Functions]

            /// <summary>
            /// Copies the survey's weighting id into the properties only when it is positive. Zero
            /// or negative ids leave the weighting from ItemPropertiesFactory untouched.
            /// </summary>
            private void Init()
            {
                if (_context == null || _context.SurveySettings == null) return;
                if (_context.SurveySettings.WeightingId > 0)
                {
                    Properties.WeightingId = _context.SurveySettings.WeightingId;
                }
            }

            /// <summary>
            /// Replaces Waves with the context's collection. Without a context Waves keeps its
            /// current value, which is null in a freshly built definition.
            /// </summary>
            private void InitWaves()
            {
                if (_context == null) return;
                Waves = WaveFactory.GetCollection(_context);
            }

            /// <summary>
            /// Walks the direct children once in document order, so a repeated element overwrites
            /// the earlier one. Unknown names are ignored silently, and nothing at all is read when
            /// the context or its survey settings are missing.
            /// </summary>
            private void FromXml(XmlNode xmlDefinition, IPortfolioItemLoadingOptions loadingOptions, IXTabDefinitionContext definitionContext)
            {
                if (_context == null || _context.SurveySettings == null) return;
                for (int i = 0; i < xmlDefinition.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlDefinition.ChildNodes[i];
                    switch (node.Name)
                    {
                        case XmlTitle:
                            Title = node.InnerText;
                            break;
                        case XmlRows:
                            // A Rows element without a Questions child yields null, and the
                            // existing collection (the empty default) is kept. Columns and Edges
                            // below behave the same way.
                            IQuestionCollection qRows = GetQuestionsFromXml(node, definitionContext);
                            if (qRows != null) QuestionsInRow = qRows;
                            break;
                        case XmlColumns:
                            IQuestionCollection qColumns = GetQuestionsFromXml(node, definitionContext);
                            if (qColumns != null) QuestionsInColumn = qColumns;
                            break;
                        case XmlEdges:
                            IQuestionCollection qEdges = GetQuestionsFromXml(node, definitionContext);
                            if (qEdges != null) QuestionsInEdge = qEdges;
                            break;
                        // An LSWU element holds the item properties and replaces the defaults,
                        // including any weighting that Init set from the survey.
                        case "LSWU":
                            Properties = ItemPropertiesFactory.FromXml(_context, node, definitionContext);
                            break;
                        case "Template":
                            // loadingOptions is indexed by section name, so each factory receives
                            // only the options slot for its own section.
                            Settings = XTabSettingsFactory.GetSettings(_context, node, loadingOptions["XTabSettings"], definitionContext);
                            break;
                        case "Style":
                            TabStyle = TabStyleFactory.GetTabStyle(_context, node, loadingOptions["TabStyle"]);
                            break;
                        case "ChartTemplate":
                            ChartTemplate = ChartTemplateFactory.GetChartTemplate(_context, node, loadingOptions["ChartTemplate"]);
                            break;
                        case "Waves":
                            Waves = WaveFactory.GetCollection(_context, node);
                            break;
                    }
                }
            }

            /// <summary>
            /// Unlike the plain overload, this one does not check the context. It reads no Style,
            /// ChartTemplate or Waves elements, and it appends a report line for every child name
            /// it does not handle.
            /// </summary>
            private void FromXml(XmlNode xmlDefinition, IPortfolioItemLoadingOptions loadingOptions, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                // Sort settings start from the context defaults. Each axis's sort is handed to
                // GetQuestionsFromXml, which may fill it from an AdvancedSort element, and is
                // stored back before the next child is read.
                IMergeOptionsAdvancedSorts advancedSorts = MergeOptionsFactory.GetAdvancedSorts(_context);

                for (int i = 0; i < xmlDefinition.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlDefinition.ChildNodes[i];
                    switch (node.Name)
                    {
                        case XmlTitle:
                            Title = node.InnerText;
                            break;
                        case XmlRows:
                            // The sort is copied to a local because a property cannot be passed by
                            // ref. Writing it back on the next line keeps whatever
                            // GetQuestionsFromXml changed or replaced.
                            IMergeOptionsAdvancedSort advancedSortRow = advancedSorts.Row;
                            IQuestionCollection qRows = GetQuestionsFromXml(node, ref advancedSortRow, ref definitionContext, ref report);
                            advancedSorts.Row = advancedSortRow;
                            if (qRows != null) QuestionsInRow = qRows;
                            break;
                        case XmlColumns:
                            IMergeOptionsAdvancedSort advancedSortColumn = advancedSorts.Column;
                            IQuestionCollection qColumns = GetQuestionsFromXml(node, ref advancedSortColumn, ref definitionContext, ref report);
                            advancedSorts.Column = advancedSortColumn;
                            if (qColumns != null) QuestionsInColumn = qColumns;
                            break;
                        case XmlEdges:
                            IMergeOptionsAdvancedSort advancedSortEdge = advancedSorts.Edge;
                            IQuestionCollection qEdges = GetQuestionsFromXml(node, ref advancedSortEdge, ref definitionContext, ref report);
                            advancedSorts.Edge = advancedSortEdge;
                            if (qEdges != null) QuestionsInEdge = qEdges;
                            break;
                        case "LSWU":
                            Properties = ItemPropertiesFactory.FromXmlForProfileDef(_context, node, ref definitionContext, ref report);
                            break;
                        case "Template":
                            Settings = XTabSettingsFactory.GetSettings(_context, node, loadingOptions["XTabSettings"],
                                ref definitionContext, ref report);
                            break;
                        default:
                            report.Append("The node '" + node.Name + "' under 'CrossTabDef' is not supported");
                            break;
                    }
                }

                // The gathered sorts are attached only after the loop, to whatever Settings the
                // Template element produced or to the defaults. This way a Template element that
                // comes after Rows does not discard the row sort.
                Settings.MergeOptions.AdvancedSorts = advancedSorts;
            }

            /// <summary>
            /// Returns the collection built from the first Questions child, or null when there is
            /// none. Any later Questions children are ignored.
            /// </summary>
            private IQuestionCollection GetQuestionsFromXml(XmlNode node, IXTabDefinitionContext definitionContext)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == "Questions")
                    {
                        return QuestionFactory.GetCollection(_context, node.ChildNodes[i], definitionContext);
                    }
                }
                return null;
            }

            /// <summary>
            /// Reads both the Questions child and any AdvancedSort child of an axis element. With
            /// several Questions children the last one wins, and null is returned when there is
            /// none, so the caller keeps its default collection.
            /// </summary>
            private IQuestionCollection GetQuestionsFromXml(XmlNode node, ref IMergeOptionsAdvancedSort advancedSort, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                IQuestionCollection questions = null;
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    switch (node.ChildNodes[i].Name)
                    {
                        case "Questions":
                            questions = QuestionFactory.GetCollection(_context, node.ChildNodes[i], ref definitionContext, ref report);
                            break;
                        case "AdvancedSort":
                            // Each recognised child of AdvancedSort updates one field of the sort
                            // passed by ref, and unknown children are ignored. CalcCode, Response
                            // and Asc are applied only when their text passes the number check,
                            // Script only when it is non-empty, while Shortcut and QuestionKey are
                            // copied even when empty.
                            XmlNode canvas = node.ChildNodes[i];
                            for (int j = 0; j < canvas.ChildNodes.Count; j++)
                            {
                                XmlNode sort = canvas.ChildNodes[j];
                                switch (sort.Name)
                                {
                                    case "CalcCode":
                                        if (!string.IsNullOrEmpty(sort.InnerText) && MathUsefull.IsNumber(sort.InnerText))
                                        {
                                            advancedSort.CalculationCode = Converter.ToInt(sort.InnerText);
                                        }
                                        break;
                                    case "Script":
                                        if (!string.IsNullOrEmpty(sort.InnerText))
                                        {
                                            advancedSort.Script = sort.InnerText;
                                        }
                                        break;
                                    case "Shortcut":
                                        advancedSort.QuestionShortcut = sort.InnerText;
                                        break;
                                    case "QuestionKey":
                                        advancedSort.QuestionKey = sort.InnerText;
                                        break;
                                    case "Response":
                                        if (!string.IsNullOrEmpty(sort.InnerText) && MathUsefull.IsNumber(sort.InnerText))
                                        {
                                            advancedSort.ResponseIndex = Converter.ToInt(sort.InnerText);
                                        }
                                        break;
                                    case "Asc":
                                        if (!string.IsNullOrEmpty(sort.InnerText) && MathUsefull.IsNumber(sort.InnerText))
                                        {
                                            advancedSort.Ascending = Converter.ToBoolean(sort.InnerText);
                                        }
                                        break;
                                }
                            }
                            // The AdvancedSort element itself is then parsed as item properties.
                            // This replaces the sort's Properties every time an AdvancedSort
                            // element is met.
                            advancedSort.Properties = ItemPropertiesFactory.FromXml(_context, canvas, ref definitionContext, ref report);
                            break;
                    }
                }
                return questions;
            }

            #endregion

            #region [Properties]

            /// <summary>
            /// Used as the title row of each exported data table and as the name of the exported
            /// table collection. Cloning copies it.
            /// </summary>
            public string PortfolioItemName { get; set; }
            public string Title { get; set; }
            /// <summary>
            /// DoCrossTab sets this to true before conversion. ToAVSCrossTabDef passes it to each
            /// axis's ToAVSProfile call.
            /// </summary>
            public bool IsAjaxSpecific { get; set; }
            public ITabStyle TabStyle { get; set; }
            public IChartTemplate ChartTemplate { get; set; }
            /// <summary>
            /// Null only when no context was available to InitWaves and no Waves element was read.
            /// </summary>
            public IWaveCollection Waves { get; set; }
            public IQuestionCollection QuestionsInRow { get; set; }
            public IQuestionCollection QuestionsInColumn { get; set; }
            public IQuestionCollection QuestionsInEdge { get; set; }
            public IXTabSettings Settings { get; set; }

            /// <summary>
            /// Builds a new CrossTabDef from the current state and caches it in AVSCrossTabDef.
            /// Each result parser hands that cached object to ToXML2, so the conversion has to run
            /// before pages are rendered. The cache is cleared first, so a step that throws leaves
            /// it null rather than holding an older conversion.
            /// </summary>
            public CrossTabDef ToAVSCrossTabDef()
            {
                AVSCrossTabDef = null;

                CrossTabDef crossTabDef = new CrossTabDef();

                // Without translations, the English fallback captions are written.
                Translation translation = _context != null && _context.Translation != null ? _context.Translation : null;
                crossTabDef.strAllInterviews = translation != null ? translation["txtAllInterviews"] : "All interviews";
                crossTabDef.strNoWeighting = translation != null ? translation["txtWeightingDefault"] : "No weighting";

                IUniverse universe = UniverseFactory.GetUniverse(_context, Properties.UniverseId);
                crossTabDef.strUniverse = universe.Name;

                // Cross calculations are used only when both rows and columns hold questions. For
                // example, two row questions and no column question stay Flat, whatever the edges
                // hold.
                eCalculationType calculationType = eCalculationType.Flat;
                if (QuestionsInRow.Count > 0 && QuestionsInColumn.Count > 0) calculationType = eCalculationType.Cross;
                crossTabDef.Calculations.CopyObject(Settings.Calculations.ToAVSCalculations(calculationType));

                // Specif of chart template
                if (ChartTemplate != null)
                {
                    // Chart calculations are copied only for definitions that have a chart
                    // template, using the same Flat or Cross type as the table calculations.
                    crossTabDef.ChartCalculations.CopyObject(Settings.Calculations.ToAVSChartCalculation(calculationType));
                }

                // Each axis is copied only when it is non-empty, together with its matching
                // advanced sort. An empty axis leaves the CrossTabDef's own profile as
                // constructed.
                if (QuestionsInRow.Count > 0)
                {
                    Profile avsProfile = QuestionsInRow.ToAVSProfile(eXTabProfileLocation.Rows, Settings.MergeOptions.AdvancedSorts.Row, IsAjaxSpecific);
                    crossTabDef.Rows.CopyObject(avsProfile);
                }

                if (QuestionsInColumn.Count > 0)
                {
                    Profile avsProfile = QuestionsInColumn.ToAVSProfile(eXTabProfileLocation.Columns, Settings.MergeOptions.AdvancedSorts.Column, IsAjaxSpecific);
                    crossTabDef.Columns.CopyObject(avsProfile);
                }

                if (QuestionsInEdge.Count > 0)
                {
                    Profile avsProfile = QuestionsInEdge.ToAVSProfile(eXTabProfileLocation.Edges, Settings.MergeOptions.AdvancedSorts.Edge, IsAjaxSpecific);
                    crossTabDef.Edges.CopyObject(avsProfile);
                }

                crossTabDef.strTitle = Title;

                // Properties are copied into lswuDefault only when they differ from the defaults,
                // so a default definition leaves that field as the CrossTabDef created it.
                if (!Properties.IsDefault())
                {
                    crossTabDef.lswuDefault.CopyObject(Properties.ToLSWURun());
                }

                // Convert Settings into MergeOptions
                Settings.MergeOptions.Captions.ShowColumnOrderLetterForSig = Settings.Calculations.HasColSig();
                // These caption flags are recomputed from the calculations on every conversion,
                // overwriting any stored value. The letters therefore follow the configured
                // significance tests, and the flags must be set before ToAVSMergeOptions copies
                // the merge options below.
                Settings.MergeOptions.Captions.ShowRowOrderLetterForSig = Settings.Calculations.HasRowSig();
                Settings.MergeOptions.Captions.ShowColumnOrderLetterInTotal = Settings.Calculations.TestSigAgainstTotalColumn();
                Settings.MergeOptions.Captions.ShowColumnOrderLetterInEdgeTotal = Settings.Calculations.TestSigAgainstTotalEdge();

                crossTabDef.MergeOptions.CopyObject(Settings.MergeOptions.ToAVSMergeOptions());

                // The cache is assigned only after every step has succeeded.
                AVSCrossTabDef = crossTabDef;
                return AVSCrossTabDef;
            }

            public CrossTabDef AVSCrossTabDef { get; private set; }
            public IItemProperties Properties { get; set; }

            #endregion

            #region [Transformation]

            /// <summary>
            /// Writes the sections in a fixed order: title, rows, columns, edges, properties,
            /// waves, settings, style, then the chart template when present. If any axis fails to
            /// serialise, the whole result is the empty string, and LastException describes that
            /// axis.
            /// </summary>
            public string ToXml(ref IXTabDefinitionContext definitionContext)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<" + XmlDefinition + ">");
                sb.Append("<" + XmlTitle);
                // An empty title is written as a self-closing element; any other title is
                // HTML-encoded between tags.
                if (Title == string.Empty)
                {
                    sb.Append("/>");
                }
                else
                {
                    sb.Append(">");
                    sb.Append(Converter.HTMLEncode(Title));
                    sb.Append("</" + XmlTitle + ">");
                }

                // Rows
                string xml = GetXmlProfileDef(XmlRows, QuestionsInRow, ref definitionContext);
                // An empty string from GetXmlProfileDef signals failure, and the partly built XML
                // is discarded.
                if (xml == string.Empty) return string.Empty;
                sb.Append(xml);

                // Columns
                xml = GetXmlProfileDef(XmlColumns, QuestionsInColumn, ref definitionContext);
                if (xml == string.Empty) return string.Empty;
                sb.Append(xml);

                // Edges
                xml = GetXmlProfileDef(XmlEdges, QuestionsInEdge, ref definitionContext);
                if (xml == string.Empty) return string.Empty;
                sb.Append(xml);

                // Profile Definition Properties
                sb.Append(Properties.ToXml(ref definitionContext));
                sb.Append(Waves.ToXml());
                sb.Append(Settings.ToXml(ref definitionContext));
                sb.Append(TabStyle.ToXml());
                if (ChartTemplate != null)
                {
                    sb.Append(ChartTemplate.ToXml());
                }

                sb.Append("</" + XmlDefinition + ">");
                return sb.ToString();
            }

            /// <summary>
            /// Without a context or survey the result is empty. Otherwise a new definition context
            /// is created for this call, so any sub-populations it collects are dropped with it.
            /// </summary>
            public string ToXml()
            {
                if (_context == null || _context.Survey == null) return string.Empty;
                IXTabDefinitionContext definitionContext = GetDefinitionContext(_context);
                return ToXml(ref definitionContext);
            }

            /// <summary>
            /// Writes one axis element. It is self-closing when the collection is empty; otherwise
            /// it wraps the questions' XML. When questions exist but produce no XML, LastException
            /// takes the collection's own exception or a generic one naming the tag, and the empty
            /// string is returned.
            /// </summary>
            private string GetXmlProfileDef(string tagName, IQuestionCollection questions, ref IXTabDefinitionContext definitionContext)
            {
                StringBuilder xml = new StringBuilder();
                xml.Append("<" + tagName);
                if (questions.Count == 0)
                {
                    xml.Append("/>");
                }
                else
                {
                    xml.Append(">");
                    string children = questions.ToXml(ref definitionContext);
                    if (children == string.Empty)
                    {
                        LastException = questions.LastException ?? new Exception("Cannot transform the collection of questions (" + tagName + ") to xml string");
                        return string.Empty;
                    }
                    xml.Append(children);
                    xml.Append("</" + tagName + ">");
                }

                return xml.ToString();
            }

            #endregion

            #region [IExceptionable Members]

            /// <summary>
            /// Set only by GetXmlProfileDef and never cleared here, so after a later successful
            /// ToXml it can still hold an earlier failure.
            /// </summary>
            public Exception LastException { get; private set; }

            #endregion

            #region [IClonable Members]

            /// <summary>
            /// Builds a new definition from the same context and then overrides its fields.
            /// Questions, properties and settings use their own Clone, a chart template is cloned,
            /// the tab style is fetched again from the factory by id, and the same wave objects are
            /// added to the new collection.
            /// </summary>
            public IXTabDefinition Clone()
            {
                XTabDefinition table = new XTabDefinition(_context)
                {
                    PortfolioItemName = PortfolioItemName,
                    Properties = Properties.Clone(),
                    QuestionsInRow = QuestionsInRow.Clone(),
                    QuestionsInColumn = QuestionsInColumn.Clone(),
                    QuestionsInEdge = QuestionsInEdge.Clone(),
                    Settings = Settings.Clone(),
                    IsAjaxSpecific = IsAjaxSpecific,
                    Title = Title
                };
                if (ChartTemplate != null)
                {
                    table.ChartTemplate = ChartTemplate.Clone();
                }
                if (TabStyle != null)
                {
                    table.TabStyle = TabStyleFactory.GetTabStyle(_context, TabStyle.Id);
                }

                // The new definition already holds the context's default waves from its
                // constructor. Clearing them first leaves exactly this definition's waves.
                table.Waves.Clear();
                foreach (IWave wave in Waves)
                {
                    table.Waves.Add(wave);
                }

                return table;
            }

            /// <summary>
            /// Builds one JSON object. Sections whose JSON is empty, [] or {} are left out by
            /// AddInJSONBuilder, and title and chart are written only when they differ from the
            /// empty string and from 0.
            /// </summary>
            public string ToJSON(JSONQuestionSettings questionSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();

                builder.AppendIfDifferent("title", Title, string.Empty);
                AddInJSONBuilder(builder, "rows", QuestionsInRow.ToJSON(questionSettings));
                AddInJSONBuilder(builder, "columns", QuestionsInColumn.ToJSON(questionSettings));
                AddInJSONBuilder(builder, "edges", QuestionsInEdge.ToJSON(questionSettings));

                // Properties are compared against zero values, within the definition context
                // carried by the question settings.
                builder.Append(Properties, questionSettings.XTabDefinitionContext, eJSONItemPropertyCompare.ZeroValue);
                if (TabStyle != null)
                {
                    // tabStyle is written as a number whenever a style exists, including the
                    // default style.
                    builder.Append("tabStyle", (double)TabStyle.Id);
                }
                if (ChartTemplate != null)
                {
                    builder.AppendIfDifferent("chart", ChartTemplate.Id, 0);
                }
                // Only the excluded wave ids are written, and only when at least one wave is
                // present.
                if (Waves != null && Waves.Count > 0)
                {
                    JSONWavesSettings waveSettings = new JSONWavesSettings { ExcludedWaveIds = true };
                    AddInJSONBuilder(builder, "excludedWaves", Waves.ToJSON(waveSettings));
                }
                AddInJSONBuilder(builder, "settings", Settings.ToJSONMergeOptions());
                eJSONCalculationDimension dimension = eJSONCalculationDimension.All;
                // Calculations are written for every dimension, sharing the definition context and
                // adaptor with the question output.
                JSONCalculationSettings calculationSettings = new JSONCalculationSettings(dimension, false, questionSettings.Adaptor)
                {
                    XTabDefinitionContext = questionSettings.XTabDefinitionContext
                };
                AddInJSONBuilder(builder, "calculations", Settings.ToJSONCalculations(calculationSettings));

                builder.CloseObject();
                // When the builder reports itself empty, the empty string is returned instead of
                // its text.
                return (builder.IsEmpty) ? string.Empty : builder.ToString();
            }

            /// <summary>
            /// Uses default question settings and a new definition context from this definition's
            /// context. DoCrossTab calls this to attach the definition to its log entries.
            /// </summary>
            public string ToJSON()
            {
                JSONQuestionSettings settings = new JSONQuestionSettings(null, true, false, false)
                {
                    XTabDefinitionContext = GetDefinitionContext(_context)
                };
                return ToJSON(settings);
            }

            /// <summary>
            /// Drops the empty string, [] and {} so that empty sections do not appear as keys in
            /// the JSON object.
            /// </summary>
            private static void AddInJSONBuilder(JSONBuilder builder, string key, string value)
            {
                if (value != string.Empty && value != "[]" && value != "{}")
                {
                    builder.Append(key, value, false);
                }
            }

            #endregion
        }

        /// <summary>
        /// An empty definition, with the defaults and waves taken from the context.
        /// </summary>
        public static IXTabDefinition GetDefinition(IContext context)
        {
            return new XTabDefinition(context);
        }

        /// <summary>
        /// Loads a definition from a CrossTabDef element, ignoring children it does not know.
        /// </summary>
        public static IXTabDefinition GetDefinition(IContext context, XmlNode node,
            IPortfolioItemLoadingOptions loadingOptions,
            IXTabDefinitionContext definitionContext)
        {
            return new XTabDefinition(context, node, loadingOptions, definitionContext);
        }

        /// <summary>
        /// Loads a definition while recording unsupported elements in the report and collecting
        /// advanced sorts.
        /// </summary>
        public static IXTabDefinition GetDefinition(IContext context, XmlNode node,
            IPortfolioItemLoadingOptions loadingOptions,
            ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
        {
            return new XTabDefinition(context, node, loadingOptions, ref definitionContext, ref report);
        }

        #endregion

        #region [Definition Context]

        /// <summary>
        /// Shared state while definitions are loaded or saved. Sub-populations are stored by id,
        /// and a second table maps each population's own Id to the id it was stored under, so
        /// either id finds it.
        /// </summary>
        private class XTabDefinitionContext :
            IXTabDefinitionContext
        {
            #region [Private Variables]

            private readonly IContext _context;
            /// <summary>
            /// The first table maps a stored id to its sub-population. The second maps a
            /// population's Id to that stored id, and only LoadSubPopulations fills it.
            /// </summary>
            private readonly Hashtable _mArrSubPopulation = new Hashtable();
            private readonly Hashtable _mArrSubPopulationMap = new Hashtable();

            #endregion

            #region [Constructor]

            /// <summary>
            /// MatchSubPopulationByName starts as true. SurveyId and UserId stay 0 when the
            /// context, its survey or its user is missing.
            /// </summary>
            public XTabDefinitionContext(IContext context)
            {
                _context = context;

                MatchSubPopulationByName = true;

                if (_context == null) return;
                if (_context.Survey != null)
                    SurveyId = _context.Survey.Id;
                if (_context.User != null)
                    UserId = _context.User.Id;
            }

            #endregion

            #region [IXTabDefinitionContext Members]

            /// <summary>
            /// Stores the population under its own Id. A population whose Id is already known,
            /// either as a key or through the map, is skipped, so the first entry for an id wins.
            /// </summary>
            public void AddSubPopulation(ISubPopulation subPopulation)
            {
                // Check if subpopulation already added
                if (ContainsSubPopulation(subPopulation.Id)) return;

                _mArrSubPopulation.Add(subPopulation.Id, subPopulation);
            }

            /// <summary>
            /// Looks up the id directly first, then through the map. Example: XML ID 5 for a
            /// population whose Id is 12 gives entries 5 to the population and 12 to 5; asking for
            /// 12 finds 5 in the map and returns the population stored under 5. Unknown ids give
            /// null.
            /// </summary>
            public ISubPopulation GetSubPopulation(int subPopulationId)
            {
                if (!ContainsSubPopulation(subPopulationId)) return null;

                // Check if source population
                if (_mArrSubPopulation.ContainsKey(subPopulationId))
                {
                    return (ISubPopulation)_mArrSubPopulation[subPopulationId];
                }

                // Get sub population along the sub population map
                int map = (int)_mArrSubPopulationMap[subPopulationId];
                return (ISubPopulation)_mArrSubPopulation[map];
            }

            public IXTabSettings CurrentXTabSettings { get; set; }

            /// <summary>
            /// True when the id is either a stored key or a mapped population Id.
            /// </summary>
            public bool ContainsSubPopulation(int subPopulationId)
            {
                return _mArrSubPopulation.ContainsKey(subPopulationId) || _mArrSubPopulationMap.ContainsKey(subPopulationId);
            }

            /// <summary>
            /// Reads each SubPopulation child. Entries that fail to parse, whose ID is 0, or whose
            /// ID is already stored are skipped. The XML ID becomes the key, and the population's
            /// own Id is mapped to it only if that Id has not been mapped before.
            /// </summary>
            public void LoadSubPopulations(XmlNode xmlRoot, ePortfolioItemLoadingType loadingType)
            {
                for (int i = 0; i < xmlRoot.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlRoot.ChildNodes[i];
                    if (node.Name != "SubPopulation") continue;

                    // Parse population
                    ISubPopulation subPopulation = SubPopulationFactory.GetSubPopulation(_context, node, loadingType);
                    if (subPopulation == null) continue;

                    int id = Converter.GetXmlValue(0, node.Attributes["ID"]);
                    // Entries whose ID reads as 0 are skipped, even when the population itself
                    // parsed.
                    if (id == 0) continue;
                    if (_mArrSubPopulation.ContainsKey(id)) continue;

                    // Add sub population
                    _mArrSubPopulation.Add(id, subPopulation);

                    // Map collection along ISubPopulation structure
                    if (!_mArrSubPopulationMap.ContainsKey(subPopulation.Id))
                    {
                        _mArrSubPopulationMap.Add(subPopulation.Id, id);
                    }
                }
            }

            /// <summary>
            /// Same rules as the overload above, except that the factory receives this context and
            /// the report instead of a loading type.
            /// </summary>
            public void LoadSubPopulations(XmlNode xmlRoot, ref IPortfolioReport report)
            {
                for (int i = 0; i < xmlRoot.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlRoot.ChildNodes[i];
                    if (node.Name != "SubPopulation") continue;

                    // Parse population
                    ISubPopulation subPopulation = SubPopulationFactory.GetSubPopulation(_context, node, this, report);
                    if (subPopulation == null) continue;

                    int id = Converter.GetXmlValue(0, node.Attributes["ID"]);
                    if (id == 0) continue;
                    if (_mArrSubPopulation.ContainsKey(id)) continue;

                    // Add sub population
                    _mArrSubPopulation.Add(id, subPopulation);

                    // Map collection along ISubPopulation structure
                    if (!_mArrSubPopulationMap.ContainsKey(subPopulation.Id))
                    {
                        _mArrSubPopulationMap.Add(subPopulation.Id, id);
                    }
                }
            }

            public bool MatchSubPopulationByName { get; set; }

            /// <summary>
            /// Calls Delete on each stored population whose Id is -10000 or lower. The entries stay
            /// in both tables after deletion.
            /// </summary>
            public void DeleteTemporarySubPopulations()
            {
                // Delete temporary subpopulations
                foreach (ISubPopulation subpop in _mArrSubPopulation.Keys.Cast<object>().Select(key => (ISubPopulation)_mArrSubPopulation[key]).Where(subpop => subpop.Id <= -10000))
                {
                    subpop.Delete();
                }
            }

            public int SurveyId { get; private set; }
            public int UserId { get; private set; }

            /// <summary>
            /// Writes all stored populations as one collection's XML, and the empty string when
            /// none are stored. They come from a Hashtable, so their order is not defined.
            /// </summary>
            public string ToXml()
            {
                StringBuilder stb = new StringBuilder();

                if (_mArrSubPopulation.Count > 0)
                {
                    // Add subpopulations
                    ISubPopulationCollection subPopCollection = SubPopulationFactory.GetCollection();
                    foreach (object key in _mArrSubPopulation.Keys)
                    {
                        subPopCollection.Add((ISubPopulation)_mArrSubPopulation[key]);
                    }
                    stb.Append(subPopCollection.ToXml());
                }

                return stb.ToString();
            }

            #endregion
        }

        /// <summary>
        /// Each call returns a new, empty context.
        /// </summary>
        public static IXTabDefinitionContext GetDefinitionContext(IContext context)
        {
            return new XTabDefinitionContext(context);
        }

        #endregion

        #region [Page Result]

        /// <summary>
        /// Interpreter context for result pages. It carries the page number and count, title,
        /// headers, number formats and question captions, which the parsers fill before keywords in
        /// titles and headers are interpreted.
        /// </summary>
        private class XTabResultEvroZoContext :
            EvroZoContext,
            IXTabResultEvroZoContext
        {
            #region [Constructor]

            public XTabResultEvroZoContext(IContext context)
                : base(context)
            {
                CaptionOfQuestion = new CaptionOfQuestionClass();
                NumberFormattings = MergeOptionsFactory.GetNumberFormattings();
                Headers = MergeOptionsFactory.GetHeaders();
                Title = string.Empty;
            }

            #endregion

            #region [IXTabResultEvroZoContext Members]

            public int CurrentPage { get; set; }
            public int PagesCount { get; set; }
            public string Title { get; set; }
            public IMergeOptionsHeaders Headers { get; set; }
            public IMergeOptionsNumberFormattings NumberFormattings { get; set; }
            public IRowColEdge<string> CaptionOfQuestion { get; set; }

            private class CaptionOfQuestionClass : RowColEdge<string> { }

            #endregion
        }

        public static IXTabResultEvroZoContext GetResultContext(IContext context)
        {
            return new XTabResultEvroZoContext(context);
        }

        /// <summary>
        /// One page of a cross-tab result. HTML, JSON and data-table output are each built on first
        /// request by a new parser and then cached, so later calls return the same object.
        /// </summary>
        private class IxTabResultPage : IXTabResultPage
        {
            #region [Private Variables]

            private readonly IContext _context;
            private readonly CrossTab _result;
            private readonly int _seed;
            private readonly IXTabDefinition _definition;
            private readonly int _pageCount;

            private IExportDataTable _dataTableOutput;
            /// <summary>
            /// The empty string means the output is not built yet, so an output that is itself
            /// empty is rebuilt on every call.
            /// </summary>
            private string _jsonOutput = "";
            private string _htmlOutput = "";

            #endregion

            #region [Constructor]

            public IxTabResultPage(IContext context, int seed, CrossTab result, IXTabDefinition definition, int pageIndex, int pageCount)
            {
                _context = context;
                _seed = seed;
                _result = result;
                _definition = definition;
                _pageCount = pageCount;

                // An isChart of 0 means a table; any other value is treated as a chart.
                Type = _result.isChart == 0 ? eXTabResultType.Table : eXTabResultType.Chart;
                Index = pageIndex;
                Title = ReplaceJsonbyJSONCaption(result.strTitle);
            }

            #endregion

            #region [IXTabResultPage Members]

            public int Index { get; private set; }
            public string Title { get; private set; }
            public eXTabResultType Type { get; private set; }

            public string ResultToJSON()
            {
                // return value if calculated before
                if (_jsonOutput != "") return _jsonOutput;

                XTabPageResultParserToJSON builder = new XTabPageResultParserToJSON(_context, _result, _definition, Title, Index, _pageCount);
                _jsonOutput = builder.GetOutput().ToString();

                return _jsonOutput;
            }

            public string ResultToHTML()
            {
                // return value if calculated before
                if (_htmlOutput != "") return _htmlOutput;

                XTabPageResultParserToHtml builder = new XTabPageResultParserToHtml(_context, _result, _definition, Title, Index, _pageCount);
                _htmlOutput = builder.GetOutput().ToString();

                return _htmlOutput;
            }

            /// <summary>
            /// The cache ignores exportSettings and pageName after the first call, so the first
            /// caller's settings decide the table for every later call.
            /// </summary>
            public IExportDataTable ResultToDataTable(ExportSettings exportSettings, string pageName = "")
            {
                // return value if calculated before
                if (_dataTableOutput != null) return _dataTableOutput;

                XTabPageResultParserToDataTable builder = new XTabPageResultParserToDataTable(_context, _seed, _result, _definition, exportSettings, pageName, Index, _pageCount);
                _dataTableOutput = (IExportDataTable)builder.GetOutput();

                return _dataTableOutput;
            }

            /// <summary>
            /// Writes id, name and type, and includes the output only in verbose mode. JSON output
            /// is chosen when the format is json, or for a chart page whose definition has a chart
            /// template, and is embedded without encoding. Otherwise the HTML is embedded with
            /// encoding.
            /// </summary>
            public string ToJSON(JSONXTabSettings jsonSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();

                builder.Append("id", Index.ToString(CultureInfo.InvariantCulture));
                builder.Append("name", Title);

                builder.Append("type", Type == eXTabResultType.Table ? "table" : "chart");

                bool encodeOutput = true;
                // Tables and charts each have their own format setting.
                string format = Type == eXTabResultType.Table ? jsonSettings.TableFormat : jsonSettings.ChartFormat;
                if (jsonSettings.Verbose)
                {
                    string output;
                    if (format == "json" || (Type == eXTabResultType.Chart && _definition.ChartTemplate != null))
                    {
                        output = ResultToJSON();
                        encodeOutput = false;
                    }
                    else
                    {
                        output = ResultToHTML();
                    }
                    builder.Append("output", output, encodeOutput);
                }

                builder.CloseObject();
                return builder.ToString();
            }

            #endregion
        }

        /// <summary>
        /// Result pages of one execution, kept together with the definition that produced them.
        /// </summary>
        private sealed class XTabResultPageCollection :
            BasicListBase<IXTabResultPage>,
            IXTabResultPageCollection
        {
            #region [Private Variables]

            private readonly IContext _context;

            #endregion

            /// <summary>
            /// Pages are added only when a definition exists and there is at least one result.
            /// Every page shares one number from GetUniqueRandomNumber, which the data-table parser
            /// puts into the names of the style selectors it creates.
            /// </summary>
            public XTabResultPageCollection(IContext context, IList<CrossTab> results, IXTabDefinition definition)
            {
                _context = context;
                Definition = definition;

                // Add pages
                if (definition != null && results != null && results.Count > 0)
                {
                    int seed = context.GetUniqueRandomNumber();
                    for (int i = 0; i < results.Count; i++)
                    {
                        Add(new IxTabResultPage(_context, seed, results[i], definition, i, results.Count));
                    }
                }
            }

            public IXTabDefinition Definition { get; private set; }

            /// <summary>
            /// Appends each page's JSON object to one builder, in page order.
            /// </summary>
            public string ToJSON(JSONXTabSettings jsonSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IXTabResultPage page in this)
                {
                    builder.Append(page.ToJSON(jsonSettings));
                }

                return builder.ToString();
            }

            /// <summary>
            /// Builds a table-of-contents sheet: a bold title row, an empty row, then one row per
            /// page holding its title and a Page N label, both linked to Page N. N is
            /// NumerationStartAt plus the page index plus one, so with NumerationStartAt 3 the
            /// first page is Page 4, matching the sheet names that ToDataTableCollection uses.
            /// </summary>
            private IExportDataTable GetSummarySheet(int numerationStartAt)
            {
                Translation translation = _context != null && _context.Translation != null ? _context.Translation : null;
                string organiserTitle = translation != null ? translation["lblExportSummary"] : "Table of content";

                IExportDataTable summaryTable = ExportDataTableFactory.GetDataTable(organiserTitle);
                summaryTable.Columns.AutoFit = true;
                IExportDataRow row = summaryTable.NewRow();
                IExportDataCell cell = ExportDataTableFactory.GetCell(organiserTitle);
                cell.CSSStyles.Name = "Summary";
                cell.CSSStyles.Font.Size = 16;
                cell.CSSStyles.Font.IsBold = true;
                row.Add(cell);
                summaryTable.NewRow();

                // Add pages
                foreach (IXTabResultPage resultPage in this)
                {
                    IExportDataRow resultRow = summaryTable.NewRow();

                    // The same formula names the sheets in ToDataTableCollection, which keeps the
                    // link targets and sheet names in step.
                    string target = string.Format("Page {0}", numerationStartAt + resultPage.Index + 1);

                    // Result page title
                    IExportDataCell resultTitle = ExportDataTableFactory.GetCell(resultPage.Title);
                    resultTitle.Hyperlink.Target = target;
                    resultRow.Add(resultTitle);

                    // Result page link
                    IExportDataCell resultLink = ExportDataTableFactory.GetCell(target);
                    resultLink.Hyperlink.Target = target;
                    resultRow.Add(resultLink);
                }

                return summaryTable;
            }

            public IExportDataTableCollection ToDataTableCollection(ExportSettings exportSettings)
            {
                // Returns one sheet per page or, with OnePageForEveryThing, a single sheet with
                // all pages appended to the first. A summary sheet goes first only when there is
                // more than one page, the export does not skip summaries, and pages are not
                // merged.
                IExportDataTableCollection dataTables = ExportDataTableFactory.GetDataTableCollection(Definition.PortfolioItemName);
                bool onePageForEveryThing = Definition.Settings.MergeOptions.Breaks.OnePageForEveryThing;

                if (!exportSettings.SkipSummary && Count > 1 && !onePageForEveryThing)
                {
                    dataTables.Add(GetSummarySheet(exportSettings.NumerationStartAt));
                }

                IExportDataTable mergedDataTable = null;
                foreach (IXTabResultPage result in this)
                {
                    // Sheet names follow the same Page N numbering as the summary links.
                    string pageName = string.Format("Page {0}", exportSettings.NumerationStartAt + result.Index + 1);
                    IExportDataTable dataTable = result.ResultToDataTable(exportSettings, pageName);
                    // A page without a table is skipped, and the numbering of the other pages is
                    // unchanged.
                    if (dataTable == null) continue;

                    if (!onePageForEveryThing)
                    {
                        dataTables.Add(dataTable);
                        continue;
                    }

                    if (mergedDataTable == null)
                    {
                        // The first page's table becomes the merged sheet, so its caption and
                        // title name the whole merged output.
                        mergedDataTable = dataTable;
                    }
                    else
                    {
                        mergedDataTable.Add(dataTable);
                    }
                }

                if (onePageForEveryThing && mergedDataTable != null)
                {
                    dataTables.Add(mergedDataTable);
                }

                return dataTables;
            }
        }

        /// <summary>
        /// CLASS: XTabPageResultParserBase
        /// </summary>
        public abstract class XTabPageResultParserBase : IXTabPageResultParser
        {
            #region [Protected Variables]

            /// <summary>
            /// Base of the three output parsers. The constructor turns the CrossTab into XML
            /// through ToXML2 and the definition's cached AVSCrossTabDef. Parse reads header parts
            /// up to the footer, then the body, passing short intermediate nodes (t, h, f, r, c,
            /// qRow, qCol, def, data) to the abstract Write hooks, and finally calls Close.
            /// </summary>
            protected readonly IContext Context;
            protected readonly IXTabDefinition Definition;
            protected readonly string PageName;

            #endregion

            #region [Private Variables]

            /// <summary>
            /// Forward-only reader over the result XML. The header and body stages share its
            /// position, so the headers must be read before the body.
            /// </summary>
            private readonly IXmlParser _xmlParser;
            private readonly IInterpreter _keywordInterpreter;
            protected IXTabResultEvroZoContext EvroZoContext { get; private set; }

            #endregion

            #region [Constructor]

            /// <summary>
            /// Fills the interpreter context with the one-based page number, page count, title and
            /// raw headers before any text is interpreted, so keywords in titles and headers can
            /// refer to them.
            /// </summary>
            protected XTabPageResultParserBase(IContext context, CrossTab result, IXTabDefinition definition, string pageName, int pageIndex, int pageCount)
            {
                Context = context;
                Definition = definition;
                PageName = pageName;
                EvroZoContext = XTabFactory.GetResultContext(Context);

                // pageIndex is zero-based, so the first page shows as page 1.
                EvroZoContext.CurrentPage = pageIndex + 1;
                EvroZoContext.PagesCount = pageCount;
                EvroZoContext.Title = ReplaceJsonbyJSONCaption(result.strTitle);
                EvroZoContext.Headers.Headers.Left = result.strLeftHeader;
                EvroZoContext.Headers.Headers.Center = result.strCenterHeader;
                EvroZoContext.Headers.Headers.Right = result.strRightHeader;
                EvroZoContext.Headers.Footers.Left = result.strLeftFooter;
                EvroZoContext.Headers.Footers.Center = result.strCenterFooter;
                EvroZoContext.Headers.Footers.Right = result.strRightFooter;

                EvroZoContext.NumberFormattings = definition.Settings.MergeOptions.NumberFormattings;

                _keywordInterpreter = KeywordsInterpreterFactory.GetXTabResultInterpreter(context);

                // The definition's cached AVSCrossTabDef is set by ToAVSCrossTabDef, which
                // DoCrossTab calls before any page exists.
                string xml = result.ToXML2(definition.AVSCrossTabDef);
                _xmlParser = XmlParserFactory.CreateFromString(xml);
                LastException = null;
            }

            #endregion

            #region [Functions]

            /// <summary>
            /// The order matters. CreateHeaderSections consumes the reader up to the footer,
            /// CreateBodySection reads the rest, and Close lets each subclass finish its output.
            /// </summary>
            protected void Parse()
            {
                CreateHeaderSections();
                CreateBodySection();
                Close();
            }

            /// <summary>
            /// Maps long and short source class names, ignoring case, to the short CSS names that
            /// the HTML parser tests with its patterns; unknown names pass through unchanged.
            /// Example: BRDTable and btbl both become border-table, while an unknown name stays as
            /// given.
            /// </summary>
            private static string GetReduceClassName(string className)
            {
                switch (className.ToLower())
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
                    case "responseorderinrow":
                        return "resp-order-row";
                    default:
                        return className;
                }
            }

            /// <summary>
            /// Returns the Caption of a JSON object value. The input comes back unchanged when it
            /// is empty, is not a JSON object, has no Caption, or fails to decode. Example:
            /// {"Caption":"Age"} gives Age, while 25 gives 25.
            /// </summary>
            protected static string ParseJSONValue(string value)
            {
                string returnValue = value;
                if (returnValue == string.Empty) return returnValue;
                // Special caption for value which contains json
                try
                {
                    object json = JSON.JsonDecode(returnValue);
                    // The type is compared by name, so only a decoded Hashtable counts; arrays and
                    // plain values keep the original text.
                    if (json != null && json.GetType().Name == "Hashtable")
                    {
                        Hashtable hash = (Hashtable)json;
                        if (hash.ContainsKey("Caption"))
                        {
                            returnValue = hash["Caption"].ToString();
                        }
                    }
                }
                catch
                {
                }

                return returnValue;
            }

            /// <summary>
            /// Decodes the value and returns it as a Hashtable. Empty text, JSON that is not an
            /// object, and text that fails to decode all give null.
            /// </summary>
            protected static Hashtable ParseJSON(string value)
            {
                string json = value;
                if (json == string.Empty) return null;
                // Special caption for value which contains json
                try
                {
                    object jsonDecoded = JSON.JsonDecode(json);
                    if (jsonDecoded != null && jsonDecoded.GetType().Name == "Hashtable")
                    {
                        return (Hashtable)jsonDecoded;
                    }
                }
                catch
                {
                }

                return null;
            }

            #endregion

            #region [Process Functions]

            /// <summary>
            /// Runs the keyword interpreter on the text using the shared page context, so every
            /// field set on EvroZoContext before this call is visible to keywords.
            /// </summary>
            private string Interpret(string text)
            {
                EvroZoContext.Input = text;
                IEvroZoContextBase result = _keywordInterpreter.Interpret(EvroZoContext);
                return result.Output.ToString();
            }

            /// <summary>
            /// Create header sections
            /// </summary>
            private void CreateHeaderSections()
            {
                // Reads until a FOOTER element has been handled or its end tag is met, dispatching
                // TITLE, HEADER and FOOTER; other nodes are skipped. BuildHeaderSections runs only
                // afterwards, so subclasses have the title and headers before body nodes arrive.
                while (_xmlParser.MoveNext())
                {
                    IXmlNode node = _xmlParser.Current;
                    if (node.Type == eXmlNodeType.EndElement && node.Name == "FOOTER")
                    {
                        break;
                    }

                    if (node.Type != eXmlNodeType.Element) { continue; }

                    if (node.Name == "TITLE")
                    {
                        CreateTitle();
                    }
                    else if (node.Name == "HEADER")
                    {
                        CreateHeaderFooter(true);
                    }
                    else if (node.Name == "FOOTER")
                    {
                        CreateHeaderFooter(false);
                        // Leaving right after the footer puts the reader at the body for
                        // CreateBodySection.
                        break;
                    }
                }

                BuildHeaderSections();
            }

            /// <summary>
            /// Create Title
            /// </summary>
            private void CreateTitle()
            {
                // By default center
                string align = "0";
                // Visibility starts as -1 and becomes 0 only when VISIBLE is exactly 0.
                string visible = "-1";
                string value = string.Empty;

                IXmlNode node = _xmlParser.Current;
                if (node.Attributes.Contains("ALIGN"))
                {
                    align = node.Attributes["ALIGN"].Value;
                }
                if (node.Attributes.Contains("VISIBLE"))
                {
                    if (node.Attributes["VISIBLE"].Value == "0") visible = "0";
                }

                // For a TITLE element with content, the next node is read as its text. If that
                // node is not text, the value stays empty and the reader has still moved one step.
                if (!node.IsSingleTag)
                {
                    // Get the header/footer
                    _xmlParser.MoveNext();
                    IXmlNode text = _xmlParser.Current;
                    if (text.Type == eXmlNodeType.Text)
                    {
                        value = text.Value;
                    }
                }

                // Build xml string
                IXmlNode titleNode = new XmlParserNode()
                {
                    Name = "t",
                    IsSingleTag = true
                };
                titleNode.Attributes.Add(new XmlParserAttribute("al", align));
                titleNode.Attributes.Add(new XmlParserAttribute("isV", visible));
                // The title is interpreted for keywords, then stripped of JSON objects. The result
                // also becomes the context title, which later header and footer interpretation
                // sees.
                titleNode.Attributes.Add(new XmlParserAttribute("c", ReplaceJsonbyJSONCaption(Interpret(value))));
                EvroZoContext.Title = titleNode.Attributes["c"].Value;

                WriteTitle(titleNode);
            }

            /// <summary>
            /// Create header
            /// </summary>
            private void CreateHeaderFooter(bool isHeader)
            {
                // Collects the LEFT, CENTER and RIGHT texts until the matching end tag.
                // Self-closing parts stay empty, and a repeated part keeps its last text.
                string endWord = isHeader ? "HEADER" : "FOOTER";
                string left = string.Empty;
                string center = string.Empty;
                string right = string.Empty;

                while (_xmlParser.MoveNext())
                {
                    IXmlNode node = _xmlParser.Current;
                    if (node.Type == eXmlNodeType.EndElement && node.Name == endWord)
                    {
                        break;
                    }

                    if (node.Type != eXmlNodeType.Element) { continue; }
                    if (node.IsSingleTag) { continue; }

                    // Get the header/footer
                    _xmlParser.MoveNext();
                    // A part's text is the node that follows its start tag. When that node is not
                    // text, the part is treated as empty.
                    IXmlNode text = _xmlParser.Current;
                    string value = string.Empty;
                    if (text.Type == eXmlNodeType.Text)
                    {
                        value = text.Value;
                    }

                    // Add to header
                    if (node.Name == "LEFT") left = value;
                    if (node.Name == "CENTER") center = value;
                    if (node.Name == "RIGHT") right = value;
                }

                // Build xml string
                string headerFooterTag = isHeader ? "h" : "f";
                IXmlNode hfNode = new XmlParserNode
                {
                    Name = headerFooterTag,
                    IsSingleTag = true
                };
                // Each part is interpreted and stripped of JSON objects. It is then stored in the
                // context, replacing the raw value set in the constructor, before the subclass
                // receives the node.
                hfNode.Attributes.Add(new XmlParserAttribute("l", ReplaceJsonbyJSONCaption(Interpret(left))));
                hfNode.Attributes.Add(new XmlParserAttribute("c", ReplaceJsonbyJSONCaption(Interpret(center))));
                hfNode.Attributes.Add(new XmlParserAttribute("r", ReplaceJsonbyJSONCaption(Interpret(right))));

                if (isHeader)
                {
                    EvroZoContext.Headers.Headers.Left = hfNode.Attributes["l"].Value;
                    EvroZoContext.Headers.Headers.Center = hfNode.Attributes["c"].Value;
                    EvroZoContext.Headers.Headers.Right = hfNode.Attributes["r"].Value;

                    WriteHeader(hfNode);
                }
                else
                {
                    EvroZoContext.Headers.Footers.Left = hfNode.Attributes["l"].Value;
                    EvroZoContext.Headers.Footers.Center = hfNode.Attributes["c"].Value;
                    EvroZoContext.Headers.Footers.Right = hfNode.Attributes["r"].Value;

                    WriteFooter(hfNode);
                }
            }

            /// <summary>
            /// Create body section
            /// </summary>
            private void CreateBodySection()
            {
                // Dispatches body elements until the reader ends. Each handler consumes its
                // element's content, so the loop resumes after it.
                while (_xmlParser.MoveNext())
                {
                    IXmlNode node = _xmlParser.Current;
                    if (node.Type != eXmlNodeType.Element) { continue; }

                    if (node.Name == "ROW")
                    {
                        CreateRow();
                    }
                    else if (node.Name == "ROWQUESTION")
                    {
                        CreateCaptionOfQuestion("qRow");
                    }
                    else if (node.Name == "COLUMNQUESTION")
                    {
                        CreateCaptionOfQuestion("qCol");
                    }
                    else if (node.Name == "DEFINITION")
                    {
                        CreateChartDefinition();
                    }
                    else if (node.Name == "DATA")
                    {
                        CreateChartData();
                    }
                }
            }

            /// <summary>
            /// Create a row
            /// </summary>
            private void CreateRow()
            {
                // Writes an r start node, a c node for each CELL, then an r end node. A ROW
                // without HEIGHT gets height 0 and id 1, which the HTML and JSON parsers read as
                // the column-definition row.
                IXmlNode row = _xmlParser.Current;

                string height = "0"; // Default: hide row
                string id = string.Empty;
                if (row.Attributes.Contains("HEIGHT"))
                {
                    height = row.Attributes["HEIGHT"].Value;
                }
                else
                {
                    // Titles
                    id = "1";
                }

                IXmlNode rowNode = new XmlParserNode
                {
                    Name = "r",
                    IsSingleTag = false
                };
                rowNode.Attributes.Add(new XmlParserAttribute("h", height));
                if (id != string.Empty)
                {
                    rowNode.Attributes.Add(new XmlParserAttribute("id", id));
                }
                WriteNode(rowNode);

                while (_xmlParser.MoveNext())
                {
                    IXmlNode node = _xmlParser.Current;
                    if (node.Type == eXmlNodeType.EndElement && node.Name == "ROW")
                    {
                        break;
                    }

                    // Other end tags inside the row, such as those of cells, are ignored.
                    if (node.Type == eXmlNodeType.EndElement) continue;

                    if (node.Name == "CELL")
                    {
                        CreateCell();
                    }
                }

                // Close row node
                IXmlNode rowNodeEnd = new XmlParserNode
                {
                    Name = "r",
                    Type = eXmlNodeType.EndElement
                };
                WriteNode(rowNodeEnd);
            }

            /// <summary>
            /// Create a cell
            /// </summary>
            private void CreateCell()
            {
                // A cell that has an ISSHOW attribute is dropped, whatever its value. Without
                // COLID the cell is a column-definition cell and only its id and width are
                // written; otherwise the full cell is written with reduced class names.
                IXmlNode cell = _xmlParser.Current;
                if (cell.Attributes.Contains("ISSHOW")) return;

                if (!cell.Attributes.Contains("COLID"))
                {
                    // Caption cell
                    string id = string.Empty;
                    if (cell.Attributes.Contains("ID"))
                    {
                        id = cell.Attributes["ID"].Value;
                    }

                    string width = string.Empty;
                    if (cell.Attributes.Contains("WIDTH"))
                    {
                        width = cell.Attributes["WIDTH"].Value;
                    }

                    IXmlNode rowNode = new XmlParserNode
                    {
                        Name = "c",
                        IsSingleTag = true
                    };
                    rowNode.Attributes.Add(new XmlParserAttribute("id", id));
                    rowNode.Attributes.Add(new XmlParserAttribute("w", width));
                    WriteNode(rowNode);
                }
                else
                {
                    // Cell!!
                    string rowIdx = string.Empty;
                    if (cell.Attributes.Contains("ROWID"))
                    {
                        rowIdx = cell.Attributes["ROWID"].Value;
                    }

                    string colIdx = string.Empty;
                    if (cell.Attributes.Contains("COLID"))
                    {
                        colIdx = cell.Attributes["COLID"].Value;
                    }

                    string caption = string.Empty;
                    if (cell.Attributes.Contains("CAPTION"))
                    {
                        caption = cell.Attributes["CAPTION"].Value;
                    }

                    string brdBottom = string.Empty;
                    if (cell.Attributes.Contains("BDRCLASSBOTTOM"))
                    {
                        brdBottom = GetReduceClassName(cell.Attributes["BDRCLASSBOTTOM"].Value);
                    }

                    string brdRight = string.Empty;
                    if (cell.Attributes.Contains("BDRCLASSRIGHT"))
                    {
                        brdRight = GetReduceClassName(cell.Attributes["BDRCLASSRIGHT"].Value);
                    }

                    string classname = string.Empty;
                    if (cell.Attributes.Contains("CLASSNAME"))
                    {
                        classname = GetReduceClassName(cell.Attributes["CLASSNAME"].Value);
                    }

                    string colSpan = string.Empty;
                    if (cell.Attributes.Contains("COLSPAN"))
                    {
                        // A span of 1 is left out, so cs and rs appear only for real spans.
                        if (cell.Attributes["COLSPAN"].Value != "1")
                        {
                            colSpan = cell.Attributes["COLSPAN"].Value;
                        }
                    }

                    string rowSpan = string.Empty;
                    if (cell.Attributes.Contains("ROWSPAN"))
                    {
                        if (cell.Attributes["ROWSPAN"].Value != "1")
                        {
                            rowSpan = cell.Attributes["ROWSPAN"].Value;
                        }
                    }

                    string width = string.Empty;
                    if (cell.Attributes.Contains("WIDTH"))
                    {
                        width = cell.Attributes["WIDTH"].Value;
                    }

                    string style = string.Empty;
                    if (cell.Attributes.Contains("STYLE"))
                    {
                        style = cell.Attributes["STYLE"].Value;
                    }

                    IXmlNode brddNode = new XmlParserNode
                    {
                        Name = "c",
                        IsSingleTag = true
                    };
                    // Caption, bottom border, right border and class are always written, even when
                    // empty, because the HTML parser reads c, brB, brR and cl without checking for
                    // them. The remaining attributes appear only when set.
                    brddNode.Attributes.Add(new XmlParserAttribute("c", caption));
                    if (colSpan != string.Empty)
                    {
                        brddNode.Attributes.Add(new XmlParserAttribute("cs", colSpan));
                    }
                    if (rowSpan != string.Empty)
                    {
                        brddNode.Attributes.Add(new XmlParserAttribute("rs", rowSpan));
                    }
                    brddNode.Attributes.Add(new XmlParserAttribute("brB", brdBottom));
                    brddNode.Attributes.Add(new XmlParserAttribute("brR", brdRight));
                    brddNode.Attributes.Add(new XmlParserAttribute("cl", classname));
                    if (style != string.Empty)
                    {
                        brddNode.Attributes.Add(new XmlParserAttribute("st", style));
                    }
                    if (width != string.Empty)
                    {
                        brddNode.Attributes.Add(new XmlParserAttribute("w", width));
                    }
                    if (rowIdx != string.Empty)
                    {
                        brddNode.Attributes.Add(new XmlParserAttribute("rowIdx", rowIdx));
                    }
                    if (colIdx != string.Empty)
                    {
                        brddNode.Attributes.Add(new XmlParserAttribute("colIdx", colIdx));
                    }
                    WriteNode(brddNode);
                }
            }

            /// <summary>
            /// Writes a qRow or qCol node holding the element's text; a self-closing element writes
            /// nothing.
            /// </summary>
            private void CreateCaptionOfQuestion(string nodeCaption)
            {
                // If already single tag return the node
                if (_xmlParser.Current.IsSingleTag) return;

                IXmlNode qNode = new XmlParserNode
                {
                    Name = nodeCaption,
                    Type = eXmlNodeType.Element,
                    IsSingleTag = true
                };

                // Get the caption
                string value = string.Empty;
                eXmlNodeType type = _xmlParser.Current.Type;
                // Reads forward to the first end tag of any name, keeping the last text node seen
                // as the caption.
                while (type != eXmlNodeType.EndElement)
                {
                    _xmlParser.MoveNext();
                    if (_xmlParser.Current.Type == eXmlNodeType.Text)
                        value = _xmlParser.Current.Value;
                    type = _xmlParser.Current.Type;
                }

                qNode.Attributes.Add(new XmlParserAttribute("c", value));

                WriteNode(qNode);
            }

            /// <summary>
            /// Writes a def start node, one c node per COL and one r node per ROW with id and
            /// caption (empty when missing), then a def end node. Other elements inside DEFINITION
            /// are skipped.
            /// </summary>
            private void CreateChartDefinition()
            {
                IXmlNode defNode = new XmlParserNode
                {
                    Name = "def",
                    Type = eXmlNodeType.Element,
                    IsSingleTag = false
                };
                WriteNode(defNode);

                while (_xmlParser.MoveNext())
                {
                    IXmlNode node = _xmlParser.Current;
                    if (node.Type == eXmlNodeType.EndElement && node.Name == "DEFINITION")
                    {
                        break;
                    }

                    if (node.Type == eXmlNodeType.EndElement) continue;

                    string tag = string.Empty;
                    if (node.Name == "COL") tag = "c";
                    if (node.Name == "ROW") tag = "r";
                    if (tag == string.Empty)
                    {
                        continue;
                    }

                    IXmlNode colNode = new XmlParserNode
                    {
                        Name = tag,
                        Type = eXmlNodeType.Element,
                        IsSingleTag = true
                    };
                    string id = string.Empty;
                    if (node.Attributes.Contains("ID")) id = node.Attributes["ID"].Value;
                    colNode.Attributes.Add(new XmlParserAttribute("id", id));
                    string caption = string.Empty;
                    if (node.Attributes.Contains("CAPTION")) caption = node.Attributes["CAPTION"].Value;
                    colNode.Attributes.Add(new XmlParserAttribute("c", caption));
                    WriteNode(colNode);
                }

                defNode = new XmlParserNode
                {
                    Name = "def",
                    IsSingleTag = false,
                    Type = eXmlNodeType.EndElement
                };
                WriteNode(defNode);
            }

            /// <summary>
            /// Writes a data start node, one c node per CELL with r, c, v and calcId taken from
            /// ROW, COL, VALUE and CLASSIDX (empty when missing), then a data end node.
            /// </summary>
            private void CreateChartData()
            {
                IXmlNode dataNode = new XmlParserNode
                {
                    Name = "data",
                    IsSingleTag = false,
                    Type = eXmlNodeType.Element
                };
                WriteNode(dataNode);

                while (_xmlParser.MoveNext())
                {
                    IXmlNode node = _xmlParser.Current;
                    if (node.Type == eXmlNodeType.EndElement && node.Name == "DATA")
                    {
                        break;
                    }

                    if (node.Type == eXmlNodeType.EndElement) continue;
                    if (node.Name != "CELL") continue;

                    IXmlNode colNode = new XmlParserNode
                    {
                        Name = "c",
                        IsSingleTag = true,
                        Type = eXmlNodeType.Element
                    };

                    string row = string.Empty;
                    if (node.Attributes.Contains("ROW")) row = node.Attributes["ROW"].Value;
                    colNode.Attributes.Add(new XmlParserAttribute("r", row));
                    string col = string.Empty;
                    if (node.Attributes.Contains("COL")) col = node.Attributes["COL"].Value;
                    colNode.Attributes.Add(new XmlParserAttribute("c", col));
                    string value = string.Empty;
                    if (node.Attributes.Contains("VALUE")) value = node.Attributes["VALUE"].Value;
                    colNode.Attributes.Add(new XmlParserAttribute("v", value));
                    string cellId = string.Empty;
                    if (node.Attributes.Contains("CLASSIDX")) cellId = node.Attributes["CLASSIDX"].Value;
                    colNode.Attributes.Add(new XmlParserAttribute("calcId", cellId));
                    WriteNode(colNode);
                }

                dataNode = new XmlParserNode
                {
                    Name = "data",
                    IsSingleTag = false,
                    Type = eXmlNodeType.EndElement
                };
                WriteNode(dataNode);
            }

            #endregion

            #region [Writing Functions]

            /// <summary>
            /// Subclass hooks are called in this order: WriteTitle, WriteHeader and WriteFooter
            /// while headers are read, BuildHeaderSections once after them, WriteNode for each body
            /// node, and Close last.
            /// </summary>
            protected abstract void BuildHeaderSections();
            protected abstract void WriteTitle(IXmlNode titleNode);
            protected abstract void WriteHeader(IXmlNode headerNode);
            protected abstract void WriteFooter(IXmlNode footerNode);
            protected abstract void WriteNode(IXmlNode node);
            protected virtual void Close() { }

            #endregion

            #region [IXTabPageResultParser members]

            public abstract object GetOutput();
            /// <summary>
            /// Set to null in the constructor and not changed by this class.
            /// </summary>
            public Exception LastException { get; private set; }

            #endregion
        }

        /// <summary>
        /// CLASS: XTabPageResultParserToDataTable
        /// </summary>
        private class XTabPageResultParserToDataTable :
            XTabPageResultParserBase
        {
            #region [Constants]

            /// <summary>
            /// Size of the chart area in cells. The chart sits at column 0 and spans 7 columns and
            /// 20 rows, and OpenChartDefinition reserves 21 empty rows under its start row.
            /// </summary>
            private const int ChartColspan = 7;
            private const int ChartRowspan = 20;

            #endregion

            #region [Private Variables]

            private readonly IExportDataTable _output;
            private readonly int _seed;
            private readonly ExportSettings _exportSettings;

            /// <summary>
            /// Header parts are stored here while headers are read, and written to the table by
            /// BuildHeaderSections; the footnote is written by Close.
            /// </summary>
            private IXmlNode _titleNode;
            /// <summary>
            /// While either chart flag is set, WriteNode sends every node to chart handling instead
            /// of table handling.
            /// </summary>
            private bool _isWritingChartDefinition;
            private bool _isWritingChartData;
            /// <summary>
            /// Stays true until a second row begins; cells of the first row get a top border as
            /// well.
            /// </summary>
            private bool _isFirstRow = true;
            private IExportDataRow _currentRow;
            /// <summary>
            /// Records whether the current row has received any cell, so that in Iris format an
            /// empty row can be reused by the next row start.
            /// </summary>
            private bool _isCurrentRowEmpty = true;

            private readonly ICSSBorder _defaultBorder;

            private IExportChart _chartBuilder;
            private IExportDataRow _chartHeaderRow;

            private string _headerLeft;
            private string _headerCenter;
            private string _headerRight;

            private string _footnote;

            /// <summary>
            /// One CSS selector per distinct style string, so cells with equal styles share a
            /// single selector.
            /// </summary>
            private readonly Hashtable _stylesCache = new Hashtable();

            #endregion

            #region [Constructor]

            /// <summary>
            /// The sheet caption is the page name if given, else the interpreted page title, else
            /// Page N with a one-based N.
            /// </summary>
            public XTabPageResultParserToDataTable(IContext context, int seed, CrossTab result, IXTabDefinition definition, ExportSettings exportSettings, string pageName, int pageIndex, int pageCount)
                : base(context, result, definition, pageName, pageIndex, pageCount)
            {
                _exportSettings = exportSettings;
                _seed = seed;

                // Create output
                string caption = PageName;
                if (string.IsNullOrEmpty(caption))
                {
                    caption = EvroZoContext.Title;
                }
                if (string.IsNullOrEmpty(caption))
                {
                    caption = string.Format("Page {0}", pageIndex + 1);
                }

                _output = ExportDataTableFactory.GetDataTable(caption);
                _output.Title = EvroZoContext.Title;

                // One-unit solid black border applied to table cells and chart cells.
                _defaultBorder = new CSSBorder() { Size = 1, HexaColor = "#000000", Type = "solid" };
            }

            #endregion

            #region [Functions]

            /// <summary>
            /// Every call runs the parser again and appends to the same table, so each instance is
            /// meant to produce its output once; IxTabResultPage caches it.
            /// </summary>
            public override object GetOutput()
            {
                Parse();
                return _output;
            }

            private void AddEmptyRows(int numberOfRow)
            {
                for (int i = 0; i < numberOfRow; i++)
                {
                    _output.NewRow();
                }
            }

            #endregion

            #region [Writing Tags Functions]

            protected override void WriteTitle(IXmlNode titleNode)
            {
                _titleNode = titleNode;
            }

            /// <summary>
            /// Keeps the raw header parts. Only the left part is used later, and only in Iris
            /// exports.
            /// </summary>
            protected override void WriteHeader(IXmlNode headerNode)
            {
                if (headerNode?.Attributes == null) return;
                _headerLeft = headerNode.Attributes["l"]?.Value;
                _headerCenter = headerNode.Attributes["c"]?.Value;
                _headerRight = headerNode.Attributes["r"]?.Value;
            }

            /// <summary>
            /// Only the footer's left part is kept, as the footnote. An empty left part leaves the
            /// footnote unset.
            /// </summary>
            protected override void WriteFooter(IXmlNode footerNode)
            {
                if (string.IsNullOrEmpty(footerNode?.Attributes?["l"]?.Value)) return;
                _footnote = footerNode.Attributes["l"].Value;
            }

            /// <summary>
            /// Writes the portfolio item name row and an empty row. Then, if the title is visible
            /// or any header part is set, it writes a title row and, in Iris format, a header row.
            /// In Iris format a label cell holding a literal placeholder string comes before the
            /// title value and the header value.
            /// </summary>
            protected override void BuildHeaderSections()
            {
                // Title
                if (!string.IsNullOrEmpty(Definition.PortfolioItemName))
                {
                    // Portfolio item name
                    IExportDataRow titleRow = _output.NewRow();
                    IExportDataCell titleCell = ExportDataTableFactory.GetCell(Definition.PortfolioItemName);
                    titleCell.CSSStyles.Name = "Title";
                    titleCell.CSSStyles.Font.Size = 16;
                    titleCell.CSSStyles.Font.IsBold = true;
                    titleRow.Add(titleCell);

                    AddEmptyRows(1);
                }

                // The title is written only when the merge options make it visible and a title
                // node with a c attribute was read.
                bool writeHeader = Definition.Settings.MergeOptions.Sizes.Title.Visible && _titleNode?.Attributes != null && _titleNode.Attributes.Contains("c");

                // Nothing more is written when there is neither a title nor any non-blank header
                // part.
                if (!writeHeader && string.IsNullOrWhiteSpace(_headerLeft) && string.IsNullOrWhiteSpace(_headerCenter) && string.IsNullOrWhiteSpace(_headerRight))
                {
                    return;
                }

                string titleValue = !writeHeader ? "" : ReplaceJsonbyJSONCaption(_titleNode.Attributes["c"].Value);

                // Table title
                if (!string.IsNullOrWhiteSpace(titleValue))
                {
                    IExportDataRow titleTableRow = _output.NewRow();

                    // In Iris format the label cell comes first, so the title value lands in the
                    // second column.
                    if (_exportSettings?.Format == ExportSettings.eFormat.Iris)
                    {
                        IExportDataCell labelTableCell = ExportDataTableFactory.GetCell();
                        labelTableCell.CSSStyles.Name = "SubTitle";
                        labelTableCell.CSSStyles.Font.Size = 15;
                        labelTableCell.CSSStyles.Font.IsItalic = true;
                        labelTableCell.Value = "!#ConnectionName";
                        titleTableRow.Add(labelTableCell);
                    }

                    IExportDataCell titleTableCell = ExportDataTableFactory.GetCell();
                    titleTableCell.CSSStyles.Name = "SubTitle";
                    titleTableCell.CSSStyles.Font.Size = 15;
                    titleTableCell.CSSStyles.Font.IsBold = true;
                    titleTableCell.Value = Converter.HTMLDecode(titleValue);
                    titleTableRow.Add(titleTableCell);
                }

                // Table headers
                if (_exportSettings?.Format == ExportSettings.eFormat.Iris)
                {
                    if (!string.IsNullOrWhiteSpace(_headerLeft))
                    {
                        IExportDataRow headerTableRow = _output.NewRow();

                        IExportDataCell labelTableCell = ExportDataTableFactory.GetCell();
                        labelTableCell.CSSStyles.Name = "SubTitle";
                        labelTableCell.CSSStyles.Font.Size = 15;
                        labelTableCell.CSSStyles.Font.IsItalic = true;
                        labelTableCell.Value = "!#ConnectionAltName";
                        headerTableRow.Add(labelTableCell);

                        string headerLeft = _headerLeft;

                        IExportDataCell headerTableCell = ExportDataTableFactory.GetCell();
                        headerTableCell.CSSStyles.Name = "SubTitle";
                        headerTableCell.CSSStyles.Font.Size = 15;
                        headerTableCell.CSSStyles.Font.IsBold = false;
                        headerTableCell.Value = Converter.HTMLDecode(headerLeft);
                        headerTableRow.Add(headerTableCell);
                    }
                }
            }

            /// <summary>
            /// def and data nodes are recognised by name, and the nodes between them by the active
            /// chart flags.
            /// </summary>
            protected override void WriteNode(IXmlNode node)
            {
                bool isChartNode = (_isWritingChartData || _isWritingChartDefinition) || node.Name == "def" || node.Name == "data";

                if (!isChartNode)
                {
                    BuildTableNode(node);
                }
                else
                {
                    BuildChartNode(node);
                }
            }

            /// <summary>
            /// Adds a footnote row when a footnote exists, then always one empty row. When pages
            /// are merged into one sheet, that row leaves a gap after each page.
            /// </summary>
            protected override void Close()
            {
                if (!string.IsNullOrWhiteSpace(_footnote))
                {
                    IExportDataRow footRow = _output.NewRow();
                    IExportDataCell footCell = ExportDataTableFactory.GetCell();
                    footCell.CSSStyles.Name = "Footnote";
                    footCell.CSSStyles.Font.Size = 15;
                    footCell.Value = Converter.HTMLDecode(_footnote);
                    footRow.Add(footCell);
                }

                AddEmptyRows(1);
            }

            #endregion

            #region [Table Tag Functions]

            private void BuildTableNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "r":
                        WriteRow(node);
                        break;
                    case "c":
                        WriteCell(node);
                        break;
                }
            }

            /// <summary>
            /// Only start nodes open a row; end nodes are ignored. In Iris format a row start that
            /// follows a row with no cells reuses that row, so rows without cells, such as the
            /// column-definition row, do not show up.
            /// </summary>
            private void WriteRow(IXmlNode node)
            {
                if (node.Type != eXmlNodeType.Element) return;

                // Turns false at the second row start, even when the first row received no cells.
                if (_currentRow != null) _isFirstRow = false;

                if (_currentRow != null && _isCurrentRowEmpty && _exportSettings?.Format == ExportSettings.eFormat.Iris)
                {
                    // Skip empty rows
                }
                else
                {
                    _currentRow = _output.NewRow();
                    _isCurrentRowEmpty = true;
                }
            }

            private void WriteCell(IXmlNode node)
            {
                // Cells arriving before any row, and column-definition cells, which have no c
                // attribute, are not added.
                if (_currentRow == null) return;
                if (!node.Attributes.Contains("c")) return;

                _currentRow.Add(ToDataCell(node));
                _isCurrentRowEmpty = false;
            }

            /// <summary>
            /// Builds an export cell. The caption has JSON captions replaced and is HTML-decoded,
            /// the style depends on whether the caption is a number, spans and a cached selector
            /// are applied, and left, right and bottom borders are set, plus a top border on the
            /// first row.
            /// </summary>
            private IExportDataCell ToDataCell(IXmlNode node)
            {
                IExportDataCell cell = ExportDataTableFactory.GetCell();
                cell.Value = string.Empty;
                string value = node.Attributes["c"].Value;
                if (node.Attributes.Contains("c"))
                {
                    value = Converter.HTMLDecode(ReplaceJsonbyJSONCaption(value));
                    cell.Value = value;
                }

                // Specific number style
                if (MathUsefull.IsNumber(value))
                {
                    // Numeric captions are right-aligned under DataNumber; all other captions use
                    // DataText.
                    cell.CSSStyles.Name = "DataNumber";
                    cell.CSSStyles.Font.Align = (int)CSSFont.eHorizontalAlign.Right;
                }
                else
                {
                    cell.CSSStyles.Name = "DataText";
                }

                // Colspan
                if (node.Attributes.Contains("cs"))
                {
                    cell.Colspan = Converter.ToInt(node.Attributes["cs"].Value);
                }

                // Rowspan
                if (node.Attributes.Contains("rs"))
                {
                    cell.Rowspan = Converter.ToInt(node.Attributes["rs"].Value);
                }

                // Style
                if (node.Attributes.Contains("st"))
                {
                    string htmlStyle = node.Attributes["st"].Value;

                    // Specific extended or classical Syvonix style
                    ICSSSelector style;
                    if (!_stylesCache.ContainsKey(htmlStyle))
                    {
                        // The selector name is style_ followed by the page seed and the style
                        // text, while the cache key is the style text alone.
                        const string styleStandard = "style_";
                        string name = styleStandard + _seed + htmlStyle;
                        _stylesCache.Add(htmlStyle, new CSSSelector(name, htmlStyle));
                    }

                    style = (ICSSSelector)_stylesCache[htmlStyle];

                    // Apply style
                    cell.CSSStyles.Merge(style);
                }

                // Borders
                if (_isFirstRow)
                {
                    // FirstRow is appended to the existing style name, for example giving
                    // DataNumber FirstRow.
                    cell.CSSStyles.Name += " FirstRow";
                    cell.CSSStyles.Borders.Top = _defaultBorder;
                }

                cell.CSSStyles.Borders.Left = _defaultBorder;
                cell.CSSStyles.Borders.Right = _defaultBorder;
                cell.CSSStyles.Borders.Bottom = _defaultBorder;

                return cell;
            }

            #endregion

            #region [Chart Tags Functions]

            /// <summary>
            /// def and data nodes switch chart mode on and off. Every other node goes to the
            /// definition writer or the data writer, whichever mode is active.
            /// </summary>
            private void BuildChartNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "def":
                        WriteChartDefinition(node);
                        return;
                    case "data":
                        WriteChartData(node);
                        return;
                }

                if (_isWritingChartDefinition)
                {
                    WriteChartDefinitionNode(node);
                    return;
                }

                if (_isWritingChartData)
                {
                    WriteChartDataNode(node);
                }
            }

            private void WriteChartDefinition(IXmlNode node)
            {
                switch (node.Type)
                {
                    case eXmlNodeType.Element:
                        OpenChartDefinition();
                        break;
                    case eXmlNodeType.EndElement:
                        CloseChartDefinition();
                        break;
                }
            }

            /// <summary>
            /// Adds a blank row, then records the next row index as the chart's top-left position
            /// and reserves 21 empty rows for it. It then starts the header row with an empty
            /// top-left cell. For example, a table with 5 rows grows to 28: one blank row, 21
            /// reserved rows and the header row.
            /// </summary>
            private void OpenChartDefinition()
            {
                _isWritingChartDefinition = true;
                _output.NewRow();

                _chartBuilder = ExportDataTableFactory.GetChart();
                _chartBuilder.IsImageFile = false;
                _chartBuilder.Template = Definition.ChartTemplate;

                _chartBuilder.RowIndex = _output.GetNextRowIndex();
                _chartBuilder.ColumnIndex = 0;
                _chartBuilder.Colspan = ChartColspan;
                _chartBuilder.Rowspan = ChartRowspan;

                AddEmptyRows(ChartRowspan + 1);

                _chartHeaderRow = _output.NewRow();
                IExportDataCell topCell = ExportDataTableFactory.GetCell(string.Empty);
                topCell.CSSStyles.Name = "TopLeft";
                topCell.CSSStyles.Borders.Left = _defaultBorder;
                topCell.CSSStyles.Borders.Top = _defaultBorder;
                topCell.CSSStyles.Borders.Right = _defaultBorder;
                topCell.CSSStyles.Borders.Bottom = _defaultBorder;
                _chartHeaderRow.Add(topCell);
            }

            /// <summary>
            /// Sets the chart's data range from the header row to the last row written, and from
            /// column 0 to the last header cell. Example: a top-left cell plus three category cells
            /// gives EndDataColumn 3.
            /// </summary>
            private void CloseChartDefinition()
            {
                _chartBuilder.BeginDataRow = _chartHeaderRow.Index;
                _chartBuilder.BeginDataColumn = 0;
                _chartBuilder.EndDataColumn = _chartHeaderRow.Count - 1;
                _chartBuilder.EndDataRow = _output.GetNextRowIndex() - 1;

                _output.Charts.Add(_chartBuilder);
                _isWritingChartDefinition = false;
            }

            /// <summary>
            /// c nodes add category captions to the header row. Each r node starts a new row whose
            /// first cell is the series caption, so series rows follow the header row in the order
            /// they arrive.
            /// </summary>
            private void WriteChartDefinitionNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "c":
                        IExportDataCell topCell = ExportDataTableFactory.GetCell();
                        string javaScriptCode = node.Attributes["c"].Value;
                        javaScriptCode = ReplaceJsonbyJSONCaption(javaScriptCode);
                        topCell.Value = Converter.HTMLDecode(javaScriptCode);
                        // The caption is forced to text, so a caption that looks like a number is
                        // not stored as a number.
                        topCell.ForceValueAsText = true;
                        topCell.CSSStyles.Name = "Top";
                        topCell.CSSStyles.Borders.Top = _defaultBorder;
                        topCell.CSSStyles.Borders.Right = _defaultBorder;
                        topCell.CSSStyles.Borders.Bottom = _defaultBorder;
                        _chartHeaderRow.Add(topCell);
                        break;
                    case "r":
                        IExportDataRow leftRow = _output.NewRow();
                        IExportDataCell leftCell = ExportDataTableFactory.GetCell();
                        string colCaption = node.Attributes["c"].Value;
                        colCaption = ReplaceJsonbyJSONCaption(colCaption);
                        leftCell.Value = Converter.HTMLDecode(colCaption);
                        leftCell.ForceValueAsText = true;
                        leftCell.CSSStyles.Name = "Left";
                        leftCell.CSSStyles.Borders.Left = _defaultBorder;
                        leftCell.CSSStyles.Borders.Right = _defaultBorder;
                        leftCell.CSSStyles.Borders.Bottom = _defaultBorder;
                        leftRow.Add(leftCell);
                        break;
                }
            }

            private void WriteChartData(IXmlNode node)
            {
                switch (node.Type)
                {
                    case eXmlNodeType.Element:
                        _isWritingChartData = true;
                        break;
                    case eXmlNodeType.EndElement:
                        _isWritingChartData = false;
                        break;
                }
            }

            /// <summary>
            /// Places the value in the row at the header row index plus the node's r attribute.
            /// Example: header row 30 and r 2 give row 32. This relies on the series ids matching
            /// the order in which WriteChartDefinitionNode wrote the series rows.
            /// </summary>
            private void WriteChartDataNode(IXmlNode node)
            {
                IExportDataCell dataCell = ExportDataTableFactory.GetCell();
                dataCell.Value = node.Attributes["v"].Value;
                dataCell.CSSStyles.Name = "Default";
                dataCell.CSSStyles.Borders.Right = _defaultBorder;
                dataCell.CSSStyles.Borders.Bottom = _defaultBorder;

                if (node.Attributes.Contains("calcId"))
                {
                    // calcId comes from the cell's CLASSIDX and is stored as the cell's
                    // calculation code.
                    int calcId = Converter.ToInt(node.Attributes["calcId"].Value);
                    dataCell.CalculationCode = calcId;
                }

                int rowIdx = Converter.ToInt(node.Attributes["r"].Value);
                _output.GetRow(rowIdx + _chartHeaderRow.Index).Add(dataCell);
            }

            #endregion
        }

        /// <summary>
        /// CLASS: XTabPageResultParserToHtml
        /// </summary>
        private class XTabPageResultParserToHtml :
            XTabPageResultParserBase
        {
            #region [Private Variables]

            /// <summary>
            /// The HTML is built in one buffer: table start and caption, colgroup, thead, tbody and
            /// an optional tfoot. The flags below track which section is open.
            /// </summary>
            private readonly StringBuilder _output = new StringBuilder();
            private IXmlNode _titleNode;
            private string _footnote;

            private bool _isWritingChartDefinition;
            private bool _isWritingChartData;
            private IChartDataBuilder _chartBuilder;

            /// <summary>
            /// _isColGroup marks the column-definition row. _shouldOpenTr delays the tr tag until
            /// the first cell with a caption, so that the section can be switched before the row
            /// opens.
            /// </summary>
            private bool _isColGroup;
            private bool _shouldOpenTr;
            /// <summary>
            /// Counts the rows still covered by a first-column rowspan. While it is above zero, a
            /// new row does not start at the first column.
            /// </summary>
            private int _rowspanCount;
            private bool _isFirstColumn;
            private bool _isTHead;
            private bool _isTFoot;
            private bool _oddResponse;
            /// <summary>
            /// Column indexes, stored as strings, that lie under a total column; body cells at
            /// these indexes are written as th.
            /// </summary>
            private readonly Hashtable _totalColumnColIndex = new Hashtable();
            /// <summary>
            /// Number of col elements written, used as the colspan of the footnote row.
            /// </summary>
            private int _maxColumns = 0;

            #endregion

            #region [Constructor]

            public XTabPageResultParserToHtml(IContext context, CrossTab result, IXTabDefinition definition, string pageName, int pageIndex, int pageCount)
                : base(context, result, definition, pageName, pageIndex, pageCount) { }

            #endregion

            #region [Functions]

            public override object GetOutput()
            {
                Parse();
                return _output.ToString();
            }

            #endregion

            #region [Writing Tags Functions]

            protected override void WriteTitle(IXmlNode titleNode)
            {
                _titleNode = titleNode;
            }

            /// <summary>
            /// The base class already stores the header parts in the shared context; the HTML
            /// output does not show them.
            /// </summary>
            protected override void WriteHeader(IXmlNode headerNode)
            {
            }

            protected override void WriteFooter(IXmlNode footerNode)
            {
                if (footerNode == null) return;
                if (footerNode.Attributes == null) return;
                if (footerNode.Attributes["l"] == null) return;
                if (string.IsNullOrEmpty(footerNode.Attributes["l"].Value)) return;
                _footnote = footerNode.Attributes["l"].Value;
            }

            /// <summary>
            /// Opens the table with the tab style's root class, separated by a space when present,
            /// and adds a caption holding the title when a non-empty title was read.
            /// </summary>
            protected override void BuildHeaderSections()
            {
                // Build root class
                string rootClassName = Definition.TabStyle.RootClassName;
                if (rootClassName != string.Empty)
                {
                    rootClassName = " " + rootClassName;
                }

                // Begin table
                _output.Append("<table border=\"0\" class=\"askiatable syvonix-crosstab" + rootClassName + "\">");

                // Append header
                if (_titleNode?.Attributes == null || !_titleNode.Attributes.Contains("c") || _titleNode.Attributes["c"].Value == string.Empty)
                {
                    // Nothing to append
                }
                else
                {
                    // Write title
                    string value = "<p>" + _titleNode.Attributes["c"].Value;
                    value += "</p>";
                    _output.Append("<caption>" + value + "</caption>");
                }
            }

            /// <summary>
            /// qRow and qCol only set the question captions in the interpreter context, which the
            /// chart builder receives. Every other node goes to table or chart handling.
            /// </summary>
            protected override void WriteNode(IXmlNode node)
            {
                if (node.Name == "qRow")
                {
                    EvroZoContext.CaptionOfQuestion.Row = node.Attributes["c"].Value;
                    return;
                }

                if (node.Name == "qCol")
                {
                    EvroZoContext.CaptionOfQuestion.Column = node.Attributes["c"].Value;
                    return;
                }

                bool isChartNode = (_isWritingChartData || _isWritingChartDefinition) || node.Name == "def" || node.Name == "data";

                if (!isChartNode)
                {
                    BuildTableNode(node);
                }
                else
                {
                    BuildChartNode(node);
                }
            }

            /// <summary>
            /// A footnote must sit in a tfoot, so tbody is closed and tfoot opened if that has not
            /// happened yet. Whichever section is then open is closed before the table.
            /// </summary>
            protected override void Close()
            {
                // Append footnote
                if (!string.IsNullOrWhiteSpace(_footnote))
                {
                    if (!_isTFoot)
                    {
                        _output.Append("</tbody>");
                        _output.Append("<tfoot>");
                        _isTFoot = true;
                    }

                    _output.AppendFormat("<tr class=\"footnote\"><th class=\"footnote-cell\" colspan=\"{0}\"><span>{1}</span></th></tr>", _maxColumns, _footnote);
                }

                // End table
                _output.Append(_isTFoot ? "</tfoot>" : "</tbody>");
                _output.Append("</table>");
            }

            #endregion

            #region [Table Tag Functions]

            private void BuildTableNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "r":
                        WriteRow(node);
                        break;
                    case "c":
                        WriteCell(node);
                        break;
                }
            }

            /// <summary>
            /// A start node with id 1 opens colgroup and returns. Other start nodes mark a tr as
            /// due and count down an active rowspan. Example: rowspan 3 on a first cell sets the
            /// count to 3; the next two rows lower it to 2 and 1 and are not first-column rows, and
            /// the third lowers it to 0 and is one.
            /// </summary>
            private void WriteRow(IXmlNode node)
            {
                #region Column group

                if (node.Type == eXmlNodeType.Element)
                {
                    if (node.Attributes.Contains("id"))
                    {
                        if (Converter.ToInt(node.Attributes["id"].Value) == 1)
                        {
                            _output.Append("<colgroup>");
                            _isColGroup = true;
                            return;
                        }
                    }

                    #endregion

                    _shouldOpenTr = true;

                    #region Reset column counter

                    if (_rowspanCount > 0)
                    {
                        _rowspanCount--;
                    }

                    if (_rowspanCount == 0)
                    {
                        _isFirstColumn = true;
                    }

                    #endregion
                }
                else
                {
                    if (_isColGroup)
                    {
                        _output.Append("</colgroup>");
                        _isColGroup = false;
                        _output.Append("<thead>");
                        _isTHead = true;
                    }
                    else
                    {
                        _output.Append("</tr>");
                    }
                }
            }

            /// <summary>
            /// Column-definition cells become col elements. Other cells with a caption may switch
            /// sections on the first cell of a row, open the pending tr, then write a th or td.
            /// </summary>
            private void WriteCell(IXmlNode node)
            {
                if (_isColGroup)
                {
                    // A width equal to TableTitleCellsWidth gives the title-column class. Any
                    // other width, or no width (which defaults to TableDefaultCellsWidth), gives
                    // the value class.
                    int width = XTabFactory.TableDefaultCellsWidth;
                    if (node.Attributes.Contains("w"))
                    {
                        width = Converter.ToInt(node.Attributes["w"].Value);
                    }

                    string cssStyle = " class=\"" + (width == TableTitleCellsWidth ? "table-column-title" :
                        "table-column-value") + "\"";

                    _output.Append("<col" + cssStyle + " />");

                    _maxColumns++;
                    return;
                }

                if (!node.Attributes.Contains("c")) return;

                if (_shouldOpenTr)
                {
                    if (_isFirstColumn)
                    {
                        // In the header, the first row whose first cell is a question or response
                        // caption closes thead and opens tbody. In the body, a first cell of class
                        // total-row closes tbody and opens tfoot.
                        if (_isTHead)
                        {
                            Regex regex = new Regex("^(quest-|resp-)(row|col|edge)$");

                            if (regex.IsMatch(node.Attributes["cl"].Value))
                            {
                                _output.Append("</thead>");
                                _output.Append("<tbody>");

                                _isTHead = false;
                            }
                        }
                        else
                        {
                            if (node.Attributes["cl"].Value == "total-row")
                            {
                                _output.Append("</tbody>");
                                _output.Append("<tfoot>");
                                _isTFoot = true;
                            }
                        }
                    }

                    _output.Append("<tr>");
                    _shouldOpenTr = false;
                }

                // Open td
                string value = ParseJSONValue(node.Attributes["c"].Value);
                // An empty caption becomes a non-breaking space, so the span is never empty.
                if (value == string.Empty) value = "&nbsp;";

                // Colspan
                string colspan = string.Empty;
                if (node.Attributes.Contains("cs"))
                {
                    colspan = " colspan=\"" + node.Attributes["cs"].Value + "\"";
                }

                // Rowspan
                string rowspan = string.Empty;
                if (node.Attributes.Contains("rs"))
                {
                    rowspan = " rowspan=\"" + node.Attributes["rs"].Value + "\"";

                    if (_isFirstColumn)
                    {
                        // Only a rowspan on the first cell of a row drives the row counter.
                        _rowspanCount = Converter.ToInt(node.Attributes["rs"].Value);
                    }
                }

                // Style
                string style = string.Empty;
                if (node.Attributes.Contains("st"))
                {
                    style = node.Attributes["st"].Value;
                }

                if (style != string.Empty)
                {
                    style = " style=\"" + style + "\"";
                }

                // Store total column colIndex to define whether cell has to be th or td 
                if (node.Attributes["cl"].Value == "total-col")
                {
                    // The first total-col caption at a given colIdx records that index and, when
                    // the cell spans, every index it covers. Example: colIdx 4 with cs 2 records 4
                    // and 5, so later body cells at those indexes become th.
                    if (node.Attributes.Contains("colIdx"))
                    {
                        if (!_totalColumnColIndex.ContainsKey(node.Attributes["colIdx"].Value))
                        {
                            _totalColumnColIndex.Add(node.Attributes["colIdx"].Value, true);

                            if (node.Attributes.Contains("cs"))
                            {
                                if (MathUsefull.IsNumber(node.Attributes["cs"].Value) && MathUsefull.IsNumber(node.Attributes["colIdx"].Value))
                                {
                                    int colSpan = Converter.ToInt(node.Attributes["cs"].Value);
                                    int colIdx = Converter.ToInt(node.Attributes["colIdx"].Value);

                                    for (int i = colIdx, j = colIdx + colSpan; i < j; i++)
                                    {
                                        if (!_totalColumnColIndex.ContainsKey(i.ToString(CultureInfo.InvariantCulture)))
                                        {
                                            _totalColumnColIndex.Add(i.ToString(CultureInfo.InvariantCulture), true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Alternate odd/even responses
                if (node.Attributes["cl"].Value == "resp-row")
                {
                    // Each response row caption flips the parity used to stripe the cells that
                    // follow it.
                    _oddResponse = !_oddResponse;
                }

                // Class
                string className = node.Attributes["cl"].Value;
                className += " " + node.Attributes["brB"].Value;
                className += " " + node.Attributes["brR"].Value;
                // The pattern matches class names that start with resp-row or end with number.
                // Response captions and number cells in the body get resp-odd or resp-even; cells
                // in thead and tfoot get neither.
                Regex odd = new Regex("^resp\\-row|number$");
                if (!_isTHead && !_isTFoot && odd.IsMatch(node.Attributes["cl"].Value))
                {
                    className += _oddResponse ? " resp-odd" : " resp-even";
                }

                // Index classes are added only to cells without a span. The row index is rowIdx
                // minus one, so rowIdx 3 gives row-index-2.
                if (colspan.Length == 0 && node.Attributes.Contains("colIdx"))
                {
                    className += " col-index-" + node.Attributes["colIdx"].Value;
                }
                if (rowspan.Length == 0 && node.Attributes.Contains("rowIdx"))
                {
                    var rowIdx = node.Attributes["rowIdx"].Value;
                    if (MathUsefull.IsNumber(rowIdx))
                    {
                        className += " row-index-" + (Converter.ToInt(rowIdx) - 1);
                    }
                }

                if (className.Trim() != string.Empty)
                {
                    className = " class=\"" + className + "\"";
                }

                // Cell type
                bool isHeaderCell = _isTHead || _isTFoot;

                // Every cell in thead or tfoot is a th. In the body, the checks below also make th
                // cells of row captions, total columns, response-order captions and cells under a
                // recorded total column.
                if (!isHeaderCell)
                {
                    // The anchors bind only to the outer alternatives. The first branch needs a
                    // class starting with quest-row, resp-row or calc-row, the last must end in
                    // resp-order-row or resp-order-col, and the middle matches total-col or
                    // total-quest anywhere in the name.
                    Regex regex = new Regex("^((quest-|resp-|calc-)(row))|(total-(col|quest))|(resp-order-(row|col))$");
                    isHeaderCell = regex.IsMatch(node.Attributes["cl"].Value);

                    if (!isHeaderCell && node.Attributes.Contains("colIdx"))
                    {
                        isHeaderCell = _totalColumnColIndex.ContainsKey(node.Attributes["colIdx"].Value);
                    }
                }

                string cellType = isHeaderCell ? "th" : "td";

                // Append
                string text = "<" + cellType + colspan + rowspan + className + style + ">" +
                    "<span>" + value + "</span></" + cellType + ">";

                _output.Append(text);
                // Only the first cell written in a row counts as the first column.
                _isFirstColumn = false;
            }

            #endregion

            #region [Chart Tags Functions]

            /// <summary>
            /// def and data mark the chart's bounds, and everything between them goes to
            /// WriteChartNode. Every node, including def and data, is passed to the chart builder.
            /// </summary>
            private void BuildChartNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "def":
                        WriteChartDefinition(node);
                        break;
                    case "data":
                        WriteChartData(node);
                        break;
                    default:
                        WriteChartNode(node);
                        break;
                }
            }

            /// <summary>
            /// A def start creates and opens a new chart builder that shares the interpreter
            /// context. The builder has to exist before any other chart node arrives, because every
            /// node is appended to it.
            /// </summary>
            private void WriteChartDefinition(IXmlNode node)
            {
                switch (node.Type)
                {
                    case eXmlNodeType.Element:
                        _chartBuilder = ChartDataFactory.GetChartDataBuilder(Context, EvroZoContext);
                        _chartBuilder.Open();
                        _isWritingChartDefinition = true;
                        break;
                    case eXmlNodeType.EndElement:
                        _isWritingChartDefinition = false;
                        break;
                }

                if (node.Attributes.Contains("c"))
                {
                    // The c attribute is rewritten on the node itself, so the builder receives
                    // only the caption text.
                    node.Attributes["c"].Value = ParseJSONValue(node.Attributes["c"].Value);
                }

                // Append node
                _chartBuilder.Append(node);
            }

            /// <summary>
            /// The data end node is appended to the builder before the builder is closed.
            /// </summary>
            private void WriteChartData(IXmlNode node)
            {
                if (node.Attributes.Contains("c"))
                {
                    node.Attributes["c"].Value = ParseJSONValue(node.Attributes["c"].Value);
                }

                // Append node
                _chartBuilder.Append(node);

                switch (node.Type)
                {
                    case eXmlNodeType.Element:
                        _isWritingChartData = true;
                        break;
                    case eXmlNodeType.EndElement:
                        _isWritingChartData = false;

                        _chartBuilder.Close();
                        break;
                }
            }

            private void WriteChartNode(IXmlNode node)
            {
                if (node.Attributes.Contains("c"))
                {
                    node.Attributes["c"].Value = ParseJSONValue(node.Attributes["c"].Value);
                }

                // Append node
                _chartBuilder.Append(node);
            }

            #endregion
        }

        /// <summary>
        /// CLASS: XTabPageResultParserToJSON
        /// </summary>
        private class XTabPageResultParserToJSON :
            XTabPageResultParserBase
        {
            #region [Private Variables]

            /// <summary>
            /// Titles are stored under the main, rows and columns keys. Hashtable.Add rejects a
            /// repeated key, so each key can be written once per page.
            /// </summary>
            private readonly Hashtable _titles = new Hashtable();
            private IXmlNode _titleNode;
            private bool _isWritingChartDefinition;
            private bool _isWritingChartData;
            /// <summary>
            /// Chart state: categories from the def c nodes, series names by id from the def r
            /// nodes, and the series that data cells are currently filling.
            /// </summary>
            private ArrayList _categories;
            private ArrayList _series;
            private ArrayList _currentSerieData;
            private int _currentSerieId;
            private Hashtable _seriesName;
            /// <summary>
            /// Table state: the row being built, and the list of finished rows written as data.
            /// </summary>
            private ArrayList _currentRow;
            private ArrayList _data;

            // used to calculate the columns count
            private int _rowspanCount;
            private bool _isFirstColumn;
            private bool _isColGroup;
            /// <summary>
            /// Counts the column-definition cells; the total is written as columnsCount.
            /// </summary>
            private int _columnCount;

            private string _output = string.Empty;

            #endregion

            #region [Constructor]

            public XTabPageResultParserToJSON(IContext context, CrossTab result, IXTabDefinition definition, string pageName, int pageIndex, int pageCount)
                : base(context, result, definition, pageName, pageIndex, pageCount) { }

            #endregion

            #region [Functions]

            /// <summary>
            /// Parse ends with Close, which sets the JSON string returned here.
            /// </summary>
            public override object GetOutput()
            {
                Parse();
                return _output;
            }

            #endregion

            #region [Writing Tags Functions]

            protected override void WriteTitle(IXmlNode titleNode)
            {
                _titleNode = titleNode;
            }

            protected override void WriteHeader(IXmlNode headerNode)
            {
            }

            protected override void WriteFooter(IXmlNode footerNode)
            {
            }

            /// <summary>
            /// Records the title under main only when a title node with a c attribute was read.
            /// Unlike the data-table output, title visibility is not checked.
            /// </summary>
            protected override void BuildHeaderSections()
            {
                if (!(_titleNode != null && _titleNode.Attributes != null) || !_titleNode.Attributes.Contains("c")) return;
                _titles.Add("main", _titleNode.Attributes["c"].Value);
            }

            protected override void WriteNode(IXmlNode node)
            {
                if (node.Name == "qRow")
                {
                    // Row and column question captions are reduced to their Caption before they
                    // are stored.
                    _titles.Add("rows", ParseJSONValue(node.Attributes["c"].Value));
                    return;
                }

                if (node.Name == "qCol")
                {
                    _titles.Add("columns", ParseJSONValue(node.Attributes["c"].Value));
                    return;
                }

                bool isChartNode = (_isWritingChartData || _isWritingChartDefinition) || node.Name == "def" || node.Name == "data";

                if (!isChartNode)
                {
                    BuildTableNode(node);
                }
                else
                {
                    BuildChartNode(node);
                }
            }

            /// <summary>
            /// Outputs an array holding one object. titles is always present; data and columnsCount
            /// appear once any table row has been finished, and categories and series appear when
            /// both chart parts were read. Example: a table page gives [{titles, data,
            /// columnsCount}].
            /// </summary>
            protected override void Close()
            {
                Hashtable json = new Hashtable { { "titles", _titles } };

                if (_data != null)
                {
                    json.Add("data", _data);
                    json.Add("columnsCount", _columnCount);
                }

                if (_categories != null && _series != null)
                {
                    json.Add("categories", _categories);
                    json.Add("series", _series);
                }

                ArrayList output = new ArrayList { json };
                _output = JSON.JsonEncode(output);
            }

            #endregion

            #region [Table Tag Functions]

            private void BuildTableNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "r":
                        WriteRow(node);
                        break;
                    case "c":
                        WriteCell(node);
                        break;
                }
            }

            /// <summary>
            /// Uses the same rowspan counting as the HTML parser. The id 1 row turns on column
            /// counting, and its end turns it off without adding a row; every other row end adds
            /// the current row to data.
            /// </summary>
            private void WriteRow(IXmlNode node)
            {
                if (node.Type == eXmlNodeType.Element)
                {
                    if (node.Attributes.Contains("id"))
                    {
                        if (Converter.ToInt(node.Attributes["id"].Value) == 1)
                        {
                            _isColGroup = true;
                            return;
                        }
                    }

                    // New line
                    _currentRow = new ArrayList();

                    if (_rowspanCount > 0)
                    {
                        _rowspanCount--;
                    }

                    if (_rowspanCount == 0)
                    {
                        _isFirstColumn = true;
                    }
                }
                else
                {
                    if (!_isColGroup)
                    {
                        if (_data == null) _data = new ArrayList();
                        _data.Add(_currentRow);
                        _currentRow = null;
                    }
                    _isColGroup = false;
                }
            }

            /// <summary>
            /// Column-definition cells only raise the column count. Other cells with a caption
            /// become objects with text, plus colspan and rowspan when present.
            /// </summary>
            private void WriteCell(IXmlNode node)
            {
                if (_isColGroup)
                {
                    _columnCount++;
                }
                else
                {
                    if (!node.Attributes.Contains("c")) return;

                    Hashtable cell = new Hashtable();

                    // Add cell value
                    if (!MathUsefull.IsNumber(node.Attributes["c"].Value) ||
                        MathUsefull.IsPercentage(node.Attributes["c"].Value))
                    {
                        // Can be a special JSON struct
                        string value = node.Attributes["c"].Value;
                        // Non-numbers and percentages stay as text. A JSON object caption supplies
                        // the text from Caption and adds shortcut, entryCode and responseIndex
                        // when present.
                        Hashtable special = ParseJSON(value);
                        if (special != null)
                        {
                            if (special.ContainsKey("Caption"))
                            {
                                value = special["Caption"].ToString();
                            }
                            if (special.ContainsKey("Shortcut"))
                            {
                                cell.Add("shortcut", special["Shortcut"].ToString());
                            }
                            if (special.ContainsKey("EntryCode"))
                            {
                                cell.Add("entryCode", special["EntryCode"].ToString());
                            }
                            if (special.ContainsKey("ResponseIndex"))
                            {
                                cell.Add("responseIndex", Converter.ToInt(special["ResponseIndex"].ToString()));
                            }
                        }
                        cell.Add("text", value);
                    }
                    else
                    {
                        try
                        {
                            // The caption is cleaned by Converter.CleanStringForNumberFormatting
                            // before invariant-culture parsing. On any exception the raw caption
                            // is stored instead.
                            string valueToConvert = Converter.CleanStringForNumberFormatting(node.Attributes["c"].Value);
                            cell.Add("text", Convert.ToDouble(
                                valueToConvert, CultureInfo.InvariantCulture));
                        }
                        catch
                        {
                            cell.Add("text", node.Attributes["c"].Value);
                        }
                    }

                    // Add colspan
                    if (node.Attributes.Contains("cs"))
                    {
                        cell.Add("colspan", Converter.ToInt(node.Attributes["cs"].Value));
                    }

                    // Add rowspan
                    if (node.Attributes.Contains("rs"))
                    {
                        cell.Add("rowspan", Converter.ToInt(node.Attributes["rs"].Value));

                        if (_isFirstColumn)
                        {
                            // The rowspan is read back as an int from the cell that was just
                            // built.
                            _rowspanCount = (int)cell["rowspan"];
                        }
                    }

                    _isFirstColumn = false;
                    _currentRow.Add(cell);
                }
            }

            #endregion

            #region [Chart Tags Functions]

            private void BuildChartNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "def":
                        WriteChartDefinition(node);
                        break;
                    case "data":
                        WriteChartData(node);
                        break;
                    default:
                        WriteChartNode(node);
                        break;
                }
            }

            /// <summary>
            /// A def start resets the categories; WriteChartData likewise resets the series on a
            /// data start.
            /// </summary>
            private void WriteChartDefinition(IXmlNode node)
            {
                switch (node.Type)
                {
                    case eXmlNodeType.Element:
                        _categories = new ArrayList();
                        _isWritingChartDefinition = true;
                        break;
                    case eXmlNodeType.EndElement:
                        _isWritingChartDefinition = false;
                        break;
                }
            }

            private void WriteChartData(IXmlNode node)
            {
                switch (node.Type)
                {
                    case eXmlNodeType.Element:
                        _series = new ArrayList();
                        _isWritingChartData = true;
                        break;
                    case eXmlNodeType.EndElement:
                        _isWritingChartData = false;
                        AddCurrentSerie();
                        break;
                }
            }

            private void WriteChartNode(IXmlNode node)
            {
                if (_isWritingChartDefinition)
                {
                    WriteChartDefinitionNode(node);
                }
                else if (_isWritingChartData)
                {
                    WriteChartDataNode(node);
                }
            }

            /// <summary>
            /// Add the current serie
            /// </summary>
            private void AddCurrentSerie()
            {
                // Appends the series being filled, named from the def r node with the matching id.
                // When the name is a JSON object, its Caption, Shortcut, EntryCode and
                // ResponseIndex are used. Nothing happens without series names or data.
                if (_seriesName == null || _currentSerieData == null) return;

                Hashtable hashtable = new Hashtable();

                string serieName = _seriesName[_currentSerieId].ToString();
                Hashtable serieInfo = ParseJSON(serieName);

                if (serieInfo != null)
                {
                    if (serieInfo.ContainsKey("Caption"))
                    {
                        serieName = serieInfo["Caption"].ToString();
                    }
                    if (serieInfo.ContainsKey("Shortcut"))
                    {
                        hashtable.Add("shortcut", serieInfo["Shortcut"].ToString());
                    }
                    if (serieInfo.ContainsKey("EntryCode"))
                    {
                        hashtable.Add("entryCode", serieInfo["EntryCode"].ToString());
                    }
                    if (serieInfo.ContainsKey("ResponseIndex"))
                    {
                        hashtable.Add("responseIndex", Converter.ToInt(serieInfo["ResponseIndex"].ToString()));
                    }
                }

                hashtable.Add("name", serieName);
                hashtable.Add("data", _currentSerieData);

                // Build serie
                if (_series == null) _series = new ArrayList();
                _series.Add(hashtable);
            }

            /// <summary>
            /// A c node adds a category object. An r node maps its integer id to its raw caption
            /// for AddCurrentSerie, and Hashtable.Add rejects a repeated id.
            /// </summary>
            private void WriteChartDefinitionNode(IXmlNode node)
            {
                switch (node.Name)
                {
                    case "c":
                        if (_categories == null) _categories = new ArrayList();
                        string caption = node.Attributes["c"].Value;
                        Hashtable captionHash = ParseJSON(caption);
                        Hashtable catHash = new Hashtable();

                        string catName = caption;
                        if (captionHash != null)
                        {
                            if (captionHash.ContainsKey("Caption"))
                            {
                                catName = captionHash["Caption"].ToString();
                            }
                            catHash.Add("name", catName);
                            if (captionHash.ContainsKey("Shortcut"))
                            {
                                catHash.Add("shortcut", captionHash["Shortcut"].ToString());
                            }
                            if (captionHash.ContainsKey("EntryCode"))
                            {
                                catHash.Add("entryCode", captionHash["EntryCode"].ToString());
                            }
                            if (captionHash.ContainsKey("ResponseIndex"))
                            {
                                catHash.Add("responseIndex", Converter.ToInt(captionHash["ResponseIndex"].ToString()));
                            }
                        }
                        else
                        {
                            catHash.Add("name", catName);
                        }

                        _categories.Add(catHash);

                        break;
                    case "r":
                        int id = Converter.ToInt(node.Attributes["id"].Value);
                        string name = node.Attributes["c"].Value;

                        if (_seriesName == null) _seriesName = new Hashtable();
                        _seriesName.Add(id, name);
                        break;
                }
            }

            /// <summary>
            /// Values arrive grouped by series id in r. When r changes, the finished series is
            /// added and a new one starts; the last series is added at the data end. Example: r
            /// values 1,1,2,2 give two series of two values, while 1,2,1 gives three series, the
            /// third reusing the name of id 1.
            /// </summary>
            private void WriteChartDataNode(IXmlNode node)
            {
                if (node.Name != "c") return;

                int rowid = Converter.ToInt(node.Attributes["r"].Value);

                // Case 1, add first serie
                if (_currentSerieData == null)
                {
                    _currentSerieData = new ArrayList();
                    _currentSerieId = rowid;
                }

                // Case 2, if the serie is different from the current one, add it
                // -> And create the new one
                if (_currentSerieId != rowid)
                {
                    // Add current serie
                    AddCurrentSerie();

                    // Create a new serie
                    _currentSerieData = new ArrayList();
                    _currentSerieId = rowid;
                }

                string value = node.Attributes["v"].Value;

                // Case 3, write the current row in the serie
                if (MathUsefull.IsNumber(value))
                {
                    // Numeric values become invariant-culture doubles. Values that fail
                    // conversion, and non-numeric values, are kept as strings.
                    try
                    {
                        string valueToConvert = Converter.CleanStringForNumberFormatting(value);
                        _currentSerieData.Add(Convert.ToDouble(valueToConvert, CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        _currentSerieData.Add(value);
                    }
                }
                else
                {
                    _currentSerieData.Add(value);
                }
            }

            #endregion
        }

        #endregion

        #region [XTab]

        /// <summary>
        /// Runs a definition through the context's calculation control and keeps the result pages.
        /// Failures set LastException, raise an error log event and return false instead of
        /// throwing.
        /// </summary>
        private class XTab :
            IXTab
        {
            #region [Private Variables]

            private readonly IContext _context;
            private Exception _exception;

            #endregion

            #region [Constructor]

            public XTab(IContext context, IXTabDefinition definition)
            {
                _context = context;
                _exception = null;

                Definition = definition;
            }

            #endregion

            #region [Properties]

            public IXTabDefinition Definition { get; set; }
            /// <summary>
            /// Null until a call to Execute succeeds. A failed call leaves any earlier pages in
            /// place.
            /// </summary>
            public IXTabResultPageCollection Pages { get; private set; }

            public Exception LastException
            {
                get { return _exception; }
            }

            #endregion

            #region [Functions]

            public bool Execute()
            {
                return DoCrossTab();
            }

            /// <summary>
            /// Stores the exception and raises an error log event carrying its message and the
            /// optional details, which DoCrossTab fills with the definition JSON.
            /// </summary>
            private void SetException(Exception exception, string details = "")
            {
                _exception = exception;
                VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(_context, _exception, _exception.Message, details, System.Diagnostics.EventLogEntryType.Error));
            }

            /// <summary>
            /// Checks the context and the definition, marks the survey as used, forces
            /// IsAjaxSpecific and fixed cell widths, and converts the definition, which fills
            /// AVSCrossTabDef for the parsers. It then loads the waves, runs DoTables and wraps
            /// each CrossTab in a page. The definition is changed in place, so the caller's object
            /// keeps the forced settings.
            /// </summary>
            private bool DoCrossTab()
            {
                if (_context == null || _context.Survey == null || _context.SyvonixVistaCtrl == null)
                {
                    SetException(new IncompleteContextException("Could not execute a cross-tab"));
                    return false;
                }

                if (!IsAvailableDefinition()) return false;

                // Ajax definition
                _context.Survey.SetLastUsedToNow();
                Definition.IsAjaxSpecific = true;
                // Minimum and maximum are set equal, which fixes title cells at
                // TableTitleCellsWidth and data cells at TableDefaultCellsWidth. The HTML parser
                // depends on the title width to choose its column classes.
                Definition.Settings.MergeOptions.Sizes.TitleCells.WidthMin = TableTitleCellsWidth;
                Definition.Settings.MergeOptions.Sizes.TitleCells.WidthMax = TableTitleCellsWidth;
                Definition.Settings.MergeOptions.Sizes.DefaultCells.WidthMin = TableDefaultCellsWidth;
                Definition.Settings.MergeOptions.Sizes.DefaultCells.WidthMax = TableDefaultCellsWidth;

                // Get questions to compute the XTab
                CrossTabDef ctabdef = Definition.ToAVSCrossTabDef();
                // This JSON is built only to attach to log events as details.
                string xTabDefinitionDebugJSON = ((IJSONTransformable)Definition).ToJSON();

                // Init waves
                _context.SyvonixVistaCtrl.InitWaves(Definition.Waves);

                // Execute AVS call
                object ctabRes;
                short resp;

                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                try
                {
                    // Any exception from the control is wrapped in an XTabException, logged with
                    // the definition JSON, and turned into a false return.
                    resp = _context.SyvonixVistaCtrl.DoTables(ctabdef, out ctabRes);
                }
                catch (Exception e)
                {
                    SetException(new XTabException("Error while executing the cross-tab", e), xTabDefinitionDebugJSON);
                    return false;
                }
                watch.Stop();

                // A non-zero return code from DoTables is reported with that code.
                if (resp != 0)
                {
                    SetException(new SyvonixVistaCtrlException((int)resp, "Error while executing the cross-tab"), xTabDefinitionDebugJSON);
                    return false;
                }

                if (ctabRes == null)
                {
                    SetException(new XTabException("Cross-tab result is null"), xTabDefinitionDebugJSON);
                    return false;
                }

                VelsaTixApi.TriggerLogEvent(this,
                    new LogEventArgs(_context, string.Format("Cross-tab executed in {0}ms", watch.ElapsedMilliseconds),
                    xTabDefinitionDebugJSON, System.Diagnostics.EventLogEntryType.Information));

                // The result is cast to an object array and each element to CrossTab; an element
                // of any other type makes the cast throw.
                object[] results = (object[])ctabRes;
                Pages = new XTabResultPageCollection(_context, results.Cast<CrossTab>().ToArray(), Definition);

                return true;
            }

            /// <summary>
            /// A definition needs at least one question on some axis; a definition with questions
            /// only in the edges passes this check.
            /// </summary>
            private bool IsAvailableDefinition()
            {
                if (Definition == null)
                {
                    SetException(new InvalidXTabDefinitionException("Cross-tab definition is null"));
                    return false;
                }

                if (Definition.QuestionsInRow.Count == 0 && Definition.QuestionsInColumn.Count == 0 && Definition.QuestionsInEdge.Count == 0)
                {
                    SetException(new InvalidXTabDefinitionException("No question defined"));
                    return false;
                }

                return true;
            }

            #endregion
        }

        /// <summary>
        /// Creates a cross-tab that has not run yet; Pages stays null until Execute succeeds.
        /// </summary>
        public static IXTab GetXTab(IContext context, IXTabDefinition definition)
        {
            return new XTab(context, definition);
        }

        #endregion

        /// <summary>
        /// Finds flat JSON objects in the text whose values are strings, integers, true or false,
        /// and replaces every copy of each one with its Caption. Objects without a Caption stay as
        /// they are. Example: Total {"Caption":"Men","ResponseIndex":2} becomes Total Men.
        /// </summary>
        private static string ReplaceJsonbyJSONCaption(string text)
        {
            // Regex for json pattern
            // loosly based on this https://stackoverflow.com/questions/13232331/regex-match-and-replace-at-the-same-time
            Regex r = new Regex(@"({(?:\s*"".*?""\s*:\s*(?:"".*?""|\d+(?:\.d+)?|true|false),?)+})");

            // find all
            MatchCollection matches = r.Matches(text);
            // Maps each matched JSON text to its caption, so a repeated object is decoded only
            // once.
            Hashtable b = new Hashtable();

            var newText = text;
            foreach (string s in matches.Cast<Match>().Select(match => match.Groups[1].Value))
            {
                if (!b.ContainsKey(s))
                {
                    object jsonDecoded = JSON.JsonDecode(s);
                    if (jsonDecoded != null && jsonDecoded.GetType().Name == "Hashtable")
                    {
                        Hashtable h = (Hashtable)jsonDecoded;
                        if (h.ContainsKey("Caption"))
                        {
                            b.Add(s, h["Caption"].ToString());
                        }
                    }
                }

                if (b.ContainsKey(s))
                {
                    // String.Replace swaps every copy of the matched text at once, so later
                    // matches of the same text find nothing left to change.
                    newText = newText.Replace(s, b[s].ToString());
                }
            }
            return newText;
        }
    }
}
