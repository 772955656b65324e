/*
 * Serves a group of AJAX actions on this partial class: turning requested activity field names
 * into columns of a raw-data definition, creating, updating and deleting portfolio link themes,
 * calculated questions and chart templates, listing and compiling calculations, and writing one
 * crosstab page. Most Execute methods first check permissions on _context.Authorization, then read
 * parameters from _request, fetch or create an object through a factory, and finish with either
 * SetException and false or SetSuccessOutput and true. Saving and validating a calculated question
 * both rely on BuildCalculatedQuestion, which gathers script validation results instead of
 * stopping at the first failure. The request, the context and _syvonixScriptAdaptor are shared by
 * every action.
 */
namespace BrivaRix.Models
{
	using System;
	using System.Collections;
	using System.Web;

	using VelsaTix;
	using VelsaTix.Activity;
	using VelsaTix.Analysis;
	using VelsaTix.Analysis.XTab;
	using VelsaTix.Core;
	using VelsaTix.DataAccessLayer;
	using VelsaTix.DataAccessLayer.Schemas;
	using VelsaTix.Exceptions;
	using VelsaTix.Export;
	using VelsaTix.Layout;
	using VelsaTix.Survey;
	using VelsaTix.Survey.Scripting;
	using VelsaTix.Survey.UserData;

	using static VelsaTix.DataAccessLayer.Schemas.Table;

    public partial class XTabAjaxEmbed
    {
		#region Private Methods

		#region Activities

		/// <summary>
		/// Adds the activity fields.
		/// </summary>
		/// <param name="definition">The definition.</param>
		/// <param name="fields">The fields.</param>
        private void AddActivityFields(IActivityRawDataDefinition definition, ArrayList fields)
		{
			// Entries that are not strings are skipped, and names that match no case are ignored
			// without any error. A name listed twice causes two AddField calls.
			foreach (object field in fields)
			{
				if (!IsString(field))
                    continue;

                // The name is lower-cased with the invariant culture before matching, so
                // "ErrorCode" and "errorcode" both match. The constant labels ParamId, ParamAction
                // and ParamSurvey can only match if their values are lower-case.
                switch (field.ToString().ToLowerInvariant())
				{
					case ParamId :
						definition.AddField(ReportActivity.Id);
						break;
					case "parentid" :
						definition.AddField(ReportActivity.ParentId);
						break;
					case "queryid" :
						definition.AddField(ReportActivity.QueryId);
						break;
					case "sessionid" :
						definition.AddField(ReportActivity.SessionId);
						break;
					case "source" :
						definition.AddField(ReportActivity.Source);
						break;
					case ParamAction :
						definition.AddField(ReportActivity.Action);
						break;
					case "request" :
						definition.AddField(ReportActivity.Request);
						break;
					case "errorcode" :
						definition.AddField(ReportActivity.ErrorCode);
						break;
					case "responsemeta" :
						definition.AddField(ReportActivity.ResponseMeta);
						break;
					case "entitytype":
						definition.AddField(ReportActivity.EntityType);
						break;
					case "entityid" :
						definition.AddField(ReportActivity.EntityId);
						break;
					case "servertimecreation" :
						definition.AddField(ReportActivity.ServerTimeCreation);
						break;
					case "clienttimecreation" :
						definition.AddField(ReportActivity.ClientTimeCreation);
						break;
					case "elapsedtimems":
						definition.AddField(ReportActivity.ElapsedTimeMs);
						break;
					case "ajaxapiversion" :
						definition.AddField(ReportActivity.AjaxFrameworkVersion);
						break;
					case "serverapiversion" :
						definition.AddField(ReportActivity.ServerAPIVersion);
						break;
					case "clientappname" :
						definition.AddField(ReportActivity.ClientAppName);
						break;
					case "clientappversion" :
						definition.AddField(ReportActivity.ClientAppVersion);
						break;
					case "hostappname" :
						definition.AddField(ReportActivity.HostAppName);
						break;
					case "hostappversion" :
						definition.AddField(ReportActivity.HostAppVersion);
						break;
					case "urlreferrer" :
						definition.AddField(ReportActivity.UrlReferrer);
						break;
					case "ipaddress" :
						definition.AddField(ReportActivity.IPAddress);
						break;
					case "authcontext" :
						definition.AddField(ReportActivity.AuthContext);
						break;
					// The plain "user" name and "user.name" both add the literal "UserName"
					// column, and only "user.guid" adds the ReportActivity id field. The survey,
					// webserver and avsserver names below follow the same pattern.
					case "user" :
						definition.AddField("UserName");
						break;
					case "user.guid" :
						definition.AddField(ReportActivity.UserId);
						break;
					case "user.name" :
						definition.AddField("UserName");
						break;
					case ParamSurvey :
						definition.AddField("SurveyName");
						break;
					case "survey.id" :
						definition.AddField(ReportActivity.SurveyId);
						break;
					case "survey.name" :
						definition.AddField("SurveyName");
						break;
					case "webserver" :
						definition.AddField("WebServerName");
						break;
					case "webserver.id" :
						definition.AddField(ReportActivity.WebServerId);
						break;
					case "webserver.name" :
						definition.AddField("WebServerName");
						break;
					case "avsserver" :
						definition.AddField("AVSServerName");
						break;
					case "avsserver.id" :
						definition.AddField(ReportActivity.AVSServerId);
						break;
					case "avsserver.name" :
						definition.AddField("AVSServerName");
						break;
					case "avslogid" :
						definition.AddField(ReportActivity.AVSLogId);
						break;
				}
			}
		}

		#endregion

		#region PortfolioLinkTheme

		/// <summary>
        /// Executes the get portfolio link themes action
		/// </summary>
		/// <returns></returns>
		private bool ExecuteGetPortfolioLinkThemes()
		{
            // Both the portfolioLinks and portfolios permissions must be non-zero. A null
            // Authorization is refused before any GetPermission call is made.
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolioLinks") == 0 || _context.Authorization.GetPermission("portfolios") == 0)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

            // A null collection is reported with the generic unhandled-error key, not with a
            // not-found key.
            IPortfolioLinkThemeCollection themes = PortfolioFactory.GetThemes(_context);
			if (themes == null)
			{
				SetException("error.unhandleError");
				return false;
			}

			SetSuccessOutput(themes.ToJSON());
			return true;
		}

		/// <summary>
		/// Executes the save portfolio link theme action
		/// </summary>
		/// <returns></returns>
        private bool ExecuteSavePortfolioLinkTheme()
		{
            if (_context.Authorization == null || _context.Authorization.GetPermission("portfolioLinks") == 0
                || _context.Authorization.GetPermission("portfolios") == 0)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			// The id stays 0 when the parameter is missing, and 0 selects the create path below. A
			// value that is present but not numeric is rejected instead of falling back to 0.
			int id = 0;
			if (_request.Contains(ParamId))
			{
				string strId = _request[ParamId].ToString();

				if (!MelveZo.MathUsefull.IsNumber(strId))
				{
					SetException("error.invalidThemeId");
					return false;
				}

				id = Converter.ToInt(strId);
			}

			IPortfolioLinkTheme theme;
			if (id != 0)
			{
                theme = PortfolioFactory.GetTheme(_context, id);
				if (theme == null)
				{
					SetException("error.cannotFoundTheme");
					return false;
				}

				// A theme object that comes back with Id 0 is treated like a missing one, so an
				// unknown id never turns into a new theme.
				if (theme.Id == 0)
				{
					SetException("error.cannotFoundTheme");
					return false;
				}
            }
            else
            {
            	// No id, or an id of 0, produces a new theme from the factory, which is given an
            	// id only when Save runs.
            	theme = PortfolioFactory.GetTheme(_context);
            }

			// The name is replaced only when the parameter is sent, so an update without a name
			// keeps the stored name.
			if (_request.Contains(ParamName))
				theme.Name = _request[ParamName].ToString();

            // The theme definition comes from an uploaded file under the ParamDefinition key, not
            // from a form value. An empty file name means no file was chosen, and the current
            // definition is then kept.
            if (_request.Files != null && _request.Files.Count > 0 && _request.Files[ParamDefinition] != null)
			{
				HttpPostedFile response = _request.Files[ParamDefinition];
                
				if (response.FileName != "")
				{
					// The extension check is case-sensitive: "site.css" passes, while "site.CSS"
					// is rejected.
					if (!response.FileName.EndsWith(".css"))
					{
						SetException("error.invalidFileExtension");
						return false;
					}

					string definition = GetFileContent(response);
					// If GetFileContent returns null, an empty definition is stored, which
					// overwrites any earlier one.
					if (definition == null)
						definition = "";

					theme.Definition = definition;
				}
			}

			if (theme.Save())
			{
				SetSuccessOutput(theme.ToJSON());
				return true;
			}
			else
			{
				// When Save fails, the theme's LastException message becomes the error text.
				SetException(theme.LastException.Message);
				return false;
			}
		}

		/// <summary>
		/// Executes the delete portfolio link theme action
		/// </summary>
		/// <returns></returns>
        private bool ExecuteDeletePortfolioLinkTheme()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission("portfolioLinks") == 0 || _context.Authorization.GetPermission("portfolios") == 0)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			int id = 0;
			if (_request.Contains(ParamId))
			{
				string strId = _request[ParamId].ToString();

				if (!MelveZo.MathUsefull.IsNumber(strId))
				{
					SetException("error.invalidThemeId");
					return false;
				}

				id = Converter.ToInt(strId);
			}

			// Deletion needs an explicit non-zero id. A missing id or an id of 0 gets a not-found
			// error and does not fall into the create path used by save.
			if (id == 0)
			{
				SetException("error.cannotFoundTheme");
				return false;
			}

			IPortfolioLinkTheme theme = PortfolioFactory.GetTheme(_context, id);

			if (theme == null)
			{
				SetException("error.cannotFoundTheme");
				return false;
			}

			if (theme.Id == 0)
			{
				SetException("error.cannotFoundTheme");
				return false;
			}

			bool res = theme.Delete();
			if (res)
			{
				SetSuccessOutput(theme.ToJSON());
				return true;
			}
			else
			{
				SetException(theme.LastException.Message);
				return false;
			}
		}

		#endregion

		#region CalculatedQuestion

		/// <summary>
		/// Executes the get calculated questions action.
		/// </summary>
		/// <returns></returns>
        private bool ExecuteGetCalculatedQuestions()
		{
            // Listing requires a non-zero calculatedQuestions permission.
            if (_context.Authorization == null || _context.Authorization.GetPermission("calculatedQuestions") == 0)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

            ICalculatedQuestionCollection calculatedQuestions = CalculatedQuestionFactory.GetCollection(_context);
            if (calculatedQuestions == null)
			{
				SetException("error.cannotFoundListOfCalculatedQuestions");
				return false;
			}

            // Verbosity follows the request here. The save and delete actions always pass true in
            // this position.
            JSONQuestionSettings jSONSettings = new JSONQuestionSettings(_syvonixScriptAdaptor, IsVerbose(), false, false);
            SetSuccessOutput(calculatedQuestions.ToJSON(jSONSettings));
			return true;
		}

		/// <summary>
		/// Build a calculated question
		/// </summary>
		/// <returns></returns>
        private CalculatedQuestionResult BuildCalculatedQuestion()
        {
            // Two kinds of failure are kept apart. Exception marks a request that cannot be built
            // and ends the method at once, while Errors and ErrorCount collect script validation
            // failures. Callers check Exception first.
            CalculatedQuestionResult result = new CalculatedQuestionResult
                                                  {
                                                      Question = null,
                                                      Results = new ArrayList(),
                                                      Errors = new JSONBuilder(),
                                                      ErrorCount = 0,
                                                      Exception = null
                                                  };

            int id = 0;
            if (_request.Contains(ParamId))
            {
                string strId = _request[ParamId].ToString();
                if (!MelveZo.MathUsefull.IsNumber(strId))
                {
                    result.Exception = new Exception("error.invalidCalculatedQuestionId");
                    return result;
                }

                id = Converter.ToInt(strId);
            }

            if (id != 0)
            {
                result.Question = CalculatedQuestionFactory.GetCalculatedQuestion(_context, id);
                if (result.Question == null)
                {
                    result.Exception = new Exception("error.cannotFoundSpecifyCalculatedQuestion");
                    return result;
                }

                // A question that belongs to another survey gets the same not-found error as a
                // missing id. This keeps every action that builds through this method limited to
                // questions of _context.Survey.
                if (result.Question.SurveyId != _context.Survey.Id)
                {
                    result.Exception = new Exception("error.cannotFoundSpecifyCalculatedQuestion");
                    return result;
                }
            }
            else
            {
                // A new question is tied to the current survey, so the survey check above also
                // holds for it when it is saved later.
                result.Question = CalculatedQuestionFactory.GetCalculatedQuestion(_context);
                result.Question.SurveyId = _context.Survey.Id;
            }

            // ApplyTo is set on every build, whether the question was loaded or is new.
            result.Question.ApplyTo = 1;

            if (_request.Contains(ParamShortcut))
                result.Question.Name = _request[ParamShortcut].ToString();

            if (_request.Contains(ParamCaption))
                result.Question.LongCaption = _request[ParamCaption].ToString();

            // LevelId changes only when GetLevel returns a level. A level parameter that cannot be
            // resolved leaves the current LevelId as it is, with no error.
            if (_request.Contains(ParamLevel))
            {
                ILoopLevel level = GetLevel();
                if (level != null)
                {
                    result.Question.LevelId = level.Id;
                }
            }

            // A script or definition takes priority over responses. When both are sent, the
            // responses are ignored and the question becomes Numeric. ParamScript is also
            // preferred over ParamDefinition.
            if (_request.Contains(ParamDefinition) || _request.Contains(ParamScript))
            {
                result.Question.Type = eCalculatedQuestionType.Numeric;
                string scriptDefinition = string.Empty;
                if (_request.Contains(ParamScript))
                {
                    scriptDefinition = _request[ParamScript].ToString();
                }
                else if (_request.Contains(ParamDefinition))
                {
                    scriptDefinition = _request[ParamDefinition].ToString();
                }

                // The numeric script is validated with response index -1. On failure the method
                // returns with ErrorCount 1 and Script unchanged. On success the stored script is
                // the Uglified text from validation, not the raw input.
                ValidateScriptResult validateResult = ValidateScript(scriptDefinition, false, result.Question.Id, -1);
                result.Results.Add(validateResult);
                if (validateResult.Exception != null)
                {
                    result.Errors.Append(validateResult.Exception);
                    result.ErrorCount++;
                    return result;
                }
                result.Question.Script = validateResult.Uglified;
            }
            else if (_request.Contains(ParamResponses))
            {
                // Responses must be an array. The type becomes Closed and the existing responses
                // are cleared, so the sent list replaces the old one completely.
                if (!_request.IsArray(ParamResponses))
                {
                    result.Exception = new Exception("error.invalidResponseObject");
                    return result;
                }

                result.Question.Type = eCalculatedQuestionType.Closed;
                result.Question.Responses.Clear();

                ArrayList aResponses = (ArrayList)_request[ParamResponses];
                for (int i = 0; i < aResponses.Count; i++)
                {
                    // Every entry must be a hashtable holding a name and either a script or a
                    // definition. One bad entry sets Exception and ends the build, so callers
                    // never save the partly rebuilt list.
                    if (IsHash(aResponses[i]))
                    {
                        Hashtable response = (Hashtable)aResponses[i];
                        string scriptDefinition = string.Empty;
                        if (!response.ContainsKey(ParamName)
                            || (!response.ContainsKey(ParamDefinition) && !response.ContainsKey(ParamScript)))
                        {
                            result.Exception = new Exception("error.invalidResponseObject");
                            return result;
                        }

                        string name = response[ParamName].ToString();
                        if (response.ContainsKey(ParamScript))
                        {
                            scriptDefinition = response[ParamScript].ToString();
                        }
                        else if (response.ContainsKey(ParamDefinition))
                        {
                            scriptDefinition = response[ParamDefinition].ToString();
                        }

                        // A failing response script does not stop the loop, so every response is
                        // checked. For example, with three responses where the second and third
                        // fail, Results holds three entries and ErrorCount is 2.
                        ValidateScriptResult validateResult = ValidateScript(scriptDefinition, false, result.Question.Id, i);
                        result.Results.Add(validateResult);
                        if (validateResult.Exception != null)
                        {
                            result.Errors.Append(validateResult.Exception);
                            result.ErrorCount++;
                        }

                        // The response is added even after a failed validation, using whatever
                        // Uglified holds. Save refuses to store the question while ErrorCount is
                        // above zero.
                        result.Question.Responses.Add(CalculatedQuestionFactory.GetResponse(_context, name, validateResult.Uglified));
                    }
                    else
                    {
                        result.Exception = new Exception("error.invalidResponseObject");
                        return result;
                    }
                }
            }

            // With no script, definition or responses, only the name, caption and level may
            // change, and the question keeps its loaded type and content.
            return result;
        }

		/// <summary>
		/// Executes the save calculated question action.
		/// </summary>
		/// <returns></returns>
        private bool ExecuteSaveCalculatedQuestion()
		{
			if (_context.Authorization == null || _context.Authorization.GetPermission("calculatedQuestions") == 0)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

            // The checks run in order: a build exception first, then a null question, then script
            // errors. Any failing script therefore blocks the save.
            CalculatedQuestionResult result = BuildCalculatedQuestion();
            if (result.Exception != null)
            {
                SetException(result.Exception.Message);
                return false;
            }

            if (result.Question == null)
			{
				SetException("error.cannotFoundSpecifyCalculatedQuestion");
				return false;					
			}

            if (result.ErrorCount > 0)
            {
                // All collected validation errors are returned together as the error text, as
                // built by the Errors JSONBuilder.
                SetException(result.Errors.ToString());
                return false;
            }

            bool saveResult = result.Question.Save();
            if (saveResult)
            {
                // The saved question is always returned in verbose form, whatever verbosity the
                // request asked for.
                SetSuccessOutput(result.Question.ToJSON(new JSONQuestionSettings(_syvonixScriptAdaptor, true, false, false)));
                return true;
            }

            SetException(result.Question.LastException.Message);
            return false;
        }

		/// <summary>
		/// Executes the validate calculated question
		/// </summary>
		/// <returns></returns>
        private bool ExecuteValidateCalculatedQuestion()
        {
            // Builds the question exactly as save does but never saves it, and checks no
            // permission of its own. Script errors here count as a successful call and are
            // reported in the output.
            CalculatedQuestionResult result = BuildCalculatedQuestion();
            if (result.Exception != null)
            {
                SetException(result.Exception.Message);
                return false;
            }

            if (result.Question == null)
            {
                SetException("error.cannotFoundSpecifyCalculatedQuestion");
                return false;
            }

            // The output object holds "errors", the failure count, and "results", which contains
            // only the exceptions of failed validations.
            JSONBuilder output = new JSONBuilder();
            output.OpenObject();
            output.Append("errors", result.ErrorCount);

            JSONBuilder builder = new JSONBuilder();
            for (int i = 0; i < result.Results.Count; i++)
            {
                object obj = result.Results[i];
                // Null entries are skipped before the cast to ValidateScriptResult.
                if (obj == null)
                    continue;

                ValidateScriptResult validateResult = (ValidateScriptResult)obj;
                if (validateResult.Exception != null)
                {
                    builder.Append(validateResult.Exception);
                }
            }

            output.Append("results", builder);
            output.CloseObject();

            SetSuccessOutput(output.ToString());
            return true;
        }

		/// <summary>
		/// Executes the delete calculated question action.
		/// </summary>
		/// <returns></returns>
		private bool ExecuteDeleteCalculatedQuestion()
		{
            if (_context.Authorization == null || _context.Authorization.GetPermission("calculatedQuestions") == 0)
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			int id = 0;
			if (_request.Contains(ParamId))
			{
				string strId = _request[ParamId].ToString();

				if (!MelveZo.MathUsefull.IsNumber(strId))
				{
					SetException("error.invalidCalculatedQuestionId");
					return false;
				}

				id = Converter.ToInt(strId);
			}

			ICalculatedQuestion question;

			if (id != 0)
			{
				question = CalculatedQuestionFactory.GetCalculatedQuestion(_context, id);
				if (question == null)
				{
					SetException("error.cannotFoundSpecifyCalculatedQuestion");
					return false;
				}

				// As in the build method, a question from another survey is reported as not found.
				if (question.SurveyId != _context.Survey.Id)
				{
					SetException("error.cannotFoundSpecifyCalculatedQuestion");
					return false;
				}
			}
			else
			{
				question = CalculatedQuestionFactory.GetCalculatedQuestion(_context);
				question.SurveyId = _context.Survey.Id;
			}

			bool res = question.Delete();
			if (res)
			{
                SetSuccessOutput(question.ToJSON(new JSONQuestionSettings(_syvonixScriptAdaptor, true, false, false)));
				return true;
			}
			else
			{
				SetException(question.LastException.Message);
				return false;
			}
		}

		#endregion

		#region Calculation

		/// <summary>
		/// Executters the get calculations
		/// </summary>
		/// <returns></returns>
		private bool ExecuteGetCalculations()
		{
			// If ParamToBuild is present, a standard collection is built. Its lower-cased value
			// selects the type: "total" gives Totals, "sort" gives Sort, and any other value keeps
			// Default while still building.
			eCalculationCollectionType type = eCalculationCollectionType.Default;
			bool toBuild = false;
			if (_request.Contains(ParamToBuild))
			{
				toBuild = true;
				string strType = _request[ParamToBuild].ToString().ToLowerInvariant();
				if (strType == "total")
				{
					type = eCalculationCollectionType.Totals;
				}
				else if (strType == "sort")
				{
					type = eCalculationCollectionType.Sort;
				}
			}

			// Only Sort requests skip the properties/calculations access check. Every other
			// request, built or not, must pass it.
			if (type != eCalculationCollectionType.Sort)
			{
				if (_context.Authorization == null || !_context.Authorization.IsAccessible("properties", ParamCalculations))
				{
					SetException("error.unauthorizedQuery");
					return false;
				}
			}

            JSONCalculationSettings json = new JSONCalculationSettings(eJSONCalculationDimension.All, false, null)
            {
                Verbose = IsVerbose(),
                Adaptor = _syvonixScriptAdaptor
            };

			// The dimension is compared with exact case, so only "flat" and "cross" change it.
			// Anything else, including a missing value, keeps All.
			string dimension = (!_request.Contains(ParamDimension)) ? string.Empty : _request[ParamDimension].ToString();
			if (dimension == "flat")
			{
				json.Dimension = eJSONCalculationDimension.Flat;
			}

			if (dimension == "cross")
			{
                json.Dimension = eJSONCalculationDimension.Cross;
			}

			ICalculationCollection calculations = null;
			// Without ToBuild, the calculations come from the current crosstab settings. If there
			// are no settings or no calculations in them, the default collection is used instead.
			if (!toBuild)
			{
				IXTabSettings xtabSettings = GetXTabSettings();
				if (xtabSettings != null)
				{
					calculations = xtabSettings.Calculations;
				}
			}

			if (calculations == null)
			{
				if (toBuild)
				{
					// Built collections are always serialized in verbose form.
					json.Verbose = true;
                    calculations = CalculationFactory.GetStandardCollection(_context, type);
				}
				else
				{
                    calculations = CalculationFactory.GetDefaultCollection(_context);
				}
			}

			if (calculations == null)
			{
				SetException("error.cannotFoundListOfCalculations");
				return false;
			}

			SetSuccessOutput(calculations.ToJSON(json));
			return true;
		}

		/// <summary>
		/// Executes the validate calculation action
		/// </summary>
		/// <returns></returns>
        private bool ExecuteValidateCalculation()
        {
            if (!_request.Contains(ParamCalculations))
            {
                SetException("error.expectedCalculationsParam");
                return false;
            }

            if (!_request.Contains(ParamIndex))
            {
                SetException("error.expectedIndexParam");
                return false;
            }

            // The index goes through three checks: it must be numeric, it must be non-negative,
            // and it must be below the collection count. For example, an index of 3 against three
            // calculations fails, because only 0 to 2 are valid.
            if (!MelveZo.MathUsefull.IsNumber(_request[ParamIndex].ToString()))
            {
                SetException("error.invalidIndexParam");
                return false;
            }
            int index = Converter.ToInt(_request[ParamIndex].ToString());
            if (index < 0)
            {
                SetException("error.invalidIndexParam");
                return false;
            }

            // A null collection and an empty collection both produce the invalid-calculations
            // error.
            ICalculationCollection calculations = GetXTabCalculations(true, null);
            if (calculations == null)
            {
                SetException("error.invalidCalculationsParam");
                return false;
            }

            if (calculations.Count == 0)
            {
                SetException("error.invalidCalculationsParam");
                return false;
            }

            if (!(index < calculations.Count))
            {
                SetException("error.invalidIndexParam");
                return false;
            }

            ICalculation calculation = calculations[index];

            // Only an exact "baseScript" type picks BaseScript. Any other type, or none, picks
            // Script. A script that is empty or only whitespace is rejected before compiling.
            string script = _request.Contains(ParamType) && _request[ParamType].ToString() == "baseScript"
                                ? calculation.BaseScript : calculation.Script;
            
            if (string.IsNullOrWhiteSpace(script))
            {
                SetException("error.scriptEmpty");
                return false;
            }

            // The compiler receives the whole collection and the index as well as the script.
            IScriptCompiler compiler = ScriptCompilerFactory.GetCalculationCompiler(_context, calculations, index);
            if (!compiler.Compile(script))
            {
                ISyvonixScriptCompilerException exception = compiler.LastException;
                if (exception != null)
                {
                    // A compile failure is sent as a JSON object with the message, start and
                    // length taken from the compiler exception. If there is no exception, the
                    // generic unhandled-error key is used.
                    JSONBuilder jsonError = new JSONBuilder();
                    jsonError.OpenObject();
                    jsonError.Append("message", exception.Message);
                    jsonError.Append("start", exception.Start);
                    jsonError.Append("length", exception.Length);
                    jsonError.CloseObject();

                    SetException(jsonError.ToString());
                }
                else
                {
                    SetException("error.unhandleError");
                }

                return false;
            }

            // A script that compiles returns an empty success output.
            SetSuccessOutput(string.Empty);
            return true;
        }

		#endregion

		#region ChartTemplate

		/// <summary>
		/// Executes the get chart templates
		/// </summary>
		/// <returns></returns>
        private bool ExecuteGetChartTemplates()
		{
            // Chart templates use the properties/chartTemplates access check, not GetPermission.
            if (_context.Authorization == null || !_context.Authorization.IsAccessible("properties", "chartTemplates"))
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

            IChartTemplateCollection templates = ChartTemplateFactory.GetChartTemplateCollection(_context);
			if (templates == null)
			{
				SetException("error.cannotFoundListOfChartTemplates");
				return false;
			}

			SetSuccessOutput(templates.ToJSON(IsVerbose()));
			return true;
		}

		/// <summary>
		/// Executes the save chart template
		/// </summary>
		/// <returns></returns>
        private bool ExecuteSaveChartTemplate()
		{
            if (_context.Authorization == null || !_context.Authorization.IsAccessible("properties", "chartTemplates"))
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			int id = 0;
			if (_request.Contains(ParamId))
			{
				string strId = _request[ParamId].ToString();

				if (!MelveZo.MathUsefull.IsNumber(strId))
				{
					SetException("error.invalidChartTemplateId");
					return false;
				}

				id = Converter.ToInt(strId);
			}

			IChartTemplate template;
			if (id != 0)
			{
                template = ChartTemplateFactory.GetChartTemplate(_context, id);

				// Unlike themes, a chart template is also rejected when it is marked IsDeleted, so
				// a deleted template cannot be saved again by its id.
				if (template == null || template.Id == 0 || template.IsDeleted)
				{
					SetException("error.cannotFoundSpecifyChartTemplate");
					return false;					
				}
            }
            else
            {
            	template = ChartTemplateFactory.GetChartTemplate(_context);
            }

			// ApplyTo is set on every save, for new and loaded templates alike.
			template.ApplyTo = 1;

			if (_request.Contains(ParamName))
				template.Name = _request[ParamName].ToString();

			if (_request.Files != null && _request.Files.Count > 0 && _request.Files[ParamDefinition] != null)
			{
				HttpPostedFile response = _request.Files[ParamDefinition];
				if (response.FileName != "")
				{
                    // Only a ".json" name is accepted, with the same case-sensitive check used for
                    // themes. The content is passed through JSONFormatter.Uglify before it is
                    // stored.
                    if (!response.FileName.EndsWith(".json"))
                    {
                        SetException("error.invalidFileExtension");
                        return false;
                    }

                    string definition = GetFileContent(response);
					if (definition == null)
						definition = "";

					definition = JSONFormatter.Uglify(definition);
					template.Definition = definition;
				}
			}

			if (template.Save())
			{
				SetSuccessOutput(template.ToJSON(true));
				return true;
			}
			else
			{
				SetException(template.LastException.Message);
				return false;
			}
		}

		/// <summary>
		/// Executes the delete chart template
		/// </summary>
		/// <returns></returns>
        private bool ExecuteDeleteChartTemplate()
		{
			if (_context.Authorization == null || !_context.Authorization.IsAccessible("properties", "chartTemplates"))
			{
				SetException("error.unauthorizedQuery");
				return false;
			}

			int id = 0;
			if (_request.Contains(ParamId))
			{
				string strId = _request[ParamId].ToString();

				if (!MelveZo.MathUsefull.IsNumber(strId))
				{
					SetException("error.invalidChartTemplateId");
					return false;
				}

				id = Converter.ToInt(strId);
			}

			// As with themes, deleting needs a non-zero id and never creates a template.
			if (id == 0)
			{
				SetException("error.cannotFoundSpecifyChartTemplate");
				return false;
			}

			IChartTemplate template = ChartTemplateFactory.GetChartTemplate(_context, id);

			if (template == null || template.Id == 0 || template.IsDeleted)
			{
				SetException("error.cannotFoundSpecifyChartTemplate");
				return false;					
			}

			bool res = template.Delete();
			if (res)
			{
				SetSuccessOutput(template.ToJSON(true));
				return true;
			}
			else
			{
				SetException(template.LastException.Message);
				return false;
			}
		}

		#endregion

		#region display

		/// <summary>
		/// Executes the display action
		/// </summary>
		/// <returns></returns>
        private bool ExecuteDisplay()
		{
			// If DoCrossTab returns null, the method returns false and sets no output of its own.
			IXTabResultPageCollection pages = DoCrossTab(null);
			if (pages == null)
				return false;

			// An index beyond the last page falls back to the first page. For example, with two
			// pages and index 5, page 0 is written. The table or chart format is chosen from that
			// page's type.
			int pageIndex = GetXTabPageIndex();
			if (pages.Count <= pageIndex)
				pageIndex = 0;

			string strFormat = (pages[pageIndex].Type == eXTabResultType.Table) ? _tableFormat : _chartFormat;
			WriteCrossTabSuccess(pages.Definition, pages[pageIndex], strFormat);
			return true;
		}

		#endregion

		#endregion
    }
}
