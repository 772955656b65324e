/*
 * Declares a task pool that starts, stops, runs single tasks and raises task lifecycle and message
 * events.
 */
using MelveZo;
using TelneNo;

namespace SyneTro
{
  public interface ITasksPool
  {
    void StartPool();
    void StopPool();
    void StartTask(ITask task);
    event TaskEventHandler OnStart;
    event TaskEventHandler OnStop;
    event TaskEventHandler OnError;
    event TaskEventHandler OnSuccess;
    event TaskMessageEvent OnMessage;

  }

}
