using System;
using System.IO;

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
				processorTime = ReadProcessorTime();
			}
			catch (Exception ex)
			{
				if (!(ex is InvalidOperationException || ex is IOException || ex is FormatException))
					throw;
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

		/// <summary>
		/// Processor time used by the process so far. Mono gives no processor time for another
		/// process, so on Linux it is read from /proc/[pid]/stat (utime and stime, in 1/100 s).
		/// </summary>
		private TimeSpan ReadProcessorTime()
		{
			string statFile = "/proc/" + m_MyProcess.Id + "/stat";
			if (!File.Exists(statFile))
			{
				m_MyProcess.Refresh();
				return m_MyProcess.TotalProcessorTime;
			}
			// the fields after the command name, which is in parentheses: state, ppid, ... utime, stime
			string stat = File.ReadAllText(statFile);
			string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
			long ticks = long.Parse(fields[11]) + long.Parse(fields[12]);
			return TimeSpan.FromMilliseconds(ticks * 10);
		}
	}
}
