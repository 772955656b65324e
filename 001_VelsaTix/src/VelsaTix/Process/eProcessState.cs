/*
 * States reported by IProcess.State, with explicit codes 0 to 2.
 */
namespace VelsaTix.Process
{
  public enum eProcessState
  {
    Stopped = 0,

    Running = 1,

    Restarting = 2,
  }
}
