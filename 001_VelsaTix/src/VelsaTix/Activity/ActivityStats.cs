using System;
using VelsaTix.Core;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Activity
{
    /// <summary>
    /// Counts occupy 1 to 9, elapsed-time figures 100 to 102 and per-session figures 150 to 152;
    /// keep new values within their band.
    /// </summary>
    public enum ActivityStatsMetric
    {
        Queries                     = 1,
        Success                     = 2,
        Errors                      = 3,
        Users                       = 4,
        Surveys                     = 5,
        AVSServers                  = 6,
        WebServers                  = 7,
        Applications                = 8,
        Sessions                    = 9,
        ElapsedTimeMin              = 100,
        ElapsedTimeMax              = 101,
        ElapsedTimeAvg              = 102,
        QueriesPerSessionMin        = 150,
        QueriesPerSessionMax        = 151,
        QueriesPerSessionAvg        = 152
    }

    /// <summary>
    /// Entity groupings share their numbers with ActivityFilter (User = 1 up to ErrorCode = 9);
    /// time buckets start at 201.
    /// </summary>
    public enum ActivityStatsGroupBy
    {
        None                        = 0,
        User                        = 1,
        UserGroup                   = 2,
        Company                     = 3,
        Survey                      = 4,
        Action                      = 5,
        Application                 = 6,
        AVSServer                   = 7,
        WebServer                   = 8,
        ErrorCode                   = 9,
        Year                        = 201,
        Quarter                     = 202,
        Month                       = 203,
        Week                        = 204,
        Day                         = 205,
        Weekday                     = 206,
        Hour                        = 207,
    }

    /// <summary>
    /// Set Definition, call Execute, then read Result; failures are reported through
    /// IExceptionnable.
    /// </summary>
    public interface IActivityStats : IExceptionnable
    {
        IActivityStatsDefinition    Definition { get; set; }
        IActivityStatsResult        Result { get; }

        bool                        Execute();
    }

    /// <summary>
    /// The result of IActivityStats.Execute: the stats items as JSON, HTML or an export table.
    /// </summary>
    public interface IActivityStatsResult : IActivityResultBase
    {
    }
}
