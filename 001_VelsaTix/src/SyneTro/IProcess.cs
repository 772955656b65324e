/*
 * Controls a launched program: its path and parameters, a timeout, wait and sleep settings,
 * single-instance and kill-previous options, Start and Stop, CPU and memory readings, the last
 * exception, and events raised on state change and on exception.
 */
using System;

namespace SyneTro
{
    public interface IProcess
    {
        string FilePath { get; set;}
        string Parameters { get; set;}
        eProcessState State { get;}
        double TimeOut { get; set;}
        bool IsWait { get; set; }
        bool IsAllowToSleep { get; set; }
        double TimeOutOfSleeping { get; set; }
        bool IsSingleInstance { set;get;}
        bool IsKillPreviousInstance { set;get;}
        int GetCpuUsage();
        long GetMemUsage();
        long GetPeakMemUsage();
        bool Start();
        void Stop();
        Exception LastException { get; }
        event EventHandler OnStateChange;
        event EventHandler OnException;
    }
}
