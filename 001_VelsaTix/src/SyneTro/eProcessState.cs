/*
 * Process states stopped, running and restarting, coded 0, 1 and 2.
 */
namespace SyneTro
{
    public enum eProcessState
    {
        Stopped = 0,
        Running = 1,
        Restarting = 2
    }
}
