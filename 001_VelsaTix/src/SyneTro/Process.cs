/*
 * Launches an external program and supervises it with a 500 ms timer. Start runs a fixed sequence:
 * check the file path, optionally deal with running instances of the same name, reset the
 * countdowns, start the timer, create, configure and launch the process, then optionally block
 * until it ends or the wait timeout runs out. Each tick samples CPU usage, counts down the wait
 * timeout and, when sleeping is not allowed, kills the process after a stretch of zero CPU.
 * Failures go to LastException and OnException rather than being thrown.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace SyneTro
{
	public class Process : IProcess
	{
		#region Private Const

		/// <summary>
		/// -1 means wait without limit; the checks compare against it exactly.
		/// </summary>
		private const double INFINITE_WAIT_TIME_OUT = -1;
		/// <summary>
		/// Milliseconds, like the timer interval they are decremented by: 20000 allows 40 idle
		/// ticks of 500 ms.
		/// </summary>
		private const double DEFAULT_SLEEP_TIME_OUT = 20000;
		private const double CHECK_PROCESS_TIME_OUT = 500;

		#endregion

		#region Private Events

		protected event EventHandlerDuplicateInstance OnDuplicateInstanceFound;
		protected event EventHandler OnElapsed;

		#endregion

		#region Private Members

		/// <summary>
		/// Working countdowns, refilled from TimeOutOfSleeping and TimeOut by ResetTimeOut on each
		/// Start and decremented by the timer.
		/// </summary>
		private double m_nTimeBeforeKillSleepProc = Process.DEFAULT_SLEEP_TIME_OUT;
		private double m_nTimeBeforeReleaseThread = Process.INFINITE_WAIT_TIME_OUT;
		private string m_strFilePath = string.Empty;
		private string m_strParameters = string.Empty;
		private double m_nTimeOut = Process.INFINITE_WAIT_TIME_OUT;
		private bool m_isAllowToSleep = true;
		private double m_nTimeOutOfSleeping = Process.DEFAULT_SLEEP_TIME_OUT;
		private eProcessState m_nState;
		/// <summary>
		/// When cleared, reaching Stopped leaves the checking timer running.
		/// </summary>
		protected bool m_IsStopTimerOnStop = true;
		protected System.Diagnostics.Process m_MyProcess;
		/// <summary>
		/// Created by the first tick that finds the process running and recreated when the process
		/// id changes; until then GetCpuUsage returns 0.
		/// </summary>
		private CPUUsageInfo m_MyCpuUsage;
		private Timer m_MyCheckingTimer;
		private bool m_isWait;
		private bool m_isSingleInstance;
		private bool m_isKillPreviousInstance;
		private Exception m_MyLastException;

		#endregion

		#region Public Event

		public event System.EventHandler OnStateChange;
		public event System.EventHandler OnException;

		#endregion

		#region Constructors

		public Process()
		{
		}

		#endregion

		#region Public Property
		
		public string FilePath
		{
			get{ return m_strFilePath; }
			set{ m_strFilePath = value; }
		}

		public string Parameters
		{
			get{ return m_strParameters; }
			set{ m_strParameters = value; }
		}

		public eProcessState State
		{
			get{ return m_nState; }
		}

		public double TimeOut 
		{
			get{ return m_nTimeOut;}
			set{ m_nTimeOut = value; }
		}

		public virtual bool IsWait
		{
			get{ return m_isWait; }
			set{ m_isWait = value; }
		}
		
		public virtual bool IsAllowToSleep
		{
			get {return m_isAllowToSleep;}
			set {m_isAllowToSleep = value;}
		}

		public double TimeOutOfSleeping
		{
			get{ return m_nTimeOutOfSleeping;}
			set{ m_nTimeOutOfSleeping = value; }
		}

		public bool IsSingleInstance
		{
			get{ return m_isSingleInstance;}
			set{ m_isSingleInstance = value; }
		}

		public bool IsKillPreviousInstance
		{
			get{ return m_isKillPreviousInstance;}
			set{ m_isKillPreviousInstance = value; }
		}

		public Exception LastException
		{
			get{ return m_MyLastException; }
		}
		#endregion

		#region Public Method

		public int GetCpuUsage()
		{
			if (m_MyCpuUsage == null)
				return 0;
			return m_MyCpuUsage.CPUUsage;
		}

		public long GetMemUsage()
		{
			return GetMemUsage(m_MyProcess, eMemoryUsageInfo.CurrentMemoryUsage);
		}

		public long GetPeakMemUsage()
		{
			return GetMemUsage(m_MyProcess, eMemoryUsageInfo.PeakOfMemoryUsage);
		}

		public virtual bool Start()
		{
			// Cleared so timer ticks are ignored until StartProcess sets Running, including ticks
			// from the timer started below before the process exists.
			m_WasStarted = false;

			if (!IsAvailableInformation())
				return false;

			if (!VerifyDuplicateProcess())
				return false;

			ResetTimeOut();

			StartTimer();

			CreateNewProcess();

			InitProcess();

			if (!StartProcess())
				return false;

			// Blocks the caller, polling every 250 ms while the timer thread updates state and
			// countdown; e.g. TimeOut 3000 ends the wait after six ticks even if the program still
			// runs.
			if (m_isWait)
			{
				while (IsWaitAgain())
					System.Threading.Thread.Sleep(250);
			}
						
			return true;
		}

		public virtual void Stop()
		{
			// Kill failures, such as a process that already exited, are ignored and the state
			// becomes Stopped regardless.
			if (m_MyProcess != null)
			{
				try
				{
					m_MyProcess.Kill();
				}
				catch{}
			}

			SetState(eProcessState.Stopped);
		}

		#endregion

		#region Protected methods

		protected virtual bool IsAvailableInformation()
		{
			if (m_strFilePath == string.Empty)
			{
				SetException(new Exception("The file path of program must be specified"));
				return false;
			}
			if (!System.IO.File.Exists(m_strFilePath))
			{
				SetException(new Exception("Cannot found the file"));
				return false;
			}

			return true;
		}

		protected virtual bool VerifyDuplicateProcess()
		{
			if (!m_isSingleInstance)
				return true;

			// Instances are found by file name without extension: a path ending in run.exe gives
			// "run", so any process with that name matches, whatever its path.
			System.IO.FileInfo fleInfo = new System.IO.FileInfo(m_strFilePath);
			string ExtensionName = "." + fleInfo.Extension.Replace(".", string.Empty);
			string FileName = fleInfo.Name.Replace(ExtensionName, string.Empty);
			System.Diagnostics.Process[] arrProc = System.Diagnostics.Process.GetProcessesByName(FileName);
			if (arrProc.Length == 0)
				return true;

			// Without kill permission, subscribers see the matching processes and Start fails with
			// LastException set; otherwise every match is killed, ignoring failures, and Start
			// continues.
			if (!m_isKillPreviousInstance)
			{
				if (OnDuplicateInstanceFound != null)
					OnDuplicateInstanceFound(this, new EventArgsDuplicateInstance(arrProc));
				SetException(new Exception("A process is already running on this computer"));
				return false;
			}

			foreach (System.Diagnostics.Process ProcOfList in arrProc)
			{
				try
				{
					ProcOfList.Kill();
				}
				catch
				{}
			}

			return true;
		}

		protected virtual void ResetTimeOut()
		{
			m_nTimeBeforeReleaseThread = m_nTimeOut;
			m_nTimeBeforeKillSleepProc = m_nTimeOutOfSleeping;
		}

		protected virtual void StartTimer()
		{
			// System.Timers raises Elapsed on a thread-pool thread, so the handler runs alongside
			// the waiting loop in Start.
			m_MyCheckingTimer = new Timer(CHECK_PROCESS_TIME_OUT);
			m_MyCheckingTimer.Elapsed += new ElapsedEventHandler(m_MyCheckingTimer_Elapsed);
			m_MyCheckingTimer.Start();
		}

		protected virtual void CreateNewProcess()
		{
			m_MyProcess = new System.Diagnostics.Process();
		}

		protected virtual void InitProcess()
		{
			if (m_MyProcess == null)
				CreateNewProcess();

			m_MyProcess.StartInfo.FileName = m_strFilePath;
			m_MyProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			m_MyProcess.StartInfo.Arguments = m_strParameters;
			// Needed for the Exited event, which moves the state to Stopped when the program ends.
			m_MyProcess.EnableRaisingEvents = true;
			m_MyProcess.Exited +=new EventHandler(m_MyProcess_Exited);
		}

		protected virtual bool StartProcess()
		{
			if (m_MyProcess == null)
			{
				SetException(new Exception("The process was not initialized"));
				return false;
			}

			bool isStarted;
			try
			{
				// Process.Start returns false when no new process was started; both failure paths
				// stop the timer so it doesn't tick for a process that never ran.
				isStarted = m_MyProcess.Start();
			}
			catch (Exception ex)
			{
				SetException(ex);
				if (m_MyCheckingTimer != null)
					m_MyCheckingTimer.Stop();
				return false;
			}
			if (!isStarted)
			{
				SetException(new Exception("Cannot start the process"));
				if (m_MyCheckingTimer != null)
					m_MyCheckingTimer.Stop();
				return false;
			}
			SetState(eProcessState.Running);
			return true;
		}

		/// <summary>
		/// Waiting ends when waiting is off, the state leaves Running, or a finite timeout's
		/// countdown reaches zero.
		/// </summary>
		private bool IsWaitAgain()
		{
			if (!m_isWait)
				return false;

			if (m_nState != eProcessState.Running)
				return false;

			if (m_nTimeOut != INFINITE_WAIT_TIME_OUT && m_nTimeBeforeReleaseThread <= 0)
				return false;

			return true;
		}

		#endregion

		#region Private methods

		private bool m_WasStarted = false;

		private void m_MyCheckingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (!m_WasStarted)
				return ;

			// Check If process is died for we stop
			if (m_MyProcess.HasExited)
			{
				// Clearing the flag makes later ticks return at once until SetState marks Running
				// again; OnElapsed still fires once for this exit.
				m_WasStarted = false;
				RaiseOnElapsed();
				return ;
			}
		
			// Check Process
			if (m_MyCpuUsage == null || m_MyProcess.Id != m_MyCpuUsage.CurrentProcess.Id)
				m_MyCpuUsage = new CPUUsageInfo(m_MyProcess);

			m_MyCpuUsage.Refresh();
			// Stop or the Exited event can change the state on other threads, so it is checked
			// again after sampling.
			if (m_nState != eProcessState.Running || m_MyProcess.HasExited)
			{
				m_WasStarted = false;
				RaiseOnElapsed();
				return ;
			}
							
			// process Timeout
			if (m_isWait && m_nTimeOut != INFINITE_WAIT_TIME_OUT)
				m_nTimeBeforeReleaseThread -= m_MyCheckingTimer.Interval;

			// Do we ned to care about sleeping
			if (!m_isAllowToSleep)
			{
				// Each idle tick subtracts 500 ms and any busy tick refills the countdown, so only
				// an unbroken idle stretch kills the program.
				if (m_MyCpuUsage.CPUUsage <= 0)
					m_nTimeBeforeKillSleepProc -= m_MyCheckingTimer.Interval;
				else
					m_nTimeBeforeKillSleepProc = m_nTimeOutOfSleeping;

				// Kill the process 
				if (m_nTimeBeforeKillSleepProc <= 0)
				{
					// If Kill throws, the finally still marks Stopped and the exception leaves the
					// handler, skipping OnElapsed.
					try
					{
						m_MyProcess.Kill();
					}
					finally
					{
						SetState(eProcessState.Stopped);
					}
				}
			}

			RaiseOnElapsed();
		}

		private void RaiseOnElapsed()
		{
			if (OnElapsed !=null)
				OnElapsed(this, null);		
		}

		private void m_MyProcess_Exited(object sender, EventArgs e)
		{
			SetState(eProcessState.Stopped);
		}

		/// <summary>
		/// OnStateChange fires on every call, even when the state is unchanged; Running arms the
		/// timer handler through m_WasStarted.
		/// </summary>
		protected void SetState(eProcessState State)
		{
			m_nState = State;
			if (m_nState == eProcessState.Stopped && m_IsStopTimerOnStop && m_MyCheckingTimer != null)
				m_MyCheckingTimer.Stop();
			if (m_nState == eProcessState.Running)
				m_WasStarted = true;
			if (OnStateChange != null)
				OnStateChange(this, null);
		}

		/// <summary>
		/// Handlers get no event data and read LastException instead.
		/// </summary>
		protected void SetException(Exception ex)
		{
			m_MyLastException = ex;
			if (OnException != null)
				OnException(this, null);
		}
		#endregion

		#region Private Class & Methods
		private enum eMemoryUsageInfo 
		{ 
			CurrentMemoryUsage = 0, 
			PeakOfMemoryUsage = 1 
		}

		/// <summary>
		/// Returns kilobytes: a working set of 10485760 bytes gives 10240; a null process, a zero
		/// reading or any exception gives 0.
		/// </summary>
		private static long GetMemUsage(System.Diagnostics.Process MyProcess, eMemoryUsageInfo Info) 
		{

			if (MyProcess == null)
				return 0;

			try 
			{
				MyProcess.Refresh();

				long CurrentVal = 0;

				if (Info == eMemoryUsageInfo.CurrentMemoryUsage)
					CurrentVal = MyProcess.WorkingSet64;
				else
					CurrentVal = MyProcess.PeakWorkingSet64;

				if (CurrentVal == 0)
					return 0;

				return (CurrentVal / 1024);
			} 
			catch 
			{
				return 0;
			}
		}

		public static long GetCurrentMemUsage()
		{
			return Process.GetMemUsage(System.Diagnostics.Process.GetCurrentProcess(), eMemoryUsageInfo.CurrentMemoryUsage);
		}
			
		public static long GetCurrentPeakMemUsage()
		{
			return Process.GetMemUsage(System.Diagnostics.Process.GetCurrentProcess(), eMemoryUsageInfo.PeakOfMemoryUsage);
		}

		protected class EventArgsDuplicateInstance
		{
			private System.Diagnostics.Process[] arrProc;
			public EventArgsDuplicateInstance(System.Diagnostics.Process[] Processes)
			{
				arrProc = Processes;
			}

			public System.Diagnostics.Process[] GetProcesses()
			{
				return arrProc;
			}
		}
		protected delegate void EventHandlerDuplicateInstance(object sender, EventArgsDuplicateInstance e);

		#endregion
	}
}
