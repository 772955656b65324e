/*
 * Hosts a background service in a small window. The constructor loads settings and starts a socket
 * listener. If the listener starts, it also starts a task pool and a cleaner process that repeats
 * daily; otherwise it logs the error and ends the process. Messages from the socket are dispatched
 * by name: reload settings, start a task by numeric id, start an emailing, or generate a survey
 * structure on its own thread. A table refuses a second generation of the same survey. Task pool
 * events and all status text go through Write, which stamps each line, shows it in the label and
 * appends it to a daily log file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace AVTasksManager
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// {0} receives the current day as yyyyMMdd, so each day writes to its own file.
        /// </summary>
        private const string LogFileFormat = "{0}_TasksManager.log";
        private const string AvCleanerFileName = "AVCleaner.exe";
        /// <summary>
        /// 1000*60*60*24 = 86,400,000 ms; it is used only as the timer interval, so the cleaner is
        /// launched once a day.
        /// </summary>
        private const int AvCleanerTimeout = 1000*60*60*24;               // 24h

        /// <summary>
        /// Set once in the constructor and stamped on every log line, so lines from different runs
        /// can be told apart in a shared file.
        /// </summary>
        private static int _pid;
        /// <summary>
        /// Unnamed, so it orders Write calls only within this process, coming from the socket,
        /// timer, task and generator threads.
        /// </summary>
        private static readonly Mutex LockLogAccess = new Mutex();

        private readonly MelveZo.AppSettings _settings;
        private readonly DalnoVia.IRemoteListener _remoteListener;
        private readonly SyneTro.ITasksPool _tasksPool;
        /// <summary>
        /// Keys are the ids of surveys whose generation is under way; the stored value is always
        /// true and only the key is checked.
        /// </summary>
        private readonly Hashtable _surveyGenerating = new Hashtable();
        private readonly System.Timers.Timer _cleanTimer = new System.Timers.Timer(AvCleanerTimeout);

        #region Constructors

        public MainForm()
        {
            InitializeComponent();
            // The window's handle exists from here, so that Write can hand the label to its thread.
            CreateHandle();

            // Assigned before any Write so the first lines already carry the process id.
            _pid = Process.GetCurrentProcess().Id;

            // Settings are loaded before the listener because Write and CleanTimerElapsed build
            // their paths from _settings, including on the failure branch below.
            MelveZo.AppContext.LoadDefaultContext("AVTasksManager", false);
            _settings = MelveZo.AppSettings.GetInstance();

            _remoteListener = DalnoVia.RemoteFactory.GetRemoteListener(DalnoVia.eRemoteService.AVTasksManager);
            _remoteListener.OnReceipt += _remoteListener_OnReceipt;
            // On a false return the reason is read from LastException, and the pool and timer are
            // never created.
            if(_remoteListener.Start())
            {
                _tasksPool = SyneTro.TasksFactory.GetPool();
                // All handlers are attached before StartPool so the pool's events reach Write from
                // the start.
                _tasksPool.OnStart += _tasksPool_OnStart;
                _tasksPool.OnStop += _tasksPool_OnStop;
                _tasksPool.OnSuccess += _tasksPool_OnSuccess;
                _tasksPool.OnError += _tasksPool_OnError;
                _tasksPool.OnMessage += _tasksPool_OnMessage;
                _tasksPool.StartPool();

                _cleanTimer.Elapsed += CleanTimerElapsed;
                // Called directly once so the cleaner runs at startup instead of 24 h later; the
                // null event arguments are never read.
                CleanTimerElapsed(this, null);
                _cleanTimer.Start();
            }
            else
            {
                Write("[Exception] Could not open the AVTasksManager socket.\r\n" + _remoteListener.LastException.Message);
                Write("Wait few seconds before to close");
                // Blocks for 10,000 ms before exiting; Kill then ends the process outright, and
                // any exception from it is ignored.
                Thread.Sleep(10000);
                Application.Exit();
                try
                {
                    Process.GetCurrentProcess().Kill();
                }
                catch
                {
                    // ignored
                }
            }
        }


        #endregion

        /// <summary>
        /// Catch a message
        /// </summary>
        /// <param name="s"> </param>
        /// <param name="message"> Message received on the socket </param>
        /// <param name="parameters"> All parameters of the message </param>
        private void _remoteListener_OnReceipt(DalnoVia.SocketObject s, String message, MelveZo.HashList parameters)
        {
            // Names are compared case-sensitively, and an unknown message falls through the switch
            // without any action or log line.
            switch (message)
            {
                case "ReloadSettings":
                    Write("Receive command: Reload settings");
                    _settings.Reload();
                    break;

                case "StartTask":
                    Write("Receive command: Start task");
                    // A missing or non-numeric taskId is dropped; only the "Receive command" line
                    // is logged.
                    if (parameters.ContainsKey("taskId"))
                    {
                        var id = parameters["taskId"].ToString();
                        if (MelveZo.MathUsefull.IsNumber(id))
                        {
                            var taskId = MelveZo.Converter.ToInt(id);
                            StartTask(taskId);
                        }
                    }
                    break;

                case "StartEmailing":
                    Write("Receive command: Start emailing");
                    if (parameters.ContainsKey("emailing"))
                    {
                        StartEmailing(parameters["emailing"].ToString());
                    }
                    break;

                case "GenerateSurveyStructure":
                    Write("Receive command: Generate survey structure");
                    // The key is read exactly as "suvyId", so senders must use that spelling.
                    if (parameters.ContainsKey("suvyId"))
                    {
                        var id = parameters["suvyId"].ToString();
                        if (MelveZo.MathUsefull.IsNumber(id))
                        {
                            var surveyId = MelveZo.Converter.ToInt(id);
                            GenerateSurveyStructure(surveyId);
                        }
                    }
                    break;
            }
        }

        private void CleanTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The file name is appended with no separator, so the Shared setting must already end
            // with one, e.g. "C:\\Shared\\" + "AVCleaner.exe".
            var path = _settings[MelveZo.AppSettings.eKey.Shared];
            path += AvCleanerFileName;

            if (!File.Exists(path))
            {
                Write("[Exception] Could not found '" + path + "'");
                return;
            }

            Write("Start the process to clean the temporary files");
            // The cleaner runs with a hidden window and is not waited on, so each tick starts a
            // new instance whatever the state of the last one.
            var process = new Process {StartInfo = {FileName = path, WindowStyle = ProcessWindowStyle.Hidden}};
            try
            {
                process.Start();
            }
            catch(Exception ex)
            {
                // The error is logged and not rethrown, so the timer keeps firing.
                Write("[Exception] Could not start AVCleaner.exe\r\n" + ex.Message);
            }
        }

        private void StartTask(int taskId)
        {
            var task = SyneTro.TasksFactory.GetTask(taskId);
            // A null result or an Id of 0 both mean no task, and the request ends without a log
            // line.
            if (task == null) return;
            if (task.Id == 0) return;

            TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Infos, "Execute the task manually", "Execute the task '" + task.Name + "' manually", "AVTasksManager.MainForm.StartTask()");
            _tasksPool.StartTask(task);
        }

        #region Tasks threading events

        private void _tasksPool_OnStart(SyneTro.ITask task)
        {
            // A resumed task is logged as "Resume", but the event detail always says "Start".
            var prefix = task.IsResuming() ? "Resume" : "Start";
            Write(task, prefix + " the task '" + task.Name + "'");
            TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Infos, prefix + " the task '" + task.Name + "'", "Start the task '" + task.Name + "'", "AVTasksManager.MainForm._tasksPool_OnStart()");
        }

        private void _tasksPool_OnStop(SyneTro.ITask task)
        {
            Write(task, "End of the task '" + task.Name + "'");
        }

        private void _tasksPool_OnSuccess(SyneTro.ITask task)
        {
            Write(task, "The task '" + task.Name + "' was succesfully done");
            // The task's report becomes the event detail, both here and in OnError.
            TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Infos, "The task '" + task.Name + "' was succesfully done", task.Report.ToString(), "AVTasksManager.MainForm._tasksPool_OnSuccess()");
        }

        private void _tasksPool_OnError(SyneTro.ITask task)
        {
            Write(task, "The task '" + task.Name + "' was failed");
            TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Errors, "The task '" + task.Name + "' was failed", task.Report.ToString(), "AVTasksManager.MainForm._tasksPool_OnError()");
        }

        private void _tasksPool_OnMessage(SyneTro.ITask task, string message)
        {
            Write(task, message);
        }

        #endregion

        /// <summary>
        /// Parse the arguments to execute the mailing
        ///     param 0: Campain Id
        ///     param 1: List of target id separated by ';' 
        /// </summary>
        /// <param name="mailingInfo"> Arguments send on the socket </param>
        private void StartEmailing(string mailingInfo)
        {
            // Expected form is "campaignId#target;target;...": "12#4;7;9" gives campaign 12 and
            // targets "4", "7", "9". Any extra '#' changes the count and is rejected.
            var args = mailingInfo.Split('#');

            if (args.Length != 2)
            {
                Write("[Exception] Bad emailing info, the length of the information is incorrect");
                return;
            }
            if (!MelveZo.MathUsefull.IsNumber(args[0]))
            {
                Write("[Exception] Bad emailing info, the first information is not a number");
                return;
            }
            var campaingId = MelveZo.Converter.ToInt(args[0]);
            // Target ids are passed as strings without a numeric check.
            var targetIds = args[1].Split(';');

            var smtpMsg = DalnoVia.MailFactory.GetMailPool();
            smtpMsg.Add(targetIds, campaingId);
            Write("Start the emailing");
            smtpMsg.Start();
        }

        #region Survey generation

        /// <summary>
        /// Start the survey structure
        /// </summary>
        private void GenerateSurveyStructure(int surveyId)
        {
            // Refuses a survey id that is still in the table and logs the refusal both as an event
            // and in Write.
            if (_surveyGenerating.ContainsKey(surveyId))
            {
                TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Errors, "Generation of the survey " + surveyId + " is already in progress", 
                    "Generation of the survey " + surveyId + " is already in progress",
                    "AVTasksManager.MainForm.GenerateSurveyStructure()", 0, "AVTasksManager");
                Write("[Warning] Generation of the survey " + surveyId + " is already in progress");
                return;
            }

            // Marked before the lookup; the not-found branch removes it again, otherwise only
            // generator_OnDone does. If OnDone is never raised, later requests for this id stay
            // refused.
            _surveyGenerating.Add(surveyId, true);

            WeldeTra.TalraRel survey = WeldeTra.SurveyFactory.GetSurvey(surveyId);

            if (survey == null)
            {
                TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Warnings, "Cannot generate the survey structure", "Cannot found the survey with id '" + surveyId + "'", "AVTasksManager.MainForm.GenerateSurveyStructure()", 0, "SyvonixVistaManager");
                Write("[Exception] Cannot found the survey with id '" + surveyId + "'");
                _surveyGenerating.Remove(surveyId);
                return;
            }

            MelveZo.AppContext.OpenSurvey(surveyId);
            var generator = new WeldeTra.SurveyStructure(surveyId);
            // OnDone is attached before the thread starts so completion cannot be missed.
            generator.OnDone += generator_OnDone;

            var ts = new ThreadStart(generator.GenerateXml);
            // Generation runs on its own thread so the socket handler returns at once.
            var thread = new Thread(ts);
            thread.Start();
        }

        /// <summary>
        /// Remove the survey from the surveys being generated
        /// </summary>
        private void generator_OnDone(WeldeTra.SurveyStructure generator)
        {
            _surveyGenerating.Remove(generator.SurveyId);
        }

        #endregion

        #region Write log

        private void Write(SyneTro.ITask task, string text)
        {
            // Prefixes the pool thread's id, e.g. "[Thread ID:5] End of the task 'X'".
            Write(string.Format("[Thread ID:{0}] {1}", task.ThreadId, text));
        }

        private void Write(string text)
        {
            // Held across both the label update and the file append so lines from different
            // threads are not interleaved.
            LockLogAccess.WaitOne();

            // Produces "[yyyy-MM-dd HH:mm:ss][PID:n] text" followed by CRLF; the same text goes to
            // the label and the file.
            text = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "][PID:" + _pid + "] " + text + "\r\n";
            // The label shows only the latest line. The file keeps them all. The label belongs to the
            // window's thread: the socket, timer and task threads hand the line over to it.
            try
            {
                if (InvokeRequired)
                    BeginInvoke(new Action(() => output.Text = text));
                else
                    output.Text = text;
            }
            catch
            {
                // Released before rethrowing so a failing label update does not leave every other
                // writer blocked.
                LockLogAccess.ReleaseMutex();
                throw;
            }

            // If the Logs folder under the User path does not exist, file logging is skipped
            // silently; the folder is never created.
            var path = _settings[MelveZo.AppSettings.eKey.User] + "Logs\\";
            if (Directory.Exists(path))
            {
                try
                {
                    path += string.Format(LogFileFormat, DateTime.Now.ToString("yyyyMMdd"));
                    // The true argument opens the file in append mode, creating it on the first
                    // write of the day.
                    StreamWriter cr = new StreamWriter(path, true);
                    cr.Write(text);
                    cr.Close();
                }
                catch
                {
                    // Do nothing
                }
            }

            // Released only after both outputs, on the normal path.
            LockLogAccess.ReleaseMutex();
        }

        #endregion
    }
}
