/*
 * Builds the in-memory model of survey questions and their responses used by the cross-tab
 * analysis, and converts it to and from XML, engine profile objects and JSON. QuestionFactory's
 * static methods create Question, Response and collection objects, and they resolve a shortcut to
 * a question key through a per-survey shortcut dictionary held in ShortcutCache. A Question is
 * filled from one of two XML formats, and its Refresh method then pulls id, key, shortcut,
 * captions, type and, for closed questions, the response list from the analysis engine control
 * returned by AppContext. Responses form a tree in which group responses hold sub-responses, and
 * each collection passes one shared ResponseSharing object, which carries the question shortcut,
 * down to its items. On output, questions and responses write only what differs from the engine's
 * defaults, and most failures show up as LastException or report entries with an empty or false
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Analysis.XTab;
using MelveZo;
using EvroZo;
using WeldeTra;
using EvnoTec;
using VelsaTix.MelveZo;
using VelsaTix.EvroZo;
using VelsaTix.LorreLio;
using VelsaTix.Analysis.UserData;
using VelsaTix.Analysis.XTab;

namespace VelsaTix.WeldeTra
{
    /// <summary>
    /// Provides method to retrieve object in relation with the question
    /// </summary>
    public sealed class QuestionFactory
    {
        #region Shortcuts cache

        // There's no need to use a MemoryCache because we are already using a DBCache

        /// <summary>
        /// Cache for the hashtable holding the questions shortcuts
        /// </summary>
        private class ShortcutCache
        {
            #region Singleton methods

            // lock the singleton instance and the dictionary
            private static readonly object LockDictionary = new object();
            /// <summary>
            /// LockInstance guards only the creation of the single instance. LockDictionary
            /// serializes every read and write of the per-survey table inside GetDictionary, so two
            /// threads never fetch or insert an entry for a survey at the same time.
            /// </summary>
            private static readonly object LockInstance = new object();

            /// <summary>
            /// Cache for the instance of this class
            /// </summary>
            private static ShortcutCache _sMyInstance;

            /// <summary>
            /// Gets the instance of this class
            /// </summary>
            /// <returns>The only instance of the class</returns>
            public static ShortcutCache GetInstance()
            {
                //double checked locking to lazy instentiate our object
                if (_sMyInstance == null)
                {
                    // This lock is taken only while the instance is still null, so after the first
                    // call GetInstance returns without locking.
                    lock (LockInstance)
                    {
                        // The second null check inside the lock matters. A thread that waited on
                        // the lock while another thread created the instance must find it here and
                        // must not build a second one.
                        if (_sMyInstance == null)
                        {
                            _sMyInstance = new ShortcutCache();
                        }
                    }
                }

                // Every caller shares this one object, and with it one table of shortcut
                // dictionaries for all surveys.
                return _sMyInstance;
            }

            #endregion

            #region Members

            /// <summary>
            /// Object carrying the shortcut cache with the time of expiration
            /// </summary>
            private struct HashtableItem
            {
                /// <summary>
                /// This is the shortcut dictionary decoded from the database cache JSON.
                /// GetQuestionKeyByShortcut indexes it by shortcut and casts each value to a string
                /// that it returns as the question key.
                /// </summary>
                public Hashtable Dictionary;
                /// <summary>
                /// This is the moment after which GetDictionary treats the entry as stale, removes
                /// it and fetches the dictionary again.
                /// </summary>
                public DateTime ExpirationTime;
            }
            /// <summary>
            /// The table is keyed by survey Id and its values are boxed HashtableItem structs.
            /// Reading an entry therefore yields a copy, and an entry only changes when it is
            /// removed and added again.
            /// </summary>
            private readonly Hashtable _mShortcutsBySurvey = new Hashtable();

            /// <summary>
            /// Expiration time in minutes
            /// </summary>
            private const double ExpirationTime = 2 * 60 * 1000;

            #endregion

            #region private constructor

            /// <summary>
            /// The constructor is private, so the only way to get an instance is GetInstance.
            /// </summary>
            private ShortcutCache()
            {
            }

            #endregion

            /// <summary>
            /// Get the hashtable holding the shortcuts
            /// </summary>
            /// <param name="survey"></param>
            /// <returns></returns>
            public Hashtable GetDictionary(TalraRel survey)
            {
                // The whole lookup runs under one lock: the hit check, the expiry check, the fetch
                // and the insert. For each survey, the database read and the JSON decode therefore
                // happen in one thread at a time.
                lock (LockDictionary)
                {
                    HashtableItem hti = new HashtableItem();
                    // On a cache hit, an entry that is still before its ExpirationTime is returned
                    // as it is. An expired entry is removed, and the code falls through to the
                    // fetch below.
                    if (_mShortcutsBySurvey.ContainsKey(survey.Id))
                    {
                        // Unboxing copies the struct, so hti now holds the cached dictionary
                        // reference and its expiry time.
                        hti = (HashtableItem)_mShortcutsBySurvey[survey.Id];
                        if (DateTime.Compare(DateTime.Now, hti.ExpirationTime) > 0)
                        {
                            _mShortcutsBySurvey.Remove(survey.Id);
                        }
                        else
                        {
                            return hti.Dictionary;
                        }
                    }

                    // Not in cache, try to fetch it
                    if (!_mShortcutsBySurvey.ContainsKey(survey.Id))
                    {
                        // SurveyStructure.VerifyDictionaries must succeed before the cache is
                        // read. If it fails, null is returned and nothing is stored, so the next
                        // call tries again from the start.
                        if (!SurveyStructure.VerifyDictionaries(survey))
                        {
                            return null;
                        }

                        // add the line to make it exist
                        string dictionaryKey = SurveyStructure.GetCacheKey("shortcuts-dictionary", null);
                        // The cache key comes from SurveyStructure.GetCacheKey and is looked up in
                        // DbCache under this survey's Id. The result is JSON text or an empty
                        // string.
                        string dictionaryCacheJson = DbCache.Retrieve(dictionaryKey, survey.Id, 0);

                        if (!string.IsNullOrEmpty(dictionaryCacheJson))
                        {
                            // Only a value that decodes to a Hashtable is accepted. Any other
                            // decoded value, or an empty read, leaves hti.Dictionary null.
                            object dictionaryCache = JSON.JsonDecode(dictionaryCacheJson);
                            if (dictionaryCache != null)
                            {
                                Hashtable hashtable = dictionaryCache as Hashtable;
                                if (hashtable != null)
                                {
                                    hti.Dictionary = hashtable;
                                }
                            }
                        }

                        // A missing or unusable dictionary is never stored. Until the database
                        // cache holds valid data, GetQuestionKeyByShortcut sees null here and
                        // returns an empty key.
                        if (hti.Dictionary == null)
                        {
                            return null;
                        }

                        // The expiry is set only after a successful fetch. ExpirationTime is
                        // passed to AddMinutes, so it is counted in minutes from this moment.
                        hti.ExpirationTime = DateTime.Now.AddMinutes(ExpirationTime);

                        // Add cannot meet a duplicate key here. The key was either absent or
                        // removed above, and the same lock has been held the whole time.
                        _mShortcutsBySurvey.Add(survey.Id, hti);
                    }

                    return hti.Dictionary;
                }
            }
        }
        #endregion
        #region Local class

        #region local class Question

        /// <summary>
        /// Summary description for Question
        /// </summary>
        [Serializable]
        private class Question : Item, IQuestion
        {
            #region Class members
            /// <summary>
            /// Question holds one survey question: its identity (Id, Key, Shortcut), the captions
            /// and type that Refresh fills from the engine, its response tree, and its settings,
            /// properties and formatting. The XML and JSON writers emit these last three only when
            /// they differ from their defaults. The two XML formats share these element names, but
            /// one stores values as attributes and the other as child elements.
            /// </summary>
            private const string XmlNameQuestion = "Question";

            private const string XmlAttKey = "Key";
            private const string XmlAttShortcut = "Shortcut";
            private const string XmlAttCaption = "Caption";
            /// <summary>
            /// ExcludedItems holds a semicolon-separated list of the entry codes of deselected
            /// responses, or the value ResponseCollection.XmlExcludeAll. WasChange marks that the
            /// response structure differs from the engine's.
            /// </summary>
            private const string XmlAttExcludedItems = "ExcludedItems";
            private const string XmlAttStructureChange = "WasChange";

            /// <summary>
            /// This field is created lazily by the SubQuestions getter. Clone copies it only when
            /// it has already been created.
            /// </summary>
            private IQuestionCollection _mSubQuestions;

            /// <summary>
            /// The field is not serialized, so a deserialized question reports no last error.
            /// </summary>
            [NonSerialized]
            private Exception _mMyLastException;

            /// <summary>
            /// The field stays empty until SetUniqueIdentifier is called or UniqueIdentifier is
            /// first read; that first read falls back to Key.
            /// </summary>
            private string _mStrUniqueIdentifier = string.Empty;
            /// <summary>
            /// This is the backing field for Shortcut. The loaders and Clone write it directly and
            /// so skip the setter, which would also update the responses' shared shortcut.
            /// </summary>
            private string _mStrShortcut = string.Empty;

            /// <summary>
            /// The survey is taken lazily from AppContext by GetSurvey and then reused for as long
            /// as this question exists.
            /// </summary>
            private TalraRel _survey;


            #endregion

            #region Constants
            /// <summary>
            /// This value marks an Id that is not yet resolved. Refresh fails when the engine maps
            /// a key to it, and Refresh uses any other Id to look up the Key when Key is empty.
            /// </summary>
            private const int UndefinedQuestionId = -1;
            #endregion

            #region ctor
            /// <summary>
            /// Default constructor of the class
            /// </summary>
            public Question()
            {
                // Type starts as Chapter. Because of that, the first Refresh always asks the
                // engine for the real type, even when the captions are already filled in.
                Settings = new QuestionSettings();
                Responses = new ResponseCollection();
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
            /// Constructor of the class available when node xml of question is defined
            /// </summary>
            /// <param name="myNode">Node</param>
            /// <param name="context"></param>
            public Question(XmlNode myNode, IXTabDefinitionContext context)
            {
                // The same defaults as in the parameterless constructor must be in place before
                // LoadXml runs. LoadXml calls Refresh, which reads Key, Id, Type and the captions.
                Settings = new QuestionSettings();
                Responses = new ResponseCollection();
                RemoveInPackage = string.Empty;
                Type = eQuestionType.Chapter;
                QuestionsInLoop = string.Empty;
                ShortCaption = string.Empty;
                LongCaption = string.Empty;
                Caption = string.Empty;
                Key = string.Empty;
                Id = UndefinedQuestionId;
                LoadXml(myNode, context);
            }

            /// <summary>
            /// Constructor of the class available when node of analyse.xml is defined
            /// </summary>
            /// <param name="myNode">Node</param>
            /// <param name="context"></param>
            /// <param name="report"></param>
            public Question(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                // This is the analyse-format constructor. Context and report are passed by ref
                // down to the response and property loaders, which add problems to the report and
                // do not throw.
                Settings = new QuestionSettings();
                Responses = new ResponseCollection();
                RemoveInPackage = string.Empty;
                Type = eQuestionType.Chapter;
                QuestionsInLoop = string.Empty;
                ShortCaption = string.Empty;
                LongCaption = string.Empty;
                Caption = string.Empty;
                Key = string.Empty;
                Id = UndefinedQuestionId;
                LoadXml(myNode, ref context, ref report);
            }
            #endregion

            #region Functions
            #region Loading functions

            #region Loading asky.xml

            /// <summary>
            /// Loads a question written by ToXml. Attributes give the key, shortcut, caption,
            /// exclusions and the structure flag, and child nodes give the settings, responses,
            /// formatting and properties. Refresh runs before the responses are applied, so the
            /// engine's own response list exists for the XML to overlay. A node rejected by
            /// IsNodeAcceptable keeps its defaults, and the reason is stored in LastException.
            /// </summary>
            private void LoadXml(XmlNode myNode, IXTabDefinitionContext context)
            {
                if (!IsNodeAcceptable(myNode))
                {
                    return;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null)
                {
                    // IsNodeAcceptable has already rejected any node whose attributes lack
                    // Shortcut, so this indexer is not null here.
                    _mStrShortcut =
                        atts[XmlAttShortcut].Value;
                    if (atts[XmlAttCaption] != null)
                    {
                        // Caption is optional. Without it, GetAVSCaption later derives the profile
                        // caption from the survey settings.
                        Caption = atts[XmlAttCaption].Value;
                    }
                }

                bool structureHasChanged = false;
                // WasChange decides the path taken by ResponseCollection.LoadFromXml. When false,
                // the XML overlays the engine's responses; when true, the list is rebuilt in XML
                // order.
                if (atts != null && atts[XmlAttStructureChange] != null)
                {
                    structureHasChanged =
                        Converter.ToBoolean(atts[XmlAttStructureChange].Value);
                }

                // With no ExcludedItems attribute, no response is deselected by the loader.
                string excludedResponse = string.Empty;
                if (atts != null && atts[XmlAttExcludedItems] != null)
                {
                    excludedResponse =
                        atts[XmlAttExcludedItems].Value;
                }

                XmlNode responses = null;
                XmlNode xmlSettings = null;
                XmlNode xmlProperties = null;
                XmlNode xmlFormatting = null;
                // Only the last child of each recognised name is kept, and children with any other
                // name are ignored without a report.
                foreach (XmlNode myXmlNode in myNode.ChildNodes)
                {
                    if (myXmlNode.Name == QuestionSettings.XmlNameQuestionSettings)
                    {
                        xmlSettings = myXmlNode;
                    }
                    else if (myXmlNode.Name == Response.XmlNameResponseCollection)
                    {
                        responses = myXmlNode;
                    }
                    else if (myXmlNode.Name == "Format")
                    {
                        xmlFormatting = myXmlNode;
                    }
                    else if (myXmlNode.Name == "LSWU")
                    {
                        xmlProperties = myXmlNode;
                    }
                }

                // Refresh resolves Id from the Key set by IsNodeAcceptable and, for closed
                // questions, fills Responses from the engine; the XML below only adjusts that
                // list. Its return value is not looked at, so loading goes on with whatever it
                // managed to resolve.
                Refresh();

                // A null responses node is passed on. On the overlay path only the exclusions are
                // applied, and on the rebuild path the list is left as Refresh loaded it.
                Responses.LoadFromXml(responses,
                                     excludedResponse,
                                     structureHasChanged,
                                     context);

                // Settings missing from the XML keep the defaults set by the constructor.
                if (xmlSettings != null)
                {
                    Settings = new QuestionSettings(xmlSettings);
                }

                // nb: must be after responses
                if (xmlProperties != null)
                {
                    Properties =
                        ItemPropertiesFactory.FromXml(xmlProperties, context);
                }

                if (xmlFormatting != null)
                {
                    Formatting = ItemFormattingFactory.FromXml(xmlFormatting);
                }
            }


            /// <summary>
            /// Checks the node name and the Key and Shortcut attributes, and assigns Key as a side
            /// effect. A node without an attribute collection passes the check with Key still
            /// empty, and Refresh then has nothing to resolve.
            /// </summary>
            private bool IsNodeAcceptable(XmlNode myNode)
            {
                if (myNode.Name != XmlNameQuestion)
                {
                    // The failure is recorded only in LastException. The constructor still returns
                    // a Question that keeps its default values.
                    _mMyLastException =
                        new Exception("Incorrect name of node, the node 'Question' was awaited");
                    return false;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null &&
                    atts[XmlAttKey] == null)
                {
                    _mMyLastException = new Exception("Cannot load the question without attribute Key");
                    return false;
                }

                if (atts != null)
                {
                    // Key is assigned before the Shortcut check, so a node rejected for a missing
                    // Shortcut still leaves Key set.
                    Key = atts[XmlAttKey].Value;
                    if (atts[XmlAttShortcut] == null)
                    {
                        _mMyLastException =
                            new Exception("Cannot load the question without attribute Shortcut");
                        return false;
                    }
                }

                return true;
            }
            #endregion

            #region Loading analyse.xml

            /// <summary>
            /// Loads a question from analyse.xml, where the data sits in child elements and not in
            /// attributes. That format has no key: the key is resolved from the Shortcut element,
            /// so the shortcut must name a question or calculated variable of the current survey.
            /// Problems are added to report, and loading stops early when the shortcut or the key
            /// is missing.
            /// </summary>
            private void LoadXml(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                if (myNode.Name != XmlNameQuestion)
                {
                    // A wrong element name is only reported, and the question keeps its
                    // constructor defaults.
                    report.Append("Incorrect tag name. 'Question' is expected");
                    return;
                }

                // The default is a structure rebuild. An AllResponses element turns the rebuild
                // off and a later Items element turns it back on, so the order of the elements
                // decides the result.
                bool isDifferentStructureOfResponse = true;
                string excludedResponse = string.Empty;
                XmlNode xmlItems = null;
                XmlNode xmlProperties = null;
                XmlNode xmlFormat = null;
                foreach (XmlNode myXmlNode in myNode)
                {
                    if (myXmlNode.Name == XmlAttShortcut)
                    {
                        // The shortcut also becomes the section title in the report, so the
                        // messages that follow are grouped under this question.
                        _mStrShortcut = myXmlNode.InnerText;
                        report.AppendTitle("Import question " + _mStrShortcut);
                    }
                    else if (myXmlNode.Name == XmlAttCaption)
                    {
                        Caption = myXmlNode.InnerText;
                    }
                    else if (myXmlNode.Name == "AllResponses")
                    {
                        isDifferentStructureOfResponse = false;
                    }
                    else if (myXmlNode.Name == "NR")
                    {
                        // A Visible attribute on NR, whatever its value, adds code -1 to the
                        // exclusions, and the same on NA adds -2. These codes match Response.DK
                        // and Response.NA.
                        if (myXmlNode.Attributes != null && myXmlNode.Attributes["Visible"] != null)
                        {
                            if (excludedResponse != string.Empty)
                            {
                                excludedResponse += ";";
                            }

                            excludedResponse += "-1";
                        }
                    }
                    else if (myXmlNode.Name == "NA")
                    {
                        if (myXmlNode.Attributes != null && myXmlNode.Attributes["Visible"] != null)
                        {
                            if (excludedResponse != string.Empty)
                            {
                                excludedResponse += ";";
                            }

                            excludedResponse += "-2";
                        }
                    }
                    else if (myXmlNode.Name == "Format")
                    {
                        xmlFormat = myXmlNode;
                    }
                    else if (myXmlNode.Name == "LSWU")
                    {
                        xmlProperties = myXmlNode;
                    }
                    else if (myXmlNode.Name == Response.XmlNameResponseCollection)
                    {
                        xmlItems = myXmlNode;
                        isDifferentStructureOfResponse = true;
                    }
                    else if (myXmlNode.Name == "Exclude")
                    {
                        // Each Exclude element appends its text. For example, NR with Visible,
                        // then Exclude 3, then Exclude 5 gives "-1;3;5". In this format, numbers
                        // other than -1 and -2 are later read as positions.
                        if (excludedResponse != string.Empty)
                        {
                            excludedResponse += ";";
                        }

                        excludedResponse += myXmlNode.InnerText;
                    }
                    else
                    {
                        // Unknown elements are reported, but they do not stop the load.
                        report.Append("The node '" + myXmlNode.Name + "' under Question is not supported.");
                    }
                }

                // Without a shortcut the key cannot be found, so the question is left at its
                // defaults.
                if (_mStrShortcut == string.Empty)
                {
                    report.Append("The shortcut of question is not defined");
                    return;
                }

                // An empty result covers three cases: an unknown shortcut, an unavailable shortcut
                // dictionary and a missing user. Calculated variables come back as "-1|" followed
                // by their id.
                string questionKey = GetQuestionKeyByShortcut(_mStrShortcut);
                if (questionKey == string.Empty)
                {
                    report.Append("Cannot retrieve the question using the shortcut '" +
                                  _mStrShortcut + "'");
                    return;
                }

                Key = questionKey;
                // Refresh runs after Key is set. It resolves Id and loads the engine's responses,
                // so the exclusions and Items below can refer to them by position and by entry
                // code.
                Refresh();
                Responses.LoadFromAnalyseXml(xmlItems,
                                            excludedResponse,
                                            isDifferentStructureOfResponse,
                                            ref context, ref report);
                Settings = new QuestionSettings(myNode);

                // nb: must be after responses
                if (xmlProperties != null)
                {
                    Properties =
                            ItemPropertiesFactory.FromXml(xmlProperties, ref context, ref report);
                }

                if (xmlFormat != null)
                {
                    Formatting =
                        ItemFormattingFactory.FromXml(xmlFormat);
                }
            }
            #endregion

            #endregion

            #region IQuestion Members


            /// <summary>
            /// Question Reference Id
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Unique id of the question - Key in the database
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// Shortcut of the question - Variable name
            /// </summary>
            public string Shortcut
            {
                get
                {
                    return _mStrShortcut;
                }
                set
                {
                    _mStrShortcut = value;
                    // This keeps the response tree's shared ResponseSharing object in step. Every
                    // response holding that object sees the new shortcut, including profile items
                    // built later.
                    Responses.SharingProperties.QuestionShortcut = _mStrShortcut;
                }
            }

            /// <summary>
            /// Short caption (limit to 100 char)
            /// </summary>
            public string Caption { get; set; }


            /// <summary>
            /// Caption of the question to display - Label
            /// </summary>
            public string LongCaption { get; set; }

            /// <summary>
            /// Short title of the question to display - Title
            /// </summary>
            public string ShortCaption { get; set; }

            /// <summary>
            /// Number of spaces indent
            /// </summary>
            public int Indent { get; set; }

            /// <summary>
            /// Position of the question in the questionnaire
            /// </summary>
            public int Level { get; set; }

            /// <summary>
            /// Id of the question gathering the list of questions contains in loop
            /// </summary>
            public string QuestionsInLoop { get; set; }

            /// <summary>
            /// Get or set the type of question
            /// </summary>
            public eQuestionType Type { get; set; }

            /// <summary>
            /// Keep the questions which were remove from the package
            /// </summary>
            public string RemoveInPackage { get; set; }

            /// <summary>
            /// Collection of questions (type of question can be question group) which are accessible in the following properties
            /// </summary>
            public IQuestionCollection SubQuestions { get { return _mSubQuestions ?? (_mSubQuestions = new QuestionCollection()); } set { _mSubQuestions = value; } }

            /// <summary>
            /// Collection of possible responses to the question
            /// </summary>
            public IResponseCollection Responses { get; set; }

            /// <summary>
            /// Settings corresponding to the question
            /// </summary>
            public IQuestionSettings Settings { get; set; }

            /// <summary>
            /// CalculatedQuestion for the question
            /// </summary>
            public ICalculatedQuestion CalculatedQuestion { get; set; }

            /// <summary>
            /// Get the last errors
            /// </summary>
            public Exception LastException
            {
                get
                {
                    return _mMyLastException;
                }
            }

            /// <summary>
            /// Refresh the question : retrieving Key/Id, Shortcut, Type, Caption and Responses
            /// </summary>
            public bool Refresh()
            {
                // Refresh is the bridge to the engine control. It needs either Key or Id and fills
                // in the other, then the shortcut, then the captions and type, and finally the
                // responses of closed questions. At the first step that fails it returns false and
                // records LastException, leaving later fields as they were.
                DorreVan.Analyse avs = AppContext.GetSyvonixVistaCtrl();
                if (avs == null)
                {
                    _mMyLastException = new Exception("Cannot init the SyvonixVistaCtrl");
                    return false;
                }

                // Key wins when both are set: for a non-empty Key, Id is read again from the
                // engine.
                if (Key != string.Empty)
                {
                    object oId;
                    avs.GetQuestionFromKey(Key, out oId);
                    if (oId == null)
                    {
                        _mMyLastException =
                            new Exception("Cannot obtain the id of question using his key [key:" + Key + "]");
                        return false;
                    }

                    // The engine returns the id as an object, which is converted through its
                    // string form with Converter.ToInt.
                    Id = Converter.ToInt(oId.ToString());

                    // A key that the engine resolves to the undefined id counts as unknown.
                    if (Id == UndefinedQuestionId)
                    {
                        _mMyLastException =
                            new Exception("Cannot obtain the id of question using his key [key:" + Key + "]");
                        return false;
                    }
                }
                else if (Id != UndefinedQuestionId)
                {
                    object oKey;
                    // With no Key, a known Id is mapped back to its key. With neither, both stay
                    // unresolved and the steps below run with the undefined Id.
                    avs.GetKeyFromQuestion(Id, out oKey);
                    if (oKey == null)
                    {
                        _mMyLastException =
                            new Exception("Cannot obtain the key of question using his id [id:" + Id + "]");
                        return false;
                    }

                    Key = oKey.ToString();
                }

                // A shortcut already set by a loader or by Clone is kept. Only an empty one is
                // asked from the engine.
                if (_mStrShortcut == string.Empty)
                {
                    _mStrShortcut = avs.GetQuestionShortcut(Id);
                    if (string.IsNullOrEmpty(_mStrShortcut))
                    {
                        _mMyLastException =
                            new Exception("Cannot obtain the shortcut of question using his id [id:" +
                                          Id + " key:" + Key + "]");
                        return false;
                    }
                }

                // This block runs on the first Refresh of a new question, because Type is still
                // Chapter, and whenever ShortCaption is empty. Once a non-Chapter type and a short
                // caption are known, the engine calls are skipped.
                if (Type == eQuestionType.Chapter || ShortCaption == string.Empty)
                {
                    if (ShortCaption == string.Empty || LongCaption == string.Empty)
                    {
                        string shortCaption;
                        string longCaption;
                        string questionShorcut;
                        // Of the three captions the engine returns, the third fills ShortCaption
                        // first and the second fills LongCaption first; each falls back to the
                        // other and then to the shortcut. For example, an empty third output, a
                        // second output "Age" and shortcut "q1" give ShortCaption "Age" and
                        // LongCaption "Age".
                        avs.GetQuestionCaptions(Id, out shortCaption, out longCaption, out questionShorcut);
                        ShortCaption = questionShorcut;
                        if (ShortCaption == string.Empty && longCaption != string.Empty)
                        {
                            ShortCaption = longCaption;
                        }
                        if (ShortCaption == string.Empty)
                        {
                            ShortCaption = Shortcut;
                        }
                        LongCaption = longCaption;
                        if (LongCaption == string.Empty && questionShorcut != string.Empty)
                        {
                            LongCaption = questionShorcut;
                        }
                        if (LongCaption == string.Empty)
                        {
                            LongCaption = Shortcut;
                        }
                    }

                    object oType;
                    object oLoopQuestionsInLoop;
                    object oIndent;
                    avs.GetQuestionInformation(Id,
                                              out oLoopQuestionsInLoop,
                                              out oIndent,
                                              out oType);
                    // A null in any of the three outputs fails the refresh.
                    if (oType == null ||
                        oLoopQuestionsInLoop == null ||
                        oIndent == null)
                    {
                        _mMyLastException =
                            new Exception("Cannot obtain the informations of question [id:" + Id + " key:" + Key + "]");
                        return false;
                    }

                    // The type arrives as an object and is converted through its string form into
                    // eQuestionType. The converted value decides IsClosed just below.
                    Type = (eQuestionType)Converter.ToInt(oType.ToString());
                }

                // Closed questions get the shortcut on the shared ResponseSharing object. When no
                // responses are loaded yet, they also get the engine's filtered list; with
                // entireList false, DK and NA follow the survey's show and select defaults.
                // Responses that are already loaded, for example from XML, are kept.
                if (IsClosed())
                {
                    Responses.SharingProperties.QuestionShortcut = _mStrShortcut;
                    if (Responses.Count == 0)
                    {
                        Responses.LoadFromQuestion(this, false);
                    }
                }

                return true;
            }

            /// <summary>
            /// Sets IsSelected on every response and descends only into Group responses.
            /// InitResponsesDistribution uses this so that the flat count also includes items the
            /// user deselected.
            /// </summary>
            private static void MakeResponsesVisible(IResponseCollection responses)
            {
                foreach (IResponse r in responses)
                {
                    r.IsSelected = true;
                    if (r.Type == eResponseType.Group)
                    {
                        MakeResponsesVisible(r.Responses);
                    }
                }
            }

            /// <summary>
            /// Initialize the distribution of the responses 
            /// </summary>
            /// <returns></returns>
            public bool InitResponsesDistribution()
            {
                // Runs a frequency table for this one question through the engine and stores each
                // row's count in the matching response's Count. Only closed questions have
                // responses to count, so open ones fail at once.
                if (!IsClosed())
                {
                    _mMyLastException = new Exception("InitResponsesDistribution must be call on close question.");
                    return false;
                }

                // The profile question is built by hand, and not through ToAVSProfileQuestion, so
                // that the user's formatting, properties and settings do not reach this count.
                DorreVan.ProfileQuestion question = new DorreVan.ProfileQuestion();
                question.nQuestion = Id;
                question.strCaption = ShortCaption;

                // The code works on a clone, so making every item visible does not change the
                // user's selection in Responses.
                IResponseCollection responses = (IResponseCollection)Responses.Clone(null);
                MakeResponsesVisible(responses);
                responses.SharingProperties = new ResponseSharing(_mStrShortcut);
                // Row captions are requested as entry codes. Each result row's caption can then be
                // matched back to a response through GetFromUniqueIdentifier, which for responses
                // compares entry codes.
                question.Items.CopyObject(
                    responses.ToAVSProfileItems(eXTabProfileLocation.Rows, eAVSProfileResponseCaptionType.EntryCode));

                DorreVan.IAnalyse analyse = AppContext.GetSyvonixVistaCtrl();
                if (analyse == null)
                {
                    _mMyLastException = new Exception("Cannot init SyvonixVistaCtrl");
                    return false;
                }

                DorreVan.CrossTabDef crossTabDef = new DorreVan.CrossTabDef();
                crossTabDef.Rows.Questions.Add(question);

                // The merge options turn off breaks, titles, caption rows and every total except
                // the question total, which is placed before the items. The result is then
                // expected to have exactly two columns.
                crossTabDef.MergeOptions.isBreakAccordingToLayout = 0;
                crossTabDef.MergeOptions.isShowCalcCaption = 0;
                crossTabDef.MergeOptions.isShowQuestionCaptionRow = 0;
                crossTabDef.MergeOptions.isShowTitle = 0;
                crossTabDef.MergeOptions.isTotalColumn = 0;
                crossTabDef.MergeOptions.isTotalEdge = 0;
                crossTabDef.MergeOptions.isTotalRow = 0;
                crossTabDef.MergeOptions.isTotalQuestion = 1;
                crossTabDef.MergeOptions.isTotalQuestionBefore = 1;

                // A single frequency calculation supplies the value read from column 1.
                ICalculation calculation = CalculationFactory.GetCalculation(eAVSCalculationType.Frequency);
                crossTabDef.Calculations.Add(calculation.ToAVSCalculation());

                object pResults;
                int res = analyse.DoTables(crossTabDef, out pResults);
                // A non-zero result from DoTables is treated as an engine error code and placed in
                // the exception message.
                if (res != 0)
                {
                    _mMyLastException =
                        new Exception("Error '" + res + "' while running the flat count");
                    return false;
                }

                object[] q = (object[])pResults;
                if (q.Length == 0)
                {
                    _mMyLastException =
                        new Exception("Cannot obtain the result of the cross-tab");
                    return false;
                }

                // Only the first table of the result is read. Column 0 holds the row caption and
                // column 1 the count.
                DorreVan.CrossTab crossTab = (DorreVan.CrossTab)q[0];
                if (crossTab.Cols != 2)
                {
                    _mMyLastException =
                        new Exception("Too many columns for the distribution");
                    return false;
                }

                // A row is skipped when its first cell is not a caption, when that caption is
                // empty, or when its second cell is a caption and not a value.
                for (int row = 0; row < crossTab.Rows; row++)
                {
                    DorreVan.CrossTabCell cellItemName;
                    crossTab.GetCell(row, 0, out cellItemName);
                    if (cellItemName.IsCaption() == 0)
                    {
                        continue;
                    }

                    if (cellItemName.strCaption == string.Empty)
                    {
                        continue;
                    }

                    DorreVan.CrossTabCell cellItemCount;
                    crossTab.GetCell(row, 1, out cellItemCount);
                    if (cellItemCount.IsCaption() != 0)
                    {
                        continue;
                    }

                    // The lookup searches inside groups, so nested responses also receive counts.
                    // Update then stores the same object back through the collection, again
                    // searching the groups.
                    IResponse item = Responses.GetFromUniqueIdentifier(cellItemName.strCaption);
                    if (item != null)
                    {
                        item.Count = cellItemCount.dValue;
                        Responses.Update(item);
                    }
                }

                return true;
            }

            /// <summary>
            /// Convert the question object in a AVS Question
            /// </summary>
            /// <param name="location">Location of the question / responses</param>
            public DorreVan.ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation location)
            {
                // Uses the default caption mode and not the AJAX JSON form.
                return ToAVSProfileQuestion(location, false);
            }

            /// <summary>
            /// Convert the question object in a AVS Question
            /// </summary>
            /// <param name="location">Location of the question / responses</param>
            /// <param name="isAJAXSpecific"></param>
            public DorreVan.ProfileQuestion ToAVSProfileQuestion(eXTabProfileLocation location, bool isAJAXSpecific)
            {
                // Refresh runs first so that Id, captions and responses are current. Its result is
                // not checked, so even after a failed refresh a profile question is built from
                // whatever is known.
                Refresh();

                eAVSProfileResponseCaptionType captionType = eAVSProfileResponseCaptionType.Default;
                if (isAJAXSpecific)
                {
                    captionType = eAVSProfileResponseCaptionType.AJAXSpecific;
                }

                DorreVan.ProfileQuestion question = new DorreVan.ProfileQuestion();
                question.nQuestion = Id;
                // The caption is chosen by GetAVSCaption and, in AJAX mode, arrives as JSON text.
                question.strCaption = GetAVSCaption(captionType);
                // The custom-caption flag is set from whether the question has its own Caption or
                // the AJAX mode is on, in which case the engine receives the JSON caption text.
                question.isCustomCaption =
                    Converter.ToInt(Caption != string.Empty || captionType == eAVSProfileResponseCaptionType.AJAXSpecific);

                if (IsClosed())
                {
                    // A new ResponseSharing carrying the current shortcut replaces the shared
                    // object and is pushed down the whole response tree before the items are
                    // built.
                    Responses.SharingProperties = new ResponseSharing(_mStrShortcut);
                    question.Items.CopyObject(
                        Responses.ToAVSProfileItems(location, captionType));
                }

                // Formatting, properties and settings are copied only when they differ from their
                // defaults; otherwise the engine's own defaults stay in place.
                if (!Formatting.IsDefault())
                {
                    question.Formatting.CopyObject(Formatting.ToAVSFormatting());
                }

                if (!Properties.IsDefault())
                {
                    question.lswuRun.CopyObject(Properties.ToLSWURun());
                }

                if (!Settings.IsDefault())
                {
                    // Each setting maps onto one engine field: sort option, statistic flag,
                    // aggregation and break-after.
                    question.nSortOptions = Convert.ToInt16(Settings.Sort);
                    question.nAllowStatCalc = Convert.ToInt16(Settings.AllowStatisticCalculation);
                    question.nNumericAggregation = Convert.ToInt16(Settings.Aggregation);
                    question.isBreakTableAfter = Converter.ToInt(Settings.IsBreakAfter);
                }

                return question;
            }

            private TalraRel GetSurvey()
            {
                // The survey is cached for this question, so later changes to the survey in
                // AppContext do not reach this instance.
                return _survey ?? (_survey = AppContext.GetSurvey());
            }

            private TalraRelSettings _surveySettings;
            private TalraRelSettings GetSurveySettings()
            {
                // These are the current user's settings for this question's survey, fetched on
                // first use and then kept.
                return _surveySettings ?? (_surveySettings = SurveySettingsFactory.GetByUser(GetSurvey().Id, AppContext.GetUser()));
            }

            /// <summary>
            /// An explicit Caption always wins. Otherwise the user's CaptionInProfile chooses the
            /// text: -1 defers to the survey's own choice, Shortcut gives the shortcut, and
            /// LongCaption gives ShortCaption with LongCaption as its fallback. At survey level,
            /// any choice other than those two gives LongCaption. A user value outside the three
            /// cases leaves Caption as it is.
            /// </summary>
            private string GetAVSCaption(eAVSProfileResponseCaptionType captionType)
            {
                string caption = Caption;
                if (string.IsNullOrEmpty(caption))
                {
                    TalraRelSettings surveySettings = GetSurveySettings();
                    switch (surveySettings.CaptionInProfile)
                    {
                        case -1:
                            TalraRel survey = GetSurvey();
                            if (survey.CaptionInProfile == eCaptionType.Shortcut)
                            {
                                caption = Shortcut;
                            } 
                            else if (survey.CaptionInProfile == eCaptionType.LongCaption)
                            {
                                caption = ShortCaption;
                                if (string.IsNullOrEmpty(caption))
                                {
                                    caption = LongCaption;
                                }
                            }
                            else
                            {
                                caption = LongCaption;
                            }
                            break;

                        case (int)eCaptionType.Shortcut:
                            caption = Shortcut;
                            break;

                        case (int)eCaptionType.LongCaption:
                            caption = ShortCaption;
                            if (string.IsNullOrEmpty(caption))
                            {
                                caption = LongCaption;
                            }
                            break;
                    }
                }

                if (captionType == eAVSProfileResponseCaptionType.AJAXSpecific)
                {
                    // In AJAX mode the caption is wrapped as a JSON object with a single Caption
                    // member. The static GetAVSCaption uses the same form for responses.
                    return JSON.JsonEncode(new Hashtable { { XmlAttCaption, caption } });
                }

                return caption;
            }

            /// <summary>
            /// Check if the question is closed or open
            /// </summary>
            /// <returns>true if the question is closed, false otherwise</returns>
            public bool IsClosed()
            {
                // A question counts as closed when it carries a response list: single, multiple,
                // scaled, numeric discrete or interval, probability, calculated, their loop forms,
                // and closed variables. Chapter, plain numeric, open, loop open, numeric variable
                // and any type not listed count as open.
                switch (Type)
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

                    default:
                        return false;
                }
            }

            /// <summary>
            /// Convert the question in XML considering everything is modified
            /// </summary>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml()
            {
                // Uses the default definition context when the caller gives none.
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                return ToXml(ref context);
            }

            /// <summary>
            /// Convert the question in XML
            /// </summary>
            /// <param name="context">Context : holding information about the identity of the parent</param>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml(ref IXTabDefinitionContext context)
            {
                // ToXml writes only what differs from a freshly refreshed copy of the same
                // question. It returns an empty string when either refresh fails, and
                // QuestionCollection.ToXml treats that as an error for the whole list.
                if (!Refresh())
                {
                    return string.Empty;
                }

                // The original question is a new instance built from the same Key. Its Refresh
                // loads the engine's default responses, which serve as the reference for the
                // comparison.
                IQuestion originalQuestion = GetQuestion();
                originalQuestion.Key = Key;
                if (!originalQuestion.Refresh())
                {
                    _mMyLastException =
                        new Exception("Cannot refresh the original question [key:" + Key + "]");
                    return string.Empty;
                }

                // The shortcut has HTML removed and Caption is HTML-encoded. Key and ExcludedItems
                // go into the attribute text exactly as they are.
                string shortcut = Converter.RemoveHTML(_mStrShortcut);

                StringBuilder strReturn = new StringBuilder();
                strReturn.Append("<" + XmlNameQuestion);
                strReturn.Append(" " + XmlAttKey + "=\"" + Key + "\"");
                strReturn.Append(" " + XmlAttShortcut + "=\"" + shortcut + "\"");
                if (Caption != string.Empty)
                {
                    strReturn.Append(" " + XmlAttCaption + "=\"" + Converter.HTMLEncode(Caption) + "\"");
                }

                // dataChange decides whether the element gets a body, and structureChange decides
                // whether that body holds an Items list.
                bool dataChange = false;
                bool structureChange = false;
                string excludedResponse = string.Empty;
                bool allResponsesAreExcluded = true;
                bool isSameStructure = IsSameStructure(originalQuestion);
                if (!isSameStructure)
                {
                    // A differing structure is flagged as an attribute and also opens a body, even
                    // when no response XML follows.
                    strReturn.Append(" " + XmlAttStructureChange + "=\"1\"");
                    dataChange = true;
                }

                StringBuilder strItems = new StringBuilder();
                IEnumerator<IResponse> ienumResponse = Responses.GetEnumerator();

                while (ienumResponse.MoveNext())
                {
                    if (!ienumResponse.Current.IsSelected)
                    {
                        if (excludedResponse != string.Empty) excludedResponse += ";";
                        // Each deselected top-level response adds its entry code; for example,
                        // deselected codes 2 and -1 give "2;-1". Nested responses are not scanned
                        // at this point.
                        excludedResponse += ienumResponse.Current.EntryCode;
                    }
                    else
                    {
                        // A single selected response is enough to stop the ALL shortcut below.
                        allResponsesAreExcluded = false;
                    }

                    IResponse oringalResponse = originalQuestion.Responses.GetFromUniqueIdentifier(ienumResponse.Current.UniqueIdentifier);
                    // The original response is found by entry code, and isSameStructure is passed
                    // as allowToReturnEmptyString. With the same structure, an unchanged response
                    // gives an empty string and is left out. With a changed structure, every
                    // response returns XML so a reader can rebuild the list in this order.
                    string myResponseStr = ienumResponse.Current.ToXml(oringalResponse, isSameStructure, ref context);
                    if (myResponseStr != string.Empty)
                    {
                        dataChange = true;
                        structureChange = true;
                        strItems.Append(myResponseStr);
                    }
                }

                // if all responses are excluded, we exclude all of them in our XML
                if (allResponsesAreExcluded)
                {
                    // Excluding everything removes the per-response XML from the body. This also
                    // happens when the list is empty, so a question with no responses is written
                    // with ExcludedItems set to ALL.
                    dataChange = false;
                    structureChange = false;
                    excludedResponse = ResponseCollection.XmlExcludeAll;
                }

                if (excludedResponse != string.Empty)
                {
                    strReturn.Append(" " + XmlAttExcludedItems + "=\"" + excludedResponse + "\"");
                }

                // Properties, formatting and settings each return an empty string when at their
                // defaults, and any non-empty one forces a body.
                string strProperties = Properties.ToXml(ref context);
                if (strProperties != string.Empty)
                {
                    dataChange = true;
                }

                string strFormatting = Formatting.ToXml();
                if (strFormatting != string.Empty)
                {
                    dataChange = true;
                }

                string strSettings = Settings.ToXml();
                if (strSettings != string.Empty)
                {
                    dataChange = true;
                }

                // With no differences the result is a self-closing element such as <Question
                // Key="K" Shortcut="q1"/>. A changed response caption gives an element containing
                // <Items> with one <Item> inside it.
                if (!dataChange)
                {
                    strReturn.Append("/>");
                }
                else
                {
                    strReturn.Append(">");
                    strReturn.Append(strProperties);
                    strReturn.Append(strFormatting);
                    strReturn.Append(strSettings);

                    if (structureChange)
                    {
                        strReturn.Append("<" + Response.XmlNameResponseCollection + ">");
                        strReturn.Append(strItems);
                        // The closing tag is the literal Items, which equals
                        // Response.XmlNameResponseCollection used for the opening tag.
                        strReturn.Append("</Items>");
                    }

                    strReturn.Append("</Question>");
                }

                return strReturn.ToString();
            }


            /// <summary>
            /// Two questions have the same structure when they have the same number of top-level
            /// responses and, position by position, the same entry code and the same number of
            /// direct children. Deeper levels and captions are not compared. For example, engine
            /// codes 1,2,3 against 1,3,2 differ at index 1.
            /// </summary>
            private bool IsSameStructure(IQuestion originalQuestion)
            {
                if (originalQuestion.Responses.Count !=
                    Responses.Count)
                {
                    return false;
                }

                for (int i = 0; i < originalQuestion.Responses.Count; i++)
                {
                    if (originalQuestion.Responses[i].Responses.Count !=
                        Responses[i].Responses.Count)
                    {
                        return false;
                    }

                    if (originalQuestion.Responses[i].EntryCode !=
                        Responses[i].EntryCode)
                    {
                        return false;
                    }
                }

                return true;
            }


            /// <summary>
            /// Set the unique identifier for the question - need to be unique in the questionnaire
            /// </summary>
            /// <param name="uniqueIdentifier">Value of the unique identfier.</param>
            public void SetUniqueIdentifier(string uniqueIdentifier)
            {
                // QuestionCollection.Add calls this to give a duplicate Key a suffixed identifier.
                // A non-empty value set here is never replaced by Key.
                _mStrUniqueIdentifier = uniqueIdentifier;
            }

            private void RefreshUniqueIdentifier()
            {
                // The identifier falls back to Key only while it is empty. After the first read it
                // stays fixed, even if Key changes later.
                if (_mStrUniqueIdentifier != string.Empty)
                {
                    return;
                }

                _mStrUniqueIdentifier = Key;
            }

            /// <summary>
            /// Get the unique identifier corresponding to the question
            /// </summary>
            public string UniqueIdentifier
            {
                get
                {
                    RefreshUniqueIdentifier();
                    return _mStrUniqueIdentifier;
                }
            }

            /// <summary>
            /// Clone the object and return a new one
            /// </summary>
            /// <returns></returns>
            public IQuestion Clone()
            {
                // Private fields are assigned directly, so the Shortcut setter does not run
                // against the cloned Responses. CalculatedQuestion is shared with the source,
                // while responses and settings are cloned.
                Question clone = new Question()
                {
                    Responses = Responses.Clone(),
                    CalculatedQuestion = CalculatedQuestion,
                    _mMyLastException = _mMyLastException,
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
                    _mStrShortcut = _mStrShortcut,
                    _mStrUniqueIdentifier = _mStrUniqueIdentifier
                };

                if (_mSubQuestions != null)
                {
                    // Sub-questions are cloned only when they have been created, so the clone's
                    // SubQuestions getter still creates them lazily.
                    clone._mSubQuestions = _mSubQuestions.Clone();
                }

                // Properties and formatting are cloned after construction, each through its own
                // Clone.
                clone.Properties = Properties.Clone();
                clone.Formatting = Formatting.Clone();
                return clone;
            }


            /// <summary>
            /// Convert the question to JSON
            /// </summary>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                // GetJSONBuilder leaves the object open so that callers can add members; this
                // overload closes it.
                JSONBuilder rb = GetJSONBuilder(jsonSettings);
                rb.CloseObject();
                return rb.ToString();
            }

            /// <summary>
            /// Convert the question to JSON
            /// </summary>
            /// <param name="verbose">boolean telling if detailed informations about the questions are needed</param>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON(bool verbose)
            {
                // The settings are built from the script adaptor and the verbose flag, and the
                // remaining two flags are passed as false.
                JSONQuestionSettings jsonSettings =
                    new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, false,
                                             false);
                return ToJSON(jsonSettings);
            }

            /// <summary>
            /// Convert the question to JSON - brief mode by default
            /// </summary>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON()
            {
                return ToJSON(false);
            }

            /// <summary>
            /// Get the object JSONBuilder needed to build the json string to call from the overloads of ToJSON methods
            /// </summary>
            /// <param name="jsonSettings">Object holding setting of question JSON builder</param>
            /// <returns></returns>
            public JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings)
            {
                JSONBuilder rb = new JSONBuilder();
                rb.OpenObject();

                // A calculated question reports the calculated variable's id in place of the
                // engine question id.
                int id = Id;
                if (CalculatedQuestion != null)
                {
                    id = CalculatedQuestion.Id;
                }
                rb.Append("id", id);
                rb.Append("key", Key);
                rb.Append("shortcut", Shortcut);
                // The caption member is ShortCaption, or LongCaption when that is empty. The
                // question's own Caption goes into properties instead.
                string caption = ShortCaption;
                if (caption == string.Empty)
                {
                    caption = LongCaption;
                }
                rb.Append("caption", caption);
                rb.Append("type", (int)Type);
                if (jsonSettings.ShowProperties)
                {
                    JSONBuilder rbProperties = new JSONBuilder();
                    rbProperties.OpenObject();

                    if (Caption != string.Empty)
                    {
                        rbProperties.Append("caption", Caption);
                    }

                    rbProperties.Append(Properties, eJSONItemPropertyCompare.DefaultValue);

                    // Each formatting and settings member is compared with a newly constructed
                    // default and written only when it differs, so properties holds only
                    // overrides.
                    IFont defaultFont = new CSSFont();
                    if (Formatting.isBold != defaultFont.isBold)
                    {
                        rbProperties.Append("bold", Formatting.isBold);
                    }
                    if (Formatting.isItalic != defaultFont.isItalic)
                    {
                        rbProperties.Append("italic", Formatting.isItalic);
                    }
                    if (Formatting.isUnderline != defaultFont.isUnderline)
                    {
                        rbProperties.Append("underline", Formatting.isUnderline);
                    }
                    if (Formatting.HexaForeColor != defaultFont.HexaForeColor)
                    {
                        rbProperties.Append("foreColor", Formatting.HexaForeColor);
                    }
                    if (Formatting.HexaBackColor != defaultFont.HexaBackColor)
                    {
                        rbProperties.Append("backColor", Formatting.HexaBackColor);
                    }

                    IQuestionSettings defaultSettings = new QuestionSettings();
                    if (Settings.Sort != defaultSettings.Sort)
                    {
                        rbProperties.Append("sort", Settings.Sort);
                    }
                    if (Settings.AllowStatisticCalculation != defaultSettings.AllowStatisticCalculation)
                    {
                        rbProperties.Append("statistic", Settings.AllowStatisticCalculation);
                    }
                    if (Settings.Aggregation != defaultSettings.Aggregation)
                    {
                        rbProperties.Append("aggregation", Settings.Aggregation);
                    }
                    if (Settings.IsBreakAfter != defaultSettings.IsBreakAfter)
                    {
                        rbProperties.Append("breakAfter", Settings.IsBreakAfter);
                    }

                    rbProperties.CloseObject();

                    // The properties member is left out when the object stayed empty.
                    if (!rbProperties.IsEmpty)
                    {
                        rb.Append("properties", rbProperties.ToString(), false);
                    }
                }

                // Verbose adds the response list. Recursive adds the sub-questions; reading
                // SubQuestions for that check creates an empty collection on first access.
                if (jsonSettings.Verbose)
                {
                    rb.Append("responses", Responses.ToJSON(jsonSettings), false);
                }

                if (jsonSettings.Recursive &&
                    SubQuestions != null &&
                    SubQuestions.Count > 0)
                {
                    rb.Append("children", SubQuestions.ToJSON(jsonSettings), false);
                }

                return rb;
            }

            #endregion

            #endregion

        }

        #endregion

        #region local class Response

        /// <summary>
        /// Summary description for Response
        /// </summary>
        [Serializable]
        private class Response : Item, IResponse
        {
            #region Class Constants
            /// <summary>
            /// Constants for DK entry code
            /// </summary>
            public const int DK = -1;
            /// <summary>
            /// Constants for NA entry code
            /// </summary>
            public const int NA = -2;

            /// <summary>
            /// Declaration of constants for the <code>xml</code>
            /// </summary>
            public const string XmlNameResponseCollection = "Items";
            /// <summary>
            /// Declaration of constants for the <code>xml</code>
            /// </summary>
            public const string XmlNameResponse = "Item";
            /// <summary>
            /// Constants for the entry code
            /// </summary>
            public const string XmlAttEntryCode = "EntryCode";
            /// <summary>
            /// Response is one answer item. Its EntryCode is its unique identifier, so any lookup
            /// by identifier in a ResponseCollection is a lookup by entry code. Group responses
            /// hold their sub-responses in Responses.
            /// </summary>
            private const string XmlAttId = "Id";
            private const string XmlAttType = "Type";
            private const string XmlAttGroupANDLeave = "GroupAndLeave";
            private const string XmlAttVisible = "Visible";
            private const string XmlAttScript = "Script";
            private const string XmlAttCaption = "Caption";
            private const string XmlAttValue = "Value";
            #endregion

            #region Class members
            /// <summary>
            /// This object is shared with the sub-response collection created in the constructor.
            /// Setting SharingProperties replaces it here and in the whole subtree.
            /// </summary>
            private IResponseSharing _mMyResponseSharing = new ResponseSharing();
            #endregion

            #region Ctor

            /// <summary>
            /// Default constructor of the class
            /// </summary>
            public Response()
            {
                // The defaults are selected, Value "NR", an empty entry code, a default type and
                // no parent.
                LastException = null;
                ParentResponse = null;
                Settings = new ResponseSettings();
                Script = string.Empty;
                IsSelected = true;
                Caption = string.Empty;
                Count = 0;
                BaseType = eResponseBaseType.Default;
                IsGroupAndLeave = false;
                Type = eResponseType.Default;
                Value = "NR";
                EntryCode = string.Empty;
                Index = 0;
                Id = 0;
                // Responses is created last, after the field initializers have run, so it takes
                // this response as its parent and shares its ResponseSharing object.
                Responses = new ResponseCollection(this);
            }
            #endregion

            #region Functions

            #region IResponse Members

            /// <summary>
            /// Response Reference Id
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Index of the model
            /// </summary>
            public int Index { get; set; }


            /// <summary>
            /// Corresponding entry code of the response
            /// </summary>
            public string EntryCode { get; set; }

            /// <summary>
            /// Value of the response
            /// </summary>
            public string Value { get; set; }

            /// <summary>
            /// Get or set the type of response
            /// </summary>
            public eResponseType Type { get; set; }

            /// <summary>
            /// Find if the response is a Group & Leave node
            /// </summary>
            public bool IsGroupAndLeave { get; set; }

            /// <summary>
            /// Get or set the base type of response
            /// </summary>
            public eResponseBaseType BaseType { get; set; }

            /// <summary>
            /// Get or set the count of response
            /// </summary>
            public double Count { get; set; }

            /// <summary>
            /// Caption of the response
            /// </summary>
            public string Caption { get; set; }

            /// <summary>
            /// Selected property
            /// </summary>
            public bool IsSelected { get; set; }

            /// <summary>
            /// Script in case of a Calculated variable
            /// </summary>
            public string Script { get; set; }

            /// <summary>
            /// Detail configuration of the response
            /// </summary>
            public IResponseSettings Settings { get; set; }

            /// <summary>
            /// Gets the parent of the response
            /// </summary>
            public IResponse ParentResponse { get; set; }

            /// <summary>
            /// Collection of the sub-responses of the response
            /// </summary>
            public IResponseCollection Responses { get; set; }


            /// <summary>
            /// Retrieve the responsesharing object - a property used by all the object which have the same ParentResponse
            /// This object is not serialized
            /// </summary>
            public IResponseSharing SharingProperties
            {
                get
                {
                    return _mMyResponseSharing;
                }
                set
                {
                    _mMyResponseSharing = value;
                    // Pushing the object into Responses makes that collection hand it to each
                    // child, and each child does the same, down every level.
                    Responses.SharingProperties = _mMyResponseSharing;
                }
            }

            /// <summary>
            /// Get the last errors
            /// </summary>
            public Exception LastException { get; private set; }

            /// <summary>
            /// Transform the object in an ASKIAVISTACTRL object needed by the analysis engine
            /// </summary>
            /// <param name="location">Place in profile</param>
            public DorreVan.ProfileItem ToAVSProfileItem(eXTabProfileLocation location)
            {
                return ToAVSProfileItem(location, eAVSProfileResponseCaptionType.Default);
            }

            /// <summary>
            /// Transform the object in an ASKIAVISTACTRL object needed by the analysis engine
            /// </summary>
            /// <param name="location">Place in profile</param>
            /// <param name="captionType">Mode caption</param>
            public DorreVan.ProfileItem ToAVSProfileItem(eXTabProfileLocation location, eAVSProfileResponseCaptionType captionType)
            {
                // Any response that has children is turned into a Group before export. This
                // changes Type on the object itself, not only in the profile item.
                if (Responses.Count > 0)
                {
                    Type = eResponseType.Group;
                }

                string caption = GetAVSCaption(captionType);


                DorreVan.ProfileItem item = new DorreVan.ProfileItem();
                item.lResponseId = Id;
                // Value becomes the coefficient only when it is numeric. A non-numeric Value, such
                // as the default "NR", leaves the coefficient unset.
                if (MathUsefull.IsNumber(Value))
                {
                    item.dCoefficient = Converter.ToDouble(Value);
                }
                item.nType = (short)Type;
                item.strCaption = caption;
                // The engine's visibility follows IsSelected; this is how deselected responses are
                // hidden from tables.
                item.isVisible = Converter.ToInt(IsSelected);
                item.isAllowSort = Converter.ToInt(Settings.AllowSort);
                item.strScript = Script;

                if (!Properties.IsDefault())
                {
                    item.lswuRun.CopyObject(Properties.ToLSWURun());
                }

                if (!Formatting.IsDefault())
                {
                    item.Formatting.CopyObject(Formatting.ToAVSFormatting());
                }

                // Children are exported recursively with the same location and caption mode.
                if (Responses.Count > 0)
                {
                    item.Items.CopyObject(
                        Responses.ToAVSProfileItems(location, captionType));
                }

                return item;
            }

            private string GetAVSCaption(eAVSProfileResponseCaptionType captionType)
            {
                // Delegates to the static helper, which in EntryCode mode returns the entry code
                // in place of the caption.
                return QuestionFactory.GetAVSCaption(captionType, Caption, this);
            }

            /// <summary>
            /// Convert the response in xml
            /// </summary>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml()
            {
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                // With no original response and empty output not allowed, the full element is
                // always written.
                return ToXml(null, false, ref context);
            }

            /// <summary>
            /// Convert the response in XML
            /// </summary>
            /// <param name="originalResponse">Original response used to make the diffence between both</param>
            /// <param name="allowToReturnEmptyString">Allow to return empty string in case of the response is the same the original</param>
            /// <param name="context">Context : holding information about the identity of the parent</param>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml(IResponse originalResponse, bool allowToReturnEmptyString, ref IXTabDefinitionContext context)
            {
                // noChange decides whether the element may be dropped, which happens only when
                // allowToReturnEmptyString is set. childChanged decides whether the element is
                // self-closing or has a body. Id and EntryCode are always written, so a reader can
                // match the element.
                bool noChange = true;
                bool childChanged = false;
                StringBuilder strReturn = new StringBuilder();
                strReturn.Append("<" + XmlNameResponse);
                strReturn.Append(" " + XmlAttId + "=\"" + Id + "\"");
                strReturn.Append(" " + XmlAttEntryCode + "=\"" + Converter.HTMLEncode(EntryCode) + "\"");

                // Slave changes
                if (Type != eResponseType.Default)
                {
                    // A non-default Type, with the group-and-leave flag when it is set, counts as
                    // a change.
                    strReturn.Append(" " + XmlAttType + "=\"" + (int)Type + "\"");
                    if (IsGroupAndLeave)
                    {
                        strReturn.Append(" " + XmlAttGroupANDLeave + "=\"1\"");
                    }
                    noChange = false;
                }

                string captionChange = " " + XmlAttCaption + "=\"" + Converter.HTMLEncode(Caption) + "\"";
                // Caption is written when there is nothing to compare against or when it differs
                // from the original. An unchanged caption is left out.
                if (originalResponse == null)
                {
                    strReturn.Append(captionChange);
                    noChange = false;
                }
                else if (Caption != originalResponse.Caption)
                {
                    strReturn.Append(captionChange);
                    noChange = false;
                }

                // Visible="0" and a numeric Value are written but do not count as changes. A
                // response that differs only in these is dropped when empty output is allowed,
                // because the question's ExcludedItems already records the deselection.
                if (!IsSelected)
                {
                    strReturn.Append(" " + XmlAttVisible + "=\"0\"");
                }

                if (MathUsefull.IsNumber(Value))
                {
                    strReturn.Append(" " + XmlAttValue + "=\"" + Value + "\"");
                }

                if (Script != string.Empty)
                {
                    strReturn.Append(" " + XmlAttScript + "=\"" + Converter.HTMLEncode(Script) + "\"");
                    noChange = false;
                }
                // Slave changes end

                // Child changes
                if (Responses.Count > 0)
                {
                    // Having children always forces a full element with an Items body.
                    noChange = false;
                    childChanged = true;
                }

                // Property changes
                string strProperties = Properties.ToXml(ref context);
                // Properties, formatting and settings go into the body, so any of them makes the
                // element non-self-closing.
                if (strProperties != string.Empty)
                {
                    noChange = false;
                    childChanged = true;
                }

                // Formatting changes
                string strFormatting = Formatting.ToXml();
                if (strFormatting != string.Empty)
                {
                    childChanged = true;
                    noChange = false;
                }

                // Settings changes
                string strSetting = Settings.ToXml();
                if (strSetting != string.Empty)
                {
                    childChanged = true;
                    noChange = false;
                }


                // No change no xml 
                if (noChange)
                {
                    if (allowToReturnEmptyString)
                    {
                        return string.Empty;
                    }
                }

                // For example, an item whose only change is a new caption gives <Item Id="5"
                // EntryCode="2" Caption="Yes"/>.
                if (!childChanged)
                {
                    strReturn.Append("/>");
                }
                else
                {
                    strReturn.Append(">");
                    // Properties
                    strReturn.Append(strProperties);
                    strReturn.Append(strFormatting);

                    // Settings
                    strReturn.Append(strSetting);

                    // Child changes
                    if (Responses.Count > 0)
                    {
                        strReturn.Append("<" + XmlNameResponseCollection + ">");
                        IEnumerator<IResponse> ienumResponse = Responses.GetEnumerator();
                        while (ienumResponse.MoveNext())
                        {
                            // Children are written in full without any comparison, so a group's
                            // whole subtree is preserved.
                            strReturn.Append(ienumResponse.Current.ToXml(null, false, ref context));
                        }
                        strReturn.Append("</Items>");
                    }

                    strReturn.Append("</" + XmlNameResponse + ">");

                }

                return strReturn.ToString();
            }


            /// <summary>
            /// Load the parameter using xml node
            /// </summary>
            /// <param name="question">Question holding the response</param>
            /// <param name="myNode">Node from the questionnaire</param>
            /// <param name="context">Context : holding information about the identity of the parent</param>
            public void LoadFromXml(IQuestion question, XmlNode myNode, IXTabDefinitionContext context)
            {
                // Reads an Item element written by ToXml. Missing attributes keep their current
                // values, so this can overlay a response already loaded from the engine. A wrong
                // element name or a missing EntryCode sets LastException and returns without
                // changes.
                if (myNode.Name != XmlNameResponse)
                {
                    LastException = new Exception("Incorrect name of node");
                    return;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null &&
                    atts[XmlAttEntryCode] == null)
                {
                    LastException =
                        new Exception("Cannot load the response without EntryCode attributes");
                    return;
                }

                if (atts != null)
                {
                    // EntryCode from the XML replaces the current one. The collection loaders
                    // found this response by that same code, or created it for that code.
                    EntryCode = atts[XmlAttEntryCode].Value;

                    if (atts[XmlAttId] != null)
                    {
                        Id = Converter.ToInt(atts[XmlAttId].Value);
                    }


                    if (atts[XmlAttCaption] != null)
                    {
                        Caption = atts[XmlAttCaption].Value;
                    }

                    // Slave configurations
                    if (atts[XmlAttType] != null)
                    {
                        // The type is converted through Converter.ToInt into eResponseType, for
                        // example to mark a group or a calculated item.
                        Type =
                            (eResponseType)
                            Converter.ToInt(atts[XmlAttType].Value);
                    }

                    if (atts[XmlAttGroupANDLeave] != null)
                    {
                        IsGroupAndLeave =
                            Converter.ToBoolean(
                                atts[XmlAttGroupANDLeave].Value);
                    }
                    if (atts[XmlAttVisible] != null)
                    {
                        // Visible comes back through Converter.ToBoolean; ToXml writes it only as
                        // "0" for deselected responses.
                        IsSelected =
                            Converter.ToBoolean(
                                atts[XmlAttVisible].Value);
                    }
                    if (atts[XmlAttValue] != null)
                    {
                        Value = atts[XmlAttValue].Value;
                    }
                    if (atts[XmlAttScript] != null)
                    {
                        Script = atts[XmlAttScript].Value;
                    }
                    // Slave configurations end
                }

                XmlNode responses = null;
                XmlNode xmlSettings = null;
                XmlNode xmlProperties = null;
                XmlNode xmlFormatting = null;
                foreach (XmlNode xc in myNode.ChildNodes)
                {
                    if (xc.Name == ResponseSettings.XmlNameResponseSettings)
                    {
                        xmlSettings = xc;
                    }
                    else if (xc.Name == XmlNameResponseCollection)
                    {
                        responses = xc;
                    }
                    else if (xc.Name == "Format")
                    {
                        xmlFormatting = xc;
                    }
                    else if (xc.Name == "LSWU")
                    {
                        xmlProperties = xc;
                    }
                }

                // Sub-responses are rebuilt only when the element has an Items child and a
                // question is known. First the engine's full list for that question is loaded,
                // with DK and NA included. Then the list is rebuilt explicitly in XML order,
                // reusing entries by entry code.
                if (responses != null &&
                    question != null)
                {
                    Responses.LoadFromQuestion(question, true);
                    Responses.LoadFromXml(responses, string.Empty, true, this, context);
                }

                if (xmlSettings != null)
                {
                    // Settings are replaced as a whole, so any member not given in the node
                    // returns to its default.
                    Settings = new ResponseSettings(xmlSettings);
                }

                // Must be after responses !
                if (xmlProperties != null)
                {
                    Properties =
                        ItemPropertiesFactory.FromXml(xmlProperties, context);
                }

                if (xmlFormatting != null)
                {
                    Formatting = ItemFormattingFactory.FromXml(xmlFormatting);
                }
            }

            /// <summary>
            /// Load the parameter using xml node
            /// </summary>
            /// <param name="myNode"></param>
            /// <param name="context"></param>
            /// <param name="report"></param>
            public void LoadFromAnalyseXml(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                // Fills a response from an analyse.xml Item: attributes give type, visibility,
                // value, sort and ranking, and child elements give caption, script and properties.
                // The caller must set EntryCode first; an empty one is reported and nothing is
                // loaded. Unknown attributes and elements are ignored.
                if (myNode.Name != XmlNameResponse)
                {
                    LastException = new Exception("Incorrect name of node");
                    report.Append("Incorrect tag name. 'Item' is expected");
                    return;
                }

                if (EntryCode == string.Empty)
                {
                    report.Append("The entry code of response is not defined");
                    return;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null)
                {
                    foreach (XmlAttribute attribute in atts)
                    {
                        if (attribute.Name == XmlAttType)
                        {
                            Type =
                                (eResponseType)
                                Converter.ToInt(attribute.Value);
                        }
                        else if (attribute.Name == XmlAttVisible)
                        {
                            IsSelected =
                                Converter.ToBoolean(attribute.Value);
                        }
                        else if (attribute.Name == XmlAttValue)
                        {
                            Value = attribute.Value;
                        }
                        else if (attribute.Name == "Sort")
                        {
                            // Sort and Ranking are stored in Settings, not on the response itself.
                            Settings.AllowSort =
                                Converter.ToBoolean(attribute.Value);
                        }
                        else if (attribute.Name == "Ranking")
                        {
                            Settings.AllowRanking =
                                Converter.ToBoolean(attribute.Value);
                        }
                    }
                }

                foreach (XmlNode myXmlNode in myNode.ChildNodes)
                {
                    if (myXmlNode.Name == XmlAttCaption)
                    {
                        Caption = myXmlNode.InnerText;
                    }
                    else if (myXmlNode.Name == XmlAttScript)
                    {
                        Script = myXmlNode.InnerText;
                    }
                    else if (myXmlNode.Name == "LSWU")
                    {
                        // Properties are loaded with the shared context and report, in the same
                        // way as for questions.
                        Properties = ItemPropertiesFactory.FromXml(myXmlNode, ref context, ref report);
                    }
                }
            }
            #endregion

            /// <summary>
            /// Get the unique identifier corresponding to the question : Entry Code.
            /// </summary>
            public string UniqueIdentifier
            {
                get
                {
                    // The entry code is the identity used by GetFromUniqueIdentifier and by the
                    // duplicate checks in the collection loaders.
                    return EntryCode;
                }
            }


            /// <summary>
            /// Clone the object
            /// </summary>
            public IResponse Clone()
            {
                return Clone(null);
            }

            /// <summary>
            /// Clone the object and return a new one
            /// </summary>
            public IResponse Clone(IResponse parentResponse)
            {
                // add parent response
                Response clone = new Response();
                if (Responses != null)
                {
                    // Sub-responses are cloned with the new clone passed as their parent.
                    clone.Responses = Responses.Clone(clone);
                }
                clone.ParentResponse = parentResponse;
                clone.IsSelected = IsSelected;
                if (_mMyResponseSharing != null)
                {
                    // The sharing object is copied into the field directly, not through the
                    // SharingProperties setter.
                    clone._mMyResponseSharing = _mMyResponseSharing.Clone();
                }
                if (Settings != null)
                {
                    clone.Settings = Settings.Clone();
                }

                clone.Id = Id;
                clone.Index = Index;
                clone.BaseType = BaseType;
                // Count and LastException are copied as well, so a clone keeps the distribution
                // counts and the last error.
                clone.Count = Count;
                clone.LastException = LastException;
                clone.Type = Type;
                clone.IsGroupAndLeave = IsGroupAndLeave;
                clone.Caption = Caption;
                clone.EntryCode = EntryCode;
                clone.Value = Value;
                clone.Script = Script;
                clone.Properties = Properties.Clone();
                clone.Formatting = Formatting.Clone();

                return clone;
            }

            /// <summary>
            /// Convert the question to JSON
            /// </summary>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON()
            {
                return ToJSON(false);
            }

            /// <summary>
            /// Convert the question to JSON
            /// </summary>
            /// <param name="verbose">boolean telling if detailed informations about the questions are needed</param>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON(bool verbose)
            {
                JSONQuestionSettings jsonSettings =
                    new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, false,
                                             false);
                return ToJSON(jsonSettings);
            }

            /// <summary>
            /// Convert the response to JSON
            /// </summary>
            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                // The visible member appears only for deselected responses, and count only when
                // the settings ask for it. Group responses embed their children's JSON before the
                // object is closed.
                JSONBuilder rb = GetJSONBuilder(jsonSettings);

                // Slave changes
                if (!IsSelected)
                {
                    rb.Append("visible", IsSelected);
                }

                if (jsonSettings.ShowResponseCount)
                {
                    rb.Append("count", Count);
                }

                // Child changes
                if (Type == eResponseType.Group)
                {
                    rb.Append("responses", Responses.ToJSON(jsonSettings), false);
                }

                rb.CloseObject();
                return rb.ToString();
            }

            /// <summary>
            /// Get the object JSONBuilder needed to build the json string to call from the overloads of ToJSON methods
            /// </summary>
            /// <param name="jsonSettings">Object holding setting of question JSON builder</param>
            /// <returns></returns>
            public JSONBuilder GetJSONBuilder(JSONQuestionSettings jsonSettings)
            {
                JSONBuilder rb = new JSONBuilder();
                rb.OpenObject();

                // The name member carries Caption. factor appears only for a numeric Value, isDK
                // and isNA come from BaseType, isLeave appears only for groups, and script only
                // for calculated responses.
                rb.Append("id", Id);
                rb.Append("name", Caption);
                rb.Append("type", (int)Type);
                rb.Append("index", Index);
                rb.Append("entryCode", EntryCode);
                if (MathUsefull.IsNumber(Value))
                {
                    rb.Append("factor", Converter.ToDouble(Value));
                }
                if (BaseType == eResponseBaseType.DontKnow)
                {
                    rb.Append("isDK", true);
                }
                if (BaseType == eResponseBaseType.NotAsked)
                {
                    rb.Append("isNA", true);
                }
                if (Type == eResponseType.Group)
                {
                    rb.Append("isLeave", IsGroupAndLeave);
                }
                if (Type == eResponseType.Calculated)
                {
                    rb.Append("script", Script);
                }

                if (jsonSettings.ShowProperties)
                {
                    JSONBuilder rbProperties = new JSONBuilder();
                    rbProperties.OpenObject();

                    rbProperties.Append(Properties, eJSONItemPropertyCompare.DefaultValue);

                    IFont defaultFont = new CSSFont();
                    if (Formatting.isBold != defaultFont.isBold)
                    {
                        rbProperties.Append("bold", Formatting.isBold);
                    }
                    if (Formatting.isItalic != defaultFont.isItalic)
                    {
                        rbProperties.Append("italic", Formatting.isItalic);
                    }
                    if (Formatting.isUnderline != defaultFont.isUnderline)
                    {
                        rbProperties.Append("underline", Formatting.isUnderline);
                    }
                    if (Formatting.HexaForeColor != defaultFont.HexaForeColor)
                    {
                        rbProperties.Append("foreColor", Formatting.HexaForeColor);
                    }
                    if (Formatting.HexaBackColor != defaultFont.HexaBackColor)
                    {
                        rbProperties.Append("backColor", Formatting.HexaBackColor);
                    }

                    // Among the response settings, only AllowSort is compared and written.
                    IResponseSettings defaultSettings = new ResponseSettings();
                    if (Settings.AllowSort != defaultSettings.AllowSort)
                    {
                        rbProperties.Append("sort", Settings.AllowSort);
                    }

                    rbProperties.CloseObject();

                    if (!rbProperties.IsEmpty)
                    {
                        rb.Append("properties", rbProperties.ToString(), false);
                    }
                }

                return rb;
            }


            #endregion
        }

        #endregion

        #region local class QuestionCollection

        /// <summary>
        /// Summary description for QuestionCollection
        /// </summary>
        [Serializable]
        private class QuestionCollection : ExtendedListBase<IQuestion, IQuestionCollection>, IQuestionCollection
        {
            #region Ctor
            /// <summary>
            /// Default constructor of the class
            /// </summary>
            public QuestionCollection()
            {
            }

            /// <summary>
            /// Constructor of the class available when node xml of question is defined
            /// </summary>
            /// <param name="myNode">node from the database</param>
            /// <param name="context"></param>
            public QuestionCollection(XmlNode myNode, IXTabDefinitionContext context)
            {
                // Loads from a node whose children are Question elements in the ToXml format.
                LoadXml(myNode, context);
            }

            /// <summary>
            /// Constructor of the class available when node xml of question is defined
            /// </summary>
            /// <param name="myNode">node from the database</param>
            /// <param name="context"></param>
            /// <param name="report"></param>
            public QuestionCollection(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                // Loads from analyse.xml, with problems collected in report.
                LoadXml(myNode, ref context, ref report);
            }
            #endregion

            #region Functions

            /// <summary>
            /// Load the question collection from the database's xml node
            /// </summary>
            /// <param name="myNode">node from the database</param>
            /// <param name="context"></param>
            private void LoadXml(XmlNode myNode, IXTabDefinitionContext context)
            {
                // A null node gives an empty collection. Otherwise every child node, whatever its
                // name, is turned into a Question and added, so a rejected node still adds a
                // question with default values.
                if (myNode == null)
                {
                    return;
                }

                for (int i = 0; i < myNode.ChildNodes.Count; i++)
                {
                    Add(new Question(myNode.ChildNodes[i], context));
                }
            }

            /// <summary>
            /// Load the question collection from the analyse xml node
            /// </summary>
            /// <param name="myNode">node from analyse.xml</param>
            /// <param name="context"></param>
            /// <param name="report"></param>
            private void LoadXml(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                if (myNode == null)
                {
                    return;
                }

                for (int i = 0; i < myNode.ChildNodes.Count; i++)
                {
                    Add(new Question(myNode.ChildNodes[i], ref context, ref report));
                }
            }

            #region IQuestionCollection Members


            /// <summary>
            /// Transform to AVS Profile
            /// </summary>
            /// <param name="location">Location of questions - Profile location = row, column etc...</param>
            /// <param name="advancedSort">Sorting and following the irregular sort combination</param>
            public DorreVan.Profile ToAVSProfile(eXTabProfileLocation location, IMergeOptionsAdvancedSort advancedSort)
            {
                // Uses the default caption mode and not the AJAX mode.
                return ToAVSProfile(location, advancedSort, false);
            }

            /// <summary>
            /// Transform to AVS Profile
            /// </summary>
            /// <param name="location">Location of questions - Profile location = row, column etc...</param>
            /// <param name="advancedSort">Sorting and following the irregular sort combination</param>
            /// <param name="isAjaxSpecific"></param>
            public DorreVan.Profile ToAVSProfile(eXTabProfileLocation location, IMergeOptionsAdvancedSort advancedSort, bool isAjaxSpecific)
            {
                // Each question's profile entry is built in list order, and building it refreshes
                // that question. The advanced sort is attached only when it names a calculation
                // code other than -1 and a shortcut that resolves to a question.
                DorreVan.Profile profile = new DorreVan.Profile();
                for (int i = 0; i < Count; ++i)
                {
                    profile.Questions.Add(this[i].ToAVSProfileQuestion(location, isAjaxSpecific));
                }

                if (advancedSort != null
                    && advancedSort.CalculationCode != -1
                    && advancedSort.QuestionShortcut != string.Empty)
                {
                    // The sort question is resolved through the static shortcut lookup against the
                    // current survey and is not searched in this collection, so it can be any
                    // question of the survey.
                    IQuestion question = GetQuestionByShortcut(advancedSort.QuestionShortcut);
                    if (question != null
                        && question.Shortcut == advancedSort.QuestionShortcut)
                    {
                        profile.AdvancedSort.nCalcCode = advancedSort.CalculationCode;
                        profile.AdvancedSort.strScript = advancedSort.Script;
                        profile.AdvancedSort.nQuestion = question.Id;
                        profile.AdvancedSort.nResponse = advancedSort.ResponseIndex;
                        profile.AdvancedSort.isAscending = advancedSort.Ascending ? 1 : 0;
                        profile.AdvancedSort.lwuRun = advancedSort.Properties.ToLSWURun();
                    }
                }

                return profile;
            }


            /// <summary>
            /// Convert the collection of questions in XML
            /// </summary>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml()
            {
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                return ToXml(ref context);
            }

            /// <summary>
            /// Convert the collection questions in XML
            /// </summary>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml(ref IXTabDefinitionContext context)
            {
                // Questions are written in order inside a Questions element, and an empty
                // collection gives <Questions/>. The first question that cannot be written stops
                // the whole conversion: its LastException, or a generic one, is kept and an empty
                // string is returned.
                StringBuilder strReturn = new StringBuilder();
                strReturn.Append("<" + QuestionFactory.XmlNameQuestionCollection);
                if (Count == 0)
                {
                    strReturn.Append("/>");
                }
                else
                {
                    strReturn.Append(">");
                    IEnumerator<IQuestion> ienum = GetEnumerator();
                    while (ienum.MoveNext())
                    {
                        string strQuestion = ienum.Current.ToXml(ref context);
                        if (strQuestion == string.Empty)
                        {
                            LastException = ienum.Current.LastException ??
                                            new Exception("Cannot transform the question [id:" + ienum.Current.Id +
                                                          " key:" + ienum.Current.Key + "] to xml");
                            return string.Empty;
                        }
                        strReturn.Append(strQuestion);
                    }
                    strReturn.Append("</" + QuestionFactory.XmlNameQuestionCollection + ">");
                }

                return strReturn.ToString();
            }
            #endregion


            /// <summary>
            /// Add a new item to the list
            /// </summary>
            /// <param name="item">New Item</param>
            public override void Add(IQuestion item)
            {
                // A question whose identifier is already present gets the separator and the first
                // free counter appended. For example, a second "K7" becomes "K7~#D#~1" and a third
                // becomes "K7~#D#~2". The identifier is changed on the item itself before it is
                // added.
                if (GetIndex(item.UniqueIdentifier) != -1)
                {
                    int index = 1;
                    string uniqueId = item.UniqueIdentifier + QuestionFactory.DuplicateIdSeparator + index;
                    while (GetIndex(uniqueId) != -1)
                    {
                        index++;
                        uniqueId = item.UniqueIdentifier + QuestionFactory.DuplicateIdSeparator + index;
                    }

                    item.SetUniqueIdentifier(uniqueId);
                }

                base.Add(item);
            }

            /// <summary>
            /// Get the last errors
            /// </summary>
            public Exception LastException { get; private set; }

            /// <summary>
            /// Clone the object and return a new one
            /// </summary>
            /// <returns></returns>
            public IQuestionCollection Clone()
            {
                // Each question is cloned and added through Add. The clones keep the source's
                // identifiers, suffixes included, so identifiers that were distinct in the source
                // are not suffixed again.
                QuestionCollection clone = new QuestionCollection();
                IEnumerator<IQuestion> ienum = GetEnumerator();
                while (ienum.MoveNext())
                {
                    clone.Add(ienum.Current.Clone());
                }

                // The clone also carries over the last error from the source collection.
                clone.LastException = LastException;
                return clone;
            }

            /// <summary>
            /// Convert the questions to JSON
            /// </summary>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                // Each question's closed JSON object is appended in list order.
                JSONBuilder rb = new JSONBuilder();
                foreach (IQuestion question in this)
                {
                    rb.Append(question.ToJSON(jsonSettings));
                }

                return rb.ToString();
            }

            /// <summary>
            /// Convert the questions to JSON
            /// </summary>
            /// <param name="verbose">boolean telling if detailed informations about the questions are needed</param>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON(bool verbose)
            {
                JSONQuestionSettings jsonSettings =
                    new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, false,
                                             false);
                return ToJSON(jsonSettings);
            }

            /// <summary>
            /// Convert the questions to JSON - brief mode by default
            /// </summary>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON()
            {
                return ToJSON(false);
            }
            #endregion
        }

        #endregion

        #region local class QuestionSettings

        /// <summary>
        /// Summary description for RuntimeSettings
        /// </summary>
        [Serializable]
        private class QuestionSettings : IQuestionSettings
        {
            #region Class const

            /// <summary>
            /// Declaration of constants for the <code>xml</code>
            /// </summary>
            public const string XmlNameQuestionSettings = "QuestionSettings";
            /// <summary>
            /// QuestionSettings holds the table options for one question. The defaults (Sort 1, no
            /// statistic, Aggregation 0, no break, empty ResponseFormat) are what IsDefault and
            /// ToXml treat as unchanged, so the constructors, IsDefault and ToXml must agree.
            /// </summary>
            private const string XmlAttSort = "Sort";
            private const string XmlAttStatisticCalculation = "StatCalc";
            private const string XmlAttAggregation = "Aggregation";
            private const string XmlAttBreakAfter = "BreakAfter";
            private const string XmlAttResponseFormat = "ResponseFormat";
            #endregion


            #region ctor
            /// <summary>
            /// Default constructor of the class
            /// </summary>
            public QuestionSettings()
            {
                ResponseFormat = string.Empty;
                IsBreakAfter = false;
                Aggregation = 0;
                AllowStatisticCalculation = false;
                Sort = 1;
            }

            /// <summary>
            /// Constructor of the class available when node xml of question settings is defined
            /// </summary>
            /// <param name="myNode">Node</param>
            public QuestionSettings(XmlNode myNode)
            {
                // Defaults are set first, so attributes missing from the node keep them.
                ResponseFormat = string.Empty;
                IsBreakAfter = false;
                Aggregation = 0;
                AllowStatisticCalculation = false;
                Sort = 1;
                LoadXml(myNode);
            }
            #endregion

            #region Functions

            /// <summary>
            /// Load the question settings from the database's xml node
            /// </summary>
            /// <param name="myNode">Node at .QuestionSettings</param>
            private void LoadXml(XmlNode myNode)
            {
                // A node with any other name is ignored, and the defaults remain.
                if (myNode.Name != XmlNameQuestionSettings)
                {
                    return;
                }

                LoadXmlBase(myNode.Attributes);
            }

            private void LoadXmlBase(XmlAttributeCollection atts)
            {
                // Each attribute is read only when present. Sort and Aggregation are integers, and
                // the flags go through Converter.ToBoolean.
                if (atts[XmlAttSort] != null)
                {
                    Sort =
                        Converter.ToInt(atts[XmlAttSort].Value);
                }

                if (atts[XmlAttStatisticCalculation] != null)
                {
                    AllowStatisticCalculation =
                        (Converter.ToBoolean(
                            atts[XmlAttStatisticCalculation].Value));
                }

                if (atts[XmlAttAggregation] != null)
                {
                    Aggregation =
                        Converter.ToInt(atts[XmlAttAggregation].Value);
                }

                if (atts[XmlAttBreakAfter] != null)
                {
                    IsBreakAfter =
                        Converter.ToBoolean(
                            atts[XmlAttBreakAfter].Value);
                }

                if (atts[XmlAttResponseFormat] != null)
                {
                    ResponseFormat = atts[XmlAttResponseFormat].Value;
                }
            }

            #region IQuestionSettings Members



            /// <summary>
            /// Sorting methods to apply on the question
            /// </summary>
            public int Sort { get; set; }

            /// <summary>
            /// The statistic is forced on the question
            /// </summary>
            public bool AllowStatisticCalculation { get; set; }

            /// <summary>
            /// Flag flat counts
            /// </summary>
            public int Aggregation { get; set; }

            /// <summary>
            /// Number of columns to generate after one column link to this question/response
            /// </summary>
            public bool IsBreakAfter { get; set; }

            /// <summary>
            /// Use to handle properly formatting of responses in web reports.
            /// </summary>
            public string ResponseFormat { get; set; }

            /// <summary>
            /// Convert the question settings in XML
            /// </summary>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml()
            {
                // dataChange starts true and is cleared by the first non-default value written, so
                // here it means that nothing changed; in that case the empty string is returned.
                // For example, Sort 3 with BreakAfter gives <QuestionSettings Sort="3"
                // BreakAfter="1"/>.
                bool dataChange = true;
                StringBuilder strReturn = new StringBuilder();
                strReturn.Append("<" + XmlNameQuestionSettings);

                if (Sort != 1)
                {
                    strReturn.Append(" " + XmlAttSort + "=\"" + Sort + "\"");
                    dataChange = false;
                }

                if (AllowStatisticCalculation)
                {
                    strReturn.Append(" " + XmlAttStatisticCalculation + "=\"1\"");
                    dataChange = false;
                }

                if (Aggregation != 0)
                {
                    strReturn.Append(" " + XmlAttAggregation + "=\"" + Aggregation + "\"");
                    dataChange = false;
                }

                if (IsBreakAfter)
                {
                    strReturn.Append(" " + XmlAttBreakAfter + "=\"1\"");
                    dataChange = false;
                }

                if (ResponseFormat != string.Empty)
                {
                    strReturn.Append(" " + XmlAttResponseFormat + "=\"" + Converter.HTMLEncode(ResponseFormat) + "\"");
                    dataChange = false;
                }

                strReturn.Append("/>");

                if (dataChange)
                {
                    return string.Empty;
                }

                return strReturn.ToString();
            }

            /// <summary>
            /// Check if the settings are the default settings
            /// </summary>
            /// <returns>true if the settings are default</returns>
            public bool IsDefault()
            {
                // Checks the same five members against the same defaults as ToXml, so IsDefault is
                // true exactly when ToXml returns an empty string.
                if (Sort != 1)
                    return false;
                if (AllowStatisticCalculation)
                    return false;
                if (Aggregation != 0)
                    return false;
                if (IsBreakAfter)
                    return false;
                if (ResponseFormat != string.Empty)
                    return false;

                return true;
            }

            #endregion

            #endregion

            #region ICloneable Members

            /// <summary>
            /// Clone the object and return a new one
            /// </summary>
            /// <returns></returns>
            public IQuestionSettings Clone()
            {
                // All five members are copied into a new object.
                QuestionSettings clone = new QuestionSettings
                    {
                        AllowStatisticCalculation = AllowStatisticCalculation,
                        IsBreakAfter = IsBreakAfter,
                        Aggregation = Aggregation,
                        Sort = Sort,
                        ResponseFormat = ResponseFormat
                    };

                return clone;
            }

            #endregion
        }

        #endregion

        #region local class ResponseSharing

        /// <summary>
        /// When questions and responses are stored in memory with the same parent
        /// </summary>
        [Serializable]
        private class ResponseSharing : IResponseSharing
        {
            #region Ctors
            /// <summary>
            /// Collections and responses hand a single ResponseSharing instance down their tree, so
            /// setting QuestionShortcut once reaches every response that holds it. An empty
            /// shortcut is the value ToAVSProfileItems checks before replacing an item's sharing
            /// object.
            /// </summary>
            public ResponseSharing()
            {
                QuestionShortcut = string.Empty;
            }

            public ResponseSharing(string questionShortcut)
            {
                QuestionShortcut = questionShortcut;
            }
            #endregion

            #region IResponseSharing Members

            public string QuestionShortcut { get; set; }

            #endregion

            #region ICloneable Members

            /// <summary>
            /// The clone is independent: changing it does not reach the responses that still hold
            /// the source object.
            /// </summary>
            public IResponseSharing Clone()
            {
                ResponseSharing clone = new ResponseSharing
                {
                    QuestionShortcut = QuestionShortcut
                };

                return clone;
            }

            #endregion
        }
        #endregion

        #region local class ResponseSettings

        /// <summary>
        /// Summary description for ResponseSettings.
        /// ResponseSettings is use to stored
        /// - Response settings
        /// - New properties available into the engine but which don't have any object into the model.
        /// </summary>
        [Serializable]
        private class ResponseSettings : IResponseSettings
        {
            #region Const declaration
            /// <summary>
            /// Declaration of constants for the <code>xml</code>
            /// </summary>
            public const string XmlNameResponseSettings = "ItemSettings";
            /// <summary>
            /// ResponseSettings holds the display and scale options of one response. The defaults
            /// set in both constructors are what IsDefault and ToXml treat as unchanged, so those
            /// places must stay in step.
            /// </summary>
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
            #endregion

            #region ctors
            /// <summary>
            /// Default constructor of the class
            /// </summary>
            public ResponseSettings()
            {
                // Several defaults are true, so for those flags a false value is the change that
                // gets written.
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
            /// Constructor of the class, available when node xml of question is defined
            /// </summary>
            /// <param name="myNode">Node</param>
            public ResponseSettings(XmlNode myNode)
            {
                // Defaults are set first, so attributes missing from the node keep them.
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
            #endregion

            #region private functions

            /// <summary>
            /// Load the response settings from the database's xml node
            /// </summary>
            /// <param name="myNode">Node</param>
            private void LoadXml(XmlNode myNode)
            {
                if (myNode.Name != XmlNameResponseSettings)
                {
                    return;
                }

                XmlAttributeCollection atts = myNode.Attributes;
                if (atts != null &&
                    atts[XmlAttValue] != null)
                {
                    Value = atts[XmlAttValue].Value;
                }
                if (atts != null &&
                    atts[XmlAttSort] != null)
                {
                    AllowSort =
                        Converter.ToBoolean(atts[XmlAttSort].Value);
                }
                if (atts != null &&
                    atts[XmlAttMovetoend] != null)
                {
                    MoveToEnd =
                        Converter.ToBoolean(
                            atts[XmlAttMovetoend].Value);
                }
                if (atts != null &&
                    atts[XmlAttShowCount] != null)
                {
                    ShowCount =
                        Converter.ToBoolean(
                            atts[XmlAttShowCount].Value);
                }
                if (atts != null &&
                    atts[XmlAttShowPercentage] != null)
                {
                    ShowPercentage =
                        Converter.ToBoolean(
                            atts[XmlAttShowPercentage].Value);
                }
                if (atts != null &&
                    atts[XmlAttShowOther] != null)
                {
                    ShowOther =
                        Converter.ToBoolean(
                            atts[XmlAttShowOther].Value);
                }
                if (atts != null &&
                    atts[XmlAttBreakAfter] != null)
                {
                    IsBreakAfter =
                        Converter.ToBoolean(
                            atts[XmlAttBreakAfter].Value);
                }
                if (atts != null &&
                    atts[XmlAttEmptyRowAfter] != null)
                {
                    IsEmptyRowAfter =
                        Converter.ToBoolean(
                            atts[XmlAttEmptyRowAfter].Value);
                }
                if (atts != null &&
                    atts[XmlAttTotalInColsig] != null)
                {
                    IsTotalInColSig =
                        Converter.ToBoolean(
                            atts[XmlAttTotalInColsig].Value);
                }
                if (atts != null &&
                    atts[XmlAttRanking] != null)
                {
                    AllowRanking =
                        Converter.ToBoolean(
                            atts[XmlAttRanking].Value);
                }
                if (atts[XmlAttWidth] != null)
                {
                    Width =
                        Converter.ToDouble(atts[XmlAttWidth].Value);
                }
                if (atts[XmlAttHeight] != null)
                {
                    Height =
                        Converter.ToDouble(
                            atts[XmlAttHeight].Value);
                }
                if (atts[XmlAttSpecialValue] != null)
                {
                    SpecialValue =
                        Converter.ToInt(
                            atts[XmlAttSpecialValue].Value);
                }
                if (atts[XmlAttMin] != null)
                {
                    Min =
                        Converter.ToDouble(atts[XmlAttMin].Value);
                }
                if (atts[XmlAttMax] != null)
                {
                    Max =
                        Converter.ToDouble(atts[XmlAttMax].Value);
                }
                if (atts[XmlAttIncludeMin] != null)
                {
                    IsIncludeMin =
                        Converter.ToBoolean(
                            atts[XmlAttIncludeMin].Value);
                }
                if (atts[XmlAttIncludeMax] != null)
                {
                    IsIncludeMax =
                        Converter.ToBoolean(
                            atts[XmlAttIncludeMax].Value);
                }
                if (atts[XmlAttPercentageOnBase] != null)
                {
                    IsPercentageOnBase =
                        Converter.ToBoolean(
                            atts[XmlAttPercentageOnBase].Value);
                }
                if (atts[XmlAttAppearAsCalculation] != null)
                {
                    IsAppearLikeStatCalc =
                        Converter.ToBoolean(
                            atts[XmlAttAppearAsCalculation].Value);
                }
            }
            #endregion

            #region IResponseSettings Members
            /// <summary>
            /// Value associated to the entry code
            /// </summary>
            public string Value { get; set; }

            /// <summary>
            /// Property allowing the sorting on the response
            /// </summary>
            public bool AllowSort { get; set; }
            /// <summary>
            /// Property allowing to move the response to the end of the question
            /// </summary>
            public bool MoveToEnd { get; set; }

            /// <summary>
            /// Show the count values
            /// </summary>
            public bool ShowCount { get; set; }

            /// <summary>
            /// Show the percentage values
            /// </summary>
            public bool ShowPercentage { get; set; }

            /// <summary>
            /// Show the other lines values
            /// </summary>
            public bool ShowOther { get; set; }

            /// <summary>
            /// Flag response for flat count generation to create a flat count after this one
            /// </summary>
            public bool IsBreakAfter { get; set; }

            /// <summary>
            /// Flag response for flat count generation to create an empty row after this one
            /// </summary>
            public bool IsEmptyRowAfter { get; set; }

            /// <summary>
            /// Flag generation of Tgrand total in a statistical column for response for flat counts
            /// </summary>
            public bool IsTotalInColSig { get; set; }

            /// <summary>
            /// In XPress surveys, the weighted average and weighted standard deviation contributions per rank can be included in a flat count, allowing generated tables to include the calculations for statistical measures. This option generates them
            /// </summary>
            public bool AllowRanking { get; set; }

            /// <summary>
            /// Width of the button in pixels at 96 dpi screens
            /// </summary>
            public double Width { get; set; }

            /// <summary>
            /// Height of the button in pixels at 96 dpi screens
            /// </summary>
            public double Height { get; set; }

            /// <summary>
            /// Special value of the button - for grids question only
            /// </summary>
            public int SpecialValue { get; set; }

            /// <summary>
            /// Minimum value of the button - for scalar question only
            /// </summary>
            public double Min { get; set; }

            /// <summary>
            /// Tells if the minimum value belongs to the scale or not - for scalar question only
            /// </summary>
            public bool IsIncludeMin { get; set; }

            /// <summary>
            /// Maximum value of the button - for scalar question only
            /// </summary>
            public double Max { get; set; }

            /// <summary>
            /// Tells if the maximum value belongs to the scale or not - for scalar question only
            /// </summary>
            public bool IsIncludeMax { get; set; }

            /// <summary>
            /// Calculate the percentage using the response as base or the total of the line
            /// </summary>
            public bool IsPercentageOnBase { get; set; }

            /// <summary>
            /// Written as AppearAsCalc, and included in IsDefault, ToXml and Clone.
            /// </summary>
            public bool IsAppearLikeStatCalc { get; set; }

            /// <summary>
            /// Check if the settings are the default settings
            /// </summary>
            /// <returns>true if the settings are default</returns>
            public bool IsDefault()
            {
                // True only when all nineteen members hold their constructor defaults; for the
                // members whose default is true, a false value makes the result false.
                if (Value != string.Empty)
                    return false;
                if (!AllowSort)
                    return false;
                if (MoveToEnd)
                    return false;
                if (!ShowCount)
                    return false;
                if (!ShowPercentage)
                    return false;
                if (!ShowOther)
                    return false;
                if (IsBreakAfter)
                    return false;
                if (IsEmptyRowAfter)
                    return false;
                if (IsTotalInColSig)
                    return false;
                if (!AllowRanking)
                    return false;
                if (Width != 0)
                    return false;
                if (Height != 0)
                    return false;
                if (SpecialValue != 0)
                    return false;
                if (Min != 0)
                    return false;
                if (Max != 0)
                    return false;
                if (!IsIncludeMin)
                    return false;
                if (!IsIncludeMax)
                    return false;
                if (!IsPercentageOnBase)
                    return false;
                if (IsAppearLikeStatCalc)
                    return false;

                return true;
            }

            /// <summary>
            /// Convert the question settings in XML
            /// </summary>
            /// <returns>Xml if not error else string.Empty</returns>
            public string ToXml()
            {
                // Each non-default member is written, with flags as 1 or 0 against their default.
                // If none differ, the empty string is returned before the closing tag is added.
                // Numbers are formatted by string concatenation, which uses the current culture.
                StringBuilder strReturn = new StringBuilder();
                bool dataChange = true;
                strReturn.Append("<" + XmlNameResponseSettings);

                if (Value != string.Empty)
                {
                    strReturn.Append(" " + XmlAttValue + "=\"" + Converter.HTMLEncode(Value) + "\"");
                    dataChange = false;
                }

                if (!AllowSort)
                {
                    strReturn.Append(" " + XmlAttSort + "=\"0\"");
                    dataChange = false;
                }

                if (MoveToEnd)
                {
                    strReturn.Append(" " + XmlAttMovetoend + "=\"1\"");
                    dataChange = false;
                }

                if (!ShowCount)
                {
                    strReturn.Append(" " + XmlAttShowCount + "=\"0\"");
                    dataChange = false;
                }

                if (!ShowPercentage)
                {
                    strReturn.Append(" " + XmlAttShowPercentage + "=\"0\"");
                    dataChange = false;
                }

                if (!ShowOther)
                {
                    strReturn.Append(" " + XmlAttShowOther + "=\"0\"");
                    dataChange = false;
                }

                if (IsBreakAfter)
                {
                    strReturn.Append(" " + XmlAttBreakAfter + "=\"1\"");
                    dataChange = false;
                }

                if (IsEmptyRowAfter)
                {
                    strReturn.Append(" " + XmlAttEmptyRowAfter + "=\"1\"");
                    dataChange = false;
                }

                if (IsTotalInColSig)
                {
                    strReturn.Append(" " + XmlAttTotalInColsig + "=\"1\"");
                    dataChange = false;
                }

                if (!AllowRanking)
                {
                    strReturn.Append(" " + XmlAttRanking + "=\"0\"");
                    dataChange = false;
                }

                if (Width != 0)
                {
                    strReturn.Append(" " + XmlAttWidth + "=\"" + Width + "\"");
                    dataChange = false;
                }

                if (Height != 0)
                {
                    strReturn.Append(" " + XmlAttHeight + "=\"" + Height + "\"");
                    dataChange = false;
                }

                if (SpecialValue != 0)
                {
                    strReturn.Append(" " + XmlAttSpecialValue + "=\"" + SpecialValue + "\"");
                    dataChange = false;
                }

                if (Min != 0)
                {
                    strReturn.Append(" " + XmlAttMin + "=\"" + Min + "\"");
                    dataChange = false;
                }

                if (Max != 0)
                {
                    strReturn.Append(" " + XmlAttMax + "=\"" + Max + "\"");
                    dataChange = false;
                }

                if (!IsIncludeMin)
                {
                    strReturn.Append(" " + XmlAttIncludeMin + "=\"0\"");
                    dataChange = false;
                }

                if (!IsIncludeMax)
                {
                    strReturn.Append(" " + XmlAttIncludeMax + "=\"0\"");
                    dataChange = false;
                }

                if (!IsPercentageOnBase)
                {
                    strReturn.Append(" " + XmlAttPercentageOnBase + "=\"0\"");
                    dataChange = false;
                }

                if (IsAppearLikeStatCalc)
                {
                    strReturn.Append(" " + XmlAttAppearAsCalculation + "=\"1\"");
                    dataChange = false;
                }

                // Here dataChange still being true means no attribute was written.
                if (dataChange)
                {
                    return string.Empty;
                }

                strReturn.Append("/>");

                return strReturn.ToString();
            }
            #endregion

            #region ICloneable Members

            /// <summary>
            /// Clone the object and return a new one
            /// </summary>
            /// <returns></returns>
            public IResponseSettings Clone()
            {
                // Copies all nineteen members into a new object.
                ResponseSettings clone = new ResponseSettings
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
                        Value = Value
                    };

                return clone;
            }

            #endregion
        }
        #endregion

        #region local class ResponseCollection

        /// <summary>
        /// Summary description for ResponseCollection
        /// </summary>
        [Serializable]
        private class ResponseCollection : ExtendedListBase<IResponse, IResponseCollection>, IResponseCollection
        {
            #region Xml constants
            /// <summary>
            /// Xml specific value to exclude all the responses
            /// </summary>
            public const string XmlExcludeAll = "ALL";
            #endregion

            #region Private Members
            /// <summary>
            /// This is the response that owns this collection, or null at question level. Add,
            /// Insert and Update set it as ParentResponse on each item they store.
            /// </summary>
            private IResponse _mMyParentResponse;
            /// <summary>
            /// The question whose responses these are. LoadFromQuestion sets it, and it is handed
            /// to each Response.LoadFromXml so nested Items can load that question's engine list.
            /// </summary>
            private IQuestion _mMyQuestion;
            /// <summary>
            /// This object is handed to every item on Add, Insert and Update, and again whenever
            /// SharingProperties is set.
            /// </summary>
            private IResponseSharing _mMyResponseSharing = new ResponseSharing();
            #endregion

            #region Ctors

            /// <summary>
            /// Default constructor of the class
            /// </summary>
            public ResponseCollection()
            {
            }

            /// <summary>
            /// A sub-collection adopts its parent response's sharing object, so the parent and its
            /// children see the same shortcut.
            /// </summary>
            public ResponseCollection(IResponse parentResponse)
            {
                _mMyParentResponse = parentResponse;
                _mMyResponseSharing = _mMyParentResponse.SharingProperties;
            }
            #endregion

            #region Private Functions

            #region Load functions

            /// <summary>
            /// Init the list of response from avs object
            /// </summary>
            /// <param name="question">parent question of the responses</param>
            /// <param name="entireList">validate to have the entire list of properties even on no available item Dk/NA etc...</param>
            public bool LoadFromQuestion(IQuestion question, bool entireList)
            {
                // Replaces the contents with the engine's response list for the question. The list
                // is cleared first, so after any failure the collection is left empty and
                // LastException explains why.
                Clear();

                if (question == null)
                {
                    LastException = new Exception("Cannot initialize the collection of response, because the Question is null");
                    return false;
                }
                _mMyQuestion = question;
                // A new sharing object carrying the question's shortcut is installed before any
                // items are added, so each response added below picks it up.
                SharingProperties = new ResponseSharing(question.Shortcut);

                DorreVan.Analyse avsObject = AppContext.GetSyvonixVistaCtrl();
                if (avsObject == null)
                {
                    LastException = new Exception("Cannot initialize the SyvonixVistaCtrl");
                    return false;
                }

                object reternedModalities;
                // A non-zero code or a null result fails the load. The modalities come back as an
                // object array of IModality.
                short nResultCode = avsObject.GetQuestionModalities(question.Id, out reternedModalities);
                if (nResultCode != 0 ||
                    reternedModalities == null)
                {
                    LastException =
                        new Exception("Cannot obtain the list of responses, the code error is " + nResultCode);
                    return false;
                }

                object[] modalities = (object[])reternedModalities;
                // With no survey open in AppContext, the survey is found by the engine's file path
                // and opened, because the DK and NA flags below are read from it.
                TalraRel survey = AppContext.GetSurvey();
                if (survey == null)
                {
                    // no problem to have it null, so we init the survey
                    survey = SurveyFactory.GetSurveyByName(avsObject.FilePath);
                    AppContext.OpenSurvey(survey.Id);
                }

                for (int i = 0; i < modalities.Length; i++)
                {
                    DorreVan.IModality modality = (DorreVan.IModality)modalities[i];
                    IResponse response = new Response();

                    response.Id = modality.lId;
                    response.BaseType = (eResponseBaseType)modality.nBasteType;
                    // Index is 1-based, and the default entry code is the index, so the third
                    // modality gets "3". Ids equal to DK or NA get "-1" or "-2", and a non-empty
                    // engine entry code overrides both.
                    response.Index = i + 1;
                    string entryCode = (response.Index).ToString(CultureInfo.InvariantCulture);

                    if (response.Id == (int)Response.DK)
                    {
                        entryCode = Response.DK.ToString(CultureInfo.InvariantCulture);
                    }

                    if (response.Id == (int)Response.NA)
                    {
                        entryCode = Response.NA.ToString(CultureInfo.InvariantCulture);
                    }

                    if (modality.strEntryCode != string.Empty)
                    {
                        entryCode = modality.strEntryCode;
                    }

                    response.EntryCode = entryCode;

                    // Either of these two factor values stores Value as "NR", the same text as the
                    // Response default, in place of a number.
                    if (modality.dFactor == -999999.99 ||
                        modality.dFactor == -888888.88)
                    {
                        response.Value = "NR";
                    }
                    else
                    {
                        // Other factors are stored as invariant-culture text, so the decimal
                        // separator is always a dot.
                        response.Value = modality.dFactor.ToString(CultureInfo.InvariantCulture);
                    }

                    // The caption is in the engine's current language when one is set, and
                    // otherwise the default caption.
                    response.Caption =
                        avsObject.LanguageId > 0 ? modality.GetCaption(avsObject.LanguageId) : modality.strDefaultCaption;

                    // With entireList false, DK and NA items are dropped when the survey hides
                    // them; otherwise they start selected or not according to the survey defaults.
                    // With entireList true every modality is kept and stays selected.
                    if (!entireList)
                    {
                        if (!survey.IsShowDK && response.BaseType == eResponseBaseType.DontKnow ||
                            !survey.IsShowNA && response.BaseType == eResponseBaseType.NotAsked)
                        {
                            continue;
                        }

                        if (response.BaseType == eResponseBaseType.DontKnow)
                        {
                            response.IsSelected = survey.SelectDKByDefault;
                        }

                        if (response.BaseType == eResponseBaseType.NotAsked)
                        {
                            response.IsSelected = survey.SelectNAByDefault;
                        }
                    }

                    // Add stamps the shared object and the parent onto each new response.
                    Add(response);
                }

                return true;
            }

            /// <summary>
            /// Load the response from XML - analyse engine
            /// </summary>
            /// <param name="xmlResponses">response node</param>
            /// <param name="excludedItems">Entry code of the excluded response</param>
            /// <param name="isDifferentStructure">Different structure</param>
            /// <param name="context">Context : holding information about the identity of the parent</param>
            public void LoadFromXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, IXTabDefinitionContext context)
            {
                // This top-level overload passes no parent response.
                LoadFromXml(xmlResponses, excludedItems, isDifferentStructure, null, context);
            }

            /// <summary>
            /// Load the response from XML - analyse engine
            /// </summary>
            /// <param name="xmlResponses">response node</param>
            /// <param name="excludedItems">Entry code of the excluded response</param>
            /// <param name="isDifferentStructure">Different structure</param>
            /// <param name="parentResponse"></param>
            /// <param name="context">Context : holding information about the identity of the parent</param>
            public void LoadFromXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure, IResponse parentResponse, IXTabDefinitionContext context)
            {
                // When the structure is the same, or everything is excluded, the XML overlays the
                // existing list; otherwise the list is rebuilt in XML order.
                if (!isDifferentStructure || excludedItems == XmlExcludeAll)
                {
                    LoadImplicitly(xmlResponses, excludedItems, context);
                    return;
                }

                LoadExplicitly(xmlResponses, excludedItems, parentResponse, context);
            }

            /// <summary>
            /// Load the response collection from xml
            /// </summary>
            /// <param name="xmlResponses">Xml node from asky.xml</param>
            /// <param name="excludedItems">list of entry code to exclude</param>
            /// <param name="context">Context : holding information about the identity of the parent</param>
            private void LoadImplicitly(XmlNode xmlResponses, string excludedItems, IXTabDefinitionContext context)
            {
                // Exclusions are applied first, by entry code anywhere in the tree, while ALL
                // deselects only the top level. After that, each Item overlays the response with
                // its entry code, or is appended as a new response when none matches.
                if (excludedItems != string.Empty &&
                    excludedItems != XmlExcludeAll)
                {
                    string[] excludedEntryCode = excludedItems.Split(';');
                    foreach (string strEntryCode in excludedEntryCode)
                    {
                        if (strEntryCode == string.Empty)
                        {
                            continue;
                        }

                        IResponse response = GetFromUniqueIdentifier(strEntryCode);
                        if (response != null)
                        {
                            response.IsSelected = false;
                        }
                    }
                }
                else if (excludedItems == XmlExcludeAll)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        this[i].IsSelected = false;
                    }
                }
                if (xmlResponses != null)
                {
                    for (int i = 0; i < xmlResponses.ChildNodes.Count; i++)
                    {
                        XmlNode xmlResponse = xmlResponses.ChildNodes[i];
                        if (xmlResponse.Name != Response.XmlNameResponse)
                        {
                            continue;
                        }

                        // Items without an EntryCode attribute cannot be matched and are skipped.
                        if (xmlResponse.Attributes["EntryCode"] == null)
                        {
                            continue;
                        }

                        string strEntryCode = xmlResponse.Attributes["EntryCode"].Value;
                        IResponse currResponse = GetFromUniqueIdentifier(strEntryCode);
                        // A response is appended only when its code is new; a match is changed
                        // where it already sits in the tree.
                        bool addResponse = currResponse == null;
                        if (addResponse)
                        {
                            currResponse = new Response { EntryCode = strEntryCode };
                        }

                        // _mMyQuestion is null unless LoadFromQuestion ran on this collection, and
                        // in that case nested Items are not rebuilt.
                        currResponse.LoadFromXml(_mMyQuestion, xmlResponse, context);

                        // ALL is applied again after loading, because the Item's own Visible
                        // attribute may have selected the response.
                        if (excludedItems == XmlExcludeAll)
                        {
                            currResponse.IsSelected = false;
                        }

                        if (addResponse)
                        {
                            Add(currResponse);
                        }
                    }
                }
            }

            /// <summary>
            /// Rebuilds the list from the Items in XML order. The current items are set aside
            /// first, so a response whose entry code appears in the XML keeps its engine data and
            /// is then overlaid. Responses not mentioned are dropped, and unknown codes become new
            /// responses.
            /// </summary>
            private void LoadExplicitly(XmlNode xmlResponses, string excludedItems, IResponse parentResponse, IXTabDefinitionContext context)
            {
                if (xmlResponses == null)
                {
                    return;
                }

                // New structure
                IResponseCollection currentResponses = new ResponseCollection();
                for (int i = 0; i < Count; i++)
                {
                    currentResponses.Add(this[i]);
                }

                // Structure changed
                Clear();
                for (int i = 0; i < xmlResponses.ChildNodes.Count; i++)
                {
                    XmlNode xmlResponse = xmlResponses.ChildNodes[i];
                    if (xmlResponse.Name != Response.XmlNameResponse)
                    {
                        continue;
                    }

                    if (xmlResponse.Attributes["EntryCode"] == null)
                    {
                        continue;
                    }

                    string strEntryCode = xmlResponse.Attributes["EntryCode"].Value;
                    // A new Response takes its entry code from the Item inside LoadFromXml.
                    IResponse currResponse = currentResponses.GetFromUniqueIdentifier(strEntryCode) ?? new Response();

                    currResponse.LoadFromXml(_mMyQuestion, xmlResponse, context);

                    if (excludedItems == XmlExcludeAll)
                    {
                        currResponse.IsSelected = false;
                    }

                    currResponse.ParentResponse = parentResponse;
                    Add(currResponse);
                }
            }

            /// <summary>
            /// Load the response collection from xml
            /// </summary>
            /// <param name="xmlResponses">xml node</param>
            /// <param name="excludedItems">excluded items - one or several entry code separator per ';' </param>
            /// <param name="isDifferentStructure">the structure is different</param>
            /// <param name="context"></param>
            /// <param name="report"></param>
            public void LoadFromAnalyseXml(XmlNode xmlResponses, string excludedItems, bool isDifferentStructure,
                                          ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                // Uses the same choice as LoadFromXml between overlaying the current list and
                // rebuilding it.
                if (!isDifferentStructure || excludedItems == XmlExcludeAll)
                {
                    LoadImplicitlyFromAnalyse(xmlResponses, excludedItems, ref context, ref report);
                    return;
                }

                LoadExplicitlyFromAnalyse(xmlResponses, excludedItems, ref context, ref report);
            }

            /// <summary>
            /// In analyse.xml, exclusions other than -1 and -2 are positions in this collection,
            /// not entry codes. "-1" finds the DK response by entry code, while "3" takes the item
            /// at index 3.
            /// </summary>
            private void LoadImplicitlyFromAnalyse(XmlNode xmlResponses, string excludedItems, ref IXTabDefinitionContext context,
                                                  ref IPortfolioReport report)
            {
                if (excludedItems != string.Empty &&
                    excludedItems != XmlExcludeAll)
                {
                    string[] excludedResponse = excludedItems.Split(';');
                    foreach (string strEntryCode in excludedResponse)
                    {
                        if (strEntryCode == string.Empty)
                        {
                            continue;
                        }

                        int nPos = Converter.ToInt(strEntryCode);
                        IResponse response;
                        if (nPos == Response.DK || nPos == Response.NA)
                        {
                            response = GetFromUniqueIdentifier(strEntryCode);
                        }
                        else
                        {
                            response = this[nPos];
                        }

                        if (response != null)
                        {
                            response.IsSelected = false;
                        }
                    }
                }
                else if (excludedItems == XmlExcludeAll)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        this[i].IsSelected = false;
                    }
                }
                if (xmlResponses != null)
                {
                    // Items with no Responses attribute get decreasing placeholder numbers from
                    // -1001 downward, so each one is treated as new. The first such Item looks for
                    // position -1000, finds nothing, and is added with entry code "-1001".
                    int responsesNoPosition = -1000;
                    for (int i = 0; i < xmlResponses.ChildNodes.Count; i++)
                    {
                        XmlNode xmlResponse = xmlResponses.ChildNodes[i];
                        if (xmlResponse.Name != Response.XmlNameResponse)
                        {
                            continue;
                        }

                        int nPos = responsesNoPosition;
                        if (xmlResponse.Attributes != null &&
                            xmlResponse.Attributes["Responses"] != null)
                        {
                            nPos = Converter.ToInt(xmlResponse.Attributes["Responses"].Value);
                        }
                        else
                        {
                            responsesNoPosition--;
                        }
                        // A Special attribute overrides the position. The values -1 and -2 are
                        // then matched by entry code.
                        if (xmlResponse.Attributes != null &&
                            xmlResponse.Attributes["Special"] != null)
                        {
                            nPos = Converter.ToInt(xmlResponse.Attributes["Special"].Value);
                        }

                        IResponse currentResponse = null;
                        if (nPos == Response.DK || nPos == Response.NA)
                        {
                            currentResponse = GetFromUniqueIdentifier(nPos.ToString(CultureInfo.InvariantCulture));
                        }
                        else if (nPos >= 0)
                        {
                            // A zero or positive position takes the item at that index.
                            currentResponse = this[nPos];
                        }

                        bool addResponse = currentResponse == null;
                        if (addResponse)
                        {
                            currentResponse = new Response { EntryCode = responsesNoPosition.ToString(CultureInfo.InvariantCulture) };
                        }

                        // Existing responses keep their entry code and new ones carry the
                        // placeholder, so neither stops at LoadFromAnalyseXml's empty-code check.
                        currentResponse.LoadFromAnalyseXml(xmlResponse, ref context, ref report);

                        // ALL is applied again after loading, because the Item's own Visible
                        // attribute may have selected the response.
                        if (excludedItems == XmlExcludeAll)
                        {
                            currentResponse.IsSelected = false;
                        }

                        if (addResponse)
                        {
                            Add(currentResponse);
                        }
                    }
                }
            }

            /// <summary>
            /// Rebuilds the tree in analyse.xml order. Items refer to engine responses by position
            /// (the Responses attribute) or by special code, and new group and calculated items get
            /// decreasing placeholder codes. The Indent attribute rebuilds the nesting, using a
            /// stack of open groups.
            /// </summary>
            private void LoadExplicitlyFromAnalyse(XmlNode xmlResponses, string excludedItems,
                                                  ref IXTabDefinitionContext context, ref IPortfolioReport report)
            {
                if (xmlResponses == null)
                {
                    return;
                }

                // A snapshot of the engine-loaded items is taken before Clear, so that positions
                // keep referring to the engine order.
                IResponseCollection currentResponses = new ResponseCollection();
                int i;
                for (i = 0; i < Count; i++)
                {
                    currentResponses.Add(this[i]);
                }

                Clear();

                // Placeholder counters are decremented before use: the first group gets -1001 and
                // the second -1002, while calculated items start at -10000.
                int groupIndex = -1000;
                int calcIndex = -9999;
                int currentIndent = 0;
                Stack<string> groupResponseStack = new Stack<string>();

                for (i = 0; i < xmlResponses.ChildNodes.Count; i++)
                {
                    XmlNode xmlResponse = xmlResponses.ChildNodes[i];
                    if (xmlResponse.Name != Response.XmlNameResponse)
                    {
                        continue;
                    }

                    // The default position matches nothing, so an item with neither Responses nor
                    // Special becomes a new response.
                    int nPos = -999999;
                    eResponseType type = eResponseType.Default;
                    if (xmlResponse.Attributes != null &&
                        xmlResponse.Attributes["Responses"] != null)
                    {
                        nPos = Converter.ToInt(xmlResponse.Attributes["Responses"].Value);
                    }
                    else if (xmlResponse.Attributes != null &&
                             xmlResponse.Attributes["Type"] != null)
                    {
                        // Type is read only when there is no Responses attribute, so items that
                        // reference an engine response do not use up a placeholder number.
                        type = (eResponseType)Converter.ToInt(xmlResponse.Attributes["Type"].Value);
                        if (type == eResponseType.Group)
                        {
                            --groupIndex;
                        }
                        else if (type == eResponseType.Calculated)
                        {
                            --calcIndex;
                        }
                    }
                    if (xmlResponse.Attributes != null &&
                        xmlResponse.Attributes["Special"] != null)
                    {
                        nPos = Converter.ToInt(xmlResponse.Attributes["Special"].Value);
                    }

                    IResponse currResponse = null;
                    if (nPos == Response.DK || nPos == Response.NA)
                    {
                        currResponse =
                            currentResponses.GetFromUniqueIdentifier(nPos.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (nPos >= 0)
                    {
                        // Positions index the snapshot, not the list being rebuilt.
                        currResponse = currentResponses[nPos];
                    }

                    if (currResponse == null)
                    {
                        currResponse = new Response();
                        if (type == eResponseType.Group)
                        {
                            currResponse.EntryCode = groupIndex.ToString(CultureInfo.InvariantCulture);
                        }
                        else if (type == eResponseType.Calculated)
                        {
                            currResponse.EntryCode = calcIndex.ToString(CultureInfo.InvariantCulture);
                        }
                    }

                    currResponse.LoadFromAnalyseXml(xmlResponse, ref context, ref report);

                    if (excludedItems == XmlExcludeAll)
                    {
                        currResponse.IsSelected = false;
                    }

                    int newIndent = 0;
                    if (xmlResponse.Attributes != null &&
                        xmlResponse.Attributes["Indent"] != null)
                    {
                        newIndent = Converter.ToInt(xmlResponse.Attributes["Indent"].Value);
                    }

                    // Going back up the tree pops one open group per indent step, so going from
                    // indent 2 back to 0 pops two groups. Going deeper pops nothing.
                    for (int d = newIndent; d < currentIndent && groupResponseStack.Count > 0; d++)
                    {
                        groupResponseStack.Pop();
                    }

                    // The group on top of the stack is found by entry code in the rebuilt tree and
                    // takes the item as a child, with ParentResponse set to that group.
                    if (newIndent > 0 && groupResponseStack.Count > 0)
                    {
                        string strGroupResponse = groupResponseStack.Peek();
                        IResponse response = GetFromUniqueIdentifier(strGroupResponse);
                        currResponse.ParentResponse = response;
                        response.Responses.Add(currResponse);
                    }
                    // Items with no indent, or with no open group, go to the top level. Nested
                    // ones live only inside their parent group's Responses.
                    else
                    {
                        Add(currResponse);
                    }

                    currentIndent = newIndent;
                    // A group is pushed only after it has been placed, so its own children, at a
                    // deeper indent, attach to it. For example, G (group, indent 0), A (indent 1)
                    // and B (indent 0) put A under G and B at the top level.
                    if (currResponse.Type == eResponseType.Group)
                    {
                        groupResponseStack.Push(currResponse.EntryCode);
                    }
                }
            }

            #endregion

            #endregion

            #region IResponseCollection Members
            /// <summary>
            /// Retrieve the responsesharing object - a property used by all the object which have the same ParentResponse
            /// This object is not serialized
            /// </summary>
            public IResponseSharing SharingProperties
            {
                get
                {
                    return _mMyResponseSharing;
                }
                set
                {
                    // The new object replaces the old one on every item, and through each Response
                    // it reaches that response's own children.
                    _mMyResponseSharing = value;
                    IEnumerator<IResponse> ienum = GetEnumerator();
                    while (ienum.MoveNext())
                    {
                        ienum.Current.SharingProperties = _mMyResponseSharing;
                    }
                }
            }

            /// <summary>
            /// Uses the default caption mode.
            /// </summary>
            public DorreVan.ProfileItems ToAVSProfileItems(eXTabProfileLocation location)
            {
                return ToAVSProfileItems(location, eAVSProfileResponseCaptionType.Default);
            }

            /// <summary>
            /// Transform to AVS Profile Items
            /// </summary>
            public DorreVan.ProfileItems ToAVSProfileItems(eXTabProfileLocation location, eAVSProfileResponseCaptionType captionType)
            {
                DorreVan.ProfileItems myReturnedObject = new DorreVan.ProfileItems();
                for (int i = 0; i < Count; i++)
                {
                    // Items whose sharing object has an empty shortcut are given this collection's
                    // sharing object before export. Items already carrying a shortcut keep theirs.
                    if (this[i].SharingProperties.QuestionShortcut.Length == 0)
                    {
                        this[i].SharingProperties = SharingProperties;
                    }

                    myReturnedObject.Add(this[i].ToAVSProfileItem(location, captionType));
                }

                return myReturnedObject;
            }

            /// <summary>
            /// Add a new item to the list
            /// </summary>
            /// <param name="item">New item</param>
            public override void Add(IResponse item)
            {
                // Every insertion path stamps the collection's sharing object and parent onto the
                // item, replacing what the item held before.
                IResponse myResponse = item;
                myResponse.SharingProperties = SharingProperties;
                myResponse.ParentResponse = _mMyParentResponse;
                base.Add(myResponse);
            }


            /// <summary>
            /// Insert an item at the defined position
            /// </summary>
            /// <param name="index">position</param>
            /// <param name="item">new item to insert</param>
            public override void Insert(int index, IResponse item)
            {
                IResponse myResponse = item;
                myResponse.SharingProperties = SharingProperties;
                myResponse.ParentResponse = _mMyParentResponse;
                base.Insert(index, myResponse);
            }

            /// <summary>
            /// Update an item from the list
            /// </summary>
            /// <param name="item">item to update</param>
            public override bool Update(IResponse item)
            {
                // A top-level match found by GetIndex is replaced in place. Otherwise the update
                // is tried inside each group in turn, so nested responses can be updated from the
                // top collection. The result is false when no level holds the item.
                int index = GetIndex(item);
                if (index != -1)
                {
                    IResponse newItem = item;
                    newItem.ParentResponse = _mMyParentResponse;
                    newItem.SharingProperties = SharingProperties;
                    this[index] = newItem;
                    return true;
                }

                IEnumerator<IResponse> ienum = GetEnumerator();
                while (ienum.MoveNext())
                {
                    if (ienum.Current.Type == eResponseType.Group)
                    {
                        if (ienum.Current.Responses.Update(item))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            public override IResponse GetFromUniqueIdentifier(string uniqueIdentifier)
            {
                // The top level is searched first, then each group depth-first, and the first
                // match is returned. Lookups are therefore unambiguous only while entry codes are
                // unique across the whole tree.
                IResponse response = base.GetFromUniqueIdentifier(uniqueIdentifier);
                if (response == null)
                {
                    IEnumerator<IResponse> ienum = GetEnumerator();
                    while (ienum.MoveNext())
                    {
                        if (ienum.Current.Type == eResponseType.Group)
                        {
                            response = ienum.Current.Responses.GetFromUniqueIdentifier(uniqueIdentifier);
                            if (response != null)
                            {
                                return response;
                            }
                        }
                    }
                }

                return response;
            }

            #endregion

            #region ICloneable Members

            /// <summary>
            /// Clone the object and return a new one
            /// </summary>
            /// <returns></returns>
            public IResponseCollection Clone()
            {
                return Clone(null);
            }

            /// <summary>
            /// Clone the object and return a new one
            /// </summary>
            /// <returns></returns>
            public IResponseCollection Clone(IResponse parentResponse)
            {
                // Items are cloned and added first. The parent, the last exception and a copy of
                // the sharing object are set on the new collection afterwards.
                ResponseCollection clone = new ResponseCollection();
                IEnumerator<IResponse> ienum = GetEnumerator();
                while (ienum.MoveNext())
                {
                    clone.Add(ienum.Current.Clone(parentResponse));
                }

                clone.LastException = LastException;
                clone._mMyParentResponse = parentResponse;
                if (_mMyResponseSharing != null)
                {
                    clone._mMyResponseSharing = _mMyResponseSharing.Clone();
                }

                return clone;
            }

            /// <summary>
            /// The last exception
            /// </summary>
            public Exception LastException { get; private set; }
            #endregion

            #region IJSONTransformable Members

            /// <summary>
            /// Convert the question to JSON
            /// </summary>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                // Each response's closed JSON object is appended in list order.
                JSONBuilder rb = new JSONBuilder();
                foreach (IResponse response in this)
                {
                    rb.Append(response.ToJSON(jsonSettings));
                }

                return rb.ToString();
            }

            /// <summary>
            /// Convert the question to JSON
            /// </summary>
            /// <param name="verbose">boolean telling if detailed informations about the questions are needed</param>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON(bool verbose)
            {
                JSONQuestionSettings jsonSettings =
                    new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), verbose, false,
                                             false);
                return ToJSON(jsonSettings);
            }

            /// <summary>
            /// Convert the question to JSON - brief mode by default
            /// </summary>
            /// <returns>JSON if not error else string.Empty</returns>
            public string ToJSON()
            {
                return ToJSON(false);
            }
            #endregion
        }
        #endregion

        #endregion

        #region Shared functions

        /// <summary>
        /// Get an instance of a question object
        /// </summary>
        /// <returns></returns>
        [CLSCompliant(false)]
        public static IQuestion GetQuestion()
        {
            // Returns an empty question with an undefined Id and Type set to Chapter. Set Key or
            // Id and call Refresh to fill it.
            return new Question();
        }

        /// <summary>
        /// Get a question by is shortcut - can be generate the calculated variable too
        /// </summary>
        /// <param name="shortcut"></param>
        [CLSCompliant(false)]
        public static IQuestion GetQuestionByShortcut(string shortcut)
        {
            // Resolves the shortcut to a key, then builds and refreshes a question from it,
            // attaching the calculated definition for calculated variables. Null means the
            // shortcut is unknown; a failed Refresh still returns the question.
            string myKey = GetQuestionKeyByShortcut(shortcut);
            if (myKey == string.Empty)
            {
                return null;
            }

            IQuestion question = GetQuestion();
            question.Key = myKey;
            question.Refresh();

            // Keys of the form "-1|" plus an id come from the calculated-variable branch of
            // GetQuestionKeyByShortcut. For example, "-1|42" loads calculated question 42, and ids
            // of zero or less are ignored.
            if (myKey.StartsWith("-1|"))
            {
                string statId = myKey.Replace("-1|", string.Empty);
                if (MathUsefull.IsNumber(statId))
                {
                    int nId = Converter.ToInt(statId);
                    if (nId > 0)
                    {
                        question.CalculatedQuestion = CalculatedQuestionFactory.GetCalculatedQuestion(nId);
                    }
                }
            }

            return question;
        }

        /// <summary>
        /// Get a question key by his shortcut
        /// </summary>
        /// <param name="shortcut"></param>
        public static string GetQuestionKeyByShortcut(string shortcut)
        {
            // Uses the survey currently open in AppContext.
            TalraRel survey = AppContext.GetSurvey();
            return GetQuestionKeyByShortcut(survey, shortcut);
        }

        /// <summary>
        /// Get the questionKey from the questionnaire using the shortcut
        /// </summary>
        /// <param name="shortcut">string</param>
        /// <returns>Question key return : string.Empty on error</returns>
        public static string GetQuestionKeyByShortcut(TalraRel survey, string shortcut)
        {
            // The shortcut is first looked up in the cached survey dictionary. When it is absent
            // there, the current user's calculated variables are searched by name, and the first
            // match gives "-1|" plus its id. An empty string means no dictionary, no user or no
            // match.
            Hashtable shortcuts = ShortcutCache.GetInstance().GetDictionary(survey);
            // The dictionary has a problem
            if (shortcuts == null) return string.Empty;

            if (!shortcuts.ContainsKey(shortcut))
            {
                User myUser = AppContext.GetUser();
                if (myUser == null) return string.Empty;

                ICalculatedQuestionCollection calcQuestionsCol =
                    CalculatedQuestionFactory.GetCollection(survey.Id, myUser);
                foreach (ICalculatedQuestion question in calcQuestionsCol)
                {
                    if (question.Name == shortcut)
                    {
                        return "-1|" + question.Id;
                    }
                }
                return string.Empty;
            }

            // The dictionary values are cast to string and returned as the question key.
            return (string)shortcuts[shortcut];
        }

        /// <summary>
        /// Get an instance of a response object
        /// </summary>
        [CLSCompliant(false)]
        public static IResponse GetResponse()
        {
            // Returns a standalone response with default values and an empty entry code.
            return new Response();
        }

        /// <summary>
        /// EntryCode mode returns the entry code only when a response is given. AJAX mode wraps the
        /// caption as a JSON object with one Caption member, and any other mode returns the caption
        /// unchanged.
        /// </summary>
        private static string GetAVSCaption(eAVSProfileResponseCaptionType captionType, string caption, IResponse response)
        {
            if (captionType == eAVSProfileResponseCaptionType.EntryCode && response != null)
            {
                return response.EntryCode;
            }

            if (captionType == eAVSProfileResponseCaptionType.AJAXSpecific)
            {
                Hashtable ht = new Hashtable { { "Caption", caption } };
                return JSON.JsonEncode(ht);
            }

            return caption;
        }

        /// <summary>
        /// Get a collection of questions type questionCollection
        /// </summary>
        /// <param name="myNode">Xml node corresponding that should container several questions</param>
        [CLSCompliant(false)]
        public static IQuestionCollection GetCollection(XmlNode myNode, IXTabDefinitionContext context)
        {
            // Loads questions in the ToXml format; each question is refreshed by its loader while
            // it is built.
            return new QuestionCollection(myNode, context);
        }

        /// <summary>
        /// Get a collection of questions type questionCollection
        /// </summary>
        /// <param name="myNode">Xml node corresponding that should container several questions</param>
        [CLSCompliant(false)]
        public static IQuestionCollection GetCollection(XmlNode myNode, ref IXTabDefinitionContext context, ref IPortfolioReport report)
        {
            // Loads questions in the analyse.xml format; problems go into report.
            return new QuestionCollection(myNode, ref context, ref report);
        }

        /// <summary>
        /// Get a collection of questions
        /// </summary>
        [CLSCompliant(false)]
        public static IQuestionCollection GetCollection()
        {
            // Returns an empty collection for callers that add questions themselves; Add still
            // renames duplicate identifiers.
            return new QuestionCollection();
        }

        /// <summary>
        /// Get a collection of a response
        /// </summary>
        [CLSCompliant(false)]
        public static IResponseCollection GetResponseCollection()
        {
            // Returns an empty top-level response collection with no parent and an empty shared
            // shortcut.
            return new ResponseCollection();
        }
        #endregion

        #region constants
        /// <summary>
        /// Xml of the collection of question - Include sub questions/loops etc...
        /// </summary>
        public const string XmlNameQuestionCollection = "Questions";

        /// <summary>
        /// Separator used for question with same unique identifier (Key). Applicable at list of question not list of respons
        /// </summary>
        public const string DuplicateIdSeparator = "~#D#~";
        #endregion
    }
}
