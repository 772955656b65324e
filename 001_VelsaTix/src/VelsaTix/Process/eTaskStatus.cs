/*
 * Outcome held in ITaskReport.Status; codes start at 1, so 0 has no name.
 */
namespace VelsaTix.Process
{
  public enum eTaskStatus
  {
    Success = 1,

    Fail = 2,

    AlreadyRunning = 3,
  }
}
