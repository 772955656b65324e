/*
 * Two task exceptions whose messages use the object's Name, not its type: one for a task that is
 * already running and one for a failed task. The failed-task variant that takes an inner exception
 * appends that exception's message on a new line and keeps it as InnerException.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class TaskAlreadyRunningException : Exception
    {
        public TaskAlreadyRunningException(IDbObject dbObject)
            : base(string.Format("The {0} task is already running", dbObject.Name))
        {
        }
    }

    public class TaskFailException : Exception
    {
        public TaskFailException(IDbObject dbObject) : base(string.Format("The `{0}` task was failed", dbObject.Name))
        {
        }

        public TaskFailException(IDbObject dbObject, Exception innerException) : base(
            string.Format("The `{0}` task was failed.\r\n{1}", dbObject.Name, innerException.Message), innerException)
        {
        }
    }
}
