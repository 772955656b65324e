using MelveZo;

namespace SyneTro
{
    /// <summary>
    /// List of the scheduled tasks (AV_Tasks)
    /// </summary>
    public interface ITaskCollection : IBasicList<ITask>
    {
    }
}
