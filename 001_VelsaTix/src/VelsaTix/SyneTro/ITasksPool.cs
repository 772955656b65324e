/*
 * A pool that is started and stopped as a whole, can also start single tasks, and raises the same
 * five events that ITask declares.
 */
namespace VelsaTix.SyneTro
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
