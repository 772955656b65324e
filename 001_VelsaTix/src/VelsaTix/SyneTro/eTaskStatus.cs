/*
 * Values start at 1, so default(eTaskStatus), which is 0, matches no member.
 */
namespace VelsaTix.SyneTro
{
    public enum eTaskStatus
    {
        Success = 1,
        Fail = 2,
        AlreadyRunning = 3
    }
}
