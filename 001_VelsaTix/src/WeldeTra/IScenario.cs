using System;

namespace WeldeTra
{
    /// <summary>
    /// Handle a scenario
    /// </summary>
    public interface IScenario
    {
        /// <summary>
        /// Values come from the engine's version list, and the collection does not check them for
        /// uniqueness.
        /// </summary>
        Int32 Id { get; }
        String Name { get; }
        String Description { get; }
    }
}
