namespace VelsaTix.Process
{
  using System;

  /// <summary>
  /// Runs an external program. IsSingleInstance allows only one copy per machine, and
  /// IsKillPreviousInstance ends an older copy first. Start returns false on failure and sets
  /// LastException. OnStateChange fires on each state change.
  /// </summary>
  public interface IProcess
  {
    /// <summary>
    /// Gets or sets the file path.
    /// </summary>
    /// <value>The file path.</value>
    string FilePath { get; set; }


    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    /// <value>The parameters.</value>
    string Parameters { get; set; }

    /// <summary>
    /// Gets the state of the process.
    /// </summary>
    /// <value>The state.</value>
    eProcessState State { get; }
  
    /// <summary>
    /// Gets or sets the timeout.
    /// </summary>
    /// <value>The timeout.</value>
    double TimeOut { get; set; }
  
    /// <summary>
    /// Gets or sets a value indicating whether [is wait].
    /// </summary>
    /// <value><c>true</c> if [is wait]; otherwise, <c>false</c>.</value>
    bool IsWait { get; set; }
  

    /// <summary>
    /// Gets or sets a value indicating whether this instance can sleep or not.
    /// </summary>
    /// <value><c>true</c> if this instance is sleep allowed; otherwise, <c>false</c>.</value>
    bool IsAllowToSleep { get; set; }
  
    /// <summary>
    /// Gets or sets the timeout of sleeping.
    /// </summary>
    /// <value>The timeout of sleeping.</value>
    double TimeOutOfSleeping { get; set; }
  
    /// <summary>
    /// Gets or sets a value indicating whether only one instance can been run on the same machine
    /// </summary>
    /// <value><c>true</c> if this instance is single instance; otherwise, <c>false</c>.</value>
    bool IsSingleInstance { get;  set; }
  
    /// <summary>
    /// Gets or sets a value indicating whether this instance is to kill previous instance.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is kill previous instance; otherwise, <c>false</c>.
    /// </value>
    bool IsKillPreviousInstance { get;  set; }

    /// <summary>
    /// Gets the last exception.
    /// </summary>
    /// <value>The last exception.</value>
    Exception LastException { get; }
    
    /// <summary>
    /// Gets the CPU usage (%).
    /// </summary>
    /// <returns></returns>
    int GetCpuUsage();
    
    /// <summary>
    /// Gets the memory usage.
    /// </summary>
    /// <returns></returns>
    long GetMemUsage();

    /// <summary>
    /// Gets the memory usage.
    /// </summary>
    /// <returns></returns>
    long GetPeakMemUsage();

    /// <summary>
    /// Starts the process.
    /// </summary>
    /// <returns></returns>
    bool Start();

    /// <summary>
    /// Stops the process.
    /// </summary>
    void Stop();


    /// <summary>
    /// Occurs when changing the state [of process].
    /// </summary>
    event EventHandler OnStateChange;
  
    /// <summary>
    /// Occurs when an exception is raised.
    /// </summary>
    event EventHandler OnException;
  }

  /// <summary>
  /// Process that is watched over. IsAttachedOnExisting connects to an instance that is already
  /// running instead of starting a new one. Restart stops and then starts the process again.
  /// </summary>
  public interface IProcessListener : IProcess
  {
    /// <summary>
    /// Gets or sets a value indicating whether this instance is automatically start.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is automatically start; otherwise, <c>false</c>.
    /// </value>
    bool IsAutoStart { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is attached on existing instance 
    /// of the wished process (ie. only one instance of process is allowed on the machine).
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is attached on existing; otherwise, <c>false</c>.
    /// </value>
    bool IsAttachedOnExisting { get; set; }

    
    /// <summary>
    /// Restarts this instance.
    /// </summary>
    /// <returns></returns>
    bool Restart();

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <returns></returns>
    string GetXmlState();
  }
}
