/*
 * Builds, loads and converts the question and response model used to define cross-tabs. The public
 * static methods hand out private implementations: questions, responses, their collections and
 * settings. Shortcut lookups go through a cached dictionary for each survey and fall back to the
 * user's calculated questions. A question fills itself from the analysis control in Refresh, which
 * also loads the response list of a closed question, so stored XML is applied to that list only
 * after Refresh. Each object can be written as XML holding only what differs from the survey,
 * turned into AVS profile objects for running tables, or rendered as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DorreVan;
using MelveZo;
using Analysis.XTab;
using Analysis.UserData;
using EvnoTec;
using EvroZo;

namespace WeldeTra
{
    /*===========================================================*/
    /// <Class>
    /// <Summary>Factory to get recurring objects like
    /// questions, responses</Summary>
    /// </Class>
    /*===========================================================*/
    public sealed class QuestionFactory
    {


        #region Finals

        /// <summary></summary>
        public const string XML_NAME_QUESTION_COLLECTION = "Questions";

        /// <summary>Added between a unique ID and an index to identify a duplicate unique identifier</summary>
        public const string DUPLICATE_ID_SEPARATOR = "~#D#~";

        private const string DRILL_LINK_FORMAT = @"<script language=""javascript"">loadDrillTheme('{4}');</script><a href=""#self"" onclick=""drillDownTo('{0}','{1}'{2});"">{3}</a>";

        #endregion

        #region Factory methods

        /// <summary>
        /// Return a question collection 
        /// Question is not filled but the collection is loaded using a xml node
        /// </summary>
        [CLSCompliant(false)]
        public static IQuestionCollection GetCollection(XmlNode myNode, IXTabDefinitionContext context)
        {
            // The context goes to each Question built from the node's children. A null node leaves
            // the collection empty.
            return new QuestionCollection(myNode, context);
        }

        /// <summary>
        /// Return a question collection filled with the Report of customer data
        /// </summary>
        [CLSCompliant(false)]
        public static IQuestionCollection GetCollection(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
        {
            // Reads the import layout, where question data sits in child elements. Problems are
            // appended to the report and loading goes on.
            return new QuestionCollection(myNode, ref context, ref report);
        }

        /// <summary>Return a collection of questions</summary>
        [CLSCompliant(false)]
        public static IQuestionCollection GetCollection()
        {
            return new QuestionCollection();
        }

        /// <summary>Return a question with an empty state</summary>
        [CLSCompliant(false)]
        public static IQuestion GetQuestion()
        {
            // The new question has Id -1 and an empty key and shortcut until Key or Id is set and
            // Refresh is called.
            return new Question();
        }

        /// <summary>return a question by his shortcut
        /// The shortcut to the question
        /// may return NULL value when there is no question with the asked shortcut</summary>
        [CLSCompliant(false)]
        public static IQuestion GetQuestionByShortcut(string Shortcut)
        {
            // An empty key means neither the survey dictionary nor the user's calculated questions
            // know the shortcut, so no question is built and the caller gets null.
            string key = GetQuestionKeyByShortcut(Shortcut);
            if (key == string.Empty)
            {
                return null;
            }
            IQuestion question = GetQuestion();
            question.Key = key;
            // Refresh resolves Id, shortcut, captions and type from the analysis control and, for
            // a closed question, loads its responses. Its result is not checked, so a question
            // whose refresh failed is still returned, and its LastException holds the reason.
            question.Refresh();
            // Keys of the form "-1|<id>" come from GetQuestionKeyByShortcut for calculated
            // questions. For "-1|42" the prefix is removed, "42" passes the number test and
            // calculated question 42 is attached. A remainder that is not numeric, or not above
            // zero, leaves CalculatedQuestion null.
            if (key.StartsWith("-1|"))
            { // CalculationID instead of key
                string idCalculation = key.Replace("-1|", string.Empty);
                if (MathUsefull.IsNumber(idCalculation))
                {
                    int idCalc = Converter.ToInt(idCalculation);
                    if (idCalc > 0)
                    {
                        question.CalculatedQuestion = CalculatedQuestionFactory.GetCalculatedQuestion(idCalc);
                    }
                }
            }
            return question;
        }

        /// <summary>retrieve a question key itself
        /// using the current survey</summary>
        public static string GetQuestionKeyByShortcut(string shortcut)
        {
            // Resolves against the survey currently held by AppContext.
            TalraRel survey = AppContext.GetSurvey();
            return GetQuestionKeyByShortcut(survey, shortcut);
        }

        /// <summary>retrieve a question key itself
        /// using the survey</summary>
        public static string GetQuestionKeyByShortcut(TalraRel survey, string shortcut)
        {
            // The dictionary maps shortcuts to question keys. It comes from the singleton cache,
            // so every caller for the same survey shares one loaded copy.
            ShortcutCache cache = ShortcutCache.GetInstance();
            IDictionary<string, string> temp = cache.GetDictionary(survey);
            // A null dictionary means no shortcut file could be loaded for the survey. An empty
            // key is returned at once, so calculated questions are not searched in that case.
            if ( temp == null )
            {
                return string.Empty;
            }

            if (!temp.ContainsKey(shortcut))
            {
                // Second, load the calculated questions bound to the SyvonixVista
                // context
                LorreLio.User user = AppContext.GetUser();
                // Calculated questions are loaded per survey and per user, so without a user there
                // is nothing to search.
                if (user == null)
                {
                    return string.Empty;
                }
                // The first calculated question whose Name equals the shortcut exactly wins. Its
                // Id becomes a "-1|" key: Id 7 gives "-1|7", which GetQuestionByShortcut turns
                // back into a calculated question.
                ICalculatedQuestionCollection Calcs = CalculatedQuestionFactory.GetCollection(survey.Id, user);
                foreach (ICalculatedQuestion quest in Calcs)
                {
                    if (quest.Name == shortcut)
                    {
                        return "-1|" + quest.Id;
                    }
                }
            }
            else
            {
                // A shortcut found in the dictionary returns the stored key and never reaches the
                // calculated questions, so a survey question hides a calculated question with the
                // same name.
                return temp[shortcut];
            }
            // Reached only when no calculated question matched the shortcut.
            return string.Empty;
        }

        /// <summary>
        /// Allows to instanciate IResponse
        /// </summary>
        [CLSCompliant(false)]
        public static IResponse GetResponse()
        {
            // The new response has its own empty child collection, default settings, Value "NR"
            // and IsSelected true.
            return new Response();
        }

        /// <summary></summary>
        /// <returns></returns>
        [CLSCompliant(false)]
        public static IResponseCollection GetResponseCollection()
        {
            return new ResponseCollection();
        }

        /// <summary>
        /// Chooses the caption placed in a profile question or item. CaptionType EntryCode with a
        /// response gives that response's entry code. AJAXSpecific gives the JSON object
        /// {"Caption": caption}. Any other case gives the plain caption. Location and Shortcut do
        /// not affect the result. Questions pass a null response, so EntryCode falls back to the
        /// plain caption for them.
        /// </summary>
        private static string GetAVSCaption(eXTabProfileLocation Location, eAVSProfileResponseCaptionType CaptionType, string Caption, string Shortcut, IResponse Response)
        {
            if (CaptionType == eAVSProfileResponseCaptionType.EntryCode && Response != null)
            {
                return Response.EntryCode;
            }
            else if (CaptionType == eAVSProfileResponseCaptionType.AJAXSpecific)
            {
                // The caption is wrapped rather than returned raw so the AJAX side receives a JSON
                // object. ToAVSProfileQuestion also sets isCustomCaption in this case.
                return JSON.JsonEncode(new Hashtable() { { "Caption", Caption } });
            }
            return Caption;
        }

        private static string GetAVSCaption(eXTabProfileLocation Location, string Caption, string Shortcut, string EntryCode)
        {
            if (Location == eXTabProfileLocation.Columns)
            {
                return Caption;
            }
            TalraRel survey = AppContext.GetSurvey();
            if (!survey.IsHierarchyFile())
            {
                return Caption;
            }
            string Result = Caption;
            IDrillDownLinkCollection links = DrillDownFactory.GetLinks(Shortcut, EntryCode);
            IEnumerator<IDrillDownLink> e = links.GetEnumerator();
            StringBuilder sbLinks = new StringBuilder();
            Hashtable hsThemes = new Hashtable();
            StringBuilder sbThemes = new StringBuilder();
            while (e.MoveNext())
            {
                sbLinks.AppendFormat("{0}|{1};", 
                    e.Current.DrillDownThemeKey,
                    e.Current.Key);
                if (!hsThemes.ContainsKey(e.Current.DrillDownThemeKey))
                {
                    if (hsThemes.Count > 0)
                    {
                        sbThemes.Append(";");
                    }
                    sbThemes.Append(e.Current.DrillDownThemeKey);
                    hsThemes.Add(e.Current.DrillDownThemeKey, true);
                }
            }
            if (sbLinks.Length > 0)
            {
                string exitCode = (EntryCode != string.Empty ? ",'" + EntryCode + "'" : string.Empty);
                Result = string.Format(DRILL_LINK_FORMAT, Location, sbLinks.ToString(), exitCode, Caption, sbThemes.ToString());
            }
            return Result;
        }

        #endregion

        #region Private inernal class

        /*===========================================================*/
        /// <Class>
        /// <Summary>Inner class used to cache shortcut</Summary>
        /// </Class>
        /*===========================================================*/
        private class ShortcutCache
        {

            /// <summary>
            /// One cache entry: the dictionary loaded for a survey and the moment after which it is
            /// reloaded. As a struct it is copied when read out of the Hashtable, so changing a
            /// copy that has been read does not change the stored entry.
            /// </summary>
            private struct HashtableItem
            {
                public IDictionary<string, string> Dictionary;
                public DateTime ExpirationTime;
            }
            /*===========================================================*/
            /// <Class>
            /// <Summary>Serializer/Deserializer for IDictionary<string, string></Summary>
            /// </Class>
            /*===========================================================*/
            private class ShortcutSerializer : SerializerBase<IDictionary<string, string>>, ISerializer<IDictionary<string, string>>, IExceptionnable
            {
            }

            /// <summary>
            /// Counted in minutes, since GetDictionary passes it to AddMinutes. An entry therefore
            /// lives 2000 minutes, that is 33 hours 20 minutes, after it was loaded.
            /// </summary>
            private const double ExpirationTime = 2000;

            /// <summary>
            /// Created on first use by GetInstance and never reset here, so all callers share one
            /// set of cached dictionaries.
            /// </summary>
            private static ShortcutCache _sMyInstance;
            /// <summary>
            /// Keyed by survey Id. Values are boxed HashtableItem entries.
            /// </summary>
            private readonly Hashtable m_ShortcutsBySurvey = new Hashtable();

            /// <summary></summary>
            public static ShortcutCache GetInstance()
            {
                // The instance is created on the first call and reused afterwards.
                return _sMyInstance ?? (_sMyInstance = new ShortcutCache());
            }

            /// <summary>
            /// Private, so GetInstance is the only way to reach the cache.
            /// </summary>
            private ShortcutCache()
            {

            }

            /// <summary>Return a Dictionary of Question Shortcut</summary>
            public IDictionary<string, string> GetDictionary(TalraRel survey)
            {
                // Starts as an empty entry. On a miss, the load below fills its fields before it
                // is stored.
                HashtableItem HItem = default(HashtableItem);
                if (m_ShortcutsBySurvey.ContainsKey(survey.Id))
                {
                    HItem = (HashtableItem)m_ShortcutsBySurvey[survey.Id];
                    // An entry is served until the current time passes its ExpirationTime. After
                    // that it is removed and falls through to the load, which reads the file
                    // again.
                    if (DateTime.Compare(DateTime.Now, HItem.ExpirationTime) > 0)
                    {
                        m_ShortcutsBySurvey.Remove(survey.Id);
                    }
                    else
                    {
                        return HItem.Dictionary;
                    }
                }

                // Load the the Shortcut dictionary file define in the AppSettings
                if (!m_ShortcutsBySurvey.ContainsKey(survey.Id))
                {
                    AppSettings appSettings = AppSettings.GetInstance();

                    // The file is expected under <PATHSyvonixVista>\SurveyResources\<survey
                    // name>\ShortcutDic.bin.
                    string sFilePath = appSettings[AppSettings.eKey.PATHSyvonixVista] + @"\SurveyResources\" + survey.Name + @"\ShortcutDic.bin";

                    // ShortcutSerializer adds nothing of its own, so reading the dictionary is
                    // done entirely by SerializerBase.
                    ISerializer<IDictionary<string, string>> serializer = new ShortcutSerializer();
                    HItem.Dictionary = serializer.Deserialize(sFilePath);
                    // A null result is not cached, so each later call for this survey tries the
                    // file again until it yields a dictionary.
                    if (HItem.Dictionary == null)
                    {
                        // Not file to find
                        return null;
                    }
                    // A dictionary loaded now is served for the next 2000 minutes and reloaded on
                    // the first call after that.
                    HItem.ExpirationTime = DateTime.Now.AddMinutes(QuestionFactory.ShortcutCache.ExpirationTime);
                    // Add cannot collide with an existing key: the key was either removed as
                    // expired above or never present.
                    m_ShortcutsBySurvey.Add(survey.Id, HItem);

                }
                return HItem.Dictionary;
            }
        }

        #endregion

        #region Collection and Item definition

        #region Serializers

        /*===========================================================*/
        /// <Class>
        /// <Summary>Serializer/Deserializer for IQuestionCollection</Summary>
        /// </Class>
        /*===========================================================*/
        private class QuestionsSerializer : SerializerBase<IQuestionCollection>
        {
            /// <summary></summary>
            public QuestionsSerializer()
                : base()
            { }
        }

        #endregion

        /*===========================================================*/
        /// <Class>
        /// <Summary>QuestionCollection Class ([REF SDD]), This class is used to store a list of IQuestion</Summary>
        /// </Class>
        /*===========================================================*/
        [Serializable]
        private class QuestionCollection : ExtendedListBase<IQuestion, IQuestionCollection>, IQuestionCollection
        {
            /// <summary></summary>
            public QuestionCollection()
                : base()
            { }

            /// <summary></summary>
            public QuestionCollection(XmlNode myNode, IXTabDefinitionContext context)
                : base()
            {
                // Each child node of myNode becomes one Question, in document order. Add makes
                // duplicate identifiers unique.
                LoadXml(myNode, context);
            }

            /// <summary></summary>
            public QuestionCollection(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport Report)
                : base()
            {
                LoadXml(myNode, ref context, ref Report);
            }

            private void LoadXml(XmlNode myNode, IXTabDefinitionContext context)
            {
                // A null node leaves the collection empty instead of failing.
                if (myNode == null)
                {
                    return;
                }
                // Every child node is passed on whatever its name. For a node not named Question,
                // Question.LoadXml records the error in LastException, and that unloaded question
                // is still added.
                for (int i = 0; i < myNode.ChildNodes.Count; i++)
                {
                    this.Add(new Question(myNode.ChildNodes[i], context));
                }
            }
            private void LoadXml(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                if (myNode == null)
                {
                    return;
                }
                for (int i = 0; i < myNode.ChildNodes.Count; i++)
                {
                    // In the import layout a node with the wrong name is reported to the report,
                    // and the empty question is still added.
                    this.Add(new Question(myNode.ChildNodes[i], ref context, ref report));
                }
            }
            /// <summary>convert the collection to an AVS profile</summary>
            public Profile ToAVSProfile(eXTabProfileLocation location,
                IMergeOptionsAdvancedSort advancedSort)
            {
                // Delegates with isAjaxSpecific false, so captions stay plain text.
                return ToAVSProfile(location, advancedSort, false);
            }
            /// <summary></summary>
            public Profile ToAVSProfile(eXTabProfileLocation location,
               IMergeOptionsAdvancedSort advancedSort,
               bool isAjaxSpecific)
            {
                Profile result = new Profile();
                // Questions are converted in collection order. ToAVSProfileQuestion refreshes each
                // question from the analysis control before converting it.
                for (int i = 0; i < Count; i++)
                {
                    result.Questions.Add(this[i].ToAVSProfileQuestion(location, isAjaxSpecific));
                }
                // Advanced sort is set only when a sort object is given, its CalculationCode is
                // not -1 and it names a question shortcut.
                if (advancedSort != null && 
                    advancedSort.CalculationCode != -1 &&
                    advancedSort.QuestionShortcut != string.Empty)
                {
                    // get the question from its shortcut
                    IQuestion question = QuestionFactory.GetQuestionByShortcut(advancedSort.QuestionShortcut);
                    // A null result, or a resolved question whose Shortcut differs from the
                    // requested one, leaves AdvancedSort untouched.
                    if (question != null && question.Shortcut == advancedSort.QuestionShortcut)
                    {
                        result.AdvancedSort.nCalcCode = advancedSort.CalculationCode;
                        result.AdvancedSort.strScript = advancedSort.Script;
                        // The sort refers to the question by the numeric Id obtained in Refresh,
                        // not by its shortcut.
                        result.AdvancedSort.nQuestion = question.Id;
                        result.AdvancedSort.nResponse = advancedSort.ResponseIndex;
                        // Ascending is a bool stored as 0 or 1.
                        result.AdvancedSort.isAscending = System.Convert.ToInt16(advancedSort.Ascending);
                        result.AdvancedSort.lwuRun = advancedSort.Properties.ToLSWURun();
                    }
                }
                return result;
            }

            /// <summary></summary>
            public string ToXml()
            {
                // Uses the default definition context from XTabFactory.
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                return ToXml(ref context);
            }
            /// <summary></summary>
            public string ToXml(ref IXTabDefinitionContext context)
            {
                StringBuilder sbResult = new StringBuilder();
                sbResult.Append("<Questions");
                // An empty collection gives the self-closing element <Questions/>.
                if (this.Count == 0)
                {
                    sbResult.Append("/>");
                    return sbResult.ToString();
                }
                sbResult.Append(">");
                IEnumerator<IQuestion> i = GetEnumerator();
                while (i.MoveNext())
                {
                    string temp = i.Current.ToXml(ref context);
                    // One question that cannot be written makes the whole result empty.
                    // LastException then holds that question's own error or, if it has none, a
                    // message naming its id and key.
                    if (temp == string.Empty)
                    {
                        LastException = i.Current.LastException ??
                        new Exception(string.Format("Cannot transform the question [id:{0} key:{1}] to xml", i.Current.Id, i.Current.Key));
                        return string.Empty;
                    }
                    sbResult.Append(temp);
                }
                sbResult.Append("</Questions>");
                return sbResult.ToString();
            }

            /// <summary>Adds the Question to the collection, after having
            /// converted its unique identifier so as it is actually unique.</summary>
            public override void Add(IQuestion item)
            {
                // Any index other than -1 means an item with this identifier is already in the
                // list.
                if (GetIndex(item.UniqueIdentifier) != -1)
                {
                    // Numbering starts at 1 and counts up until a free identifier is found. Adding
                    // three questions with identifier "K" stores "K", "K~#D#~1" and "K~#D#~2".
                    int indexDuplicate = 1;
                    string newId = item.UniqueIdentifier + DUPLICATE_ID_SEPARATOR + indexDuplicate;

                    while (GetIndex(newId) != -1)
                    {
                        indexDuplicate++;
                        newId = item.UniqueIdentifier + DUPLICATE_ID_SEPARATOR + indexDuplicate;
                    }

                    // The item itself is renamed, so the caller's object carries the new
                    // identifier afterwards.
                    item.SetUniqueIdentifier(newId);
                }
                base.Add(item);
            }

            #region ICollectionBase Members

            /// <summary></summary>
            public System.Exception LastException { get; private set; }

            #endregion

            #region ICloneable<IQuestionCollection> Members

            /// <summary></summary>
            public IQuestionCollection Clone()
            {
                // The copy is filled through Add. Cloned questions keep their identifiers, which
                // are already unique, so no renaming happens: "K" and "K~#D#~1" stay as they are.
                QuestionCollection result = new QuestionCollection();
                IEnumerator<IQuestion> Enumerator = GetEnumerator();
                while (Enumerator.MoveNext())
                {
                    // Each question is cloned deeply: responses, settings and sub-questions are
                    // copied, while an attached calculated question is shared.
                    result.Add(Enumerator.Current.Clone());
                }
                // The copy also carries over the last error of this collection.
                result.LastException = this.LastException;
                return result;
            }

            #endregion

            #region IJSONTransformableVerbosable Members



            /// <summary></summary>
            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                // Each question's JSON is appended through JSONBuilder in collection order.
                JSONBuilder sbResult = new JSONBuilder();
                foreach (IQuestion question in this)
                {
                    sbResult.Append(question.ToJSON(JSONSettings));
                }
                return sbResult.ToString();
            }

            /// <summary></summary>
            public string ToJSON(bool verbose)
            {
                // Builds settings with the adaptor from SyvonixScriptAdaptorFactory, the given
                // verbosity and ShortCaption as caption type.
                JSONQuestionSettings JSONSettings = new JSONQuestionSettings(
                    SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, eCaptionType.ShortCaption, false, false);
                return ToJSON(JSONSettings);
            }

            /// <summary></summary>
            public string ToJSON()
            {
                // Non-verbose output, so responses are left out of each question.
                return ToJSON(false);
            }

            #endregion
        }

        /// <summary></summary>
        [Serializable]
        private class QuestionSettings : IQuestionSettings
        {
            /// <summary></summary>
            public const string XML_NAME_QUESTION_SETTINGS = "QuestionSettings";
            /// <summary>
            /// Attribute names shared by LoadXmlBase and ToXml.
            /// </summary>
            private const string XML_ATT_SORT = @"Sort";
            private const string XML_ATT_STATISTIC_CALCULATION = "StatCalc";    // ie:Allow statistic calculations like Average
            private const string XML_ATT_AGGREGATION = "Aggregation";
            private const string XML_ATT_BREAK_AFTER = "BreakAfter";
            private const string XML_ATT_RESPONSE_FORMAT = "ResponseFormat";

            /// <summary></summary>
            public QuestionSettings()
                : base()
            { }

            /// <summary></summary>
            public QuestionSettings(XmlNode MyNode)
                : base()
            {
                // Reads from a QuestionSettings element.
                LoadXml(MyNode);
            }

            /// <summary></summary>
            public QuestionSettings(XmlNode MyNode, ref IPortfolioReport Report)
                : base()
            {
                // Reads the same attributes directly from the Question element of the import
                // layout. Report is not used.
                LoadXml(MyNode, ref Report);
            }

            private void LoadXml(XmlNode MyNode)
            {
                // Any other element name leaves every value at its default.
                if (MyNode.Name != XML_NAME_QUESTION_SETTINGS)
                {
                    return;
                }
                LoadXmlBase(MyNode.Attributes);
            }
            private void LoadXml(XmlNode MyNode, ref IPortfolioReport Report)
            {
                // In the import layout the settings live as attributes on the Question element
                // itself.
                if (MyNode.Name != Question.XML_NAME_QUESTION)
                {
                    return;
                }
                LoadXmlBase(MyNode.Attributes);
            }
            /// <summary>
            /// Only attributes that are present are applied, and a missing one keeps the current
            /// value. A node holding only Sort="3" changes Sort and nothing else.
            /// </summary>
            private void LoadXmlBase(XmlAttributeCollection atts)
            {
                if (atts[XML_ATT_SORT] != null)
                {
                    m_nSort = Converter.ToInt(atts[XML_ATT_SORT].Value);
                }
                if (atts[XML_ATT_STATISTIC_CALCULATION] != null)
                {
                    m_isAllowStatCalc = Converter.ToBoolean(atts[XML_ATT_STATISTIC_CALCULATION].Value);
                }
                if (atts[(XML_ATT_AGGREGATION)] != null)
                {
                    m_nAggregation = Converter.ToInt(atts[XML_ATT_AGGREGATION].Value);
                }
                if (atts[XML_ATT_BREAK_AFTER] != null)
                {
                    m_isBreakAfter = Converter.ToBoolean(atts[XML_ATT_BREAK_AFTER].Value);
                }
                if (atts[XML_ATT_RESPONSE_FORMAT] != null)
                {
                    m_strResponseFormat = atts[XML_ATT_RESPONSE_FORMAT].Value;
                }
            }

            #region IQuestionSettings Members
            /// <summary>
            /// Sort starts at 1. ToXml and IsDefault treat 1 as the unchanged value.
            /// </summary>
            private int m_nSort = 1;
            /// <summary></summary>
            public int Sort
            {
                get { return m_nSort; }
                set { m_nSort = value; }
            }

            private bool m_isAllowStatCalc = false;
            /// <summary></summary>
            public bool AllowStatisticCalculation
            {
                get { return m_isAllowStatCalc; }
                set { m_isAllowStatCalc = value; }
            }

            /// <summary>
            /// Aggregation starts at 0. Only a non-zero value is written.
            /// </summary>
            private int m_nAggregation = 0;
            /// <summary></summary>
            public int Aggregation
            {
                get { return m_nAggregation; }
                set { m_nAggregation = value; }
            }

            private bool m_isBreakAfter = false;
            /// <summary></summary>
            public bool IsBreakAfter
            {
                get { return m_isBreakAfter; }
                set { m_isBreakAfter = value; }
            }

            /// <summary>
            /// An empty format means no change. A non-empty one is written HTML-encoded.
            /// </summary>
            private string m_strResponseFormat = string.Empty;
            /// <summary></summary>
            public string ResponseFormat
            {
                get { return m_strResponseFormat; }
                set { m_strResponseFormat = value; }
            }

            /// <summary></summary>
            public string ToXml()
            {
                // IsDefault tracks whether any attribute was written. When none was, the method
                // returns an empty string instead of a bare <QuestionSettings/>.
                bool IsDefault = true;
                StringBuilder sbResult = new StringBuilder();
                sbResult.Append("<" + XML_NAME_QUESTION_SETTINGS);
                if (m_nSort != 1)
                {
                    sbResult.Append(@" " + XML_ATT_SORT + @"=""" + m_nSort + @"""");
                    IsDefault = false;
                }
                if (m_isAllowStatCalc)
                {
                    sbResult.Append(@" " + XML_ATT_STATISTIC_CALCULATION + @"=""1""");
                    IsDefault = false;
                }
                if (m_nAggregation != 0)
                {
                    sbResult.Append(@" " + XML_ATT_AGGREGATION + @"=""" + m_nAggregation + @"""");
                    IsDefault = false;
                }
                if (m_isBreakAfter)
                {
                    sbResult.Append(@" " + XML_ATT_BREAK_AFTER + @"=""1""");
                    IsDefault = false;
                }
                if (m_strResponseFormat != string.Empty)
                {
                    // The format text is HTML-encoded because it is placed inside an attribute
                    // value.
                    sbResult.Append(@" " + XML_ATT_RESPONSE_FORMAT + @"=""" + Converter.HTMLEncode(m_strResponseFormat) + @"""");
                    IsDefault = false;
                }
                sbResult.Append("/>");
                // Sort 2 with every other value at default gives <QuestionSettings Sort="2"/>. All
                // defaults give an empty string, which Question.ToXml reads as "nothing to add".
                return (IsDefault ? string.Empty : sbResult.ToString());
            }
            /// <summary></summary>
            public bool IsDefault()
            {
                // Checks the same five values as ToXml in the same way, so IsDefault is true
                // exactly when ToXml returns an empty string.
                if (m_nSort != 1)
                {
                    return false;
                }
                if (m_isAllowStatCalc)
                {
                    return false;
                }
                if (m_nAggregation != 0)
                {
                    return false;
                }
                if (m_isBreakAfter)
                {
                    return false;
                }
                if (m_strResponseFormat != string.Empty)
                {
                    return false;
                }
                return true;
            }
            #endregion

            #region ICloneable<IQuestionSettings> Members

            /// <summary></summary>
            public IQuestionSettings Clone()
            {
                // Every field is a value type or a string, so the copy is independent of the
                // original.
                return new QuestionSettings()
                {
                    m_isAllowStatCalc = this.m_isAllowStatCalc,
                    m_isBreakAfter = this.m_isBreakAfter,
                    m_nAggregation = this.m_nAggregation,
                    m_nSort = this.m_nSort,
                    m_strResponseFormat = this.m_strResponseFormat
                };
            }

            #endregion
        }

        /// <summary></summary>
        [Serializable]
        private class ResponseSharing : IResponseSharing
        {
            /// <summary></summary>
            public ResponseSharing()
            { }

            /// <summary></summary>
            public ResponseSharing(string QuestionShortcut)
            {
                m_strQuestionShortcut = QuestionShortcut;
            }

            #region IResponseSharing Members
            /// <summary>
            /// The shortcut of the question the responses belong to. One instance is shared by a
            /// ResponseCollection and every response and child collection below it, so setting
            /// QuestionShortcut on it reaches the whole tree.
            /// </summary>
            private string m_strQuestionShortcut = string.Empty;
            /// <summary></summary>
            public string QuestionShortcut
            {
                get { return m_strQuestionShortcut; }
                set { m_strQuestionShortcut = value; }
            }
            #endregion

            #region ICloneable<IResponseSharing> Members

            /// <summary></summary>
            public IResponseSharing Clone()
            {
                // Copies the shortcut into a new object, so the clone is no longer shared with the
                // original tree.
                return new ResponseSharing() { m_strQuestionShortcut = this.m_strQuestionShortcut };
            }

            #endregion
        }

        /// <summary>	ResponseCollection Class ([REF SDD]), This class is used to store a list
        /// of IResponse</summary>
        [Serializable]
        private class ResponseCollection : ExtendedListBase<IResponse, IResponseCollection>, IResponseCollection
        {
            /// <summary></summary>
            public const string XML_EXCLUDE_ALL = "ALL";

            /// <summary>
            /// The group response owning this collection, or null for a question's top-level list.
            /// Add and Insert stamp it on every item as ParentResponse.
            /// </summary>
            private IResponse m_MyParentResponse;
            /// <summary>
            /// Error of the last failed load. LoadFromQuestion sets it when it returns false.
            /// </summary>
            private Exception m_MyLastException;
            /// <summary>
            /// The question last loaded by LoadFromQuestion. It is passed to Response.LoadFromXml
            /// so child lists can be filled from the same question.
            /// </summary>
            private IQuestion m_MyQuestion;
            /// <summary>
            /// Starts as a private sharing object. LoadFromQuestion, the SharingProperties setter
            /// and the parent constructor replace it.
            /// </summary>
            private IResponseSharing m_MyResponseSharing = new ResponseSharing();

            /// <summary></summary>
            public ResponseCollection()
                : base()
            { }

            /// <summary></summary>
            public ResponseCollection(IResponse ParentResponse)
                : base()
            {
                m_MyParentResponse = ParentResponse;
                // A child collection takes over its parent's sharing object, so the whole tree
                // under a question sees one shortcut.
                m_MyResponseSharing = m_MyParentResponse.SharingProperties;
            }

            #region IResponseCollection Members

            /// <summary></summary>
            public bool LoadFromQuestion(IQuestion Question, bool EntireList)
            {
                // The list is cleared first, so a failed load leaves it empty and LastException
                // gives the reason.
                this.Clear();
                if (Question == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the collection of response, because the Question is null");
                    return false;
                }
                m_MyQuestion = Question;
                // A new sharing object carrying the question's shortcut replaces the old one. The
                // setter pushes it to existing items (none after Clear), and Add gives it to every
                // response added below.
                this.SharingProperties = new ResponseSharing(Question.Shortcut);
                Analyse syvonixVistaCtrl = AppContext.GetSyvonixVistaCtrl();
                if (syvonixVistaCtrl == null)
                {
                    m_MyLastException = new Exception("Cannot initialize the SyvonixVistaCtrl");
                    return false;
                }
                object MyModalities = null;
                // A non-zero code or a null output counts as failure, and the code is kept in the
                // message.
                System.Int16 nRes = syvonixVistaCtrl.GetQuestionModalities(Question.Id, out MyModalities);
                if (nRes != 0 || MyModalities == null)
                {
                    m_MyLastException = new Exception("Cannot obtain the list of responses, the code error is " + nRes);
                    return false;
                }
                // The modalities come back as an object array whose elements are IModality.
                object[] MyList = (object[])MyModalities;
                TalraRel survey = AppContext.GetSurvey();
                if (survey == null)
                {
                    // With no survey open, the survey is looked up by the control's file path and
                    // opened, so the DK/NA options and hierarchy checks below have a survey to
                    // read.
                    survey = SurveyFactory.GetSurveyByName(syvonixVistaCtrl.FilePath);
                    AppContext.OpenSurvey(survey.Id);
                }
                IScriptCompilerHierarchicaLevelFilter filter = null;
                // With EntireList false the list is prepared for display, so the DK/NA rules and
                // the hierarchy filter apply. EntireList true keeps every modality, as used when a
                // group's children are rebuilt from XML.
                if (!EntireList)
                {
                    filter = GetHierarchicalFilter(survey, Question);
                }
                for (int i = 0; i < MyList.Length; i++)
                {
                    IModality OneModality = (IModality)MyList[i];
                    IResponse reponse = new Response();
                    reponse.Id = OneModality.lId;
                    reponse.BaseType = (eResponseBaseType)OneModality.nBaseType;
                    // Index is 1-based and follows the modality position. It is counted before any
                    // item is skipped, so indices keep their place even when DK or NA items are
                    // hidden.
                    reponse.Index = i + 1;
                    // EntryCode rules apply in order and the last one that fits wins: the index as
                    // text, then the text of Response.DK or Response.NA when the Id equals either,
                    // then the modality's own entry code if it has one. The fifth modality with Id
                    // -1 and no entry code gets "-1"; one with entry code "A3" gets "A3".
                    string EntryCode = reponse.Index.ToString();
                    if (reponse.Id == Response.DK)
                    {
                        EntryCode = Response.DK.ToString();
                    }
                    if (reponse.Id == Response.NA)
                    {
                        EntryCode = Response.NA.ToString();
                    }
                    if (OneModality.strEntryCode != string.Empty)
                    {
                        EntryCode = OneModality.strEntryCode;
                    }
                    reponse.EntryCode = EntryCode;
                    // These two factor values are stored as "NR", the value a new Response starts
                    // with. Any other factor is written in the invariant culture, so 2.5 becomes
                    // "2.5" whatever the locale.
                    if (OneModality.dFactor == -999999.99 ||
                        OneModality.dFactor == -888888.88)
                    {
                        reponse.Value = "NR";
                    }
                    else
                    {
                        reponse.Value = OneModality.dFactor.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // A positive LanguageId selects the translated caption; otherwise the default
                    // caption is used.
                    if (syvonixVistaCtrl.LanguageId > 0)
                    {
                        reponse.Caption = OneModality.GetCaption(syvonixVistaCtrl.LanguageId);
                    }
                    else
                    {
                        reponse.Caption = OneModality.strDefaultCaption;
                    }

                    // Manage the hideDK and hideNA option
                    if (!EntireList)
                    {
                        // When the survey does not show DK or NA, such responses are skipped
                        // entirely, not merely unselected.
                        if ((!survey.IsShowDK && reponse.BaseType == eResponseBaseType.DontKnow) ||
                            (!survey.IsShowNA && reponse.BaseType == eResponseBaseType.NotAsked))
                        {
                            continue;
                        }
                    }
                    // Manage the selected property of DK and NA
                    if (!EntireList)
                    {
                        // DK and NA responses that are shown start selected or not according to
                        // the survey defaults. Other responses keep the default IsSelected true.
                        if (reponse.BaseType == eResponseBaseType.DontKnow)
                        {
                            reponse.IsSelected = survey.SelectDKByDefault;
                        }
                        if (reponse.BaseType == eResponseBaseType.NotAsked)
                        {
                            reponse.IsSelected = survey.SelectNAByDefault;
                        }
                    }
                    // The hierarchy filter is checked by entry code. With no filter, every
                    // remaining response is added.
                    if (filter == null || filter.IsVisibleItem(reponse.EntryCode))
                    {
                        // Add stamps the shared sharing object and this collection's parent on the
                        // response.
                        Add(reponse);
                    }
                }
                return true;
            }

            /// <summary>
            /// Returns a filter only for a hierarchy survey where the question's shortcut maps to a
            /// level, the user has a level script, and that script compiles with a result. Any step
            /// that fails returns null, which means no filtering.
            /// </summary>
            private IScriptCompilerHierarchicaLevelFilter GetHierarchicalFilter(TalraRel Survey, IQuestion Question)
            {
                if (Survey == null)
                {
                    return null;
                }

                if (!Survey.IsHierarchyFile())
                {
                    return null;
                }

                // get the suitable level
                IHierarchicalLevel level = HierarchicalLevelFactory.GetLevelByQuestionShortcut(Question.Shortcut);
                if (level == null)
                {
                    return null;
                }

                // get the script
                string script = HierarchicalLevelFactory.GetLevelScript(AppContext.GetUserId());
                if (script == string.Empty)
                {
                    return null;
                }

                // The compiler is chosen by the level key, and its Result is cast to the filter
                // type.
                IScriptCompiler compiler = ScriptCompilerFactory.GetHierarchicalLevelCompiler(level.Key);
                if (!compiler.Compile(script))
                {
                    return null;
                }
                if (compiler.Result == null)
                {
                    return null;
                }

                return (IScriptCompilerHierarchicaLevelFilter)compiler.Result;
            }

            /// <summary></summary>
            public void LoadFromXml(XmlNode XmlResponses, string ExcludedItems, bool IsDifferentStructure, IXTabDefinitionContext Context)
            {
                // Top-level load: no parent response is given.
                LoadFromXml(XmlResponses, ExcludedItems, IsDifferentStructure, null, Context);
            }

            /// <summary></summary>
            public void LoadFromXml(XmlNode XmlResponses, string ExcludedItems, bool IsDifferentStructure, IResponse ParentResponse, IXTabDefinitionContext Context)
            {
                // ExcludedItems "ALL", or an unchanged structure, applies the XML to the existing
                // list. Otherwise the list is rebuilt in XML order. A question saved with
                // WasChange="1" and ExcludedItems "3;7" takes the rebuild path.
                if (!IsDifferentStructure || ExcludedItems == XML_EXCLUDE_ALL)
                {
                    LoadImplicitly(XmlResponses, ExcludedItems, Context);
                    return;
                }
                LoadExplicitly(XmlResponses, ExcludedItems, ParentResponse, Context);
            }

            /// <summary>
            /// Edits the current list in place. Excluded entries are unselected first, then each
            /// Item node updates the response with the same entry code or appends a new one.
            /// </summary>
            private void LoadImplicitly(XmlNode XmlResponses, string ExcludedItems, IXTabDefinitionContext Context)
            {
                // ExcludedItems is a ';'-separated list of entry codes. "2;;5" unselects entries 2
                // and 5, the empty piece between the separators is skipped, and an unknown code is
                // ignored.
                if (ExcludedItems != string.Empty && ExcludedItems != XML_EXCLUDE_ALL)
                {
                    string[] Excludes = ExcludedItems.Split(';');
                    for (int i = 0; i < Excludes.Length; i++)
                    {
                        if (Excludes[i] == string.Empty)
                        {
                            continue;
                        }
                        IResponse response = GetFromUniqueIdentifier(Excludes[i]);
                        if (response != null)
                        {
                            response.IsSelected = false;
                        }
                    }
                }
                else if (ExcludedItems == XML_EXCLUDE_ALL)
                {
                    // ALL unselects every top-level response. Responses loaded from the XML below
                    // are unselected too.
                    for (int j = 0; j < Count; j++)
                    {
                        this[j].IsSelected = false;
                    }
                }
                if (XmlResponses != null)
                {
                    for (int k = 0; k < XmlResponses.ChildNodes.Count; k++)
                    {
                        XmlNode sinXmlMyResponse = XmlResponses.ChildNodes[k];
                        // Nodes other than Item, and Items without an EntryCode attribute, are
                        // ignored.
                        if (sinXmlMyResponse.Name != Response.XML_NAME_RESPONSE)
                        {
                            continue;
                        }
                        if (sinXmlMyResponse.Attributes[Response.XML_ATT_ENTRY_CODE] == null)
                        {
                            continue;
                        }
                        string sinStrEntryCode = sinXmlMyResponse.Attributes[Response.XML_ATT_ENTRY_CODE].Value;
                        // The lookup also searches inside groups, so an Item node can update a
                        // nested response.
                        IResponse sinMyResponse = GetFromUniqueIdentifier(sinStrEntryCode);
                        bool sinIsNew = (sinMyResponse == null);
                        // A response not found is created with the node's entry code and appended
                        // after the existing ones.
                        if (sinIsNew)
                        {
                            sinMyResponse = new Response();
                            sinMyResponse.EntryCode = sinStrEntryCode;
                        }
                        // Attributes and child nodes overwrite the response's fields. m_MyQuestion
                        // is used when the Item carries its own Items list.
                        sinMyResponse.LoadFromXml(m_MyQuestion, sinXmlMyResponse, Context);
                        if (ExcludedItems == XML_EXCLUDE_ALL)
                        {
                            sinMyResponse.IsSelected = false;
                        }
                        if (sinIsNew)
                        {
                            Add(sinMyResponse);
                        }
                    }
                }
            }

            /// <summary>
            /// Rebuilds the list from the XML. Existing responses with a matching entry code are
            /// reused and others are created. Any response not listed in the XML is dropped, and
            /// the order becomes the order of the Item nodes.
            /// </summary>
            private void LoadExplicitly(XmlNode XmlResponses, string ExcludedItems, IResponse ParentResponse, IXTabDefinitionContext Context)
            {
                // A null node keeps the current list unchanged.
                if (XmlResponses == null)
                {
                    return;
                }
                // A temporary copy serves the lookups while the list is cleared and refilled.
                // FakeList.Add rebinds each response's sharing and parent, and the Add below binds
                // the reused ones back to this collection.
                IResponseCollection FakeList = new ResponseCollection();
                for (int i = 0; i < Count; i++)
                {
                    FakeList.Add(this[i]);
                }
                Clear();
                for (int j = 0; j < XmlResponses.ChildNodes.Count; j++)
                {
                    XmlNode sinXmlMyResponse = XmlResponses.ChildNodes[j];
                    if (sinXmlMyResponse.Name != Response.XML_NAME_RESPONSE)
                    {
                        continue;
                    }
                    if (sinXmlMyResponse.Attributes[Response.XML_ATT_ENTRY_CODE] == null)
                    {
                        continue;
                    }
                    string sinStrEntryCode = sinXmlMyResponse.Attributes[Response.XML_ATT_ENTRY_CODE].Value;
                    // Lookups go to the copy, since this list is empty at this point. Responses
                    // nested in groups are found as well.
                    IResponse myResponse = FakeList.GetFromUniqueIdentifier(sinStrEntryCode);
                    if (myResponse == null)
                    {
                        myResponse = new Response();
                    }
                    myResponse.LoadFromXml(m_MyQuestion, sinXmlMyResponse, Context);
                    if (ExcludedItems == XML_EXCLUDE_ALL)
                    {
                        myResponse.IsSelected = false;
                    }
                    myResponse.ParentResponse = ParentResponse;
                    Add(myResponse);
                }
            }

            /// <summary></summary>
            public void LoadFromAnalyseXml(XmlNode XmlResponses, string ExcludedItems, bool IsDifferentStructure, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
            {
                // The same choice between in-place update and rebuild as LoadFromXml, for the
                // import layout.
                if (!IsDifferentStructure || ExcludedItems == XML_EXCLUDE_ALL)
                {
                    LoadImplicitlyFromAnalyse(XmlResponses, ExcludedItems, ref Context, ref Report);
                    return;
                }
                LoadExplicitlyFromAnalyse(XmlResponses, ExcludedItems, ref Context, ref Report);
            }

            /// <summary>
            /// The same in-place update as LoadImplicitly, for the import layout. Exclusions and
            /// Item nodes name responses by position or by the special codes -1 and -2.
            /// </summary>
            private void LoadImplicitlyFromAnalyse(XmlNode XmlResponses, string ExcludedItems, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
            {
                if (ExcludedItems != string.Empty && ExcludedItems != XML_EXCLUDE_ALL)
                {
                    string[] Excludes = ExcludedItems.Split(';');
                    for (int i = 0; i < Excludes.Length; i++)
                    {
                        if (Excludes[i] == string.Empty)
                        {
                            continue;
                        }
                        // Each excluded piece is read as a number. -1 and -2 are looked up as
                        // entry codes, which match the DK and NA responses built by
                        // LoadFromQuestion; any other number is a 0-based position in this list.
                        // "0;-2" unselects the first response and the NA response.
                        int Index = Converter.ToInt(Excludes[i]);
                        IResponse Response = null;
                        if (Index == -1 || Index == -2)
                        {
                            Response = GetFromUniqueIdentifier(Excludes[i]);
                        }
                        else
                        {
                            Response = this[Index];
                        }
                        if (Response != null)
                        {
                            Response.IsSelected = false;
                        }
                    }
                }
                else if (ExcludedItems == XML_EXCLUDE_ALL)
                {
                    for (int j = 0; j < Count; j++)
                    {
                        this[j].IsSelected = false;
                    }
                }
                if (XmlResponses != null)
                {
                    // Item nodes without a Responses attribute get generated negative entry codes
                    // below -1000.
                    int dependedID = -1000;
                    for (int k = 0; k < XmlResponses.ChildNodes.Count; k++)
                    {
                        XmlNode sinXmlMyResponse = XmlResponses.ChildNodes[k];
                        if (sinXmlMyResponse.Name != QuestionFactory.Response.XML_NAME_RESPONSE)
                        {
                            continue;
                        }
                        // Trace for two Items without a Responses attribute: the first takes
                        // ResponseID -1000 and moves dependedID to -1001, which becomes its entry
                        // code; the second gets "-1002". Such IDs are negative and neither -1 nor
                        // -2, so these Items create new responses.
                        int ResponseID = dependedID;
                        if (sinXmlMyResponse.Attributes["Responses"] != null)
                        {
                            ResponseID = Converter.ToInt(sinXmlMyResponse.Attributes["Responses"].Value);
                        }
                        else
                        {
                            dependedID--;
                        }
                        // A Special attribute overrides the position: Special="-2" targets the NA
                        // response.
                        if (sinXmlMyResponse.Attributes["Special"] != null)
                        {
                            ResponseID = Converter.ToInt(sinXmlMyResponse.Attributes["Special"].Value);
                        }
                        IResponse sinMyResponse = null;
                        // Responses="3" targets the fourth existing response by position.
                        if (ResponseID == -1 || ResponseID == -2)
                        {
                            sinMyResponse = GetFromUniqueIdentifier(ResponseID.ToString());
                        }
                        else if (ResponseID >= 0)
                        {
                            sinMyResponse = this[ResponseID];
                        }
                        bool sinIsNew = (sinMyResponse == null);
                        if (sinIsNew)
                        {
                            sinMyResponse = new Response();
                            // The entry code must be set before LoadFromAnalyseXml, which reports
                            // the problem and stops for a response whose entry code is empty.
                            sinMyResponse.EntryCode = dependedID.ToString();
                        }
                        sinMyResponse.LoadFromAnalyseXml(sinXmlMyResponse, ref Context, ref Report);
                        if (ExcludedItems == XML_EXCLUDE_ALL)
                        {
                            sinMyResponse.IsSelected = false;
                        }
                        if (sinIsNew)
                        {
                            // New responses are appended after the existing ones.
                            Add(sinMyResponse);
                        }
                    }
                }
            }

            /// <summary>
            /// Rebuilds the list from the import layout in XML order and builds the group tree from
            /// each Item's Indent attribute.
            /// </summary>
            private void LoadExplicitlyFromAnalyse(XmlNode XmlResponses, string ExcludedItems, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
            {
                if (XmlResponses == null)
                {
                    return;
                }
                IResponseCollection FakeList = new ResponseCollection();
                for (int i = 0; i < Count; i++)
                {
                    FakeList.Add(this[i]);
                }
                Clear();
                // Counters for generated entry codes: groups take -1001, -1002 and so on,
                // calculated items -10000, -10001 and so on. Each counter is moved before use, so
                // the first group gets "-1001".
                int dependedID = -1000;
                int dependedCalculatedID = -9999;
                int sinIndentPrevious = 0;
                // Stack of EntryCodes of open groups; the top is the group that receives indented
                // items. A group is pushed after it is read, so the items indented under it must
                // follow it directly. The stack is popped only when the indent goes down, one
                // level per step.
                System.Collections.Generic.Stack<string> sinPrevious = new Stack<string>();
                for (int j = 0; j < XmlResponses.ChildNodes.Count; j++)
                {
                    XmlNode sinXmlMyResponse = XmlResponses.ChildNodes[j];
                    if (sinXmlMyResponse.Name != Response.XML_NAME_RESPONSE)
                    {
                        continue;
                    }
                    // -999999 marks an Item with no position. It is neither -1, -2 nor zero or
                    // more, so it never matches an existing response.
                    int ResponseID = -999999;
                    eResponseType type = eResponseType.Default;
                    if (sinXmlMyResponse.Attributes["Responses"] != null)
                    {
                        ResponseID = Converter.ToInt(sinXmlMyResponse.Attributes["Responses"].Value);
                    }
                    else if (sinXmlMyResponse.Attributes["Type"] != null)
                    {
                        // Type is read here only when no Responses attribute is present.
                        // Response.LoadFromAnalyseXml reads Type again from the same node.
                        type = (eResponseType)Converter.ToInt(sinXmlMyResponse.Attributes["Type"].Value);
                        if (type == eResponseType.Group)
                        {
                            dependedID--;
                        }
                        else if (type == eResponseType.Calculated)
                        {
                            dependedCalculatedID--;
                        }
                    }
                    if (sinXmlMyResponse.Attributes["Special"] != null)
                    {
                        ResponseID = Converter.ToInt(sinXmlMyResponse.Attributes["Special"].Value);
                    }
                    IResponse sinMyResponse = null;
                    // Existing responses come from the copy, by entry code for -1 and -2 and by
                    // 0-based position otherwise.
                    if (ResponseID == -1 || ResponseID == -2)
                    {
                        sinMyResponse = FakeList.GetFromUniqueIdentifier(ResponseID.ToString());
                    }
                    else if (ResponseID >= 0)
                    {
                        sinMyResponse = FakeList[ResponseID];
                    }
                    // Only group and calculated responses get a generated entry code here.
                    // Response.LoadFromAnalyseXml stops at once for a response whose entry code is
                    // still empty.
                    if (sinMyResponse == null)
                    {
                        sinMyResponse = new Response();
                        if (type == eResponseType.Group)
                        { // dependedID is used as EntryCode of group responses 
                            sinMyResponse.EntryCode = dependedID.ToString();
                        }
                        else if (type == eResponseType.Calculated)
                        {// dependedCalculatedID is used as EntryCode of calculated responses 
                            sinMyResponse.EntryCode = dependedCalculatedID.ToString();
                        }
                    }
                    sinMyResponse.LoadFromAnalyseXml(sinXmlMyResponse, ref Context, ref Report);
                    if (ExcludedItems == XML_EXCLUDE_ALL)
                    {
                        sinMyResponse.IsSelected = false;
                    }
                    // Indent is the nesting depth; a missing attribute means top level.
                    int sinIndent = 0;
                    if (sinXmlMyResponse.Attributes["Indent"] != null)
                    {
                        sinIndent = Converter.ToInt(sinXmlMyResponse.Attributes["Indent"].Value);
                    }
                    // Pops one open group per level of decrease. After a group at indent 0 and a
                    // child at indent 1, an item at indent 0 pops the group and goes to the top
                    // level. An increase pops nothing.
                    for (int d = sinIndent; d < sinIndentPrevious && sinPrevious.Count > 0; d++)
                    {
                        sinPrevious.Pop();
                    }
                    // An indented item goes into the open group on top of the stack. The group is
                    // found by its entry code, even when it sits inside another group.
                    if (sinIndent > 0 && sinPrevious.Count > 0)
                    {
                        string sinCurrent = sinPrevious.Peek();
                        IResponse sinParent = GetFromUniqueIdentifier(sinCurrent);
                        sinMyResponse.ParentResponse = sinParent;
                        // Adding to the group's child collection sets ParentResponse again, to the
                        // group owning that collection, and gives the item the group's sharing
                        // object.
                        sinParent.Responses.Add(sinMyResponse);
                    }
                    else
                    {
                        // Indent 0, or an indent with no open group, adds the item at the top
                        // level.
                        Add(sinMyResponse);
                    }
                    sinIndentPrevious = sinIndent;
                    // Only groups are pushed, and only after the item has been placed, so a group
                    // can itself be indented inside an earlier group.
                    if (sinMyResponse.Type == eResponseType.Group)
                    { // We expect that group is just below
                        sinPrevious.Push(sinMyResponse.EntryCode);
                    }
                }
            }

            /// <summary></summary>
            public IResponseSharing SharingProperties
            {
                get
                {
                    return m_MyResponseSharing;
                }
                set
                {
                    // Setting the sharing object pushes it to every item, and each Response passes
                    // it on to its child collection, so the whole tree ends up with the same
                    // instance.
                    m_MyResponseSharing = value;
                    IEnumerator<IResponse> i = GetEnumerator();
                    while (i.MoveNext())
                    {
                        i.Current.SharingProperties = m_MyResponseSharing;
                    }
                }
            }

            /// <summary></summary>
            public ProfileItems ToAVSProfileItems(eXTabProfileLocation Location)
            {
                // Uses the default caption type, so responses carry their plain captions.
                return ToAVSProfileItems(Location, eAVSProfileResponseCaptionType.Default);
            }

            /// <summary></summary>
            public ProfileItems ToAVSProfileItems(eXTabProfileLocation Location, eAVSProfileResponseCaptionType CaptionType)
            {
                ProfileItems result = new ProfileItems();
                for (int i = 0; i < Count; i++)
                {
                    // Responses with an empty shortcut take this collection's sharing object
                    // before conversion, so their captions know which question they belong to.
                    if (this[i].SharingProperties.QuestionShortcut.Length == 0)
                    {
                        this[i].SharingProperties = this.SharingProperties;
                    }
                    // Groups convert their children recursively inside ToAVSProfileItem.
                    result.Add(this[i].ToAVSProfileItem(Location, CaptionType));
                }
                return result;
            }

            #endregion

            #region ICollectionBase Members
            /// <summary></summary>
            public override void Add(IResponse item)
            {
                // Every added response is bound to this collection's sharing object and parent.
                // Adding the same response to another collection rebinds it there.
                IResponse Response = (IResponse)item;
                Response.SharingProperties = this.SharingProperties;
                Response.ParentResponse = m_MyParentResponse;
                base.Add(Response);
            }
            /// <summary></summary>
            public override void Insert(int Index, IResponse Item)
            {
                // Insert binds the response the same way Add does.
                IResponse Response = (IResponse)Item;
                Response.SharingProperties = this.SharingProperties;
                Response.ParentResponse = m_MyParentResponse;
                base.Insert(Index, Response);
            }
            /// <summary>Update an IResponse (Item), the response is searched
            /// in sub-level and in-level items </summary>
            public override bool Update(IResponse Item)
            {
                // The response is first looked up at this level. When found, the entry at that
                // index is replaced by Item and bound to this collection.
                int Index = GetIndex(Item);
                if (Index != -1)
                {
                    IResponse newResponse = Item;
                    newResponse.ParentResponse = m_MyParentResponse;
                    newResponse.SharingProperties = this.SharingProperties;
                    this[Index] = newResponse;
                    return true;
                }
                // Otherwise each group's child list is searched in turn, and the first group that
                // accepts the update ends the search. False means no level holds the response.
                IEnumerator<IResponse> i = GetEnumerator();
                while (i.MoveNext())
                {
                    if (i.Current.Type != eResponseType.Group)
                    {
                        continue;
                    }

                    if (i.Current.Responses.Update(Item))
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary></summary>
            public override IResponse GetFromUniqueIdentifier(string UniqueIdentifier)
            {
                // Looks at this level first, then inside groups depth-first. A nested response is
                // returned only when no top-level response carries the identifier, and the first
                // match in list order wins.
                IResponse Response = base.GetFromUniqueIdentifier(UniqueIdentifier);
                if (Response == null)
                {
                    IEnumerator<IResponse> i = GetEnumerator();
                    while (i.MoveNext())
                    {
                        if (i.Current.Type != eResponseType.Group)
                        {
                            continue;
                        }
                        Response = i.Current.Responses.GetFromUniqueIdentifier(UniqueIdentifier);
                        if (Response != null)
                        {
                            return Response;
                        }
                    }
                }
                return Response;
            }
            #endregion

            #region ICloneable<IResponseCollection> Members

            /// <summary></summary>
            public IResponseCollection Clone()
            {
                // A clone with no parent response, as used for a question's top-level list.
                return Clone(null);
            }

            /// <summary></summary>
            public IResponseCollection Clone(IResponse ParentResponse)
            {
                // Responses are cloned deeply, child lists included, with ParentResponse as their
                // parent.
                ResponseCollection result = new ResponseCollection();
                IEnumerator<IResponse> Enumerator = GetEnumerator();
                while (Enumerator.MoveNext())
                {
                    result.Add(Enumerator.Current.Clone(ParentResponse));
                }
                result.m_MyLastException = this.m_MyLastException;
                result.m_MyParentResponse = ParentResponse;
                // A cloned sharing object, so the copy's shortcut can change without touching the
                // original.
                if (m_MyResponseSharing != null)
                {
                    result.m_MyResponseSharing = m_MyResponseSharing.Clone();
                }
                return result;
            }

            #endregion

            #region IJSONTransformableVerbosable Members



            /// <summary></summary>
            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                // Each response's JSON is appended through JSONBuilder in list order.
                JSONBuilder sbResult = new JSONBuilder();
                foreach (IResponse Response in this)
                {
                    sbResult.Append(Response.ToJSON(JSONSettings));
                }
                return sbResult.ToString();
            }

            /// <summary></summary>
            public string ToJSON(bool verbose)
            {
                // Settings as for questions: default adaptor, given verbosity and ShortCaption as
                // caption type.
                return ToJSON(new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, eCaptionType.ShortCaption, false, false));
            }

            /// <summary></summary>
            public string ToJSON()
            {
                return ToJSON(false);
            }

            #endregion

            #region ICollectionBase Members

            /// <summary></summary>
            public System.Exception LastException
            {
                // Set only by LoadFromQuestion on failure, and carried over by Clone.
                get { return m_MyLastException; }
            }

            #endregion
        }

        /*===========================================================*/
        /// <Class>
        /// <Summary>Question Class ([REF SDD]), This particular class is firstly used to store calculated responses</Summary>
        /// </Class>
        /*===========================================================*/
        [Serializable]
        private class Question : Item, IQuestion
        {
            /// <summary></summary>
            public const string XML_NAME_QUESTION = "Question";
            /// <summary>
            /// Attribute names of the stored Question element. WasChange marks a response list
            /// whose structure differs from the survey.
            /// </summary>
            private const string XML_ATT_KEY = "Key";
            private const string XML_ATT_SHORTCUT = "Shortcut";
            private const string XML_ATT_CAPTION = "Caption";
            private const string XML_ATT_EXCLUDED_ITEMS = "ExcludedItems";
            private const string XML_ATT_STRUCTURE_CHANGE = "WasChange";

            /// <summary>
            /// Id used until Refresh resolves one. Refresh treats it as having no id.
            /// </summary>
            private const int UNDEFINED_QUESTION_ID = -1;
            /// <summary></summary>
            public Question()
                : base()
            { }

            /// <summary></summary>
            public Question(XmlNode MyNode, IXTabDefinitionContext Context)
                : base()
            {
                // Loads the stored layout, where the question's values are attributes.
                LoadXml(MyNode, Context);
            }

            /// <summary></summary>
            public Question(XmlNode MyNode, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
                : base()
            {
                LoadXml(MyNode, ref Context, ref Report);
            }

            private void LoadXml(XmlNode MyNode, IXTabDefinitionContext Context)
            {
                // IsNodeAcceptable also stores the Key attribute, so a rejected node that has a
                // Key still leaves it set.
                if (!IsNodeAcceptable(MyNode))
                {
                    return;
                }
                XmlAttributeCollection MyAttributeCollection = MyNode.Attributes;
                // Shortcut exists at this point because IsNodeAcceptable checked it.
                m_strShortcut = MyAttributeCollection[XML_ATT_SHORTCUT].Value;
                if (MyAttributeCollection[XML_ATT_CAPTION] != null)
                {
                    m_strShortCaption = MyAttributeCollection[XML_ATT_CAPTION].Value;
                }
                bool StructureChange = false;
                if (MyAttributeCollection[XML_ATT_STRUCTURE_CHANGE] != null)
                {
                    // WasChange selects the rebuild path in ResponseCollection.LoadFromXml.
                    StructureChange = Converter.ToBoolean(MyAttributeCollection[XML_ATT_STRUCTURE_CHANGE].Value);
                }
                string sinStrExcludedItems = string.Empty;
                if (MyAttributeCollection[XML_ATT_EXCLUDED_ITEMS] != null)
                {
                    sinStrExcludedItems = MyAttributeCollection[XML_ATT_EXCLUDED_ITEMS].Value;
                }
                XmlNode Items = null;
                XmlNode QuestionSettings = null;
                XmlNode sinLSWU = null;
                XmlNode sinFormat = null;
                // Child elements are only located here and applied after Refresh. When an element
                // name repeats, the last one wins.
                foreach (XmlNode sinXmlNode in MyNode.ChildNodes)
                {
                    if (sinXmlNode.Name == QuestionFactory.QuestionSettings.XML_NAME_QUESTION_SETTINGS)
                    {
                        QuestionSettings = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == Response.XML_NAME_RESPONSE_COLLECTION)
                    {
                        Items = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == "Format")
                    {
                        sinFormat = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == "LSWU")
                    {
                        sinLSWU = sinXmlNode;
                    }
                }
                // Refresh must run before the responses are loaded. For a closed question it fills
                // the list from the survey, and the stored Items and exclusions are then applied
                // to that list.
                Refresh();
                // Items may be null. With an unchanged structure only the exclusions are applied;
                // on the rebuild path the list stays as Refresh left it.
                m_arrResponses.LoadFromXml(Items, sinStrExcludedItems, StructureChange, Context);
                // A missing QuestionSettings element keeps the default settings.
                if (QuestionSettings != null)
                {
                    m_MySettings = new QuestionFactory.QuestionSettings(QuestionSettings);
                }
                if (sinLSWU != null)
                {
                    this.Properties = ItemPropertiesFactory.FromXml(sinLSWU, Context);
                }
                if (sinFormat != null)
                {
                    this.Formatting = ItemFormattingFactory.FromXml(sinFormat);
                }
            }

            private bool IsNodeAcceptable(XmlNode MyNode)
            {
                // Each failed check records the reason in LastException, and the question stays
                // unloaded.
                if (MyNode.Name != XML_NAME_QUESTION)
                {
                    m_MyLastException = new Exception("Incorrect name of node, the node 'Question' was awaited");
                    return false;
                }
                XmlAttributeCollection MyAttributeCollection = MyNode.Attributes;
                if (MyAttributeCollection[XML_ATT_KEY] == null)
                {
                    m_MyLastException = new Exception("Cannot load the question without attribute Key");
                    return false;
                }
                m_strKey = MyAttributeCollection[XML_ATT_KEY].Value;
                if (MyAttributeCollection[XML_ATT_SHORTCUT] == null)
                {
                    m_MyLastException = new Exception("Cannot load the question without attribute Shortcut");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Import layout: every value is a child element, unknown elements are reported, and
            /// the key is looked up from the shortcut rather than read.
            /// </summary>
            private void LoadXml(XmlNode MyNode, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
            {
                if (MyNode.Name != XML_NAME_QUESTION)
                {
                    Report.Append("Incorrect tag name. 'Question' is expected");
                    return;
                }
                // nodefault is passed as IsDifferentStructure. It starts true, an AllResponses
                // element sets it false, and a later Items element sets it true again, so element
                // order decides. AllResponses then Items rebuilds the list; Items then
                // AllResponses keeps it in place.
                bool nodefault = true;
                string sinStrExcludedItems = string.Empty;
                XmlNode Items = null;
                XmlNode sinLSWU = null;
                XmlNode sinFormat = null;
                foreach (XmlNode sinXmlNode in MyNode)
                {
                    if (sinXmlNode.Name == XML_ATT_SHORTCUT)
                    {
                        m_strShortcut = sinXmlNode.InnerText;
                        Report.AppendTitle("Import question " + m_strShortcut);
                    }
                    else if (sinXmlNode.Name == XML_ATT_CAPTION)
                    {
                        m_strShortCaption = sinXmlNode.InnerText;
                    }
                    else if (sinXmlNode.Name == "AllResponses")
                    {
                        nodefault = false;
                    }
                    else if (sinXmlNode.Name == "NR")
                    {
                        // NR and NA elements with a Visible attribute add -1 and -2 to the
                        // exclusions, whatever the attribute's value. With both present the list
                        // becomes "-1;-2".
                        if (sinXmlNode.Attributes != null && sinXmlNode.Attributes["Visible"] != null)
                        {
                            if (sinStrExcludedItems != string.Empty)
                            {
                                sinStrExcludedItems += ";";
                            }
                            sinStrExcludedItems += "-1";
                        }
                    }
                    else if (sinXmlNode.Name == "NA")
                    {
                        if (sinXmlNode.Attributes != null && sinXmlNode.Attributes["Visible"] != null)
                        {
                            if (sinStrExcludedItems != string.Empty)
                            {
                                sinStrExcludedItems += ";";
                            }
                            sinStrExcludedItems += "-2";
                        }
                    }
                    else if (sinXmlNode.Name == "Format")
                    {
                        sinFormat = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == "LSWU")
                    {
                        sinLSWU = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == Response.XML_NAME_RESPONSE_COLLECTION)
                    {
                        Items = sinXmlNode;
                        nodefault = true;
                    }
                    else if (sinXmlNode.Name == "Exclude")
                    {
                        // Exclude elements append their text, ';'-separated.
                        // <Exclude>0</Exclude><Exclude>3</Exclude> gives "0;3", positions as read
                        // by LoadImplicitlyFromAnalyse.
                        if (sinStrExcludedItems != string.Empty)
                        {
                            sinStrExcludedItems += ";";
                        }
                        sinStrExcludedItems += sinXmlNode.InnerText;
                    }
                    else
                    {
                        Report.Append("The node '" + sinXmlNode.Name + "' under Question is not supported.");
                    }
                }
                // Without a shortcut, or when the shortcut maps to no key, loading stops after the
                // report entry and the question keeps its defaults.
                if (m_strShortcut == string.Empty)
                {
                    Report.Append("The shortcut of question is not defined");
                    return;
                }
                // The shortcut is resolved against the survey current in AppContext. A calculated
                // question yields a "-1|" key here.
                string sinStrkey = QuestionFactory.GetQuestionKeyByShortcut(m_strShortcut);
                if (sinStrkey == string.Empty)
                {
                    Report.Append("Cannot retrieve the question using the shortcut '" + m_strShortcut + "'");
                    return;
                }
                m_strKey = sinStrkey;
                // As in LoadXml, Refresh fills the response list before the imported items are
                // applied to it.
                Refresh();
                m_arrResponses.LoadFromAnalyseXml(Items, sinStrExcludedItems, nodefault, ref Context, ref Report);
                // Settings come from the attributes of the Question element itself.
                m_MySettings = new QuestionSettings(MyNode, ref Report);
                if (sinLSWU != null)
                {
                    this.Properties = ItemPropertiesFactory.FromXml(sinLSWU, ref Context, ref Report);
                }
                if (sinFormat != null)
                {
                    this.Formatting = ItemFormattingFactory.FromXml(sinFormat);
                }

            }

            #region IQuestion Members
            private int m_nId = UNDEFINED_QUESTION_ID;
            /// <summary></summary>
            public int Id
            {
                get { return m_nId; }
                set { m_nId = value; }
            }

            private string m_strKey = string.Empty;
            /// <summary></summary>
            public string Key
            {
                get { return m_strKey; }
                set { m_strKey = value; }
            }

            private string m_strShortcut = string.Empty;
            /// <summary></summary>
            public string Shortcut
            {
                get { return m_strShortcut; }
                set
                {
                    m_strShortcut = value;
                    // The shortcut is also written to the response list's sharing object, which
                    // the responses share, so response captions follow the new shortcut.
                    m_arrResponses.SharingProperties.QuestionShortcut = m_strShortcut;
                }
            }

            private string m_strLongCaption = string.Empty;
            /// <summary></summary>
            public string LongCaption
            {
                get { return m_strLongCaption; }
                set { m_strLongCaption = value; }
            }

            /// <summary>
            /// Caption as read from the survey. WasRenamed and GetAVSCaption compare ShortCaption
            /// against it, and JSON uses it as the main caption.
            /// </summary>
            private string m_strOriginalShortCaption = string.Empty;

            private string m_strShortCaption = string.Empty;
            /// <summary></summary>
            public string ShortCaption
            {
                get { return m_strShortCaption; }
                set { m_strShortCaption = value; }
            }

            private int m_nIndent;
            /// <summary></summary>
            public int Indent
            {
                get { return m_nIndent; }
                set { m_nIndent = value; }
            }

            private int m_nLevel;
            /// <summary></summary>
            public int Level
            {
                get { return m_nLevel; }
                set { m_nLevel = value; }
            }

            private string m_strHierarchicalLevelKey = string.Empty;
            /// <summary></summary>
            public string HierarchicalLevelKey
            {
                get { return m_strHierarchicalLevelKey; }
                set { m_strHierarchicalLevelKey = value; }
            }

            private string m_strQuestionsInLoop = string.Empty;
            /// <summary></summary>
            public string QuestionsInLoop
            {
                get { return m_strQuestionsInLoop; }
                set { m_strQuestionsInLoop = value; }
            }

            private eQuestionType m_nType;
            /// <summary></summary>
            public eQuestionType Type
            {
                get { return m_nType; }
                set { m_nType = value; }
            }

            private string m_strRemoveInPackage = string.Empty;
            /// <summary></summary>
            public string RemoveInPackage
            {
                get { return m_strRemoveInPackage; }
                set { m_strRemoveInPackage = value; }
            }

            private IQuestionCollection m_SubQuestions;
            /// <summary></summary>
            public IQuestionCollection SubQuestions
            {
                get
                {
                    // Created on first read, so SubQuestions never returns null. Clone copies the
                    // list only when it has been created.
                    if (m_SubQuestions == null)
                    {
                        m_SubQuestions = new QuestionCollection();
                    }
                    return m_SubQuestions;
                }
                set { m_SubQuestions = value; }
            }

            /// <summary>
            /// Filled by Refresh for closed questions and then edited by the XML loaders.
            /// </summary>
            private IResponseCollection m_arrResponses = new ResponseCollection();
            /// <summary></summary>
            public IResponseCollection Responses
            {
                get { return m_arrResponses; }
                set { m_arrResponses = value; }
            }

            private IQuestionSettings m_MySettings = new QuestionSettings();
            /// <summary></summary>
            public IQuestionSettings Settings
            {
                get { return m_MySettings; }
                set { m_MySettings = value; }
            }

            private ICalculatedQuestion m_MyCalculatedQuestion;
            /// <summary></summary>
            public ICalculatedQuestion CalculatedQuestion
            {
                get
                {
                    return m_MyCalculatedQuestion;
                }
                set
                {
                    m_MyCalculatedQuestion = value;
                }
            }

            /// <summary>
            /// Not serialized, so a deserialized question carries no last error.
            /// </summary>
            [NonSerialized]
            private Exception m_MyLastException;
            /// <summary></summary>
            public Exception LastException
            {
                get { return m_MyLastException; }
            }

            /// <summary></summary>
            public bool Refresh()
            {
                // Fills what is missing from the analysis control. Each failure stores a message
                // in LastException and returns false, leaving the fields already set as they are.
                Analyse m_MySyvonixVistaCtrl = AppContext.GetSyvonixVistaCtrl();
                if (m_MySyvonixVistaCtrl == null)
                {
                    m_MyLastException = new System.Exception(@"Cannot init the SyvonixVistaCtrl");
                    return false;
                }
                // A key takes precedence: it gives the Id, and a returned -1 counts as failure.
                // Without a key, a known Id gives the key. With neither, the calls below run with
                // Id -1.
                if (m_strKey != string.Empty)
                {
                    object sinMyQuestionId = null;
                    m_MySyvonixVistaCtrl.GetQuestionFromKey(m_strKey, out sinMyQuestionId);
                    if (sinMyQuestionId == null)
                    {
                        m_MyLastException = new Exception(string.Format("Cannot obtain the id of question using his key [key:{0}]", m_strKey));
                        return false;
                    }
                    m_nId = Converter.ToInt(sinMyQuestionId.ToString());
                    if (m_nId == UNDEFINED_QUESTION_ID)
                    {
                        m_MyLastException = new Exception(string.Format("Cannot obtain the id of question using his key [key:{0}]", m_strKey));
                        return false;
                    }
                }
                else if (m_nId != UNDEFINED_QUESTION_ID)
                {
                    object sinMyKeyQuestion = null;
                    m_MySyvonixVistaCtrl.GetKeyFromQuestion(m_nId, out sinMyKeyQuestion);
                    if (sinMyKeyQuestion == null)
                    {
                        m_MyLastException = new Exception(string.Format("Cannot obtain the key of question using his id [id:{0}]", m_nId));
                        return false;
                    }
                    m_strKey = sinMyKeyQuestion.ToString();
                }
                // A shortcut already set, for example from XML, is kept.
                if (m_strShortcut == string.Empty)
                {
                    m_strShortcut = m_MySyvonixVistaCtrl.GetQuestionShortcut(m_nId);
                    if (m_strShortcut == null || m_strShortcut == string.Empty)
                    {
                        m_MyLastException = new Exception(string.Format("Cannot obtain the shortcut of question using his id [id:{0} key:{1}]", m_nId, m_strKey));
                        return false;
                    }
                }
                // Captions and type are fetched for chapters or while no short caption is set.
                // Otherwise this block is skipped, and the type keeps its current value.
                if (m_nType == eQuestionType.Chapter ||
                    m_strShortCaption == string.Empty)
                {
                    // The caption call is skipped once both the original and the long caption are
                    // known.
                    if (m_strOriginalShortCaption == string.Empty ||
                        m_strLongCaption == string.Empty)
                    {
                        string sinCaption = string.Empty;
                        string sinShortCaption = string.Empty;
                        string sinOriginalShortCaption = string.Empty;
                        m_MySyvonixVistaCtrl.GetQuestionCaptions(m_nId, out sinShortCaption, out sinCaption, out sinOriginalShortCaption);
                        m_strOriginalShortCaption = sinOriginalShortCaption;
                        // Fallbacks: an empty original caption takes the short caption, and so
                        // does an empty long caption. Short "Age" with long and original empty
                        // gives original "Age" and long "Age".
                        if (m_strOriginalShortCaption == string.Empty)
                        {
                            m_strOriginalShortCaption = sinShortCaption;
                        }
                        m_strLongCaption = sinCaption;
                        if (m_strLongCaption == string.Empty)
                        {
                            m_strLongCaption = sinShortCaption;
                        }
                    }
                    object sinDataType = null;
                    object sinMyLongCaption = null;
                    object sinMyShortCaption;
                    m_MySyvonixVistaCtrl.GetQuestionInformation(m_nId, out sinMyLongCaption, out sinMyShortCaption, out sinDataType);
                    if (sinDataType == null || sinMyLongCaption == null || sinMyShortCaption == null)
                    {
                        m_MyLastException = new Exception(string.Format("Cannot obtain the informations of question [id:{0} key:{1}]", m_nId, m_strKey));
                        return false;
                    }
                    // The data type reported by the control becomes the question type, which
                    // IsClosed reads.
                    m_nType = (eQuestionType)Converter.ToInt(sinDataType.ToString());
                    // If still empty, the long caption from the information call becomes the
                    // original caption. An empty ShortCaption then starts as the original caption.
                    if (m_strOriginalShortCaption == string.Empty)
                    {
                        m_strOriginalShortCaption = sinMyLongCaption.ToString();
                    }
                    if (m_strShortCaption == string.Empty)
                    {
                        m_strShortCaption = m_strOriginalShortCaption;
                    }
                }
                // A closed question gets the shortcut on its responses and, when its list is
                // empty, loads it from the survey with the display filters. A list already filled
                // is left as it is.
                if (IsClosed())
                {
                    m_arrResponses.SharingProperties.QuestionShortcut = m_strShortcut;
                    if (m_arrResponses.Count == 0)
                    {
                        m_arrResponses.LoadFromQuestion(this, false);
                    }
                }
                return true;
            }

            /// <summary>Initializes the reponse distribution of this question.</summary>
            /// <remarks>Runs a simple flat count using the Closed question. Then sets the distribution corresponding to every possible
            /// answer.</remarks>
            /// <returns>Success/Failure of the task.</returns>
            public bool InitResponsesDistribution()
            {
                if (!IsClosed()) // No point in flat counting not closed questions...
                {
                    m_MyLastException = new Exception("InitResponsesDistribution must be call on close question.");
                    return false;
                }
                // Initialize the ProfileQuestion.
                ProfileQuestion pfq = new ProfileQuestion();
                // A one-question profile built with entry codes as captions, so the row captions
                // of the result can be matched back to responses through GetFromUniqueIdentifier,
                // whose identifier is the entry code.
                pfq.nQuestion = m_nId;
                pfq.strCaption = m_strShortCaption;
                m_arrResponses.SharingProperties = new ResponseSharing(m_strShortcut);
                pfq.Items.CopyObject(m_arrResponses.ToAVSProfileItems(eXTabProfileLocation.Rows, eAVSProfileResponseCaptionType.EntryCode));
                // Initialize the XTab.
                IAnalyse crtlAVS = AppContext.GetSyvonixVistaCtrl();
                if (crtlAVS == null)
                {
                    m_MyLastException = new Exception("Cannot init SyvonixVistaCtrl");
                    return false;
                }
                CrossTabDef Def = new CrossTabDef();
                Def.Rows.Questions.Add(pfq);
                // All totals and titles are switched off except the question total, so the table
                // has the caption column and one value column. The check for two columns below
                // relies on this.
                Def.MergeOptions.isBreakAccordingToLayout = (short)0;
                Def.MergeOptions.isShowCalcCaption = (short)0;
                Def.MergeOptions.isShowQuestionCaptionRow = (short)0;
                Def.MergeOptions.isShowTitle = (short)0;
                Def.MergeOptions.isTotalColumn = (short)0;
                Def.MergeOptions.isTotalEdge = (short)0;
                Def.MergeOptions.isTotalRow = (short)0;
                Def.MergeOptions.isTotalQuestion = (short)1; // Only retrieve the total distribution.
                Def.MergeOptions.isTotalQuestionBefore = (short)1; // Only retrieve the total distribution.
                // A flat count gives the number of cases for each response.
                ICalculation calc = CalculationFactory.GetCalculation(CalculationFactory.CALC_FLAT_COUNT);
                Def.Calculations.Add(calc.ToAVSCalculation());
                // Run the XTab.
                object pDataSet = null;
                int nRes = crtlAVS.DoTables(Def, out pDataSet);
                if (nRes != 0)
                {
                    m_MyLastException = new Exception("Error '" + nRes + "' while running the flat count");
                    return false;
                }
                // Only the first table of the returned data set is read.
                object[] tabs = (object[])pDataSet;
                if (tabs.Length == 0)
                {
                    m_MyLastException = new Exception("Cannot obtain the result of the cross-tab");
                    return false;
                }
                CrossTab Tab = (CrossTab)tabs[0];
                if (Tab.Cols != 2)
                {
                    m_MyLastException = new Exception("Too many columns for the distribution");
                    return false;
                }
                // Rows whose first cell is not a non-empty caption, or whose second cell is a
                // caption, are skipped. A row "3" | 120 sets Count 120 on the response with entry
                // code "3".
                for (int tabi = 0; tabi < Tab.Rows; tabi++)
                {
                    CrossTabCell Cell;
                    Tab.GetCell(tabi, 0, out Cell);
                    if (Cell.IsCaption() == 0 || Cell.strCaption == string.Empty) // Not a response row
                    {
                        continue;
                    }
                    // Response row.
                    CrossTabCell clSum;
                    Tab.GetCell(tabi, 1, out clSum);
                    if (clSum.IsCaption() != 0)
                    {
                        continue;
                    }
                    IResponse ans = (IResponse)m_arrResponses.GetFromUniqueIdentifier(Cell.strCaption);
                    if (ans == null)
                    {
                        continue;
                    }
                    ans.Count = clSum.dValue;
                    // Update writes the response back at whatever level of the tree holds it.
                    m_arrResponses.Update(ans);
                }
                return true;
            }

            /// <summary></summary>
            public ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation Location)
            {
                // Plain captions, not the AJAX form.
                return ToAVSProfileQuestion(Location, false);
            }

            /// <summary></summary>
            public ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation Location, bool IsAJAXSpecific)
            {
                // Refresh first, so Id, captions, type and responses are current.
                Refresh();
                eAVSProfileResponseCaptionType CaptionType = eAVSProfileResponseCaptionType.Default;
                if (IsAJAXSpecific)
                {
                    CaptionType = eAVSProfileResponseCaptionType.AJAXSpecific;
                }
                ProfileQuestion ReturnObj = new ProfileQuestion();
                ReturnObj.nQuestion = m_nId;
                bool Renamed = WasRenamed();
                ReturnObj.strCaption = GetAVSCaption(Location, CaptionType, Renamed);
                // isCustomCaption is 1 for a renamed question or an AJAX caption, 0 otherwise.
                ReturnObj.isCustomCaption = Converter.ToInt(Renamed || CaptionType == eAVSProfileResponseCaptionType.AJAXSpecific);
                if (IsClosed())
                {
                    // A new sharing object with the shortcut is set before conversion, so every
                    // response caption is built with this question's shortcut.
                    m_arrResponses.SharingProperties = new ResponseSharing(m_strShortcut);
                    ReturnObj.Items.CopyObject(m_arrResponses.ToAVSProfileItems(Location, CaptionType));
                }
                // Formatting, properties and settings are copied only when they differ from their
                // defaults.
                if (!Formatting.IsDefault())
                {
                    ReturnObj.Formatting.CopyObject(Formatting.ToAVSFormatting());
                }
                if (!Properties.IsDefault())
                {
                    ReturnObj.lswuRun.CopyObject(Properties.ToLSWURun());
                }
                // Any non-default setting copies all four values. ResponseFormat is not part of
                // the profile.
                if (!Settings.IsDefault())
                {
                    ReturnObj.nSortOptions = System.Convert.ToInt16(Settings.Sort);
                    ReturnObj.nAllowStatCalc = System.Convert.ToInt16(Settings.AllowStatisticCalculation);
                    ReturnObj.nNumericAggregation = System.Convert.ToInt16(Settings.Aggregation);
                    ReturnObj.isBreakTableAfter = Converter.ToInt(Settings.IsBreakAfter);
                }
                return ReturnObj;
            }

            /// <summary>
            /// A renamed question uses its own short caption. Otherwise, when the short caption
            /// still equals the survey's original, the survey's CaptionInProfile picks the
            /// shortcut, the long caption or, for any other value, the short caption. Original
            /// "Age", shortcut "Q5" and CaptionInProfile Shortcut give "Q5".
            /// </summary>
            private string GetAVSCaption(eXTabProfileLocation Location, eAVSProfileResponseCaptionType CaptionType, bool WasRenamed)
            {
                string Caption = string.Empty;
                if (WasRenamed)
                {
                    Caption = m_strShortCaption;
                }
                else
                {
                    Caption = m_strShortCaption;
                    if (m_strOriginalShortCaption == m_strShortCaption)
                    {
                        TalraRel survey = AppContext.GetSurvey();
                        // Without a survey the short caption is returned as it is, without the
                        // AJAX wrapping.
                        if (survey == null)
                        {
                            m_MyLastException = new Exception("Cannot initialize the caption of question because the survey is not find in the context");
                            return m_strShortCaption;
                        }
                        if (survey.CaptionInProfile == eCaptionType.Shortcut)
                        {
                            Caption = m_strShortcut;
                        }
                        else if (survey.CaptionInProfile == eCaptionType.LongCaption)
                        {
                            Caption = m_strLongCaption;
                        }
                    }
                }
                // The static helper applies the AJAX wrapping when asked; it has no response to
                // take an entry code from.
                return QuestionFactory.GetAVSCaption(Location, CaptionType, Caption, m_strShortcut, null);
            }

            /// <summary></summary>
            public bool IsClosed()
            {
                // The types listed first return true. All others, listed or not, return false.
                switch (m_nType)
                {
                    case eQuestionType.NumericDiscrete:
                    case eQuestionType.NumericIntervals:
                    case eQuestionType.Multiple:
                    case eQuestionType.Calculated:
                    case eQuestionType.Single:
                    case eQuestionType.Probability:
                    case eQuestionType.MultipleScaled:
                    case eQuestionType.LoopNumericDiscrete:
                    case eQuestionType.LoopNumericIntervals:
                    case eQuestionType.LoopMultiple:
                    case eQuestionType.LoopCalculated:
                    case eQuestionType.LoopSingle:
                    case eQuestionType.LoopMultipleScaled:
                    case eQuestionType.ClosedVariable:
                        return true;
                    case eQuestionType.Chapter:
                    case eQuestionType.Numeric:
                    case eQuestionType.Open:
                    case eQuestionType.LoopOpen:
                    case eQuestionType.NumericVariable:
                        return false;
                }
                return false;
            }

            /// <summary></summary>
            public string ToXml()
            {
                // Uses the default definition context from XTabFactory.
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                return ToXml(ref context);
            }

            /// <summary></summary>
            public string ToXml(ref IXTabDefinitionContext Context)
            {
                // A failed refresh gives an empty string, and QuestionCollection.ToXml then fails
                // as a whole.
                if (!Refresh())
                {
                    return string.Empty;
                }
                //
                // Get the raw question
                //
                IQuestion OriginalQuestion = QuestionFactory.GetQuestion();
                // A fresh question built from the same key provides the survey's own values, so
                // the XML holds only the differences from them.
                OriginalQuestion.Key = m_strKey;
                if (!OriginalQuestion.Refresh())
                {
                    m_MyLastException = new Exception(string.Format("Cannot refresh the original question [key:{0}]", m_strKey));
                    return string.Empty;
                }
                //
                // Create the xml
                //
                string sinStrShortcut = Converter.RemoveHTML(m_strShortcut);
                StringBuilder sbResult = new StringBuilder();
                sbResult.Append("<" + XML_NAME_QUESTION);
                sbResult.Append(" " + XML_ATT_KEY + @"=""" + m_strKey + @"""");
                sbResult.Append(" " + XML_ATT_SHORTCUT + @"=""" + sinStrShortcut + @"""");
                // The caption is written only when it matches none of the survey's short caption,
                // long caption or shortcut.
                if (m_strShortCaption != OriginalQuestion.ShortCaption &&
                    m_strShortCaption != OriginalQuestion.LongCaption &&
                    m_strShortCaption != OriginalQuestion.Shortcut)
                {
                    sbResult.Append(" " + XML_ATT_CAPTION + @"=""" + Converter.HTMLEncode(m_strShortCaption) + @"""");
                }

                bool isChange = false;
                bool isAddItems = false;
                string excludedItems = string.Empty;
                bool excludeAll = true;
                // A changed structure writes WasChange="1" and makes every response write itself
                // in full, since AllowToReturnEmptyString is then false.
                bool sinIsSameStructure = IsSameStructure(OriginalQuestion);
                if (!sinIsSameStructure)
                {
                    sbResult.Append(" " + XML_ATT_STRUCTURE_CHANGE + @"=""1""");
                    isChange = true;
                }
                StringBuilder sinSbItems = new StringBuilder();
                IEnumerator<IResponse> sinEnumerator = m_arrResponses.GetEnumerator();
                while (sinEnumerator.MoveNext())
                {
                    // Unselected responses are listed by entry code: entries 2 and 5 unselected
                    // give ExcludedItems="2;5".
                    if (!sinEnumerator.Current.IsSelected)
                    {
                        if (excludedItems != string.Empty)
                        {
                            excludedItems += ";";
                        }
                        excludedItems += sinEnumerator.Current.EntryCode;
                    }
                    else
                    {
                        excludeAll = false;
                    }

                    // Each response is compared with the survey response that has the same entry
                    // code. With an unchanged structure, an unchanged response writes nothing.
                    IResponse responseOri = OriginalQuestion.Responses.GetFromUniqueIdentifier(sinEnumerator.Current.UniqueIdentifier);
                    string temp = sinEnumerator.Current.ToXml(responseOri, sinIsSameStructure, ref Context);
                    if (temp != string.Empty)
                    {
                        isChange = true;
                        isAddItems = true;
                        sinSbItems.Append(temp);
                    }

                }
                // When no response is selected, the list is replaced by ExcludedItems="ALL" and
                // the item details are dropped. A question with no responses at all also ends
                // here.
                if (excludeAll)
                {
                    isChange = false;
                    isAddItems = false;
                    excludedItems = ResponseCollection.XML_EXCLUDE_ALL;
                }
                if (excludedItems != string.Empty)
                {
                    sbResult.Append(" " + XML_ATT_EXCLUDED_ITEMS + @"=""" + excludedItems + @"""");
                }
                // LSWU, format and settings each force an open element when non-empty. They are
                // written in that order, followed by Items.
                string sinStrLSWU = Properties.ToXml(ref Context);
                if (sinStrLSWU != string.Empty)
                {
                    isChange = true;
                }
                string sinStrFormatNode = Formatting.ToXml();
                if (sinStrFormatNode != string.Empty)
                {
                    isChange = true;
                }

                string sinSettingsNode = m_MySettings.ToXml();
                if (sinSettingsNode != string.Empty)
                {
                    isChange = true;
                }
                // With nothing beyond attributes to write, the element is self-closing.
                if (!isChange)
                {
                    sbResult.Append("/>");
                }
                else
                {
                    sbResult.Append(">");
                    sbResult.Append(sinStrLSWU);
                    sbResult.Append(sinStrFormatNode);
                    sbResult.Append(sinSettingsNode);
                    if (isAddItems)
                    {
                        sbResult.Append("<" + Response.XML_NAME_RESPONSE_COLLECTION + ">");
                        sbResult.Append(sinSbItems.ToString());
                        sbResult.Append("</" + Response.XML_NAME_RESPONSE_COLLECTION + ">");
                    }
                    sbResult.Append("</" + XML_NAME_QUESTION + ">");
                }
                return sbResult.ToString();
            }

            /// <summary>
            /// Compares only the top level: the same number of responses, the same entry codes in
            /// the same order, and the same child count for each. The children themselves are not
            /// compared.
            /// </summary>
            private bool IsSameStructure(IQuestion OriginalQuestion)
            {
                if (OriginalQuestion.Responses.Count != m_arrResponses.Count)
                {
                    return false;
                }
                for (int i = 0; i < OriginalQuestion.Responses.Count; i++)
                {
                    if (OriginalQuestion.Responses[i].Responses.Count != m_arrResponses[i].Responses.Count)
                    {
                        return false;
                    }
                    if (OriginalQuestion.Responses[i].EntryCode != m_arrResponses[i].EntryCode)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary></summary>
            public bool WasRenamed()
            {
                // Renamed means both captions are set and differ. Original "Age" with short "Age
                // group" is renamed; an empty short caption is not.
                return (m_strOriginalShortCaption != string.Empty && m_strShortCaption != string.Empty && m_strShortCaption != m_strOriginalShortCaption);
            }

            /// <summary></summary>
            public void SetUniqueIdentifier(string UniqueIdentifier)
            {
                // Used by QuestionCollection.Add to make duplicates unique. Once set, the key no
                // longer feeds the identifier.
                m_strUniqueIdentifier = UniqueIdentifier;
            }

            private string m_strUniqueIdentifier = string.Empty;

            private void RefreshUniqueIdentifier()
            {
                if (m_strUniqueIdentifier != string.Empty)
                {
                    return;
                }
                // An unset identifier is taken from Key on first read and then kept, so changing
                // Key afterwards does not change it.
                m_strUniqueIdentifier = Key;
            }
            /// <summary></summary>
            public string UniqueIdentifier
            {
                get
                {
                    RefreshUniqueIdentifier();
                    return m_strUniqueIdentifier;
                }
            }

            #endregion

            #region ICloneable<IQuestion> Members
            /// <summary></summary>
            public IQuestion Clone()
            {
                // Copies every field. Responses, settings, sub-questions, properties and
                // formatting are cloned, while the calculated question is shared.
                Question result = new Question();
                result.m_arrResponses = m_arrResponses.Clone();
                result.m_MyCalculatedQuestion = m_MyCalculatedQuestion;
                result.m_MyLastException = m_MyLastException;
                result.m_MySettings = m_MySettings.Clone();
                result.m_nId = m_nId;
                result.m_nIndent = m_nIndent;
                result.m_nLevel = m_nLevel;
                result.m_nType = m_nType;
                result.m_strHierarchicalLevelKey = m_strHierarchicalLevelKey;
                result.m_strKey = m_strKey;
                result.m_strLongCaption = m_strLongCaption;
                result.m_strOriginalShortCaption = m_strOriginalShortCaption;
                result.m_strQuestionsInLoop = m_strQuestionsInLoop;
                result.m_strRemoveInPackage = m_strRemoveInPackage;
                result.m_strShortCaption = m_strShortCaption;
                result.m_strShortcut = m_strShortcut;
                result.m_strUniqueIdentifier = m_strUniqueIdentifier;
                if (m_SubQuestions != null)
                {
                    result.m_SubQuestions = m_SubQuestions.Clone();
                }
                result.Properties = this.Properties.Clone();
                result.Formatting = this.Formatting.Clone();
                return result;
            }
            #endregion

            #region IJSONTransformableVerbosable Members



            /// <summary></summary>
            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                // GetJSONBuilder leaves the object open so callers can add fields; here it is
                // closed at once.
                JSONBuilder sbResult = GetJSONBuilder(JSONSettings);
                sbResult.CloseObject();
                return sbResult.ToString();
            }

            /// <summary></summary>
            public string ToJSON(bool verbose)
            {
                // Settings as for the collection: default adaptor, given verbosity and
                // ShortCaption as caption type.
                JSONQuestionSettings JSONSettings = new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, eCaptionType.ShortCaption, false, false);
                return ToJSON(JSONSettings);
            }

            /// <summary></summary>
            public string ToJSON()
            {
                return ToJSON(false);
            }


            /// <summary></summary>
            public JSONBuilder GetJSONBuilder(JSONQuestionSettings JSONSettings)
            {
                JSONBuilder sbResult = new JSONBuilder();
                sbResult.OpenObject();
                // A question with a calculated question attached reports the calculated question's
                // Id instead of its own.
                int questionId = Id;
                if (CalculatedQuestion != null)
                {
                    questionId = CalculatedQuestion.Id;
                }
                sbResult.Append("id", questionId);
                sbResult.Append("key", Key);
                sbResult.Append("shortcut", Shortcut);
                // The main caption is the shortcut, the original short caption (not the renamed
                // one) or the long caption, chosen by CaptionType. A blank result falls back to
                // the original short caption, then the long caption, then the shortcut;
                // LongCaption requested but blank, with original "Age", gives "Age".
                string caption = string.Empty;
                if (JSONSettings.CaptionType == eCaptionType.Shortcut)
                {
                    caption = Shortcut;
                }
                else if (JSONSettings.CaptionType == eCaptionType.ShortCaption)
                {
                    // Default
                    caption = m_strOriginalShortCaption;
                }
                else if (JSONSettings.CaptionType == eCaptionType.LongCaption)
                {
                    caption = LongCaption;
                }
                caption = (caption.Trim() != string.Empty ? caption : (m_strOriginalShortCaption.Trim() != string.Empty ? m_strOriginalShortCaption : (LongCaption.Trim() != string.Empty ? LongCaption : Shortcut)));
                sbResult.Append("caption", caption);
                sbResult.Append("type", (int)Type);
                JSONBuilder sbProperties = new JSONBuilder();
                sbProperties.OpenObject();
                // A second caption, chosen by DimensionCaptionType, goes into properties only when
                // non-blank and different. Original "Age" renamed "Age group", with ShortCaption
                // for both, gives caption "Age" and properties.caption "Age group".
                string customCaption = caption;
                if (JSONSettings.DimensionCaptionType == eCaptionType.Shortcut)
                {
                    customCaption = Shortcut;
                }
                else if (JSONSettings.DimensionCaptionType == eCaptionType.LongCaption)
                {
                    customCaption = LongCaption;
                }
                else if (JSONSettings.DimensionCaptionType == eCaptionType.ShortCaption) // Default
                {
                    customCaption = ShortCaption;
                }
                if (customCaption.Trim() != string.Empty && customCaption != caption)
                {
                    sbProperties.Append("caption", customCaption);
                }
                // With ShowProperties, each formatting and settings value is written only when it
                // differs from a new CSSFont or QuestionSettings, so default values are left out.
                if (JSONSettings.ShowProperties)
                {
                    sbProperties.Append(Properties, eJSONItemPropertyCompare.DefaultValue);
                    IFont thedefault = new CSSFont();
                    if (Formatting.isBold != thedefault.isBold)
                    {
                        sbProperties.Append("bold", Formatting.isBold);
                    }
                    if (Formatting.isItalic != thedefault.isItalic)
                    {
                        sbProperties.Append("italic", Formatting.isItalic);
                    }
                    if (Formatting.isUnderline != thedefault.isUnderline)
                    {
                        sbProperties.Append("underline", Formatting.isUnderline);
                    }
                    if (Formatting.HexaForeColor != thedefault.HexaForeColor)
                    {
                        sbProperties.Append("foreColor", Formatting.HexaForeColor);
                    }
                    if (Formatting.HexaBackColor != thedefault.HexaBackColor)
                    {
                        sbProperties.Append("backColor", Formatting.HexaBackColor);
                    }
                    IQuestionSettings thesetting = new QuestionSettings();
                    if (Settings.Sort != thesetting.Sort)
                    {
                        sbProperties.Append("sort", Settings.Sort);
                    }
                    if (Settings.AllowStatisticCalculation != thesetting.AllowStatisticCalculation)
                    {
                        sbProperties.Append("statistic", Settings.AllowStatisticCalculation);
                    }
                    if (Settings.Aggregation != thesetting.Aggregation)
                    {
                        sbProperties.Append("aggregation", Settings.Aggregation);
                    }
                    if (Settings.IsBreakAfter != thesetting.IsBreakAfter)
                    {
                        sbProperties.Append("breakAfter", Settings.IsBreakAfter);
                    }
                }
                sbProperties.CloseObject();
                // The properties object is written only when something was added to it.
                if (!sbProperties.IsEmpty)
                {
                    sbResult.Append("properties", sbProperties.ToString(), false);
                }
                // Responses appear only in verbose mode, and sub-questions only in recursive mode
                // when there are any.
                if (JSONSettings.Verbose)
                {
                    sbResult.Append("responses", Responses.ToJSON(JSONSettings), false);
                }
                if (JSONSettings.Recursive && SubQuestions != null && SubQuestions.Count > 0)
                {
                    sbResult.Append("children", SubQuestions.ToJSON(JSONSettings), false);
                }
                return sbResult;
            }

            #endregion
        }

        #endregion

        #region Response definition

        /*===========================================================*/
        /// <Class>
        /// <Summary>This class is used to create show/hide/label on a specific question</Summary>
        /// <Date>2013/02/24</Date>
        /// </Class>
        /*===========================================================*/

        [Serializable]
        private class ResponseSettings : IResponseSettings
        {
            /// <summary></summary>
            public const string XML_NAME_RESPONSE_SETTINGS = @"ItemSettings";
            /// <summary>
            /// Attribute names of the ItemSettings element, shared by LoadXml and ToXml.
            /// </summary>
            private const string XML_ATT_VALUE = @"Value";
            private const string XML_ATT_SORT = @"Sort";
            private const string XML_ATT_MOVETOEND = @"MoveToEnd";
            private const string XML_ATT_SHOW_COUNT = "ShowCount";
            private const string XML_ATT_SHOW_PERCENTAGE = "ShowPerc";
            private const string XML_ATT_SHOW_OTHER = "ShowOther";
            private const string XML_ATT_BREAK_AFTER = "BreakAfter";
            private const string XML_ATT_EMPTY_ROW_AFTER = "EmptyRowAfter";
            private const string XML_ATT_TOTAL_IN_COLSIG = "TotalInColSig";
            private const string XML_ATT_RANKING = "Ranking";
            private const string XML_ATT_WIDTH = "Width";
            private const string XML_ATT_HEIGHT = "Height";
            private const string XML_ATT_SPECIAL_VALUE = "SpecialValue";
            private const string XML_ATT_MIN = "Min";
            private const string XML_ATT_MAX = "Max";
            private const string XML_ATT_INCLUDE_MIN = "InclMin";
            private const string XML_ATT_INCLUDE_MAX = "InclMax";
            private const string XML_ATT_PERCENTAGE_ON_BASE = "PercOnBase";
            private const string XML_ATT_APPEAR_AS_CALCULATION = "AppearAsCalc";

            /// <summary></summary>
            public ResponseSettings()
                : base()
            { }

            /// <summary></summary>
            public ResponseSettings(XmlNode MyNode)
                : base()
            {
                // Reads from an ItemSettings element.
                LoadXml(MyNode);
            }

            private void LoadXml(XmlNode MyNode)
            {
                // Any other element leaves every value at its default. Only attributes that are
                // present are applied.
                if (MyNode.Name != XML_NAME_RESPONSE_SETTINGS)
                {
                    return;
                }
                XmlAttributeCollection MyAttributeCollection = MyNode.Attributes;
                if (MyAttributeCollection[XML_ATT_VALUE] != null)
                {
                    m_strValue = MyAttributeCollection[XML_ATT_VALUE].Value;
                }
                if (MyAttributeCollection[XML_ATT_SORT] != null)
                {
                    m_isAllowSort = Converter.ToBoolean(MyAttributeCollection[XML_ATT_SORT].Value);
                }
                if (MyAttributeCollection[XML_ATT_MOVETOEND] != null)
                {
                    m_isMoveToEnd = Converter.ToBoolean(MyAttributeCollection[XML_ATT_MOVETOEND].Value);
                }
                if (MyAttributeCollection[XML_ATT_SHOW_COUNT] != null)
                {
                    m_isShowCount = Converter.ToBoolean(MyAttributeCollection[XML_ATT_SHOW_COUNT].Value);
                }
                if (MyAttributeCollection[XML_ATT_SHOW_PERCENTAGE] != null)
                {
                    m_isShowPercentage = Converter.ToBoolean(MyAttributeCollection[XML_ATT_SHOW_PERCENTAGE].Value);
                }
                if (MyAttributeCollection[XML_ATT_SHOW_OTHER] != null)
                {
                    m_isShowOther = Converter.ToBoolean(MyAttributeCollection[XML_ATT_SHOW_OTHER].Value);
                }
                if (MyAttributeCollection[XML_ATT_BREAK_AFTER] != null)
                {
                    m_isBreakAfter = Converter.ToBoolean(MyAttributeCollection[XML_ATT_BREAK_AFTER].Value);
                }
                if (MyAttributeCollection[XML_ATT_EMPTY_ROW_AFTER] != null)
                {
                    m_isEmptyRowAfter = Converter.ToBoolean(MyAttributeCollection[XML_ATT_EMPTY_ROW_AFTER].Value);
                }
                if (MyAttributeCollection[XML_ATT_TOTAL_IN_COLSIG] != null)
                {
                    m_isTotalInColSig = Converter.ToBoolean(MyAttributeCollection[XML_ATT_TOTAL_IN_COLSIG].Value);
                }
                if (MyAttributeCollection[XML_ATT_RANKING] != null)
                {
                    m_isAllowRanking = Converter.ToBoolean(MyAttributeCollection[XML_ATT_RANKING].Value);
                }
                if (MyAttributeCollection[XML_ATT_WIDTH] != null)
                {
                    m_nWidth = Converter.ToDouble(MyAttributeCollection[XML_ATT_WIDTH].Value);
                }
                if (MyAttributeCollection[XML_ATT_HEIGHT] != null)
                {
                    m_nHeight = Converter.ToDouble(MyAttributeCollection[XML_ATT_HEIGHT].Value);
                }
                if (MyAttributeCollection[XML_ATT_SPECIAL_VALUE] != null)
                {
                    m_nSpecialValue = Converter.ToInt(MyAttributeCollection[XML_ATT_SPECIAL_VALUE].Value);
                }
                if (MyAttributeCollection[XML_ATT_MIN] != null)
                {
                    m_nMin = Converter.ToDouble(MyAttributeCollection[XML_ATT_MIN].Value);
                }
                if (MyAttributeCollection[XML_ATT_MAX] != null)
                {
                    m_nMax = Converter.ToDouble(MyAttributeCollection[XML_ATT_MAX].Value);
                }
                if (MyAttributeCollection[XML_ATT_INCLUDE_MIN] != null)
                {
                    m_isIncludeMin = Converter.ToBoolean(MyAttributeCollection[XML_ATT_INCLUDE_MIN].Value);
                }
                if (MyAttributeCollection[XML_ATT_INCLUDE_MAX] != null)
                {
                    m_isIncludeMax = Converter.ToBoolean(MyAttributeCollection[XML_ATT_INCLUDE_MAX].Value);
                }
                if (MyAttributeCollection[XML_ATT_PERCENTAGE_ON_BASE] != null)
                {
                    m_isPercentageOnBase = Converter.ToBoolean(MyAttributeCollection[XML_ATT_PERCENTAGE_ON_BASE].Value);
                }
                if (MyAttributeCollection[XML_ATT_APPEAR_AS_CALCULATION] != null)
                {
                    m_isAppearLikeStatCalc = Converter.ToBoolean(MyAttributeCollection[XML_ATT_APPEAR_AS_CALCULATION].Value);
                }
            }

            #region IResponseSettings Members
            /// <summary>
            /// Defaults: AllowSort, ShowCount, ShowPercentage, ShowOther, AllowRanking, IncludeMin,
            /// IncludeMax and PercentageOnBase start true, the rest false, 0 or empty. IsDefault
            /// and ToXml compare against these values.
            /// </summary>
            private string m_strValue = string.Empty;
            /// <summary></summary>
            public string Value
            {
                get { return m_strValue; }
                set { m_strValue = value; }
            }

            private bool m_isAllowSort = true;
            /// <summary></summary>
            public bool AllowSort
            {
                get { return m_isAllowSort; }
                set { m_isAllowSort = value; }
            }

            private bool m_isMoveToEnd = false;
            /// <summary></summary>
            public bool MoveToEnd
            {
                get { return m_isMoveToEnd; }
                set { m_isMoveToEnd = value; }
            }

            private bool m_isShowCount = true;
            /// <summary></summary>
            public bool ShowCount
            {
                get { return m_isShowCount; }
                set { m_isShowCount = value; }
            }

            private bool m_isShowPercentage = true;
            /// <summary></summary>
            public bool ShowPercentage
            {
                get { return m_isShowPercentage; }
                set { m_isShowPercentage = value; }
            }

            private bool m_isShowOther = true;
            /// <summary></summary>
            public bool ShowOther
            {
                get { return m_isShowOther; }
                set { m_isShowOther = value; }
            }

            private bool m_isBreakAfter = false;
            /// <summary></summary>
            public bool IsBreakAfter
            {
                get { return m_isBreakAfter; }
                set { m_isBreakAfter = value; }
            }

            private bool m_isEmptyRowAfter = false;
            /// <summary></summary>
            public bool IsEmptyRowAfter
            {
                get { return m_isEmptyRowAfter; }
                set { m_isEmptyRowAfter = value; }
            }

            private bool m_isTotalInColSig = false;
            /// <summary></summary>
            public bool IsTotalInColSig
            {
                get { return m_isTotalInColSig; }
                set { m_isTotalInColSig = value; }
            }

            private bool m_isAllowRanking = true;
            /// <summary></summary>
            public bool AllowRanking
            {
                get { return m_isAllowRanking; }
                set { m_isAllowRanking = value; }
            }

            private double m_nWidth = 0;
            /// <summary></summary>
            public double Width
            {
                get { return m_nWidth; }
                set { m_nWidth = value; }
            }

            private double m_nHeight = 0;
            /// <summary></summary>
            public double Height
            {
                get { return m_nHeight; }
                set { m_nHeight = value; }
            }

            private int m_nSpecialValue = 0;
            /// <summary></summary>
            public int SpecialValue
            {
                get { return m_nSpecialValue; }
                set { m_nSpecialValue = value; }
            }

            private double m_nMin = 0;
            /// <summary></summary>
            public double Min
            {
                get { return m_nMin; }
                set { m_nMin = value; }
            }

            private bool m_isIncludeMin = true;
            /// <summary></summary>
            public bool IsIncludeMin
            {
                get { return m_isIncludeMin; }
                set { m_isIncludeMin = value; }
            }

            private double m_nMax = 0;
            /// <summary></summary>
            public double Max
            {
                get { return m_nMax; }
                set { m_nMax = value; }
            }

            private bool m_isIncludeMax = true;
            /// <summary></summary>
            public bool IsIncludeMax
            {
                get { return m_isIncludeMax; }
                set { m_isIncludeMax = value; }
            }

            private bool m_isPercentageOnBase = true;
            /// <summary></summary>
            public bool IsPercentageOnBase
            {
                get { return m_isPercentageOnBase; }
                set { m_isPercentageOnBase = value; }
            }
            private bool m_isAppearLikeStatCalc;
            /// <summary></summary>
            public bool IsAppearLikeStatCalc
            {
                get { return m_isAppearLikeStatCalc; }
                set { m_isAppearLikeStatCalc = value; }
            }

            /// <summary></summary>
            public bool IsDefault()
            {
                // Checks every value against its field default, under the same conditions in which
                // ToXml writes an attribute, so it returns true exactly when ToXml returns an
                // empty string.
                if (m_strValue != string.Empty)
                {
                    return false;
                }
                if (!m_isAllowSort)
                {
                    return false;
                }
                if (m_isMoveToEnd)
                {
                    return false;
                }
                if (!m_isShowCount)
                {
                    return false;
                }
                if (!m_isShowPercentage)
                {
                    return false;
                }
                if (!m_isShowOther)
                {
                    return false;
                }
                if (m_isBreakAfter)
                {
                    return false;
                }
                if (m_isEmptyRowAfter)
                {
                    return false;
                }
                if (m_isTotalInColSig)
                {
                    return false;
                }
                if (!m_isAllowRanking)
                {
                    return false;
                }
                if (m_nWidth != 0)
                {
                    return false;
                }
                if (m_nHeight != 0)
                {
                    return false;
                }
                if (m_nSpecialValue != 0)
                {
                    return false;
                }
                if (m_nMin != 0)
                {
                    return false;
                }
                if (m_nMax != 0)
                {
                    return false;
                }
                if (!m_isIncludeMin)
                {
                    return false;
                }
                if (!m_isIncludeMax)
                {
                    return false;
                }
                if (!m_isPercentageOnBase)
                {
                    return false;
                }
                if (m_isAppearLikeStatCalc)
                {
                    return false;
                }
                return true;
            }

            /// <summary></summary>
            public string ToXml()
            {
                // Only non-default values are written. Values that default to true are written as
                // "0" when false, and those that default to false as "1" when true. ShowCount
                // false with Width 120 gives <ItemSettings ShowCount="0" Width="120"/>; all
                // defaults give an empty string.
                StringBuilder sbResult = new StringBuilder();
                bool IsDefault = true;
                sbResult.Append("<" + XML_NAME_RESPONSE_SETTINGS);
                if (m_strValue != string.Empty)
                {
                    sbResult.Append(@" " + XML_ATT_VALUE + @"=""" + Converter.HTMLEncode(m_strValue) + @"""");
                    IsDefault = false;
                }
                if (!m_isAllowSort)
                {
                    sbResult.Append(@" " + XML_ATT_SORT + @"=""0""");
                    IsDefault = false;
                }
                if (m_isMoveToEnd)
                {
                    sbResult.Append(@" " + XML_ATT_MOVETOEND + @"=""1""");
                    IsDefault = false;
                }
                if (!m_isShowCount)
                {
                    sbResult.Append(@" " + XML_ATT_SHOW_COUNT + @"=""0""");
                    IsDefault = false;
                }
                if (!m_isShowPercentage)
                {
                    sbResult.Append(@" " + XML_ATT_SHOW_PERCENTAGE + @"=""0""");
                    IsDefault = false;
                }
                if (!m_isShowOther)
                {
                    sbResult.Append(@" " + XML_ATT_SHOW_OTHER + @"=""0""");
                    IsDefault = false;
                }
                if (m_isBreakAfter)
                {
                    sbResult.Append(@" " + XML_ATT_BREAK_AFTER + @"=""1""");
                    IsDefault = false;
                }
                if (m_isEmptyRowAfter)
                {
                    sbResult.Append(@" " + XML_ATT_EMPTY_ROW_AFTER + @"=""1""");
                    IsDefault = false;
                }
                if (m_isTotalInColSig)
                {
                    sbResult.Append(@" " + XML_ATT_TOTAL_IN_COLSIG + @"=""1""");
                    IsDefault = false;
                }
                if (!m_isAllowRanking)
                {
                    sbResult.Append(@" " + XML_ATT_RANKING + @"=""0""");
                    IsDefault = false;
                }
                if (m_nWidth != 0)
                {
                    sbResult.Append(@" " + XML_ATT_WIDTH + @"=""" + m_nWidth + @"""");
                    IsDefault = false;
                }
                if (m_nHeight != 0)
                {
                    sbResult.Append(@" " + XML_ATT_HEIGHT + @"=""" + m_nHeight + @"""");
                    IsDefault = false;
                }
                if (m_nSpecialValue != 0)
                {
                    sbResult.Append(@" " + XML_ATT_SPECIAL_VALUE + @"=""" + m_nSpecialValue + @"""");
                    IsDefault = false;
                }
                if (m_nMin != 0)
                {
                    sbResult.Append(@" " + XML_ATT_MIN + @"=""" + m_nMin + @"""");
                    IsDefault = false;
                }
                if (m_nMax != 0)
                {
                    sbResult.Append(@" " + XML_ATT_MAX + @"=""" + m_nMax + @"""");
                    IsDefault = false;
                }
                if (!m_isIncludeMin)
                {
                    sbResult.Append(@" " + XML_ATT_INCLUDE_MIN + @"=""0""");
                    IsDefault = false;
                }
                if (!m_isIncludeMax)
                {
                    sbResult.Append(@" " + XML_ATT_INCLUDE_MAX + @"=""0""");
                    IsDefault = false;
                }
                if (!m_isPercentageOnBase)
                {
                    sbResult.Append(@" " + XML_ATT_PERCENTAGE_ON_BASE + @"=""0""");
                    IsDefault = false;
                }
                if (m_isAppearLikeStatCalc)
                {
                    sbResult.Append(@" " + XML_ATT_APPEAR_AS_CALCULATION + @"=""1""");
                    IsDefault = false;
                }
                if (IsDefault)
                {
                    return string.Empty;
                }
                sbResult.Append("/>");
                return sbResult.ToString();
            }
            #endregion

            #region ICloneable<IResponseSettings> Members

            /// <summary></summary>
            public IResponseSettings Clone()
            {
                // Every field is a value type or a string, so the copy is independent of the
                // original.
                return new ResponseSettings
                {
                    m_isAllowRanking = this.m_isAllowRanking,
                    m_isAllowSort = this.m_isAllowSort,
                    m_isAppearLikeStatCalc = this.m_isAppearLikeStatCalc,
                    m_isBreakAfter = this.m_isBreakAfter,
                    m_isEmptyRowAfter = this.m_isEmptyRowAfter,
                    m_isIncludeMax = this.m_isIncludeMax,
                    m_isIncludeMin = this.m_isIncludeMin,
                    m_isMoveToEnd = this.m_isMoveToEnd,
                    m_isPercentageOnBase = this.m_isPercentageOnBase,
                    m_isShowCount = this.m_isShowCount,
                    m_isShowOther = this.m_isShowOther,
                    m_isShowPercentage = this.m_isShowPercentage,
                    m_isTotalInColSig = this.m_isTotalInColSig,
                    m_nHeight = this.m_nHeight,
                    m_nMax = this.m_nMax,
                    m_nMin = this.m_nMin,
                    m_nSpecialValue = this.m_nSpecialValue,
                    m_nWidth = this.m_nWidth,
                    m_strValue = this.m_strValue
                };

            }

            #endregion
        }

        /*===========================================================*/
        /// <Class>
        /// <Summary>Response Class ([REF SDD]), Generic item for question and response</Summary>
        /// </Class>
        /*===========================================================*/
        [Serializable]
        private class Response : Item, IResponse
        {
            /// <summary></summary>
            public const int DK = -1;
            /// <summary></summary>
            public const int NA = -2;
            /// <summary></summary>
            public const string XML_NAME_RESPONSE_COLLECTION = "Items";
            /// <summary></summary>
            public const string XML_NAME_RESPONSE = "Item";
            /// <summary></summary>
            public const string XML_ATT_ENTRY_CODE = "EntryCode";
            /// <summary>
            /// Attribute names of the stored Item element. Id, EntryCode, Type and Caption describe
            /// the response; Visible, Value and Script carry edits.
            /// </summary>
            private const string XML_ATT_ID = "Id";
            private const string XML_ATT_TYPE = "Type";
            private const string XML_ATT_GROUP_AND_LEAVE = "GroupAndLeave";
            private const string XML_ATT_VISIBLE = "Visible";
            private const string XML_ATT_SCRIPT = "Script";
            private const string XML_ATT_CAPTION = "Caption";
            private const string XML_ATT_VALUE = "Value";

            /// <summary></summary>
            public Response()
                : base()
            {
                // Every response owns a child collection whose parent is itself, so children added
                // there get this response as ParentResponse and share its sharing object.
                m_arrChild = new ResponseCollection(this);
            }

            #region IResponse Members
            private int m_nId;
            /// <summary></summary>
            public int Id
            {
                get { return m_nId; }
                set { m_nId = value; }
            }

            private int m_nIndex;
            /// <summary></summary>
            public int Index
            {
                get { return m_nIndex; }
                set { m_nIndex = value; }
            }

            private string m_strEntryCode = string.Empty;
            /// <summary></summary>
            public string EntryCode
            {
                get { return m_strEntryCode; }
                set { m_strEntryCode = value; }
            }

            /// <summary>
            /// Value starts as "NR". A numeric value becomes the coefficient or factor; any other
            /// value is left out of the XML, the profile and the JSON.
            /// </summary>
            private string m_strValue = @"NR";
            /// <summary></summary>
            public string Value
            {
                get { return m_strValue; }
                set { m_strValue = value; }
            }

            private eResponseType m_nType;
            /// <summary></summary>
            public eResponseType Type
            {
                get { return m_nType; }
                set { m_nType = value; }
            }

            private bool m_isGroupAndLeave;
            /// <summary></summary>
            public bool IsGroupAndLeave
            {
                get { return m_isGroupAndLeave; }
                set { m_isGroupAndLeave = value; }
            }

            private eResponseBaseType m_nBaseType;
            /// <summary></summary>
            public eResponseBaseType BaseType
            {
                get { return m_nBaseType; }
                set { m_nBaseType = value; }
            }

            /// <summary>
            /// Filled by Question.InitResponsesDistribution from a flat count.
            /// </summary>
            private double m_nCount;
            /// <summary></summary>
            public double Count
            {
                get { return m_nCount; }
                set { m_nCount = value; }
            }

            private string m_strCaption = string.Empty;
            /// <summary></summary>
            public string Caption
            {
                get { return m_strCaption; }
                set { m_strCaption = value; }
            }

            /// <summary>
            /// IsSelected is shown as visibility: Visible in the XML, isVisible in the profile and
            /// visible in the JSON.
            /// </summary>
            private bool m_isSelected = true;
            /// <summary></summary>
            public bool IsSelected
            {
                get { return m_isSelected; }
                set { m_isSelected = value; }
            }

            private string m_strScript = string.Empty;
            /// <summary></summary>
            public string Script
            {
                get { return m_strScript; }
                set { m_strScript = value; }
            }

            private IResponseSettings m_MySettings = new ResponseSettings();
            /// <summary></summary>
            public IResponseSettings Settings
            {
                get { return m_MySettings; }
                set { m_MySettings = value; }
            }

            private IResponse m_MyParent;
            /// <summary></summary>
            public IResponse ParentResponse
            {
                get { return m_MyParent; }
                set { m_MyParent = value; }
            }

            private IResponseCollection m_arrChild;
            /// <summary></summary>
            public IResponseCollection Responses
            {
                get { return m_arrChild; }
                set { m_arrChild = value; }
            }
            private IResponseSharing m_MyResponseSharing = new ResponseSharing();
            /// <summary></summary>
            public IResponseSharing SharingProperties
            {
                get
                {
                    return m_MyResponseSharing;
                }
                set
                {
                    m_MyResponseSharing = value;
                    // The setter passes the sharing object to the child collection, which passes
                    // it to every child in turn.
                    m_arrChild.SharingProperties = m_MyResponseSharing;
                }
            }

            private Exception m_nLastException;
            /// <summary></summary>
            public Exception LastException
            {
                get
                {
                    return m_nLastException;
                }
            }

            /// <summary></summary>
            public ProfileItem ToAVSProfileItem(eXTabProfileLocation Location)
            {
                return ToAVSProfileItem(Location, eAVSProfileResponseCaptionType.Default);
            }

            /// <summary></summary>
            public ProfileItem ToAVSProfileItem(eXTabProfileLocation Location, eAVSProfileResponseCaptionType CaptionType)
            {
                // Having children turns the response into a group. This changes Type itself, not
                // only the output.
                if (m_arrChild.Count > 0)
                {
                    // a response with children is considered as a group
                    m_nType = eResponseType.Group;
                }
                string myStrCaption = GetAVSCaption(Location, CaptionType);

                ProfileItem Result = new ProfileItem();
                Result.lResponseId = Id;
                // The coefficient is set only for a numeric Value.
                if (MathUsefull.IsNumber(m_strValue))
                {
                    double value = Converter.ToDouble(m_strValue);
                    Result.dCoefficient = value;
                }
                Result.nType = (short)m_nType;
                Result.strCaption = myStrCaption;
                // An unselected response is sent as not visible rather than left out.
                Result.isVisible = Converter.ToInt(m_isSelected);
                Result.isAllowSort = Converter.ToInt(m_MySettings.AllowSort);
                Result.strScript = m_strScript;
                if (!this.Properties.IsDefault())
                {
                    Result.lswuRun.CopyObject(Properties.ToLSWURun());
                }
                if (!this.Formatting.IsDefault())
                {
                    Result.Formatting.CopyObject(Formatting.ToAVSFormatting());
                }
                if (m_arrChild.Count > 0)
                {
                    // Children are converted recursively with ToAVSProfileItems(Location).
                    Result.Items.CopyObject(m_arrChild.ToAVSProfileItems(Location));
                }
                return Result;
            }

            private string GetAVSCaption(eXTabProfileLocation Location, eAVSProfileResponseCaptionType CaptionType)
            {
                // Passes this response, so EntryCode captions use its own entry code, along with
                // the shared question shortcut.
                return QuestionFactory.GetAVSCaption(Location, CaptionType, m_strCaption, SharingProperties.QuestionShortcut, this);
            }

            /// <summary></summary>
            public string ToXml()
            {
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                // With no original to compare with, the caption is written and an empty result is
                // not allowed.
                return ToXml(null, false, ref context);
            }

            /// <summary></summary>
            public string ToXml(IResponse OriginalResponse, bool AllowToReturnEmptyString, ref IXTabDefinitionContext Context)
            {
                // isDefault means nothing differs from the original. needTobeAdded means child
                // elements have to be written, which turns the element into an open one.
                bool isDefault = true;
                bool needTobeAdded = false;
                StringBuilder sbResult = new StringBuilder();
                sbResult.Append("<" + XML_NAME_RESPONSE);
                // Id and entry code are written in every result that is not empty.
                sbResult.Append(@" " + XML_ATT_ID + @"=""" + m_nId + @"""");
                sbResult.Append(@" " + XML_ATT_ENTRY_CODE + @"=""" + Converter.HTMLEncode(m_strEntryCode) + @"""");
                if (m_nType != eResponseType.Default)
                {
                    sbResult.Append(" " + XML_ATT_TYPE + @"=""" + (int)m_nType + @"""");
                    if (m_isGroupAndLeave)
                    {
                        sbResult.Append(@" " + XML_ATT_GROUP_AND_LEAVE + @"=""1""");
                    }
                    isDefault = false;
                }
                string sinStrCaptionNode = @" " + XML_ATT_CAPTION + @"=""" + Converter.HTMLEncode(m_strCaption) + @"""";
                // With no original the caption is written; with one it is written only when it
                // differs.
                if (OriginalResponse == null)
                {
                    sbResult.Append(sinStrCaptionNode);
                    isDefault = false;
                }
                else
                {
                    if (m_strCaption != OriginalResponse.Caption)
                    {
                        sbResult.Append(sinStrCaptionNode);
                        isDefault = false;
                    }
                }

                // Visible="0" and a numeric Value are written but do not clear isDefault. A
                // response whose only change is being unselected still returns an empty string
                // when allowed; Question.ToXml records that change in ExcludedItems instead.
                if (!m_isSelected)
                {
                    sbResult.Append(@" " + XML_ATT_VISIBLE + @"=""0""");
                }
                if (MathUsefull.IsNumber(m_strValue))
                {
                    sbResult.Append(@" " + XML_ATT_VALUE + @"=""" + m_strValue + @"""");
                }
                if (m_strScript != string.Empty)
                {
                    sbResult.Append(@" " + XML_ATT_SCRIPT + @"=""" + Converter.HTMLEncode(m_strScript) + @"""");
                    isDefault = false;
                }
                if (m_arrChild.Count > 0)
                {
                    isDefault = false;
                    needTobeAdded = true;
                }
                string sinStrLSWU = Properties.ToXml(ref Context);
                if (sinStrLSWU != string.Empty)
                {
                    isDefault = false;
                    needTobeAdded = true;
                }
                string sinStrFormatNode = Formatting.ToXml();
                if (sinStrFormatNode != string.Empty)
                {
                    isDefault = false;
                    needTobeAdded = true;
                }
                string sinSettingsNode = m_MySettings.ToXml();
                if (sinSettingsNode != string.Empty)
                {
                    isDefault = false;
                    needTobeAdded = true;
                }
                // An empty string is returned only when the caller allows it and nothing differs.
                // Otherwise the element is written.
                if (isDefault)
                {
                    if (AllowToReturnEmptyString)
                    {
                        return string.Empty;
                    }
                }
                if (!needTobeAdded)
                {
                    sbResult.Append("/>");
                }
                else
                {
                    sbResult.Append(">");
                    sbResult.Append(sinStrLSWU);
                    sbResult.Append(sinStrFormatNode);
                    sbResult.Append(sinSettingsNode);
                    // Children are written in full: no original is passed and empty results are
                    // not allowed.
                    if (m_arrChild.Count > 0)
                    {
                        sbResult.Append("<" + XML_NAME_RESPONSE_COLLECTION + ">");
                        IEnumerator<IResponse> sinEnumerator = m_arrChild.GetEnumerator();
                        while (sinEnumerator.MoveNext())
                        {
                            sbResult.Append(sinEnumerator.Current.ToXml(null, false, ref Context));
                        }
                        sbResult.Append("</" + XML_NAME_RESPONSE_COLLECTION + ">");
                    }
                    sbResult.Append("</" + XML_NAME_RESPONSE + ">");
                }
                return sbResult.ToString();
            }

            /// <summary></summary>
            public void LoadFromXml(IQuestion question, XmlNode MyNode, IXTabDefinitionContext Context)
            {
                // Errors go to LastException and leave the response unchanged.
                if (MyNode.Name != XML_NAME_RESPONSE)
                {
                    m_nLastException = new Exception("Incorrect name of node");
                    return;
                }
                XmlAttributeCollection MyAttributCollection = MyNode.Attributes;
                if (MyAttributCollection[XML_ATT_ENTRY_CODE] == null)
                {
                    m_nLastException = new Exception("Cannot load the response without EntryCode attributes");
                    return;
                }
                m_strEntryCode = MyAttributCollection[XML_ATT_ENTRY_CODE].Value;
                if (MyAttributCollection[XML_ATT_ID] != null)
                {
                    m_nId = Converter.ToInt(MyAttributCollection[XML_ATT_ID].Value);
                }
                if (MyAttributCollection[XML_ATT_CAPTION] != null)
                {
                    m_strCaption = MyAttributCollection[XML_ATT_CAPTION].Value;
                }
                if (MyAttributCollection[XML_ATT_TYPE] != null)
                {
                    m_nType = (eResponseType)Converter.ToInt(MyAttributCollection[XML_ATT_TYPE].Value);
                }
                if (MyAttributCollection[XML_ATT_GROUP_AND_LEAVE] != null)
                {
                    m_isGroupAndLeave = Converter.ToBoolean(MyAttributCollection[XML_ATT_GROUP_AND_LEAVE].Value);
                }
                if (MyAttributCollection[XML_ATT_VISIBLE] != null)
                {
                    m_isSelected = Converter.ToBoolean(MyAttributCollection[XML_ATT_VISIBLE].Value);
                }
                if (MyAttributCollection[XML_ATT_VALUE] != null)
                {
                    m_strValue = MyAttributCollection[XML_ATT_VALUE].Value;
                }
                if (MyAttributCollection[XML_ATT_SCRIPT] != null)
                {
                    m_strScript = MyAttributCollection[XML_ATT_SCRIPT].Value;
                }
                XmlNode ItemsNode = null;
                XmlNode sinSettingsNode = null;
                XmlNode sinLSWU = null;
                XmlNode sinFormat = null;
                foreach (XmlNode sinXmlNode in MyNode.ChildNodes)
                {
                    if (sinXmlNode.Name == ResponseSettings.XML_NAME_RESPONSE_SETTINGS)
                    {
                        sinSettingsNode = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == XML_NAME_RESPONSE_COLLECTION)
                    {
                        ItemsNode = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == "Format")
                    {
                        sinFormat = sinXmlNode;
                    }
                    else if (sinXmlNode.Name == "LSWU")
                    {
                        sinLSWU = sinXmlNode;
                    }
                }
                // The child list is first filled with every response of the question, with
                // EntireList true. It is then rebuilt from the XML, keeping only the listed
                // children in XML order. Without a question the children are not loaded.
                if (ItemsNode != null && question != null)
                {
                    m_arrChild.LoadFromQuestion(question, true);
                    m_arrChild.LoadFromXml(ItemsNode, string.Empty, true, this, Context);
                }
                if (sinSettingsNode != null)
                {
                    m_MySettings = new ResponseSettings(sinSettingsNode);
                }
                if (sinLSWU != null)
                {
                    Properties = ItemPropertiesFactory.FromXml(sinLSWU, Context);
                }
                if (sinFormat != null)
                {
                    Formatting = ItemFormattingFactory.FromXml(sinFormat);
                }
            }

            /// <summary></summary>
            public void LoadFromAnalyseXml(XmlNode MyNode, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
            {
                // Import layout: Type, Visible, Value, Sort and Ranking come from attributes, and
                // Caption, Script and LSWU from child elements; anything else is ignored. The
                // caller must set the entry code first.
                if (MyNode.Name != XML_NAME_RESPONSE)
                {
                    m_nLastException = new Exception("Incorrect name of node");
                    Report.Append("Incorrect tag name. 'Item' is expected");
                    return;
                }
                if (m_strEntryCode == string.Empty)
                {
                    Report.Append("The entry code of response is not defined");
                    return;
                }
                XmlAttributeCollection MyAttributCollection = MyNode.Attributes;
                foreach (XmlAttribute sinXmlNode in MyAttributCollection)
                {
                    if (sinXmlNode.Name == XML_ATT_TYPE)
                    {
                        m_nType = (eResponseType)Converter.ToInt(sinXmlNode.Value);
                    }
                    else if (sinXmlNode.Name == XML_ATT_VISIBLE)
                    {
                        m_isSelected = Converter.ToBoolean(sinXmlNode.Value);
                    }
                    else if (sinXmlNode.Name == XML_ATT_VALUE)
                    {
                        m_strValue = sinXmlNode.Value;
                    }
                    else if (sinXmlNode.Name == "Sort")
                    {
                        // Sort and Ranking go into the response's settings object.
                        Settings.AllowSort = Converter.ToBoolean(sinXmlNode.Value);
                    }
                    else if (sinXmlNode.Name == "Ranking")
                    {
                        Settings.AllowRanking = Converter.ToBoolean(sinXmlNode.Value);
                    }
                }
                foreach (XmlNode sinXmlNode in MyNode.ChildNodes)
                {
                    if (sinXmlNode.Name == XML_ATT_CAPTION)
                    {
                        m_strCaption = sinXmlNode.InnerText;
                    }
                    else if (sinXmlNode.Name == XML_ATT_SCRIPT)
                    {
                        m_strScript = sinXmlNode.InnerText;
                    }
                    else if (sinXmlNode.Name == "LSWU")
                    {
                        Properties = ItemPropertiesFactory.FromXml(sinXmlNode, ref Context, ref Report);
                    }
                }
            }

            /// <summary></summary>
            public string UniqueIdentifier
            {
                // The entry code is the identifier behind every lookup in ResponseCollection.
                get { return m_strEntryCode; }
            }

            #endregion

            #region ICloneable<IResponse> Members
            /// <summary></summary>
            public IResponse Clone()
            {
                return Clone(null);
            }

            /// <summary></summary>
            public IResponse Clone(IResponse ParentResponse)
            {
                Response result = new Response();
                if (m_arrChild != null)
                {
                    // The child list is cloned with the new response as its parent.
                    result.m_arrChild = m_arrChild.Clone(result);
                }
                result.m_MyParent = ParentResponse;
                result.m_isSelected = m_isSelected;
                if (m_MyResponseSharing != null)
                {
                    result.m_MyResponseSharing = m_MyResponseSharing.Clone();
                }
                if (m_MySettings != null)
                {
                    result.m_MySettings = m_MySettings.Clone();
                }
                result.m_nId = m_nId;
                result.m_nIndex = m_nIndex;
                result.m_nBaseType = m_nBaseType;
                result.m_nCount = m_nCount;
                result.m_nLastException = m_nLastException;
                result.m_nType = m_nType;
                result.m_isGroupAndLeave = m_isGroupAndLeave;
                result.m_strCaption = m_strCaption;
                result.m_strEntryCode = m_strEntryCode;
                result.m_strValue = m_strValue;
                result.m_strScript = m_strScript;
                result.Properties = this.Properties.Clone();
                result.Formatting = this.Formatting.Clone();
                return result;
            }

            #endregion

            #region IJSONTransformableVerbosable Members
            /// <summary></summary>
            public string ToJSON()
            {
                return ToJSON(false);
            }


            /// <summary></summary>
            public string ToJSON(bool verbose)
            {
                // Settings as for questions: default adaptor, given verbosity and ShortCaption as
                // caption type.
                return ToJSON(new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, eCaptionType.ShortCaption, false, false));
            }

            /// <summary></summary>
            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                // Fields added after GetJSONBuilder: visible only when false, count only when
                // requested, and group children in verbose mode. The object is then closed.
                JSONBuilder sbResult = GetJSONBuilder(JSONSettings);
                if (!IsSelected)
                {
                    sbResult.Append("visible", IsSelected);
                }
                if (JSONSettings.ShowResponseCount)
                {
                    sbResult.Append("count", Count);
                }
                if (JSONSettings.Verbose && Type == eResponseType.Group)
                {
                    sbResult.Append("responses", Responses.ToJSON(JSONSettings), false);
                }
                sbResult.CloseObject();
                return sbResult.ToString();
            }

            /// <summary></summary>
            public JSONBuilder GetJSONBuilder(JSONQuestionSettings JSONSettings)
            {
                // Base fields are always written. The factor is added only for a numeric Value,
                // isDK and isNA by base type, and isLeave for groups.
                JSONBuilder sbResult = new JSONBuilder();
                sbResult.OpenObject();
                sbResult.Append("id", Id);
                sbResult.Append("name", Caption);
                sbResult.Append("type", (int)Type);
                sbResult.Append("index", Index);
                sbResult.Append("entryCode", EntryCode);
                if (MathUsefull.IsNumber(Value))
                {
                    sbResult.Append("factor", Converter.ToDouble(Value));
                }
                if (BaseType == eResponseBaseType.DontKnow)
                {
                    sbResult.Append("isDK", true);
                }
                if (BaseType == eResponseBaseType.NotAsked)
                {
                    sbResult.Append("isNA", true);
                }
                if (Type == eResponseType.Group)
                {
                    sbResult.Append("isLeave", m_isGroupAndLeave);
                }

                // The properties object works as for questions and is written only with
                // ShowProperties when it is not empty. Of the settings, only AllowSort is
                // compared.
                if (JSONSettings.ShowProperties)
                {
                    JSONBuilder sbProperties = new JSONBuilder();
                    sbProperties.OpenObject();
                    sbProperties.Append(Properties, eJSONItemPropertyCompare.DefaultValue);
                    IFont thedefault = new CSSFont();
                    if (Formatting.isBold != thedefault.isBold)
                    {
                        sbProperties.Append("bold", Formatting.isBold);
                    }
                    if (Formatting.isItalic != thedefault.isItalic)
                    {
                        sbProperties.Append("italic", Formatting.isItalic);
                    }
                    if (Formatting.isUnderline != thedefault.isUnderline)
                    {
                        sbProperties.Append("underline", Formatting.isUnderline);
                    }
                    if (Formatting.HexaForeColor != thedefault.HexaForeColor)
                    {
                        sbProperties.Append("foreColor", Formatting.HexaForeColor);
                    }
                    if (Formatting.HexaBackColor != thedefault.HexaBackColor)
                    {
                        sbProperties.Append("backColor", Formatting.HexaBackColor);
                    }
                    IResponseSettings thesetting = new ResponseSettings();
                    if (Settings.AllowSort != thesetting.AllowSort)
                    {
                        sbProperties.Append("sort", Settings.AllowSort);
                    }
                    sbProperties.CloseObject();
                    if (!sbProperties.IsEmpty)
                    {
                        sbResult.Append("properties", sbProperties.ToString(), false);
                    }
                }
                return sbResult;
            }

            #endregion
        }



        #endregion
    }
}
