/*
 * Describes a stored task. It holds a type, program path, parameters, survey and email ids, and a
 * Periodicity, plus the ids of follow-up tasks for success and for failure. Execute returns an
 * ITaskReport, and the task's lifecycle is signalled through five events.
 */
using System;
using MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.WeldeTra;

namespace VelsaTix.SyneTro
{
    /// <summary>
    /// Both delegates pass the task itself, so one handler can serve several tasks; ITasksPool
    /// declares its events with these same two types.
    /// </summary>
    public delegate void TaskEventHandler (ITask task);
    public delegate void TaskMessageEvent (ITask task, string message);

    public interface ITask : IDbObject, IExceptionnable, IMD5
    {
	    eTaskType Type { get; set; }
	    string Description { get; set; }
	    ITaskPeriodicity Periodicity { get; set; }
	    int SurveyId { get; set; }
	    int EmailId { get; set; }
	    /// <summary>
	    /// Both execution times are plain read-only doubles, and this interface sets no unit for
	    /// them.
	    /// </summary>
	    double LastExecution { get; }
	    double NextExecution { get; }
	    bool IsRunning { get; }
        bool IsDisabled { get; set; }
        string ProgramPath { get; set; }
        string Parameters { get; set; }        
        eInversionType InversionType { get; set; }  
        int Timeout { get; set; }  
        bool Wait { get; set; }  
        int SuccessTaskId { get; set; }
        int FailTaskId { get; set; }
        [System.CLSCompliant(false)]
        ITaskReport Report { get; }

        bool IsResuming();
        ITaskReport Execute();

        event TaskEventHandler OnStart;
        event TaskEventHandler OnStop;
        event TaskEventHandler OnSuccess;
        event TaskEventHandler OnError;

        event TaskMessageEvent OnMessage;        
    }
}
