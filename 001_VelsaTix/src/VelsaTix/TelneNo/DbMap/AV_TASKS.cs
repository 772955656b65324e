/*
 * Names the AV_Tasks table and its columns. They cover scheduling, the running and disabled flags,
 * an email id, the program path with its parameters and timeout, follow-up task ids, and an
 * inversion type.
 */
using System;

namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_TASKS
	{
		public const string TABLE_NAME = "AV_Tasks";
		public const string ID = "TaskId";
		public const string NAME = "Name";
		public const string TYPE = "Type";
		public const string PERIODICITY = "Periodicity";
		public const string NEXT_EXECUTION = "NextExecution";
		public const string IS_RUNNING = "IsRunning";
		public const string EMAIL_ID = "EmailId";
		/// <summary>
		/// LAST_EXECUTION maps to LatestStarting and WAIT maps to isWaitEndOfProgram, so the column
		/// text differs from the constant names.
		/// </summary>
		public const string LAST_EXECUTION = "LatestStarting";
		public const string PROGRAM_PATH = "ProgramPath";
		public const string PARAMETERS = "Parameters";
		public const string TIMEOUT = "Timeout";
		public const string WAIT = "isWaitEndOfProgram";
		public const string SUCCESS_TASK_ID = "TaskIdWhenTaskSuccess";
		public const string FAIL_TASK_ID = "TaskIdWhenTaskAbort";
		public const string IS_DISABLED = "IsDisabled";
		public const string INVERSION_TYPE = "InversionType";
	}
}
