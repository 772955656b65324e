using System;
using MelveZo;
using EvroZo;
using LorreLio;
using TelneNo;
using DalnoVia;
using EvnoTec;
using System.Net.Mail;
using DorreVan;
using WeldeTra;

namespace SyneTro
{
  /// <summary>
  /// Starts at 1, so a status of 0 matches none of these values.
  /// </summary>
  public enum eTaskStatus
  {
    /// <summary>
    /// Note that the numbers skip 1, 2 and 5. Stored values depend on the numbers as written.
    /// </summary>
    Success = 1,
    Fail = 2,
    AlreadyRunning = 3
  }

  /// <summary>
  /// Valid tasks
  /// </summary>
  public enum eTaskType
  {
    /// <summary>
    /// No specific task, it is used when we need to be able to create empty task.
    /// </summary>
    None = 0,
    /// <summary>
    /// Newsletter campaign, the campaign was made with Syvonix Admin
    /// </summary>
    SendEmail = 3,
    /// <summary>
    /// Start any programs
    /// </summary>
    StartProgram = 4,
    /// <summary>
    /// Reload a survey without resetting stats of the dashboard
    /// </summary>
    ReloadSurvey = 6,
    /// <summary>
    /// Delete all files form \Temp and \Cache directories
    /// </summary>
    EmptyRecycleBin = 7,
    /// <summary>
    /// Invert and/or reload a survey without resetting stats of the dashboard
    /// </summary>
    InvertAndReload = 8,
    /// <summary>
    /// Invert a survey (CATI only)
    /// </summary>
    GenerateSurveyStructure = 9
  }

  /// <summary>
  /// Object Replying to a Task returned by a Task
  /// </summary>
  public interface ITaskReport : IExceptionnable
  {
    /// <summary>
    /// One report is produced per execution. Duration is given in seconds and is the time between
    /// StartedAt and FinishAt.
    /// </summary>
    ITask Task { get;}
    DateTime StartedAt { get;}
    DateTime FinishAt { get;}

    /// <summary>
    /// Duration of the task
    /// </summary>
    ///<value>Duration in Second</value>
    long Duration { get;}
    eTaskStatus Status { get;}

  }

  /// <summary>
  /// Exported and new Interface of a task which will be hybrided by the concrete task definition 
  /// which is in xml tags. Hence when we load the task then the specific definition will be typed
  /// into the generic interface
  /// </summary>
  public interface ITask : IDbObject
  {
    /// <summary>
    /// Get the type of the task
    /// </summary>
    eTaskType Type
    {
      get;
      set;
    }

    /// <summary>
    /// Description of the Task
    /// </summary>
    string Description
    {
      get;
      set;

    }

    /// <summary>
    /// Holds the schedule from which NextExecution is derived.
    /// </summary>
    ITaskPeriodicity Periodicity
    {
      get;
      set;
    }

    /// <summary>
    /// The Secondary ID of the Task
    /// </summary>
    int SurveyId
    {
      set;
      get;
    }

    /// <summary>
    /// Email ID for the Task in the event that the task requires to send out an Email
    /// </summary>
    int EmailId
    {
      set;
      get;
    }

    /// <summary>
    /// Get the last execution of the task
    /// </summary>
    double LastExecution
    {
      get;
    }

    /// <summary>
    /// Get the next execution scheduled
    /// </summary>
    double NextExecution
    {
      get;
    }

    /// <summary>
    /// Flag if the task is running the default should always be false
    /// </summary>
    bool IsRunning
    {
      get;
    }

    /// <summary>
    /// Flag is the task is disabled
    /// </summary>
    bool IsDisabled
    {
      get;
      set;
    }

    #region Start a program Task

    /// <summary>
    /// The members from here to FailTaskId apply only to StartProgram tasks.
    /// </summary>
    string ProgramPath
    {
      set;
      get;
    }

    string Parameters
    {
      set;
      get;
    }

    int Timeout
    {
      set;
      get;
    }

    /// <summary>
    /// When set, the task waits for the program to finish, up to Timeout, before success or failure
    /// is decided.
    /// </summary>
    bool Wait
    {
      set;
      get;
    }

    /// <summary>
    /// These point to the tasks to run after success or after failure.
    /// </summary>
    int SuccessTaskId
    {
      set;
      get;
    }

    int FailTaskId
    {
      set;
      get;
    }

    #endregion
    
    #region TaskExecution

    /// <summary>
    /// Last report of the job when it has exceuted
    /// </summary>
    ITaskReport Report
    {
      get;
    }

    /// <summary>
    /// Flag if the service has crashed now it is time for resuming the task
    /// </summary>
    /// <returns>Returns true if a task has been resumed</returns>
    bool IsResuming();


    /// <summary>
    /// Executes the task in a thread mode
    /// </summary>
    /// <returns>Return a task replying object</returns>
    ITaskReport Execute();

    /// <summary>
    /// Id of the thread that runs (or last ran) the task, 0 before it runs
    /// </summary>
    int ThreadId
    {
      get;
    }

    #endregion
    #region TaskEvents

    /// <summary>
    /// Occurs before the Excute method will be called
    /// </summary>
    event TaskEventHandler OnStart;

    /// <summary>
    /// Occurs after the execute method, the task has ran successfully
    /// </summary>
    event TaskEventHandler OnStop;

    /// <summary>
    /// Occurs when the Execute method has returned Success
    /// </summary>
    event TaskEventHandler OnSuccess;

    /// <summary>
    /// Occurs when the Execute method failed
    /// </summary>
    event TaskEventHandler OnError;

    #endregion
  }



}
