/*
 * Loads scheduled task rows from the AV_Tasks table, runs each task on its own thread, and writes
 * back the running flag, process id, last start time and next due time. A single shared pool
 * checks every 30 seconds for rows that are enabled, not running and due. When the pool starts, it
 * first relaunches rows that are still flagged as running. Each task dispatches on its type to
 * send mail, start a program, reload or invert a survey, build a survey structure or empty the
 * recycle bin. It then fills in a report and may start a follow-up task chosen by success or
 * failure. A schedule is stored in the row as a small periodicity XML, parsed on load and
 * rewritten on save.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Timers;
using System.Xml;
using MelveZo;
using TelneNo;
using DalnoVia;
using EvroZo;
using WeldeTra;
using LorreLio;
using Timer = System.Timers.Timer;

namespace SyneTro
{
	/// <summary>
	/// Factory of the scheduled tasks
	/// </summary>
	public sealed class TasksFactory
	{
		/// <summary>
		/// Picks the query a TaskCollection loads. Default lists every non-deleted task by name,
		/// ToExecute lists only the due ones, and ToResume lists those still flagged as running.
		/// </summary>
		private enum eCollectionType
		{
			Default,
			ToExecute,
			ToResume
		}

		#region Creator
		/// <summary>
		/// Returns a new collection already filled with every non-deleted task, ordered by name.
		/// </summary>
		public static ITaskCollection GetCollection()
		{
			return new TaskCollection();
		}

		/// <summary>
		/// Every call returns the same pool object, so the timer and event subscriptions are shared
		/// by all callers.
		/// </summary>
		public static ITasksPool GetPool()
		{
			return TasksPool.GetInstance();
		}

		/// <summary>
		/// Returns a new, unsaved task whose periodicity is None with every field 0. The pool skips
		/// None tasks, so this task does not run on a schedule until a frequency is set.
		/// </summary>
		public static ITask GetTask()
		{
			return new Task();
		}

		/// <summary>
		/// Loads the row with this TaskId and parses its stored periodicity.
		/// </summary>
		public static ITask GetTask(int id)
		{
			return new Task(id);
		}

		public static ITaskPeriodicity GetTaskPeriodicity()
		{
			return new TaskPeriodicity();
		}

		#endregion

		#region Class TaskCollection

		/// <summary>
		/// Each constructor clears the list and refills it from one query; there is no incremental
		/// refresh.
		/// </summary>
		private class TaskCollection : BasicListBase<ITask>, ITaskCollection
		{
			#region Constructor

			public TaskCollection()
			{
				InitDefaultCollection();
			}

			public TaskCollection(eCollectionType type)
			{
				switch (type)
				{
					case eCollectionType.Default:
						InitDefaultCollection();	
						break;
					case eCollectionType.ToExecute:
						InitPoolCollection();
						break;
					case eCollectionType.ToResume:
						InitPoolToResume();
						break;
				}
			}
			#endregion

			#region Init
			private void InitDefaultCollection()
			{
				const string sql = "SELECT * FROM AV_Tasks WHERE isDeleted=0 ORDER BY Name";
				LoadCollection(sql, false);
			}

			/// <summary>
			/// The cutoff is the current time as an OLE Automation date, written with '.' as the
			/// decimal separator so the SQL literal reads the same under any culture. The earliest
			/// due tasks come first.
			/// </summary>
			private void InitPoolCollection()
			{
                double now = DateTime.Now.ToOADate();
				string sql = "SELECT * FROM AV_Tasks WHERE isDeleted=0 AND IsDisabled=0 AND IsRunning=0 AND NextExecution<=" 
                    + now.ToString(CultureInfo.InvariantCulture).Replace(',', '.')
                    + " ORDER BY NextExecution";
				LoadCollection(sql, false);
			}

			/// <summary>
			/// These rows still have IsRunning set from a run that never cleared it. They load with
			/// resume set so that Execute lets them past its already-running guard.
			/// </summary>
			private void InitPoolToResume()
			{
				const string sql = "SELECT * FROM AV_Tasks WHERE isDeleted=0 AND IsDisabled=0 AND IsRunning<>0 ORDER BY NextExecution";
				LoadCollection(sql, true);
			}

			
			/// <summary>
			/// Clear runs first, so calling this again replaces the contents instead of appending.
			/// One schema table is read once and shared by every row wrapper built from the reader.
			/// </summary>
			private void LoadCollection(string sqlQuery, bool resume)
			{
				//clear first
				Clear();

				Query q = QueryFactory.GetQuery();
				DataTable schemaTable = q.GetSchemaTable("AV_Tasks");
				IDataReader reader = q.GetReader(sqlQuery);
				while (reader.Read())
				{
					ITask item = new Task(new DbObjectComposite("AV_Tasks", "TaskId", "Name", schemaTable, reader), resume);
					Add(item);
				}
				reader.Close();
			}
			#endregion
		}

		#endregion

		#region Class Task

		/// <summary>
		/// Wraps one AV_Tasks row. _mParentTask is set only for a follow-up started by another
		/// task. A follow-up never writes IsRunning, LatestStarting or NextExecution, and its mail
		/// context uses the parent.
		/// </summary>
		private class Task : DbObjectBase, ITask
		{
			private ITaskPeriodicity _mPeriodicity;
			private readonly ITask _mParentTask;

			private TaskReport _mMyReport;
			private readonly bool _mIsResume;
			#region Constructor

			public Task()
			{
				Init("AV_Tasks", "TaskId", "Name");
				_mPeriodicity = TasksFactory.GetTaskPeriodicity();;
			}

			public Task(int taskId)
			{
				Init("AV_Tasks", "TaskId", "Name", taskId);
				InitPeriodicity();	
			}
			/// <summary>
			/// Used by TaskCollection. resume marks rows found still running so that they run again
			/// despite IsRunning.
			/// </summary>
			public Task(DbObjectComposite dbObject, bool resume)
			{
				Init(dbObject);
				InitPeriodicity();
				_mIsResume = resume;
			}
			/// <summary>
			/// Used only for chaining from Execute. Passing a parent lets the follow-up run even if
			/// its own row says it is running.
			/// </summary>
			private Task(int taskId, ITask parentTask)
			{
				Init("AV_Tasks", "TaskId", "Name", taskId);
				InitPeriodicity();
				_mParentTask = parentTask;
			}

			private void InitPeriodicity()
			{
                // An empty Periodicity column yields frequency None with every field 0.
                _mPeriodicity = new TaskPeriodicity(m_MyDbObject["Periodicity"].ValueAsString);
			}

			#endregion

			#region CanSave
			/// <summary>
			/// Checks type-specific fields before saving. On failure the reason is left in
			/// m_MyLastException and false is returned without calling the base check. For example,
			/// a StartProgram task with an empty ProgramPath is refused, as is a SendEmail task
			/// with empty Parameters.
			/// </summary>
			protected override bool CanSave()
			{
				//Control
				if (Type == eTaskType.GenerateSurveyStructure || Type == eTaskType.ReloadSurvey || Type == eTaskType.InvertAndReload)
				{
					if (SurveyId == 0)
					{
						m_MyLastException = new Exception("A survey is expected for this type of task");
						return false;
					}
				}

				if (Type == eTaskType.StartProgram && ProgramPath == string.Empty)
				{
					m_MyLastException = new Exception("The path of program is require for this type of task");
					return false;
				}

				if (Type == eTaskType.SendEmail && Parameters == string.Empty)
				{
					m_MyLastException = new Exception("The list of users is require for this type of task");
					return false;
				}

				return base.CanSave();
			}

			#endregion

			#region Save

			/// <summary>
			/// The order matters: the periodicity is written to its column and NextExecution is
			/// recomputed before base.Save persists the row. While the task is flagged as running,
			/// NextExecution keeps its old value.
			/// </summary>
			public override bool Save()
			{
				m_MyDbObject["Periodicity"].Value = _mPeriodicity.ToXml();

				CalculatedNextExecution();

				return base.Save();
			}
			#endregion

			#region Props

			public eTaskType Type
			{
				get { return (eTaskType)m_MyDbObject["Type"].ValueAsInt; }
				set { m_MyDbObject["Type"].Value = (int)value; }
			}

			public string Description
			{
				get { return m_MyDbObject["Description"].ValueAsString; }
				set { m_MyDbObject["Description"].Value = value; }
			}

			public ITaskPeriodicity Periodicity
			{
				get { return _mPeriodicity; }
				set { _mPeriodicity = value; }
			}

			public int SurveyId
			{
				get { return m_MyDbObject["SurveyId"].ValueAsInt; }
				set { m_MyDbObject["SurveyId"].Value = value; }
			}

			public int EmailId
			{
				get { return m_MyDbObject["EmailId"].ValueAsInt; }
				set { m_MyDbObject["EmailId"].Value = value; }
			}

			/// <summary>
			/// Backed by LatestStarting, which SetNextExecution stamps with the current time after
			/// a run's work has finished.
			/// </summary>
			public double LastExecution
			{
				get { return m_MyDbObject["LatestStarting"].ValueAsDouble; }
			}

			/// <summary>
			/// An OLE Automation date; 0 is stored when the task is disabled, deleted or has
			/// frequency None.
			/// </summary>
			public double NextExecution
			{
				get { return m_MyDbObject["NextExecution"].ValueAsDouble; }
			}

			/// <summary>
			/// Read from the row values held in memory, not re-queried, so it reflects the load or
			/// the last SetIsRunning call.
			/// </summary>
			public bool IsRunning
			{
				get { return m_MyDbObject["IsRunning"].ValueAsBool; }
			}

			public bool IsDisabled
			{
				get { return m_MyDbObject["IsDisabled"].ValueAsBool; }
				set { m_MyDbObject["IsDisabled"].Value = value; }
			}

			public string ProgramPath
			{
				get { return m_MyDbObject["ProgramPath"].ValueAsString; }
				set { m_MyDbObject["ProgramPath"].Value = value; }
			}
			public string Parameters
			{
				get { return m_MyDbObject["Parameters"].ValueAsString; }
				set { m_MyDbObject["Parameters"].Value = value; }
			}

			public int Timeout
			{
				get { return m_MyDbObject["Timeout"].ValueAsInt; }
				set { m_MyDbObject["Timeout"].Value = value; }
			}

			public bool Wait
			{
				get { return m_MyDbObject["isWaitEndOfProgram"].ValueAsBool; }
				set { m_MyDbObject["isWaitEndOfProgram"].Value = value; }
			}

			public int SuccessTaskId
			{
				get { return m_MyDbObject["TaskIdWhenTaskSuccess"].ValueAsInt; }
				set { m_MyDbObject["TaskIdWhenTaskSuccess"].Value = value; }
			}

			public int FailTaskId
			{
				get { return m_MyDbObject["TaskIdWhenTaskAbort"].ValueAsInt; }
				set { m_MyDbObject["TaskIdWhenTaskAbort"].Value = value; }
			}

			public ITaskReport Report
			{
				get { return _mMyReport; }
			}

			public bool IsResuming()
			{
				return _mIsResume;
			}

			/// <summary>
			/// The managed id of the thread that last called Execute; 0 before any run.
			/// </summary>
			public int ThreadId
			{
				get { return _mThreadId; }
			}
			private int _mThreadId;

			/// <summary>
			/// The process id of the DataInverter run, saved by ExecuteInvertAndReload and used to
			/// reattach on resume.
			/// </summary>
			private int Pid
			{
				get { return m_MyDbObject["PID"].ValueAsInt; }
			}
			#endregion

			/// <summary>
			/// Runs on the calling thread; the pool calls it on a dedicated thread. Whatever the
			/// outcome, the report is returned and a follow-up task may be started first.
			/// </summary>
			public ITaskReport Execute()
			{
				_mThreadId = Thread.CurrentThread.ManagedThreadId;
				_mMyReport = new TaskReport(this);
				eTaskStatus status = eTaskStatus.Fail;
				// Runs when the loaded row is not flagged as running, or when this is a follow-up
				// or a resumed task. Otherwise the report gets AlreadyRunning and OnError fires.
				if (!IsRunning || _mParentTask != null ||_mIsResume)
				{
					// The flag is written to the database before the work, so the pool's next
					// poll, which requires IsRunning=0, does not start this task a second time.
					SetIsRunning(true);
					if (OnStart != null)
						OnStart(this);

					switch (Type)
					{
						case eTaskType.SendEmail:
							status = ExecuteSendEmail();
							break;
						case eTaskType.ReloadSurvey:
							status = ExecuteReloadSurvey();
							break;
						case eTaskType.GenerateSurveyStructure:
							status = ExecuteGenerateStructure();
							break;
						case eTaskType.InvertAndReload:
							status = ExecuteInvertAndReload();
							break;
						case eTaskType.StartProgram:
							status = ExecuteStartProgram();
							break;
						case eTaskType.EmptyRecycleBin:
							status = ExecuteEmptyRecycleBin();
							break;
					}
					// The report is finished before the flag is cleared and the schedule moved on,
					// so Duration covers only the work.
					_mMyReport.SetStatus(status, m_MyLastException);
					SetIsRunning(false);
					// IsRunning was cleared just above, which matters because
					// CalculatedNextExecution returns early while it is set.
					SetNextExecution();
					if (status == eTaskStatus.Fail && OnError != null)
					{
						OnError(this);
					}

					if (status == eTaskStatus.Success && OnSuccess != null)
					{
						OnSuccess(this);
					}
					
					if (OnStop != null)
						OnStop(this);
				}
				else
				{
					m_MyLastException = new Exception("The task " + Name + " already running");
					_mMyReport.SetStatus(eTaskStatus.AlreadyRunning, m_MyLastException);
					if (OnError != null)
					{
						OnError(this);
					}
				}

				// Success runs SuccessTaskId. Any other outcome runs FailTaskId, including the
				// already-running branch, where status stays Fail. The follow-up is loaded by id
				// with this task as parent and started through the pool on a new thread, so this
				// method returns without waiting for it.
				ITask taskToExecute = null;
				if(status == eTaskStatus.Success)
				{
					if(SuccessTaskId > 0)
					{
						taskToExecute = new Task(SuccessTaskId, this);
					}
				}
				else
				{
					if(FailTaskId > 0)
					{
						taskToExecute = new Task(FailTaskId, this);
					}
				}

				// The follow-up starts only when the loaded task reports a positive Id.
				if (taskToExecute != null && taskToExecute.Id >0)
				{
					ITasksPool tasksPool = TasksPool.GetInstance();
					tasksPool.StartTask(taskToExecute);
				}

				return _mMyReport;
			}

			/// <summary>
			/// Sets NextExecution as an OLE date from the periodicity. A disabled or deleted task,
			/// or frequency None, gets 0. The row value is changed in memory only; the caller
			/// persists it.
			/// </summary>
			private void CalculatedNextExecution()
			{
				if(IsRunning) return;
				DateTime now = DateTime.Now;
				double next = 0;
				if (!IsDisabled && !IsDeleted)
				{
					switch (_mPeriodicity.Frequence)
					{
						// Minute frequency is an interval, not a time of day. Hour and Minute are
						// added to LatestStarting, or to now if it was never set. For example, a
						// last start of 10:00 with Hour 1 and Minute 30 gives 11:30.
						case eTaskFrequence.Minute:
							double lastStart = m_MyDbObject["LatestStarting"].ValueAsDouble;
							//Control
							if (lastStart != 0)
							{
								now = DateTime.FromOADate(lastStart);
							}

							now = now.AddHours(_mPeriodicity.Hour);
							now = now.AddMinutes(_mPeriodicity.Minute);
							next = now.ToOADate();
							break;
						// Gives tomorrow at Hour:Minute with seconds at 0. For example, a run at
						// 15:00 with Hour 2 and Minute 0 gives 02:00 the next day.
						case eTaskFrequence.Day:
							now =	now.AddDays(1);
							now = new DateTime(now.Year, now.Month, now.Day, _mPeriodicity.Hour, _mPeriodicity.Minute, 0);
							next = now.ToOADate();
							break;
						// WeekDay uses DayOfWeek numbering, where Sunday is 0, and the offset
						// always adds 7. If today is Wednesday (3), WeekDay 1 gives -2+7=5 days,
						// which is next Monday. WeekDay 5 gives 2+7=9 days, and the same weekday
						// gives 7.
						case eTaskFrequence.Week:
							int addDays = _mPeriodicity.WeekDay - (int)DateTime.Now.DayOfWeek;
							now = now.AddDays(addDays + 7);
							now = new DateTime(now.Year, now.Month, now.Day, _mPeriodicity.Hour, _mPeriodicity.Minute, 0);
							next = now.ToOADate();
							break;
						// Moves to the first of next month, then uses Day clamped into
						// 1..days-in-month. Day 31 in a 30-day month gives the 30th, and Day 0
						// gives the 1st.
						case eTaskFrequence.Month:
							//set to the first day of month
							now = now.AddDays(-(now.Day - 1));
							now = now.AddMonths(1);
							now = new DateTime(now.Year, now.Month, Math.Max(1, Math.Min(_mPeriodicity.Day, DateTime.DaysInMonth(now.Year, now.Month))), _mPeriodicity.Hour, _mPeriodicity.Minute, 0);
							next = now.ToOADate();

							break;
					}
				}
				m_MyDbObject["NextExecution"].Value = next;
			}

			/// <summary>
			/// A follow-up returns before this point, so a chained run never touches the row's
			/// flag. Otherwise the flag is set in memory and written to the database at once,
			/// separately from Save.
			/// </summary>
			private void SetIsRunning(bool flag)
			{
				if (_mParentTask != null) return;
				m_MyDbObject["IsRunning"].Value = flag;
				Query q = QueryFactory.GetQuery();
				q.Execute("UPDATE AV_Tasks SET IsRunning=" + m_MyDbObject["IsRunning"].GetValueForQuery() + " WHERE TaskId=" + Id);
			}

			/// <summary>
			/// LatestStarting is stamped first because Minute-frequency scheduling counts from it.
			/// Only NextExecution and LatestStarting are written, so other unsaved edits to the row
			/// are left alone.
			/// </summary>
			private void SetNextExecution()
			{
				if (_mParentTask != null) return;
				m_MyDbObject["LatestStarting"].Value = DateTime.Now.ToOADate();
				CalculatedNextExecution();

				Query q = QueryFactory.GetQuery();
				q.Execute("UPDATE AV_Tasks SET NextExecution=" + m_MyDbObject["NextExecution"].GetValueForQuery()
					+",LatestStarting=" + m_MyDbObject["LatestStarting"].GetValueForQuery() + " WHERE TaskId=" + Id);
			}

			#region ExecuteSendMail

			/// <summary>
			/// Parameters is a ';'-separated list of user ids. For example, "12;7;12;x" yields
			/// users 12 and 7: non-numeric entries are skipped and repeats collapse on the
			/// Hashtable key. Only existing users who are not deleted, disabled or virtual get
			/// mail. The task succeeds if at least one send succeeds.
			/// </summary>
			private eTaskStatus ExecuteSendEmail()
			{
				IMailTemplate mailTemplate = MailFactory.GetMailTemplate(EmailId);
				if(mailTemplate.Id == 0 || mailTemplate.IsDeleted)
				{
					m_MyLastException = new Exception("Cannot found the mail template (task: " + Name + ")");
					return eTaskStatus.Fail;
				}

				if(Parameters == string.Empty)
				{
					m_MyLastException = new Exception("Cannot found the list of users who should receive the email  (task: " + Name + ")");
					return eTaskStatus.Fail;
				}

				Hashtable htUsers = new Hashtable();
				string[] list = Parameters.Split(';');
				foreach (string id in list)
				{
					if(MathUsefull.IsNumber(id))
					{
						if(!htUsers.ContainsKey(id))
						{
							User user = new User(Converter.ToInt(id));
							if(user.Id > 0 && !user.IsDeleted && !user.IsDisabled && !user.IsVirtual)
							{
								htUsers.Add(id, user);
							}
						}
					}
				}

				if(htUsers.Count == 0)
				{
					m_MyLastException = new Exception("Cannot found the list of users who should receive the email  (task: " + Name + ")");
					return eTaskStatus.Fail;
				}
				IMailSender mailSender = MailFactory.GetMailSender();
				bool sent = false;
				foreach (User user in htUsers.Values)
				{
					// A new context is built for each recipient. When chained, the parent's survey
					// replaces this task's own if the parent has one. The context's Task is the
					// parent, so template keywords describe the task that triggered this one.
					SyvonixVistaContext ctx = new SyvonixVistaContext();
					ctx.User = user;
					if (SurveyId != 0)
					{
						ctx.Survey = SurveyFactory.GetSurvey(SurveyId);
					}

					if (_mParentTask != null)
					{
						if (_mParentTask.SurveyId != 0)
						{
							ctx.Survey = SurveyFactory.GetSurvey(_mParentTask.SurveyId);
						}
						ctx.Task = _mParentTask;
					}
					else
					{
						ctx.Task = this;
					}

					if (mailSender.Send(mailTemplate, ctx))
						sent = true;
				}

				if (sent)
					return eTaskStatus.Success;

				m_MyLastException = new Exception("The task " + Name + " was failed");
				return eTaskStatus.Fail;
			}

			#endregion

			#region ExecuteStartProgram
			/// <summary>
			/// The process is built from the task's fields. Failure comes either from Start
			/// returning false, in which case the process's LastException is kept, or from an
			/// exception.
			/// </summary>
			private eTaskStatus ExecuteStartProgram()
			{
				IProcess process = new Process();
				process.FilePath = ProgramPath;
				process.Parameters = Parameters;
				process.IsWait = Wait;
				process.TimeOut = Timeout;
				
				try
				{
					if (process.Start())
					{
						return eTaskStatus.Success;
					}
					else
					{
						m_MyLastException = process.LastException;
						return eTaskStatus.Fail;
					}
				}
				catch (Exception ex)
				{
					m_MyLastException = ex;
					return eTaskStatus.Fail;
				}

			}
			#endregion

			#region ExecuteReloadSurvey

			/// <summary>
			/// Fails with a message if the survey is missing or deleted. Otherwise the result
			/// follows Reload, and on failure the survey's LastException is kept.
			/// </summary>
			private eTaskStatus ExecuteReloadSurvey()
			{
				TalraRel survey = SurveyFactory.GetSurvey(SurveyId);
				if (survey == null)
				{
					m_MyLastException = new Exception("Cannot found the specify survey (task: " + Name + ")");
					return eTaskStatus.Fail;
				}

				if (survey.IsDeleted)
				{
					m_MyLastException = new Exception("Cannot reload deleted survey (task: " + Name + ")");
					return eTaskStatus.Fail;
				}

				if (survey.Reload())
				{
					return eTaskStatus.Success;
				}

				m_MyLastException = survey.LastException;
				return eTaskStatus.Fail;
			}

			#endregion

			#region ExecuteEmptyRecycleBin
			/// <summary>
			/// Succeeds when RemoveAll returns true; otherwise the recycle bin's LastException is
			/// kept.
			/// </summary>
			private eTaskStatus ExecuteEmptyRecycleBin()
			{
				RecycleBin recycleBin = new RecycleBin();
				if(recycleBin.RemoveAll())
				{
					return eTaskStatus.Success;
				}

				m_MyLastException = recycleBin.LastException;
				return eTaskStatus.Fail;
			}
			#endregion

			#region ExecuteInvertAndReload

			/// <summary>
			/// Runs the external DataInverter for the survey, waits for it to end or stall, then
			/// reloads the survey.
			/// </summary>
			private eTaskStatus ExecuteInvertAndReload()
			{
				//Need to read to be able to know the type
				TalraRel survey = SurveyFactory.GetSurvey(SurveyId, false);
				if (survey == null)
				{
					m_MyLastException = new Exception("Cannot found the specify survey (task: " + Name + ")");
					return eTaskStatus.Fail;
				}

				if (survey.IsDeleted)
				{
					m_MyLastException = new Exception("Cannot invert and reload deleted survey (task: " + Name + ")");
					return eTaskStatus.Fail;
				}
				//First we need to identify the type of invertion, after on which parameters will we use
				int invertType = (int) survey.DataSource.Type;
				if (survey.DataStorageType == eDataStorageType.SQL)
				{
					invertType = (int)survey.DataStorageType;
				}
				// The mode switch defaults to /verifyinvert. Parameters replaces it whole only if
				// it contains /verifyinvert, /partialinvert or /invert. For example,
				// "/partialinvert /log" is passed as is, while "abc" falls back to /verifyinvert.
				string n = "/verifyinvert";

				if (Parameters != string.Empty)
				{
					if (Parameters.Contains("/verifyinvert") || Parameters.Contains("/partialinvert") || Parameters.Contains("/invert"))
					{
						n = Parameters;
					}
				}

				// The arguments come out as the quoted connection string, the mode and /type:N.
				// SQL storage adds /surveyId and a quoted /surveyConnection, and fails early if
				// the server has no id or no surveys connection string.
				string args = "\"" + survey.DataSource.ConnectionString + "\"";
				args += " " + n;
				args += " /type:" + invertType;

				if (survey.DataStorageType == eDataStorageType.SQL)
				{
					args += " /surveyId:" + survey.CCASurveyId;
					ICCAServer cca = CCAServerFactory.GetCCAServer(survey.CCAServerId);
					if (cca.Id == 0)
					{
						m_MyLastException = new Exception("Cannot found CCA server (task: " + Name + ")");
						return eTaskStatus.Fail;
					}

					if (cca.SurveysConnectionString == string.Empty)
					{
						m_MyLastException = new Exception("Cannot found the surveys connection string of the CCA server (task: " + Name + ")");
						return eTaskStatus.Fail;
					}
					args += " /surveyConnection:\"" + cca.SurveysConnectionString + "\"";
				}

				AppSettings settings = AppSettings.GetInstance();
				System.Diagnostics.Process fromSql = null;
				// A fresh run launches the inverter and writes its PID to the row at once. If the
				// service stops mid-run, the next StartPool can then reattach to the same process
				// instead of starting another.
				if (!_mIsResume)
				{
					fromSql = new System.Diagnostics.Process
					{
						StartInfo =
							{
								FileName = settings[AppSettings.eKey.PATHSyvonixCtrl] + "DataInverter.exe",
								WindowStyle = ProcessWindowStyle.Hidden,
								Arguments = args
							}
					};

					try
					{
						if (!fromSql.Start())
						{
							m_MyLastException = new Exception("Could not start the process");
							return eTaskStatus.Fail;
						}
						Query q = QueryFactory.GetQuery();
						q.Execute("UPDATE AV_Tasks SET PID=" + fromSql.Id.ToString() + " WHERE TaskId=" + Id);
					}
					catch (Exception ex)
					{
						m_MyLastException = ex;
						return eTaskStatus.Fail;
					}
				}
				else
				{
					// On resume, reattaches by the stored PID. If the PID is 0 or GetProcessById
					// throws because the process is gone, fromSql stays null and the code goes
					// straight to Reload.
					try
					{
						if(Pid != 0)
							fromSql = System.Diagnostics.Process.GetProcessById(Pid);
					}
					catch
					{
					}
				}
				if (fromSql != null)
				{
					// A stall check takes about one sample per second. Each sample with CPU usage
					// of 0 or less decrements the counter, and any positive sample resets it to
					// 120. So roughly 120 idle seconds in a row kill the process and return Fail
					// without reloading.
					int nBCL = 120;
					CPUUsageInfo cpuUsage = new CPUUsageInfo(fromSql);
					cpuUsage.Refresh();
					while(!fromSql.HasExited)
					{
						cpuUsage.Refresh();
						if (cpuUsage.CPUUsage <= 0)
						{
							nBCL--;
						}
						else
						{
							nBCL = 120;
						}
						if(nBCL <= 0)
						{
							m_MyLastException = new Exception("The process has freezed");
							try
							{
								fromSql.Kill();
							}
							catch
							{
							}
							return eTaskStatus.Fail;
						}

						Thread.Sleep(1000);
						fromSql.Refresh();
					}

					Thread.Sleep(5000);
				}
				// Also reached when no process was started or found on resume, so a resumed task
				// whose inverter has already exited still reloads.
				if (survey.Reload())
				{
					return eTaskStatus.Success;
				}

				m_MyLastException = survey.LastException;
				return eTaskStatus.Fail;
			}
			#endregion

			#region ExecuteGenerateStructure
			/// <summary>
			/// Generation failure shows up as a non-null structure.LastException, not as a return
			/// value; thrown exceptions also become Fail.
			/// </summary>
			private eTaskStatus ExecuteGenerateStructure()
			{
				TalraRel survey = SurveyFactory.GetSurvey(SurveyId);
				if (survey == null)
				{
					m_MyLastException = new Exception("Cannot found the specify survey (task: " + Name + ")");
					return eTaskStatus.Fail;
				}

				if (survey.IsDeleted)
				{
					m_MyLastException = new Exception("Cannot generate the survey of deleted survey (task: " + Name + ")");
					return eTaskStatus.Fail;
				}

				try
				{
					SurveyStructure structure = new SurveyStructure(survey.Id);
					structure.GenerateXml();
					if (structure.LastException == null)
					{
						return eTaskStatus.Success;
					}

					m_MyLastException = structure.LastException;
					return eTaskStatus.Fail;
				}
				catch (Exception ex)
				{
					m_MyLastException = ex;
					return eTaskStatus.Fail;
				}
			}


			#endregion

			#region Events

			/// <summary>
			/// Raised on the thread running Execute; the pool forwards them to its own events.
			/// </summary>
			public event TaskEventHandler OnStart;
			public event TaskEventHandler OnStop;
			public event TaskEventHandler OnSuccess;
			public event TaskEventHandler OnError;
			#endregion
		}

		#endregion

		#region Class TasksPool
		/// <summary>
		/// The shared scheduler. It polls the table on a timer and starts every due task on a
		/// separate thread.
		/// </summary>
		private class TasksPool : ITasksPool
		{
			/// <summary>
			/// Polls every 30 seconds. The timer auto-resets, so Elapsed keeps firing on
			/// thread-pool threads until StopPool.
			/// </summary>
			private const int PoolTimeout = 30000;
			readonly Timer _mPoolTimer = new Timer(PoolTimeout);
			private static ITasksPool _instance;

			#region Constructor
			private TasksPool()
			{
				_mPoolTimer.Elapsed += m_PoolTimer_Elapsed;
			}

			public static ITasksPool GetInstance()
			{
				return _instance ?? (_instance = new TasksPool());
			}
			#endregion

			#region Props

			/// <summary>
			/// Start with empty delegates, so forwarding can call them without a null check.
			/// </summary>
			public event TaskEventHandler OnStart = delegate { };
			public event TaskEventHandler OnStop = delegate { };
			public event TaskEventHandler OnError = delegate { };
			public event TaskEventHandler OnSuccess = delegate { };
			public event TaskMessageEvent OnMessage = delegate { };
			#endregion

			#region SartPool
			private void m_PoolTimer_Elapsed(object sender, ElapsedEventArgs e)
			{
				Execute();
			}

			/// <summary>
			/// Subscribes the pool's forwarders to the task's events, then runs Execute on a new
			/// dedicated thread and returns at once. Passing the same task object twice subscribes
			/// twice, so its events reach the pool twice.
			/// </summary>
			public void StartTask(ITask task)
			{
				task.OnStart += task_OnStart;
				task.OnStop += task_OnStop;
				task.OnSuccess += task_OnSuccess;
				task.OnError += task_OnError;
				ParameterizedThreadStart th = StartThread;
				Thread thr = new Thread(th);
				thr.Start(task);
			}

			void StartThread(object task)
			{
				ITask tsk = (ITask)task;
				tsk.Execute();
			}
			/// <summary>
			/// Leftover running tasks are resumed first, then the timer starts and one poll runs
			/// right away instead of waiting 30 seconds.
			/// </summary>
			public void StartPool()
			{

				//Starting all tasks are resumed
				ITaskCollection toResume = new TaskCollection(eCollectionType.ToResume);
				foreach (ITask task in toResume)
				{
					StartTask(task);
				}

				//Then we starting the poll
				Query q = QueryFactory.GetQuery();
				// Clears flags left over from a previous process run on tasks that were not
				// resumed above, so the resumed ones are not picked up as due again.
				q.Execute("UPDATE AV_Tasks SET IsRunning=0, PID=0 WHERE isDeleted<>0 OR IsDisabled<>0");
				_mPoolTimer.Start();
				Execute();
			}

			/// <summary>
			/// Stopping the timer only ends polling; threads already started keep running.
			/// </summary>
			public void StopPool()
			{
				_mPoolTimer.Stop();
			}

			/// <summary>
			/// Loads due rows and starts each on its own thread; rows with periodicity None are
			/// left alone even when due. The query excludes rows with IsRunning set, and Execute
			/// sets that flag in the database, so a long task is not started again on later ticks.
			/// </summary>
			private void Execute()
			{
				ITaskCollection toExecute = new TaskCollection(eCollectionType.ToExecute);
				foreach (ITask task in toExecute)
				{
					if(task.Periodicity.Frequence != eTaskFrequence.None)
						StartTask(task);
				}
			}


			#endregion

			#region TaskEvents
			/// <summary>
			/// These forwarders run on the task's thread, not on the pool's timer thread.
			/// </summary>
			void task_OnStart(ITask task)
			{
				OnStart(task);
			}

			void task_OnStop(ITask task)
			{
				OnStop(task);
			}

			void task_OnSuccess(ITask task)
			{
				OnSuccess(task);
			}

			void task_OnError(ITask task)
			{
				OnError(task);
			}
			#endregion
		}
		#endregion

		#region Class TaskPeriodicity
		/// <summary>
		/// The schedule of a task, kept in the row as one XML element with integer attributes.
		/// </summary>
		private class TaskPeriodicity : ITaskPeriodicity
		{
			private const string XmlRoot = "periodicity";
			private const string XmlAttFrequence = "frequence";
			private const string XmlAttDay = "day";
			private const string XmlAttWeekDay = "weekday";
			private const string XmlAttHour = "hour";
			private const string XmlAttMinute = "minute";

			#region Constructor
			public TaskPeriodicity()
			{
				Minute = 0;
				Hour = 0;
				WeekDay = 0;
				Day = 0;
				Frequence = eTaskFrequence.None;
			}

			/// <summary>
			/// An empty string keeps the defaults (None and zeros). Non-empty input must be
			/// well-formed XML or LoadXml throws XmlException. A different root name or a missing
			/// frequence attribute also keeps the defaults. The other attributes are read with 0
			/// passed as the default.
			/// </summary>
			public TaskPeriodicity(string xmlPeriodicity)
			{
				Minute = 0;
				Hour = 0;
				WeekDay = 0;
				Day = 0;
				Frequence = eTaskFrequence.None;
				if (xmlPeriodicity == string.Empty)
				{
					return;
				}
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(xmlPeriodicity);
				if (xml.DocumentElement != null && xml.DocumentElement.Name == XmlRoot)
				{
					XmlAttributeCollection attsNode = xml.DocumentElement.Attributes;
					if (attsNode[XmlAttFrequence] != null)
					{
						Frequence = (eTaskFrequence)Converter .GetXmlValue(0, attsNode[XmlAttFrequence]);
						Day = Converter.GetXmlValue(0, attsNode[XmlAttDay]);
						WeekDay = Converter.GetXmlValue(0, attsNode[XmlAttWeekDay]);
						Hour = Converter.GetXmlValue(0, attsNode[XmlAttHour]);
						Minute = Converter.GetXmlValue(0, attsNode[XmlAttMinute]);
					}
				}
			}
			#endregion

			#region Props
			public eTaskFrequence Frequence { get; set; }

			public int Day { get; set; }

			public int WeekDay { get; set; }

			public int Hour { get; set; }

			public int Minute { get; set; }
			#endregion

			/// <summary>
			/// The frequence attribute holds the enum's integer. Month adds day and Week adds
			/// weekday; Month, Week, Day and Minute then add hour and minute; None writes frequence
			/// alone. For example, Week with WeekDay 1, Hour 8 and Minute 30 gives a periodicity
			/// element with weekday="1" hour="8" minute="30".
			/// </summary>
			public string ToXml()
			{
				StringBuilder xmlStr = new StringBuilder();
				xmlStr.Append("<" + XmlRoot);
				xmlStr.Append(" " + XmlAttFrequence + "=\"" + ((int) Frequence) + "\"");
				if (Frequence == eTaskFrequence.Month || Frequence == eTaskFrequence.Week || Frequence == eTaskFrequence.Day || Frequence == eTaskFrequence.Minute)
				{
					switch (Frequence)
					{
						case eTaskFrequence.Month:
							xmlStr.Append(" " + XmlAttDay + "=\"" + Day + "\"");
							break;
						case eTaskFrequence.Week:
							xmlStr.Append(" " + XmlAttWeekDay + "=\"" + WeekDay + "\"");
							break;
					}
					xmlStr.Append(" " + XmlAttHour + "=\"" + Hour + "\"");
					xmlStr.Append(" " + XmlAttMinute + "=\"" + Minute + "\"");
				}

				xmlStr.Append("/>");

				return xmlStr.ToString();
			}
		}
		#endregion

		#region Class TaskReport
		/// <summary>
		/// Holds the timing and outcome of one Execute call, and renders them as a message through
		/// the keyword interpreter.
		/// </summary>
		private class TaskReport : ITaskReport
		{
			private readonly Stopwatch _watchTime = new Stopwatch();
			private readonly ITask _task;

			#region Constructor
			/// <summary>
			/// The stopwatch starts here, at the beginning of Execute, and Status stays Fail until
			/// SetStatus is called.
			/// </summary>
			public TaskReport(ITask task)
			{
				LastException = null;
				Status = eTaskStatus.Fail;
				_task = task;
				StartedAt = DateTime.Now;
				FinishAt = DateTime.Now;
				_watchTime.Start();
			}
			#endregion

			#region Props

			ITask ITaskReport.Task
			{
				get { return _task; }
			}

			public DateTime StartedAt { get; private set; }

			public DateTime FinishAt { get; private set; }

			public eTaskStatus Status { get; private set; }

			/// <summary>
			/// Keeps growing until SetStatus stops the stopwatch.
			/// </summary>
			public long Duration
			{
				get { return _watchTime.ElapsedMilliseconds;}
			}
			#endregion

			public void SetStatus(eTaskStatus status, Exception ex)
			{
				_watchTime.Stop();
				Status = status;
				FinishAt = DateTime.Now;
				LastException = ex;
			}

			/// <summary>
			/// Builds text containing ??…?? keywords and lets the default keyword interpreter fill
			/// them from a context holding the task, its survey and this text. The survey line
			/// appears only for survey-based types. Any outcome other than Success adds an
			/// exception section, which reads Unknown when no exception was recorded.
			/// </summary>
			public override string ToString()
			{
				string strType = string.Empty;
				switch (_task.Type)
				{
					case eTaskType.EmptyRecycleBin:
						strType = "Empty the recycle bin";
						break;
					
					case eTaskType.GenerateSurveyStructure:
						strType = "Generate the survey structure";
						break;

					case eTaskType.InvertAndReload:
						strType = "Invert and reload data";
						break;

					case eTaskType.ReloadSurvey:
						strType = "Reload survey";
						break;

					case eTaskType.SendEmail:
						strType = "Send email";
						break;

					case eTaskType.StartProgram:
						strType = "Start a program";
						break;
				}

				string reportMessage = Status == eTaskStatus.Success? "The task '??Task:Name??' successfully done\r\n" : "The task '??Task:Name??' was failed\r\n";
				
				if(_task.IsResuming())
				{
					reportMessage += "\r\nRESUMING TASK";
				}

				reportMessage += "\r\nType: " + strType;
				if(_task.Type == eTaskType.GenerateSurveyStructure || _task.Type == eTaskType.InvertAndReload || _task.Type == eTaskType.ReloadSurvey)
				{
					reportMessage += "\r\nSurvey: ??Survey??";
				}

				reportMessage += "\r\n\r\nStarted at: ??Task:Begin??";
				reportMessage += "\r\nFinished at: ??Task:End??";
				reportMessage += "\r\nDuration: ??Task:Time??";

				if (Status != eTaskStatus.Success)
				{
					reportMessage += "\r\n\r\nException:\r\n";
					if (LastException == null)
					{
						reportMessage += "Unknown";
					}
					else
					{
						reportMessage += LastException.Message;
					}
				}
				ISyvonixVistaContext ctx = new SyvonixVistaContext();
				
				if (_task.SurveyId != 0 )
					ctx.Survey = SurveyFactory.GetSurvey(_task.SurveyId);
				
				ctx.Task = _task;
				ctx.Input = reportMessage;

				IInterpreter interpreter = KeywordsInterpreterFactory.GetDefaultInterpreter();
				IContext result = interpreter.Interpret(ctx);
				return result.Output.ToString();
			}

			
			public Exception LastException { get; private set; }
		}
		#endregion
	}
}
