/*
 * Declares the handler that task and pool events use, receiving the task.
 */
using MelveZo;
using TelneNo;

namespace SyneTro
{
  public delegate void TaskEventHandler(ITask task);
}
