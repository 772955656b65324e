/*
 * Builds and persists calculated questions: a database row holds the name, type, level, script and
 * an XML list of caption/script responses, and saving also pushes the same definition to
 * SyvonixVistaCtrl. Loading parses that XML into ResponseOfCalculatedQuestion items and, for saved
 * questions, pairs the i-th stored response with the i-th response of the engine question made by
 * ToQuestion. Save must rebuild the XML from Responses before the base save, then reloads the
 * engine and re-parses the XML so the pairing follows the new definition. Level ids are turned
 * into level positions through GetLevelMap, and collections share one map across all their items.
 * The static methods are the only way to create these private types from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Exceptions;
using VelsaTix.Survey.Scripting;
using VelsaTix.User;
using DorreVan;
using Converter = MelveZo.Converter;
using Schemas = VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.Survey.UserData
{
    static public class CalculatedQuestionFactory
    {
        public const string ObjectType = "calculatedquestion";
        #region Local sub class
        #region ResponseOfCalculatedQuestion
        [Serializable]
        private class ResponseOfCalculatedQuestion : IResponseOfCalculatedQuestion
        {
            private readonly IContext _context;

            /// <summary>
            /// Builds a response with no linked engine response; ToJSON then writes the caption as
            /// the JSON name itself.
            /// </summary>
            public ResponseOfCalculatedQuestion(IContext context, string caption, string script)
            {
                _context = context;
                Caption = caption;
                Script = script;
            }

            /// <summary>
            /// Links the response to the engine response at the same position; ToJSON uses that
            /// response's builder for the other JSON fields.
            /// </summary>
            public ResponseOfCalculatedQuestion(IContext context, string caption, string script, IResponse response)
            {
                _context = context;
                Response = response;
                Caption = caption;
                Script = script;
            }

            public String Caption { get; set; }
            public String Script { get; set; }
            public IResponse Response { get; private set; }

            /// <summary>
            /// Adds a script header line with the given version unless the script already holds
            /// one, matched by an ordinal, case-sensitive substring search.
            /// </summary>
            public string ToScript(string version)
            {
                string ret = Script;
                if (ret.IndexOf("'#askiascript -", StringComparison.Ordinal) == -1) {
                    ret = "'#askiascript -script -v" + version + "\r\n" + ret;
                }
                return ret;
            }

            public string ToJSON()
            {
                // Defaults to an adaptor for the response's own context with all three flags
                // false.
                return ToJSON(new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(_context), false, false, false));
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                // Null settings fall back to the defaults, so callers such as the collection's
                // parameterless ToJSON can pass null.
                if (jsonSettings == null) {
                    return ToJSON();
                }
                IResponse response = Response;
                // The engine response's builder must already have an open object, since
                // CloseObject runs on both branches; with no response the object is opened here
                // instead.
                JSONBuilder jb = response != null ? response.GetJSONBuilder(jsonSettings) : new JSONBuilder();
                // a response made by GetResponse(context, caption, script) has no linked response: its caption is its name
                if (response == null) { jb.OpenObject(); jb.Append("name", Caption); }
                // The definition always uses the 1.0 header, while the question-level ToScript
                // uses 2.0.
                jb.Append("definition", jsonSettings.Adaptor.Beautify(ToScript("1.0")));
                jb.CloseObject();
                return jb.ToString();
            }
        }
        #endregion

        #region ResponseOfCalculatedQuestionCollection
        [Serializable]
        private class ResponseOfCalculatedQuestionCollection : BasicListBase<IResponseOfCalculatedQuestion>, IResponseOfCalculatedQuestionCollection
        {
            public string ToJSON()
            {
                // Passing null makes each response fall back to its own default settings.
                return ToJSON(null);
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                // Each response's JSON is appended in collection order; separators and any
                // enclosing array come from JSONBuilder.Append.
                JSONBuilder jb = new JSONBuilder();
                foreach (IResponseOfCalculatedQuestion response in this) {
                    jb.Append(response.ToJSON(jsonSettings));
                }

                return jb.ToString();
            }
        }
        #endregion

        #region CalculatedQuestion
        [Serializable]
        private class CalculatedQuestion : DbObjectBase, ICalculatedQuestion
        {
            #region Local constantes
            const string XmlResponsesRoot = "Responses";
            const string XmlResponse = "Response";
            const string XmlCaption = "Caption";
            const string XmlScript = "Script";
            #endregion

            /// <summary>
            /// Maps a level id stored in the row to its position in the engine's level list; it can
            /// be shared with other questions of the same collection.
            /// </summary>
            private IDictionary<int, int> _levelMap;
            /// <summary>
            /// Level position used by the engine; -1 means not resolved yet, and UpdateLevelIndex
            /// fills it lazily.
            /// </summary>
            private int _levelIndex = -1;

            /// <summary>
            /// A new, unsaved question with an empty response list.
            /// </summary>
            public CalculatedQuestion(IContext context) : base(context, Schemas.Table.CalculatedQuestions)
            {
                Responses = new ResponseOfCalculatedQuestionCollection();
                PermissionKey = "calculatedQuestions";
                Init();
            }
            /// <summary>
            /// Loads the row by id, then parses its response XML; this constructor leaves the level
            /// map unset, so it is fetched on the first LevelId read or on Save.
            /// </summary>
            public CalculatedQuestion(IContext context, int calculatedQuestionId) : base(context, Schemas.Table.CalculatedQuestions)
            {
                Responses = new ResponseOfCalculatedQuestionCollection();
                PermissionKey = "calculatedQuestions";
                Init(calculatedQuestionId);
                InitResponseFromXml();
            }

            public CalculatedQuestion(IContext context, DbObjectComposite dbObject)
                : base(context, Schemas.Table.CalculatedQuestions)
            {
                // No map is passed, so Init fetches one itself when the row has a survey.
                Init(dbObject, null);
            }
            public CalculatedQuestion(IContext context, DbObjectComposite dbObject, IDictionary<int, int> levelMap)
                : base(context, Schemas.Table.CalculatedQuestions)
            {
                Init(dbObject, levelMap);
            }

            /// <summary>
            /// Shared loader for row-based construction: resets Responses, loads the row, parses
            /// the XML, then keeps the given map or fetches one only when none is given and
            /// SurveyId is positive.
            /// </summary>
            new void Init(DbObjectComposite dbObject, IDictionary<int, int> levelMap)
            {
                Responses = new ResponseOfCalculatedQuestionCollection();
                PermissionKey = "calculatedQuestions";
                Init(dbObject);
                InitResponseFromXml();
                _levelMap = levelMap == null && SurveyId > 0 ? GetLevelMap(Context) : levelMap;
            }

            private void InitResponseFromXml()
            {
                // Clearing first means a failure below leaves the question with no responses
                // rather than stale ones.
                Responses.Clear();
                if (MyDbObject[Schemas.Table.CalculatedQuestions.Responses].ValueAsString == String.Empty) {
                    return;
                }

                string XmlContent = MyDbObject[Schemas.Table.CalculatedQuestions.Responses].ValueAsString;

                #region Fix Xml content
                // Correction of previous version could have exist which not correctly serialize
                // the response of the calculated question
                // Encode correctly HTML part
                if (XmlContent != "<Responses/>") {
                    // Escapes any '<' that does not start an opening or closing Response,
                    // Responses, Script or Caption tag; for example "<b>" becomes "&lt;b>" before
                    // the next rule runs.
                    Regex regex = new Regex("<(?!/?Responses?|/?Script|/?Caption)");
                    XmlContent = regex.Replace(XmlContent, "&lt;");
                    // Same rule for '>': it is escaped unless it directly follows one of the four
                    // tag names; the captured group keeps the preceding character, for example
                    // "a>b" becomes "a&gt;b".
                    regex = new Regex("((?<!Responses?|Script|Caption))>");
                    XmlContent = regex.Replace(XmlContent, "$1&gt;");
                }
                
                // Replace in database with new format
                if (XmlContent != MyDbObject[Schemas.Table.CalculatedQuestions.Responses].ValueAsString) {
                    string sql = "UPDATE " + Schemas.Table.CalculatedQuestions.TableName + " SET " +
                                "[" + Schemas.Table.CalculatedQuestions.Responses + "]='" + Query.FormatString(XmlContent) + "' WHERE " +
                                "[" + Schemas.Table.CalculatedQuestions.Id + "]=" + Id;
                    Query query = QueryFactory.GetQuery();
                    query.Execute(sql);
                    
                    // Keeps the in-memory row equal to the stored row, so the parse below reads
                    // the escaped text.
                    MyDbObject[Schemas.Table.CalculatedQuestions.Responses].Value = XmlContent;    
                }
                #endregion

                #region Init Responses collection
                XmlDocument x = new XmlDocument();
                try {
                    x.LoadXml(MyDbObject[Schemas.Table.CalculatedQuestions.Responses].ValueAsString);
                }
                catch (Exception e) {
                    // Invalid XML records the error and leaves Responses empty instead of
                    // throwing.
                    SetException(new InvalidXmlDefinitionException(this, e), true);
                    return;
                }

                // The engine question is built for every parse, even for an unsaved copy whose
                // responses are not read.
                IQuestion question = this.ToQuestion();
                // An unsaved question (a copy made by CopyTo) has no engine responses yet, so its
                // responses are not paired.
                bool isUnsaved = (Id == 0);
                // Fails when there is no root element, or when a saved question's engine response
                // count differs from the number of XML child nodes; for example 3 engine responses
                // against 2 stored ones records an error and keeps Responses empty.
                if (x.DocumentElement == null || (x.DocumentElement != null && 
                                                 !isUnsaved && !(question.Responses.Count == x.DocumentElement.ChildNodes.Count))){
                    SetException(new InvalidDefinitionException(this, "Cannot initialized the responses of the calculated question. The count between stored xml responses and responses in SyvonixVistaCtrl doesn't match"), true);
                }
                else {
                    for (int i = 0; i < x.DocumentElement.ChildNodes.Count; i++) {
                        // Pairing is by position: XML child i goes with engine response i.
                        IResponse xcResponse = isUnsaved ? null : question.Responses[i];
                        XmlNode node = x.DocumentElement.ChildNodes[i];
                        String caption = String.Empty;
                        String script = String.Empty;
                        // Only Caption and Script children are read; InnerText decodes the
                        // entities written by UpdateResponses, and when a child name repeats the
                        // last one wins.
                        for (int index = 0; index < node.ChildNodes.Count; index++) {
                            if (node.ChildNodes[index].Name == XmlCaption)
                                caption = node.ChildNodes[index].InnerText;
                            if (node.ChildNodes[index].Name == XmlScript)
                                script = node.ChildNodes[index].InnerText;
                        }

                        // A response with an empty caption is dropped, but i still advances, so
                        // the responses after it stay paired with the engine responses at the same
                        // positions.
                        if (caption != String.Empty) {
                            Responses.Add(new ResponseOfCalculatedQuestion(Context, caption, script, xcResponse));
                        }
                    }
                }
                #endregion
            }

            /// <summary>
            /// Build the XML content from the Responses property and set the database.
            /// This function must be called before the Save() function. Otherwise the content of the 
            /// database won't be update during the saving process.
            /// </summary>
            private void UpdateResponses()
            {
                // Writes one Response element per item in collection order, with caption and
                // script HTML-encoded so the text survives the parse in InitResponseFromXml.
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlResponsesRoot + ">");
                builder.AppendLine();

                IEnumerator<IResponseOfCalculatedQuestion> iter = Responses.GetEnumerator();
                while (iter.MoveNext()) {
                    builder.Append("<" + XmlResponse + ">");
                    builder.AppendLine();
                    builder.Append("<" + XmlCaption + ">" + Converter.HTMLEncode(iter.Current.Caption) + "</" + XmlCaption + ">");
                    builder.AppendLine();
                    builder.Append("<" + XmlScript + ">" + Converter.HTMLEncode(iter.Current.Script) + "</" + XmlScript + ">");
                    builder.AppendLine();
                    builder.Append("</" + XmlResponse + ">");
                    builder.AppendLine();
                }

                builder.Append("</" + XmlResponsesRoot + ">");
                // Only the in-memory row is set; the database changes when the base save runs.
                MyDbObject[Schemas.Table.CalculatedQuestions.Responses].Value = builder.ToString();
            }
            #endregion

            #region Properties
            public override string Name
            {
                get { return base.Name; }
                set
                {
                    // Trims the value and removes one leading '@', so " @age " is stored as "age";
                    // Shortcut adds the '@' back.
                    string s = value.Trim();
                    Regex regex = new Regex("^@");
                    base.Name = regex.Replace(s, "");
                }
            }

            public string Shortcut
            {
                get
                {
                    string ret = Name;
                    if (!ret.StartsWith("@")) {
                        ret = "@" + ret;
                    }
                    return ret;
                }
            }

            public eCalculatedQuestionType Type
            {
                // The stored integer is cast as is, with no check that it names a defined
                // eCalculatedQuestionType value.
                get { return (eCalculatedQuestionType) MyDbObject[Schemas.Table.CalculatedQuestions.Type].ValueAsInt; }
                set { MyDbObject[Schemas.Table.CalculatedQuestions.Type].Value = (int) value; }
            }

            public int SurveyId
            {
                get { return MyDbObject[Schemas.Table.CalculatedQuestions.SurveyId].ValueAsInt; }
                set { MyDbObject[Schemas.Table.CalculatedQuestions.SurveyId].Value = value; }
            }

            public String Script
            {
                get { return MyDbObject[Schemas.Table.CalculatedQuestions.Script].ValueAsString; }
                set { MyDbObject[Schemas.Table.CalculatedQuestions.Script].Value = value; }
            }

            public String LongCaption
            {
                get { return MyDbObject[Schemas.Table.CalculatedQuestions.LongCaption].ValueAsString; }
                set { MyDbObject[Schemas.Table.CalculatedQuestions.LongCaption].Value = value; }
            }

            /// <summary>
            /// Replaced with a new empty collection by each constructor and Init, and refilled by
            /// InitResponseFromXml.
            /// </summary>
            public IResponseOfCalculatedQuestionCollection Responses { get; set; }

            #region One to one relation
            public IQuestion ToQuestion()
            {
                // Builds an engine question whose key joins "-1|" with this row's Id; CanDelete
                // searches other definitions for that same key text.
                IQuestion question = QuestionFactory.GetQuestion(Context);
                question.Key = "-1|" + Id;
                question.RemoveInPackage = GetPackageRemoveItem();
                question.Shortcut = Shortcut;
                // Refresh runs after the key and shortcut are set and before the captions, so both
                // captions come from LongCaption, not from whatever the refresh loaded.
                question.Refresh(false);
                question.ShortCaption = LongCaption;
                question.LongCaption = LongCaption;
                // Links back to this object, so the question can reach the calculated definition.
                question.CalculatedQuestion = this;
                return question;
            }
            #endregion

            #region Special case
            /// <summary>
            /// The getter returns the level position, not the stored level id; the setter also
            /// takes a position, which Save turns back into an id through the map.
            /// </summary>
            public int LevelId
            {
                get
                {
                    UpdateLevelIndex();
                    return _levelIndex;
                }
                set
                {
                    _levelIndex = value;
                }
            }

            private void UpdateLevelIndex()
            {
                // Runs once per question: once a position is found, later calls return at once.
                if (_levelIndex != -1) {
                    return;
                }
                // Fetches the map lazily; with no engine control it stays null and the position
                // stays -1.
                if (_levelMap == null) _levelMap = CalculatedQuestionFactory.GetLevelMap(Context);
                if (_levelMap == null) return;

                // A stored level id missing from the map leaves the position at -1, so the lookup
                // is tried again on the next read.
                if (_levelMap.ContainsKey(MyDbObject[Schemas.Table.CalculatedQuestions.LevelId].ValueAsInt)) {
                    _levelIndex = _levelMap[MyDbObject[Schemas.Table.CalculatedQuestions.LevelId].ValueAsInt];
                }
            }
            #endregion

            #endregion

            #region Global function

            /// <summary>
            /// Picks the remove-in-package list for ToQuestion from ApplyTo; three values have
            /// their own string and any other value falls back to the last one.
            /// </summary>
            private string GetPackageRemoveItem()
            {
                if (ApplyTo == ApplyToUsage.WebCATIWeb) {
                    return ";-1;-2;-3;";
                }
                if (ApplyTo == ApplyToUsage.WebExcel) {
                    return ";-1;-2;-4;";
                }
                return (ApplyTo == ApplyToUsage.WebAndWebExcelButNotWebCati) ? ";-1;-3;-4;" : ";-2;-3;-4;";
            }

            #region CopyTo
            public ICalculatedQuestion CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
            {
                // Without a target survey, copying records an exception and writes it to the
                // report.
                if (adaptor.TargetContext?.Survey == null) {
                    SetException(new CouldNotCopyTargetSurveyUndefinedException(this), true);
                    report.AppendTitle("Copy of the calculated question error");
                    report.Append(LastException.Message);
                    return null;
                }

                report.AppendTitle("Copy the calculated question '" + Name + "' in the survey '" + adaptor.TargetContext.Survey.Name + "'...");

                // Create a new CalculatedQuestion object
                DbObjectComposite item = new DbObjectComposite(Context, Schemas.Table.CalculatedQuestions);
                item[Schemas.Table.CalculatedQuestions.Name].Value = Name;
                item[Schemas.Table.CalculatedQuestions.LongCaption].Value = MyDbObject[Schemas.Table.CalculatedQuestions.LongCaption].Value;
                item[Schemas.Table.CalculatedQuestions.Type].Value = MyDbObject[Schemas.Table.CalculatedQuestions.Type].Value;
                item[Schemas.Table.CalculatedQuestions.LevelId].Value = MyDbObject[Schemas.Table.CalculatedQuestions.LevelId].Value;
                item["ApplyTo"].Value = MyDbObject["ApplyTo"].Value;
                item[Schemas.Table.CalculatedQuestions.SurveyId].Value = adaptor.TargetContext.Survey.Id;

                // Copy script definition an replace boolean comparaison if the script isn't translated
                string sRet;
                // Closed and Probability questions keep their definition in the response XML, so
                // that XML is translated; other types translate the script column.
                if (Type == eCalculatedQuestionType.Closed || Type == eCalculatedQuestionType.Probability) {
                    sRet = adaptor.ToTargetSurvey(MyDbObject[Schemas.Table.CalculatedQuestions.Responses].ValueAsString);

                    // Update the setters
                    item[Schemas.Table.CalculatedQuestions.Responses].Value = sRet;
                }
                else {
                    sRet = adaptor.ToTargetSurvey(MyDbObject[Schemas.Table.CalculatedQuestions.Script].ValueAsString);
                    // Update the setters
                    item[Schemas.Table.CalculatedQuestions.Script].Value = sRet;
                }

                // An empty translation counts as failure, and the adaptor's last exception
                // explains it when one was recorded.
                if (sRet == String.Empty) {
                    if (adaptor.LastException != null) {
                        report.Append("Error during the script translation: " + adaptor.LastException.Message);
                    }
                    else {
                        report.Append("Unknown error during the script translation");
                    }
                    return null;
                }

                // Built in the target context; with no map given and a positive survey id, Init
                // fetches the target's level map.
                ICalculatedQuestion cq = new CalculatedQuestion(adaptor.TargetContext, item);
                // Saving runs the full Save path in the target context, including the engine
                // reload and the default sharing for a new row.
                if (cq.Save()) {
                    report.Append("Import of the calculated question '" + cq.Name + "' was sucessfully done");
                    return cq;
                }

                report.Append("Cannot save the calculated question '" + cq.Name + "'");
                if (cq.LastException != null) {
                    report.Append(cq.LastException.Message);
                }
                return null;
            }

            #endregion

            #region CanSave & CanDelete functions
            protected override bool CanSave()
            {
                // Check Shortcut is not empty OR doesn't correspond to regex
                Regex r = new Regex("^([a-zA-Z0-9À-ÿ_]+)$");
                if (string.IsNullOrWhiteSpace(Name) || !r.IsMatch(Name)) {
                    SetException(new InvalidShortcutException(), true);
                    return false;
                }
                
                // Looks for another non-deleted row in the same survey whose column named by the
                // schema entity holds the same name; the Id test excludes this row itself.
                string sql = "SELECT [" + Schemas.Table.CalculatedQuestions.Id + "] FROM [" + Schemas.Table.CalculatedQuestions.TableName + "] " +
                    "WHERE [" + MyDbObject.SchemaEntity.Name + "]='" + Query.FormatString(Name) + "' " +
                    "AND [" + Schemas.Table.CalculatedQuestions.Id + "]<>" + Id + " AND [" + Schemas.Table.CalculatedQuestions.SurveyId + "]=" + SurveyId +
                    " AND [" + Schemas.Table.CalculatedQuestions.IsDeleted + "]=0";

                if (IsRiskOfDuplicate(sql)) return false;

                // Sharing rights are checked before the base rules, and the && skips the base
                // check when they fail.
                return CanEditSharingItem(false) && base.CanSave();
            }

            override protected bool CanDelete()
            {
                // Counts references to this question in filters, variables and portfolio items of
                // the same survey, searching for the key text built in ToQuestion; wrapping it as
                // "(-1|5)" keeps id 5 from matching id 15.
                string sql = string.Format(@"SELECT 
(SELECT Count([SubPopulationId]) FROM [AV_Survey_SubPopulations] 
WHERE [Script] like '%(-1|{0})%' 
AND [SurveyId] = {1} AND [IsDeleted] = 0
) AS SubPopTotal
,
(SELECT Count([VariableId]) FROM 
[AV_Survey_Variables] 
WHERE ([NumericScript] like '%(-1|{2})%' 
OR [Responses] like '%(-1|{3})%')
AND [SurveyId] = {4} AND [IsDeleted] = 0
)AS VariableTotal
,
(SELECT Count(i.[FolderContentId]) FROM 
[AV_FolderContent] i INNER JOIN [AV_Folders] p ON i.[FolderId] = p.[FolderId]
WHERE (i.[FolderContentDefinition] like '%""-1|{5}""%' OR i.[FolderContentDefinition] like '%(-1|{6})%')
AND p.[SurveyId] = {7} AND p.[IsDeleted] = 0 AND i.[IsDeleted] = 0
)AS PortfolioTotal", Id, SurveyId, Id, Id, SurveyId, Id, Id, SurveyId);

                // Get the calculated question totals used as filter, in conditions etc...
                Query qry = QueryFactory.GetQuery();
                System.Data.IDataReader dr = qry.GetReader(sql);
                // A null reader skips the reference check and goes straight to the sharing and
                // base rules.
                if (dr != null) {
                    bool hasFilterRef = false, hasVarsRef = false, hasPfRef = false;
                    if (dr.Read()) { 
                        hasFilterRef = (int)dr["SubPopTotal"] > 0;
                        hasVarsRef = (int)dr["VariableTotal"] > 0;
                        hasPfRef = (int)dr["PortfolioTotal"] > 0;
                    }
                    dr.Close();
                    if (hasFilterRef || hasVarsRef || hasPfRef) {

                        // Builds the list of places that use the question; for example filter,
                        // variable and portfolio hits give "filter(s), variable(s) and
                        // portfolio(s)", and only a variable hit gives "variable(s)".
                        string refError = (hasFilterRef ? "filter(s)" : "");
                        if (hasVarsRef && !hasPfRef) {
                            if (refError != "")
                                refError += " and ";
                            refError += "variable(s)";
                        }
                        else if (!hasVarsRef && hasPfRef) {
                            if (refError != "")
                                refError += " and ";
                            refError += "portfolio(s)";
                        }
                        else if (hasVarsRef && hasPfRef) {
                            if (refError != "")
                                refError += ", ";
                            refError += "variable(s) and portfolio(s)";
                        }

                        SetException(new Exception("Cannot delete this variable because it's used in " + refError + "."), true);
                        return false;
                        
                    }
                }

                return CanDeleteSharingItem(false) && base.CanDelete();
            }
            #endregion

            #region Save

            public override bool Save()
            {
                // Must run first, so the base save writes the XML built from the current
                // Responses.
                UpdateResponses();

                #region Save into Askiavistactrl 

                // A position set through LevelId is turned back into a level id: the first map key
                // whose position matches is stored; with map {10:0, 20:1} and position 1, the
                // column becomes 20.
                if (_levelIndex != -1) {
                    if (_levelMap == null) _levelMap = CalculatedQuestionFactory.GetLevelMap(Context);
                    if (_levelMap != null) {
                        foreach (var keyId in _levelMap.Keys.Where(keyId => _levelIndex == _levelMap[keyId])) {
                            MyDbObject[Schemas.Table.CalculatedQuestions.LevelId].Value = keyId;
                            break;
                        } 
                    }
                }
                else {
                    // With no position set, it is resolved from the stored level id, so the engine
                    // receives a position too.
                    UpdateLevelIndex();
                }

                DorreVan.CalculatedQuestion cqctrl = new DorreVan.CalculatedQuestion();
                // Read before the base save, since Id > 0 afterwards then marks a row that was
                // just inserted and needs the default sharings.
                bool isNewItem = (Id == 0);

                if (!base.Save()) {
                    return false;
                }

                if (isNewItem && Id > 0) {
                    IUserSharingBaseCollection sharings = UserSharingFactory.GetDefaultSharingCollection(Context).ToCollectionBase();
                    SaveSharing(sharings);
                }

                cqctrl.lId = Id;
                cqctrl.lOwnerId = CreatedBy;
                cqctrl.nApplyTo = (short) ApplyTo;
                cqctrl.strShortcut = Name;
                cqctrl.strLongCaption = LongCaption;
                cqctrl.nCalculatedType = (short) Type;
                cqctrl.strNumericScript = Script;
                // The engine gets the level position, which is -1 when it could not be resolved.
                cqctrl.nLevel = _levelIndex;

                // Responses are rebuilt on the engine side only for the types that use them; other
                // types rely on the numeric script.
                if (Type == eCalculatedQuestionType.Closed || Type == eCalculatedQuestionType.Probability) {
                    cqctrl.DeleteAllResponses();
                    IEnumerator<IResponseOfCalculatedQuestion> iter = Responses.GetEnumerator();
                    while (iter.MoveNext()) {
                        cqctrl.AddResponse(iter.Current.Caption, iter.Current.Script);
                    }
                }

                // This check runs after the database save, so a false return here leaves the row
                // and any new sharings already written.
                if (Context?.Survey == null || Context.SyvonixVistaCtrl == null) {
                    SetException(new CouldNotSaveIncompleteContextException(this), true);
                    return false;
                }

                // A negative return from the atomic reload means the engine rejected the
                // definition, and that code goes into the exception.
                short ret = Context.SyvonixVistaCtrl.ReloadCalculatedQuestionAtomic(Context.Survey.Id, cqctrl);
                if (ret < 0) {
                    SetException(new SyvonixVistaCtrlCouldNotReloadException(this, ret), true);
                    return false;
                }
                // Re-parses after the engine reload, so responses are paired with the engine's
                // updated response list.
                InitResponseFromXml();
                #endregion

                return true;
            }
            #endregion

            #region ToScript, ToJSON

            public string ToScript()
            {
                string ret = Script;
                // Same header rule as the response script, but with version 2.0.
                if (ret.IndexOf("'#askiascript -", StringComparison.Ordinal) == -1) {
                    ret = "'#askiascript -script -v2.0\r\n" + ret;
                }
                return ret;
            }

            public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                IQuestion q = ToQuestion();
                // The builder from the engine question must hold an open object, which CloseObject
                // ends below.
                JSONBuilder jb = q.GetJSONBuilder(jsonSettings);
                jb.Append("md5", GetMd5());
                jb.Append("permission", (double)GetPermission(false));
                jb.Append("resharing", (double)GetResharingPermission(false));
                // The level, the definition and the responses are only sent in verbose mode;
                // Numeric questions send their script and all other types send the response list.
                if (jsonSettings.Verbose) {
                    jb.Append("level", (double)LevelId);
                    if (Type == eCalculatedQuestionType.Numeric) {
                        jb.Append("definition", jsonSettings.Adaptor.Beautify(ToScript()));
                    }
                    else {
                        jb.Append("responses", Responses.ToJSON(jsonSettings), false);
                    }
                }

                jb.CloseObject();
                return jb.ToString();
            }

            #endregion

            #region Sharing functions

            public IUserSharingCollection GetSharings()
            {
                return base.GetSharings(false);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return base.SaveSharing(collection, false);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return base.DeleteSharing(collection, false);
            }

            #endregion
        }
        #endregion

        #region CalculatedQuestionCollection
        [Serializable]
        private class CalculatedQuestionCollection : BasicListBase<ICalculatedQuestion>, ICalculatedQuestionCollection
        {
            private readonly IContext _context;

            public CalculatedQuestionCollection(IContext context, bool all = false)
            {
                _context = context;
                // An incomplete context gives an empty collection without any query.
                if (context == null || context.User == null || context.Survey == null) return;

                string sql;

                // By default the query goes through the shared-item SQL for the current user; with
                // all set, it reads every non-deleted row of the survey ordered by name.
                if (!all) {
                    sql = GetSQLQueryForCollection(context);
                }
                else {
                    sql = "SELECT * FROM " + Schemas.Table.CalculatedQuestions.TableName + " " +
                          "WHERE " + Schemas.Table.CalculatedQuestions.SurveyId + "=" + context.Survey.Id + " AND " +
                          Schemas.Table.CalculatedQuestions.IsDeleted + "=0 ORDER BY " + Schemas.Table.CalculatedQuestions.Name;
                }

                // One level map is fetched and handed to every item, so each item avoids its own
                // engine round trip.
                IDictionary<int, int> levelMap = GetLevelMap(context);
                InitCollection(sql, levelMap);
            }

            private void InitCollection(string sqlQuery, IDictionary<int, int> levelMap)
            {
                Query qry = QueryFactory.GetQuery();
                System.Data.IDataReader reader = qry.GetReader(sqlQuery);
                while (reader.Read()) {
                    // Each reader row becomes a question through the row-based constructor, which
                    // also parses that row's response XML.
                    Add(new CalculatedQuestion(_context, new DbObjectComposite(_context, Schemas.Table.CalculatedQuestions, reader), levelMap));
                }
                reader.Close();
            }

            public IQuestionCollection ToQuestionCollection()
            {
                // Builds one engine question per calculated question, in collection order.
                IQuestionCollection questions = QuestionFactory.GetCollection(_context);
                IEnumerator<ICalculatedQuestion> iter = GetEnumerator();
                while (iter.MoveNext()) {
                    questions.Add(iter.Current.ToQuestion());
                }
                return questions;
            }

            public String ToJSON(JSONQuestionSettings jsonSettings)
            {
                JSONBuilder jb = new JSONBuilder();
                foreach (var cq in this) {
                    jb.Append(cq.ToJSON(jsonSettings));
                }
                return jb.ToString();
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Return the mapping table between level id and level index
        /// </summary>
        static public IDictionary<int, int> GetLevelMap(IContext context)
        {
            // Returns null without an engine control; callers treat null as having no level
            // positions.
            if (context == null || context.SyvonixVistaCtrl == null) return null;

            object cnt, ids, names;
            // Only the count from this call is used; each id is read again by position below.
            context.SyvonixVistaCtrl.GetLevelList(out cnt, out ids, out names);

            int len = (int)cnt;
            IDictionary<int, int> levelMap = new Dictionary<int,int>();

            // Keys are level ids and values are list positions; for example ids 10 and 20 give
            // {10:0, 20:1}, and a repeated id would make Dictionary.Add throw.
            for (int i = 0; i < len; i++) {
                int levelId = context.SyvonixVistaCtrl.GetLevelID(i);
                levelMap.Add(levelId, i);
            }

            return levelMap;
        }

        #region CalculatedQuestion
        /// <summary>
        /// A new unsaved calculated question in the given context.
        /// </summary>
        static public ICalculatedQuestion GetCalculatedQuestion(IContext context)
        {
            return new CalculatedQuestion(context);
        }

        /// <summary>
        /// Loads the question with this id and parses its responses.
        /// </summary>
        static public ICalculatedQuestion GetCalculatedQuestion(IContext context, int calculatedQuestionId)
        {
            return new CalculatedQuestion(context, calculatedQuestionId);
        }      

        /// <summary>
        /// Wraps a row that is already loaded; the level map is fetched during construction when
        /// the row has a survey.
        /// </summary>
        static public ICalculatedQuestion GetCalculatedQuestion(IContext context, DbObjectComposite dbObject)
        {
            return new CalculatedQuestion(context, dbObject);
        }
        #endregion

        #region CalculatedQuestionCollection

        /// <summary>
        /// Only the questions the current user can reach through the shared-item query.
        /// </summary>
        static public ICalculatedQuestionCollection GetCollection(IContext context)
        {
            return new CalculatedQuestionCollection(context);
        }

        /// <summary>
        /// Every non-deleted question of the current survey, with no sharing filter.
        /// </summary>
        static public ICalculatedQuestionCollection GetAllCalculatedQuestions(IContext context)
        {
            return new CalculatedQuestionCollection(context, true);
        }

        static public string SerializeCollectionToXml(IContext context)
        {
            // Reads the rows visible through the shared-item query, ordered by Id, and writes each
            // row's XML on its own line.
            string sql = GetSQLQueryForCollection(context, "*", " ORDER BY " + Schemas.Table.CalculatedQuestions.Id);
            Query qry = QueryFactory.GetQuery();
            System.Data.IDataReader reader = qry.GetReader(sql);
            StringBuilder sb = new StringBuilder();
            while (reader.Read()) {
                var fields = DbObjectFactory.GetDbFieldCollection(Schemas.Table.CalculatedQuestions.InternalSchema, reader);
                sb.AppendLine(fields.SerializeToXml());
            }
            reader.Close();
            return sb.ToString();
        }
 
        /// <summary>
        /// Returns an empty string when the context lacks a user or survey; otherwise the shared
        /// SQL builder receives the field list and order clause as given.
        /// </summary>
        static string GetSQLQueryForCollection(IContext context, string fieldsSelection = "*", string orderByClause = " ORDER BY ##fieldName##")
        {
            if (context == null || context.User == null || context.Survey == null) return "";

            // Create the SQL query string
            return DbObjectCollectionBase.GetSharedSqlString(Schemas.Table.CalculatedQuestions, context.User, context.Survey.Id, false, fieldsSelection, orderByClause);
        }
        #endregion

        #region Response of CalculatedQuestion
        /// <summary>
        /// Builds a free response with no engine link, so its JSON names it by caption.
        /// </summary>
        static public IResponseOfCalculatedQuestion GetResponse(IContext context, string caption, string script)
        {
            return new ResponseOfCalculatedQuestion(context, caption, script);
        }
        /// <summary>
        /// A new empty response list, for example to fill before setting a question's Responses.
        /// </summary>
        static public IResponseOfCalculatedQuestionCollection GetResponseCollection()
        {
            return new ResponseOfCalculatedQuestionCollection();
        }
        #endregion
    }

    /// <summary>
    /// String constants for three portfolio-related token names.
    /// </summary>
    public sealed class ePortfolioTokenOptions
    {
        public const string Portfolio = @"portfolio";
        public const string PortfolioItem = @"portfolioItem";
        public const string SubPopulation = @"subpopulation";
    }
}
