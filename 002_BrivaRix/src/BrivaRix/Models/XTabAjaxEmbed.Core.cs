/*
 * Serves one ajax request. The constructor wraps the query string and form in a table of decoded
 * parameters, builds a context, and signs the caller in by authenticity token, portfolio token or
 * portfolio link before it picks the current survey. Execute opens an activity event, refuses an
 * authenticity token that matched no user, and hands the named action to one handler through a
 * switch; for link and token callers that switch admits only the portfolio-reading actions.
 * Handlers answer through SetSuccessOutput or SetException, and each of these replaces the JSON
 * text and content type, so the last call wins. The cross-tab helpers build a definition from the
 * request's parameters and run it, while the nested classes hold the decoded parameters, the next
 * free response code and the objects cached for the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Web;
using System.IO;
using System.Linq;
using System.Threading;
using VelsaTix.Activity;
using VelsaTix.Analysis.RawData;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Export;
using VelsaTix.Layout;
using VelsaTix.Survey;
using VelsaTix.Survey.Scripting;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using IXTabSettings = VelsaTix.Survey.UserData.IXTabSettings;
using JSONXTabSettings = VelsaTix.Survey.UserData.JSONXTabSettings;

namespace BrivaRix.Models
{
    /// <summary>
    /// The core of the ajax API: reads the request, dispatches the action to its handler, and holds the
    /// answer (Output, ContentType, the cookies to remove) that the pages write back.
    /// </summary>
    public partial class XTabAjaxEmbed
    {
        private readonly HttpServerUtility Server;
        private readonly IPrincipal _user;
        /// <summary>
        /// Starts empty and is replaced whole, never appended to, by every SetSuccessOutput or
        /// SetException call.
        /// </summary>
        private string _output = string.Empty;
        private string _contentType = string.Empty;
        private readonly List<string> _removeableCookies = new List<string>();
        /// <summary>
        /// Only the portfolio-token branch of the constructor fills this table; its portfolio entry
        /// gives the id of the portfolio to load.
        /// </summary>
        private Hashtable _tokenOptions;
        private ArrayList _tempSubPops;
        /// <summary>
        /// Both formats start as JSON, and both take the same lowercased value when the request
        /// sends a format parameter.
        /// </summary>
        private string _tableFormat = ResponseFormat.JSON;
        private string _chartFormat = ResponseFormat.JSON;

        public XTabAjaxEmbed(HttpRequest request, HttpResponse response, HttpServerUtility server, IPrincipal user)
        {
            // The request is wrapped first because every later Contains or indexer call reads the
            // decoded parameter table, not the raw request.
            _request = new FakeHttpRequest(request);
            _response = response;
            Server = server;
            _user = user;
            _cache = new RequestCache();
            // Without an application-name parameter the context is created for "BrivaRix".
            string appName = _request.Contains(ParamAppName) ? _request[ParamAppName].ToString() : "BrivaRix";
            _context = ContextFactory.CreateNewContext(appName, null);
            // The address comes from the raw HttpRequest, because the wrapper keeps only query and
            // form parameters.
            _context.IpAddress = request.UserHostAddress;
            _syvonixScriptAdaptor = SyvonixScriptAdaptorFactory.GetAdaptor(_context);
            // The three sign-in parameters are tried in else-if order, so only one is used: a
            // request carrying both an authenticity token and a link id is resolved by the token
            // alone. When the token matches no user, the context user stays unset, and Execute
            // then answers with the invalid-token error.
            if (_request.Contains(ParamAuthenticityToken))
            {
                IUser authenticated = FindByAuthenticityToken(_request[ParamAuthenticityToken].ToString());
                if (authenticated != null)
                {
                    _context.SetCurrentUser(authenticated);
                    _context.Authentication = AuthenticationType.AuthenticityToken;
                }
            }
            else if (_request.Contains(ParamPortfolioToken))
            {
                // An invalid token, or options without the portfolio key, loads no portfolio and
                // leaves the authentication type unchanged. The id is converted with the invariant
                // culture, whether it was decoded as a number or as text.
                _tokenOptions = PortfolioFactory.GetTokenOptions(_request[ParamPortfolioToken].ToString());
                if (_tokenOptions != null && _tokenOptions.ContainsKey(ParamPortfolio))
                {
                    _portfolio = PortfolioFactory.GetPortfolio(_context, Convert.ToInt32(_tokenOptions[ParamPortfolio], CultureInfo.InvariantCulture));
                    _context.Authentication = AuthenticationType.PortfolioToken;
                }
            }
            else if (_request.Contains(ParamLinkId))
            {
                IPortfolioLink link = PortfolioFactory.GetPortfolioLink(_context, _request[ParamLinkId].ToString());
                if (link != null)
                {
                    // The link goes into the context before its portfolio is loaded, so the
                    // portfolio lookup runs with the link already set.
                    _context.SetPortfolioLink(link);
                    _context.Authentication = AuthenticationType.PortfolioLink;
                    _portfolio = PortfolioFactory.GetPortfolio(_context, link.PortfolioId);
                }
            }
            // A portfolio whose id is 0 or less counts as none, and the survey parameter is used
            // instead.
            if (_portfolio != null && _portfolio.Id > 0)
            {
                // a link or token caller works as the portfolio's owner, in the portfolio's survey
                _context.SetCurrentUser(UserFactory.GetUser(_context, _portfolio.CreatedBy));
                // The context takes the user and survey of the portfolio's creator, so link and
                // token callers see what the owner saw.
                _context.SetCurrentSurvey(SurveyFactory.GetSurvey(_context, _portfolio.SurveyId));
            }
            else if (_request.Contains(ParamSurvey))
            {
                // The survey may be given by id or by name. An id of 0 skips the factory, and the
                // Id comparison leaves the current survey unset when the factory returns an object
                // for a different id.
                int surveyId = GetId(Table.Surveys, _request[ParamSurvey].ToString());
                TalraRel survey = surveyId > 0 ? SurveyFactory.GetSurvey(_context, surveyId) : null;
                if (survey != null && survey.Id == surveyId)
                    _context.SetCurrentSurvey(survey);
            }
            // The format is lowercased with the invariant culture, and the same value is set for
            // both tables and charts.
            if (_request.Contains(ParamFormat))
                _tableFormat = _chartFormat = _request[ParamFormat].ToString().ToLowerInvariant();
        }

        /// <summary>The text the page writes back.</summary>
        public string Output
        {
            get { return _output; }
        }

        /// <summary>The content type of the answer; empty keeps the page's.</summary>
        public string ContentType
        {
            get { return _contentType; }
        }

        /// <summary>The names of the cookies that the page expires.</summary>
        public IList<string> RemoveableCookies
        {
            get { return _removeableCookies; }
        }

        /// <summary>
        /// ThrowException sets this, so the page can inspect the exception after a failed Execute.
        /// </summary>
        public Exception LastException { get; set; }

        /// <summary>
        /// Runs the action the request names, logged as one activity event that is closed with the
        /// outcome; an action without a handler answers as an unknown one.
        /// </summary>
        public bool Execute()
        {
            // The action is read the same way as in InitActivityEvent; an absent action becomes
            // the empty string and lands in the unknown-action case.
            string action = _request.Contains(ParamAction) ? _request[ParamAction].ToString() : string.Empty;
            bool done = false;
            // The event is created before the try block, so the finally block always has an event
            // to close.
            InitActivityEvent();
            try
            {
                // A token was sent but the constructor found no user for it, so no handler runs
                // and the answer is the invalid-token error.
                if (_request.Contains(ParamAuthenticityToken) && _context.User == null)
                    SetException("error.invalidAuthenticityToken", ExceptionLevel.InvalidAuthenticityToken);
                else
                    done = Execute(action);
            }
            catch (ThreadAbortException)
            {
                // A file download ends with HttpResponse.End, which aborts the thread. This counts
                // as done, so the event closes with 0, and the exception is rethrown because the
                // runtime raises it again at the end of the catch block anyway.
                done = true;
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a normal-level JSON error; done stays false and the
                // event closes with 1.
                ThrowException(ex, ExceptionLevel.Normal);
            }
            finally
            {
                // The event closes with 0 for success and 1 for failure.
                _activityEvent.Close(done ? 0 : 1);
            }
            return done;
        }

        /// <summary>
        /// Each handler returns true on success and writes its own output; a false return means the
        /// handler has already written an error through SetException.
        /// </summary>
        private bool Execute(string action)
        {
            // a link or token caller reaches its own portfolio only, through the actions that read it
            if ((_context.Authentication == AuthenticationType.PortfolioLink || _context.Authentication == AuthenticationType.PortfolioToken) &&
                action != Action.Display && action != Action.ExportTo && action != Action.GetPortfolio && action != Action.GetPortfolioItems && action != Action.GetPortfolioLink)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }
            // The switch compares action names by exact, case-sensitive string against the Action
            // constants, so "display" does not match a differently cased constant.
            switch (action)
            {
                case Action.Logout: return ExecuteLogout();
                case Action.Display: return ExecuteDisplay();
                case Action.GetSurveyStatus: return ExecuteGetSurveyStatus();
                case Action.GetLevels: return ExecuteGetLevels();
                case Action.GetChartTemplates: return ExecuteGetChartTemplates();
                case Action.SaveChartTemplate: return ExecuteSaveChartTemplate();
                case Action.DeleteChartTemplate: return ExecuteDeleteChartTemplate();
                case Action.GetTabStyles: return ExecuteGetTabStyles();
                case Action.SaveTabStyle: return ExecuteSaveTabStyle();
                case Action.DeleteTabStyle: return ExecuteDeleteTabStyle();
                case Action.GetPortfolios: return ExecuteGetPortfolios();
                case Action.GetPortfolioToken: return ExecuteGetPortfolioToken();
                case Action.GetPortfolio: return ExecuteGetPortfolio();
                case Action.SavePortfolio: return ExecuteSavePortfolio();
                case Action.DeletePortfolio: return ExecuteDeletePortfolio();
                case Action.GetPortfolioLinks: return ExecuteGetPortfolioLinks();
                case Action.GetPortfolioLink: return ExecuteGetPortfolioLink();
                case Action.SavePortfolioLink: return ExecuteSavePortfolioLink();
                case Action.DeletePortfolioLink: return ExecuteDeletePortfolioLink();
                case Action.GetPortfolioLinkLayouts: return ExecuteGetPortfolioLinkLayouts();
                case Action.GetPortfolioLinkThemes: return ExecuteGetPortfolioLinkThemes();
                case Action.SavePortfolioLinkTheme: return ExecuteSavePortfolioLinkTheme();
                case Action.DeletePortfolioLinkTheme: return ExecuteDeletePortfolioLinkTheme();
                case Action.GetPortfolioItems: return ExecuteGetPortfolioItems();
                case Action.GetPortfolioItem: return ExecuteGetPortfolioItem();
                case Action.SavePortfolioItem: return ExecuteSavePortfolioItem();
                case Action.DeletePortfolioItem: return ExecuteDeletePortfolioItem();
                case Action.MovePortfolioItems: return ExecuteMovePortfolioItems();
                case Action.GetCalculatedQuestions: return ExecuteGetCalculatedQuestions();
                case Action.SaveCalculatedQuestion: return ExecuteSaveCalculatedQuestion();
                case Action.ValidateCalculatedQuestion: return ExecuteValidateCalculatedQuestion();
                case Action.DeleteCalculatedQuestion: return ExecuteDeleteCalculatedQuestion();
                case Action.GetCalculations: return ExecuteGetCalculations();
                case Action.ValidateCalculation: return ExecuteValidateCalculation();
                case Action.Search: return ExecuteSearch();
                case Action.GetUserInfo: return ExecuteGetUserInfo();
                case Action.GetLanguages: return ExecuteGetLanguages();
                case Action.ExportTo: return ExecuteExportTo();
                case Action.GetSharings: return ExecuteGetSharings();
                case Action.SaveSharing: return ExecuteSaveSharing();
                case Action.DeleteSharing: return ExecuteDeleteSharing();
                case Action.GetResources: return ExecuteGetResources();
                case Action.SaveResource: return ExecuteSaveResource();
                case Action.DeleteResource: return ExecuteDeleteResource();
                case Action.GetActivity: return ExecuteGetActivity();
                case Action.GetActivityStats: return ExecuteGetActivityStats();
                case Action.GetActivityFilters: return ExecuteGetActivityFilters();
                // An empty action, or a name no case lists, ends here.
                default:
                    SetException("error.unknownAction");
                    return false;
            }
        }

        /// <summary>
        /// Answers with the error of an exception at the given level.
        /// </summary>
        public void ThrowException(Exception exception, int level)
        {
            // The exception's message is sent as it is, and the exception object stays available
            // through LastException.
            LastException = exception;
            SetException(exception.Message, level);
        }

        private void SetException(string message)
        {
            SetException(message, ExceptionLevel.Normal);
        }

        /// <summary>
        /// Builds {"success":false,"exception":message,"level":level}. The message is either a
        /// resource key such as "error.noSurvey" or an exception's text. Any output written earlier
        /// in the request is replaced.
        /// </summary>
        private void SetException(string message, int level)
        {
            var json = new JSONBuilder();
            json.OpenObject();
            json.Append("success", false);
            json.Append("exception", message);
            json.Append("level", level);
            json.CloseObject();
            _contentType = "application/json";
            _output = json.ToString();
        }

        /// <summary>
        /// The output is always encoded through JSON.JsonEncode, as for text or HTML.
        /// </summary>
        private void SetSuccessOutput(string jsonOutput)
        {
            SetSuccessOutput(jsonOutput, string.Empty, true);
        }

        /// <summary>
        /// Passing false lets a handler insert JSON it has already built, with no further encoding.
        /// </summary>
        private void SetSuccessOutput(string jsonOutput, bool quoteOutput)
        {
            SetSuccessOutput(jsonOutput, string.Empty, quoteOutput);
        }

        /// <summary>
        /// The answer is built by joining strings, so additionalJson must be bare members without
        /// braces. For example, output "[1,2]" with quoteOutput false and no additional members
        /// gives {"success":true,"output":[1,2]}, and adding "\"stylesheet\":\"x\"" appends
        /// ,"stylesheet":"x" before the closing brace.
        /// </summary>
        private void SetSuccessOutput(string output, string additionalJson, bool quoteOutput = true)
        {
            _contentType = "application/json";
            _output = "{\"success\":true,\"output\":" + (quoteOutput ? JSON.JsonEncode(output) : output) +
                      (string.IsNullOrEmpty(additionalJson) ? string.Empty : "," + additionalJson) + "}";
        }

        private bool IsVerbose()
        {
            // The verbose flag accepts any value that JSONItemConvertToBool reads as true.
            return _request.Contains(ParamVerbose) && JSONItemConvertToBool(_request[ParamVerbose]);
        }

        private static bool IsNumber(object value)
        {
            // Decoded parameters that look like numbers arrive as double from FakeHttpRequest;
            // text such as "abc" stays a string and fails this test.
            return value is double || value is int || value is long || value is decimal || value is float;
        }

        private static bool IsArray(object value)
        {
            // The JSON decoder yields ArrayList for arrays and Hashtable for objects, which is
            // what these two tests look for.
            return value is ArrayList;
        }

        private static bool IsHash(object value)
        {
            return value is Hashtable;
        }

        private static bool IsString(object value)
        {
            return value is string;
        }

        /// <summary>
        /// A bool is used as it is and a number is true when non-zero; any other value is trimmed,
        /// lowercased and compared with four words. For example 0.0 gives false, 2 gives true, "
        /// Yes " gives true, and both null and "false" give false.
        /// </summary>
        private static bool JSONItemConvertToBool(object value)
        {
            if (value is bool)
                return (bool)value;
            if (IsNumber(value))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            string text = value == null ? string.Empty : value.ToString().Trim().ToLowerInvariant();
            return text == "true" || text == "1" || text == "yes" || text == "on";
        }


        #region Request helpers

        /// <summary>
        /// The id of a row given by its id or by its name (in the current survey for the tables of a
        /// survey's entities); 0 when there is none.
        /// </summary>
        private int GetId(ITableSchemaEntity table, string idOrName)
        {
            // Numeric text is parsed directly without checking that the row exists, so "12" gives
            // 12 even when no row has that id.
            if (MelveZo.MathUsefull.IsNumber(idOrName))
                return Converter.ToInt(idOrName);
            // The name is bound as a parameter. Only the column and table names from the schema
            // are placed in the text.
            var parameters = new Hashtable { { "@name", idOrName } };
            string sql = "SELECT [" + table.Id + "] FROM [" + table.TableName + "] WHERE [" + table.Name + "] = @name";
            var ofSurvey = table as ITableSchemaEntityBaseBelongsToSurvey;
            // The lookup is limited to the current survey only when the table belongs to a survey
            // and a survey is set; otherwise a name is looked up across all rows.
            if (ofSurvey != null && _context.Survey != null)
            {
                sql += " AND [" + ofSurvey.SurveyId + "] = @survey";
                parameters.Add("@survey", _context.Survey.Id);
            }
            // The id of the first row read is returned, or 0 when no row matches. With duplicate
            // names the reader's first row wins, since the query sets no order.
            return new DataReaderHolder(QueryFactory.GetQuery().GetReader(sql, parameters)).FirstInt();
        }

        /// <summary>
        /// Reads the first column of the first row as an int, or 0 when there is no reader or no
        /// row, and disposes the reader either way.
        /// </summary>
        private sealed class DataReaderHolder
        {
            private readonly System.Data.IDataReader _reader;
            public DataReaderHolder(System.Data.IDataReader reader) { _reader = reader; }
            public int FirstInt()
            {
                if (_reader == null)
                    return 0;
                using (_reader)
                    return _reader.Read() ? Convert.ToInt32(_reader[0], CultureInfo.InvariantCulture) : 0;
            }
        }

        private static string CleanFileName(string fileName)
        {
            return MelveZo.FileIO.CleanFileName(fileName);
        }

        /// <summary>
        /// Reads the whole upload as text. StreamReader uses UTF-8 unless a byte-order mark names
        /// another encoding, and disposing it closes the upload's stream.
        /// </summary>
        private static string GetFileContent(HttpPostedFile file)
        {
            using (var reader = new StreamReader(file.InputStream))
                return reader.ReadToEnd();
        }

        private void PrepareResponseForFileDownload(string contentType, string fileName)
        {
            // Clear drops anything already buffered, so the download starts from an empty body.
            // The file name is then placed in quotes in Content-Disposition.
            _response.Clear();
            _response.ContentType = contentType;
            _response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
        }

        private void PrepareResponseForFileDownload(ExportSettings settings)
        {
            string fileName = settings.FileName;
            // The extension is added unless the name already ends with it, in any case: "Report"
            // becomes "Report.xlsx", while "a.XLSX" stays as it is.
            if (!fileName.EndsWith(".xlsx", StringComparison.InvariantCultureIgnoreCase))
                fileName += ".xlsx";
            PrepareResponseForFileDownload("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName);
        }

        private void EndResponseForFileDownload()
        {
            // End stops the request after the flush; Execute catches the resulting
            // ThreadAbortException and treats it as success.
            _response.Flush();
            _response.End();
        }

        #endregion

        #region Cross-tab definition from the request

        /// <summary>
        /// The cross-tab the request describes: the portfolio item's (or a default) definition, with
        /// the rows, columns, edges, style, template, settings, sub-population, waves, level, title
        /// and calculations that the request gives.
        /// </summary>
        private IXTabDefinition GetXTabDefinition(bool allowEmpty)
        {
            // Link callers go to GetXTabDefinitionPortfolioLink before the survey check, so none
            // of the overrides below apply to them.
            if (_context.Authentication == AuthenticationType.PortfolioLink)
                return GetXTabDefinitionPortfolioLink();

            // The error is set here and null is returned, so every caller must stop on null
            // without writing output of its own.
            if (_context.Survey == null)
            {
                SetException("error.noSurvey");
                return null;
            }

            // A token caller must name an item of its own portfolio; other callers fall back to a
            // default definition when no item is named.
            IPortfolioItem item = GetXTabPortfolio();
            if (item == null && _context.Authentication == AuthenticationType.PortfolioToken)
            {
                SetException("error.cannotFoundPortfolioItem");
                return null;
            }
            // The overrides below are set on whatever object this returns, whether it is the
            // item's definition or a new one.
            IXTabDefinition def = item != null && item.Definition != null ? item.Definition : XTabFactory.GetDefinition(_context);

            // Each axis is replaced only when the request gives a non-empty list, so a request
            // without rows keeps the item's rows.
            IQuestionCollection rows = GetProfile(ParamProfileRows, ParamRows);
            if (rows != null && rows.Count > 0)
                def.QuestionsInRow = rows;
            IQuestionCollection columns = GetProfile(ParamProfileColumns, ParamColumns);
            if (columns != null && columns.Count > 0)
                def.QuestionsInColumn = columns;
            IQuestionCollection edges = GetProfile(ParamProfileEdges, ParamEdges);
            if (edges != null && edges.Count > 0)
                def.QuestionsInEdge = edges;

            // The check runs after the overrides, so an item that has rows passes even when the
            // request names none.
            if (!allowEmpty && (def.QuestionsInRow == null || def.QuestionsInRow.Count == 0))
            {
                SetException("error.noQuestionsDefined");
                return null;
            }

            ITabStyle tabStyle = GetTabStyle();
            if (tabStyle != null)
                def.TabStyle = tabStyle;
            // The template is given by id or by name; the definition keeps its template unless the
            // factory returns one.
            if (_request.Contains(ParamChartTemplate))
            {
                IChartTemplate template = ChartTemplateFactory.GetChartTemplate(_context, GetId(Table.ChartTemplates, _request[ParamChartTemplate].ToString()));
                if (template != null)
                    def.ChartTemplate = template;
            }
            // Settings are resolved before calculations, so a calculation fallback reads the
            // settings just chosen.
            IXTabSettings settings = GetXTabSettings();
            if (settings != null)
                def.Settings = settings;
            // The calculations are stored only when the definition has settings to hold them.
            ICalculationCollection calculations = GetXTabCalculations(false, def.Settings);
            if (calculations != null && def.Settings != null)
                def.Settings.Calculations = calculations;
            ISubPopulation subPopulation = GetXTabSubPopulation();
            // The sub-population is added to the definition's list, not swapped for the ones
            // already there.
            if (subPopulation != null)
                def.Properties.AddSubPopulation(subPopulation.Id);
            IWaveCollection waves = GetXTabWaves();
            if (waves != null)
                def.Waves = waves;
            ILoopLevel level = GetLevel();
            if (level != null)
                def.Properties.LevelId = level.Id;
            string title = GetXTabTitle();
            // An empty or absent title keeps the definition's own title.
            if (title != string.Empty)
                def.Title = title;
            return def;
        }

        /// <summary>The portfolio item that the request names, or null.</summary>
        private IPortfolioItem GetXTabPortfolio()
        {
            // The first resolved item is cached, so later calls return it without reading the
            // request again.
            if (_portfolioItem != null || !_request.Contains(ParamPortfolioItem))
                return _portfolioItem;
            int id = GetId(Table.PortfolioItems, _request[ParamPortfolioItem].ToString());
            IPortfolioItem item = id > 0 ? PortfolioFactory.GetPortfolioItem(_context, id) : null;
            // The item must match the id, must not be deleted, and, when a portfolio is loaded,
            // must belong to it: with portfolio 7 loaded, an item of portfolio 9 gives null.
            if (item != null && item.Id == id && !item.IsDeleted && (_portfolio == null || item.PortfolioId == _portfolio.Id))
                _portfolioItem = item;
            return _portfolioItem;
        }

        /// <summary>The portfolio link's item: the one the request names when the link's portfolio holds it, else the link's default.</summary>
        private IPortfolioItem GetPortfolioItemUsingPortfolioLink()
        {
            // The link comes from the context, where the constructor stored it.
            IPortfolioLink link = _context.PortfolioLink;
            if (link == null)
            {
                SetException("error.cannotFoundPortfolioLink");
                return null;
            }
            // The link's default item is used unless the request names another one by id or by
            // name.
            int id = link.DefaultPortfolioItemId;
            if (_request.Contains(ParamPortfolioItem))
                id = GetId(Table.PortfolioItems, _request[ParamPortfolioItem].ToString());
            IPortfolioItem item = PortfolioFactory.GetPortfolioItem(_context, id);
            // The same rules as GetXTabPortfolio apply, except that the link's portfolio id is
            // required in every case.
            if (item == null || item.Id != id || item.IsDeleted || item.PortfolioId != link.PortfolioId)
            {
                SetException("error.cannotFoundPortfolioItem");
                return null;
            }
            // The item is cached, so a later GetXTabPortfolio call returns this one.
            return _portfolioItem = item;
        }

        private IXTabSettings GetXTabSettings()
        {
            if (!_request.Contains(ParamSettings))
                return null;
            int id = GetId(Table.XTabSettings, _request[ParamSettings].ToString());
            // An unresolved name gives id 0 and null, without calling the factory.
            return id > 0 ? XTabSettingsFactory.GetSettings(_context, id) : null;
        }

        private ISubPopulation GetXTabSubPopulation()
        {
            return _request.Contains(ParamSubPopulation) ? GetXTabSubPopulation(_request[ParamSubPopulation]) : null;
        }

        private ISubPopulation GetXTabSubPopulation(object idOrName)
        {
            // Convert.ToString with the invariant culture turns a decoded double such as 5 into
            // "5" before the id lookup.
            int id = GetId(Table.SubPopulations, Convert.ToString(idOrName, CultureInfo.InvariantCulture));
            if (id == 0)
                return null;
            ISubPopulation subPopulation = SubPopulationFactory.GetSubPopulation(_context, id);
            // The Id comparison rejects an object the factory returns for another id.
            return subPopulation != null && subPopulation.Id == id ? subPopulation : null;
        }

        /// <summary>The survey's waves with the ones the request lists selected; null when it lists none.</summary>
        private IWaveCollection GetXTabWaves()
        {
            // The parameter must be a JSON array; a single number or a string is ignored.
            if (!_request.Contains(ParamWaves) || !_request.IsArray(ParamWaves))
                return null;
            // Every wave of the survey is returned, and its selection flag is set from the list,
            // so waves that are not listed are deselected. An empty array deselects all waves and
            // still returns the collection, not null.
            IWaveCollection waves = WaveFactory.GetCollection(_context);
            // Non-numeric entries are dropped. Convert.ToInt32 rounds a double to the nearest even
            // integer, so 3.0 gives 3, 2.5 gives 2 and 3.5 gives 4.
            var ids = ((ArrayList)_request[ParamWaves]).Cast<object>().Where(IsNumber).Select(w => Convert.ToInt32(w, CultureInfo.InvariantCulture)).ToList();
            foreach (IWave wave in waves)
                wave.IsSelected = ids.Contains(wave.Id);
            return waves;
        }

        /// <summary>The loop level that the request names by id or caption, or null.</summary>
        private ILoopLevel GetLevel()
        {
            if (!_request.Contains(ParamLevel))
                return null;
            // A decoded number is turned into text here, so 3 gives "3" and can match level id 3.
            string idOrCaption = _request[ParamLevel].ToString();
            foreach (ILoopLevel level in LoopLevelFactory.GetCollection(_context))
            {
                // The first level in collection order whose id text or caption equals the value
                // wins; captions are compared case-sensitively.
                if (level.Id.ToString(CultureInfo.InvariantCulture) == idOrCaption || level.Caption == idOrCaption)
                    return level;
            }
            return null;
        }

        private string GetXTabTitle()
        {
            return _request.Contains(ParamTitle) ? _request[ParamTitle].ToString() : string.Empty;
        }

        private int GetXTabPageIndex()
        {
            // Gives 0 when the page index is absent or not a number.
            return _request.Contains(ParamPageIndex) && IsNumber(_request[ParamPageIndex]) ? Convert.ToInt32(_request[ParamPageIndex], CultureInfo.InvariantCulture) : 0;
        }

        private ITabStyle GetTabStyle()
        {
            if (!_request.Contains(ParamTabStyle))
                return null;
            int id = GetId(Table.TabStyles, _request[ParamTabStyle].ToString());
            return id > 0 ? TabStyleFactory.GetTabStyle(_context, id) : null;
        }

        /// <summary>
        /// The calculations the request lists (codes), else those of the settings; hidden ones left out when asked.
        /// </summary>
        private ICalculationCollection GetXTabCalculations(bool withoutHidden, IXTabSettings settings)
        {
            ICalculationCollection calculations = null;
            // A calculation list in the request wins even when empty: an empty array gives an
            // empty collection, not the settings' calculations.
            if (_request.Contains(ParamCalculations) && _request.IsArray(ParamCalculations))
            {
                calculations = CalculationFactory.GetCollection(_context);
                foreach (object code in (ArrayList)_request[ParamCalculations])
                {
                    // Non-numeric codes are skipped; numeric codes are converted with the same
                    // rounding as waves.
                    if (IsNumber(code))
                        calculations.Add(CalculationFactory.GetCalculation(_context, Convert.ToInt32(code, CultureInfo.InvariantCulture)));
                }
            }
            else
            {
                // The fallback order is the settings passed in, then the settings the request
                // names, then the default settings.
                settings = settings ?? GetXTabSettings() ?? XTabSettingsFactory.GetSettings(_context);
                if (settings != null)
                    calculations = settings.Calculations;
            }
            // When hidden calculations are not to be dropped, the collection is returned as found,
            // without a copy.
            if (calculations == null || !withoutHidden)
                return calculations;
            // Visible calculations are copied into a new collection, so the source collection is
            // left unchanged.
            ICalculationCollection visible = CalculationFactory.GetCollection(_context);
            foreach (ICalculation calculation in calculations)
            {
                if (!calculation.IsHidden)
                    visible.Add(calculation);
            }
            return visible;
        }

        private JSONXTabSettings GetJsonxTabSettings()
        {
            return new JSONXTabSettings(_tableFormat, _chartFormat, IsVerbose());
        }

        private IRawDataSettings GetRawDataSettings()
        {
            IRawDataSettings settings = RawDataFactory.GetRawDataSettings();
            // Page size and page index override the factory's defaults only when the request sends
            // them as numbers.
            if (_request.Contains(ParamMaxPerPage) && IsNumber(_request[ParamMaxPerPage]))
                settings.PageSize = Convert.ToInt32(_request[ParamMaxPerPage], CultureInfo.InvariantCulture);
            if (_request.Contains(ParamPageIndex) && IsNumber(_request[ParamPageIndex]))
                settings.PageIndex = Convert.ToInt32(_request[ParamPageIndex], CultureInfo.InvariantCulture);
            return settings;
        }

        #endregion

        #region Cross-tab run and answer

        /// <summary>Runs the cross-tab the request describes on the analysis engine; null (with the error set) when it fails.</summary>
        private IXTabResultPageCollection DoCrossTab(ExportSettings settings)
        {
            // The definition must have rows here; its absence has already set the error.
            IXTabDefinition definition = GetXTabDefinition(false);
            if (definition == null)
                return null;
            IXTab xtab = XTabFactory.GetXTab(_context, definition);
            if (!xtab.Execute())
            {
                // The engine's message is used when it gives one, otherwise the generic key.
                SetException(xtab.LastException != null ? xtab.LastException.Message : "error.unhandleError");
                return null;
            }
            return xtab.Pages;
        }

        private void WriteCrossTabSuccess(IXTabDefinition definition, IXTabResultPage page, string format)
        {
            // HTML is passed as a string and so encoded as JSON text, while a JSON result is
            // inserted as it is, because quoteOutput is true only for HTML.
            string output = format == ResponseFormat.HTML ? page.ResultToHTML() : page.ResultToJSON();
            SetSuccessOutput(output, GetCrossTabAdditionalParameters(definition), format == ResponseFormat.HTML);
        }

        /// <summary>The bare JSON members that go with a cross-tab: its stylesheet.</summary>
        private static string GetCrossTabAdditionalParameters(IXTabDefinition definition)
        {
            // A null definition adds no members. Otherwise a single stylesheet member follows the
            // output.
            return definition == null ? string.Empty : "\"stylesheet\":" + BuildJSONStylesheet(definition.TabStyle);
        }

        /// <summary>The compiled CSS of a tab style as a JSON string ("" for none).</summary>
        private static string BuildJSONStylesheet(ITabStyle tabStyle)
        {
            // A missing style gives an encoded empty string, so the stylesheet member is always
            // present when a definition is.
            return JSON.JsonEncode(tabStyle == null ? string.Empty : tabStyle.GetCompiledDefinition());
        }

        #endregion


        #region Script, user and activity helpers

        /// <summary>
        /// Compiles a script of a calculated question (or, at a response index, of its response); the
        /// result, the uglified script and the compiler's error as JSON.
        /// </summary>
        private ValidateScriptResult ValidateScript(string script, bool isCleanup, int questionId, int responseIndex)
        {
            // Cleanup takes priority. Otherwise a negative response index compiles the question's
            // script and an index of 0 or more compiles that calculated response: index 0 picks
            // the response compiler.
            IScriptCompiler compiler = isCleanup ? ScriptCompilerFactory.GetCleanupScriptCompiler(_context)
                : responseIndex < 0 ? ScriptCompilerFactory.GetDefaultSyvonixScriptCompiler(_context, questionId)
                : ScriptCompilerFactory.GetCalculatedResponseCompiler(_context, questionId);
            // Uglified starts as the script, so a failed compile, or a missing adaptor, sends the
            // text back unchanged.
            var result = new ValidateScriptResult { Uglified = script };
            if (compiler.Compile(script))
            {
                result.Result = compiler.Result;
                if (_syvonixScriptAdaptor != null)
                    result.Uglified = _syvonixScriptAdaptor.Uglify(script);
                return result;
            }
            // The error object always has a message; code, start and length come only from a
            // compiler exception, and index only for responses.
            var error = new JSONBuilder();
            error.OpenObject();
            error.Append("message", compiler.LastException != null ? compiler.LastException.Message : "error.invalidScript");
            if (compiler.LastException != null)
            {
                error.Append("errorCode", compiler.LastException.ErrorCode);
                error.Append("start", compiler.LastException.Start);
                error.Append("length", compiler.LastException.Length);
            }
            if (responseIndex >= 0)
                error.Append("index", responseIndex);
            error.CloseObject();
            result.Exception = error;
            return result;
        }

        /// <summary>The user whose authenticity token this is, or null.</summary>
        private IUser FindByAuthenticityToken(string token)
        {
            // The token is bound as a parameter, and a missing match gives id 0 and so null.
            var parameters = new Hashtable { { "@token", token } };
            int id = new DataReaderHolder(QueryFactory.GetQuery().GetReader(
                "SELECT [" + Table.Users.Id + "] FROM [" + Table.Users.TableName + "] WHERE [" + Table.Users.AuthenticityToken + "] = @token", parameters)).FirstInt();
            return id > 0 ? UserFactory.GetUser(_context, id) : null;
        }

        private void InitActivityEvent()
        {
            string action = _request.Contains(ParamAction) ? _request[ParamAction].ToString() : string.Empty;
            // The raw URL is taken from HttpContext.Current, and is empty when there is no current
            // HTTP context.
            _activityEvent = ActivityFactory.CreateNewActivityEvent(_context, "AjaxEmbedHandler", action, HttpContext.Current != null ? HttpContext.Current.Request.RawUrl : string.Empty);
        }

        private static bool IsCorrectUserEntityTypeString(string type)
        {
            UserEntityType entityType;
            // Enum.TryParse also accepts numeric text such as "42", and IsDefined then rejects any
            // value that is not a declared member.
            return Enum.TryParse(type, true, out entityType) && Enum.IsDefined(typeof(UserEntityType), entityType);
        }

        private static UserEntityType GetUserEntityFromString(string type)
        {
            // Parse throws on an unknown name, so callers check with IsCorrectUserEntityTypeString
            // first.
            return (UserEntityType)Enum.Parse(typeof(UserEntityType), type, true);
        }

        #endregion

        #region JSON items of questions and responses

        /// <summary>Level, sub-population, weighting and universe of an item, by id or name.</summary>
        private void JSONItemLSWU(Hashtable h, IItemProperties properties)
        {
            // The level is taken only as a number, but the sub-population and the weighting may be
            // given by id or by name.
            if (h.ContainsKey(ParamLevel) && IsNumber(h[ParamLevel]))
                properties.LevelId = Convert.ToInt32(h[ParamLevel], CultureInfo.InvariantCulture);
            if (h.ContainsKey(ParamSubPopulation))
            {
                int id = GetId(Table.SubPopulations, Convert.ToString(h[ParamSubPopulation], CultureInfo.InvariantCulture));
                if (id > 0)
                    properties.AddSubPopulation(id);
            }
            if (h.ContainsKey(ParamWeighting))
                properties.WeightingId = GetId(Table.Weightings, Convert.ToString(h[ParamWeighting], CultureInfo.InvariantCulture));
            if (h.ContainsKey(ParamUniverse) && IsNumber(h[ParamUniverse]))
                properties.UniverseId = Convert.ToInt32(h[ParamUniverse], CultureInfo.InvariantCulture);
        }

        /// <summary>The font of an item: name, size, bold, italic, underline, colours and alignments.</summary>
        private static void JSONItemFormatting(Hashtable h, IItemFormatting formatting)
        {
            // Keys are matched case-sensitively and unknown keys are ignored. Numeric fields
            // change only when the value is a number.
            foreach (string key in h.Keys)
            {
                object value = h[key];
                switch (key)
                {
                    case "fontName": formatting.FontName = value.ToString(); break;
                    case "fontSize": if (IsNumber(value)) formatting.Size = Convert.ToInt32(value, CultureInfo.InvariantCulture); break;
                    case "bold": formatting.IsBold = JSONItemConvertToBool(value); break;
                    case "italic": formatting.IsItalic = JSONItemConvertToBool(value); break;
                    case "underline": formatting.IsUnderline = JSONItemConvertToBool(value); break;
                    case "color": formatting.HexaForeColor = value.ToString(); break;
                    case "backgroundColor": formatting.HexaBackColor = value.ToString(); break;
                    case "align": if (IsNumber(value)) formatting.Align = Convert.ToInt32(value, CultureInfo.InvariantCulture); break;
                    case "verticalAlign": if (IsNumber(value)) formatting.VerticalAlign = Convert.ToInt32(value, CultureInfo.InvariantCulture); break;
                }
            }
        }

        /// <summary>A sort code given as a number; anything else keeps the current one.</summary>
        private static int JSONItemConvertToSort(object value, int current)
        {
            return IsNumber(value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : current;
        }

        /// <summary>
        /// The selected responses, in the order given: an entry code picks that response of all, and
        /// an object with "responses" makes a group of the ones it lists.
        /// </summary>
        private void JSONItemSelectedResponses(ArrayList selected, IResponseCollection all, IResponseCollection target, ResponseIds responseIds, bool withGroups)
        {
            // Every integer entry code is recorded first, so a new group takes a code above them
            // all: codes "1", "2" and "10" give a group the code 11. Codes that are not integers
            // are ignored.
            foreach (IResponse response in all)
            {
                int code;
                if (int.TryParse(response.EntryCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                    responseIds.Add(code);
            }
            foreach (object item in selected)
            {
                if (IsHash(item))
                {
                    var h = JSONMergeProperties((Hashtable)item);
                    // Groups are made only at the top level; the recursive call passes false, so a
                    // nested object with responses is read as a plain item.
                    if (withGroups && h.ContainsKey(ParamResponses) && IsArray(h[ParamResponses]))
                    {
                        IResponse group = QuestionFactory.GetResponse(_context);
                        group.Type = eResponseType.Group;
                        group.Responses = QuestionFactory.GetResponseCollection(_context);
                        // The listed members are selected and added to the group's own collection,
                        // not to the target.
                        JSONItemSelectedResponses((ArrayList)h[ParamResponses], all, group.Responses, responseIds, false);
                        JSONItemResponse(h, group, true);
                        group.EntryCode = responseIds.PeekResponseGroupId().ToString(CultureInfo.InvariantCulture);
                        // The new code is recorded at once, so the next group gets 12 rather than
                        // 11 again.
                        responseIds.Add(responseIds.PeekResponseGroupId());
                        group.IsSelected = true;
                        target.Add(group);
                        continue;
                    }
                    // An object without an entry code is skipped.
                    if (!h.ContainsKey("entryCode"))
                        continue;
                    IResponse found = all.GetFromUniqueIdentifier(h["entryCode"].ToString());
                    if (found == null)
                        continue;
                    found.IsSelected = true;
                    JSONItemResponse(h, found, true);
                    target.Add(found);
                    continue;
                }
                // A plain value is turned into text with the invariant culture, so 3 becomes "3".
                // An identifier that matches no response is skipped silently.
                IResponse response = item == null ? null : all.GetFromUniqueIdentifier(Convert.ToString(item, CultureInfo.InvariantCulture));
                if (response == null)
                    continue;
                response.IsSelected = true;
                target.Add(response);
            }
        }

        /// <summary>The properties of a response that a JSON item sets: caption, selection, script, grouping.</summary>
        private static void JSONItemResponse(Hashtable h, IResponse response, bool withCaption)
        {
            // Name and caption both set the caption. When both are present, the one enumerated
            // last wins, and Hashtable sets no order. With withCaption false, both are ignored.
            foreach (string key in h.Keys)
            {
                object value = h[key];
                switch (key)
                {
                    case ParamName:
                    case ParamCaption:
                        if (withCaption)
                            response.Caption = value.ToString();
                        break;
                    case "selected": response.IsSelected = JSONItemConvertToBool(value); break;
                    case ParamScript: response.Script = value.ToString(); break;
                    case "groupAll": response.IsGroupAllResponses = JSONItemConvertToBool(value); break;
                    case "groupAndLeave": response.IsGroupAndLeave = JSONItemConvertToBool(value); break;
                }
            }
        }

        #endregion

        /// <summary>
        /// The parameters of the request: query string and form, a JSON object, array or number decoded
        /// to Hashtable, ArrayList or double; anything else stays the string sent.
        /// </summary>
        private class FakeHttpRequest
        {
            /// <summary>
            /// Keys are compared ordinally, so parameter names are case-sensitive.
            /// </summary>
            private readonly Hashtable _parameters = new Hashtable(StringComparer.Ordinal);
            private readonly HttpRequest _request;

            public FakeHttpRequest(HttpRequest request)
            {
                _request = request;
                Add(request.Unvalidated.QueryString);
                // The form is added after the query string, so a form field replaces a query
                // parameter of the same name.
                Add(request.Unvalidated.Form);
            }

            private void Add(System.Collections.Specialized.NameValueCollection values)
            {
                foreach (string key in values.AllKeys)
                {
                    // A query item sent without a name has a null key in NameValueCollection and
                    // is skipped.
                    if (key == null)
                        continue;
                    string value = values[key];
                    // The value is trimmed only for decoding. An object, an array or a double is
                    // kept decoded; any other result keeps the original text, untrimmed, so
                    // "[1,2]" becomes an ArrayList and "true" stays a string.
                    object decoded = JSON.JsonDecode(value.Trim());
                    _parameters[key] = decoded is Hashtable || decoded is ArrayList || decoded is double ? decoded : value;
                }
            }

            public HttpFileCollection Files
            {
                get { return _request.Files; }
            }

            public object this[string key]
            {
                get { return _parameters[key]; }
                // The setter lets a handler replace or add a parameter before the parsers read it.
                set { _parameters[key] = value; }
            }

            public bool Contains(string key)
            {
                // A key whose value is null counts as absent.
                return _parameters.ContainsKey(key) && _parameters[key] != null;
            }

            public bool IsArray(string key)
            {
                return _parameters[key] is ArrayList;
            }

            public bool IsHash(string key)
            {
                return _parameters[key] is Hashtable;
            }

            public bool IsString(string key)
            {
                return _parameters[key] is string;
            }

            /// <summary>
            /// Lays the entries of the "definition" object over the top-level parameters, so that the
            /// definition parsers read them as they read a plain request.
            /// </summary>
            public void FlattenDefinition()
            {
                // Top-level keys are overwritten by the definition's entries. This must run before
                // the parsers that read them, and does nothing when the definition is not an
                // object.
                var definition = _parameters[ParamDefinition] as Hashtable;
                if (definition == null)
                    return;
                foreach (DictionaryEntry entry in definition)
                    _parameters[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// The entry codes in use among the responses of a question, from which a new calculated
        /// response or response group takes the next free one.
        /// </summary>
        private class ResponseIds
        {
            /// <summary>
            /// Only the highest code is kept; it starts at 0, so an empty question gives 1, and
            /// negative codes leave it at 0.
            /// </summary>
            private int _highest;

            public void Add(int id)
            {
                _highest = Math.Max(_highest, id);
            }

            /// <summary>
            /// Both peeks return the same number and reserve nothing, so the peeked code must be
            /// added before the next peek.
            /// </summary>
            public int PeekCalculatedResponseId()
            {
                return _highest + 1;
            }

            public int PeekResponseGroupId()
            {
                return _highest + 1;
            }
        }

        /// <summary>
        /// What one request loads more than once: the survey and the objects read by id.
        /// </summary>
        private class RequestCache
        {
            /// <summary>
            /// Missing keys give null, and entries last only as long as this instance.
            /// </summary>
            private readonly Hashtable _items = new Hashtable();

            public object this[string key]
            {
                get { return _items[key]; }
                set { _items[key] = value; }
            }
        }
    }
}
