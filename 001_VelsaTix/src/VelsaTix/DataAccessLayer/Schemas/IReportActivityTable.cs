/*
 * Column names of an activity log row: the request, response metadata, error code and timing, the
 * entity touched, and the client, host, server and session details of the caller.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IReportActivityTable : ITableSchemaBase
    {
        string Id { get; }
        string ParentId { get; }
        string QueryId {get; }
        string Source {get; }
        string Action {get; }
        string Request {get; }
        string ResponseMeta {get; }
        string ErrorCode {get; }
        string EntityType {get; }
        string EntityId {get; }
        /// <summary>
        /// Creation time is stored twice, once from the client and once from the server, next to
        /// ElapsedTimeMs.
        /// </summary>
        string ClientTimeCreation {get; }
        string ServerTimeCreation {get; }
        string ElapsedTimeMs {get; }
        string SessionId {get; }
        string ClientAppName {get; }
        string ClientAppVersion {get; }
        string AjaxFrameworkVersion {get; }
        string HostAppName {get; }
        string HostAppVersion {get; }
        string ServerAPIVersion {get; }
        string UrlReferrer {get; }
        string IPAddress {get; }
        string AVSLogId {get; }
        string AuthContext {get; }
        string SurveyId {get; }
        string UserId {get; }
        string WebServerId {get; }
        string AVSServerId {get; }
    }
}
