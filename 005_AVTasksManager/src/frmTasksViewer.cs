/*
 * Shows a read-only, scrolling text log of the lifecycle events that a task pool raises. The
 * constructor gets the pool from TasksFactory, and the Pool setter subscribes four handlers to it.
 * Load then starts the pool. Each handler appends a line to the log box, and the start, success
 * and error handlers also record an event through TelvoVik.LogEvent. StartTask runs a single task
 * by id through the same pool, and Closing inspects the call stack to decide whether to hide the
 * window instead of closing it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SyneTro;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using TelneNo;


namespace AVTasksManager
{
	public class frmTasksViewer : System.Windows.Forms.Form
	{

	#region Gestion du Designer
	#region Code généré par le Concepteur Windows Form

		public frmTasksViewer() : base()
		{
			// Load starts the pool and Closing may veto the close, so both handlers are attached
			// before anything else runs.
			Load += new System.EventHandler(frmTasksViewer_Load);
			Closing += new System.ComponentModel.CancelEventHandler(frmTasksViewer_Closing);

			//Cet appel est requis par le Concepteur Windows Form.
			Pool = TasksFactory.GetPool();
			InitializeComponent();

		}

		//La méthode substituée Dispose permet de nettoyer la liste des composants.
		protected override void Dispose(bool disposing)
		{
			// The child components are released only on an explicit dispose, not on a finalizer
			// call.
			if (disposing)
			{
				if ((components != null))
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private System.Windows.Forms.StatusBar _sbStatus;
		private System.Windows.Forms.TextBox _txtLogs;
		private System.Windows.Forms.StatusBarPanel _sbGlobalStatus;

		//REMARQUE : la procédure suivante est requise par le Concepteur Windows Form
		//Elle peut être modifiée en utilisant le Concepteur Windows Form.
		//Ne la modifiez pas en utilisant l'éditeur de code.
		internal virtual System.Windows.Forms.StatusBar sbStatus
		{
			get
			{
				return _sbStatus;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_sbStatus = value;
			}
		}
		internal virtual System.Windows.Forms.TextBox txtLogs
		{
			get
			{
				return _txtLogs;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_txtLogs = value;
			}
		}
		internal virtual System.Windows.Forms.StatusBarPanel sbGlobalStatus
		{
			get
			{
				return _sbGlobalStatus;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_sbGlobalStatus = value;
			}
		}
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTasksViewer));
			this.sbStatus = new System.Windows.Forms.StatusBar();
			this.sbGlobalStatus = new System.Windows.Forms.StatusBarPanel();
			this.txtLogs = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)this.sbGlobalStatus).BeginInit();
			this.SuspendLayout();
			//
			//sbStatus
			//
			this.sbStatus.Location = new System.Drawing.Point(0, 455);
			this.sbStatus.Name = "sbStatus";
			this.sbStatus.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {this.sbGlobalStatus});
			this.sbStatus.ShowPanels = true;
			this.sbStatus.Size = new System.Drawing.Size(650, 22);
			this.sbStatus.TabIndex = 14;
			//
			//sbGlobalStatus
			//
			this.sbGlobalStatus.Name = "sbGlobalStatus";
			this.sbGlobalStatus.Text = "Ready.";
			this.sbGlobalStatus.Width = 200;
			//
			//txtLogs
			//
			this.txtLogs.Name = "txtLogs";
			this.txtLogs.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtLogs.Location = new System.Drawing.Point(0, 0);
			this.txtLogs.Size = new System.Drawing.Size(650, 455);
			this.txtLogs.Multiline = true;
			this.txtLogs.ReadOnly = true;
			this.txtLogs.TabIndex = 15;
			this.txtLogs.Dock = System.Windows.Forms.DockStyle.Fill;
			//
			//frmTasksViewer
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(650, 477);
			this.ControlBox = false;
			this.Controls.Add(this.txtLogs);
			this.Controls.Add(this.sbStatus);
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Name = "frmTasksViewer";
			this.ShowInTaskbar = false;
			this.Text = "Tasks Viewer";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			((System.ComponentModel.ISupportInitialize)this.sbGlobalStatus).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	#endregion
	#endregion

		//*************************************************************
		//  CUSTOM CODE
		//*************************************************************

		private System.ComponentModel.IContainer components;

		#region Event Handler

		private ITasksPool _Pool;
		/// <summary>
		/// Every assignment goes through this setter so the event handlers always follow the
		/// current pool.
		/// </summary>
		private ITasksPool Pool
		{
			get {
				return _Pool;
			}
			// Synchronized makes concurrent setter calls take a lock on this form instance, one at
			// a time.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				TaskEventHandler Pool_OnErrorEventHandler = new TaskEventHandler(Pool_OnError);
				TaskEventHandler Pool_OnSuccessEventHandler = new TaskEventHandler(Pool_OnSuccess);
				TaskEventHandler Pool_OnStopEventHandler = new TaskEventHandler(Pool_OnStop);
				TaskEventHandler Pool_OnStartEventHandler = new TaskEventHandler(Pool_OnStart);

				// Unsubscribing works even though fresh delegates are built above, because
				// delegate removal matches on target and method. This keeps an old pool from still
				// writing into this form.
				if (_Pool != null) {
					_Pool.OnError -= Pool_OnErrorEventHandler;
					_Pool.OnSuccess -= Pool_OnSuccessEventHandler;
					_Pool.OnStop -= Pool_OnStopEventHandler;
					_Pool.OnStart -= Pool_OnStartEventHandler;
				}
				_Pool = value;
				if (_Pool != null) {
					_Pool.OnError += Pool_OnErrorEventHandler;
					_Pool.OnSuccess += Pool_OnSuccessEventHandler;
					_Pool.OnStop += Pool_OnStopEventHandler;
					_Pool.OnStart += Pool_OnStartEventHandler;
				}
			}
		}
		#endregion





		#region Form Event Handling

		private void frmTasksViewer_Load(object sender, System.EventArgs e)
		{
			// Nothing runs until the form has loaded, and after this the pool's events reach the
			// handlers below.
			Pool.StartPool();
		}
		#endregion

		#region Pool Event Handling
		private void Pool_OnStart(ITask Task)
		{
			this.WriteInText("Start the task '" + Task.Name + "'");
			TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Infos, "Start the task '" + Task.Name + "'", "Start the task '" + Task.Name + "'", "AVTasksManager.frmTasksViewer.Pool_OnStart()");
		}
		/// <summary>
		/// A stop is written only to the log box, not to the event log.
		/// </summary>
		private void Pool_OnStop(ITask Task)
		{
			this.WriteInText("End of the task '" + Task.Name + "'");
		}
		private void Pool_OnSuccess(ITask Task)
		{
			this.WriteInText("The task '" + Task.Name + "' succesfully done");
			// The task's Report text goes into the event log as the detail of the entry, and the
			// short message goes into the box.
			TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Infos, "The task '" + Task.Name + "' succesfully done", Task.Report.ToString(), "AVTasksManager.frmTasksViewer.Pool_OnSuccess()");
		}
		private void Pool_OnError(ITask Task)
		{
			this.WriteInText("The task '" + Task.Name + "' was failed");
			TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Errors, "The task '" + Task.Name + "' was failed", Task.Report.ToString(), "AVTasksManager.frmTasksViewer.Pool_OnError()");
		}
		#endregion




		#region "Utils"

		/// <summary>
		/// Caps the box near 7000 characters by wiping it rather than trimming it. For example, at
		/// 7010 characters the next message clears everything, and the box then holds only that new
		/// line.
		/// </summary>
		private void WriteInText(string Message)
		{
			if (this.txtLogs.TextLength >= 7000) {
				this.txtLogs.Clear();

			}
			this.txtLogs.AppendText(Message + "\r\n");
			// Scrolling to the caret keeps the newest line visible.
			this.txtLogs.ScrollToCaret();
		}
		#endregion

		public void StartTask(int TaskId)
		{
			ITask oTask = TasksFactory.GetTask(TaskId);

			// A null task or a task with Id 0 is silently ignored, with no log entry.
			if (!Information.IsNothing(oTask) && oTask.Id != 0) {
				TelvoVik.LogEvent.AddEvent(TelvoVik.LogEvent.eType.Infos, "Execute the task manually", "Execute the task '" + oTask.Name + "' manually", "AVTasksManager.frmTasksViewer.StartTask()");
				Pool.StartTask(oTask);
			}
		}

		private void frmTasksViewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// donne le fonction appelante
			StackFrame CallStack;
			StackTrace objTrace = new StackTrace(true);
			// The name of the method in the eighth stack frame identifies which message path
			// triggered the close.
			CallStack = objTrace.GetFrame(7);

			string sFunctionExec = CallStack.GetMethod().Name.ToString();

			// Arret du livethread appele par le thread principal
			if (sFunctionExec == "SendMessage") {

				// Appel du CallWindowProc par le contrôle manuel du thread principal
			} else if (sFunctionExec == "CallWindowProc") {
				// A close arriving through CallWindowProc is cancelled and the window is only
				// hidden, so it stays alive for later reuse. The SendMessage and DispatchMessageW
				// paths, and any other caller name, let the close proceed.
				e.Cancel = true;
				this.Hide();

				// Appel par la fermeture normale de l'application (toutes fenetres fermees)
			} else if (sFunctionExec == "DispatchMessageW") {
			}
		}

		/// <summary>
		/// Assigning here goes through the Pool setter, so handlers move from the old pool to the
		/// new one.
		/// </summary>
		public ITasksPool TasksPool {
			get { return Pool; }
			set { Pool = value; }
		}
	}
}
