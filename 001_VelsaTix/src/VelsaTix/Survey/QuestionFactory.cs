/*
 * Wraps the SyvonixVistaCtrl question API in mutable question and response objects that can be
 * loaded, merged with saved XML, and written out as XML, JSON or cross-tab profile objects. A
 * caller sets a Key or an Id on a Question and calls Refresh, which pulls the missing id, key,
 * shortcut, captions and type from the control and, for closed types, fills Responses from the
 * question's modalities. Two XML shapes can be loaded: attribute-based Question/Items nodes
 * through LoadXml, and child-element nodes through the import path, which records problems in an
 * IPortfolioReport instead of LastException. Every ResponseCollection carries an IResponseContext
 * pointing at its owning question, and Add stamps that context and the parent response onto each
 * item, so nested groups always resolve back to the same question. When the context has a Package,
 * questions and responses it hides are skipped while loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using DorreVan;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.Layout;
using VelsaTix.Survey.Scripting;
using VelsaTix.Survey.UserData;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;
using Profile = DorreVan.Profile;

namespace VelsaTix.Survey
{
    /// <summary>
    /// Static entry point that hands out the private Question, QuestionCollection, Response and
    /// ResponseCollection implementations behind their interfaces, plus lookup helpers that turn a
    /// shortcut, a key or a search pattern into loaded questions.
    /// </summary>
    public static class QuestionFactory
    {
        /// <summary>
        /// Matches the root element name that QuestionCollection.ToXml writes as a literal, so
        /// readers of that XML can locate the list by this constant.
        /// </summary>
        public const string XmlNameQuestionCollection = "Questions";
        /// <summary>
        /// Joined between a question's unique identifier and a counter when QuestionCollection.Add
        /// meets a duplicate, for example "7|2" becomes "7|2~#D#~1" and then "7|2~#D#~2".
        /// </summary>
        public const string DuplicateIdSeparator = "~#D#~";
        /// <summary>
        /// Factor value that ResponseCollection compares for exact equality against each modality's
        /// dFactor; a match gives the response OriginalValue "NR" instead of a number.
        /// </summary>
        public const double DKValue = -888888.88;
        /// <summary>
        /// Second sentinel factor handled the same way as DKValue when responses are loaded from
        /// the control.
        /// </summary>
        public const double NAValue = -999999.99;

        /// <summary>
        /// Search in the full list of survey questions to obtain the questions matching with the search.
        /// Using AVS FindString function.
        /// The return is a JSON formatted as an array of questions limited to the key, short, position.
        /// </summary>
        /// <param name="context">Context of Syvonix Vista Loader</param>
        /// <param name="pattern">Pattern of search</param>
        /// <returns>An array of questions limited to the key, short, position in JSON format</returns>
        public static string SearchToJSON(IContext context, string pattern)
        {
            // Any missing piece of the context gives an empty JSON array rather than an exception,
            // so callers can always parse the result.
            if (context == null || context.SurveySettings == null || context.SyvonixVistaCtrl == null) return "[]";

            var packageId = context.SurveySettings.PackageId;

            object ids;
            // The control fills ids through an out object; the numeric arguments are passed
            // unchanged to FindString and only the returned id list is used here.
            context.SyvonixVistaCtrl.FindString(pattern, 1015, 0, 0, -1, -1, -1, out ids);
            // No match arrives as a null out value, which is answered with the same empty array as
            // a missing context.
            if (ids == null) return "[]";

            // The out value is an object array of boxed ints; the foreach below unboxes each
            // element to int.
            var idsStd = (object[])ids;
            // A PackageId of -1 means no package applies, so no question is filtered out as
            // hidden.
            var package = packageId != -1 ? SurveyPackageFactory.GetPackage(context, packageId) : null;
            var builder = new JSONBuilder();

            // One settings instance is built without a script adaptor and shared by every question
            // written in the loop.
            var settings = new JSONQuestionSettings(null, false, false, false);
            foreach (int id in idsStd)
            {
                var question = GetQuestion(context);
                // Each match gets a fresh question with only Id set and Key empty, so Refresh
                // takes the id-to-key branch; a question whose Refresh fails is skipped rather
                // than ending the search.
                question.Id = id;
                // for double entry code, so don't load the responses
                if (!question.Refresh(true)) continue;

                // Hidden questions are filtered after Refresh because the package is queried by
                // Key, which only exists once Refresh has resolved it.
                if (package != null)
                {
                    var hidden = package.IsQuestionHidden(question.Key);
                    if (hidden) continue;
                }
                // Each question adds one closed JSON object produced by Question.ToJSON to the
                // builder.
                builder.Append(question.ToJSON(settings));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Get a new instance of a question
        /// </summary>
        /// <param name="context">Current context</param>
        /// <returns>Instance</returns>
        public static IQuestion GetQuestion(IContext context)
        {
            // The returned question is unloaded: Id is -1, Key is empty and Type is Chapter, so
            // callers must set Key or Id and then call Refresh before reading captions, type or
            // responses.
            return new Question(context);
        }

        /// <summary>
        /// Get a instance of question by using his shortcut
        /// </summary>
        /// <param name="context">Current context</param>
        /// <param name="shortcut">Shortcut of the question</param>
        /// <returns>New instance of question if found, null otherwise</returns>
        public static IQuestion GetQuestionByShortcut(IContext context, string shortcut)
        {
            // An empty key is the only not-found signal from GetQuestionKeyByShortcut; a shortcut
            // that only matches a calculated question yields a "-1|" key here.
            var key = GetQuestionKeyByShortcut(context, shortcut);
            if (key == string.Empty) return null;
            var question = GetQuestion(context);
            question.Key = key;
            // The Refresh result is not checked, so the question is returned even when loading
            // failed, with the reason left in LastException.
            question.Refresh(false);
            // Attaches the calculated question only for "-1|" keys; for ordinary keys this sets
            // null.
            question.CalculatedQuestion = GetCalculatedQuestionFromKey(context, key);

            return question;
        }

        /// <summary>
        /// Get the calculated question referenced by a question key
        /// </summary>
        /// <param name="context">Current context</param>
        /// <param name="key">Key of the question</param>
        /// <returns>Calculated question if the key refers to one, null otherwise</returns>
        private static ICalculatedQuestion GetCalculatedQuestionFromKey(IContext context, string key)
        {
            // Calculated questions are addressed by the synthetic key "-1|" plus their id, the
            // same form GetQuestionKeyByShortcut builds; any other key has no calculated question.
            if (!key.StartsWith("-1|")) return null;
            // For "-1|42" this leaves "42", which passes IsNumber and converts to 42; "-1|0" and
            // non-numeric remainders return null.
            var id = key.Replace("-1|", string.Empty);
            if (MathUsefull.IsNumber(id))
            {
                var intId = Converter.ToInt(id);
                // Only positive ids are looked up, so a zero or negative remainder falls through
                // to null.
                if (intId > 0)
                {
                    return CalculatedQuestionFactory.GetCalculatedQuestion(context, intId);
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieve a question by using his shortCut or his key
        /// </summary>
        /// <param name="context">Current context</param>
        /// <param name="shortcutOrKey">Shortcut or key</param>
        /// <returns>New instance of question if found, null otherwise</returns>
        public static IQuestion GetQuestionByShortcutOrKey(IContext context, string shortcutOrKey)
        {
            // Accepts key-shaped text: an optional minus and digits, a bar, an optional minus and
            // digits, then an optional "@...@digits" block and an optional colon and digits. For
            // example "5|12", "-1|42" and "5|12@1;-2@3:4" all match; "Q5" does not.
            var regex = new Regex(@"^-?\d+\|-?\d+(@([0-9;-]*)@\d+)?:?(\d+)?$");
            if (regex.IsMatch(shortcutOrKey))
            {
                var question = GetQuestion(context);
                question.Key = shortcutOrKey;
                // A key-shaped string that the control does not know falls through to the shortcut
                // lookup below, so a shortcut that happens to look like a key still resolves.
                if (question.Refresh(false))
                {
                    question.CalculatedQuestion = GetCalculatedQuestionFromKey(context, shortcutOrKey);
                    return question;
                }
            }
            // Non-matching text and failed key refreshes both end here; the result is null when
            // the shortcut is also unknown.
            return GetQuestionByShortcut(context, shortcutOrKey);
        }

        /// <summary>
        /// Get the key of question by using his shortcut
        /// </summary>
        /// <param name="context">Current context</param>
        /// <param name="shortcut">Shortcut of the question</param>
        /// <returns>New instance of question if found, empty otherwise</returns>
        public static string GetQuestionKeyByShortcut(IContext context, string shortcut)
        {
            // Without the control nothing can be resolved; the empty string is the not-found value
            // callers test for.
            if (context.SyvonixVistaCtrl == null) return string.Empty;
            // First attempt uses the shortcut exactly as given.
            var key = context.SyvonixVistaCtrl.GetKeyFromShortcut(shortcut);

            // The decoded form is computed once and reused both for the second control lookup and
            // for matching calculated question names below.
            string htmlDecodedShortcut = Converter.HTMLDecode(shortcut);
            if (string.IsNullOrEmpty(key))
            {
                key = context.SyvonixVistaCtrl.GetKeyFromShortcut(htmlDecodedShortcut);//Necessary for open question. Case where the shortcut is not HTML encoded.
            }

            // Only when both control lookups fail are the calculated questions searched, so a real
            // question always wins over a calculated one with the same shortcut.
            if (string.IsNullOrEmpty(key))
            {
                // Loading the calculated question collection needs both a survey and a user in the
                // context; without them the lookup ends as not found.
                if (context.Survey == null || context.User == null) return string.Empty;
                ICalculatedQuestionCollection collection = CalculatedQuestionFactory.GetCollection(context);
                foreach (var t in collection)
                {
                    // Name and Shortcut are each compared against the raw and the decoded
                    // shortcut, and the first calculated question in collection order that matches
                    // is used.
                    if (t.Name == shortcut || t.Name == htmlDecodedShortcut || t.Shortcut == shortcut || t.Shortcut == htmlDecodedShortcut)
                    {
                        // Builds the synthetic key recognised by GetCalculatedQuestionFromKey,
                        // GetJSONBuilder and Refresh, for example Id 42 gives "-1|42".
                        return "-1|" + t.Id;
                    }
                }

                return string.Empty;
            }
            return key;
        }

        /// <summary>
        /// Get a new instance of collection of question
        /// </summary>
        /// <param name="context">Current context</param>
        /// <param name="myNode">XML Node use to load the Question Collection</param>
        /// <param name="definitionContext">Definition context</param>
        /// <returns>Instance</returns>
        public static IQuestionCollection GetCollection(IContext context, XmlNode myNode, IXTabDefinitionContext definitionContext)
        {
            // Each child node of myNode becomes a Question; hidden questions are dropped when the
            // context has a package, and load errors stay in each question's LastException.
            return new QuestionCollection(context, myNode, definitionContext);
        }

        /// <summary>
        /// Get a new instance of collection of question, this method searchs the questions by using his shortcut in SCUAD, by default the command line import use this method as base
        /// </summary>
        /// <param name="context">Current context</param>
        /// <param name="myNode">XML Node use to load the Question Collection</param>
        /// <param name="definitionContext">Definition context</param>
        /// <param name="report">Import report</param>
        /// <returns>Instance</returns>
        public static IQuestionCollection GetCollection(IContext context, XmlNode myNode, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
        {
            // Both ref parameters are passed down to every question and response loader, so
            // additions to the report and any replacement of the definition context reach the
            // caller.
            return new QuestionCollection(context, myNode, ref definitionContext, ref report);
        }

        /// <summary>
        /// Get a new empty instance of collection of question
        /// </summary>
        /// <param name="context">Current context</param>
        /// <returns>Instance</returns>
        public static IQuestionCollection GetCollection(IContext context)
        {
            // The empty collection keeps the context so later ToJSON and ToXml calls can build
            // settings and definition contexts from it.
            return new QuestionCollection(context);
        }

        /// <summary>
        /// Get a new empty instance of a response
        /// </summary>
        /// <param name="context">Current context</param>
        /// <returns>Instance</returns>
        public static IResponse GetResponse(IContext context)
        {
            // The new response has default values: empty EntryCode, OriginalValue and Value "NR",
            // selected, and no response context until it is added to a collection.
            return new Response(context);
        }

        /// <summary>
        /// Get a new empty instance of response collection
        /// </summary>
        /// <param name="context">Current context</param>
        /// <returns>Instance</returns>
        public static IResponseCollection GetResponseCollection(IContext context)
        {
            // The collection has no response context and no parent response until LoadFromQuestion
            // or LoadFromResponseContext sets one, so items added before that carry a null
            // context.
            return new ResponseCollection(context);
        }


        /// <summary>
        /// Serializable question holding both identity from the control (Id, Key, Shortcut,
        /// captions, Type) and user edits (custom Caption, response selection, settings,
        /// properties, formatting) that ToXml and ToJSON write back out.
        /// </summary>
        [Serializable]
        class Question : Item, IQuestion
        {
            private const string XmlNameQuestion = "Question";
            private const string XmlAttKey = "Key";
            private const string XmlAttShortcut = "Shortcut";
            private const string XmlAttCaption = "Caption";
            private const string XmlAttExcludedItems = "ExcludedItems";
            private const string XmlAttStructureChange = "WasChange";
            /// <summary>
            /// Marks an Id that has not been resolved; Refresh uses it to tell whether it can look
            /// up the key from the id.
            /// </summary>
            private const int UndefinedQuestionId = -1;

            /// <summary>
            /// Created on first read of SubQuestions; Clone copies it only when it already exists.
            /// </summary>
            private IQuestionCollection _subQuestions;

            /// <summary>
            /// Not serialized, so a deserialized question starts with no last error.
            /// </summary>
            [NonSerialized]
            private Exception _lastException;

            private readonly IContext _context;

            /// <summary>
            /// Empty until first read, when it defaults to Key, or until QuestionCollection.Add
            /// assigns a suffixed value for a duplicate.
            /// </summary>
            private string _uniqueIdentifier = string.Empty;

            /// <summary>
            /// Held as a field so Refresh can tell whether a shortcut was already supplied by XML
            /// or a caller; it only asks the control when this is empty.
            /// </summary>
            private string _shortcut = string.Empty;

            public string ParentQuestionKey { get; set; } = "";

            /// <summary>
            /// Defaults to Type Chapter, which also makes the next Refresh query the control for
            /// type and captions.
            /// </summary>
            public Question(IContext context) : base(context)
            {
                _context = context;
                Settings = new QuestionSettings();
                // Passing this to the collection creates a ResponseContext for the question, so
                // responses added later resolve their question and package visibility through it.
                Responses = new ResponseCollection(context, this);
                RemoveInPackage = string.Empty;
                Type = eQuestionType.Chapter;
                QuestionsInLoop = string.Empty;
                Caption = string.Empty;
                ShortCaption = string.Empty;
                LongCaption = string.Empty;
                Key = string.Empty;
                Id = UndefinedQuestionId;

            }

            /// <summary>
            /// Sets the same defaults as the plain constructor before loading, because LoadXml only
            /// overrides what the node provides; load failures leave LastException set instead of
            /// throwing.
            /// </summary>
            public Question(IContext context, XmlNode myNode, IXTabDefinitionContext definitionContext)
                : base(context)
            {
                _context = context;
                Settings = new QuestionSettings();
                Responses = new ResponseCollection(context, this);
                RemoveInPackage = string.Empty;
                Type = eQuestionType.Chapter;
                QuestionsInLoop = string.Empty;
                ShortCaption = string.Empty;
                LongCaption = string.Empty;
                Caption = string.Empty;
                Key = string.Empty;
                Id = UndefinedQuestionId;

                LoadXml(myNode, definitionContext);
            }

            /// <summary>
            /// Import variant of the constructor; every problem found during loading goes into
            /// report rather than into LastException.
            /// </summary>
            public Question(IContext context, XmlNode myNode, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
                : base(context)
            {
                _context = context;
                Settings = new QuestionSettings();
                Responses = new ResponseCollection(context, this);
                RemoveInPackage = string.Empty;
                Type = eQuestionType.Chapter;
                QuestionsInLoop = string.Empty;
                ShortCaption = string.Empty;
                LongCaption = string.Empty;
                Caption = string.Empty;
                Key = string.Empty;
                Id = UndefinedQuestionId;

                LoadXml(myNode, ref definitionContext, ref report);
            }

            ///<summary>
            /// Load a question using an XML Document
            ///</summary>
            ///<param name="myNode">XML Node linked with a question</param>
            private void LoadXml(XmlNode myNode, IXTabDefinitionContext definitionContext)
            {
                // Also assigns Key from the Key attribute before validating Shortcut, so a node
                // rejected for a missing shortcut still leaves Key set.
                if (!IsNodeAcceptable(myNode)) return;


                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null)
                {
                    // The Shortcut attribute's presence was checked in IsNodeAcceptable whenever
                    // attributes exist; setting _shortcut first keeps Refresh from replacing it
                    // with the control's shortcut.
                    _shortcut = atts[XmlAttShortcut].Value;
                    if (atts[XmlAttCaption] != null)
                    {
                        Caption = atts[XmlAttCaption].Value;
                    }
                }

                // WasChange="1" is written by ToXml when the responses differ from the control's
                // list; it is forwarded as isDifferentStructure, which makes the response loader
                // rebuild the list from the XML instead of overlaying it.
                bool hasStructureChanged = false;
                if (atts != null && atts[XmlAttStructureChange] != null)
                {
                    hasStructureChanged = Converter.ToBoolean(atts[XmlAttStructureChange].Value);
                }

                // ExcludedItems holds semicolon-separated entry codes of hidden responses, or
                // "ALL" when every response is hidden.
                string excludeItems = string.Empty;
                if (atts != null && atts[XmlAttExcludedItems] != null)
                {
                    excludeItems = atts[XmlAttExcludedItems].Value;
                }

                XmlNode xmlResponses = null;
                XmlNode xmlSettings = null;
                XmlNode xmlProperties = null;
                XmlNode xmlFormatting = null;
                // Only direct children are scanned and, for each name, the last matching node
                // wins; children with other names are ignored.
                foreach (XmlNode reader in myNode.ChildNodes)
                {
                    if (reader.Name == QuestionSettings.XmlNameQuestionSettings)
                    {
                        xmlSettings = reader;
                    }
                    else if (reader.Name == Response.XmlNameResponseCollection)
                    {
                        xmlResponses = reader;
                    }
                    else if (reader.Name == "Format")
                    {
                        xmlFormatting = reader;
                    }
                    else if (reader.Name == "LSWU")
                    {
                        xmlProperties = reader;
                    }
                }

                // Refresh must run before the responses are loaded: with skipResponses false it
                // fills Responses from the control for closed questions, and LoadFromXml then
                // hides and edits those production responses. The Refresh result is not checked
                // here.
                Refresh(false);

                // A null xmlResponses is accepted; exclusions are still applied to the responses
                // Refresh loaded.
                Responses.LoadFromXml(xmlResponses, excludeItems, hasStructureChanged, definitionContext);

                if (xmlSettings != null)
                {
                    // Settings are replaced only when a QuestionSettings child exists; otherwise
                    // the constructor defaults remain.
                    Settings = new QuestionSettings(xmlSettings);
                }
                if (xmlProperties != null)
                {
                    Properties = ItemPropertiesFactory.FromXml(_context, xmlProperties, definitionContext);
                }
                if (xmlFormatting != null)
                {
                    Formatting = ItemFormattingFactory.FromXml(xmlFormatting);
                }
            }

            /// <summary>
            /// A node whose attribute collection is null passes this check without setting Key, so
            /// loading then continues with an empty Key.
            /// </summary>
            private bool IsNodeAcceptable(XmlNode myNode)
            {
                if (myNode.Name != XmlNameQuestion)
                {
                    _lastException = new Exception("Incorrect name of node, the node 'Question' was awaited");
                    return false;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null)
                {
                    if (atts[XmlAttKey] == null)
                    {
                        _lastException = new Exception("Cannot load the question without attribute Key");
                        return false;
                    }
                    Key = atts[XmlAttKey].Value;
                    if (atts[XmlAttShortcut] == null)
                    {
                        _lastException = new Exception("Cannot load the question without attribute Shortcut");
                        return false;
                    }
                }
                return true;
            }

            ///<summary>
            /// Load a question using an XML Document
            ///</summary>
            ///<param name="myNode">XML Node linked with a question</param>
            private void LoadXml(XmlNode myNode, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                if (myNode.Name != XmlNameQuestion)
                {
                    report.Append("Incorrect tag name. 'Question' is expected");
                    return;
                }

                // Passed as isDifferentStructure: an AllResponses element clears it, and an Items
                // element sets it back, so the later of the two in document order decides between
                // the implicit and explicit response loaders.
                bool isComplet = true;
                // Collects excluded entries in document order, for example an NR element with
                // Visible and an Exclude of "3" give "-1;3".
                string excludedItems = string.Empty;
                XmlNode properties = null;
                XmlNode xmlXTab = null;
                XmlNode xmlFormatting = null;
                foreach (XmlNode reader in myNode)
                {

                    if (reader.Name == XmlAttShortcut)
                    {
                        _shortcut = reader.InnerText;
                        report.AppendTitle("Import question " + _shortcut);
                    }
                    else if (reader.Name == XmlAttCaption)
                    {
                        Caption = reader.InnerText;
                    }
                    else if (reader.Name == "AllResponses")
                    {
                        isComplet = false;
                    }
                    else if (reader.Name == "NR")
                    {
                        // Presence of the Visible attribute is enough; its value is not read. "-1"
                        // is the entry code LoadFromQuestion gives the response whose Id is
                        // Response.DK.
                        if (reader.Attributes != null && reader.Attributes["Visible"] != null)
                        {
                            if (excludedItems != string.Empty) excludedItems += ";";
                            excludedItems += "-1";
                        }
                    }
                    else if (reader.Name == "NA")
                    {
                        // Same rule as NR, adding "-2", the entry code for the response whose Id
                        // is Response.NA.
                        if (reader.Attributes != null && reader.Attributes["Visible"] != null)
                        {
                            if (excludedItems != string.Empty) excludedItems += ";";
                            excludedItems += "-2";
                        }
                    }
                    else if (reader.Name == "Format")
                    {
                        xmlFormatting = reader;
                    }
                    else if (reader.Name == "LSWU")
                    {
                        properties = reader;
                    }
                    else if (reader.Name == "Items")
                    {
                        xmlXTab = reader;
                        isComplet = true;
                    }
                    else if (reader.Name == "Exclude")
                    {
                        if (excludedItems != string.Empty) excludedItems += ";";
                        // The element text is appended as is, so it may itself contain several
                        // semicolon-separated entries.
                        excludedItems += reader.InnerText;
                    }
                    else
                    {
                        // Unknown elements are only reported; loading continues with the remaining
                        // children.
                        report.Append("The node '" + reader.Name + "' under Question is not supported.");
                    }
                }


                // Without a shortcut the question cannot be located, so loading stops after
                // reporting and the question keeps an empty Key.
                if (_shortcut == string.Empty)
                {
                    report.Append("The shortcut of question is not defined");
                    return;
                }

                // Resolution goes through the shortcut, so a calculated question found by name
                // gets a "-1|" key here.
                string key = QuestionFactory.GetQuestionKeyByShortcut(_context, _shortcut);
                if (key == string.Empty)
                {
                    report.Append("Cannot retrieve the question using the shortcut '" + _shortcut + "'");
                    return;
                }

                Key = key;
                // As in the attribute loader, Refresh fills the production responses first so the
                // analyse loader can hide, overlay or rebuild them.
                Refresh(false);
                Responses.LoadFromAnalyseXml(xmlXTab, excludedItems, isComplet, ref definitionContext, ref report);
                // The node passed here is the Question element itself, and
                // QuestionSettings.LoadXml returns at its name check unless the name is
                // "QuestionSettings", so these settings keep their default values.
                Settings = new QuestionSettings(myNode); // For the xtab profile

                if (properties != null)
                {
                    Properties = ItemPropertiesFactory.FromXml(_context, properties, ref definitionContext, ref report);
                }
                if (xmlFormatting != null)
                {
                    Formatting = ItemFormattingFactory.FromXml(xmlFormatting);
                }
            }

            /// <summary>
            /// ID of Question in Vista/API
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Key of question
            /// </summary>
            public string Key { get; set; }
            /// <summary>
            /// Shortcut of question
            /// </summary>
            public string Shortcut
            {
                get
                {
                    return _shortcut;
                }
                set
                {
                    _shortcut = value;
                }
            }

            /// <summary>
            /// Caption of question, <see cref="LongCaption"/> and <see cref="ShortCaption"/> if empty
            /// </summary>
            public string Caption { get; set; }

            /// <summary>
            /// Long caption of question, only filled with <see cref="Refresh"/>
            /// </summary>
            public string LongCaption { get; set; }

            /// <summary>
            /// Short caption of question, only filled with <see cref="Refresh"/>
            /// </summary>
            public string ShortCaption { get; set; }

            /// <summary>
            /// Indent of the question when used in a loop
            /// </summary>
            public int Indent { get; set; }

            /// <summary>
            /// Level of the question when used in a loop
            /// </summary>
            public int Level { get; set; }

            /// <summary>
            /// Indicates in which loop the question is
            /// </summary>
            public string QuestionsInLoop { get; set; }

            /// <summary>
            /// Type of the question, only filled with <see cref="Refresh"/>
            /// </summary>
            public eQuestionType Type { get; set; }
            /// <summary>
            /// Flag used by SCUAD to remove the question in the package
            /// </summary>
            public string RemoveInPackage { get; set; }

            /// <summary>
            /// Collection of sub questions, a chapter contains a collection of question
            /// </summary>
            public IQuestionCollection SubQuestions
            {
                get
                {
                    // The getter never returns null unless a caller assigns null, because an empty
                    // collection is created on first read.
                    return _subQuestions ?? (_subQuestions = new QuestionCollection(_context));
                }
                set
                {
                    _subQuestions = value;
                }
            }

            /// <summary>
            /// Collection of possible response of question
            /// </summary>
            public IResponseCollection Responses { get; set; }

            public IQuestionSettings Settings { get; set; }

            /// <summary>
            /// If a question is a calculation, the CalculatedQuestion contains the real calculation
            /// </summary>
            public ICalculatedQuestion CalculatedQuestion { get; set; }

            /// <summary>
            /// Exception, Error...
            /// </summary>
            public Exception LastException
            {
                get
                {
                    return _lastException;
                }
            }

            /// <summary>
            /// Refresh the instance of the question using his Id with the CoreAPI
            /// </summary>
            /// <param name="skipResponses">If true, the responses are not loaded</param>
            /// <returns>True if ok, false otherwise</returns>
            public bool Refresh(bool skipResponses = false)
            {
                // Every lookup below needs the control, so a missing context fails before any
                // state changes.
                if (_context == null || _context.SyvonixVistaCtrl == null)
                {
                    _lastException = new Exception("One of the context or askiavistactrl is null");
                    return false;
                }

                // Key takes priority over Id: when Key is set, Id is recomputed from it; only when
                // Key is empty and Id is known is Key fetched from Id. With neither set, both
                // blocks are skipped and the shortcut lookup below runs with Id -1.
                if (Key != string.Empty)
                {
                    object tmpObj;
                    _context.SyvonixVistaCtrl.GetQuestionFromKey(Key, out tmpObj);
                    if (tmpObj == null)
                    {
                        _lastException = new Exception(string.Format("Cannot obtain the id of question using his key [key:{0}]", Key));
                        return false;
                    }
                    // The id comes back as an object and is converted through its string form; a
                    // result of -1 counts as not found, just like a null.
                    Id = Converter.ToInt(tmpObj.ToString());
                    if (Id == UndefinedQuestionId)
                    {
                        _lastException = new Exception(string.Format("Cannot obtain the id of question using his key [key:{0}]", Key));
                        return false;
                    }
                }
                else if (Id != UndefinedQuestionId)
                {
                    object tmpKey;
                    _context.SyvonixVistaCtrl.GetKeyFromQuestion(Id, out tmpKey);
                    if (tmpKey == null)
                    {
                        _lastException = new Exception(string.Format("Cannot obtain the key of question using his id [id:{0}]", Id));
                        return false;
                    }

                    // Key is filled from the id so later calls such as ToXml and package checks
                    // can use it.
                    Key = tmpKey.ToString();
                }

                // A shortcut already set by XML or by a caller is kept; only an empty one is
                // fetched from the control, and failure to get one aborts the refresh.
                if (_shortcut == string.Empty)
                {
                    _shortcut = _context.SyvonixVistaCtrl.GetQuestionShortcut(Id);
                    if (string.IsNullOrEmpty(_shortcut))
                    {
                        _lastException = new Exception(string.Format("Cannot obtain the shortcut of question using his id [id:{0} key:{1}]", Id, Key));
                        return false;
                    }
                }

                // Type and captions are queried only while Type is still the default Chapter or
                // ShortCaption is empty, so once a non-chapter type and a caption are known, later
                // refreshes skip these control calls; chapters re-query each time.
                if (Type == eQuestionType.Chapter || ShortCaption == string.Empty)
                {
                    object tmpType;
                    object tmpNbRespCat;
                    object tmpIsListBox;


                    // Captions are fetched only if one of them is still empty; the third output
                    // feeds ShortCaption and the second feeds LongCaption, each falling back to
                    // the other and finally to the shortcut. For example outputs "", "Age of
                    // respondent", "" give both captions "Age of respondent".
                    if (ShortCaption == string.Empty || LongCaption == string.Empty)
                    {
                        string tmpLongCaption, tmpShortCaption, tmpCaption;
                        _context.SyvonixVistaCtrl.GetQuestionCaptions(Id, out tmpShortCaption, out tmpLongCaption, out tmpCaption);
                        ShortCaption = tmpCaption;
                        if (ShortCaption == string.Empty && tmpLongCaption != string.Empty)
                        {
                            ShortCaption = tmpLongCaption;
                        }
                        if (ShortCaption == string.Empty)
                        {
                            ShortCaption = Shortcut;
                        }

                        LongCaption = tmpLongCaption;
                        if (LongCaption == string.Empty && tmpCaption != string.Empty)
                        {
                            LongCaption = tmpCaption;
                        }
                        if (LongCaption == string.Empty)
                        {
                            LongCaption = Shortcut;
                        }
                    }

                    // All three outputs must be present for success even though only the type is
                    // kept.
                    _context.SyvonixVistaCtrl.GetQuestionInformation(Id, out tmpNbRespCat, out tmpIsListBox, out tmpType);
                    if (tmpType == null || tmpIsListBox == null || tmpNbRespCat == null)
                    {
                        _lastException = new Exception(string.Format("Cannot obtain the informations of question [id:{0} key:{1}]", Id, Key));
                        return false;
                    }

                    // The type arrives as an object and is converted through its string to the
                    // eQuestionType value, which then drives IsClosed.
                    Type = (eQuestionType)Converter.ToInt(tmpType.ToString());
                }

                // Calculated questions are shown with an "@" prefix; the StartsWith check keeps
                // repeated refreshes from producing "@@", so "Score" becomes "@Score" once.
                if (Key.StartsWith("-1|")) // calculated from API
                {
                    if (!_shortcut.StartsWith("@"))
                    {
                        _shortcut = "@" + _shortcut;
                    }
                }

                // Responses are loaded only for closed types, only when not skipped, and only into
                // an empty collection, so responses already overlaid from XML are not reloaded;
                // LoadFromQuestion with entireList false applies the survey's DK and NA display
                // options.
                if (IsClosed() && !skipResponses)
                {
                    if (Responses.Count == 0)
                    {
                        Responses.LoadFromQuestion(this, false);
                    }
                }

                return true;
            }

            /// <summary>
            /// Initialize the distribution of the responses
            /// </summary>
            /// <returns>True if ok, false otherwise</returns>
            public bool InitResponsesDistribution()
            {
                // A distribution needs a response list, which only closed questions have.
                if (!IsClosed())
                {
                    _lastException = new Exception("InitResponsesDistribution must be call on close question.");
                    return false;
                }

                // Builds a one-question row profile whose item captions are entry codes, so each
                // result row can be matched back to its response by unique identifier.
                var Q = new ProfileQuestion
                {
                    nQuestion = Id,
                    strCaption = ShortCaption
                };
                // Converting a clone matters because ToAVSProfileItem can turn a response into a
                // group and, for group-all items, reload and hide its sub-responses; the clone
                // keeps Responses itself unchanged.
                var newItems = ((ICloneable<IResponseCollection>)Responses).Clone().ToAVSProfileItems(eXTabProfileLocation.Rows, eAVSProfileResponseCaptionType.EntryCode);
                Q.Items.CopyObject(newItems);

                if (_context?.SyvonixVistaCtrl == null)
                {
                    _lastException = new Exception("One of the context or askiavistactrl is null");
                    return false;
                }

                var pTabDef = new CrossTabDef();
                pTabDef.Rows.Questions.Add(Q);
                // Every merge option is switched off except the total-question rows, so the flat
                // count has no title, totals or extra caption rows besides the question total.
                pTabDef.MergeOptions.isBreakAccordingToLayout = 0;
                pTabDef.MergeOptions.isShowCalcCaption = 0;
                pTabDef.MergeOptions.isShowQuestionCaptionRow = 0;
                pTabDef.MergeOptions.isShowTitle = 0;
                pTabDef.MergeOptions.isTotalColumn = 0;
                pTabDef.MergeOptions.isTotalEdge = 0;
                pTabDef.MergeOptions.isTotalRow = 0;
                pTabDef.MergeOptions.isTotalQuestion = 1;
                pTabDef.MergeOptions.isTotalQuestionBefore = 1;

                // A single Sum calculation fills the value column of the table.
                ICalculation cal = CalculationFactory.GetCalculation(_context, (int)eCalculation.Sum);
                pTabDef.Calculations.Add(cal.ToAVSCalculation());

                object result;
                // Any non-zero result code from DoTables is treated as a failure and reported with
                // that code.
                var hr = _context.SyvonixVistaCtrl.DoTables(pTabDef, out result);
                if (hr != 0)
                {
                    _lastException = new Exception("Error '" + hr + "' while running the flat count");
                    return false;
                }

                var resultObj = (object[])result;
                if (resultObj.Length == 0)
                {
                    _lastException = new Exception("Cannot obtain the result of the cross-tab");
                    return false;
                }
                // Only the first returned table is read; the check below expects exactly two
                // columns, captions then values.
                var tab = (CrossTab)resultObj[0];

                if (tab.Cols != 2)
                {
                    _lastException = new Exception("Too many columns for the distribution");
                    return false;
                }

                // For each row: the first cell must be a non-empty caption and the second a value
                // cell, otherwise the row is skipped. The caption is an entry code, so a row ("3",
                // 45) sets Count to 45 on the response whose EntryCode is "3", searching inside
                // groups too.
                for (int row = 0; row < tab.Rows; row++)
                {
                    CrossTabCell first;
                    tab.GetCell(row, 0, out first);
                    if (first.IsCaption() == 0 || first.strCaption == string.Empty) continue;
                    CrossTabCell second;
                    tab.GetCell(row, 1, out second);
                    if (second.IsCaption() != 0) continue;
                    var resp = Responses.GetFromUniqueIdentifier(first.strCaption);
                    if (resp == null) continue;
                    resp.Count = second.dValue;
                    // Update writes the response back into the top-level list or into the group
                    // that holds it.
                    Responses.Update(resp);
                }

                return true;
            }

            /// <summary>
            /// Transform the contain of the instance to a profile question using the CoreAPI
            /// </summary>
            /// <param name="location">Indicate the location of the question, rows or columns</param>
            /// <returns>ProfileQuestion if ok, null otherwise</returns>
            public ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation location)
            {
                return ToAVSProfileQuestion(location, false);
            }

            /// <summary>
            /// Transform the contain of the instance to a profile question using the CoreAPI
            /// </summary>
            /// <param name="location">Indicate the location of the question, rows or columns</param>
            /// <param name="isAJAXSpecific">Indicate if the question is filled for Ajax (not use the Xtab engine),<p>
            /// if the value is true, this limit the need of ressources.</p>
            /// </param>
            /// <returns>ProfileQuestion if ok, null otherwise</returns>
            public ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation location, bool isAJAXSpecific)
            {
                // Refresh runs every time so Type and captions are loaded before IsClosed and
                // GetXTabCaption are used; its result is not checked.
                Refresh(false);

                eAVSProfileResponseCaptionType captionType = eAVSProfileResponseCaptionType.Default;
                if (isAJAXSpecific) captionType = eAVSProfileResponseCaptionType.AJAXSpecific;

                var prfQ = new ProfileQuestion
                {
                    nQuestion = Id,
                    strCaption = GetXTabCaption(captionType),
                    isCustomCaption = Converter.ToInt(Caption != string.Empty || captionType == eAVSProfileResponseCaptionType.AJAXSpecific)
                };

                // Only closed questions contribute response items; open, numeric and date types
                // produce a question with no items.
                if (IsClosed())
                {
                    prfQ.Items.CopyObject(Responses.ToAVSProfileItems(location, captionType));
                }
                // Formatting, properties and settings are each copied only when they differ from
                // their defaults, leaving the profile defaults untouched otherwise.
                if (!Formatting.IsDefault())
                {
                    prfQ.Formatting.CopyObject(Formatting.ToAVSFormatting());
                }

                if (!Properties.IsDefault())
                {
                    prfQ.lswuRun.CopyObject(Properties.ToLSWURun());
                }

                if (!Settings.IsDefault())
                {
                    // Sort, statistic flag and aggregation are narrowed to short for the profile
                    // fields; the break flag becomes 0 or 1.
                    prfQ.nSortOptions = Convert.ToInt16(Settings.Sort);
                    prfQ.nAllowStatCalc = Convert.ToInt16(Settings.AllowStatisticCalculation);
                    prfQ.nNumericAggregation = Convert.ToInt16(Settings.Aggregation);
                    prfQ.isBreakTableAfter = Converter.ToInt(Settings.IsBreakAfter);
                }

                return prfQ;
            }

            public string GetXTabCaption(eAVSProfileResponseCaptionType captionType = eAVSProfileResponseCaptionType.Default)
            {
                // Without a survey or survey settings only the custom Caption is used, cleaned
                // when a context exists; it may be empty.
                if (_context == null || _context.Survey == null || _context.SurveySettings == null)
                {
                    return _context != null ? _context.CleanCaption(Caption) : Caption;
                }

                // A custom Caption always wins; the settings below only choose among the control
                // captions when it is empty.
                var caption = Caption;
                if (string.IsNullOrEmpty(caption))
                {
                    // The survey-settings choice comes first; DefaultValue defers to the survey's
                    // own choice. Short-caption modes fall back to LongCaption when ShortCaption
                    // is empty, and a survey choice other than shortcut or short caption uses
                    // LongCaption.
                    switch (_context.SurveySettings.CaptionInProfile)
                    {
                        case eSurveySettings.DefaultValue:
                            switch (_context.Survey.CaptionInProfile)
                            {
                                case eCaptionType.Shortcut:
                                    caption = Shortcut;
                                    break;
                                case eCaptionType.ShortCaption:
                                    caption = ShortCaption;
                                    if (string.IsNullOrEmpty(caption))
                                    {
                                        caption = LongCaption;
                                    }
                                    break;
                                default:
                                    caption = LongCaption;
                                    break;
                            }
                            break;
                        case eSurveySettings.ShortCut:
                            caption = Shortcut;
                            break;
                        case eSurveySettings.ShortCaption:
                            {
                                caption = ShortCaption;
                                if (string.IsNullOrEmpty(caption))
                                {
                                    caption = LongCaption;
                                }
                            }
                            break;
                    }
                }

                // The chosen caption is passed through CleanCaption in every path that has survey
                // data.
                caption = _context.CleanCaption(caption);
                return caption;
            }

            /// <summary>
            /// Indicates if the question is a close question
            /// </summary>
            /// <returns>True if the question is a close question, false otherwise</returns>
            public bool IsClosed()
            {

                // Closed types are those with a response list: single, multiple, scaled,
                // calculated, discrete or interval numerics and their loop forms. Chapters, free
                // numerics, open text and every date-time type, as well as any unlisted value,
                // count as not closed.
                switch (Type)
                {
                    case eQuestionType.Chapter:
                    case eQuestionType.Numeric:
                    case eQuestionType.Open:
                    case eQuestionType.LoopOpen:
                    case eQuestionType.NumericVariable:
                        return false;
                    case eQuestionType.NumericDiscrete:
                    case eQuestionType.NumericIntervals:
                    case eQuestionType.Multiple:
                    case eQuestionType.Calculated:
                    case eQuestionType.Single:
                    case eQuestionType.Probability:
                    case eQuestionType.MultipleScaled:
                    case eQuestionType.ClosedVariable:
                    case eQuestionType.LoopNumericDiscrete:
                    case eQuestionType.LoopNumericIntervals:
                    case eQuestionType.LoopMultiple:
                    case eQuestionType.LoopCalculated:
                    case eQuestionType.LoopSingle:
                    case eQuestionType.LoopMultipleScaled:
                        return true;
                    case eQuestionType.DateTime:
                    case eQuestionType.LoopNumeric:
                    case eQuestionType.LoopDateTime:
                    case eQuestionType.LoopDateTimeOlderVersion:
                    default:
                        {
                            return false;
                        }
                }
            }

            /// <summary>
            /// Transform the contain of the instance into XML
            /// </summary>
            /// <returns>XML, string empty if cannot transform</returns>
            public string ToXml()
            {
                // A fresh definition context is created per call; the ref overload lets callers
                // share one across questions.
                IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(_context);
                return ToXml(ref definitionContext);
            }

            /// <summary>
            /// Transfrom the instance of question to the xml target of definition of cross-tab (Can be use with XTabFactory.GetDefinition)
            /// </summary>
            /// <param name="definitionContext">Context of definition, this is used as base of the context creation</param>
            /// <returns>XML, string empty if cannot transform</returns>
            public string ToXml(ref IXTabDefinitionContext definitionContext)
            {
                // Refresh must succeed so Key and Responses are current before comparison.
                if (!Refresh(false)) return string.Empty;
                // A second question is loaded from the control with the same key to act as the
                // baseline: structure comparison and per-response change detection are both made
                // against it.
                IQuestion originalQuestion = GetQuestion(_context);
                originalQuestion.Key = Key;
                if (!originalQuestion.Refresh(false)) //Load the original question
                {
                    _lastException = new Exception(string.Format("Cannot refresh the original question [key:{0}]", Key));
                    return string.Empty;
                }
                //Replace HTML characters by value
                string replaceHTMLString = Converter.RemoveHTML(_shortcut, false);

                // Shortcut and Caption have HTML removed and are then encoded, so the attribute
                // values contain no raw markup or quotes.
                StringBuilder xml = new StringBuilder();
                xml.Append("<Question");
                xml.Append(" Key=\"" + Key + "\"");
                xml.Append(" Shortcut=\"" + Converter.HTMLEncode(replaceHTMLString) + "\"");
                if (Caption != string.Empty)
                {
                    //Replace HTML characters by value
                    string replaceHTMLCaptionString = Converter.RemoveHTML(Caption, false);
                    xml.Append(" Caption=\"" + Converter.HTMLEncode(replaceHTMLCaptionString) + "\"");
                }
                // Despite its name, tracks whether the element needs children and a closing tag;
                // when it stays false the element is written self-closing.
                bool firstAtt = false;
                // Becomes true when at least one response produced XML, which decides whether an
                // Items block is written.
                bool isComplet = false;
                string excludedItems = string.Empty;
                // Stays true only if no response is selected; a question with no responses at all
                // also keeps it true.
                bool isAllResponses = true;
                // A changed structure is recorded as WasChange, which the loader reads back to
                // choose the explicit response rebuild.
                bool hasStructureChanged = IsSameStructure(originalQuestion) == false;
                if (hasStructureChanged)
                {
                    xml.Append(" WasChange=\"1\"");
                    firstAtt = true;
                }

                var valueResponse = new StringBuilder();
                foreach (IResponse item in Responses)
                {
                    // Unselected responses are listed by entry code, for example hidden responses
                    // "2" and "-1" give "2;-1".
                    if (!item.IsSelected)
                    {
                        if (excludedItems != string.Empty) excludedItems += ";";
                        excludedItems += item.EntryCode;
                    }
                    else
                    {
                        isAllResponses = false;
                    }
                    // The baseline response is found by unique identifier, which for responses is
                    // the entry code, and may be null for a response the control does not have.
                    IResponse originalResponse = originalQuestion.Responses.GetFromUniqueIdentifier(item.UniqueIdentifier);
                    // With an unchanged structure, responses identical to the baseline return an
                    // empty string and are left out; with a changed structure every response is
                    // written so the list can be rebuilt.
                    string tmpRespXml = item.ToXml(originalResponse, !hasStructureChanged, ref definitionContext);
                    if (tmpRespXml != string.Empty)
                    {
                        firstAtt = true;
                        isComplet = true;
                        valueResponse.Append(tmpRespXml);
                    }
                }

                // When nothing is selected the individual list is replaced by "ALL" and the Items
                // block is dropped, because the loader hides every response for "ALL" anyway. For
                // three responses all unselected this writes ExcludedItems="ALL".
                if (isAllResponses)
                {
                    firstAtt = false;
                    isComplet = false;
                    excludedItems = ResponseCollection.XmlExcludeAll;
                }

                if (excludedItems != string.Empty)
                {
                    xml.Append(" ExcludedItems=\"" + excludedItems + "\"");
                }

                // Each part returns an empty string when it has nothing to save, and any non-empty
                // part forces the long form of the element.
                string properties = Properties.ToXml(ref definitionContext);
                if (properties != string.Empty)
                    firstAtt = true;
                string formatting = Formatting.ToXml();
                if (formatting != string.Empty)
                    firstAtt = true;
                string settings = Settings.ToXml();
                if (settings != string.Empty)
                    firstAtt = true;

                if (!firstAtt)
                {
                    xml.Append("/>");
                }
                else
                {
                    xml.Append(">");

                    xml.Append(properties);
                    xml.Append(formatting);
                    xml.Append(settings);

                    // The Items block is written only when some response produced XML and the
                    // question was not reduced to "ALL".
                    if (isComplet)
                    {
                        xml.Append("<Items>");
                        xml.Append(valueResponse);
                        xml.Append("</Items>");
                    }

                    xml.Append("</Question>");
                }

                return xml.ToString();

            }

            /// <summary>
            /// Check if the structure of the question has been changed (only the responses checked)
            /// </summary>
            /// <param name="originalQuestion">Original question</param>
            /// <returns>True if the structure has not changed, false otherwise</returns>
            private bool IsSameStructure(IQuestion originalQuestion)
            {
                // Structure means the response list only: the same count, and for each position
                // the same entry code and the same number of sub-responses. Captions, values and
                // visibility are ignored, but reordered entry codes count as a change.
                if (originalQuestion.Responses.Count != Responses.Count)
                {
                    return false;
                }

                for (var i = 0; i < originalQuestion.Responses.Count; i++)
                {
                    // Compares only the direct sub-response count of each position, not the entry
                    // codes inside groups.
                    if (originalQuestion.Responses[i].Responses.Count != Responses[i].Responses.Count)
                    {
                        return false;
                    }

                    if (originalQuestion.Responses[i].EntryCode != Responses[i].EntryCode)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Set the value of the UniqueIdentifier property, used with the  'Add' method in collection
            /// </summary>
            /// <param name="uniqueIdentifier">New unique identifier</param>
            public void SetUniqueIdentifier(string uniqueIdentifier)
            {
                // Used by QuestionCollection.Add to give a duplicate question a distinct
                // identifier; once set it is no longer derived from Key.
                _uniqueIdentifier = uniqueIdentifier;
            }

            private void RefreshUniqueIdentifier()
            {
                // Defaults lazily to Key on first read, so a question keeps whatever key it had at
                // that moment even if Key changes later.
                if (_uniqueIdentifier != string.Empty) return;
                _uniqueIdentifier = Key;
            }

            public string UniqueIdentifier
            {
                get
                {
                    RefreshUniqueIdentifier();
                    return _uniqueIdentifier;
                }
            }

            public IQuestion Clone()
            {
                // Collections, settings, properties and formatting are cloned, while
                // CalculatedQuestion is shared by reference; the cloned Responses keep the source
                // collection's response context, which refers to the source question.
                var q = new Question(_context)
                {
                    Responses = ((ICloneable<IResponseCollection>)Responses).Clone(),
                    CalculatedQuestion = CalculatedQuestion,
                    _lastException = _lastException,
                    Settings = Settings.Clone(),
                    Id = Id,
                    Indent = Indent,
                    Level = Level,
                    Type = Type,
                    Key = Key,
                    LongCaption = LongCaption,
                    Caption = Caption,
                    QuestionsInLoop = QuestionsInLoop,
                    RemoveInPackage = RemoveInPackage,
                    ShortCaption = ShortCaption,
                    _shortcut = _shortcut,
                    _uniqueIdentifier = _uniqueIdentifier,
                };

                // Sub-questions are cloned only when they were created, so an untouched lazy
                // collection stays lazy in the copy.
                if (_subQuestions != null)
                {
                    q._subQuestions = _subQuestions.Clone();
                }

                q.Properties = Properties.Clone();
                q.Formatting = Formatting.Clone();

                return q;
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                // GetJSONBuilder leaves the object open so Response and other callers can add
                // fields; here it is closed immediately.
                JSONBuilder builder = GetJSONBuilder(jsonSettings);

                builder.CloseObject();
                return builder.ToString();
            }

            public string ToJSON(bool verbose)
            {
                // The verbose flag controls whether responses are included, while the last two
                // flags stay false.
                JSONQuestionSettings settings = new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(_context), verbose, false, false);
                return ToJSON(settings);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            public JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings)
            {
                var builder = new JSONBuilder();
                builder.OpenObject();
                // The JSON id is the calculated question's id when one is attached, otherwise the
                // number after "-1|" in a synthetic key, otherwise Id; for Key "-1|42" with no
                // attached calculation the id is 42.
                int tmpId = Id;

                if (CalculatedQuestion != null)
                {
                    tmpId = CalculatedQuestion.Id;
                }
                else if (Key.StartsWith("-1|"))
                {
                    var tmpStrId = Key.Replace("-1|", "");

                    if (MathUsefull.IsNumber(tmpStrId))
                    {
                        tmpId = Convert.ToInt32(tmpStrId);
                    }

                }

                builder.Append("id", tmpId);
                builder.Append("key", Key);
                // Only the shortcut is HTML-encoded here; captions go through CleanCaption
                // instead.
                builder.Append("shortcut", Converter.BasicHTMLEncode(Shortcut));
                string tmpCaption = ShortCaption;
                if (_context.Authentication == AuthenticationType.PortfolioLink)
                {
                    //In a portfolio link we want to display on the client the caption in related with TabulationOption ShowCalculationCaption
                    tmpCaption = GetXTabCaption(eAVSProfileResponseCaptionType.Default);
                }
                // The caption falls back from short caption to long caption to shortcut, so the
                // JSON never carries an empty caption when a shortcut exists.
                if (tmpCaption == string.Empty) tmpCaption = LongCaption;
                if (tmpCaption == string.Empty) tmpCaption = Shortcut;
                builder.Append("caption", _context != null ? _context.CleanCaption(tmpCaption) : tmpCaption);
                builder.Append("type", (int)Type);


                // The properties object lists only values that differ from a new CSSFont and a new
                // QuestionSettings, so defaults are not sent; it is omitted entirely when nothing
                // differs.
                if (jsonSettings.ShowProperties)
                {
                    var json = new JSONBuilder();
                    json.OpenObject();

                    if (Caption != string.Empty)
                    {
                        json.Append("caption", _context != null ? _context.CleanCaption(Caption) : Caption);
                    }
                    // Properties are appended through the builder with the settings' definition
                    // context and compared against their default values.
                    json.Append(Properties, jsonSettings.XTabDefinitionContext, eJSONItemPropertyCompare.DefaultValue);

                    /* Formatting (Bold,Italic...) */
                    IFont defaultFont = new CSSFont();
                    if (Formatting.IsBold != defaultFont.IsBold)
                    {
                        json.Append("bold", Formatting.IsBold);
                    }
                    if (Formatting.IsItalic != defaultFont.IsItalic)
                    {
                        json.Append("italic", Formatting.IsItalic);
                    }
                    if (Formatting.IsUnderline != defaultFont.IsUnderline)
                    {
                        json.Append("underline", Formatting.IsUnderline);
                    }
                    if (Formatting.HexaForeColor != defaultFont.HexaForeColor)
                    {
                        json.Append("foreColor", Formatting.HexaForeColor);
                    }
                    if (Formatting.HexaBackColor != defaultFont.HexaBackColor)
                    {
                        json.Append("backColor", Formatting.HexaBackColor);
                    }

                    /* Question settings */
                    IQuestionSettings defaultQuestionSettings = new QuestionSettings();
                    // Sort, raw-data sort, statistic flag, aggregation and break are each compared
                    // with a default QuestionSettings instance; ResponseFormat is not part of this
                    // object.
                    if (Settings.Sort != defaultQuestionSettings.Sort)
                    {
                        json.Append("sort", Settings.Sort);
                    }
                    if (Settings.RawDataSort != defaultQuestionSettings.RawDataSort)
                    {
                        json.Append("sortOnRawData", Settings.RawDataSort);
                    }
                    if (Settings.AllowStatisticCalculation != defaultQuestionSettings.AllowStatisticCalculation)
                    {
                        json.Append("statistic", Settings.AllowStatisticCalculation);
                    }
                    if (Settings.Aggregation != defaultQuestionSettings.Aggregation)
                    {
                        json.Append("aggregation", Settings.Aggregation);
                    }
                    if (Settings.IsBreakAfter != defaultQuestionSettings.IsBreakAfter)
                    {
                        json.Append("breakAfter", Settings.IsBreakAfter);
                    }

                    json.CloseObject();

                    if (!json.IsEmpty)
                    {
                        // The last argument false appends the nested JSON as a raw value rather
                        // than as a quoted string.
                        builder.Append("properties", json.ToString(), false);
                    }
                }

                // Responses are written only in verbose mode, using the same settings so nested
                // output follows the same flags.
                if (jsonSettings.Verbose)
                {
                    builder.Append("responses", Responses.ToJSON(jsonSettings), false);
                }

                if (jsonSettings.Recursive)
                {
                    // Reading SubQuestions creates an empty collection when none exists, so
                    // children are written only when it actually contains questions.
                    if (SubQuestions != null && SubQuestions.Count > 0)
                    {
                        builder.Append("children", SubQuestions.ToJSON(jsonSettings), false);
                    }
                }
                return builder;
            }
        }

        /// <summary>
        /// Ordered list of questions whose Add guarantees distinct unique identifiers; it converts
        /// the whole list to a profile, to XML or to concatenated JSON.
        /// </summary>
        [Serializable]
        class QuestionCollection : ExtendedListBase<IQuestion, IQuestionCollection>, IQuestionCollection
        {
            private readonly IContext _context;
            public QuestionCollection(IContext context)
            {
                _context = context;
            }

            public QuestionCollection(IContext context, XmlNode myNode, IXTabDefinitionContext definitionContext)
            {
                _context = context;
                LoadXml(myNode, definitionContext);
            }

            public QuestionCollection(IContext context, XmlNode myNode, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                _context = context;
                LoadXml(myNode, ref definitionContext, ref report);
            }

            ///<summary>
            /// Load the collection of question using an XML Document
            ///</summary>
            ///<param name="myNode">XML Node of question list</param>
            private void LoadXml(XmlNode myNode, IXTabDefinitionContext definitionContext)
            {
                if (myNode == null) return;
                // The package is read once; questions it hides are built and then discarded
                // because the check needs the Key that loading sets.
                TalraRelPackage package = _context.Package;
                for (var i = 0; i < myNode.ChildNodes.Count; i++)
                {
                    var question = new Question(_context, myNode.ChildNodes[i], definitionContext);
                    if (package != null)
                    {
                        bool isHidden = package.IsQuestionHidden(question.Key);
                        if (isHidden)
                        {
                            continue;
                        }
                    }

                    Add(question);
                }
            }

            ///<summary>
            /// Load the collection of question using an XML Document
            ///</summary>
            ///<param name="myNode">XML Node of question list</param>
            private void LoadXml(XmlNode myNode, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                if (myNode == null) return;
                // The import loader adds every child without consulting the package, unlike the
                // attribute loader above.
                for (var i = 0; i < myNode.ChildNodes.Count; i++)
                {
                    Add(new Question(_context, myNode.ChildNodes[i], ref definitionContext, ref report));
                }
            }

            /// <summary>
            /// Transfrom the instance to the xml target of definition of cross-tab (Can be use with XTabFactory.GetDefinition)
            /// </summary>
            /// <param name="location">Location of the profile questions</param>
            /// <param name="advancedSort">Advanced sort of the profile</param>
            /// <returns>AVSProfile</returns>
            public Profile ToAVSProfile(eXTabProfileLocation location, IMergeOptionsAdvancedSort advancedSort)
            {
                return ToAVSProfile(location, advancedSort, false);
            }

            /// <summary>
            /// Transfrom the instance to the xml target of definition of cross-tab (Can be use with XTabFactory.GetDefinition)
            /// </summary>
            /// <param name="location">Location of the profile questions</param>
            /// <param name="advancedSort">Advanced sort of the profile</param>
            /// <returns>AVSProfile</returns>
            public Profile ToAVSProfile(eXTabProfileLocation location, IMergeOptionsAdvancedSort advancedSort, bool isAjaxSpecific)
            {
                // Questions are converted in list order, each calling Refresh through
                // ToAVSProfileQuestion.
                var prf = new Profile();

                for (var i = 0; i < Count; i++)
                {
                    prf.Questions.Add(this[i].ToAVSProfileQuestion(location, isAjaxSpecific));
                }

                // A CalculationCode of -1 means no advanced sort, so the profile keeps its
                // default.
                if (advancedSort != null && advancedSort.CalculationCode != -1)
                {
                    prf.AdvancedSortResponse.CopyObject(advancedSort.ToAVSResponseAdvancedSort());
                }
                return prf;
            }

            /// <summary>
            /// Transform the contain of the instance into XML
            /// </summary>
            /// <returns>XML, string empty if cannot transform</returns>
            public string ToXml()
            {
                IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(_context);
                return ToXml(ref definitionContext);
            }

            /// <summary>
            /// Transfrom the instance to the xml target of definition of cross-tab (Can be use with XTabFactory.GetDefinition)
            /// </summary>
            /// <param name="definitionContext">Context of definition, this is used as base of the context creation</param>
            /// <returns>XML, string empty if cannot transform</returns>
            public string ToXml(ref IXTabDefinitionContext definitionContext)
            {
                var xml = new StringBuilder();
                xml.Append("<Questions");
                // An empty collection is written as a self-closing Questions element.
                if (Count == 0)
                {
                    xml.Append("/>");
                }
                else
                {
                    xml.Append(">");

                    var enumerator = GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        // The first question that cannot be written aborts the whole output: the
                        // partial XML is discarded and LastException holds that question's error
                        // or a generic one naming its id and key.
                        var questionXml = enumerator.Current.ToXml(ref definitionContext);
                        if (questionXml == string.Empty)
                        {
                            LastException = enumerator.Current.LastException ?? new Exception(string.Format("Cannot transform the question [id:{0} key:{1}] to xml", enumerator.Current.Id, enumerator.Current.Key));
                            return string.Empty;
                        }
                        xml.Append(questionXml);
                    }

                    xml.Append("</Questions>");

                }

                return xml.ToString();
            }
            public override void Add(IQuestion item)
            {
                // Reading UniqueIdentifier here fixes it to the key if it was still empty.
                int idx = GetIndex(item.UniqueIdentifier);
                if (idx != -1)
                {
                    //For double entry code cases we need to generate a different unique indentifier based on the current one
                    //The generated unique identifier has following format Key + DuplicateIdSeparator + #
                    int index = 1;
                    // Counters are tried from 1 upward until one is free, for example with "7|2"
                    // and "7|2~#D#~1" present a third "7|2" becomes "7|2~#D#~2".
                    var newUid = item.UniqueIdentifier + DuplicateIdSeparator + index;
                    while (GetIndex(newUid) != -1)
                    {
                        index++;
                        newUid = item.UniqueIdentifier + DuplicateIdSeparator + index;
                    }
                    item.SetUniqueIdentifier(newUid);
                }
                base.Add(item);
            }

            /// <summary>
            /// Exception, Error...
            /// </summary>
            public Exception LastException { get; private set; }

            /// <summary>
            /// Clone the instance
            /// </summary>
            /// <returns>Instance cloned</returns>
            public IQuestionCollection Clone()
            {
                var newInstance = new QuestionCollection(_context);
                var enumerator = GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Clones keep their unique identifiers, so adding them in the same order
                    // reproduces the same identifiers.
                    newInstance.Add(enumerator.Current.Clone());
                }
                newInstance.LastException = LastException;
                return newInstance;
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                var builder = new JSONBuilder();

                // Each question's closed JSON object is appended to the builder in list order.
                foreach (IQuestion question in this)
                {
                    builder.Append(question.ToJSON(jsonSettings));
                }
                return builder.ToString();
            }

            public string ToJSON(bool verbose)
            {
                JSONQuestionSettings settings = new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(_context), verbose, false, false);
                return ToJSON(settings);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

        }

        /// <summary>
        /// Per-question display settings whose constructor values count as defaults; ToXml writes
        /// and IsDefault checks only departures from them.
        /// </summary>
        [Serializable]
        class QuestionSettings : IQuestionSettings
        {
            public const string XmlNameQuestionSettings = "QuestionSettings";
            private const string XmlAttSort = "Sort";
            private const string XmlAttRawDataSort = "RawDataSort";
            private const string XmlAttStatisticCalculation = "StatCalc";
            private const string XmlAttAggregation = "Aggregation";
            private const string XmlAttBreakAfter = "BreakAfter";
            private const string XmlAttResponseFormat = "ResponseFormat";

            public QuestionSettings()
            {
                ResponseFormat = string.Empty;
                IsBreakAfter = false;
                Aggregation = (int)eJSONSettingsAggregation.Auto;
                AllowStatisticCalculation = false;
                Sort = (int)eJSONSettingsSort.Alphabetic;
                RawDataSort = (int)eJSONSettingsRawDataSort.Alphanumeric;


            }

            /// <summary>
            /// Defaults are set first so attributes missing from the node keep their default
            /// values.
            /// </summary>
            public QuestionSettings(XmlNode myNode)
            {
                ResponseFormat = string.Empty;
                IsBreakAfter = false;
                Aggregation = (int)eJSONSettingsAggregation.Auto;
                AllowStatisticCalculation = false;
                Sort = (int)eJSONSettingsSort.Alphabetic;
                RawDataSort = (int)eJSONSettingsRawDataSort.Alphanumeric;
                LoadXml(myNode);
            }

            private void LoadXml(XmlNode myNode)
            {
                // Nodes with any other name are ignored and the defaults stay.
                if (myNode.Name != XmlNameQuestionSettings) return;
                LoadXmlBase(myNode.Attributes);
            }

            /// <summary>
            /// Each attribute is read only when present; "StatCalc" and "BreakAfter" are converted
            /// to booleans.
            /// </summary>
            private void LoadXmlBase(XmlAttributeCollection atts)
            {
                if (atts[XmlAttSort] != null)
                {
                    Sort = Converter.ToInt(atts[XmlAttSort].Value);
                }
                if (atts[XmlAttRawDataSort] != null)
                {
                    RawDataSort = Converter.ToInt(atts[XmlAttRawDataSort].Value);
                }
                if (atts[XmlAttStatisticCalculation] != null)
                {
                    AllowStatisticCalculation = Converter.ToBoolean(atts[XmlAttStatisticCalculation].Value);
                }
                if (atts[XmlAttAggregation] != null)
                {
                    Aggregation = Converter.ToInt(atts[XmlAttAggregation].Value);
                }
                if (atts[XmlAttBreakAfter] != null)
                {
                    IsBreakAfter = Converter.ToBoolean(atts[XmlAttBreakAfter].Value);
                }
                if (atts[XmlAttResponseFormat] != null)
                {
                    ResponseFormat = atts[XmlAttResponseFormat].Value;
                }
            }

            public int Sort { get; set; }

            public int RawDataSort { get; set; }

            public bool AllowStatisticCalculation { get; set; }

            public int Aggregation { get; set; }

            public bool IsBreakAfter { get; set; }

            public string ResponseFormat { get; set; }

            public string ToXml()
            {
                // Only values differing from the defaults are written, for example Sort 2 with
                // statistics on gives QuestionSettings with Sort="2" and StatCalc="1".
                var xmlData = new StringBuilder();
                if (Sort != (int)eJSONSettingsSort.Alphabetic)
                {
                    xmlData.Append(" Sort=\"" + Sort + "\"");
                }
                if (RawDataSort != (int)eJSONSettingsRawDataSort.Alphanumeric)
                {
                    xmlData.Append(" RawDataSort=\"" + RawDataSort + "\"");
                }
                if (AllowStatisticCalculation)
                {
                    xmlData.Append(" StatCalc=\"1\"");
                }
                if (Aggregation != (int)eJSONSettingsAggregation.Auto)
                {
                    xmlData.Append(" Aggregation=\"" + Aggregation + "\"");
                }
                if (IsBreakAfter)
                {
                    xmlData.Append(" BreakAfter=\"1\"");
                }
                if (ResponseFormat != string.Empty)
                {
                    xmlData.Append(" ResponseFormat=\"" + Converter.HTMLEncode(ResponseFormat) + "\"");
                }
                // All defaults produce an empty string, which Question.ToXml reads as no settings
                // element.
                if (xmlData.Length == 0) return string.Empty;
                return "<QuestionSettings" + xmlData + "/>";
            }

            /// <summary>
            /// Checks the same six values that ToXml can write, so IsDefault is true exactly when
            /// ToXml returns an empty string.
            /// </summary>
            public bool IsDefault()
            {
                if (Sort != (int)eJSONSettingsSort.Alphabetic) return false;
                if (AllowStatisticCalculation) return false;
                if (Aggregation != (int)eJSONSettingsAggregation.Auto) return false;
                if (IsBreakAfter) return false;
                if (ResponseFormat != string.Empty) return false;
                if (RawDataSort != (int)eJSONSettingsRawDataSort.Alphanumeric) return false;
                return true;
            }

            public IQuestionSettings Clone()
            {
                var qs = new QuestionSettings()
                {
                    AllowStatisticCalculation = AllowStatisticCalculation,
                    IsBreakAfter = IsBreakAfter,
                    Aggregation = Aggregation,
                    Sort = Sort,
                    RawDataSort = RawDataSort,
                    ResponseFormat = ResponseFormat,
                };

                return qs;
            }
        }

        /// <summary>
        /// A single answer option or a user-made group or calculated item; groups keep their
        /// members in Responses, and the entry code is the identity used by every lookup in the
        /// collections.
        /// </summary>
        [Serializable]
        class Response : Item, IResponse
        {
            /// <summary>
            /// Response Id and entry code of the DK response as assigned by
            /// ResponseCollection.LoadFromQuestion, which writes it as "-1".
            /// </summary>
            public const int DK = -1;
            /// <summary>
            /// Response Id and entry code of the NA response, written as "-2".
            /// </summary>
            public const int NA = -2;
            public const string XmlNameResponseCollection = "Items";
            public const string XmlNameResponse = "Item";
            public const string XmlAttEntryCode = "EntryCode";
            private const string XmlAttId = "Id";
            private const string XmlAttType = "Type";
            private const string XmlAttGroupANDLeave = "GroupAndLeave";
            private const string XmlAttVisible = "Visible";
            private const string XmlAttScript = "Script";
            private const string XmlAttCaption = "Caption";
            private const string XmlAttValue = "Value";
            private const string XmlAttGroupAllResponses = "GroupAllResponses";


            /// <summary>
            /// Shared pointer to the owning question's context; assigning it through the interface
            /// also pushes it into Responses.
            /// </summary>
            private IResponseContext _responseContext;

            private readonly IContext _context;

            public Response(IContext context)
                : base(context)
            {
                _context = context;
                LastException = null;
                ParentResponse = null;
                Settings = new QuestionFactory.ResponseSettings();
                Script = string.Empty;
                IsSelected = true;
                Caption = string.Empty;
                Count = 0;
                BaseType = eResponseBaseType.Default;
                IsGroupAndLeave = false;
                Type = eResponseType.Default;
                // "NR" is the non-numeric value marker; IsNumber checks elsewhere make it skip
                // coefficients, factors and the Value attribute.
                OriginalValue = "NR";
                Value = OriginalValue;
                EntryCode = string.Empty;
                Index = 0;
                Id = 0;
                IsGroupAllResponses = false;
                // The sub-collection is built with this response as its parent, so every
                // sub-response added to it gets ParentResponse set to this response.
                Responses = new ResponseCollection(_context, this);
            }

            /// <summary>
            /// ID of response in Vista/API
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Index of response
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// Entry code of response
            /// </summary>
            public string EntryCode { get; set; }

            /// <summary>
            /// Original value of response
            /// </summary>
            public string OriginalValue { get; set; }

            /// <summary>
            /// Value of response
            /// </summary>
            public string Value { get; set; }


            /// <summary>
            /// Type of response
            /// </summary>
            public eResponseType Type { get; set; }

            /// <summary>
            /// Flag to set if the response is the special response 'Show all responses'
            /// </summary>
            public bool IsGroupAllResponses { get; set; }

            /// <summary>
            /// Flag to set if the response is a record done and leave
            /// </summary>
            public bool IsGroupAndLeave { get; set; }

            /// <summary>
            /// Base type of response
            /// </summary>
            public eResponseBaseType BaseType { get; set; }

            /// <summary>
            /// If the response is a calculated response, this set the result of the calculation
            /// </summary>
            public double Count { get; set; }

            /// <summary>
            /// Caption of the response
            /// </summary>
            public string Caption { get; set; }

            /// <summary>
            /// Flag to set if the response is selected
            /// </summary>
            public bool IsSelected { get; set; }

            /// <summary>
            /// Script of the response
            /// </summary>
            public string Script { get; set; }

            /// <summary>
            /// Settings of the response
            /// </summary>
            public IResponseSettings Settings { get; set; }


            public IResponse ParentResponse { get; set; }

            /// <summary>
            /// Collection to be used for grouping
            /// </summary>
            public IResponseCollection Responses { get; set; }

            IResponseContext IResponse.ResponseContext
            {
                get
                {
                    return _responseContext;
                }

                // Setting the context cascades: the collection setter assigns it to each
                // sub-response, whose own setter passes it further down.
                set
                {
                    _responseContext = value;
                    Responses.ResponseContext = _responseContext;
                }
            }

            /// <summary>
            /// Exception, Error...
            /// </summary>
            public Exception LastException { get; private set; }

            /// <summary>
            /// Transform the contain of the instance to a property response using the CoreAPI
            /// </summary>
            /// <param name="location">Indicate the location of the response</param>
            /// <returns>ProfileItem if ok, null otherwise</returns>
            public ProfileItem ToAVSProfileItem(eXTabProfileLocation location)
            {
                return ToAVSProfileItem(location, eAVSProfileResponseCaptionType.Default);
            }

            /// <summary>
            /// Transform the contain of the instance to a property response using the CoreAPI
            /// </summary>
            /// <param name="location">Indicate the location of the response</param>
            /// <returns>ProfileItem if ok, null otherwise</returns>
            public ProfileItem ToAVSProfileItem(eXTabProfileLocation location, eAVSProfileResponseCaptionType captionType)
            {
                // Having sub-responses turns the response into a group, and this state change
                // stays on the instance after conversion.
                if (Responses.Count > 0)
                {
                    Type = eResponseType.Group;
                }

                // A group-all item is filled with the question's full response list from the
                // context and every member is hidden; this replaces any existing sub-responses.
                if (IsGroupAllResponses)
                {
                    Type = eResponseType.Group;
                    Responses.LoadFromResponseContext(_responseContext);
                    foreach (IResponse item in Responses)
                    {
                        item.IsSelected = false;
                    }
                }

                string tmpCaption = GetAVSCaption(captionType);

                var prfI = new ProfileItem
                {
                    lResponseId = Id,
                };

                // The coefficient is set only from a numeric Value, so "NR" leaves the profile
                // default.
                if (MathUsefull.IsNumber(Value))
                {
                    prfI.dCoefficient = Converter.ToDouble(Value);
                }
                prfI.nType = (short)Type;
                prfI.strCaption = tmpCaption;
                // Selection becomes visibility: an unselected response stays in the profile but is
                // marked invisible.
                prfI.isVisible = Converter.ToInt(IsSelected);
                prfI.isAllowSort = Converter.ToInt(Settings.AllowSort);
                prfI.strScript = Script;
                if (!Properties.IsDefault())
                {
                    prfI.lswuRun.CopyObject(Properties.ToLSWURun());
                }
                if (!Formatting.IsDefault())
                {
                    prfI.Formatting.CopyObject(Formatting.ToAVSFormatting());
                }

                // Sub-responses are converted recursively with the same location and caption type.
                if (Responses.Count > 0)
                {
                    prfI.Items.CopyObject(Responses.ToAVSProfileItems(location, captionType));
                }

                return prfI;
            }

            private string GetAVSCaption(eAVSProfileResponseCaptionType captionType)
            {
                // The entry-code caption mode returns the raw entry code so cross-tab captions can
                // be mapped back to responses.
                if (captionType == eAVSProfileResponseCaptionType.EntryCode)
                {
                    return EntryCode;
                }

                string tmpCap = Caption;
                if (_context != null)
                {
                    // Other modes clean the caption, removing HTML or encoding it safely, when a
                    // context exists.
                    tmpCap = _context.CleanCaption(Caption, CleanCaptionsMethod.RemoveOrSafeHtmlEncode);
                }
                return tmpCap;
            }

            /// <summary>
            /// Transform the contain of the instance into XML
            /// </summary>
            /// <returns>XML, string empty if cannot transform</returns>
            public string ToXml()
            {
                // With no original response every attribute counts as changed, so this overload
                // always returns XML.
                IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(_context);
                return ToXml(null, false, ref definitionContext);
            }

            /// <summary>
            /// Transform the contain of the instance into XML
            /// </summary>
            /// <param name="originalResponse">Instance of the original source</param>
            /// <returns>XML, string empty if cannot transform</returns>
            public string ToXml(IResponse originalResponse, bool allowToReturnEmptyString, ref IXTabDefinitionContext context)
            {
                var xmlData = new StringBuilder();
                // Stays true while nothing differs from the original; only then may an empty
                // string be returned.
                bool emptyStringOK = true;
                var needCloseTag = false;

                xmlData.Append("<" + XmlNameResponse);
                // Id and EntryCode are always written, so a loader can find the response even when
                // nothing else is saved.
                xmlData.Append(" Id=\"" + Id + "\"");
                xmlData.Append(" EntryCode=\"" + Converter.HTMLEncode(EntryCode) + "\"");

                //if responses in responses OR Caption changed OR visibility OR Script OR Value => save all node
                if (Type != eResponseType.Default)
                {
                    // Non-default types are always saved together with their group flags.
                    xmlData.Append(" Type=\"" + (int)Type + "\"");
                    if (IsGroupAndLeave)
                    {
                        xmlData.Append(" GroupAndLeave=\"1\"");
                    }
                    if (IsGroupAllResponses)
                    {
                        xmlData.Append(" GroupAllResponses=\"1\"");
                    }
                    emptyStringOK = false;
                }

                string tmpAtt = " Caption=\"" + Converter.HTMLEncode(Caption) + "\"";
                // The caption is written when there is no baseline or when it differs from it.
                if (originalResponse == null)
                {
                    xmlData.Append(tmpAtt);
                    emptyStringOK = false;
                }
                else
                {
                    if (Caption != originalResponse.Caption)
                    {
                        xmlData.Append(tmpAtt);
                        emptyStringOK = false;
                    }
                }

                // Visibility alone does not clear emptyStringOK, so a hidden but otherwise
                // unchanged response may be omitted; its exclusion is carried by the question's
                // ExcludedItems instead.
                if (!IsSelected)
                {
                    xmlData.Append(" Visible=\"0\"");
                }

                // Only numeric values are compared and written, so the "NR" marker never appears
                // as a Value attribute.
                if (MathUsefull.IsNumber(Value))
                {
                    if (originalResponse == null || originalResponse.Value != Value)
                    {
                        xmlData.Append(" Value=\"" + Value + "\"");
                        emptyStringOK = false;
                    }
                }

                if (Script != string.Empty)
                {
                    xmlData.Append(" Script=\"" + Converter.HTMLEncode(Script) + "\"");
                    emptyStringOK = false;
                }

                // Member items of a normal group are written as children; a group-all item's
                // members are not, because they are reloaded from the question.
                if (!IsGroupAllResponses && Responses.Count > 0)
                {
                    emptyStringOK = false;
                    needCloseTag = true;
                }

                string properties = Properties.ToXml(ref context);
                if (properties != string.Empty)
                {
                    emptyStringOK = false;
                    needCloseTag = true;
                }

                string formatting = Formatting.ToXml();
                if (formatting != string.Empty)
                {
                    emptyStringOK = false;
                    needCloseTag = true;
                }

                string settings = Settings.ToXml();
                if (settings != string.Empty)
                {
                    emptyStringOK = false;
                    needCloseTag = true;
                }

                // The empty string is returned only when the caller allows it; otherwise an
                // unchanged response is still written with Id and EntryCode.
                if (emptyStringOK && allowToReturnEmptyString)
                {
                    return string.Empty;
                }

                if (!needCloseTag)
                {
                    xmlData.Append("/>");
                }
                else
                {
                    xmlData.Append(">");

                    xmlData.Append(properties);
                    xmlData.Append(formatting);
                    xmlData.Append(settings);

                    if (!IsGroupAllResponses && Responses.Count > 0)
                    {
                        xmlData.Append("<Items>");
                        var enumerator = Responses.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            // Children are written without a baseline, so each always includes its
                            // caption and never comes back empty.
                            string tmpXml = enumerator.Current.ToXml(null, false, ref context);

                            xmlData.Append(tmpXml);
                        }
                        xmlData.Append("</Items>");
                    }

                    xmlData.Append("</Item>");
                }
                return xmlData.ToString();
            }

            /// <summary>
            /// Fill the instance of Response using an XML Node, this method must used with the xml using the structure of the 'Select Columns and Rows' tab of Export in Survey Unit Administration
            /// </summary>
            /// <param name="myNode">XML Node of the response</param>
            /// <param name="question">Parent question</param>
            /// <param name="definitionContext"></param>
            public void LoadFromXml(IQuestion question, XmlNode myNode, IXTabDefinitionContext definitionContext)
            {
                // Reads the attribute format written by ToXml; an Item element with attributes
                // must carry EntryCode.
                if (myNode.Name != XmlNameResponse)
                {
                    LastException = new Exception("Incorrect name of node");
                    return;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null)
                {
                    if (atts[XmlAttEntryCode] == null)
                    {
                        LastException = new Exception("Cannot load the response without EntryCode attributes");
                        return;
                    }

                    // Attributes present in the node override current values, while missing ones
                    // keep what the response already had, which lets saved XML overlay a
                    // control-loaded response.
                    EntryCode = atts[XmlAttEntryCode].Value;
                    if (atts[XmlAttId] != null)
                    {
                        Id = Converter.ToInt(atts[XmlAttId].Value);
                    }
                    if (atts[XmlAttCaption] != null)
                    {
                        Caption = atts[XmlAttCaption].Value;
                    }
                    if (atts[XmlAttType] != null)
                    {
                        Type = (eResponseType)Converter.ToInt(atts[XmlAttType].Value);
                    }
                    if (atts[XmlAttGroupANDLeave] != null)
                    {
                        IsGroupAndLeave = Converter.ToBoolean(atts[XmlAttGroupANDLeave].Value);
                    }
                    if (atts[XmlAttGroupAllResponses] != null)
                    {
                        IsGroupAllResponses = Converter.ToBoolean(atts[XmlAttGroupAllResponses].Value);
                    }
                    if (atts[XmlAttVisible] != null)
                    {
                        // Visible is the saved selection state.
                        IsSelected = Converter.ToBoolean(atts[XmlAttVisible].Value);
                    }
                    if (atts[XmlAttValue] != null)
                    {
                        Value = atts[XmlAttValue].Value;
                    }
                    if (atts[XmlAttScript] != null)
                    {
                        Script = atts[XmlAttScript].Value;
                    }
                }

                XmlNode xmlSubResponses = null;
                XmlNode properties = null;
                XmlNode settings = null;
                XmlNode xmlFormatting = null;
                foreach (XmlNode reader in myNode.ChildNodes)
                {
                    if (reader.Name == ResponseSettings.XmlNameResponseSettings)
                    {
                        settings = reader;
                    }
                    else if (reader.Name == XmlNameResponseCollection)
                    {
                        xmlSubResponses = reader;
                    }
                    else if (reader.Name == "Format")
                    {
                        xmlFormatting = reader;
                    }
                    else if (reader.Name == "LSWU")
                    {
                        properties = reader;
                    }
                }

                // For a saved group the sub-collection is first reset to the question's entire
                // response list, DK and NA included, and then rebuilt from the XML items in their
                // saved order with this response as parent.
                if (xmlSubResponses != null && question != null)
                {
                    Responses.LoadFromQuestion(question, true);
                    Responses.LoadFromXml(xmlSubResponses, string.Empty, true, this, definitionContext);
                }

                // Settings, properties and formatting are replaced only when their child elements
                // exist.
                if (settings != null)
                {
                    Settings = new ResponseSettings(settings);
                }
                if (properties != null)
                {
                    Properties = ItemPropertiesFactory.FromXml(_context, properties, definitionContext);
                }
                if (xmlFormatting != null)
                {
                    Formatting = ItemFormattingFactory.FromXml(xmlFormatting);
                }
            }

            /// <summary>
            /// Fill the instance of Response using an XML Node, this method must used with the xml using the structure of the 'Column Options' order by 'Structure' and 'Code sequence'
            /// of Export in Survey Unit Administration
            /// </summary>
            /// <param name="myNode">XML Node of the response</param>
            /// <param name="definitionContext"></param>
            /// <param name="report">Report of import</param>
            public void LoadFromAnalyseXml(XmlNode myNode, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                // Reads the child-element format: type, visibility, value and sort flags are
                // attributes, while caption and script are child elements.
                if (myNode.Name != XmlNameResponse)
                {
                    LastException = new Exception("Incorrect name of node");
                    report.Append("Incorrect tag name. 'Item' is expected");
                    return;
                }

                // The caller must set EntryCode before this call; without one the node is reported
                // and skipped.
                if (EntryCode == string.Empty)
                {
                    report.Append("The entry code of response is not defined");
                    return;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null)
                {
                    // Unknown attributes are ignored; Sort and Ranking go into the response
                    // settings.
                    foreach (XmlAttribute reader in atts)
                    {
                        switch (reader.Name)
                        {
                            case XmlAttType:
                                Type = (eResponseType)Converter.ToInt(reader.Value);
                                break;
                            case XmlAttVisible:
                                IsSelected = Converter.ToBoolean(reader.Value);
                                break;
                            case XmlAttValue:
                                Value = reader.Value;
                                break;
                            case "Sort":
                                Settings.AllowSort = Converter.ToBoolean(reader.Value);
                                break;
                            case "Ranking":
                                Settings.AllowRanking = Converter.ToBoolean(reader.Value);
                                break;
                        }
                    }
                }

                // Caption, Script and LSWU are the only child elements read here; formatting is
                // not read in this format.
                foreach (XmlNode reader in myNode.ChildNodes)
                {
                    switch (reader.Name)
                    {
                        case XmlAttCaption:
                            Caption = reader.InnerText;
                            break;
                        case XmlAttScript:
                            Script = reader.InnerText;
                            break;
                        case "LSWU":
                            Properties = ItemPropertiesFactory.FromXml(_context, reader, ref definitionContext, ref report);
                            break;
                    }
                }
            }

            /// <summary>
            /// Return the value of the unique identifier use by the response collection
            /// </summary>
            public string UniqueIdentifier
            {
                get
                {
                    // The entry code is the identity used by collection lookups, Update, exclusion
                    // lists and cross-tab caption matching.
                    return EntryCode;
                }
            }

            /// <summary>
            /// Clone the instance
            /// </summary>
            /// <returns>Instance cloned</returns>
            public IResponse Clone()
            {
                return Clone(null);
            }

            /// <summary>
            /// Clone the instance
            /// </summary>
            /// <returns>Instance cloned</returns>
            public IResponse Clone(IResponse parentResponse)
            {
                var r = new Response(_context);
                // Sub-responses are cloned with the new response as their parent, so
                // ParentResponse links point into the copy.
                if (Responses != null)
                {
                    r.Responses = Responses.Clone(r);
                }

                r.ParentResponse = parentResponse;
                r.IsSelected = IsSelected;
                // The response context is shared with the source, not cloned, so both copies refer
                // to the same question.
                r._responseContext = _responseContext;
                if (Settings != null)
                {
                    r.Settings = Settings.Clone();
                }
                r.Id = Id;
                r.Index = Index;
                r.BaseType = BaseType;
                r.Count = Count;
                r.LastException = LastException;
                r.Type = Type;
                r.IsGroupAndLeave = IsGroupAndLeave;
                r.Caption = Caption;
                r.EntryCode = EntryCode;
                r.OriginalValue = OriginalValue;
                r.Value = Value;
                r.Script = Script;
                r.IsGroupAllResponses = IsGroupAllResponses;
                // Properties and formatting are cloned so edits on the copy do not reach the
                // source.
                r.Properties = Properties.Clone();
                r.Formatting = Formatting.Clone();

                return r;
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            public string ToJSON(bool verbose)
            {
                return ToJSON(new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(_context), verbose, false, false));
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                var builder = GetJSONBuilder(jsonSettings);
                // Visibility is written only when false, so selected responses omit the field.
                if (!IsSelected) // Excluded from SCUAD
                {
                    builder.Append("visible", IsSelected);
                }
                // Counts are written only when requested by the settings, for example after
                // InitResponsesDistribution has filled them.
                if (jsonSettings.ShowResponseCount)
                {
                    builder.Append("count", Count);
                }

                // Normal groups include their members; group-all items only carry the groupAll
                // flag because their members come from the question.
                if (Type == eResponseType.Group && !IsGroupAllResponses)
                {
                    builder.Append("responses", Responses.ToJSON(jsonSettings), false);
                }
                builder.CloseObject();
                return builder.ToString();
            }

            public JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings)
            {
                var builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Caption);
                builder.Append("type", (int)Type);
                builder.Append("index", Index);
                builder.Append("entryCode", EntryCode);
                // The factor is the control's original value; a user-changed value appears in
                // properties instead, so OriginalValue "3" and Value "5" give factor 3 and a
                // properties factor 5.
                if (MathUsefull.IsNumber(OriginalValue))
                {
                    builder.Append("factor", Converter.ToDouble(OriginalValue));
                }
                // DK and NA are flagged from BaseType, independent of the entry code.
                if (BaseType == eResponseBaseType.DontKnow)
                {
                    builder.Append("isDK", true);
                }
                if (BaseType == eResponseBaseType.NotAsked)
                {
                    builder.Append("isNA", true);
                }
                // Groups carry either the leave flag or the group-all flag, never both.
                if (Type == eResponseType.Group)
                {
                    if (!IsGroupAllResponses)
                    {
                        builder.Append("isLeave", IsGroupAndLeave);
                    }
                    else
                    {
                        builder.Append("groupAll", true);
                    }
                }

                if (Type == eResponseType.Calculated)
                {
                    builder.Append("script", Script);
                }


                if (jsonSettings.ShowProperties)
                {
                    var json = new JSONBuilder();
                    json.OpenObject();

                    json.Append(Properties, jsonSettings.XTabDefinitionContext, eJSONItemPropertyCompare.DefaultValue);

                    /* Formatting (Bold,Italic...) */
                    IFont defaultFont = new CSSFont();
                    if (Formatting.IsBold != defaultFont.IsBold)
                    {
                        json.Append("bold", Formatting.IsBold);
                    }
                    if (Formatting.IsItalic != defaultFont.IsItalic)
                    {
                        json.Append("italic", Formatting.IsItalic);
                    }
                    if (Formatting.IsUnderline != defaultFont.IsUnderline)
                    {
                        json.Append("underline", Formatting.IsUnderline);
                    }
                    if (Formatting.HexaForeColor != defaultFont.HexaForeColor)
                    {
                        json.Append("foreColor", Formatting.HexaForeColor);
                    }
                    if (Formatting.HexaBackColor != defaultFont.HexaBackColor)
                    {
                        json.Append("backColor", Formatting.HexaBackColor);
                    }

                    /* Response Settings */
                    IResponseSettings defaultResponseSettings = new ResponseSettings();
                    // Only the sort flag of the response settings is compared with the defaults
                    // here.
                    if (Settings.AllowSort != defaultResponseSettings.AllowSort)
                    {
                        json.Append("sort", Settings.AllowSort);
                    }
                    if (MathUsefull.IsNumber(Value) && Value != OriginalValue)
                    {
                        json.Append("factor", Converter.ToDouble(Value));
                    }


                    json.CloseObject();

                    if (!json.IsEmpty)
                    {
                        builder.Append("properties", json.ToString(), false);
                    }
                }
                return builder;
            }
        }

        /// <summary>
        /// Ordered list of responses, possibly nested through groups; every item added or inserted
        /// is stamped with the collection's response context and parent response, and lookups and
        /// updates descend into groups.
        /// </summary>
        [Serializable]
        class ResponseCollection : ExtendedListBase<IResponse, IResponseCollection>, IResponseCollection
        {
            /// <summary>
            /// Written in ExcludedItems when every response is hidden; both loaders then deselect
            /// all responses, including ones added from XML.
            /// </summary>
            public const string XmlExcludeAll = "ALL";

            /// <summary>
            /// Points to the owning question; LoadFromQuestion uses its Question for the control
            /// and package calls, so it must be set before loading.
            /// </summary>
            private IResponseContext _responseContext;
            /// <summary>
            /// Parent response for sub-collections, null at top level; Add and Insert copy it into
            /// each item.
            /// </summary>
            private IResponse _parentResponse;

            private readonly IContext _context;
            public ResponseCollection(IContext context)
            {
                _context = context;
            }

            /// <summary>
            /// Used by ResponseContext so its cache collection refers to that same context.
            /// </summary>
            public ResponseCollection(IContext context, IResponseContext responseContext)
            {
                _context = context;
                _responseContext = responseContext;
            }
            /// <summary>
            /// Creates a new context for the question, separate from any other collection's.
            /// </summary>
            public ResponseCollection(IContext context, IQuestion question)
            {
                _context = context;
                _responseContext = new ResponseContext(_context, question);
            }
            public ResponseCollection(IContext context, IResponse parentResponse)
            {
                _context = context;
                _parentResponse = parentResponse;
                // A sub-collection takes its context from the parent response, which is still null
                // while that response is being constructed and is set later through the
                // ResponseContext setter.
                _responseContext = _parentResponse.ResponseContext;
            }

            private bool LoadFromQuestion(bool entireList)
            {
                // The list is cleared first, so any failure below leaves it empty.
                Clear();
                if (_context?.SyvonixVistaCtrl == null || _context.Survey == null)
                {
                    LastException = new Exception("One of the context, survey or askiavistactrl is null");
                    return false;
                }

                object respObjs;

                // The modalities are requested with the id of the context's question, so the
                // question must have been refreshed.
                short hr = _context.SyvonixVistaCtrl.GetQuestionModalities(_responseContext.Question.Id, out respObjs);
                if (hr != 0 || respObjs == null)
                {
                    LastException = new Exception("Cannot obtain the list of responses, the code error is " + hr);
                    return false;
                }

                var objs = (object[])respObjs;

                var package = _context.Package;

                for (var j = 0; j < objs.Length; j++)
                {
                    var obj = (IModality)objs[j];
                    IResponse r = new Response(_context);
                    r.Id = obj.lId;
                    r.BaseType = (eResponseBaseType)obj.nBaseType;

                    r.Index = obj.lIndex;
                    // The entry code defaults to the modality index, becomes "-2" or "-1" for the
                    // NA or DK ids, and is replaced by the control's own entry code when one
                    // exists. Index 4 with no entry code gives "4"; Id -1 with no entry code gives
                    // "-1".
                    string entryCode = r.Index.ToString(CultureInfo.InvariantCulture);
                    if (r.Id == Response.NA)
                        entryCode = Response.NA.ToString(CultureInfo.InvariantCulture);
                    if (r.Id == Response.DK)
                        entryCode = Response.DK.ToString(CultureInfo.InvariantCulture);
                    if (obj.strEntryCode != string.Empty)
                        entryCode = obj.strEntryCode;
                    r.EntryCode = entryCode;

                    bool hide = false;

                    // Package visibility is decided by question key and entry code, before the
                    // rest of the response is filled.
                    if (package != null)
                    {
                        hide = package.IsResponseHidden(_responseContext.Question.Key, r.EntryCode);
                    }

                    if (hide) continue;

                    // Sentinel factors become the "NR" marker; any other factor is stored as an
                    // invariant-culture string, for example 2.5 becomes "2.5".
                    if (obj.dFactor == DKValue || obj.dFactor == NAValue)
                    {
                        r.OriginalValue = "NR";
                        r.Value = r.OriginalValue;
                    }
                    else
                    {
                        r.OriginalValue = obj.dFactor.ToString(CultureInfo.InvariantCulture);
                        r.Value = r.OriginalValue;
                    }

                    // A positive language id selects the caption in that language, otherwise the
                    // default caption is used.
                    r.Caption = _context.CleanCaption(_context.SyvonixVistaCtrl.LanguageId > 0 ? obj.GetCaption(_context.SyvonixVistaCtrl.LanguageId) : obj.strDefaultCaption);


                    // Only the partial list applies the survey's DK and NA options; the entire
                    // list, used when rebuilding groups, keeps every response and its selection.
                    if (!entireList)
                    {
                        #region Manage exclude Dk / NA in excel only
                        // Don't include the Dk and Na if the user has asked to not include them
                        if (!_context.Survey.IsShowDK && r.BaseType == eResponseBaseType.DontKnow) continue;
                        if (!_context.Survey.IsShowNA && r.BaseType == eResponseBaseType.NotAsked) continue;
                        // Adds an option to select DK / NA by default
                        if (r.BaseType == eResponseBaseType.DontKnow)
                            r.IsSelected = _context.Survey.SelectDKByDefault;
                        if (r.BaseType == eResponseBaseType.NotAsked)
                            r.IsSelected = _context.Survey.SelectNAByDefault;
                        #endregion
                    }

                    // Add stamps this collection's context and parent onto the new response.
                    Add(r);
                }

                return true;
            }

            /// <summary>
            /// Initialize a response collection based on a question
            /// </summary>
            /// <param name="question">Instance of question</param>
            /// <param name="entireList">If false, DK and NA are not loaded</param>
            /// <returns>True if ok, false otherwise</returns>
            public bool LoadFromQuestion(IQuestion question, bool entireList)
            {
                Clear();
                if (question == null)
                {
                    LastException = new Exception("Cannot initialize the collection of response, because the Question is null");
                    return false;
                }
                // A new context replaces any existing one, so responses loaded here refer to the
                // given question.
                _responseContext = new ResponseContext(_context, question);
                return LoadFromQuestion(entireList);
            }

            /// <summary>
            /// Initialize the collection of responses of a question
            /// </summary>
            /// <param name="responseContext">Context of the responses</param>
            /// <returns>True if ok, false otherwise</returns>
            public bool LoadFromResponseContext(IResponseContext responseContext)
            {
                _responseContext = responseContext;
                // The context's own Responses act as a shared cache: when it is empty the list is
                // loaded from the control and a clone is stored in the cache, so later calls copy
                // from the cache instead of asking the control again.
                if (responseContext.Responses.Count == 0)
                {
                    bool result = LoadFromQuestion(false);
                    // The cache is filled only when it is a different collection from this one and
                    // is still empty after loading.
                    if (_responseContext.Responses != this && _responseContext.Responses.Count == 0)
                    {
                        ((IExtendedList<IResponse, IResponseCollection>)_responseContext.Responses).Add(Clone());
                    }

                    return result;
                }

                // When the cache has data, this collection is replaced by clones of the cached
                // responses; when this collection is the cache itself, it is left as is.
                if (_responseContext.Responses != this)
                {
                    Clear();
                    Add(((ICloneable<IResponseCollection>)_responseContext.Responses).Clone());
                }
                return true;
            }

            /// <summary>
            /// Load the collection of response using an XML Document
            /// </summary>
            /// <param name="xmlResponses">XML Node of response list</param>
            /// <param name="excludedItems">Response to exclude</param>
            /// <param name="isDifferentStructure">Indicates if the structure of the question is different from the production</param>
            /// <param name="definitionContext"></param>
            public void LoadFromXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, IXTabDefinitionContext definitionContext)
            {
                LoadFromXml(xmlResponses, excludedItems, isDifferentStructure, null, definitionContext);
            }

            /// <summary>
            /// Load the collection of response using an XML Document
            /// </summary>
            /// <param name="xmlResponses">XML Node of response list</param>
            /// <param name="excludedItems">Response to exclude</param>
            /// <param name="isDifferentStructure">Indicates if the structure of the question is different from the production</param>
            /// <param name="definitionContext"></param>
            public void LoadFromXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, IResponse parentResponse, IXTabDefinitionContext definitionContext)
            {
                // Unchanged structure, or "ALL", overlays the XML on the current list; a changed
                // structure rebuilds the list from the XML items.
                if (!isDifferentStructure || excludedItems == XmlExcludeAll)
                {
                    LoadImplicitly(xmlResponses, excludedItems, definitionContext);
                }
                else
                {
                    LoadExplicitly(xmlResponses, excludedItems, parentResponse, definitionContext);
                }
            }

            /// <summary>
            /// Load the collection of response using an XML Document
            /// </summary>
            /// <param name="xmlResponses">XML Node of response list</param>
            /// <param name="excludedItems">Response to exclude</param>
            /// <param name="context"></param>
            private void LoadImplicitly(XmlNode xmlResponses, string excludedItems, IXTabDefinitionContext context)
            {
                if (excludedItems != string.Empty && excludedItems != XmlExcludeAll)
                {
                    // Entries are entry codes; empty entries and codes not in the list, including
                    // nested groups, are skipped.
                    string[] indexReject = excludedItems.Split(new[] { ';' });

                    foreach (string reader in indexReject)
                    {
                        if (reader == string.Empty)
                        {
                            continue;
                        }
                        IResponse resp = GetFromUniqueIdentifier(reader);
                        if (resp == null)
                        {
                            continue;
                        }
                        resp.IsSelected = false;
                    }
                }
                else if (excludedItems == XmlExcludeAll)
                {
                    // "ALL" deselects every top-level response already in the list.
                    for (int i = 0; i < Count; i++)
                    {
                        this[i].IsSelected = false;
                    }
                }

                if (xmlResponses != null)
                {

                    /** Responses **/
                    TalraRelPackage package = _context.Package;
                    for (var i = 0; i < xmlResponses.ChildNodes.Count; i++)
                    {
                        XmlNode current = xmlResponses.ChildNodes[i];

                        // Only Item elements with an EntryCode attribute are used.
                        if (current.Name != Response.XmlNameResponse) continue;
                        if (current.Attributes["EntryCode"] == null) continue;

                        var entryCode = current.Attributes["EntryCode"].Value;
                        bool toAdd = false;

                        // Existing responses, including ones inside groups, are updated in place;
                        // only unknown entry codes create new responses, which are appended at the
                        // end.
                        IResponse resp = GetFromUniqueIdentifier(entryCode);
                        if (resp == null)
                        {
                            toAdd = true;
                            // Unknown responses hidden by the package are never created.
                            if (package != null)
                            {
                                bool isHidden = package.IsResponseHidden(_responseContext.Question.Key, entryCode);
                                if (isHidden)
                                {
                                    continue;
                                }
                            }

                            resp = new Response(_context);
                            resp.EntryCode = entryCode;
                        }
                        resp.LoadFromXml(_responseContext.Question, current, context);

                        // "ALL" also hides responses created or updated from the XML after the
                        // exclusion pass.
                        if (excludedItems == XmlExcludeAll)
                        {
                            resp.IsSelected = false;
                        }

                        if (toAdd)
                        {
                            Add(resp);
                        }
                    }
                }
            }

            /// <summary>
            /// Load the collection of response using an XML Document
            /// </summary>
            /// <param name="xmlResponses">XML Node of response list</param>
            /// <param name="excludedItems">Response to exclude</param>
            /// <param name="definitionContext"></param>
            private void LoadExplicitly(XmlNode xmlResponses, string excludedItems, IResponse parentResponse, IXTabDefinitionContext definitionContext)
            {
                if (xmlResponses == null) return;
                // The current responses are kept aside so XML items can reuse the same instances
                // by entry code; responses not named in the XML are dropped.
                IResponseCollection saved = new ResponseCollection(_context);
                for (var i = 0; i < Count; i++)
                {
                    saved.Add(this[i]);
                }

                Clear();

                TalraRelPackage package = _context.Package;
                for (var i = 0; i < xmlResponses.ChildNodes.Count; i++)
                {
                    XmlNode current = xmlResponses.ChildNodes[i];

                    if (current.Name != Response.XmlNameResponse) continue;
                    if (current.Attributes["EntryCode"] == null) continue;

                    var entryCode = current.Attributes["EntryCode"].Value;

                    // Reused or new, each response is loaded from its node before the package
                    // check, and its saved Visible attribute sets its selection.
                    IResponse resp = saved.GetFromUniqueIdentifier(entryCode) ?? new Response(_context);
                    resp.LoadFromXml(_responseContext.Question, current, definitionContext);
                    if (package != null)
                    {
                        bool isHidden = package.IsResponseHidden(_responseContext.Question.Key, entryCode);
                        if (isHidden)
                        {
                            continue;
                        }
                    }

                    if (excludedItems == XmlExcludeAll)
                        resp.IsSelected = false;

                    // Add then assigns the collection's own parent, which for the group case is
                    // the same response passed here.
                    resp.ParentResponse = parentResponse;
                    Add(resp);
                }
            }

            /// <summary>
            /// Load the collection of response using an XML Document
            /// </summary>
            /// <param name="xmlResponses">XML Node of response list</param>
            /// <param name="excludedItems">Response to exclude</param>
            /// <param name="isDifferentStructure">Indicates if the structure of the question is different from the production</param>
            /// <param name="definitionContext">Definition context</param>
            /// <param name="report">Import report</param>
            public void LoadFromAnalyseXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                // Same choice as LoadFromXml, but for the child-element format used by imports.
                if (!isDifferentStructure || excludedItems == XmlExcludeAll)
                {
                    LoadImplicitlyFromAnalyse(xmlResponses, excludedItems, ref definitionContext, ref report);
                }
                else
                {
                    LoadExplicitlyFromAnalyse(xmlResponses, excludedItems, ref definitionContext, ref report);
                }
            }


            /// <summary>
            /// Load the collection of response using an XML Document, this method must used with the xml using the structure of the 'Select Columns and Rows' tab of Export in Survey Unit Administration
            /// </summary>
            /// <param name="xmlResponses">XML Node of response list</param>
            /// <param name="excludedItems">Response to exclude</param>
            /// <param name="definitionContext">Definition context</param>
            /// <param name="report">Import report</param>
            private void LoadImplicitlyFromAnalyse(XmlNode xmlResponses, string excludedItems, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                if (excludedItems != string.Empty && excludedItems != XmlExcludeAll)
                {
                    string[] tmpTab = excludedItems.Split(new[] { ';' });
                    foreach (string t in tmpTab)
                    {
                        if (t == string.Empty)
                        {
                            continue;
                        }

                        // In this format "-1" and "-2" are looked up by entry code, while any
                        // other number is a position in the list; "-1;3" hides the DK response and
                        // the fourth response.
                        int excludedIdx = Converter.ToInt(t);
                        IResponse resp;
                        if (excludedIdx == Response.DK || excludedIdx == Response.NA)
                        {
                            resp = GetFromUniqueIdentifier(t);
                        }
                        else
                        {
                            resp = this[excludedIdx];
                        }
                        if (resp == null)
                        {
                            continue;
                        }
                        resp.IsSelected = false;
                    }
                }
                else if (excludedItems == XmlExcludeAll)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        this[i].IsSelected = false;
                    }
                }

                if (xmlResponses == null) return;

                // Source of synthetic entry codes for new responses: the first item without a
                // Responses attribute gets "-1001", the next "-1002", and so on.
                int resultIdx = -1000;
                for (var i = 0; i < xmlResponses.ChildNodes.Count; i++)
                {
                    XmlNode current = xmlResponses.ChildNodes[i];

                    if (current.Name != Response.XmlNameResponse) continue;

                    // Captured before the decrement, so an item without Responses or Special looks
                    // up a negative index and always creates a new response.
                    int specialIdx = resultIdx;
                    if (current.Attributes != null && current.Attributes["Responses"] != null)
                    {
                        specialIdx = Converter.ToInt(current.Attributes["Responses"].Value);
                    }
                    else
                    {
                        resultIdx--;
                    }

                    // Special overrides Responses and marks DK or NA when it is -1 or -2.
                    if (current.Attributes != null && current.Attributes["Special"] != null)
                    {
                        specialIdx = Converter.ToInt(current.Attributes["Special"].Value);
                    }

                    IResponse rp = null;
                    // DK and NA are looked up by entry code, non-negative numbers by position, and
                    // any other negative value finds nothing.
                    if (specialIdx == Response.DK || specialIdx == Response.NA)
                    {
                        rp = GetFromUniqueIdentifier(specialIdx.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (specialIdx >= 0)
                    {
                        rp = this[specialIdx];
                    }

                    // A response is added only when it was newly created; found responses are
                    // already in the list and are updated in place.
                    bool toAdd = rp == null;
                    if (toAdd)
                    {
                        rp = new Response(_context);
                        rp.EntryCode = resultIdx.ToString(CultureInfo.InvariantCulture);
                    }
                    rp.LoadFromAnalyseXml(current, ref definitionContext, ref report);

                    if (excludedItems == XmlExcludeAll)
                    {
                        rp.IsSelected = false;
                    }

                    if (toAdd)
                    {
                        Add(rp);
                    }
                }
            }

            /// <summary>
            /// Load the collection of response using an XML Document
            /// </summary>
            /// <param name="xmlResponses">XML Node of response list</param>
            /// <param name="excludedItems">Response to exclude</param>
            /// <param name="definitionContext">Definition context</param>
            /// <param name="report">Import report</param>
            private void LoadExplicitlyFromAnalyse(XmlNode xmlResponses, string excludedItems, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
            {
                if (xmlResponses == null) return;
                // The current responses are saved and the list is cleared; items then reuse saved
                // responses by entry code or position, or create new ones.
                IResponseCollection saved = new ResponseCollection(_context);
                for (var idx = 0; idx < Count; idx++)
                {
                    saved.Add(this[idx]);
                }

                Clear();
                // Synthetic entry codes for new groups count down from -1000 and for new
                // calculated items from -9999, decremented before use, so the first group is
                // "-1001" and the first calculated item "-10000".
                int responsesIdx = -1000;
                int calculatedIdx = -9999;
                int currentDepth = 0;
                var parents = new Stack<string>();
                for (var i = 0; i < xmlResponses.ChildNodes.Count; i++)
                {
                    XmlNode current = xmlResponses.ChildNodes[i];

                    if (current.Name != Response.XmlNameResponse) continue;
                    // No Responses or Special attribute leaves this value, which finds no saved
                    // response.
                    int specialIdx = -999999;
                    eResponseType type = eResponseType.Default;
                    if (current.Attributes?["Responses"] != null)
                    {
                        specialIdx = Converter.ToInt(current.Attributes["Responses"].Value);
                    }
                    else
                    {
                        // The Type attribute is read only when no Responses attribute is present.
                        if (current.Attributes?["Type"] != null)
                        {
                            type = (eResponseType)Converter.ToInt(current.Attributes["Type"].Value);
                            if (type == eResponseType.Group)
                                responsesIdx--;
                            else if (type == eResponseType.Calculated)
                                calculatedIdx--;
                        }
                    }
                    if (current.Attributes?["Special"] != null)
                    {
                        specialIdx = Converter.ToInt(current.Attributes["Special"].Value);
                    }

                    IResponse resp = null;
                    if (specialIdx == Response.DK || specialIdx == Response.NA)
                    {
                        resp = saved.GetFromUniqueIdentifier(specialIdx.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (specialIdx >= 0)
                    {
                        // Positions refer to the saved list as it was before it was cleared.
                        resp = saved[specialIdx];
                    }

                    if (resp == null)
                    {
                        resp = new Response(_context);
                        // Only new groups and calculated items get a synthetic entry code here.
                        if (type == eResponseType.Group)
                            resp.EntryCode = responsesIdx.ToString(CultureInfo.InvariantCulture);
                        else if (type == eResponseType.Calculated)
                            resp.EntryCode = calculatedIdx.ToString(CultureInfo.InvariantCulture);
                    }
                    resp.LoadFromAnalyseXml(current, ref definitionContext, ref report);

                    if (excludedItems == XmlExcludeAll)
                    {
                        resp.IsSelected = false;
                    }

                    int tmpIndent = 0;
                    if (current.Attributes != null && current.Attributes["Indent"] != null)
                    {
                        tmpIndent = Converter.ToInt(current.Attributes["Indent"].Value);
                    }

                    // The tree is rebuilt from the flat "Indent" values. A positive indent
                    // attaches the response under the group on top of the stack, which is looked
                    // up among top-level items. A drop in indent pops one parent for each level.
                    for (int d = tmpIndent; d < currentDepth && parents.Count > 0; d++)
                    {
                        parents.Pop();
                    }
                    // Tracing indents 0, 1, 1, 0 with a group G first: G is added and pushed, the
                    // two indent-1 items go into G's responses, and the last item pops G and is
                    // added at top level. A positive indent with no open group leaves the response
                    // out of both the top level and any group.
                    if (tmpIndent > 0 && parents.Count > 0)
                    {
                        string parentUid = parents.Peek();
                        // The lookup searches the top level and then inside groups through the
                        // overridden GetFromUniqueIdentifier.
                        IResponse parentResp = GetFromUniqueIdentifier(parentUid);

                        resp.ParentResponse = parentResp;
                        parentResp.Responses.Add(resp);
                    }

                    if (tmpIndent == 0)
                    {
                        Add(resp);
                    }
                    currentDepth = tmpIndent;
                    // Only groups become parents, and they are found again by entry code, so group
                    // entry codes must be unique.
                    if (resp.Type == eResponseType.Group)
                    {
                        parents.Push(resp.EntryCode);
                    }
                }
            }

            IResponseContext IResponseCollection.ResponseContext
            {
                get
                {
                    return _responseContext;
                }

                set
                {
                    // Setting the context pushes it into every item, and each item passes it to
                    // its own sub-responses.
                    _responseContext = value;
                    foreach (IResponse item in this)
                    {
                        item.ResponseContext = _responseContext;
                    }
                }
            }

            /// <summary>
            /// Transform the contain of the instance to a collection of property response using the CoreAPI
            /// </summary>
            /// <param name="location">Indicate the location of the response</param>
            /// <returns>ProfileItems if ok, null otherwise</returns>
            public ProfileItems ToAVSProfileItems(eXTabProfileLocation location)
            {
                return ToAVSProfileItems(location, eAVSProfileResponseCaptionType.Default);
            }

            /// <summary>
            /// Transform the contain of the instance to a collection of property response using the CoreAPI
            /// </summary>
            /// <param name="location">Indicate the location of the response</param>
            /// <param name="captionType">Type of caption to use</param>
            /// <returns>ProfileItems if ok, null otherwise</returns>
            public ProfileItems ToAVSProfileItems(eXTabProfileLocation location, eAVSProfileResponseCaptionType captionType)
            {
                var prfIs = new ProfileItems();

                for (var i = 0; i < Count; i++)
                {

                    // The context is reassigned before each conversion so group-all items load
                    // members from the right question.
                    this[i].ResponseContext = _responseContext;
                    prfIs.Add(this[i].ToAVSProfileItem(location, captionType));
                }

                return prfIs;
            }

            public override void Add(IResponse item)
            {
                IResponse tItem = item;
                // Items moved from another collection are re-stamped with this collection's
                // context and parent.
                tItem.ResponseContext = _responseContext;
                tItem.ParentResponse = _parentResponse;
                base.Add(tItem);
            }

            public override void Insert(int index, IResponse item)
            {
                IResponse tItem = item;
                tItem.ResponseContext = _responseContext;
                tItem.ParentResponse = _parentResponse;
                base.Insert(index, tItem);
            }

            public override bool Update(IResponse item)
            {
                // A top-level match is replaced after stamping context and parent; otherwise each
                // group is searched recursively, and false means no match anywhere.
                int index = GetIndex(item);
                if (index != -1)
                {
                    var sr = item;
                    sr.ParentResponse = _parentResponse;
                    sr.ResponseContext = _responseContext;

                    this[index] = sr;
                    return true;
                }

                foreach (IResponse resp in this)
                {

                    if (resp.Type != eResponseType.Group)
                    {
                        continue;
                    }

                    bool re = resp.Responses.Update(item);
                    if (re)
                    {
                        return true;
                    }
                }

                return false;
            }

            public override IResponse GetFromUniqueIdentifier(string uniqueIdentifier)
            {
                // Top-level items are searched first, then each group depth-first, and the first
                // match is returned.
                IResponse res = base.GetFromUniqueIdentifier(uniqueIdentifier);
                if (res == null)
                {
                    foreach (var item in this)
                    {
                        if (item.Type != eResponseType.Group)
                        {
                            continue;
                        }

                        res = item.Responses.GetFromUniqueIdentifier(uniqueIdentifier);
                        if (res != null)
                        {
                            return res;
                        }
                    }
                }

                return res;
            }

            /// <summary>
            /// Exception, Error...
            /// </summary>
            public Exception LastException { get; private set; }

            /// <summary>
            /// Clone the instance
            /// </summary>
            /// <returns>Instance cloned</returns>
            public IResponseCollection Clone()
            {
                return Clone(null);
            }

            public IResponseCollection Clone(IResponse parentResponse)
            {
                // Each item is cloned with the given parent, and the context is shared rather than
                // copied.
                var newInstance = new ResponseCollection(_context);
                foreach (IResponse item in this)
                {
                    newInstance.Add(item.Clone(parentResponse));
                }
                newInstance.LastException = LastException;
                newInstance._parentResponse = parentResponse;
                newInstance._responseContext = _responseContext;

                return newInstance;
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                var builder = new JSONBuilder();
                // Each response's closed JSON object is appended in list order.
                foreach (IResponse item in this)
                {
                    builder.Append(item.ToJSON(jsonSettings));
                }

                return builder.ToString();
            }

            public string ToJSON(bool verbose)
            {
                return ToJSON(new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(_context), verbose, false, false));
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }
        }

        /// <summary>
        /// Links a question with a shared response cache; LoadFromResponseContext fills that cache
        /// once and copies from it afterwards.
        /// </summary>
        [Serializable]
        class ResponseContext : IResponseContext
        {
            public ResponseContext(IContext context, IQuestion question)
            {
                Question = question;
                // The cache is built with this context so its items point back to the same
                // question.
                Responses = new ResponseCollection(context, this);
            }

            public IQuestion Question { get; }

            public IResponseCollection Responses { get;}
        }

        /// <summary>
        /// Per-response display settings whose constructor values count as defaults; ToXml writes
        /// and IsDefault checks every departure from them.
        /// </summary>
        [Serializable]
        class ResponseSettings : IResponseSettings
        {
            public const string XmlNameResponseSettings = "ItemSettings";
            private const string XmlAttValue = "Value";
            private const string XmlAttSort = "Sort";
            private const string XmlAttMovetoend = "MoveToEnd";
            private const string XmlAttShowCount = "ShowCount";
            private const string XmlAttShowPercentage = "ShowPerc";
            private const string XmlAttShowOther = "ShowOther";
            private const string XmlAttBreakAfter = "BreakAfter";
            private const string XmlAttEmptyRowAfter = "EmptyRowAfter";
            private const string XmlAttTotalInColsig = "TotalInColSig";
            private const string XmlAttRanking = "Ranking";
            private const string XmlAttWidth = "Width";
            private const string XmlAttHeight = "Height";
            private const string XmlAttSpecialValue = "SpecialValue";
            private const string XmlAttMin = "Min";
            private const string XmlAttMax = "Max";
            private const string XmlAttIncludeMin = "InclMin";
            private const string XmlAttIncludeMax = "InclMax";
            private const string XmlAttPercentageOnBase = "PercOnBase";
            private const string XmlAttAppearAsCalculation = "AppearAsCalc";

            public ResponseSettings()
            {
                IsAppearLikeStatCalc = false;
                IsPercentageOnBase = true;
                IsIncludeMax = true;
                Max = 0;
                IsIncludeMin = true;
                Min = 0;
                SpecialValue = 0;
                Height = 0;
                Width = 0;
                AllowRanking = true;
                IsTotalInColSig = false;
                IsEmptyRowAfter = false;
                IsBreakAfter = false;
                ShowOther = true;
                ShowPercentage = true;
                ShowCount = true;
                MoveToEnd = false;
                AllowSort = true;
                Value = string.Empty;
            }

            /// <summary>
            /// Defaults are set first so missing attributes keep their default values.
            /// </summary>
            public ResponseSettings(XmlNode myNode)
            {
                IsAppearLikeStatCalc = false;
                IsPercentageOnBase = true;
                IsIncludeMax = true;
                Max = 0;
                IsIncludeMin = true;
                Min = 0;
                SpecialValue = 0;
                Height = 0;
                Width = 0;
                AllowRanking = true;
                IsTotalInColSig = false;
                IsEmptyRowAfter = false;
                IsBreakAfter = false;
                ShowOther = true;
                ShowPercentage = true;
                ShowCount = true;
                MoveToEnd = false;
                AllowSort = true;
                Value = string.Empty;
                LoadXml(myNode);
            }
            private void LoadXml(XmlNode myNode)
            {
                // Nodes not named ItemSettings are ignored and the defaults stay.
                if (myNode.Name != XmlNameResponseSettings) return;

                XmlAttributeCollection atts = myNode.Attributes;

                if (atts != null && atts[XmlAttValue] != null)
                {
                    Value = atts[XmlAttValue].Value;
                }
                if (atts != null && atts[XmlAttSort] != null)
                {
                    AllowSort = Converter.ToBoolean(atts[XmlAttSort].Value);
                }
                if (atts != null && atts[XmlAttMovetoend] != null)
                {
                    MoveToEnd = Converter.ToBoolean(atts[XmlAttMovetoend].Value);
                }
                if (atts != null && atts[XmlAttShowCount] != null)
                {
                    ShowCount = Converter.ToBoolean(atts[XmlAttShowCount].Value);
                }
                if (atts != null && atts[XmlAttShowPercentage] != null)
                {
                    ShowPercentage = Converter.ToBoolean(atts[XmlAttShowPercentage].Value);
                }
                if (atts != null && atts[XmlAttShowOther] != null)
                {
                    ShowOther = Converter.ToBoolean(atts[XmlAttShowOther].Value);
                }
                if (atts != null && atts[XmlAttBreakAfter] != null)
                {
                    IsBreakAfter = Converter.ToBoolean(atts[XmlAttBreakAfter].Value);
                }
                if (atts != null && atts[XmlAttEmptyRowAfter] != null)
                {
                    IsEmptyRowAfter = Converter.ToBoolean(atts[XmlAttEmptyRowAfter].Value);
                }
                if (atts != null && atts[XmlAttTotalInColsig] != null)
                {
                    IsTotalInColSig = Converter.ToBoolean(atts[XmlAttTotalInColsig].Value);
                }
                if (atts != null && atts[XmlAttRanking] != null)
                {
                    AllowRanking = Converter.ToBoolean(atts[XmlAttRanking].Value);
                }
                if (atts[XmlAttWidth] != null)
                {
                    Width = Converter.ToDouble(atts[XmlAttWidth].Value);
                }
                if (atts[XmlAttHeight] != null)
                {
                    Height = Converter.ToDouble(atts[XmlAttHeight].Value);
                }
                if (atts[XmlAttSpecialValue] != null)
                {
                    SpecialValue = Converter.ToInt(atts[XmlAttSpecialValue].Value);
                }
                if (atts[XmlAttMin] != null)
                {
                    Min = Converter.ToDouble(atts[XmlAttMin].Value);
                }
                if (atts[XmlAttMax] != null)
                {
                    Max = Converter.ToDouble(atts[XmlAttMax].Value);
                }
                if (atts[XmlAttIncludeMin] != null)
                {
                    IsIncludeMin = Converter.ToBoolean(atts[XmlAttIncludeMin].Value);
                }
                if (atts[XmlAttIncludeMax] != null)
                {
                    IsIncludeMax = Converter.ToBoolean(atts[XmlAttIncludeMax].Value);
                }
                if (atts[XmlAttPercentageOnBase] != null)
                {
                    IsPercentageOnBase = Converter.ToBoolean(atts[XmlAttPercentageOnBase].Value);
                }
                if (atts[XmlAttAppearAsCalculation] != null)
                {
                    IsAppearLikeStatCalc = Converter.ToBoolean(atts[XmlAttAppearAsCalculation].Value);
                }
            }

            /// <summary>
            /// If the response is a special value like DK or NA, the value of response can be changed
            /// </summary>
            public string Value { get; set; }

            /// <summary>
            /// Flag to indicate if the question can be sort
            /// </summary>
            public bool AllowSort { get; set; }

            /// <summary>
            /// Flag to move the response at the end
            /// </summary>
            public bool MoveToEnd { get; set; }

            /// <summary>
            /// Flag to show the count
            /// </summary>
            public bool ShowCount { get; set; }

            /// <summary>
            /// Flag to show the percentage
            /// </summary>
            public bool ShowPercentage { get; set; }

            /// <summary>
            /// Flag to show the other
            /// </summary>
            public bool ShowOther { get; set; }

            /// <summary>
            /// Flag to skip a line after the response
            /// </summary>
            public bool IsBreakAfter { get; set; }

            /// <summary>
            /// Flag to add an empty row after the response
            /// </summary>
            public bool IsEmptyRowAfter { get; set; }

            /// <summary>
            /// If the layout is horizontal, Flag to add the column of number of respondent in column response
            /// </summary>
            public bool IsTotalInColSig { get; set; }

            /// <summary>
            /// Falg to allow the ranking by the interviewee
            /// </summary>
            public bool AllowRanking { get; set; }

            /// <summary>
            /// Width of the response, not used yet
            /// </summary>
            public double Width { get; set; }

            /// <summary>
            /// Heigth of the response, not used yet
            /// </summary>
            public double Height { get; set; }

            /// <summary>
            /// Indicate the value of special response (not stock in the 'Value' attribute), not used yet
            /// </summary>
            public int SpecialValue { get; set; }

            /// <summary>
            /// Minium value
            /// </summary>
            public double Min { get; set; }

            /// <summary>
            /// Flag to indicate if the 'Min' can be include
            /// </summary>
            public bool IsIncludeMin { get; set; }

            /// <summary>
            /// Maximum value
            /// </summary>
            public double Max { get; set; }

            /// <summary>
            /// Flag to indicate if the 'Max' can be include
            /// </summary>
            public bool IsIncludeMax { get; set; }

            /// <summary>
            /// Flag to calculate the percentage based on th unweighted counter
            /// </summary>
            public bool IsPercentageOnBase { get; set; }

            /// <summary>
            /// Flag to indicate that the response will be display likes a statistical response
            /// </summary>
            public bool IsAppearLikeStatCalc { get; set; }

            /// <summary>
            /// Checks the same values that ToXml writes, so IsDefault is true exactly when ToXml
            /// returns an empty string.
            /// </summary>
            public bool IsDefault()
            {

                if (Value != string.Empty) return false;
                if (!AllowSort) return false;
                if (MoveToEnd) return false;
                if (!ShowCount) return false;
                if (!ShowPercentage) return false;
                if (!ShowOther) return false;
                if (IsBreakAfter) return false;
                if (IsEmptyRowAfter) return false;
                if (IsTotalInColSig) return false;
                if (!AllowRanking) return false;
                if (Width != 0) return false;
                if (Height != 0) return false;
                if (SpecialValue != 0) return false;
                if (Min != 0) return false;
                if (Max != 0) return false;
                if (!IsIncludeMin) return false;
                if (!IsIncludeMax) return false;
                if (!IsPercentageOnBase) return false;
                if (IsAppearLikeStatCalc) return false;
                return true;
            }

            public string ToXml()
            {
                var xmlData = new StringBuilder();
                // Stays true until some value differs from its default; flags that default to true
                // are written as "0" and the others as "1".
                bool emptyStringOK = true;

                xmlData.Append("<" + XmlNameResponseSettings);

                if (Value != string.Empty)
                {
                    xmlData.Append(" " + XmlAttValue + "=\"" + Converter.HTMLEncode(Value) + "\"");
                    emptyStringOK = false;
                }

                if (!AllowSort)
                {
                    xmlData.Append(" " + XmlAttSort + "=\"0\"");
                    emptyStringOK = false;
                }

                if (MoveToEnd)
                {
                    xmlData.Append(" " + XmlAttMovetoend + "=\"1\"");
                    emptyStringOK = false;
                }

                if (!ShowCount)
                {
                    xmlData.Append(" " + XmlAttShowCount + "=\"0\"");
                    emptyStringOK = false;
                }

                if (!ShowPercentage)
                {
                    xmlData.Append(" " + XmlAttShowPercentage + "=\"0\"");
                    emptyStringOK = false;
                }

                if (!ShowOther)
                {
                    xmlData.Append(" " + XmlAttShowOther + "=\"0\"");
                    emptyStringOK = false;
                }

                if (IsBreakAfter)
                {
                    xmlData.Append(" " + XmlAttBreakAfter + "=\"1\"");
                    emptyStringOK = false;
                }
                if (IsEmptyRowAfter)
                {
                    xmlData.Append(" " + XmlAttEmptyRowAfter + "=\"1\"");
                    emptyStringOK = false;
                }
                if (IsTotalInColSig)
                {
                    xmlData.Append(" " + XmlAttTotalInColsig + "=\"1\"");
                    emptyStringOK = false;
                }
                if (!AllowRanking)
                {
                    xmlData.Append(" " + XmlAttRanking + "=\"0\"");
                    emptyStringOK = false;
                }
                if (Width != 0)
                {
                    xmlData.Append(" " + XmlAttWidth + "=\"" + Width + "\"");
                    emptyStringOK = false;
                }
                if (Height != 0)
                {
                    xmlData.Append(" " + XmlAttHeight + "=\"" + Height + "\"");
                    emptyStringOK = false;
                }
                if (SpecialValue != 0)
                {
                    xmlData.Append(" " + XmlAttSpecialValue + "=\"" + SpecialValue + "\"");
                    emptyStringOK = false;
                }
                if (Min != 0)
                {
                    xmlData.Append(" " + XmlAttMin + "=\"" + Min + "\"");
                    emptyStringOK = false;
                }
                if (Max != 0)
                {
                    xmlData.Append(" " + XmlAttMax + "=\"" + Max + "\"");
                    emptyStringOK = false;
                }
                if (!IsIncludeMin)
                {
                    xmlData.Append(" " + XmlAttIncludeMin + "=\"0\"");
                    emptyStringOK = false;
                }
                if (!IsIncludeMax)
                {
                    xmlData.Append(" " + XmlAttIncludeMax + "=\"0\"");
                    emptyStringOK = false;
                }
                if (!IsPercentageOnBase)
                {
                    xmlData.Append(" " + XmlAttPercentageOnBase + "=\"0\"");
                    emptyStringOK = false;
                }
                if (IsAppearLikeStatCalc)
                {
                    xmlData.Append(" " + XmlAttAppearAsCalculation + "=\"1\"");
                    emptyStringOK = false;
                }
                // With all defaults no element is written, and Response.ToXml then leaves out the
                // settings.
                if (emptyStringOK)
                    return string.Empty;

                xmlData.Append("/>");
                return xmlData.ToString();
            }

            /// <summary>
            /// Copies every setting into a new instance so edits on the copy do not reach the
            /// source.
            /// </summary>
            public IResponseSettings Clone()
            {
                var rs = new ResponseSettings()
                {
                    AllowRanking = AllowRanking,
                    AllowSort = AllowSort,
                    IsAppearLikeStatCalc = IsAppearLikeStatCalc,
                    IsBreakAfter = IsBreakAfter,
                    IsEmptyRowAfter = IsEmptyRowAfter,
                    IsIncludeMax = IsIncludeMax,
                    IsIncludeMin = IsIncludeMin,
                    MoveToEnd = MoveToEnd,
                    IsPercentageOnBase = IsPercentageOnBase,
                    ShowCount = ShowCount,
                    ShowOther = ShowOther,
                    ShowPercentage = ShowPercentage,
                    IsTotalInColSig = IsTotalInColSig,
                    Height = Height,
                    Max = Max,
                    Min = Min,
                    SpecialValue = SpecialValue,
                    Width = Width,
                    Value = Value,
                };

                return rs;
            }
        }
    }
}
