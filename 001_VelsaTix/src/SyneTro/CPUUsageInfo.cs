using System;

namespace SyneTro
{
	/// <summary>
	/// CPU share of a process between two Refresh calls, in percent of all the processors
	/// (0 means the process used no CPU at all since the previous Refresh).
	/// </summary>
	public class CPUUsageInfo
	{
		private readonly System.Diagnostics.Process m_MyProcess;
		private TimeSpan m_LastProcessorTime;
		private DateTime m_LastRefresh = DateTime.MinValue;
		private int m_nCPUUsage;

		public CPUUsageInfo(System.Diagnostics.Process Process)
		{
			m_MyProcess = Process;
		}

		/// <summary>
		/// The process that is measured
		/// </summary>
		public System.Diagnostics.Process CurrentProcess
		{
			get { return m_MyProcess; }
		}

		/// <summary>
		/// CPU usage (percent) measured by the last Refresh; any use at all gives at least 1
		/// </summary>
		public int CPUUsage
		{
			get { return m_nCPUUsage; }
		}

		/// <summary>
		/// Reads the processor time of the process and works out its share since the previous call
		/// </summary>
		public void Refresh()
		{
			TimeSpan processorTime;
			try
			{
				m_MyProcess.Refresh();
				processorTime = m_MyProcess.TotalProcessorTime;
			}
			catch (InvalidOperationException)
			{
				// the process has exited: the last value stays
				return;
			}
			DateTime now = DateTime.UtcNow;
			if (m_LastRefresh != DateTime.MinValue)
			{
				double elapsed = (now - m_LastRefresh).TotalMilliseconds * Environment.ProcessorCount;
				double used = (processorTime - m_LastProcessorTime).TotalMilliseconds;
				m_nCPUUsage = (elapsed <= 0 || used <= 0) ? 0 : (int)Math.Min(100, Math.Ceiling(100 * used / elapsed));
			}
			m_LastProcessorTime = processorTime;
			m_LastRefresh = now;
		}
	}
}
