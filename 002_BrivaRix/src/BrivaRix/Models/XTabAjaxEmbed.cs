/*
 * Serves the activity-logging requests of the cross-tab Ajax model: it reads parameters from the
 * wrapped request, checks that the context grants the "activity" permission, builds a statistics
 * or raw-data definition, runs it through ActivityFactory, and writes JSON or HTML through
 * SetSuccessOutput. On failure each step records an error code or message with SetException and
 * returns false or null, and its caller stops at once. Both query paths first pass through
 * UpdateActivityDefinitionBase, which applies title, tab style and filters, and then add their own
 * settings. Filters that name companies, groups, users, surveys or servers are turned into numeric
 * ids by a SQL lookup before they reach the definition.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using VelsaTix.Activity;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Layout;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Survey.Scripting;
using VelsaTix.Survey.UserData;

#endregion

namespace BrivaRix.Models
{
    /// <summary>
    /// Cross Tab Ajax model
    /// </summary>
    public partial class XTabAjaxEmbed : IExceptionnable
    {
        #region Members

        #region Parameters

        // Global
        private const string ParamAction = "action";
        /// <summary>
        /// Parameter names as they appear as keys in the request. Of these, the activity methods
        /// below read format, title, filters, metrics, groupBy, before, after, maxPerPage,
        /// lazyLoading and fields, and "survey" also serves as a groupBy value.
        /// </summary>
        private const string ParamAppName = "appName";
        private const string ParamAppVersion = "appVersion";
        private const string ParamAjaxApiVersion = "ajaxApiVersion";
        private const string ParamTimeOffset = "timeOffset";

        // Common .Net WS
        private const string ParamId = "id";

        // Dimension
        private const string ParamFields = "fields";

        private const string ParamIndex = "index";
        private const string ParamName = "name";
        private const string ParamType = "type";
        private const string ParamShortcut = "shortcut";
        private const string ParamKey = "key";
        private const string ParamCaption = "caption";
        private const string ParamDescription = "description";
        private const string ParamDefinition = "definition";
        private const string ParamResponses = "responses";
        private const string ParamScript = "script";

        // Identification user / system
        private const string ParamAuthenticityToken = "authenticityToken";
        private const string ParamExplicitAuthenticityToken = "explicitAuthenticityToken";
        private const string ParamSSOKey = "ssoKey";
        private const string ParamPortfolioToken = "portfolioToken";
        private const string ParamPortfolioItemToken = "portfolioItemToken";

        // User Management
        private const string ParamLogin = "login";
        private const string ParamPassword = "password";
        private const string ParamPasswordConfirm = "passwordConfirm";
        private const string ParamConfirmSessionDisconnection = "confirmSessionDisconnection";
        private const string ParamPasswordActual = "passwordActual";

        // XTab
        private const string ParamSurvey = "survey";
        private const string ParamProfile = "profile";
        private const string ParamPortfolio = "portfolio";
        private const string ParamQuestion = "question";
        private const string ParamQuestions = "questions";
        private const string ParamPortfolioItem = "portfolioItem";
        private const string ParamProfileRows = "profileRows";
        private const string ParamRows = "rows";
        private const string ParamProfileColumns = "profileColumns";
        private const string ParamColumns = "columns";
        private const string ParamProfileEdges = "profileEdges";
        private const string ParamEdges = "edges";
        private const string ParamCalculations = "calculations";
        private const string ParamChangeScriptOfCalculation = "changeScriptOfCalculation";
        private const string ParamChart = "chart";
        private const string ParamChartTemplate = "chartTemplate";
        private const string ParamTabStyle = "tabStyle";
        private const string ParamSubPopulation = "subPopulation";
        private const string ParamCalculatedQuestion = "calculatedQuestion";
        private const string ParamWaves = "waves";
        private const string ParamWeighting = "weighting";
        private const string ParamUniverse = "universe";
        private const string ParamLevel = "level";
        private const string ParamTitle = "title";
        private const string ParamMaxPerPage = "maxPerPage";
        /// <summary>
        /// The constant name says page index, but the key read from the request is "page".
        /// </summary>
        private const string ParamPageIndex = "page";
        private const string ParamSettings = "settings";
        private const string ParamPattern = "pattern";
        /// <summary>
        /// Has the same string value as ParamKey, so both constants address the same request entry.
        /// </summary>
        private const string ParamEncryptionKey = "key";
        private const string ParamFormat = "format";
        private const string ParamVerbose = "verbose";
        private const string ParamLocale = "locale";
        private const string ParamDimension = "dimension";
        private const string ParamToBuild = "toBuild";
        private const string ParamTransactions = "transactions";
        private const string ParamEntity = "entity";
        private const string ParamFileFormat = "fileFormat";
        private const string ParamFileName = "fileName";
        private const string ParamFileNameFromTitle = "fileNameFromTitle";
        private const string ParamOverwrite = "overwrite";
        private const string ParamUseDefinition = "useDefinition";
        private const string ParamTemporary = "temporary";
        private const string ParamSharings = "sharings";
        private const string ParamCurrentSurveyOnly = "currentSurveyOnly";
        private const string ParamLanguage = "language";
        private const string ParamDefaultSurvey = "defaultSurvey";
        private const string ParamEmail = "email";
        private const string ParamUIPreferences = "uiPreferences";
        private const string ParamFromIFrame = "fromIFrame";
        private const string ParamTimer = "timer";
        private const string ParamCaptionInTree = "captionInTree";
        private const string ParamCaptionInDimension = "captionInDimension";
        private const string ParamLazyLoading = "lazyLoading";
        private const string ParamLinkId = "linkId";
        private const string ParamExpireAt = "expireAt";
        private const string ParamDefaultPortfolioItem = "defaultPortfolioItem";

        // Portfolio Item Layout
        private const string ParamLayout = "layout";
        private const string ParamTheme = "theme";
        private const string ParamPortfolioLinkTheme = "portfolioLinkTheme";

        // Resource
        private const string ParamResources = "resources";
        private const string ParamResource = "resource";
        private const string ParamContent = "content";

        // Brick
        private const string ParamUrl = "url";

        // Activity, Background Task, Job
        private const string ParamBefore = "before";
        private const string ParamAfter = "after";
        private const string ParamItems = "items";
        private const string ParamMetrics = "metrics";
        private const string ParamGroupBy = "groupBy";
        private const string ParamFilters = "filters";
        private const string ParamTotalResponses = "totalResponses";

        #endregion Parameters

        // Cookies
        private const string CookieAzure = "syvonixVistaAzure";

        // Properties
        private readonly IContext _context;
        private IPortfolio _portfolio;
        private IPortfolioItem _portfolioItem;
        /// <summary>
        /// Source of every parameter read below. The casts in the activity methods expect its
        /// indexer to return an ArrayList for JSON arrays and an IDictionary (a Hashtable for the
        /// date range) for JSON objects.
        /// </summary>
        private readonly FakeHttpRequest _request;
        private readonly HttpResponse _response;
        private Query _query;
        private readonly ISyvonixScriptAdapator _syvonixScriptAdaptor;
        private RequestCache _cache;

        // Rapper members
        private IActivityEvent _transactionActivityEvent;
        private IActivityEvent _activityEvent;
        private bool _isTransaction;
        private int _transactionItemCount;
        private int _transactionSuccessCount;
        private int _transactionErrorCount;

        /// <summary>
        /// Static, so one table is shared by every instance of the model in the process, not held
        /// per request.
        /// </summary>
        private static Hashtable _parametersWhiteList;
        private const string ExplicitTokenSecretKey = "<explicit-token-secret-key>";

        #endregion Members

        #region Activity Logging / Monitoring

        /// <summary>
        /// Returns the values a client can choose from for each activity filter. With no "filters"
        /// array it returns every list. With an array it returns only the named lists, so ["Users",
        /// "foo", 3] yields just the users list.
        /// </summary>
        private bool ExecuteGetActivityFilters()
        {
            // Authorization
            if (_context.Authorization == null || _context.Authorization.GetPermission("activity") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                // The error is recorded before returning false, so the caller only needs to stop
                // and send the stored exception.
                SetException("error.unauthorizedQuery");
                return false;
            }

            IActivityPossibleFilters possibleFilters = ActivityFactory.GetPossibleFilters(_context);
            string jsonOutput;
            // A "filters" value that is not an array, such as a single string, falls through to
            // the branch that returns every list.
            if (_request.Contains(ParamFilters) && _request.IsArray(ParamFilters))
            {
                // Specific filters
                IList<ActivityPossibleFiltersListType> filters = new List<ActivityPossibleFiltersListType>();
                ArrayList listFilters = (ArrayList)_request[ParamFilters];
                foreach (object itemToAdd in listFilters.Cast<object>().Where(IsString))
                {
                    // Names are lower-cased with the invariant culture, so "UserGroups" and
                    // "usergroups" both match. Unknown names add nothing, and a repeated name adds
                    // the same list type twice.
                    switch (itemToAdd.ToString().ToLowerInvariant())
                    {
                        case "companies":
                            filters.Add(ActivityPossibleFiltersListType.Companies);
                            break;
                        case "usergroups":
                            filters.Add(ActivityPossibleFiltersListType.UserGroups);
                            break;
                        case "users":
                            filters.Add(ActivityPossibleFiltersListType.Users);
                            break;
                        case "surveys":
                            filters.Add(ActivityPossibleFiltersListType.Surveys);
                            break;
                        case "avsservers":
                            filters.Add(ActivityPossibleFiltersListType.AVSServers);
                            break;
                        case "webservers":
                            filters.Add(ActivityPossibleFiltersListType.WebServers);
                            break;
                        case "applications":
                            filters.Add(ActivityPossibleFiltersListType.Applications);
                            break;
                        case "errorcodes":
                            filters.Add(ActivityPossibleFiltersListType.ErrorCodes);
                            break;
                    }
                }
                // If the array held no recognised string, an empty list is passed here.
                jsonOutput = possibleFilters.ToJSON(filters);
            }
            else
            {
                // All filters
                jsonOutput = ((IJSONTransformable)possibleFilters).ToJSON();
            }

            SetSuccessOutput(jsonOutput, false);
            return true;
        }

        /// <summary>
        /// Runs aggregated activity statistics. It builds the definition, which also checks
        /// permission, settles the output format, executes the query, and sends the result with an
        /// optional stylesheet.
        /// </summary>
        private bool ExecuteGetActivityStats()
        {
            // Null means UpdateActivityDefinitionBase already stored the error (missing permission
            // or a bad date), so the method only has to return.
            IActivityStatsDefinition definition = GetActiviyStatsDefinition();
            if (definition == null)
            {
                return false;
            }

            string format = "json";
            if (_request.Contains(ParamFormat))
            {
                // Any value other than "json" or "html" after lower-casing, for example "xml",
                // falls back to JSON and is not rejected.
                format = _request[ParamFormat].ToString().ToLower();
                if (format != "json" && format != "html")
                {
                    format = "json";
                }
            }

            IActivityStats stats = ActivityFactory.GetStats(_context, definition);
            // A failed execution reports the engine's own exception message when it has one, and
            // the generic "error.unhandleError" code otherwise.
            if (!stats.Execute())
            {
                // Exception
                string exceptionMessage = "error.unhandleError";
                if (stats.LastException != null)
                {
                    exceptionMessage = stats.LastException.Message;
                }
                SetException(exceptionMessage);
                return false;
            }
			// A successful run can still leave no result. That case is treated as an error so the
			// Result calls below never see null.
			if (stats.Result == null)
			{
				// Exception
				SetException("error.unhandleError");
				return false;
			}

            string output = format == "html" ? stats.Result.ResultToHTML() : stats.Result.ResultToJSON();
            string additionalJsonValues = string.Empty;
            if (format == "html")
            {
                if (definition.TabStyle != null)
                {
                    // Built as a bare JSON member ("stylesheet": ...) without braces, for
                    // SetSuccessOutput to add to the response. It is sent only for HTML output and
                    // only when a tab style was supplied.
                    additionalJsonValues = "\"stylesheet\":" + BuildJSONStylesheet(definition.TabStyle);
                }
            }

            SetSuccessOutput(output, additionalJsonValues, false);
            return true;
        }

        /// <summary>
        /// Builds the statistics definition in three steps: the shared base (permission, title, tab
        /// style, filters), then the metrics, then the grouping. Returns null once the base step
        /// has failed.
        /// </summary>
        private IActivityStatsDefinition GetActiviyStatsDefinition()
        {
            IActivityStatsDefinition definition = ActivityFactory.GetStatsDefinition();
            if (!UpdateActivityDefinitionBase(definition))
            {
                return null;
            }

            // Metrics
            if (_request.Contains(ParamMetrics))
            {
                ArrayList metricsList;
                // A single metric sent as a scalar, e.g. "metrics":"errors", is wrapped into a
                // one-item list so that both forms reach the same code below.
                if (!_request.IsArray(ParamMetrics))
                {
                    metricsList = new ArrayList();
                    metricsList.Add(_request[ParamMetrics].ToString());
                }
                else
                {
                    metricsList = (ArrayList)_request[ParamMetrics];
                }
                AddActivityStatsMetrics(definition, metricsList);
            }
            else
            {
                // All metrics are added only when the key is absent. If the key is present but
                // names no known metric, the definition ends up with no metrics.
                definition.AddAllMetrics();
            }
            // Group by
            if (_request.Contains(ParamGroupBy) && _request.IsString(ParamGroupBy))
            {
                switch (_request[ParamGroupBy].ToString().ToLowerInvariant())
                {
                    // Each grouping accepts both singular and plural spellings. The singular
                    // survey case reuses the "survey" parameter name constant as its label.
                    case ParamSurvey:
                    case "surveys":
                        definition.GroupBy = ActivityStatsGroupBy.Survey;
                        break;
                    case "user":
                    case "users":
                        definition.GroupBy = ActivityStatsGroupBy.User;
                        break;
                    case "usergroup":
                    case "usergroups":
                        definition.GroupBy = ActivityStatsGroupBy.UserGroup;
                        break;
                    case "company":
                    case "companies":
                        definition.GroupBy = ActivityStatsGroupBy.Company;
                        break;
                    case "action":
                    case "actions":
                        definition.GroupBy = ActivityStatsGroupBy.Action;
                        break;
                    case "application":
                    case "applications":
                        definition.GroupBy = ActivityStatsGroupBy.Application;
                        break;
                    case "avsserver":
                    case "avsservers":
                        definition.GroupBy = ActivityStatsGroupBy.AVSServer;
                        break;
                    case "webserver":
                    case "webservers":
                        definition.GroupBy = ActivityStatsGroupBy.WebServer;
                        break;
                    case "errorcode":
                    case "errorcodes":
                        definition.GroupBy = ActivityStatsGroupBy.ErrorCode;
                        break;
                    case "year":
                    case "years":
                        definition.GroupBy = ActivityStatsGroupBy.Year;
                        break;
                    case "quarter":
                    case "quarters":
                        definition.GroupBy = ActivityStatsGroupBy.Quarter;
                        break;
                    case "month":
                    case "months":
                        definition.GroupBy = ActivityStatsGroupBy.Month;
                        break;
                    case "week":
                    case "weeks":
                        definition.GroupBy = ActivityStatsGroupBy.Week;
                        break;
                    case "day":
                    case "days":
                        definition.GroupBy = ActivityStatsGroupBy.Day;
                        break;
                    case "weekday":
                    case "weekdays":
                        definition.GroupBy = ActivityStatsGroupBy.Weekday;
                        break;
                    case "hour":
                    case "hours":
                        definition.GroupBy = ActivityStatsGroupBy.Hour;
                        break;
                    default:
                        definition.GroupBy = ActivityStatsGroupBy.None;
                        break;
                }
            }

            return definition;
        }

        /// <summary>
        /// Adds one metric for each recognised name. Non-string items are skipped, unknown names
        /// are ignored, and a repeated name calls AddMetric again.
        /// </summary>
        private static void AddActivityStatsMetrics(IActivityStatsDefinition definition, IEnumerable metrics)
        {
            foreach (object metric in metrics.Cast<object>().Where(IsString))
            {
                switch (metric.ToString().ToLowerInvariant())
                {
                    case "queries":
                        definition.AddMetric(ActivityStatsMetric.Queries);
                        break;
                    case "success":
                        definition.AddMetric(ActivityStatsMetric.Success);
                        break;
                    case "errors":
                        definition.AddMetric(ActivityStatsMetric.Errors);
                        break;
                    case "users":
                        definition.AddMetric(ActivityStatsMetric.Users);
                        break;
                    case "surveys":
                        definition.AddMetric(ActivityStatsMetric.Surveys);
                        break;
                    case "avsservers":
                        definition.AddMetric(ActivityStatsMetric.AVSServers);
                        break;
                    case "webservers":
                        definition.AddMetric(ActivityStatsMetric.WebServers);
                        break;
                    case "applications":
                        definition.AddMetric(ActivityStatsMetric.Applications);
                        break;
                    case "sessions":
                        definition.AddMetric(ActivityStatsMetric.Sessions);
                        break;
                    case "queriespersessionmin":
                        definition.AddMetric(ActivityStatsMetric.QueriesPerSessionMin);
                        break;
                    case "queriespersessionmax":
                        definition.AddMetric(ActivityStatsMetric.QueriesPerSessionMax);
                        break;
                    case "queriespersessionavg":
                        definition.AddMetric(ActivityStatsMetric.QueriesPerSessionAvg);
                        break;
                    case "elapsedtimemin":
                        definition.AddMetric(ActivityStatsMetric.ElapsedTimeMin);
                        break;
                    case "elapsedtimemax":
                        definition.AddMetric(ActivityStatsMetric.ElapsedTimeMax);
                        break;
                    case "elapsedtimeavg":
                        definition.AddMetric(ActivityStatsMetric.ElapsedTimeAvg);
                        break;
                }
            }
        }
        /// <summary>
        /// Shared first step for statistics and raw-data definitions. It fails, with the error
        /// stored, only when the "activity" permission is missing or denied, or when a date filter
        /// cannot be parsed.
        /// </summary>
        private bool UpdateActivityDefinitionBase(IActivityDefinitionBase definition)
        {
            // Authorization
            if (_context.Authorization == null || _context.Authorization.GetPermission("activity") == VelsaTix.User.AuthorizationFactory.CannotAccess)
            {
                SetException("error.unauthorizedQuery");
                return false;
            }

            // A non-string title is ignored and leaves the definition's title unchanged.
            if (_request.Contains(ParamTitle) && _request.IsString(ParamTitle))
            {
                definition.Title = _request[ParamTitle].ToString();
            }

            // TabStyle
            ITabStyle tabStyle = GetTabStyle();
            // When no tab style is supplied, the definition keeps whatever default it has.
            if (tabStyle != null)
            {
                definition.TabStyle = tabStyle;
            }

            // Filters
            if (_request.Contains(ParamFilters) && _request.IsHash(ParamFilters))
            {
                // Here "filters" must be an object that maps filter names to values. The
                // filter-list request above reads the same key as an array of names.
                if (!AddActivityFilters(definition, (IDictionary)_request[ParamFilters]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads each key of the filters object, lower-cased. A key whose value has the wrong shape
        /// (not an array, or not an object for "date") is skipped without an error. Entity filters
        /// go through the static overload for name-to-id lookup, applications and actions are
        /// stored as strings, and error codes are stored as integers.
        /// </summary>
        private bool AddActivityFilters(IActivityDefinitionBase definition, IDictionary filters)
        {
            foreach (object key in filters.Keys)
            {
                switch (key.ToString().ToLowerInvariant())
                {
                    case "companies":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        // The entity table passed here is where names and GUIDs are matched to row
                        // ids.
                        AddActivityFilters(definition, ActivityFilter.Companies, Table.Companies, (ArrayList)filters[key]);
                        break;
                    case "usergroups":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        AddActivityFilters(definition, ActivityFilter.UserGroups, Table.Groups, (ArrayList)filters[key]);
                        break;
                    case "users":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        AddActivityFilters(definition, ActivityFilter.Users, Table.Users, (ArrayList)filters[key]);
                        break;
                    case "surveys":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        AddActivityFilters(definition, ActivityFilter.Surveys, Table.Surveys, (ArrayList)filters[key]);
                        break;
                    case "avsservers":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        // AVS servers and web servers are both looked up in the same servers table
                        // and differ only in the filter type they fill.
                        AddActivityFilters(definition, ActivityFilter.AVSServers, Table.Servers, (ArrayList)filters[key]);
                        break;
                    case "webservers":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        AddActivityFilters(definition, ActivityFilter.WebServers, Table.Servers, (ArrayList)filters[key]);
                        break;
                    case "applications":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        {
                            ArrayList list2 = (ArrayList)filters[key];
                            // Application names are stored as given, with no lookup, and
                            // non-string items are dropped.
                            foreach (string itemToAdd in list2.Cast<object>().Where(value => IsString(value)).Select(value => value.ToString()))
                            {
                                definition.AddFilter(ActivityFilter.Applications, itemToAdd);
                            }
                        }
                        break;
                    case "actions":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        {
                            ArrayList list1 = (ArrayList)filters[key];
                            foreach (string itemToAdd in list1.Cast<object>().Where(value => IsString(value)).Select(value => value.ToString()))
                            {
                                definition.AddFilter(ActivityFilter.Actions, itemToAdd);
                            }
                        }
                        break;
                    case "errorcodes":
                        if (!IsArray(filters[key]))
                        {
                            break;
                        }
                        {
                            ArrayList list1 = (ArrayList)filters[key];
                            // JSON numbers arrive as doubles, so non-numbers are dropped and the
                            // rest are converted to Int32. Convert.ToInt32 rounds to the nearest
                            // even integer, so 404.0 gives 404, 2.5 gives 2 and 3.5 gives 4.
                            foreach (int itemToAdd in list1.Cast<object>().Where(value => IsNumber(value)).Select(value => Convert.ToInt32((double)value)))
                            {
                                definition.AddFilter(ActivityFilter.ErrorCodes, itemToAdd);
                            }
                        }
                        break;
                    case "date":
                        if (!IsHash(filters[key]))
                        {
                            break;
                        }

						// The cast expects the parsed JSON object to be a Hashtable. Either bound,
						// "min" or "max", may be given alone.
						Hashtable dateRange = (Hashtable)filters[key];
						if (dateRange.ContainsKey("min"))
						{
							DateTime minDate;
							// Both bounds must be ISO dates. A bad bound stops processing with
							// error.invalidDateFormat. Filters from keys handled earlier stay on
							// the definition, but the caller then discards it by returning null.
							if (Converter.TryFromIsoDate(dateRange["min"].ToString(), out minDate))
							{
								definition.AddFilter(ActivityFilter.DateMin, minDate);
							}
							else
							{
								SetException("error.invalidDateFormat");
								return false;    
							}
						}

						if (dateRange.ContainsKey("max"))
						{
							DateTime maxDate;
							if (Converter.TryFromIsoDate(dateRange["max"].ToString(), out maxDate))
							{
								definition.AddFilter(ActivityFilter.DateMax, maxDate);
							}
							else
							{
								SetException("error.invalidDateFormat");
								return false;    
							}
						}

				        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Marks the filter type as used even when no value resolves to an id. String values are
        /// treated as names (or, for users, groups and companies, also GUIDs) and turned into ids
        /// with one query. Numeric values are added directly only for surveys and the two server
        /// types, and are ignored for the others.
        /// </summary>
        private static void AddActivityFilters(IActivityDefinitionBase definition, ActivityFilter filterType, ITableSchemaEntityBase entity, IEnumerable values)
        {
            definition.UseFilter(filterType);
            string entityNames = "";
            foreach (object val in values)
            {
                if (IsString(val))
                {
                    if (entityNames != "") entityNames += ",";
                    // Names are passed through Query.FormatString, wrapped in single quotes and
                    // joined with commas, so ["Acme", "B"] becomes 'Acme','B'.
                    entityNames += "'" + Query.FormatString(val.ToString()) + "'";
                }
                else if (((filterType == ActivityFilter.Surveys
                    || filterType == ActivityFilter.AVSServers
                    || filterType == ActivityFilter.WebServers))
                    && IsNumber(val))
                {
                    definition.AddFilter(filterType, (Convert.ToInt32((double)val)));
                }
            }
            // With no string values there is nothing to look up, and any numeric ids added above
            // are the whole filter.
            if (entityNames == "") return;
            // The {0} placeholder may appear twice, once for names and once for GUIDs.
            // String.Format fills both with the same list: SELECT id FROM table WHERE ([name] IN
            // ('Acme')) OR ([guid] IN ('Acme')).
            string query = "SELECT " + entity.Id + " FROM " + entity.TableName + " WHERE ([" + entity.Name + "] IN ({0}))";
            if (filterType == ActivityFilter.Users)
            {
                query += " OR ([" + Table.Users.Guid + "] IN ({0}))";
            }
            else if (filterType == ActivityFilter.UserGroups)
            {
                query += " OR ([" + Table.Groups.Guid + "] IN ({0}))";
            }
            else if (filterType == ActivityFilter.Companies)
            {
                query += " OR ([" + Table.Companies.Guid + "] IN ({0}))";
            }
            query = String.Format(query, entityNames);
            Query select = QueryFactory.GetQuery();
            IDataReader reader = select.GetReader(query);
            // With no reader, no ids are added for the given names, yet the filter stays marked as
            // used.
            if (reader == null) return;
            while (reader.Read())
            {
                // The id column is cast straight to int. Names with no matching row add nothing,
                // and a value that matches several rows adds each of their ids.
                definition.AddFilter(filterType, (int)reader[entity.Id]);
            }
            reader.Close();
        }

        /// <summary>
        /// Runs the raw activity listing. It follows the same steps as the statistics request
        /// (definition, format, execute, result check, optional stylesheet), but through the
        /// raw-data factory and definition.
        /// </summary>
        private bool ExecuteGetActivity()
        {
            // Null means the permission or date-filter error has already been stored.
            IActivityRawDataDefinition definition = GetActiviyDefinition();
            if (definition == null)
            {
                return false;
            }

            string format = "json";
            if (_request.Contains(ParamFormat))
            {
                format = _request[ParamFormat].ToString().ToLower();
                if (format != "json" && format != "html")
                {
                    format = "json";
                }
            }

            // The result is checked twice: a failed run uses the engine's message, and a run that
            // succeeds with no result uses the generic code.
            IActivityRawData activity = ActivityFactory.GetRawData(_context, definition);
            if (!activity.Execute())
            {
                // Exception
                string exceptionMessage = "error.unhandleError";
                if (activity.LastException != null)
                {
                    exceptionMessage = activity.LastException.Message;
                }
                SetException(exceptionMessage);
                return false;
            }
			if (activity.Result == null)
			{
				// Exception
				SetException("error.unhandleError");
				return false;
			}
            string output = format == "html" ? activity.Result.ResultToHTML() : activity.Result.ResultToJSON();
            string additionalJsonValues = string.Empty;
            if (format == "html")
            {
                if (definition.TabStyle != null)
                {
                    additionalJsonValues = "\"stylesheet\":" + BuildJSONStylesheet(definition.TabStyle);
                }
            }

            SetSuccessOutput(output, additionalJsonValues, false);
            return true;
        }

        /// <summary>
        /// Builds the raw-data definition. After the shared base it adds paging cursors
        /// (before/after ids), page size, lazy loading and the list of fields to return.
        /// </summary>
        private IActivityRawDataDefinition GetActiviyDefinition()
        {
            IActivityRawDataDefinition definition = ActivityFactory.GetRawDataDefinition();
            if (!UpdateActivityDefinitionBase(definition))
            {
                return null;
            }

            // Last created
            if (_request.Contains(ParamBefore))
            {
                // The value is text-checked as a number before conversion. An id of 0 counts as
                // unset, so BeforeId keeps its default.
                if (MelveZo.MathUsefull.IsNumber(_request[ParamBefore].ToString()))
                {
                    int fieldId = Convert.ToInt32(_request[ParamBefore].ToString());
                    if (fieldId != 0)
                    {
                        definition.BeforeId = fieldId;
                    }
                }
            }
            if (_request.Contains(ParamAfter))
            {
                // Same rule as "before": a non-numeric value or 0 leaves AfterId unchanged, so a
                // client can send both cursors or either one.
                if (MelveZo.MathUsefull.IsNumber(_request[ParamAfter].ToString()))
                {
                    int fieldId = Convert.ToInt32(_request[ParamAfter].ToString());
                    if (fieldId != 0)
                    {
                        definition.AfterId = fieldId;
                    }
                }
            }
            // Max per page
            if (_request.Contains(ParamMaxPerPage))
            {
                if (MelveZo.MathUsefull.IsNumber(_request[ParamMaxPerPage].ToString()))
                {
                    // Unlike the cursors, any numeric page size is passed on, including 0 or a
                    // negative value.
                    definition.PageSize = Convert.ToInt32(_request[ParamMaxPerPage].ToString());
                }
            }
            // Lazy loading
            if (_request.Contains(ParamLazyLoading))
            {
                // JSONItemConvertToBool interprets the raw JSON value, so the request may send a
                // boolean or another JSON form of the flag.
                definition.LazyLoading = JSONItemConvertToBool(_request[ParamLazyLoading]);
            }
            // Fields
            if (_request.Contains(ParamFields) && _request.IsArray(ParamFields))
            {
                // A "fields" value that is not an array is ignored, and the definition keeps its
                // default columns.
                ArrayList list = (ArrayList)_request[ParamFields];
                AddActivityFields(definition, list);
            }

            return definition;
        }

        #endregion Activity Logging / Monitoring
    }
}
