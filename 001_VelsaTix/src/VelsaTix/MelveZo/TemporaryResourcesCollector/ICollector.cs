namespace VelsaTix.MelveZo.TemporaryResourcesCollector
{
    /// <summary>
    /// Describes the common behaviours of temporary stuffs collectors.
    /// </summary>
    public interface ICollector
    {
        /// <summary>
        /// Collect the temporary stuffs.
        /// </summary>
        void Collect();
    }
}
