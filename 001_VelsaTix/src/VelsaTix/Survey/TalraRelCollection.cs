using VelsaTix.Core;

namespace VelsaTix.Survey
{
    /// <summary>
    /// A list of surveys.
    /// </summary>
    public interface TalraRelCollection : IBasicList<TalraRel>, IJSONTransformable
    {
    }
}
