/*
 * Creates and persists calculated questions, which are rows of AV_Survey_Variables that hold
 * either a numeric script or a list of responses, each with a caption and a script. The list is
 * stored as XML in the Responses column. Loading repairs stray angle brackets in that XML, writes
 * the repaired text back, and pairs each stored response by position with the responses of the
 * matching IQuestion. Saving goes the other way: the responses are serialized to XML, the level
 * position is mapped back to a LevelID, the row is saved, and the question is sent through a
 * replicable command before its responses are read again. GetLevelMap supplies the
 * LevelID-to-position map that both directions use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using MelveZo;
using MelveZo.AppError;
using VelsaTix.Analysis;
using VelsaTix.Analysis.UserData;
using VelsaTix.Analysis.XTab;
using VelsaTix.MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.EvroZo;
using VelsaTix.WeldeTra.XTabWriter;
using VelsaTix.LorreLio;
using DorreVan;
using IAnalyse = DorreVan.IAnalyse;

namespace VelsaTix.WeldeTra
{
	public sealed class CalculatedQuestionFactory
	{
		public const string OBJECT_TYPE = "calculatedquestion";

		#region Collection
		
		[Serializable]
		private class CalculatedQuestionCollection : BasicListBase<ICalculatedQuestion>, ICalculatedQuestionCollection
		{
			/// <summary>
			/// A non-null level map fetched here is shared by every question the collection builds.
			/// If it is null, each question with a positive SurveyId looks it up again.
			/// </summary>
			public CalculatedQuestionCollection(int surveyId, User user)
			{
				string sqlQuery = DbObjectCollectionBase.GetSharedSqlString(OBJECT_TYPE, "AV_Survey_Variables", "VariableId", "Shortcut",
				                                      user, surveyId, false);
			    IDictionary<int, int> levelMap = GetLevelMap(surveyId);
				InitCollection(sqlQuery, levelMap);
			}

            /// <summary>
            /// The table schema is fetched once before the loop. Each row becomes a
            /// DbObjectComposite and then a CalculatedQuestion, which parses its response XML while
            /// it is constructed.
            /// </summary>
            private void InitCollection(string sqlQuery, IDictionary<int, int> levelMap)
			{
				var query = QueryFactory.GetQuery();
                DataTable scheme = query.GetSchemaTable("AV_Survey_Variables");
			    IDataReader reader = query.GetReader(sqlQuery);
			    while (reader.Read())
			    {
			        var dbObject = new DbObjectComposite("AV_Survey_Variables", "VariableId", "Shortcut", scheme, reader);

					Add(new CalculatedQuestion(dbObject, levelMap));
			    }
			    reader.Close();
			}

		    public IQuestionCollection ToQuestionCollection()
		    {
                IQuestionCollection qCollection = QuestionFactory.GetCollection();
		        foreach (ICalculatedQuestion calculatedQuestion in this)
		        {
		            qCollection.Add(calculatedQuestion.ToQuestion());
		        }
		        return qCollection;
		    }


		    /// <summary>
		    /// The builder is never opened, so the result is a bracketed list of the questions'
		    /// objects, such as [{...}, {...}], or [] when empty.
		    /// </summary>
		    public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                var builder = new JSONBuilder();
                foreach (ICalculatedQuestion p in this)
                {
                    builder.Append(p.ToJSON(jsonSettings));
                }

                return builder.ToString();
		    }
		}

		#endregion

		#region DbObject

        [CLSCompliant(false)]  
        public static ICalculatedQuestionCollection GetCollection(int surveyId, User myUser)
		{
            return new CalculatedQuestionCollection(surveyId, myUser);
		}

        [CLSCompliant(false)]  
        public static ICalculatedQuestion GetCalculatedQuestion()
		{
			return new CalculatedQuestion();
		}

        [CLSCompliant(false)]  
        public static ICalculatedQuestion GetCalculatedQuestion(int calculatedQuestionId)
		{
			return new CalculatedQuestion(calculatedQuestionId);
		}

        [CLSCompliant(false)]  
        public static ICalculatedQuestion GetCalculatedQuestion(DbObjectComposite dbObject)
		{
			// No level map is passed, so the question fetches one itself when its SurveyId is
			// positive.
			return new CalculatedQuestion(dbObject);

		}

		[Serializable]
		private class CalculatedQuestion : DbObjectBase, ICalculatedQuestion
		{
            #region XML ROOT

			/// <summary>
			/// XmlResponsesRoot names both the database column and the XML root element.
			/// </summary>
			private const string XmlResponsesRoot = "Responses";
			private const string XmlResponse = "Response";
			private const string XmlCaption = "Caption";
			private const string XmlScript = "Script";

			#endregion

            #region Constructors

            /// <summary>
            /// Maps a stored LevelID to its position in the engine's level list, as built by
            /// GetLevelMap.
            /// </summary>
            private IDictionary<int, int> _levelMap;

			public CalculatedQuestion()
			{
				Responses = new ResponseOfCalculatedQuestionCollection();

			    ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "calculatedQuestions";

				Init("AV_Survey_Variables", "VariableId", "Shortcut");
			}

			public CalculatedQuestion(int calculatedQuestionId)
			{
				Responses = new ResponseOfCalculatedQuestionCollection();
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "calculatedQuestions";

				Init("AV_Survey_Variables", "VariableId", "Shortcut", calculatedQuestionId);
				InitResponseFromXml();
			}

            public CalculatedQuestion(DbObjectComposite dbObject)
            {
                Init(dbObject, null);
            }

            public CalculatedQuestion(DbObjectComposite dbObject, IDictionary<int, int> levelMap)
            {
                Init(dbObject, levelMap);
            }

            /// <summary>
            /// Responses must exist before InitResponseFromXml fills it. The row must be loaded
            /// first, because SurveyId and the XML come from it.
            /// </summary>
            private void Init(DbObjectComposite dbObject, IDictionary<int, int> levelMap)
            {
                Responses = new ResponseOfCalculatedQuestionCollection();
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "calculatedQuestions";

                Init(dbObject);
                InitResponseFromXml();
                _levelMap = levelMap == null && SurveyId > 0 ? GetLevelMap(SurveyId) : levelMap;
            }

			#endregion

            #region XML Responses

            /// <summary>
            /// Rebuilds Responses from the stored XML. A parse failure or a count mismatch leaves
            /// Responses empty and sets MyLastException instead of throwing.
            /// </summary>
            private void InitResponseFromXml()
            {
                Responses.Clear();

                if (MyDbObject[XmlResponsesRoot].ValueAsString == string.Empty)
                    return;

				string xml = MyDbObject[XmlResponsesRoot].ValueAsString;
                // Any '<' that does not start a Responses, Response, Script or Caption tag becomes
                // "&lt;", and any '>' that does not end one becomes "&gt;". This lets comparison
                // operators in scripts survive the XML parse, e.g. "<Script>a < 3</Script>"
                // becomes "<Script>a &lt; 3</Script>".
                const string regexpStart = @"<(?!/?Responses?|/?Script|/?Caption)";
				// Group 1 wraps only the zero-width lookbehind, so "$1" inserts nothing and each
				// matching '>' becomes "&gt;".
				const string regexpEnd = @"((?<!Responses?|Script|Caption))>";
                // A bare "<Responses/>" is skipped, because its '>' follows '/' and the second
                // pattern would turn it into "<Responses/&gt;".
                if (xml != "<Responses/>")
                {
                    var regexp = new Regex(regexpStart);
                    xml = regexp.Replace(xml, "&lt;");
					var regExp2 = new Regex(regexpEnd, RegexOptions.None);
					xml = regExp2.Replace(xml, "$1" + "&gt;");
                }

				// Update the Xml data in Database
                if (xml != MyDbObject[XmlResponsesRoot].ValueAsString)
                {
                    // The repaired text goes to both the row and MyDbObject, so later loads find
                    // nothing to replace and skip this update.
                    string sqlQuery =
                    "UPDATE AV_Survey_Variables SET [" + XmlResponsesRoot + "]='" + Query.FormatString(xml) + "' WHERE [VariableId]=" + Id;
				    Query query = QueryFactory.GetQuery();
				    query.Execute(sqlQuery);
				    MyDbObject[XmlResponsesRoot].Value = xml;
                }

                // Init the Response with the xml data
                var xmlDocument = new XmlDocument();
                // A parse error returns with Responses still empty from the Clear above.
                try
                {
                    xmlDocument.LoadXml(MyDbObject[XmlResponsesRoot].ValueAsString);
                }
                catch (Exception ex)
                {
					MyLastException = ex;
					return;
                }
				
				IQuestion question = ToQuestion();
				// An unsaved question has no engine responses yet, so its responses are not paired.
				bool isUnsaved = Id == 0;
				// Parano when the xml content has not correctly updated
				if (xmlDocument.DocumentElement == null || (!isUnsaved && question.Responses.Count != xmlDocument.DocumentElement.ChildNodes.Count))
				{
					MyLastException = new Exception("Cannot initialized the responses of the calculated questions, because the count between stored xml responses and responses in AVCtrl doesn't match");
					return;
				}

                // The i-th Response node is paired with the i-th IQuestion response, so their
                // order must match.
                for (int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++)
                {
					IResponse response = isUnsaved ? null : question.Responses[i];

                    XmlNode node = xmlDocument.DocumentElement.ChildNodes[i];
                    string caption = string.Empty, script = string.Empty;
                    for (int j = 0; j < node.ChildNodes.Count; j++)
                    {
                        if (node.ChildNodes[j].Name == XmlCaption) caption = node.ChildNodes[j].InnerText;
                        if (node.ChildNodes[j].Name == XmlScript) script = node.ChildNodes[j].InnerText;
                    }

                    // Nodes with no Caption child, or an empty one, are skipped. For an unsaved
                    // question the linked response is null.
                    if(caption != string.Empty) Responses.Add(new ResponseOfCalculatedQuestion(caption, script, response));
                }
            }

            /// <summary>
            /// Captions and scripts are HTML-encoded and wrapped in tags. Only the in-memory column
            /// is updated, and base.Save in Save persists it.
            /// </summary>
            private void UpdateResponses()
            {
                var xml = new StringBuilder();
                xml.Append("<Responses>");
                xml.AppendLine();

				foreach (IResponseOfCalculatedQuestion response in Responses)
				{
					xml.Append("<Response>");
					xml.AppendLine();
					xml.Append("<Caption>" + Converter.HTMLEncode(response.Caption) + "</Caption>");
					xml.AppendLine();
					xml.Append("<Script>" + Converter.HTMLEncode(response.Script) + "</Script>");
					xml.AppendLine();
					xml.Append("</Response>");
					xml.AppendLine();
				}

                xml.Append("</Responses>");

                MyDbObject[XmlResponsesRoot].Value = xml.ToString();
            }

            #endregion

            /// <summary>
            /// ApplyTo 2, 3 or 4 drops its own negative from ;-1;-2;-3;-4;, so ApplyTo 3 gives
            /// ;-1;-2;-4;. Any other value, 1 included, drops -1.
            /// </summary>
            private string GetPackageRemoveItem()
            {
                if (ApplyTo == 4)
                    return ";-1;-2;-3;";
                if (ApplyTo == 3)
                    return ";-1;-2;-4;";
                if (ApplyTo == 2)
                    return ";-1;-3;-4;";
                return ";-2;-3;-4;";
            }

            #region Properties XML

			public eCalculatedQuestionType Type
			{
				get { return (eCalculatedQuestionType)MyDbObject["Type"].ValueAsInt; }
				set { MyDbObject["Type"].Value = (int)value; }
			}

			public int SurveyId
			{
				get { return MyDbObject["SurveyId"].ValueAsInt; }
				set { MyDbObject["SurveyId"].Value = value; }
			}

			/// <summary>
			/// The script is stored in the NumericScript column.
			/// </summary>
			public string Script
			{
				get { return MyDbObject["NumericScript"].ValueAsString; }
				set { MyDbObject["NumericScript"].Value = value; }
			}

			public string LongCaption
			{
				get { return MyDbObject["LongCaption"].ValueAsString; }
				set {MyDbObject["LongCaption"].Value = value;}
			}

            /// <summary>
            /// Returns the level's position in the engine list, not the stored LevelID, and stays
            /// -1 while unresolved. Save maps a set position back to a LevelID.
            /// </summary>
            public int LevelId
            {
                get
                {
                    UpdateLevelIndex();
                    return _mNLevelIndex;
                }
                set { _mNLevelIndex = value; }
            }

            private int _mNLevelIndex = -1;

            /// <summary>
            /// Works only while the index is -1. With SurveyId 0 it uses the current survey from
            /// AppContext. It leaves -1 when there is no survey or map, or the LevelID is not in
            /// the map. Map {7:0, 12:1} with LevelID 12 gives 1.
            /// </summary>
            private void UpdateLevelIndex()
            {
                if (_mNLevelIndex != -1)
                    return;

                // Get the level Id
                int surveyId = SurveyId;
                if (surveyId == 0)
                {
                    TalraRel survey = AppContext.GetSurvey();
                    if (survey == null)
                        return;
                    surveyId = survey.Id;
                }

                if (_levelMap == null)
                {
                    _levelMap = GetLevelMap(surveyId);
                }

                if (_levelMap == null)
                    return;

                if (_levelMap.ContainsKey(MyDbObject["LevelID"].ValueAsInt))
                {
                    _mNLevelIndex = _levelMap[MyDbObject["LevelID"].ValueAsInt];
                }
            }

			public IResponseOfCalculatedQuestionCollection Responses { get; set; }

			#endregion

			#region Transformation methods

			/// <summary>
			/// The key joins -1 and the row id, so Id 42 gives -1|42. CanSave treats a question
			/// whose CalculatedQuestion is null as a plain one.
			/// </summary>
			public IQuestion ToQuestion()
			{
				IQuestion question = QuestionFactory.GetQuestion();
                question.Key = "-1|" + Id;
				question.RemoveInPackage = GetPackageRemoveItem();
				question.Shortcut = Name;
				question.Refresh();
				question.ShortCaption = LongCaption;
				question.LongCaption = LongCaption;
                question.CalculatedQuestion = this;
				return question;
			}

			/// <summary>
			/// Copies the name, caption, type, level, ApplyTo and script into a new row for the
			/// adaptor's target survey and saves that row. Each outcome is written to the report,
			/// and any failure returns null.
			/// </summary>
			public ICalculatedQuestion CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
			{
				if(adaptor.TargetSurvey == null)
				{
					MyLastException = new Exception("The TargetSurvey in the Adaptor was not defined");
					report.AppendTitle("Copy of the calculated question error");
					report.Append(MyLastException.Message);
					return null;
				}

				report.AppendTitle("Copy the calculated question '" + Name + "' in the survey '" + adaptor.TargetSurvey.Name +
								   "'...");

				var calculatedQuestion = new DbObjectComposite("AV_Survey_Variables", "VariableId", "Shortcut");
				calculatedQuestion["Shortcut"].Value = Name;
				calculatedQuestion["LongCaption"].Value = MyDbObject["LongCaption"].Value;
				calculatedQuestion["Type"].Value = MyDbObject["Type"].Value;
                calculatedQuestion["LevelID"].Value = MyDbObject["LevelID"].Value;
                calculatedQuestion["ApplyTo"].Value = MyDbObject["ApplyTo"].Value;
				calculatedQuestion["SurveyId"].Value = adaptor.TargetSurvey.Id;

                string script;
                // Closed and Probability types keep their scripts in the response XML and other
                // types keep theirs in NumericScript, so only the column in use is translated.
                if (Type == eCalculatedQuestionType.Closed || Type == eCalculatedQuestionType.Probability)
                {
                    script = adaptor.ToTargetSurvey(MyDbObject[XmlResponsesRoot].ValueAsString);
                    calculatedQuestion[XmlResponsesRoot].Value = script;
                }
                else
                {
                    script = adaptor.ToTargetSurvey(MyDbObject["NumericScript"].ValueAsString);
                    calculatedQuestion["NumericScript"].Value = script;
                }
				// An empty translated script counts as failure. The adaptor's LastException, when
				// set, gives the reason.
				if (script == string.Empty)
				{
					if (adaptor.LastException != null)
						report.Append("Error during the script translation: " + adaptor.LastException.Message);
					else
                        report.Append("Unknown error during the script translation");
					return null;
				}
				
				ICalculatedQuestion targetCalculatedQuestion = new CalculatedQuestion(calculatedQuestion);
				if (targetCalculatedQuestion.Save())
				{
					report.Append("Import of the calculated question '" + targetCalculatedQuestion.Name + "' was sucessfully done");
					return targetCalculatedQuestion;
				}

				report.Append("Cannot save the calculated question '" + targetCalculatedQuestion.Name + "'");
				if (targetCalculatedQuestion.LastException != null)
					report.Append(targetCalculatedQuestion.LastException.Message);
				return null;
			}

			#endregion

			#region Check methods

			/// <summary>
			/// The checks run in order and stop at the first refusal: duplicate risk in the survey,
			/// a plain question with the same shortcut, then sharing edit rights and the base
			/// checks. A calculated question with the same shortcut does not block the save.
			/// </summary>
			protected override bool CanSave()
			{
				if (IsRiskOfDuplicate(SurveyId))
					return false;

				IQuestion sameNameQuestion = QuestionFactory.GetQuestionByShortcut(Name);
				if (sameNameQuestion != null && sameNameQuestion.CalculatedQuestion == null)
				{
					MyLastException = new Exception("Risk of duplicate name");
					return false;
				}

				return CanEditSharingItem(SurveyId, false) && base.CanSave();
			}

			protected override bool CanDelete()
			{
				return CanDeleteSharingItem(SurveyId, false) && base.CanDelete();
			}

			#endregion

			#region Load/Save methods

			/// <summary>
			/// Responses are serialized first so base.Save stores them, and the LevelID is settled
			/// before the row is written. Responses are read again only after the engine update.
			/// Returning false after base.Save leaves the saved row in place.
			/// </summary>
			public override bool Save()
			{
				UpdateResponses();

			    if (_mNLevelIndex != -1)
			    {
                    if (_levelMap == null)
                    {
                        _levelMap = GetLevelMap(SurveyId);
                    }

			        if (_levelMap != null)
			        {
			            // The key whose position equals the index becomes the LevelID; positions
			            // are distinct, so at most one key matches. Map {7:0, 12:1} with index 1
			            // stores 12, and with no match LevelID keeps its value.
			            ICollection<int> keys = _levelMap.Keys;
			            foreach (int keyId in keys.Where(keyId => _mNLevelIndex == _levelMap[keyId]))
			            {
			                MyDbObject["LevelID"].Value = keyId;
			                break;
			            }
			         }
			    }
			    else
			    {
                    // With no index set, it is resolved from the stored LevelID so the engine
                    // receives a level position.
                    UpdateLevelIndex();
                }

			    // Taken before base.Save assigns an Id to a new row. A question that was new and
			    // now has a positive Id gets its creator's default sharing.
			    bool isNewCalculatedQuestion = Id == 0;
				if (!base.Save())
					return false;

                // Add the default sharing in case of the new calculated question
                if (isNewCalculatedQuestion && Id > 0)
                {
                    var user = new User(CreatedBy);
                    IUserSharingBaseCollection userSharing =
                        UserSharingFactory.GetDefaultSharingCollection(user, SurveyId).ToCollectionBase();
                    SaveSharing(userSharing, SurveyId, false);
                }

                #region Update some informations specific of the SyvonixVistaCtrl element

				// Mirrors the saved row for the engine. nLevel gets the level position, not the
				// LevelID.
				var activeCalculatedQuestion = new DorreVan.CalculatedQuestion();
				activeCalculatedQuestion.lId = Id;
			    activeCalculatedQuestion.lOwnerId = CreatedBy;
                activeCalculatedQuestion.nApplyTo = (short)ApplyTo;
				activeCalculatedQuestion.strShortcut = Name;
				activeCalculatedQuestion.strLongCaption = LongCaption;
				activeCalculatedQuestion.nCalculatedType = (short)Type;
				activeCalculatedQuestion.strNumericScript = Script;
				activeCalculatedQuestion.nLevel = _mNLevelIndex;


				// Only Closed and Probability questions send responses; numeric types send just
				// the script.
				if (Type == eCalculatedQuestionType.Closed || Type == eCalculatedQuestionType.Probability)
				{
					activeCalculatedQuestion.DeleteAllResponses();
					foreach (IResponseOfCalculatedQuestion response in Responses)
					{
						activeCalculatedQuestion.AddResponse(response.Caption, response.Script);
					}
				}
                #endregion

                #region Command to save the active Calculated Question

				TalraRel survey = SurveyFactory.GetSurvey(SurveyId);
				IAVSReplicableCommand command = AppContext.GetAVSReplicableCommand();
				int nIndex = command.ReloadCalculatedQuestion(survey, activeCalculatedQuestion);
				// A negative index means failure, and the command's LastException becomes this
				// question's error.
				if (nIndex < 0)
				{
					MyLastException = command.LastException;
					return false;
				}
                #endregion

				// Reading again now, with Id set and the engine reloaded, pairs each response with
				// its IQuestion response, which a new question's first load could not do.
				InitResponseFromXml();
			    return true;
			}

			#endregion

			#region Misc methods
		    /// <summary>
		    /// Prepends a header line carrying the given version unless the script already holds
		    /// one. ToJSON passes 1.0.
		    /// </summary>
		    public string ToScript(string version)
		    {
		        string script = Script;
                if (script.IndexOf("'#askiascript -", StringComparison.Ordinal) == -1)
                    script = "'#askiascript -script -v" + version + "\r\n" + script;
                return script;
		    }

		    /// <summary>
		    /// Starts from the builder of the equivalent IQuestion, which stays open so more pairs
		    /// join it before CloseObject here. Verbose output adds the level position and either
		    /// the beautified numeric script or the responses list, embedded unescaped.
		    /// </summary>
		    public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                IQuestion q = ToQuestion();
                JSONBuilder json = q.GetJSONBuilder(jsonSettings);

                json.Append(eJSONShared.Md5, GetMD5());
                json.Append("permission", Convert.ToInt32(GetPermission(SurveyId, false)));
                json.Append("resharing", Convert.ToInt32(GetResharingPermission(SurveyId, false)));

                // in verbose mode
                if (jsonSettings.Verbose)
                {
                    json.Append(eJSONShared.Level, LevelId);
                    if (Type == eCalculatedQuestionType.Numeric)
                        json.Append(eJSONShared.Definition, jsonSettings.Adaptor.Beautify(ToScript("1.0")));
                    else
                        json.Append("responses", Responses.ToJSON(jsonSettings), false);
                }
                
                json.CloseObject();

                return json.ToString();
            }

			#endregion
            #region Sharing

            public IUserSharingCollection GetSharings()
            {
                return GetSharings(SurveyId, false);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
	        {
                return SaveSharing(collection, SurveyId, false);
	        }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, SurveyId, false);
            }

            #endregion
		}

	    #endregion

        #region Responses Collection

        [Serializable]
		private class ResponseOfCalculatedQuestionCollection : BasicListBase<IResponseOfCalculatedQuestion>, IResponseOfCalculatedQuestionCollection
		{
            #region Transformation methods

		    public string ToJSON()
		    {
		        return ToJSON(new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), false, false, false));
		    }

            /// <summary>
            /// The builder is never opened, so the result is a bracketed list of response objects,
            /// which the question's ToJSON embeds unescaped.
            /// </summary>
            public string ToJSON(JSONQuestionSettings jsonSettings)
		    {
                var builder = new JSONBuilder();
                foreach (IResponseOfCalculatedQuestion response in this)
                {
                    builder.Append(response.ToJSON(jsonSettings));
                }
                return builder.ToString();
		    }

            #endregion
        }

        #endregion

        #region ResponseOfCalculatedQuestion
        [CLSCompliant(false)]  
        public static IResponseOfCalculatedQuestionCollection GetResponseCollection()
		{
			return new ResponseOfCalculatedQuestionCollection();
		}

        [CLSCompliant(false)]  
        public static IResponseOfCalculatedQuestion GetResponse(string caption, string script)
		{
			return new ResponseOfCalculatedQuestion(caption, script);
		}

		[Serializable]
		private class ResponseOfCalculatedQuestion : IResponseOfCalculatedQuestion
		{
			public ResponseOfCalculatedQuestion(string caption, string script)
			{
			    Caption = caption;
			    Script = script;
			}

            public ResponseOfCalculatedQuestion(string caption, string script, IResponse response)
            {
                Response = response;
                Caption = caption;
                Script = script;
            }

			#region Properties

			public string Caption { get; set; }

			public string Script { get; set; }

		    /// <summary>
		    /// Set only by the three-argument constructor.
		    /// </summary>
		    public IResponse Response { get; private set; }

			#endregion

			#region Transformation methods
		    public string ToScript(string version)
		    {
		        string script = Script;
                if (script.IndexOf("'#askiascript -", StringComparison.Ordinal) == -1)
                    script = "'#askiascript -script -v" + version + "\r\n" + script;
                return script;
		    }

            public string ToJSON()
            {
                return ToJSON(new JSONQuestionSettings(SyvonixScriptAdaptorFactory.GetAdaptor(), false, false, false));
            }

			/// <summary>
			/// In both branches the builder is still open, so the definition pair joins the same
			/// object before CloseObject.
			/// </summary>
			public string ToJSON(JSONQuestionSettings jsonSettings)
            {
                IResponse response = Response;

                var json = response != null ? response.GetJSONBuilder(jsonSettings) : new JSONBuilder();
                // a response made by GetResponse(caption, script) has no linked response: its caption is its name
                if (response == null) { json.OpenObject(); json.Append("name", Caption); }
                json.Append(eJSONShared.Definition, jsonSettings.Adaptor.Beautify(ToScript("1.0")));
                json.CloseObject();

                return json.ToString();
		    }
			#endregion
		}

        #endregion

	    #region Misc

        /// <summary>
        /// Maps each level id to its position in the engine's level list, so ids 7 and 12 give
        /// {7:0, 12:1}. Returns null when the survey has no analysis control. A duplicate id would
        /// throw from Dictionary.Add.
        /// </summary>
        public static IDictionary<int, int> GetLevelMap(int surveyId)
        {
            // Get the levels
            IAnalyse avCtrl = AppContext.GetSyvonixVistaCtrl(surveyId);
            if (avCtrl == null)
                return null;
            
            object levelCount, levelIds, levelNames;
            avCtrl.GetLevelList(out levelCount, out levelIds, out levelNames);
            var count = (int)levelCount;

            IDictionary<int, int> levelMap = new Dictionary<int, int>();
            for (var i = 0; i < count; i++)
            {
                int id = avCtrl.GetLevelID(i);
                levelMap.Add(id, i);
            }
            return levelMap;
        }
        #endregion
    }
}
