/*
 * Loads, edits, saves and exports survey calculated questions kept as rows of AV_Survey_Variables.
 * Each row holds either a numeric script or a list of caption and script responses stored as XML
 * in its Responses column. The factory hands out private implementations: a collection filled from
 * a shared-items query, the question object, and response objects with their collection. Loading a
 * question parses the stored XML into response objects and pairs them by position with the
 * responses of the question built by ToQuestion. Saving rewrites that XML, maps the level index
 * back to a LevelID, stores the row and any new sharing, pushes the question through the
 * replicable command, then reloads the responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using LorreLio;
using DorreVan;

namespace WeldeTra
{
	/// <summary>
	/// Static entry point whose methods return interfaces backed by the private classes below, so
	/// callers never build those classes directly.
	/// </summary>
	public sealed class CalculatedQuestionFactory
	{
        /// <summary>
        /// Used both as the ObjectTypeName of each question and as the object type passed to the
        /// shared SQL helper, so listed rows and saved objects share one type key.
        /// </summary>
        public const string OBJECT_TYPE = "calculatedquestion";

        [CLSCompliant(false)]
        public static ICalculatedQuestionCollection GetCollection(int SurveyId, LorreLio.User MyUser)
        {
            return new CalculatedQuestionCollection(SurveyId, MyUser);
        }
		
        [CLSCompliant(false)]
        public static ICalculatedQuestion GetCalculatedQuestion()
        {
            // Returns an unsaved question with Id 0 and empty Responses, because the parameterless
            // constructor parses no XML.
            return new CalculatedQuestion();
        }
		
        [CLSCompliant(false)]
        public static ICalculatedQuestion GetCalculatedQuestion(int CalculatedQuestionId)
        {
            // Loads the row by id and parses its responses; a parse or count failure leaves
            // Responses empty and records the exception instead of throwing.
            return new CalculatedQuestion(CalculatedQuestionId);
        }
		
        [CLSCompliant(false)]
        public static ICalculatedQuestion GetCalculatedQuestion(TelneNo.DbObjectComposite DbObject)
        {
            return new CalculatedQuestion(DbObject);
        }

        [CLSCompliant(false)]
        public static IResponseOfCalculatedQuestionCollection GetResponseCollection()
        {
            return new ResponseOfCalculatedQuestionCollection();
        }
		
        [CLSCompliant(false)]
        public static IResponseOfCalculatedQuestion GetResponse(string Caption, string Script)
	    {
            // The response has no linked IResponse, so its JSON falls back to its caption as name.
            return new ResponseOfCalculatedQuestion(Caption, Script);
	    }
        
        [Serializable]
        private class CalculatedQuestionCollection : MelveZo.BasicListBase<ICalculatedQuestion>, ICalculatedQuestionCollection
        {

            public CalculatedQuestionCollection(int surveyId, LorreLio.User user)
            {
                string SQLQuery;

                // The rows come from the SQL that the shared-items helper builds for this object
                // type, table, key and name columns, user and survey.
                SQLQuery = TelneNo.DbObjectCollectionBase.GetSharedSqlString(OBJECT_TYPE, "AV_Survey_Variables", "VariableId", "Shortcut", user, surveyId, false);
                InitCollection(SQLQuery);
            }

            private void InitCollection(string SQLQuery)
            {
                TelneNo.Query myQuery;
                DataTable st;
                IDataReader reader;

                myQuery = TelneNo.QueryFactory.GetQuery();
                // The schema is read once and handed to every row object built in the loop.
                st = myQuery.GetSchemaTable("AV_Survey_Variables");
                reader = myQuery.GetReader(SQLQuery);
                while (reader.Read())
                {
                    // Each row goes through the composite constructor, which also parses that
                    // row's responses XML; a row with bad XML still joins the list, with empty
                    // Responses.
                    this.Add(new CalculatedQuestion(new TelneNo.DbObjectComposite("AV_Survey_Variables", "VariableId", "Shortcut", st, reader)));
                }
                reader.Close();
            }

            public IQuestionCollection ToQuestionCollection()
            {
                IQuestionCollection objResult = QuestionFactory.GetCollection();
                IEnumerator<ICalculatedQuestion> objEnum = this.GetEnumerator();
                while (objEnum.MoveNext())
                {
                    // Items are converted in list order, so the question collection keeps the same
                    // order.
                    objResult.Add(objEnum.Current.ToQuestion());
                }
                return objResult;
            }

            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                MelveZo.JSONBuilder objBuilder = new MelveZo.JSONBuilder();

                foreach (ICalculatedQuestion cq in this)
                {
                    objBuilder.Append(cq.ToJSON(JSONSettings));
                }
                return objBuilder.ToString();
            }
        }

        [Serializable]
		private class CalculatedQuestion : TelneNo.DbObjectBase, ICalculatedQuestion
		{
            /// <summary>
            /// Names both the XML root element and the database column that holds the XML.
            /// </summary>
            private const string XML_RESPONSES_ROOT = "Responses";
            private const string XML_RESPONSE = "Response";
            private const string XML_CAPTION = "Caption";
            private const string XML_SCRIPT = "Script";

            /// <summary>
            /// -1 means the level index is not known yet; LevelId computes it lazily, and Save
            /// treats any other value as an index to turn back into a LevelID.
            /// </summary>
            private int m_nLevelIndex = -1;
            /// <summary>
            /// Starts as an empty collection, so a question from the parameterless constructor
            /// still has usable Responses.
            /// </summary>
            private IResponseOfCalculatedQuestionCollection m_MyResponses = new ResponseOfCalculatedQuestionCollection();

		    public CalculatedQuestion() 
		    {
                ObjectTypeName = CalculatedQuestionFactory.OBJECT_TYPE;
                PermissionKey = "calculatedQuestions";
                Init("AV_Survey_Variables", "VariableId", "Shortcut");
		    }

		    public CalculatedQuestion(int CalculatedQuestionId) 
		    {
                ObjectTypeName = CalculatedQuestionFactory.OBJECT_TYPE;
                PermissionKey = "calculatedQuestions";
                Init("AV_Survey_Variables", "VariableId", "Shortcut", CalculatedQuestionId);

                // Must run after Init, because it reads the Responses column and the Id that Init
                // loads.
                this.InitResponseFromXml();

            }
			
		    public CalculatedQuestion(TelneNo.DbObjectComposite DBObject) 
		    {
                ObjectTypeName = CalculatedQuestionFactory.OBJECT_TYPE;
                PermissionKey = "calculatedQuestions";
                Init(DBObject);

                this.InitResponseFromXml();
		    }

            private void InitResponseFromXml()
            {
                // Cleared first, so every early return below leaves Responses empty rather than
                // holding stale entries.
                m_MyResponses.Clear();

                // An empty column means no responses: nothing is parsed or written back.
                if (m_MyDbObject[XML_RESPONSES_ROOT].ValueAsString == string.Empty)
                    return;

                System.Text.RegularExpressions.Regex objRegex;
                string strTemp = m_MyDbObject[XML_RESPONSES_ROOT].ValueAsString;

                // Script text may hold bare < and > (comparisons), which would make the XML
                // unparsable. Every angle bracket that is not part of a Responses, Response,
                // Script or Caption tag is escaped, so "<Script>a<b</Script>" becomes
                // "<Script>a&lt;b</Script>". The empty form "<Responses/>" is left as it is.
                if (strTemp != "<Responses/>")
                {
                    objRegex = new System.Text.RegularExpressions.Regex("<(?!/?Responses?|/?Script|/?Caption)");
                    strTemp = objRegex.Replace(strTemp, "&lt;");
                    objRegex = new System.Text.RegularExpressions.Regex("((?<!Responses?|Script|Caption))>");
                    strTemp = objRegex.Replace(strTemp, "$1&gt;");
                }
                // The escaped text is written to the row and to the in-memory field only when
                // escaping changed it, so a later load finds it already escaped and skips this
                // update.
                if (strTemp != m_MyDbObject[XML_RESPONSES_ROOT].ValueAsString)
                {
                    string strSQL = "UPDATE AV_Survey_Variables SET [Responses]='" + TelneNo.Query.FormatString(strTemp) +
                                    "' WHERE [VariableId]=" + this.Id;
                    TelneNo.Query objQuery = TelneNo.QueryFactory.GetQuery();

                    objQuery.Execute(strSQL);
                    m_MyDbObject[XML_RESPONSES_ROOT].Value = strTemp;
                }
                System.Xml.XmlDocument objXMLDoc = new System.Xml.XmlDocument();
                // With no resolver set, loading does not fetch external resources named in the
                // stored text.
                objXMLDoc.XmlResolver = null;
                try
                {
                    objXMLDoc.LoadXml(m_MyDbObject[XML_RESPONSES_ROOT].ValueAsString);
                }
                catch (Exception ex)
                {
                    // A parse failure is recorded, not thrown; callers see empty Responses and can
                    // read the last exception.
                    m_MyLastException = ex;
                    return;
                }
                // The question built here supplies the responses that are paired with the stored
                // ones by index.
                IQuestion objQst = this.ToQuestion();
                // Stored responses are matched by position with the responses the question has
                // after ToQuestion. Pairing only works when both lists have the same length. An
                // unsaved question has no engine responses yet, so its responses are not paired.
                bool bIsUnsaved = (this.Id == 0);
                if (!bIsUnsaved && objQst.Responses.Count != objXMLDoc.DocumentElement.ChildNodes.Count)
                {
                    m_MyLastException = new Exception("Cannot initialized the responses of the calculated questions, because the count between stored xml responses and responses in AVCtrl doesn't match");
                    return;
                }
                for (int i = 0; i < objXMLDoc.DocumentElement.ChildNodes.Count; i++)
                {
                    // For an unsaved question the link stays null, so that response's JSON uses
                    // its caption as name.
                    IResponse objResponse = bIsUnsaved ? null : objQst.Responses[i];
                    System.Xml.XmlNode objXMLResponse = objXMLDoc.DocumentElement.ChildNodes[i];
                    string strCaption = string.Empty;
                    string strScript = string.Empty;
                    // Only Caption and Script children are read; any other child is ignored, and a
                    // missing one stays empty.
                    for (int k = 0; k < objXMLResponse.ChildNodes.Count; k++)
                    {
                        if (objXMLResponse.ChildNodes[k].Name == XML_CAPTION)
                            strCaption = objXMLResponse.ChildNodes[k].InnerText;
                        if (objXMLResponse.ChildNodes[k].Name == XML_SCRIPT)
                            strScript = objXMLResponse.ChildNodes[k].InnerText;
                    }
                    // A response without a caption is dropped, but i still advances, so later
                    // responses keep their index pairing. Example: with three stored responses
                    // where the second has no caption, the collection gets two items linked to
                    // question responses 0 and 2.
                    if (strCaption != string.Empty)
                        m_MyResponses.Add(new ResponseOfCalculatedQuestion(strCaption, strScript, objResponse));
                }
            }

            
            /// <summary>
            /// Rebuilds the XML from the current responses into the in-memory field only; nothing
            /// reaches the database until base.Save runs. Captions and scripts are HTML-encoded, so
            /// bare angle brackets in a script are written escaped. With no responses the result is
            /// just the root open and close tags on two lines.
            /// </summary>
            private void UpdateResponses()
            {
                System.Text.StringBuilder objBuilder = new System.Text.StringBuilder();

                objBuilder.Append("<Responses>");
                objBuilder.AppendLine();
                IEnumerator<IResponseOfCalculatedQuestion> objEnum = m_MyResponses.GetEnumerator();
                while (objEnum.MoveNext())
                {
                    objBuilder.Append("<Response>");
                    objBuilder.AppendLine();
                    objBuilder.Append("<Caption>" + MelveZo.Converter.HTMLEncode(objEnum.Current.Caption) + "</Caption>");
                    objBuilder.AppendLine();
                    objBuilder.Append("<Script>" + MelveZo.Converter.HTMLEncode(objEnum.Current.Script) + "</Script>");
                    objBuilder.AppendLine();
                    objBuilder.Append("</Response>");
                    objBuilder.AppendLine();
                }
                objBuilder.Append("</Responses>");
                m_MyDbObject[XML_RESPONSES_ROOT].Value = objBuilder.ToString();
            }

            /// <summary>
            /// Returns the three of -1 to -4 other than the one matching ApplyTo: 4 leaves out -4,
            /// 3 leaves out -3, 2 leaves out -2, and any other value, including 0 and 1, leaves out
            /// -1. Example: ApplyTo 3 gives ";-1;-2;-4;".
            /// </summary>
            private string GetPackageRemoveItem()
            {
                if (this.ApplyTo == 4)
                    return ";-1;-2;-3;";
                if (this.ApplyTo == 3)
                    return ";-1;-2;-4;";
                if (this.ApplyTo == 2)
                    return ";-1;-3;-4;";
                return ";-2;-3;-4;";
            }

		    #region Properties
            /// <summary>
            /// Returns or sets the type of the calculated question
            /// </summary>
            public eCalculatedQuestionType Type {
                get {
                    // The stored integer is cast without a range check, so an unknown value yields
                    // an enum value with no named member.
                    return (eCalculatedQuestionType)m_MyDbObject["Type"].ValueAsInt;
                }
                set {m_MyDbObject["Type"].Value = (int)value;}
            }

            /// <summary>
            /// Returns or sets the SurveyId
            /// </summary>
            public int SurveyId {
                get { return m_MyDbObject["SurveyId"].ValueAsInt; }
                set { m_MyDbObject["SurveyId"].Value = value;}
            }

            /// <summary>
            /// Returns or sets the Script
            /// </summary>
            public string Script {
                // Backed by the NumericScript column, which Save and ToScript read and CopyTo
                // copies only for types other than Closed and Probability.
                get{return m_MyDbObject["NumericScript"].ValueAsString;}
                set {m_MyDbObject["NumericScript"].Value = value;}
            }

            /// <summary>
            /// Returns or sets the LongCaption
            /// </summary>
            public string LongCaption {
                get{return m_MyDbObject["LongCaption"].ValueAsString;}
                set { m_MyDbObject["LongCaption"].Value = value; }
            }

            /// <summary>
            /// Returns or sets ResponseCollection
            /// </summary>
            public IResponseOfCalculatedQuestionCollection Responses {
                get{return m_MyResponses; }
                // The setter swaps the whole collection, and the next Save writes whatever
                // collection is set here into the XML and the reload object.
                set { m_MyResponses = value;}
            }

		    #endregion


            /// <summary>
            /// Builds a fresh IQuestion from this object's fields on every call, carrying a
            /// back-reference to this object.
            /// </summary>
            public IQuestion ToQuestion()
            {
                IQuestion objResult = QuestionFactory.GetQuestion();

                // Example: Id 42 gives the key "-1|42"; an unsaved question gives "-1|0".
                objResult.Key = "-1|" + this.Id;
                objResult.RemoveInPackage = this.GetPackageRemoveItem();
                objResult.Shortcut = this.Name;
                // Refresh runs after Shortcut is set and before the captions, and both captions
                // are then set from LongCaption.
                objResult.Refresh();
                objResult.ShortCaption = this.LongCaption;
                objResult.LongCaption = this.LongCaption;
                objResult.CalculatedQuestion = this;
                return objResult;
            }

            /// <summary>
            /// The getter fills the cache first, so it can still return -1 when no level is found;
            /// the setter stores a level index, not a LevelID, and Save translates it back.
            /// </summary>
            public int LevelId
            {
                get {
                    this.UpdateLevelIndex();
                    return m_nLevelIndex;
                }
                set
                {
                    m_nLevelIndex = value;
                }
            }
            private void UpdateLevelIndex()
            {
                // A known index is not recomputed, so a later LevelID change is not picked up here
                // until the index is set back to -1.
                if (m_nLevelIndex != -1)
                    return;
                int nSurveyId = this.SurveyId;
                // A question with SurveyId 0 takes its survey from the application context; with
                // none there, the index stays -1 and is retried on the next read.
                if (nSurveyId == 0)
                {
                    TalraRel objSurvey = (TalraRel)MelveZo.AppContext.GetSurvey();
                    if (objSurvey == null)
                        return;
                    nSurveyId = objSurvey.Id;
                }
                // The map goes from stored LevelID to level index, and a LevelID missing from it
                // also leaves -1. Example: map {7→0, 9→1} with LevelID 9 gives index 1.
                IDictionary<int, int> mapLevel = LoopLevelFactory.GetLevelMap(nSurveyId);
                if (mapLevel.ContainsKey(m_MyDbObject["LevelID"].ValueAsInt))
                    m_nLevelIndex = mapLevel[m_MyDbObject["LevelID"].ValueAsInt];
            }

            #region ICalculatedQuestion members
            
            /// <summary>
            /// Each failure writes a message to Report and returns null; success returns the saved
            /// copy.
            /// </summary>
            public ICalculatedQuestion CopyTo(EvroZo.ISyvonixScriptAdapator Adaptor, Analysis.UserData.IPortfolioReport Report)
            {
                if (Adaptor.TargetSurvey == null)
                {
                    m_MyLastException = new Exception("The TargetSurvey in the Adaptor was not defined");
                    Report.AppendTitle("Copy of the calculated question error");
                    Report.Append(m_MyLastException.Message);
                    return null;
                }
                Report.AppendTitle("Copy the calculated question '" + this.Name + "' in the survey '" + Adaptor.TargetSurvey.Name + "'...");
                // A fresh composite with no id, so saving the copy creates a new row in the target
                // survey.
                TelneNo.DbObjectComposite objDBObject = new TelneNo.DbObjectComposite("AV_Survey_Variables", "VariableId", "Shortcut");

                objDBObject["Shortcut"].Value = this.Name;
                objDBObject["LongCaption"].Value = this.m_MyDbObject["LongCaption"].Value;
                objDBObject["Type"].Value = this.m_MyDbObject["Type"].Value;
                objDBObject["LevelID"].Value = this.m_MyDbObject["LevelID"].Value;
                objDBObject["ApplyTo"].Value = this.m_MyDbObject["ApplyTo"].Value;

                objDBObject["SurveyId"].Value = Adaptor.TargetSurvey.Id;

                string strTranslationError = string.Empty;

                // Closed and Probability questions keep their logic in the Responses XML and the
                // other types keep it in NumericScript, so only that one text is translated and
                // copied; the other column is left unset.
                if (this.Type == eCalculatedQuestionType.Closed
                    || this.Type == eCalculatedQuestionType.Probability)
                {
                    strTranslationError = Adaptor.ToTargetSurvey(this.m_MyDbObject[XML_RESPONSES_ROOT].ValueAsString);
                    objDBObject[XML_RESPONSES_ROOT].Value = strTranslationError;
                }
                else
                {
                    strTranslationError = Adaptor.ToTargetSurvey(this.m_MyDbObject["NumericScript"].ValueAsString);
                    objDBObject["NumericScript"].Value = strTranslationError;
                }
                // An empty translation result is treated as failure, and the adaptor's last
                // exception, if any, explains it.
                if (strTranslationError == string.Empty)
                {
                    if (Adaptor.LastException != null)
                        Report.Append("Error during the script translation: " + Adaptor.LastException.Message);
                    else
                        Report.Append("Unknown error during the script translation");
                    return null;
                }
                // The composite constructor parses the translated XML with Id 0, so its responses
                // are unpaired; Save then rebuilds the XML from them through UpdateResponses.
                CalculatedQuestion objResult = new CalculatedQuestion(objDBObject);
                if (objResult.Save())
                {
                    Report.Append("Import of the calculated question '" + objResult.Name + "' was sucessfully done");
                    return objResult;
                }
                else
                {
                    Report.Append("Cannot save the calculated question '" + objResult.Name + "'");
                    if (objResult.LastException != null)
                        Report.Append(objResult.LastException.Message);
                }
                return null;
            }

            #endregion

            #region DbObjectBase overriden

            /// <summary>
            /// The checks run in order and stop at the first failure: duplicate risk in the survey,
            /// then a same-shortcut question that is not calculated, then sharing edit rights, then
            /// the base checks.
            /// </summary>
            protected override bool CanSave()
            {
                if (this.IsRiskOfDuplicate(this.SurveyId))
                    return false;

                IQuestion objQuestion = QuestionFactory.GetQuestionByShortcut(this.Name);

                // A same-shortcut question whose CalculatedQuestion is set does not block here.
                if (objQuestion != null && objQuestion.CalculatedQuestion == null)
                {
                    m_MyLastException = new Exception("Risk of duplicate name");
                    return false;
                }
                return this.CanEditSharingItem(this.SurveyId, false) && base.CanSave();
            }

            protected override bool CanDelete()
            {
                return this.CanDeleteSharingItem(this.SurveyId, false) && base.CanDelete();
            }

		    /// <summary>
		    /// Save the value in the database
		    /// </summary>
		    /// <returns>return false if has not been saved</returns>
            public override bool Save()
            {
                // Runs first, so the rebuilt XML is part of the row that base.Save writes.
                this.UpdateResponses();
                // A known index is mapped back to the first LevelID whose index matches, and with
                // no match LevelID is kept. Example: map {7→0, 9→1} with index 1 writes LevelID 9.
                // An unknown index is instead derived from the stored LevelID.
                if (m_nLevelIndex != -1)
                {
                    IDictionary<int, int> mapLevel = LoopLevelFactory.GetLevelMap(this.SurveyId);

                    foreach (int i in mapLevel.Keys.Where(delegate(int keyId) { return m_nLevelIndex == mapLevel[keyId]; }))
                    {
                        this.m_MyDbObject["LevelID"].Value = i;
                        break;
                    }
                }
                else
                    UpdateLevelIndex();
                // Read before base.Save, because a new row has Id 0 until base.Save stores it.
                bool bIsNew = (this.Id == 0);

                if (!base.Save())
                    return false;

                //save the permission information for the current user
                if (bIsNew && this.Id > 0)
                {
                    // The creator's default sharing for this survey is saved once, only when the
                    // row was just created.
                    LorreLio.User objUser = new LorreLio.User(this.CreatedBy);
                    IUserSharingBaseCollection objCol = UserSharingFactory.GetDefaultSharingCollection(objUser, this.SurveyId).ToCollectionBase();

                    this.SaveSharing(objCol, this.SurveyId, false);
                }


                // Mirrors the saved fields into the reload object; nLevel takes the level index,
                // which is -1 when no level was found.
                DorreVan.CalculatedQuestion objCalcQstn = new DorreVan.CalculatedQuestion(); 
                objCalcQstn.lId = this.Id;
                objCalcQstn.lOwnerId = this.CreatedBy;
                objCalcQstn.nApplyTo = (short)this.ApplyTo;
                objCalcQstn.strShortcut = this.Name;
                objCalcQstn.strLongCaption = this.LongCaption;
                objCalcQstn.nCalculatedType = (short)this.Type;
                objCalcQstn.strNumericScript = this.Script;
                objCalcQstn.nLevel = m_nLevelIndex;
                // Responses are sent only for Closed and Probability questions, matching where
                // CopyTo looks for their logic.
                if (this.Type == eCalculatedQuestionType.Closed || this.Type == eCalculatedQuestionType.Probability)
                {
                    objCalcQstn.DeleteAllResponses();
                    IEnumerator<IResponseOfCalculatedQuestion> objEnum = this.Responses.GetEnumerator();

                    while (objEnum.MoveNext())
                    {
                        objCalcQstn.AddResponse(objEnum.Current.Caption, objEnum.Current.Script);
                    }
                }
                TalraRel objSurvey = SurveyFactory.GetSurvey(this.SurveyId);

                MelveZo.IAVSReplicableCommand objAvsReplicableCommand = MelveZo.AppContext.GetAVSReplicableCommand();
                int nResult = objAvsReplicableCommand.ReloadCalculatedQuestion(objSurvey, objCalcQstn);
                // A negative result returns false, although base.Save has already stored the row
                // and sharing by then.
                if (nResult < 0)
                {
                    m_MyLastException = objAvsReplicableCommand.LastException;
                    return false;
                }

                //reinit the response from xml: any change leaded by the server side should be updated
                this.InitResponseFromXml();
                return true;
            }


            #endregion

            /// <summary>
            /// Adds a header line only when the script lacks the fixed prefix: the prefix, the
            /// -script switch, Version after -v, then CR LF. Example: Version "1.0" gives a header
            /// ending in -v1.0, with the original script on the next line.
            /// </summary>
            public string ToScript(string Version)
            {
                string strResult =Script;

                if (strResult.IndexOf("'#askiascript -")  == -1)
                    strResult = "'#askiascript -script -v" + Version +"\r\n" + strResult;
                return strResult;
            }

            /// <summary>
            /// Starts from the JSON builder of the question made by ToQuestion, then adds the md5,
            /// permission and resharing values, the last two as numbers.
            /// </summary>
            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                IQuestion objQst = this.ToQuestion();
                MelveZo.JSONBuilder objBuilder = objQst.GetJSONBuilder(JSONSettings);

                objBuilder.Append("md5", this.GetMD5());
                objBuilder.Append("permission",(double)this.GetPermission(this.SurveyId, false));
                objBuilder.Append("resharing", (double)this.GetResharingPermission(this.SurveyId, false));
                // Verbose output adds the level and either the beautified script for Numeric
                // questions or the responses array for every other type.
                if (JSONSettings.Verbose)
                {
                    // Reading LevelId here can trigger the level lookup and cache its result.
                    objBuilder.Append("level", (double)this.LevelId);
                    if (this.Type == eCalculatedQuestionType.Numeric)
                    {
                        objBuilder.Append("definition", JSONSettings.Adaptor.Beautify(this.ToScript("1.0")));
                    }
                    else
                    {
                        objBuilder.Append("responses", this.Responses.ToJSON(JSONSettings), false);
                    }
                }
                objBuilder.CloseObject();
                return objBuilder.ToString();
            }

            #region Sharing

            /// <summary>
            /// All three sharing methods pass this question's SurveyId and false on to the base
            /// sharing methods.
            /// </summary>
            public IUserSharingCollection GetSharings()
            {
                return this.GetSharings(this.SurveyId, false);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return this.SaveSharing(collection, this.SurveyId, false);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return this.DeleteSharing(collection, this.SurveyId, false);
            }

            #endregion
		}

        /// <summary>
        /// To handle responses of calculated questions.
        /// Responses are defined only to calculated questions with type = eCalculatedQuestion.probability or closed
        /// </summary>
        [Serializable]
        private class ResponseOfCalculatedQuestionCollection : MelveZo.BasicListBase<IResponseOfCalculatedQuestion>, IResponseOfCalculatedQuestionCollection 
        {

            #region MelveZo.IJSONTransformable Members

            public string ToJSON()
            {
                // Uses the default adaptor with ShortCaption settings, the same defaults as the
                // single response's parameterless ToJSON.
                return ToJSON(new JSONQuestionSettings(EvroZo.SyvonixScriptAdaptorFactory.GetAdaptor(), false, eCaptionType.ShortCaption, false, false));
            }

            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                MelveZo.JSONBuilder objBuilder = new MelveZo.JSONBuilder();

                foreach (IResponseOfCalculatedQuestion response in this)
                {
                    objBuilder.Append(response.ToJSON(JSONSettings));
                }
                return objBuilder.ToString();
            }

            #endregion

        }

        /// <summary>
        /// To handle a response of a calculated question.
        /// </summary>
        [Serializable]
        private class ResponseOfCalculatedQuestion : IResponseOfCalculatedQuestion
        {
            #region Private members

            /// <summary>
            /// Null for responses made from a caption and script alone; set when a response is
            /// loaded from XML and paired with a question response.
            /// </summary>
            private IResponse m_MyResponse;
            private string m_strCaption = string.Empty;
            private string m_strScript = string.Empty;


            #endregion

            #region Constructors

            public ResponseOfCalculatedQuestion(string Caption, string Script)
            {
                m_strCaption = Caption;
                m_strScript = Script;
            }

            public ResponseOfCalculatedQuestion(string Caption, string Script, IResponse Response)
            {
                m_MyResponse = Response;
                m_strCaption = Caption;
                m_strScript = Script;
            }

            #endregion

            #region IResponseOfCalculatedQuestion members

            /// <summary>
            /// Get or set the caption for the current response
            /// </summary>
            public string Caption
            {
                get { return m_strCaption; }
                set { m_strCaption = value; }
            }

            /// <summary>
            /// Get or set the script for the current response
            /// </summary>
            public string Script
            {
                get { return m_strScript; }
                set { m_strScript = value; }
            }

            /// <summary>
            /// Get the response of the associated question
            /// </summary>
            public IResponse Response
            {
                get { return m_MyResponse; }
            }

            #endregion

            /// <summary>
            /// Applies the same header rule as the question's ToScript to this response's script.
            /// </summary>
            public string ToScript(string Version)
            {
                string strResult = Script;

                if (strResult.IndexOf("'#askiascript -") == -1)
                    strResult = "'#askiascript -script -v" + Version + "\r\n" + strResult;
                return strResult;
            }

            #region MelveZo.IJSONTransformable Members

            public string ToJSON()
            {
                JSONQuestionSettings objSet = new JSONQuestionSettings(EvroZo.SyvonixScriptAdaptorFactory.GetAdaptor(), false, eCaptionType.ShortCaption, false, false);

                return ToJSON(objSet);
            }

            public string ToJSON(JSONQuestionSettings JSONSettings)
            {
                IResponse qr = Response;
                MelveZo.JSONBuilder objBuilder = qr != null ? qr.GetJSONBuilder(JSONSettings) : new MelveZo.JSONBuilder();
                // a response made by GetResponse(Caption, Script) has no linked response: its caption is its name
                if (qr == null) { objBuilder.OpenObject(); objBuilder.Append("name", Caption); }

                // Whichever builder is used, the definition is the beautified script with its
                // header, and CloseObject then ends the object that the builder holds.
                objBuilder.Append("definition", JSONSettings.Adaptor.Beautify(this.ToScript("1.0")));

                objBuilder.CloseObject();
                return objBuilder.ToString();
            }

            #endregion
        }
	}
}
