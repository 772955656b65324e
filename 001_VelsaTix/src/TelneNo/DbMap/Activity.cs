/*
 * String constants naming the Activity table and its entries, so data-access code can use shared
 * names instead of repeated literals. Each value is spelled exactly like its member name.
 * TableName names the table; every other constant is one of the Activity entries, from Id through
 * AVSServerId.
 */
using System;

namespace TelneNo.DbMap
{
  public static class Activity
  {
    /// <summary>
    /// These are const, so their values are copied into calling assemblies at compile time;
    /// changing a value here takes effect elsewhere only after those assemblies are rebuilt.
    /// </summary>
    public const string TableName = @"Activity";
    public const string Id = @"Id";
    public const string ParentId = @"ParentId";
    public const string QueryId = @"QueryId";
    public const string Source = @"Source";
    public const string Action = @"Action";
    public const string Request = @"Request";
    public const string ResponseMeta = @"ResponseMeta";
    public const string ErrorCode = @"ErrorCode";
    public const string EntityType = @"EntityType";
    public const string EntityId = @"EntityId";
    public const string ClientTimeCreation = @"ClientTimeCreation";
    public const string ServerTimeCreation = @"ServerTimeCreation";
    public const string ElapsedTimeMs = @"ElapsedTimeMs";
    public const string SessionId = @"SessionId";
    public const string ClientAppName = @"ClientAppName";
    public const string ClientAppVersion = @"ClientAppVersion";
    public const string AjaxFrameworkVersion = @"AjaxFrameworkVersion";
    public const string HostAppName = @"HostAppName";
    public const string HostAppVersion = @"HostAppVersion";
    public const string ServerAPIVersion = @"ServerAPIVersion";
    public const string UrlReferrer = @"UrlReferrer";
    public const string IPAddress = @"IPAddress";
    public const string AVSLogId = @"AVSLogId";
    public const string AuthContext = @"AuthContext";
    public const string SurveyId = @"SurveyId";
    public const string UserId = @"UserId";
    public const string WebServerId = @"WebServerId";
    public const string AVSServerId = @"AVSServerId";
  }
}
