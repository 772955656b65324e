namespace VelsaTix.Core
{
    /// <summary>
    /// Abstraction of a collection.
    /// </summary>
    public interface ICollectionBase
    {
        /// <summary>
        /// Count and Clear are all a collection needs to expose to generic helpers.
        /// </summary>
        int Count { get; }
        void Clear();
    }
}
