using System;
using System.Web;
using System.Collections.Generic;
using System.IO;

using System.Web.SessionState;

using MelveZo;

using DalnoVia;
using DorreVan;

namespace VelsaTix.MelveZo.TemporaryResourcesCollector
{
	/// <summary>
	/// Represents a collector.
	/// </summary>
	public abstract class Collector : ICollector
	{
		private ICollector _decorator;
		#region ICollector Members

		/// <summary>
		/// Cleans temporary resources.
		/// </summary>
		protected abstract void DoCurrentCollect();

		/// <summary>
		/// Initializes a new instance of the Collector class.
		/// </summary>
		/// <param name="decoratedCollector">The collector to execute after the current one</param>
		protected void New(ICollector decoratedCollector)
		{
			// Sets the next collector in the chain; derived constructors call it, since the base
			// class has no constructor taking one.
			_decorator = decoratedCollector;
		}

		/// <summary>
		/// Cleans temporary resources.
		/// </summary>
		public virtual void Collect()
		{
			// This collector runs before the one it decorates.
			DoCurrentCollect();
			DoDecoratedCollect();
		}

		/// <summary>
		/// Executes the decorated collector if any
		/// </summary>
		protected virtual void DoDecoratedCollect()
		{
			if (_decorator == null) return;
			_decorator.Collect();
		}
		#endregion
	}

	/// <summary>
	/// Represents a sessions collector.
	/// </summary>
	public class SessionsCollector : Collector
	{
		#region members

		// in hours
		private const int SessionBasedCookieTimeoutInHour = 6;
		/// <summary>
		/// Initializes a new instance of the <see cref="SessionsCollector"/> class.
		/// </summary>
		public SessionsCollector() : base() { }
		/// <summary>
		/// This constructor is used to create a chain
		/// </summary>
		public SessionsCollector(ICollector decoratedCollector) : base() 
		{
			New(decoratedCollector);
		}
		#endregion
		/// <summary>
		/// Cleans temporary resources.
		/// </summary>
		protected override void DoCurrentCollect()
		{
			var settings = AppSettings.GetInstance();

			string tmpDirectoryPath = string.Format("{0}UserResources\\TemporaryFiles\\", settings[AppSettings.eKey.PathSyvonixVista]);

			if (!Directory.Exists(tmpDirectoryPath))
			{
				return;
			}

			var directorySessions = Directory.GetDirectories(tmpDirectoryPath);

			#region cleaning directory
			string directaryToBeRemoved;
			SessionInfo sessionInfo;
			foreach (var directory in directorySessions)
			{
				// The trailing backslash is needed because file names are appended straight to
				// this path.
				directaryToBeRemoved = directory + "\\";
				sessionInfo = GetSessionInfoFromFile(directaryToBeRemoved);
				if (IsRemovable(sessionInfo))
				{
					// Sub-populations are read from the session directory, so they must be deleted
					// before the directory is removed.
					CleanTemporarySubPopulation(directaryToBeRemoved);
					FileIO.DeleteDirectory(directaryToBeRemoved);
				}
			}
			#endregion

			#region cleaning zip file
			string[] files = Directory.GetFiles(tmpDirectoryPath);
			foreach(string filePath in files)
			{
				// Every zip file at the top level is deleted on each run, whatever its session;
				// files that cannot be deleted are skipped silently.
				if( filePath.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase) )
				{
					try
					{
						File.Delete(filePath);
					}
					catch{}
				}
			}
			#endregion
		}

		/// <summary>
		/// Gets the session info from file.
		/// </summary>
		/// <param name="directoryPath">The directory path.</param>
		private SessionInfo GetSessionInfoFromFile(string directoryPath)
		{
			SessionInfo info = new SessionInfo(){IsEmpty=true};

			string fileInfoPath = directoryPath + "SessionInfos.xml";
			// A directory with no info file, an empty or unreadable file, or no SessionId counts
			// as empty and is removed.
			if (!File.Exists(fileInfoPath))
			{
				return info;
			}
			StreamReader r = new StreamReader(fileInfoPath);
			string sessionInfo = r.ReadToEnd();
			r.Close();

			if (sessionInfo == string.Empty)
			{
				return info;
			}

			var hash = new global::MelveZo.HashList();
			if (!hash.FromXml(sessionInfo, "main", string.Empty, string.Empty))
			{
				return info;
			}
			if (!hash.ContainsKey("SessionId")) return info;
			info.IsEmpty = false;
			info.SessionId = (string)hash["SessionId"].ToString();
			if (hash.ContainsKey("sessionCookie"))
			{
				info.BasedOnCookie = true;
			}
			FileInfo fileInfo = new FileInfo(fileInfoPath);
			// The file creation time is the start time used for cookie sessions.
			info.CreationDate = fileInfo.CreationTime;

			return info;
		}

		/// <summary>
		/// Determines whether this session info is removable.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <returns>
		/// 	<c>true</c> if if the session is removable; otherwise, <c>false</c>.
		/// </returns>
		private bool IsRemovable(SessionInfo info)
		{
			if (info.IsEmpty)
			{
				return true;
			}
			if (!info.BasedOnCookie)
			{
				var session = SessionComFactory.GetClientSession();
				// GetSessionState also returns 0 when the session manager gives no reply, so the
				// directory is then removed as well.
				if (session.GetSessionState(info.SessionId) == 0)
				{
					return true;
				}
			}
			else
			{
				// A cookie session whose info file was created at 08:00 becomes removable after
				// 14:00.
				int compareResult = DateTime.Compare(info.CreationDate.AddHours( SessionBasedCookieTimeoutInHour), DateTime.Now);
				if (compareResult < 0 )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Deletes the temporary sub-populations found in the session directory,
		/// because they are temporary files that must go with the closed connection.
		/// </summary>
		/// <param name="sessionDirectory"></param>
		private void CleanTemporarySubPopulation(string sessionDirectory)
		{
			IVirtualObjectCollection subPopulations = VirtualObjectFactory.GetCollection(sessionDirectory, "AV_Survey_SubPopulations");
			IEnumerator<IVirtualObject> enumerator  = subPopulations.GetEnumerator();
			Analyse analyse = null;
			int surveyId = 0;
			while (enumerator.MoveNext())
			{
				if (enumerator.Current != null)
				{
					// The controller is fetched only when the survey id changes, so items of the
					// same survey in a row reuse it.
					if ( surveyId != enumerator.Current.SurveyId)
					{
						surveyId = enumerator.Current.SurveyId;
						analyse = AppContext.GetSyvonixVistaCtrl(surveyId);
					}
				}
				if (analyse != null && enumerator.Current != null)
				{
					analyse.DeleteSubPopulation(enumerator.Current.Id);
				}
			}
		}

		/// <summary>
		/// Information read from a session directory.
		/// </summary>
		private struct SessionInfo
		{
			public bool IsEmpty;
			public string SessionId;
			public bool BasedOnCookie;
			public DateTime CreationDate;
		}
	}

	public sealed class CollectorFactory 
	{
		/// <summary>
		/// Returns the main collector
		/// </summary>
		public static ICollector GetMainCollector()
		{
			// A single collector with no decorated collector behind it.
			return new SessionsCollector();
		}
	}
}
