/**
 * @file ActivityFactory.cs
 */

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Exchange;
using VelsaTix.Export;
using VelsaTix.Layout;
using VelsaTix.User;
using MathUsefull = MelveZo.MathUsefull;


namespace VelsaTix.Activity
{
    /// <summary>
    /// A factory to manage everything related to the activity in the ActivityReport database
    /// </summary>
    public static class ActivityFactory
    {
        #region enum

        // ReSharper disable InconsistentNaming

        /// <summary>
        /// Each query type specify a list of selected field and a query for grouping
        /// </summary>
        private enum QueryTypeForStatsMetric
        {
            /// <summary>
            /// Main marks metrics aggregated directly over the activity rows. QueriesPerSession
            /// marks metrics aggregated over per-session row counts from a nested query.
            /// GetQueryTypeForStatMetric assigns each metric to one of the two, BuildSqlQueries
            /// builds one select list per type, and AddMetricsValues reads back only the metrics
            /// whose type matches the query the record came from.
            /// </summary>
            Main,
            QueriesPerSession
        }

        /// <summary>
        /// Tells which boxed type a filter's values have, as decided by GetStatFilterValueType. The
        /// AddFilter overloads accept a value only when its C# type matches. GetSQLFilterCondition
        /// writes Int values as numbers and String values as quoted literals; DateTime values reach
        /// SQL only through the date branch of GetWhereClause.
        /// </summary>
        private enum StatFilterValueType
        {
            Undefined,
            Int=1,
            String=2,
            DateTime=10
        }

        /// <summary>
        /// Selects which SQL fragment GetStringForStatGroupBy returns: a display label, the select
        /// or group-by expression of the single-level main query, or those of the outer and inner
        /// parts of the per-session query. The inner part must expose a column that the outer part
        /// can name.
        /// </summary>
        private enum StringTypeForStatsGroupBy
        {
            UserFriendlyName,
            SelectMainQuery,
            GroupByMainQuery,
            GroupByOuterQuery,
            GroupByInnerQuery,
            SelectOuterQuery,
            SelectInnerQuery
        }

        /// <summary>
        /// Selects which of four strings GetStringForStatMetric returns for a metric: the display
        /// label, the result column alias, the full aggregate expression with that alias, or the
        /// property name used in JSON.
        /// </summary>
        private enum StringTypeForStatsMetric
        {
            UserFriendlyName,
            FieldName,
            SelectFieldStatement,
            JSONName
        }
        // ReSharper restore InconsistentNaming

        #endregion

        #region public static methods

        /// <summary>
        /// Create an instance of an ActivityEvent
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="source">source</param>
        /// <param name="action">action</param>
        /// <param name="request">request</param>
        /// <returns>instance of an ActivityEvent</returns>
        public static IActivityEvent CreateNewActivityEvent(IContext context, string source, string action, string request)
        {
            // Constructing the event inserts its activity row immediately, so the returned object
            // already carries the database id that its update methods and Close need.
            return new ActivityEvent(context, source, action, request);
        }

        /// <summary>
        /// Create an instance of an ActivityEvent
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="parentEvent">parentEvent</param>
        /// <param name="source">source</param>
        /// <param name="action">action</param>
        /// <param name="request">request</param>
        /// <returns>instance of an ActivityEvent</returns>
        public static IActivityEvent CreateNewActivityEvent(IContext context, IActivityEvent parentEvent, string source, string action, string request)
        {
            // The inserted row stores the parent event's Id as its parent id, linking a nested
            // call to the request that started it.
            return new ActivityEvent(context, parentEvent, source, action, request);
        }

        /// <summary>
        /// Get the possible filter in the current context
        /// </summary>
        /// <param name="context">context</param>
        /// <returns>instance of an ActivityPossibleFilters</returns>
        public static IActivityPossibleFilters GetPossibleFilters(IContext context)
        {
            // Nothing is read here. Each list of the returned object is queried the first time it
            // is asked for.
            return new ActivityPossibleFilters(context);
        }

		/// <summary>
		/// Get RawData
		/// </summary>
		/// <param name="context">context</param>
		/// <param name="definition">definition</param>
		/// <returns>instance of an ActivityRawData</returns>
        public static IActivityRawData GetRawData(IContext context, IActivityRawDataDefinition definition)
        {
            // The processor's constructor loads the user, group, company, survey and server tables
            // through ActivityDataMap, so this call already runs several queries. Execute must run
            // before the result or the output fields are used.
            return new ActivityRawData(context, definition);
        }

        /// <summary>
        /// Get RawData definition
        /// </summary>
        /// <returns>instance of an ActivityRawData</returns>
        public static IActivityRawDataDefinition GetRawDataDefinition()
        {
            // The new definition has no filters and the default tab style. Its field list is
            // empty, so GetFields returns every default field until AddField is called.
            return new ActivityRawDataDefinition();
        }

		/// <summary>
		/// Get stats
		/// </summary>
		/// <param name="context">context</param>
		/// <param name="definition">definition</param>
		/// <returns>instance of an ActivityStats</returns>
        public static IActivityStats GetStats(IContext context, IActivityStatsDefinition definition)
        {
            // Constructing the processor loads the lookup tables, as in GetRawData. The
            // definition's metrics, grouping and filters are read again each time Execute runs.
            return new ActivityStats(context, definition);
        }

        /// <summary>
        /// Get Stats definition
        /// </summary>
        /// <returns>instance of an ActivityStats</returns>
        public static IActivityStatsDefinition GetStatsDefinition()
        {
            // The new definition has no metrics and groups by None. At least one metric must be
            // added before Execute can return true.
            return new ActivityStatsDefinition();
        }

        #endregion

        #region private static

        /// <summary>
        /// Returns one of four strings for a metric. The FieldName value must equal the alias at
        /// the end of the SelectFieldStatement, because AddMetricsValues reads the aggregate back
        /// by FieldName. ElapsedTimeMin, for instance, is both selected and read as
        /// ElaspedTimeMSMin. An unknown combination falls through to the empty string, which
        /// BuildSqlQueries skips.
        /// </summary>
        private static string GetStringForStatMetric(StringTypeForStatsMetric stringType, ActivityStatsMetric metric)
        {
            switch (metric)
            {
                case ActivityStatsMetric.Queries:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "Queries";
                        case StringTypeForStatsMetric.JSONName:
                            return "queries";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "COUNT([Id]) As Queries";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Queries";
                    }
                    break;
                case ActivityStatsMetric.Success:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "Success";
                        case StringTypeForStatsMetric.JSONName:
                            return "success";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            // COUNT skips NULL. The CASE turns every row with a nonzero error code
                            // into NULL, so only rows with error code 0 are counted; codes 0, 0
                            // and 5 give 2.
                            return "COUNT(CASE WHEN [ErrorCode] <> 0 THEN NULL ELSE [ErrorCode] END) AS Success";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Success";
                    }
                    break;
                case ActivityStatsMetric.Errors:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "Errors";
                        case StringTypeForStatsMetric.JSONName:
                            return "errors";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            // The mirror of Success: rows with error code 0 become NULL, so codes
                            // 0, 0 and 5 give 1. Success plus Errors equals Queries as long as no
                            // error code is NULL.
                            return "COUNT(CASE WHEN [ErrorCode] = 0 THEN NULL ELSE [ErrorCode] END) AS Errors";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Errors";
                    }
                    break;
                case ActivityStatsMetric.Users:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "Users";
                        case StringTypeForStatsMetric.JSONName:
                            return "users";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            // Ids of zero or below become NULL and are not counted, so rows stored
                            // without a user add nothing to the distinct count. Surveys and both
                            // server kinds below use the same pattern.
                            return "COUNT(DISTINCT CASE WHEN [UserId] <= 0 THEN NULL ELSE [UserId] END) As Users";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Users";
                    }
                    break;
                case ActivityStatsMetric.Surveys:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "Surveys";
                        case StringTypeForStatsMetric.JSONName:
                            return "surveys";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "COUNT(DISTINCT CASE WHEN [SurveyId] <= 0 THEN NULL ELSE [SurveyId] END) As Surveys";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Surveys";
                    }
                    break;
                case ActivityStatsMetric.AVSServers:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "AVSServers";
                        case StringTypeForStatsMetric.JSONName:
                            return "avsServers";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "COUNT(DISTINCT CASE WHEN [AVSServerId] <= 0 THEN NULL ELSE [AVSServerId] END) As AVSServers";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "AVS Servers";
                    }
                    break;
                case ActivityStatsMetric.WebServers:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "WebServers";
                        case StringTypeForStatsMetric.JSONName:
                            return "webServers";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "COUNT(DISTINCT CASE WHEN [WebServerId] <= 0 THEN NULL ELSE [WebServerId] END) As WebServers";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Web Servers";
                    }
                    break;
                case ActivityStatsMetric.Applications:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "Applications";
                        case StringTypeForStatsMetric.JSONName:
                            return "applications";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            // An empty application name becomes NULL, so only named applications
                            // are counted. The session count below treats an empty session id the
                            // same way.
                            return "COUNT(DISTINCT CASE WHEN [ClientAppName] = '' THEN NULL ELSE [ClientAppName] END) As Applications";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Applications";
                    }
                    break;
                case ActivityStatsMetric.Sessions:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "Sessions";
                        case StringTypeForStatsMetric.JSONName:
                            return "sessions";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "COUNT(DISTINCT CASE WHEN [SessionId] = '' THEN NULL ELSE [SessionId] END) As Sessions";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Sessions";
                    }
                    break;
                case ActivityStatsMetric.ElapsedTimeMin:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "ElaspedTimeMSMin";
                        case StringTypeForStatsMetric.JSONName:
                            return "elapsedTimeMin";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "MIN([ElapsedTimeMS]) As ElaspedTimeMSMin";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Min. elapsed time (ms)";
                    }
                    break;
                case ActivityStatsMetric.ElapsedTimeMax:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "ElaspedTimeMSMax";
                        case StringTypeForStatsMetric.JSONName:
                            return "elapsedTimeMax";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "MAX([ElapsedTimeMS]) As ElaspedTimeMSMax";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Max. elapsed time (ms)";
                    }
                    break;
                case ActivityStatsMetric.ElapsedTimeAvg:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "ElaspedTimeMSAvg";
                        case StringTypeForStatsMetric.JSONName:
                            return "elapsedTimeAvg";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "AVG([ElapsedTimeMS]) As ElaspedTimeMSAvg";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Avg. elapsed time (ms)";
                    }
                    break;
                case ActivityStatsMetric.QueriesPerSessionMin:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "SessionQueriesMin";
                        case StringTypeForStatsMetric.JSONName:
                            return "sessionsQueriesMin";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            // QueriesPerSessions.Counts exists only inside the nested query that
                            // BuildSqlQueries builds for the QueriesPerSession type, where each
                            // row is one session's row count. These three expressions work only in
                            // that query.
                            return "MIN(QueriesPerSessions.Counts) As SessionQueriesMin";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Min. queries per session";
                    }
                    break;
                case ActivityStatsMetric.QueriesPerSessionMax:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "SessionQueriesMax";
                        case StringTypeForStatsMetric.JSONName:
                            return "sessionsQueriesMax";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "MAX(QueriesPerSessions.Counts) As SessionQueriesMax";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Max. queries per session";
                    }
                    break;
                case ActivityStatsMetric.QueriesPerSessionAvg:
                    switch (stringType)
                    {
                        case StringTypeForStatsMetric.FieldName:
                            return "SessionQueriesAvg";
                        case StringTypeForStatsMetric.JSONName:
                            return "sessionsQueriesAvg";
                        case StringTypeForStatsMetric.SelectFieldStatement:
                            return "AVG(QueriesPerSessions.Counts) As SessionQueriesAvg";
                        case StringTypeForStatsMetric.UserFriendlyName:
                            return "Avg. queries per session";
                    }
                    break;
            }
            return "";
        }

        /// <summary>
        /// Only the three per-session metrics need the nested query over session counts. Every
        /// other metric falls to Main and is aggregated directly over the activity rows.
        /// </summary>
        private static QueryTypeForStatsMetric GetQueryTypeForStatMetric(ActivityStatsMetric metric)
        {
            switch (metric)
            {
                case ActivityStatsMetric.QueriesPerSessionMin:
                case ActivityStatsMetric.QueriesPerSessionMax:
                case ActivityStatsMetric.QueriesPerSessionAvg:
                    return QueryTypeForStatsMetric.QueriesPerSession;
                default:
                    return QueryTypeForStatsMetric.Main;
            }
        }

        /// <summary>
        /// Returns the label or SQL expression for the chosen grouping. Plain column groupings
        /// return the same bracketed column for every string type. This works in the session query
        /// because the inner select keeps the column under its own name for the outer query. User
        /// groups and companies use the CASE expression from the data map, and date groupings use
        /// DATEPART. The map may be null only for UserFriendlyName, which returns before using it.
        /// </summary>
        private static string GetStringForStatGroupBy(StringTypeForStatsGroupBy stringType, ActivityStatsGroupBy groupBy, ActivityDataMap datamap=null)
        {
            switch (groupBy)
            {
                // No grouping gives empty strings. BuildSqlQueries takes that as the signal to
                // build only the total queries.
                case ActivityStatsGroupBy.None:
                    return "";
                case ActivityStatsGroupBy.Survey:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Survey";
                    }
                    return "[" + Table.ReportActivity.SurveyId + "]";
                case ActivityStatsGroupBy.User:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "User";
                    }
                    return "[" + Table.ReportActivity.UserId + "]";
                case ActivityStatsGroupBy.UserGroup:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "User's group";
                    }
                    // The group id is derived from the user id through the CASE expression built
                    // from the data map; without a map there is nothing to group by.
                    if (datamap == null) throw new ArgumentNullException("datamap");
                    return GetStringForStatGroupByVirtualId(stringType, datamap.GetSQLForGroupIdField());
                case ActivityStatsGroupBy.Company:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Company";
                    }
                    if (datamap == null) throw new ArgumentNullException("datamap");
                    return GetStringForStatGroupByVirtualId(stringType, datamap.GetSQLForCompanyIdField());
                case ActivityStatsGroupBy.AVSServer:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "AVS server";
                    }
                    return "[" + Table.ReportActivity.AVSServerId + "]";
                case ActivityStatsGroupBy.WebServer:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Web server";
                    }
                    return "[" + Table.ReportActivity.WebServerId + "]";
                case ActivityStatsGroupBy.Action:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Action";
                    }
                    return "[" + Table.ReportActivity.Action + "]";
                case ActivityStatsGroupBy.Application:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Application";
                    }
                    return "[" + Table.ReportActivity.ClientAppName + "]";
                case ActivityStatsGroupBy.ErrorCode:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Error code";
                    }
                    return "[" + Table.ReportActivity.ErrorCode + "]";
                case ActivityStatsGroupBy.Year:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Year";
                    }
                    return GetStringForStatGroupByDateUnit(stringType, "Year");
                case ActivityStatsGroupBy.Quarter:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Quarter";
                    }
                    return GetStringForStatGroupByDateUnit(stringType, "Quarter");
                case ActivityStatsGroupBy.Month:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Month";
                    }
                    return GetStringForStatGroupByDateUnit(stringType, "Month");
                case ActivityStatsGroupBy.Week:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Week";
                    }
                    return GetStringForStatGroupByDateUnit(stringType, "Week");
                case ActivityStatsGroupBy.Day:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Day";
                    }
                    return GetStringForStatGroupByDateUnit(stringType, "Day");
                case ActivityStatsGroupBy.Weekday:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Weekday";
                    }
                    return GetStringForStatGroupByDateUnit(stringType, "Weekday");
                case ActivityStatsGroupBy.Hour:
                    if (stringType == StringTypeForStatsGroupBy.UserFriendlyName)
                    {
                        return "Hour";
                    }
                    return GetStringForStatGroupByDateUnit(stringType, "Hour");
            }
            return "";
        }

        /// <summary>
        /// Builds DATEPART expressions over the server creation time. The main query and the inner
        /// session query use the expression directly. The inner select also gives it the alias
        /// ServerTimeCreation plus the unit, and the outer query refers to that alias. For Month,
        /// the inner select is DATEPART(Month, [creation column]) As ServerTimeCreationMonth, and
        /// the outer query uses QueriesPerSessions.ServerTimeCreationMonth.
        /// </summary>
        private static string GetStringForStatGroupByDateUnit(StringTypeForStatsGroupBy stringType, string unit)
        {
            switch (stringType)
            {
                case StringTypeForStatsGroupBy.SelectMainQuery:
                    return string.Format("DATEPART({0}, [{1}])",unit, Table.ReportActivity.ServerTimeCreation);
                case StringTypeForStatsGroupBy.GroupByMainQuery:
                    return string.Format("DATEPART({0}, [{1}])", unit, Table.ReportActivity.ServerTimeCreation);
                case StringTypeForStatsGroupBy.SelectOuterQuery:
                    return string.Format("QueriesPerSessions.ServerTimeCreation{0}", unit);
                case StringTypeForStatsGroupBy.GroupByOuterQuery:
                    return string.Format("QueriesPerSessions.ServerTimeCreation{0}", unit);
                case StringTypeForStatsGroupBy.SelectInnerQuery:
                    return string.Format("DATEPART({0}, [{1}])", unit, Table.ReportActivity.ServerTimeCreation) + string.Format(" As ServerTimeCreation{0}", unit);
                case StringTypeForStatsGroupBy.GroupByInnerQuery:
                    return string.Format("DATEPART({0}, [{1}])", unit, Table.ReportActivity.ServerTimeCreation);
            }
            return "";
        }

        /// <summary>
        /// Same split as the date version, but for a computed CASE expression. The main and inner
        /// queries use the expression itself, and the inner select aliases it as ItemId. The outer
        /// query reads QueriesPerSessions.ItemId and adds its own As ItemId, so the result column
        /// is named ItemId in every query.
        /// </summary>
        private static string GetStringForStatGroupByVirtualId(StringTypeForStatsGroupBy stringType, string sqlVirtualField)
        {
            switch (stringType)
            {
                case StringTypeForStatsGroupBy.SelectMainQuery:
                    return sqlVirtualField;
                case StringTypeForStatsGroupBy.GroupByMainQuery:
                    return sqlVirtualField;
                case StringTypeForStatsGroupBy.SelectOuterQuery:
                    return "QueriesPerSessions.ItemId";
                case StringTypeForStatsGroupBy.GroupByOuterQuery:
                    return "QueriesPerSessions.ItemId";
                case StringTypeForStatsGroupBy.SelectInnerQuery:
                    return sqlVirtualField + " As ItemId";
                case StringTypeForStatsGroupBy.GroupByInnerQuery:
                    return sqlVirtualField;
            }
            return "";
        }

        /// <summary>
        /// Maps a filter to the activity column it constrains. Users, UserGroups and Companies all
        /// map to the user id column, because GetWhereClause first expands groups and companies
        /// into user ids. DateMin and DateMax both map to the server creation time. An unmapped
        /// filter gives an empty string, and then no condition is built.
        /// </summary>
        private static string GetStringForStatFilter(ActivityFilter filter)
        {
            switch (filter)
            {
                case ActivityFilter.Users:
                case ActivityFilter.UserGroups:
                case ActivityFilter.Companies:
                    return "[" + Table.ReportActivity.UserId + "]";
                case ActivityFilter.Surveys:
                    return "[" + Table.ReportActivity.SurveyId + "]";
                case ActivityFilter.Actions:
                    return "[" + Table.ReportActivity.Action + "]";
                case ActivityFilter.Applications:
                    return "[" + Table.ReportActivity.ClientAppName + "]";
                case ActivityFilter.AVSServers:
                    return "[" + Table.ReportActivity.AVSServerId + "]";
                case ActivityFilter.WebServers:
                    return "[" + Table.ReportActivity.WebServerId + "]";
                case ActivityFilter.ErrorCodes:
                    return "[" + Table.ReportActivity.ErrorCode + "]";
                case ActivityFilter.DateMin:
                case ActivityFilter.DateMax:
                    return "[" + Table.ReportActivity.ServerTimeCreation + "]";
            }
            return "";
        }

        /// <summary>
        /// Decides which value type a filter holds; AddFilter, UseFilter and GetSQLFilterCondition
        /// all branch on it. A filter with no case here is Undefined: every AddFilter overload
        /// rejects its values, and UseFilter throws NotSupportedException.
        /// </summary>
        private static StatFilterValueType GetStatFilterValueType(ActivityFilter filter)
        {
            switch (filter)
            {
                case ActivityFilter.Users:
                case ActivityFilter.UserGroups:
                case ActivityFilter.Companies:
                case ActivityFilter.Surveys:
                case ActivityFilter.AVSServers:
                case ActivityFilter.WebServers:
                case ActivityFilter.ErrorCodes:
                    return StatFilterValueType.Int;
                case ActivityFilter.Actions:
                case ActivityFilter.Applications:
                    return StatFilterValueType.String;
                case ActivityFilter.DateMin:
                case ActivityFilter.DateMax:
                    return StatFilterValueType.DateTime;
            }
            return StatFilterValueType.Undefined;
        }
        #endregion

        #region private classes

        /// <summary>
        /// Hold information about how the results should be outputted,
        /// </summary>
        private abstract class ActivityDefinitionBase : IActivityDefinitionBase
        {
            /// <summary>
            /// Placeholder value that UseFilter stores in an integer filter. GetWhereClause also
            /// adds it to the user list it builds from group and company filters, and to an empty
            /// list of visible users. Because of this, those lists never produce an empty IN
            /// clause.
            /// </summary>
            public const int DefaultFilterId = -999;
            /// <summary>
            /// Placeholder value that UseFilter stores in a string filter such as Actions or
            /// Applications. GetSQLFilterCondition quotes it and adds it to the IN list like any
            /// other string value.
            /// </summary>
            private const string DefaultFilterName = "#@syvonix::improbable::name@#";
            /// <summary>
            /// Values for each filter, boxed as int, string or DateTime according to
            /// GetStatFilterValueType. Date filters hold at most one value. Other filters hold a
            /// list of distinct values that GetSQLFilterCondition joins into one IN list. The
            /// values of one filter are therefore alternatives, and different filters are combined
            /// with AND.
            /// </summary>
            private readonly IDictionary<ActivityFilter, IList<Object>> _filters = new Dictionary<ActivityFilter, IList<Object>>();
            protected ActivityDefinitionBase()
            {
                // Every definition starts with the default tab style. Both HTML table builders
                // read its root class name.
                TabStyle = TabStyleFactory.GetDefaultTabStyle();
            }
            #region IResultDefinition Members

            public String Title { get; set; }

            public ITabStyle TabStyle { get; set; }
            
            /// <summary>
            /// Switches a filter on with a placeholder instead of a real value: DefaultFilterId for
            /// integer filters and DefaultFilterName for string filters. Date filters have no
            /// placeholder and throw NotSupportedException, as does any filter typed Undefined. For
            /// non-date filters AddFilterBase appends rather than replaces, so the placeholder sits
            /// beside any values already added.
            /// </summary>
            public void UseFilter(ActivityFilter filter)
            {
                StatFilterValueType type = GetStatFilterValueType(filter);
                switch (type)
                {
                    case StatFilterValueType.Int:
                        AddFilterBase(filter, DefaultFilterId);
                        break;
                    case StatFilterValueType.String:
                        AddFilterBase(filter, DefaultFilterName);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Ugly but no way to enclose stuff in interface :(
            /// </summary>
            /// <param name="filter">filter</param>
            /// <param name="value">value</param>
            /// <returns>true if the filter is successfully added or false otherwise</returns>
            private bool AddFilterBase(ActivityFilter filter, object value)
            {
                // Values are appended to the filter's existing list. For a new filter, a new list
                // is created and stored in the dictionary only after the first value is in it, so
                // this method never maps a filter to an empty list.
                IList<object> filterValues = !_filters.ContainsKey(filter)
                                                 ? new List<object>()
                                                 : _filters[filter]; 
               // DateMin and DateMax keep a single value. A second call replaces the first instead
               // of appending. So two AddFilter(DateMin, ...) calls leave only the later bound,
               // and that first entry is the only one GetWhereClause reads.
               if ((filter == ActivityFilter.DateMin || filter == ActivityFilter.DateMax) && filterValues.Count > 0)
                {
                    filterValues[0] = value;
                    return true;
                }
                // allow add multiple filter condition
                if (filterValues.Contains(value))
                {
                    // A value already in the list is not added twice, and the call still reports
                    // success. List.Contains compares with Equals, so a boxed 5 matches an earlier
                    // boxed 5.
                    return true;
                }


                filterValues.Add(value);
                if (!_filters.ContainsKey(filter))
                {
                    _filters.Add(filter, filterValues);
                }
                return true;
            }
            
            /// <param name="filter">filter</param>
            /// <param name="value">value</param>
            /// <returns>true if the filter is successfully added or false otherwise</returns>
            public bool AddFilter(ActivityFilter filter, int value)
            {
                // Accepts the value only for filters that GetStatFilterValueType types as Int,
                // such as Users, Surveys or ErrorCodes. For example, AddFilter(Actions, 3) returns
                // false and stores the reason in LastException without changing any filter.
                StatFilterValueType filterValueType = GetStatFilterValueType(filter);
                if (filterValueType == StatFilterValueType.Int)
                    return AddFilterBase(filter, value);
                
                LastException = new Exception("The filter `" + filter.ToString() + "` doesn't accept integer value");
                return false;
            }
            /// <summary>
            /// Ugly but no way to enclose stuff in interface :(
            /// </summary>
            /// <param name="filter">filter</param>
            /// <param name="value">value</param>
            public bool AddFilter(ActivityFilter filter, string value)
            {
                // Only Actions and Applications are typed String. Any other filter returns false
                // with a reason in LastException, and the filter values stay as they were.
                StatFilterValueType filterValueType = GetStatFilterValueType(filter);
                if (filterValueType == StatFilterValueType.String)
                    return AddFilterBase(filter, value);

                LastException = new Exception("The filter `" + filter.ToString() + "` doesn't accept string value");
                return false;
            }
            /// <summary>
            /// Ugly but no way to enclose stuff in interface :(
            /// </summary>
            /// <param name="filter">filter</param>
            /// <param name="value">value</param>
            public bool AddFilter(ActivityFilter filter, DateTime value)
            {
                // Only DateMin and DateMax take a date. AddFilterBase keeps one value for each of
                // them, so every call overrides the previous bound instead of adding a second one.
                StatFilterValueType filterValueType = GetStatFilterValueType(filter);
                if (filterValueType == StatFilterValueType.DateTime)
                    return AddFilterBase(filter, value);

                LastException = new Exception("The filter `" + filter.ToString() + "` doesn't accept date value");
                return false;
            }
            
            /// <summary>
            /// Removing the key drops every value of that filter at once, including a placeholder
            /// added by UseFilter.
            /// </summary>
            public void RemoveFilter(ActivityFilter filter)
            {
                if (_filters.ContainsKey(filter))
                {
                    _filters.Remove(filter);
                }
            }

            public void RemoveAllFilters()
            {
                _filters.Clear();
            }

            /// <summary>
            /// Returns the live dictionary, not a copy. GetWhereClause reads the filters as they
            /// are when each query is built, and any change a caller makes through this reference
            /// changes the definition itself.
            /// </summary>
            public IDictionary<ActivityFilter, IList<Object>> GetFilters()
            {
                return _filters;
            }

            #endregion

            #region IExceptionnable Members

            /// <summary>
            /// Set by the AddFilter overloads when a value is refused. A later successful AddFilter
            /// call leaves it as it was.
            /// </summary>
            public Exception LastException { get; protected set; }

            #endregion
        }

        /// <summary>
        /// Create CSV map in order to display for instance the surveyName and not only the 
        /// surveyId.
        /// </summary>
        private class ActivityDataMap
        {
            /// <summary>
            /// Lookup tables that Init fills once. They map ids to names or GUIDs, groups to their
            /// company, and each group and company to the ids of its users. For a missing key, the
            /// getters below answer with an empty string, zero or an empty list.
            /// </summary>
            private readonly IDictionary<int, string> _surveys = new Dictionary<int, string>();
            private readonly IDictionary<int, string> _usersName = new Dictionary<int, string>();
            private readonly IDictionary<int, string> _usersGuid = new Dictionary<int, string>();
            private readonly IDictionary<int, string> _servers = new Dictionary<int, string>();
            private readonly IDictionary<int, string> _groupsName = new Dictionary<int, string>();
            private readonly IDictionary<int, string> _companiesName = new Dictionary<int, string>();
            /// <summary>
            /// Built from the groups table. The two user-id lists below come instead from the group
            /// id and company id stored on each user row, so the two sources can disagree.
            /// </summary>
            private readonly IDictionary<int, int> _companyIdByGroupId = new Dictionary<int, int>();
            private readonly IDictionary<int, IList<int>> _userIdsByGroupId = new Dictionary<int, IList<int>>();
            private readonly IDictionary<int, IList<int>> _userIdsByCompanyId = new Dictionary<int, IList<int>>();

            /// <summary>
            /// Loading runs in the constructor, so every new map reads five tables.
            /// ActivityProcessorBase and ActivityStats.Execute each create their own map.
            /// </summary>
            public ActivityDataMap()
            {
                Init();
            }

            private void Init()
            {
                // Reads through GetQuery, the same query source that InitSurveys and InitServers
                // use. The activity rows themselves are read through GetReportQuery.
                Query query = QueryFactory.GetQuery();
                // Users are ordered by company, then group, then id. Each per-group and
                // per-company list below therefore fills in ascending user-id order, and the CASE
                // expressions built from these lists show the ids in that order.
                String sql = String.Format("SELECT {0}, {1} FROM {2}",
                                           Table.Users.Id + "," + Table.Users.Guid + "," + Table.Users.GroupId + "," + Table.Users.CompanyId,
                                           Table.Users.Name, Table.Users.TableName) + " ORDER BY " + Table.Users.CompanyId + ", " + Table.Users.GroupId + ", " + Table.Users.Id;
                IDataReader rd = query.GetReader(sql);
                if (rd != null)
                {
                    while (rd.Read())
                    {
                        // Id, group id and company id are unboxed with (int), so these columns
                        // must hold non-null integers. Dictionary.Add throws ArgumentException if
                        // the same user id appears twice.
                        int userId = (int)rd[Table.Users.Id];
                        _usersGuid.Add(userId, rd[Table.Users.Guid].ToString());
                        _usersName.Add(userId, rd[Table.Users.Name].ToString());
                        
                        // creates a list of user by group id (CSV map)
                        int groupId = (int)rd[Table.Users.GroupId];
                        // The group's list is created the first time the group appears and is
                        // registered after the user is added. Later users of the same group are
                        // appended to the registered list. With users 10 and 11 in group 3, the
                        // map ends as 3 -> [10, 11].
                        IList<int> userIdsFromGroup = !_userIdsByGroupId.ContainsKey(groupId)
                                                          ? new List<int>()
                                                          : _userIdsByGroupId[groupId];
                        userIdsFromGroup.Add(userId);
                        if (!_userIdsByGroupId.ContainsKey(groupId))
                        {
                            _userIdsByGroupId.Add(groupId, userIdsFromGroup);
                        }

                        // creates a list of user by company id (CSV map)
                        int companyId = (int)rd[Table.Users.CompanyId];
                        // Companies are built the same way. Each user lands in exactly one group
                        // list and one company list, both taken from that user's own row.
                        IList<int> userIdsFromCompany = !_userIdsByCompanyId.ContainsKey(companyId)
                                                          ? new List<int>()
                                                          : _userIdsByCompanyId[companyId];
                        userIdsFromCompany.Add(userId);
                        if (!_userIdsByCompanyId.ContainsKey(companyId))
                        {
                            _userIdsByCompanyId.Add(companyId, userIdsFromCompany);
                        }
                    }
                    rd.Close();
                }

                // Each group row records its company and its name. Add throws on a repeated group
                // id, and the same holds for the company, survey and server tables below.
                sql = String.Format("SELECT {0}, {1} FROM {2}", Table.Groups.Id + "," + Table.Groups.CompanyId, Table.Groups.Name, Table.Groups.TableName);
                rd = query.GetReader(sql);
                // A null reader leaves this table's maps empty and loading continues with the next
                // table. Name lookups for that table then return empty strings instead of failing.
                if (rd != null)
                {
                    while (rd.Read())
                    {
                        _companyIdByGroupId.Add((int)rd[Table.Groups.Id], (int)rd[Table.Groups.CompanyId]);
                        _groupsName.Add((int)rd[Table.Groups.Id], rd[Table.Groups.Name].ToString());
                    }
                    rd.Close();
                }
                
                sql = String.Format("SELECT {0}, {1} FROM {2}", Table.Companies.Id, Table.Companies.Name, Table.Companies.TableName);
                rd = query.GetReader(sql);
                if (rd != null)
                {
                    while (rd.Read())
                    {
                        _companiesName.Add((int)rd[Table.Companies.Id], rd[Table.Companies.Name].ToString());
                    }
                    rd.Close();
                }

                sql = String.Format("SELECT {0}, {1} FROM {2}", Table.Surveys.Id, Table.Surveys.Name, Table.Surveys.TableName);
                rd = query.GetReader(sql);
                if (rd != null)
                {
                    while (rd.Read())
                    {
                        _surveys.Add((int)rd[Table.Surveys.Id], rd[Table.Surveys.Name].ToString());
                    }
                    rd.Close();
                }

                // Web servers and AVS servers share one table. GetServerName therefore answers for
                // both kinds of server id.
                sql = String.Format("SELECT {0}, {1} FROM {2}", Table.Servers.Id, Table.Servers.Name, Table.Servers.TableName);
                rd = query.GetReader(sql);
                if (rd != null)
                {
                    while (rd.Read())
                    {
                        _servers.Add((int)rd[Table.Servers.Id], rd[Table.Servers.Name].ToString());
                    }
                    rd.Close();
                }

            }

            /// <summary>
            /// Return the GUID of the given user
            /// </summary>
            /// <param name="userId">user id</param>
            /// <returns>the GUID of the user or an empty string if not found</returns>
            public string GetUserGUID(int userId)
            {
                // Returns an empty string for an unknown id, so JSON and HTML built from it show
                // an empty GUID instead of throwing KeyNotFoundException.
                return _usersGuid.ContainsKey(userId)? _usersGuid[userId] : "";
            }

            public string GetGroupName(int groupId)
            {
                return _groupsName.ContainsKey(groupId) ? _groupsName[groupId] : "";
            }

            /// <summary>
            /// Returns zero when the group is unknown. This is the same value the CASE expressions
            /// give to a user who is in no listed group.
            /// </summary>
            public int GetCompanyIdFromGroup(int groupId)
            {
                return _companyIdByGroupId.ContainsKey(groupId) ? _companyIdByGroupId[groupId] : 0;
            }

            public string GetCompanyName(int companyId)
            {
                return _companiesName.ContainsKey(companyId) ? _companiesName[companyId] : "";
            }

            public string GetUserName(int userId)
            {
                return _usersName.ContainsKey(userId) ? _usersName[userId] : "";
            }

            public string GetSurveyName(int surveyId)
            {
                return _surveys.ContainsKey(surveyId) ? _surveys[surveyId] : "";
            }
            
            public string GetServerName(int serverId)
            {
                return _servers.ContainsKey(serverId) ? _servers[serverId] : "";
            }

            /// <summary>
            /// Returns the stored list itself for a known group, so changes to the returned list
            /// change the map. An unknown group gets a new empty list, so GetWhereClause adds
            /// nothing for it.
            /// </summary>
            public IList<int> GetUserIdsFromGroupId(int groupId)
            {
                return !_userIdsByGroupId.ContainsKey(groupId)
                            ? new List<int>()
                            : _userIdsByGroupId[groupId];
            }
            public IList<int> GetUserIdsFromCompanyId(int companyId)
            {
                return !_userIdsByCompanyId.ContainsKey(companyId)
                            ? new List<int>()
                            : _userIdsByCompanyId[companyId];
            }
            /// <summary>
            /// Filtering by groups is challenging. The only way to do that
            /// is by looking up all the users id belonging to the selected group
            /// and filter by user ID. We can also create a fake CASE ... WHEN ... THEN field
            /// and return sql chunk
            /// </summary>
            /// <returns>the sql chunk to add to the field list</returns>
            public string GetSQLForGroupIdField()
            {
                // Builds one WHEN branch per group. For groups 3 -> [10, 11] and 4 -> [12] the
                // result is (CASE WHEN [<Table.Users.Id>] IN (10,11) THEN 3 WHEN
                // [<Table.Users.Id>] IN (12) THEN 4 ELSE 0 END). A value that is in no list gets
                // 0, which GetItemName shows as Unknown. Each user id appears in only one group
                // list, so the order of the branches does not change the result.
                StringBuilder sb = new StringBuilder();
                sb.Append("(CASE");

                foreach (int groupId in _userIdsByGroupId.Keys)
                {
                    string strUserIds = string.Join(",", _userIdsByGroupId[groupId].ToArray());
                    sb.AppendFormat(" WHEN [{0}] IN ({1}) THEN {2}", Table.Users.Id, strUserIds, groupId);
                }
                sb.Append(" ELSE 0 END)");
                return sb.ToString();
            }

            /// <summary>
            /// Filtering by companies is challenging. The only way to do that
            /// is by looking up all the users id belonging to the selected company
            /// and filter by user ID. We can also create a fake CASE ... WHEN ... THEN field
            /// and return sql chunk
            /// </summary>
            /// <returns>the sql chunk to add to the field list</returns>
            public string GetSQLForCompanyIdField()
            {
                // Same expression keyed by company instead of group. Each user id appears in
                // exactly one company list, so the WHEN branches never compete for the same id,
                // and users outside every company list fall to 0.
                StringBuilder sb = new StringBuilder();
                sb.Append("(CASE");

                foreach (int companyId in _userIdsByCompanyId.Keys)
                {
                    string strUserIds = string.Join(",", _userIdsByCompanyId[companyId].ToArray());
                    sb.AppendFormat(" WHEN [{0}] IN ({1}) THEN {2}", Table.Users.Id, strUserIds, companyId);
                }
                sb.Append(" ELSE 0 END)");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Each http query should be logged within the survey export database.
        /// </summary>
        private class ActivityEvent : IActivityEvent
        {
            /// <summary>
            /// Context read at creation for the inserted fields. It is read again by every update,
            /// so the update methods record the user, survey, session and AVS server as they are
            /// when they run.
            /// </summary>
            private readonly IContext _context;
            /// <summary>
            /// Creation instant. It is stored as the server creation time, and Close subtracts it
            /// from the close time to get the elapsed milliseconds.
            /// </summary>
            private readonly DateTimeOffset _createdAt;
            /// <summary>
            /// Session id and AVS server id last written to the row. GetPartialSqlUpdatedFields
            /// compares the context with these, so it writes only values that changed since the
            /// insert or the previous update.
            /// </summary>
            private string _initialSessionId;
            private int _initialAVSServerId;
            /// <summary>
            /// Chains to the main constructor with a null parent, so the stored parent id is 0.
            /// </summary>
            public ActivityEvent(IContext context, string source, string action, string request)
                : this(context, null, source, action, request)
            {
            }

            public ActivityEvent(IContext context, IActivityEvent parentEvent, string source, string action, string request)
            {
                // The timestamp is taken before any field is filled. The elapsed time measured in
                // Close therefore includes building and running the insert.
                _createdAt = DateTimeOffset.Now;
                Id = 0;
                _context = context;
                // The fields start from the report activity schema. The id is marked
                // auto-increment, and the value the insert produces is read back through Execute
                // below.
                IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(Table.ReportActivity.InternalSchema);
                fields[Table.ReportActivity.Id].IsAutoIncrement = true;
                fields[Table.ReportActivity.HostAppName].Value = VelsaTixApi.HostApplication.Name;
                fields[Table.ReportActivity.HostAppVersion].Value = VelsaTixApi.HostApplication.Version.ToString();
                fields[Table.ReportActivity.ServerAPIVersion].Value = VelsaTixApi.Application.Version.ToString();
                
                // many object might be null
                IServer currentWebServer = ServerFactory.GetCurrentServer(_context);
                if (currentWebServer != null)
                {
                    fields[Table.ReportActivity.WebServerId].Value = currentWebServer.Id;
                }

                // The AVS server is read only when its controller exists. Its id is also
                // remembered, so if the context later switches to another AVS server, the next
                // update writes the new id.
                if (_context.IsSyvonixVistaCtrlExist())
                {
                    IServer avsServer = _context.SyvonixVistaCtrl.CurrentServer;
                    if (avsServer != null)
                    {
                        _initialAVSServerId = avsServer.Id;
                        fields[Table.ReportActivity.AVSServerId].Value = _initialAVSServerId;
                    }
                }


                fields[Table.ReportActivity.QueryId].Value = _context.GUID;
                fields[Table.ReportActivity.AVSLogId].Value = _context.AVSLogId;
                fields[Table.ReportActivity.AjaxFrameworkVersion].Value = _context.AjaxFrameworkVersion;
                fields[Table.ReportActivity.ClientAppName].Value = _context.ClientApplicationName;
                fields[Table.ReportActivity.ClientAppVersion].Value = _context.ClientApplicationVersion;
                fields[Table.ReportActivity.IPAddress].Value = _context.IpAddress;
                _initialSessionId = _context.SessionId;
                fields[Table.ReportActivity.SessionId].Value = _initialSessionId;
                fields[Table.ReportActivity.UrlReferrer].Value = _context.UrlReferrer;
                // The authentication kind is stored as its integer value. UpdateAuthUser rewrites
                // it together with the user id once a user is known.
                fields[Table.ReportActivity.AuthContext].Value = (int) _context.Authentication;
                if (_context.User != null)
                {
                    fields[Table.ReportActivity.UserId].Value = _context.User.Id;
                }

                if (_context.Survey != null)
                {
                    fields[Table.ReportActivity.SurveyId].Value = _context.Survey.Id;
                }
                fields[Table.ReportActivity.ServerTimeCreation].Value = _createdAt;
                // Shows the same instant at the client's offset. Created at 10:00 +02:00 with
                // ClientTimeOffset -5, the stored value is 03:00 -05:00. ToOffset throws if the
                // offset is beyond 14 hours either way or is not a whole number of minutes.
                var clientTime = 
                    _createdAt.ToUniversalTime().ToOffset(TimeSpan.FromHours(_context.ClientTimeOffset));
                fields[Table.ReportActivity.ClientTimeCreation].Value = clientTime;
                // Zero when there is no parent. A nested event stores its parent's Id, which the
                // parent received from its own insert.
                fields[Table.ReportActivity.ParentId].Value = parentEvent != null ? parentEvent.Id : 0;
                // Source, action and request are never stored as null; a null or empty value
                // becomes an empty string.
                fields[Table.ReportActivity.Source].Value = source ?? string.Empty;
                fields[Table.ReportActivity.Action].Value = (!String.IsNullOrEmpty(action)) ? action : string.Empty;
                fields[Table.ReportActivity.Request].Value = (!String.IsNullOrEmpty(request)) ? request : string.Empty;

                // The row goes into the report database immediately. Execute writes the new
                // identity into id. If Id is still 0 afterwards, every update method and Close
                // returns false without running SQL.
                Query query = QueryFactory.GetReportQuery();
                string sql = Query.GetInsertQuery(Table.ReportActivity.TableName, fields);
                int id = 0;
                query.Execute(sql, ref id, Table.ReportActivity.TableName, Table.ReportActivity.Id);
                Id = id;
            }

            public int Id { get; private set; }

            /// <summary>
            /// Writes the context's current survey into the row, together with any changed session
            /// or AVS server. With no survey in the context nothing is written and true is
            /// returned. A false result therefore comes only from a zero Id or a failed update.
            /// </summary>
            public bool UpdateSurvey()
            {
                if (Id == 0)
                {
                    LastException = new System.Exception("Cannot update QueryEvent with id = 0");
                    return false;
                }

                if (_context.Survey != null)
                {
                    string sql = "UPDATE [" + Table.ReportActivity.TableName + "] SET " + GetPartialSqlUpdatedFields()
                                 + "[" + Table.ReportActivity.SurveyId + "] = " + _context.Survey.Id.ToString()
                                 + " WHERE [" + Table.ReportActivity.Id + "] = " + Id.ToString();
                    Query query = QueryFactory.GetReportQuery();
                    if (!query.Execute(sql))
                    {
                        LastException = new System.Exception("Cannot update the SurveyId of QueryEvent", query.LastException);
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Rewrites the user id and authentication kind once the context has a user. Like
            /// UpdateSurvey, it returns true without writing anything when the context has no user.
            /// </summary>
            public bool UpdateAuthUser()
            {
                if (Id == 0)
                {
                    LastException = new System.Exception("Cannot update QueryEvent with id = 0");
                    return false;
                }

                if (_context.User != null)
                {
                    string sql = "UPDATE [" + Table.ReportActivity.TableName + "] SET " + GetPartialSqlUpdatedFields()
                                 + "[" + Table.ReportActivity.UserId + "] = " + _context.User.Id.ToString()
                                 + ", [" + Table.ReportActivity.AuthContext + "] = " + ((int)_context.Authentication).ToString()
                                 + " WHERE [" + Table.ReportActivity.Id + "] = " + Id.ToString();
                    Query query = QueryFactory.GetReportQuery();
                    if (!query.Execute(sql))
                    {
                        LastException = new System.Exception("Cannot update the UserId and AuthContext of QueryEvent", query.LastException);
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Records which entity the request concerned. An empty entity type skips the update
            /// and returns true. The type is escaped with Query.FormatString and quoted; the id is
            /// written as a number.
            /// </summary>
            public bool UpdateEntity(string entityType, int entityId)
            {
                if (Id == 0)
                {
                    LastException = new System.Exception("Cannot update QueryEvent with id = 0");
                    return false;
                }

                if (entityType != String.Empty)
                {
                    string sql = "UPDATE [" + Table.ReportActivity.TableName + "] SET " + GetPartialSqlUpdatedFields()
                                 + "[" + Table.ReportActivity.EntityType + "] = '" + Query.FormatString(entityType)
                                 + "'," + "[" + Table.ReportActivity.EntityId + "] = " + entityId.ToString()
                                 + " WHERE [" + Table.ReportActivity.Id + "] = " + Id.ToString();
                    Query query = QueryFactory.GetReportQuery();
                    if (!query.Execute(sql))
                    {
                        LastException = new System.Exception("Cannot update the SurveyId of QueryEvent", query.LastException);
                        return false;
                    }
                }
                return true;
            }


            /// <summary>
            /// Unlike the other updates, this one runs even when responseMeta is empty, so it
            /// overwrites any earlier value with whatever it is given.
            /// </summary>
            public bool UpdateResponseMeta(string responseMeta)
            {
                if (Id == 0)
                {
                    LastException = new System.Exception("Cannot update QueryEvent with id = 0");
                    return false;
                }

                string sql = "UPDATE [" + Table.ReportActivity.TableName + "] SET " + GetPartialSqlUpdatedFields()
                             + "[" + Table.ReportActivity.ResponseMeta + "] = '" + Query.FormatString(responseMeta)
                             + "' WHERE [" + Table.ReportActivity.Id + "] = " + Id.ToString();
                Query query = QueryFactory.GetReportQuery();
                if (!query.Execute(sql))
                {
                    LastException = new System.Exception("Cannot update the ResponseMeta of QueryEvent", query.LastException);
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Stores the error code and elapsed time, plus the response meta when one is given. An
            /// empty responseMeta leaves any value written earlier by UpdateResponseMeta untouched.
            /// IsClosed becomes true whether or not the update succeeds, so it tells that Close
            /// ran, not that the row was written.
            /// </summary>
            public bool Close(int errorCode, string responseMeta = "")
            {
                if (Id == 0)
                {
                    LastException = new System.Exception("Cannot close QueryEvent with id = 0");
                    return false;
                }

                DateTimeOffset closedAt = DateTimeOffset.Now;
                TimeSpan duraction = closedAt - _createdAt;
                // The elapsed time is truncated to whole milliseconds, so 1234.9 ms is stored as
                // 1234. The int cast holds durations up to about 24.8 days.
                int elapsedTimeMs = (int) duraction.TotalMilliseconds;
                string sqlFieldsResponseMeta = "";
                if (!string.IsNullOrEmpty(responseMeta))
                {
                    sqlFieldsResponseMeta = "[" + Table.ReportActivity.ResponseMeta + "]='" + Query.FormatString(responseMeta) + "',";
                }
                // The fragment from GetPartialSqlUpdatedFields and the response meta assignment
                // both end with a comma. They must therefore come before the elapsed time
                // assignment, which is last in the SET list and has no comma.
                string sql = "UPDATE [" + Table.ReportActivity.TableName + "] SET " + GetPartialSqlUpdatedFields()
                             + "[" + Table.ReportActivity.ErrorCode + "] = " + errorCode.ToString() + ","
                             + sqlFieldsResponseMeta
                             + "[" + Table.ReportActivity.ElapsedTimeMs + "] =" + elapsedTimeMs.ToString()
                             + " WHERE [" + Table.ReportActivity.Id + "] = " + Id.ToString();
                Query query = QueryFactory.GetReportQuery();
                if (!query.Execute(sql))
                {
                    IsClosed = true;
                    LastException = new System.Exception("Cannot close the QueryEvent", query.LastException);
                    return false;
                }
                IsClosed = true;
                return true;
            }

            /// <summary>
            /// Returns SET assignments for the session id and AVS server id when they differ from
            /// the values last written. Each assignment ends with a comma, so the caller can append
            /// its own assignment after it. The tracked values are updated here, so a change is
            /// written by the first update after it and not again. With no change the result is
            /// empty, and the caller's SET list starts with its own field.
            /// </summary>
            private string GetPartialSqlUpdatedFields()
            {
                string fields = "";
                if (_context.SessionId != _initialSessionId)
                {
                    _initialSessionId = _context.SessionId;
                    fields += "[" + Table.ReportActivity.SessionId + "]='" + Query.FormatString(_context.SessionId) + "',";
                }

                if ( _context.IsSyvonixVistaCtrlExist())
                {
                    var avsServer = _context.SyvonixVistaCtrl.CurrentServer;
                    // A missing AVS server writes nothing, so the row keeps the last server it
                    // recorded.
                    if (avsServer != null && _initialAVSServerId != avsServer.Id)
                    {
                        _initialAVSServerId = avsServer.Id;
                        fields += "[" + Table.ReportActivity.AVSServerId + "]=" + _initialAVSServerId.ToString() + ",";
                    }
                }
                return fields;
            }

            /// <summary>
            /// Has the event being closed and ready to be print to stat
            /// </summary>
            public bool IsClosed { get; private set; }
            #region IExceptionnable Members

            public Exception LastException { get; private set; }

            #endregion
        }

        private class ActivityPossibleFilters : IActivityPossibleFilters
        {
            private readonly IContext _context;

            /// <summary>
            /// Each list is null until it is first asked for. Its Init method fills it once, and
            /// later calls return the same list.
            /// </summary>
            private IList<IActivityPossibleFilterItem> _surveys;
            private IList<IActivityPossibleFilterItem> _avsServers;
            private IList<IActivityPossibleFilterItem> _webServers;
            private IList<string> _applications;
            private IList<IActivityPossibleFilterItem> _errorCodes;

            public ActivityPossibleFilters(IContext context)
            {
                _context = context;
            }

            /// <summary>
            /// Which surveys are offered depends on the viewer. A manager of everything sees every
            /// survey, with deleted ones sorted after the rest. Anyone else sees only surveys
            /// linked through survey packages to the users or groups they can manage, recursively.
            /// </summary>
            private void InitSurveys()
            {
                if (_surveys != null)
                    return;
                // The list is created before the query runs. If the reader cannot be obtained, the
                // list stays empty and the null check above stops later calls from loading it
                // again.
                _surveys = new List<IActivityPossibleFilterItem>();
                string sql;
                if (_context.ManageableUserEntities.ManageAll())
                {
                    sql = "SELECT AV_Surveys.SurveyID AS ID, AV_Surveys.Name, AV_Surveys.IsDeleted FROM  AV_Surveys ORDER By AV_Surveys.IsDeleted, AV_Surveys.Name";
                }
                else
                {
                    // User ids and group ids are joined into comma lists for the two IN clauses.
                    // For example, users 4 and 7 and group 2 give IN (4,7) and IN (2). DISTINCT
                    // removes surveys reached through more than one package.
                    string strUserId = string.Join(",",_context.ManageableUserEntities.GetListRecursively(UserEntityType.User).
                                               Select(u => u.Id).ToList());

                    string strGroupIds = string.Join(",",_context.ManageableUserEntities.GetListRecursively(UserEntityType.Group).
                                                     Select(g => g.Id).ToList());

                    sql = string.Format(@"SELECT DISTINCT AV_Surveys.SurveyID AS ID, AV_Surveys.Name, AV_Surveys.IsDeleted
                            FROM AV_Surveys INNER JOIN AV_GroupSurveyPackages ON AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId
                            WHERE AV_GroupSurveyPackages.UserId IN ({0}) OR	AV_GroupSurveyPackages.GroupId IN ({1})
                            ORDER By AV_Surveys.IsDeleted, AV_Surveys.Name", strUserId, strGroupIds);
                }

                Query query = QueryFactory.GetQuery();
                IDataReader rd = query.GetReader(sql);
                if (rd == null)
                    return;
                while (rd.Read())
                {
                    // Each row is read by its aliases, the id unboxed as int. IsDeleted goes
                    // through Converter.ToBoolean rather than a direct cast.
                    _surveys.Add(new ActivityPossibleFilterItem((int)rd["Id"], rd["Name"].ToString(), Converter.ToBoolean(rd["IsDeleted"])));
                }
                rd.Close();

            }

            /// <summary>
            /// Both server lists are loaded from one query. A server whose AVS mode and web mode
            /// are both positive appears in both lists; a server with neither mode positive appears
            /// in neither.
            /// </summary>
            private void InitServers()
            {

                // Both lists are checked because WebServers and AVSServers share this loader. Once
                // either getter has run, a call from the other returns at once.
                if (_avsServers != null && _webServers != null)
                    return;
                _avsServers = new List<IActivityPossibleFilterItem>();
                _webServers = new List<IActivityPossibleFilterItem>();


                Query query = QueryFactory.GetQuery();
                IDataReader rd = query.GetReader(@"SELECT ServerId AS Id, ServerName AS Name, SyvonixVistaServerMode AS AVSMode, SyvonixVistaWebSiteMode AS WebMode, IsDeleted 
                                     FROM AV_Servers 
                                     ORDER BY IsDeleted, ServerName");
                if (rd == null)
                    return;
                while (rd.Read())
                {
                    int serverId = (int)rd["Id"];
                    int avsMode = (int)rd["AVSMode"];
                    if (avsMode > 0)
                    {
                        _avsServers.Add(new ActivityPossibleFilterItem(serverId, rd["Name"].ToString(), Converter.ToBoolean(rd["IsDeleted"])));
                    }
                    int webMode = (int)rd["WebMode"];
                    if (webMode > 0)
                    {
                        _webServers.Add(new ActivityPossibleFilterItem(serverId, rd["Name"].ToString(), Converter.ToBoolean(rd["IsDeleted"])));
                    }
                }
                rd.Close();

            }

            private void InitApplications()
            {
                if (_applications != null)
                    return;
                _applications = new List<string>();

                // Applications and error codes are taken from the activity rows themselves,
                // through the report database, and only for the users the viewer can manage.
                Query query = QueryFactory.GetReportQuery();

                string strUserId = string.Join(",", _context.ManageableUserEntities.GetListRecursively(UserEntityType.User).
                                                        Select(u => u.Id).ToList());

                string sql = string.Format(@"SELECT DISTINCT ClientAppName AS Name FROM Activity WHERE UserId IN ({0}) ORDER BY ClientAppName"
                    , strUserId);
                IDataReader rd = query.GetReader(sql);

                if (rd == null)
                    return;
                while (rd.Read())
                {
                    var appName = rd["Name"].ToString();
                    // DBNull.ToString() gives an empty string, so a NULL name and an empty name
                    // become the same text. This check keeps only one of them.
                    if (_applications.Contains(appName))
                        continue;
                    _applications.Add(appName);
                }
                rd.Close();

            }

            private void InitErrorCodes()
            {

                if (_errorCodes != null)
                    return;

                _errorCodes = new List<IActivityPossibleFilterItem>();

                Query query = QueryFactory.GetReportQuery();

                string strUserId = string.Join(",", _context.ManageableUserEntities.GetListRecursively(UserEntityType.User).
                                                        Select(u => u.Id).ToList());

                string sql = string.Format(@"SELECT DISTINCT ErrorCode FROM Activity WHERE UserId IN ({0}) ORDER BY ErrorCode"
                    , strUserId);
                IDataReader rd = query.GetReader(sql);

                if (rd == null)
                    return;
                while (rd.Read())
                {
                    int errorCode = (int)rd["ErrorCode"];
                    string errorCodeStr = errorCode.ToString();
                    // Codes are shown as their number, except 0, shown as No error, and -1, shown
                    // as Unknown. The item id stays the numeric code, so a selection can be passed
                    // back to AddFilter(ErrorCodes, ...).
                    if (errorCode == 0)
                    {
                        errorCodeStr = "No error";
                    }
                    if (errorCode == -1)
                    {
                        errorCodeStr = "Unknown";
                    }
                    
                    // Error codes are never flagged as deleted, so their JSON leaves out
                    // isDeleted.
                    _errorCodes.Add(new ActivityPossibleFilterItem(errorCode, errorCodeStr, false));
                }
                rd.Close();

            }

            /// <summary>
            /// Requests all eight lists. Building them runs every lazy loader, so the first call
            /// queries both the main and the report database.
            /// </summary>
            public string ToJSON()
            {
                IList<ActivityPossibleFiltersListType> types = new List<ActivityPossibleFiltersListType>();
                types.Add(ActivityPossibleFiltersListType.Users);
                types.Add(ActivityPossibleFiltersListType.UserGroups);
                types.Add(ActivityPossibleFiltersListType.Companies);
                types.Add(ActivityPossibleFiltersListType.Surveys);
                types.Add(ActivityPossibleFiltersListType.AVSServers);
                types.Add(ActivityPossibleFiltersListType.WebServers);
                types.Add(ActivityPossibleFiltersListType.Applications);
                types.Add(ActivityPossibleFiltersListType.ErrorCodes);
                return ToJSON(types);
            }

            /// <summary>
            /// The user, group and company lists are not cached. Each access asks the context for
            /// the recursive list again.
            /// </summary>
            public IList<IUserEntity> Users
            {
                get { return _context.ManageableUserEntities.GetListRecursively(UserEntityType.User); }
            }

            public IList<IUserEntity> UserGroups
            {
                get { return _context.ManageableUserEntities.GetListRecursively(UserEntityType.Group); }
            }

            public IList<IUserEntity> Companies
            {
                get { return _context.ManageableUserEntities.GetListRecursively(UserEntityType.Company); }
            }

            public IList<IActivityPossibleFilterItem> Surveys
            {
                get
                {
                    InitSurveys();
                    return _surveys;
                }
            }

            public IList<IActivityPossibleFilterItem> AVSServers
            {
                get
                {
                    InitServers();
                    return _avsServers;
                }
            }

            public IList<IActivityPossibleFilterItem> WebServers
            {
                get
                {
                    InitServers();
                    return _webServers;
                }
            }

            public IList<string> Applications
            {
                get
                {
                    InitApplications();
                    return _applications;
                }
            }

            public IList<IActivityPossibleFilterItem> ErrorCodes
            {
                get
                {
                    InitErrorCodes();
                    return _errorCodes;
                }
            }
            
            /// <summary>
            /// Collects the JSON of each item in one builder, in list order. The named Append calls
            /// below put this builder under a property name.
            /// </summary>
            private static JSONBuilder GetJSONFromCollection(IEnumerable<IJSONTransformable> items)
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IJSONTransformable item in items)
                {
                    builder.Append(item.ToJSON());
                }
                return builder;
            }

            /// <summary>
            /// Writes only the requested lists, always in the fixed order users, userGroups,
            /// companies, surveys, avsServers, webServers, errorCodes, applications, whatever order
            /// the argument lists them in. A list that is not requested is never loaded.
            /// </summary>
            public string ToJSON(IList<ActivityPossibleFiltersListType> lists)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();

                if (lists.Contains(ActivityPossibleFiltersListType.Users))
                {
                    builder.Append("users", GetJSONFromCollection(Users));
                }
                
                if (lists.Contains(ActivityPossibleFiltersListType.UserGroups))
                {
                    builder.Append("userGroups", GetJSONFromCollection(UserGroups));
                }
                
                if (lists.Contains(ActivityPossibleFiltersListType.Companies))
                {
                    builder.Append("companies", GetJSONFromCollection(Companies));
                }
                
                if (lists.Contains(ActivityPossibleFiltersListType.Surveys))
                {
                    builder.Append("surveys", GetJSONFromCollection(Surveys));
                }
                
                if (lists.Contains(ActivityPossibleFiltersListType.AVSServers))
                {
                    builder.Append("avsServers", GetJSONFromCollection(AVSServers));
                }
                
                if (lists.Contains(ActivityPossibleFiltersListType.WebServers))
                {
                    builder.Append("webServers", GetJSONFromCollection(WebServers));
                }
                
                if (lists.Contains(ActivityPossibleFiltersListType.ErrorCodes))
                {
                    builder.Append("errorCodes", GetJSONFromCollection(ErrorCodes));
                }

                if (lists.Contains(ActivityPossibleFiltersListType.Applications))
                {
                    // Application names are plain strings. Each one is wrapped in an object with a
                    // single name property, so it has the same shape as the items of the other
                    // lists.
                    JSONBuilder b = new JSONBuilder();
                    foreach (string applicationName in Applications)
                    {
                        JSONBuilder c = new JSONBuilder();
                        c.OpenObject();
                        c.Append("name", applicationName);
                        c.CloseObject();
                        b.Append(c);
                    }
                    builder.Append("applications", b);
                }
                builder.CloseObject();
                return builder.ToString();
            }
        }

        private class ActivityPossibleFilterItem : IActivityPossibleFilterItem
        {
            public ActivityPossibleFilterItem(int id, string name, bool isDeleted)
            {
                Id = id;
                Name = name;
                IsDeleted = isDeleted;
            }
            #region IJSONTransformable Members

            public string ToJSON()
            {
                var builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                // isDeleted is written only when true, so items that are not deleted carry just id
                // and name.
                builder.AppendIfDifferent("isDeleted", IsDeleted, false);
                builder.CloseObject(); 
                return builder.ToString();
            }

            #endregion

            public int Id { get; private set; }
            
            public string Name { get; private set; }

            public bool IsDeleted { get; private set; }


        }

        private abstract class ActivityProcessorBase : IExceptionnable
        {
            protected readonly IContext Context;
            private readonly IActivityDefinitionBase _definition;
            /// <summary>
            /// Keeps the definition only as IActivityDefinitionBase, which is enough to read its
            /// filters. Also loads a new data map, which the where-clause builder uses for group
            /// and company membership and the item output uses for names.
            /// </summary>
            protected ActivityProcessorBase(IContext context, IActivityDefinitionBase definition)
            {
                Context = context;
                _definition = definition;
                Datamap = new ActivityDataMap();
            }

            public ActivityDataMap Datamap { get; private set; }

            #region IExceptionnable Membesr

            public Exception LastException { get; protected set; }

            #endregion
            
            /// <summary>
            /// Build the 'where' clause before proceeding to query.
            /// The clause will be resulting of the cross between the user exposition permission and the user definition filter.
            /// For instance, a user with group management permission, can only print information for his current group, BUT if
            /// He wants to filter through the use of one or many user's group id the print out won't be restricted to his own group.
            ///
            /// Useful: GetVisibleUserIds
            /// </summary>
            /// <returns>The sql string or an empty string in case of error (check LastException)</returns>
            protected string GetWhereClause()
            {
                
                // The permission level decides, at the end, how the user conditions are replaced
                // or narrowed. A level of 0 stops here with null and builds no clause.
                int permissionLevel = GetActivityPermissionLevel();
                if (permissionLevel == 0)
                {
                    return null;
                }
                
                //  Filter may not be null as it at least came from the User 
                IDictionary<ActivityFilter, IList<Object>> filters = _definition.GetFilters();
                IDictionary<ActivityFilter, string> sqlConditions = new Dictionary<ActivityFilter, string>();
                // First pass: every filter that maps directly to a column becomes one IN
                // condition. User, group and company filters are skipped because they are merged
                // into a single user list below. The two date filters are skipped because they
                // become one range condition.
                foreach (ActivityFilter activityFilter in filters.Keys)
                {

                    switch (activityFilter)
                    {
                        case ActivityFilter.Users:
                        case ActivityFilter.UserGroups:
                        case ActivityFilter.Companies:
                        case ActivityFilter.DateMin:
                        case ActivityFilter.DateMax:
                            continue;
                    }


                    string condition = GetSQLFilterCondition(activityFilter, filters[activityFilter]);
                    // A filter with no mapped column, or whose values produce no list, gives an
                    // empty condition. It is left out instead of producing an empty IN ().
                    if (condition == "")
                    {
                        continue;
                    }

                    sqlConditions.Add(activityFilter, condition);
                }

                // The two bounds share one condition, stored under the DateMin key. DateMin is
                // inclusive and DateMax is exclusive, so a DateMin at midnight and a DateMax at
                // the next midnight select exactly one day of rows.
                if (filters.ContainsKey(ActivityFilter.DateMin) || filters.ContainsKey(ActivityFilter.DateMax))
                {
                    string dateField = GetStringForStatFilter(ActivityFilter.DateMin);
                    string dateCondition = "";
                    if (filters.ContainsKey(ActivityFilter.DateMin) && filters[ActivityFilter.DateMin].Count > 0)
                    {
                        // The s format gives the sortable pattern yyyy-MM-ddTHH:mm:ss, without
                        // fractions or offset. The text is compared against the stored server
                        // creation time.
                        dateCondition = "(" + dateField + ") >= '" + Query.FormatString(((DateTime)filters[ActivityFilter.DateMin][0]).ToString("s")) + "'";
                    }
                    if (filters.ContainsKey(ActivityFilter.DateMax) && filters[ActivityFilter.DateMax].Count > 0)
                    {
                        if (dateCondition != "") dateCondition += " AND ";
                        dateCondition += "(" + dateField + ") < '" + Query.FormatString(((DateTime)filters[ActivityFilter.DateMax][0]).ToString("s")) + "'";
                    }
                    if (dateCondition != "")
                    {
                        dateCondition = "(" + dateCondition + ")";
                        sqlConditions.Add(ActivityFilter.DateMin, dateCondition);
                    }
                    
                }
                // The merged user list starts from the Users filter. ToList makes a new list, so
                // adding group and company members below does not change the definition's own
                // values.
                IList<Object> allUsers = null;
                if (filters.ContainsKey(ActivityFilter.Users))
                {
                    allUsers = filters[ActivityFilter.Users].ToList();
                }

                // Each group id is replaced by its member ids from the data map, without
                // duplicates. With group 3 -> [10, 11] and a Users filter of [11], the list
                // becomes [11, DefaultFilterId, 10].
                if (filters.ContainsKey(ActivityFilter.UserGroups))
                {
                    if (allUsers == null) allUsers = new List<Object>();
                    // Case UserGroup doesn't own any user!, request a user with invalid id.
                    if (!allUsers.Contains(ActivityDefinitionBase.DefaultFilterId))
                    {
                        allUsers.Add(ActivityDefinitionBase.DefaultFilterId);
                    }
                    IList<Object> allUserGroups = filters[ActivityFilter.UserGroups];
                    // The foreach unboxes each value as int. Group and company filters must
                    // therefore hold only ints, which the Int typing in the AddFilter overloads
                    // ensures.
                    foreach (int groupId in allUserGroups)
                    {
                        IList<int> userIds = Datamap.GetUserIdsFromGroupId(groupId);
                        foreach (int userId in userIds)
                        {
                            if (allUsers.Contains(userId)) continue;

                            allUsers.Add(userId);
                        }
                    }
                }

                // Companies expand the same way into the same list. Users named directly, members
                // of the chosen groups and members of the chosen companies are thus alternatives
                // in one IN list.
                if (filters.ContainsKey(ActivityFilter.Companies))
                {
                    if (allUsers == null) allUsers = new List<Object>();
                    // Case Company doesn't own any user!, request a user with invalid id.
                    if (!allUsers.Contains(ActivityDefinitionBase.DefaultFilterId))
                    {
                        allUsers.Add(ActivityDefinitionBase.DefaultFilterId);
                    }
                    IList<Object> allCompanies = filters[ActivityFilter.Companies];
                    foreach (int companyId in allCompanies)
                    {
                        IList<int> userIds = Datamap.GetUserIdsFromCompanyId(companyId);
                        foreach (int userId in userIds)
                        {
                            if (allUsers.Contains(userId)) continue;

                            allUsers.Add(userId);
                        }
                    }
                }

                // The merged list becomes one condition on the user id column, stored under the
                // Users key. The permission branches below may replace it.
                if (allUsers != null)
                {
                    string condition = GetSQLFilterCondition(ActivityFilter.Users, allUsers);
                    if (condition != "")
                    {
                        sqlConditions.Add(ActivityFilter.Users, condition);
                    }
                    
                }



                string sqlWhereClause;
                // A manager of everything keeps the conditions as built. With no filters at all,
                // the clause is empty and every row is read.
                if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.Manager 
                    && Context.ManageableUserEntities.ManageAll())
                {
                    // The definition filter may still restrict the activity
                    sqlWhereClause = GetWhereConditions(sqlConditions);
                }
                else if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.User)
                {
                    // A plain user sees only their own rows. Any user, group or company condition
                    // is overwritten by a condition on their own id, while the other filters still
                    // apply.
                    string sql = "[" + Table.ReportActivity.UserId + "] = " + Context.User.Id.ToString();
                    if (sqlConditions.ContainsKey(ActivityFilter.Users))
                    {
                        sqlConditions[ActivityFilter.Users] = sql;
                    }
                    else
                    {
                        sqlConditions.Add(ActivityFilter.Users, sql);
                    }
                    sqlWhereClause = GetWhereConditions(sqlConditions);
                }
                else
                {
                    // Every other level is limited to the users the viewer can manage. Without
                    // user filters, that is the whole visible list; otherwise the requested ids
                    // are intersected with it. Requested [DefaultFilterId, 5, 7] with visible [5,
                    // 9] gives [5]. An empty intersection falls back to DefaultFilterId alone.
                    IList<Object> allUserId;
                    if (allUsers == null)
                    {
                        allUserId = GetVisibleUserIds().Cast<object>().ToList();
                    }
                    else
                    {
                        IEnumerable<int> visibleUserIds = GetVisibleUserIds();
                        // Cast<int> unboxes each requested id, and the requested order is kept.
                        // visibleUserIds is a materialized list, so each Contains call scans it
                        // without querying again.
                        allUserId = allUsers.Cast<int>().Where(nUserId => visibleUserIds.Contains(nUserId)).Cast<Object>().ToList();
                    }
                    // Case no visible user is left!, request a user with invalid id.
                    if (allUserId.Count == 0) allUserId.Add(ActivityDefinitionBase.DefaultFilterId);
                    string sqlConditionForUsers = GetSQLFilterCondition(ActivityFilter.Users, allUserId);
                    if (sqlConditions.ContainsKey(ActivityFilter.Users))
                    {
                        sqlConditions[ActivityFilter.Users] = sqlConditionForUsers;
                    }
                    else
                    {
                        sqlConditions.Add(ActivityFilter.Users, sqlConditionForUsers);

                    }
                    sqlWhereClause = GetWhereConditions(sqlConditions);
                    
                }

                return sqlWhereClause;
            }

            /// <summary>
            /// Joins the conditions with AND and wraps them in one pair of parentheses. Conditions
            /// A and B give WHERE (A AND B) with a leading space; no conditions give an empty
            /// string. BuildSqlQuery later appends more conditions with AND when the clause is not
            /// empty.
            /// </summary>
            private static string GetWhereConditions(IDictionary<ActivityFilter, string> sqlConditions)
            {
                string sqlWhereClause = string.Join(" AND ", sqlConditions.Values);
                return sqlWhereClause != "" ? " WHERE (" + sqlWhereClause + ")" : sqlWhereClause;
            }

            /// <summary>
            /// Builds field IN (values) from one filter's values. Ints are written in invariant
            /// culture; strings are escaped with Query.FormatString and quoted. Date values add
            /// nothing, which is why dates are handled separately. Actions holding open and close
            /// give [action column] IN ('open','close'). No usable values give an empty string.
            /// </summary>
            private static string GetSQLFilterCondition(ActivityFilter filter, IEnumerable<Object> values)
            {
                string field = GetStringForStatFilter(filter);
                if (string.IsNullOrWhiteSpace(field)) return "";

                StatFilterValueType valueType = GetStatFilterValueType(filter);

                string listOfValues = "";
                foreach (Object value in values)
                {
                    switch (valueType)
                    {
                        case StatFilterValueType.Int:
                            if (listOfValues != "") listOfValues+=",";
                            // An unboxing cast: a value that is not a boxed int, for example a
                            // long, throws InvalidCastException.
                            listOfValues += ((int)value).ToString(CultureInfo.InvariantCulture);
                            break;
                        case StatFilterValueType.String:
                            if (listOfValues != "") listOfValues+=",";
                            listOfValues += "'" + Query.FormatString(value.ToString()) + "'";
                            break;
                    }
                }

                return listOfValues != "" ? string.Format("{0} IN ({1})", field, listOfValues) : listOfValues;


            }

            /// <summary>
            /// Reads the activity permission from the context's authorization. A missing user or
            /// authorization counts as no permission and is recorded as an
            /// IncompleteContextException. A level of Nothing also records a reason, so callers
            /// only compare the level and leave the explanation in LastException.
            /// </summary>
            protected int GetActivityPermissionLevel()
            {
                if (Context.User == null || Context.Authorization == null)
                {
                    LastException = new IncompleteContextException("Cannot find the authorization in the context");
                    return (int)UserEntitiesExposition.ManagementPermission.Nothing;
                }
                int permissionLevel = Context.Authorization.GetPermission("activity");
                if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.Nothing)
                {
                    LastException = new Exception("Not enough permission to access the activity");
                }

                return permissionLevel;
            }

            /// <summary>
            /// Build the 'where' clause depending on the user's permission
            /// </summary>
            /// <returns></returns>
            protected string GetWhereClauseForUserPermission()
            {
                
                // Builds a clause from the permission alone and ignores the definition's filters.
                // It is empty for no permission or for a manager of everything. Other managers get
                // the visible user ids, and any other level gets the user's own id. sqlWhereClause
                // is still empty when the WHERE-or-AND choice is made, so the clause always starts
                // with WHERE.
                int permissionLevel = GetActivityPermissionLevel();
                if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.Nothing)
                {
                    return "";
                }
                string sqlWhereClause = "";
                if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.Manager 
                    && Context.ManageableUserEntities.ManageAll())
                {
                    // User can see every activity 
                    return "";
                }

                // User can only see activity of user's of it's group
                if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.Manager)
                {
                    sqlWhereClause += sqlWhereClause == "" ? " WHERE " : " AND ";

                    IEnumerable<int> visibleUserIds = GetVisibleUserIds();
                    sqlWhereClause += "[" + Table.ReportActivity.UserId + "] IN (" + string.Join(",", visibleUserIds) + ")";
                } 
                else
                {
                    sqlWhereClause += sqlWhereClause == "" ? " WHERE " : " AND ";
                    sqlWhereClause += "[" + Table.ReportActivity.UserId + "] = " + Context.User.Id.ToString();

                }
                
                return sqlWhereClause;
            }

            /// <summary>
            /// Takes the recursive list of manageable users and keeps their ids. ToList runs the
            /// projection once, so repeated Contains calls do not enumerate the source again.
            /// </summary>
            private IEnumerable<int> GetVisibleUserIds()
            {
                return Context.ManageableUserEntities.GetListRecursively(UserEntityType.User).
                    Select(item => item.Id).ToList();
            }
        }

        private class ActivityRawData : ActivityProcessorBase, IActivityRawData
        {
            /// <summary>
            /// Total row count, lowest id and highest id found by the last counting pass in
            /// BuildSqlQuery. A count of -1 means not counted yet. A count of 0 after counting lets
            /// Execute return an empty result without running the page query.
            /// </summary>
            private int _lastId;
            private int _firstId;
            private int _count = -1;
            public ActivityRawData(IContext context, IActivityRawDataDefinition definition)
                : base(context, definition)
            {
                Definition = definition;
            }

            #region IActivityRawData Members
            
            public IActivityRawDataDefinition Definition { get; set; }

            /// <summary>
            /// Result of the last execution
            /// </summary>
            public IActivityRawDataResult Result { get; private set; }


            public IList<string> OutputFields { get; private set; }

            /// <summary>
            /// Loads the next page of older rows for streaming export: rows with an id below
            /// loadNextBefore, and above AfterId when that is set, up to defaultPageSize rows,
            /// newest first. This path skips counting and page-size setup. It also reuses the
            /// OutputFields set by Execute, so Execute must run first.
            /// </summary>
            public IActivityRawDataItemCollection GetNextItems(int loadNextBefore, int defaultPageSize=1000)
            {
                Query query = QueryFactory.GetReportQuery();
                string sql = BuildSqlQuery(loadNextBefore, defaultPageSize);

                // Null or empty means BuildSqlQuery failed or the viewer has no activity
                // permission. LastException holds the reason when one was recorded.
                if (string.IsNullOrEmpty(sql))
                {
                    return null;
                }

                IDataReader rd = query.GetReader(sql);
                if (rd == null)
                {
                    LastException = new System.NullReferenceException("Cannot obtain the reader", query.LastException);
                    return null;
                }

                // Every page shares the processor's data map and output fields, so all pages are
                // rendered with the same columns and names.
                IActivityRawDataItemCollection items = new ActivityRawDataItemCollection(Definition, Datamap, OutputFields);
                while (rd.Read())
                {
                    items.Add(new ActivityRawDataItem(Context, rd, Datamap, OutputFields));
                }
                rd.Close();

                return items;
            }

            /// <summary>
            /// Runs the first page. BuildSqlQuery measures the total and the id bounds and returns
            /// the page query, using 200 as the page size when the definition has none.
            /// OutputFields is fixed here from the definition and shared by every item and every
            /// later GetNextItems page.
            /// </summary>
            public bool Execute()
            {
                string sql = BuildSqlQuery(0, 200);
                if (string.IsNullOrEmpty(sql))
                {
                    return false;
                }

                OutputFields = Definition.GetFields();
                // A count of zero means the page query would find nothing. The result is therefore
                // built from an empty collection with zero totals, without running that query.
                if (_count == 0)
                {
                    IActivityRawDataItemCollection itemCollection = new ActivityRawDataItemCollection(Definition, Datamap, OutputFields);
                    Result = new ActivityRawDataResult(Context, this, Definition, itemCollection, 0, 0, 0);
                    return true;
                }
                Query query = QueryFactory.GetReportQuery();
                IDataReader rd = query.GetReader(sql);
                if (rd == null)
                {
                    LastException = new System.NullReferenceException("Cannot obtain the reader", query.LastException);
                    return false;
                }

                IActivityRawDataItemCollection items = new ActivityRawDataItemCollection(Definition, Datamap, OutputFields);
                while (rd.Read())
                {
                    items.Add(new ActivityRawDataItem(Context, rd, Datamap, OutputFields));
                }
                rd.Close();

                Result = new ActivityRawDataResult(Context, this, Definition, items, _count, _firstId, _lastId);
                return true;
            }

            /// <summary>
            /// Returns the page query; an empty string with LastException on failure; or null when
            /// the viewer has no activity permission. Rows are paged from newest to oldest by id.
            /// For a first page it also finds the upper id limit, counts the matching rows and
            /// settles the page size. For a follow-up page it only adds the id bounds.
            /// </summary>
            private string BuildSqlQuery(int loadNextBefore=0, int defaultPageSize = 200)
            {
                if (Definition == null)
                {
                    LastException = new System.NullReferenceException("Require a non-null activity raw definition ");
                    return "";
                }

                Query query = QueryFactory.GetReportQuery();
                if (query == null)
                {
                    LastException = new System.NullReferenceException("Cannot obtain the connection to the SyvonixVistaReport database");
                    return "";
                }

                // No permission returns null here. Execute and GetNextItems test with
                // IsNullOrEmpty, so null and empty take the same failure path.
                int permissionLevel = GetActivityPermissionLevel();
                if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.Nothing)
                {
                    return null;
                }

                // An empty clause is normal when nothing restricts the rows. It is treated as an
                // error only when a reason has been recorded.
                string sqlWhereClause = GetWhereClause();
                if (sqlWhereClause == "" && LastException != null)
                {
                    return "";
                }

                // Follow-up page: continues below the last id already delivered, still inside the
                // definition's AfterId limit. With loadNextBefore 301 and AfterId 100, the
                // condition is Id < 301 AND Id > 100.
                if (loadNextBefore > 0)
                {
                    sqlWhereClause += sqlWhereClause == "" ? " WHERE " : " AND ";
                    sqlWhereClause += "[" + Table.ReportActivity.Id + "] < " + loadNextBefore.ToString();
                    if (Definition.AfterId > 0)
                        sqlWhereClause += " AND [" + Table.ReportActivity.Id + "] > " + Definition.AfterId.ToString();
                }
                else
                {
                    int afterId = Definition.AfterId;
                    if (afterId > 0)
                    {
                        sqlWhereClause += sqlWhereClause == "" ? " WHERE " : " AND ";
                        sqlWhereClause += "[" + Table.ReportActivity.Id + "] > " + afterId.ToString();
                    }

                    int beforeId = Definition.BeforeId;
                    // Without a BeforeId, the highest id matching the filters is looked up and
                    // used as the upper limit.
                    if (beforeId == 0)
                    {
                        string sqlGetMaxId = "SELECT Top(1) [" + Table.ReportActivity.Id + "] FROM [" + Table.ReportActivity.TableName + "]"
                                             + sqlWhereClause + " ORDER BY [" + Table.ReportActivity.Id + "] DESC";
                        IDataReader rdMaxId = query.GetReader(sqlGetMaxId);
                        if (rdMaxId == null)
                        {
                            LastException = new System.Exception("Cannot obtain the reader to define the highest activity item id");
                            return "";
                        }
                        if (rdMaxId.Read())
                        {
                            beforeId = (int)rdMaxId[Table.ReportActivity.Id];
                        }
                        rdMaxId.Close();
                        // Zero after the lookup means no row matched the filters. This is reported
                        // as a failure, so Execute returns false rather than an empty result.
                        if (beforeId == 0)
                        {
                            LastException = new System.Exception("Cannot obtain the highest activity item id");
                            return "";
                        }
                    }

                    sqlWhereClause += sqlWhereClause == "" ? " WHERE " : " AND ";
                    // The limit is exclusive. With matching rows 1 to 500 and no BeforeId,
                    // beforeId becomes 500, and both the page and the counts cover only ids below
                    // 500.
                    sqlWhereClause += " [" + Table.ReportActivity.Id + "] < " + beforeId.ToString();

                    // Count the total of items
                    string sqlCountAll = "SELECT Count([" + Table.ReportActivity.Id + "]) AS Total, "
                        + " MIN([" + Table.ReportActivity.Id + "]) AS FirstId,"
                        + " Max([" + Table.ReportActivity.Id + "]) AS LastId"
                        + " FROM [" + Table.ReportActivity.TableName + "]" + sqlWhereClause;
                    IDataReader rdCountAll = query.GetReader(sqlCountAll);
                    if (rdCountAll == null)
                    {
                        LastException = new System.Exception("Cannot obtain the reader to count the number of activity item");
                        return "";
                    }
                    // The count is reset before reading, so a failed read is caught by the -1 test
                    // below.
                    _count = -1;
                    _firstId = 0;
                    _lastId = 0;
                    if (rdCountAll.Read())
                    {
                        // Total is unboxed as int, which is the type T-SQL COUNT returns.
                        _count = (int)rdCountAll["Total"];
                        // no row before the newest: MIN and MAX are NULL
                        _firstId = rdCountAll["FirstId"] as int? ?? 0;
                        _lastId = rdCountAll["LastId"] as int? ?? 0;
                    }
                    rdCountAll.Close();
                    if (_count == -1)
                    {
                        LastException = new System.Exception("Cannot count the number of activity item");
                        return "";
                    }


                    // A page size set in the definition wins. Otherwise the default is written
                    // back into the definition, so ActivityRawDataResult can divide by it to count
                    // pages.
                    if (Definition.PageSize > 0)
                    {
                        defaultPageSize = Definition.PageSize;
                    }
                    else
                    {
                        Definition.PageSize = defaultPageSize;
                    }
                }

                // TOP with descending id order makes each page the newest rows under the current
                // limit. The next page then starts below the lowest id of this one.
                return "SELECT TOP(" + defaultPageSize.ToString() + ") * FROM "
                        + Table.ReportActivity.TableName + sqlWhereClause
                        + " ORDER BY [" + Table.ReportActivity.Id + "] DESC;";
            }
            #endregion
        }

        private class ActivityRawDataDefinition : ActivityDefinitionBase, IActivityRawDataDefinition
        {
            /// <summary>
            /// Fields chosen with AddField, in the order they were added. An empty list means all
            /// default fields.
            /// </summary>
            private readonly IList<string> _fields = new List<string>();
            /// <summary>
            /// Every field that can be output: the report activity columns plus the derived names
            /// UserName, SurveyName, AVSServerName and WebServerName. The derived names are
            /// resolved through the data map, not read from a column.
            /// </summary>
            private readonly IList<string> _defaultFields = new List<string>();

            public ActivityRawDataDefinition()
            {
                _defaultFields.Add(Table.ReportActivity.Id);
                _defaultFields.Add(Table.ReportActivity.ServerTimeCreation);
                _defaultFields.Add(Table.ReportActivity.ParentId);
                _defaultFields.Add(Table.ReportActivity.QueryId);
                _defaultFields.Add(Table.ReportActivity.SessionId);
                _defaultFields.Add(Table.ReportActivity.UserId);
                _defaultFields.Add("UserName");
                _defaultFields.Add(Table.ReportActivity.SurveyId);
                _defaultFields.Add("SurveyName");
                _defaultFields.Add(Table.ReportActivity.EntityType);
                _defaultFields.Add(Table.ReportActivity.EntityId);
                _defaultFields.Add(Table.ReportActivity.Action);
                _defaultFields.Add(Table.ReportActivity.ErrorCode);
                _defaultFields.Add(Table.ReportActivity.ResponseMeta);
                _defaultFields.Add(Table.ReportActivity.ElapsedTimeMs);
                _defaultFields.Add(Table.ReportActivity.Request);
                _defaultFields.Add(Table.ReportActivity.AuthContext);
                _defaultFields.Add(Table.ReportActivity.UrlReferrer);
                _defaultFields.Add(Table.ReportActivity.IPAddress);
                _defaultFields.Add(Table.ReportActivity.ClientAppName);
                _defaultFields.Add(Table.ReportActivity.ClientAppVersion);
                _defaultFields.Add(Table.ReportActivity.AjaxFrameworkVersion);
                _defaultFields.Add(Table.ReportActivity.ServerAPIVersion);
                _defaultFields.Add(Table.ReportActivity.HostAppName);
                _defaultFields.Add(Table.ReportActivity.HostAppVersion);
                _defaultFields.Add(Table.ReportActivity.Source);
                _defaultFields.Add(Table.ReportActivity.AVSServerId);
                _defaultFields.Add("AVSServerName");
                _defaultFields.Add(Table.ReportActivity.AVSLogId);
                _defaultFields.Add(Table.ReportActivity.WebServerId);
                _defaultFields.Add("WebServerName");
                _defaultFields.Add(Table.ReportActivity.ClientTimeCreation);
            }


            #region IActivityRawDataDefinition Members

            /// <summary>
            /// Rows are limited to ids above AfterId; zero means no lower limit.
            /// </summary>
            public int AfterId { get; set; }

            /// <summary>
            /// Rows are limited to ids below BeforeId. Zero lets BuildSqlQuery use the highest
            /// matching id instead.
            /// </summary>
            public int BeforeId { get; set; }

            /// <summary>
            /// Zero until set. BuildSqlQuery fills it with its default on the first Execute, and
            /// ActivityRawDataResult divides by it.
            /// </summary>
            public int PageSize { get; set; }

            /// <summary>
            /// With lazy loading, ToHTML for a request with BeforeId or AfterId returns only the
            /// rows, so they can be appended to a table already shown.
            /// </summary>
            public bool LazyLoading { get; set; }

            /// <summary>
            /// Names outside the default list are ignored, and so are repeats. Matching is exact
            /// and case-sensitive, so userid does not match the user id column name.
            /// </summary>
            public void AddField(string fieldName)
            {
                if (!_defaultFields.Contains(fieldName)) return;

                if (_fields.Contains(fieldName)) return;
                _fields.Add(fieldName);
            }

            /// <summary>
            /// Returns the default list while nothing has been added. The first AddField call
            /// therefore switches the output from all fields to just that one field.
            /// </summary>
            public IList<string> GetFields()
            {
                return _fields.Count == 0 ? _defaultFields : _fields;
            }

            #endregion
        }

        private class ActivityRawDataItemCollection : BasicListBase<IActivityRawDataItem>, IActivityRawDataItemCollection
        {
            private readonly IActivityRawDataDefinition _definition;
            private readonly ActivityDataMap _datamap;
            private readonly IList<String> _outputFields;
            public ActivityRawDataItemCollection(IActivityRawDataDefinition definition, ActivityDataMap datamap, IList<string> outputFields)
            {
                _datamap = datamap;
                _outputFields = outputFields;
                _definition = definition;
            }

            #region IJSONTransformable Members

            /// <summary>
            /// Concatenates each row's JSON in the builder, in query order, newest first.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IActivityRawDataItem item in this)
                {
                    builder.Append(item.ToJSON());
                }
                return builder.ToString();
            }

            #endregion

            /// <summary>
            /// Return the items as HTML table rows
            /// </summary>
            /// <returns>HTML string</returns>
            public string ToHTML()
            {
                StringBuilder output = new StringBuilder();

                // The table wrapper is always output, unless the request
                // loads further rows (BeforeId or AfterId != 0) with lazy loading.
                if ((_definition.BeforeId == 0 && _definition.AfterId == 0) 
                    || !_definition.LazyLoading) 
                {
                    // When the tab style has a root class, it is added after the fixed table
                    // classes, separated by a space.
                    string rootClassName = _definition.TabStyle != null ? " " + _definition.TabStyle.RootClassName : "";
                    output.AppendFormat("<table border=\"0\" class=\"{0}{1}\">", "askiatable syvonix-rawdata", rootClassName);
                    output.Append(GetHTMLTableHeader());
                    output.Append("<tbody>");
                }

                foreach (IActivityRawDataItem item in this)
                {
                    output.Append(item.ToHTML());
                }

                // The closing tags use the same test as the opening ones, so a table opened here
                // is always closed here.
                if ((_definition.BeforeId == 0 && _definition.AfterId == 0)
                    || !_definition.LazyLoading)
                {
                    output.Append("</tbody>");
                    output.Append("</table>");
                }
                return output.ToString();
            }

            /// <summary>
            /// Builds the caption, the column group and the header row: one index column plus one
            /// column per output field, with border-last-col on the last header. The headers show
            /// the raw field names.
            /// </summary>
            private string GetHTMLTableHeader()
            {
                string strTitle = "";
                if (!string.IsNullOrEmpty(_definition.Title))
                {
                    strTitle = "<caption><p>" + _definition.Title + "</p></caption>";
                }

                StringBuilder sbCols = new StringBuilder();
                sbCols.Append("<colgroup>");
                sbCols.AppendFormat("<col class=\"{0}\" />", "table-rawdata-index");

                StringBuilder sbHeaders = new StringBuilder();
                sbHeaders.Append("<thead><tr>");
                for (int i = 0; i < _outputFields.Count; i++)
                {
                    string header = _outputFields[i];
                    string borderClassName = i < _outputFields.Count - 1 ? "border-quest-col" : "border-last-col";
                    sbHeaders.AppendFormat("<th class=\"{1} {2} {3}\"><span>{0}</span></th>", header, "quest-col", "border-inside-row", borderClassName);
                    sbCols.AppendFormat("<col class=\"{0}\" />", "table-rawdata-value");
                }
                sbCols.Append("</colgroup>");
                sbHeaders.Append("</tr></thead>");
                
                return strTitle + sbCols + sbHeaders;
            }
        }

        private class ActivityRawDataResult : IActivityRawDataResult
        {
            private readonly IContext _context;
            private readonly IActivityRawDataDefinition _definition;
            private readonly ActivityRawData _rawdata;
            private readonly IActivityRawDataItemCollection _collection;

            public ActivityRawDataResult(IContext context, ActivityRawData rawdata, IActivityRawDataDefinition definition, IActivityRawDataItemCollection collection, int total, int firstId, int lastId)
            {
                _context = context;
                _rawdata = rawdata;
                _definition = definition;
                _collection = collection;
                Title = _definition.Title;
                ItemCount = total;
                FirstId = firstId;
                LastId = lastId;
                // Bounds come from the page itself. Rows are ordered by descending id, so the
                // first item holds the upper bound and the last item the lower one; a page of ids
                // 500 down to 301 gives bounds 301 and 500.
                int collectionCount = _collection.Count;
                if (collectionCount == 0)
                {
                    PageCount = 0;
                    LowerBound = 0;
                    UpperBound = 0;
                }
                else
                {
                    // Page count is rounded up: 450 rows with a page size of 200 give 450 / 200 =
                    // 2, plus 1 for the remaining 50, so 3 pages. This needs a positive PageSize,
                    // which BuildSqlQuery sets during the first Execute.
                    PageCount = total / _definition.PageSize;
                    if (total % _definition.PageSize > 0)
                    {
                        PageCount += 1;
                    }
                    UpperBound = _collection[0].Id;
                    LowerBound = _collection[collectionCount - 1].Id;
                }
            }
            #region IActivityRawDataResult Members

            public string Title { get; private set; }

            /// <summary>
            /// Id of the last result item
            /// </summary>
            public int LowerBound { get; private set; }
            
            /// <summary>
            /// Id of the first result item
            /// </summary>
            public int UpperBound { get; private set; }

            /// <summary>
            /// Id of the last item
            /// </summary>
            public int LastId { get; private set; }

            /// <summary>
            /// Id of the first item
            /// </summary>
            public int FirstId { get; private set; }

            public int PageCount { get; private set; }

            public int ItemCount { get; private set; }

            /// <summary>
            /// Wraps the formatted items with the paging data: total, totalPages, firstId, lastId,
            /// currentBounds as lower then upper, an optional title, and finally items.
            /// </summary>
            private string GetJSONOutput(string formattedResult, bool jsonEscape = true)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("total", ItemCount);
                builder.Append("totalPages", PageCount);
                builder.Append("firstId", FirstId);
                builder.Append("lastId", LastId);
                ArrayList bounds = new ArrayList { LowerBound, UpperBound };
                builder.Append("currentBounds", bounds);

                if (!String.IsNullOrEmpty(Title))
                {
                    builder.Append("title", Title);
                }
                builder.Append("items", formattedResult, jsonEscape);
                builder.CloseObject();
                return builder.ToString();
            }

            #region IExportableResult Members

            /// <summary>
            /// The collection already produces JSON, so the items are appended with escaping
            /// switched off.
            /// </summary>
            public string ResultToJSON()
            {
                return GetJSONOutput(_collection.ToJSON(), false);
            }

            /// <summary>
            /// The HTML table keeps the default escaping, so it is embedded as a string value
            /// inside the JSON.
            /// </summary>
            public string ResultToHTML()
            {
                return GetJSONOutput(_collection.ToHTML());
            }
            /// <summary>
            /// Convert the result into a table that can be exported
            /// </summary>
            public IExportDataTable ResultToDataTable()
            {
                // Each call builds a new parser that starts at this page's collection. As the
                // export reads rows, the parser fetches further pages from the processor.
                ActivityRawDataResultParserToDataTable parserToTable = new ActivityRawDataResultParserToDataTable(_rawdata, _collection);
                return parserToTable.Output;
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// An item of the activity raw data
        /// </summary>
        private class ActivityRawDataItem : IActivityRawDataItem
        {
            /// <summary>
            /// Seven fractional digits and the offset, for example 10:15:30.1234567 +02:00 after
            /// the date part, so displayed times keep full precision and their zone.
            /// </summary>
            private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff zzz";
            private readonly IContext _context;
            private readonly IDbFieldCollection _fields;
            private readonly ActivityDataMap _datamap;
            private readonly IList<string> _outputFields;
            public ActivityRawDataItem(IContext context, IDataReader record, ActivityDataMap datamap, IList<String> outputFields)
            {
                _context = context;
                _datamap = datamap;
                _outputFields = outputFields;
                // The item reads every property from this field collection, built from the report
                // activity schema and the reader's current row.
                _fields = DbObjectFactory.GetDbFieldCollection(Table.ReportActivity.InternalSchema, record);
            }
            #region IJSONTransformable Members

            /// <summary>
            /// Writes only the fields listed in the output fields. AppendIfDifferent leaves out
            /// empty strings and zero codes. User, survey and server ids become nested objects with
            /// a name from the data map. The user object is written even for an unknown user, with
            /// empty guid and name, while survey and server objects are skipped when the id is 0.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                if (_outputFields.Contains(Table.ReportActivity.Id))
                {
                    builder.Append("id", Id);
                }
                if (_outputFields.Contains(Table.ReportActivity.ParentId))
                {
                    builder.Append("parentId", ParentId);
                }
                if (_outputFields.Contains(Table.ReportActivity.QueryId))
                {
                    builder.Append("queryId", QueryId);
                }
                if (_outputFields.Contains(Table.ReportActivity.SessionId))
                {
                    builder.Append("sessionId", SessionId);
                }
                if (_outputFields.Contains(Table.ReportActivity.Action))
                {
                    builder.Append("action", Action);
                }
                if (_outputFields.Contains(Table.ReportActivity.Request))
                {
                    builder.Append("request", Request);
                }
                if (_outputFields.Contains(Table.ReportActivity.ResponseMeta))
                {
                    builder.AppendIfDifferent("responseMeta", ResponseMeta, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.ErrorCode))
                {
                    builder.AppendIfDifferent("errorCode", ErrorCode, 0);
                }
                if (_outputFields.Contains(Table.ReportActivity.EntityId))
                {
                    builder.AppendIfDifferent("entityId", EntityId, 0);
                }
                if (_outputFields.Contains(Table.ReportActivity.EntityType))
                {
                    builder.AppendIfDifferent("entityType", EntityType, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.ServerTimeCreation))
                {
                    builder.Append("serverTimeCreation", ServerTimeCreation.ToString(DateFormat));
                }
                if (_outputFields.Contains(Table.ReportActivity.ClientTimeCreation))
                {
                    builder.Append("clientTimeCreation", ClientTimeCreation.ToString(DateFormat));
                }
                if (_outputFields.Contains(Table.ReportActivity.ElapsedTimeMs))
                {
                    builder.Append("elapsedTimeMs", ElapsedTimeMs);
                }
                if (_outputFields.Contains(Table.ReportActivity.AjaxFrameworkVersion))
                {
                    builder.AppendIfDifferent("ajaxApiVersion", AjaxFrameworkVersion, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.ServerAPIVersion))
                {
                    builder.AppendIfDifferent("serverApiVersion", ServerAPIVersion, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.ClientAppName))
                {
                    builder.AppendIfDifferent("clientAppName", ClientAppName, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.ClientAppVersion))
                {
                    builder.AppendIfDifferent("clientAppVersion", ClientAppVersion, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.HostAppName))
                {
                    builder.AppendIfDifferent("hostAppName", HostAppName, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.HostAppVersion))
                {
                    builder.AppendIfDifferent("hostAppVersion", HostAppVersion, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.Source))
                {
                    builder.AppendIfDifferent("source", Source, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.UrlReferrer))
                {
                    builder.AppendIfDifferent("urlReferrer", UrlReferrer, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.IPAddress))
                {
                    builder.AppendIfDifferent("ipAddress", IPAddress, "");
                }
                if (_outputFields.Contains(Table.ReportActivity.AuthContext))
                {
                    builder.Append("authContext", AuthContext);
                }
                // Requesting either the id or the derived name brings in the whole user object.
                // That object holds the user's GUID instead of the numeric id.
                if (_outputFields.Contains(Table.ReportActivity.UserId) || _outputFields.Contains("UserName"))
                {
                    JSONBuilder uBuilder = new JSONBuilder();
                    uBuilder.OpenObject();
                    uBuilder.Append("guid", _datamap.GetUserGUID(UserId));
                    uBuilder.Append("name", _datamap.GetUserName(UserId));
                    uBuilder.CloseObject();
                    builder.Append("user", uBuilder);
                }
                if (_outputFields.Contains(Table.ReportActivity.SurveyId) || _outputFields.Contains("SurveyName"))
                {
                    if (SurveyId != 0)
                    {
                        JSONBuilder sBuilder = new JSONBuilder();
                        sBuilder.OpenObject();
                        sBuilder.Append("id", SurveyId);
                        sBuilder.Append("name", _datamap.GetSurveyName(SurveyId));
                        sBuilder.CloseObject();
                        builder.Append("survey", sBuilder);
                    }
                }
                if (_outputFields.Contains(Table.ReportActivity.WebServerId) || _outputFields.Contains("WebServerName"))
                {
                    if (WebServerId != 0)
                    {
                        JSONBuilder wBuilder = new JSONBuilder();
                        wBuilder.OpenObject();
                        wBuilder.Append("id", WebServerId);
                        wBuilder.Append("name", _datamap.GetServerName(WebServerId));
                        wBuilder.CloseObject();
                        builder.Append("webServer", wBuilder);
                    }
                }

                if (_outputFields.Contains(Table.ReportActivity.AVSServerId) || _outputFields.Contains("AVSServerName"))
                {
                    if (AVSServerId != 0)
                    {
                        JSONBuilder aBuilder = new JSONBuilder();
                        aBuilder.OpenObject();
                        aBuilder.Append("id", AVSServerId);
                        aBuilder.Append("name", _datamap.GetServerName(AVSServerId));
                        aBuilder.CloseObject();
                        builder.Append("avsServer", aBuilder);
                    }
                }
                if (_outputFields.Contains(Table.ReportActivity.AVSLogId))
                {
                    builder.Append("avsLogId", AVSLogId);
                }
                builder.CloseObject();
                return builder.ToString();
            }

            #endregion

            /// <summary>
            /// Writes one cell per output field, in order. UserId shows the GUID, derived names
            /// come from the data map, both creation times use DateFormat, and any other field is
            /// the column value as a string. Values are HTML-encoded, and an empty value becomes a
            /// non-breaking space entity.
            /// </summary>
            public string ToHTML()
            {
                StringBuilder output = new StringBuilder();
                output.Append("<tr>");

                int maxCounter = _outputFields.Count;
                int counter = 0;
                foreach (string field in _outputFields)
                {
                    string htmlClassType = "text";
                    string borderClassName = "border-quest-col";
                    string borderClassRow = "border-resp-row";
                    string bgClassType = "resp-odd";
                    // Only the last column gets border-last-col. Every cell uses the resp-odd
                    // background, whatever the row's position.
                    if (counter == maxCounter - 1)
                    {
                        borderClassName = "border-last-col";
                    }

                    string data;
                    if (field == Table.ReportActivity.UserId)
                    {
                        data = _datamap.GetUserGUID(UserId);
                    }
                    else if (field == "UserName")
                    {
                        data = _datamap.GetUserName(UserId);
                    }
                    else if (field == "SurveyName")
                    {
                        data = _datamap.GetSurveyName(SurveyId);
                    }
                    else if (field == "AVSServerName")
                    {
                        data = _datamap.GetServerName(AVSServerId);
                    }
                    else if (field == "WebServerName")
                    {
                        data = _datamap.GetServerName(WebServerId);
                    }
                    else if (field == Table.ReportActivity.ServerTimeCreation || field == Table.ReportActivity.ClientTimeCreation)
                    {
                        data = _fields[field].ValueAsDateTimeOffset.ToString(DateFormat);
                    }
                    else
                    {
                        data = _fields[field].ValueAsString;
                    }

                    if (String.IsNullOrEmpty(data))
                    {
                        data = "&nbsp;";
                    }
                    else
                    {
                        data = Converter.HTMLEncode(data);
                    }

                    output.AppendFormat("<td class=\"{1} {2} {3} {4}\"><span>{0}</span></td>", data, htmlClassType, borderClassRow, borderClassName, bgClassType);
                    counter++;
                }

                output.Append("</tr>");
                return output.ToString();
            }

            public int Id
            {
                get { return _fields[Table.ReportActivity.Id].ValueAsInt; }
            }

            public int ParentId
            {
                get { return _fields[Table.ReportActivity.ParentId].ValueAsInt; }
            }

            public string QueryId
            {
                get { return _fields[Table.ReportActivity.QueryId].ValueAsString; }
            }
            
            public string Source
            {
                get {return _fields[Table.ReportActivity.Source].ValueAsString;}
            }

            public string Action
            {
                get { return _fields[Table.ReportActivity.Action].ValueAsString; }
            }

            public string Request
            {
                get { return _fields[Table.ReportActivity.Request].ValueAsString; }
            }


            public string ResponseMeta
            {
                get { return _fields[Table.ReportActivity.ResponseMeta].ValueAsString; }
            }

            public int ErrorCode
            {
                get { return _fields[Table.ReportActivity.ErrorCode].ValueAsInt; }
            }

            public string EntityType
            {
                get { return _fields[Table.ReportActivity.EntityType].ValueAsString; }
            }

            public int EntityId
            {
                get { return _fields[Table.ReportActivity.EntityId].ValueAsInt; }
            }

            public DateTimeOffset ClientTimeCreation
            {
                get {return _fields[Table.ReportActivity.ClientTimeCreation].ValueAsDateTimeOffset;}
            }

            public DateTimeOffset ServerTimeCreation
            {
                get { return _fields[Table.ReportActivity.ServerTimeCreation].ValueAsDateTimeOffset; }
            }

            public int ElapsedTimeMs
            {
                get {return _fields[Table.ReportActivity.ElapsedTimeMs].ValueAsInt;}
            }

            public string SessionId
            {
                get { return _fields[Table.ReportActivity.SessionId].ValueAsString; }
            }

            public string ClientAppName
            {
                get { return _fields[Table.ReportActivity.ClientAppName].ValueAsString; }
            }

            public string ClientAppVersion
            {
                get { return _fields[Table.ReportActivity.ClientAppVersion].ValueAsString; }
            }

            public string AjaxFrameworkVersion
            {
                get { return _fields[Table.ReportActivity.AjaxFrameworkVersion].ValueAsString; }
            }

            public string HostAppName
            {
                get { return _fields[Table.ReportActivity.HostAppName].ValueAsString; }
            }

            public string HostAppVersion
            {
                get { return _fields[Table.ReportActivity.HostAppVersion].ValueAsString; }
            }

            public string ServerAPIVersion
            {
                get { return _fields[Table.ReportActivity.ServerAPIVersion].ValueAsString; }
            }

            public string UrlReferrer
            {
                get { return _fields[Table.ReportActivity.UrlReferrer].ValueAsString; }
            }

            public string IPAddress
            {
                get { return _fields[Table.ReportActivity.IPAddress].ValueAsString; }
            }

            public int AVSLogId
            {
                get { return _fields[Table.ReportActivity.AVSLogId].ValueAsInt; }
            }

            public int AuthContext
            {
                get {return _fields[Table.ReportActivity.AuthContext].ValueAsInt;}
            }

            public int SurveyId
            {
                get { return _fields[Table.ReportActivity.SurveyId].ValueAsInt; }
            }

            public int UserId
            {
                get { return _fields[Table.ReportActivity.UserId].ValueAsInt; }
            }

            public int WebServerId
            {
                get { return _fields[Table.ReportActivity.WebServerId].ValueAsInt; }
            }

            public int AVSServerId
            {
                get { return _fields[Table.ReportActivity.AVSServerId].ValueAsInt; }
            }
        }

        private class ActivityRawDataResultParserToDataTable : ActivityParserToDataTableBase
        {
            private readonly ActivityRawData _activity;
            private IActivityRawDataItemCollection _collection;
            /// <summary>
            /// _index is the position in the current page, and _lastResultId is the id of the last
            /// exported row, where the next page starts. _count is the number of rows exported so
            /// far across all pages.
            /// </summary>
            private int _index;
            private int _lastResultId;
            private int _count;
            private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff zzz";
            /// <summary>
            /// The base constructor reads activity.Result for the title, so the processor's Execute
            /// must have run first, as it has when ActivityRawDataResult creates the parser.
            /// </summary>
            public ActivityRawDataResultParserToDataTable(ActivityRawData activity, IActivityRawDataItemCollection initialCollection)
                : base(activity.Result)
            {
                _activity = activity;
                _collection = initialCollection;
            }
            /// <summary>
            /// Read the first row of the table: usually the name of colums
            /// </summary>
            /// <returns>the first row of the table or null if no row</returns>
            protected override IExportDataRow ReadTableHeader()
            {
                // Header cells must line up with BuildTableCell. User, survey, web server and AVS
                // server columns, whether requested by id or by name, get two headers: an id or
                // GUID heading and a name heading. The body writes two cells for each of them.
                IExportDataRow row = Output.NewRow();
                foreach (string headerName in _activity.OutputFields)
                {
                    string headerNameConverted = headerName;
                    string headerNameFriendly = "";

                    // Names are compared in lower case, the same form in which ReadTableRow passes
                    // them to BuildTableCell.
                    string s = headerName.ToLowerInvariant();
                    if (s == Table.ReportActivity.UserId.ToLowerInvariant() || s == "username")
                    {
                        headerNameConverted = "UserGUID";
                        headerNameFriendly = "UserName";
                    }
                    else if (s == Table.ReportActivity.SurveyId.ToLowerInvariant() || s == "surveyname")
                    {
                        headerNameConverted = "SurveyId";
                        headerNameFriendly = "SurveyName";
                    }
                    else if (s == Table.ReportActivity.WebServerId.ToLowerInvariant() || s == "webservername")
                    {
                        headerNameConverted = "WebServerId";
                        headerNameFriendly = "WebServerName";
                    }
                    else if (s == Table.ReportActivity.AVSServerId.ToLowerInvariant() || s == "avsservername")
                    {
                        headerNameConverted = "AVSServerId";
                        headerNameFriendly = "AVSServerName";
                    }
                    IExportDataCell cell = ExportDataTableFactory.GetCell(headerNameConverted);
                    cell.CSSStyles.Name = "Header";
                    cell.CSSStyles.Borders.Top = DefaultBorder;
                    cell.CSSStyles.Borders.Left = DefaultBorder;
                    cell.CSSStyles.Borders.Right = DefaultBorder;
                    cell.CSSStyles.Borders.Bottom = DefaultBorder;
                    row.Add(cell);

                    if (headerNameFriendly == "")
                        continue;

                    cell = ExportDataTableFactory.GetCell(headerNameFriendly);
                    cell.CSSStyles.Name = "Header";
                    cell.CSSStyles.Borders.Top = DefaultBorder;
                    cell.CSSStyles.Borders.Left = DefaultBorder;
                    cell.CSSStyles.Borders.Right = DefaultBorder;
                    cell.CSSStyles.Borders.Bottom = DefaultBorder;
                    row.Add(cell);
                }
                return row;
            }
            /// <summary>
            /// Returns rows from the current page first. When the page runs out, it asks the
            /// processor for the next page below the last exported id. It stops on an empty or null
            /// page, or once 10000 rows have been exported. The check happens only between pages,
            /// so the total can pass 10000: a first page of 200 and further pages of 1000 stop
            /// after 10200 rows.
            /// </summary>
            protected override IExportDataRow ReadTableBody()
            {
                IExportDataRow row = null;
                if (_index < _collection.Count)
                {
                    row = ReadTableRow(_collection[_index]);
                    _lastResultId = _collection[_index].Id;
                    _index++;
                    _count++;
                }

                if (row != null)
                    return row;

                if (_count >= 10000)
                    return null; // more than 10000 row exit!
                _collection = _activity.GetNextItems(_lastResultId);
                if (_collection == null || _collection.Count <= 0)
                    return null;

                _index = 0;
                row = ReadTableRow(_collection[_index]);
                _lastResultId = _collection[_index].Id;
                _index++;
                _count++;
                return row;
            }
            private IExportDataRow ReadTableRow(IActivityRawDataItem item)
            {
                IExportDataRow row = Output.NewRow();
                foreach (string headerName in _activity.OutputFields)
                {
                    BuildTableCell(row, item, headerName.ToLowerInvariant());
                }

                return row;
            }


            /// <summary>
            /// Writes the cells for one lower-cased field. Most fields give one number cell or one
            /// text cell. User, survey and server fields first add an extra cell holding the user
            /// GUID or the numeric id, then the name from the data map as the text cell. A field
            /// that matches nothing still gets an empty text cell, so the columns stay aligned with
            /// the header.
            /// </summary>
            private void BuildTableCell(IExportDataRow row, IActivityRawDataItem item, string field)
            {
                int valueInt = 0;
                string valueString = "";
                bool isValueInt = false;
                if (field == Table.ReportActivity.Id.ToLowerInvariant())
                {
                    valueInt = item.Id;
                    isValueInt = true;
                } 
                else if (field == Table.ReportActivity.ParentId.ToLowerInvariant())
                {
                    valueInt = item.ParentId;
                    isValueInt = true;
                }
                else if (field == Table.ReportActivity.QueryId.ToLowerInvariant())
                {
                    valueString = item.QueryId;
                }
                else if (field == Table.ReportActivity.SessionId.ToLowerInvariant())
                {
                    valueString = item.SessionId;
                }
                else if (field == Table.ReportActivity.Action.ToLowerInvariant())
                {
                    valueString = item.Action;
                }

                else if (field == Table.ReportActivity.Request.ToLowerInvariant())
                {
                    valueString = item.Request;
                }
                else if (field == Table.ReportActivity.ResponseMeta.ToLowerInvariant())
                {
                    valueString = item.ResponseMeta;
                }
                else if (field == Table.ReportActivity.ErrorCode.ToLowerInvariant())
                {
                    valueInt = item.ErrorCode;
                    isValueInt = true;
                } 
                else if (field == Table.ReportActivity.EntityId.ToLowerInvariant())
                {
                    valueInt = item.EntityId;
                    isValueInt = true;
                }
                else if (field == Table.ReportActivity.EntityType.ToLowerInvariant())
                {
                    valueString = item.EntityType;
                }
                else if (field == Table.ReportActivity.ServerTimeCreation.ToLowerInvariant())
                {
                    valueString = item.ServerTimeCreation.ToString(DateFormat);
                }
                else if (field == Table.ReportActivity.ClientTimeCreation.ToLowerInvariant())
                {
                    valueString = item.ClientTimeCreation.ToString(DateFormat);
                }
                else if (field == Table.ReportActivity.ElapsedTimeMs.ToLowerInvariant())
                {
                    valueInt = item.ElapsedTimeMs;
                    isValueInt = true;
                }
                else if (field == Table.ReportActivity.AjaxFrameworkVersion.ToLowerInvariant())
                {
                    valueString = item.AjaxFrameworkVersion;
                }
                else if (field == Table.ReportActivity.ServerAPIVersion.ToLowerInvariant())
                {
                    valueString = item.ServerAPIVersion;
                }
                else if (field == Table.ReportActivity.ClientAppName.ToLowerInvariant())
                {
                    valueString = item.ClientAppName;
                }
                else if (field == Table.ReportActivity.ClientAppVersion.ToLowerInvariant())
                {
                    valueString = item.ClientAppVersion;
                }
                else if (field == Table.ReportActivity.HostAppName.ToLowerInvariant())
                {
                    valueString = item.HostAppName;
                }
                else if (field == Table.ReportActivity.HostAppVersion.ToLowerInvariant())
                {
                    valueString = item.HostAppVersion;
                }
                else if (field == Table.ReportActivity.Source.ToLowerInvariant())
                {
                    valueString = item.Source;
                }
                else if (field == Table.ReportActivity.UrlReferrer.ToLowerInvariant())
                {
                    valueString = item.UrlReferrer;
                }
                else if (field == Table.ReportActivity.IPAddress.ToLowerInvariant())
                {
                    valueString = item.IPAddress;
                }
                else if (field == Table.ReportActivity.AuthContext.ToLowerInvariant())
                {
                    valueInt = item.AuthContext;
                    isValueInt = true;
                } 
                else if (field == Table.ReportActivity.UserId.ToLowerInvariant() || field == "username")
                {
                    // Return the GUID instead of the ID of the user
                    IExportDataCell cell1 = CreateNewCell("DataText");
                    // The GUID cell comes first and the name follows as the text cell below,
                    // matching the UserGUID then UserName headers.
                    cell1.Value = Converter.HTMLDecode(_activity.Datamap.GetUserGUID(item.UserId));
                    row.Add(cell1);

                    // Return the Name always
                    valueString = _activity.Datamap.GetUserName(item.UserId);
                }
                else if (field == Table.ReportActivity.SurveyId.ToLowerInvariant() || field == "surveyname")
                {
                    // Return the id of the survey
                    IExportDataCell cell1 = CreateNewCell("DataNumber");
                    cell1.Value = item.SurveyId;
                    row.Add(cell1);

                    // Return the Name always
                    valueString = _activity.Datamap.GetSurveyName(item.SurveyId);
                }
                else if (field == Table.ReportActivity.WebServerId.ToLowerInvariant() || field == "webservername")
                {
                    IExportDataCell cell1 = CreateNewCell("DataNumber");
                    cell1.Value = item.WebServerId;
                    row.Add(cell1);

                    // Return the Name always
                    valueString = _activity.Datamap.GetServerName(item.WebServerId);
                }
                else if (field == Table.ReportActivity.AVSServerId.ToLowerInvariant() || field == "avsservername")
                {
                    IExportDataCell cell1 = CreateNewCell("DataNumber");
                    cell1.Value = item.AVSServerId;
                    row.Add(cell1);

                    // Return the Name always
                    valueString = _activity.Datamap.GetServerName(item.AVSServerId);
                }
                else if (field == Table.ReportActivity.AVSLogId.ToLowerInvariant())
                {
                    valueInt = item.AVSLogId;
                    isValueInt = true;
                }
                if (isValueInt)
                {
                    IExportDataCell cell = CreateNewCell("DataNumber");
                    cell.Value = valueInt;
                    row.Add(cell);
                }
                else
                {
                    IExportDataCell cell = CreateNewCell("DataText");
                    // Text is HTML-decoded for the export and then cut to 30000 characters with a
                    // marker added. A request of 45000 characters becomes its first 30000
                    // characters followed by ~~TRUNCATED~~.
                    string valueToAdd = Converter.HTMLDecode(valueString);

                    // Limit the length of a cell to 30000 characters
                    if (valueToAdd.Length > 30000)
                        valueToAdd = valueToAdd.Substring(0, 30000) + "~~TRUNCATED~~";
                    cell.Value = valueToAdd;

                    row.Add(cell);
                }
            }
        }

        /// <summary>
        /// Manage the conversion from the activity result to the table object
        /// used by the export framework.
        /// </summary>
        private interface IActivityParserToDataTableBase : IExportDataStreamReader
        {
            /// <summary>
            /// The structural table output.
            /// </summary>
            IExportDataTable Output { get; }
        }

        private abstract class ActivityParserToDataTableBase : IActivityParserToDataTableBase
        {
            /// <summary>
            /// Thin solid black border. It goes on all four sides of header cells, and on the left,
            /// right and bottom of data cells made by CreateNewCell.
            /// </summary>
            protected readonly ICSSBorder DefaultBorder;
            private readonly IActivityResultBase _result;
            private bool _hasReadTitle;
            private bool _hasReadTitleBreak;
            private bool _hasReadTableHeader;

            protected abstract IExportDataRow ReadTableHeader();
            protected abstract IExportDataRow ReadTableBody();
            protected ActivityParserToDataTableBase(IActivityResultBase result)
            {
                // The table is created with this parser passed as its reader. The title is taken
                // from the result, which for raw data is the processor's Result set by Execute.
                string pageTitle = string.Format("Page {0}", 1);
                Output = ExportDataTableFactory.GetDataTable(pageTitle, this);
                _result = result;
                Output.Title = _result.Title;
                DefaultBorder = new CSSBorder
                {
                    Size = 1,
                    HexaColor = "#000000",
                    Type = "solid"
                };
            }

            /// <summary>
            /// Marks the title as read. Without a title it also marks the blank separator row as
            /// done, so the header comes straight after.
            /// </summary>
            private IExportDataRow ReadTitle()
            {
                _hasReadTitle = true;
                if (string.IsNullOrEmpty(_result.Title))
                {
                    _hasReadTitleBreak = true;
                    return null;
                }
                IExportDataRow row = Output.NewRow();
                IExportDataCell cell = ExportDataTableFactory.GetCell(_result.Title);
                cell.CSSStyles.Name = "Title";
                cell.CSSStyles.Font.Size = 16;
                cell.CSSStyles.Font.IsBold = true;
                row.Add(cell);
                return row;
            }


            /// <summary>
            /// Neat method allowing easier sub row instantiation
            /// </summary>
            /// <returns>row</returns>
            protected IExportDataRow GetEmptyRow()
            {
                return Output.NewRow();
            }

            /// <summary>
            /// Neat method to factory the column header with
            /// the default ExtendedParser + ExtendedStats CSS settings
            /// </summary>
            /// <param name="styleName">styleName</param>
            /// <returns>cell</returns>
            protected IExportDataCell CreateNewCell(string styleName)
            {
                // Cells start with an empty value, and DataNumber cells are right-aligned. The
                // style name is set only when one is given. These cells get no top border.
                IExportDataCell cell = ExportDataTableFactory.GetCell();
                cell.Value = string.Empty;
                if (styleName != string.Empty)
                {
                    cell.CSSStyles.Name = styleName;
                    if (styleName == "DataNumber")
                        cell.CSSStyles.Font.Align = (int)CSSFont.eHorizontalAlign.Right;
                }
                cell.CSSStyles.Borders.Left = DefaultBorder;
                cell.CSSStyles.Borders.Right = DefaultBorder;
                cell.CSSStyles.Borders.Bottom = DefaultBorder;

                return cell;
            }
            #region IExportDataStreamReader Members

            /// <summary>
            /// Read a row of the table.
            /// </summary>
            /// <returns>A row of the table or null when end of table</returns>
            public IExportDataRow Read()
            {
                // Emits, in order, the title row, a blank row, the header row, and then body rows
                // until ReadTableBody returns null. Each flag makes its step run once. With no
                // title, the first call already returns the header.
                IExportDataRow row = null;

                if (!_hasReadTitle)
                {
                    row = ReadTitle();
                }

                if (row == null && !_hasReadTitleBreak)
                {
                    row = GetEmptyRow();
                    _hasReadTitleBreak = true;
                }

                if (row == null && !_hasReadTableHeader)
                {
                    row = ReadTableHeader();
                    _hasReadTableHeader = true;
                }

                // Once title, break and header are done, every call goes to the body reader, and
                // its null ends the table.
                return row ?? ReadTableBody();
            }

            #endregion
            #region IExportDataTableParser Members

            public IExportDataTable Output { get; private set; }


            #endregion
        }

        private class ActivityStats : ActivityProcessorBase, IActivityStats
        {
            /// <summary>
            /// Pairs the total query with the optional grouped query for one metric type. Both
            /// return IsTotal and ItemId columns, so AddOrUpdateItem can merge their rows into one
            /// collection.
            /// </summary>
            private struct StatsSqlQuery
            {
                public readonly QueryTypeForStatsMetric QueryType;
                public readonly string SqlQueryTotal;
                public readonly string SqlQueryGroupBy;

                public StatsSqlQuery(QueryTypeForStatsMetric queryType, string sqlQueryTotal, string sqlQueryGroupBy) : this()
                {
                    QueryType = queryType;
                    SqlQueryTotal = sqlQueryTotal;
                    SqlQueryGroupBy = sqlQueryGroupBy;
                }
            }

            public ActivityStats(IContext context, IActivityStatsDefinition definition)
                : base(context, definition)
            {
                Definition = definition;
            }
            
            public IActivityStatsDefinition Definition { get; set; }
            
            /// <summary>
            /// Result of the last execution
            /// </summary>
            public IActivityStatsResult Result { get; private set; }
            
            /// <summary>
            /// Builds one query pair per metric type in use, then runs each total query and its
            /// grouped query. Every row is merged into the items, keyed by IsTotal and ItemId. A
            /// main row and a per-session row for the same group value therefore end up in one item
            /// that holds both sets of metrics.
            /// </summary>
            public bool Execute()
            {
                if (Definition == null)
                {
                    LastException = new System.NullReferenceException("Require a non-null activity stats definition ");
                    return false;
                }

                Query query = QueryFactory.GetReportQuery();
                if (query == null)
                {
                    LastException = new System.NullReferenceException("Cannot obtain the connection to the SyvonixVistaReport database");
                    return false;
                }

                IList<StatsSqlQuery> sqlQueries = BuildSqlQueries();
                // A null list means the reason is already in LastException. An empty list means no
                // metric produced a select expression.
                if (sqlQueries == null)
                {
                    return false;
                }
                if (sqlQueries.Count == 0)
                {
                    LastException = new System.Exception("No queries to execute");
                    return false;
                }

                IList<ActivityStatsMetric> metrics = Definition.GetMetrics();
                if (metrics.Count == 0)
                {
                    LastException = new System.Exception("No metric defined. Please specified at least one metric");
                    return false;
                }

                // A new data map is loaded for the items; GetItemName uses it to turn ids into
                // names.
                IActivityStatsItemCollection items = new ActivityStatsItemCollection(Context, Definition, new ActivityDataMap());
                foreach (StatsSqlQuery sqlQueryData in sqlQueries)
                {
                    StatsSqlQuery execSqlQuery = sqlQueryData;
                    IDataReader rdTotal = query.GetReader(execSqlQuery.SqlQueryTotal);
                    if (rdTotal == null)
                    {
                        LastException = new System.Exception("Cannot obtain the datareader while executing the sql query for total ("
                                                             + execSqlQuery.QueryType.ToString() + ")");
                        return false;
                    }
                    // Only the first row is read. An aggregate query without GROUP BY returns
                    // exactly one row, even when no activity row matches.
                    if (rdTotal.Read())
                    {
                        items.AddOrUpdateItem(execSqlQuery.QueryType, metrics, rdTotal);
                    }
                    rdTotal.Close();

                    // Without a grouping there is no grouped query, so the items hold only the
                    // total.
                    if (string.IsNullOrEmpty(execSqlQuery.SqlQueryGroupBy))
                    {
                        continue;
                    }
                    IDataReader rdGroup = query.GetReader(execSqlQuery.SqlQueryGroupBy);
                    if (rdGroup == null)
                    {
                        LastException = new System.Exception("Cannot obtain the datareader while executing the sql query for group ("
                                                             + execSqlQuery.QueryType.ToString() + ")");
                        return false;
                    }
                    while (rdGroup.Read())
                    {
                        items.AddOrUpdateItem(execSqlQuery.QueryType, metrics, rdGroup);
                    }
                    rdGroup.Close();                  
                }

                // The total query returns a row even over no matching activity. An empty
                // collection therefore means that row could not be read for any query type.
                if (items.Count == 0)
                {
                    LastException = new System.Exception("No result");
                    return false;
                }

                Result = new ActivityStatsResult(Context, this, items);
                return true;
            }

            /// <summary>
            /// Query Type = main select from activity
            /// Query Type = second select from activity with query types
            /// </summary>
            /// <returns></returns>
            private IList<StatsSqlQuery> BuildSqlQueries()
            {
                // Metrics are read from the live definition list. Their order becomes the order of
                // the select columns, though values are read back by name.
                IList<ActivityStatsMetric> metrics = Definition.GetMetrics();
                if (metrics.Count == 0)
                {
                    LastException = new System.Exception("No metric defined. Please specified at least one metric");
                    return null;
                }

                int permissionLevel = GetActivityPermissionLevel();
                if (permissionLevel == (int)UserEntitiesExposition.ManagementPermission.Nothing)
                {
                    return null;
                }

                // The where clause is built once and shared by every query, so all metric types
                // see the same filtered rows.
                string sqlWhereClause = GetWhereClause();
                if (string.IsNullOrEmpty(sqlWhereClause) && LastException != null)
                {
                    return null;
                }


                // Group-by strings come in main, outer and inner forms for the two query shapes.
                // With no grouping all three are empty, which suppresses the grouped queries.
                string groupByClause = GetStringForStatGroupBy(StringTypeForStatsGroupBy.GroupByMainQuery, Definition.GroupBy, Datamap);
                string groupByClauseOuter = GetStringForStatGroupBy(StringTypeForStatsGroupBy.GroupByOuterQuery, Definition.GroupBy, Datamap);
                string groupByClauseInner = GetStringForStatGroupBy(StringTypeForStatsGroupBy.GroupByInnerQuery, Definition.GroupBy, Datamap);

                string groupBy = groupByClause != "" ? " GROUP BY " + groupByClause : "";

                string selectValueMain = GetStringForStatGroupBy(StringTypeForStatsGroupBy.SelectMainQuery, Definition.GroupBy, Datamap);
                string selectValueOuter = GetStringForStatGroupBy(StringTypeForStatsGroupBy.SelectOuterQuery, Definition.GroupBy, Datamap);
                string selectValueInner = GetStringForStatGroupBy(StringTypeForStatsGroupBy.SelectInnerQuery, Definition.GroupBy, Datamap);

                // Grouped results are ordered by ItemId. The total query has no ORDER BY because
                // it returns a single row.
                string selectOrder = groupByClauseOuter != "" ? " ORDER BY [ItemId]" : "";
                string selectFields = "";
                string selectFieldsSession = "";
                // Each metric's expression goes to the list for its query type, with a leading
                // comma, because the list follows the IsTotal and ItemId columns. Queries and
                // Users, for example, give ,COUNT([Id]) As Queries,COUNT(DISTINCT ...) As Users.
                foreach (ActivityStatsMetric metric in metrics)
                {
                    string selectFieldStatement = GetStringForStatMetric(StringTypeForStatsMetric.SelectFieldStatement, metric);
                    // Metrics without an expression are skipped, so no empty column is selected.
                    if (string.IsNullOrWhiteSpace(selectFieldStatement))
                    {
                        continue;
                    }

                    QueryTypeForStatsMetric queryTypeForMetric = GetQueryTypeForStatMetric(metric);
                    
                    switch (queryTypeForMetric)
                    {
                        case QueryTypeForStatsMetric.QueriesPerSession:
                            selectFieldsSession += "," + selectFieldStatement;
                            break;
                        default:
                            selectFields += "," + selectFieldStatement;
                            break;
                    }
                }

                

                IList<StatsSqlQuery> sqlQueries = new List<StatsSqlQuery>();
                // Each query type is built only when at least one of its metrics was chosen. A
                // definition with only per-session metrics runs only the nested queries.
                if (selectFields != "")
                {
                    string sqlQueriesWithItems = "";
                    if (groupBy != "")
                    {
                        // Grouped by action with the metric Queries, this gives SELECT 0 As
                        // IsTotal, [action column] As ItemId ,COUNT([Id]) As Queries FROM
                        // [Activity] WHERE (...) GROUP BY [action column] ORDER BY [ItemId].
                        sqlQueriesWithItems = string.Format("SELECT {0} {1} FROM [Activity] {2} {3} {4}",
                                                            string.Format("0 As IsTotal, {0} As ItemId", selectValueMain),
                                                            selectFields, sqlWhereClause, groupBy, selectOrder);
                    }
                    // The total query aggregates all filtered rows into one row, with IsTotal 1
                    // and ItemId Total. The grouped query, when there is one, returns the same
                    // metric columns for each group value, with IsTotal 0.
                    sqlQueries.Add(new StatsSqlQuery(QueryTypeForStatsMetric.Main,
                        string.Format("SELECT {0} {1} FROM [Activity] {2}",
                            string.Format("1 As IsTotal, '{0}' As ItemId", "Total"),
                            selectFields, sqlWhereClause),
                        sqlQueriesWithItems));
                }
                if (selectFieldsSession != "")
                {
                    string sqlQueriesWithItems = "";
                    if (groupBy != "")
                    {
                        // The inner query counts rows per session and group value; the outer query
                        // takes MIN, MAX and AVG of those counts per group value. Suppose session
                        // s1 has 3 rows with action A and 1 with B, and s2 has 5 with A. Action A
                        // gets counts 3 and 5, so min 3, max 5 and average 4. Action B gets 1 for
                        // all three.
                        sqlQueriesWithItems = string.Format(
                            @"SELECT {0} {1} FROM (SELECT Count([ID]) As Counts, {2} FROM [Activity] {3} GROUP BY [SessionId], {4}) As QueriesPerSessions GROUP BY {5} {6}",
                            string.Format("0 As IsTotal, {0} As ItemId", selectValueOuter),
                            selectFieldsSession, selectValueInner, sqlWhereClause, groupByClauseInner, groupByClauseOuter, selectOrder);
                    }
                    sqlQueries.Add(new StatsSqlQuery(
                        QueryTypeForStatsMetric.QueriesPerSession,
                        string.Format(@"SELECT {0} {1} FROM (SELECT Count([ID]) As Counts FROM [Activity] {2} GROUP BY [SessionId]) As QueriesPerSessions",
                                      string.Format("1 As IsTotal, '{0}' As ItemId", "Total"),
                                      selectFieldsSession, sqlWhereClause),
                        sqlQueriesWithItems));
                }
                return sqlQueries;
            }
        }

        private class ActivityStatsDefinition : ActivityDefinitionBase, IActivityStatsDefinition
        {
            /// <summary>
            /// Chosen metrics in the order they were added. This is the column order of the HTML
            /// and export tables, and no metric appears twice.
            /// </summary>
            private readonly IList<ActivityStatsMetric> _metrics = new List<ActivityStatsMetric>();
            public ActivityStatsDefinition()
            {
                GroupBy = ActivityStatsGroupBy.None;
            }

            #region IActivityStatsDefinition Members

            public ActivityStatsGroupBy GroupBy { get; set; }

            public void AddMetric(ActivityStatsMetric metric)
            {
                if (!_metrics.Contains(metric))
                {
                    _metrics.Add(metric);
                }
            }

            public void AddAllMetrics()
            {
                // Adds every enum value in the order Enum.GetValues returns them, skipping metrics
                // already present. Metrics added earlier keep their earlier position.
                IEnumerable<ActivityStatsMetric> metrics = Enum.GetValues(typeof(ActivityStatsMetric)).Cast<ActivityStatsMetric>();
                foreach (ActivityStatsMetric metric in metrics)
                {
                    AddMetric(metric);
                }
            }

            public void RemoveMetric(ActivityStatsMetric metric)
            {
                _metrics.Remove(metric);
            }
            public void RemoveAllMetrics()
            {
                _metrics.Clear();
            }
            /// <summary>
            /// Returns the live list, so Execute, the HTML table and the export parser all see the
            /// same metrics in the same order.
            /// </summary>
            public IList<ActivityStatsMetric> GetMetrics()
            {
                return _metrics;
            }

            #endregion
        }

        private class ActivityStatsItem : IActivityStatsItem
        {
            private readonly IContext _context;
            private readonly IActivityStatsDefinition _definition;
            private readonly ActivityDataMap _datamap;
            /// <summary>
            /// Metric values of this item, merged from the main and per-session queries. A metric
            /// that was never read for the item is absent, not zero.
            /// </summary>
            private readonly IDictionary<ActivityStatsMetric, double> _metricsValue = new Dictionary<ActivityStatsMetric, double>();
            public ActivityStatsItem(IContext context, IActivityStatsDefinition definition, ActivityDataMap datamap)
            {
                // Index stays -1 until the collection's Add sets it from the item's position.
                Index = -1;
                _context = context;
                _definition = definition;
                _datamap = datamap;
            }

            #region IJSONTransformable Members

            /// <summary>
            /// Writes the item name, then each stored metric under its JSON name. Metrics never
            /// read for this item are left out.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("name", GetItemName());
                foreach (ActivityStatsMetric metric in _metricsValue.Keys)
                {
                    string metricName = GetStringForStatMetric(StringTypeForStatsMetric.JSONName, metric);
                    double metricValue = _metricsValue[metric];
                    builder.Append(metricName, metricValue);
                }
                builder.CloseObject();
                return builder.ToString();
            }

            #endregion
            #region IActivityStatsItemBase Members

            public int Index { get; set; }
            public string ItemId { get; set; }
            public bool IsTotal { get; set; }
            /// <summary>
            /// Turns ItemId into a display name for the current grouping. Id groupings map 0 to
            /// Unknown; this covers users outside every group or company in the CASE expressions.
            /// Numeric ids are looked up in the data map, so an unknown id gives an empty name, and
            /// a non-numeric ItemId is shown as it is. Blank action or application values show
            /// Unknown.
            /// </summary>
            public string GetItemName()
            {
                if (IsTotal)
                    return "Total";
                switch (_definition.GroupBy)
                {
                    case ActivityStatsGroupBy.None:
                        return "";
                    case ActivityStatsGroupBy.Survey:
                        if (ItemId == "0")
                            return "Unknown";
                        return MathUsefull.IsNumber(ItemId) ? _datamap.GetSurveyName(Convert.ToInt32(ItemId)) : ItemId;
                    case ActivityStatsGroupBy.Company:
                        if (ItemId == "0")
                            return "Unknown";
                        return MathUsefull.IsNumber(ItemId) ? _datamap.GetCompanyName(Convert.ToInt32(ItemId)) : ItemId;
                    case ActivityStatsGroupBy.UserGroup:
                        if (ItemId == "0")
                            return "Unknown";
                        return MathUsefull.IsNumber(ItemId) ? _datamap.GetGroupName(Convert.ToInt32(ItemId)) : ItemId;
                    case ActivityStatsGroupBy.User:
                        if (ItemId == "0")
                            return "Unknown";
                        return MathUsefull.IsNumber(ItemId) ? _datamap.GetUserName(Convert.ToInt32(ItemId)) : ItemId;
                    case ActivityStatsGroupBy.Action:
                        return !string.IsNullOrWhiteSpace(ItemId) ? ItemId : "Unknown";
                    case ActivityStatsGroupBy.Application:
                        return !string.IsNullOrWhiteSpace(ItemId) ? ItemId : "Unknown";
                    case ActivityStatsGroupBy.AVSServer:
                        if (ItemId == "0")
                            return "Unknown";
                        return MathUsefull.IsNumber(ItemId) ? _datamap.GetServerName(Convert.ToInt32(ItemId)) : ItemId;
                    case ActivityStatsGroupBy.WebServer:
                        if (ItemId == "0")
                            return "Unknown";
                        return
                            MathUsefull.IsNumber(ItemId) ? _datamap.GetServerName(Convert.ToInt32(ItemId)) : ItemId;
                    case ActivityStatsGroupBy.ErrorCode:
                        return ItemId;
                    case ActivityStatsGroupBy.Year:
                        return ItemId;
                    case ActivityStatsGroupBy.Quarter:
                        // Quarter and week numbers get a prefix, so an ItemId of 2 becomes Quarter
                        // 2 or Week 2.
                        return "Quarter " + ItemId;
                    case ActivityStatsGroupBy.Month:
                        int month = MathUsefull.IsNumber(ItemId) ? Convert.ToInt32(ItemId) : 0;
                        // Months 1 to 12 become names in the current culture; month 3 is March in
                        // an English culture. Any other value is shown as it is.
                        return (month > 0 && month < 13) ? CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month) : ItemId;
                    case ActivityStatsGroupBy.Week:
                        return "Week " + ItemId;
                    case ActivityStatsGroupBy.Day:
                        return ItemId;
                    case ActivityStatsGroupBy.Weekday:
                        int day = MathUsefull.IsNumber(ItemId) ? Convert.ToInt32(ItemId) : 0;
                        // A weekday value n maps to DayNames[n - 1], which starts with Sunday.
                        // Values outside 1 to 7 are shown as they are.
                        return (day > 0 && day < 8) ? CultureInfo.CurrentCulture.DateTimeFormat.DayNames[day - 1] : ItemId;
                    case ActivityStatsGroupBy.Hour:
                        return ItemId;
                }
                return ItemId;
            }

            /// <summary>
            /// For a stats of a specified metric, return its value as a double
            /// </summary>
            /// <param name="metric">metric type</param>
            /// <returns>the value of the metric</returns>
            public double this[ActivityStatsMetric metric]
            {
                // Throws KeyNotFoundException for a metric never stored on this item. Callers that
                // read every metric of the definition rely on each item holding all of them.
                get { return _metricsValue[metric]; }
            }

            /// <summary>
            /// Given a list of metric, get read from a datareader the value of the metrics and save
            /// them into the item
            /// </summary>
            /// <param name="queryType">query type</param>
            /// <param name="metrics">QueryMetricType</param>
            /// <param name="record">record</param>
            public void AddMetricsValues(QueryTypeForStatsMetric queryType, IList<ActivityStatsMetric> metrics, IDataReader record)
            {
                // Reads only the metrics of the query type the record came from, so a main row
                // leaves per-session values alone and the other way round. NULL becomes 0.0. A
                // double column is unboxed directly and any other column is unboxed as int, so
                // each metric column must be int or double; COUNT results, for example, take the
                // int path.
                Type doubleType = typeof(Double);
                foreach (ActivityStatsMetric metric in metrics)
                {

                    QueryTypeForStatsMetric queryTypeForMetric = GetQueryTypeForStatMetric(metric);
                    if (queryTypeForMetric != queryType)
                        continue;
                    string fieldName = GetStringForStatMetric(StringTypeForStatsMetric.FieldName, metric);
                    // GetOrdinal throws when the column is missing. The record must therefore
                    // carry every metric of its type, and BuildSqlQueries selects them all
                    // together.
                    int ordinal = record.GetOrdinal(fieldName);
                    Type orginalType = record.GetFieldType(ordinal);
                    double value = 0.0;
                    if (record[fieldName] != DBNull.Value)
                    {
                        value = orginalType != doubleType
                                    ? Convert.ToDouble((int)record[fieldName]) : (double)record[fieldName];
                    }

                    AddMetricValue(metric, value);
                }
            }

            /// <summary>
            /// A value already stored for the metric is replaced. A later row for the same item and
            /// metric therefore overwrites the earlier one.
            /// </summary>
            public void AddMetricValue(ActivityStatsMetric metric, double value)
            {
                if (_metricsValue.ContainsKey(metric))
                {
                    _metricsValue[metric] = value;
                }
                else
                {
                    _metricsValue.Add(metric, value);
                }
            }

            /// <summary>
            /// Writes the name cell, then one cell for each metric of the definition, in definition
            /// order. The background alternates by Index: items 0 and 2 get resp-odd and item 1
            /// gets resp-even. ElapsedTimeAvg is rounded to two decimals, other values use
            /// invariant formatting, and a metric with no value becomes a non-breaking space
            /// entity.
            /// </summary>
            public string ToHTML()
            {
                StringBuilder output = new StringBuilder();
                output.Append("<tr>");

                int maxCounter = _metricsValue.Count;


                IList<ActivityStatsMetric> metrics = _definition.GetMetrics();
                string htmlClassType = "text";

                string name = GetItemName();
                name = String.IsNullOrEmpty(name) ? name : Converter.HTMLEncode(name);
                output.AppendFormat("<th class=\"{1} {2} {3} {4}\"><span>{0}</span></th>", name, htmlClassType, "border-resp-row", "border-quest-col", "resp-odd");

                htmlClassType = "number";
                for (int col = 0; col < metrics.Count; col++)
                {
                    string borderClassName = "border-quest-col";
                    string bgClassType = (Index + 1) % 2 == 0 ? "resp-even" : "resp-odd";

                    if (col == maxCounter - 1)
                    {
                        borderClassName = "border-last-col";
                    }
                    string value = null;
                    ActivityStatsMetric metric = metrics[col];
                    if (_metricsValue.ContainsKey(metric))
                    {
                        value = metric == ActivityStatsMetric.ElapsedTimeAvg ? Math.Round(_metricsValue[metric], 2).ToString(CultureInfo.InvariantCulture) : _metricsValue[metric].ToString(CultureInfo.InvariantCulture);
                    }



                    value = String.IsNullOrEmpty(value) ? "&nbsp;" : Converter.HTMLEncode(value);

                    output.AppendFormat("<td class=\"{1} {2} {3} {4}\"><span>{0}</span></td>", value, htmlClassType, "border-resp-row", borderClassName, bgClassType);
                }

                output.Append("</tr>");
                return output.ToString();
            }
            #endregion
            #region IExtendedListItem Members

            public string UniqueIdentifier
            {
                // Uses the same format as GetFromUniqueIdentifier in the collection. The total row
                // is True_Total and the action open is False_open, so a total and a group with the
                // same ItemId never collide.
                get { return string.Format("{0}_{1}", IsTotal, ItemId); }
            }

            #endregion
        }

        private class ActivityStatsItemCollection : ExtendedListBase<IActivityStatsItem, IActivityStatsItemCollection>, IActivityStatsItemCollection
        {
            private readonly IContext _context;
            private readonly IActivityStatsDefinition _definition;
            private readonly ActivityDataMap _datamap;
            public ActivityStatsItemCollection(IContext context, IActivityStatsDefinition definition, ActivityDataMap datamap)
            {
                _context = context;
                _definition = definition;
                _datamap = datamap;
            }

            #region IJSONTransformable Members
            /// <summary>
            /// Return the items as JSON
            /// </summary>
            /// <returns></returns>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IActivityStatsItem item in this)
                {
                    builder.Append(item.ToJSON());
                }
                return builder.ToString();
            }
            #endregion
            #region IActivityStatsItemCollection Members

            /// <summary>
            /// Finds the item by IsTotal and ItemId, or creates it, then stores this record's
            /// metrics on it. ItemId is read as text, so group value 5 becomes 5 in both query
            /// types and the two rows meet in one item. Add runs for found and new items alike, and
            /// each call refreshes the Index.
            /// </summary>
            public void AddOrUpdateItem(QueryTypeForStatsMetric queryType, IList<ActivityStatsMetric> metrics, IDataReader record)
            {
                string itemId = record["ItemId"].ToString();
                // IsTotal is unboxed as int, matching the literal 0 or 1 that every query selects.
                bool isTotal = ((int)record["IsTotal"]) != 0;
                IActivityStatsItem item = GetFromUniqueIdentifier(isTotal, itemId);
                if (item == null)
                {
                    item = new ActivityStatsItem(_context, _definition, _datamap)
                               {
                                   ItemId = itemId,
                                   IsTotal = isTotal
                               };
                }
                item.AddMetricsValues(queryType, metrics, record);
                Add(item);
            }

            /// <summary>
            /// After the base Add, Index is set from the position the base list reports for the
            /// item's identifier. ToHTML uses this Index to alternate row backgrounds.
            /// </summary>
            public override void Add(IActivityStatsItem item)
            {
                base.Add(item);
                item.Index = GetIndex(item.UniqueIdentifier);
            }

            #endregion
            #region IActivityStatsItemCollection Members

            /// <summary>
            /// Always writes the full table: caption, headers, then one row per item, total
            /// included, in collection order.
            /// </summary>
            public string ToHTML()
            {
                StringBuilder output = new StringBuilder();

                string rootClassName = _definition.TabStyle != null ? " " + _definition.TabStyle.RootClassName : "";
                output.AppendFormat("<table border=\"0\" class=\"{0}{1}\">", "askiatable syvonix-rawdata", rootClassName);
                output.Append(GetHTMLTableHeader());
                output.Append("<tbody>");

                foreach (IActivityStatsItem item in this)
                {
                    output.Append(item.ToHTML());
                }

                output.Append("</tbody>");
                output.Append("</table>");
                return output.ToString();
            }

            private string GetHTMLTableHeader()
            {
                string strTitle = "";
                if (!string.IsNullOrEmpty(_definition.Title))
                {
                    strTitle = "<caption><p>" + _definition.Title + "</p></caption>";
                }

                StringBuilder sbCols = new StringBuilder();
                sbCols.Append("<colgroup>");
                sbCols.AppendFormat("<col class=\"{0}\" />", "table-rawdata-index");

                StringBuilder sbHeaders = new StringBuilder();
                sbHeaders.Append("<thead><tr>");

                // The first header is the grouping label. GetStringForStatGroupBy is called
                // without a data map, which is allowed because the label is returned before the
                // map is needed. With no grouping the label is empty.
                string headerName = GetStringForStatGroupBy(StringTypeForStatsGroupBy.UserFriendlyName, _definition.GroupBy);
                sbHeaders.AppendFormat("<th class=\"{1} {2} {3}\"><span>{0}</span></th>", headerName, "quest-col", "border-inside-row", "border-quest-col");
                sbCols.AppendFormat("<col class=\"{0}\" />", "table-rawdata-value");

                IList<ActivityStatsMetric> metrics = _definition.GetMetrics();
                for (int i = 0; i < metrics.Count; i++)
                {
                    string header = GetStringForStatMetric(StringTypeForStatsMetric.UserFriendlyName, metrics[i]);
                    string borderClassName = i < metrics.Count - 1 ? "border-quest-col" : "border-last-col";
                    sbHeaders.AppendFormat("<th class=\"{1} {2} {3}\"><span>{0}</span></th>", header, "quest-col", "border-inside-row", borderClassName);
                    sbCols.AppendFormat("<col class=\"{0}\" />", "table-rawdata-value");
                }
                sbCols.Append("</colgroup>");
                sbHeaders.Append("</tr></thead>");

                return strTitle + sbCols + sbHeaders;
            }

            public IActivityStatsItem GetFromUniqueIdentifier(bool isTotal, string itemId)
            {
                // Builds the same key format as UniqueIdentifier: the bool as True or False, an
                // underscore, then the item id.
                return GetFromUniqueIdentifier(string.Format("{0}_{1}", isTotal, itemId));
            }
            #endregion
        }

        /// <summary>
        /// Result of the activity stats
        /// </summary>
        private class ActivityStatsResult : IActivityStatsResult
        {
            private readonly IContext _context;
            private readonly IActivityStatsItemCollection _items;
            private readonly IActivityStats _activityStats;
            public ActivityStatsResult(IContext context, IActivityStats activityStats, IActivityStatsItemCollection items)
            {
                _context = context;
                _activityStats = activityStats;
                _items = items;
                // The title is copied at construction, so renaming the definition later does not
                // change this result.
                Title = _activityStats.Definition.Title;
            }
            #region IActivityStatsResult Members

            public string Title { get; private set; }


            #region IActivityStatsResult Members

            private string GetJSONOutput(string formattedResult, bool jsonEscape = true)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                if (!String.IsNullOrEmpty(Title))
                {
                    builder.Append("title", Title);
                }
                builder.Append("items", formattedResult, jsonEscape);
                builder.CloseObject();
                return builder.ToString();
            }
            #endregion

            /// <summary>
            /// The items already produce JSON, so they are appended without escaping. ResultToHTML
            /// keeps the default and embeds the table as a string.
            /// </summary>
            public string ResultToJSON()
            {
                return GetJSONOutput(_items.ToJSON(), false);
            }

            public string ResultToHTML()
            {
                return GetJSONOutput(_items.ToHTML());
            }
            /// <summary>
            /// Convert the result into a table that can be exported
            /// </summary>
            public IExportDataTable ResultToDataTable()
            {
                // Each call builds a new parser. It reads the stored items and runs no further
                // queries.
                ActivityStatsResultParserToDataTable parserToTable = new ActivityStatsResultParserToDataTable(_activityStats, _items);
                return parserToTable.Output;
            }
            #endregion
        }

        private class ActivityStatsResultParserToDataTable : ActivityParserToDataTableBase
        {
            private readonly IActivityStats _activityStats;
            private readonly IActivityStatsItemCollection _items;
            private readonly IList<ActivityStatsMetric> _metrics;
            private int _index;
            public ActivityStatsResultParserToDataTable(IActivityStats activityStats, IActivityStatsItemCollection items) : base(activityStats.Result)
            {
                _activityStats = activityStats;
                _items = items;
                // Metrics are captured from the definition at construction. They fix the column
                // order of both the header and the rows.
                _metrics = _activityStats.Definition.GetMetrics();
            }
            /// <summary>
            /// Read the first row of the table: usually the name of colums
            /// </summary>
            /// <returns>the first row of the table or null if no row</returns>
            protected override IExportDataRow ReadTableHeader()
            {
                // The header is the grouping label followed by one label per metric, matching the
                // cells ReadTableRow writes.
                IExportDataRow row = Output.NewRow();
                string groupByName = GetStringForStatGroupBy(StringTypeForStatsGroupBy.UserFriendlyName, _activityStats.Definition.GroupBy);
                IExportDataCell cell = ExportDataTableFactory.GetCell(groupByName);
                cell.CSSStyles.Name = "Header";
                cell.CSSStyles.Borders.Top = DefaultBorder;
                cell.CSSStyles.Borders.Left = DefaultBorder;
                cell.CSSStyles.Borders.Right = DefaultBorder;
                cell.CSSStyles.Borders.Bottom = DefaultBorder;
                row.Add(cell);

                foreach (ActivityStatsMetric metric in _metrics)
                {
                    string colHeaderName = GetStringForStatMetric(StringTypeForStatsMetric.UserFriendlyName, metric);
                    cell = ExportDataTableFactory.GetCell(colHeaderName);
                    cell.CSSStyles.Name = "Header";
                    cell.CSSStyles.Borders.Top = DefaultBorder;
                    cell.CSSStyles.Borders.Left = DefaultBorder;
                    cell.CSSStyles.Borders.Right = DefaultBorder;
                    cell.CSSStyles.Borders.Bottom = DefaultBorder;
                    row.Add(cell);
                }
                return row;
            }
            protected override IExportDataRow ReadTableBody()
            {
                // Rows come straight from the collection with no further queries, and the table
                // ends after the last item.
                if (_index >= _items.Count)
                    return null;


                IExportDataRow row = ReadTableRow(_items[_index]);

                _index++;

                return row;
            }
            private IExportDataRow ReadTableRow(IActivityStatsItem statItem)
            {

                IExportDataRow row = Output.NewRow();

                // First column is always label
                IExportDataCell cell = CreateNewCell("DataText");
                // The item name is HTML-decoded and cut to 30000 characters plus a marker, the
                // same limit used for raw data text cells.
                string value = Converter.HTMLDecode(statItem.GetItemName());

                // Limit the length of a cell to 30000 characters
                if (value.Length > 30000)
                    value = value.Substring(0, 30000) + "~~TRUNCATED~~";
                cell.Value = value;


                row.Add(cell);

                foreach (ActivityStatsMetric metric in _metrics)
                {
                    cell = CreateNewCell("DataNumber");
                    // The indexer throws for a metric missing on the item, so every exported item
                    // must hold all metrics of the definition.
                    cell.Value = statItem[metric];
                    row.Add(cell);
                }

                return row;
            }
        }

        /// <summary>
        /// Read-only view of one activity row as the output code uses it. ToHTML gives one table
        /// row in output-field order.
        /// </summary>
        private interface IActivityRawDataItem : IJSONTransformable
        {
            int Id { get; }
            int ParentId { get; }
            string QueryId { get; }
            string Source { get; }
            string Action { get; }
            string Request { get; }
            string ResponseMeta { get; }
            int ErrorCode { get; }
            string EntityType { get; }
            int EntityId { get; }
            DateTimeOffset ClientTimeCreation { get; }
            DateTimeOffset ServerTimeCreation { get; }
            int ElapsedTimeMs { get; }
            string SessionId { get; }
            string ClientAppName { get; }
            string ClientAppVersion { get; }
            string AjaxFrameworkVersion { get; }
            string HostAppName { get; }
            string HostAppVersion { get; }
            string ServerAPIVersion { get; }
            string UrlReferrer { get; }
            string IPAddress { get; }
            int AVSLogId { get; }
            int AuthContext { get; }
            int SurveyId { get; }
            int UserId { get; }
            int WebServerId { get; }
            int AVSServerId { get; }
            string ToHTML();
        }

        private interface IActivityRawDataItemCollection : IBasicList<IActivityRawDataItem>, ICollectionBase, IJSONTransformable
        {
            string ToHTML();
        }

        /// <summary>
        /// Index, ItemId and IsTotal are settable so the collection can fill them when it creates
        /// or adds an item. AddMetricsValues and AddMetricValue fill the metric values the indexer
        /// reads.
        /// </summary>
        private interface IActivityStatsItem : IJSONTransformable, IExtendedListItem
        {
            int Index { get; set; }
            string ItemId { get; set; }
            bool IsTotal { get; set; }
            string GetItemName();
            double this[ActivityStatsMetric metric] { get; }
            void AddMetricsValues(QueryTypeForStatsMetric queryType, IList<ActivityStatsMetric> metrics, IDataReader record);
            void AddMetricValue(ActivityStatsMetric metric, double value);
            string ToHTML();
        }

        /// <summary>
        /// Adds merging of query rows by IsTotal and ItemId and lookup by that same pair to the
        /// extended list.
        /// </summary>
        private interface IActivityStatsItemCollection : IExtendedList<IActivityStatsItem, IActivityStatsItemCollection>, IBasicList<IActivityStatsItem>, ICollectionBase, IJSONTransformable
        {
            void AddOrUpdateItem(QueryTypeForStatsMetric queryType, IList<ActivityStatsMetric> metrics, IDataReader record);
            string ToHTML();
            IActivityStatsItem GetFromUniqueIdentifier(bool isTotal, string itemId);
        }
        
        #endregion
    }
}
