namespace VelsaTix.Process
{
  using System;
  using Core;
  using DataAccessLayer;
  using Survey;

  /// <summary>
  /// Scheduled task. Type selects the executing class by reflection, as described on eTaskType.
  /// SuccessTaskId and FailTaskId chain the next task; 0 means none is chained. LastExecution and
  /// NextExecution are doubles set by the scheduler. EmailId only matters for SendEmail, and
  /// ProgramPath with Parameters only for StartProgram.
  /// </summary>
  public interface ITask : IDbObject, IExceptionnable, IMd5
  {
    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>The type.</value>
    eTaskType Type { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    string Description { get; set; }

    /// <summary>
    /// Gets or sets the periodicity.
    /// </summary>
    /// <value>The periodicity.</value>
    ITaskPeriodicity Periodicity { get; set; }

    /// <summary>
    /// Gets or sets the survey id.
    /// </summary>
    /// <value>The survey id.</value>
    int SurveyId { get; set; }

    /// <summary>
    /// Gets or sets the email id (if mailing task).
    /// </summary>
    /// <value>The email id.</value>
    int EmailId { get; set; }

    /// <summary>
    /// Gets the last execution (read only).
    /// </summary>
    /// <value>The last execution.</value>
    double LastExecution { get; }

    /// <summary>
    /// Gets the next execution (read only).
    /// </summary>
    /// <value>The next execution.</value>
    double NextExecution { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is running.
    /// </summary>
    /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
    bool IsRunning { get; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is disabled (set to true to disable execution).
    /// </summary>
    /// <value><c>true</c> if this instance is disabled; otherwise, <c>false</c>.</value>
    bool IsDisabled { get; set; }

    /// <summary>
    /// Defines path of program to execute
    /// </summary>
    /// <value>The path of program to execute.</value>
    string ProgramPath { get; set; }

    /// <summary>
    /// Defines the parameters of program to execute
    /// </summary>
    /// <value>The parameters of program to execute.</value>
    string Parameters { get; set; }

    /// <summary>
    /// Gets or sets the type of the inversion.
    /// </summary>
    /// <value>The type of the inversion.</value>
    eInversionType InversionType { get; set; }

    /// <summary>
    /// Gets or sets the timeout.
    /// </summary>
    /// <value>The timeout.</value>
    int Timeout { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to wait.
    /// </summary>
    /// <value><c>true</c> to wait; otherwise, <c>false</c>.</value>
    bool Wait { get; set; }

    /// <summary>
    /// Gets or sets the success task id.
    /// </summary>
    /// <value>The success task id.</value>
    int SuccessTaskId { get; set; }

    /// <summary>
    /// Gets or sets the fail task id.
    /// </summary>
    /// <value>The fail task id.</value>
    int FailTaskId { get; set; }

    /// <summary>
    /// Gets the report.
    /// </summary>
    /// <value>The report.</value>
    ITaskReport Report { get; }

    /// <summary>
    /// Determines whether this instance is resuming.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance is resuming; otherwise, <c>false</c>.
    /// </returns>
    bool IsResuming();

    /// <summary>
    /// Executes this instance.
    /// </summary>
    /// <returns></returns>
    ITaskReport Execute();

    /// <summary>
    /// Occurs on started a task (read only).
    /// </summary>
    event TaskEventHandler OnStart;

    /// <summary>
    /// Occurs on stopped a task (read only).
    /// </summary>
    event TaskEventHandler OnStop;

    /// <summary>
    /// Occurs on succeed a task (read only).
    /// </summary>
    event TaskEventHandler OnSuccess;

    /// <summary>
    /// Occurs on error (read only).
    /// </summary>
    event TaskEventHandler OnError;

    /// <summary>
    /// Occurs when a message need to be returned to whoever.
    /// </summary>
    event TaskMessageEvent OnMessage;
  }

  /// <summary>
  /// When the task runs. Frequence decides which of Day, WeekDay, Hour and Minute are used.
  /// </summary>
  public interface ITaskPeriodicity : IXmlTransformable
  {
    /// <summary>
    /// Gets or sets the frequence.
    /// </summary>
    /// <value>The frequence.</value>
    eTaskFrequence Frequence { get; set; }

    /// <summary>
    /// Gets or sets the day.
    /// </summary>
    /// <value>The day.</value>
    int Day { get; set; }

    /// <summary>
    /// Gets or sets the week day.
    /// </summary>
    /// <value>The week day.</value>
    int WeekDay { get; set; }

    /// <summary>
    /// Gets or sets the hour.
    /// </summary>
    /// <value>The hour.</value>
    int Hour { get; set; }

    /// <summary>
    /// Gets or sets the minute.
    /// </summary>
    /// <value>The minute.</value>
    int Minute { get; set; }
  }

  /// <summary>
  /// Outcome of one run. Duration is derived from StartedAt and FinishAt. SetStatus records the
  /// exception when the run fails.
  /// </summary>
  public interface ITaskReport : IExceptionnable
  {
    /// <summary>
    /// Gets the task.
    /// </summary>
    /// <value>The task.</value>
    ITask Task { get; }

    /// <summary>
    /// Gets the started at.
    /// </summary>
    /// <value>The started at.</value>
    DateTime StartedAt { get; }

    /// <summary>
    /// Gets the finish at.
    /// </summary>
    /// <value>The finish at.</value>
    DateTime FinishAt { get; }

    /// <summary>
    /// Gets the duration.
    /// </summary>
    /// <value>The duration.</value>
    long Duration { get; }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <value>The status.</value>
    eTaskStatus Status { get; }

    /// <summary>
    /// Sets the status of report.
    /// </summary>
    /// <param name="status">The status.</param>
    /// <param name="ex">The execption.</param>
    void SetStatus(eTaskStatus status, Exception ex);
  }

  /// <summary>
  /// Runs tasks and passes their events on to subscribers.
  /// </summary>
  public interface ITasksPool
  {
    /// <summary>
    /// Starts the pool.
    /// </summary>
    void StartPool();

    /// <summary>
    /// Stops the pool.
    /// </summary>
    void StopPool();

    /// <summary>
    /// Starts the task.
    /// </summary>
    /// <param name="task">The task.</param>
    void StartTask(ITask task);

    /// <summary>
    /// Occurs when [on start].
    /// </summary>
    event TaskEventHandler OnStart;

    /// <summary>
    /// Occurs when [on stop].
    /// </summary>
    event TaskEventHandler OnStop;

    /// <summary>
    /// Occurs when [on error].
    /// </summary>
    event TaskEventHandler OnError;

    /// <summary>
    /// Occurs when [on success].
    /// </summary>
    event TaskEventHandler OnSuccess;

    /// <summary>
    /// Occurs when [on message].
    /// </summary>
    event TaskMessageEvent OnMessage;
  }

  /// <param name="task">The task.</param>
  public delegate void TaskEventHandler(ITask task);

  /// <param name="task">The task.</param>
  /// <param name="message">The message.</param>
  public delegate void TaskMessageEvent(ITask task, string message);
}
