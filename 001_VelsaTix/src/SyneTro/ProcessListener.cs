/*
 * Keeps an external program running: with IsAutoStart, an OnElapsed tick that finds the state
 * Stopped starts it again unless Stop was called directly. It can also adopt an already running
 * instance instead of launching one. Waiting is fixed off, sleeping fixed on, and the timer keeps
 * running after Stopped.
 */
using System;
using System.Diagnostics;

namespace SyneTro
{

	public class ProcessListener : Process, IProcessListener
	{
		private bool m_isAutoStart = false;
		private bool m_isAttachOnExisting = false;

		private enum eDuplicateProcessState{BaseState, Attached, Killed};
		private eDuplicateProcessState m_nDuplicateState = eDuplicateProcessState.BaseState;

		private bool m_isStopManually = false;

		public ProcessListener()
		{
			base.IsWait = false;
			base.IsAllowToSleep = true;
			m_IsStopTimerOnStop = false;
			OnDuplicateInstanceFound +=new EventHandlerDuplicateInstance(ProcessListener_OnDuplicateInstanceFound);
			OnElapsed +=new EventHandler(ProcessListener_OnElapsed);
		}

		#region Public Property

		public bool IsAutoStart
		{
			get { return m_isAutoStart; }
			set { m_isAutoStart = value; }
		}

		public bool IsAttachedOnExisting
		{
			get { return m_isAttachOnExisting; }
			set 
			{
				m_isAttachOnExisting = value;

				// Forces single-instance checking without killing, so found instances reach the
				// duplicate handler; setting false leaves both settings as they are.
				if (m_isAttachOnExisting)
				{
					IsSingleInstance = true;
					IsKillPreviousInstance = false;
				}
			}
		}
		#endregion

		#region Public methods

		public string GetXmlState()
		{
			// Reports the state as its enum number, CPU usage, and working set in kilobytes as one
			// XML element.
			return string.Format("<s v=\"{0}\" c=\"{1}\" m=\"{2}\" />", (int) this.State, GetCpuUsage(), GetMemUsage());
		}

		public bool Restart()
		{
			SetState(eProcessState.Restarting);
			Stop();
			System.Threading.Thread.Sleep(1000);
			return Start();
		}
		#endregion

		#region Protected Methods

		protected override bool VerifyDuplicateProcess()
		{
			m_nDuplicateState = eDuplicateProcessState.BaseState;
			bool Result = base.VerifyDuplicateProcess();
			// The base check fails whenever instances exist without kill permission, but if the
			// handler attached or killed them Start continues; LastException and OnException are
			// still set.
			if (!Result && m_nDuplicateState != eDuplicateProcessState.BaseState)
				return true;
			return Result;
		}

		protected override void CreateNewProcess()
		{
			// When attached, m_MyProcess already holds the adopted instance, so nothing is created
			// and StartProcess only marks it Running; InitProcess still hooks its Exited event.
			if (m_nDuplicateState != eDuplicateProcessState.Attached)
				base.CreateNewProcess();
		}

		protected override bool StartProcess()
		{
			if (m_nDuplicateState != eDuplicateProcessState.Attached)
				return base.StartProcess();
			SetState(eProcessState.Running);
			return true;
		}

		public override bool IsWait 
		{
			get	{return base.IsWait;}
			set	{}
		}

		public override bool IsAllowToSleep
		{
			get	{return base.IsAllowToSleep;}
			set	{}
		}
		#endregion

		#region Private methods
		private void ProcessListener_OnDuplicateInstanceFound(object sender,EventArgsDuplicateInstance e)
		{
			m_nDuplicateState = eDuplicateProcessState.BaseState;
			if (!m_isAttachOnExisting)
				return ;

			System.Diagnostics.Process[] Processes = e.GetProcesses();

			// Exactly one instance is adopted; with several, all are killed, ignoring failures, so
			// a fresh one is launched.
			if (Processes.Length == 1)
			{
				m_MyProcess = System.Diagnostics.Process.GetProcessById(Processes[0].Id);
				m_nDuplicateState = eDuplicateProcessState.Attached;
				return ;
			}

			foreach (System.Diagnostics.Process ProcOfList in Processes)
			{
				try
				{
					ProcOfList.Kill();
				}
				catch
				{}
			}

			m_nDuplicateState = eDuplicateProcessState.Killed;
		}

		private void ProcessListener_OnElapsed(object sender, EventArgs e)
		{
			if (State == eProcessState.Stopped)
			{
				// Stop sets the manual flag, so only stops not requested through Stop trigger a
				// restart.
				if (!m_isStopManually && m_isAutoStart)
					Start();
			}
		}

		public override bool Start()
		{
			// Already running returns true without restarting; the manual flag is cleared only for
			// a real start.
			if (State == eProcessState.Running)
				return true;
			m_isStopManually = false;
			return base.Start();
		}

		public override void Stop()
		{
			m_isStopManually = true;
			base.Stop();
		}
		#endregion
  
	}
}
